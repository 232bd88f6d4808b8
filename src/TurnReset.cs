/*
 * Turns root motion on for the state. On exit it clears the AI's TurningIndicator value and its
 * turn-control flag, then turns root motion off.
 */
using UnityEngine;

public class TurnReset : StateMachineBehaviour 
{
	private AI m_AI;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_AI == null)
			m_AI = MovingEntity.GetAI(animator.gameObject);

		animator.applyRootMotion = true;
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( m_AI != null )
		{
			m_AI.AnimatedObjComponent.SetAnimationInt(AnimationID.TurningIndicator, 0);
			m_AI.m_TurnAnimationControl = false;
		}

		// Root motion is turned off even when no AI was found.
		animator.applyRootMotion = false;
	}
}
