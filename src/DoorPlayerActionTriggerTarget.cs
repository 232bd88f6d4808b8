/*
 * Chooses which door player action to request: a button hold produces a kick or a lock-pick, and
 * anything else produces a plain door use. GetInteractionPosition then returns the closest kick or
 * pick point to the requesting player. BeginHoldActivate first resets any door animation already
 * running on the player.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/PlayerAction/Door Player Action Trigger Target")]
public class DoorPlayerActionTriggerTarget : GenericPlayerActionTriggerTarget 
{
    protected override PlayerControl.PlayerAction GetAction(TriggerCondition conditionMet, TriggerCollider.TriggerColliderState activator)
    {
        // Only hold conditions produce kick or pick. Every other trigger type falls through to the
        // plain Door action.
        if (conditionMet != null && conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHold)
        {
            DoorAnimations doorAnims = null;
            if (m_InteractionAnimPositions != null)
            {
                doorAnims = m_InteractionAnimPositions as DoorAnimations;
            }

            if (conditionMet.ConditionMetKey == PlayerControls.ActionMapEntry.KickDoor)
            {
                // Using a trait requires the activator to have class stats, so players without
                // them still get the action.
                if (activator != null && activator.m_playerClassStats)
                {
                    activator.m_playerClassStats.UseTrait(PlayerClassStats.Traits.KickDoor);
                }
                return PlayerControl.PlayerAction.DoorKick;
            }
            else
            {
                GameObject picklockInteractPoint = null;
                if (doorAnims != null)
                {
                    // The pick point closest to the activator decides whether the mirrored
                    // animation is used.
                    picklockInteractPoint = FindClosestInteractPoint(doorAnims.m_PickLockPositions, activator.m_gameObject);
                }

                if (activator != null && activator.m_playerClassStats)
                {
                    activator.m_playerClassStats.UseTrait(PlayerClassStats.Traits.Picklock);
                }

                if (picklockInteractPoint != null)
                {
                    // Mirroring animations if behind the door.
                    if (picklockInteractPoint.transform.localPosition.x > 0.0f)
                    {
                        return PlayerControl.PlayerAction.DoorPickMirrored;
                    }
                }

                return PlayerControl.PlayerAction.DoorPick;
            }
        }
        return PlayerControl.PlayerAction.Door;
    }

    public override void BeginHoldActivate(TriggerCollider.TriggerColliderState activator, TriggerCondition conditionMet)
    {
        // A nonzero DoorInteraction value means a door animation is still running. It is reset and
        // its pending request cancelled before the new hold begins.
        if (activator.m_playerControl.AnimatedObjComponent.CurrentInt(AnimationID.DoorInteraction) != 0)
        {
            activator.m_playerControl.ResetAnimations();
            activator.m_playerControl.CancelRequestAction(GetAction(conditionMet, activator), this);
        }

        base.BeginHoldActivate(activator, conditionMet);
    }

    /// <summary>
    /// Returns null for the plain Door action, or when the interaction positions are not
    /// DoorAnimations.
    /// </summary>
    public override GameObject GetInteractionPosition(PlayerControl.PlayerAction action)
    {
        GameObject interactPoint = null;

        DoorAnimations doorAnims = null;
        if (m_InteractionAnimPositions != null)
        {
            doorAnims = m_InteractionAnimPositions as DoorAnimations;
        }

        if (doorAnims != null)
        {
            switch (action)
            {
                case PlayerControl.PlayerAction.DoorKick:
                    // Depends on m_requestingTriggerColliderState having been set for the player
                    // making the request.
                    interactPoint = FindClosestInteractPoint(doorAnims.m_KickDoorPositions, m_requestingTriggerColliderState.m_gameObject);
                    break;
                case PlayerControl.PlayerAction.DoorPick:
                case PlayerControl.PlayerAction.DoorPickMirrored:
                    interactPoint = FindClosestInteractPoint(doorAnims.m_PickLockPositions, m_requestingTriggerColliderState.m_gameObject);
                    break;
            }
        }

        return interactPoint;
    }
}
