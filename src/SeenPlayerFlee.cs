using UnityEngine;

/// <summary>
/// React to a player entering the area - set to flee objective so can then react to combat events with fear
/// </summary>
public class SeenPlayerFlee : DecisionBase
{
    /// <summary>
    /// Accumulates across updates and never resets, so a sighting adds to all earlier ones. For
    /// example, 0.5 seconds now plus 0.3 seconds later exceeds 0.75.
    /// </summary>
    float m_SeenTimer = 0;
    float m_SightTime = 0.75f;


    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        for (int i = 0; i < numSensedObjects; i++)
        {
            SensedObject senseObj = sensedObjects[i];
            // lets scatter as when AI see them - the bullet hit sense will still be 'seen' when AI has 'LOS' - see
            // #38652 - added players are chosen from the pool instead of only the local player buing available
            PlayerControl player = senseObj == null ? null : MovingEntity.GetPlayer(senseObj.GetGameObject(), true);
            if (player != null)
            {
                // Added once per sensed player, so two players seen in one update count twice.
                m_SeenTimer += updateTime.deltaTime;

                if (m_SeenTimer > m_SightTime)
                {
                    Flee flee = ScriptableObject.CreateInstance<Flee>();
                    OutputBehaviour = flee;
                    return true;
                }
            }
        }

        return false;
    }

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
