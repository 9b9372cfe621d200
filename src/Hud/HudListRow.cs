using UnityEngine;

namespace IncreaseHardMod.Hud;

/// <summary>One line of a <see cref="HudListPanel"/>: left label, right value, line tint.</summary>
internal readonly struct HudListRow
{
    internal HudListRow(string left, string right, Color color)
    {
        Left = left;
        Right = right;
        Color = color;
    }

    internal string Left { get; }
    internal string Right { get; }
    internal Color Color { get; }
}

/// <summary>The screen corner a <see cref="HudListPanel"/> anchors to.</summary>
internal enum HudCorner
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
}
