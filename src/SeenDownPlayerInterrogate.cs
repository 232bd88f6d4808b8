/*
 * Makes the owner interrogate a downed player, unless the owner has a Chase anywhere in its
 * behaviour stack. The first sensed player who is downed, not dead and not already being
 * interrogated is checked. The owner produces an Interrogate for that player only when a
 * SimpleNode's target position for the player lies within a squared distance of 0.9, about 0.95 m.
 * ShouldPushDecisionOverCurrentBehaviourType refuses to push over an Interrogate already running.
 */
using UnityEngine;

public class SeenDownPlayerInterrogate : DecisionBase
{
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (!Owner.BehaviourStack.BehaviourTypeInStack<Chase>())
        {
            for (int i = 0; i < numSensedObjects; i++)
            {
                SensedObject senseObj = sensedObjects[i];
                VisionSenseTarget target = senseObj == null ? null : senseObj.visionSenseTarget;
                if (target != null)
                {
                    MovingEntity entity = target.GetMovingEntity();
                    if (entity != null)
                    {
                        PlayerControl player = entity as PlayerControl;
                        Health health = entity.GetHealthComponent();

                        // The player cast filters out AI entities. Downed, not dead, and not
                        // already being interrogated must all hold.
                        if (player != null && health.Downed && !player.BeingInterrogated && !health.Dead())
                        {
                            // The node's GetTargetPosition is compared with the player's raw
                            // position. That distance test, not the set call's result, decides
                            // whether to go on.
                            SimpleNode positionToTestIfIWillBeThere = new SimpleNode();
                            positionToTestIfIWillBeThere.SetTargetPositionCheckReturnValue(player.transform.position, true);
                            INode objectiveNode = positionToTestIfIWillBeThere;

                            // are we close enough to interrogate
                            if((objectiveNode.GetTargetPosition() - player.transform.position).sqrMagnitude < 0.9f)
                            {
                                // A resolved position 0.8 m away gives 0.64, which is under 0.9
                                // and passes. At 1.0 m it gives 1.0 and fails, and the loop moves
                                // to the next sensed object.
                                Interrogate interrogate = ScriptableObject.CreateInstance<Interrogate>();
                                // The target is assigned through the field, with no init call.
                                interrogate.m_InterrogateTarget = player;
                                OutputBehaviour = interrogate;
                                return true;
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
        // don't trigger interrogate if we're already at the top of the stack
        AIBehaviour.Type[] behTypesNotToPushOver = new AIBehaviour.Type[1] { AIBehaviour.Type.Interrogate };
        // The list holds only Interrogate, so this returns false for that type and true for every
        // other.
        foreach (AIBehaviour.Type behaviourTypeToCheck in behTypesNotToPushOver)
        {
            if (behaviourType == behaviourTypeToCheck)
                return false;
        }

        return true;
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
