/*
 * Makes an AI stop and radio in the threats held in its AIThreatEventCache. It can only be stacked
 * while unreported events exist that are not already being reported. On reaching the top it
 * disables pathfinding, starts the reporting animation, claims the cached events and may create a
 * picture-in-picture camera for a detected body. Animation triggers then drive the radio out, the
 * report or a jammed-radio line, and on putting the radio away an optional local search. Cleanup
 * stops the animation and releases any claim. Destroying destroys the camera if the AI died,
 * otherwise hands it to the AI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ReportThreats : AIBehaviour
{
	private bool m_aboutToReport;

	/// <summary>
	/// The key from DisablePathFinding, given back on LeavingTopOfStack to re-enable it.
	/// </summary>
	private int m_pathFindingDisabledKey;

	private GameObject m_PIPCamera;

	private AINormal aiNorm;

	public ReportThreats()
		: base(AIBehaviour.Type.ReportThreats)
	{
	}

	public override void Start()
	{
		base.Start();
		aiNorm = AIObj as AINormal;
	}

	public override void Destroying()
	{
		if (m_PIPCamera != null)
		{
			if (AIObj.GetHealthComponent().Dead())
			{
				UnityEngine.Object.Destroy(m_PIPCamera);
			}
			else
			{
				AIObj.AddOwnedCameraShow(m_PIPCamera);
			}
			m_PIPCamera = null;
		}
		base.Destroying();
	}

	public override bool CanBeAddedToStack()
	{
		if (!AIObj.AIThreatEventCache.HasUnreportedEventsNotAboutToBeReported())
		{
			return false;
		}
		return base.CanBeAddedToStack();
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		m_pathFindingDisabledKey = AIObj.DisablePathFinding("Report threat");
		AIObj.AnimatedObjComponent.SetAnimationBool(AnimationID.Reporting, true);
		AIObj.AIThreatEventCache.AboutToReportCachedEvents();
		if (AIObj.AIThreatEventCache.UnreportedBodiesCached())
		{
			using (List<GameObject>.Enumerator enumerator = AIObj.AIThreatEventCache.DetectedBodies.GetEnumerator())
			{
				// Stops at the first body for which a camera is created; entries that are not
				// vision targets are skipped.
				while (m_PIPCamera == null && enumerator.MoveNext())
				{
					VisionSenseTarget body;
					if (VisionSenseTarget.Get(enumerator.Current, out body))
					{
						m_PIPCamera = AISeenBodies.CreatePIPIfShould(body, m_aiWaveManager);
					}
				}
			}
		}
		// Set only after the events are claimed, so cleanup cancels the claim only once it exists.
		m_aboutToReport = true;
	}

	public override bool ShouldHeadLookAround()
	{
		return false;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.InvestigatingSpeed;
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Suspicious;
	}

	public override bool AllowedToCheckAlcoves()
	{
		return false;
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		if (aiNorm != null)
		{
			aiNorm.SetRadioObjectState(false);
		}
		AIObj.EnablePathFinding(m_pathFindingDisabledKey);
		CleanupAndKillSelf();
	}

	protected override float StoppingDistance()
	{
		return 0.5f;
	}

	public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		base.AnimationTrigger(behaviourAnimation);
		if (behaviourAnimation == BehaviourAnimationEnum.GotRadioOut)
		{
			if (aiNorm != null)
			{
				aiNorm.SetRadioObjectState(true);
			}
		}
		else if (behaviourAnimation == BehaviourAnimationEnum.BeginRadioReport)
		{
			// With radios jammed no report is made; the AI voices the jam and the cache records
			// that it noticed.
			if (RadioJammer.RadiosJammed)
			{
				AIObj.AIVO.RequestPlayVO(VOManager.VO.RadioJammer, 0, true);
				AIObj.AIThreatEventCache.NoticedRadiosJammed = true;
			}
			else if (aiNorm != null)
			{
				aiNorm.MakeRadioReport();
			}
		}
		else if (behaviourAnimation == BehaviourAnimationEnum.PutRadioAway)
		{
			// A search is only added when the cache asks for one and no LocalSearch is already in
			// the stack.
			if (AIObj.AIThreatEventCache.ShouldSearchAfterReporting && !StackParent.BehaviourTypeInStack<LocalSearch>())
			{
				LocalSearch localSearch = ScriptableObject.CreateInstance<LocalSearch>();
				if (localSearch.InitCheckReturnValue(new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(AIObj), int.MaxValue), LocalSearch.DurationTime(LocalSearch.Duration.Normal), false))
				{
					StackParent.AddToStackWithPreservation(this, localSearch);
				}
				else
				{
					// The instance was never added to the stack, so it is destroyed here.
					UnityEngine.Object.Destroy(localSearch);
				}
			}
			CleanupAndKillSelf();
		}
	}

	private void CleanupAndKillSelf()
	{
		AIObj.AnimatedObjComponent.SetAnimationBool(AnimationID.Reporting, false);
		if (m_aboutToReport)
		{
			AIObj.AIThreatEventCache.CancelAboutToReportCachedEvents();
		}
		KillSelf();
	}

	public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			// Read on each access, so the icon follows the jammer while reporting.
			return RadioJammer.RadiosJammed ? AIBehaviour.eBehaviourIndicator.RadioJammed : AIBehaviour.eBehaviourIndicator.Radio;
		}
	}
}
