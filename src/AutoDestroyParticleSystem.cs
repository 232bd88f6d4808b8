/*
 * Destroys its game object once the longest child particle system, measured once in Start as
 * duration plus particle start lifetime, has had time to finish.
 */
using UnityEngine;

public class AutoDestroyParticleSystem : MonoBehaviour
{
    private float m_maxSystemLifetime;

    private float m_startTime;

    void Start()
    {
        // With no child particle systems the limit stays 0, so the object is destroyed on its
        // first Update.
        m_maxSystemLifetime = 0;
        ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
            float systemLifetime = ps.duration + ps.startLifetime;
            m_maxSystemLifetime = Mathf.Max(m_maxSystemLifetime, systemLifetime);
        }

        m_startTime = Time.timeSinceLevelLoad;
    }

    void Update()
    {
        float frameTime = Time.timeSinceLevelLoad - m_startTime;
        if (frameTime >= m_maxSystemLifetime)
        {
            Destroy(gameObject);
        }
    }
}
