/*
 * Seats the player for a seated takedown. On first entry it caches the moving entity, the player
 * control and its PlayerCombat component. On every entry it copies the position and rotation of
 * m_lastSeatedTakeDownPosition onto the entity. It also turns off gravity and the Hit collider so
 * the pose holds. Exit turns both back on, using the fields cached at entry.
 */
using UnityEngine;

/// <summary>
/// FSM for piece movement
/// </summary>
public class MuscleTakedownSeat : StateMachineBehaviour 
{
	// member variables
	private PlayerControl pcontrol;
	/// <summary>
	/// Cached on first entry and reused by exit.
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

		// Both position and rotation are copied, so the player matches the stored seat transform
		// exactly.
		m_GameobjectMovingEntity.transform.position = pcombat.m_lastSeatedTakeDownPosition.transform.position;
		m_GameobjectMovingEntity.transform.rotation = pcombat.m_lastSeatedTakeDownPosition.transform.rotation;
		pcontrol.rigidBody.useGravity = false;
		// The Hit collider stays off until OnStateExit.
		m_GameobjectMovingEntity.GetCollider(MovingEntity.ColliderType.Hit).enabled = false;
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit (animator, stateInfo, layerIndex);

		// Undoes the two changes made at entry.
		pcontrol.rigidBody.useGravity = true;
		m_GameobjectMovingEntity.GetCollider(MovingEntity.ColliderType.Hit).enabled = true;
    }
}
