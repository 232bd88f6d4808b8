using UnityEngine;

/// <summary>
/// React to a player entering the area - set to scared so can later react to combat events with fear and jump back in alarm
/// </summary>
public class SeenPlayerScared : DecisionBase
{
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        for (int i = 0; i < numSensedObjects; i++)
        {
            SensedObject senseObj = sensedObjects[i];
            PlayerControl player = senseObj == null ? null : MovingEntity.GetPlayer(senseObj.GetGameObject(), true);
            // Checking the whole stack, not just the top, stops Scared from being pushed again
            // while one is still active lower down.
            if (player != null && !Owner.BehaviourStack.BehaviourTypeInStack<Scared>())
            {
                Scared scared = ScriptableObject.CreateInstance<Scared>();
                OutputBehaviour = scared;
                return true;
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
