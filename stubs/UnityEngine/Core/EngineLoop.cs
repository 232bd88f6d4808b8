// Stand-in for the Unity engine: the player's frame loop (run by the host and the tests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        // Seconds each frame advances the clock (the host sleeps to keep real time near it).
        public static float FrameTime = 1f / 60f;

        // For the host: where Application's paths lie, whether the game has quit, and input device lines.
        public static void SetDataFolder(string dir) { Application.Root = dir; }
        public static bool QuitRequested { get { return Application.s_quit; } }
        public static void FeedInput(string line) { Input.s_queue.Enqueue(line); }

        // For the tests, what a scene holds (engine scenes are not written): build runs each time the scene loads, before
        // sceneLoaded, its objects made in that scene. The scene joins the build's scene list; Reset forgets the content.
        public static void SetSceneContent(string scene, Action build)
        {
            SceneManagement.SceneManager.AddToBuild(scene);
            SceneManagement.SceneManager.s_content[scene] = build;
        }

        static partial void PhysicsStep(float dt);
        static partial void AnimationStep(float dt);

        public static void RunFrame()
        {
            SceneManagement.SceneManager.ProcessPending();
            float udt = FrameTime;
            float dt = Math.Min(udt, Time.maximumDeltaTime) * Time.timeScale;
            Time.frameCount++;
            Time.unscaledDeltaTime = udt;
            Time.unscaledTime += udt;
            Time.time += dt;
            Time.deltaTime = dt;
            Time.smoothDeltaTime = Time.frameCount == 1 ? dt : Time.smoothDeltaTime + (dt - Time.smoothDeltaTime) * 0.2f;
            Input.BeginFrame();

            Starts();
            float fdt = Time.fixedDeltaTime;
            while (fdt > 0f && Time.fixedTime + fdt <= Time.time + 1e-5f)
            {
                Time.fixedTime += fdt;
                Time.deltaTime = fdt;
                Call("FixedUpdate");
                try { PhysicsStep(fdt); }
                catch (Exception e) { Debug.LogException(e); }
                Coroutines.Run(Coroutine.Wait.Fixed);
                Starts();
            }
            Time.deltaTime = dt;
            Call("Update");
            RunInvokes();
            Coroutines.Run(Coroutine.Wait.Frame);
            try { AnimationStep(dt); }
            catch (Exception e) { Debug.LogException(e); }
            Call("LateUpdate");
            Call("OnGUI");
            Coroutines.Run(Coroutine.Wait.EndOfFrame);
            Lifecycle.ProcessDestroys();
            if (Application.s_quit && !s_quitSent) Quit();
        }

        static bool s_quitSent;

        // As the player does on quitting: OnApplicationQuit to every script, then every object is destroyed.
        static void Quit()
        {
            s_quitSent = true;
            foreach (MonoBehaviour mb in Lifecycle.s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy) Messages.Call(mb, "OnApplicationQuit", null, false);
            foreach (GameObject g in GameObject.Roots().ToArray()) Lifecycle.DestroyNow(g);
        }

        public static void Reset()
        {
            Lifecycle.Reset();
            Coroutines.s_running.Clear();
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.Reset();
            Application.Reset();
            Resources.Reset();
            Random.Seed(0);
            FrameTime = 1f / 60f;
            s_quitSent = false;
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_destroyed && mb.m_enabled && mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy;
        }

        static void Starts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in Lifecycle.s_behaviours.ToArray())
                {
                    if (mb.m_started || !mb.m_awoken || !Runs(mb)) continue;
                    mb.m_started = true;
                    any = true;
                    MethodInfo m = Messages.Find(mb.GetType(), "Start", 0);
                    if (m == null) continue;
                    object r = Messages.Invoke(mb, m, null);
                    if (r is System.Collections.IEnumerator e) mb.StartCoroutine(e);
                }
                if (!any) return;
            }
        }

        static void Call(string message)
        {
            foreach (MonoBehaviour mb in Lifecycle.s_behaviours.ToArray())
            {
                if (!mb.m_started || !Runs(mb)) continue;
                MethodInfo m = Messages.Find(mb.GetType(), message, 0);
                if (m != null) Messages.Invoke(mb, m, null);
            }
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in Lifecycle.s_behaviours.ToArray())
            {
                if (mb.m_invokes.Count == 0 || mb.m_destroyed) continue;
                foreach (Invoker i in mb.m_invokes.ToArray())
                {
                    if (Time.time < i.m_at || !mb.m_invokes.Remove(i)) continue;
                    if (mb.m_destroyed) break;
                    Messages.Call(mb, i.m_method, null, false);
                }
            }
        }
    }
}
