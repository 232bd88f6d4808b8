/*
 * When the state is left, returns the player's cover interaction animation value to Default and
 * sets its cover status to None.
 */
using UnityEngine;

public class CoverExit : StateMachineBehaviour
{
	PlayerControl m_PlayerControl;

	public override void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		// The player is looked up once and kept; if none is found, the next exit tries again.
		if( m_PlayerControl == null)
			m_PlayerControl = MovingEntity.GetPlayer( animator.gameObject );

		if( m_PlayerControl != null )
		{
			m_PlayerControl.AnimatedObjComponent.SetAnimationInt(AnimationID.CoverInteraction, (int)AnimationCoverInteraction.Default);
			m_PlayerControl.CurrentCoverStatus = PlayerControl.CoverStatus.None;
		}
	}
}
