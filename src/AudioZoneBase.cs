/*
 * Drives zone sounds through AudioManager. On one frame in eight per instance, DUOUpdate asks the
 * subclass where the source is for each game listener and keeps the closest accepted position. It
 * then starts, updates, mutes or stops the clip. m_playCount counts starts since enabling, so a
 * one-shot clip plays once and can then deactivate its GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AudioZoneBase : AudioBase
{
    public enum AudioSourceState
    {
        On,
        Blending,
        CantBeHeard,
        Kill,
    }

    protected enum ShouldPlayRet
    {
        Yes,
        Mute,
        No
    }

    public enum Type
    {
        AudioPoint,
        AudioVolume,
        MovingAudioPoint,
        ReverbVolume,
        NUM,
    }

    public bool m_disableOnEnd = true;
    /// <summary>
    /// Each instance updates on one frame out of every m_roundRobinRate frames.
    /// </summary>
    const int m_roundRobinRate = 8;

    protected Type m_type;
    UserManager m_userManager;

    int m_playCount = 0;
    public bool m_DestroyOnDisable = false;

    public abstract AudioSourceState GetAudioSourceLocation(Vector3 goPosition, out Vector3 position);
    public abstract bool Loop();
    public abstract bool PlayWhenPaused();
	public abstract AudioManager.Category AudioCategory();
    protected abstract ShouldPlayRet GetDefaultShouldPlay();
    protected abstract void OnDrawGizmos();

    /// <summary>
    /// Shared counter that hands out slots in Awake. Instance number 10 runs on frames where
    /// frameCount % 8 == 2, spreading zones over eight frames.
    /// </summary>
    static int m_roundRobinCount = 0;
    int m_roundRobinNumber;
    /// <summary>
    /// Shared empty parameter set returned when a subclass supplies no parameters.
    /// </summary>
    static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[0];

    public override bool DoUpdate { get { return true; } }

    protected override void Awake()
    {
        base.Awake();
        m_roundRobinNumber = m_roundRobinCount++;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Resetting the count lets a finished one-shot zone play again after being re-enabled.
        m_playCount = 0;
    }

    protected override void OnDisable()
    {
        // The clip stops before any destroy, and Stop also lowers m_playCount.
        Stop();

        if (m_DestroyOnDisable == true)
        {
            Destroy(this.gameObject);
        }

        base.OnDisable();
    }

    protected virtual KeyValuePair<string, AudioParameterValue>[] GetParameters(bool initialPlay)
    {
        return m_audioParams;
    }

    /// <summary>
    /// A Kill result is ignored. Otherwise the target becomes the best if it is nearer than every
    /// earlier listener's target and the listener's test accepts it. CantBeHeard gives Mute; On and
    /// Blending give Yes.
    /// </summary>
    void ShouldPlay(Vector3 listenerPosition, AudioManager.AudioListenerLocationTestPos test, ref float bestDistSq, ref Vector3 position, ref ShouldPlayRet play)
    {
        Vector3 targetPosition;
        AudioSourceState ret = GetAudioSourceLocation(listenerPosition, out targetPosition);

        if (ret != AudioSourceState.Kill)
        {
            float distSq = (targetPosition - listenerPosition).sqrMagnitude;

            Vector3 relTestOutputPosition;
            if (distSq < bestDistSq && test(targetPosition, out relTestOutputPosition) == true)
            {
                bestDistSq = distSq;
                position = targetPosition;
                switch (ret)
                {
                    case AudioSourceState.CantBeHeard:
                        play = ShouldPlayRet.Mute;
                        break;
                    default:
                        play = ShouldPlayRet.Yes;
                        break;
                }
            }
        }
    }

    ShouldPlayRet ShouldPlay(ref Vector3 position)
    {
        // UserManager is fetched lazily and cached; without it nothing plays.
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
            if (m_userManager == null)
            {
                return ShouldPlayRet.No;
            }
        }

        AudioManager am = audioManager;
        if (am == null)
        {
            return ShouldPlayRet.No;
        }

        int occludedCount = am.m_gameAudioListenersOccluded.Length;
        int notOccludedCount = am.m_gameAudioListenersNotOccluded.Length;
        int count = occludedCount + notOccludedCount;

        // With no listeners the answer is No. Otherwise the subclass default holds until a
        // listener yields an accepted, non-Kill position.
        ShouldPlayRet play = (count > 0) ? GetDefaultShouldPlay() : ShouldPlayRet.No;
        float bestDistSq = float.MaxValue;

        Vector3 listenerPosition;
        // Occluded listeners go first. The strict less-than means a tie keeps the earlier
        // listener's position.
        for (int i = 0; i < occludedCount; ++i)
        {
            if (am.m_gameAudioListenersOccluded[i].m_getLocation(out listenerPosition) == true)
            {
                ShouldPlay(listenerPosition, am.m_gameAudioListenersOccluded[i].m_getLocationTestPos, ref bestDistSq, ref position, ref play);
            }
        }

        for (int i = 0; i < notOccludedCount; ++i)
        {
            if (am.m_gameAudioListenersNotOccluded[i].m_getLocation(out listenerPosition) == true)
            {
                ShouldPlay(listenerPosition, am.m_gameAudioListenersNotOccluded[i].m_getLocationTestPos, ref bestDistSq, ref position, ref play);
            }
        }

        return play;
    }

    bool Stop()
    {
        // Returns true only when a playing clip was stopped.
        if (audioManager != null && audioManager.IsPlaying(m_audioClip) == true)
        {
            audioManager.Stop(m_audioClip, 
                LevelData.levelLoadState == LevelData.LevelLoadState.Loaded);
            m_playCount--;
            return true;
        }
        return false;
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Skips every frame except this instance's round-robin slot.
        if (Time.frameCount % m_roundRobinRate != m_roundRobinNumber % m_roundRobinRate)
        {
            return;
        }

        if (this.gameObject == null || m_clipName.Length == 0)
        {
            return;
        }

        Vector3 position = new Vector3();
        ShouldPlayRet play = ShouldPlay(ref position);

        // Check playbility
        if (play != ShouldPlayRet.No)
        {
            bool loop = Loop();

            // Already playing?
            if (audioManager.IsPlaying(m_audioClip) == true)
            {
                audioManager.UpdatePosition(m_audioClip, position);
                audioManager.SetVolumeMultiplier(m_audioClip, (play == ShouldPlayRet.Yes) ? VolumeMultiplier() : 0.0f);

                foreach (var kvp in GetParameters(false))
                {
                    audioManager.SetAudioParameter(m_audioClip, kvp.Key, kvp.Value);
                }
            }
            else if (loop == false && m_playCount > 0)
            {
                if (m_disableOnEnd == true)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
				if(m_trackPosition == true)
				{
					Debug.LogWarning("Track position flag should not be required. This is having no effect. Please check that you can still hear the sound for " + m_clipName, this);
				}

                // Muted zones still start, at zero volume, so they can turn audible later without
                // restarting.
                audioManager.Play(m_clipName, AudioCategory(), loop, PooledObject<AudioLocation>.GetInstance().Construct(gameObject,
                    GetMaxHeardDistanceDown(),
                    GetMaxHeardDistanceUp(),
                    GetOccluded(),
					position,
					true,
					m_preferGameCameraListener),
                    PlayWhenPaused(),
                    m_audioClip,
                    this,
                    (play == ShouldPlayRet.Yes) ? VolumeMultiplier() : 0.0f,
                    PitchMultiplier(),
                    GetParameters(true));

                m_playCount++;
            }
        }
        else // Mute or no play
        {
            // Already playing?
            if (Stop() == true)
            {
                return;
            }
        }
    }
}
