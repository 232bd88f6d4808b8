/*
 * Fires a UnityEvent when the watched item is picked up by the chosen kind of owner. The handler
 * is registered with the item in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.Events;

public class DoozeOnItemPickedUp : MonoBehaviour 
{
	public TriggerCondition.TriggerBy   m_pickedUpBy;
	public Item             m_item;
	public UnityEvent       m_doozeOnItemPickedUp = null;

	public void OnEnable()
	{
		if(m_item != null)
		{
			m_item.AddItemPickedUpDelegate(ItemPickedUp);
		}
	}

	public void OnDisable()
	{
		if(m_item != null)
		{
			m_item.RemoveItemPickedUpDelegate(ItemPickedUp);
		}
	}

    private void ItemPickedUp(Item item)
	{
		if(null != m_doozeOnItemPickedUp)
		{
            bool doIt = false;
            // Player requires item.ownerIsPlayer, AI requires it to be false, and Both ignores the
            // owner; no event is invoked for any other value.
            switch (m_pickedUpBy)
            {
                case TriggerCondition.TriggerBy.Player: doIt = item.ownerIsPlayer; break;
                case TriggerCondition.TriggerBy.AI:     doIt = !item.ownerIsPlayer; break;
                case TriggerCondition.TriggerBy.Both:   doIt = true; break;
            }
            if (doIt)
            {
                m_doozeOnItemPickedUp.Invoke();
            }
		}
	}
}
