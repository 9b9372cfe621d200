// Stand-in for TextMesh Pro's UI text (TMP_Text, TextMeshProUGUI, fonts, alignment), written from the mod's calls.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
    }

    public partial class TMP_FontAsset : ScriptableObject { }

    public abstract partial class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public bool richText = true;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TMP_FontAsset font;
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
