/*
 * Finds the node's navmesh holder by its graph index and returns the node's i-th vertex as a
 * Vector3.
 */
using UnityEngine;
using Pathfinding;

namespace ExtensionMethods {
	public static class TriangleMeshNodeExtensions
	{
		public static Vector3 GetVertexPos(this TriangleMeshNode node, int i)
		{
			INavmeshHolder navmeshHolder = TriangleMeshNode.GetNavmeshHolder(node.GraphIndex);
			return (Vector3) navmeshHolder.GetVertex(node.GetVertexIndex(i));
		}
	
	}

}
