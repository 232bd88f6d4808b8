using UnityEngine;

/// <summary>
/// an activatable trigger target which, when activated, will call 
/// Alarm.TriggerAllAlarms()
/// </summary>
[AddComponentMenu("New Triggers/Targets/GlobalAlarmActivateTriggerTarget")]
public class GlobalAlarmActivateTriggerTarget : TriggerTarget
{
    /// <summary>
    /// Fires every alarm on each activation, with no check of activator or reason.
    /// </summary>
    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        Alarm.TriggerAllAlarms();
    }


    public override void OnStayTriggerNonEmpty()
    {
        // No member needed
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        return true;
    }
}
