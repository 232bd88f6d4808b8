using UnityEngine;
using System.Collections.Generic;
// use the last shooter we saw to react to bullets first objective is to investigate well in the direction of travel

public class SeenBulletInvestigate : DecisionBase
{
    /// <summary>
    /// Only a shooter seen within the last half second triggers an investigation.
    /// </summary>
    const float kMaxTimeToRespondToBullet = 0.5f;

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.LastShooterSeenTime.Key != null)
        {
            // if the shooter is beyond the time we want to respond to them - clear the list
            if (Owner.LastShooterSeenTime.Value < Time.timeSinceLevelLoad - kMaxTimeToRespondToBullet)
            {
                // Clearing the shooter stops a stale sighting from triggering an investigation
                // later.
                Owner.LastShooterSeenTime = new KeyValuePair<MovingEntity, float>(null, 0f);
            }
            else
            {
                if (!Owner.BehaviourStack.BehaviourTypeInStack<Chase>() && !Owner.BehaviourStack.BehaviourTypeInStack<CombatBehaviour>() && !Owner.BehaviourStack.BehaviourTypeInStack<TriggerAlarm>())
                {
                    Investigate investigate = ScriptableObject.CreateInstance<Investigate>();
                    // The cast yields null when the shooter is not a player.
                    if (investigate.InitCheckReturnValue(Owner.LastShooterSeenTime.Key.ThreadSafePosition(), Investigate.SearchType.MoveToTarget, Investigate.EndBehaviour.BigSearch, 1f, Investigate.Reason.Violence, null, Owner.LastShooterSeenTime.Key as PlayerControl))
                    {
                        OutputBehaviour = investigate;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returning false stops a second investigation being pushed over an existing one.
    /// </summary>
    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        // don't push over the behaviour if we're already investigating
        return behaviourType != AIBehaviour.Type.Investigate;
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
