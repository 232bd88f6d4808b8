/*
 * Sends an AI to investigate a position, either a fixed point or a Distraction whose position and
 * rotation are re-read on every execution. Setup goes through
 * SetDistractionPositionCheckReturnValue, which builds the target node; each execution repaths if
 * the target moved or turned, plays the give-up animation once almost there, and after the
 * distraction time and the animation have finished pushes a preserved LocalSearch and kills
 * itself. While on top of the stack the AI is registered with the distraction, and leaving the top
 * both unregisters it and kills the behaviour, so it is not resumed.
 */
using UnityEngine;

public class Distracted : AIBehaviour
{
    public Distracted() : base(Type.Distracted)
    {
    }

    private GameObject m_distractionTargetObj
    {
        get
        {
            // Null both when there is no distraction and when the distraction has no target
            // object.
            return m_targetDistraction != null ? m_targetDistraction.m_distractionTargetObject : null;
        }
    }

    public Vector3 DistractionPosition
    {
        get
        {
            // The last target position applied to the path, not the live distraction position.
            return m_currentTargetPosition;
        }
    }

    public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
    {
        get { return AIBehaviour.eBehaviourIndicator.Suspicious; }
    }

    public override AI.VisionConeType GetVisionConeType()
    {
        return AI.VisionConeType.Preoccupied;
    }

    public bool SetDistractionPositionCheckReturnValue(Vector3 initialPosition, Distraction distraction = null)
    {
        // Must run before the behaviour executes, as it creates the path node; the first path
        // waits for a result before moving. Returns false when the node cannot be initialised at
        // the computed pose.
        m_initialTargetPosition = initialPosition;
        m_targetDistraction = distraction;
        m_targetSimplePathNode = new SimplePathNode();
        Vector3 position;
        Quaternion rotation;
        UpdateDistractionPosition(out position, out rotation);

        return SetTargetPosition(position, rotation, true);
    }

    private bool SetTargetPosition(Vector3 position, Quaternion rotation, bool shouldWaitForPathResultBeforeMoving)
    {
        m_currentTargetPosition = position;
        m_currentTargetRotation = rotation;

        // The node list and currentNode change only when Init succeeds; AIObj may be null here,
        // and TopOfStack assigns currentNode again in any case.
        if (m_targetSimplePathNode.Init(position, rotation, true))
        {
            PopulateTargetNodeList(m_targetSimplePathNode, shouldWaitForPathResultBeforeMoving);
            if (AIObj != null)
            {
                AIObj.currentNode = targetNode;
            }
            return true;
        }
        return false;
    }

    public void SetDistractionTime(float time)
    {
        // Compared with m_waitedTime before the search is pushed; if never set it stays 0, so only
        // the end of the animation is awaited.
        m_distractionTime = time;
    }

    public override void Start()
    {
        // Resets the wait so each start counts from zero.
        m_waitedTime = 0;
        base.Start();
    }

    public override AIBehaviour.StateOfMind GetStateOfMind()
    {
        return StateOfMind.Suspicious;
    }

    public override bool AllowedToCheckAlcoves()
    {
        return false;
    }
    public override AIManager.MovementSpeed GetMovementSpeed()
    {
        return AIManager.MovementSpeed.InvestigatingSpeed;
    }

    protected override float StoppingDistance()
    {
        // Without an object to face the AI stops 1.5 units short; otherwise the base distance
        // applies.
        if (m_distractionTargetObj == null)
        {
            return 1.5f;
        }
        return base.StoppingDistance();
    }

    protected override VOManager.VO GetBehaviourStartedVO()
    {
        return VOManager.VO.Distracted;
    }

    public override bool ShouldRotateToTargetNode()
    {
        // Turning is wanted only with a target object, and only once IsAtStoppingDistance with 0.5
        // holds for the node's target position.
        if (m_distractionTargetObj != null)
        {
            return IsAtStoppingDistance(AIObj.transform.position, ((INode)m_targetSimplePathNode).GetTargetPosition(), 0.5f);
        }
        return false;
    }

    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        Vector3 distractionPosition;
        Quaternion distractionRotation;
        UpdateDistractionPosition(out distractionPosition, out distractionRotation);
        // Squared distance is compared with StoppingDistClose and rotation with 5 degrees, so
        // small drifts keep the current path; these repaths do not wait for a path result.
        if ((distractionPosition - m_currentTargetPosition).sqrMagnitude > StoppingDistClose || Quaternion.Angle(distractionRotation, m_currentTargetRotation) > 5.0f)
        {
            SetTargetPosition(distractionPosition, distractionRotation, false);
        }

        if (!m_WaitingForAnimationKill)
        {
            // A distraction marked as forgiving widens the reach margin from 0.0 to 1.0.
            float closeDistance = m_targetDistraction != null && m_targetDistraction.UseMoreForgivingReachedTargetDistance ? 1.0f : 0.0f;

            if (IsAlmostAtStoppingDistance(targetPos, closeDistance))
            {
                PlayGiveUpInvestigateAnimation(true);
            }
        }
        else
        {
            // Time accrues only after m_WaitingForAnimationKill is set, and leaving needs both the
            // time and the finished animation.
            m_waitedTime += updateTime.deltaTime;
            if (m_waitedTime >= m_distractionTime && m_GiveUpAnimationFinished)
            {
                // The LocalSearch is pushed with this behaviour preserved only for an AI with a
                // ClassType; KillSelf runs either way.
                if (AIObj.ClassType != null)
                {
                    LocalSearch searchBehaviour = CreateInstance<LocalSearch>();
                    if (searchBehaviour.InitCheckReturnValue(new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(AIObj)), LocalSearch.DurationTime(LocalSearch.Duration.Normal), false))
                    {
                        StackParent.AddToStackWithPreservation(this, searchBehaviour);
                    }
                    else
                    {
                        Destroy(searchBehaviour);
                    }
                }
                KillSelf();
            }            
        }

        // The head keeps looking at the current target every frame, whatever phase the behaviour
        // is in.
        AIObj.SetHeadIK(m_currentTargetPosition, MovingEntity.HeadIKPriority.Behaviour);

        base.ExecuteBehaviour(updateTime);
    }

    private void UpdateDistractionPosition(out Vector3 pos, out Quaternion rot)
    {
        if (m_targetDistraction != null)
        {
            pos = m_targetDistraction.DistractionPosition;
            // Rotation comes from the distraction object when it asks for that and exists, else
            // from the AI, else from the distraction itself.
            if (m_targetDistraction.UseDistractionObjectRotate && m_targetDistraction.m_distractionTargetObject != null)
            {
                rot = m_targetDistraction.m_distractionTargetObject.transform.rotation;
            }
            else if (AIObj != null)
            {
                rot = AIObj.transform.rotation;
            }
            else
            {
                rot = m_targetDistraction.transform.rotation;
            }
        }
        else
        {
            // Without a distraction the fixed initial position is used, with the AI's rotation or
            // identity when there is no AI.
            pos = m_initialTargetPosition;
            if (AIObj != null)
            {
                rot = AIObj.transform.rotation;
            }
            else
            {
                rot = Quaternion.identity;
            }
        }
    }

    public override bool ShouldHeadLookAround()
    {
        return false;
    }

    public override void TopOfStack()
    {
        base.TopOfStack();

        AIObj.currentNode = targetNode;

        if (m_targetDistraction != null)
        {
            m_targetDistraction.RegisterDistractedAI(AIObj);
        }
    }

    public override void LeavingTopOfStack()
    {
        // Unregistering here matches the registration in TopOfStack, so the distraction only
        // counts AIs currently investigating it.
        KillSelf();
        if (m_targetDistraction != null)
        {
            m_targetDistraction.UnRegisterDistractedAI(AIObj);
        }
        base.LeavingTopOfStack();
    }

    private float m_distractionTime;
    private float m_waitedTime;
    private SimplePathNode m_targetSimplePathNode;
    private Vector3 m_currentTargetPosition;
    private Quaternion m_currentTargetRotation;
    private Vector3 m_initialTargetPosition;
    private Distraction m_targetDistraction;
}
