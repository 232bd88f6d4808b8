/*
 * Keeps an AI near a guard point by periodically moving it to a random visible level-edge point
 * close by. ExecuteBehaviour runs a small state machine. In None or GotGuardPoint it counts down a
 * random 5 to 20 second timer, and when the timer expires it issues a level-edges points job
 * through GetGuardPoints. In RequestedGuardPoints it reads the job results and moves to the best
 * free point. Instances at the top of any stack are tracked in a static set, so that guards avoid
 * choosing points another guard is already heading to. Running is used until the AI first arrives,
 * then walking.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class GuardBehaviour : AIBehaviour
{
	/// <summary>
	/// Tracks whether a level-edges request is pending, so results are read exactly once per
	/// request.
	/// </summary>
	private enum State
	{
		None = 0,
		RequestedGuardPoints = 1,
		GotGuardPoint = 2
	}

	private const float kMinGuardPosTime = 5f;

	private const float kMaxGuardPosTime = 20f;

	private SimplePathNode m_targetSimplePathNode;

	private Vector3 m_guardPoint;

	/// <summary>
	/// When set, the AI faces back toward m_guardPoint from each chosen point instead of along the
	/// edge normal.
	/// </summary>
	private bool m_alwaysFaceGuardPoint;

	/// <summary>
	/// Starts at 0, so the first update after reaching the top of the stack immediately requests
	/// guard points.
	/// </summary>
	private float m_remainingGuardPosTime;

	private BasicRand m_random;

	private AIManager.MovementSpeed m_movementSpeed;

	private State m_state;

	private NNConstraint m_astarPathConstraint = NNConstraint.Default;

	/// <summary>
	/// Shared across all instances; every entry is added in TopOfStack and removed in
	/// LeavingTopOfStack, and it is read by FindBestAvailableGuardPoint.
	/// </summary>
	private static HashSet<GuardBehaviour> m_allTopOfStack = new HashSet<GuardBehaviour>();

	public GuardBehaviour()
		: base(Type.GuardBehaviour)
	{
	}

	public bool InitGuardCheckReturnValue(Vector3 guardPoint, Vector3 direction, bool alwaysFaceGuardPoint)
	{
		m_guardPoint = guardPoint;
		m_alwaysFaceGuardPoint = alwaysFaceGuardPoint;
		return SetGuardPoint(guardPoint, direction);
	}

	private bool SetGuardPoint(Vector3 guardPoint, Vector3 direction)
	{
		// Fails when the direction has no horizontal component, because LookRotation needs a
		// non-zero facing.
		if (CameraHelpers.FlattenNormaliseVectorInY(ref direction))
		{
			m_targetSimplePathNode = new SimplePathNode();
			if (m_targetSimplePathNode.Init(guardPoint, Quaternion.LookRotation(direction), false, null))
			{
				PopulateTargetNodeList(m_targetSimplePathNode, true, -1);
				// This can run before an AI is attached; TopOfStack assigns currentNode again in
				// that case.
				if (AIObj != null)
				{
					AIObj.currentNode = targetNode;
				}
				return true;
			}
		}
		Debug.LogError("Couldn't init guard position.");
		return false;
	}

	public override void Destroying()
	{
		if (m_random != null)
		{
			m_random.Dispose();
			m_random = null;
		}
		base.Destroying();
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		m_movementSpeed = AIManager.MovementSpeed.RunningSpeed;
		m_allTopOfStack.Add(this);
		AIObj.currentNode = targetNode;
		// Resetting to None on each return to the top restarts the timer-driven cycle rather than
		// waiting on a stale request.
		m_state = State.None;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return m_movementSpeed;
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		m_allTopOfStack.Remove(this);
	}

	public override StateOfMind GetStateOfMind()
	{
		return StateOfMind.Suspicious;
	}

	public override bool ShouldRotateToTargetNode()
	{
		return IsAlmostAtStoppingDistance(((INode)m_targetSimplePathNode).GetTargetPosition(), 0.5f);
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if (IsAlmostAtStoppingDistance(((INode)m_targetSimplePathNode).GetTargetPosition(), 0f))
		{
			// The speed drops to walking once the first target is reached and stays there until
			// the next TopOfStack.
			m_movementSpeed = AIManager.MovementSpeed.WalkingSpeed;
		}
		if (m_state == State.RequestedGuardPoints)
		{
			LevelEdges.GetPointsRetArrayContainer levelEdgesGetPointsResults = AIObj.GetLevelEdgesGetPointsResults();
			if (levelEdgesGetPointsResults != null)
			{
				LevelEdges.GetPointsRet bestAvailableGuardPoint = FindBestAvailableGuardPoint(levelEdgesGetPointsResults.pointsArray, levelEdgesGetPointsResults.arrayCount);
				// After a failed request the state returns to None, and a new request waits until
				// the timer expires again.
				SetGuardPoint(bestAvailableGuardPoint.m_position, (!m_alwaysFaceGuardPoint) ? bestAvailableGuardPoint.m_normal : (m_guardPoint - bestAvailableGuardPoint.m_position));
				m_state = State.GotGuardPoint;
			}
			else
			{
				Debug.LogError("Not got a guard point. This AI will most likely not move [click me]", AIObj);
				m_state = State.None;
			}
		}
		else
		{
			m_remainingGuardPosTime -= updateTime.deltaTime;
			if (m_remainingGuardPosTime <= 0f)
			{
				// The random generator is created lazily here, before GetGuardPoints, so
				// FindBestAvailableGuardPoint always has one when results are read.
				if (m_random == null)
				{
					m_random = AIObj.CreateRand();
				}
				m_remainingGuardPosTime = m_random.Range(kMinGuardPosTime, kMaxGuardPosTime);
				if (GetGuardPoints())
				{
					m_state = State.RequestedGuardPoints;
				}
				else
				{
					Debug.LogError("Not requested a guard point. This AI will most likely not move [click me]", AIObj);
					m_state = State.None;
				}
			}
		}
		base.ExecuteBehaviour(updateTime);
	}

	private bool GetGuardPoints()
	{
		if (m_aiLevelEdges != null)
		{
			Vector3 startPos = m_guardPoint;
			// The search is aimed from the guard point toward the AI's current side, flattened to
			// the horizontal plane.
			Vector3 normalDir = AIObj.transform.position - startPos;
			CameraHelpers.FlattenNormaliseVectorInY(ref normalDir);
			NNInfo nearest = AstarPath.active.GetNearest(startPos, m_astarPathConstraint);
			if (nearest.node != null)
			{
				// The start position is snapped to the nearest pathfinding node when one exists,
				// then nudged 0.05 units toward the AI.
				startPos = nearest.clampedPosition;
			}
			startPos += normalDir * 0.05f;
			return AIObj.SetLevelEdgesGetPointsJob(LevelEdges.PointRequirement.Visible, startPos, normalDir, 10f, 2f, 80f, 0f, 0f);
		}
		Debug.Log("There is no level Edges data, this is a bad and should never be a thing! Im suprised you made it this far");
		return false;
	}

	private LevelEdges.GetPointsRet FindBestAvailableGuardPoint(LevelEdges.GetPointsRet[] guardPoints, int numGuardPoints)
	{
		// A point counts as occupied when another AI stands within 2 units (squared distance under
		// 4) of it, or when another top-of-stack guard's target lies within 2 units of it. One
		// free point is chosen at random.
		if (numGuardPoints > 0)
		{
			List<LevelEdges.GetPointsRet> freePoints = new List<LevelEdges.GetPointsRet>();
			for (int i = 0; i < numGuardPoints; i++)
			{
				bool occupied = false;
				AI[] allAI = AIManager.all_AI;
				foreach (AI otherAI in allAI)
				{
					if (otherAI != AIObj)
					{
						GameObject gameObject = otherAI.gameObject;
						float sqrMagnitude = (gameObject.transform.position - guardPoints[i].m_position).sqrMagnitude;
						if (sqrMagnitude < 4f)
						{
							occupied = true;
							break;
						}
					}
				}
				if (!occupied)
				{
					foreach (GuardBehaviour otherGuard in m_allTopOfStack)
					{
						if (otherGuard != this)
						{
							Vector3 targetPosition = ((INode)otherGuard.m_targetSimplePathNode).GetTargetPosition();
							float sqrMagnitude2 = (targetPosition - guardPoints[i].m_position).sqrMagnitude;
							if (sqrMagnitude2 < 4f)
							{
								occupied = true;
								break;
							}
						}
					}
					if (!occupied)
					{
						freePoints.Add(guardPoints[i]);
					}
				}
			}
			if (freePoints.Count > 0)
			{
				int index = m_random.Range(0, freePoints.Count);
				return freePoints[index];
			}
		}
		// Fallback when there are no results or every result is occupied: the AI guards where it
		// stands, facing its current forward.
		return new LevelEdges.GetPointsRet
		{
			m_position = AIObj.transform.position,
			m_normal = AIObj.transform.forward
		};
	}
}
