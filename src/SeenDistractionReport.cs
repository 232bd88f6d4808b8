using UnityEngine;

/// <summary>
/// React distractions visually - e.g. thrown prisoner - respond with a report to see what was found or payback response
/// </summary>
public class SeenDistractionReport : DecisionBase
{
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        // don't start investigating new distraction if we're already investigating one - to stop constant switching interest whilst investigate behaviour is entered into and broken out of
        if (!Owner.BehaviourStack.BehaviourTypeInStack<Chase>())
        {
            for (int i = 0; i < numSensedObjects; i++)
            {
                SensedObject senseObj = sensedObjects[i];
                VisionSenseTarget target = senseObj == null ? null : senseObj.visionSenseTarget;
                if (target != null)
                {
                    Distraction distraction = target.GetDistraction();
                    // check distraction is active and not already being responded to by this AI and doesn't already have the maximum number of responders
                    if (distraction != null && distraction.distractionActive && distraction.CanDistractMoreAI() && !distraction.BeingReported)
                    {
                        // seen a player or AI pickup
                        // should only make use of eyes to react to visible disctractions - hearing distraction supported elsewhere
                        Instruct instruct = ScriptableObject.CreateInstance<Instruct>();
                        Investigate investigate = ScriptableObject.CreateInstance<Investigate>();
                        if (investigate.InitCheckReturnValue(Owner.transform.position, Investigate.SearchType.MoveToTarget, Investigate.EndBehaviour.LocalSearch, 0.4f, Investigate.Reason.Instructed, distraction, null))
                        {
                            instruct.Init(investigate, Instruct.EndBehaviour.Nothing);
                            // Flagged only after the investigate initialises, so a failure leaves
                            // the distraction open for another AI to report.
                            distraction.BeingReported = true;
                            OutputBehaviour = instruct;
                            return true;
                        }
                        else
                        {
                            Destroy(instruct);
                            Destroy(investigate);
                            Debug.LogWarning("Not fetching help for distraction as we failed to initialise an investigate behaviour", Owner);
                        }
                    }
                }
            }
        }

        return false;
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        // don't trigger instruct if we're already at the top of the stack
        return behaviourType != AIBehaviour.Type.Instruct;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }
    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        // Unlike most rules, this one does not run at Threat4.
        return AIDirector.ThreatLevel.Threat3;
    }
}
