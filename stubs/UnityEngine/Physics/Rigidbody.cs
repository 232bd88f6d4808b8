// Stand-in for the Unity engine: Rigidbody (moves by its velocity), Collision, ContactPoint, HingeJoint.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> s_all = new List<Rigidbody>();
        public Rigidbody() { s_all.Add(this); }

        internal bool m_sleeping;
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public void Sleep() { m_sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { m_sleeping = false; }

        // The velocity change a force makes on the body (a force and an impulse by its mass).
        Vector3 Change(Vector3 f, ForceMode mode)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) f /= mass;
            return mode == ForceMode.Force || mode == ForceMode.Acceleration ? f * Time.fixedDeltaTime : f;
        }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            m_sleeping = false;
            velocity += Change(force, mode);
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            m_sleeping = false;
            angularVelocity = Vector3.ClampMagnitude(angularVelocity + Change(torque, mode), maxAngularVelocity);
        }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
        public float bounciness { get; set; }
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    /// <summary>
    /// This stub only holds the settings, while Unity's hinge constrains the bodies it joins.
    /// </summary>
    public class HingeJoint : Component
    {
        public JointLimits limits { get; set; }
        public JointSpring spring { get; set; }
        public bool useLimits { get; set; }
        public bool useSpring { get; set; }
    }
}
