/*
 * When the state is left, cancels the gun reload if the entity's inventory still reports one in
 * progress.
 */
using UnityEngine;

public class Reload : StateMachineBehaviour
{
	private MovingEntity m_MovingEntity;

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The entity is cached after the first successful lookup.
		if (m_MovingEntity == null)
			m_MovingEntity = MovingEntity.GetMovingEntity( animator.gameObject );

		if (m_MovingEntity != null && m_MovingEntity.Inventory.m_Reloading)
			m_MovingEntity.Inventory.CancelReloadGun();
	}
}
