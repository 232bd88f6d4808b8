/*
 * Registers a four-corner edge surface for each level-edge set loaded by the nav mesh loader. Each
 * surface is built from the bottom face of this object's mesh bounds, widened by that set's
 * character radius. Init waits until loading has finished, running from Start or later from
 * Update. OnEnable and OnDisable switch the stored surfaces on or off. Update recomputes the
 * corners every frame and pushes an update only when they move.
 */
using System.Collections.ObjectModel;
using UnityEngine;

public class DynamicLevelEdgeObjectOOBB : MonoBehaviour
{
	/// <summary>
	/// Holds the four world-space corners of one surface. Equals uses exact vector equality, so any
	/// transform change counts as a change.
	/// </summary>
	private struct Points
	{
		public Vector3 m_p1;

		public Vector3 m_p2;

		public Vector3 m_p3;

		public Vector3 m_p4;

		public bool Equals(Points other)
		{
			return m_p1 == other.m_p1 && m_p2 == other.m_p2 && m_p3 == other.m_p3 && m_p4 == other.m_p4;
		}
	}

	private ReadOnlyCollection<LevelEdges> m_levelEdges;

	private Mesh m_mesh;

	private Points[] m_points;

	private int[] m_surfaceIndices;

	/// <summary>
	/// Makes sure the scale error is logged only once per component.
	/// </summary>
	private bool m_doneError;

	private void Start()
	{
		if (ShouldInitialise())
		{
			Init();
		}
	}

	/// <summary>
	/// Init can set m_levelEdges yet leave m_surfaceIndices null when the collection is empty or
	/// the filter or mesh is missing. That is why Update also checks the indices.
	/// </summary>
	private bool Initialised()
	{
		return m_levelEdges != null;
	}

	private bool ShouldInitialise()
	{
		return !NavMeshLoader.m_loading;
	}

	private void Init()
	{
		m_levelEdges = NavMeshLoader.AILevelEdgesCollection;
		if (m_levelEdges != null && m_levelEdges.Count > 0)
		{
			MeshFilter component = this.GetComponent<MeshFilter>();
			if (component != null)
			{
				m_mesh = component.sharedMesh;
				if (m_mesh != null)
				{
					// There is one slot per level-edge set, in collection order. A slot stays -1
					// when that set has no edge data and so got no surface.
					m_surfaceIndices = new int[m_levelEdges.Count];
					m_points = new Points[m_levelEdges.Count];
					for (int i = 0; i < m_levelEdges.Count; i++)
					{
						m_surfaceIndices[i] = -1;
						if (m_levelEdges[i].levelEdgeData != null)
						{
							GetPoints(out m_points[i], m_levelEdges[i].characterRadius);
							LevelEdgeData.EdgePointList edge = default(LevelEdgeData.EdgePointList);
							edge.m_points = new LevelEdgeData.EdgePoint[4];
							edge.m_points[0].m_position = m_points[i].m_p1;
							edge.m_points[1].m_position = m_points[i].m_p2;
							edge.m_points[2].m_position = m_points[i].m_p3;
							edge.m_points[3].m_position = m_points[i].m_p4;
							m_surfaceIndices[i] = m_levelEdges[i].levelEdgeData.AddEdgeSurface(ref edge);
						}
						else
						{
							Debug.LogWarning("No level edge data so DynamicLevelEdgeObjectOOBB cannot be initialised", this);
						}
					}
				}
				else
				{
					Debug.LogError("Missing mesh", this);
				}
			}
			else
			{
				Debug.LogError("Missing mesh filter", this);
			}
		}
		else
		{
			Debug.LogWarning("No level edges so DynamicLevelEdgeObjectOOBB cannot be initialised", this);
		}
	}

	private void OnEnable()
	{
		if (Initialised())
		{
			for (int i = 0; i < m_levelEdges.Count; i++)
			{
				if (m_surfaceIndices[i] != -1)
				{
					m_levelEdges[i].levelEdgeData.SetEdgeSurfaceEnabled(m_surfaceIndices[i], active: true);
				}
			}
		}
	}

	private void OnDisable()
	{
		if (Initialised())
		{
			for (int i = 0; i < m_levelEdges.Count; i++)
			{
				if (m_surfaceIndices[i] != -1)
				{
					m_levelEdges[i].levelEdgeData.SetEdgeSurfaceEnabled(m_surfaceIndices[i], active: false);
				}
			}
		}
	}

	private void Update()
	{
		if (!Initialised() && ShouldInitialise())
		{
			Init();
		}
		if (!Initialised() || m_surfaceIndices == null)
		{
			return;
		}
		for (int i = 0; i < m_levelEdges.Count; i++)
		{
			if (m_surfaceIndices[i] != -1)
			{
				GetPoints(out var points, m_levelEdges[i].characterRadius);
				// Only changed corners are sent on, and the surface is updated in place under the
				// index it was given by AddEdgeSurface.
				if (!m_points[i].Equals(points))
				{
					m_points[i] = points;
					LevelEdgeData.EdgePointList edge = default(LevelEdgeData.EdgePointList);
					edge.m_points = new LevelEdgeData.EdgePoint[4];
					edge.m_points[0].m_position = m_points[i].m_p1;
					edge.m_points[1].m_position = m_points[i].m_p2;
					edge.m_points[2].m_position = m_points[i].m_p3;
					edge.m_points[3].m_position = m_points[i].m_p4;
					m_levelEdges[i].levelEdgeData.UpdateEdgeSurface(m_surfaceIndices[i], ref edge);
				}
			}
		}
	}

	private void GetPoints(out Points points, float characterRadius)
	{
		// Both the world (lossy) scale and the local scale must equal one.
		if (!m_doneError && ((this.transform.lossyScale != Vector3.one) || (this.transform.localScale != Vector3.one)))
		{
			Debug.LogError("Bad scale on object [click me]", this);
			m_doneError = true;
		}
		Bounds bounds = m_mesh.bounds;
		Vector3 center = bounds.center;
		// The padding applies to x and z only. For example, extents (1,2,3) with radius 0.5 give
		// (1.5,2,3.5).
		Vector3 vector = bounds.extents + new Vector3(characterRadius, 0f, characterRadius);
		// Every corner sits at center.y minus the y extent, which is the bottom face of the local
		// bounds. The corners are ordered (+x,+z), (-x,+z), (-x,-z), (+x,-z) and then transformed
		// to world space.
		points = new Points
		{
			m_p1 = this.transform.TransformPoint(center + new Vector3(vector.x, 0f - vector.y, vector.z)),
			m_p2 = this.transform.TransformPoint(center + new Vector3(0f - vector.x, 0f - vector.y, vector.z)),
			m_p3 = this.transform.TransformPoint(center + new Vector3(0f - vector.x, 0f - vector.y, 0f - vector.z)),
			m_p4 = this.transform.TransformPoint(center + new Vector3(vector.x, 0f - vector.y, 0f - vector.z))
		};
	}
}
