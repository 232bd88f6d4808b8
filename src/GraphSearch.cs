/*
 * Three graph searches over nodes numbered 0 to n-1. Each is filled through AddConnection and run
 * with Execute(start, end), which returns node indices in visit order, beginning with start.
 * Dijkstra returns the cheapest path by summed weights. NearestNeighbour walks greedily along the
 * lightest edge to an unvisited node. MinimiseTurning walks greedily along the edge that bends
 * least from its current heading. Each node has a fixed connection array sized at construction,
 * and an end of -1 matches no node, so the search goes on until it cannot continue.
 */
using System;
using UnityEngine;

public class Dijkstra : IGraphSearch
{
	private struct Node
	{
		public int m_numConnections;

		public GraphConnection[] m_connections;
	}

	private Node[] m_nodes;

	public Dijkstra(int numNodes, int maxNodeConnections)
	{
		m_nodes = new Node[numNodes];
		for (int i = 0; i < numNodes; i++)
		{
			m_nodes[i] = new Node
			{
				m_numConnections = 0,
				m_connections = new GraphConnection[maxNodeConnections]
			};
		}
	}

	/// <summary>
	/// Writes at the node's current count and then raises it; the ref makes the raised count land
	/// in the array element itself. Exceeding maxNodeConnections throws IndexOutOfRangeException.
	/// </summary>
	public void AddConnection(int from, GraphConnection connection)
	{
		GraphConnection[] connections = m_nodes[from].m_connections;
		ref Node reference = ref m_nodes[from];
		int numConnections = reference.m_numConnections;
		int num = numConnections;
		reference.m_numConnections = numConnections + 1;
		connections[num] = connection;
	}

	/// <summary>
	/// array holds the best known distances, array2 marks settled nodes and array3 records each
	/// node's predecessor on the best path. Each round relaxes the settled node's edges and then
	/// scans all nodes for the nearest unsettled one. Example: with edges 0→1 (2), 0→2 (5) and 1→2
	/// (1), start 0 and end 2, settling 0 gives distances 2 and 5. Settling 1 lowers node 2 to 3
	/// via node 1. Settling 2 stops the loop, and tracing back gives [0, 1, 2].
	/// </summary>
	public int[] Execute(int start, int end = -1)
	{
		int num = m_nodes.Length;
		float[] array = new float[num];
		bool[] array2 = new bool[num];
		int[] array3 = new int[num];
		for (int i = 0; i < num; i++)
		{
			array[i] = float.MaxValue;
			array2[i] = false;
			array3[i] = -1;
		}
		int num2 = start;
		array[num2] = 0f;
		while (true)
		{
			for (int j = 0; j < m_nodes[num2].m_numConnections; j++)
			{
				int destination = m_nodes[num2].m_connections[j].m_destination;
				if (!array2[destination])
				{
					float num3 = array[num2] + m_nodes[num2].m_connections[j].m_weight;
					if (num3 < array[destination])
					{
						array[destination] = num3;
						array3[destination] = num2;
					}
				}
			}
			array2[num2] = true;
			if (num2 == end)
			{
				break;
			}
			float num4 = float.MaxValue;
			for (int k = 0; k < num; k++)
			{
				if (!array2[k] && array[k] < num4)
				{
					num2 = k;
					num4 = array[k];
				}
			}
			// No unsettled node has a finite distance left. num2 still names the last node
			// settled, so with end -1, or an end that was never reached, the returned path leads
			// to that node.
			if (num4 == float.MaxValue)
			{
				break;
			}
		}
		// Predecessors from num2 back to start fill array4 in reverse. Start is appended after the
		// loop, and array5 flips the list into start-first order.
		int[] array4 = new int[num];
		int num5 = 0;
		while (num2 != start)
		{
			array4[num5++] = num2;
			num2 = array3[num2];
		}
		array4[num5++] = num2;
		int[] array5 = new int[num5];
		int num6 = num5 - 1;
		for (int num7 = 0; num7 < num5; num7++)
		{
			array5[num7] = array4[num6 - num7];
		}
		return array5;
	}
}
public class MinimiseTurning : IGraphSearch
{
	private struct Node
	{
		public Vector3 m_position;

		public int m_numConnections;

		public GraphConnection[] m_connections;

		/// <summary>
		/// Direction a path leaves this node along each connection, at the same index as that
		/// connection in m_connections.
		/// </summary>
		public Vector3[] m_connectionPathDirections;
	}

	private Node[] m_nodes;

	private Vector3 m_referencePosition;

	private Vector3 m_referenceForwards;

	public MinimiseTurning(int numNodes, int maxNodeConnections, Vector3 referencePosition, Vector3 referenceForwards)
	{
		m_nodes = new Node[numNodes];
		for (int i = 0; i < numNodes; i++)
		{
			m_nodes[i] = new Node
			{
				m_numConnections = 0,
				m_connections = new GraphConnection[maxNodeConnections],
				m_connectionPathDirections = new Vector3[maxNodeConnections]
			};
		}
		m_referencePosition = referencePosition;
		m_referenceForwards = referenceForwards;
	}

	/// <summary>
	/// With unit vectors this is the cosine of the turn: 1 is straight on and -1 is a full
	/// reversal.
	/// </summary>
	public static float Score(Vector3 forw, Vector3 dir)
	{
		return Vector3.Dot(forw, dir);
	}

	public void SetPosition(int node, Vector3 position)
	{
		m_nodes[node].m_position = position;
	}

	/// <summary>
	/// Writes the slot at the current count without raising it. AddConnectionExtra raises the
	/// count, so each AddConnection must be followed by AddConnectionExtra for the same node to
	/// keep both arrays aligned.
	/// </summary>
	public void AddConnection(int from, GraphConnection connection)
	{
		m_nodes[from].m_connections[m_nodes[from].m_numConnections] = connection;
	}

	public void AddConnectionExtra(int from, Vector3 connectionPathDirection)
	{
		Vector3[] connectionPathDirections = m_nodes[from].m_connectionPathDirections;
		ref Node reference = ref m_nodes[from];
		int numConnections = reference.m_numConnections;
		int num = numConnections;
		reference.m_numConnections = numConnections + 1;
		connectionPathDirections[num] = connectionPathDirection;
	}

	/// <summary>
	/// Picks the node whose direction from the reference position lies closest to the reference
	/// forwards. A node at the reference position gets Unity's zero normalized vector and scores 0.
	/// </summary>
	public int CalculateStart()
	{
		int result = 0;
		float num = float.MinValue;
		int num2 = m_nodes.Length;
		for (int i = 0; i < num2; i++)
		{
			float num3 = Score(m_referenceForwards, (m_nodes[i].m_position - m_referencePosition).normalized);
			if (num3 > num)
			{
				result = i;
				num = num3;
			}
		}
		return result;
	}

	/// <summary>
	/// At each node the walk takes the unvisited neighbour whose leaving direction scores highest
	/// against the heading. The heading then becomes the reverse of that neighbour's own direction
	/// back to the node just left.
	/// </summary>
	public int[] Execute(int start, int end = -1)
	{
		int num = m_nodes.Length;
		int[] array = new int[num];
		int num2 = 0;
		bool[] array2 = new bool[num];
		for (int i = 0; i < num; i++)
		{
			array2[i] = false;
		}
		int num3 = start;
		array[num2++] = num3;
		Vector3 vector = m_nodes[num3].m_position - m_referencePosition;
		float magnitude = vector.magnitude;
		// Falling back to the reference forwards avoids dividing by a zero length when the start
		// node sits at the reference position.
		Vector3 vector2 = ((magnitude > 0f) ? (vector / magnitude) : m_referenceForwards);
		while (true)
		{
			float num4 = float.MinValue;
			int num5 = -1;
			for (int j = 0; j < m_nodes[num3].m_numConnections; j++)
			{
				int destination = m_nodes[num3].m_connections[j].m_destination;
				if (!array2[destination])
				{
					float num6 = Score(vector2, m_nodes[num3].m_connectionPathDirections[j]);
					if (num6 > num4)
					{
						num5 = destination;
						num4 = num6;
					}
				}
			}
			array2[num3] = true;
			if (num5 != -1)
			{
				// Negating the reverse connection's leaving direction gives the direction of
				// arrival at num5. If num5 has no connection back, the old heading carries over.
				for (int k = 0; k < m_nodes[num5].m_numConnections; k++)
				{
					if (m_nodes[num5].m_connections[k].m_destination == num3)
					{
						vector2 = -m_nodes[num5].m_connectionPathDirections[k];
						break;
					}
				}
				num3 = num5;
				array[num2++] = num3;
				if (num3 == end)
				{
					Array.Resize(ref array, num2);
					break;
				}
				continue;
			}
			break;
		}
		return array;
	}
}
public class NearestNeighbour : IGraphSearch
{
	private struct Node
	{
		public int m_numConnections;

		public GraphConnection[] m_connections;
	}

	private Node[] m_nodes;

	public NearestNeighbour(int numNodes, int maxNodeConnections)
	{
		m_nodes = new Node[numNodes];
		for (int i = 0; i < numNodes; i++)
		{
			m_nodes[i] = new Node
			{
				m_numConnections = 0,
				m_connections = new GraphConnection[maxNodeConnections]
			};
		}
	}

	public void AddConnection(int from, GraphConnection connection)
	{
		GraphConnection[] connections = m_nodes[from].m_connections;
		ref Node reference = ref m_nodes[from];
		int numConnections = reference.m_numConnections;
		int num = numConnections;
		reference.m_numConnections = numConnections + 1;
		connections[num] = connection;
	}

	/// <summary>
	/// Ties go to the earliest connection because the comparison is strict. Example: from node 0,
	/// with edges to 1 (weight 4) and 2 (weight 3), the walk moves to 2, and from then on 0 is
	/// ignored.
	/// </summary>
	public int[] Execute(int start, int end = -1)
	{
		int num = m_nodes.Length;
		int[] array = new int[num];
		int num2 = 0;
		bool[] array2 = new bool[num];
		for (int i = 0; i < num; i++)
		{
			array2[i] = false;
		}
		int num3 = start;
		array[num2++] = num3;
		while (true)
		{
			float num4 = float.MaxValue;
			int num5 = -1;
			for (int j = 0; j < m_nodes[num3].m_numConnections; j++)
			{
				int destination = m_nodes[num3].m_connections[j].m_destination;
				if (!array2[destination])
				{
					float weight = m_nodes[num3].m_connections[j].m_weight;
					if (weight < num4)
					{
						num4 = weight;
						num5 = destination;
					}
				}
			}
			array2[num3] = true;
			if (num5 != -1)
			{
				num3 = num5;
				array[num2++] = num3;
				if (num3 == end)
				{
					Array.Resize(ref array, num2);
					break;
				}
				continue;
			}
			break;
		}
		return array;
	}
}
