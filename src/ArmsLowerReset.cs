/*
 * When the state is left, sets the LowerPistolArms animation bool to true on the character's
 * moving entity.
 */
using UnityEngine;

public class ArmsLowerReset : StateMachineBehaviour 
{
	protected MovingEntity m_MovingEntity;

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The entity is looked up once and cached; a null result is retried on the next exit.
		if ( m_MovingEntity == null )
			m_MovingEntity = MovingEntity.GetMovingEntity(animator.gameObject, true);
	
		if (m_MovingEntity != null)
			m_MovingEntity.AnimatedObjComponent.SetAnimationBool(AnimationID.LowerPistolArms, true);

	}
}
