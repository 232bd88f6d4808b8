using UnityEngine;

/// <summary>
/// FSM for thief melee
/// </summary>
public class Shove : StateMachineBehaviour 
{
    // member variables
    //------------------
    AI m_AIComponent;

    // functions
    //------------------
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Runs on the attacking AI; the combat override begun here is ended in OnStateExit, so
        // both must stay paired.
        base.OnStateEnter(animator, stateInfo, layerIndex);

        if (m_AIComponent == null)
        {
            m_AIComponent = MovingEntity.GetAI(animator.gameObject, false);
        }

        if (m_AIComponent != null)
        {
            // do this here (it's the end to the melee interaction otherwise, it's too fast) 
            m_AIComponent.CombatAnimBehaviourOverrideBegin(BehaviourStack.BehaviourStackChangeBlockReason.Animating);
            // AIVO is not null-checked here, unlike in MeleeReactionReset.
            m_AIComponent.AIVO.RequestPlayVO(VOManager.VO.Shove, 0, true); // true for bypass, melee interaction should interrupt VO
            m_AIComponent.AnimatorComponent.applyRootMotion = true;
        }
    }


    /// <summary>
    /// Ends the melee attack on the current enemy before the combat override is released.
    /// </summary>
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        if (m_AIComponent != null)
        {
            // do this here too, it's the end to the melee interaction otherwise, it's too fast
            m_AIComponent.CombatComponent._MeleeAttackEnd(m_AIComponent.CurrentEnemyBeingMeleeAttacked);

            // stop this AI's attack
            m_AIComponent.CombatAnimBehaviourOverrideEnd(BehaviourStack.BehaviourStackChangeBlockReason.Animating);
            // Clearing MeleeInteraction lets the melee transition fire again.
            m_AIComponent.AnimatedObjComponent.SetAnimationInt(AnimationID.MeleeInteraction, 0, false); // don't bypass, if the player is petting a cat and it gets shoved, then we must play a shove, also shoves could be too fast to allow reset with bypass
            m_AIComponent.AnimatorComponent.applyRootMotion = false;
        }
    }
}
