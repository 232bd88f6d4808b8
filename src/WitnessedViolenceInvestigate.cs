/*
 * Sends the owner to investigate when it sees a living, unstunned AI that is either being held up
 * or was recently hurt by a player with non-neural damage. The same one-second cooldown as the
 * flee decision gates the scan. While the owner is chasing or raising the alarm, it returns false
 * at once. For each sensed AI, the hold-up case is tried first, then the damage case. Both build
 * an Investigate with MoveToTarget, BigSearch, 1.0f and Reason.Violence, and success stamps the
 * activation time.
 */
using UnityEngine;

public class WitnessedViolenceInvestigate : DecisionBase
{
    const float kCooldownTime = 1.0f;
    /// <summary>
    /// -1 lets the first check pass from level load.
    /// </summary>
    float m_lastActivate = -1.0f;

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.Senses != null && (Time.timeSinceLevelLoad - m_lastActivate) >= kCooldownTime)
        {
			// This early return does not stamp m_lastActivate, so the check repeats on later
			// calls.
			if (
				Owner.BehaviourStack.CurrentBehaviourIsType<Chase>()
				// Prevent AIs investigating other AIs when playing the escalation phase
               || Owner.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>()
            )
            {
                // Early out to save processing time
                return false;
            }

            // For each game object in our sense data, check if it's one of our objectives
            for (int index = 0; index < numSensedObjects; ++index)
            {
                SensedObject currentSensedObject = sensedObjects[index];

                if (currentSensedObject != null && currentSensedObject.visionSenseTarget != null)
                {
                    // Stunned or dead AIs are skipped entirely, including for the damage case.
                    if (currentSensedObject.visionSenseTarget.IsAI()
                        && !currentSensedObject.visionSenseTarget.GetAI().GetHealthComponent().Stunned()
                        && !currentSensedObject.visionSenseTarget.GetAI().GetHealthComponent().Dead())
                    {
                        // Investigate AIs being held up
                        var holdup = currentSensedObject.visionSenseTarget.GetAI().BehaviourStack.CurrentBehaviour() as HoldUp;
                        // The as-cast yields null for any current behaviour that is not HoldUp,
                        // which skips this branch.
                        if (holdup != null)
                        {
                            Investigate behaviour = ScriptableObject.CreateInstance<Investigate>();
                            // Targets the position of the player doing the hold-up and passes that
                            // same player as the last argument.
                            if (behaviour.InitCheckReturnValue(
                                holdup.HoldingUpPlayer.ThreadSafePosition(),
                                Investigate.SearchType.MoveToTarget,
                                Investigate.EndBehaviour.BigSearch,
                                1.0f,
                                Investigate.Reason.Violence,
                                null,
                                holdup.HoldingUpPlayer))
                            {
                                OutputBehaviour = behaviour;
                                m_lastActivate = Time.timeSinceLevelLoad;
                                return true;
                            }
                            else
                            {
                                // After a failed initialisation, the same AI still goes on to the
                                // damage check below.
                                ScriptableObject.Destroy(behaviour);
                                Debug.LogWarning("Failed to initialise investigate behaviour so will not investigate", Owner);
                            }
                        }

						// Reached both when there is no hold-up and when hold-up initialisation
						// failed.
						var damageData = currentSensedObject.visionSenseTarget.GetAI().DecisionManager.LastDamageEntity;
                        if (damageData.m_damageDealer != null)// if known type of damage being dealt
                        {
                            if (damageData.m_damageDealer.IsPlayer && damageData.m_visionSenseTarget != null)
                            {
                                // Same timing rule as fleeing: damage 1 second ago with the victim
                                // sensed for 3 seconds passes, while damage 5 seconds ago fails.
                                if (damageData.m_damageDealer.CurrentDamageType != DamageDealer.DamageType.Neural && damageData.timeSince < Owner.TimeSensedFor(currentSensedObject.visionSenseTarget.GetAI()))
                                {
                                    Investigate behaviour = ScriptableObject.CreateInstance<Investigate>();
                                    // Moves to the recorded target's position and passes the
                                    // damage dealer's PlayerControl as the last argument.
                                    if (behaviour.InitCheckReturnValue(
                                        damageData.m_visionSenseTarget.ThreadSafePosition(),
                                        Investigate.SearchType.MoveToTarget,
                                        Investigate.EndBehaviour.BigSearch,
                                        1.0f,
                                        Investigate.Reason.Violence,
                                        null,
                                        damageData.m_damageDealer.Player.PlayerControl))
                                    {
                                        OutputBehaviour = behaviour;
                                        m_lastActivate = Time.timeSinceLevelLoad;
                                        return true;
                                    }
                                    else
                                    {
                                        // The unused instance is destroyed, and the loop continues
                                        // with the next sensed object.
                                        ScriptableObject.Destroy(behaviour);
                                        Debug.LogWarning("Failed to initialise investigate behaviour so will not investigate", Owner);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Reached when the cooldown blocks the scan or no sensed AI qualifies.
        return false;
    }

    /// <summary>
    /// Returns false only when the current behaviour type is Investigate.
    /// </summary>
    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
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
