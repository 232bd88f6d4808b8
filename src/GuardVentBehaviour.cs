/*
 * Specialises GuardBehaviour to watch the vent a player is moving through. It lasts only while the
 * player's vent interaction is active. Init guards whichever end of the active transition, the
 * starting vent or its exit, lies nearer the starting position. It always faces back toward that
 * vent. AIs whose ClassType.StartingType is type5 raise their gun forwards and move at
 * investigating speed.
 */
using UnityEngine;

public class GuardVentBehaviour : GuardBehaviour
{
	private PlayerControl m_target;

	public bool InitGuardVentCheckReturnValue(PlayerControl targetPlayer, Vector3 startingPos)
	{
		m_target = targetPlayer;
		// Without an active vent transition there is no vent to guard, so init fails.
		if (targetPlayer.m_VentPlayerControl.VentInteractionActive)
		{
			float sqrMagnitude = (startingPos - targetPlayer.m_VentPlayerControl.m_ActiveVentTransitionEvent.m_StartingVent.transform.position).sqrMagnitude;
			float sqrMagnitude2 = (startingPos - targetPlayer.m_VentPlayerControl.m_ActiveVentTransitionEvent.m_StartingVent.m_exitVent.transform.position).sqrMagnitude;
			// A tie goes to the starting vent, because the comparison uses less than or equal.
			if (sqrMagnitude <= sqrMagnitude2)
			{
				// The facing direction runs from the vent toward startingPos, and
				// alwaysFaceGuardPoint is true, so later repositioning keeps facing this vent.
				return InitGuardCheckReturnValue(targetPlayer.m_VentPlayerControl.m_ActiveVentTransitionEvent.m_StartingVent.transform.position, startingPos - targetPlayer.m_VentPlayerControl.m_ActiveVentTransitionEvent.m_StartingVent.transform.position, true);
			}
			return InitGuardCheckReturnValue(targetPlayer.m_VentPlayerControl.m_ActiveVentTransitionEvent.m_StartingVent.m_exitVent.transform.position, startingPos - targetPlayer.m_VentPlayerControl.m_ActiveVentTransitionEvent.m_StartingVent.m_exitVent.transform.position, true);
		}
		return false;
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if (m_target == null || !m_target.m_VentPlayerControl.VentInteractionActive)
		{
			// Once the target is gone or the vent interaction ends, the behaviour ends, and the
			// base update still runs this frame.
			KillSelf();
		}
		base.ExecuteBehaviour(updateTime);
	}

	public override RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
	{
		if (AIObj.ClassType.StartingType == ClassType.type.type5)
		{
			return RaiseGunType.Forwards;
		}
		return base.RaiseGun(ref targetMovingEntity, ref aimPos);
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		if (AIObj.ClassType.StartingType == ClassType.type.type5)
		{
			return AIManager.MovementSpeed.InvestigatingSpeed;
		}
		return base.GetMovementSpeed();
	}
}
