// Part of the stand-in of the Unity engine: immediate-mode GUI that records the controls of each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Nothing is painted: every control drawn in a frame is recorded (kind, screen rect, text) so the
    /// Player can print the screen as text. A fed click (Input.FeedClick, or finger 0 going down and up)
    /// goes, on release as in Unity, to the first enabled clickable control drawn under both the press and
    /// the release, inside the front-most window (last frame's windows) that holds the point, if any. Fed
    /// text (Input.FeedText) goes to the text field last clicked, else to the first text field drawn.
    /// </summary>
    public class GUI
    {
        /// <summary>One control drawn in a frame; Rect is in screen GUI coordinates (origin top-left).</summary>
        public sealed class Control
        {
            public string Kind { get; internal set; }
            public Rect Rect { get; internal set; }
            public string Text { get; internal set; }
            public string Name { get; internal set; }
            public bool Enabled { get; internal set; }
            public bool Visible { get; internal set; }
            public int WindowId { get; internal set; }
            public int Depth { get; internal set; }

            public override string ToString()
            {
                StringBuilder s = new StringBuilder();
                s.Append(Kind).Append(' ').Append(string.Format(CultureInfo.InvariantCulture, "[{0:0.#},{1:0.#} {2:0.#}x{3:0.#}]", Rect.x, Rect.y, Rect.width, Rect.height));
                if (!string.IsNullOrEmpty(Text)) s.Append(" \"").Append(Text.Replace("\n", "\\n")).Append('"');
                if (Name != null) s.Append(" name=").Append(Name);
                if (WindowId >= 0 && Kind != "Window") s.Append(" window=").Append(WindowId);
                if (!Enabled) s.Append(" disabled");
                if (!Visible) s.Append(" hidden");
                return s.ToString();
            }
        }

        public delegate void WindowFunction(int id);

        struct Group { public float ox, oy; public Rect clip; public int window; }

        static List<Control> current = new List<Control>();
        static List<Control> last = new List<Control>();
        static readonly List<Group> groups = new List<Group>();
        static readonly List<int> windowOrder = new List<int>();
        static readonly Dictionary<int, Rect> windowRects = new Dictionary<int, Rect>();
        static Dictionary<int, Rect> lastWindowRects = new Dictionary<int, Rect>();
        static bool clicked;
        static Vector2 clickPoint, pressPoint;
        static int clickWindow = -1;
        static int focusedField = -1;
        static bool textTaken;
        static string nextName;
        static GUISkin skinValue;

        /// <summary>The controls drawn in the last finished frame, in drawing order.</summary>
        public static IList<Control> LastFrameControls { get { return last.AsReadOnly(); } }

        /// <summary>The last finished frame as text, one control a line.</summary>
        public static string DumpLastFrame()
        {
            StringBuilder s = new StringBuilder();
            foreach (Control c in last) s.Append(c).Append('\n');
            return s.ToString();
        }

        internal static void BeginFrame()
        {
            current = new List<Control>();
            groups.Clear();
            groups.Add(new Group { clip = new Rect(0, 0, Screen.width, Screen.height), window = -1 });
            windowRects.Clear();
            enabled = true;
            color = new Color(1, 1, 1, 1);
            depth = 0;
            nextName = null;
            textTaken = false;
            clicked = Input.GuiClick(out clickPoint, out pressPoint);
            clickWindow = -1;
            if (clicked)
            {
                focusedField = -1;
                for (int i = windowOrder.Count - 1; i >= 0; i--)
                {
                    Rect r;
                    if (lastWindowRects.TryGetValue(windowOrder[i], out r) && Inside(r, clickPoint)) { clickWindow = windowOrder[i]; break; }
                }
            }
            GUILayout.BeginFrame();
        }

        internal static void EndFrame()
        {
            last = current;
            lastWindowRects = new Dictionary<int, Rect>(windowRects);
            windowOrder.RemoveAll(id => !windowRects.ContainsKey(id));
        }

        // ---- state ----

        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = new Color(1, 1, 1, 1);
        public static int depth { get; set; }

        public static GUISkin skin
        {
            get { return skinValue ?? (skinValue = GUISkin.CreateDefault()); }
            set { skinValue = value; }
        }

        public static void SetNextControlName(string name) { nextName = name; }

        // ---- recording and hit testing ----

        static bool Inside(Rect r, Vector2 p) { return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height; }

        static Control Record(string kind, Rect rect, string text)
        {
            Group g = groups[groups.Count - 1];
            Rect screen = new Rect(rect.x + g.ox, rect.y + g.oy, rect.width, rect.height);
            // GUI.color tints nothing here, unlike Unity, which tints controls with it; only its
            // alpha counts, as a zero alpha marks the recorded control hidden.
            Control c = new Control
            {
                Kind = kind, Rect = screen, Text = text, Name = nextName, Enabled = enabled,
                Visible = color.a > 0 && screen.x < g.clip.x + g.clip.width && screen.x + screen.width > g.clip.x
                    && screen.y < g.clip.y + g.clip.height && screen.y + screen.height > g.clip.y,
                WindowId = g.window, Depth = depth,
            };
            nextName = null;
            current.Add(c);
            return c;
        }

        /// <summary>True when this frame's click falls on the control and nothing took it before.</summary>
        static bool Hit(Control c)
        {
            Group g = groups[groups.Count - 1];
            if (!clicked || !c.Enabled || g.window != clickWindow || !Inside(c.Rect, clickPoint) || !Inside(c.Rect, pressPoint) || !Inside(g.clip, clickPoint)) return false;
            clicked = false;
            return true;
        }

        static string TextOf(GUIContent content)
        {
            if (content == null) return string.Empty;
            if (!string.IsNullOrEmpty(content.text) || content.image == null) return content.text;
            return "<" + content.image.name + ">";
        }

        static string TextOf(string text, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(text) || style == null || style.normal.background == null) return text;
            return "<" + style.normal.background.name + ">";
        }

        // ---- groups and scroll views ----

        internal static void PushGroup(Rect rect, float scrollX, float scrollY, int window)
        {
            Group g = groups[groups.Count - 1];
            float x = rect.x + g.ox, y = rect.y + g.oy;
            float x0 = Math.Max(x, g.clip.x), y0 = Math.Max(y, g.clip.y);
            float x1 = Math.Min(x + rect.width, g.clip.x + g.clip.width), y1 = Math.Min(y + rect.height, g.clip.y + g.clip.height);
            groups.Add(new Group { ox = x - scrollX, oy = y - scrollY, clip = new Rect(x0, y0, Math.Max(0, x1 - x0), Math.Max(0, y1 - y0)), window = window });
        }

        internal static int CurrentWindow { get { return groups[groups.Count - 1].window; } }

        internal static void PopGroup() { if (groups.Count > 1) groups.RemoveAt(groups.Count - 1); }

        public static void BeginGroup(Rect position) { BeginGroup(position, string.Empty, null); }
        public static void BeginGroup(Rect position, string text) { BeginGroup(position, text, null); }
        /// <summary>
        /// The style is ignored; in Unity it draws the group's background.
        /// </summary>
        public static void BeginGroup(Rect position, string text, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(text)) Record("Group", position, text);
            PushGroup(position, 0, 0, CurrentWindow);
        }
        public static void EndGroup() { PopGroup(); }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            PushGroup(position, scrollPosition.x - viewRect.x, scrollPosition.y - viewRect.y, CurrentWindow);
            return scrollPosition;
        }
        /// <summary>
        /// The scrollbar styles are ignored and no scrollbars are recorded; the scroll position
        /// comes back unchanged, whereas Unity returns it as moved by the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            return BeginScrollView(position, scrollPosition, viewRect);
        }
        public static void EndScrollView() { PopGroup(); }

        // ---- windows ----

        internal static Rect DoWindow(int id, Rect rect, WindowFunction func, string title, bool layout)
        {
            Control window = Record("Window", rect, title);
            window.WindowId = id;
            if (!windowOrder.Contains(id)) windowOrder.Add(id);
            Group g = groups[groups.Count - 1];
            windowRects[id] = new Rect(rect.x + g.ox, rect.y + g.oy, rect.width, rect.height);
            PushGroup(rect, 0, 0, id);
            if (layout) GUILayout.PushArea(new Rect(GUILayout.Padding, GUILayout.TitleHeight, rect.width - 2 * GUILayout.Padding, rect.height - GUILayout.TitleHeight - GUILayout.Padding));
            // The window function runs here at once, inside the caller's drawing; Unity calls
            // window functions after the rest of the GUI pass, so windows draw over it.
            try { func(id); }
            finally
            {
                if (layout)
                {
                    // A layout window grows to fit what it laid out, as in Unity.
                    Vector2 used = GUILayout.PopArea();
                    rect.width = Math.Max(rect.width, used.x + 2 * GUILayout.Padding);
                    rect.height = Math.Max(rect.height, GUILayout.TitleHeight + used.y + GUILayout.Padding);
                    window.Rect = windowRects[id] = new Rect(rect.x + g.ox, rect.y + g.oy, rect.width, rect.height);
                }
                PopGroup();
            }
            return rect;
        }

        public static void BringWindowToFront(int windowID)
        {
            windowOrder.Remove(windowID);
            windowOrder.Add(windowID);
        }

        // ---- controls ----

        public static void Label(Rect position, string text) { Record("Label", position, text); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, TextOf(text, style)); }
        public static void Label(Rect position, GUIContent content) { Record("Label", position, TextOf(content)); }
        /// <summary>
        /// The style is ignored; Unity draws the label with it.
        /// </summary>
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Record("Label", position, TextOf(content)); }
        public static void Label(Rect position, Texture image) { Record("Label", position, image == null ? null : "<" + image.name + ">"); }

        public static void Box(Rect position, string text) { Record("Box", position, text); }
        public static void Box(Rect position, string text, GUIStyle style) { Record("Box", position, TextOf(text, style)); }
        public static void Box(Rect position, GUIContent content) { Record("Box", position, TextOf(content)); }
        public static void Box(Rect position, Texture image) { Record("Box", position, image == null ? null : "<" + image.name + ">"); }

        public static void DrawTexture(Rect position, Texture image) { Record("Texture", position, image == null ? null : "<" + image.name + ">"); }
        /// <summary>
        /// texCoords is ignored and the whole texture is recorded, while Unity draws only the given
        /// part of the texture.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { DrawTexture(position, image); }

        public static bool Button(Rect position, string text) { return Hit(Record("Button", position, text)); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Hit(Record("Button", position, TextOf(text, style))); }
        public static bool Button(Rect position, GUIContent content) { return Hit(Record("Button", position, TextOf(content))); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Hit(Record("Button", position, TextOf(content))); }
        public static bool Button(Rect position, Texture image) { return Hit(Record("Button", position, image == null ? null : "<" + image.name + ">")); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, image); }

        public static string TextField(Rect position, string text) { return Field("TextField", position, text, -1, false); }
        public static string TextField(Rect position, string text, int maxLength) { return Field("TextField", position, text, maxLength, false); }
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Field("TextField", position, text, maxLength, false); }
        public static string TextField(Rect position, string text, GUIStyle style) { return Field("TextField", position, text, -1, false); }

        internal static string Field(string kind, Rect position, string text, int maxLength, bool secret)
        {
            Control c = Record(kind, position, secret ? new string('*', (text ?? string.Empty).Length) : text);
            int ordinal = current.Count - 1;
            if (Hit(c)) focusedField = ordinal;
            string fed = Input.FrameText;
            if (fed == null || textTaken || !c.Enabled || (focusedField >= 0 && focusedField != ordinal)) return text;
            textTaken = true;
            if (maxLength >= 0 && fed.Length > maxLength) fed = fed.Substring(0, maxLength);
            c.Text = secret ? new string('*', fed.Length) : fed;
            return fed;
        }

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
        {
            int rows = Math.Max(1, (texts.Length + xCount - 1) / xCount);
            float w = position.width / xCount, h = position.height / rows;
            int result = selected;
            for (int i = 0; i < texts.Length; i++)
            {
                Rect cell = new Rect(position.x + (i % xCount) * w, position.y + (i / xCount) * h, w, h);
                if (Hit(Record(i == selected ? "GridCell*" : "GridCell", cell, texts[i]))) result = i;
            }
            return result;
        }

        /// <summary>
        /// size is ignored: a click maps the full width of the rect onto leftValue to rightValue,
        /// while Unity's scrollbar reserves size for the thumb, so its value stops at rightValue
        /// minus size.
        /// </summary>
        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
        {
            return Slide(Record("Scrollbar", position, value.ToString(CultureInfo.InvariantCulture)), value, leftValue, rightValue);
        }

        internal static float Slider(Rect position, float value, float left, float right)
        {
            return Slide(Record("Slider", position, value.ToString(CultureInfo.InvariantCulture)), value, left, right);
        }

        static float Slide(Control c, float value, float left, float right)
        {
            // The value changes only when a click is released on the control, jumping to where it
            // landed; there is no dragging as in Unity.
            if (!Hit(c)) return value;
            float v = left + (clickPoint.x - c.Rect.x) / c.Rect.width * (right - left);
            c.Text = v.ToString(CultureInfo.InvariantCulture);
            return v;
        }
    }
}
