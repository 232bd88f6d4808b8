// Stand-in for the Unity engine: SceneManager, Scene, AsyncOperation (a scene brings no content unless the tests give it some).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal float m_progress;
        internal bool m_done;
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_progress; } }
        /// <summary>
        /// Stored but never used to order loads, unlike Unity.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void Finish() { m_progress = 1f; m_done = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int m_handle;
        internal Scene(int handle) { m_handle = handle; }
        internal SceneManager.Loaded Data { get { int h = m_handle; return SceneManager.s_loaded.FirstOrDefault(s => s.m_handle == h); } }
        public string name { get { return m_handle == -1 ? "DontDestroyOnLoad" : Data?.m_name; } }
        public int buildIndex { get { return Data == null ? -1 : SceneManager.BuildIndex(Data.m_name); } }
        internal GameObject[] GetRootGameObjects()
        {
            int h = m_handle;
            return GameObject.Roots().Where(g => (g.m_dontDestroy ? -1 : g.m_scene) == h).ToArray();
        }
    }

    public static class SceneManager
    {
        internal class Loaded { public int m_handle; public string m_name; }
        internal static readonly List<Loaded> s_loaded = new List<Loaded>();
        internal static int s_active;
        static int s_nextHandle;
        static List<string> s_build;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        // What a scene holds, built when it loads (EngineLoop.SetSceneContent): engine scenes are not written.
        internal static readonly Dictionary<string, Action> s_content = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // The build's scene list: Scenes.txt beside the build output (a name a line), else the game's known scenes;
        // a scene loaded by a name not in it is added at the end.
        static List<string> Build
        {
            get
            {
                if (s_build != null) return s_build;
                string f = Path.Combine(AppContext.BaseDirectory, "Scenes.txt");
                s_build = File.Exists(f) ? File.ReadAllLines(f).Select(l => l.Trim()).Where(l => l.Length > 0).ToList()
                    : new List<string> { "Boot", "BootFlow", "EmptyScene", "SafeHouse", "OutroScene" };
                return s_build;
            }
        }
        internal static int BuildIndex(string name) { return Build.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)); }
        internal static void AddToBuild(string name) { if (BuildIndex(name) < 0) Build.Add(name); }

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            s_loaded.Clear();
            s_pending.Clear();
            s_content.Clear();
            sceneLoaded = null;
            s_nextHandle = 1;
            s_active = Add(Build[0]).m_handle;
            Time.s_levelLoadTime = 0f;
        }
        static Loaded Add(string name)
        {
            Loaded l = new Loaded { m_handle = s_nextHandle++, m_name = name };
            s_loaded.Add(l);
            return l;
        }

        public static int sceneCountInBuildSettings { get { return Build.Count; } }
        public static Scene GetActiveScene() { return new Scene(s_active); }

        public static void LoadScene(string sceneName) { Queue(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Queue(sceneName, LoadSceneMode.Single); }

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            // Unlike Unity, which refuses to load a scene missing from the build settings, this
            // adds the name to the build list and loads it.
            AddToBuild(name);
            AsyncOperation op = new AsyncOperation();
            s_pending.Add((name, mode, op));
            return op;
        }

        // Called at the start of each frame: a requested load happens on the frame after the request.
        internal static void ProcessPending()
        {
            foreach (var p in s_pending.ToArray())
            {
                if (!p.op.allowSceneActivation) { p.op.m_progress = 0.9f; continue; }
                s_pending.Remove(p);
                DoLoad(p.name, p.mode);
                p.op.Finish();
            }
        }

        static void DoLoad(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (Loaded l in s_loaded.ToArray())
                {
                    foreach (GameObject g in new Scene(l.m_handle).GetRootGameObjects()) Lifecycle.DestroyNow(g);
                    s_loaded.Remove(l);
                }
            Loaded n = Add(Build[BuildIndex(name)]);
            int active = s_active;
            s_active = n.m_handle;
            Action content;
            if (s_content.TryGetValue(name, out content))
            {
                try { content(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (mode == LoadSceneMode.Single) Time.s_levelLoadTime = Time.time;
            else s_active = active;
            if (sceneLoaded == null) return;
            foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
            {
                try { h(new Scene(n.m_handle), mode); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
