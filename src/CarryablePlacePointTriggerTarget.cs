/*
 * Lets a player carrying m_carryableItem put it down at m_placePoint. The trigger is offered only
 * while that item is carried. On activation the item is dropped from the inventory, moved to the
 * point and parented under it, and Start sets the point's initial visibility.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Mission/Carryable Place Point Trigger Target")]
public class CarryablePlacePointTriggerTarget : TriggerTarget 
{
	public GenericCarryable m_carryableItem;
    public GameObject       m_placePoint;
    /// <summary>
    /// When true, the place point object starts hidden. When false, it starts active.
    /// </summary>
    public bool             m_disablePlacePoint = true;

    protected override void Start()
    {
        base.Start();
        m_placePoint.SetActive(!m_disablePlacePoint);
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        if (!conditionMet.m_onlyFireOnce)
        {
            Debug.LogError("Carryable Place Point Trigger Target can only be fired once as after that the item will be dropped. Please tick the 'OnlyFireOnce' paramater of the trigger condition.", this);
        }

        if (activator.m_inventory != null && activator.m_inventory.IsCarryingCarryable(m_carryableItem))
        {
            // The item is dropped from the inventory before being repositioned, so the final
            // position and parent are the ones set here.
            activator.m_inventory.DropItem(m_carryableItem, m_carryableItem.m_CurrentStoredList, false);
            m_carryableItem.gameObject.transform.position = m_placePoint.transform.position;
            // Parenting makes the item follow the place point if that point moves.
            m_carryableItem.gameObject.transform.parent = m_placePoint.transform;
        }
    }

	public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        if (triggerColliderState.m_inventory != null && triggerColliderState.m_inventory.IsCarryingCarryable(m_carryableItem))
        {
            return true;
        }
        return false;
    }
}
