// Stand-in for A* Pathfinding Project's paths and Seeker: A* over the loaded navmesh (funnelled), a straight line when no graph is loaded.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public abstract class Path
	{
		public bool error;
		public string errorLog = "";
		public List<Vector3> vectorPath = new List<Vector3>();
		public List<GraphNode> path = new List<GraphNode>();
		public OnPathDelegate callback;
		internal int graphMask = -1;
		readonly List<object> m_Claimed = new List<object>();

		/// <summary>
		/// A second claim by the same object is simply kept here, while the library throws on it.
		/// </summary>
		public void Claim(object o)
		{
			m_Claimed.Add(o);
		}

		/// <summary>
		/// The path never goes back to a pool here, while the library pools it once its last claim
		/// is released.
		/// </summary>
		public void Release(object o, bool returnToPool = false)
		{
			m_Claimed.Remove(o);
		}

		protected void Fail(string message)
		{
			error = true;
			errorLog += message;
		}

		internal abstract void Calculate();

		// The navmesh to search, or null when none with nodes is loaded.
		protected static AstarPath Graphs()
		{
			AstarPath active = AstarPath.active;
			return active != null && active.HasNodes ? active : null;
		}

		protected NNInfo Nearest(AstarPath astar, Vector3 p)
		{
			NNConstraint constraint = NNConstraint.Default;
			constraint.graphMask = graphMask;
			return astar.GetNearest(p, constraint);
		}

		// A* over walkable nodes from start to the nearest of goals (costs between node centres); the nodes' parents, or null.
		internal static Dictionary<GraphNode, GraphNode> Search(GraphNode start, ICollection<GraphNode> goals, Vector3 heuristicTarget, bool allGoals, out Dictionary<GraphNode, float> costs)
		{
			var parents = new Dictionary<GraphNode, GraphNode> { { start, null } };
			costs = new Dictionary<GraphNode, float> { { start, 0f } };
			var closed = new HashSet<GraphNode>();
			var open = new PriorityQueue<GraphNode, float>();
			open.Enqueue(start, 0f);
			int remaining = goals.Count;
			while (open.Count > 0)
			{
				GraphNode node = open.Dequeue();
				if (!closed.Add(node))
				{
					continue;
				}
				if (goals.Contains(node) && (--remaining <= 0 || !allGoals))
				{
					break;
				}
				foreach (GraphNode next in node.connections)
				{
					if (!next.Walkable || closed.Contains(next))
					{
						continue;
					}
					// The cost is distance only here, while the library also adds each node's
					// penalty and tag costs.
					float g = costs[node] + ((Vector3)(next.position - node.position)).magnitude;
					if (!costs.TryGetValue(next, out float old) || g < old)
					{
						costs[next] = g;
						parents[next] = node;
						open.Enqueue(next, g + (allGoals ? 0f : ((Vector3)next.position - heuristicTarget).magnitude));
					}
				}
			}
			return parents;
		}

		internal static List<GraphNode> Trace(Dictionary<GraphNode, GraphNode> parents, GraphNode end)
		{
			if (!parents.ContainsKey(end))
			{
				return null;
			}
			var nodes = new List<GraphNode>();
			for (GraphNode n = end; n != null; n = parents[n])
			{
				nodes.Add(n);
			}
			nodes.Reverse();
			return nodes;
		}

		// The shortest line from start to end through the shared edges of the triangles (the funnel algorithm, seen from above).
		internal static List<Vector3> Funnel(Vector3 start, List<GraphNode> nodes, Vector3 end)
		{
			var lefts = new List<Vector3> { start };
			var rights = new List<Vector3> { start };
			for (int i = 0; i + 1 < nodes.Count; i++)
			{
				var a = nodes[i] as TriangleMeshNode;
				var b = nodes[i + 1] as TriangleMeshNode;
				var shared = new List<Vector3>();
				for (int k = 0; k < 3 && a != null && b != null; k++)
				{
					int v = a.GetVertexIndex(k);
					if (v == b.v0 || v == b.v1 || v == b.v2)
					{
						shared.Add((Vector3)a.GetVertex(k));
					}
				}
				if (shared.Count != 2)
				{
					continue;
				}
				Vector3 dir = (Vector3)(b.position - a.position);
				bool firstLeft = TriangleMeshNode.CrossXZ(dir, shared[0] - (Vector3)a.position) > 0f;
				lefts.Add(firstLeft ? shared[0] : shared[1]);
				rights.Add(firstLeft ? shared[1] : shared[0]);
			}
			lefts.Add(end);
			rights.Add(end);

			var points = new List<Vector3> { start };
			Vector3 apex = start, left = start, right = start;
			int apexIndex = 0, leftIndex = 0, rightIndex = 0;
			for (int i = 1; i < lefts.Count; i++)
			{
				Vector3 l = lefts[i], r = rights[i];
				if (Area(apex, right, r) >= 0f)
				{
					if (apex == right || Area(apex, left, r) < 0f)
					{
						right = r;
						rightIndex = i;
					}
					else
					{
						points.Add(left);
						apex = right = left;
						apexIndex = rightIndex = leftIndex;
						i = apexIndex;
						continue;
					}
				}
				if (Area(apex, left, l) <= 0f)
				{
					if (apex == left || Area(apex, right, l) > 0f)
					{
						left = l;
						leftIndex = i;
					}
					else
					{
						points.Add(right);
						apex = left = right;
						apexIndex = leftIndex = rightIndex;
						i = apexIndex;
						continue;
					}
				}
			}
			points.Add(end);
			for (int i = points.Count - 1; i > 0; i--)
			{
				if (points[i] == points[i - 1])
				{
					points.RemoveAt(i);
				}
			}
			return points;
		}

		// Positive when c is left of the line a->b (seen from above).
		static float Area(Vector3 a, Vector3 b, Vector3 c)
		{
			return TriangleMeshNode.CrossXZ(b - a, c - a);
		}

		internal static float Length(List<Vector3> points)
		{
			float length = 0f;
			for (int i = 0; i + 1 < points.Count; i++)
			{
				length += (points[i + 1] - points[i]).magnitude;
			}
			return length;
		}
	}

	public class ABPath : Path
	{
		public Vector3 startPoint;
		public Vector3 endPoint;

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			return new ABPath { startPoint = start, endPoint = end, callback = callback };
		}

		internal override void Calculate()
		{
			AstarPath astar = Graphs();
			if (astar == null)
			{
				vectorPath = new List<Vector3> { startPoint, endPoint };
				return;
			}
			NNInfo start = Nearest(astar, startPoint), end = Nearest(astar, endPoint);
			if (start.node == null || end.node == null)
			{
				Fail(start.node == null ? "Couldn't find a close node to the start point" : "Couldn't find a close node to the end point");
				return;
			}
			// Nodes of different areas (see AstarPath.FloodFill) are not connected.
			path = start.node.Area == end.node.Area ? Trace(Search(start.node, new[] { end.node }, end.clampedPosition, false, out _), end.node) : null;
			if (path == null)
			{
				path = new List<GraphNode>();
				Fail("Searched all reachable nodes, but could not find target. This can happen if you have nodes with a different tag blocking the way to the goal.");
				return;
			}
			vectorPath = Funnel(start.clampedPosition, path, end.clampedPosition);
		}
	}

	public class MultiTargetPath : Path
	{
		public Vector3 startPoint;
		public Vector3[] targetPoints;
		public bool pathsForAll;
		public List<Vector3>[] vectorPaths;
		public List<GraphNode>[] nodePaths;
		public int chosenTarget = -1;

		public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, OnPathDelegate callback = null)
		{
			return new MultiTargetPath { startPoint = start, targetPoints = targets, callback = callback };
		}

		// Paths to every target (null where none is reachable), or with pathsForAll false only to the one nearest by path length.
		internal override void Calculate()
		{
			int count = targetPoints.Length;
			vectorPaths = new List<Vector3>[count];
			nodePaths = new List<GraphNode>[count];
			var lengths = new float[count];
			AstarPath astar = Graphs();
			NNInfo start = astar != null ? Nearest(astar, startPoint) : default(NNInfo);
			if (astar != null && start.node == null)
			{
				Fail("Couldn't find a close node to the start point");
				return;
			}
			var ends = new NNInfo[count];
			Dictionary<GraphNode, GraphNode> parents = null;
			if (astar != null)
			{
				var goals = new HashSet<GraphNode>();
				for (int i = 0; i < count; i++)
				{
					ends[i] = Nearest(astar, targetPoints[i]);
					if (ends[i].node != null && ends[i].node.Area == start.node.Area)
					{
						goals.Add(ends[i].node);
					}
				}
				parents = goals.Count > 0 ? Search(start.node, goals, startPoint, true, out _) : new Dictionary<GraphNode, GraphNode>();
			}
			float best = float.PositiveInfinity;
			for (int i = 0; i < count; i++)
			{
				if (astar == null)
				{
					vectorPaths[i] = new List<Vector3> { startPoint, targetPoints[i] };
					nodePaths[i] = new List<GraphNode>();
				}
				else if (ends[i].node != null && (nodePaths[i] = Trace(parents, ends[i].node)) != null)
				{
					vectorPaths[i] = Funnel(start.clampedPosition, nodePaths[i], ends[i].clampedPosition);
				}
				if (vectorPaths[i] != null && (lengths[i] = Length(vectorPaths[i])) < best)
				{
					best = lengths[i];
					chosenTarget = i;
				}
			}
			if (chosenTarget < 0)
			{
				Fail("No target could be reached");
				return;
			}
			if (!pathsForAll)
			{
				for (int i = 0; i < count; i++)
				{
					if (i != chosenTarget)
					{
						vectorPaths[i] = null;
						nodePaths[i] = null;
					}
				}
			}
			vectorPath = vectorPaths[chosenTarget];
			path = nodePaths[chosenTarget];
		}
	}

	// Finds paths at once (the search is synchronous) and hands them to the callback; keeps a claim on the last one.
	public class Seeker : MonoBehaviour
	{
		Path m_Last;

		public ABPath StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null, int graphMask = -1)
		{
			ABPath p = ABPath.Construct(start, end, callback);
			p.graphMask = graphMask;
			Run(p);
			return p;
		}

		public MultiTargetPath StartMultiTargetPath(Vector3 start, Vector3[] endPoints, bool pathsForAll, OnPathDelegate callback = null, int graphMask = -1)
		{
			MultiTargetPath p = MultiTargetPath.Construct(start, endPoints, callback);
			p.pathsForAll = pathsForAll;
			p.graphMask = graphMask;
			Run(p);
			return p;
		}

		public void ReleaseClaimedPath()
		{
			if (m_Last != null)
			{
				m_Last.Release(this, true);
				m_Last = null;
			}
		}

		void Run(Path p)
		{
			ReleaseClaimedPath();
			p.Calculate();
			m_Last = p;
			p.Claim(this);
			p.callback?.Invoke(p);
		}
	}
}
