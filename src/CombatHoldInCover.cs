/*
 * Holds the AI at a cover spot supplied by Init, which must run before EnteringState. Entering
 * sets the cover animation, disables pathfinding under a key and nudges the AI 0.4 units against
 * the cover normal. LeavingState undoes these, using the same key. The AI stays while it is
 * undamaged, not aimed at and at least two others are attacking, then leaves for MoveToAttack or
 * RetreatToCover.
 */
using UnityEngine;

public class CombatHoldInCover : CombatBase
{
	private RaycastHit m_rayHitCover;

	private Vector3 m_coverRotationVector;

	private int m_pathFindingDisabledKey;

	private float m_coverTimer;

	private bool m_reloadInCoverFired;

	private bool m_hasTakenDamage;

	/// <summary>
	/// Reset to -1 in LeavingState, so a later entry without a fresh Init sets the animation
	/// integer to -1.
	/// </summary>
	private int m_coverAnimType = -1;

    public CombatHoldInCover(CombatBehaviour parentBehaviour)
		: base(Type.HoldInCover, parentBehaviour)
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
		return "Hold in cover";
	}

	public override void LeavingState()
	{
		m_parentBehaviour.AIObj.EnablePathFinding(m_pathFindingDisabledKey);
		m_parentBehaviour.AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.CoverInteraction, 0, false);
		m_parentBehaviour.AIObj.SetCoverColliderState(false);
		m_coverAnimType = -1;
	}

	public override void EnteringState()
	{
		m_coverTimer = 0f;
		m_reloadInCoverFired = false;
		m_hasTakenDamage = false;
		if (m_coverAnimType == 5 || m_coverAnimType == 3)
		{
			m_parentBehaviour.AIObj.SetCoverColliderState(true);
		}
		m_parentBehaviour.AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.CoverInteraction, m_coverAnimType, false);
		m_pathFindingDisabledKey = m_parentBehaviour.AIObj.DisablePathFinding("CombatInCover");
		m_coverRotationVector = m_rayHitCover.normal;
		CameraHelpers.FlattenNormaliseVectorInY(ref m_coverRotationVector);
		m_parentBehaviour.AIObj.transform.position -= m_rayHitCover.normal * 0.4f;
	}

	public override void Update(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		bool flag = EnoughAIInCombatSessionAttacking();
		if (!m_hasTakenDamage && !IsAimedOn(ref updateData) && flag)
		{
			m_coverTimer += updateData.m_behaviourUpdateTime.deltaTime;
			if (!m_reloadInCoverFired)
			{
				// Runs once per stay, because m_reloadInCoverFired is cleared only in
				// EnteringState.
				updateData.m_gun.m_AmmoCount = 0;
				m_reloadInCoverFired = true;
			}
			Quaternion to = Quaternion.LookRotation(m_coverRotationVector);
			// Turns toward the flattened cover normal. At 60 updates per second the blend factor
			// is about 0.1 per update.
			m_parentBehaviour.AIObj.SetRotation(Quaternion.Slerp(m_parentBehaviour.AIObj.transform.rotation, to, updateData.m_behaviourUpdateTime.deltaTime * 6f));
			if ((bool)m_parentBehaviour.aiNorm && m_parentBehaviour.aiNorm.m_aiCombatThreatReporter.CanReportNow && m_parentBehaviour.AIObj.AIThreatEventCache.HasUnreportedEvents() && !RadioJammer.RadiosJammed)
			{
				m_parentBehaviour.aiNorm.m_aiCombatThreatReporter.MakeReportIfPossible();
			}
			updateReturnData.Set(updateData.m_targetPosition, false);
		}
		else if (!flag)
		{
			// Too few others attacking sends this AI back to attack. Otherwise, damage or being
			// aimed at sends it to RetreatToCover.
			updateReturnData.Set(Type.MoveToAttack);
		}
		else
		{
			updateReturnData.Set(Type.RetreatToCover);
		}
	}

	public override CombatBase.Type FailedToSetTargetPosition(ref UpdateData updateData)
	{
		return Type.Invalid;
	}

	public override AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType)
	{
		return AIManager.MovementSpeed.StrafingSpeed;
	}

	public override ShootType CanShoot()
	{
		return ShootType.CantShoot;
	}

	public override void OnEvent(CombatEvent e)
	{
		// The damage flag stays set until the next EnteringState, so one hit ends the hold on the
		// following update.
		if (e == CombatEvent.TakenDamage)
		{
			m_hasTakenDamage = true;
		}
	}
}
