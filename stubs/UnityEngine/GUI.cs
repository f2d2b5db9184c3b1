// Stand-in for Unity's engine (UnityEngine): immediate-mode GUI (GUI, GUIStyle, GUIContent,
// GUISkin, Event, GL). Each control drawn in the frame's OnGUI pass is recorded for the host; a Button
// takes the touch that began inside its rect as drawn then, and is clicked when that touch ends inside it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // What one IMGUI call drew in the last OnGUI pass (not part of Unity's API; read by the host).
    public class GuiRecord
    {
        public string Kind, Text, Name;
        public Rect Rect;
        public float Value;
        public override string ToString() { return Kind + " " + (Name ?? "-") + " " + Rect + " \"" + Text + "\"" + (Kind == "Slider" || Kind == "Toggle" ? " = " + Value : ""); }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, DragUpdated, DragPerform, Ignore = 11, Used = 12 }

    public static class GUI
    {
        internal static List<GuiRecord> s_Records = new List<GuiRecord>(), s_Last = new List<GuiRecord>();
        internal static Vector2? s_Press, s_Release; // where touch 0 began or ended this frame
        static bool s_ClickUsed;
        static MonoBehaviour s_HotOwner; static int s_Id, s_HotId; // the control that took the press (Unity's hotControl): the n-th of its script's OnGUI
        internal static readonly Dictionary<string, string> s_Typed = new Dictionary<string, string>();
        internal static readonly Dictionary<string, float> s_Sliders = new Dictionary<string, float>();
        static readonly Dictionary<MonoBehaviour, int> s_Depths = new Dictionary<MonoBehaviour, int>(ReferenceEqualityComparer.Instance);
        internal static MonoBehaviour s_Current;
        static string s_NextName;
        static GUISkin s_Skin;

        public static bool enabled = true;
        public static GUISkin skin { get { return s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); } set { s_Skin = value; } }
        public static int depth
        {
            get { int d; return s_Current != null && s_Depths.TryGetValue(s_Current, out d) ? d : 0; }
            set { if (s_Current != null) s_Depths[s_Current] = value; }
        }

        internal static void Reset() { s_Records = new List<GuiRecord>(); s_Last = new List<GuiRecord>(); s_Press = s_Release = null; s_HotId = 0; s_Typed.Clear(); s_Sliders.Clear(); s_Depths.Clear(); s_Current = null; s_Skin = null; }
        internal static int DepthOf(MonoBehaviour b) { int d; return s_Depths.TryGetValue(b, out d) ? d : 0; }
        /// <summary>
        /// The event type stays Repaint for the whole pass. Unity calls OnGUI once per event, with
        /// Layout, Repaint and input event types, so scripts that branch on Event.current.type see
        /// only the Repaint branch here.
        /// </summary>
        internal static void BeginPass() { s_Records = new List<GuiRecord>(); s_ClickUsed = false; Event.s_Current = new Event { type = EventType.Repaint }; }
        internal static void EndPass() { if (s_Release != null) s_HotId = 0; s_Last = s_Records; s_Current = null; Event.s_Current = null; }
        internal static void ResetState()
        {
            enabled = true; s_NextName = null; s_Id = 0;
            Event.s_Current.mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        }

        static GuiRecord Record(string kind, Rect r, string text, float value = 0)
        {
            GuiRecord g = new GuiRecord { Kind = kind, Rect = r, Text = text, Name = s_NextName, Value = value };
            s_NextName = null;
            s_Records.Add(g);
            return g;
        }
        static bool Clicked(GuiRecord g)
        {
            int id = ++s_Id;
            if (!enabled || s_ClickUsed) return false;
            if (s_Press != null && g.Rect.Contains(s_Press.Value)) { s_ClickUsed = true; s_HotOwner = s_Current; s_HotId = id; }
            else if (s_Release != null && s_HotId == id && ReferenceEquals(s_HotOwner, s_Current)) { s_ClickUsed = true; s_HotId = 0; return g.Rect.Contains(s_Release.Value); }
            return false;
        }
        static string Text(GUIContent c) { return c == null ? "" : c.text; }
        static string Text(Texture t) { return t != null ? "[" + t.name + "]" : ""; }

        public static void SetNextControlName(string name) { s_NextName = name; }

        public static void Label(Rect r, string text) { Record("Label", r, text); }
        /// <summary>
        /// The style argument is ignored here, as in every overload that takes a GUIStyle: the
        /// control is only recorded. Unity draws with the style's font, colours and alignment.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle style) { Record("Label", r, text); }
        public static void Label(Rect r, GUIContent c) { Record("Label", r, Text(c)); }
        public static void Label(Rect r, GUIContent c, GUIStyle style) { Record("Label", r, Text(c)); }
        public static void Label(Rect r, Texture t) { Record("Label", r, Text(t)); }
        public static void Label(Rect r, Texture t, GUIStyle style) { Record("Label", r, Text(t)); }
        public static void DrawTexture(Rect r, Texture t) { Record("Texture", r, Text(t)); }
        /// <summary>
        /// The scale mode and, in the two overloads below, alphaBlend and aspect are ignored, and
        /// only the rect and texture name are recorded. Unity uses them to fit and blend the image.
        /// </summary>
        public static void DrawTexture(Rect r, Texture t, ScaleMode m) { Record("Texture", r, Text(t)); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend) { Record("Texture", r, Text(t)); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend, float aspect) { Record("Texture", r, Text(t)); }

        public static bool Button(Rect r, string text) { return Clicked(Record("Button", r, text)); }
        public static bool Button(Rect r, string text, GUIStyle style) { return Clicked(Record("Button", r, text)); }
        public static bool Button(Rect r, GUIContent c) { return Clicked(Record("Button", r, Text(c))); }
        public static bool Button(Rect r, GUIContent c, GUIStyle style) { return Clicked(Record("Button", r, Text(c))); }
        public static bool Button(Rect r, Texture t) { return Clicked(Record("Button", r, Text(t))); }
        public static bool Button(Rect r, Texture t, GUIStyle style) { return Clicked(Record("Button", r, Text(t))); }
        /// <summary>
        /// Reads touch 0 straight from Input.touches, whereas Unity's controls work from Event
        /// input. This is true while that touch is down inside the rect, wherever it began.
        /// </summary>
        static bool Held(GuiRecord g)
        {
            if (!enabled) return false;
            foreach (Touch t in Input.touches)
                if (t.fingerId == 0 && t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled && g.Rect.Contains(new Vector2(t.position.x, Screen.height - t.position.y))) return true;
            return false;
        }
        public static bool RepeatButton(Rect r, string text) { return Held(Record("RepeatButton", r, text)); }
        public static bool RepeatButton(Rect r, string text, GUIStyle style) { return Held(Record("RepeatButton", r, text)); }
        public static bool RepeatButton(Rect r, GUIContent c) { return Held(Record("RepeatButton", r, Text(c))); }
        public static bool RepeatButton(Rect r, GUIContent c, GUIStyle style) { return Held(Record("RepeatButton", r, Text(c))); }
        public static bool RepeatButton(Rect r, Texture t, GUIStyle style) { return Held(Record("RepeatButton", r, Text(t))); }
        public static bool Toggle(Rect r, bool value, string text) { return Toggle(r, value, new GUIContent(text), null); }
        public static bool Toggle(Rect r, bool value, string text, GUIStyle style) { return Toggle(r, value, new GUIContent(text), style); }
        public static bool Toggle(Rect r, bool value, GUIContent c) { return Toggle(r, value, c, null); }
        public static bool Toggle(Rect r, bool value, GUIContent c, GUIStyle style) { return Clicked(Record("Toggle", r, Text(c), value ? 1 : 0)) ? !value : value; }

        /// <summary>
        /// The text changes only when the host has put a value under the name given by
        /// SetNextControlName. There is no keyboard focus or editing as in Unity, and an unnamed
        /// field always returns its input unchanged.
        /// </summary>
        static string Field(string kind, Rect r, string text, int maxLength)
        {
            GuiRecord g = Record(kind, r, text);
            string typed;
            if (g.Name != null && s_Typed.TryGetValue(g.Name, out typed))
            {
                s_Typed.Remove(g.Name);
                if (maxLength >= 0 && typed.Length > maxLength) typed = typed.Substring(0, maxLength);
                g.Text = text = typed;
            }
            return text;
        }
        public static string TextField(Rect r, string text) { return Field("TextField", r, text, -1); }
        public static string TextField(Rect r, string text, int maxLength) { return Field("TextField", r, text, maxLength); }
        public static string TextField(Rect r, string text, GUIStyle style) { return Field("TextField", r, text, -1); }
        public static string TextField(Rect r, string text, int maxLength, GUIStyle style) { return Field("TextField", r, text, maxLength); }

        /// <summary>
        /// The value changes only through a host-set entry under the control's name. Dragging the
        /// thumb does nothing here, unlike in Unity.
        /// </summary>
        static float Slider(Rect r, float value, float a, float b)
        {
            GuiRecord g = Record("Slider", r, "", value);
            float v;
            if (g.Name != null && s_Sliders.TryGetValue(g.Name, out v)) { s_Sliders.Remove(g.Name); g.Value = value = Mathf.Clamp(v, Math.Min(a, b), Math.Max(a, b)); }
            return value;
        }
        public static float HorizontalSlider(Rect r, float value, float left, float right) { return Slider(r, value, left, right); }
        public static float HorizontalSlider(Rect r, float value, float left, float right, GUIStyle slider, GUIStyle thumb) { return Slider(r, value, left, right); }

    }

    public sealed class Event
    {
        internal static Event s_Current;
        public static Event current { get { return s_Current; } set { s_Current = value; } }
        public EventType type;
        public Vector2 mousePosition;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public Rect Add(Rect r) { return new Rect(r.x - left, r.y - top, r.width + horizontal, r.height + vertical); }
        public Rect Remove(Rect r) { return new Rect(r.x + left, r.y + top, r.width - horizontal, r.height - vertical); }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState(),
            onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true, stretchWidth = true, stretchHeight;
        public Vector2 contentOffset;
        public float fixedWidth, fixedHeight;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            richText = other.richText; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            contentOffset = other.contentOffset; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive); onFocused = Copy(other.onFocused);
            border = Copy(other.border); margin = Copy(other.margin); padding = Copy(other.padding); overflow = Copy(other.overflow);
        }
        static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { textColor = s.textColor, background = s.background }; }
        static RectOffset Copy(RectOffset o) { return new RectOffset(o.left, o.right, o.top, o.bottom); }
        public static implicit operator GUIStyle(string styleName) { return GUI.skin.GetStyle(styleName); }
    }

    public class GUIContent
    {
        public string text = "", tooltip = "";
        public Texture image;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src.text; tooltip = src.tooltip; image = src.image; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle box = new GUIStyle { name = "box" }, label = new GUIStyle { name = "label", wordWrap = true }, textField = new GUIStyle { name = "textfield" },
            textArea = new GUIStyle { name = "textarea" }, button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter }, toggle = new GUIStyle { name = "toggle" },
            window = new GUIStyle { name = "window" }, horizontalSlider = new GUIStyle { name = "horizontalslider" }, horizontalSliderThumb = new GUIStyle { name = "horizontalsliderthumb" },
            verticalSlider = new GUIStyle { name = "verticalslider" }, verticalSliderThumb = new GUIStyle { name = "verticalsliderthumb" };
        public GUIStyle[] customStyles = new GUIStyle[0];
        public GUIStyle FindStyle(string name)
        {
            foreach (GUIStyle s in new[] { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb, verticalSlider, verticalSliderThumb })
                if (string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase)) return s;
            foreach (GUIStyle s in customStyles) if (s != null && string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
        public GUIStyle GetStyle(string name) { return FindStyle(name) ?? new GUIStyle(); }
    }

    public static class GL
    {
        /// <summary>
        /// Empty body: nothing is cleared. Unity clears the current render target's depth and/or
        /// colour.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
