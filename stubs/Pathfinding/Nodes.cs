// Stand-in for A* Pathfinding Project's graph nodes (GraphNode, MeshNode, TriangleMeshNode) and nearest-node queries.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public interface INavmeshHolder
	{
		Int3 GetVertex(int index);
	}

	public abstract class GraphNode
	{
		// Each flag set makes the node unwalkable; the node is walkable while none is set.
		[System.Flags]
		public enum WalkableFlags
		{
			None = 0,
			CulledFromNavMeshCut = 2,
			CulledAtLevelLoad = 4,
			Cut = 8,
		}

		public Int3 position;
		public GraphNode[] connections = new GraphNode[0];
		public uint Area;
		public uint GraphIndex;
		WalkableFlags m_Flags;

		public bool Walkable
		{
			get { return m_Flags == WalkableFlags.None; }
		}

		public void SetWalkable(WalkableFlags flag, bool walkable)
		{
			m_Flags = walkable ? m_Flags & ~flag : m_Flags | flag;
		}

		public abstract Vector3 ClosestPointOnNode(Vector3 p);
	}

	public abstract class MeshNode : GraphNode
	{
	}

	public class TriangleMeshNode : MeshNode
	{
		static readonly List<INavmeshHolder> s_Holders = new List<INavmeshHolder>();
		public int v0;
		public int v1;
		public int v2;

		public static INavmeshHolder GetNavmeshHolder(uint graphIndex)
		{
			return graphIndex < s_Holders.Count ? s_Holders[(int)graphIndex] : null;
		}

		internal static void SetNavmeshHolder(uint graphIndex, INavmeshHolder holder)
		{
			while (s_Holders.Count <= graphIndex)
			{
				s_Holders.Add(null);
			}
			s_Holders[(int)graphIndex] = holder;
		}

		public int GetVertexIndex(int i)
		{
			return i == 0 ? v0 : (i == 1 ? v1 : v2);
		}

		public Int3 GetVertex(int i)
		{
			return GetNavmeshHolder(GraphIndex).GetVertex(GetVertexIndex(i));
		}

		// The closest point of the triangle (in 3D) to p.
		public override Vector3 ClosestPointOnNode(Vector3 p)
		{
			Vector3 a = (Vector3)GetVertex(0), b = (Vector3)GetVertex(1), c = (Vector3)GetVertex(2);
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f)
			{
				return a;
			}
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3)
			{
				return b;
			}
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f)
			{
				return a + ab * (d1 / (d1 - d3));
			}
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6)
			{
				return c;
			}
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f)
			{
				return a + ac * (d2 / (d2 - d6));
			}
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
			{
				return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			}
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}

		// True when p lies inside the triangle seen from above (XZ).
		internal bool ContainsXZ(Vector3 p)
		{
			Vector3 a = (Vector3)GetVertex(0), b = (Vector3)GetVertex(1), c = (Vector3)GetVertex(2);
			float s1 = CrossXZ(b - a, p - a), s2 = CrossXZ(c - b, p - b), s3 = CrossXZ(a - c, p - c);
			return (s1 >= 0f && s2 >= 0f && s3 >= 0f) || (s1 <= 0f && s2 <= 0f && s3 <= 0f);
		}

		internal static float CrossXZ(Vector3 u, Vector3 v)
		{
			return u.x * v.z - u.z * v.x;
		}
	}

	public struct NNInfo
	{
		public GraphNode node;
		public Vector3 clampedPosition;
	}

	public struct GraphHitInfo
	{
		public Vector3 origin;
		public Vector3 point;
		public GraphNode node;
	}

	public class NNConstraint
	{
		public bool constrainWalkability = true;
		public bool walkable = true;
		public bool constrainDistance = true;
		public int graphMask = -1;

		public static NNConstraint Default
		{
			get { return new NNConstraint(); }
		}

		public static NNConstraint None
		{
			get { return new NNConstraint { constrainWalkability = false, constrainDistance = false }; }
		}

		public virtual bool Suitable(GraphNode node)
		{
			return !constrainWalkability || node.Walkable == walkable;
		}
	}
}
