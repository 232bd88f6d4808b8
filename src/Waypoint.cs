/*
 * A navigation waypoint that snaps itself onto the A* navmesh on Start and registers with the
 * WaypointManager while it is active in a gameplay scene. As an INode it is a standalone target:
 * its position and rotation are the transform's, it is enabled while active in the hierarchy, and
 * it links to no next node.
 */
using UnityEngine;
using Pathfinding;
using static GameLogic;

public class Waypoint : MonoBehaviour, INode
{
	public int m_waypointNumber;
	public bool m_multiPointWaypoint;
	bool m_passed;
	bool m_started;
	NNConstraint m_astarPathConstraint = NNConstraint.Default;

	// INode implementation
	bool INode.NodeEnabled()
	{
		return gameObject.activeInHierarchy;
	}

	Vector3 INode.GetTargetPosition()
	{
		return gameObject.transform.position;
	}

	Quaternion INode.GetTargetRotation()
	{
		return gameObject.transform.rotation;
	}

	INode INode.GetNextNode(PathDirection pathDirection, out PathDirection newPathDirection)
	{
		newPathDirection = pathDirection;
		return null;
	}
	// INode implementation

	public bool Passed
	{
		get
		{
			return m_passed;
		}
		set
		{
			m_passed = value;
		}
	}

	void Start()
	{
		bool foundPointOnNavmesh = false;
		// A failed or throwing lookup is only logged, and the waypoint still registers at its
		// unsnapped position.
		try
		{
			if (AstarPath.active != null)
			{
				NNInfo info = AstarPath.active.GetNearest(gameObject.transform.position, m_astarPathConstraint);
				if (info.node != null)
				{
					gameObject.transform.position = info.clampedPosition;
					foundPointOnNavmesh = true;
				}
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex, gameObject);
		}
		if (!foundPointOnNavmesh)
		{
			Debug.LogWarningFormat(this, "Couldn't find point on navmesh for waypoint '{0}'", gameObject.name);
		}

		if (Helpers.IsInGameplayScene())
		{
			WaypointManager mng = GameLogic.WaypointManager.value(true);
			if (mng != null)
			{
				mng.AddWaypoint(this);
			}
		}
		m_started = true;
	}

	void OnEnable()
	{
		// m_started skips the first OnEnable, which runs before Start, so only Start does the
		// first registration and the waypoint is not added twice.
		if (m_started && Helpers.IsInGameplayScene())
		{
			WaypointManager mng = GameLogic.WaypointManager.value(true);
			if (mng != null)
			{
				mng.AddWaypoint(this);
			}
		}
	}

	void OnDisable()
	{
		if (Helpers.IsInGameplayScene())
		{
			WaypointManager mng = GameLogic.WaypointManager.value(true);
			if (mng != null)
			{
				mng.RemoveWaypoint(this);
			}
		}
	}
}
