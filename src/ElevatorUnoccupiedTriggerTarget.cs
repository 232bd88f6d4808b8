/*
 * Closes an elevator carriage's doors once the carriage is empty, or when its only occupant is the
 * collider that set off the trigger. SpecificShouldTrigger applies that occupancy rule. Activate
 * then closes the doors locally and, when online, sends an RPC so other peers close the same
 * carriage's doors after a name hash check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Elevator/Elevator Unoccupied Trigger Target")]
public class ElevatorUnoccupiedTriggerTarget : TriggerTarget
{
    public ElevatorCarriage   m_elevatorCarriage;


    /// <summary>
    /// The doors close before the RPC is sent. If the carriage or the net view is missing, the
    /// matching step is skipped.
    /// </summary>
    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        if (m_elevatorCarriage != null)
        {
            m_elevatorCarriage.CloseElevatorDoors();
        }

        if (m_netView != null)
        {
            // The collidee's ID is cast to Int16 for the RPC and is only logged by receivers.
            ElevatorUnoccupiedTriggerTarget_ActivateRPC(NetHelpers.GetNameHash(gameObject.name), (Int16)activator.CollideeNetViewID);
        }
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        // don't trigger if there is any occupancy in the elevator (or none at all) aside from original occupanct which may have walked out of the elevator without the doors triggering closing

        bool  shouldTrigger = false;

        // No carriage means no trigger. Example: if the occupants are [A] and the triggering
        // collider is A, the result is true; with [A, B] or [B] it is false, and with none it is
        // true.
        if (m_elevatorCarriage != null)
        {
            shouldTrigger = !m_elevatorCarriage.IsOccupied;

            if (shouldTrigger == false)
            {
                List<Collider> occupants = m_elevatorCarriage.Occupants;    // cache property

                if (occupants.Count == 1)
                {
                    // The comparison is by Collider reference, so it matches only the exact
                    // collider held in the trigger state.
                    shouldTrigger = occupants[0] == triggerColliderState.m_collider;
                }
            }
        }

        return shouldTrigger;
    }


    private void ElevatorUnoccupiedTriggerTarget_ActivateRPC(int goTargetNameHash, Int16 playerNetID)
    {
        // Offline mode skips the RPC. Others excludes the sender, which has already closed the
        // doors.
        if (NetManager.NetOnlineMode == true)
        {
            m_netView.RPC("RPC_ElevatorUnoccupiedTriggerTarget_Activate", NetTargets.Others, new object[] { goTargetNameHash, playerNetID });
        }
    }

    [PunRPC]
    public void RPC_ElevatorUnoccupiedTriggerTarget_Activate(int goTargetNameHash, Int16 playerNetViewID)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "RPC_ElevatorUnoccupiedTriggerTarget_Activate m_netView = {0} playerNetViewID = {1}, goTargetName = {2}",
                                                  m_netView.netViewID, playerNetViewID, gameObject.name);
        }

        // Only a receiver whose object name hashes to the sent value closes its carriage's doors.
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            if (m_elevatorCarriage != null)
            {
                m_elevatorCarriage.CloseElevatorDoors();
            }
        }
    }
}
