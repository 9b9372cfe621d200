using UnityEngine;

namespace IncreaseHardMod.Hud;

/// <summary>The mod's shared HUD palette.</summary>
internal static class HudStyle
{
    internal static readonly Color Good = new Color(0.45f, 1f, 0.45f);
    internal static readonly Color Bad = new Color(1f, 0.4f, 0.4f);
    internal static readonly Color Caution = new Color(1f, 0.75f, 0.2f);
    internal static readonly Color Info = new Color(0.55f, 0.8f, 1f);

    /// <summary>A TMP rich-text colour, "#RRGGBB"; alpha is dropped, HDR channels clamp.</summary>
    internal static string Hex(Color color) => "#" + Channel(color.r) + Channel(color.g) + Channel(color.b);

    private static string Channel(float value) => ((int)System.Math.Round(System.Math.Clamp(value, 0f, 1f) * 255f)).ToString("X2");
}
