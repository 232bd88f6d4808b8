/*
 * A leaf of the music tree that holds one music clip. The constructor starts the named clip in the
 * Music category; with an empty name it only registers the clip instance as unique. Each Update
 * sets the clip's volume multiplier to the scale passed by the parent times the normal or paused
 * multiplier. It never asks to be removed, has no children, and matches only its own clip by
 * UniqueId.
 */
using UnityEngine;

public class MusicInstance : MusicObject
{
    private AudioManager m_audioManager;
    private float m_volumeMultiplier;
    private float m_pausedVolumeMultiplier;
    private AudioClipInstance m_clip = new AudioClipInstance();

    public MusicInstance(AudioManager audioManager, string clipName, float volumeMultiplier, float pausedVolumeMultiplier)
    {
        m_audioManager = audioManager;
        m_volumeMultiplier = volumeMultiplier;
        m_pausedVolumeMultiplier = pausedVolumeMultiplier;

        if (clipName.Length > 0)
        {
            // A time scale of 0 counts as paused, so the defaults would give 0.2 instead of 1.
            float volume = Time.timeScale == 0f ? m_pausedVolumeMultiplier : m_volumeMultiplier;
            m_audioManager.Play(clipName, AudioManager.Category.Music, true, PooledObject<AudioLocation>.GetInstance().Construct(true), true, m_clip, null, volume, 1f);
        }
        else
        {
            m_audioManager.SetUniqueAudioClipInstance(m_clip);
        }
    }

    public override bool Update(float volumeScale, float dt)
    {
        float volume = Time.timeScale == 0f ? m_pausedVolumeMultiplier : m_volumeMultiplier;
        m_audioManager.SetVolumeMultiplier(m_clip, volume * volumeScale);
        // Always true, so only a parent's own logic ever removes this leaf.
        return true;
    }

    public override bool IsReadyToDelete()
    {
        return false;
    }

    public override MusicBlender GetBlenderForMusic(AudioClipInstance inst)
    {
        return null;
    }

    public override bool IsObject(AudioClipInstance inst)
    {
        return (inst.UniqueId == m_clip.UniqueId);
    }

    /// <summary>
    /// A leaf has nothing to hand back, so a parent that cleans it up is left with an empty branch.
    /// </summary>
    public override MusicObject Detach()
    {
        return null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The clip is stopped only on an explicit Dispose, not from the finalizer.
            m_audioManager.Stop(m_clip, false);
        }
        m_audioManager = null;
        m_clip = null; // do not dispose of the instance because the audio manager is using it via the _UNIQUE param

        base.Dispose(disposing);
    }

    public AudioClipInstance GetClip()
    {
        return m_clip;
    }
}
