/*
 * Copies this object's EventTrigger entries onto every child Selectable, inactive ones included,
 * so those children raise the same trigger callbacks as the parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PropagateEventTrigger : MonoBehaviour
{
	private bool m_eventsAdded = false;
	
	void OnEnable()
	{
		// The copy runs on the first enable only; repeating it would append the same entries
		// again.
		if(m_eventsAdded)
		{
			return;
		}
		
		m_eventsAdded = true;
		
		EventTrigger trigger = GetComponent<EventTrigger>();
		
		Selectable[] childSelectables = gameObject.GetComponentsInChildren<Selectable>(true);
		
		foreach(Selectable selectable in childSelectables)
		{
			if(selectable.gameObject == gameObject)
			{
				continue;
			}
			AddEventTrigger(selectable.gameObject, trigger);
		}
	}
	
	void AddEventTrigger(GameObject obj, EventTrigger evtSrc)
	{
		EventTrigger trigger = obj.GetComponent<EventTrigger>();
		if(trigger == null)
		{
			trigger = obj.AddComponent<EventTrigger>();
			trigger.triggers = evtSrc.triggers;
		}
		else
		{
			// A child that already has a trigger keeps its own entries and gets the source entries
			// added after them.
			foreach(EventTrigger.Entry entry in evtSrc.triggers)
			{
				trigger.triggers.Add(entry);
			}
		}
	}
}
