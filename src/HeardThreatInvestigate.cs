/*
 * Decides which AIs investigate heard sounds, coordinating every enabled instance so that one
 * sound draws a limited number of investigators. StaticUpdate first lets each instance register
 * the sounds inside its threat band. StaticCrunchData then handles sources from highest to lowest
 * threat, counts who is already on each one through AudioTrackingData kept per sound GameObject,
 * and gives the nearest eligible instances an investigate, search or combat behaviour; other
 * listeners get a react-only behaviour. ConditionsSatisfied only reads the behaviour left in
 * UpdateData, and PostCheckUpdateDecision clears it, so the static pass has to run between those
 * two calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeardThreatInvestigate : DecisionBase
{
    private const float m_delayBeforeRemovingDeadInvestigatorSeconds = 2.5f;
    /// <summary>
    /// When a tracked sound's GameObject has moved more than this far from where tracking began, it
    /// counts as a new location and its investigator count resets.
    /// </summary>
    private const float m_distanceMovedForRepeatInvestigateOfLocation = 5f;
    
    /// <summary>
    /// Threat band this instance listens to, with the lower bound inclusive and the upper bound
    /// exclusive; the defaults of 0.5 to 2 apply unless Init replaces them.
    /// </summary>
    private float m_minThreatLevelInclusive = 0.5f;
    private float m_maxThreatLevelExclusive = 2f;

    private static HeardThreatInvestigate[] m_all = new HeardThreatInvestigate[0];
    /// <summary>
    /// Rebuilt on each StaticUpdate; maps each heard source to every instance that heard it inside
    /// its band.
    /// </summary>
    private static Dictionary<AudioManager.AudioSourceData, List<HeardThreatInvestigate>> m_currentlySensed = new Dictionary<AudioManager.AudioSourceData, List<HeardThreatInvestigate>>(64);
    /// <summary>
    /// Keyed by the sound's target GameObject and kept across updates, so investigator counts
    /// survive from pass to pass; it is cleared only when the last instance is disabled.
    /// </summary>
    private static Dictionary<GameObject, AudioTrackingData> m_dealtWithThreats = new Dictionary<GameObject, AudioTrackingData>();
    /// <summary>
    /// Starts with 32 slots and grows when more distinct sources are sensed in one update.
    /// </summary>
    private static AudioManager.AudioSourceData[] m_sortedCurrentlySensedScratch = new AudioManager.AudioSourceData[32];
    private static AudioSourceDataComparer m_audioSourceDataComparer = new AudioSourceDataComparer();

    /// <summary>
    /// Called right after creation, as DecisionNPC does; for example, Init(0.5f, 1f) accepts 0.5
    /// and 0.99 but not 1.0.
    /// </summary>
    public void Init(float minThreatLevelInclusive, float maxThreatLevelExclusive)
    {
        m_minThreatLevelInclusive = minThreatLevelInclusive;
        m_maxThreatLevelExclusive = maxThreatLevelExclusive;
    }

    private void OnEnable()
    {
        Helpers.AddToArray(ref m_all, this);
    }

    private void OnDisable()
    {
        Helpers.RemoveFromArrayQuick(ref m_all, this);
        // Once no instances remain, both shared maps are emptied, so no shared state outlives the
        // last instance.
        if (m_all.Length == 0)
        {
            m_currentlySensed.Clear();
            m_dealtWithThreats.Clear();
        }
    }

    public static void StaticUpdate(AIDirector aiDirector)
    {
        m_currentlySensed.Clear();
        for (int i = 0; i < m_all.Length; i++)
        {
            StaticGetCurrentlySensed(m_all[i]);
        }

        StaticCrunchData(aiDirector);
    }

    /// <summary>
    /// Per-instance result slot written by the static pass; a non-null value means this instance
    /// already has its assignment for the update.
    /// </summary>
    private UpdateData m_updateData = new UpdateData();
    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (m_updateData.ConditionsSatisfied())
        {
            OutputBehaviour = m_updateData.GetOutputBehaviour();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the assignment after the check, so the next static pass starts from an empty slot.
    /// </summary>
    public override void PostCheckUpdateDecision(UpdateTime updateTime)
    {
        m_updateData.Reset();
    }

    private static void StaticGetCurrentlySensed(HeardThreatInvestigate inst)
    {
        AI owner = inst.Owner;
        BehaviourStack bStack = owner.BehaviourStack;
        // Owners that are unconscious or stunned, or that are already fighting, chasing or raising
        // an alarm, register nothing.
        if (owner.IsConsciousNotStunned()
            && !bStack.BehaviourTypeInStack<CombatBehaviour>()
            && !bStack.BehaviourTypeInStack<Chase>()
            && !bStack.BehaviourTypeInStack<TriggerAlarm>())
        {
            if (owner.Senses.GetThresholdForSensor(Sensor.SensorType.Ears) <= 0)
            {
                return;
            }

            SensedObject[] sensedObjects;

            int numSounds = owner.Senses.GetSensedObjectsForSensor(Sensor.SensorType.Ears, out sensedObjects);

            for (int k = 0; k < numSounds; k++)
            {
                SensedObject sensedObject = sensedObjects[k];
                if (sensedObject == null)
                {
                    continue;
                }

                AudioManager.AudioSourceData source = sensedObject.GetMetadata() as AudioManager.AudioSourceData;
            
                IAudioSource iSource = source != null && source.m_source != null 
                    ? source.m_source as IAudioSource 
                    : null;
                
                if (iSource == null)
                {
                    continue;
                }
            
                GameObject owner2 = source.m_location.GetTargetGameObject();
                float threatLevel = iSource.GetThreatLevel(owner.gameObject);
            
                // A sound with no target GameObject is ignored, since tracking is keyed on that
                // object.
                if (owner2 != null 
                    && threatLevel >= inst.m_minThreatLevelInclusive
                    && threatLevel < inst.m_maxThreatLevelExclusive)
                {
                    Distraction distraction = source.m_metadata as Distraction;
                    if (distraction != null && !distraction.CanDistractMoreAI())
                    {
                        continue;
                    }

                    bool OKtoConsider = true;

                    IItemSoundOwner owningItem = Item.IsOwnedAudioGameObject(owner2);
                    if(owningItem != null)
                    {
                        // A grenade sound is skipped when it comes from the same grenade, matched
                        // by instance ID, that this owner last evaded.
                        if (owningItem.ItemIsGrenade() && owner.lastGrenadeEvadedGameObjectInstanceID == owningItem.GetItemGameObjectInstanceID())
                        {
                            OKtoConsider = false;
                        }
                    }

                    if (OKtoConsider)
                    {
                        List<HeardThreatInvestigate> decisionsWatching;
                        // The first listener creates the source's list and later listeners append
                        // to it.
                        if (!m_currentlySensed.TryGetValue(source, out decisionsWatching))
                        {
                            decisionsWatching = new List<HeardThreatInvestigate>(32);
                            m_currentlySensed.Add(source, decisionsWatching);
                        }
                        decisionsWatching.Add(inst);
                    }
                }
            }
        }
    }

    private static void StaticCrunchData(AIDirector aiDirector)
    {
        int entriesCount = 0;
        if (m_sortedCurrentlySensedScratch.Length < m_currentlySensed.Count)
        {
            Array.Resize(ref m_sortedCurrentlySensedScratch, m_currentlySensed.Count);
        }
        foreach (var kvp in m_currentlySensed)
        {
            AudioManager.AudioSourceData source = kvp.Key;
            m_sortedCurrentlySensedScratch[entriesCount++] = source;
        }
        // Sorts only the filled slots, highest threat first, so the most threatening sources
        // choose investigators before lower ones.
        Array.Sort<AudioManager.AudioSourceData>(m_sortedCurrentlySensedScratch, 0, entriesCount, m_audioSourceDataComparer);

        for (int j = 0; j < entriesCount; j++)
        {
            AudioManager.AudioSourceData source = m_sortedCurrentlySensedScratch[j];
            if (source == null || source.m_source == null)
            {
                continue;
            }

            // Maximum number of investigators we'll allow.
            IAudioSource src = source.m_source as IAudioSource;
            GameObject owner = source.m_location.GetTargetGameObject();
            int maxInvestigators = src == null ? int.MaxValue : src.GetMaxInvestigators();
            MovingEntity targetMovingEntity = source.m_location.GetTargetMovingEntity();
            if (targetMovingEntity == null)
            {
                IItemSoundOwner owningItem = Item.IsOwnedAudioGameObject(owner);
                if(owningItem != null)
                {
                    targetMovingEntity = owningItem.GetCurrentOrLastOwnerMovingEntity();
                }
            }

            // Suspend limits if local combat
            if(targetMovingEntity != null && aiDirector.InvolvedInCombat(targetMovingEntity, 3.0f))
            {
                maxInvestigators = int.MaxValue;
            }

            // Check if sound has already been dealt with.
            AudioTrackingData trackingData;
            int numCurrentInvestigators = 0;
            if(m_dealtWithThreats.TryGetValue(owner, out trackingData))
            {
                // A source not checked for more than 0.5 seconds counts as a fresh occurrence with
                // no investigators; for example, checks at 10.0 and then 10.7 cause a reset.
                if(Time.timeSinceLevelLoad - trackingData.lastChecked > 0.5f)
                {
                    trackingData.reset(owner.transform.position);
                }
                else if(Vector3.Distance(trackingData.m_originalPosition, owner.transform.position) > m_distanceMovedForRepeatInvestigateOfLocation)
                {
                    trackingData.reset(owner.transform.position);
                }
                else
                {
                    numCurrentInvestigators = trackingData.countInvestigators();
                }
            }
            else
            {
                // New pooled record, anchored at the GameObject's current position.
                trackingData = AudioTrackingData.GetInstance().Construct(owner.transform.position);
                m_dealtWithThreats.Add(owner, trackingData);
            }

            // Stamped on every pass, so a sound that is heard continuously never reaches the 0.5
            // second reset.
            trackingData.lastChecked = Time.timeSinceLevelLoad;

            // For example, a cap of 3 with 2 already counted leaves 1; with the cap lifted to
            // int.MaxValue and 0 counted, the subtraction stays positive.
            int investigatorsWeCanAdd = maxInvestigators - numCurrentInvestigators;
            
            // When no slots are left, none of this source's listeners get anything from it, not
            // even the react-only behaviour.
            if (investigatorsWeCanAdd > 0)
            {
                HeardThreatInvestigate[] heardThreatInvestigates = m_currentlySensed[source].ToArray();
                Vector3 position = source.m_location.Get(AudioDataType.AI);
            
                SortOnDistance(heardThreatInvestigates, position);

                int numInvestigators = heardThreatInvestigates.Length;
                int aisWhoInvestigated = 0;
                for (int i = 0; i < numInvestigators; i++)
                {
                    HeardThreatInvestigate inst = heardThreatInvestigates[i];
                    
                    // An instance already given a behaviour by a higher-threat source in this pass
                    // keeps that behaviour.
                    if (inst.m_updateData.ConditionsSatisfied())
                    { 
                        continue;
                    }

                    // Candidates are tried nearest first; once the cap is reached,
                    // short-circuiting means SendAI is no longer called.
                    if (aisWhoInvestigated < investigatorsWeCanAdd
                    	&& SendAI(inst, source))
                    {
                        AIBehaviour behaviour = inst.m_updateData.GetOutputBehaviour();
                        trackingData.addInvestigator(inst.Owner, behaviour);
                        
                        aisWhoInvestigated++;
                    }
                    else if(!inst.Owner.BehaviourStack.CurrentBehaviourIsType<InvestigateReactOnly>()
                    && !inst.Owner.BehaviourStack.CurrentBehaviourIsType<Investigate>())
                    {
                        inst.m_updateData.SetOutputBehaviour(ScriptableObject.CreateInstance<InvestigateReactOnly>());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reorders the given array in place, nearest first by approximate zone distance, using
    /// Array.Sort with a parallel key array.
    /// </summary>
    private static void SortOnDistance(HeardThreatInvestigate[] list, Vector3 referencePosition)
    {
        int numInvestigators = list.Length;
        float[] distances = new float[numInvestigators];

        for (int i = 0; i < numInvestigators; i++)
        {
            distances[i] = list[i].Owner.zoneManager.GetApproximateDistance(list[i].Owner.transform.position, referencePosition, list[i].Owner.lastZone, -1);
        }

        Array.Sort<float, HeardThreatInvestigate>(distances, list);
    }
    
    /// <summary>
    /// Sends only when the owner manager's m_lastPrioritylevel is at or below this decision's
    /// priority. A source that asks to be investigated succeeds only if
    /// CreateInvestigateCheckReturnValue returns a behaviour. Otherwise a threat of exactly 1
    /// yields a long map-search disposition behaviour and counts as sent.
    /// </summary>
    private static bool SendAI(HeardThreatInvestigate inst, AudioManager.AudioSourceData audioSourceData)
    {
        IAudioSource iSource = audioSourceData != null && audioSourceData.m_source != null
            ? audioSourceData.m_source as IAudioSource 
            : null;

        if (iSource != null 
            && inst.OwnerDecisionManager.m_lastPrioritylevel <= inst.priority)
        {
            if (iSource.GetShouldInvestigateSource())
            {
                AIBehaviour investigateOrReactBehaviour = CreateInvestigateCheckReturnValue(inst, audioSourceData);
                if (investigateOrReactBehaviour != null)
                {
                    inst.m_updateData.SetOutputBehaviour(investigateOrReactBehaviour);
                    return true;
                }
            }
            else if (iSource.GetThreatLevel(inst.Owner.gameObject) == 1f)
            {
                inst.m_updateData.SetOutputBehaviour(inst.Owner.BehaviourStack.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearchReturnBehaviour(DispositionOptions.Disposition.SearchMap, LocalSearch.Duration.Long));
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Chooses by the threat this owner perceives. Exactly 1 first tries combat, when
    /// OKToGoStraightToCombat supplies a gun and the target is within HeardCombatJoinIn's range,
    /// and otherwise moves to the sound and ends in a big search. Any other value of 0.5 or more,
    /// including values above 1, moves to the sound and ends in a local search; anything below 0.5
    /// returns null. For example, 0.75 yields LocalSearch and 0.4 yields null.
    /// </summary>
    private static AIBehaviour CreateInvestigateCheckReturnValue(HeardThreatInvestigate inst, AudioManager.AudioSourceData audioSourceData)
    {
        Investigate investigate = null;
        Investigate.SearchType searchType = Investigate.SearchType.OrientToTarget;
        Investigate.EndBehaviour endBehaviour = Investigate.EndBehaviour.Nothing;
        GameObject owner = audioSourceData.m_location.GetTargetGameObject();
        MovingEntity targetMovingEntity = audioSourceData.m_location.GetTargetMovingEntity();
        if(targetMovingEntity == null)
        {
            IItemSoundOwner owningItem = Item.IsOwnedAudioGameObject(owner);
            if(owningItem != null)
            {
                targetMovingEntity = owningItem.GetCurrentOrLastOwnerMovingEntity();
            }
        }
        float threatLevel = ((IAudioSource)audioSourceData.m_source).GetThreatLevel(inst.Owner.gameObject);
        
        if (threatLevel == 1f)
        {
            // Check to see if we should join in the fun immediately if there's combat going on
            if(targetMovingEntity != null)
            {
                Gun gun = DamagedByPlayerChase.OKToGoStraightToCombat(inst.Owner, targetMovingEntity.VisionSenseTarget);
                if(gun != null && HeardCombatJoinIn.CloseEnoughToJoinInCombat(inst.Owner.zoneManager, inst.Owner, targetMovingEntity))
                {
                    CombatBehaviour combatBehaviour = ScriptableObject.CreateInstance<CombatBehaviour>();
                    combatBehaviour.Init(targetMovingEntity.VisionSenseTarget, gun);
                    return combatBehaviour;
                }
            }

            searchType = Investigate.SearchType.MoveToTarget;
            endBehaviour = Investigate.EndBehaviour.BigSearch;
            investigate = ScriptableObject.CreateInstance<Investigate>();
        }
        else if (threatLevel >= 0.5f)
        {
            searchType = Investigate.SearchType.MoveToTarget;
            endBehaviour = Investigate.EndBehaviour.LocalSearch;
            investigate = ScriptableObject.CreateInstance<Investigate>();
        }

        if (investigate != null)
        {
            Vector3 investigatePosition = audioSourceData.m_location.Get(AudioDataType.AI);
            Distraction source = audioSourceData.m_metadata as Distraction;
            // Starts as the source's threat and is replaced by the clip's own threat level when
            // the clip is an IAudioClip.
            float desiredTresholdForNoise = threatLevel;
            IAudioClip iClip = audioSourceData.m_clip as IAudioClip;
            if (iClip != null)
            {
                desiredTresholdForNoise = iClip.GetThreatLevel();
            }
            if (investigate.InitCheckReturnValue(investigatePosition, searchType, endBehaviour, threatLevel, desiredTresholdForNoise, Investigate.Reason.Sound, source, targetMovingEntity as PlayerControl))
            {
                return investigate;
            }
            // Initialisation failed, so the unused instance is destroyed before null is returned.
            UnityEngine.Object.Destroy(investigate);
        }
        return null;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }

    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }

    /// <summary>
    /// Record for one sound GameObject: which AIs were sent, where the object was when tracking
    /// began, and a recent peak count that keeps slots taken for a while after investigators drop
    /// out.
    /// </summary>
    private class AudioTrackingData : PooledObject<AudioTrackingData>
    {
        private const float m_timeGapBetweenRepeatInvestigateOfLocation = 5f;
        private List<TrackBehaviour> m_investigateBehaviours = new List<TrackBehaviour>();

        public Vector3 m_originalPosition;
        private int m_peakCount;
        private float m_lastPeakReset;

        public AudioTrackingData()
        {
        }
        
        public float lastChecked
        {
            get;
            set;
        }

        public AudioTrackingData Construct(Vector3 position)
        {
            reset(position);
            return this;
        }

        internal void reset(Vector3 position)
        {
            m_originalPosition = position;
            clearInvestigators();
            // A reset also restarts the peak window and marks the source as just checked.
            m_lastPeakReset = lastChecked = Time.timeSinceLevelLoad;
            m_peakCount = 0;
        }

        internal void addInvestigator(AI ai, AIBehaviour investigate)
        {
            if(investigate != null)
            {
                m_investigateBehaviours.Add(new TrackBehaviour(ai));
            }
        }

        /// <summary>
        /// Drops entries whose AI is null, which includes destroyed Unity objects, and returns the
        /// live count. That count is raised to the recent peak while under 5 seconds have passed
        /// since the last peak reset. For example, with 3 sent, 1 destroyed and 2 seconds elapsed,
        /// the peak is 3 and the live count 2, so it returns 3; at 6 seconds it returns 2 and
        /// restarts the window.
        /// </summary>
        internal int countInvestigators()
        {
            int numTotal = 0;

            // The peak is taken before pruning, so it still includes entries about to be dropped.
            m_peakCount = Mathf.Max(m_peakCount, m_investigateBehaviours.Count);
            
            for(int i = m_investigateBehaviours.Count - 1; i >= 0; i--)
            {
                if(m_investigateBehaviours[i].AI != null)
                {
                    ++numTotal;
                }
                else
                {
                    m_investigateBehaviours.RemoveAt(i);
                }
            }

            if (Time.timeSinceLevelLoad - m_lastPeakReset < m_timeGapBetweenRepeatInvestigateOfLocation)
            {
                numTotal = Mathf.Max(numTotal, m_peakCount);
            }
            else
            {
                m_lastPeakReset = Time.timeSinceLevelLoad;
            }

            m_peakCount = numTotal;

            return numTotal;
        }

        private void clearInvestigators()
        {
            m_investigateBehaviours.Clear();
        }

        private class TrackBehaviour
        {
            public TrackBehaviour(AI AI)
            {
                this.AI = AI;
            }

            public AI AI
            {
                get;
                private set;
            }
        }
    }

    private class UpdateData
    {
        private AIBehaviour m_outputBehaviour;

        public void Reset()
        {
            m_outputBehaviour = null;
        }

        public bool ConditionsSatisfied()
        {
            return m_outputBehaviour != null;
        }

        public AIBehaviour GetOutputBehaviour()
        {
            return m_outputBehaviour;
        }

        public void SetOutputBehaviour(AIBehaviour behaviour)
        {
            m_outputBehaviour = behaviour;
        }
    }

    private class AudioSourceDataComparer : IComparer<AudioManager.AudioSourceData>
    {
        public int Compare(AudioManager.AudioSourceData first, AudioManager.AudioSourceData second)
        {
            IAudioSource firstSource = first.m_source as IAudioSource;
            IAudioSource secondSource = second.m_source as IAudioSource;
            float firstThreatLevel = firstSource == null ? 0f : firstSource.GetThreatLevel(null);
            float secondThreatLevel = secondSource == null ? 0f : secondSource.GetThreatLevel(null);
            // Gives a descending order by threat, queried with a null listener, and counts a
            // missing or non-IAudioSource source as 0; for example, 1.0 sorts before 0.6, and
            // equal levels compare as 0.
            return (secondThreatLevel > firstThreatLevel || secondThreatLevel >= firstThreatLevel) ? ((secondThreatLevel > firstThreatLevel) ? 1 : 0) : -1;
        }
    }
}
