// Stand-in for the Unity engine: Time (advanced by EngineLoop).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static float s_realtime;
        internal static float s_levelLoadTime;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        internal static float fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal const float maximumDeltaTime = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
        /// <summary>
        /// Never below unscaledTime and never decreasing here; Unity reads the real clock alone.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get
            {
                float r = Math.Max((float)s_clock.Elapsed.TotalSeconds, unscaledTime);
                if (r > s_realtime) s_realtime = r;
                return s_realtime;
            }
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = smoothDeltaTime = fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
            s_levelLoadTime = 0f;
            s_realtime = 0f;
            s_clock.Restart();
        }
    }
}
