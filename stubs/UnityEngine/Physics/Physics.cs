// Stand-in for the Unity engine: Physics queries (rays, sphere casts, overlaps) against the live colliders, layers and masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public struct LayerMask
    {
        static readonly string[] s_names = new string[32];
        /// <summary>
        /// Layer names are fixed in this stub, while Unity reads them from the project's settings.
        /// </summary>
        static LayerMask()
        {
            string[] fixedNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
                "NoRender", "NoProjector", "NoCollisionLayer", "StopChangeLayerRecursion", "TempLayer", "P1", "P2", "P3", "P4" };
            Array.Copy(fixedNames, s_names, fixedNames.Length);
            for (int i = 0; i < 8; i++) s_names[17 + i] = "Floor" + (i + 1);
        }

        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_names, layerName); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? s_names[layer] ?? "" : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        internal static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { s_ignored.Add((collider1, collider2)); s_ignored.Add((collider2, collider1)); }
            else { s_ignored.Remove((collider1, collider2)); s_ignored.Remove((collider2, collider1)); }
        }
        internal static bool Ignored(Collider a, Collider b) { return s_ignored.Count > 0 && s_ignored.Contains((a, b)); }

        internal static List<Collider> Live()
        {
            Collider.s_all.RemoveAll(c => c.m_destroyed);
            return Collider.s_all.FindAll(c => c.Live);
        }

        static bool Accept(Collider c, int mask, QueryTriggerInteraction q)
        {
            if ((mask & (1 << (c.gameObject.layer & 31))) == 0) return false;
            if (!c.isTrigger) return true;
            return q != QueryTriggerInteraction.Ignore;
        }

        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 d = direction.normalized;
            foreach (Collider c in Live())
            {
                RaycastHit h = new RaycastHit();
                if (Accept(c, layerMask, q) && c.Cast(origin, d, maxDistance, radius, ref h)) hits.Add(h);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (Collider c in Live())
                if (n < results.Length && Accept(c, layerMask, queryTriggerInteraction) && (c.ClosestPoint(position) - position).magnitude <= radius)
                    results[n++] = c;
            return n;
        }
    }
}
