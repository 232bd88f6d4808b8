/*
 * An INode that ends a chain (it has no next node), is always enabled and has identity rotation.
 * Its target position is set explicitly and can be snapped onto the A* Pathfinding graph.
 */
using Pathfinding;
using UnityEngine;

public class SimpleNode : INode
{
	private Vector3 m_targetPosition;

	private NNConstraint m_astarPathConstraint = NNConstraint.Default;

	INode INode.GetNextNode(PathDirection pathDirection, out PathDirection newPathDirection)
	{
		newPathDirection = pathDirection;
		return null;
	}

	bool INode.NodeEnabled()
	{
		return true;
	}

	Quaternion INode.GetTargetRotation()
	{
		return Quaternion.identity;
	}

	public Vector3 GetTargetPosition()
	{
		return m_targetPosition;
	}

	/// <summary>
	/// Snapping takes the nearest graph node's clamped position. The method returns false and keeps
	/// the old target when no AstarPath is active or no node is found.
	/// </summary>
	public bool SetTargetPositionCheckReturnValue(Vector3 position, bool snapToNavMesh = true)
	{
		if (snapToNavMesh)
		{
			AstarPath active = AstarPath.active;
			if (active != null)
			{
				NNInfo nearest = active.GetNearest(position, m_astarPathConstraint);
				if (nearest.node != null)
				{
					m_targetPosition = nearest.clampedPosition;
					return true;
				}
			}
		}
		else
		{
			m_targetPosition = position;
			return true;
		}
		return false;
	}
}
