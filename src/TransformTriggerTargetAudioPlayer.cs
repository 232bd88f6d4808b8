/*
 * Plays a looping sound while the first target of a TransformTriggerTarget moves vertically. Each
 * frame compares the target's Y with last frame's. On the first moving frame it starts the loop if
 * it is not playing, and on every moving frame it sets the named parameter to the up or down value
 * by direction. The first still frame arms a stop. The next still frame stops the loop and plays a
 * one-shot with the stop value. Update assumes Start found a target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransformTriggerTargetAudioPlayer : MonoBehaviour {

	public String m_soundName = "Act_CarLift";
	public String m_paramName = "Progress";
	public TransformTriggerTarget m_transformTriggerTarget;
	public float m_upParamValue;
	public float m_downParamValue = 1.1f;
	public float m_stopParamValue = 2.1f;

	private GameObject m_watchObject;
	private float m_yLastFrame;
	private AudioManager m_audioManager;
	private bool m_hasBeenMoving = false;
	private bool m_shouldStopSound = false;
	private AudioClipInstance m_audioClipInstance = new AudioClipInstance();

	// Use this for initialization
	void Start () {
		m_watchObject = m_transformTriggerTarget.m_targets[0];
		if (m_watchObject == null) {
			Debug.LogError("Error: TransformTriggerTargetAudioPlayer has transform Trigger Target assigned with no targets [CLICK ME]", gameObject);
		}
		m_audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (m_watchObject != null) {
			m_yLastFrame = m_watchObject.transform.position.y;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// This is an exact float comparison, so any change in Y, however small, counts as
		// movement.
		if (m_watchObject.transform.position.y != m_yLastFrame) {
			if (!m_hasBeenMoving)
			{
				if (m_audioClipInstance == null || !m_audioClipInstance.Valid)
				{
					m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(m_paramName, new AudioParameterValue().SetFloat(m_upParamValue));
					m_audioManager.Play(m_soundName, AudioManager.Category.SFX, true, PooledObject<AudioLocation>.GetInstance().Construct(m_watchObject, true, -1f, 2f, false), false, m_audioClipInstance, null, 1f, 1f, m_audioParams);
				}
			}
			if (m_watchObject.transform.position.y > m_yLastFrame) {
				if (m_audioClipInstance != null)
				{
					m_audioManager.SetAudioParameter(m_audioClipInstance, m_paramName, new AudioParameterValue().SetFloat(m_upParamValue));
				}
			} else {
				if (m_audioClipInstance != null)
				{
					m_audioManager.SetAudioParameter(m_audioClipInstance, m_paramName, new AudioParameterValue().SetFloat(m_downParamValue));
				}
			}
			m_hasBeenMoving = true;
		} else if (m_hasBeenMoving) {
			m_shouldStopSound = true;
			m_hasBeenMoving = false;
		} else if (m_shouldStopSound) {
			if (m_audioClipInstance != null && m_audioClipInstance.Valid)
			{
				m_audioManager.Stop(m_audioClipInstance, false);
			}
			m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(m_paramName, new AudioParameterValue().SetFloat(m_stopParamValue));
			// The one-shot is not looped and passes no clip instance, so it is not tracked
			// afterwards.
			m_audioManager.Play(m_soundName, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(m_watchObject, true, -1f, 2f, false), false, null, null, 1f, 1f, m_audioParams);
			m_shouldStopSound = false;
		}
		m_yLastFrame = m_watchObject.transform.position.y;
	}

	/// <summary>
	/// This static array is shared by every instance of the component and refilled before each
	/// Play.
	/// </summary>
	private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

}
