/*
 * A Unity component that owns the root of the music tree. Each StartMusic wraps the current root
 * in a new CrossFade with a fresh MusicInstance as its to branch, so repeated calls build a nested
 * chain. Update drives the tree once per frame at full scale; when the root ends, it is replaced
 * by its detached remainder. StopMusic finds the blender that owns a given clip instance and
 * blends it out.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    private MusicObject m_music;

    public static float m_defaultVolumeMultiplier = 1f;
    public static float m_defaultPausedVolumeMultiplier = 0.2f;

    private void OnDestroy()
    {
        if (m_music != null)
        {
            m_music.Dispose();
            m_music = null;
        }
    }

    void Update ()
    {
        // Detach runs before Dispose, so the surviving from branch becomes the new root instead of
        // being freed.
        if (m_music != null && !m_music.Update(1f, Time.deltaTime))
        {
            MusicObject temp = m_music;
            m_music = m_music.Detach();

            temp.Dispose();
            temp = null;
        }
    }

    public AudioClipInstance StartMusic(string clipName, float volumeMultiplier, float pausedVolumeMultiplier, float fadeInTime, bool deleteOldAfterBlend = false)
    {
        AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
        MusicInstance instance = new MusicInstance(audioManager, clipName, volumeMultiplier, pausedVolumeMultiplier);
        // The old root, possibly null, becomes the from branch that fades out as the new instance
        // fades in.
        m_music = new CrossFade(m_music, instance, fadeInTime, deleteOldAfterBlend);

        AudioClipInstance clipInst = instance.GetClip();

        // Cache the music parameters, since we are going to use SetAudioParameter a lot.
        audioManager.CacheAudioParameter(clipInst, "Hold");
        audioManager.CacheAudioParameter(clipInst, "Menus");

        return clipInst;
    }

    public bool StopMusic(AudioClipInstance inst, float fadeOutTime)
    {
        if (m_music != null && inst.Valid)
        {
            MusicBlender blender = m_music.GetBlenderForMusic(inst);
            // The handle is invalidated even when no blender is found, so a second StopMusic on it
            // returns false.
            inst.SetInvalid();
            if (blender != null)
            {
                blender.BlendOut(fadeOutTime);
                return true;
            }
        }

        return false;
    }
}
