// Stand-in for the Unity engine: coroutines (Coroutine handle and the scheduler the frame loop runs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Other }
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_method;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Wait m_wait;
        internal int m_frame;
        internal float m_until;
        internal Coroutine m_other;
        internal AsyncOperation m_async;

        internal void Stop()
        {
            if (m_done) return;
            m_done = true;
            m_owner?.m_coroutines.Remove(this);
            Coroutines.s_running.Remove(this);
        }

        internal bool Ready(Wait phase)
        {
            if (m_done) return false;
            switch (m_wait)
            {
                case Wait.Frame: return phase == Wait.Frame && Time.frameCount > m_frame;
                case Wait.Seconds: return phase == Wait.Frame && Time.time >= m_until;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.Fixed: return phase == Wait.Fixed;
                default:
                    if (phase != Wait.Frame) return false;
                    if (m_other != null) return m_other.m_done;
                    return m_async == null || m_async.isDone;
            }
        }

        // Runs the routine up to its next yield.
        internal void Step()
        {
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_done) return;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object cur = top.Current;
                m_other = null;
                m_async = null;
                m_frame = Time.frameCount;
                if (cur is IEnumerator nested) { m_stack.Push(nested); continue; }
                if (cur is WaitForSeconds ws) { m_wait = Wait.Seconds; m_until = Time.time + ws.m_seconds; }
                else if (cur is WaitForEndOfFrame) m_wait = Wait.EndOfFrame;
                else if (cur is WaitForFixedUpdate) m_wait = Wait.Fixed;
                else if (cur is Coroutine c)
                {
                    // As Unity: a coroutine that has already ended does not hold its caller.
                    if (c.m_done) continue;
                    m_wait = Wait.Other;
                    m_other = c;
                }
                else if (cur is AsyncOperation op) { m_wait = Wait.Other; m_async = op; }
                else m_wait = Wait.Frame;
                return;
            }
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy || owner.m_destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_owner = owner, m_root = routine, m_method = method };
            c.m_stack.Push(routine);
            owner.m_coroutines.Add(c);
            s_running.Add(c);
            c.Step();
            return c;
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (Coroutine c in mb.m_coroutines.ToArray()) c.Stop();
        }

        // Later passes resume only routines whose awaited coroutine ended in this one, as Unity does.
        internal static void Run(Coroutine.Wait phase)
        {
            HashSet<Coroutine> stepped = new HashSet<Coroutine>();
            for (bool first = true; ; first = false)
            {
                bool any = false;
                foreach (Coroutine c in s_running.ToArray())
                {
                    if (stepped.Contains(c) || !c.Ready(phase) || (!first && c.m_other == null)) continue;
                    stepped.Add(c);
                    any = true;
                    c.Step();
                }
                if (!any || phase != Coroutine.Wait.Frame) return;
            }
        }
    }
}
