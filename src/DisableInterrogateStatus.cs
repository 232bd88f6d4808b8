/*
 * On entering the state, clears the player's ReadyForInterrogation flag, the opposite of what
 * DownedWaitingLogic sets when its state is entered.
 */
using UnityEngine;

public class DisableInterrogateStatus : StateMachineBehaviour
{
	PlayerControl m_PlayerControl;
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_PlayerControl == null)
			m_PlayerControl = MovingEntity.GetPlayer(animator.gameObject);
		
		if (m_PlayerControl != null )
			m_PlayerControl.ReadyForInterrogation = false;
	}
}
