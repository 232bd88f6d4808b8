/*
 * Forwards a trigger activation to an elevator's LootCallSend for one configured station.
 * SpecificShouldTrigger lets the elevator decide, per station, whether the trigger may fire.
 * Activate makes the call locally and, when online, sends an RPC so other peers repeat the same
 * call.
 */
using System;
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Elevator/Elevator Loot Call Send Trigger Target")]
public class ElevatorLootCallSendTriggerTarget : TriggerTarget
{
    public Elevator               m_elevator;
    public Elevator.ElevatorStation   m_station;


    /// <summary>
    /// Base activation runs first. The elevator call then happens locally, and the RPC goes out
    /// only if this object has a net view; without one the effect stays on this peer.
    /// </summary>
    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        if (m_elevator != null)
        {
            m_elevator.LootCallSend(m_station);
        }

        if (m_netView != null)
        {
            // The collidee's net view ID is cast to Int16 to fit the RPC signature. Receivers use
            // it only in their log line.
            ElevatorLootCallSendTriggerTarget_ActivateRPC(NetHelpers.GetNameHash(gameObject.name), (Int16)activator.CollideeNetViewID);
        }
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    /// <summary>
    /// With no elevator assigned this never triggers; otherwise the elevator's per-station check
    /// decides.
    /// </summary>
    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        bool  shouldTrigger = false;

        if (m_elevator != null)
        {
            shouldTrigger = m_elevator.ElevatorLootCallSendTriggerTargetShouldTrigger(m_station);
        }

        return shouldTrigger;
    }


    private void ElevatorLootCallSendTriggerTarget_ActivateRPC(int goTargetNameHash, Int16 playerNetID)
    {
        // Offline play skips the RPC. NetTargets.Others leaves out the sender, which already
        // called LootCallSend in Activate, so the call is not run twice here.
        if (NetManager.NetOnlineMode == true)
        {
            m_netView.RPC("RPC_ElevatorLootCallSendTriggerTarget_Activate", NetTargets.Others, new object[] { goTargetNameHash, playerNetID });
        }
    }

    [PunRPC]
    public void RPC_ElevatorLootCallSendTriggerTarget_Activate(int goTargetNameHash, Int16 playerNetViewID)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "RPC_ElevatorLootCallSendTriggerTarget_Activate m_netView = {0} playerNetViewID = {1}, goTargetName = {2}",
                                                  m_netView.netViewID, playerNetViewID, gameObject.name);
        }

        // The name hash is compared with this object's own name, so only a receiver whose object
        // name matches the sender's acts on the call.
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            if (m_elevator != null)
            {
                m_elevator.LootCallSend(m_station);
            }
        }
    }
}
