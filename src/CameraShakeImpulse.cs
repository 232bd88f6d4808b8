/*
 * Sends one world-space shake impulse from this object's position each time it is enabled, using
 * its magnitude, distance range and target-relative settings.
 */
using UnityEngine;

public class CameraShakeImpulse : MonoBehaviour {
    [Range(0f, 1f)]
    public float m_magnitude;

    [Range(0f, 50f)]
    public float m_minDistanceMaxForce = 15f;

    [Range(0f, 50f)]
    public float m_maxDistanceFelt = 30f;

    public bool m_forceTargetRelative = true;

    private void OnEnable() {
        GameCamera.WorldSpaceForce(m_magnitude, base.transform.position, m_minDistanceMaxForce, m_maxDistanceFelt, m_forceTargetRelative);
    }
}
