/*
 * Makes the owning AI join a chase or a combat that it sees another sensed AI performing. The four
 * per-behaviour arrays are indexed by position in m_trackedBehaviours, so index 0 is Chase and
 * index 1 is CombatBehaviour. UpdateDecision keeps a per-index count of seconds since the owner
 * last had that behaviour on top. ConditionsSatisfied combines that count with a window of
 * continuous sighting before it creates a new instance of the observed behaviour's runtime type,
 * initialises it from the observed one and sets OutputBehaviour.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Respond to other AI visibly performing the same behaviour - e.g. chase or combat
/// </summary>
public class SeenBehaviourEntityCopyBehaviour : DecisionBase
{
    /// <summary>
    /// The order here fixes each array index. Adding a type needs every per-behaviour array
    /// lengthened too, because they are all sized 2 and Awake indexes them by this length.
    /// </summary>
    private static AIBehaviour.Type[] m_trackedBehaviours = { AIBehaviour.Type.Chase, AIBehaviour.Type.CombatBehaviour };

    // relative time since we performed relevant behaviour - used for limiting reaction to behaviours
    private float[] m_timeSinceBehaviour = new float[2];

    // track behaviours observed repeatedly e.g. track chase shooter seen repeatedly to avoid churn as we join/leave that chase
    private KeyValuePair<int, float>[] m_firstFrameSeenCurrentBehaviour = new KeyValuePair<int, float>[2];
    /// <summary>
    /// In both pairs the Key is the frame count and the Value is Time.timeSinceLevelLoad at that
    /// sighting. The gap between the two Values is how many seconds the behaviour has been seen
    /// without a break.
    /// </summary>
    private KeyValuePair<int, float>[] m_lastFrameSeenCurrentBehaviour = new KeyValuePair<int, float>[2];

    /// <summary>
    /// Seconds the owner must have been out of the behaviour before it may rejoin: 10 for Chase, 2
    /// for CombatBehaviour.
    /// </summary>
    private static float[] kMinTimeSinceBehaviour = new float[2] { 10f, 2f };
    /// <summary>
    /// Seconds of unbroken sighting that must be exceeded before copying: 1.0 for Chase, 0.5 for
    /// CombatBehaviour.
    /// </summary>
    private static float[] kMinTimeToWaitBeforeChangingToBehaviour = new float[2] { 1.0f, 0.5f };

    /// <summary>
    /// Each timer starts at its threshold, so the time-since gate is already open for a freshly
    /// spawned AI. Only the sighting wait can hold back its first join.
    /// </summary>
    private void Awake()
    {
        for(int i = 0 , n = m_trackedBehaviours.Length; i < n; ++i)
        {
            m_timeSinceBehaviour[i] = kMinTimeSinceBehaviour[i];
            m_firstFrameSeenCurrentBehaviour[i] = new KeyValuePair<int, float>(0, Time.timeSinceLevelLoad);
            m_lastFrameSeenCurrentBehaviour[i] = new KeyValuePair<int, float>(0, Time.timeSinceLevelLoad);
        }
    }

    /// <summary>
    /// The timer is zeroed on every tick that the owner's current behaviour is the type, and grows
    /// afterwards. With 0.1 s ticks, the 10 s Chase gate opens 100 ticks after the owner stops
    /// chasing.
    /// </summary>
    public override void UpdateDecision(UpdateTime updateTime)
    {
        for(int i = 0, n = m_trackedBehaviours.Length; i < n; ++i)
        {
            AIBehaviour.Type currentBehaviourType = m_trackedBehaviours[i];

            if (Owner.BehaviourStack.CurrentBehaviourIsType(currentBehaviourType))
            {
                m_timeSinceBehaviour[i] = 0f;
            }
            else
            {
                m_timeSinceBehaviour[i] += updateTime.deltaTime;
            }
        }
    }

    /// <summary>
    /// Chase is tested before CombatBehaviour, and the first successful copy returns true. Nothing
    /// is considered while the owner is unconscious or stunned.
    /// </summary>
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.IsConsciousNotStunned())
        {
            for(int i = 0, numTrackedBehaviour = m_trackedBehaviours.Length; i < numTrackedBehaviour; ++i)
            {
                for(int j = 0; j < numSensedObjects; ++j)
                {
                    SensedObject senseObj = sensedObjects[j];
                    AI otherAI = senseObj == null ? null : MovingEntity.GetAI(senseObj.GetGameObject(), true);
                    if (otherAI != null)
                    {
                        // Only the observed AI's current behaviour counts, not anything lower in
                        // its stack.
                        AIBehaviour.Type behaviourType = otherAI.BehaviourStack.CurrentBehaviour().behaviourType;
                        if (behaviourType == m_trackedBehaviours[i])
                        {
                            int frameCount = updateTime.frameCount;

                            // Missing it on even one behaviour tick restarts the continuous-sighting
                            // window. For example, ticking every 6 frames, last seen on frame 96 and
                            // now frame 102 keeps the window; last seen on frame 90 restarts it.
                            if (m_lastFrameSeenCurrentBehaviour[i].Key != updateTime.previousFrameCount)
                            {
                                // Resetting both the frame and the time makes the seen duration
                                // computed below start again from zero.
                                m_firstFrameSeenCurrentBehaviour[i] = new KeyValuePair<int, float>(frameCount, Time.timeSinceLevelLoad);
                            }
                            // This runs even when no copy follows, for example while the owner
                            // already has the behaviour, so the window keeps growing during that
                            // time.
                            m_lastFrameSeenCurrentBehaviour[i] = new KeyValuePair<int, float>(frameCount, Time.timeSinceLevelLoad);

                            // First seen at 12.0 s and now at 12.6 s gives 0.6, which passes the
                            // CombatBehaviour wait of 0.5 but not the Chase wait of 1.0.
                            float timeSeenSinceLastFrame = m_lastFrameSeenCurrentBehaviour[i].Value - m_firstFrameSeenCurrentBehaviour[i].Value;

                            if (!Owner.BehaviourStack.CurrentBehaviourIsType(behaviourType))
                            {
                                // The second clause allows an early rejoin. If the owner left the
                                // chase 3 s ago and the observed chase's TopOfStackTime is 2, then
                                // 3 > 2 passes even though 3 is under 10.
                                if (m_timeSinceBehaviour[i] >= kMinTimeSinceBehaviour[i] || m_timeSinceBehaviour[i] > otherAI.BehaviourStack.CurrentBehaviour().TopOfStackTime)
                                {
                                    if (timeSeenSinceLastFrame > kMinTimeToWaitBeforeChangingToBehaviour[i])
                                    {
                                        // get a copy of the current behaviour, prepare the copy to join from where it left off currently and trigger the new behaviour
                                        AIBehaviour currentBehaviourOfObservedEntity = otherAI.BehaviourStack.CurrentBehaviour();
                                        // GetType returns the runtime subclass, so the copy has
                                        // exactly the observed class.
                                        System.Type behaviourCopyType = currentBehaviourOfObservedEntity.GetType();
                                        // This new instance must either become OutputBehaviour or
                                        // be destroyed at the end of the block.
                                        AIBehaviour newBehaviour = (AIBehaviour)ScriptableObject.CreateInstance(behaviourCopyType);
                                        
                                        Chase chaseToJoin = currentBehaviourOfObservedEntity as Chase;
                                        if (chaseToJoin != null)
                                        {
                                            Chase newChase = newBehaviour as Chase;
                                            // If setting the target fails, execution falls through
                                            // to the combat test and then to Destroy.
                                            if (newChase.SetTargetCheckReturnValue(chaseToJoin.GetTarget(), true))
                                            {
                                                OutputBehaviour = newChase;
                                                return true;
                                            }
                                            else
                                            {
                                                Debug.LogWarning("Failed to set target position so not joining chase", Owner);
                                            }
                                        }

                                        CombatBehaviour combatBehaviourToJoin = currentBehaviourOfObservedEntity as CombatBehaviour;
                                        if(combatBehaviourToJoin != null)
                                        {
                                            CombatBehaviour newCombat = newBehaviour as CombatBehaviour;
                                            // The copy only proceeds if the owner's currently
                                            // selected slot holds a gun. Without one, the instance
                                            // is destroyed and no combat is joined.
                                            Gun gunInCurrentSlot = Owner.inventory.GetGun(Owner.inventory.m_WeaponSelectState, true);
                                            if (gunInCurrentSlot != null)
                                            {
                                                newCombat.Init(combatBehaviourToJoin.Target, gunInCurrentSlot);
                                                OutputBehaviour = newCombat;
                                                return true;
                                            }
                                        }

                                        // This is reached when neither branch produced an output,
                                        // and it discards the unused instance.
                                        Destroy(newBehaviour);
                                    }
                                }
                            }
                            // Only the first sensed AI doing this tracked behaviour is checked.
                            break;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Together with the maximum below, this decision is allowed from Threat1 through Threat4.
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
