/*
 * Holds the authored settings shared by audio clip data: distance limits, a threat value,
 * investigation settings and a first-frame-only hearing flag. Each setting is a plain get/set
 * property. ValidateData first runs the base name check. It then clamps threat into 0..1, keeping
 * -1 as an allowed value, and forces maxInvestigators to at least 1, logging an error for each
 * correction.
 */
using UnityEngine;

public abstract class IAudioClipData : IClipData
{
    /// <summary>
    /// -1 means unset. UnityAudioClipData compares the low-threat distance only when both values
    /// are non-negative.
    /// </summary>
    private float m_minDistance = -1f;
    private float m_maxDistance = -1f;
    private float m_maxDistanceLowThreat = -1f;
    private float m_threat = 0f;
    private bool m_investigateSource;
    /// <summary>
    /// Defaults to 0, so ValidateData logs an error and sets it to 1 unless a value was assigned.
    /// </summary>
    private int m_maxInvestigators;
    private bool m_hearFirstFrameOnly = false;

    protected IAudioClipData()
    {
    }

    public float minDistance
    {
        get
        {
            return m_minDistance;
        }
        set
        {
            m_minDistance = value;
        }
    }

    public float maxDistance
    {
        get
        {
            return m_maxDistance;
        }
        set
        {
            m_maxDistance = value;
        }
    }

    public float maxDistanceLowThreat
    {
        get
        {
            return m_maxDistanceLowThreat;
        }
        set
        {
            m_maxDistanceLowThreat = value;
        }
    }

    public float threat
    {
        get
        {
            return m_threat;
        }
        set
        {
            m_threat = value;
        }
    }

    public bool investigateSource
    {
        get
        {
            return m_investigateSource;
        }
        set
        {
            m_investigateSource = value;
        }
    }

    public int maxInvestigators
    {
        get
        {
            return m_maxInvestigators;
        }
        set
        {
            m_maxInvestigators = value;
        }
    }

    public bool hearFirstFrameOnly
    {
        get
        {
            return m_hearFirstFrameOnly;
        }
        set
        {
            m_hearFirstFrameOnly = value;
        }
    }

    public override void ValidateData()
    {
        base.ValidateData();
        // Example: -0.5 is logged and becomes -1, -1 passes unchanged, and 1.5 is logged and
        // becomes 1 at the next check.
        if (m_threat < 0f && m_threat != -1f)
        {
            Debug.LogError("Threat of " + clipName + " is " + m_threat + ". It needs to be in the range 0->1 (or -1)");
            m_threat = -1f;
        }
        if (m_threat > 1f)
        {
            Debug.LogError("Threat of " + clipName + " is " + m_threat + ". It needs to be in the range 0->1 (or -1)");
            m_threat = 1f;
        }
        // Example: 0 or -3 is logged and replaced by 1.
        if (m_maxInvestigators <= 0)
        {
            Debug.LogError("Max investigators of " + clipName + " is " + m_maxInvestigators + ". It needs to be greater than zero");
            m_maxInvestigators = 1;
        }
    }
}
