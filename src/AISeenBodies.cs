/*
 * Tracks, per AI, the unconscious bodies its vision reports and turns them into investigation
 * targets, delayed threat reports and head-look requests. UpdateSeenBodies takes the current
 * sensed objects. It first reports the previous call's dead body, then picks fresh dead and
 * stunned candidates, which GetBodyToInvestigate hands out until the next update. Init must run
 * before updating, because it fetches the wave manager and the ExpectedBodyNotReportedReport
 * decision used there, and it registers the instance in the static m_all array. The static
 * picture-in-picture state is shared by every instance, and Cleanup clears it once the last
 * instance is removed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

public class AISeenBodies
{
	/// <summary>
	/// Real time of the last picture-in-picture; starting at -100 lets the first CreatePIPIfShould
	/// call pass the 4 second gap.
	/// </summary>
	private static float m_timeOfLastPIP = -100.0f;
	/// <summary>
	/// Bodies that have already had a picture-in-picture; each body gets at most one while any
	/// instance stays registered.
	/// </summary>
	private static HashSet<VisionSenseTarget> m_bodiesDonePIPFor = new HashSet<VisionSenseTarget>();

	private AIWaveManager m_aiWaveManager = null;
	private ExpectedBodyNotReportedReport m_expectedBodyNotReportedReport = null;

	private AI m_ai = null;
	/// <summary>
	/// The candidates last only one update, because UpdateSeenBodies resets them before it scans
	/// again.
	/// </summary>
	private VisionSenseTarget m_deadBodyToInvestigate = null;
	private VisionSenseTarget m_stunnedBodyToInvestigate = null;
	/// <summary>
	/// Unlike the candidates, this survives between updates and is dropped only when the body is no
	/// longer among the sensed objects.
	/// </summary>
	private VisionSenseTarget m_bodyToHeadIKTo = null;
	private float m_timeDeadBodySensed = 0.0f;
	private float m_timeStunnedBodySensed = 0.0f;
	private bool m_sawBodyKilled = false;
	private bool m_sawBodyStunned = false;

	private static AISeenBodies[] m_all = new AISeenBodies[0];

	public bool HasBodyToHeadIKTo
	{
		get { return m_bodyToHeadIKTo != null; }
	}

	public void Init( AI ai, DecisionManagerBase aiDecisionManager )
	{
		m_aiWaveManager = (AIWaveManager)GameLogic.AIWaveManager;
		m_ai = ai;
		m_expectedBodyNotReportedReport = aiDecisionManager.GetDecisionOfType<ExpectedBodyNotReportedReport>();
		if (m_expectedBodyNotReportedReport == null)
		{
			Debug.LogError(m_ai.name + " doesn't have an ExpectedBodyNotReportedReport decision. Either all AI should have that decision or they shouldn't have AISeenBodies.");
		}
		Helpers.AddToArray(ref m_all, this);
	}

	public void Cleanup()
	{
		Helpers.RemoveFromArrayQuick(ref m_all, this);
		if (m_all.Length == 0)
		{
			m_bodiesDonePIPFor.Clear();
		}
	}

	public void UpdateSeenBodies( SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime )
	{
		// A dead body chosen in the previous update that is still active and not yet queued is
		// reported now: a delayed threat report is cached, a response line may play, and the body
		// goes to AddExpectedBodyReport. Because CacheThreatReport also adds a dead body to this
		// AI's detected bodies, BodyCached keeps it out of later scans until those bodies are
		// reported or cleared.
		if (m_deadBodyToInvestigate != null && m_deadBodyToInvestigate.isActiveAndEnabled && !m_expectedBodyNotReportedReport.BodyQueuedForReport( m_deadBodyToInvestigate ))
		{
			CacheDelayedBodyReport( m_deadBodyToInvestigate, m_ai );
			VOManager.VO responseVO = InspectFloor.GetVOForSeeingTarget( m_deadBodyToInvestigate );
			if (responseVO != VOManager.VO.None)
			{
				m_ai.AIVO.RequestPlayVO( responseVO, 0, true );
			}
			m_expectedBodyNotReportedReport.AddExpectedBodyReport( m_deadBodyToInvestigate );
		}
		m_deadBodyToInvestigate = null;
		m_stunnedBodyToInvestigate = null;
		m_sawBodyKilled = false;
		m_sawBodyStunned = false;
		bool bodySensed = false;
		for (int i = 0; i < numSensedObjects; ++i)
		{
			SensedObject sensedObject = sensedObjects[i];
			// Null entries in the array are skipped.
			VisionSenseTarget visionSenseTarget = sensedObject == null ? null : sensedObject.visionSenseTarget;
			if (visionSenseTarget != null)
			{
				// Seeing the head-look body at all keeps it, even when it no longer qualifies as a
				// new candidate below.
				if (visionSenseTarget == m_bodyToHeadIKTo)
				{
					bodySensed = true;
				}
				AI targetAI = visionSenseTarget.GetAI();
				// A candidate is unconscious or stunned, not neuralised, not yet seen by the wave
				// manager, not cached by this AI and not queued for a report; when several
				// qualify, the last one in the array wins each slot.
				if (targetAI != null && !targetAI.IsConsciousNotStunned()
					&& !targetAI.Neuralised
					&& !m_aiWaveManager.ObjectSeen(visionSenseTarget.gameObject)
					&& !m_ai.AIThreatEventCache.BodyCached( visionSenseTarget.gameObject ) && !m_expectedBodyNotReportedReport.BodyQueuedForReport( visionSenseTarget ))
				{
					m_bodyToHeadIKTo = visionSenseTarget;
					bodySensed = true;
					Health health = targetAI.GetHealthComponent();
					// Dead is checked before stunned, so a body that counts as both is treated as
					// dead.
					if (health.Dead())
					{
						m_deadBodyToInvestigate = visionSenseTarget;
						// Uses the timeSinceLevelLoad clock, which is the one behind the
						// timeSensed that GetBodyToInvestigate returns.
						m_timeDeadBodySensed = Time.timeSinceLevelLoad;
						m_sawBodyKilled = CheckSawDamageDealt( visionSenseTarget, false );
					}
					else if (health.Stunned())
					{
						m_stunnedBodyToInvestigate = visionSenseTarget;
						m_timeStunnedBodySensed = Time.timeSinceLevelLoad;
						m_sawBodyStunned = CheckSawDamageDealt( visionSenseTarget, true );
					}
				}
			}
		}
		if (m_bodyToHeadIKTo != null)
		{
			if (bodySensed)
			{
				// Requested again every update at corpse priority while the body stays in sight.
				m_ai.SetHeadIK( m_bodyToHeadIKTo.ThreadSafePosition(), MovingEntity.HeadIKPriority.Corpse );
			}
			else
			{
				m_bodyToHeadIKTo = null;
			}
		}
	}

	public void GetBodyToInvestigate( out VisionSenseTarget bodyToInvestigate, out bool sawKilledOrStunned, out float timeSensed )
	{
		// A dead candidate takes priority over a stunned one. A stunned one is returned only while
		// its AI is still stunned, so a body that has woken since the update yields null, false
		// and 0.
		if (m_deadBodyToInvestigate != null && m_deadBodyToInvestigate.isActiveAndEnabled)
		{
			bodyToInvestigate = m_deadBodyToInvestigate;
			sawKilledOrStunned = m_sawBodyKilled;
			timeSensed = m_timeDeadBodySensed;
		}
		else if (m_stunnedBodyToInvestigate != null && m_stunnedBodyToInvestigate.isActiveAndEnabled && m_stunnedBodyToInvestigate.GetAI() != null && m_stunnedBodyToInvestigate.GetAI().GetHealthComponent().Stunned())
		{
			bodyToInvestigate = m_stunnedBodyToInvestigate;
			sawKilledOrStunned = m_sawBodyStunned;
			timeSensed = m_timeStunnedBodySensed;
		}
		else
		{
			bodyToInvestigate = null;
			sawKilledOrStunned = false;
			timeSensed = 0.0f;
		}
	}

	/// <summary>
	/// Returns true only when this AI plausibly watched the player cause the body's state. The last
	/// damage must come from the player. It must have happened within the time this AI has sensed
	/// the body, or the body's root rigidbody must be moving with squared speed above 2 (about 1.41
	/// units per second). A damage-dealer vision target must exist. Finally, the damage type must
	/// match the case: Electric or Neural for a stun, any other type for a kill. Example: a kill
	/// 0.5 s ago by another type, body sensed for 1.2 s, gives 0.5 &lt; 1.2, so true if a dealer
	/// target exists.
	/// </summary>
	private bool CheckSawDamageDealt( VisionSenseTarget visionSenseTarget, bool stunDamage )
	{
		AI bodyAI = visionSenseTarget.GetAI();
		if (bodyAI != null)
		{
			DecisionManagerBase.LastDamageEntityData lastDamageEntity = bodyAI.DecisionManager.LastDamageEntity;
			if (lastDamageEntity.m_damageDealer != null && lastDamageEntity.m_damageDealer.IsPlayer)
			{
				if (lastDamageEntity.timeSince < m_ai.TimeSensedFor( bodyAI ) || bodyAI.CharacterRootRigidBody != null && bodyAI.CharacterRootRigidBody.velocity.sqrMagnitude > 2.0f)
				{
					if (GetLastDamageDealerVisionSenseTarget( visionSenseTarget ) != null)
					{
						if ((stunDamage && (lastDamageEntity.m_damageDealer.CurrentDamageType == DamageDealer.DamageType.Electric || lastDamageEntity.m_damageDealer.CurrentDamageType == DamageDealer.DamageType.Neural))
							|| (!stunDamage && (lastDamageEntity.m_damageDealer.CurrentDamageType != DamageDealer.DamageType.Electric && lastDamageEntity.m_damageDealer.CurrentDamageType != DamageDealer.DamageType.Neural)))
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Prefers the vision target stored with the last damage. Otherwise it falls back to the
	/// player's own vision target, unless the damage came from one of the five listed item types,
	/// in which case it returns null. Expects the target to have an AI.
	/// </summary>
	public VisionSenseTarget GetLastDamageDealerVisionSenseTarget( VisionSenseTarget visionSenseTarget )
	{
		DecisionManagerBase.LastDamageEntityData lastDamageEntity = visionSenseTarget.GetAI().DecisionManager.LastDamageEntity;
		if (lastDamageEntity.m_visionSenseTarget != null)
		{
			return lastDamageEntity.m_visionSenseTarget;
		}
		else if (lastDamageEntity.m_damageDealer.IsPlayer
				&& lastDamageEntity.m_damageDealer.ItemType != ItemKing.Item.ProxMine
				&& lastDamageEntity.m_damageDealer.ItemType != ItemKing.Item.RemoteMine
				&& lastDamageEntity.m_damageDealer.ItemType != ItemKing.Item.StunMine
				&& lastDamageEntity.m_damageDealer.ItemType != ItemKing.Item.TrapMine
				&& lastDamageEntity.m_damageDealer.ItemType != ItemKing.Item.StickyDistractionGrenade)
		{
			return lastDamageEntity.m_damageDealer.Player.PlayerControl.VisionSenseTarget;
		}
		return null;
	}

	public static AIDirector.ThreatEvent GetThreatEventForTarget( VisionSenseTarget target )
	{
		if (target != null)
		{
			MovingEntity targetEntity = target.GetMovingEntity();
			// Unity's object-to-bool conversion makes all three flags false when the target has no
			// moving entity, which gives NoThreat.
			bool targetIsAssassinateNPC = targetEntity && (targetEntity as AINPC) != null && ((AINPC)targetEntity).npcType == AINPC.NPCType.Assassinate;
			bool targetIsStunned = targetEntity && targetEntity.GetHealthComponent().Stunned();
			bool targetIsDead = targetEntity && targetEntity.GetHealthComponent().Dead();

			// Stunned is checked first, so only a body that is not stunned can yield a dead-body
			// event.
			if (targetIsStunned)
			{
				return AIDirector.ThreatEvent.FoundStunnedBody;
			}
			else if (targetIsDead)
			{
				if (targetIsAssassinateNPC)
				{
					return AIDirector.ThreatEvent.FoundAssassinateNPCBody;
				}
				else
				{
					return AIDirector.ThreatEvent.FoundDeadBody;
				}
			}
		}
		return AIDirector.ThreatEvent.NoThreat;
	}

	public static void CacheThreatReport( VisionSenseTarget target, AI reporter )
	{
		AIDirector.ThreatEvent threatEvent = GetThreatEventForTarget( target );
		// A stunned body gets an id keyed on the AI and the time it became stunned, so each new
		// stun counts as a new event. A dead body gets an object id that matches the same object
		// for good and is also added to the reporter's detected bodies.
		if (threatEvent == AIDirector.ThreatEvent.FoundStunnedBody)
		{
			reporter.AIThreatEventCache.CacheEventReport( new AIThreatEvent( new StunnedAIThreatId( target.GetAI() ), target.gameObject, threatEvent, VOManager.VO.None, target.gameObject, reporter.m_aiDirector ) );
		}
		else if (threatEvent != AIDirector.ThreatEvent.NoThreat)
		{
			reporter.AIThreatEventCache.CacheEventReport( new AIThreatEvent( new ObjectAIThreatId( target.gameObject, true ), target.gameObject, threatEvent, VOManager.VO.None, target.gameObject, reporter.m_aiDirector ) );
			reporter.AIThreatEventCache.CacheBodyFound( target.gameObject );
		}
	}

	public static GameObject CreatePIPIfShould( VisionSenseTarget target, AIWaveManager waveManager )
	{
		GameObject pip = null;
		// Real time, so time scale does not affect the 4 second gap between picture-in-pictures.
		float currentTime = Time.realtimeSinceStartup;
		float timeSinceLastPIP = currentTime - m_timeOfLastPIP;
		// Example: the last one at 10.0 s and a call at 13.5 s give 3.5, which is below 4, so null
		// is returned and nothing is recorded.
		if (timeSinceLastPIP >= 4.0f)
		{
			if (!m_bodiesDonePIPFor.Contains( target ) && !waveManager.ObjectSeen( target.gameObject ))
			{
				AIDirector.ThreatEvent threatEvent = AISeenBodies.GetThreatEventForTarget( target );
				pip = CameraShow.Create( target.gameObject, target.Colliders, new float[] { 0.0f }, 7.0f, 2.0f, CameraShow.CameraPullType.OnlyIfSingleLocalPlayer, 
					threatEvent == AIDirector.ThreatEvent.FoundStunnedBody ? LocalisationID.PIPREASON_STUNNEDAI : LocalisationID.PIPREASON_DEAD_BODY, CameraShow.CameraShowPriority.Normal );
				// Recorded only when a picture-in-picture is created, so a refused call neither
				// resets the gap nor marks the body.
				m_timeOfLastPIP = currentTime;
				m_bodiesDonePIPFor.Add( target );
			}
		}
		return pip;
	}

	public static void CacheDelayedBodyReport( VisionSenseTarget body, AI reporter )
	{
		// CacheThreatReport can clear the searched flag through CacheEventReport; saving and
		// restoring it stops a delayed body report from asking for a new search.
		bool shouldCheck = reporter.AIThreatEventCache.ShouldSearchAfterReporting;
		CacheThreatReport( body, reporter );
		reporter.AIThreatEventCache.ShouldSearchAfterReporting = shouldCheck;
	}
}
