/*
 * Fires a UnityEvent when the watched item is dropped by the chosen kind of owner. It subscribes
 * while enabled and unsubscribes when disabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class DoozeOnItemDropped : MonoBehaviour
{
    public TriggerCondition.TriggerBy m_DroppedBy;
	public Item m_item;
	public UnityEvent m_doozeOnItemDropped;

	public void OnEnable()
	{
		if(m_item != null)
		{
			m_item.AddItemDroppedDelegate(ItemDropped);
		}
	}

	public void OnDisable()
	{
		if(m_item != null)
		{
			m_item.RemoveItemDroppedDelegate(ItemDropped);
		}
	}

    void ItemDropped(Item item)
	{
		if(null != m_doozeOnItemDropped)
		{
            bool doIt = false;
            // Player fires only when the item's owner is the player, AI only when it is not, and
            // Both always fires; any other value leaves doIt false.
            switch (m_DroppedBy)
            {
                case TriggerCondition.TriggerBy.Player: doIt = item.ownerIsPlayer; break;
                case TriggerCondition.TriggerBy.AI:     doIt = !item.ownerIsPlayer; break;
                case TriggerCondition.TriggerBy.Both:   doIt = true; break;
            }
            if (doIt)
            {
                m_doozeOnItemDropped.Invoke();
            }
		}
	}
}
