// Stand-in for the Unity engine: ParticleSystem (plays and stops over time with its settings; draws nothing).
namespace UnityEngine
{
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class ParticleSystem : Component
    {
        float m_playedAt = float.NegativeInfinity, m_stoppedAt = float.NegativeInfinity;
        public float duration { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;

        ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }; }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.m_playedAt = Time.time; p.m_stoppedAt = float.NegativeInfinity; } }
        public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) if (p.m_stoppedAt < p.m_playedAt) p.m_stoppedAt = Time.time; }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren))
            {
                float t = Time.time;
                bool stopped = p.m_stoppedAt >= p.m_playedAt;
                float end = stopped ? p.m_stoppedAt + p.startLifetime : p.m_playedAt + p.duration + p.startLifetime;
                if (t < end && !float.IsNegativeInfinity(p.m_playedAt)) return true;
            }
            return false;
        }
    }

    public sealed class MovieTexture : Texture
    {
        // A movie's length comes from its file; a headless one has none, so it ends as soon as it starts.
        internal float m_duration;
        float m_playedAt = float.NegativeInfinity;
        public void Play() { m_playedAt = Time.time; }
        public bool isPlaying { get { return Time.time - m_playedAt < m_duration; } }
    }
}
