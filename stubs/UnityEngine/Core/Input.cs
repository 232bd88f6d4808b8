// Stand-in for the Unity engine: Input (a device stand-in: keys, axes and mouse fed by the host, see EngineLoop.FeedInput).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly List<KeyCode> s_release = new List<KeyCode>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly List<string> s_pads = new List<string>();
        internal static readonly ConcurrentQueue<string> s_queue = new ConcurrentQueue<string>();

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool mousePresent { get; private set; }
        public static bool anyKey { get { return s_held.Count > 0; } }
        public static bool anyKeyDown { get { return s_down.Count > 0; } }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static string[] GetJoystickNames() { return s_pads.ToArray(); }
        public static float GetAxisRaw(string axisName)
        {
            float v;
            return s_axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        // Applies the lines fed since the last frame: "down KEY", "up KEY", "press KEY" (down for one frame),
        // "axis NAME VALUE", "mouse X Y", "scroll X Y", "pad N NAME" (pad N, from 1, connects with that name), "pad N"
        // (it disconnects: as in Unity, its slot keeps an empty name); KEY is a KeyCode name.
        internal static void BeginFrame()
        {
            s_down.Clear();
            mouseScrollDelta = Vector2.zero;
            foreach (KeyCode k in s_release) s_held.Remove(k);
            s_release.Clear();
            string line;
            while (s_queue.TryDequeue(out line))
            {
                string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                KeyCode k;
                if (w.Length < 2) continue;
                switch (w[0].ToLowerInvariant())
                {
                    case "down":
                    case "press":
                        if (!Enum.TryParse(w[1], true, out k)) break;
                        if (s_held.Add(k)) s_down.Add(k);
                        if (w[0].ToLowerInvariant() == "press") s_release.Add(k);
                        break;
                    case "up":
                        if (Enum.TryParse(w[1], true, out k)) s_held.Remove(k);
                        break;
                    case "axis":
                        if (w.Length > 2) s_axes[w[1]] = F(w[2]);
                        break;
                    case "mouse":
                        if (w.Length > 2) { mousePosition = new Vector3(F(w[1]), F(w[2]), 0f); mousePresent = true; }
                        break;
                    case "scroll":
                        if (w.Length > 2) mouseScrollDelta = new Vector2(F(w[1]), F(w[2]));
                        break;
                    case "pad":
                        int pad;
                        if (!int.TryParse(w[1], out pad) || pad < 1) break;
                        while (s_pads.Count < pad) s_pads.Add("");
                        s_pads[pad - 1] = string.Join(" ", w, 2, w.Length - 2);
                        break;
                }
            }
        }
        static float F(string s) { float f; return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f; }

        internal static void Reset()
        {
            s_held.Clear(); s_down.Clear(); s_release.Clear(); s_axes.Clear(); s_pads.Clear();
            while (s_queue.TryDequeue(out _)) { }
            mousePresent = false;
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }
    }
}
