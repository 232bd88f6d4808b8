// Stand-in for the Unity engine: legacy Animation, AnimationClip, WrapMode, AnimationCurve (real evaluation) and Keyframe.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        internal float m_length = 1f;
    }

    public sealed class Animation : Behaviour
    {
        internal static readonly List<Animation> s_all = new List<Animation>();
        public Animation() { s_all.Add(this); }

        readonly Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();
        AnimationClip m_playing;
        float m_time;

        AnimationClip m_default;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { return m_playing != null; } }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            m_clips[newName] = clip;
            if (m_default == null) m_default = clip;
        }
        public bool Play() { return Start(m_default); }
        public bool Play(string animation) { m_clips.TryGetValue(animation, out AnimationClip c); return Start(c); }
        bool Start(AnimationClip c)
        {
            if (c == null) return false;
            m_playing = c;
            m_time = 0f;
            return true;
        }
        public void Stop() { m_playing = null; m_time = 0f; }

        internal void Step(float dt)
        {
            if (m_playing == null) return;
            m_time += dt;
            if (m_time >= m_playing.m_length && (wrapMode == WrapMode.Once || wrapMode == WrapMode.Default)) Stop();
        }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
        public float time { get; set; }
        public float value { get; set; }
    }

    public class AnimationCurve
    {
        Keyframe[] m_keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set { m_keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0]; Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time)); }
        }
        public int length { get { return m_keys.Length; } }

        // Cubic Hermite (flat tangents, as keys made from a time and value have) between the keys around time; held outside them.
        public float Evaluate(float time)
        {
            int n = m_keys.Length;
            if (n == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            if (time >= m_keys[n - 1].time) return m_keys[n - 1].value;
            int i = 0;
            while (time > m_keys[i + 1].time) i++;
            Keyframe a = m_keys[i], b = m_keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt, h = t * t * (3f - 2f * t);
            return a.value + (b.value - a.value) * h;
        }
    }
}
