/*
 * Keeps an AI next to another AI it escorts, found through the escorting AI's TryGetEscortTarget
 * and looked up again while missing. Every escort on top of its stack sits in a shared static set,
 * which UpdateTargetPosition uses to give each escort of the same target its own slot on the
 * target's rear side. The escort copies the target's speed and calmness, offers a
 * GuardPersonBehaviour when the target flees after calling guards, and ends itself when the target
 * dies or every spawned target is dead.
 */
using System.Collections.Generic;
using UnityEngine;

public class EscortBehaviour : AIBehaviour
{
    /// <summary>
    /// Squared distance of 100, i.e. 10 units; farther than that from its slot the escort runs.
    /// </summary>
    private const float kSqrDistToTargetBeforeRunning = 100.0f;
    private const float kUpdateTargetPositionTime = 0.5f;

    public EscortBehaviour() : base(Type.EscortBehaviour)
    {
    }

    /// <summary>
    /// Filled in TopOfStack and emptied in LeavingTopOfStack, so only escorts currently on top are
    /// counted when slots are shared.
    /// </summary>
    private static HashSet<EscortBehaviour> m_allTopOfStack = new HashSet<EscortBehaviour>();

    private SimpleNode m_targetSimpleNode;
    private AI m_escortTarget;
    /// <summary>
    /// Starts at float.MaxValue so the first eligible execution computes the slot at once.
    /// </summary>
    private float m_timeSinceUpdateTargetPosition = float.MaxValue;

    public AI EscortTarget
    {
        get
        {
            return m_escortTarget;
        }
    }

    public bool InitEscortTargetsAvailable(AI escortingAI)
    {
        // Returns false only when the lookup reports every spawned target dead; with no target yet
        // but some possibly still to spawn it returns true and ExecuteBehaviour keeps looking.
        if (m_escortTarget == null)
        {
            bool allSpawnedEscortTargetsDead = false;
            TryGetEscortTarget(escortingAI, ref allSpawnedEscortTargetsDead);
            if (allSpawnedEscortTargetsDead)
            {
                return false;
            }
        }
        return true;
    }

    public override void TopOfStack()
    {
        base.TopOfStack();

        m_allTopOfStack.Add(this);
    }

    public override AIManager.MovementSpeed GetMovementSpeed()
    {
        if (m_escortTarget != null)
        {
            // if we haven't reached our escortee, run to him
            if ((((INode)m_targetSimpleNode).GetTargetPosition() - AIObj.transform.position).sqrMagnitude > kSqrDistToTargetBeforeRunning)
            {
                return AIManager.MovementSpeed.RunningSpeed;
            }

            AIBehaviour currentBehaviour = m_escortTarget.BehaviourStack.CurrentBehaviour();
            if (currentBehaviour != null)
            {
                return currentBehaviour.GetMovementSpeed();
            }
        }
        // target destroyed, or originator exists but current behaviour is null
        return AIManager.MovementSpeed.WalkingSpeed;
    }

    public override void LeavingTopOfStack()
    {
        m_allTopOfStack.Remove(this);
        base.LeavingTopOfStack();
    }

    public override AIBehaviour.StateOfMind GetStateOfMind()
    {
        if (m_escortTarget != null)
        {
            AIBehaviour currentBehaviour = m_escortTarget.BehaviourStack.CurrentBehaviour();
            // Any state of mind other than Calm in the target's current behaviour makes the escort
            // Suspicious.
            if (currentBehaviour != null && currentBehaviour.GetStateOfMind() != StateOfMind.Calm)
            {
                return StateOfMind.Suspicious;
            }
        }
        return StateOfMind.Calm;
    }

    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        bool allSpawnedEscortTargetsDead = false;
        if (m_escortTarget == null)
        {
            // someone may have spawned
            TryGetEscortTarget(AIObj, ref allSpawnedEscortTargetsDead);
        }

        if (m_escortTarget != null)
        {
            if (m_escortTarget.GetHealthComponent().Alive())
            {
                // A fleeing target is not followed; if the flee called guards and has a guard
                // point for this AI, a GuardPersonBehaviour is offered unless that decision
                // already has an action requested.
                if (m_escortTarget.BehaviourStack.CurrentBehaviourIsType<Flee>())
                {
                    Flee fleeBehaviour = m_escortTarget.BehaviourStack.CurrentBehaviour() as Flee;
                    if (fleeBehaviour.CalledGuards)
                    {
                        GameObject guardPoint = fleeBehaviour.GetGuardPoint(AIObj);
                        if (guardPoint != null)
                        {
                            GuardPersonRequested guardPersonRequest = AIObj.DecisionManager.GetDecisionOfType<GuardPersonRequested>();
                            if (guardPersonRequest != null && !guardPersonRequest.ActionRequested)
                            {
                                GuardPersonBehaviour guardPerson = CreateInstance<GuardPersonBehaviour>();
                                if (guardPerson.InitGuardPersonCheckReturnValue(m_escortTarget, guardPoint))
                                {
                                    guardPersonRequest.SetBehaviour(guardPerson);
                                }
                                else
                                {
                                    Destroy(guardPerson);
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_timeSinceUpdateTargetPosition += updateTime.deltaTime;
                    // The slot is recomputed once the timer reaches kUpdateTargetPositionTime.
                    if (m_timeSinceUpdateTargetPosition >= kUpdateTargetPositionTime)
                    {
                        UpdateTargetPosition();
                    }
                }
            }
            else
            {
                // Escort target is dead
                AIObj.BehaviourStack.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearch(DispositionOptions.Disposition.SearchMap, LocalSearch.Duration.Long);
                // A dead target first sends this AI into a map search or local search, then the
                // escort ends.
                KillSelf();
            }
        }
        else if (allSpawnedEscortTargetsDead)
        {
            // nothing left to escort
            KillSelf();
        }

        base.ExecuteBehaviour(updateTime);
    }

    private void TryGetEscortTarget(AI escortingAI, ref bool allSpawnedEscortTargetsDead)
    {
        // Cleared first so a failed lookup leaves no stale target; on success the node aims at the
        // target's path target point and the timer is set to the threshold so the next execution
        // recomputes the slot.
        m_escortTarget = null;
        m_escortTarget = escortingAI.TryGetEscortTarget(ref allSpawnedEscortTargetsDead);
        if (m_escortTarget != null)
        {
            m_targetSimpleNode = new SimpleNode();
            if (m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_escortTarget.RichAIComponent.TargetPoint, true))
            {
                PopulateTargetNodeList(m_targetSimpleNode, false);
                m_timeSinceUpdateTargetPosition = kUpdateTargetPositionTime;
            }
        }
    }

    private void UpdateTargetPosition()
    {
        // index counts escorts of the same target met before this one in set order; total counts
        // those plus this one.
        int index = 0;
        int total = 0;
        bool foundThis = false;
        foreach (EscortBehaviour b in m_allTopOfStack)
        {
            if (b == this)
            {
                ++total;
                foundThis = true;
                continue;
            }

            if (b.m_escortTarget == m_escortTarget)
            {
                ++total;
                if (!foundThis)
                {
                    ++index;
                }
            }
        }
        // Spreads escorts over 120 degrees starting 120 degrees from the target's facing. Example:
        // three escorts get index 0, 1, 2, giving 120, 160 and 200 degrees; a lone escort gets
        // 120. The slot lies 2.5 units from the target.
        float changeAngle = 120.0f / total * index + 120.0f;    // the starting position + rotation around the AI
        Vector3 startDifferenceVector = Quaternion.AngleAxis(changeAngle, Vector3.up) * m_escortTarget.transform.forward.normalized;
        m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_escortTarget.transform.position + startDifferenceVector * 2.5f, true);
    }
}
