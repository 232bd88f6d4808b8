/*
 * Deactivates its game object once m_disableTimeSeconds of level time pass after enabling;
 * re-enabling restarts the count in OnEnable.
 */
using UnityEngine;

public class AutoDisableGameObject : MonoBehaviour
{
    public float m_disableTimeSeconds;

    private float m_timeEnabled;

    void OnEnable()
    {
        m_timeEnabled = Time.timeSinceLevelLoad;
    }

    void Update()
    {
        float timeElapsed = Time.timeSinceLevelLoad - m_timeEnabled;
        if (timeElapsed >= m_disableTimeSeconds)
            this.gameObject.SetActive(false);
    }
}
