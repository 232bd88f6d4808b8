using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts a looping panel sound at Start and drives its "Progress" parameter to end it when the
/// trigger fires.
/// </summary>
public class PanelAudioTriggerTarget : TriggerTarget
{
	public GameObject m_audioPlayPosition;
	
	private AudioManager m_audioManager;
	private AudioClipInstance m_audioClipInstance = new AudioClipInstance();
	/// <summary>
	/// This array is static, so every panel shares the same initial parameter array. It starts
	/// Progress at 0.
	/// </summary>
	private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[]{new KeyValuePair<string, AudioParameterValue>("Progress", new AudioParameterValue().SetFloat(0.0f))};

	protected override void Start()
	{
		base.Start();
		
		m_audioManager = (AudioManager)PersistentScripts.AudioManager;
		// Needs m_audioPlayPosition to be assigned, because its transform is read here.
		m_audioManager.Play("Env_PowerPanel", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(m_audioPlayPosition, -1.0f, 2.0f, false, m_audioPlayPosition.transform.position, true, false), false, m_audioClipInstance, null, 1.0f, 1.0f, m_audioParams);
	}

	public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		base.Activate(activator, reason, conditionMet);
		
		if(m_audioClipInstance != null)
		{
			// 1.1f is a float I'm using to easily unset the paramater. The aim is to set it to 1.0f to indicate
			// that the progress bar is finished and the audio should end.
			m_audioManager.SetAudioParameter(m_audioClipInstance, "Progress", new AudioParameterValue().SetFloat(1.1f));
		}
	}
	
	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		return true;
	}

	public override void OnStayTriggerNonEmpty()
	{
	}
}
