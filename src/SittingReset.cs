/*
 * Disables AI path finding for the standing-up transition and enables it again on exit.
 */
using UnityEngine;

public class SittingReset : StateMachineBehaviour 
{
	AI  m_AI;
	int	m_PathfindingIndex;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		m_AI = MovingEntity.GetAI( animator.gameObject );

		if ( m_AI != null )
			m_PathfindingIndex = m_AI.DisablePathFinding("Standing Up Transition");
	}
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_AI != null)
		{
			// The collision collider stops being a trigger only when no take-down reaction is set;
			// during a take-down it stays a trigger.
			if (m_AI.AnimatorComponent.GetInteger(AnimationID.TakeDownReaction) == 0)
				m_AI.GetCollider(MovingEntity.ColliderType.Collision).isTrigger = false;

			m_AI.EnablePathFinding(m_PathfindingIndex);
		}
		
		// Root motion is turned off even when no AI was found.
		animator.applyRootMotion = false;
	}
}
