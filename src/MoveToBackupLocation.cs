/*
 * Walks a suspicious AI toward the AI director's current backup request location. The move ends
 * once the AI enters the zone around that spot, gets within 2 units of it, or goes without a path
 * for too long. InitCheckReturnValue must succeed before the behaviour runs.
 */
using UnityEngine;
using static AI;
using TheSearchBlackboard;
using TheSearchNodeVariables;

public class MoveToBackupLocation : AIBehaviour
{
    private SimpleNode m_targetSimpleNode;
    /// <summary>
    /// The zone containing the target, or else the closest zone. It stays -1 if neither is found,
    /// leaving only the distance and no-path checks to end the move.
    /// </summary>
    private int m_targetSearchZone = -1;

    const float kNoPathKillTime = 1.5f;

    float m_noPathTime;

    public MoveToBackupLocation() : base(Type.MoveToBackupLocation)
    { }

    public override eBehaviourIndicator BehaviourIndicator
    {
        get
        {
            return eBehaviourIndicator.Search;
        }
    }

    public override AIManager.MovementSpeed GetMovementSpeed()
    {
        return AIManager.MovementSpeed.InvestigatingSpeed;
    }
    
    public override StateOfMind GetStateOfMind()
    {
        return StateOfMind.Suspicious;
    }

    public bool InitCheckReturnValue()
    {
        AIDirector aiDirector = (AIDirector)GameLogic.AIDirector;
        
        m_targetSimpleNode = new SimpleNode();
        if (m_targetSimpleNode.SetTargetPositionCheckReturnValue(aiDirector.CurrentBackupRequestLocation, true))
        {
            ZoneManager zoneManager = ZoneManager.Instance;
            m_targetSearchZone = zoneManager.GetZoneForPosition(m_targetSimpleNode.GetTargetPosition());
            if (m_targetSearchZone == -1)
            {
                m_targetSearchZone = zoneManager.GetClosestZone(m_targetSimpleNode.GetTargetPosition(), 2.0f, 10.0f);
            }

            PopulateTargetNodeList(m_targetSimpleNode, false, -1);
            return true;
        }

        return false;
    }

    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        if (AIObj.RichAIComponent.targetHasPath)
        {
            m_noPathTime = 0.0f;
        }
        else
        {
            // Time without a path accumulates and resets whenever a path exists, so the 1.5
            // seconds must be continuous.
            m_noPathTime += updateTime.deltaTime;
            if (m_noPathTime > kNoPathKillTime)
            {
                KillSelf();
            }
        }

        // Entering the target zone counts as arrival, even while the spot itself is still further
        // away.
        if (AIObj.lastZone != -1 && AIObj.lastZone == m_targetSearchZone)
        {
            KillSelf();
        }
        else if (IsAlmostAtStoppingDistance(targetPos, 2.0f))
        {
            KillSelf();
        }

        base.ExecuteBehaviour(updateTime);
    }
}
