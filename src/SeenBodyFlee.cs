using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// React to a vision sense target consisting of a weapon - allows us to react to weapon carriers disabled by the player
/// </summary>
public class SeenBodyFlee : DecisionBase
{
    /// <summary>
    /// Each body triggers flee only once; the list is never cleared, so it grows by one per body.
    /// </summary>
    List<VisionSenseTarget> m_acknowledgedObjects = new List<VisionSenseTarget>(); 

    public override void Start()
    {
        base.Start();
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        for (int i = 0; i < numSensedObjects; i++)
        {
            SensedObject senseObj = sensedObjects[i];
            VisionSenseTarget target = senseObj == null ? null : senseObj.visionSenseTarget;

            if (target != null && !m_acknowledgedObjects.Contains(target))
            {
                AI associatedAI = target.GetAI();
                if (associatedAI != null)
                {
                    // we are only interested if this target is an unconscious AI - if conscious AI are registered neither body states have been changed to report or investigate yet - so we need to flee
                    if (!associatedAI.IsConsciousNotStunned())
                    {
                        // Recorded before returning so the same body does not trigger flee again
                        // on later updates.
                        m_acknowledgedObjects.Add(target);
                        Flee flee = ScriptableObject.CreateInstance<Flee>();
                        OutputBehaviour = flee;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returning false stops a second flee being pushed on top of an existing one.
    /// </summary>
    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        // don't trigger flee if we're already at the top of the stack
        return behaviourType != AIBehaviour.Type.Flee;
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
