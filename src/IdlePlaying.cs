/*
 * Sets the IdlePlaying bool on entry, and on exit asks the AI to reset its idle animation values.
 */
using UnityEngine;

public class IdlePlaying : StateMachineBehaviour 
{
	AnimatedObject m_AnimatedObjComponent;
	AI 			   m_AI;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( m_AnimatedObjComponent == null )
			m_AnimatedObjComponent = animator.GetComponent<AnimatedObject>();

		if (m_AnimatedObjComponent != null)
			m_AnimatedObjComponent.SetAnimationBool(AnimationID.IdlePlaying, true);
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The AI is looked up at exit, separately from the AnimatedObject fetched at entry; a
		// character with no AI skips the reset.
		if (m_AI == null)
			m_AI = MovingEntity.GetAI(animator.gameObject);
			
		if (m_AI != null)
			m_AI.ResetIdleAnimationValues();
	}
}
