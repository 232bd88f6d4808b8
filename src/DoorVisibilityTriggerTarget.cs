using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Visibility/Door Visibility Trigger Target")]
public class DoorVisibilityTriggerTarget : TriggerTarget 
{
	public Door m_door;

	public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

		// If this is AI and it's dead, set the door to auto close.
        if(activator.m_ai && activator.m_health.Dead())
        {
            m_door.SetDoorAutoClosing();
            return;
        }

        if (m_door != null)
        {
            // Handle non-stay condition type.
			if(conditionMet.m_triggerType != TriggerCondition.TriggerType.Stay)
			{
				m_door.OnActivateDoorTriggerTarget(activator, reason, conditionMet);
			}
			else
			{
	            // Open door on enter.
	            if (reason == TriggerCollider.ActivateReason.Enter && m_door.DoorIsOpen == false)
	            {
	                m_door.OnActivateDoorTriggerTarget(activator, reason, conditionMet);
	            }

	            // Close if there is no one around for both exit type.
	            if (reason == TriggerCollider.ActivateReason.Exit && m_door.DoorIsOpen == true)
	            {
	                // We want the door to close gradually when within combat mode.
	                if(activator.m_ai && activator.m_ai.InCombat)
	                {
	                    m_door.SetDoorAutoClosing();
	                    return;
	                }

	                m_door.OnActivateDoorTriggerTarget(activator, reason, conditionMet);
	            }
			}
        }
    }

    public override void BeginHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        base.BeginHoldActivate(triggerColliderState, conditionMet);

        m_door.BeingInteractedWithByPlayer = true;

        if (triggerColliderState.m_playerControl != null)
        {
            m_door.LastPlayerInteracting = triggerColliderState.m_playerControl;
            if (conditionMet.ConditionMetKey == PlayerControls.ActionMapEntry.KickDoor)
            {
                m_door.LastInteractionType = Door.DoorInteractionType.DoorKick;
            }
            else
            {
                m_door.LastInteractionType = Door.DoorInteractionType.DoorPick;
            }
        }
    }

    public override void CancelHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        base.CancelHoldActivate(triggerColliderState, conditionMet);

        m_door.BeingInteractedWithByPlayer = false;
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        // If this is a yellow door, only trigger if there is no player near and the door is open
        if(m_door != null && m_door.m_doorType == Door.DoorType.Yellow && triggerColliderState.m_ai == null && m_door.DoorIsOpen)
        {
            return false;
        }
        
        // Downed players cannot use the door.
        if (triggerColliderState.m_playerControl != null && triggerColliderState.m_playerControl.GetHealthComponent().Downed)
        {
            return false;
        }

		return true;
    }
}
