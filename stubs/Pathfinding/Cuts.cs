// Stand-in for A* Pathfinding Project's NavmeshCut, NavmeshAdd and TileHandlerHelper: enabled cuts make the nodes under them unwalkable.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class NavmeshCut : MonoBehaviour
	{
		public enum MeshType
		{
			Rectangle,
			Circle,
		}

		internal static readonly List<NavmeshCut> s_All = new List<NavmeshCut>();
		internal static bool s_Changed;
		public MeshType type;
		public Vector2 rectangleSize = new Vector2(1f, 1f);
		public float circleRadius = 1f;
		public float height = 1f;
		public Vector3 center;

		void OnEnable()
		{
			s_All.Add(this);
			s_Changed = true;
		}

		void OnDisable()
		{
			s_All.Remove(this);
			s_Changed = true;
		}

		// True when p (a node's centre) is under the cut's shape.
		internal bool Covers(Vector3 p)
		{
			Vector3 local = transform.InverseTransformPoint(p) - center;
			if (Mathf.Abs(local.y) > height * 0.5f)
			{
				return false;
			}
			return type == MeshType.Circle ? local.x * local.x + local.z * local.z <= circleRadius * circleRadius
				: Mathf.Abs(local.x) <= rectangleSize.x * 0.5f && Mathf.Abs(local.z) <= rectangleSize.y * 0.5f;
		}
	}

	public class NavmeshAdd : MonoBehaviour
	{
	}

	// Applies the cuts to the active graphs when one is enabled or disabled, then tells m_onNavMeshChanged.
	public class TileHandlerHelper : MonoBehaviour
	{
		public delegate void NavMeshChanged();

		public NavMeshChanged m_onNavMeshChanged;

		void Update()
		{
			AstarPath astar = AstarPath.active;
			if (!NavmeshCut.s_Changed || astar == null)
			{
				return;
			}
			NavmeshCut.s_Changed = false;
			foreach (NavGraph graph in astar.graphs)
			{
				graph.GetNodes(node =>
				{
					Vector3 p = (Vector3)node.position;
					node.SetWalkable(GraphNode.WalkableFlags.Cut, !NavmeshCut.s_All.Exists(c => c != null && c.Covers(p)));
				});
			}
			astar.FloodFill();
			m_onNavMeshChanged?.Invoke();
		}
	}
}
