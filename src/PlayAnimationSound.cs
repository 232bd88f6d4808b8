using UnityEngine;

/// <summary>
/// Plays m_audioClip as a sound effect on the animated object on enter and stops it on exit.
/// </summary>
public class PlayAnimationSound : StateMachineBehaviour
{
	public string m_audioClip;
	/// <summary>
	/// One clip instance per behaviour lets Stop end only the sound this behaviour started.
	/// </summary>
	AudioClipInstance m_audioClipInstance = new AudioClipInstance();
	
	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Cast without a check; the persistent audio manager must exist whenever this state runs.
		AudioManager audioMSGR = (AudioManager)PersistentScripts.AudioManager;
		
		audioMSGR.Play(m_audioClip, AudioManager.Category.SFX, true, 
			PooledObject<AudioLocation>.GetInstance().Construct( 
				  animator.gameObject, 
                  -1.0f, 
                  2.0f,  
                  false, 
                  animator.gameObject.transform.position, 
                  true, 
                  false ),
			false, m_audioClipInstance);
	}
	
	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		AudioManager audioMSGR = (AudioManager)PersistentScripts.AudioManager;

		audioMSGR.Stop(m_audioClipInstance);
	}
}
