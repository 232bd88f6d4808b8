// Stand-in for the Unity engine: Application (paths under one folder the host sets, Quit).
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }

    public static class Application
    {
        static string s_root;
        internal static bool s_quit;

        internal static string Root
        {
            get { return s_root ?? (s_root = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData")); }
            set { s_root = Path.GetFullPath(value); }
        }
        static string Dir(string sub) { string d = Path.Combine(Root, sub); Directory.CreateDirectory(d); return d.Replace('\\', '/'); }

        public static string dataPath { get { return Dir("Data"); } }
        public static string persistentDataPath { get { return Dir("Persistent"); } }
        public static string streamingAssetsPath { get { return Dir("Data/StreamingAssets"); } }
        public static string temporaryCachePath { get { return Dir("Temp"); } }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }

        /// <summary>
        /// This stub only sets a flag, whereas Unity ends the player.
        /// </summary>
        public static void Quit() { s_quit = true; }
        internal static void Reset() { s_quit = false; }
    }
}
