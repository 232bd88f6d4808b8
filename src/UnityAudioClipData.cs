/*
 * Unity-type clip data that adds a volume and a calculateClipData flag. ValidateData extends the
 * base checks: it clamps volume into 0..1 and distances to non-negative. It then raises
 * maxDistance to at least minDistance, and maxDistanceLowThreat to at least maxDistance. Each
 * correction is logged.
 */
using System;
using UnityEngine;

public class UnityAudioClipData : IAudioClipData
{
    private float m_volume;
    private bool m_calculateClipData = false;

    public UnityAudioClipData()
    {
    }

    public override IClipData.Type type
    {
        get
        {
            return IClipData.Type.Unity;
        }
    }

    public float volume
    {
        get
        {
            return m_volume;
        }
        set
        {
            m_volume = value;
        }
    }

    public bool calculateClipData
    {
        get
        {
            return m_calculateClipData;
        }
        set
        {
            m_calculateClipData = value;
        }
    }

    public override void ValidateData()
    {
        base.ValidateData();

        if (m_volume < 0f)
        {
            Debug.LogError("Volume of " + clipName + " is " + m_volume + ". It needs to be in the range 0->1");
            m_volume = 0f;
        }
        if (m_volume > 1f)
        {
            Debug.LogError("Volume of " + clipName + " is " + m_volume + ". It needs to be in the range 0->1");
            m_volume = 1f;
        }
        // The order matters. Example: min -3 and max -1 both become 0. With min 5 and max 3, max
        // becomes 5, and a low-threat value of 4 then becomes 5.
        if (minDistance < 0f)
        {
            Debug.LogError("Minimum distance of " + clipName + " is " + minDistance + ". It needs to be positive");
            minDistance = 0f;
        }
        if (maxDistance < 0f)
        {
            Debug.LogError("Maximum distance of " + clipName + " is " + maxDistance + ". It needs to be positive");
            maxDistance = 0f;
        }
        if (maxDistance < minDistance)
        {
            Debug.LogError("Maximum distance of " + clipName + " is " + maxDistance + " where Minimum distance is " + minDistance + ". greater or equal");
            maxDistance = minDistance;
        }
        // By this point maxDistance is never negative, so only a non-negative low-threat value is
        // compared; -1 is left as unset.
        if (maxDistance >= 0f && maxDistanceLowThreat >= 0f && maxDistanceLowThreat < maxDistance)
        {
            Debug.LogError("Maximum distance (low threat) of " + clipName + " is " + maxDistanceLowThreat + " where Maximum distance is " + maxDistance + ". greater or equal");
            maxDistanceLowThreat = maxDistance;
        }
    }
}
