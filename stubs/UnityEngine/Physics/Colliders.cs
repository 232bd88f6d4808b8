// Stand-in for the Unity engine: Collider and its shapes (box, sphere, capsule, mesh as its bounds), with real ray, overlap and sweep tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_all = new List<Collider>();
        bool m_enabled = true;

        public Collider() { s_all.Add(this); }

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public bool isTrigger { get; set; }
        internal Rigidbody attachedRigidbody { get { return m_gameObject != null ? m_gameObject.GetComponentInParent<Rigidbody>() : null; } }
        internal bool Live { get { return !m_destroyed && m_enabled && m_gameObject != null && !m_gameObject.m_isAsset && m_gameObject.activeInHierarchy; } }

        public Bounds bounds
        {
            get
            {
                if (!Live) return new Bounds(Vector3.zero, Vector3.zero);
                Vector3 he = HalfExtents, c = WorldCenter;
                Quaternion r = transform.rotation;
                if (this is SphereCollider) return new Bounds(c, he * 2f);
                Vector3 ax = r * new Vector3(he.x, 0, 0), ay = r * new Vector3(0, he.y, 0), az = r * new Vector3(0, 0, he.z);
                Vector3 e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(c, e * 2f);
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!Live) return false;
            return Cast(ray.origin, ray.direction, maxDistance, 0f, ref hitInfo);
        }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalSize { get { return Vector3.zero; } }
        internal Vector3 WorldCenter { get { return transform.TransformPoint(LocalCenter); } }
        internal Vector3 Scale { get { Vector3 s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
        internal virtual Vector3 HalfExtents { get { return Vector3.Scale(LocalSize * 0.5f, Scale); } }

        // The shape as a body's move sweeps it: a box, its three half-axes.
        internal virtual Shape WorldShape
        {
            get { Quaternion q = transform.rotation; Vector3 he = HalfExtents; return new Shape(WorldCenter, new[] { q * new Vector3(he.x, 0, 0), q * new Vector3(0, he.y, 0), q * new Vector3(0, 0, he.z) }, 0f); }
        }

        // Nearer than this a cast's start is on the shape.
        internal const float Touch = 1e-5f;

        // Ray (unit direction) against the shape grown by r; a ray starting inside or on it finds nothing, as in Unity.
        internal virtual bool Cast(Vector3 o, Vector3 d, float max, float r, ref RaycastHit hit)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 lo = inv * (o - WorldCenter), ld = inv * d, he = HalfExtents + Vector3.one * r;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-8f) { if (Math.Abs(lo[i]) > he[i]) return false; continue; }
                float t1 = (-he[i] - lo[i]) / ld[i], t2 = (he[i] - lo[i]) / ld[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < Touch || tmin > max) return false;
            Vector3 n = Vector3.zero;
            n[axis] = ld[axis] > 0 ? -1f : 1f;
            return Hit(ref hit, o, d, tmin, transform.rotation * n, r);
        }

        internal virtual Vector3 ClosestPoint(Vector3 p)
        {
            Quaternion rot = transform.rotation;
            Vector3 c = WorldCenter, l = Quaternion.Inverse(rot) * (p - c), he = HalfExtents;
            return c + rot * new Vector3(Mathf.Clamp(l.x, -he.x, he.x), Mathf.Clamp(l.y, -he.y, he.y), Mathf.Clamp(l.z, -he.z, he.z));
        }

        internal bool Hit(ref RaycastHit hit, Vector3 o, Vector3 d, float t, Vector3 n, float r)
        {
            hit.m_Collider = this;
            hit.distance = t;
            hit.normal = n;
            hit.point = o + d * t - n * r;
            return true;
        }

        internal static bool SphereHit(Vector3 o, Vector3 d, Vector3 c, float rad, out float t)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - rad * rad, disc = b * b - cc;
            t = -b - (float)Math.Sqrt(Math.Max(0f, disc));
            return cc > 0f && disc >= 0f && t > Touch;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize { get { return size; } }
    }

    /// <summary>
    /// This stub collides as the box of its mesh's bounds, while Unity tests the mesh's own
    /// triangles.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Vector3 LocalCenter { get { return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero; } }
        internal override Vector3 LocalSize { get { return sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal float WorldRadius { get { Vector3 s = Scale; return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }
        internal override Vector3 HalfExtents { get { return Vector3.one * WorldRadius; } }
        internal override Shape WorldShape { get { return new Shape(WorldCenter, new Vector3[0], WorldRadius); } }

        internal override bool Cast(Vector3 o, Vector3 d, float max, float r, ref RaycastHit hit)
        {
            Vector3 c = WorldCenter;
            return SphereHit(o, d, c, WorldRadius + r, out float t) && t <= max && Hit(ref hit, o, d, t, (o + d * t - c).normalized, r);
        }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = WorldCenter, v = p - c;
            return v.magnitude <= WorldRadius ? p : c + v.normalized * WorldRadius;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter { get { return center; } }

        float WorldRadius
        {
            get { Vector3 s = Scale; return radius * Math.Max(direction == 0 ? s.y : s.x, direction == 2 ? s.y : s.z); }
        }
        float HalfLine { get { return Math.Max(0f, height * 0.5f * Scale[direction] - WorldRadius); } }
        void Segment(out Vector3 a, out Vector3 b)
        {
            Vector3 ax = Vector3.zero;
            ax[direction] = 1f;
            ax = transform.rotation * ax * HalfLine;
            a = WorldCenter - ax;
            b = WorldCenter + ax;
        }

        internal override Vector3 HalfExtents
        {
            get { Vector3 e = Vector3.one * WorldRadius; e[direction] += HalfLine; return e; }
        }
        internal override Shape WorldShape { get { Segment(out Vector3 a, out Vector3 b); return new Shape((a + b) * 0.5f, new[] { (b - a) * 0.5f }, WorldRadius); } }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Segment(out Vector3 a, out Vector3 b);
            Vector3 q = OnSegment(a, b, p), v = p - q;
            return v.magnitude <= WorldRadius ? p : q + v.normalized * WorldRadius;
        }

        static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        internal override bool Cast(Vector3 o, Vector3 d, float max, float r, ref RaycastHit hit)
        {
            Segment(out Vector3 a, out Vector3 b);
            float rad = WorldRadius + r;
            if ((o - OnSegment(a, b, o)).magnitude <= rad + Touch) return false;
            float best = float.PositiveInfinity;
            Vector3 n = Vector3.zero;
            foreach (Vector3 c in new[] { a, b })
                if (SphereHit(o, d, c, rad, out float t) && t < best) { best = t; n = (o + d * t - c).normalized; }
            Vector3 ba = b - a, oc = o - a;
            float baba = ba.sqrMagnitude, bard = Vector3.Dot(ba, d), baoc = Vector3.Dot(ba, oc);
            float k2 = baba - bard * bard, k1 = baba * Vector3.Dot(oc, d) - baoc * bard, k0 = baba * oc.sqrMagnitude - baoc * baoc - rad * rad * baba;
            float h = k1 * k1 - k2 * k0;
            if (k2 > 1e-8f && h >= 0f)
            {
                float t = (-k1 - (float)Math.Sqrt(h)) / k2, y = baoc + t * bard;
                if (t >= 0f && y > 0f && y < baba && t < best) { best = t; n = (oc + d * t - ba * (y / baba)) / rad; }
            }
            return best <= max && Hit(ref hit, o, d, best, n.normalized, r);
        }
    }
}
