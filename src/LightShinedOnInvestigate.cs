/*
 * Reacts to a live, undowned player whose light is on the owner by creating an InvestigatePlayer
 * behaviour aimed at that player. This does not happen if the owner's current behaviour is Chase
 * or TriggerAlarm. The owner runs when suspicious and walks otherwise, and the gun-raised argument
 * copies whether the current behaviour wants the gun raised.
 */
using UnityEngine;

public class LightShinedOnInvestigate : DecisionBase
{
    public LightShinedOnInvestigate() : base() { }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.Senses != null)
        {
            PlayerControl light = Gun.AnyPlayerLightingUp(this.Owner.gameObject);
            if (light != null)
            {
                if (light.IsAliveNotDowned())
                {
                    if (!Owner.BehaviourStack.CurrentBehaviourIsType<Chase>())
                    {
                        if (!Owner.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>())
                        {
                            var investigatePlayer = ScriptableObject.CreateInstance<InvestigatePlayer>();
                            // RaiseGun takes ref arguments; these locals only satisfy its
                            // signature, and their values are not read afterwards.
                            MovingEntity unusedSeenEntity = null;
                            Vector3 unusedSeenEntityPosition = Vector3.zero;
                            if (investigatePlayer.SetTargetCheckReturnValue(light.VisionSenseTarget, true, false,
                                Owner.stateOfMind == AIBehaviour.StateOfMind.Suspicious ? InvestigatePlayer.MovementSpeed.Run : InvestigatePlayer.MovementSpeed.Walk,
                                Owner.BehaviourStack.CurrentBehaviour().RaiseGun(ref unusedSeenEntity, ref unusedSeenEntityPosition) == AIBehaviour.RaiseGunType.None ? false : true))
                            {
                                OutputBehaviour = investigatePlayer;
                                return true;
                            }
                            else
                            {
                                // The instance that failed to set its target is destroyed, and the
                                // owner keeps its current behaviour.
                                Destroy(investigatePlayer);

                                Debug.LogWarning("Failed to set target so not chasing player", Owner);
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
        // Pushes over any current behaviour except an InvestigatePlayer that is already running.
        return !(behaviourType == AIBehaviour.Type.InvestigatePlayer);
    }

	public override AIDirector.ThreatLevel GetMinAllowedThreatLevel() {
		return AIDirector.ThreatLevel.Threat1;
	}

	public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel() {
		return AIDirector.ThreatLevel.Threat4;
	}
}
