/*
 * Forwards each activation to m_doorKeypad.KeypadActivated, and accepts any collider state as a
 * trigger.
 */
using UnityEngine;

public class DoorKeypadTriggerTarget : TriggerTarget 
{
	public DoorKeypad m_doorKeypad;
	
	public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        m_doorKeypad.KeypadActivated();
    }

	public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
		return true;
    }
}
