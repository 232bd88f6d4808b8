/*
 * Sets a clip instance's threat level to one value while this component is enabled and to another
 * when it is disabled, and can optionally force a Distraction's flag on meanwhile.
 */
using UnityEngine;

public class ChangeAudioThreatLevel : MonoBehaviour
{
	public AudioBase m_AudioClipInstance;
	public float m_ActivateValue;
	public float m_DeactivateValue;
	public bool m_enableDistractionWhenActive;

	AudioManager m_AudioManager;
	Distraction m_distraction;

	// Component state
	bool m_previousDistractionVal;

	void Awake()
    {
		m_AudioManager = (AudioManager)PersistentScripts.AudioManager;

		// This is resolved once here. If the referenced AudioBase is not a Distraction, the cast
		// gives null and all flag handling is skipped.
		m_distraction = m_enableDistractionWhenActive ? m_AudioClipInstance as Distraction : null;
	}

	void OnEnable()
	{
		SetAudioValue(m_ActivateValue);

		if (m_distraction != null)
		{
			// The prior flag is saved so that OnDisable restores it rather than forcing it off.
			m_previousDistractionVal = m_distraction.distractionActive;
			m_distraction.distractionActive = true;
		}
	}

	void OnDisable()
	{
		SetAudioValue(m_DeactivateValue);

		if (m_distraction != null)
		{
			m_distraction.distractionActive = m_previousDistractionVal;
		}
	}

	private void SetAudioValue(float value)
	{
		AudioClipInstance clipInstance = m_AudioClipInstance.AudioClipInstance;
		m_AudioManager.SetThreatLevel(clipInstance, value);
	}
}
