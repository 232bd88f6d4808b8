/*
 * Destroys its game object once m_destroyTimeSeconds of level time have passed since it was last
 * enabled, checked every frame.
 */
using UnityEngine;

public class AutoDestroyGameObject : MonoBehaviour
{
    public float m_destroyTimeSeconds;

    private float m_timeEnabled;

    void OnEnable()
    {
        m_timeEnabled = Time.timeSinceLevelLoad;
    }

    void Update()
    {
        float timeElapsed = Time.timeSinceLevelLoad - m_timeEnabled;
        if (timeElapsed >= m_destroyTimeSeconds)
            Destroy(gameObject);
    }
}
