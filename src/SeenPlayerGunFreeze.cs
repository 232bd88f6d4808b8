/*
 * Produces a HoldUp when the conscious, unstunned owner's eyes potentially sense a player who is
 * aiming an item, has the Threaten trait and has TimeSensedFor(Owner) above zero. It walks the
 * sensor's objects through a delegate instead of the passed array. The result leaves through the
 * captured returnCondition, because the delegate's own return value only controls iteration.
 */
using UnityEngine;

/// <summary>
/// React to player entering the area - especially if aiming a gun
/// </summary>
public class SeenPlayerGunFreeze : DecisionBase
{
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        bool returnCondition = false;

        if (Owner.IsConsciousNotStunned())
        {
            // This is passed to the sensor walk as false.
            bool currFrameOnly = false;

            Owner.Senses.ForEachPotentiallySensedObjectForSensor(Sensor.SensorType.Eyes, currFrameOnly,
                delegate (Sensor sensor, SensedObject sensed, SensorData.RealSensorData realSensorData)
                {
                    if (sensed.GetGameObject() != null)
                    {
                        PlayerControl player = MovingEntity.GetPlayer(sensed.GetGameObject(), true);

                        if (player != null && player.AimableInventoryItem != null && player.AimableInventoryItem.aiming)
                        {
                            PlayerClassStats playerClassStats = player.PlayerClassStats;
                            // TimeSensedFor(Owner) > 0 requires the owner to have already sensed
                            // this player for some time, not merely to have them as a candidate.
                            if (playerClassStats != null && playerClassStats.HasTrait(PlayerClassStats.Traits.Threaten) && player.TimeSensedFor(Owner) > 0)
                            {
                                HoldUp holdUp = ScriptableObject.CreateInstance<HoldUp>();
                                holdUp.Init(player);

                                OutputBehaviour = holdUp;

                                returnCondition = true;

                                // returning false from the delegate interrupts ForEachPotentiallySensedObjectForSensor
                                return false;
                            }
                        }
                    }

                    // Returning true continues to the next sensed object.
                    return true;
                }
            );
        }

        // This is false when the owner is unconscious or stunned, or when no object matched.
        return returnCondition;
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
