// Stand-in for the Unity engine: Gizmos, GUI and GUIStyle (debug drawing calls that draw nothing).
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class GUI
    {
        public static Color contentColor { get; set; } = Color.white;
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public sealed class GUIStyle
    {
        public int fontSize { get; set; }
    }
}
