/*
 * On a local button press, gives the activating player the grab animation and puts the left hand
 * on the IK point nearest this object, provided the first inventory slot is free. Every call is
 * also passed to the base target.
 */
using UnityEngine;

public class HandIKTriggerTarget : TriggerTarget
{
    public GameObject[] m_IKPositions;

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        // Remote activations are skipped, so only the local client moves its player's hand.
        if (!activator.m_triggeredRemotely && conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonPress)
        {
            PlayerControl pc = activator.m_playerControl;
            // The length check keeps GetClosestIKPoint from returning null into the hand target.
            if (pc != null && m_IKPositions.Length > 0 && !pc.PlayerInventory.HasCarryableInSlot(0))
            {
                pc.AnimatedObjComponent.SetAnimationFloat(AnimationID.IKGrabAnimationType, 1, false);
                pc.m_LeftHandIKTarget = GetClosestIKPoint();
            }
        }
    }

    public override void BeginHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        base.BeginHoldActivate(triggerColliderState, conditionMet);
    }

    public override void CancelHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        base.CancelHoldActivate(triggerColliderState, conditionMet);
    }

    public override void OnStayTriggerNonEmpty()
    {
        // No member required.
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        return true;
    }

    /// <summary>
    /// Linear scan for the point nearest this transform; the strict comparison keeps the earliest
    /// point on ties.
    /// </summary>
    private GameObject GetClosestIKPoint()
    {
        GameObject result = null;
        float maxDistance = float.PositiveInfinity;
        Vector3 referencePosition = transform.position;

        foreach (GameObject go in m_IKPositions)
        {
            float distance = Vector3.Distance(go.transform.position, referencePosition);

            if (distance < maxDistance)
            {
                result = go;
                maxDistance = distance;
            }
        }

        return result;
    }
}
