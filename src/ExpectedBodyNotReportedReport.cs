/*
 * Keeps a queue of bodies the owner is expected to report, with the time each was queued held in a
 * parallel array. UpdateDecision removes bodies that the wave manager reports as seen.
 * ConditionsSatisfied passes any body that has waited 15 seconds or more to AISeenBodies as a
 * delayed report and removes it. ConditionsSatisfied always returns false, so this decision never
 * outputs a behaviour itself.
 */
using System.Linq;
using UnityEngine;

public class ExpectedBodyNotReportedReport : DecisionBase
{
    /// <summary>
    /// Parallel to m_timeBodiesSpotted: every add and every remove changes both arrays at the same
    /// index.
    /// </summary>
    VisionSenseTarget[] m_bodiesExpectingToBeReported = new VisionSenseTarget[0];
    float[] m_timeBodiesSpotted = new float[0];

    const float kDelayBeforeReportingBody = 15.0f;

    AIWaveManager m_aiWaveManager;

    public ExpectedBodyNotReportedReport() : base() { }

    /// <summary>
    /// Linear search by reference equality through the queued bodies.
    /// </summary>
    public bool BodyQueuedForReport(VisionSenseTarget body)
    {
        for (int i = 0; i < m_bodiesExpectingToBeReported.Length; ++i)
        {
            if (m_bodiesExpectingToBeReported[i] == body)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A duplicate body is refused and returns false, so each body keeps its first queued time.
    /// </summary>
    public bool AddExpectedBodyReport(VisionSenseTarget body)
    {
        if (BodyQueuedForReport(body))
        {
            return false;
        }

        Helpers.AddToArray(ref m_bodiesExpectingToBeReported, body);
        Helpers.AddToArray(ref m_timeBodiesSpotted, Time.timeSinceLevelLoad);
        return true;
    }

    public override void Start()
    {
        base.Start();

        // Start must run before UpdateDecision, which uses this cast wave manager.
        m_aiWaveManager = (AIWaveManager)GameLogic.AIWaveManager;
    }

    public override void UpdateDecision(UpdateTime updateTime)
    {
        int numBodies = m_bodiesExpectingToBeReported.Length;
        // The index advances only when nothing is removed, because a removal shifts the next body
        // into slot i.
        for (int i = 0; i < numBodies;)
        {
            if (m_aiWaveManager.ObjectSeen(m_bodiesExpectingToBeReported[i].gameObject))
            {
                // Body has been reported, remove from queue
                Helpers.RemoveFromArrayMaintainOrder(ref m_bodiesExpectingToBeReported, i);
                Helpers.RemoveFromArrayMaintainOrder(ref m_timeBodiesSpotted, i);
                --numBodies;
            }
            else
            {
                ++i;
            }
        }
    }
    
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        int numBodies = m_bodiesExpectingToBeReported.Length;
        for (int i = 0; i < numBodies;)
        {
            // Have we not reported a body in a little while, despite it having been queued
            if (Time.timeSinceLevelLoad - m_timeBodiesSpotted[i] >= kDelayBeforeReportingBody)
            {
                // Example: a body queued at 10.0 s is handed over at the first check at or after
                // 25.0 s, then removed from both arrays.
                AISeenBodies.CacheDelayedBodyReport(m_bodiesExpectingToBeReported[i], Owner);
                Helpers.RemoveFromArrayMaintainOrder<VisionSenseTarget>(ref m_bodiesExpectingToBeReported, i);
                Helpers.RemoveFromArrayMaintainOrder<float>(ref m_timeBodiesSpotted, i);
                --numBodies;
            }
            else
            {
                ++i;
            }
        }


        return false;
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        // Pushes over any current behaviour except InspectFloor.
        return !(behaviourType == AIBehaviour.Type.InspectFloor);
    }

	public override AIDirector.ThreatLevel GetMinAllowedThreatLevel() {
		return AIDirector.ThreatLevel.Threat1;
	}

	public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel() {
		return AIDirector.ThreatLevel.Threat4;
	}

    public bool HasBodiesExpectingToBeReported()
    {
        return m_bodiesExpectingToBeReported.Length > 0;
    }
}
