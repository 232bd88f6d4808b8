/*
 * A fixed node for the Pathfinding INode interface. It reports a stored position and rotation, is
 * always enabled, and returns one stored next node whatever the path direction, which it passes
 * back unchanged.
 */
using Pathfinding;
using UnityEngine;

/// <summary>
/// An instance of INode that is given a position and rotation to create a node.
/// </summary>
public class SimplePathNode : INode
{
    private Vector3 m_position;
    private Quaternion m_rotation;

    private INode m_next;

    private NNConstraint m_astarPathConstraint = NNConstraint.Default;

    bool INode.NodeEnabled()
    {
        return true;
    }

    public Vector3 GetTargetPosition()
    {
        return m_position;
    }

    Quaternion INode.GetTargetRotation()
    {
        return m_rotation;
    }

    INode INode.GetNextNode(PathDirection pathDirection, out PathDirection newPathDirection)
    {
        newPathDirection = pathDirection;
        return m_next;
    }

    public bool Init(Vector3 position, Quaternion rotation, bool snapToNavMesh = false, INode next = null)
    {
        m_rotation = rotation;
        m_next = next;

        if (snapToNavMesh)
        {
            // Snapping asks the active A* graph for the nearest node under the default constraint
            // and uses its clamped position. If no node is found, Init returns false and the
            // position keeps its previous value.
            NNInfo navmeshNode = AstarPath.active.GetNearest(position, m_astarPathConstraint);

            if (navmeshNode.node != null)
            {
                m_position = navmeshNode.clampedPosition;
                return true;
            }
        }
        else
        {
            m_position = position;
            return true;
        }

        return false;
    }
}
