/*
 * Runs an agent's decision cycle: each update it refreshes seen bodies and every decision, then
 * chooses at most one decision whose output behaviour is pushed onto the agent's behaviour stack.
 * Subclasses fill m_PossibleDecisions in PopulateDecisionData before calling the base, which Awake
 * runs once. The AIDirector's threat level, pushed in through the listener, bounds which decisions
 * can fire, and the last pushed priority and behaviour id keep lower-priority decisions from
 * interrupting. It also records the last damage taken.
 */
using UnityEngine;

public class DecisionManagerBase : MonoBehaviour, IThreatLevelListener
{
    /// <summary>
    /// Snapshot of the most recent damage; timing uses real time since startup, so Time.timeScale
    /// changes do not slow timeSince.
    /// </summary>
    public struct LastDamageEntityData
    {
        public DamageDealer m_damageDealer;
        public VisionSenseTarget m_visionSenseTarget;
        public float m_timeDone;
        public bool m_dealtWith;
        public bool m_isStunDamage;

        public void Set(DamageDealer damageDealer, VisionSenseTarget visionSenseTarget, bool isStunDamage)
        {
            m_damageDealer = damageDealer;
            m_visionSenseTarget = visionSenseTarget;
            m_timeDone = Time.realtimeSinceStartup;
            m_dealtWith = false;
            m_isStunDamage = isStunDamage;
        }
        public void SetDealtWith()
        {
            m_dealtWith = true;
        }

        public float timeSince
        {
            get { return Time.realtimeSinceStartup - m_timeDone; }
        }
    }
    [HideInInspector]
    public AIDirector.ThreatLevel m_currentThreatLevel;
    /// <summary>
    /// Priority and behaviour UniqueId of the last decision pushed; CheckDecisions ignores
    /// decisions below m_lastPrioritylevel.
    /// </summary>
    public int m_lastPrioritylevel;
    public int m_lastDecidedID;
    /// <summary>
    /// Staged copies set while a push is in progress, so a behaviour replaced during the push can
    /// still be tracked by DecisionBehaviourReplaced.
    /// </summary>
    public int m_addingPrioritylevel;
    public int m_addingDecidedID;

    private LastDamageEntityData m_lastDamageEntity = new LastDamageEntityData();
    private AI m_AI = null;
    
    private AIDirector m_aiDirector = null;
    void IThreatLevelListener.AIThreatLevelChanged(AIDirector.ThreatLevel newThreatLevel,
                                                     AIDirector.ThreatLevel targetThreatLevel)
    {
        m_currentThreatLevel = newThreatLevel;
    }

    protected DecisionBase[] m_PossibleDecisions = new DecisionBase[0];
    public AISeenBodies m_seenBodies = new AISeenBodies();

    /// <summary>
    /// Returns a copy of the struct, so calling SetDealtWith on the result does not change the
    /// stored record.
    /// </summary>
    public LastDamageEntityData LastDamageEntity { get { return m_lastDamageEntity; } }

    protected virtual void Awake()
    {
        m_AI = MovingEntity.GetAI(gameObject, false);
        m_aiDirector = (AIDirector)GameLogic.AIDirector;

        if (m_aiDirector != null)
        {
            // Registers first, then seeds m_currentThreatLevel with the director's current level,
            // so decisions are filtered correctly before any change event arrives.
            m_aiDirector.AddThreatLevelListener(this);

            (this as IThreatLevelListener).AIThreatLevelChanged(m_aiDirector.CurrentThreatLevel,
                                                                m_aiDirector.CurrentThreatLevel);
        }
        else
        {
            Debug.LogError("DecisionManager couldn't find AIDirector.", this);
        }

        // Runs after m_AI and the threat level are set, since the base PopulateDecisionData reads
        // m_AI and its ClassType.
        PopulateDecisionData();
        m_seenBodies.Init(m_AI, this);
    }

    protected virtual void OnDestroy()
    {
        if (m_aiDirector != null)
        {
            m_aiDirector.RemoveThreatLevelListener(this);
        }

        for (int i = 0, count = m_PossibleDecisions.Length; i < count; ++i)
        {
            Destroy(m_PossibleDecisions[i]);
            m_PossibleDecisions[i] = null;
        }

        m_PossibleDecisions = null;
        m_seenBodies.Cleanup();
    }

    public virtual void DecisionManagerUpdate(UpdateTime updateTime)
    {
        DispositionBehaviour dispositionBehaviour = m_AI.BehaviourStack.dispositionBehaviour;
        // Mannequin agents skip the whole cycle, including seen-body tracking and decision
        // updates.
        if (dispositionBehaviour.GetCurrentDisposition() == DispositionOptions.Disposition.Mannequin)
        {
            // For something that's a mannequin, like a sleeping civilian, we don't update.
            return;
        }

        SensedObject[] sensedObjects;
        int numSensedObjects = m_AI.Senses.GetSensedObjects(out sensedObjects);

        m_seenBodies.UpdateSeenBodies(sensedObjects, numSensedObjects, updateTime);

        int numPossibleDecisions = m_PossibleDecisions.Length;

        // Every decision updates before any is checked, and every one gets PostCheckUpdateDecision
        // after, so checks see state from the same frame.
        for (int i = 0; i < numPossibleDecisions; i++)
        {
            m_PossibleDecisions[i].UpdateDecision(updateTime);
        }

        CheckDecisions(sensedObjects, numSensedObjects, updateTime);


        // do any post-update stuff needed...
        for (int i = 0; i < numPossibleDecisions; i++)
        {
            m_PossibleDecisions[i].PostCheckUpdateDecision(updateTime);
        }
    }

    /// <summary>
    /// Subclasses add their entries first and call this last; it links each decision to the agent
    /// and its ClassType and starts it.
    /// </summary>
    protected virtual void PopulateDecisionData()
    {
        int numPossibleDecisions = m_PossibleDecisions.Length;

        for (int i = 0; i < numPossibleDecisions; i++)
        {
            DecisionBase b = m_PossibleDecisions[i];
            b.Owner = m_AI;
            b.OwnerClass = m_AI.ClassType;
            b.Start();
        }
    }

    /// <summary>
    /// Walks decisions from last to first and keeps one winner: a higher priority wins, an equal
    /// priority goes to the one satisfied more recently, and any loser's OutputBehaviour is
    /// destroyed. Example: with last pushed priority 5, candidates at 3 are skipped; one at 7 beats
    /// one at 5; two at 7 go to the lower TimeSinceLastBecameSatisfied.
    /// </summary>
    private void CheckDecisions(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        // No choice is made while the stack forbids changes or the agent is dead.
        if (!m_AI.BehaviourStack.allowBehaviourChange || m_AI.GetHealthComponent().Dead())
        {
            return;
        }

        AIBehaviour oldBehaviour = m_AI.BehaviourStack.CurrentBehaviour();
        int priorityLevel = m_lastPrioritylevel;
        DecisionBase chosenDecision = null;

        int numPossibleDecisions = m_PossibleDecisions.Length;

        for (int i = numPossibleDecisions - 1; i >= 0; i--)
        {
            DecisionBase testDecision = m_PossibleDecisions[i];

            if (m_currentThreatLevel >= testDecision.GetMinAllowedThreatLevel() &&
                m_currentThreatLevel <= testDecision.GetMaxAllowedThreatLevel() &&
                testDecision.priority >= priorityLevel &&
                testDecision.CheckConditionsSatisfied(sensedObjects, numSensedObjects, updateTime) &&
                testDecision.OutputBehaviour != null)
            {
                DecisionBase behaviourToDestroy = null;

                if (chosenDecision == null || testDecision.priority > chosenDecision.priority)
                {
                    behaviourToDestroy = chosenDecision;
                    chosenDecision = testDecision;
                    priorityLevel = testDecision.priority;
                }
                else if (testDecision.TimeSinceLastBecameSatisfied < chosenDecision.TimeSinceLastBecameSatisfied)
                {
                    behaviourToDestroy = chosenDecision;
                    chosenDecision = testDecision;
                    priorityLevel = testDecision.priority;
                }
                else
                {
                    behaviourToDestroy = testDecision;
                }

                if (behaviourToDestroy != null)
                {
                    Destroy(behaviourToDestroy.OutputBehaviour);
                    behaviourToDestroy.OutputBehaviour = null;
                }
            }
        }

        if (oldBehaviour != m_AI.BehaviourStack.CurrentBehaviour())
        {
            Debug.LogError("AI's current behaviour was changed while evaluating decisions. This isn't allowed.", m_AI);
        }

        if (chosenDecision != null)
        {
            // Push only if the winner outranks the last push, the current behaviour is no longer
            // the one last pushed, or the decision became satisfied after the current behaviour
            // reached the top; otherwise its behaviour is discarded.
            if (chosenDecision.priority > m_lastPrioritylevel ||
                m_AI.BehaviourStack.CurrentBehaviour().UniqueId != m_lastDecidedID ||
                chosenDecision.TimeSinceLastBecameSatisfied < m_AI.BehaviourStack.CurrentBehaviour().TopOfStackTime)
            {
                if (chosenDecision.ShouldPushDecisionOverCurrentBehaviourType(m_AI.BehaviourStack.CurrentBehaviour().behaviourType))
                {
                    AddDecision(chosenDecision);
                }
                else
                {
                    Destroy(chosenDecision.OutputBehaviour);
                    chosenDecision.OutputBehaviour = null;
                }
            }
            else
            {
                Destroy(chosenDecision.OutputBehaviour);
                chosenDecision.OutputBehaviour = null;
            }
        }
    }

    /// <summary>
    /// Subscribes to replacement before pushing so a swap during the push can update the tracked
    /// ids; the last values are kept unless both the priority and the returned index are -1.
    /// </summary>
    private void AddDecision(DecisionBase ChosenDecision)
    {
        m_addingPrioritylevel = ChosenDecision.priority;
        m_addingDecidedID = ChosenDecision.OutputBehaviour.UniqueId;

        ChosenDecision.OutputBehaviour.m_replacedBehaviourDelegate += DecisionBehaviourReplaced;

        int index = m_AI.BehaviourStack.AddToStackWithoutPreservation(ChosenDecision.OutputBehaviour);

        if (m_addingPrioritylevel != -1 || index != -1)
        {
            m_lastPrioritylevel = m_addingPrioritylevel;
            m_lastDecidedID = m_addingDecidedID;
        }

        // Clearing the reference hands the behaviour to the stack, so later Destroy calls on this
        // decision's OutputBehaviour cannot reach it.
        ChosenDecision.OutputBehaviour = null;
    }

    /// <summary>
    /// Follows the pushed behaviour through replacements by UniqueId and subscribes to each
    /// replacement, so a chain of swaps keeps m_lastDecidedID current.
    /// </summary>
    private void DecisionBehaviourReplaced(AIBehaviour originalBehavior, AIBehaviour replacementBehaviour)
    {
        if (originalBehavior.UniqueId == m_lastDecidedID)
        {
            m_lastDecidedID = replacementBehaviour.UniqueId;
            replacementBehaviour.m_replacedBehaviourDelegate += DecisionBehaviourReplaced;
        }
        else if (originalBehavior.UniqueId == m_addingDecidedID)
        {
            m_addingDecidedID = replacementBehaviour.UniqueId;
            replacementBehaviour.m_replacedBehaviourDelegate += DecisionBehaviourReplaced;
        }
    }

    public void TakenDamage(DamageDealer doneBy, bool isStunDamage)
    {
        VisionSenseTarget visionSenseTarget = null;

        if (doneBy != null)
        {
            VisionSenseTarget.Get(doneBy.gameObject, out visionSenseTarget);
        }

        m_lastDamageEntity.Set(doneBy, visionSenseTarget, isStunDamage);
    }

    /// <summary>
    /// Matches the exact type only, not subclasses, and returns the first in array order, or null.
    /// </summary>
    public T GetDecisionOfType<T>() where T : DecisionBase
    {
        for (int i = 0, count = m_PossibleDecisions.Length; i < count; ++i)
        {
            if (m_PossibleDecisions[i] != null && m_PossibleDecisions[i].GetType() == typeof(T))
            {
                return m_PossibleDecisions[i] as T;
            }
        }

        return null;
    }
}
