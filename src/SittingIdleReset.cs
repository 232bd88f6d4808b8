/*
 * When the state is left, sets the AI's SittingIdleType float to the Stopping idle value, cast
 * from the enum to a float.
 */
using UnityEngine;

public class SittingIdleReset : StateMachineBehaviour 
{
	AI m_AI;

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( m_AI == null )
			m_AI = MovingEntity.GetAI(animator.gameObject);
		
		if (m_AI != null)
			m_AI.AnimatedObjComponent.SetAnimationFloat(AnimationID.SittingIdleType, (float) AnimationIdleType.Stopping);
	}
}
