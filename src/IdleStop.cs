/*
 * On entering the state, clears the AI's idle-animation-set flag, resets its idle values, and sets
 * IdleType to Stopping.
 */
using UnityEngine;

public class IdleStop : StateMachineBehaviour 
{
	AI m_AIComponent;
	AnimatedObject m_AnimatedObjComponent;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The AnimatedObject comes from the AI when there is one. Otherwise it is read from the
		// animator's own GameObject, so characters without an AI still get IdleType set.
		if( m_AIComponent == null )
		{
			m_AIComponent = MovingEntity.GetAI(animator.gameObject);

			if( m_AIComponent != null )
				m_AnimatedObjComponent = m_AIComponent.AnimatedObjComponent;
		}

		if( m_AnimatedObjComponent == null )
			m_AnimatedObjComponent = animator.GetComponent<AnimatedObject>();

		if (m_AIComponent != null)
		{
			m_AIComponent.m_IdleAnimationSet = false;
			m_AIComponent.ResetIdleAnimationValues();
		}

		if (m_AnimatedObjComponent != null) 
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.IdleType, (int)AnimationIdleType.Stopping);
	}
}
