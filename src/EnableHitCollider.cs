/*
 * When the state is left, turns the player's hit collider back on and gives its rigidbody back its
 * physics and gravity. It then calls Helpers.IgnoreCollision with false between the player's
 * regular collider and each other player's and each AI's collider.
 */
using UnityEngine;

public class EnableHitCollider : StateMachineBehaviour
{
    private PlayerControl m_PlayerControl;

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_PlayerControl == null)
			m_PlayerControl = MovingEntity.GetPlayer(animator.gameObject);
		
		if (m_PlayerControl != null)
		{
			m_PlayerControl.GetCollider(MovingEntity.ColliderType.Hit).enabled = true;
			m_PlayerControl.rigidBody.isKinematic = false;
			m_PlayerControl.rigidBody.useGravity = true;

			// PlayerKind.Any includes this player too, and the inequality below skips it.
			foreach (var player in UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
			{
				// Ignore the local player
				if (player.PlayerControl != m_PlayerControl)
				{
					// A pair is changed only when both colliders are enabled right now; if either
					// one is disabled, that pair is left as it was.
					if (m_PlayerControl.m_regularCollider.enabled && player.PlayerControl.m_regularCollider.enabled)
						Helpers.IgnoreCollision( m_PlayerControl.m_regularCollider, player.PlayerControl.m_regularCollider, false );
				}
			}

			var ais = AIManager.all_AI;
			foreach (var ai in ais)
			{
				// The AI side uses its Collision collider, while the player side uses its regular
				// collider.
				if( m_PlayerControl.m_regularCollider.enabled && ai.GetCollider(MovingEntity.ColliderType.Collision).enabled )
					Helpers.IgnoreCollision( m_PlayerControl.m_regularCollider, ai.GetCollider(MovingEntity.ColliderType.Collision), false );
			}
		}
	}
}
