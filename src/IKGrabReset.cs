/*
 * When the state is left, sets the IKGrab animation int back to 0 on the character's moving
 * entity, which is looked up once and cached.
 */
using UnityEngine;

public class IKGrabReset : StateMachineBehaviour
{
	private MovingEntity m_MovingEntity;
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_MovingEntity == null)
			m_MovingEntity = MovingEntity.GetMovingEntity(animator.gameObject);
		
		if (m_MovingEntity != null)
			m_MovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.IKGrab, 0);
	}
}
