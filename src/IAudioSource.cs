/*
 * Defines the value type used for FMOD parameters and the audio source contract.
 * AudioParameterValue tags a float or an int so code can pass either to a parameter that FMOD
 * takes only as a float. AudioSourceBase holds the game-side sound data every source shares: a
 * general threat level with per-object overrides, plus investigation and hearing settings, all
 * copied from an audio clip in SetClip.
 */
using UnityEngine;



[System.Serializable]
public struct AudioParameterValue
{
    public enum ParameterType
    {
        Float,
        Int
    };

    /// <summary>
    /// Marked so Unity serializes these fields even though they are private.
    /// </summary>
    [SerializeField]
    private ParameterType m_type;
    [SerializeField]
    private float m_floatValue;
    [SerializeField]
    private int m_intValue;

    /// <summary>
    /// The struct is changed in place and a copy returned, which lets callers chain on a temporary
    /// as in new AudioParameterValue().SetFloat(x). Setting one kind leaves the other field's old
    /// value, but only the tag decides what GetValueAsFloat reads.
    /// </summary>
    public AudioParameterValue SetFloat(float value)
    {
        m_type = ParameterType.Float;
        m_floatValue = value;
        return this;
    }

    public AudioParameterValue SetInt(int value)
    {
        m_type = ParameterType.Int;
        m_intValue = value;
        return this;
    }

    public ParameterType GetParameterType()
    {
        return m_type;
    }

    public float GetFloat()
    {
        return m_floatValue;
    }

    public float GetInt()
    {
        return m_intValue;
    }

    /// <summary>
    /// Ints are shifted by half a unit, so 3 is read as 3.5, midway between 3 and 4; a default
    /// value reads as the float 0 because Float is the first tag.
    /// </summary>
    public float GetValueAsFloat()
    {
        switch (m_type)
        {
            case ParameterType.Float:
                return m_floatValue;
            case ParameterType.Int:
                return m_intValue + 0.5f;
            default:
                Debug.LogError("Unimplemented type " + m_type.ToString());
                return 0.0f;
        }
    }
}

public partial interface IAudioSource : ISource
{
    bool IsValid();
    void Update();

    void SetActive(bool active);
    bool GetActive();

    bool SetClip(IClip clip);

    void SetLooping(bool loop);
    void SetPosition(Vector3 position);
    void Set3D(bool value);

    void Pause();
    void UnPause();
    bool IsStopped();

    void SetVolume(float volume, float environmentScalerComponent, float pipValue);
    float GetVolume();
    void SetPitch(float pitch);
    float GetPitch();

    void Play();
    void Stop(bool allowFade);

    float CalculateScalerAtDistance(float distance, AudioDataType type);
    float CalculateScalerAtDistanceAILowThreat(float distance);

    bool CacheParameter(string name);
    float GetParameter(string name);
    void SetParameter(string name, AudioParameterValue value);
}

public abstract class AudioSourceBase : IAudioSource
{
    private float m_threat;
    private bool m_shouldInvestigateSource;
    private int m_maxInvestigators;
    private bool m_hearFirstFrameOnly;

    abstract public void Update();
    abstract public bool IsValid();

    abstract public void SetActive(bool active);
    abstract public bool GetActive();

    abstract public void SetLooping(bool loop);
    abstract public void SetPosition(Vector3 position);
    abstract public void Set3D(bool value);

    abstract public void Pause();
    abstract public void UnPause();
    abstract public bool IsStopped();

    abstract public void SetVolume(float volume, float environmentScalerComponent, float pipValue);
    abstract public float GetVolume();
    abstract public void SetPitch(float pitch);
    abstract public float GetPitch();

    abstract public void Play();
    abstract public void Stop(bool allowFade);

    abstract public float CalculateScalerAtDistance(float distance, AudioDataType type);
    abstract public float CalculateScalerAtDistanceAILowThreat(float distance);

    abstract public bool CacheParameter(string name);
    abstract public float GetParameter(string name);
    abstract public void SetParameter(string name, AudioParameterValue value);

    /// <summary>
    /// Per-object threat overrides; everyone else gets m_threat.
    /// </summary>
    private System.Collections.Generic.Dictionary<GameObject, float> m_specificThreat = new System.Collections.Generic.Dictionary<GameObject, float>(64);

    protected AudioSourceBase()
    {
    }

    /// <summary>
    /// A null object, or one without an override, gets the general threat level.
    /// </summary>
    public float GetThreatLevel(GameObject relativeTo)
    {
        float threat;
        if (relativeTo != null && m_specificThreat.TryGetValue(relativeTo, out threat))
        {
            return threat;
        }

        return m_threat;
    }

    public bool GetShouldInvestigateSource()
    {
        return m_shouldInvestigateSource;
    }

    public int GetMaxInvestigators()
    {
        return m_maxInvestigators;
    }

    public bool GetShouldHearFirstFrameOnly()
    {
        return m_hearFirstFrameOnly;
    }

    /// <summary>
    /// Passing null sets the general level instead of an override.
    /// </summary>
    public void SetThreatLevel(GameObject relativeTo, float threat)
    {
        if (relativeTo != null)
        {
            m_specificThreat[relativeTo] = threat;
        }
        else
        {
            m_threat = threat;
        }
    }

    public void SetShouldInvestigateSource(bool set)
    {
        m_shouldInvestigateSource = set;
    }

    public void SetMaxInvestigators(int num)
    {
        m_maxInvestigators = num;
    }

    /// <summary>
    /// Any audio clip replaces the threat and investigation settings and clears all overrides; a
    /// clip that is not an IAudioClip changes nothing here. This always returns true, so subclasses
    /// decide failure themselves.
    /// </summary>
    virtual public bool SetClip(IClip clip)
    {
        IAudioClip audio = clip as IAudioClip;
        if (audio != null)
        {
            m_threat = audio.GetThreatLevel();
            m_specificThreat.Clear();
            m_shouldInvestigateSource = audio.GetShouldInvestigateSource();
            m_maxInvestigators = audio.GetMaxInvestigators();
            m_hearFirstFrameOnly = audio.GetShouldHearFirstFrameOnly();
        }

        return true;
    }
}
