// Stand-in for A* Pathfinding Project's graphs and AstarPath: navmesh graphs loaded from data, nearest-node queries, flood fill.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Pathfinding;
using UnityEngine;

namespace Pathfinding
{
	public abstract class NavGraph
	{
		public uint graphIndex;

		public abstract void GetNodes(Func<GraphNode, bool> action);

		public void GetNodes(Action<GraphNode> action)
		{
			GetNodes(node => { action(node); return true; });
		}

		// No scene geometry is voxelised here: a scan keeps the nodes the graph already has.
		public virtual void Scan()
		{
		}
	}

	// A navmesh of triangles over shared vertices; neighbours are the triangles sharing an edge.
	public class RecastGraph : NavGraph, INavmeshHolder
	{
		public float characterRadius = 0.5f;
		public Vector3 forcedBoundsCenter;
		public Vector3 forcedBoundsSize = new Vector3(100f, 40f, 100f);
		internal Int3[] vertices = new Int3[0];
		internal TriangleMeshNode[] nodes = new TriangleMeshNode[0];

		public Int3 GetVertex(int index)
		{
			return vertices[index];
		}

		public override void GetNodes(Func<GraphNode, bool> action)
		{
			foreach (TriangleMeshNode node in nodes)
			{
				if (!action(node))
				{
					return;
				}
			}
		}

		// The bounds are the graph's own when it has triangles; true when there is something to bound.
		public bool SnapForceBoundsToScene()
		{
			if (vertices.Length == 0)
			{
				return true;
			}
			Vector3 min = (Vector3)vertices[0], max = min;
			foreach (Int3 v in vertices)
			{
				min = Vector3.Min(min, (Vector3)v);
				max = Vector3.Max(max, (Vector3)v);
			}
			forcedBoundsCenter = (min + max) * 0.5f;
			forcedBoundsSize = max - min;
			return true;
		}

		internal void SetTriangles(Int3[] verts, int[][] triangles)
		{
			TriangleMeshNode.SetNavmeshHolder(graphIndex, this);
			vertices = verts;
			nodes = new TriangleMeshNode[triangles.Length];
			var edges = new Dictionary<long, List<TriangleMeshNode>>();
			for (int i = 0; i < triangles.Length; i++)
			{
				int[] t = triangles[i];
				var node = new TriangleMeshNode { v0 = t[0], v1 = t[1], v2 = t[2], GraphIndex = graphIndex };
				node.position = new Int3((verts[t[0]].x + verts[t[1]].x + verts[t[2]].x) / 3, (verts[t[0]].y + verts[t[1]].y + verts[t[2]].y) / 3, (verts[t[0]].z + verts[t[1]].z + verts[t[2]].z) / 3);
				nodes[i] = node;
				for (int e = 0; e < 3; e++)
				{
					int a = t[e], b = t[(e + 1) % 3];
					long key = Math.Min(a, b) * (long)int.MaxValue + Math.Max(a, b);
					if (!edges.TryGetValue(key, out var list))
					{
						edges[key] = list = new List<TriangleMeshNode>();
					}
					list.Add(node);
				}
			}
			var links = new Dictionary<TriangleMeshNode, List<GraphNode>>();
			foreach (List<TriangleMeshNode> shared in edges.Values)
			{
				foreach (TriangleMeshNode a in shared)
				{
					foreach (TriangleMeshNode b in shared)
					{
						if (a != b)
						{
							if (!links.TryGetValue(a, out var l))
							{
								links[a] = l = new List<GraphNode>();
							}
							l.Add(b);
						}
					}
				}
			}
			foreach (var pair in links)
			{
				pair.Key.connections = pair.Value.ToArray();
			}
		}

		// Walks from the hint node along the segment (seen from above); true, with the hit, when it leaves the navmesh.
		public bool Linecast(Vector3 origin, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace)
		{
			hit = new GraphHitInfo { origin = origin, point = end };
			var node = hint as TriangleMeshNode;
			if (node == null)
			{
				node = AstarPath.NearestIn(this, origin, NNConstraint.None).node as TriangleMeshNode;
			}
			var visited = new HashSet<GraphNode>();
			while (node != null && visited.Add(node))
			{
				trace?.Add(node);
				if (!node.Walkable)
				{
					hit.node = node;
					hit.point = origin;
					return true;
				}
				if (node.ContainsXZ(end))
				{
					return false;
				}
				// The segment leaves the triangle through the edge it crosses last.
				int exit = -1;
				float exitT = -1f;
				for (int e = 0; e < 3; e++)
				{
					if (SegmentsCrossXZ(origin, end, (Vector3)node.GetVertex(e), (Vector3)node.GetVertex((e + 1) % 3), out float t) && t > exitT)
					{
						exit = e;
						exitT = t;
					}
				}
				TriangleMeshNode next = null;
				if (exit >= 0)
				{
					foreach (GraphNode c in node.connections)
					{
						var tri = c as TriangleMeshNode;
						if (tri != null && !visited.Contains(tri) && SharesEdge(tri, node.GetVertexIndex(exit), node.GetVertexIndex((exit + 1) % 3)))
						{
							next = tri;
						}
					}
				}
				if (next == null)
				{
					hit.node = node;
					hit.point = origin + (end - origin) * Mathf.Max(exitT, 0f);
					return true;
				}
				node = next;
			}
			return node == null;
		}

		static bool SharesEdge(TriangleMeshNode n, int a, int b)
		{
			int count = 0;
			for (int i = 0; i < 3; i++)
			{
				int v = n.GetVertexIndex(i);
				if (v == a || v == b)
				{
					count++;
				}
			}
			return count == 2;
		}

		static bool SegmentsCrossXZ(Vector3 p, Vector3 p2, Vector3 q, Vector3 q2, out float t)
		{
			Vector3 r = p2 - p, s = q2 - q;
			float denom = TriangleMeshNode.CrossXZ(r, s);
			t = 0f;
			if (Mathf.Abs(denom) < 1e-9f)
			{
				return false;
			}
			t = TriangleMeshNode.CrossXZ(q - p, s) / denom;
			float u = TriangleMeshNode.CrossXZ(q - p, r) / denom;
			return t >= -1e-4f && t <= 1f && u >= -1e-4f && u <= 1f + 1e-4f;
		}
	}

	// The graphs of an AstarPath; serialised as JSON: {"graphs":[{"characterRadius":r,"vertices":[[x,y,z]...],"triangles":[[a,b,c]...]}]} (vertices in Int3 units).
	public class AstarData
	{
		public NavGraph[] graphs = { new RecastGraph() };

		public RecastGraph recastGraph
		{
			get { return Array.Find(graphs, g => g is RecastGraph) as RecastGraph; }
		}

		class GraphData
		{
			public float characterRadius;
			public int[][] vertices;
			public int[][] triangles;
		}

		class Data
		{
			public List<GraphData> graphs = new List<GraphData>();
		}

		/// <summary>
		/// settings is ignored and the output is always this JSON; A* writes its own zipped format,
		/// shaped by settings.
		/// </summary>
		public byte[] SerializeGraphs(Serialization.SerializeSettings settings)
		{
			var data = new Data();
			foreach (RecastGraph g in graphs)
			{
				data.graphs.Add(new GraphData
				{
					characterRadius = g.characterRadius,
					vertices = Array.ConvertAll(g.vertices, v => new[] { v.x, v.y, v.z }),
					triangles = Array.ConvertAll(g.nodes, n => new[] { n.v0, n.v1, n.v2 }),
				});
			}
			return System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
		}

		public void DeserializeGraphs(byte[] bytes)
		{
			Data data = JsonConvert.DeserializeObject<Data>(System.Text.Encoding.UTF8.GetString(bytes));
			graphs = new NavGraph[data.graphs.Count];
			for (int i = 0; i < graphs.Length; i++)
			{
				GraphData g = data.graphs[i];
				var graph = new RecastGraph { graphIndex = (uint)i, characterRadius = g.characterRadius };
				graph.SetTriangles(Array.ConvertAll(g.vertices, v => new Int3(v[0], v[1], v[2])), g.triangles);
				graphs[i] = graph;
			}
			FloodFill();
		}

		// Numbers each connected set of walkable nodes with its own area (unwalkable nodes get 0).
		internal void FloodFill()
		{
			uint area = 0;
			var all = new List<GraphNode>();
			foreach (NavGraph graph in graphs)
			{
				graph.GetNodes(n => { n.Area = 0; all.Add(n); });
			}
			foreach (GraphNode seed in all)
			{
				if (seed.Walkable && seed.Area == 0)
				{
					area++;
					foreach (GraphNode n in PathUtilities.GetReachableNodes(seed))
					{
						n.Area = area;
					}
				}
			}
		}
	}

	public static class PathUtilities
	{
		// Every walkable node connected to seed through walkable nodes, seed first.
		public static List<GraphNode> GetReachableNodes(GraphNode seed)
		{
			var result = new List<GraphNode>();
			var seen = new HashSet<GraphNode> { seed };
			var queue = new Queue<GraphNode>();
			queue.Enqueue(seed);
			while (queue.Count > 0)
			{
				GraphNode node = queue.Dequeue();
				result.Add(node);
				foreach (GraphNode c in node.connections)
				{
					if (c.Walkable && seen.Add(c))
					{
						queue.Enqueue(c);
					}
				}
			}
			return result;
		}
	}
}

namespace Pathfinding.Serialization
{
	public class SerializeSettings
	{
		public static SerializeSettings All
		{
			get { return new SerializeSettings(); }
		}
	}
}

// The scene's pathfinding object (global namespace, as in the library): its graphs, nearest-node queries and flood fill.
public class AstarPath : MonoBehaviour
{
	public static AstarPath active;
	public AstarData astarData = new AstarData();
	public float maxNearestNodeDistance = 100f;

	public NavGraph[] graphs
	{
		get { return astarData.graphs; }
	}

	void Awake()
	{
		active = this;
	}

	void OnDestroy()
	{
		if (active == this)
		{
			active = null;
		}
	}

	public void Scan()
	{
		foreach (NavGraph graph in graphs)
		{
			graph.Scan();
		}
		FloodFill();
	}

	public void FloodFill()
	{
		astarData.FloodFill();
	}

	public NNInfo GetNearest(Vector3 position)
	{
		return GetNearest(position, NNConstraint.Default);
	}

	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		var best = new NNInfo { clampedPosition = position };
		float bestDist = constraint != null && constraint.constrainDistance ? maxNearestNodeDistance * maxNearestNodeDistance : float.PositiveInfinity;
		foreach (NavGraph graph in graphs)
		{
			if (constraint != null && (constraint.graphMask & (1 << (int)graph.graphIndex)) == 0)
			{
				continue;
			}
			NNInfo info = NearestIn(graph, position, constraint);
			if (info.node != null && (info.clampedPosition - position).sqrMagnitude <= bestDist)
			{
				bestDist = (info.clampedPosition - position).sqrMagnitude;
				best = info;
			}
		}
		return best;
	}

	internal static NNInfo NearestIn(NavGraph graph, Vector3 position, NNConstraint constraint)
	{
		var best = new NNInfo { clampedPosition = position };
		float bestDist = float.PositiveInfinity;
		graph.GetNodes(node =>
		{
			if (constraint == null || constraint.Suitable(node))
			{
				Vector3 p = node.ClosestPointOnNode(position);
				float d = (p - position).sqrMagnitude;
				if (d < bestDist)
				{
					bestDist = d;
					best.node = node;
					best.clampedPosition = p;
				}
			}
		});
		return best;
	}

	internal bool HasNodes
	{
		get
		{
			bool any = false;
			foreach (NavGraph graph in graphs)
			{
				graph.GetNodes(n => { any = true; return false; });
			}
			return any;
		}
	}
}
