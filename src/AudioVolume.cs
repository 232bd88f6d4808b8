/*
 * A sound source shaped like a set of colliders. A listener inside any active collider hears it at
 * their own position. A listener outside hears it from the nearest collider surface point, and it
 * is killed beyond the clip's maximum distance. Negative volumes cut holes: inside one, the source
 * moves to where a ray from the hole's nearest side face meets the hole's colliders. Start must
 * build the enclosing bounds before GetAudioSourceLocation can return anything but Kill for far
 * listeners.
 */
using UnityEngine;

public class AudioVolume : AudioZone
{
    public Collider[] m_additiveVolumes;
    public AudioVolume[] m_negativeAudioVolumes;
    Bounds m_additiveVolumeBounds;
    float m_maxAudioDistance;

    [Range(-1.0f, 10.0f)]
    public float m_overrideFalloffDistanceOnNegativeVolumes = -1.0f;

    protected override void Awake()
    {
        base.Awake();
        m_type = Type.AudioVolume;
        // With no colliders assigned, the GameObject's own collider becomes the only additive
        // volume.
        if (m_additiveVolumes.Length == 0)
        {
            m_additiveVolumes = new Collider[] { GetComponent<Collider>() };
        }
    }

    protected override void Start()
    {
        base.Start();

        // Without clip data, the bounds and the maximum distance keep their default values.
        if (audioClipData != null)
        {
            m_maxAudioDistance = audioClipData.GetMaxDistance(AudioDataType.Real);

            // Bounds start from the first collider and grow to cover the rest. Expand adds its
            // argument to the total size, so 2 × max distance moves every face out by the max
            // distance: with 20 metres, each face moves out by 20.
            m_additiveVolumeBounds = new Bounds(m_additiveVolumes[0].bounds.center, m_additiveVolumes[0].bounds.size);
            for (int i = 1; i < m_additiveVolumes.Length; ++i)
            {
                m_additiveVolumeBounds.Encapsulate(m_additiveVolumes[i].bounds);
            }
            m_additiveVolumeBounds.Expand(m_maxAudioDistance * 2f);
        }
        else if (m_clipName.Length == 0)
        {
            Debug.LogWarning("Empty clip name. This audio volume will do nothing. Please tell Dortero. [click me]", this);
        }
        else
        {
            Debug.LogError("Cannot find distance for clip " + m_clipName + " [click me]", this);
        }
    }

    public override float[] GetMaxHeardDistanceUp()
    {
        // Two entries, both float.MaxValue; the down variant returns two float.MinValue entries.
        return new float[] { float.MaxValue, float.MaxValue };
    }

    public override float[] GetMaxHeardDistanceDown()
    {
        return new float[] { float.MinValue, float.MinValue };
    }

    public override AudioSourceState GetAudioSourceLocation(Vector3 goPosition, out Vector3 position)
    {
        // Find closest position
        bool isInsideVolume = false;
        // Tracks the nearest surface point over the active colliders the listener is outside of;
        // it falls back to the listener's own position.
        float bestDistSq = float.MaxValue;
        Vector3 goodPosition = goPosition;
        if (m_additiveVolumeBounds.Contains(goPosition) == true)
        {
            // Check we are not inside (in which case assume no audio location change)
            for (int i = 0; i < m_additiveVolumes.Length; ++i)
            {
                Collider col = m_additiveVolumes[i];
                // A missing collider logs an error and the loop goes on to the next one.
                if(col == null || col.gameObject == null)
                {
                    Debug.LogError("Missing additive volume [click me]", this);
                }
                else if (col.gameObject.activeInHierarchy == false)
                {
                    continue;
                }
                else
                {
                    Vector3 closestPos;
                    // Being inside any active collider ends the search; nearest points found
                    // earlier are then ignored.
                    if(LanranixMath.ClosestPointOnCollider(col, goPosition, out closestPos) == LanranixMath.ClosestPointReturn.Inside)
                    {
                        isInsideVolume = true;
                        break;
                    }

                    float distSq = (closestPos - goPosition).sqrMagnitude;
                    if (distSq < bestDistSq)
                    {
                        goodPosition = closestPos;
                        bestDistSq = distSq;
                    }
                }
            }

            // Inside the volume, the negative volumes decide whether the source stays at the
            // listener.
            if (isInsideVolume == true)
            {
                // Check each volume
                for (int negVolN = 0; negVolN < m_negativeAudioVolumes.Length; ++negVolN)
                {
                    AudioVolume negativeVolume = m_negativeAudioVolumes[negVolN];

                    // Only negative volumes whose expanded bounds hold the listener are tested.
                    if (negativeVolume.m_additiveVolumeBounds.Contains(goPosition) == true)
                    {
                        // Find min and max distances
                        Vector3 minDistance = negativeVolume.m_additiveVolumeBounds.min - goPosition;
                        Vector3 maxDistance = negativeVolume.m_additiveVolumeBounds.max - goPosition;

                        Vector3 absMinDist = LanranixMath.AbsPerElem(minDistance);
                        Vector3 absMaxDist = LanranixMath.AbsPerElem(maxDistance);
                        Vector3 minComponentMask = LanranixMath.SelectMinPerElem(absMinDist, absMaxDist);

                        // Choose the smallest distance. Must remember to operate in the negative direction.
                        int index = (minComponentMask.x < minComponentMask.z) ? 0 : 2;
                        Vector3 userPos = goPosition;
                        // Axis 0 (x) or 2 (z) is chosen from the mask, never y, and the listener's
                        // coordinate on it snaps to the nearer face of the negative bounds. With
                        // min.x 0, max.x 10 and listener x 3, 3 < 7, so x becomes 0.
                        userPos[index] = (absMinDist[index] < absMaxDist[index]) ? negativeVolume.m_additiveVolumeBounds.min[index] : negativeVolume.m_additiveVolumeBounds.max[index];
                        // Raycast to target position
                        Vector3 vecToTargetPos = goPosition - userPos;
                        float magnitude = vecToTargetPos.magnitude;
                        Vector3 hitPos = goPosition;
                        float shortestDistance = float.MaxValue;
                        for (int volN = 0; volN < negativeVolume.m_additiveVolumes.Length; ++volN)
                        {
                            var negVol = negativeVolume.m_additiveVolumes[volN];
                            if (negVol != null && negVol.gameObject.activeInHierarchy == true)
                            {
                                RaycastHit hitInfo;
                                // The ray runs from the face point toward the listener and is
                                // capped at their distance, so only surfaces in between count; the
                                // nearest hit across all negative colliders wins.
                                if (negVol.Raycast(new Ray(userPos, vecToTargetPos / magnitude), out hitInfo, magnitude) == true)
                                {
                                    // If closer then use
                                    if (hitInfo.distance < shortestDistance)
                                    {
                                        hitPos = hitInfo.point;
                                        shortestDistance = hitInfo.distance;
                                    }
                                }
                            }
                        }

                        // Did it hit
                        if (shortestDistance >= 0.0f && shortestDistance != float.MaxValue)
                        {
                            position = hitPos;

                            // Calculate distance from hit position and override falloff if necessary
                            Vector3 vecToTarget = hitPos - goPosition;
                            float distToUser = vecToTarget.magnitude;

                            // A negative override (the default -1) turns this off and uses the
                            // plain distance test below.
                            if (m_overrideFalloffDistanceOnNegativeVolumes >= 0.0f && distToUser > 0.0f)
                            {
                                // Scale the max distance based on how far away the user is (set of 0 means scale is always 1)
                                float scale = (m_overrideFalloffDistanceOnNegativeVolumes > 0.0f) ? Mathf.Clamp01(distToUser / m_overrideFalloffDistanceOnNegativeVolumes) : 1.0f;

                                // Override distance so that it calculates the correct distance when the the info is sent to AudioLocation
                                float offset = m_maxAudioDistance - m_overrideFalloffDistanceOnNegativeVolumes;
                                // This pushes the source away from the listener. With override 4,
                                // max distance 20 and listener 2 away: scale 0.5, offset 16, push
                                // 8, final distance 10 (Blending). At 4 or more away, scale is 1
                                // and the source sits at 20 (Kill).
                                position += (vecToTarget / distToUser) * (offset * scale);

                                return (scale < 1.0f) ? AudioSourceState.Blending : AudioSourceState.Kill;
                            }

                            return (distToUser > m_maxAudioDistance) ? AudioSourceState.Kill : AudioSourceState.Blending;
                        }
                    }
                }

                // Inside the volume and not cut out by any negative volume: the sound plays at the
                // listener.
                position = goPosition;
                return AudioSourceState.On;
            }
            
            position = goodPosition;
            // Outside every active collider but within the expanded bounds. If all colliders are
            // inactive, bestDistSq stays MaxValue and the result is Kill.
            return (bestDistSq > (m_maxAudioDistance * m_maxAudioDistance)) ? AudioSourceState.Kill : AudioSourceState.Blending;
        }

        position = goPosition;
        // Outside the expanded bounds, no collider can be within hearing range.
        return AudioSourceState.Kill;
    }

    protected override void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "notevolume1icon.png");
    }
}
