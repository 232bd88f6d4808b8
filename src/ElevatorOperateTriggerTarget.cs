/*
 * Turns a trigger activation into an OperateElevator call for one configured station. The
 * elevator's own per-station check gates whether the trigger fires. The activating peer operates
 * the elevator directly; when online, an RPC to the other peers makes each of them operate the
 * same elevator after confirming the name hash.
 */
using System;
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Elevator/Elevator Operate Trigger Target")]
public class ElevatorOperateTriggerTarget : TriggerTarget
{
    public Elevator               m_elevator;
    public Elevator.ElevatorStation   m_station;


    /// <summary>
    /// Order matters: the base activation runs, then the local elevator call, then the optional
    /// broadcast. A missing net view keeps the call local.
    /// </summary>
    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        if (m_elevator != null)
        {
            m_elevator.OperateElevator(m_station);
        }

        if (m_netView != null)
        {
            // The player's net view ID is cast to Int16 for the RPC. Receivers log it but do not
            // otherwise use it.
            ElevatorOperateTriggerTarget_ActivateRPC(NetHelpers.GetNameHash(gameObject.name), (Int16)activator.CollideeNetViewID);
        }
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    /// <summary>
    /// A null elevator means the target never fires.
    /// </summary>
    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        bool  shouldTrigger = false;

        if (m_elevator != null)
        {
            shouldTrigger = m_elevator.ElevatorOperateTriggerTargetShouldTrigger(m_station);
        }

        return shouldTrigger;
    }


    private void ElevatorOperateTriggerTarget_ActivateRPC(int goTargetNameHash, Int16 playerNetID)
    {
        // Offline mode sends nothing. Others excludes the sender, so the local call in Activate is
        // not repeated here.
        if (NetManager.NetOnlineMode == true)
        {
            m_netView.RPC("RPC_ElevatorOperateTriggerTarget_Activate", NetTargets.Others, new object[] { goTargetNameHash, playerNetID });
        }
    }

    [PunRPC]
    public void RPC_ElevatorOperateTriggerTarget_Activate(int goTargetNameHash, Int16 playerNetViewID)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "RPC_ElevatorOperateTriggerTarget_Activate m_netView = {0} playerNetViewID = {1}, goTargetName = {2}",
                                                  m_netView.netViewID, playerNetViewID, gameObject.name);
        }

        // The elevator is operated only when the received hash matches this object's name;
        // otherwise the RPC is ignored.
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            if (m_elevator != null)
            {
                m_elevator.OperateElevator(m_station);
            }
        }
    }
}
