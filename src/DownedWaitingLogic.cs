/*
 * On entering the state, marks the player as ready for interrogation; DisableInterrogateStatus
 * clears the same flag when its own state is entered.
 */
using UnityEngine;

public class DownedWaitingLogic : StateMachineBehaviour
{
	PlayerControl m_PlayerControl;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_PlayerControl == null)
			m_PlayerControl = MovingEntity.GetPlayer(animator.gameObject);

		if (m_PlayerControl != null )
			m_PlayerControl.ReadyForInterrogation = true; 
	}
}
