/*
 * Drives a hacking gun. Each update it looks up the aim target in Hackable's object lookup and
 * asks the hackable's trigger collider whether the owner could trigger it. That answer sets the
 * "Hacking" audio parameter and canSetColour, which controls the laser colour and the aim dot. On
 * a shot, BespokeShootLogic repeats the lookup and activates the trigger as a press or as a begin,
 * activate, cancel hold sequence, then records the use. AimTargetShouldCancelFire cancels firing
 * whenever the target is not a hackable.
 */
using UnityEngine;
using System.Collections.Generic;

public class RemoteHackGun : SemiAutomaticGun
{
    /// <summary>
    /// One static entry reused by every instance for each Play call. It is overwritten just before
    /// each use.
    /// </summary>
    private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

    /// <summary>
    /// Handle that Play fills. Valid is used here to mean the aim sound is still active.
    /// </summary>
    private AudioClipInstance m_hackGunAimSound = new AudioClipInstance();
    private bool m_aimingAtHackableLastFrame = false;
    /// <summary>
    /// Set on the frame the aim moves onto a triggerable hackable and cleared on the frame it moves
    /// off, so it follows aimingAtHackableNow.
    /// </summary>
    private bool canSetColour = false;

    protected override void Start()
    {
        base.Start();
        // This gun records usage itself in BespokeShootLogic, and only when a trigger actually
        // activates.
        m_customItemUseTracking = true;
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
                
        bool aimingAtHackableNow = false;
        // With no aim target the result stays false, which can clear canSetColour below.
        if (m_aimTarget != null)
        {
            // Do a hackable lookup
            Hackable hackable = null;
            Hackable.m_gameObjectLookup.TryGetValue(m_aimTarget, out hackable);
            if (hackable != null)
            {
                // Also check whether the trigger collider can be triggered from here
                TriggerCollider triggerCollider = hackable.m_triggerCollider;
                TriggerCondition currentTriggerCondition;
                Collider ownerCollider = m_currentOrLastOwnerMovingEntity.GetCollider(MovingEntity.ColliderType.Collision);
                TriggerCollider.TriggerColliderState state = new TriggerCollider.TriggerColliderState(ownerCollider, m_userManager, false);
                if (triggerCollider.m_triggerLogic.CanTrigger(state, null, out currentTriggerCondition))
                {
                    aimingAtHackableNow = true;
                    // Changes only on the frame the aim moves onto a triggerable hackable.
                    if (!m_aimingAtHackableLastFrame)
                    {
                        canSetColour = true;
                    }
                }
            }
        }
        // Moving off a hackable clears the colour and aim-dot state.
        if(!aimingAtHackableNow && m_aimingAtHackableLastFrame)
        {
            canSetColour = false;
        }

        if (aiming)
        {
            // Starts the aim sound with "Hacking" set to 1 for a triggerable hackable and 0
            // otherwise.
            if (m_hackGunAimSound == null || !m_hackGunAimSound.Valid) //Not playing sound
            {
                m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Hacking", new AudioParameterValue().SetInt(aimingAtHackableNow ? 1 : 0));
                audioManager.Play("Wpn_RemoteHackGun", AudioManager.Category.SFX, true, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, true, -1f, 2f, false), false, m_hackGunAimSound, null, 1f, 1f, m_audioParams);
            }
            else if (m_aimingAtHackableLastFrame != aimingAtHackableNow)
            {
                audioManager.SetAudioParameter(m_hackGunAimSound, "Hacking", new AudioParameterValue().SetInt(aimingAtHackableNow ? 1 : 0));
            }
        }
        else //Not Aiming
        {
            // Stops the aim sound as soon as aiming ends.
            if (m_hackGunAimSound != null && m_hackGunAimSound.Valid)
            {
                audioManager.Stop(m_hackGunAimSound);
            }
        }

        // Saved last, because the checks above compare this frame against the previous one.
        m_aimingAtHackableLastFrame = aimingAtHackableNow;
    }

    protected override void OnDisable()
    {
        // Stops the aim sound before the base disable, so it does not keep playing once the gun is
        // off.
        if (m_hackGunAimSound != null && m_hackGunAimSound.Valid)
        {
            audioManager.Stop(m_hackGunAimSound);
        }
        base.OnDisable();
    }

    protected override Color LaserHitColourSwapCheck()
    {
        if(canSetColour)
        {
            // Uses the on-target laser colour only while aiming at a triggerable hackable.
            return laser_startColorAimOnTarget;
        }
        return laser_startColor;
    }

    public override bool CanShowAimDot()
    {
        return canSetColour;
    }

    protected override void BespokeShootLogic()
    {
        // Do aim line check for "is aiming at hackable"
        // If aiming at a hackable, use all the TriggerCollider Activate logic (hoping this is in the hackable)
        // and either press or hold the opposite to the case below (press vs hold)
        if (m_aimTarget != null)
        {
            // Do a hackable lookup
            Hackable hackable = null;
            Hackable.m_gameObjectLookup.TryGetValue(m_aimTarget, out hackable);
            if (hackable != null)
            {                
                TriggerCollider triggerCollider = hackable.m_triggerCollider;
                TriggerCondition currentTriggerCondition;
                Collider ownerCollider = m_currentOrLastOwnerMovingEntity.GetCollider(MovingEntity.ColliderType.Collision);
                // Built with true as its last argument here, while DUOUpdate passes false for its
                // per-update check.
                TriggerCollider.TriggerColliderState state = new TriggerCollider.TriggerColliderState(ownerCollider, m_userManager, true);
                // Also check whether the trigger collider can be triggered from here
                if (triggerCollider.m_triggerLogic.CanTrigger(state, null, out currentTriggerCondition))
                {
                    // Check if the trigger condition is "hold"
                    if (currentTriggerCondition.m_triggerType == TriggerCondition.TriggerType.ButtonHold)
                    {
                        // If it is, use BeginHoldActivate/CancelHoldActivate to avoid any timer issues
                        triggerCollider.BeginHoldActivate(state, currentTriggerCondition);
                        // Begin, activate and cancel run in the same call, so one shot completes
                        // the whole hold.
                        triggerCollider.Activate(state, TriggerCollider.ActivateReason.Hold, currentTriggerCondition);
                        triggerCollider.CancelHoldActivate(state, currentTriggerCondition);
                    }
                    else
                    {
                        // Else, activate it as a press
                        triggerCollider.Activate(state, TriggerCollider.ActivateReason.Press, currentTriggerCondition);
                    }

                    // Counts usage only when a trigger was actually activated.
                    if (m_playerStats != null)
                    {
                        m_playerStats.ItemUsed(m_itemType);
                    }
                }
            }
        }
    }

    protected override bool AimTargetShouldCancelFire()
    {
        Hackable hackable = null;
        if (m_aimTarget != null)
        {
            Hackable.m_gameObjectLookup.TryGetValue(m_aimTarget, out hackable);
        }
        // True when there is no target or the target is not in the lookup. Whether it can trigger
        // is checked only when shooting.
        return (hackable == null);
    }
}
