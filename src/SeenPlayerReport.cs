/*
 * After the owner has sensed a player for a cumulative total above 0.75 s outside a Chase, it
 * produces an Instruct. The Instruct wraps an Investigate started at the owner's position that
 * names the player, and its end behaviour is Flee. The timer is never reduced between sightings,
 * so separate glimpses add up. A 0.5 s sighting followed later by a 0.3 s one fires.
 */
using UnityEngine;

/// <summary>
/// React to player entering the area - fetch help to investigate, then flee
/// </summary>
public class SeenPlayerReport : DecisionBase
{
    float m_SeenTimer = 0;
    float m_SightTime = 0.75f;

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        for (int i = 0; i < numSensedObjects; i++)
        {
            SensedObject senseObj = sensedObjects[i];
            PlayerControl player = senseObj == null ? null : MovingEntity.GetPlayer(senseObj.GetGameObject(), true);
            if (player != null && !Owner.BehaviourStack.CurrentBehaviourIsType<Chase>())
            {
                // This adds once per sensed player, not once per call. With two players sensed and
                // a 0.1 s delta, the timer gains 0.2 per tick.
                m_SeenTimer += updateTime.deltaTime;

                if (m_SeenTimer > m_SightTime)
                {
                    Instruct instruct = ScriptableObject.CreateInstance<Instruct>();
                    Investigate investigate = ScriptableObject.CreateInstance<Investigate>();
                    if (investigate.InitCheckReturnValue(Owner.transform.position, Investigate.SearchType.MoveToTarget, Investigate.EndBehaviour.LocalSearch, 1.5f, Investigate.Reason.Instructed, null, player))
                    {
                        instruct.Init(investigate, Instruct.EndBehaviour.Flee);
                        OutputBehaviour = instruct;
                        // Resetting only on success means the next report needs another full 0.75
                        // s of sighting.
                        m_SeenTimer = 0;
                        return true;
                    }
                    else
                    {
                        // On failure both instances are destroyed, and the timer stays above the
                        // threshold, so the next sensed player or call retries at once.
                        Destroy(instruct);
                        Destroy(investigate);
                        Debug.LogWarning("Not fetching help after seeing player as we failed to initialise an investigate behaviour", Owner);
                    }
                }
            }
        }

        return false;
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        // don't trigger instruct if we're already at the top of the stack
        return behaviourType != AIBehaviour.Type.Instruct;
    }

    /// <summary>
    /// This decision is allowed from Threat1 through Threat4.
    /// </summary>
    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }
    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }
}
