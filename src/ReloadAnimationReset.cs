/*
 * Does the same as Reload: when the state is left, cancels an in-progress gun reload on the cached
 * moving entity and leaves entities that are not reloading alone.
 */
using UnityEngine;

public class ReloadAnimationReset : StateMachineBehaviour 
{
	private MovingEntity m_MovingEntity;

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if ( m_MovingEntity == null )
			m_MovingEntity = MovingEntity.GetMovingEntity(animator.gameObject);

		if (m_MovingEntity != null && m_MovingEntity.Inventory.m_Reloading)
			m_MovingEntity.Inventory.CancelReloadGun();

	}
}
