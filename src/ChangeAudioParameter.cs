/*
 * Ties one named audio parameter to this component's enabled state. Enabling applies the activate
 * value to the clip instance, and disabling applies the deactivate value.
 */
using UnityEngine;

public class ChangeAudioParameter : MonoBehaviour
{
	public AudioBase m_AudioClipInstance;
	public string m_ParameterName;
	public AudioParameterValue m_ActivateValue;
	public AudioParameterValue m_DeactivateValue;

	AudioManager m_AudioManager;

    void Awake()
    {
		m_AudioManager = (AudioManager)PersistentScripts.AudioManager;
	}

	void OnEnable()
	{
		SetAudioValue(m_ActivateValue);
	}

	void OnDisable()
	{
		SetAudioValue(m_DeactivateValue);
	}

	private void SetAudioValue(AudioParameterValue value)
	{
		AudioClipInstance clipInstance = m_AudioClipInstance.AudioClipInstance;
		// The value is set only when the manager reports the parameter as cached; otherwise the
		// call is silently skipped.
		bool paramIsCached = m_AudioManager.CacheAudioParameter(clipInstance, m_ParameterName);
		if (paramIsCached)
		{
			m_AudioManager.SetAudioParameter(clipInstance, m_ParameterName, value);
		}
	}
}
