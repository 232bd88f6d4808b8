/*
 * Disables AI path finding while a stand-up transition plays, and enables it again on exit with
 * the key that was returned.
 */
using UnityEngine;

public class SittingEarlyReset : StateMachineBehaviour 
{
	AI  m_AI;
	int	m_PathfindingIndex;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		m_AI = MovingEntity.GetAI( animator.gameObject );

		if (m_AI != null)
			m_PathfindingIndex = m_AI.DisablePathFinding("Standing Up Transition");
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_AI != null)
		{
			// The collision collider stops being a trigger, and root motion is turned off, only
			// when a shot reaction value above 0 is set at exit.
			if ( m_AI.AnimatorComponent.GetInteger(AnimationID.ShotReaction) > 0 )
			{
				m_AI.GetCollider(MovingEntity.ColliderType.Collision).isTrigger = false;
				animator.applyRootMotion = false;
			}

			m_AI.EnablePathFinding(m_PathfindingIndex);
		}
	}
}
