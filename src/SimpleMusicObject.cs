/*
 * One music track whose fading is driven through an audio parameter named "Volume" rather than
 * through the source volume. 1 is the faded end and 0 is the full end: FadeIn starts playback with
 * the parameter at 1 and Update lowers it, while FadeOut raises it again. The state returns to
 * Hold when a fade completes. Playback starts only in FadeIn, which passes Volume, Hold and Menus
 * as initial parameters to AudioManager.Play. Dispose stops the clip if it is still valid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SimpleMusicObject : System.IDisposable
{
    private const string FadedVolumeParamName = "Volume";
    private const string HoldParamName = "Hold";
    private const string MenusParamName = "Menus";

    /// <summary>
    /// Seconds for a full fade between 0 and 1.
    /// </summary>
    private const float m_musicFadeTime = 0.75f;

    public enum State
    {
        Hold,
        FadeIn,
        FadeOut
    };

    public State m_currentState;
    public string m_clipName;
    private AudioManager m_audioManager;
    private float m_volumeMultiplier;
    private float m_pausedVolumeMultiplier;
    private AudioParameterValue m_fadedVolumeParam = new AudioParameterValue();
    private AudioParameterValue m_holdParam = new AudioParameterValue();
    private AudioParameterValue m_menusParam = new AudioParameterValue();
    private AudioClipInstance m_audioClipInstance = new AudioClipInstance();

    public SimpleMusicObject(AudioManager audioManager, string clipName, float volumeMultiplier, float pausedVolumeMultiplier)
    {
        m_audioManager = audioManager;
        m_clipName = clipName;
        m_volumeMultiplier = volumeMultiplier;
        m_pausedVolumeMultiplier = pausedVolumeMultiplier;
        m_currentState = State.Hold;
    }
    /// <summary>
    /// This static array is shared by all instances and refilled just before each Play call.
    /// </summary>
    private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[3];

    public void FadeIn(float holdParam, float menusParam)
    {
        m_currentState = State.FadeIn;
        // On an instance that is already valid, only the state changes, so the fade resumes from
        // the current value. For example, a track faded out halfway comes back in from 0.5.
        if (m_audioClipInstance == null || !m_audioClipInstance.Valid)
        {
            m_fadedVolumeParam.SetFloat(1f);
            m_holdParam.SetFloat(holdParam);
            m_menusParam.SetFloat(menusParam);
            m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(FadedVolumeParamName, m_fadedVolumeParam);
            m_audioParams[1] = new KeyValuePair<string, AudioParameterValue>(HoldParamName, m_holdParam);
            m_audioParams[2] = new KeyValuePair<string, AudioParameterValue>(MenusParamName, m_menusParam);
            // With an empty or null name nothing plays; the instance is only registered as unique.
            if (!String.IsNullOrEmpty(m_clipName))
            {
                float volume = Time.timeScale == 0f ? m_pausedVolumeMultiplier : m_volumeMultiplier;
                m_audioManager.Play(m_clipName, AudioManager.Category.Music, true, PooledObject<AudioLocation>.GetInstance().Construct(true), true, m_audioClipInstance, null, volume, 1f, m_audioParams);
            }
            else
            {
                m_audioManager.SetUniqueAudioClipInstance(m_audioClipInstance);
            }
        }
    }

    public void FadeOut()
    {
        m_currentState = State.FadeOut;
    }

    /// <summary>
    /// The value is always stored, so a track that starts later still gets it through FadeIn's
    /// initial parameters.
    /// </summary>
    public void SetHoldParam(float value)
    {
        m_holdParam.SetFloat(value);
        if (m_audioClipInstance != null && m_audioClipInstance.Valid)
        {
            m_audioManager.SetAudioParameter(m_audioClipInstance, HoldParamName, m_holdParam);
        }
    }

    public void SetMenusParam(float value)
    {
        m_menusParam.SetFloat(value);
        if (m_audioClipInstance != null && m_audioClipInstance.Valid)
        {
            m_audioManager.SetAudioParameter(m_audioClipInstance, MenusParamName, m_menusParam);
        }
    }

    public void Update()
    {
        if (m_audioClipInstance != null && m_audioClipInstance.Valid)
        {
            // This is reapplied every frame, so pausing with time scale 0 switches to the paused
            // multiplier straight away.
            float volume = Time.timeScale == 0f ? m_pausedVolumeMultiplier : m_volumeMultiplier;
            m_audioManager.SetVolumeMultiplier(m_audioClipInstance, volume);

            switch (m_currentState)
            {
                case State.Hold:
                    break;

                case State.FadeIn:
				{
					float fadeVolume = m_fadedVolumeParam.GetFloat();
					// Unscaled time keeps fades running while paused. At 60 fps each frame moves
					// about 0.022, so a full fade takes about 45 frames.
					fadeVolume -= Time.unscaledDeltaTime/m_musicFadeTime;
					if (fadeVolume <= 0f)
					{
						fadeVolume = 0f;
						m_currentState = State.Hold;
					}
					m_fadedVolumeParam.SetFloat(fadeVolume);
					m_audioManager.SetAudioParameter(m_audioClipInstance, FadedVolumeParamName, m_fadedVolumeParam);
					break;
				}
				case State.FadeOut:
				{
					float fadeVolume = m_fadedVolumeParam.GetFloat();
					fadeVolume += Time.unscaledDeltaTime/m_musicFadeTime;
					if (fadeVolume >= 1f)
					{
						fadeVolume = 1f;
						m_currentState = State.Hold;
					}
					m_fadedVolumeParam.SetFloat(fadeVolume);
					m_audioManager.SetAudioParameter(m_audioClipInstance, FadedVolumeParamName, m_fadedVolumeParam);
					break;
				}
            }
        }
        else if (m_currentState == State.FadeOut)
        {
            m_currentState = State.Hold;
        }
    }

    // Destructor - IDisposable
    ~SimpleMusicObject()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        // Dispose of our stuff here:
        if (m_audioManager != null)
        {
            // Stopping happens only on an explicit Dispose and only for a valid instance.
            if (m_audioClipInstance != null && m_audioClipInstance.Valid)
            {
                m_audioManager.Stop(m_audioClipInstance, false);
            }
        }

        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

}
