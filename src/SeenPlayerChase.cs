using UnityEngine;

/// <summary>
/// React to player entering the area - or AI reporting an intruder, or a hit from out of sight - set to chase objective
/// </summary>
public class SeenPlayerChase : DecisionBase
{
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        // lets chase players as when AI see them - the bullet hit sense will still be 'seen' when AI has 'LOS' - see
        for (int i = 0; i < numSensedObjects; i++)
        {
            SensedObject senseObj = sensedObjects[i];
            // This uses Unity's overloaded bool on objects, so destroyed objects are skipped as
            // well as null ones.
            if (senseObj != null && senseObj.GetGameObject())
            {
                PlayerControl player = MovingEntity.GetPlayer(senseObj.GetGameObject(), true);
                if (player != null && player.IsAliveNotDowned() && !Owner.BehaviourStack.CurrentBehaviourIsType<Chase>())
                {
                    // reset anim state to defaults
                    if (Owner.AnimatedObjComponent != null)
                    {
                        Owner.AnimatedObjComponent.SetAnimationBool(AnimationID.Reporting, false);
                    }

                    Chase chase = ScriptableObject.CreateInstance<Chase>();
                    if (chase.SetTargetCheckReturnValue(senseObj.visionSenseTarget, false))
                    {
                        OutputBehaviour = chase;
                        return true;
                    }
                    else
                    {
                        Destroy(chase);
                        Debug.LogWarning("Failed to set target so not chasing player", Owner);
                    }
                }
            }
        }

        return false;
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
