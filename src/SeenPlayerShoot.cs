/*
 * Picks a combat behaviour against a visible player who is within weapon range. It takes the gun
 * for the owner's current weapon select state and derives that gun's squared maximum attack
 * distance for the owner's variant. It then scans the sensed objects for a player who is alive and
 * not downed, but only while the owner is chasing or moving to a player. On the first match it
 * sets OutputBehaviour to an initialised CombatBehaviour and returns true. Otherwise it returns
 * false.
 */
using UnityEngine;

public class SeenPlayerShoot : DecisionBase
{
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        Gun weaponToUseOnPlayer;
        // Get AI weapon for the current weapon iteration type
        weaponToUseOnPlayer = Owner.Inventory.GetGun(Owner.Inventory.m_WeaponSelectState, true);

        if (weaponToUseOnPlayer != null)
        {
            // Calculate max distance
            float dummy, maxAttackDistance;
            // The minimum distance is discarded. Only the upper bound decides whether the player
            // can be shot.
            CombatBehaviour.GetMinMaxAttackDistance(weaponToUseOnPlayer, Owner.ClassType.m_VariantType, out dummy, out maxAttackDistance);
            // Squaring once lets each target be compared with sqrMagnitude without a square root.
            // For example, a range of 20 becomes 400.
            float sqrMaxAttackDistance = maxAttackDistance * maxAttackDistance;

            // For each game object in our sense data, check if it's one of our objectives
            for (int index = 0; index < numSensedObjects; ++index)
            {
                SensedObject currentSensedObject = sensedObjects[index];

                // Null slots are skipped, and only the first numSensedObjects entries are read.
                if (currentSensedObject != null)
                {
                    GameObject gameObject = currentSensedObject.GetGameObject();
                    VisionSenseTarget visionTarget = currentSensedObject.visionSenseTarget;

                    // Requires both a game object, whose position is measured below, and a vision
                    // target that reports a player.
                    if (gameObject != null && visionTarget != null && visionTarget.IsPlayer()) 
                    {
                        PlayerControl playerControl = visionTarget.GetPlayer();

                        if (playerControl.IsAliveNotDowned())
                        {
                            // Only a current Chase or MoveToPlayer escalates to combat. With any
                            // other behaviour, the loop moves on to the next sensed object.
                            if (Owner.BehaviourStack.CurrentBehaviourIsType<Chase>()
                                || Owner.BehaviourStack.CurrentBehaviourIsType<MoveToPlayer>())
                            {
                                // A current behaviour that also counts as Interrogate blocks the
                                // switch.
                                if (!Owner.BehaviourStack.CurrentBehaviourIsType<Interrogate>())
                                {
                                    Vector3 diff = Owner.transform.position - gameObject.transform.position;

                                    // The comparison is strict, so a player exactly at maximum
                                    // range is not attacked.
                                    if (diff.sqrMagnitude < sqrMaxAttackDistance)
                                    {
                                        // The first qualifying player wins, and later sensed
                                        // objects are not examined.
                                        var shootBehaviour = ScriptableObject.CreateInstance<CombatBehaviour>();
                                        shootBehaviour.Init(visionTarget, weaponToUseOnPlayer);
                                        OutputBehaviour = shootBehaviour;

                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Reached when no gun is returned or when no sensed player passes every check.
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
