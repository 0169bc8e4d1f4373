// Part of the stand-in of the Unity engine: GUI styles, skins, contents and events.
using System;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    /// <summary>Style of a GUI control; sizes are estimated from the text length and font size.</summary>
    public class GUIStyle
    {
        const int DefaultFontSize = 14;
        const float Padding = 4;

        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }

        float CharWidth { get { return (fontSize > 0 ? fontSize : DefaultFontSize) * 0.55f; } }
        float LineHeight { get { return (fontSize > 0 ? fontSize : DefaultFontSize) * 1.3f; } }

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content == null || content.text == null ? string.Empty : content.text).Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharWidth + 2 * Padding, lines.Length * LineHeight + 2 * Padding);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            string[] lines = (content == null || content.text == null ? string.Empty : content.text).Split('\n');
            int count = 0;
            int perLine = Math.Max(1, (int)((width - 2 * Padding) / CharWidth));
            foreach (string l in lines) count += wordWrap ? Math.Max(1, (l.Length + perLine - 1) / perLine) : 1;
            return count * LineHeight + 2 * Padding;
        }

        /// <summary>A style named in the current skin (Unity lets a style be given by its name).</summary>
        public static implicit operator GUIStyle(string str)
        {
            return GUI.skin.FindStyle(str) ?? new GUIStyle { name = str };
        }
    }

    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

        internal static GUISkin CreateDefault() { return new GUISkin(); }

        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { box, label, button, textField })
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            foreach (GUIStyle s in customStyles)
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
    }

    public class GUIContent
    {
        public GUIContent() { text = string.Empty; }
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
        public Texture image { get; set; }
    }

    public class GUIUtility
    {
        /// <summary>Rotation is not drawn by this stand-in: controls are recorded unrotated.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8 }

    /// <summary>The GUI event. Each frame runs one GUI pass that both lays out and draws (and takes the
    /// frame's click), so the current event is always a Layout one.</summary>
    public class Event
    {
        static readonly Event layout = new Event();
        public static Event current { get { return layout; } }
        public EventType type { get { return EventType.Layout; } }
    }
}
