/*
 * Plays this object's Animation and polls isPlaying each frame, invoking the callbacks passed to
 * PlayAnimation once playback stops.
 */
using UnityEngine;

public class UI_CallbackButtonAnimation : MonoBehaviour 
{
	public delegate void ButtonAnimationFinishedDelegate();

	Animation m_animation;
	bool m_wasPlaying;

	ButtonAnimationFinishedDelegate m_buttonAnimationFinishedDelegate;

	void Start () 
	{
		m_animation = gameObject.GetComponent<Animation>();

		if (m_animation == null) 
		{
			Debug.LogError ("UI_ButtonAnimation is placed on a gameobject without an Animation component. This won't work.", this);
		}
	}

	/// <summary>
	/// Requires Start to have run so that m_animation is set. Callbacks from several calls made
	/// before the animation ends accumulate, and all of them fire together.
	/// </summary>
	public void PlayAnimation(ButtonAnimationFinishedDelegate animationFinishedCallback)
	{
		m_animation.Play ();
		m_wasPlaying = true;

		m_buttonAnimationFinishedDelegate += animationFinishedCallback;
	}

	void Update() 
	{
		if (m_wasPlaying && !m_animation.isPlaying) 
		{
			m_wasPlaying = false;

			if( m_buttonAnimationFinishedDelegate != null )
			{
				ButtonAnimationFinishedDelegate callbacks = m_buttonAnimationFinishedDelegate;
				// Cleared before firing, so each callback runs only once.
				m_buttonAnimationFinishedDelegate = null;
				callbacks();
			}
		}
	}
}
