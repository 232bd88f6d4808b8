/*
 * Calls m_elevator to m_station on activation, and replays the call on other peers through an RPC.
 * Whether the trigger is offered is decided by the elevator for this station, and it is never
 * offered without an elevator.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Elevator/Elevator Call Trigger Target")]
public class ElevatorCallTriggerTarget : TriggerTarget 
{
	public Elevator m_elevator;
	public Elevator.ElevatorStation m_station;

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

		if(m_elevator != null)
		{
			// The elevator is called here directly, and again inside the networked helper below
			// when a net view exists.
			m_elevator.CallElevator(m_station);
		}

		if(m_netView != null)
		{
            // The object's name hash lets receivers check that the RPC is meant for them.
            ElevatorCallTriggerTarget_ActivateRPC(NetHelpers.GetNameHash(gameObject.name), (short)activator.CollideeNetViewID);
		}
	}

	public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
		bool shouldTrigger = false;

		if(m_elevator != null)
		{
			shouldTrigger = m_elevator.ElevatorCallTriggerTargetShouldTrigger(m_station);
		}

		return shouldTrigger;
    }

    private void ElevatorCallTriggerTarget_ActivateRPC(int goTargetNameHash, short playerNetID)
    {
        if (m_elevator != null)
        {
            m_elevator.CallElevator(m_station);
        }

        // The broadcast happens only when online. Otherwise the helper just repeats the local
        // call.
        if (NetManager.NetOnlineMode)
        {
            m_netView.RPC("RPC_ElevatorCallTriggerTarget_Activate", NetTargets.Others, goTargetNameHash, playerNetID);
        }
    }

	[PunRPC]
    public void RPC_ElevatorCallTriggerTarget_Activate(int goTargetNameHash, short playerNetViewID)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "RPC_ElevatorCallTriggerTarget_Activate m_netView = {0} playerNetViewID = {1}, goTargetName = {2}", m_netView.netViewID, playerNetViewID, goTargetNameHash);
        }

        // The call is applied only on the object whose name matches the sent hash.
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash) && m_elevator != null)
        {
            m_elevator.CallElevator(m_station);
        }
    }
}
