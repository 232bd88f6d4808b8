/*
 * Destroys its game object once the longest child particle system has had time to finish and no
 * audio clip attached through AudioBase is still playing. OnEnable measures that lifetime and
 * resets the start time each time the object is enabled, and Update compares elapsed level time
 * against it every frame.
 */
using UnityEngine;

public class AutoDestroyEffect : MonoBehaviour
{
    private float m_maxSystemLifetime;
    private float m_startTime;
    private AudioBase m_audioBase;
    private AudioManager m_audioManager;

    void OnEnable()
    {
        m_maxSystemLifetime = 0;
        ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
            // A system lasts its emission duration plus the particle start lifetime, for example 2
            // + 1.5 = 3.5. With no child systems the limit stays 0, so only the audio check delays
            // destruction.
            float systemLifetime = ps.duration + ps.startLifetime;
            m_maxSystemLifetime = Mathf.Max(m_maxSystemLifetime, systemLifetime);
        }

        m_audioBase = gameObject.GetComponent<AudioBase>();
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;

        m_startTime = Time.timeSinceLevelLoad;
    }

    void Update()
    {
        float frameTime = Time.timeSinceLevelLoad - m_startTime;
        if (frameTime >= m_maxSystemLifetime)
        {
            // Don't destroy if an audio clip attached to this game object
            // is still playing.
            if (m_audioBase == null ||
            !m_audioBase.AudioClipInstance.Valid ||
            !m_audioManager.IsPlaying(m_audioBase.AudioClipInstance))
            {
                Destroy(gameObject);
            }
        }
    }
}
