// Stand-in for TextMesh Pro's UI text (TMP_Text, TextMeshProUGUI, fonts, alignment), written from the mod's calls.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public partial class TMP_FontAsset : ScriptableObject { }

    public abstract partial class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public bool richText = true;
        public float fontSize = 36f;
        public bool enableAutoSizing;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TMP_FontAsset font;
        public FontStyles fontStyle;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public Vector4 margin;
        public void SetText(string sourceText) => text = sourceText;
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
