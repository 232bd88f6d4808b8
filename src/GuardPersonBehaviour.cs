/*
 * Sends an AI to protect a fleeing AI. It first paths to the guarded AI's position, and each
 * update re-targets that position. While farther than 9 units (squared distance 81), it follows
 * the guarded AI's pathfinding target with its gun lowered. Once within range, it moves to its
 * assigned guard position with its gun raised forwards. The guard position is refreshed from
 * Flee.GetGuardPoint whenever the guarded AI's Flee switches escape point. The behaviour ends,
 * falling back to a long map search, when the guarded AI dies.
 */
using UnityEngine;

public class GuardPersonBehaviour : AIBehaviour
{
	private const float kSqrDistToTargetBeforePickingPos = 81f;

	private SimplePathNode m_targetSimplePathNode;

	private GameObject m_guardPosition;

	private AI m_guardedAI;

	private EscapePoint m_guardedAIEscapePoint;

	private bool m_raiseGun;

	public GuardPersonBehaviour()
		: base(Type.GuardPersonBehaviour)
	{
	}

	public bool InitGuardPersonCheckReturnValue(AI guardedAI, GameObject guardPosition)
	{
		m_guardedAI = guardedAI;
		m_guardPosition = guardPosition;
		// The escape point is recorded now so that UpdateTargetPosition can detect a later switch
		// by Flee.
		Flee flee = guardedAI.BehaviourStack.CurrentBehaviour() as Flee;
		if (flee != null)
		{
			m_guardedAIEscapePoint = flee.EscapePoint;
		}
		m_targetSimplePathNode = new SimplePathNode();
		if (m_targetSimplePathNode.Init(m_guardedAI.transform.position, m_guardedAI.transform.rotation, true, null))
		{
			// The initial target is the guarded AI's position; the assigned guard position is used
			// only once in range.
			PopulateTargetNodeList(m_targetSimplePathNode, true, -1);
			return true;
		}
		Debug.LogError("Couldn't init guard position.");
		return false;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.RunningSpeed;
	}

	public override StateOfMind GetStateOfMind()
	{
		return StateOfMind.Suspicious;
	}

	public override bool ShouldRotateToTargetNode()
	{
		return IsAtStoppingDistance(AIObj.transform.position, ((INode)m_targetSimplePathNode).GetTargetPosition(), 0.5f);
	}

	public override RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
	{
		if (m_raiseGun)
		{
			return RaiseGunType.Forwards;
		}
		return base.RaiseGun(ref targetMovingEntity, ref aimPos);
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		AIObj.currentNode = targetNode;
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if (m_guardedAI.GetHealthComponent().Dead())
		{
			// The search disposition is set before ending, so the guard is not left without
			// orders.
			StackParent.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearch(DispositionOptions.Disposition.SearchMap, LocalSearch.Duration.Long, null);
			KillSelf();
		}
		else
		{
			UpdateTargetPosition();
			base.ExecuteBehaviour(updateTime);
		}
	}

	private void UpdateTargetPosition()
	{
		if (AIObj != null && m_guardedAI != null)
		{
			Flee flee = m_guardedAI.BehaviourStack.CurrentBehaviour() as Flee;
			if (flee != null && flee.EscapePoint != m_guardedAIEscapePoint)
			{
				m_guardedAIEscapePoint = flee.EscapePoint;
				// GetGuardPoint returns null for an unmapped guard; the null check below then
				// leaves the current target node unchanged.
				m_guardPosition = flee.GetGuardPoint(AIObj);
			}
			float sqrMagnitude = (AIObj.transform.position - m_guardedAI.transform.position).sqrMagnitude;
			// For example, at 8 units the squared distance is 64, which is 81 or less, so the
			// guard heads for its position; at 10 units (100) it keeps following.
			if (sqrMagnitude <= kSqrDistToTargetBeforePickingPos)
			{
				if (m_targetSimplePathNode != null && m_guardPosition != null)
				{
					m_targetSimplePathNode.Init(m_guardPosition.transform.position, m_guardPosition.transform.rotation, true, null);
				}
				m_raiseGun = true;
			}
			else
			{
				if (m_targetSimplePathNode != null && m_guardedAI.RichAIComponent != null)
				{
					m_targetSimplePathNode.Init(m_guardedAI.RichAIComponent.TargetPoint, AIObj.transform.rotation, true, null);
				}
				m_raiseGun = false;
			}
		}
	}
}
