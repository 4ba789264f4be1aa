// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin, Font) and
// UnityEngine.UI components (Graphic, Image, Text). Nothing is drawn: GUI calls record their text for
// FrameDriver.Drawn, and GUI.Button returns true for a click queued with FrameDriver.Click.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
    public enum TextClipping { Overflow = 0, Clip = 1 }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public bool dynamic => true;
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
        public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
        public Texture2D background { get; set; }
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public Vector2 contentOffset { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy();
            padding = other.padding.Copy(); margin = other.margin.Copy(); border = other.border.Copy(); overflow = other.overflow.Copy();
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            richText = other.richText; clipping = other.clipping; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; contentOffset = other.contentOffset;
        }
        public static GUIStyle none => new GUIStyle();
        public float lineHeight => (fontSize > 0 ? fontSize : 13) * 1.2f;
        public Vector2 CalcSize(GUIContent content)
        {
            int fs = fontSize > 0 ? fontSize : 13;
            int len = content?.text?.Length ?? 0;
            return new Vector2(len * fs * 0.55f + padding.horizontal, lineHeight + padding.vertical);
        }
        public float CalcHeight(GUIContent content, float width)
        {
            float w = CalcSize(content).x;
            int lines = wordWrap && width > 0 ? Math.Max(1, (int)Math.Ceiling(w / width)) : 1;
            return lines * lineHeight + padding.vertical;
        }
        public static implicit operator GUIStyle(string str) => GUI.skin.FindStyle(str) ?? new GUIStyle { name = str };
        public override string ToString() => "GUIStyle '" + name + "'";
    }

    public class GUIContent
    {
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
        public static GUIContent none { get; } = new GUIContent("");
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea", wordWrap = true };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window", alignment = TextAnchor.UpperCenter };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        public GUIStyle FindStyle(string styleName)
        {
            foreach (var s in new[] { box, label, button, toggle, textField, textArea, window, horizontalSlider })
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            foreach (var s in customStyles) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
        public GUIStyle GetStyle(string styleName) => FindStyle(styleName) ?? new GUIStyle();
    }

    public static class GUI
    {
        internal static readonly List<string> s_drawn = new List<string>();
        internal static readonly List<string> s_queuedClicks = new List<string>();
        internal static List<string> s_clicks = new List<string>();
        static GUISkin s_default, s_skin;

        public static GUISkin skin { get => s_skin ?? (s_skin = Default); set => s_skin = value; }
        static GUISkin Default => s_default ??= new GUISkin { name = "GameSkin", font = new Font("LegacyRuntime") };
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = "";

        internal static void ResetState() { color = backgroundColor = contentColor = Color.white; enabled = true; changed = false; s_skin = null; }
        internal static void Record(string text) { if (!string.IsNullOrEmpty(text)) s_drawn.Add(text); }
        internal static bool TakeClick(string text)
        {
            if (string.IsNullOrEmpty(text) || !enabled) return false;
            int i = s_clicks.FindIndex(c => c == text);
            if (i < 0) i = s_clicks.FindIndex(c => c.Length > 0 && text.Contains(c));
            if (i < 0) return false;
            s_clicks.RemoveAt(i);
            changed = true;
            return true;
        }

        public static void Label(Rect position, string text) => Record(text);
        public static void Label(Rect position, string text, GUIStyle style) => Record(text);
        public static void Label(Rect position, GUIContent content) => Record(content?.text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record(content?.text);
        public static void Label(Rect position, Texture image) => DrawTexture(position, image);
        public static void Box(Rect position, string text) => Record(text);
        public static void Box(Rect position, string text, GUIStyle style) => Record(text);
        public static void Box(Rect position, GUIContent content) => Record(content?.text);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Record(content?.text);
        public static bool Button(Rect position, string text) { Record(text); return TakeClick(text); }
        public static bool Button(Rect position, string text, GUIStyle style) { Record(text); return TakeClick(text); }
        public static bool Button(Rect position, GUIContent content) { Record(content?.text); return TakeClick(content?.text); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { Record(content?.text); return TakeClick(content?.text); }
        public static bool Toggle(Rect position, bool value, string text) { Record(text); return TakeClick(text) ? !value : value; }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Toggle(position, value, text);
        public static bool Toggle(Rect position, bool value, GUIContent content) => Toggle(position, value, content?.text);
        public static string TextField(Rect position, string text) { Record(text); return text; }
        public static string TextField(Rect position, string text, GUIStyle style) { Record(text); return text; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
        public static void DrawTexture(Rect position, Texture image) { if (image != null) Record("[texture " + image.name + "]"); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => DrawTexture(position, image);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => DrawTexture(position, image);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) => DrawTexture(position, image);
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public virtual void SetAllDirty() { }
        public virtual void SetNativeSize() { }
    }
    public class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => m_override ?? sprite; set => m_override = value; }
        Sprite m_override;
        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_fill; set => m_fill = Mathf.Clamp01(value); }
        float m_fill = 1f;
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
    }
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public float lineSpacing { get; set; } = 1f;
    }
}
