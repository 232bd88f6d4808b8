/*
 * Holds an AI in cover after a retreat state has found a cover surface. Init must supply the ray
 * hit and animation type before each entry, because LeavingState resets the type to -1.
 * EnteringState plays the cover animation, disables path finding and steps the AI toward the
 * surface. Update keeps the AI there while the spot holds, then picks the next state. LeavingState
 * undoes the setup.
 */
using UnityEngine;

public class CombatInCover : CombatBase
{
	private int m_coverAnimType = -1;
	private RaycastHit m_rayHitCover;
	private Vector3 m_coverRotationVector;
	private int m_pathFindingDisabledKey;
	private float m_coverTimer;
	private bool m_reloadInCoverFired;
	private bool m_hasTakenDamage;

	public CombatInCover(CombatBehaviour parentBehaviour)
	: base(CombatBase.Type.InCover, parentBehaviour)
	{
	}

	public void Init(RaycastHit rayHitCover, int coverAnimType)
	{
		m_rayHitCover = rayHitCover;
		m_coverAnimType = coverAnimType;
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
		return "In cover";
	}
	
	public override void LeavingState()
	{
		m_parentBehaviour.AIObj.EnablePathFinding(m_pathFindingDisabledKey);
		m_parentBehaviour.AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.CoverInteraction, 0);
		m_parentBehaviour.AIObj.SetCoverColliderState(false);
		m_coverAnimType = -1;
	}
	
	public override void EnteringState()
	{
		m_coverTimer = 0f;
		m_reloadInCoverFired = false;
		m_hasTakenDamage = false;

		// Types 5 and 3 are the values the retreat states assign when only the lower ray found
		// cover, and only for those types is the cover collider enabled.
		if(m_coverAnimType == 5 || m_coverAnimType == 3)
		{
			m_parentBehaviour.AIObj.SetCoverColliderState(true);
		}

		m_parentBehaviour.AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.CoverInteraction, m_coverAnimType);
		// The returned key is passed back to EnablePathFinding in LeavingState.
		m_pathFindingDisabledKey = m_parentBehaviour.AIObj.DisablePathFinding("CombatInCover");
		
		m_coverRotationVector = m_rayHitCover.normal;
		CameraHelpers.FlattenNormaliseVectorInY(ref m_coverRotationVector);
		
		// The hit normal points out of the surface, so subtracting 0.4 of it moves the AI 0.4
		// units closer to the cover.
		m_parentBehaviour.AIObj.transform.position -= m_rayHitCover.normal * 0.4f;
	}

	public override void Update(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		// The AI stays only while all four hold: the cover point is still valid against the
		// target, under 3 seconds have passed, no TakenDamage event arrived and the AI is not
		// aimed at.
		if(CombatBase.IsValidCoverPoint(updateData.m_targetPosition, updateData.m_target.transform.position, m_parentBehaviour.AILevelEdges) && m_coverTimer < 3f && !m_hasTakenDamage && !IsAimedOn(ref updateData))
		{
			m_coverTimer += updateData.m_behaviourUpdateTime.deltaTime;
			
			if(!m_reloadInCoverFired)
			{
				// Ammo is zeroed once per stay, and the flag, cleared in EnteringState, stops this
				// from repeating.
				updateData.m_gun.m_AmmoCount = 0;
				m_reloadInCoverFired = true;
			}
			
			Quaternion targetRotation = Quaternion.LookRotation(m_coverRotationVector);
			// The blend factor is deltaTime*6, so at 60 updates a second it is about 0.1, closing
			// roughly a tenth of the remaining angle each update.
			m_parentBehaviour.AIObj.SetRotation(Quaternion.Slerp(m_parentBehaviour.AIObj.transform.rotation, targetRotation, updateData.m_behaviourUpdateTime.deltaTime * 6f));
			
			if(m_parentBehaviour.aiNorm != null)
			{
				if(m_parentBehaviour.aiNorm.m_aiCombatThreatReporter.CanReportNow && m_parentBehaviour.AIObj.AIThreatEventCache.HasUnreportedEvents() && !RadioJammer.RadiosJammed)
				{
					m_parentBehaviour.aiNorm.m_aiCombatThreatReporter.MakeReportIfPossible();
				}
			}
			
			updateReturnData.Set(updateData.m_targetPosition);
		}
		else
		{
			if(!EnoughAIInCombatSessionAttacking())
			{
				updateReturnData.Set(CombatBase.Type.MoveToAttack);
			}
			else
			{
				updateReturnData.Set(CombatBase.Type.RetreatToCover);
			}
		}
	}
	
	public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
	{
		return CombatBase.Type.Invalid;
	}

	public override AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType)
	{
		return AIManager.MovementSpeed.StrafingSpeed;
	}
	
	public override CombatBase.ShootType CanShoot()
	{
		return CombatBase.ShootType.CantShoot;
	}

	public override void OnEvent(CombatBase.CombatEvent e)
	{
		if (e == CombatBase.CombatEvent.TakenDamage)
		{
			m_hasTakenDamage = true;
		}
	}
}
