/*
 * Retreats an AI from its target to a cover point and checks for a cover surface there. It moves
 * through three steps: request cover point data, take a point from the result, then approach it.
 * On arrival two short rays probe for the surface. A hit hands the ray and a chosen animation type
 * to the parent behaviour and switches to InCover. Any failed step returns MoveToTacticalPosition.
 */
using UnityEngine;

public class CombatRetreat : CombatBase
{
	/// <summary>
	/// None sends the request, RequestedCoverPoints reads the result and GotCoverPoint walks to the
	/// point and probes for cover.
	/// </summary>
	private enum State
	{
		None,
		RequestedCoverPoints,
		GotCoverPoint
	}

	State m_state;
	private LevelEdges.GetPointsRet m_targetCoverSpot;

	public CombatRetreat(CombatBehaviour parentBehaviour)
	: base(CombatBase.Type.Retreat, parentBehaviour)
	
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
		return "Retreat";
	}
	
	public override void LeavingState()
	{
	}
	
	public override void EnteringState()
	{
		m_state = State.None;
	}
	
	public override void Update(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		if (ConsiderThrowingGrenade(ref updateData, ref updateReturnData))
		{
			return;
		}

		switch (m_state)
		{
		case State.None:
			// The request radius is the attack distance plus 2, so an attack distance of 10 asks
			// for points within 12 of the target. The AI keeps its current target position while
			// waiting.
			CombatBase.RequestCoverPointData(this.m_parentBehaviour.AIObj, this.m_parentBehaviour.AIObj.transform.position, updateData.m_target.transform.position, updateData.m_targetAttackDistance + 2f);
			m_state = State.RequestedCoverPoints;
			updateReturnData.Set(updateData.m_targetPosition);
			break;
		case State.RequestedCoverPoints:
			LevelEdges.GetPointsRet getAvoidPointsRet;
			
			if (CombatBase.GetCoverPoint(this.m_parentBehaviour.AIObj.transform.position, updateData.m_target.transform.position, updateData.m_target, this.m_parentBehaviour.AIObj.zoneManager, updateData.m_minAttackDistance, this.m_parentBehaviour.AIObj, AIManager.all_AI, out getAvoidPointsRet))
			{			
				m_state = State.GotCoverPoint;
				
				m_targetCoverSpot = getAvoidPointsRet;
				
				updateReturnData.Set(getAvoidPointsRet.m_position);
			}
			else
			{
				// Resetting to None means a later update in this state starts a fresh request.
				m_state = State.None;
				updateReturnData.Set(this.FailedToSetTargetPosition(ref updateData));
			}
			break;
		default:
		{
			// The chosen point is rechecked against the target on every update of the approach, so
			// it can be dropped mid-way.
			if (!CombatBase.IsValidCoverPoint(updateData.m_targetPosition, updateData.m_target.transform.position, this.m_parentBehaviour.AILevelEdges))
			{
				updateReturnData.Set(this.FailedToSetTargetPosition(ref updateData));
				break;
			}
			
			bool validCoverLocationFound = false;
			RaycastHit rayHitCover = new RaycastHit();
			int coverAnimType = 0;
			
			float sqrDistanceToCoverPoint = (m_targetCoverSpot.m_position - this.m_parentBehaviour.AIObj.transform.position).sqrMagnitude;
			
			// 0.11 is a squared distance, so the probe runs only within about 0.33 units of the
			// point.
			if (sqrDistanceToCoverPoint < 0.11f)
			{
				Vector3 abovePlayerPos = this.m_parentBehaviour.AIObj.GetHead().GetEyePosition();
				Vector3 playerPos = new Vector3(this.m_parentBehaviour.AIObj.transform.position.x, this.m_parentBehaviour.AIObj.transform.position.y + 1f, this.m_parentBehaviour.AIObj.transform.position.z);
				
				// The eye position is tried first, then a point 1 unit above the feet. The first
				// valid hit ends the loop, and its index sets the animation type.
				Vector3[] positions = new Vector3[] {abovePlayerPos, playerPos};
				
				Vector3 dir = -m_targetCoverSpot.m_normal;
				
				for (int i = 0; i < positions.Length; ++i)
				{
					Ray ray = new Ray(positions[i], dir);
					// Each ray is 1 unit long and points against the stored cover normal, that is,
					// into the surface.
					if (Physics.Raycast(ray, out rayHitCover, 1f))
					{
						if (CombatBase.ValidRayHit(rayHitCover))
						{
							validCoverLocationFound = true;
							
							if (i == 0)
							{
								// An eye-height hit gives type 4 for single-handed and 2 for
								// two-handed guns, a lower hit gives 5 or 3, and any other hold
								// type keeps 0.
								if(updateData.m_gun.holdType == ItemKing.WeaponHoldType.SingleHand)
								{
									coverAnimType = 4;
								}
								else if(updateData.m_gun.holdType == ItemKing.WeaponHoldType.BothHands)
								{
									coverAnimType = 2;
								}
							}
							else
							{
								if(updateData.m_gun.holdType == ItemKing.WeaponHoldType.SingleHand)
								{
									coverAnimType = 5;
								}
								else if(updateData.m_gun.holdType == ItemKing.WeaponHoldType.BothHands)
								{
									coverAnimType = 3;
								}
							}
							
							break;
						}
					}
				}
				
				if (!validCoverLocationFound)
				{
					updateReturnData.Set(this.FailedToSetTargetPosition(ref updateData));
					break;
				}
			}
				
			if (validCoverLocationFound)
			{
				this.m_parentBehaviour.SetInCoverData(rayHitCover, coverAnimType);
				updateReturnData.Set(CombatBase.Type.InCover);
			}
			else
			{
				// Not yet within range of the point, so the approach continues.
				updateReturnData.Set(updateData.m_targetPosition);
			}
			break;
		}
		}
	}

	public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
	{
		return CombatBase.Type.MoveToTacticalPosition;
	}
		
	public override AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType)
	{
		return raiseType == AIBehaviour.RaiseGunType.Forwards ? AIManager.MovementSpeed.CombatSpeed : AIManager.MovementSpeed.StrafingSpeed;
	}

	public override CombatBase.ShootType CanShoot()
	{
		return CombatBase.ShootType.CanShoot_AimWithSight;
	}

	public override void OnEvent(CombatBase.CombatEvent e)
	{
	}
}
