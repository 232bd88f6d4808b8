using UnityEngine;

/// <summary>
/// Reaction to an explosion: stops pathfinding, plays a voice line and lets root motion and physics
/// move the AI until the state ends.
/// </summary>
public class ExplosionLogic : StateMachineBehaviour
{
	AI			m_AIComponent;
	int			m_pathFindingDisabledKey;

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Assumes an AI is present; a null result fails at the next line.
		m_AIComponent = MovingEntity.GetAI(animator.gameObject, false);

		// The returned key must be passed back to EnablePathFinding on exit to release this hold.
		m_pathFindingDisabledKey = m_AIComponent.DisablePathFinding("Explosion Reaction Animation");

		if (m_AIComponent.AIVO != null)
		{
			if (m_AIComponent.LastReactedItemType == ItemKing.Item.HEGrenade)
				m_AIComponent.AIVO.RequestPlayVO(VOManager.VO.GrenadeReact);
			else
				m_AIComponent.AIVO.RequestPlayVO(VOManager.VO.CombatReaction);
		}

		// Turn off kinematic so ragdoll can be setup

		m_AIComponent.rigidBody.isKinematic = false;
	}

	// OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Re-applied each frame in case other code turns root motion off while the reaction plays.
		if( !animator.applyRootMotion )
			animator.applyRootMotion = true;
	}

	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Clearing the reaction int keeps the animator from going straight back into this state.
		m_AIComponent.AnimatedObjComponent.SetAnimationInt(AnimationID.ExplosionReaction, 0);
		animator.applyRootMotion = false; 
		m_AIComponent.EnablePathFinding(m_pathFindingDisabledKey);
		m_AIComponent.rigidBody.isKinematic = true;
	}
}
