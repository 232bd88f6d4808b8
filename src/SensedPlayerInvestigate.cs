/*
 * Starts an investigation of a target the owner's eyes have noticed. It reads the Eyes sensor data
 * directly instead of the passed-in array. It asks InvestigatePlayer.ValidInvestigateTarget, using
 * the wave manager cached in Start, whether each noticed entry is worth investigating. For a valid
 * target it builds an InvestigatePlayer with an instaHook flag, a walk or run speed and a
 * raise-gun flag. It outputs the behaviour if SetTargetCheckReturnValue accepts it. A rejected
 * behaviour is destroyed and the scan continues.
 */
using UnityEngine;
using System.Collections.Generic;

public class SensedPlayerInvestigate : DecisionBase
{
    private AIWaveManager m_aiWaveManager;


    override public void Start()
    {
        base.Start();

        // Cached once and passed to every ValidInvestigateTarget call.
        m_aiWaveManager = (AIWaveManager)GameLogic.AIWaveManager;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.Senses != null)
        {
            Sensor sensor;
            SensorData sensorData;
            // Without Eyes sensor data, nothing is examined and the method returns false.
            if (Owner.Senses.GetSensorDataForSensor(Sensor.SensorType.Eyes, out sensor, out sensorData))
            {
                // The dictionary's enumeration order decides which noticed target is tried first.
                Dictionary<SensedObject, SensorData.RealSensorData>.Enumerator sensedPlayers = sensorData.GetRealSensorData().GetEnumerator();
                while (sensedPlayers.MoveNext())
                {
                    SensedObject sensedObject = sensedPlayers.Current.Key;
                    VisionSenseTarget visionTarget = sensedObject.visionSenseTarget;
                    SensorData.RealSensorData realSensorData = sensedPlayers.Current.Value;

                    // Entries that are sensed but not yet noticed are skipped.
                    if (realSensorData.noticed)
                    {
                        InvestigatePlayer.InvestigateTargetType investigateTarget = InvestigatePlayer.ValidInvestigateTarget(visionTarget, Owner, m_aiWaveManager);

                        if (investigateTarget != InvestigatePlayer.InvestigateTargetType.None)
                        {
                            MovingEntity movingTarget = visionTarget.GetMovingEntity();

                            var behaviour = ScriptableObject.CreateInstance<InvestigatePlayer>();

                            // Apply "Run Towards If Not Interacting" sense
                            VisionSensor eyes = sensor as VisionSensor;
                            // The Eyes sensor is read as a VisionSensor so that the maximum
                            // distance of its main frustum can scale the target's distance.
                            float maxDistance = eyes.GetMainFrustum().m_maxDistance;

                            float distToTarget = Vector3.Distance(movingTarget.GetHead().GetHeadPosition(), Owner.GetHead().GetEyePosition());

                            // True when the target sits in the outer tenth of view range and the
                            // owner is Calm. With a max distance of 30, a distance of 27 gives 0.9
                            // and passes, while 20 gives about 0.67 and fails.
                            bool instaHook = ((distToTarget / maxDistance) >= 0.9f) && (Owner.stateOfMind == AIBehaviour.StateOfMind.Calm);

                            // change mind for cases we dont want to run over every frame regardless of state of mind
                            if (m_aiDirector.InvolvedInCombat(movingTarget, 0.0f))
                            {
                                instaHook = false;
                            }

                            // A Suspicious owner walks; every other state of mind runs.
                            InvestigatePlayer.MovementSpeed moveSpeed = Owner.stateOfMind == AIBehaviour.StateOfMind.Suspicious ? InvestigatePlayer.MovementSpeed.Walk : InvestigatePlayer.MovementSpeed.Run;

                            // Dead or stunned AI targets override to running even when the owner
                            // is suspicious.
                            if (investigateTarget == InvestigatePlayer.InvestigateTargetType.DeadOrStunnedAI)
                            {
                                moveSpeed = InvestigatePlayer.MovementSpeed.Run;
                            }

                            MovingEntity meleeTarget = null;
                            Vector3 holdUpPosition = Vector3.zero;

                            // Only the returned type is compared with None. The meleeTarget and
                            // holdUpPosition outputs are discarded.
                            bool wantsToRaiseGun = Owner.BehaviourStack.CurrentBehaviour().RaiseGun(ref meleeTarget, ref holdUpPosition) != AIBehaviour.RaiseGunType.None;

                            if (behaviour.SetTargetCheckReturnValue(visionTarget, true, instaHook, moveSpeed, wantsToRaiseGun))
                            {
                                OutputBehaviour = behaviour;
                                return true;
                            }
                            else
                            {
                                // The unused instance is destroyed before the loop tries the next
                                // sensed entry.
                                ScriptableObject.Destroy(behaviour);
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
        // Don't overide the player already being investgated
        return behaviourType != AIBehaviour.Type.InvestigatePlayer;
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
