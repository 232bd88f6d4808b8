/*
 * When a player presses or holds the trigger, this reports a DisableTerminal stat for that player
 * and notifies every linked security camera. Each camera is passed either the player's sneaking
 * flag or true, depending on m_alwaysDisableSecurityCamera. Any other activate reason only runs
 * the base activation.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Turret Activation Trigger Target")]
public class TurretActivationTriggerTarget : TriggerTarget
{
    public SecurityCameraBehaviour[] m_securityCameraBehaviours;
    /// <summary>
    /// When set, cameras receive true whatever the activating player's sneaking state is.
    /// </summary>
    public bool m_alwaysDisableSecurityCamera;

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        // A null or empty camera array also skips the stat report, so only the base activation
        // happens.
        if (m_securityCameraBehaviours != null && m_securityCameraBehaviours.Length > 0)
        {
            // Press or hold
            if (reason == TriggerCollider.ActivateReason.Press || reason == TriggerCollider.ActivateReason.Hold)
            {
                // Activations whose state carries no player report nothing and notify no camera.
                if (activator.m_player != null)
                {
                    StatEventSystem.ReportStat(StatsEvent.DisableTerminal, activator.m_player.PlayerControl, null);

                    if (!m_alwaysDisableSecurityCamera)
                    {
                        foreach (var securityCameraBehaviour in m_securityCameraBehaviours)
                        {
                            // Notify security camera
                            securityCameraBehaviour.OnActivationTriggerTargetActivate(activator.m_playerControl.SneakingEnabled);
                        }
                    }
                    else
                    {
                        foreach (var securityCameraBehaviour in m_securityCameraBehaviours)
                        {
                            // Notify security camera
                            securityCameraBehaviour.OnActivationTriggerTargetActivate(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// No per-frame work is done while the trigger is occupied.
    /// </summary>
    public override void OnStayTriggerNonEmpty()
    {
    }

    /// <summary>
    /// No extra condition is applied, so any collider state may trigger this target.
    /// </summary>
    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        return true;
    }

}
