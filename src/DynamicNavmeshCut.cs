using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// Dynamic Navmesh Cut
/// </summary>
public class DynamicNavmeshCut : MonoBehaviour
{
	/// <summary>
	/// Navmesh Cut from path finding
	/// </summary>
	public NavmeshCut m_navMeshCut;

	/// <summary>
	/// Nodes affected by cut
	/// </summary>
	GraphNode[] m_cutNodes;

	/// <summary>
	/// Sets nodes
	/// </summary>
	/// <param name="nodes">list of path finding graph nodes</param>
	public void SetNodes(List<GraphNode> nodes)
	{
		// Copied to an array so later changes to the caller's list do not alter the cut.
		m_cutNodes = nodes.ToArray();
	}

    /// <summary>
    /// Culls all the nodes affected by cut
    /// </summary>
    /// <param name="culled">true to cull</param>
    public void SetNodesCulled(bool culled)
    {
        if (m_cutNodes != null)
        {
            int length = m_cutNodes.Length;
            for (int i = 0; i < length; ++i)
            {
                // Only the navmesh-cut walkable flag is toggled; culled true makes the nodes
                // unwalkable.
                m_cutNodes[i].SetWalkable(GraphNode.WalkableFlags.CulledFromNavMeshCut, !culled);
            }
        }
    }

    private void OnDisable() 
    {
        // Restores the nodes before the flood fill so connectivity is recomputed with them
        // walkable again.
        SetNodesCulled(false);

        AstarPath path = AstarPath.active;
        if(path != null)
        {
            path.FloodFill();
        }
    }
}
