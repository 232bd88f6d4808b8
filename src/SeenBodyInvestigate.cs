using UnityEngine;

/// <summary>
/// React to a vision sense target consisting of a process body - allow us to flag for report work, flee or investigate
/// </summary>
public class SeenBodyInvestigate : DecisionBase
{
    /// <summary>
    /// Read in Start; used to check whether the body is already queued for a report.
    /// </summary>
    ExpectedBodyNotReportedReport    m_expectedBodyNotReportedReport    = null;
    AISeenBodies                     m_seenBodies                       = null;

    public override void Start()
    {
        base.Start();
        m_expectedBodyNotReportedReport = OwnerDecisionManager.GetDecisionOfType<ExpectedBodyNotReportedReport>();
        m_seenBodies = OwnerDecisionManager.m_seenBodies;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        // don't react if we're already responding to the knocked out workers - e.g. chasing intruder or processing the body or part of an alarm control
        if (!Owner.BehaviourStack.BehaviourTypeInStack<Chase>() && !Owner.BehaviourStack.BehaviourTypeInStack<CombatBehaviour>() && !Owner.BehaviourStack.BehaviourTypeInStack<TriggerAlarm>())
        {
            VisionSenseTarget target = null;
            bool knockedOutNotKilled = false;
            // Compared for exact equality with Time.timeSinceLevelLoad below, so it only matches
            // on the update in which the body was first seen.
            float timeFirstSeen = 0;

            // use AISeenBodies to track a consistent target body for all AI in the current update loop
            m_seenBodies.GetBodyToInvestigate(out target, out knockedOutNotKilled, out timeFirstSeen);

            if (target != null)
            {
                // don't react to knocked out bodies if they're the same bod that just inflicted the damage on us
                if (!knockedOutNotKilled || m_seenBodies.GetLastDamageDealerVisionSenseTarget(target) == null)
                {
                    // flee if body state still isn't considered in immediate danger - only react if another AI (in detection state combat or higher )hasn't responded and changed its state 
                    if (BodyAlreadyInvestigated(target))
                    {
                        // don't flee if someone else is already queued for an action on this body or we're already queued for one
                        if (!m_expectedBodyNotReportedReport.BodyQueuedForReport(target))
                        {
                            // target body has already been investigated - so have a look at it in your own time or call about it in a bit
                            ReactToBodyReportLater reactToBodyReportLater = ScriptableObject.CreateInstance<ReactToBodyReportLater>();
                            if (reactToBodyReportLater.InitCheckReturnValue(Owner.transform.position, target))
                            {
                                OutputBehaviour = reactToBodyReportLater;
                                return true;
                            }
                            else
                            {
                                Destroy(reactToBodyReportLater);
                                Debug.LogWarning("Failed to set objective position so not reacting to body", Owner);
                            }
                        }
                    }
                    else
                    {
                        // investigate target body behaviour
                        InspectFloor inspectTargetBody = ScriptableObject.CreateInstance<InspectFloor>();

                        // The second argument is true only when we are calm and the body was first
                        // seen on this same update.
                        if (inspectTargetBody.SetObjectiveObjectCheckReturnValue(target, timeFirstSeen == Time.timeSinceLevelLoad && Owner.stateOfMind == AIBehaviour.StateOfMind.Calm))
                        {
                            OutputBehaviour = inspectTargetBody;
                            return true;
                        }
                        else
                        {
                            Destroy(inspectTargetBody);
                            Debug.LogWarning("Failed to set objective position so not investigating body", Owner);
                        }
                    }
                }
            }
        }

        return false;
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        // Keeps us from re-triggering while we are already inspecting the floor or playing a
        // reaction animation.
        AIBehaviour.Type[] behTypesNotToPushOver = new AIBehaviour.Type[2] { AIBehaviour.Type.InspectFloor, AIBehaviour.Type.ReactionAnimationBehaviour };
        foreach (AIBehaviour.Type behaviourTypeToCheck in behTypesNotToPushOver)
        {
            if (behaviourType == behaviourTypeToCheck)
                return false;
        }

        return true;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }
    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }

    /// <summary>
    /// True if some AI is already inspecting this body, or any living AINormal has it in its threat
    /// event cache.
    /// </summary>
    private bool BodyAlreadyInvestigated(VisionSenseTarget body)
    {
        // body directly targeted - so will be in investigate state if reacting to it
        if(InspectFloor.TargetBeingInspected(body))
        {
            return true;
        }

        // iterate all AI and check whether any living AI has already cached this body as a threat event
        for (int i = 0, n = AIManager.all_AI.Length; i < n; ++i)
        {
            AI ai = AIManager.all_AI[i];
            if (ai is AINormal && (AINormal) ai != null && ai.ClassType != null && ai.GetHealthComponent().Alive()
                && ai.AIThreatEventCache != null)
            {
                if (ai.AIThreatEventCache.BodyCached(body.gameObject))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
