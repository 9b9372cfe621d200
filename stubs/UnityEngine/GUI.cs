// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUISkin, GUIStyle); labels are recorded for tests instead of drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Bold = 1 }

    public enum TextAnchor { UpperLeft = 0 }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText = true;
        public GUIStyleState normal { get; private set; } = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
    }

    public class GUISkin
    {
        // Unity's default label: white text, word-wrapped, upper left.
        public GUIStyle label = new GUIStyle { wordWrap = true, alignment = TextAnchor.UpperLeft, normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
    }

    public static class GUI
    {
        public struct DrawnLabel
        {
            public Rect rect;
            public string text;
            public Color textColor;
            public GUIStyle style;
            public override string ToString() => text;
        }

        // The labels OnGUI drew this frame; EngineLoop clears them before OnGUI.
        public static readonly List<DrawnLabel> Drawn = new List<DrawnLabel>();

        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Unity's GUI has no BeginFrame; here it empties Drawn and sets color back to white for
        /// the next frame.
        /// </summary>
        public static void BeginFrame()
        {
            Drawn.Clear();
            color = Color.white;
        }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        /// <summary>
        /// Unlike Unity, nothing is drawn and GUI.color is not applied: the label is only recorded
        /// with its style's own text colour.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) =>
            Drawn.Add(new DrawnLabel { rect = position, text = text, textColor = style.normal.textColor, style = style });

        // The card's backdrop; the stand-in draws nothing.
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
