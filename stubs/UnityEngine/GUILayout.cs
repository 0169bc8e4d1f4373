// Part of the stand-in of the Unity engine: automatic GUI layout, laid out top-down in a simple way.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Places each control at the cursor of the innermost layout group (vertical groups stack controls
    /// downwards at the group's full width, horizontal groups place them rightwards at their text's
    /// width) and draws it with <see cref="GUI"/>. FlexibleSpace takes no room.
    /// </summary>
    public class GUILayout
    {
        internal const float Padding = 6, TitleHeight = 20, Spacing = 4;

        class Layout
        {
            public bool horizontal;
            public float x, y, width, height;   // room given
            public float cx, cy;                // cursor
            public float usedW, usedH;          // room taken
            public bool ownsGroup;              // area or scroll view: pops a GUI group too
            public GUILayoutOption[] options;
            public int index, tailOf = -1;      // order among the frame's groups; the ExpandHeight group before the tail
            public float tailFrom;
        }

        static readonly List<Layout> stack = new List<Layout>();
        // The room the controls after each ExpandHeight group took last frame, which it leaves them (Unity measures them first).
        static readonly Dictionary<int, float> tails = new Dictionary<int, float>();
        static int groups;

        static Layout Top { get { return stack[stack.Count - 1]; } }

        internal static void BeginFrame()
        {
            stack.Clear();
            stack.Add(new Layout { width = Screen.width, height = Screen.height });
            groups = 0;
        }

        internal static void PushArea(Rect r)
        {
            stack.Add(new Layout { x = r.x, y = r.y, cx = r.x, cy = r.y, width = r.width, height = r.height });
        }

        /// <summary>Ends an area and returns the room its controls took.</summary>
        internal static Vector2 PopArea()
        {
            if (stack.Count <= 1) return new Vector2(0, 0);
            Layout g = Top;
            stack.RemoveAt(stack.Count - 1);
            return new Vector2(g.usedW, g.usedH);
        }

        static float? Option(GUILayoutOption[] options, GUILayoutOption.Kind kind)
        {
            if (options != null)
                foreach (GUILayoutOption o in options)
                    if (o != null && o.kind == kind) return o.value;
            return null;
        }

        /// <summary>Takes room for a control of natural size (w, h) and returns its rect in the GUI group.</summary>
        static Rect Take(float w, float h, GUILayoutOption[] options)
        {
            Layout g = Top;
            float width = Option(options, GUILayoutOption.Kind.Width)
                ?? (!g.horizontal ? g.width : Option(options, GUILayoutOption.Kind.ExpandWidth) == 1 ? Math.Max(w, g.x + g.width - g.cx) : w);
            float height = Option(options, GUILayoutOption.Kind.Height) ?? h;
            Rect r = new Rect(g.cx, g.cy, width, height);
            Advance(g, width, height);
            return r;
        }

        static void Advance(Layout g, float width, float height)
        {
            if (g.horizontal)
            {
                g.cx += width + Spacing;
                g.usedW = g.cx - g.x;
                g.usedH = Math.Max(g.usedH, height);
            }
            else
            {
                g.cy += height + Spacing;
                g.usedH = g.cy - g.y;
                g.usedW = Math.Max(g.usedW, width);
            }
        }

        static Rect TakeText(string text, GUIStyle style, GUILayoutOption[] options)
        {
            GUIStyle s = style ?? GUI.skin.label;
            Vector2 size = s.CalcSize(new GUIContent(text));
            float width = Option(options, GUILayoutOption.Kind.Width) ?? (Top.horizontal ? size.x : Top.width);
            return Take(size.x, s.CalcHeight(new GUIContent(text), width), options);
        }

        static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            Layout p = Top;
            float width = Option(options, GUILayoutOption.Kind.Width) ?? (p.horizontal ? p.x + p.width - p.cx : p.width);
            float tail;
            if (!tails.TryGetValue(groups, out tail) || Option(options, GUILayoutOption.Kind.ExpandHeight) != 1) tail = 0;
            float height = Option(options, GUILayoutOption.Kind.Height) ?? (p.y + p.height - p.cy - tail);
            stack.Add(new Layout { horizontal = horizontal, x = p.cx, y = p.cy, cx = p.cx, cy = p.cy, width = width, height = height, options = options, index = groups++ });
        }

        static void EndGroup()
        {
            if (stack.Count <= 1) return;
            Layout g = Top;
            stack.RemoveAt(stack.Count - 1);
            if (g.ownsGroup) GUI.PopGroup();
            float width = Option(g.options, GUILayoutOption.Kind.Width) ?? (Top.horizontal ? g.usedW : g.width);
            float height = Option(g.options, GUILayoutOption.Kind.Height) ?? (g.ownsGroup ? g.height : g.usedH);
            Advance(Top, width, height);
            EndTail(g);
            if (Option(g.options, GUILayoutOption.Kind.ExpandHeight) == 1) { Top.tailOf = g.index; Top.tailFrom = Top.cy; }
        }

        static void EndTail(Layout g) { if (g.tailOf >= 0) tails[g.tailOf] = g.cy - g.tailFrom; }

        // ---- options ----

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Kind.Width, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Kind.Height, height); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1 : 0); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Kind.ExpandHeight, expand ? 1 : 0); }

        // ---- groups ----

        public static void BeginArea(Rect screenRect) { BeginArea(screenRect, string.Empty, null); }
        public static void BeginArea(Rect screenRect, string text, GUIStyle style)
        {
            GUI.BeginGroup(screenRect, text, style);
            stack.Add(new Layout { width = screenRect.width, height = screenRect.height, ownsGroup = true });
        }
        public static void EndArea()
        {
            if (stack.Count <= 1) return;
            EndTail(Top);
            stack.RemoveAt(stack.Count - 1);
            GUI.PopGroup();
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { BeginGroup(true, options); }
        /// <summary>
        /// The style is ignored; Unity draws the group's background with it.
        /// </summary>
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { BeginGroup(true, options); }
        public static void EndHorizontal() { EndGroup(); }
        public static void BeginVertical(params GUILayoutOption[] options) { BeginGroup(false, options); }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { BeginGroup(false, options); }
        public static void EndVertical() { EndGroup(); }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            BeginGroup(false, options);
            Layout g = Top;
            GUI.PushGroup(new Rect(g.x, g.y, g.width, g.height), scrollPosition.x, scrollPosition.y, GUI.CurrentWindow);
            g.ownsGroup = true;
            g.x = g.y = g.cx = g.cy = 0;
            return scrollPosition;
        }
        /// <summary>
        /// Both always-show flags are ignored, no scrollbars are recorded and the position comes
        /// back unchanged; Unity returns it as the user scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            return BeginScrollView(scrollPosition, options);
        }
        public static void EndScrollView() { EndGroup(); }

        public static void Space(float pixels) { Advance(Top, Top.horizontal ? pixels : 0, Top.horizontal ? 0 : pixels); }
        public static void FlexibleSpace() { }

        /// <summary>
        /// The options are ignored, as is any image in the content, of which only the text becomes
        /// the title.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, GUIContent content, params GUILayoutOption[] options)
        {
            return GUI.DoWindow(id, screenRect, func, content == null ? null : content.text, true);
        }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.DoWindow(id, screenRect, func, content == null ? null : content.text, true);
        }

        // ---- controls ----

        public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(TakeText(text, null, options), text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Label(TakeText(text, style, options), text, style); }

        public static void Label(Texture image, params GUILayoutOption[] options)
        {
            GUI.Label(Take(image == null ? 0 : image.width, image == null ? 0 : image.height, options), image);
        }

        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(TakeText(text, GUI.skin.button, options), text); }

        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            return GUI.Field("TextField", TakeText(text, GUI.skin.textField, options), text, maxLength, false);
        }

        /// <summary>
        /// maskChar is ignored; the field is always masked with asterisks, while Unity masks it
        /// with the given character.
        /// </summary>
        public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options)
        {
            return GUI.Field("PasswordField", TakeText(password, GUI.skin.textField, options), password, maxLength, true);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            // The natural size is fixed at 100 by 12 instead of coming from the skin's
            // horizontalSlider style as in Unity.
            return GUI.Slider(Take(100, 12, options), value, leftValue, rightValue);
        }
    }

    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, ExpandWidth, ExpandHeight }
        internal readonly Kind kind;
        internal readonly float value;
        internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
    }
}
