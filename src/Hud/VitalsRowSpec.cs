using System;
using UnityEngine;

namespace IncreaseHardMod.Hud;

/// <summary>Describes one extra row under the energy widget (see <see cref="HudVitals"/>).</summary>
internal sealed class VitalsRowSpec
{
    internal string Id { get; set; } = "";
    internal int Order { get; set; }
    internal Func<VitalsReading> Read { get; set; } = null!;
    internal Func<Sprite?>? Icon { get; set; }
    internal Color ValueColor { get; set; } = Color.white;
    internal Color MaxColor { get; set; } = Color.white;
}

/// <summary>One tick's reading for a vitals row: hidden, or a value with an optional "/max".</summary>
internal readonly struct VitalsReading
{
    internal VitalsReading(string value, string? max = null)
    {
        Show = true;
        Value = value ?? "";
        Max = max;
    }

    internal static VitalsReading Hidden => default;

    internal bool Show { get; }
    internal string Value { get; }
    internal string? Max { get; }
}
