// Stand-in for Steamworks.NET: Callback<T> and CallResult<T>, delivered by SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    internal static class CallbackQueue
    {
        static readonly List<Action> s_pending = new List<Action>();
        static ulong s_lastCall;

        internal static void Post<T>(T data) { s_pending.Add(() => Callback<T>.Dispatch(data)); }

        internal static SteamAPICall_t Complete<T>(T data, bool ioFailure) { return Complete<T>(call => data, ioFailure); }

        internal static SteamAPICall_t Complete<T>(Func<SteamAPICall_t, T> data, bool ioFailure)
        {
            SteamAPICall_t call = new SteamAPICall_t(++s_lastCall);
            T result = data(call);
            s_pending.Add(() => CallResult<T>.Dispatch(call, result, ioFailure));
            return call;
        }

        internal static void Run()
        {
            Action[] due = s_pending.ToArray();
            s_pending.Clear();
            foreach (Action a in due) a();
        }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> s_registered = new List<Callback<T>>();
        DispatchDelegate m_func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T> { m_func = func };
            // Stays registered for good: this stub has no Unregister or Dispose, unlike the
            // Callback in Steamworks.NET.
            s_registered.Add(callback);
            return callback;
        }

        internal static void Dispatch(T data)
        {
            foreach (Callback<T> c in s_registered.ToArray()) c.m_func(data);
        }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        static readonly List<CallResult<T>> s_waiting = new List<CallResult<T>>();
        APIDispatchDelegate m_func;
        SteamAPICall_t m_call;

        public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T> { m_func = func }; }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) m_func = func;
            m_call = hAPICall;
            if (!s_waiting.Contains(this)) s_waiting.Add(this);
        }

        internal static void Dispatch(SteamAPICall_t call, T data, bool ioFailure)
        {
            foreach (CallResult<T> c in s_waiting.ToArray())
            {
                if (c.m_call != call) continue;
                s_waiting.Remove(c);
                c.m_call = SteamAPICall_t.Invalid;
                if (c.m_func != null) c.m_func(data, ioFailure);
            }
        }
    }
}
