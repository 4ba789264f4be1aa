// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin, Font) and
// UnityEngine.UI components (Graphic, Image). Nothing is drawn: GUI calls record their text for
// FrameDriver.Drawn, and GUI.Button returns true for a click queued with FrameDriver.Click.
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
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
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
        public override string ToString() => "GUIStyle '" + name + "'";
    }

    public class GUIContent
    {
        public string text { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none { get; } = new GUIContent("");
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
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

        internal static void ResetState() { color = backgroundColor = contentColor = Color.white; enabled = true; changed = false; s_skin = null; }
        internal static void Record(string text) { if (!string.IsNullOrEmpty(text)) s_drawn.Add(text); }
        /// <summary>
        /// Clicks ignore position. A queued text first matches a button with exactly that text, or
        /// else the first button whose text contains it, and that button uses it up. Unity's
        /// GUI.Button reacts to the mouse over its rect instead.
        /// </summary>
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

        public static void Label(Rect position, string text, GUIStyle style) => Record(text);
        public static void Box(Rect position, GUIContent content) => Record(content?.text);
        public static bool Button(Rect position, string text, GUIStyle style) { Record(text); return TakeClick(text); }
        public static void DrawTexture(Rect position, Texture image) { if (image != null) Record("[texture " + image.name + "]"); }
        /// <summary>
        /// scaleMode and alphaBlend are ignored and only the texture name is recorded, while Unity
        /// uses them to fit and blend the image in the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => DrawTexture(position, image);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public Sprite sprite { get; set; }
        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
    }
}
