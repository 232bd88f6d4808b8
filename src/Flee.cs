/*
 * Makes a scared AI run to the nearest enabled escape point by path length and call its guards to
 * protect it. TopOfStack starts the search, and ProcessResult receives the chosen EscapePoint and
 * builds a path node to it. On the first update that has an escape point, CallGuards assigns each
 * responsible AI one of that point's guard positions through its GuardPersonRequested decision.
 * The guard-to-index map is later read back by GuardPersonBehaviour through GetGuardPoint. If the
 * escape point becomes disabled, a new search is made.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flee : AIBehaviour
{
	private SimplePathNode m_targetSimplePathNode;

	private EscapePoint m_escapePoint;

	private bool m_calledGuards;

	/// <summary>
	/// Maps each called guard to an index into m_escapePoint.m_guardPositions; the map is filled
	/// only by CallGuards.
	/// </summary>
	private Dictionary<AI, int> m_guardPointIndexes = new Dictionary<AI, int>();

	/// <summary>
	/// Static buffer shared by every Flee instance, grown in CallGuards so it always holds at least
	/// as many entries as AIManager.all_AI.
	/// </summary>
	private static AI[] CallGuardsScratchpad = new AI[32];

	public EscapePoint EscapePoint
	{
		get
		{
			return m_escapePoint;
		}
	}

	public bool CalledGuards
	{
		get
		{
			return m_calledGuards;
		}
	}

	public Flee()
		: base(Type.Flee)
	{
	}

	public GameObject GetGuardPoint(AI guard)
	{
		int value;
		if (m_guardPointIndexes.TryGetValue(guard, out value))
		{
			// The index is resolved against the current escape point, so it relies on that point
			// having at least as many guard positions as the one the indexes were assigned for.
			return m_escapePoint.m_guardPositions[value];
		}
		return null;
	}

	public override eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return eBehaviourIndicator.Scared;
		}
	}

	public override bool ShouldRotateToTargetNode()
	{
		if (m_targetSimplePathNode != null)
		{
			return IsAtStoppingDistance(AIObj.transform.position, ((INode)m_targetSimplePathNode).GetTargetPosition(), 0.5f);
		}
		return false;
	}

	public override StateOfMind GetStateOfMind()
	{
		return StateOfMind.Scared;
	}

	protected override VOManager.VO GetBehaviourStartedVO()
	{
		return VOManager.VO.Flee;
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		GetEscapeNodes();
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.RunningSpeed;
	}

	private bool ShouldAccept(EscapePoint obj)
	{
		return obj.isActiveAndEnabled;
	}

	private void ProcessResult(Helpers.ProcessObject<EscapePoint> o)
	{
		EscapePoint result = o.m_object;
		if (result != null)
		{
			// Switching to a point with fewer guard positions is still allowed; it is only logged,
			// because existing guard indexes may now fall out of range.
			if (m_escapePoint != null && result.m_guardPositions.Length < m_escapePoint.m_guardPositions.Length)
			{
				Debug.LogError("Flee Behaviour picking a new escape point with fewer guard positions. May not have enough, please ensure all EscapePoints in the level have the correct number of guard positions.", result);
			}
			m_escapePoint = result;
			m_targetSimplePathNode = new SimplePathNode();
			if (m_targetSimplePathNode.Init(m_escapePoint.transform.position, m_escapePoint.transform.rotation, true, null))
			{
				PopulateTargetNodeList(m_targetSimplePathNode, false, -1);
				AIObj.currentNode = targetNode;
			}
		}
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		// The guard call runs at most once per Flee, because m_calledGuards is set at the end of
		// CallGuards even when too few positions were found.
		if (!m_calledGuards && m_escapePoint != null)
		{
			CallGuards();
		}
		else if (m_escapePoint != null && !m_escapePoint.isActiveAndEnabled)
		{
			GetEscapeNodes();
		}
		base.ExecuteBehaviour(updateTime);
	}

	private void CallGuards()
	{
		int aiCount = AIManager.all_AI.Length;
		if (CallGuardsScratchpad.Length < aiCount)
		{
			System.Array.Resize(ref CallGuardsScratchpad, aiCount);
		}
		int guardCount = 0;
		for (int i = 0; i < aiCount; i++)
		{
			AI candidate = AIManager.all_AI[i];
			// A candidate is skipped if it is missing, inactive, dead or downed, or already
			// running a GuardPersonBehaviour; it is collected if any of its responsibilities
			// checks this AI's game object.
			if (candidate == null || !candidate.gameObject.activeInHierarchy || !candidate.IsAliveNotDowned() || candidate.BehaviourStack.BehaviourTypeInStack<GuardPersonBehaviour>())
			{
				continue;
			}
			int numResponsibilities = candidate.GetNumResponsibilities();
			for (int j = 0; j < numResponsibilities; j++)
			{
				if (candidate.GetResponsibility(j).GetCheckGameObject() == AIObj.gameObject)
				{
					CallGuardsScratchpad[guardCount++] = candidate;
					break;
				}
			}
		}
		int guardPositionCount = ((m_escapePoint.m_guardPositions == null) ? 0 : m_escapePoint.m_guardPositions.Length);
		// Guards are assigned only when every collected guard can get a position; for example, 3
		// guards with 2 positions assigns none and logs an error.
		if (guardPositionCount >= guardCount)
		{
			int guardPointIndex = 0;
			for (int k = 0; k < guardCount; k++)
			{
				AI guard = CallGuardsScratchpad[k];
				GuardPersonRequested decisionOfType = guard.DecisionManager.GetDecisionOfType<GuardPersonRequested>();
				if (decisionOfType != null && !decisionOfType.ActionRequested)
				{
					GuardPersonBehaviour guardPersonBehaviour = ScriptableObject.CreateInstance<GuardPersonBehaviour>();
					m_guardPointIndexes.Add(guard, guardPointIndex);
					if (guardPersonBehaviour.InitGuardPersonCheckReturnValue(AIObj, m_escapePoint.m_guardPositions[guardPointIndex]))
					{
						decisionOfType.SetBehaviour(guardPersonBehaviour);
						// The index advances only on a successful init, so a failed guard's
						// position is offered to the next one. The failed guard still keeps that
						// index in the map.
						guardPointIndex++;
					}
					else
					{
						Object.Destroy(guardPersonBehaviour);
					}
					// The Guard disposition is set for every guard whose request decision was
					// free, whether or not its behaviour initialised.
					guard.BehaviourStack.dispositionBehaviour.SetDisposition(DispositionOptions.Disposition.Guard);
				}
			}
		}
		else
		{
			Debug.LogError("Flee point doesn't have enough guard positions, need " + guardCount + " have " + guardPositionCount, this);
		}
		m_calledGuards = true;
	}

	private void GetEscapeNodes()
	{
		if (m_aiDirector.EscapePoints.Length == 0)
		{
			Debug.LogError("Flee.GetEscapeNodes - Failed to find any escape nodes.", AIObj.gameObject);
		}
		else
		{
			// ShouldAccept filters out disabled escape points, and ProcessResult receives the
			// closest remaining one.
			Helpers.ProcessClosestObjectByPathLength(AIObj.gameObject.transform.position, m_aiDirector.EscapePoints, Helpers.GetPosition, ShouldAccept, ProcessResult);
		}
	}
}
