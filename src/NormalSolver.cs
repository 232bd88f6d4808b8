using System.Collections.Generic;
using UnityEngine;

public static class NormalSolver
{
	/// <summary>
	/// Smooths the normals across vertices that share a position (faces within angle degrees of
	/// each other are averaged) and stores them in the vertex colours, mapped from -1..1 to 0..1,
	/// for outline shaders; the mesh's own normals are left as they are.
	/// </summary>
	public static void RecalculateNormalsStoreInVertexColour(Mesh mesh, float angle)
	{
		Vector3[] vertices = mesh.vertices;
		int[] triangles = mesh.triangles;
		float cosLimit = Mathf.Cos(angle * Mathf.Deg2Rad);

		Vector3[] faceNormals = new Vector3[triangles.Length / 3];
		Vector3[] ownNormals = new Vector3[vertices.Length];
		Dictionary<Vector3, List<int>> facesAtPosition = new Dictionary<Vector3, List<int>>();
		for (int f = 0; f < faceNormals.Length; f++)
		{
			Vector3 a = vertices[triangles[3 * f]];
			Vector3 b = vertices[triangles[(3 * f) + 1]];
			Vector3 c = vertices[triangles[(3 * f) + 2]];
			faceNormals[f] = Vector3.Cross(b - a, c - a).normalized;
			for (int k = 0; k < 3; k++)
			{
				int v = triangles[(3 * f) + k];
				ownNormals[v] += faceNormals[f];
				List<int> faces;
				if (!facesAtPosition.TryGetValue(vertices[v], out faces))
				{
					faces = new List<int>();
					facesAtPosition.Add(vertices[v], faces);
				}
				faces.Add(f);
			}
		}

		Color[] colours = new Color[vertices.Length];
		for (int v = 0; v < vertices.Length; v++)
		{
			Vector3 own = ownNormals[v].normalized;
			Vector3 sum = Vector3.zero;
			List<int> faces;
			if (facesAtPosition.TryGetValue(vertices[v], out faces))
			{
				foreach (int f in faces)
				{
					if (Vector3.Dot(own, faceNormals[f]) >= cosLimit - 0.0001f)
					{
						sum += faceNormals[f];
					}
				}
			}
			Vector3 n = (sum == Vector3.zero) ? own : sum.normalized;
			colours[v] = new Color((n.x * 0.5f) + 0.5f, (n.y * 0.5f) + 0.5f, (n.z * 0.5f) + 0.5f, 1.0f);
		}
		mesh.colors = colours;
	}
}
