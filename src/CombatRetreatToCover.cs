/*
 * Moves an AI to cover near an ally who stands closer to the shared target and on the same side.
 * If no such ally exists, it switches to Retreat. It first requests cover point data around that
 * ally and takes a point from the result. If that fails, it falls back to a computed spot. On
 * arrival it probes for a surface as CombatRetreat does, but hands over to HoldInCover. Failures
 * return Retreat.
 */
using UnityEngine;

public class CombatRetreatToCover : CombatBase
{
	private enum State
	{
		None,
		RequestedCoverPoints,
		GotCoverPoint,
		/// <summary>
		/// GotFallbackCoverPoint marks a spot from GetFallbackAICoverPosition rather than from the
		/// cover point data.
		/// </summary>
		GotFallbackCoverPoint
	}
	
	State m_state;
	private LevelEdges.GetPointsRet m_targetCoverSpot;
	/// <summary>
	/// Chosen in the None step and read by the later steps, so they depend on that step having set
	/// it.
	/// </summary>
	private AI m_aiToCover;
	
	public CombatRetreatToCover(CombatBehaviour parentBehaviour)
	: base(CombatBase.Type.RetreatToCover, parentBehaviour)
	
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
		return "Retreat to cover";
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
			// Squared lengths are compared with squared lengths, so no square root is needed.
			Vector3 toTarget = updateData.m_target.transform.position - this.m_parentBehaviour.AIObj.transform.position;
			float distanceToTarget = toTarget.sqrMagnitude;
			toTarget.Normalize();
			
			m_aiToCover = null;
			foreach (AI ai in this.m_parentBehaviour.AIDirector.GetAIForCombatSession(this.m_parentBehaviour.TargetPlayer))
			{			
				if (ai != this.m_parentBehaviour.AIObj)
				{
					Vector3 aiToTarget = updateData.m_target.transform.position - ai.transform.position;
					float ratio = aiToTarget.sqrMagnitude;
					// An ally qualifies if it is nearer the target and approaches from roughly the
					// same direction. For example, with this AI at squared distance 100 and an
					// ally at 36 with a positive dot product, that ally is picked. The first match
					// wins.
					if (ratio < distanceToTarget && Vector3.Dot(toTarget, aiToTarget.normalized) > 0.0f)
					{
						m_aiToCover = ai;
						break;
					}
				}
			}
			
			if (m_aiToCover != null)
			{
				// The request centres on the ally, not this AI's target, with the attack distance
				// plus 5 as radius.
				CombatBase.RequestCoverPointData(this.m_parentBehaviour.AIObj, this.m_parentBehaviour.AIObj.transform.position, m_aiToCover.transform.position, updateData.m_targetAttackDistance + 5f);
				m_state = State.RequestedCoverPoints;
				updateReturnData.Set(updateData.m_targetPosition);
			}
			else //No one to cover to so just retreat
			{
				updateReturnData.Set(CombatBase.Type.Retreat);
			}
			break;
		case State.RequestedCoverPoints:
			LevelEdges.GetPointsRet getAvoidPointsRet;
			
			// The ally's position and its vision target stand in for the target here, so the cover
			// is judged from the ally's point of view.
			if (CombatBase.GetCoverPoint(this.m_parentBehaviour.AIObj.transform.position, m_aiToCover.transform.position, m_aiToCover.VisionSenseTarget, this.m_parentBehaviour.AIObj.zoneManager, updateData.m_minAttackDistance, this.m_parentBehaviour.AIObj, AIManager.all_AI, out getAvoidPointsRet))
			{			
				m_state = State.GotCoverPoint;
				
				m_targetCoverSpot = getAvoidPointsRet;
				
				updateReturnData.Set(getAvoidPointsRet.m_position);
			}
			else
			{				
				Vector3 coverPosition;
				
				// The fallback is tried only when no point came from the requested data.
				if(CombatBase.GetFallbackAICoverPosition(this.m_parentBehaviour.AIObj.transform.position, m_aiToCover.transform.position, m_aiToCover.VisionSenseTarget, this.m_parentBehaviour.AILevelEdges, updateData.m_minAttackDistance, updateData.m_targetAttackDistance, this.m_parentBehaviour.AIObj, AIManager.all_AI, out coverPosition))
				{
					m_state = State.GotFallbackCoverPoint;
				
					m_targetCoverSpot.m_position = coverPosition;
					// The fallback spot has no surface normal, so one pointing away from the ally is
					// made for the cover rays.
					m_targetCoverSpot.m_normal = (coverPosition - m_aiToCover.transform.position).normalized;
					
					updateReturnData.Set(coverPosition);
				}
				else
				{
					m_state = State.None;
					updateReturnData.Set(this.FailedToSetTargetPosition(ref updateData));
				}
			}
			break;
		default:
		{
			// Validity is checked against the ally's position, not against the target.
			if (!CombatBase.IsValidCoverPoint(updateData.m_targetPosition, m_aiToCover.transform.position, this.m_parentBehaviour.AILevelEdges))
			{
				updateReturnData.Set(this.FailedToSetTargetPosition(ref updateData));
				break;
			}
			
			bool validCoverLocationFound = false;
			RaycastHit rayHitCover = new RaycastHit();
			int coverAnimType = 0;
			
			float sqrDistanceToCoverPoint = (m_targetCoverSpot.m_position - this.m_parentBehaviour.AIObj.transform.position).sqrMagnitude;
			
			// 0.11 is a squared distance, about 0.33 units, before the two rays probe for cover.
			if (sqrDistanceToCoverPoint < 0.11f)
			{
				Vector3 abovePlayerPos = this.m_parentBehaviour.AIObj.GetHead().GetEyePosition();
				Vector3 playerPos = new Vector3(this.m_parentBehaviour.AIObj.transform.position.x, this.m_parentBehaviour.AIObj.transform.position.y + 1f, this.m_parentBehaviour.AIObj.transform.position.z);
				
				Vector3[] positions = new Vector3[] {abovePlayerPos, playerPos};
				
				Vector3 dir = -m_targetCoverSpot.m_normal;
				
				for (int i = 0; i < positions.Length; ++i)
				{
					Ray ray = new Ray(positions[i], dir);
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
				
				// A missed probe yields the failure result only when too few AI in the session are
				// attacking.
				if (!validCoverLocationFound && !this.EnoughAIInCombatSessionAttacking())
				{
					updateReturnData.Set(this.FailedToSetTargetPosition(ref updateData));
				}
			}
				
			if (validCoverLocationFound)
			{
				this.m_parentBehaviour.SetInCoverData(rayHitCover, coverAnimType);
				// Success leads to HoldInCover, while CombatRetreat leads to InCover.
				updateReturnData.Set(CombatBase.Type.HoldInCover);
			}
			else
			{
				updateReturnData.Set(updateData.m_targetPosition);
			}
			break;
		}
		}
	}
	
	public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
	{
		return CombatBase.Type.Retreat;
	}
	
	public override AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType)
	{
		return raiseType == AIBehaviour.RaiseGunType.Forwards ? AIManager.MovementSpeed.CombatSpeed : AIManager.MovementSpeed.DesperateSpeed;
	}
	
	public override CombatBase.ShootType CanShoot()
	{
		return CombatBase.ShootType.CanShoot_AimWithSight;
	}

	public override void OnEvent(CombatBase.CombatEvent e)
	{
	}
}
