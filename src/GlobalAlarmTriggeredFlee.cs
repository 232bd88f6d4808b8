/*
 * Produces a new Flee behaviour on every check while any alarm is active, using a static flag on
 * Alarm. It keeps no state of its own, and the push rule below declines to push over a flee that
 * is already running.
 */
using UnityEngine;

public class GlobalAlarmTriggeredFlee : DecisionBase
{
    public GlobalAlarmTriggeredFlee() : base() { }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Alarm.m_anyAlarmCurrentlyActivated)
        {
            Flee flee = ScriptableObject.CreateInstance<Flee>();
            OutputBehaviour = flee;
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        return !(behaviourType == AIBehaviour.Type.Flee);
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
