/*
 * Holds the FMOD-specific settings of an audio clip and, on validation, logs and repairs
 * out-of-range values so later code sees usable numbers.
 */
using UnityEngine;

public class FMODAudioClipData : IAudioClipData
{
    private int m_maxConcurrent;

    public FMODAudioClipData()
    {

    }
    
    override public Type type
    {
        get
        {
            return Type.FMOD;
        }
    }

    public int maxConcurrent
    {
        get
        {
            return m_maxConcurrent;
        }
        set
        {
            m_maxConcurrent = value;
        }
    }

    override public void ValidateData()
    {
        base.ValidateData();

        if (m_maxConcurrent <= 0)
        {
            Debug.LogError("Max concurrent of " + clipName + " is " + m_maxConcurrent + ". It needs to be greater than 0");
            // Zero or negative counts become 1, the smallest usable number of instance slots.
            m_maxConcurrent = 1;
        }

        // Negative distances count as unset and skip the check. The maximum is repaired before the
        // low-threat check so that check compares against the repaired value: min 5, max 3, low
        // threat 4 ends as 5, 5, 5.
        if(minDistance >= 0.0f && maxDistance >= 0.0f && maxDistance < minDistance)
        {
            Debug.LogError("Maximum distance of " + clipName + " is " + maxDistance + " where Minimum distance is " + minDistance + ". greater or equal");
            maxDistance = minDistance;
        }

        if(maxDistance >= 0.0f && maxDistanceLowThreat >= 0.0f && maxDistanceLowThreat < maxDistance)
        {
            Debug.LogError("Maximum distance (low threat) of " + clipName + " is " + maxDistanceLowThreat + " where Maximum distance is " + maxDistance + ". greater or equal");
            maxDistanceLowThreat = maxDistance;
        }
    }
}
