using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a simple polygon (points in order, either winding) into triangles by clipping ears;
/// the result indexes the points, three a triangle, wound as the polygon is.
/// </summary>
public class Triangulator
{
	private readonly Vector2[] m_points;

	public Triangulator(Vector2[] points)
	{
		m_points = points;
	}

	public int[] Triangulate()
	{
		// Fewer than three points give an empty array.
		int n = m_points.Length;
		List<int> triangles = new List<int>();
		if (n < 3)
		{
			return triangles.ToArray();
		}
		List<int> polygon = new List<int>(n);
		for (int i = 0; i < n; i++)
		{
			polygon.Add(i);
		}
		// The ear tests multiply by this sign, so one code path serves both windings.
		float winding = Mathf.Sign(SignedArea());
		// Stops after two passes around the polygon without finding an ear, for example on
		// self-intersecting input. The result then covers only part of the polygon.
		int guard = 2 * n;
		int v = 0;
		while (polygon.Count > 3 && guard > 0)
		{
			int count = polygon.Count;
			int prev = polygon[(v + count - 1) % count];
			int curr = polygon[v % count];
			int next = polygon[(v + 1) % count];
			if (IsEar(polygon, prev, curr, next, winding))
			{
				triangles.Add(prev);
				triangles.Add(curr);
				triangles.Add(next);
				polygon.RemoveAt(v % count);
				// Each clipped ear restarts the budget for the smaller polygon.
				guard = 2 * polygon.Count;
			}
			else
			{
				v++;
				guard--;
			}
			v %= polygon.Count;
		}
		if (polygon.Count == 3)
		{
			triangles.AddRange(polygon);
		}
		return triangles.ToArray();
	}

	private float SignedArea()
	{
		float area = 0.0f;
		for (int i = 0, j = m_points.Length - 1; i < m_points.Length; j = i++)
		{
			area += (m_points[j].x * m_points[i].y) - (m_points[i].x * m_points[j].y);
		}
		return area * 0.5f;
	}

	private bool IsEar(List<int> polygon, int prev, int curr, int next, float winding)
	{
		Vector2 a = m_points[prev];
		Vector2 b = m_points[curr];
		Vector2 c = m_points[next];
		// A reflex or collinear corner is never an ear.
		if (Cross(a, b, c) * winding <= 0.0f)
		{
			return false;
		}
		foreach (int p in polygon)
		{
			if (p != prev && p != curr && p != next && Inside(m_points[p], a, b, c, winding))
			{
				return false;
			}
		}
		return true;
	}

	private static float Cross(Vector2 a, Vector2 b, Vector2 c)
	{
		return ((b.x - a.x) * (c.y - a.y)) - ((b.y - a.y) * (c.x - a.x));
	}

	private static bool Inside(Vector2 p, Vector2 a, Vector2 b, Vector2 c, float winding)
	{
		// Points on an edge count as inside, so a vertex touching the candidate triangle blocks
		// it.
		return Cross(a, b, p) * winding >= 0.0f && Cross(b, c, p) * winding >= 0.0f && Cross(c, a, p) * winding >= 0.0f;
	}
}
