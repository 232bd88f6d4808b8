/*
 * Outputs a new ReportThreats behaviour whenever the owner's threat event cache has threats that
 * can be reported now. It does not push over a ReportThreats that is already running. It holds no
 * state, so the cache alone decides when it stops firing.
 */
using UnityEngine;

public class PendingThreatEventsReport : DecisionBase
{
    public PendingThreatEventsReport() : base() { }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.AIThreatEventCache.HasThreatsCanReportNow())
        {
            ReportThreats reportThreats = ScriptableObject.CreateInstance<ReportThreats>();
            OutputBehaviour = reportThreats;
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        return !(behaviourType == AIBehaviour.Type.ReportThreats);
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
