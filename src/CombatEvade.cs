/*
 * Moves the AI sideways out of the enemy's line, then sends it back to attack or to cover. On
 * every update, ConsiderThrowingGrenade first gets the chance to switch state. On the first update
 * after EnteringState, the state asks GetEvadePoint for a point 1 to 3 units away, and falls back
 * to MoveToTacticalPosition if there is none. After that it keeps steering to m_targetPosition
 * until it is almost at the stopping distance.
 */
using UnityEngine;

public class CombatEvade : CombatBase
{
	private bool m_movingToEvadePos;

	public CombatEvade(CombatBehaviour parentBehaviour)
		: base(Type.Evade, parentBehaviour)
	{
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
		}
		base.Dispose(disposing);
	}

	public override string GetDebugString()
	{
		return "Evade";
	}

	public override void LeavingState()
	{
	}

	public override void EnteringState()
	{
		m_movingToEvadePos = false;
	}

	public override void Update(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		if (!ConsiderThrowingGrenade(ref updateData, ref updateReturnData))
		{
			if (!m_movingToEvadePos)
			{
				Vector3 evadePoint;
				if (GetEvadePoint(m_parentBehaviour.AIObj.transform.position, updateData.m_target.transform.position, m_parentBehaviour.AILevelEdges, 1f, 3f, out evadePoint))
				{
					m_movingToEvadePos = true;
					updateReturnData.Set(evadePoint, false);
				}
				else
				{
					updateReturnData.Set(FailedToSetTargetPosition(ref updateData));
				}
			}
			else if (updateData.m_almostAtStoppingDistance)
			{
				// Joins the attack when fewer than two other AI are attacking; otherwise it falls
				// back to cover.
				if (!EnoughAIInCombatSessionAttacking())
				{
					updateReturnData.Set(Type.MoveToAttack);
				}
				else
				{
					updateReturnData.Set(Type.RetreatToCover);
				}
			}
			else
			{
				updateReturnData.Set(updateData.m_targetPosition, false);
			}
		}
	}

	public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
	{
		return Type.MoveToTacticalPosition;
	}

	public override AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType)
	{
		return AIManager.MovementSpeed.StrafingSpeed;
	}

	public override ShootType CanShoot()
	{
		return ShootType.CanShoot_ConstantAim;
	}

	public override void OnEvent(CombatEvent e)
	{
	}
}
