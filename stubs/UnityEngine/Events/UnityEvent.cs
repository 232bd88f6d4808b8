// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent really invokes its listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_calls = new List<Delegate>();

        // Persistent listeners come only from scene and prefab data, which no headless object carries.
        public int GetPersistentEventCount() { return 0; }
        protected void Add(Delegate d) { if (d != null) m_calls.Add(d); }
        protected void Call(Action<Delegate> invoke)
        {
            foreach (Delegate d in m_calls.ToArray()) invoke(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void Invoke() { Call(d => ((UnityAction)d)()); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { Call(d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2)); }
    }
}
