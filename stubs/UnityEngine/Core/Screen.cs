// Stand-in for the Unity engine: Screen, QualitySettings, Cursor (plain values).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class QualitySettings
    {
        static int s_level = 2;
        public static string[] names { get; } = { "Low", "Medium", "High", "Ultra" };
        /// <summary>
        /// Always 2 here; Unity returns the level currently in use.
        /// </summary>
        public static int GetQualityLevel() { return s_level; }
        public static int vSyncCount { get; set; } = 1;
    }
}

namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
