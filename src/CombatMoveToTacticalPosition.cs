/*
 * Moves an AI to a tactical position near its target. A grenade check runs first. When enough AI
 * in the combat session are already attacking, it goes to RetreatToCover instead. Otherwise it
 * searches for a position until one is found, then follows it and hands over to MoveToAttack near
 * the stopping distance.
 */
using UnityEngine;

public class CombatMoveToTacticalPosition : CombatBase
{
	private bool m_movingToTaticalPos;
	
	public CombatMoveToTacticalPosition(CombatBehaviour parentBehaviour)
	: base(CombatBase.Type.MoveToTacticalPosition, parentBehaviour)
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
		return "Move to tactical position";
	}
	
	public override void LeavingState()
	{
	}
	
	public override void EnteringState()
	{
		m_movingToTaticalPos = false;
	}
	
	public override void Update(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		if (ConsiderThrowingGrenade(ref updateData, ref updateReturnData))
		{
			return;
		}

		if(EnoughAIInCombatSessionAttacking())
		{
			updateReturnData.Set(CombatBase.Type.RetreatToCover);
		}
		else
		{
			// The flag, cleared in EnteringState, makes the search run until it succeeds. A failed
			// search returns MoveToAttack through FailedToSetTargetPosition.
			if (!m_movingToTaticalPos)
			{
				Vector3 result;
				
				if (CombatBase.GetTacticalPosition(this.m_parentBehaviour.AIObj.transform.position, updateData.m_target.transform.position, updateData.m_target, this.m_parentBehaviour.AILevelEdges, updateData.m_minAttackDistance, updateData.m_targetAttackDistance, this.m_parentBehaviour.AIObj, AIManager.all_AI, out result))
				{			
					updateReturnData.Set(result);
					m_movingToTaticalPos = true;
				}
				else
				{
					updateReturnData.Set(this.FailedToSetTargetPosition(ref updateData));
				}
			}
			else
			{
				// After a position is set, each update keeps steering to the stored target
				// position until the AI is almost at the stopping distance.
				if (updateData.m_almostAtStoppingDistance)
				{
					updateReturnData.Set(CombatBase.Type.MoveToAttack);
				}
				else
				{
					updateReturnData.Set(updateData.m_targetPosition);
				}
			}
		}
	}
	
	public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
	{
		return CombatBase.Type.MoveToAttack;
	}
	
	public override AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType)
	{
		return AIManager.MovementSpeed.StrafingSpeed;
	}
	
	public override CombatBase.ShootType CanShoot()
	{
		return(CombatBase.ShootType.CanShoot_ConstantAim);
	}
	
	public override void OnEvent(CombatBase.CombatEvent e)
	{
	}
}
