// Stand-in for UnityEngine (IMGUIModule, TextRenderingModule): fonts, text enums and immediate-mode GUI styles that keep their settings and measure text; gizmos draw nothing.
using System;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7 }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class Font : Object
    {
        public Font() { }
    }

    public class GUIContent
    {
        public string text { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public static GUIContent none => new GUIContent("");
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
            border = Copy(other.border); padding = Copy(other.padding); margin = Copy(other.margin);
            alignment = other.alignment; fontStyle = other.fontStyle; fontSize = other.fontSize; font = other.font;
            wordWrap = other.wordWrap; richText = other.richText;
        }
        static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public Font font { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public static GUIStyle none => new GUIStyle();

        // Text size from its longest line and line count, at about 0.6 of the font size per character.
        public Vector2 CalcSize(GUIContent content)
        {
            // The font, fontStyle, wordWrap and richText settings are ignored here. Unity measures
            // with the font's glyphs and leaves rich text tags out of the size.
            int size = fontSize > 0 ? fontSize : 13;
            string[] lines = (content?.text ?? "").Replace("\r", "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            float w = longest * size * 0.6f + padding.horizontal, h = lines.Length * (float)Math.Ceiling(size * 1.15f) + padding.vertical;
            return new Vector2((float)Math.Ceiling(w), h);
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { padding = new RectOffset(4, 4, 4, 4) };
        public GUIStyle button { get; set; } = new GUIStyle { padding = new RectOffset(6, 6, 3, 3) };
    }

    public class GUI
    {
        static GUISkin s_Skin;
        public static GUISkin skin { get => s_Skin ??= ScriptableObject.CreateInstance<GUISkin>(); set => s_Skin = value; }
        /// <summary>
        /// Labels draw nothing here, while Unity draws them during OnGUI.
        /// </summary>
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawMesh(Mesh mesh, Vector3 position = default, Quaternion rotation = default, Vector3 scale = default) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position = default, Quaternion rotation = default, Vector3 scale = default) { }
    }
}
