/*
 * When the state is left, sets the player's ShotReaction animation int back to 0; the player
 * component is looked up once and kept.
 */
using UnityEngine;

public class ResetInterrogateAnimation : StateMachineBehaviour
{
	PlayerControl m_PlayerControl;

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_PlayerControl == null)
			m_PlayerControl = MovingEntity.GetPlayer(animator.gameObject);

		if (m_PlayerControl != null )
		{
			m_PlayerControl.AnimatedObjComponent.SetAnimationInt(AnimationID.ShotReaction, 0);
		}
	}
}
