// Stand-in for the Unity engine: Mesh and MeshFilter (keep their data; bounds worked out from the vertices).
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public void Clear() { m_vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; normals = new Vector3[0]; colors = new Color[0]; bounds = new Bounds(); }
        public void Optimize() { }
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(m_vertices[t[i + 1]] - m_vertices[t[i]], m_vertices[t[i + 2]] - m_vertices[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            get
            {
                // As Unity: a filter without a mesh makes a new empty one of its own.
                if (sharedMesh == null) { sharedMesh = new Mesh(); m_own = true; }
                if (sharedMesh != null && !m_own)
                {
                    // colors are left out of this copy; Unity's instance keeps every channel of
                    // the mesh.
                    Mesh m = new Mesh { name = sharedMesh.name + " Instance", vertices = sharedMesh.vertices, triangles = sharedMesh.triangles, uv = sharedMesh.uv, normals = sharedMesh.normals };
                    sharedMesh = m;
                    m_own = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; m_own = true; }
        }
        bool m_own;
    }
}
