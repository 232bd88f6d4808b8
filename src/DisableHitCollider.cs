/*
 * On entering the state, turns off the player's hit collider and makes its rigidbody kinematic
 * with no gravity, so physics stops moving it; EnableHitCollider sets these three values back on
 * exit.
 */
using UnityEngine;

public class DisableHitCollider : StateMachineBehaviour
{
	private PlayerControl m_PlayerControl;
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( m_PlayerControl == null ) 
			m_PlayerControl = MovingEntity.GetPlayer( animator.gameObject );
	
		if (m_PlayerControl != null)
		{
			m_PlayerControl.GetCollider(MovingEntity.ColliderType.Hit).enabled = false;
			m_PlayerControl.rigidBody.isKinematic = true;
			m_PlayerControl.rigidBody.useGravity = false;
		}
	}
}
