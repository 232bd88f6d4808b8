using UnityEngine;

/// <summary>
/// FSM for MeleeReaction shove
/// </summary>
public class MeleeReactionReset : StateMachineBehaviour 
{
    // member variables
    //------------------
    bool m_entered = false;
    /// <summary>
    /// Key returned by DisablePathFinding; exit hands the same key back to EnablePathFinding, so
    /// the two must stay paired.
    /// </summary>
    int m_pathFindingDisabledKey;
    AI m_aiComponent = null;

    // functions
    //------------------
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // m_entered keeps a re-entry before exit from disabling pathfinding twice and losing the
        // first key.
        if (!m_entered)
        {
            m_aiComponent = MovingEntity.GetAI(animator.gameObject, true);
            if (m_aiComponent != null)
            {
                m_pathFindingDisabledKey = m_aiComponent.DisablePathFinding("Melee reaction");
            }
            // Physics is switched on for the duration of the shove so the root-motion push can
            // move the rigidbody; exit switches it back.
            m_aiComponent.rigidBody.isKinematic = false;
            m_aiComponent.rigidBody.useGravity = true;

            if (m_aiComponent.AIVO != null)
                m_aiComponent.AIVO.RequestPlayVO(VOManager.VO.MeleeReaction, 0, true); // true for bypass, melee interaction should interrupt VO
        }
        m_entered = true;
    }


    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Set every frame so root motion stays on for the whole reaction even if something else
        // clears it.
        animator.applyRootMotion = true;
    }


    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_aiComponent != null)
        {
            m_aiComponent.EnablePathFinding(m_pathFindingDisabledKey);
        }

        // Exit must run after enter, since m_aiComponent is only cached on enter.
        m_aiComponent.rigidBody.isKinematic = true;                 // Set this so the ai does not fall from gravity after it has been shoved
        m_aiComponent.rigidBody.useGravity = false;                 // Set this to false because there is a conditional that check if the AI is going to fall and won't return out of falling state till something else resets it, ex shove
        animator.applyRootMotion = false;
        // Clearing the parameter lets the next melee reaction trigger the state again.
        animator.GetComponent<AnimatedObject>().SetAnimationInt(AnimationID.MeleeReaction, 0, false); // don't bypass, if the player is petting a cat and it gets shoved, then we must play a shove, also shoves could be too fast to allow reset with bypass

        // reset member variables
        m_entered = false;
    }
}
