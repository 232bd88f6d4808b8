/*
 * Turns a sighting of a sensed object into a threat report, based on its vision target's
 * threat-event options. It tags or refreshes the target's threat id and can start a one-time
 * camera show from the reporter. It then either caches the event on the detecting AI or sends it
 * straight to the director. Only a successful cache entry goes on to set a reaction behaviour on
 * the AI's ThreatReactionRequested decision. Returns true whenever the threat event is nonzero.
 */
using UnityEngine;

public static class GlobalThreatEventsHelper 
{
	public static bool CheckSeenGlobalThreatEvent(SensedObject so, AIDirector aiDirector, AI detectingAI, GameObject reporter)
	{
		bool result = false;
		GameObject gameObject = so.GetGameObject();
		AIDirector.ThreatEvent threatEvent = so.visionSenseTarget.m_threatEventOptions.m_threatEvent;
		AINPC aINPC = detectingAI as AINPC;
		// An existing object threat id has its time refreshed. Otherwise a new one is made for the
		// sensed object and stored in the options, so later sightings take the refresh path.
		if (so.visionSenseTarget.m_threatEventOptions.m_aiThreatId != null)
		{
			ObjectAIThreatId objectAIThreatId = so.visionSenseTarget.m_threatEventOptions.m_aiThreatId as ObjectAIThreatId;
			if (objectAIThreatId != null)
			{
				objectAIThreatId.UpdateTime();
			}
		}
		else
		{
			so.visionSenseTarget.m_threatEventOptions.m_aiThreatId = new ObjectAIThreatId(gameObject, false);
		}
		if (threatEvent != 0 && so.visionSenseTarget.m_threatEventOptions.m_showCameraOnCamera)
		{
			GameObject gameObject2 = CameraShow.Create(reporter, so.visionSenseTarget.Colliders, new float[1], so.visionSenseTarget.m_threatEventOptions.m_showCameraOnCameraLength, 2f, CameraShow.CameraPullType.Allow, so.visionSenseTarget.m_threatEventOptions.m_cameraShowReason, CameraShow.CameraShowPriority.Normal);
			// Clearing the option stops later sightings from starting another show unless the
			// option is set again.
			so.visionSenseTarget.m_threatEventOptions.m_showCameraOnCamera = false;
			if (detectingAI != null)
			{
				detectingAI.AddOwnedCameraShow(gameObject2);
			}
		}
		bool flag = false;
		if (threatEvent == AIDirector.ThreatEvent.CustomThreat)
		{
			// Detecting AIs that are not AINPC cache the event. AINPCs, and calls with no
			// detecting AI, report to the director directly.
			if (detectingAI != null && aINPC == null)
			{
				flag = detectingAI.AIThreatEventCache.CacheEventReport(new AIThreatEvent(so.visionSenseTarget.m_threatEventOptions.m_aiThreatId, gameObject, so.visionSenseTarget.m_threatEventOptions.m_threatPoints, so.visionSenseTarget.m_threatEventOptions.m_vo, so.visionSenseTarget.m_threatEventOptions.m_responsibilityObject, aiDirector));
			}
			else
			{
				AIThreatEvent e = new AIThreatEvent(so.visionSenseTarget.m_threatEventOptions.m_aiThreatId, gameObject, so.visionSenseTarget.m_threatEventOptions.m_threatPoints, so.visionSenseTarget.m_threatEventOptions.m_vo, so.visionSenseTarget.m_threatEventOptions.m_responsibilityObject, aiDirector);
				// Custom threats carry threat points instead of the event type, and they are
				// reported only when ThreatEventReported returns false for the event.
				if (!aiDirector.ThreatEventReported(e))
				{
					aiDirector.ReportAIThreatEvent(e, reporter);
				}
			}
			result = true;
		}
		else if (threatEvent != 0)
		{
			if (detectingAI != null && aINPC == null)
			{
				flag = detectingAI.AIThreatEventCache.CacheEventReport(new AIThreatEvent(so.visionSenseTarget.m_threatEventOptions.m_aiThreatId, gameObject, threatEvent, so.visionSenseTarget.m_threatEventOptions.m_vo, so.visionSenseTarget.m_threatEventOptions.m_responsibilityObject, aiDirector));
			}
			else
			{
				aiDirector.ReportAIThreatEvent(new AIThreatEvent(so.visionSenseTarget.m_threatEventOptions.m_aiThreatId, gameObject, threatEvent, so.visionSenseTarget.m_threatEventOptions.m_vo, so.visionSenseTarget.m_threatEventOptions.m_responsibilityObject, aiDirector), reporter);
			}
			result = true;
		}
		// flag can be true only after a non-AINPC detecting AI accepted the cache entry, so
		// detectingAI is non-null below.
		if (flag)
		{
			ThreatReactionRequested decisionOfType = detectingAI.DecisionManager.GetDecisionOfType<ThreatReactionRequested>();
			if (decisionOfType != null)
			{
				// MVT and HVT sightings try an inspect-missing-item behaviour, and other sightings
				// try a reaction animation. A behaviour that fails its setup check is destroyed
				// instead of assigned.
				if (aINPC == null && (threatEvent == AIDirector.ThreatEvent.MVT || threatEvent == AIDirector.ThreatEvent.HVT))
				{
					InspectMissingItem inspectMissingItem = ScriptableObject.CreateInstance<InspectMissingItem>();
					if (inspectMissingItem.SetObjectiveObjectCheckReturnValue(so.visionSenseTarget, true))
					{
						decisionOfType.SetBehaviour(inspectMissingItem);
					}
					else
					{
						UnityEngine.Object.Destroy(inspectMissingItem);
					}
				}
				else
				{
					ReactionAnimationBehaviour reactionAnimationBehaviour = ScriptableObject.CreateInstance<ReactionAnimationBehaviour>();
					if (reactionAnimationBehaviour.InitCheckReturnValue(detectingAI.transform.position, gameObject, false))
					{
						decisionOfType.SetBehaviour(reactionAnimationBehaviour);
					}
					else
					{
						UnityEngine.Object.Destroy(reactionAnimationBehaviour);
					}
				}
			}
		}
		return result;
	}
}
