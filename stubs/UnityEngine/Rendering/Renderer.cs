// Stand-in for the Unity engine: Renderer and its kinds (keep their materials and settings; nothing is drawn).
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool m_instanced;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public bool motionVectors { get; set; } = true;
        public GameObject lightProbeProxyVolumeOverride { get; set; }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }
        public Material[] sharedMaterials { get { return (Material[])m_materials.Clone(); } set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = false; } }

        void Instance()
        {
            if (m_instanced) return;
            m_instanced = true;
            for (int i = 0; i < m_materials.Length; i++)
                if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
        }
        public Material material
        {
            // Once instanced, a material later set through sharedMaterial comes back from material
            // as it is; Unity would instance it again.
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = true; }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Mesh m = f != null ? f.sharedMesh : null;
                Bounds local = m != null ? m.bounds : new Bounds();
                Bounds b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        float m_startWidth = 1f, m_endWidth = 1f;
        Color m_startColor = Color.white, m_endColor = Color.white;
        public void SetVertexCount(int count) { Array.Resize(ref m_positions, Math.Max(0, count)); }
        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public void SetWidth(float start, float end) { m_startWidth = start; m_endWidth = end; }
        public void SetColors(Color start, Color end) { m_startColor = start; m_endColor = end; }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }
}
