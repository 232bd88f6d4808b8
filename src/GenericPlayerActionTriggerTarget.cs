/*
 * Trigger target that always asks for the same inspector-chosen player action, whatever condition
 * or activator fired it, and does nothing extra once the action completes.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/PlayerAction/Generic Player Action Trigger Target")]
public class GenericPlayerActionTriggerTarget : PlayerActionTriggerTarget
{
    public PlayerControl.PlayerAction m_playerAction;

    protected override PlayerControl.PlayerAction GetAction(TriggerCondition conditionMet, TriggerCollider.TriggerColliderState activator)
    {
        return m_playerAction;
    }

    protected override void OnActionComplete(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        // No action atm.
    }
}
