using UnityEngine;

/// <summary>
/// Closes on the target; leaves for Attack once the target is visible in range, or for a flanking
/// position after arriving without sight.
/// </summary>
public class CombatMoveToAttack : CombatBase
{
	private bool m_positionSet;
	private bool m_hasTakenDamage;

	public CombatMoveToAttack(CombatBehaviour parentBehaviour)
	: base(CombatBase.Type.MoveToAttack, parentBehaviour)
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
		return "Move to attack";
	}
	
	public override void LeavingState()
	{
	}
	
	public override void EnteringState()
	{
		m_positionSet = false;
		m_hasTakenDamage = false;
	}

	public override void Update(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		// The first thing this method should always do is EvadeIfAimedOn.
		// Don't add anything above it.
		if (EvadeIfAimedOn(ref updateData, ref updateReturnData))
		{
			return;
		}

		if (ConsiderThrowingGrenade(ref updateData, ref updateReturnData))
		{
			return;
		}

		if (m_hasTakenDamage)
		{
			updateReturnData.Set(CombatBase.Type.Evade);
			return;
		}
		
		// Relies on enum order: every value up to MinimalDamage counts as good enough to
		// attack.
		if (updateData.m_targetInRangeAndVisible <= CombatBase.RangeState.MinimalDamage)
		{
			updateReturnData.Set(CombatBase.Type.Attack);
		}
		else
		{
			// Only flanks after at least one move order was given, the soldier is nearly there and
			// the target has been out of sight for some time.
			if (m_positionSet && updateData.m_almostAtStoppingDistance && updateData.m_timeSinceLastSawTarget > 0f)
			{
				updateReturnData.Set(CombatBase.Type.MoveToTacticalPosition);
			}
			else
			{
				//If we are still waiting to get a position then keep move to the targetPosition. Otherwise 
				//faster to move directly to preventing strafing.
				if (!m_positionSet  || updateData.m_timeSinceLastSawTarget == 0.0f)
				{
					updateReturnData.Set(updateData.m_target.transform.position);
				}
				else
				{
					updateReturnData.Set(updateData.m_targetPosition);
				}

				// Set after the first move order so the flanking check above can pass on a later
				// update.
				m_positionSet = true;
			}
		}
	}

	public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
	{
		return CombatBase.Type.Invalid;
	}
	
	public override AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType)
	{
		// Low-raised gun moves at combat speed; any other raise type runs at desperate speed.
		return raiseType == AIBehaviour.RaiseGunType.RaiseGunLow ? AIManager.MovementSpeed.CombatSpeed : AIManager.MovementSpeed.DesperateSpeed;
	}

	public override CombatBase.ShootType CanShoot()
	{
		return(CombatBase.ShootType.CanShoot_AimWithSight);
	}

	public override void OnEvent(CombatBase.CombatEvent e)
	{
		if (e == CombatBase.CombatEvent.TakenDamage)
		{
			m_hasTakenDamage = true;
		}
	}
}
