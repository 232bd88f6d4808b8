/*
 * In every frame of the state, sets the vertical part of the player's rigidbody velocity to zero
 * and keeps the horizontal motion, so (2,-5,1) becomes (2,0,1).
 */
using UnityEngine;

public class LockYVelocity : StateMachineBehaviour
{
	private PlayerControl m_PlayerControl;
	
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( m_PlayerControl == null ) 
			m_PlayerControl = MovingEntity.GetPlayer( animator.gameObject );
	
		if (m_PlayerControl != null)
		{
			m_PlayerControl.rigidBody.velocity = new Vector3(m_PlayerControl.rigidBody.velocity.x, 0.0f, m_PlayerControl.rigidBody.velocity.z);
		}
	}
}
