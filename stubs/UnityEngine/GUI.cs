// Stands in for the Unity engine: immediate-mode GUI calls draw nothing; controls return their input.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUILayout
    {
        public static void Space(float pixels) { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static bool Toggle(bool value, string text) => value;
        public static void Label(string text) { }
        public static bool Button(string text) => false;
    }
}
