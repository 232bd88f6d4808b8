/*
 * Makes the owner flee whenever its decision manager holds an unhandled damage record with a
 * vision target. Unlike the chase decision, it has no time limit, stun check or target-type check.
 * It then marks the record handled, so only one flee is produced for each hit.
 */
using System;
using UnityEngine;


public class DamagedByPlayerFlee : DecisionBase
{
    public DamagedByPlayerFlee() : base() { }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (OwnerDecisionManager.LastDamageEntity.m_visionSenseTarget != null)
        {
            if (OwnerDecisionManager.LastDamageEntity.m_dealtWith == false)
            {
                Flee flee = ScriptableObject.CreateInstance<Flee>();
                OutputBehaviour = flee;
                OwnerDecisionManager.LastDamageEntity.SetDealtWith();
                return true;
            }
        }

        return false;
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        // A flee that is already running is not replaced by a new one.
        return !(behaviourType == AIBehaviour.Type.Flee);
    }

	public override AIDirector.ThreatLevel GetMinAllowedThreatLevel() {
		return AIDirector.ThreatLevel.Threat1;
	}

	public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel() {
		return AIDirector.ThreatLevel.Threat4;
	}
}
