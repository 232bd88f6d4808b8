/*
 * Finds and caches the AI on entry; when the state is left, sets its ShotBehindReact animation int
 * back to 0.
 */
using UnityEngine;

public class ShotBehindReset : StateMachineBehaviour 
{
	AI m_AI;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( m_AI == null )
			m_AI = MovingEntity.GetAI(animator.gameObject);
	}
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// If no AI was found at entry, exit does nothing.
		if (m_AI != null)
			m_AI.AnimatedObjComponent.SetAnimationInt(AnimationID.ShotBehindReact, 0);
	}
}
