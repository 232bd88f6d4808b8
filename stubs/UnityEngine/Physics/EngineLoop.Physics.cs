// Stand-in for the Unity engine: the physics step (rigidbodies move by velocity, swept against the colliders; collision and trigger messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static partial void PhysicsStep(float dt) { PhysicsWorld.Step(dt); }
    }

    internal static class PhysicsWorld
    {
        static readonly HashSet<(Collider, Collider)> s_triggers = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(Collider, Collider)> s_contacts = new HashSet<(Collider, Collider)>();

        // As in Unity, trigger and collision messages reach disabled scripts too (so they can enable themselves).
        static void Send(Collider to, string message, object arg)
        {
            GameObject go = to.gameObject;
            SendAll(go, message, arg);
            Rigidbody rb = to.attachedRigidbody;
            if (rb != null && rb.gameObject != go) SendAll(rb.gameObject, message, arg);
        }
        static void SendAll(GameObject go, string message, object arg)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed) Messages.Call(c, message, arg, true);
        }

        static bool Together(Collider a, Collider b)
        {
            if (a.gameObject == b.gameObject) return true;
            Rigidbody ra = a.attachedRigidbody;
            return ra != null && ra == b.attachedRigidbody;
        }

        internal static void Step(float dt)
        {
            List<Collider> live = Physics.Live();
            Physics.s_ignored.RemoveWhere(p => p.Item1.m_destroyed || p.Item2.m_destroyed);
            Rigidbody.s_all.RemoveAll(r => r.m_destroyed);
            foreach (Rigidbody rb in Rigidbody.s_all.ToArray())
                if (!rb.m_destroyed && !rb.m_isAsset && rb.gameObject.activeInHierarchy && !rb.isKinematic && !rb.m_sleeping) Move(rb, dt, live);

            live = Physics.Live();
            s_contacts.RemoveWhere(p => !p.Item1.Live || !p.Item2.Live || !Grow(p.Item1.bounds).Intersects(p.Item2.bounds));

            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            Bounds[] bounds = live.ConvertAll(c => c.bounds).ToArray();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if ((a.isTrigger || b.isTrigger) && bounds[i].Intersects(bounds[j]) && !Together(a, b) && !Physics.Ignored(a, b)) now.Add((a, b));
                }
            foreach ((Collider a, Collider b) in s_triggers)
                if (!now.Contains((a, b)) && a.Live && b.Live) { Send(a, "OnTriggerExit", b); Send(b, "OnTriggerExit", a); }
            foreach ((Collider a, Collider b) in now)
            {
                string m = s_triggers.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
                if (a.Live && b.Live) { Send(a, m, b); Send(b, m, a); }
            }
            s_triggers.Clear();
            s_triggers.UnionWith(now);
        }

        static Bounds Grow(Bounds b) { b.Expand(0.05f); return b; }

        // How far a body keeps off what it touches.
        const float Skin = 0.001f;
        // Friction (Unity's default material): a contact takes off as much sideways speed as this share of the speed it stops.
        const float Friction = 0.6f;

        // As Unity moves a body: out of what it overlaps the shortest way, then its colliders' shapes swept along its
        // velocity; at a contact it keeps off along the normal and slides on along the contact's plane.
        static void Move(Rigidbody rb, float dt, List<Collider> live)
        {
            Transform t = rb.transform;
            if (rb.useGravity) rb.velocity += Physics.gravity * dt;
            Vector3 w = rb.angularVelocity;
            if (w.sqrMagnitude > 0f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
            Vector3 step = rb.velocity * dt;
            List<(Collider, Collider)> pairs = new List<(Collider, Collider)>();
            if (rb.detectCollisions)
                foreach (Collider own in rb.GetComponentsInChildren<Collider>())
                {
                    if (!own.Live || own.isTrigger || own.attachedRigidbody != rb) continue;
                    Bounds reach = own.bounds;
                    reach.Expand(2f * (step.magnitude + 0.1f));
                    foreach (Collider c in live)
                    {
                        Rigidbody other = c.attachedRigidbody;
                        if (!c.isTrigger && other != rb && (other == null || other.detectCollisions) && !Physics.Ignored(own, c) && reach.Intersects(c.bounds)) pairs.Add((own, c));
                    }
                }
            foreach ((Collider own, Collider c) in pairs)
                if (Shape.Overlap(own.WorldShape, c.WorldShape, out Vector3 n, out float depth))
                {
                    t.position += n * (depth + Skin);
                    Contact(rb, own, c, n, c.WorldShape.Nearest(own.WorldShape.c));
                }
            for (int i = 0; i < 4 && step.sqrMagnitude > 1e-12f; i++)
            {
                float dist = step.magnitude, best = dist;
                Vector3 d = step / dist, normal = Vector3.zero;
                (Collider, Collider) hit = (null, null);
                foreach ((Collider own, Collider c) in pairs)
                    if (Shape.Sweep(own.WorldShape, c.WorldShape, d, best, out float at, out Vector3 n)) { best = at; normal = n; hit = (own, c); }
                if (hit.Item1 == null) { t.position += step; return; }
                t.position += d * best + normal * Skin;
                step = d * (dist - best);
                step -= normal * Math.Min(0f, Vector3.Dot(step, normal));
                Contact(rb, hit.Item1, hit.Item2, normal, hit.Item2.WorldShape.Nearest(hit.Item1.WorldShape.c));
            }
        }

        // A contact stops the body's speed into the other collider (less its friction sideways) and, when it begins,
        // sends both OnCollisionEnter.
        static void Contact(Rigidbody rb, Collider mine, Collider other, Vector3 normal, Vector3 point)
        {
            Vector3 v = rb.velocity;
            float into = Math.Min(0f, Vector3.Dot(v, normal));
            Vector3 side = v - normal * Vector3.Dot(v, normal);
            rb.velocity = v - normal * into - Vector3.ClampMagnitude(side, -into * Friction);
            if (!s_contacts.Add((mine, other))) return;
            s_contacts.Add((other, mine));
            Rigidbody orb = other.attachedRigidbody;
            Vector3 rel = v - (orb != null ? orb.velocity : Vector3.zero);
            ContactPoint cp = new ContactPoint { point = point, normal = normal };
            ContactPoint ocp = new ContactPoint { point = point, normal = -normal };
            Send(mine, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = rel, contacts = new[] { cp } });
            Send(other, "OnCollisionEnter", new Collision { collider = mine, relativeVelocity = rel, contacts = new[] { ocp } });
        }
    }
}

namespace UnityEngine
{
    // A collider's shape in the world: a core (a centre and its half-axes: a box's three, a capsule segment's one, a
    // sphere's none) grown by a radius.
    internal struct Shape
    {
        internal Vector3 c;
        internal Vector3[] axes;
        internal float r;
        internal Shape(Vector3 c, Vector3[] axes, float r) { this.c = c; this.axes = axes; this.r = r; }

        // Half its width along the unit direction n.
        float Extent(Vector3 n)
        {
            float h = r;
            foreach (Vector3 a in axes) h += Math.Abs(Vector3.Dot(a, n));
            return h;
        }

        // The core's point nearest p.
        internal Vector3 Nearest(Vector3 p)
        {
            Vector3 q = c;
            foreach (Vector3 a in axes)
                if (a.sqrMagnitude > 1e-12f) q += a * Mathf.Clamp(Vector3.Dot(p - c, a) / a.sqrMagnitude, -1f, 1f);
            return q;
        }

        // The directions that may part a from b: their half-axes, the cross products of the two's, the way between their
        // cores' nearest points (a few projections from one to the other find them) and the world's axes (for cores
        // that cross).
        static List<Vector3> Axes(Shape a, Shape b)
        {
            Vector3 p = a.c, q = b.Nearest(p);
            for (int i = 0; i < 4; i++) { p = a.Nearest(q); q = b.Nearest(p); }
            List<Vector3> all = new List<Vector3> { p - q, a.c - b.c, Vector3.right, Vector3.up, Vector3.forward };
            foreach (Vector3 u in a.axes)
            {
                all.Add(u);
                foreach (Vector3 v in b.axes) all.Add(Vector3.Cross(u, v));
            }
            all.AddRange(b.axes);
            return all.FindAll(n => n.sqrMagnitude > 1e-10f).ConvertAll(n => n.normalized);
        }

        // Whether a overlaps b; n is then the shortest way out for a, and depth how far.
        internal static bool Overlap(Shape a, Shape b, out Vector3 n, out float depth)
        {
            n = Vector3.up;
            depth = float.PositiveInfinity;
            foreach (Vector3 ax in Axes(a, b))
            {
                float s = Vector3.Dot(a.c - b.c, ax), over = a.Extent(ax) + b.Extent(ax) - Math.Abs(s);
                if (over <= 0f) return false;
                if (over < depth) { depth = over; n = s < 0f ? -ax : ax; }
            }
            return true;
        }

        // How far a goes along the unit direction d (less than max) before it touches b, and b's normal there. Along
        // each axis a enters b's span at a time; the latest is the contact for flat faces, and the same again from
        // there closes in on a rounded one. A start inside b finds nothing, as Unity's casts.
        internal static bool Sweep(Shape a, Shape b, Vector3 d, float max, out float dist, out Vector3 n)
        {
            dist = 0f;
            n = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Shape at = new Shape(a.c + d * dist, a.axes, a.r);
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                foreach (Vector3 ax in Axes(at, b))
                {
                    float s = Vector3.Dot(at.c - b.c, ax), h = at.Extent(ax) + b.Extent(ax), v = Vector3.Dot(d, ax);
                    if (Math.Abs(v) < 1e-7f) { if (Math.Abs(s) >= h) return false; continue; }
                    float t1 = (-h - s) / v, t2 = (h - s) / v;
                    if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); n = v < 0f ? ax : -ax; }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter > exit || (i == 0 && enter < 0f)) return false;
                if (enter < Collider.Touch) return true;
                dist += enter;
                if (dist >= max) return false;
            }
            return true;
        }
    }
}
