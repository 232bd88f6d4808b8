/*
 * Turns a recent, unhandled, non-stun hit from a player into either a combat behaviour or a chase
 * behaviour aimed at whoever caused the damage. Combat is chosen when OKToGoStraightToCombat finds
 * a gun for a live, undowned player target, and chase otherwise. The damage record on the owner's
 * decision manager is marked dealt with as soon as a behaviour is produced, so the same hit fires
 * at most once. A chase that fails to set its target leaves the record unmarked, so later checks
 * within the time window can try again.
 */
using System;
using UnityEngine;


public class DamagedByPlayerChase : DecisionBase
{
    public DamagedByPlayerChase() : base() { }

    /// <summary>
    /// Returns the gun in the owner's current weapon-select slot only when the target is a player
    /// who is alive and not downed; a null argument or any other target gives null, and the caller
    /// reads null as a signal to chase instead.
    /// </summary>
    public static Gun OKToGoStraightToCombat(AI us, VisionSenseTarget target)
    {
        if (us != null && target != null && target.IsPlayer() && target.GetPlayer().IsAliveNotDowned())
        {
            return us.Inventory.GetGun(us.Inventory.m_WeaponSelectState);
        }

        return null;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (OwnerDecisionManager.LastDamageEntity.m_visionSenseTarget != null)
        {
            if (OwnerDecisionManager.LastDamageEntity.m_dealtWith == false)
            {
                // Only hits from the last 2 seconds count; for example, an unhandled hit from 2.5
                // seconds ago is ignored.
                if (OwnerDecisionManager.LastDamageEntity.timeSince < 2.0f)
                {
                    if (OwnerDecisionManager.LastDamageEntity.m_isStunDamage == false)
                    {
                        // Does nothing while the owner's current behaviour is TriggerAlarm, so
                        // damage does not take it over here.
                        if (!Owner.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>()) {
                            var gun = OKToGoStraightToCombat(Owner, OwnerDecisionManager.LastDamageEntity.m_visionSenseTarget);

                            if (gun != null) {
                                var target = OwnerDecisionManager.LastDamageEntity.m_visionSenseTarget;
                                CombatBehaviour combatBehaviour = ScriptableObject.CreateInstance<CombatBehaviour>();
                                combatBehaviour.Init(target, gun);
                                // Marking the hit handled stops the next evaluation from building
                                // a second combat behaviour for the same damage.
                                OwnerDecisionManager.LastDamageEntity.SetDealtWith();
                                OutputBehaviour = combatBehaviour;
                                return true;
                            } else {
                                Chase chase = ScriptableObject.CreateInstance<Chase>();
                                if (chase.SetTargetCheckReturnValue(OwnerDecisionManager.LastDamageEntity.m_visionSenseTarget)) {
                                    OutputBehaviour = chase;
                                    OwnerDecisionManager.LastDamageEntity.SetDealtWith();
                                    return true;
                                } else {
                                	// The rejected Chase instance is destroyed here, and the
                                	// damage record stays unhandled.
                                	UnityEngine.Object.Destroy(chase);
                                    Debug.LogWarning("Not chasing player", Owner);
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
        // Pushes over any current behaviour except a chase that is already running.
        return !(behaviourType == AIBehaviour.Type.Chase);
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
