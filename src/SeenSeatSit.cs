/*
 * Sends the owner to sit on a free seat it senses, limited by a cooldown and by each seat's random
 * chance. Start seeds a random generator from the owner and fills the timer so the first call may
 * roll at once. While the timer is at or above the cooldown, each free seat triggers a roll, and
 * the timer resets. Below the cooldown, the timer advances by deltaTime only while the owner is
 * not sitting. Both threat bounds are Threat1.
 */
using UnityEngine;

public class SeenSeatSit : DecisionBase
{
    private BasicRand m_random;
    /// <summary>
    /// Cooldown length, in the same units as updateTime.deltaTime.
    /// </summary>
    private float m_SitCooldownAmount = 15;
    private float m_SitCooldownTimer;

    override public void Start()
    {
        base.Start();
        m_random = Owner.CreateRand();

        // Starting full makes the very first call eligible to roll.
        m_SitCooldownTimer = m_SitCooldownAmount;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.Senses != null)
        {
            // The cooldown is checked once, outside the loop. Other free seats later in the same
            // call can still roll after the timer resets.
            if (m_SitCooldownTimer >= m_SitCooldownAmount)
            {
                // Loop through sensed objects
                for (int iSensedObject = 0; iSensedObject < numSensedObjects; ++iSensedObject)
                {
                    SensedObject sensedObject = sensedObjects[iSensedObject];

                    if (sensedObject != null && sensedObject.GetGameObject() != null)
                    {
                        // Grab the seat component on the game object
                        var seat = sensedObject.GetGameObject().GetComponent<Seat>();

                        if (seat != null)
                        {
                            if (!seat.m_SeatOccupied)
                            {
                                // The roll passes when it is at or below the seat's chance. For
                                // example, with m_RandomChance 30, a roll of 30 passes and a roll
                                // of 31 fails.
                                int randNumber = m_random.Range(0, 100);
                                // The reset happens on every roll, pass or fail, so a failed roll
                                // still costs a full cooldown before the next call can roll.
                                m_SitCooldownTimer = 0;

                                if (randNumber <= seat.m_RandomChance)
                                {
                                    // A passing roll is still dropped if the owner is busy
                                    // investigating, chasing or raising the alarm. It is also
                                    // dropped if the seat lacks either position reference. The
                                    // cooldown has already been reset at that point.
                                    if (!Owner.BehaviourStack.CurrentBehaviourIsType<InvestigatePlayer>() 
                                        && !Owner.BehaviourStack.CurrentBehaviourIsType<Chase>()
                                        && !Owner.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>() 
                                        && !Owner.BehaviourStack.CurrentBehaviourIsType<Investigate>() 
                                        && seat.m_RightPositionRef != null 
                                        && seat.m_LeftPositionRef != null )
                                    {
                                        // Create the sitting behaviour to yield to when satisfied
                                        var sittingBehaviour = ScriptableObject.CreateInstance<Sitting>();
                                        sittingBehaviour.m_TargetSeat = seat; //setting target seat to the seat i have selected

                                        OutputBehaviour = sittingBehaviour;
                                        return true;
                                    }
                                }

                            }

                        }
                    }
                }
            }
            else
            {
                // Time spent sitting does not count toward the cooldown. A call that rolls does
                // not advance the timer either.
                if (!Owner.BehaviourStack.CurrentBehaviourIsType<Sitting>())
                {
                    m_SitCooldownTimer += updateTime.deltaTime;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Returns false only when the current behaviour type is Sitting.
    /// </summary>
    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        if (behaviourType == AIBehaviour.Type.Sitting)
        {
            return false;
        }

        return true;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }

    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }
}
