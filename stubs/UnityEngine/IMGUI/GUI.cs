// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUISkin, GUIStyle, GUIStyleState, TextAnchor): styles as values, drawing does nothing.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUI
    {
        private static GUISkin s_Skin;

        public static GUISkin skin => s_Skin ??= new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
    }

    public sealed class GUILayoutOption { }

    public class GUISkin : Object
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// Copies only the alignment, font size and normal state. Unity's copy takes every setting.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }
}
