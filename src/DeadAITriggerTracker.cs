/*
 * Tracks ragdoll colliders inside a set of trigger colliders and tells subscribers when one
 * leaves. Awake attaches a filter component that routes trigger events from m_colliders to the
 * private handlers. The enter handler records ragdoll colliders, and the exit handler removes them
 * and raises RagdollLeftColliderCB.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeadAITriggerTracker : MonoBehaviour
{
    public delegate void RagDollColliderLeftTriggerCallBack();

    public Collider[] m_colliders;
    private OnTriggerEnterExitStayFilterSELECTIVE m_onTriggerFilter;

    private List<Collider> m_ragDollCollidersInTrigger = new List<Collider>();

    /// <summary>
    /// True while at least one recorded ragdoll collider has not yet exited.
    /// </summary>
    public bool MovingEntityRIPInCollider
    {
        get { return m_ragDollCollidersInTrigger.Count > 0; }
    }

    public RagDollColliderLeftTriggerCallBack RagdollLeftColliderCB;
    public void RegisterRagDollLeftColliderCallBack(RagDollColliderLeftTriggerCallBack cb)
    {
        RagdollLeftColliderCB += cb;
    }

    public void UnregisterRagDollLeftColliderCallBack(RagDollColliderLeftTriggerCallBack cb)
    {
        RagdollLeftColliderCB -= cb;
    }

    void Awake()
    {
        // With no colliders assigned, no filter is created, so nothing is ever recorded and
        // MovingEntityRIPInCollider stays false.
        if (m_colliders != null && m_colliders.Length > 0)
        {
            m_onTriggerFilter = gameObject.AddComponent<OnTriggerEnterExitStayFilterSELECTIVE>();
            m_onTriggerFilter.Init("DeadAITriggerTracker",
                                    m_colliders,
                                    FilteredOnTriggerEnter,
                                    FilteredOnTriggerExit,
                                    FilteredOnTriggerStay);
        }
    }

    private void FilteredOnTriggerEnter(Collider collider)
    {
        // Only colliders listed in MovingEntity.AllRagdollColliders are recorded. Any other
        // collider is ignored, so its exit never raises the callback.
        if (MovingEntity.AllRagdollColliders.Contains(collider))
            m_ragDollCollidersInTrigger.Add(collider);
    }

    private void FilteredOnTriggerExit(Collider collider)
    {
        // The callback fires only for colliders recorded on enter.
        if (m_ragDollCollidersInTrigger.Contains(collider))
        {
            m_ragDollCollidersInTrigger.Remove(collider);
            if (RagdollLeftColliderCB != null)
                RagdollLeftColliderCB();
        }
    }

    private void FilteredOnTriggerStay(Collider collider)
    {
    }
}
