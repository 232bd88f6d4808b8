/*
 * Keeps an AI's behaviours on a stack where only the top one executes each tick. behaviour_Stack
 * is a linked list whose First node is the top. AddToStackWithoutPreservation and Kill only queue
 * changes in the pending arrays; DeferredOperations applies them and fires the LeavingTopOfStack,
 * Destroying and TopOfStack callbacks. BehaviourStackUpdate runs inside a critical section, so
 * changes requested while the list is being walked wait for the next DeferredOperations call.
 * Block reasons, ranked by their enum value, can reject additions and protect the top behaviour
 * from Kill, and the bottom element is expected to be the single DispositionBehaviour.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

public class BehaviourStack : MonoBehaviour, IThreatLevelListener
{
    /// <summary>
    /// Stack size above which BehaviourStackUpdate logs an error when it rebuilds m_stackView.
    /// </summary>
    private const int BEHAVIOUR_STACK_OVERSIZE_ERROR = 20;
    
    private int m_numPendingAdds;
    private int m_numPendingDeletes;
    
    /// <summary>
    /// While true, Add and Kill only queue their change; the caller that set it must run
    /// DeferredOperations before clearing it.
    /// </summary>
    private bool m_inCriticalSection;

    /// <summary>
    /// First node is the top of the stack, because DeferredOperations inserts with AddFirst.
    /// </summary>
    private LinkedList<AIBehaviour> behaviour_Stack = new LinkedList<AIBehaviour>();
    /// <summary>
    /// Starts with 16 slots and doubles when full; only the first m_numPendingAdds entries are
    /// live.
    /// </summary>
    private AIBehaviour[] m_pendingAdds = new AIBehaviour[16];
    /// <summary>
    /// Behaviour ids waiting for removal, grown by doubling like m_pendingAdds; Kill never queues
    /// the same id twice.
    /// </summary>
    private int[] m_pendingDeletes = new int[16];
    /// <summary>
    /// Scratch list for one DeferredOperations pass; grown to exactly m_numPendingDeletes when a
    /// pass needs more than its 64 slots.
    /// </summary>
    private AIBehaviour[] m_destroyingList = new AIBehaviour[64];

    private bool m_stackViewDirty;
    /// <summary>
    /// Snapshot of behaviour_Stack from top to bottom, rebuilt only at the end of
    /// BehaviourStackUpdate after a pass changed the stack.
    /// </summary>
    public AIBehaviour[] m_stackView;

    private bool m_bShownBehaviourStackDebugString = false;

    /// <summary>
    /// Set by OnDestroy before Clear, so the disposition behaviour may also be removed and new
    /// additions are rejected.
    /// </summary>
    private bool m_destroying = false;
    private AI m_ai = null;

    private UserManager m_userManager;
    private AudioManager m_audioManager;
    private AIManager m_aiManager;
    private AIDirector m_aiDirector;
    private SearchOverlord m_searchOverlord;
    private LevelEdges m_aiLevelEdges;
    private ZoneManager m_zoneManager;
    private AIWaveManager m_aiWaveManager;

    /// <summary>
    /// Forwards the change to every behaviour on the stack, top to bottom, not just the current
    /// one.
    /// </summary>
    void IThreatLevelListener.AIThreatLevelChanged(AIDirector.ThreatLevel newThreatLevel, AIDirector.ThreatLevel targetThreatLevel)
    {
		LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            b.Value.ThreatLevelChanged(newThreatLevel, targetThreatLevel);
            b = b.Next;
        }
    }

    protected void Awake()
    {
        // GrabSystems runs first because registration goes through m_aiDirector.
        GrabSystems();
        m_aiDirector.AddThreatLevelListener(this);
    }

    private void GrabSystems()
    {
        m_userManager = UserManager.Instance;
        if (m_userManager == null)
        {
            Debug.LogError("Missing UserManager", this);
        }
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
        if (m_audioManager == null)
        {
            Debug.LogError("Missing AudioManager", this);
        }
        m_aiManager = (AIManager)PersistentScripts.AIManager;
        if (m_aiManager == null)
        {
            Debug.LogError("Missing AIManager", this);
        }
        m_aiDirector = (AIDirector)GameLogic.AIDirector;
        if (m_aiDirector == null)
        {
            Debug.LogError("Missing AIDirector", this);
        }
        m_searchOverlord = (SearchOverlord)GameLogic.SearchOverlord;
        if (m_searchOverlord == null)
        {
            Debug.LogError("Missing SearchOverlord", this);
        }
        m_aiLevelEdges = NavMeshLoader.AILevelEdges;
        if (m_aiLevelEdges == null)
        {
            Debug.LogError("Missing LevelEdges (AI)", this);
        }
        m_zoneManager = ZoneManager.Instance;
        if (m_zoneManager == null)
        {
            Debug.LogError("Missing ZoneManager", this);
        }
        m_aiWaveManager = (AIWaveManager)GameLogic.AIWaveManager;
        if (m_aiWaveManager == null)
        {
            Debug.LogError("Missing AIWaveManager", this);
        }
    }

    public bool PendingBehaviourChange
    {
        get { return m_numPendingAdds > 0 || m_numPendingDeletes > 0; }
    }

    BehaviourStackChangeBlockReason m_currentBlockReason = BehaviourStackChangeBlockReason.None;
    public BehaviourStackChangeBlockReason CurrentBlockReason { get { return m_currentBlockReason; } }

    private List<BehaviourStackChangeBlockReason> m_supersededBlockReasons = new List<BehaviourStackChangeBlockReason>();

    private void AIBehaviourAnimationListener(int animValue)
    {
        // The int from the animation system is cast straight to BehaviourAnimationEnum and sent to
        // every behaviour without queuing.
        BehaviourAnimationEnum animation = (BehaviourAnimationEnum)animValue;
        // Currently instant, could be made deferred but don't think it matters either way.
        LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            b.Value.AnimationTrigger(animation);
            b = b.Next;
        }
    }

    /// <summary>
    /// Normally called after an animation that had locked behaviour changes ends, to allow changes again
    /// Optionally also pass the reason if just popping the last reason is not desired,
    /// i.e. if you want to make sure that animation locked behaviours don't unlock anything
    /// else when they end
    /// </summary>
    public bool AllowBehaviourChange(BehaviourStackChangeBlockReason reason)
    {
        // With nothing blocking, any reason is accepted and true is returned.
        if (m_currentBlockReason == BehaviourStackChangeBlockReason.None)
        {
            return true;
        }
        // Releasing the active reason restores the newest superseded one, if any, and returns
        // false because changes stay blocked. Example: Block(Animating) then Block(Stunned) leaves
        // Stunned active and Animating superseded; Allow(Stunned) brings back Animating and
        // returns false.
        if (reason == m_currentBlockReason)
        {
            m_currentBlockReason = BehaviourStackChangeBlockReason.None;
            if (m_supersededBlockReasons.Count > 0)
            {
                m_currentBlockReason = m_supersededBlockReasons[m_supersededBlockReasons.Count - 1];
                m_supersededBlockReasons.RemoveAt(m_supersededBlockReasons.Count - 1);
                return false;
            }
            return true;
        }
        // A reason ranked above the active one pushes the active reason onto the superseded list
        // and unblocks, returning true.
        if (reason > m_currentBlockReason)
        {
            m_supersededBlockReasons.Add(m_currentBlockReason);
            m_currentBlockReason = BehaviourStackChangeBlockReason.None;
            return true;
        }
        // Check if ending a "background" activity (i.e. something superseded by the current block reason)
        if (m_supersededBlockReasons.Contains(reason))
        {
            // Only the first matching entry is removed, so a reason superseded twice needs two
            // calls.
            for (int r = 0; r < m_supersededBlockReasons.Count; ++r)
            {
                if (m_supersededBlockReasons[r] == reason)
                {
                    m_supersededBlockReasons.RemoveAt(r);
                    break;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true if the call actually sets the block reason (i.e. locks behavours)
    /// </summary>
    public bool BlockBehaviourChange(BehaviourStackChangeBlockReason reason)
    {
        // Only a strictly higher-ranked reason takes over; an equal or lower one is ignored and
        // false is returned. The displaced reason is saved so AllowBehaviourChange can restore it
        // later.
        if (reason > m_currentBlockReason)
        {
            if (m_currentBlockReason != BehaviourStackChangeBlockReason.None)
            {
                m_supersededBlockReasons.Add(m_currentBlockReason);
            }
            m_currentBlockReason = reason;
            return true;
        }
        return false;
    }

    public bool allowBehaviourChange
    {
        get { return m_currentBlockReason == BehaviourStackChangeBlockReason.None; }
    }
    
    private DispositionBehaviour m_dispositionBehaviour;
    public DispositionBehaviour dispositionBehaviour
    {
        get { return m_dispositionBehaviour; }
    }

    private string BehaviourStackDebugString()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Size: " + behaviour_Stack.Count);
        int i = 0;
		LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            sb.AppendFormat("Element {0}: {1}\n", i, b.Value.behaviourName);
            b = b.Next;
            i++;
        }
        return sb.ToString();
    }

    public void ContinuousBehaviourStackUpdate()
    {
        // Runs only the top behaviour with Time.deltaTime and applies no queued changes.
        AIBehaviour current = CurrentBehaviour();
        if (current != null)
        {
            current.ContinuousExecuteBehaviour(Time.deltaTime);
        }
    }

    /// <summary>
    /// 2 parts
    /// 
    /// 1) Every behaviour in the stack gets its UpdateBehaviour() call.
    /// 
    /// 2) The top element of the stack executes. If executing changes the top of the stack,
    ///    the new top element executes as well.
    /// </summary>
    public void BehaviourStackUpdate(UpdateTime updateTime)
    {
        if (behaviour_Stack.Count == 0)
        {
            // Empty behaviour stack means there's no disposition behaviour left
            Debug.LogError("BehaviourStack is empty. This shouldn't be possible anymore.", this);
        }

        m_inCriticalSection = true; // to prevent objects being destroyed and added

        // Applies anything still queued before the behaviours are walked.
        DeferredOperations();
        
        LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            b.Value.UpdateBehaviour(updateTime);
            b = b.Next;
        }

        // Applies changes queued by the UpdateBehaviour calls before choosing which behaviour
        // executes.
        DeferredOperations();  // resolve any addition of new behaviours in a critical section

        AIBehaviour current;
        // If executing changes the top, the new top executes in the same tick; the loop stops once
        // an execution leaves the top unchanged or the stack is empty.
        do
        {
            current = CurrentBehaviour();
            if (current != null)
            {
                current.ExecuteBehaviour(updateTime); // only the top element executes
                DeferredOperations();
            }
        } while (current != null && CurrentBehaviour() != current);

        if (m_stackViewDirty)
        {
            m_stackView = behaviour_Stack.ToArray();
            m_stackViewDirty = false;
            if (behaviour_Stack.Count > BEHAVIOUR_STACK_OVERSIZE_ERROR)
            {
                Debug.LogError("BehaviourStack.Update - behaviour_Stack.Count (" + behaviour_Stack.Count + ") has grown larger than " + BEHAVIOUR_STACK_OVERSIZE_ERROR, gameObject);
                // The full contents dump is written once per component; the size error repeats on
                // every rebuild while the stack stays oversized.
                if (!m_bShownBehaviourStackDebugString)
                {
                    Debug.LogError("BehaviourStack.Update - Stack contents:\n" + BehaviourStackDebugString(), gameObject);
                    m_bShownBehaviourStackDebugString = true;
                }
            }
        }

        m_inCriticalSection = false;
    }

    public int AddToStackWithoutPreservation(AIBehaviour behaviour)
    {
        // Returns id on success or -1 on failure.

        if (!allowBehaviourChange || m_destroying)
        {
            //Cannot currently change stack, destroy item and reject change
            CheckResetDecisionPriorities(behaviour.UniqueId);
            UnityEngine.Object.Destroy(behaviour);
            return -1;
        }

        // The AI reference is fetched lazily and cached on first use.
        if (m_ai == null)
        {
            m_ai = MovingEntity.GetAI(gameObject, false);
        }

        // The AI, this stack and the shared systems are set before CanBeAddedToStack and Start
        // run, so both see them.
        behaviour.AIObj = m_ai;
        behaviour.StackParent = this;
        behaviour.SetSystems(m_userManager, m_audioManager, m_aiManager, m_aiDirector, m_searchOverlord, m_aiLevelEdges, m_zoneManager, m_aiWaveManager);

        if (!behaviour.CanBeAddedToStack())
        {
            CheckResetDecisionPriorities(behaviour.UniqueId);
            UnityEngine.Object.Destroy(behaviour);
            return -1;
        }

        behaviour.Start();
        
        // Doubles capacity, e.g. 16 queued adds grow the array to 32.
        if (m_numPendingAdds == m_pendingAdds.Length)
        {
            Debug.LogWarning("Needing to grow the pending adds list");
            Array.Resize(ref m_pendingAdds, m_numPendingAdds * 2);
        }
        m_pendingAdds[m_numPendingAdds++] = behaviour;
        // Outside a critical section the add is applied at once; during an update it waits for the
        // next DeferredOperations call.
        if (!m_inCriticalSection)
        {
            DeferredOperations();
        }
        // The disposition reference is set after any immediate DeferredOperations pass, so
        // callbacks in that pass still see the earlier value.
        if (behaviour is DispositionBehaviour)
        {
            if (m_dispositionBehaviour != null)
            {
                Debug.LogError("Adding a DispositionBehaviour to a behaviour stack that already has one.", this);
            }
            m_dispositionBehaviour = behaviour as DispositionBehaviour;
        }
        // The id is returned even if the behaviour is still only pending.
        return behaviour.UniqueId;
    }

    public int AddToStackWithPreservation(AIBehaviour currentBehaviour, AIBehaviour newBehaviour)
    {
        // The replacement delegate runs before the add, so it runs even if the new behaviour is
        // then rejected.
        if (currentBehaviour.m_replacedBehaviourDelegate != null)
        {
            currentBehaviour.m_replacedBehaviourDelegate(currentBehaviour, newBehaviour);
        }

        return AddToStackWithoutPreservation(newBehaviour);
    }

    public int StackSize()
    {
        return behaviour_Stack.Count();
    }

    void OnDestroy()
    {
        m_aiDirector.RemoveThreatLevelListener(this);
        // Set before Clear so the sweep also kills the disposition behaviour and
        // DeferredOperations allows removing the last one.
        m_destroying = true;
        Clear();
    }

    public void Clear()
    {
        //Clear behaviour stack. 

        m_inCriticalSection = true;

        // Pending adds have already had Start called but never reached the stack, so they are
        // destroyed directly.
        for (int i = 0; i < m_numPendingAdds; ++i)
        {
            UnityEngine.Object.Destroy(m_pendingAdds[i]);
        }
        m_numPendingAdds = 0;

        // The critical section makes Kill and Add calls made during the sweep only queue; the loop
        // re-checks the count after each DeferredOperations pass, so it ends with at most the
        // disposition behaviour left, or an empty stack while destroying.
        while (behaviour_Stack.Count > 1)
        {
            dispositionBehaviour.SetDisposition(DispositionOptions.Disposition.None);
            LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
            while (b != null)
            {
                var value = b.Value;
                if (value != dispositionBehaviour || m_destroying)
                {
                    value.KillSelf();
                }
                b = b.Next;
            }
            DeferredOperations();
        }
        m_inCriticalSection = false;
    }

    public void ResetBehaviourStackToDisposition()
    {
        // Kills every behaviour above the disposition behaviour.
        m_inCriticalSection = true;

        // Same sweep as Clear, but restores the original disposition instead of setting None and
        // keeps pending adds. The critical section also keeps Kill from changing the list during
        // the foreach, which would invalidate its enumerator.
        while (behaviour_Stack.Count > 1)
        {
            dispositionBehaviour.RestoreOriginalDisposition();
            foreach (var behaviour in behaviour_Stack)
            {
                if (behaviour != dispositionBehaviour || m_destroying)
                {
                    behaviour.KillSelf();
                }
            }
            DeferredOperations();
        }
        m_inCriticalSection = false;
        AllowBehaviourChange(BehaviourStackChangeBlockReason.None);
    }

    private void CheckResetDecisionPriorities(int killedBehaviourID)
    {
        // If the killed behaviour is the one the decision manager last decided on (or is adding),
        // reset that priority so behaviours with the same priority can be added again.

        if (m_ai != null && m_ai.DecisionManager != null)
        {
            // Only one priority is reset: the last-decided match wins over the adding match.
            if (m_ai.DecisionManager.m_lastDecidedID == killedBehaviourID)
            {
                m_ai.DecisionManager.m_lastPrioritylevel = -1;
            }
            else if (m_ai.DecisionManager.m_addingDecidedID == killedBehaviourID)
            {
                m_ai.DecisionManager.m_addingPrioritylevel = -1;
            }
        }
    }



    public bool Kill(int id)
    {
        if (m_ai == null)
        {
            m_ai = MovingEntity.GetAI(gameObject, false);
        }

        // Priorities are reset even when the kill is then refused.
        CheckResetDecisionPriorities(id);

        // While blocked, only the current top is protected; any lower behaviour can still be
        // killed.
        if (!allowBehaviourChange) 
        {
            var current = CurrentBehaviour();
            if (current != null && current.UniqueId == id)
            {
                return false;
            }
        }

        // Duplicate ids are ignored. An id that is not on the stack is still queued and returns
        // true; DeferredOperations then drops it.
        if (Array.FindIndex(m_pendingDeletes, 0, m_numPendingDeletes, x => x == id) == -1)        {
            if (m_numPendingDeletes == m_pendingDeletes.Length)
            {
                Debug.LogWarning("Needing to grow the pending deletes list");
                Array.Resize(ref m_pendingDeletes, m_numPendingDeletes * 2);
            }
            m_pendingDeletes[m_numPendingDeletes++] = id;
        }

        if (!m_inCriticalSection)
        {
            DeferredOperations();
        }

        return true;
    }

    public AIBehaviour CurrentBehaviour()
    {
        // Returns null for an empty stack.
        return behaviour_Stack.First != null ? behaviour_Stack.First.Value : null;
    }

    public T GetBehaviourOfType<T>() where T : AIBehaviour
    {
        LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            AIBehaviour behaviour = b.Value;
            // Exact type match, so subclasses of T are not found; the topmost match is returned.
            if (behaviour != null && behaviour.GetType() == typeof(T))
            {
                return behaviour as T;
            }
            b = b.Next;
        }
        return null;
    }
    
    public bool BehaviourInStack(int id)
    {
        // Linear scan over the whole stack on every call.
        return behaviour_Stack.Where(b => b.UniqueId == id).Count() > 0;
    }
    
    public bool CurrentBehaviourIsType<T>() where T : AIBehaviour
    {
        AIBehaviour behaviour = CurrentBehaviour();
        return behaviour != null && behaviour.GetType() == typeof(T);
    }

    public bool CurrentBehaviourIsType(AIBehaviour.Type type)
    {
        AIBehaviour behaviour = CurrentBehaviour();
        return behaviour != null && behaviour.behaviourType == type;
    }

    public bool BehaviourTypeInStack<T>() where T : AIBehaviour
    {
        LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            if (b.Value.GetType() == typeof(T))
            {
                return true;
            }
            b = b.Next;
        }
        return false;
    }

    public bool InvestigateInStackWithGreaterThreatLevel(float threatLevel)
    {
        LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            AIBehaviour behaviour = b.Value;
            // Strictly greater threat level; compare
            // InvestigateInStackWithGreaterEqualThreatLevelAndNot, which accepts equal levels and
            // skips one instance.
            if (behaviour.GetType() == typeof(Investigate) && ((behaviour as Investigate).ThreatLevel > threatLevel))
            {
                return true;
            }
            b = b.Next;
        }
        return false;
    }
    
    public bool InvestigateInStackWithGreaterEqualThreatLevelAndNot(float threatLevel, AIBehaviour not)
    {
        LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            AIBehaviour behaviour = b.Value;
            if (behaviour.GetType() == typeof(Investigate) && (behaviour != not) && ((behaviour as Investigate).ThreatLevel >= threatLevel))
            {
                return true;
            }
            b = b.Next;
        }
        return false;
    }

    // Is a current Distracted behaviour closer than the distraction passed in?
    public bool DistractedInStackCloseTo(Vector3 pos, float sqTol = 0.1f)
    {
        LinkedListNode<AIBehaviour> b = behaviour_Stack.First;
        while (b != null)
        {
            AIBehaviour behaviour = b.Value;
            if (behaviour.GetType() == typeof(Distracted))
            {
                // Compares squared distance, so the default 0.1 means positions closer than about
                // 0.316 units.
                if (((behaviour as Distracted).DistractionPosition - pos).sqrMagnitude < sqTol)
                {
                    return true;
                }
            }
            b = b.Next;
        }
        return false;
    }

    // Applies pending adds and deletes to the stack, notifies behaviours that leave or reach
    // the top of the stack, and repeats until nothing more changes.
    private void DeferredOperations()
    {
        bool processingRequired = false;

        // The top before this pass decides whether LeavingTopOfStack and TopOfStack fire.
        AIBehaviour previousBehaviour = CurrentBehaviour();

        m_stackViewDirty |= (m_numPendingAdds > 0 || m_numPendingDeletes > 0);

        for (int i = 0; i < m_numPendingAdds; ++i)
        {
            // Adds are pushed in queue order, so the last one queued ends on top; each gets
            // UpdateBehaviour(null) as it lands.
            behaviour_Stack.AddFirst(m_pendingAdds[i]);
            m_pendingAdds[i].UpdateBehaviour(null); 
            processingRequired = true;
        }
        m_numPendingAdds = 0;

        if (m_numPendingDeletes > m_destroyingList.Length)
        {
            Debug.LogWarning("Needing to grow the destroying list");
            Array.Resize(ref m_destroyingList, m_numPendingDeletes);
        }
        int behavioursDestroyed = 0;

        for (int i = 0; i < m_numPendingDeletes; ++i)
        {
            // Adds are applied first, so a behaviour added and killed in the same batch is found
            // and removed here.
            foreach (AIBehaviour behaviour in behaviour_Stack)
            {
                if (behaviour.UniqueId == m_pendingDeletes[i])
                {
                    // Refuses to remove the only remaining behaviour unless the component is being
                    // destroyed.
                    if (behaviour_Stack.Count == 1 && !m_destroying)
                    {
                        // Don't allow the AI to end up without a disposition behaviour
                        Debug.LogError("Trying to remove last behaviour from stack. This will leave AI with no active disposition behaviour.", this);
                    }
                    else
                    {
                        m_destroyingList[behavioursDestroyed++] = behaviour;
                    }
                    break;
                }
            }
        }
        m_numPendingDeletes = 0;

        // Removal happens before any callbacks, so LeavingTopOfStack and Destroying see the stack
        // already updated.
        for (int i = 0; i < behavioursDestroyed; ++i)
        {
            behaviour_Stack.Remove(m_destroyingList[i]);
        }

        AIBehaviour newCurrentBehaviour = CurrentBehaviour();

        if (newCurrentBehaviour != previousBehaviour && previousBehaviour != null)
        {
            previousBehaviour.LeavingTopOfStack();
            processingRequired = true;
        }

        for (int i = 0; i < behavioursDestroyed; ++i)
        {
            m_destroyingList[i].Destroying();
            Destroy(m_destroyingList[i]);
            processingRequired = true;
        }

        if (newCurrentBehaviour != previousBehaviour && newCurrentBehaviour != null)
        {
            newCurrentBehaviour.TopOfStack();
            processingRequired = true;
        }

        // Any change causes another pass, so behaviours queued by these callbacks are applied too.
        // Example: top A with B pending adds B on top, calls A.LeavingTopOfStack and B.TopOfStack,
        // and the next pass finds nothing to do and stops.
        if (processingRequired)
        {
            DeferredOperations();
        }
    }

    /// <summary>
    /// Ranked by numeric value: a higher reason overrides a lower one in BlockBehaviourChange and
    /// AllowBehaviourChange.
    /// </summary>
    public enum BehaviourStackChangeBlockReason
    {
        None = 0,
        Scared = 1,
        Animating = 2,
        Stunned = 3,
        Neuralised = 4,
        Takendown = 5,
        Dead = 6,
    }
}
