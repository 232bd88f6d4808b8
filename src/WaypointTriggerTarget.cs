/*
 * On each activation, after the base handling, this reports m_waypoint as passed to the waypoint
 * manager that Start fetched once.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Mission/Waypoint Trigger Target")]
public class WaypointTriggerTarget : TriggerTarget
{
    public Waypoint m_waypoint;

    private WaypointManager m_waypointManager;

    protected override void Start()
    {
        base.Start();

        // Activate dereferences this field, so Start has to run before the first activation.
        m_waypointManager = (WaypointManager)GameLogic.WaypointManager;
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        m_waypointManager.PassedWaypoint(m_waypoint);
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    /// <summary>
    /// No extra condition is applied, so every collider state may trigger the waypoint.
    /// </summary>
    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        return true;
    }
}
