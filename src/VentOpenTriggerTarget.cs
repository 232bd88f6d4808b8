/*
 * Drives a vent's open-and-enter player action. Starting a hold plays an unscrew sound, and both a
 * cancel and an activation stop it. When the action completes, the player is placed inside the
 * vent, the vent opens and an entry sound chosen by vent type plays. The single
 * m_unscrewClipInstance is what lets the sound started in BeginHoldActivate be stopped by the
 * other two calls. Triggering is refused while the player is already in a vent interaction.
 */
using UnityEngine;

//
// Used to allow us to control the state of vents, allowing them to be explored.
// It also deals with positioning the player after the animation.
//

public class VentOpenTriggerTarget : GenericPlayerActionTriggerTarget
{
	public Vent m_vent;
	/// <summary>
	/// Created once and handed to AudioManager.Play so the same instance can later be given to
	/// Stop; it is never reassigned, so the null checks below always pass.
	/// </summary>
	private AudioClipInstance m_unscrewClipInstance = new AudioClipInstance();

	#region Overrides
	/// <summary>
	/// Ignores the condition and activator and returns the configured m_playerAction.
	/// </summary>
	protected override PlayerControl.PlayerAction GetAction(TriggerCondition conditionMet, TriggerCollider.TriggerColliderState activator)
	{
		return m_playerAction;
	}

	/// <summary>
	/// Places the player at the vent's enter position before opening the vent, then plays the entry
	/// sound at that same position: the vent clip for Vent types, the pipe clip for any other type.
	/// </summary>
	protected override void OnActionComplete(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetVentTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetVentTriggerTarget, "VentOpenTriggerTarget:OnActionComplete - {0} - activator= {1} reason = {2}, conditionMet = {3}", 
                gameObject.name, activator.m_player.ToString(), reason.ToString(), conditionMet.ToString());
        }

		// Put the player in the vent at it's enter position
		m_vent.EnterVent(activator.m_playerControl);

		// Open the vent
		m_vent.OpenVent();

		// Play vent entering noise
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			audioManager.Play(m_vent.m_ventType == Vent.VentType.Vent
				? "Act_VentEnter" : "Act_PipeEnterExit",
				AudioManager.Category.SFX,
				false,
				PooledObject<AudioLocation>.GetInstance().Construct(m_vent.gameObject, -1.0f, 2.0f, false, m_vent.m_enterPosition.position, true, false),
				false,
				null,
				null,
                1.0f,
                1.0f);
		}
	}

	/// <summary>
	/// Colliders without m_playerControl skip the vent check and fall through to the base rules.
	/// </summary>
	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		// If this is the local player trying to use a vent, they can't do that if they're already using a vent
		if (triggerColliderState.m_playerControl != null && triggerColliderState.m_playerControl.m_VentPlayerControl.VentInteractionActive)
        {
			return false;
		}

        return base.SpecificShouldTrigger(triggerColliderState);
	}

    // Interupted
    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        // Runs the base activation first, then stops the unscrew sound begun in BeginHoldActivate.
        base.Activate(activator, reason, conditionMet);

        if (null != m_unscrewClipInstance)
    	{
    		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
            audioManager.Stop(m_unscrewClipInstance, false);
        }
    }

    // Started to interact
    public override void BeginHoldActivate(TriggerCollider.TriggerColliderState activator, TriggerCondition conditionMet)
    {
        base.BeginHoldActivate(activator, conditionMet);

        // Play unscrew sound
        AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
        if (audioManager != null)
        {
            // Passing m_unscrewClipInstance is what lets Activate and CancelHoldActivate stop this
            // clip later.
            audioManager.Play("Act_UnscrewVent"
                , AudioManager.Category.SFX
                , false
                , PooledObject<AudioLocation>.GetInstance().Construct(m_vent.gameObject, -1.0f, 2.0f, false, m_vent.m_enterPosition.position, true, false)
                , false
                , m_unscrewClipInstance
                , null
                , 1.0f
                , 1.0f
                );
        }
    }

    // Stopped interacting
    public override void CancelHoldActivate(TriggerCollider.TriggerColliderState activator, TriggerCondition conditionMet)
    {
        base.CancelHoldActivate(activator, conditionMet);

        if (null != m_unscrewClipInstance)
        {
            AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
            audioManager.Stop(m_unscrewClipInstance, false);
        }
    }

    /// <summary>
    /// Casts the interaction positions to DoorAnimations, then hands their pick-lock positions and
    /// the requesting collider's object to FindClosestInteractPoint.
    /// </summary>
    public override GameObject GetInteractionPosition(PlayerControl.PlayerAction action)
    {
		DoorAnimations doorAnimations = null;
		if (m_InteractionAnimPositions != null)
		{
			doorAnimations = m_InteractionAnimPositions as DoorAnimations;
		}
		return FindClosestInteractPoint(doorAnimations.m_PickLockPositions, m_requestingTriggerColliderState.m_gameObject);
	}
	#endregion

}
