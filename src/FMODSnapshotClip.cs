/*
 * Adapts the shared FMODClip pool to the snapshot clip base class, forwarding each call with the
 * caller's slot index. Unlike the audio clip it has no environment scaler or PIP setters, so those
 * slot values keep the reset values GetEventInstance gives them. Every distance query ignores the
 * data type and uses the event's own distances.
 */
using FMOD;
using FMOD.Studio;

public class FMODSnapshotClip : SnapshotClipBase
{
    private FMODClip m_clip;

    public FMODSnapshotClip(EventInstance eventInstance, int maxConcurrent)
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

    public EventInstance GetEventInstance( int eventInstanceIndex )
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

    public ParameterInstance GetParameterInstance( int eventInstanceIndex, string name )
    {
        return m_clip.GetParameterInstance( eventInstanceIndex, name );
    }

    override public float GetVolume()
    {
        return m_clip.GetVolume();
    }

    override public float GetMinDistance(AudioDataType type)
    {
        return m_clip.GetMinDistance();
    }

    override public float GetMaxDistance(AudioDataType type)
    {
        return m_clip.GetMaxDistance();
    }

    override public float GetMaxDistanceLowThreat()
    {
        // The low-threat range is simply the event's normal maximum.
        return m_clip.GetMaxDistance();
    }
}
