// Stand-in for the Unity engine: the physics step (rigidbodies move by velocity; collision and trigger messages).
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
                if (!rb.m_destroyed && rb.gameObject.activeInHierarchy && !rb.isKinematic && !rb.m_sleeping) Move(rb, dt, live);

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

        static void Move(Rigidbody rb, float dt, List<Collider> live)
        {
            Transform t = rb.transform;
            if (rb.useGravity) rb.velocity += Physics.gravity * dt;
            Vector3 w = rb.angularVelocity;
            if (w.sqrMagnitude > 0f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
            Vector3 v = rb.velocity, step = v * dt;
            float dist = step.magnitude;
            if (dist < 1e-7f) return;
            Vector3 d = step / dist;
            RaycastHit best = new RaycastHit();
            best.distance = float.PositiveInfinity;
            Collider mine = null;
            if (rb.detectCollisions)
                foreach (Collider own in rb.GetComponentsInChildren<Collider>())
                {
                    if (!own.Live || own.isTrigger || own.attachedRigidbody != rb) continue;
                    Vector3 e = own.bounds.extents;
                    float r = Math.Min(e.x, Math.Min(e.y, e.z));
                    foreach (Collider c in live)
                    {
                        RaycastHit h = new RaycastHit();
                        if (c.isTrigger || c.attachedRigidbody == rb || Physics.Ignored(own, c)) continue;
                        if (c.Cast(own.bounds.center, d, dist, r, ref h) && h.distance < best.distance) { best = h; mine = own; }
                    }
                }
            if (mine == null) { t.position += step; return; }
            t.position += d * Math.Max(0f, best.distance - 0.001f);
            Collider other = best.collider;
            Rigidbody orb = other.attachedRigidbody;
            rb.velocity = v - best.normal * Math.Min(0f, Vector3.Dot(v, best.normal));
            if (!s_contacts.Add((mine, other))) return;
            s_contacts.Add((other, mine));
            Vector3 rel = v - (orb != null ? orb.velocity : Vector3.zero);
            ContactPoint cp = new ContactPoint { point = best.point, normal = best.normal };
            ContactPoint ocp = new ContactPoint { point = best.point, normal = -best.normal };
            Send(mine, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = rel, contacts = new[] { cp } });
            Send(other, "OnCollisionEnter", new Collision { collider = mine, relativeVelocity = rel, contacts = new[] { ocp } });
        }
    }
}
