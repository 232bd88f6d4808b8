using UnityEngine;

/// <summary>
/// React distractions visually - set directly to distracted state
/// </summary>
public class SeenDistractionInvestigate : DecisionBase
{
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        // don't start investigate new distraction if we're already investigating one - to stop constant switching interest whilst investigate behaviour is entered into and broken out of
        if (!Owner.BehaviourStack.BehaviourTypeInStack<Chase>() && !Owner.BehaviourStack.CurrentBehaviourIsType<Distracted>() && !Owner.BehaviourStack.CurrentBehaviourIsType<ReportThreats>() && !Owner.BehaviourStack.InvestigateInStackWithGreaterThreatLevel(0.4f))
        {
            for (int i = 0; i < numSensedObjects; i++)
            {
                SensedObject senseObj = sensedObjects[i];
                VisionSenseTarget target = senseObj == null ? null : senseObj.visionSenseTarget;
                if (target != null)
                {
                    Distraction distraction = target.GetDistraction();
                    // check distraction is active and not already being responded to by this AI and doesn't already have the maximum number of responders
                    if (distraction != null && distraction.distractionActive && distraction.CanDistractMoreAI())
                    {
                        // seen a player or AI pickup
                        // should only make use of eyes to react to visible disctractions - hearing distraction supported elsewhere
                        Distracted distracted = ScriptableObject.CreateInstance<Distracted>();
                        if (distracted.SetDistractionPositionCheckReturnValue(distraction.DistractionPosition, distraction))
                        {
                            // Set only after the position succeeds, so a failed instance is
                            // destroyed without being configured.
                            distracted.SetDistractionTime(distraction.m_distractionTime);
                            OutputBehaviour = distracted;
                            return true;
                        }
                        else
                        {
                            Destroy(distracted);
                            Debug.LogWarning("Failed to set distraction destination so not investigating it", Owner);
                        }
                    }
                }
            }
        }

        return false;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }
    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }
}
