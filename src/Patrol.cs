/*
 * Walks an AI along patrol nodes taken from either one NodeManager path or a NodeCollection of
 * paths. SetNextPath picks a random path from a collection and heads to its node closest to a
 * given position. NextTargetNodeSelected notices when the AI has joined the path and starts a
 * dwell timer drawn from that path's minimum and maximum time. ExecuteBehaviour counts that timer
 * down and switches to another random path where the path allows it. ExecuteBehaviour also plays a
 * patrol voice line at an interval of 10 to 30 seconds, drawn on each TopOfStack.
 */
using System;
using UnityEngine;

public class Patrol : AIBehaviour
{
	private const float kMinLookAtTime = 1f;

	private const float kMaxLookAtTime = 2f;

	private const float kMaxLookAtAngleDegrees = 45f;

	private const float MinTimeUntilVO = 10f;

	private const float MaxTimeUntilVO = 30f;

	private float m_initialTimeUntilVO;

	private float m_timeUntilVO;

	private BasicRand m_random;

	private NodeCollection m_pathCollection;

	private NodeManager m_currentPath;

	/// <summary>
	/// Set while heading to a path's nodes; cleared when a second node on that same path is
	/// selected, which starts the dwell timer.
	/// </summary>
	private bool m_movingToNewPath = true;

	/// <summary>
	/// Largest float so no switch happens until NextTargetNodeSelected draws a real dwell time.
	/// </summary>
	private float m_timeUntilSwitchPath = float.MaxValue;

	/// <summary>
	/// Switching needs all four: the AI has joined its path, paths come from a collection, a path
	/// is set, and that path enables timed switching.
	/// </summary>
	private bool CanSwitchPathAfterTime
	{
		get
		{
			return !m_movingToNewPath && m_pathCollection != null && m_currentPath != null && m_currentPath.pickNewPathAfterTime;
		}
	}

	public Patrol()
		: base(AIBehaviour.Type.Patrol)
	{
	}

	public override bool ShouldHeadLookAround()
	{
		if (AIObj.m_IdleAnimationSet || HeadLookOverrideAnimationActive())
		{
			return false;
		}
		return AIObj.WaitTrigger || base.ShouldHeadLookAround();
	}

	public bool InitPathCheckReturnValue(Vector3 startPos, GameObject pathObj)
	{
		if (pathObj != null)
		{
			// A NodeManager on the object wins; the collection is only looked up when there is
			// none. With neither, SetNextPath logs and returns false.
			m_currentPath = pathObj.GetComponent<NodeManager>();
			if (m_currentPath == null)
			{
				m_pathCollection = pathObj.GetComponent<NodeCollection>();
			}
			return SetNextPath(startPos, pathObj, false);
		}
		Debug.LogError("DESIGNER ISSUE: AI " + AIObj.name + " is being asked to go on patrol but you have not given them a path object to use");
		return false;
	}

	private bool SetNextPath(Vector3 startPos, GameObject pathObj, bool excludeCurrentPath)
	{
		// Holds the previous path only for collections; for a single path it stays null, so that
		// path is always (re)entered.
		NodeManager currentPath = null;
		if (m_pathCollection != null)
		{
			currentPath = m_currentPath;
			m_currentPath = m_pathCollection.GetRandomPath(excludeCurrentPath ? m_currentPath : null);
			// If excluding the current path leaves nothing, for example a collection of one path,
			// any path may be picked again.
			if (m_currentPath == null)
			{
				m_currentPath = m_pathCollection.GetRandomPath(null);
			}
		}
		if (m_currentPath != null)
		{
			INode closestNode = m_currentPath.GetClosestNode(startPos);
			if (closestNode != null)
			{
				// Picking the same path again returns true without repathing.
				if (m_currentPath != currentPath)
				{
					PopulateTargetNodeList(closestNode);
					m_movingToNewPath = true;
					if (AIObj != null && AIObj.WaitTrigger)
					{
						AIObj.WaitTrigger = false;
					}
				}
				return true;
			}
		}
		Debug.LogError("Patrol couldn't initialize patrol path from supplied object.", pathObj);
		return false;
	}

	/// <summary>
	/// Shared by every Patrol instance, so the missing-node error below is logged once for the
	/// whole run.
	/// </summary>
	private static bool warned = false;
	public override void Destroying()
	{
		if (m_random != null)
		{
			m_random.Dispose();
			m_random = null;
		}
		base.Destroying();
	}

	public override void Start()
	{
		AIObj.currentNode = targetNode;
		base.Start();
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if (targetNode == null)
		{
			if (!warned)
			{
				Debug.LogError("No target node to patrol to [click me]", AIObj);
				warned = true;
			}
		}
		else if (targetNode != m_lastTargetNodeReached && !targetNode.NodeEnabled() && IsAlmostAtStoppingDistance(targetNode.GetTargetPosition(), 0.5f))
		{
			ReachedTargetNode(targetNode as Node);
		}
		// The countdown keeps running without a voice component, then plays as soon as one exists;
		// it resets to the same interval rather than drawing a new one.
		m_timeUntilVO -= updateTime.deltaTime;
		if (m_timeUntilVO <= 0f && AIObj.AIVO != null)
		{
			AIObj.AIVO.RequestPlayVO(VOManager.VO.Patrol, 0, true);
			m_timeUntilVO = m_initialTimeUntilVO;
		}
		m_timeUntilSwitchPath -= updateTime.deltaTime;
		if (CanSwitchPathAfterTime && m_timeUntilSwitchPath <= 0f)
		{
			// The collection's object is passed only as context for the error log if no path can
			// be found.
			SetNextPath(AIObj.transform.position, m_pathCollection.gameObject, true);
		}
		base.ExecuteBehaviour(updateTime);
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Calm;
	}

	protected override bool CanUseRotateAnimation()
	{
		return true;
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		AIObj.WaitTrigger = false;
		if (m_random == null)
		{
			m_random = AIObj.CreateRand();
		}
		m_timeUntilVO = (m_initialTimeUntilVO = m_random.Range(MinTimeUntilVO, MaxTimeUntilVO));
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		AIObj.WaitTrigger = false;
	}

	protected override void NextTargetNodeSelected()
	{
		Node node = targetNode as Node;
		// Only Node targets are tracked; other INode kinds leave path state unchanged.
		if (!(node != null))
		{
			return;
		}
		// A node's parent transform is taken to be its path; a node under a different parent makes
		// that parent's NodeManager the current path.
		if (m_currentPath == null || node.transform.parent.gameObject != m_currentPath.gameObject)
		{
			m_currentPath = node.transform.parent.GetComponent<NodeManager>();
			m_movingToNewPath = true;
		}
		else if (m_movingToNewPath)
		{
			m_movingToNewPath = false;
			m_timeUntilSwitchPath = m_random.Range(m_currentPath.minTimeOnPath, m_currentPath.maxTimeOnPath);
		}
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		// Threat levels 0 and 1 walk; higher levels move at investigating speed.
		return (((int)m_aiDirector.CurrentThreatLevel <= 1) ? AIManager.MovementSpeed.WalkingSpeed : AIManager.MovementSpeed.InvestigatingSpeed);
	}

	protected override float StoppingDistance()
	{
		// While WaitTrigger is set the stopping distance is the largest float.
		if ((bool)AIObj && AIObj.WaitTrigger)
		{
			return float.MaxValue;
		}
		return StoppingDistClose;
	}

	/// <summary>
	/// True only if the current path has an enabled node with a positive wait time; false with no
	/// path.
	/// </summary>
	public bool OnPatrolPathWithWaitNode()
	{
		if (m_currentPath != null)
		{
			foreach (Node node in m_currentPath.Nodes)
			{
				INode iNode = node;
				if (iNode.NodeEnabled() && node.wait_Time > 0f)
				{
					return true;
				}
			}
		}
		return false;
	}
}
