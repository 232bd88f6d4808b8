using UnityEngine;

//
// Allows us to interact with vents to allow vents to operate
//

[AddComponentMenu("New Triggers/Targets/PlayerAction/Vent Trigger Target")]
public class VentTriggerTarget : GenericPlayerActionTriggerTarget
{
	public Vent m_ventScript;
	
	#region Overrides
	protected override PlayerControl.PlayerAction GetAction(TriggerCondition conditionMet, TriggerCollider.TriggerColliderState activator)
	{
		// place the player at the closest interaction point
		if (conditionMet != null)
		{
			DoorAnimations doorAnimations = null;
			if (m_InteractionAnimPositions != null)
			{
				doorAnimations = m_InteractionAnimPositions as DoorAnimations;
			}
			if (doorAnimations != null)
			{
				activator.m_playerControl.InteractionAnimPosition = FindClosestInteractPoint(doorAnimations.m_PickLockPositions, activator.m_gameObject);
			}
		}

		return m_playerAction;
	}

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetVentTriggerTarget))
        {
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetVentTriggerTarget, "VentTriggerTarget:Activate - activator= {0} reason = {1}, conditionMet = {2}",
			activator.ToString(), reason.ToString(), conditionMet.ToString());
        }

		// Send the base trigger target event
		base.Activate(activator, reason, conditionMet);

		// Put the player in the vent at it's enter position
		m_ventScript.EnterVent(activator.m_playerControl);

		// Play vent entering noise
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			audioManager.Play(m_ventScript.m_ventType == Vent.VentType.Vent
				? "Act_VentEnter" : "Act_PipeEnterExit",
				AudioManager.Category.SFX,
				false,
				PooledObject<AudioLocation>.GetInstance().Construct(m_ventScript.gameObject, -1.0f, 2.0f, false, m_ventScript.m_enterPosition.position, true, false),
				false,
				null,
				null,
                1.0f,
                1.0f);
		}
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		// If this is the local player trying to use a vent, they can't do that if they're already using a vent
		if (triggerColliderState.m_playerControl != null && triggerColliderState.m_playerControl.m_VentPlayerControl.VentInteractionActive)
        {
			return false;
		}

        return base.SpecificShouldTrigger(triggerColliderState);
	}

	#endregion
}
