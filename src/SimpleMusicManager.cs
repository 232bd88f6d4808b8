/*
 * Plays at most one music track plus one queued replacement, updated through the deterministic
 * update loop. StartMusic does one of three things: starts the first track, fades the current
 * track back in when the same name is asked for, or queues a new track and starts fading the
 * current one out. DUOUpdate swaps the queued track in once the current one reaches Hold. The
 * latest Hold and Menus values are stored here and passed to every track, including tracks created
 * later.
 */
using UnityEngine;

public class SimpleMusicManager : GenericDeterministicUpdateObject
{
    private float m_holdParamValue;
    private float m_menusParamValue;
    private SimpleMusicObject m_currentMusic;
    private SimpleMusicObject m_nextMusic;

    public static float m_defaultVolumeMultiplier = 1f;
    public static float m_defaultPausedVolumeMultiplier = 0.2f;

    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }
    public override bool DoUpdate { get { return true; } }

    /// <summary>
    /// True while a replacement is queued and waiting for the current track to finish fading out.
    /// </summary>
    public bool ChangingMusic { get { return (m_nextMusic != null); } }

    public string CurrentMusicClipName { get { return (m_currentMusic != null ? m_currentMusic.m_clipName : null); } }

    public bool StartMusic(string clipName, float volumeMultiplier, float pausedVolumeMultiplier)
    {
        AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
        if (m_currentMusic == null)
        {
            m_currentMusic = new SimpleMusicObject(audioManager, clipName, volumeMultiplier, pausedVolumeMultiplier);
            m_currentMusic.FadeIn(m_holdParamValue, m_menusParamValue);
            return true;
        }

        // Asking for the current track again cancels any queued replacement and returns false.
        if (m_currentMusic.m_clipName == clipName)
        {
            // trying to play same music, just fade in
            m_currentMusic.FadeIn(m_holdParamValue, m_menusParamValue);
            if (m_nextMusic != null)
            {
                m_nextMusic.Dispose();
                m_nextMusic = null;
            }
            return false;
        }

        // A newer request replaces the queued track, which has not been started yet.
        if (m_nextMusic != null)
        {
            m_nextMusic.Dispose();
        }
        m_nextMusic = new SimpleMusicObject(audioManager, clipName, volumeMultiplier, pausedVolumeMultiplier);
        m_currentMusic.FadeOut();
        return true;
    }

    public void SetHoldParam(float value)
    {
        m_holdParamValue = value;
        if (m_currentMusic != null)
        {
            m_currentMusic.SetHoldParam(value);
        }
        if (m_nextMusic != null)
        {
            m_nextMusic.SetHoldParam(value);
        }
    }

    public void SetMenusParam(float value)
    {
        m_menusParamValue = value;
        if (m_currentMusic != null)
        {
            m_currentMusic.SetMenusParam(value);
        }
        if (m_nextMusic != null)
        {
            m_nextMusic.SetMenusParam(value);
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (m_currentMusic != null)
        {
            m_currentMusic.Update();

            // The current track reaches Hold when its fade out completes, or at once if its clip
            // instance is not valid.
            if (m_nextMusic != null && m_currentMusic.m_currentState == SimpleMusicObject.State.Hold)
            {
                m_currentMusic.Dispose();
                m_nextMusic.FadeIn(m_holdParamValue, m_menusParamValue);
                m_currentMusic = m_nextMusic;
                m_nextMusic = null;
                // The new track is updated in the same frame, so its fade in starts without a gap.
                m_currentMusic.Update();
            }
        }
    }

    protected override void OnDestroy()
    {
        if (m_currentMusic != null)
        {
            m_currentMusic.Dispose();
            m_currentMusic = null;
        }
        if (m_nextMusic != null)
        {
            m_nextMusic.Dispose();
            m_nextMusic = null;
        }
        base.OnDestroy();
    }
}
