/*
 * Routes a trigger activation to an elevator's LootPlaceRetrieve, passing both the configured
 * station and the full trigger collider state. The elevator also receives that collider state when
 * deciding whether the trigger may fire. Activate applies the effect locally and broadcasts an RPC
 * when online, but the receiving handler only logs and checks the name hash. As a result, the
 * place or retrieve step runs only on the peer where the trigger activated.
 */
using System;
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Elevator/Elevator Loot Place Retrieve Trigger Target")]
public class ElevatorLootPlaceRetrieveTriggerTarget : TriggerTarget
{
    public Elevator               m_elevator;
    public Elevator.ElevatorStation   m_station;


    /// <summary>
    /// Unlike the other elevator targets, the collider state itself is handed to the elevator, not
    /// just the station.
    /// </summary>
    public override void Activate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(triggerColliderState, reason, conditionMet);

        if (m_elevator != null)
        {
            m_elevator.LootPlaceRetrieve(m_station, triggerColliderState);
        }

        if (m_netView != null)
        {
            // The name hash lets receivers match this object. The collidee ID is narrowed to Int16
            // and is only logged on the far side.
            ElevatorLootPlaceRetrieveTriggerTarget_ActivateRPC(NetHelpers.GetNameHash(gameObject.name), (Int16)triggerColliderState.CollideeNetViewID);
        }
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    /// <summary>
    /// Returns false when no elevator is set; otherwise the result depends on the elevator's check
    /// for this station and collider.
    /// </summary>
    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        bool  shouldTrigger = false;

        if (m_elevator != null)
        {
            shouldTrigger = m_elevator.ElevatorLootPlaceRetrieveTriggerTargetShouldTrigger(m_station, triggerColliderState);
        }

        return shouldTrigger;
    }


    private void ElevatorLootPlaceRetrieveTriggerTarget_ActivateRPC(int goTargetNameHash, Int16 playerNetID)
    {
        // No RPC is sent in offline mode. Others excludes the sending peer.
        if (NetManager.NetOnlineMode == true)
        {
            m_netView.RPC("RPC_ElevatorLootPlaceRetrieveTriggerTarget_Activate", NetTargets.Others, new object[] { goTargetNameHash, playerNetID });
        }
    }

    [PunRPC]
    public void RPC_ElevatorLootPlaceRetrieveTriggerTarget_Activate(int goTargetNameHash, Int16 playerNetViewID)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "RPC_ElevatorLootPlaceRetrieveTriggerTarget_Activate m_netView = {0} playerNetViewID = {1}, goTargetName = {2}",
                                                  m_netView.netViewID, playerNetViewID, gameObject.name);
        }

        // A matching hash leads to no elevator call, so remote peers change no elevator state
        // through this RPC.
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            // NOT to be implemented
        }
    }
}
