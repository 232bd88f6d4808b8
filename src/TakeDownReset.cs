using UnityEngine;

/// <summary>
/// FSM for piece movement
/// </summary>
public class TakeDownReset : StateMachineBehaviour 
{
    // member variables
    //------------------
    MovingEntity m_MovingEntity;
    MovingEntity m_EnemyMovingEntity;

    public DamageDealer.DamageType DamageType;

    // functions
    //------------------
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        if (m_MovingEntity == null)
        {
            m_MovingEntity = MovingEntity.GetMovingEntity(animator.gameObject, false);
        }

        if (m_MovingEntity != null)
        {
            // This finish runs even when the takedown was interrupted, so the victim always dies
            // once exit is reached.
            if (m_MovingEntity.CombatComponent != null && m_MovingEntity.CurrentEnemyBeingMeleeAttacked != null)
            {
				// Note that we need to stop the takedown during INTERACTING_OUT which can cause a timing conflict between the victim and the player, causing health to change by 0
				// and victim not dying.  Because INTERACTING_OUT occurs no matter what state the Take Down was stopped in, always apply the finisher here (if Take Down was interrupted).

                m_EnemyMovingEntity = MovingEntity.GetMovingEntity(m_MovingEntity.CurrentEnemyBeingMeleeAttacked.gameObject, false);
                if (m_EnemyMovingEntity != null)
                {
                    // This is only set to false if we actually finish the take down; otherwise it stays true and Physics Gizmo will show the player as being in a take down
                    m_MovingEntity.m_TakeDownActive = false;

                    // Terminate the take-down
                    m_MovingEntity.CombatComponent._MeleeAttackEnd(m_MovingEntity);

                    DamageDealer damgeDealer = m_MovingEntity.GetDamageDealer();
                    if (damgeDealer != null)
                    {
                        damgeDealer.Set(ItemKing.Item.Empty, DamageType);
                        m_EnemyMovingEntity.GetHealthComponent().SetHealth(0, 0, damgeDealer);
                    }

                }
            }

            // Unfade all carryables
            foreach (Item[] stack in m_MovingEntity.Inventory.StoredCarryables)
            {
                if (stack[0] != null)
                {
                    Carryable c = stack[0] as Carryable;
                    if (c != null)
                    {
                        c.FadeIn();
                    }
                }
            }
        }

        // Runs even if no entity was found and would then fail on the null reference.
        m_MovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.TakeDownInteraction, 0, true);
    }
}
