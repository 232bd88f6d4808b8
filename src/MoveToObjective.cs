/*
 * Walks an AI to a position, or to a transform's position and rotation, then optionally hands over
 * to a local search or a distracted behaviour before removing itself. One InitCheckReturnValue
 * overload must succeed first: it builds the target node and queues it through the shared Init.
 * The transform variant also makes the AI take the target's rotation near the end.
 */
using UnityEngine;
using static AI;
using TheSearchNodeVariables;

public class MoveToObjective : AIBehaviour
{
    public enum EndBehaviour
    {
        Nothing,
        LocalSearch,
        Distracted
    }

    /// <summary>
    /// Within this remaining path distance, a TriggerActionAnimation taking over counts as reaching
    /// the objective.
    /// </summary>
    const float m_assumeTargetTriggerDistance = 2.0f;
    
    EndBehaviour m_reachedTargetEndBehaviour;
    float m_distractedAtEndTime;
    /// <summary>
    /// When null, GetStateOfMind reports the AI's own state of mind.
    /// </summary>
    StateOfMind? m_overrideStateOfMind;
    /// <summary>
    /// Used as the stopping distance; SetKillDistance changes it.
    /// </summary>
    float m_killDistance = 1.5f;

    INode m_targetNode;

    bool m_shouldRotateToTargetNode;

    public MoveToObjective() : base(Type.MoveToObjective)
    { }

    public bool InitCheckReturnValue(Vector3 position, EndBehaviour reachedTargetEndBehaviour = EndBehaviour.Nothing, float distractedAtEndTime = 0.0f, StateOfMind? overrideStateOfMind = null)
    {
        SimpleNode simpleNode = new SimpleNode();
        // The node is stored before the position check, so on failure it is kept but never queued.
        m_targetNode = simpleNode;
        if (simpleNode.SetTargetPositionCheckReturnValue(position, true))
        {
            Init(reachedTargetEndBehaviour, distractedAtEndTime, overrideStateOfMind);
            m_shouldRotateToTargetNode = false;
            return true;
        }

        return false;
    }

    public bool InitCheckReturnValue(Transform targetTransform, EndBehaviour reachedTargetEndBehaviour = EndBehaviour.Nothing, float distractedAtEndTime = 0.0f, StateOfMind? overrideStateOfMind = null)
    {
        SimplePathNode simplePathNode = new SimplePathNode();
        m_targetNode = simplePathNode;
        if (simplePathNode.Init(targetTransform.position, targetTransform.rotation, true, null))
        {
            Init(reachedTargetEndBehaviour, distractedAtEndTime, overrideStateOfMind);
            m_shouldRotateToTargetNode = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shared by both overloads once the target node is valid. It queues that node as the only
    /// target and records what to do on arrival.
    /// </summary>
    private void Init(EndBehaviour reachedTargetEndBehaviour = EndBehaviour.Nothing, float distractedAtEndTime = 0.0f, StateOfMind? overrideStateOfMind = null)
    {       
        PopulateTargetNodeList(m_targetNode, true, -1);
        
        m_reachedTargetEndBehaviour = reachedTargetEndBehaviour;
        m_distractedAtEndTime = distractedAtEndTime;
        m_overrideStateOfMind = overrideStateOfMind;
    }

    public void SetKillDistance(float dist)
    {
        m_killDistance = dist;
    }

    public override void TopOfStack()
    {
        base.TopOfStack();

        if (m_shouldRotateToTargetNode)
        {
            // For the transform variant, the target node becomes the AI's current node each time
            // this behaviour comes on top.
            AIObj.currentNode = targetNode;
        }
    }

    public override void LeavingTopOfStack()
    {
        base.LeavingTopOfStack();

        // If another behaviour takes over farther from the target, the move stays in the stack
        // beneath it.
        if (StackParent.CurrentBehaviourIsType<TriggerActionAnimation>() && m_RichAIComponent.ApproximatePathDistanceRemaining < m_assumeTargetTriggerDistance)
        {
            KillSelf();
        }
    }

    public override AIManager.MovementSpeed GetMovementSpeed()
    {
        return AIManager.MovementSpeed.WalkingSpeed;
    }

    public override StateOfMind GetStateOfMind()
    {
        return m_overrideStateOfMind.HasValue ? m_overrideStateOfMind.Value : AIObj.stateOfMind;
    }

    protected override float StoppingDistance()
    {
        return m_killDistance;
    }

    public override bool ShouldRotateToTargetNode()
    {
        // Rotation starts only within 0.5 of the target, and only for the transform variant.
        return m_shouldRotateToTargetNode && IsAlmostAtStoppingDistance(targetNode.GetTargetPosition(), 0.5f);
    }

    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        // With a zero margin, arrival is judged by the stopping distance alone, which is
        // m_killDistance.
        if (IsAlmostAtStoppingDistance(targetPos, 0.0f))
        {
            switch (m_reachedTargetEndBehaviour)
            {
                case EndBehaviour.Nothing:
                    break;
                case EndBehaviour.LocalSearch:
                    LocalSearch localSearchBehaviour = ScriptableObject.CreateInstance<LocalSearch>();
                    // Searches rooms from the AI's pose on arrival, with no room limit, for the
                    // Normal 10 seconds and not as team leader. If no route exists, the unused
                    // search is destroyed.
                    if (localSearchBehaviour.InitCheckReturnValue(new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(AIObj), int.MaxValue), LocalSearch.DurationTime(LocalSearch.Duration.Normal), false))
                    {
                        StackParent.AddToStackWithPreservation(this, localSearchBehaviour);
                    }
                    else
                    {
                        Destroy(localSearchBehaviour);
                    }
                    break;
                case EndBehaviour.Distracted:
                    // Skipped when a Distracted behaviour is already in the stack. Otherwise the
                    // AI is distracted at the reached position for m_distractedAtEndTime seconds.
                    if (!StackParent.BehaviourTypeInStack<Distracted>())
                    {
                        Distracted distracted = ScriptableObject.CreateInstance<Distracted>();
                        if (distracted.SetDistractionPositionCheckReturnValue(targetPos))
                        {
                            distracted.SetDistractionTime(m_distractedAtEndTime);
                            StackParent.AddToStackWithPreservation(this, distracted);
                        }
                        else
                        {
                            Destroy(distracted);
                        }
                    }
                    break;
            }

            // The move ends in every case once any follow-up behaviour has been pushed.
            KillSelf();
        }

        base.ExecuteBehaviour(updateTime);
    }
}
