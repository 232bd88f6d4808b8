/*
 * Seats the player for a seated thief takedown. On first entry it caches the moving entity, player
 * control and PlayerCombat. It then snaps the player to m_lastSeatedTakeDownPosition and turns off
 * gravity and the Hit collider. Exit restores gravity and the collider using those cached fields.
 */
using UnityEngine;

/// <summary>
/// FSM for piece movement
/// </summary>
public class TheifTakedownSeat : StateMachineBehaviour 
{
	// member variables
	private PlayerControl pcontrol;
	/// <summary>
	/// Holds the seat transform; cached once and kept.
	/// </summary>
	private PlayerCombat pcombat;
	private MovingEntity m_GameobjectMovingEntity;

    // functions
    //------------------
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

		if (m_GameobjectMovingEntity == null)
		{
			m_GameobjectMovingEntity = MovingEntity.GetMovingEntity(animator.gameObject, false);
		}
		if (pcontrol == null)
		{
			pcontrol = m_GameobjectMovingEntity as PlayerControl;
		}
		if (pcombat == null)
		{
			pcombat = pcontrol.CombatComponent as PlayerCombat;
		}

        // The entity is placed at the stored seat position and rotation, not moved there over
        // time.
        m_GameobjectMovingEntity.transform.position = pcombat.m_lastSeatedTakeDownPosition.transform.position;
		m_GameobjectMovingEntity.transform.rotation = pcombat.m_lastSeatedTakeDownPosition.transform.rotation;
		pcontrol.rigidBody.useGravity = false;
		// Stays disabled while seated and is re-enabled in OnStateExit.
		m_GameobjectMovingEntity.GetCollider(MovingEntity.ColliderType.Hit).enabled = false;
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit (animator, stateInfo, layerIndex);

		// Reverses the entry changes.
		pcontrol.rigidBody.useGravity = true;
		m_GameobjectMovingEntity.GetCollider(MovingEntity.ColliderType.Hit).enabled = true;
    }
}
