/*
 * Makes the owner flee after it sees another AI recently hurt by a player with non-neural damage.
 * A cooldown of one second, measured with Time.timeSinceLevelLoad, gates each scan. The first
 * sensed AI whose last damage entry qualifies produces a Flee behaviour and stamps the activation
 * time. The override of ShouldPushDecisionOverCurrentBehaviourType returns false only when the
 * current behaviour is Flee.
 */
using UnityEngine;

public class WitnessedViolenceFlee : DecisionBase
{
    const float kCooldownTime = 1.0f;
    /// <summary>
    /// Starting at -1 lets the first check pass from level load, since any time of 0 or more minus
    /// -1 is at least 1.
    /// </summary>
    float m_lastActivate = -1.0f;

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.Senses != null && (Time.timeSinceLevelLoad - m_lastActivate) >= kCooldownTime)
        {
            // For each game object in our sense data, check if it's one of our objectives
            for (int index = 0; index < numSensedObjects; ++index)
            {
                SensedObject currentSensedObject = sensedObjects[index];
                if (currentSensedObject != null && currentSensedObject.visionSenseTarget != null)
                {
                    if (currentSensedObject.visionSenseTarget.IsAI())
                    {
                        var damageData = currentSensedObject.visionSenseTarget.GetAI().DecisionManager.LastDamageEntity;
                        // Entries with no damage dealer are skipped.
                        if (damageData.m_damageDealer != null)// if known type of damage being dealt
                        {
                            if (damageData.m_damageDealer.IsPlayer && damageData.m_visionSenseTarget != null)
                            {
                                // The damage age must be below how long the owner has sensed the
                                // victim. Damage 1 second ago with 3 seconds sensed passes, while
                                // damage 5 seconds ago fails.
                                if (damageData.m_damageDealer.CurrentDamageType != DamageDealer.DamageType.Neural && damageData.timeSince < Owner.TimeSensedFor(currentSensedObject.visionSenseTarget.GetAI()))
                                {
                                    var behaviour = ScriptableObject.CreateInstance<Flee>();
                                    OutputBehaviour = behaviour;
                                    // Stamped only on success, so scans that find nothing start no
                                    // cooldown.
                                    m_lastActivate = Time.timeSinceLevelLoad;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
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
