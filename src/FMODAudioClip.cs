/// <summary>
/// Adapts the shared FMODClip pool to the audio clip base class, forwarding calls to the one
/// FMODClip built in the constructor with the caller's event instance index passed through
/// unchanged. Callers first take an index from GetEventInstance(), then use it for parameter,
/// environment scaler and PIP calls. Distance queries pick between the event's own distances and
/// the AI distances held by the base class, depending on the requested data type.
/// </summary>
public class FMODAudioClip : AudioClipBase
{
    private FMODClip m_clip;

    public FMODAudioClip(FMOD.Studio.EventInstance eventInstance, int maxConcurrent)
    {
        m_clip = new FMODClip( eventInstance, maxConcurrent );
    }

    public void Update( int eventInstanceIndex )
    {
        m_clip.Update( eventInstanceIndex );
    }

    public int GetEventInstance()
    {
        return m_clip.GetEventInstance( GetName() );
    }

    public FMOD.Studio.EventInstance GetEventInstance( int eventInstanceIndex )
    {
        return m_clip.GetEventInstance( eventInstanceIndex );
    }

    public bool CacheParameter( int eventInstanceIndex, string name )
    {
        return m_clip.CacheParameter( eventInstanceIndex, name );
    }

    public float GetParameter( int eventInstanceIndex, string name )
    {
        return m_clip.GetParameter( eventInstanceIndex, name );
    }

    public void SetParameter( int eventInstanceIndex, string name, AudioParameterValue value )
    {
        m_clip.SetParameter( eventInstanceIndex, name, value );
    }

    public FMOD.Studio.ParameterInstance GetParameterInstance( int eventInstanceIndex, string name )
    {
        return m_clip.GetParameterInstance( eventInstanceIndex, name );
    }

    public void SetEnvironmentScaler( int eventInstanceIndex, float scaler )
    {
        m_clip.SetEnvironmentScaler( eventInstanceIndex, scaler );
    }

    public void SetPIP(int eventInstanceIndex, float pipValue)
    {
        m_clip.SetPIP(eventInstanceIndex, pipValue);
    }

    override public float GetVolume()
    {
        return m_clip.GetVolume();
    }

    override public float GetMinDistance( AudioDataType type )
    {
        if(type == AudioDataType.Default)
        {
            return m_clip.GetMinDistance();
        }
        // For any non-default type the minimum equals the maximum, which turns
        // CalculateFalloffScaler into a hard cutoff: with an AI maximum of 20, distance 19 gives 1
        // and distance 21 gives 0.
        return GetMaxDistance(type);
    }

    override public float GetMaxDistance( AudioDataType type )
    {
        if(type == AudioDataType.Default)
        {
            return m_clip.GetMaxDistance();
        }

        float aiMaxDistance = GetAIMaxDistance();
        // A negative AI distance counts as unset and falls back to the event's own maximum.
        return aiMaxDistance >= 0.0f ? aiMaxDistance : m_clip.GetMaxDistance();
    }

    override public float GetMaxDistanceLowThreat()
    {
        float aiMaxDistance = GetAIMaxDistanceLowThreat();
        return aiMaxDistance >= 0.0f ? aiMaxDistance : m_clip.GetMaxDistance();
    }
}
