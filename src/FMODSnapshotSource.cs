/*
 * Plays an FMOD Studio snapshot through the ISource interface. SetClip takes an FMODSnapshotClip,
 * asks it for an event instance index, then asks for the EventInstance at that index. Later pause,
 * volume, pitch, position, play and stop calls go straight to that instance. Parameter and Update
 * calls go to the clip together with the index. SetClip has to come first, because the other
 * members use m_eventInstance or m_clip without checking them. Looping and 3D switches do nothing,
 * and both distance scalers return 1.
 */
using UnityEngine;
using FMOD.Studio;

public class FMODSnapshotSource : ISource
{
    private FMODSnapshotClip m_clip;
    private bool m_active;
    /// <summary>
    /// Identifies this source's instance inside the clip and is passed with every clip call.
    /// </summary>
    private int m_eventInstanceIndex;
    private EventInstance m_eventInstance;

    public FMODSnapshotSource()
    {
        m_active = false;
    }

    public bool IsValid()
    {
        return (m_eventInstance != null && m_eventInstance.isValid());
    }

    public void Update()
    {
        m_clip.Update(m_eventInstanceIndex);
    }

    public void SetActive(bool active)
    {
        m_active = active;
    }

    public bool GetActive()
    {
        return m_active;
    }

    public bool SetClip(IClip clip)
    {
        // A clip of any other type leaves m_clip null and clears the instance, yet true is still
        // returned.
        m_clip = clip as FMODSnapshotClip;
        if (m_clip != null)
        {
            // The overload with no arguments returns an index; the overload that takes the index
            // returns the instance. The clip is updated with that index straight away.
            m_eventInstanceIndex = m_clip.GetEventInstance();
            m_eventInstance = m_clip.GetEventInstance(m_eventInstanceIndex);
            m_clip.Update(m_eventInstanceIndex);
        }
        else
        {
            m_eventInstance = null;
        }

        return true;
    }

    public void SetLooping(bool loop)
    {
    }

    public void SetPosition(Vector3 position)
    {
        FMOD.RESULT result = m_eventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position));
    }

    public void Set3D(bool value)
    {
    }

    public void Pause()
    {
        FMOD.RESULT result = m_eventInstance.setPaused(true);
    }

    public void UnPause()
    {
        FMOD.RESULT result = m_eventInstance.setPaused(false);
    }

    public bool IsStopped()
    {
        FMOD.Studio.PLAYBACK_STATE playbackState = FMOD.Studio.PLAYBACK_STATE.STOPPED;
        FMOD.RESULT result = m_eventInstance.getPlaybackState(out playbackState);
        return (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED);
    }

    public void SetVolume(float volume, float environmentScalerComponent, float pipValue)
    {
        FMOD.RESULT result = m_eventInstance.setVolume(volume);
    }

    public float GetVolume()
    {
        float volume = 0f;
        FMOD.RESULT result = m_eventInstance.getVolume(out volume);
        return volume;
    }

    public void SetPitch(float pitch)
    {
        FMOD.RESULT result = m_eventInstance.setPitch(pitch);
    }

    public float GetPitch()
    {
        float pitch = 1f; // 1 is default
        FMOD.RESULT result = m_eventInstance.getPitch(out pitch);
        return pitch;
    }

    public void Play()
    {
        FMOD.RESULT result = m_eventInstance.start();
    }

    public void Stop(bool allowFade)
    {
        // allowFade picks ALLOWFADEOUT; otherwise the event stops with IMMEDIATE.
        FMOD.RESULT result = m_eventInstance.stop(allowFade ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
    }

    /// <summary>
    /// Snapshots are not attenuated by distance, so the scaler is fixed at 1.
    /// </summary>
    public float CalculateScalerAtDistance(float distance, AudioDataType type)
    {
        return 1f;
    }

    public float CalculateScalerAtDistanceAILowThreat(float distance)
    {
        return 1f;
    }

    /// <summary>
    /// The index makes the parameter apply to this source's own event instance within the clip.
    /// </summary>
    public bool CacheParameter(string name)
    {
        return m_clip.CacheParameter(m_eventInstanceIndex, name);
    }

    public float GetParameter(string name)
    {
        return m_clip.GetParameter(m_eventInstanceIndex, name);
    }

    public void SetParameter(string name, AudioParameterValue value)
    {
        m_clip.SetParameter(m_eventInstanceIndex, name, value);
    }
}
