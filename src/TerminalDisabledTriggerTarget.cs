/*
 * Trigger target that, on activation, runs the base behaviour and then reports a DisableTerminal
 * stat without metadata for the activating player. It accepts every collider state and does
 * nothing while the trigger stays occupied.
 */
using UnityEngine;
using Assets.Scripts.TuneableData;

public class TerminalDisabledTriggerTarget : TriggerTarget
{
    public TerminalDisabledTriggerTarget()
        : base()
    {
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);
        StatEventSystem.ReportStat(StatsEvent.DisableTerminal, activator.m_player.PlayerControl, null);
    }

    public override void OnStayTriggerNonEmpty() { }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        return true;
    }
}
