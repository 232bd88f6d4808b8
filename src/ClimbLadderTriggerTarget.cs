/*
 * A player-action target for ladders. It always requests the configured action and, on activation,
 * attaches the activator to the first climb position when the interaction positions are
 * LadderAnimations.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/PlayerAction/Vent Trigger Target")]
public class ClimbLadderTriggerTarget : GenericPlayerActionTriggerTarget 
{
    protected override PlayerControl.PlayerAction GetAction(TriggerCondition conditionMet, TriggerCollider.TriggerColliderState activator)
    {
        // The action never depends on the condition or the activator.
        return m_playerAction;
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        LadderAnimations ladderAnims = null;
        if (m_InteractionAnimPositions != null)
        {
            // Non-ladder interaction positions skip the ladder setup silently.
            ladderAnims = m_InteractionAnimPositions as LadderAnimations;

            if (ladderAnims != null)
            {
                if (ladderAnims.m_ClimbPositions.Length > 0)
                {
                    // Only the first climb position is used.
                    activator.m_movingEntity.SetLadderStatus(true, ladderAnims.m_ClimbPositions[0]);
                }
                else
                {
                    Debug.LogError("There is no ladder climb position assigned", gameObject);
                }
            }
        }
    }
}
