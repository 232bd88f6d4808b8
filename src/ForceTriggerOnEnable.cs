using UnityEngine;

// makes a trigger collider attached to its gameobject immediatly activate when we first enter onenable
public class ForceTriggerOnEnable : MonoBehaviour
{
    TriggerCollider m_triggerCollider;

	public void OnEnable () 
    {
        // Fetched on every enable; throws if there is no TriggerCollider on this object.
        m_triggerCollider = gameObject.GetComponent<TriggerCollider>();
        m_triggerCollider.ForceActivate();
	}
}
