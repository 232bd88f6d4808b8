/*
 * Applies root motion and turns off gravity on every frame of a stun state. Exit turns root motion
 * off and gravity back on.
 */
using UnityEngine;

/// <summary>
/// FSM for Stun mode
/// </summary>
public class StunnedLogic : StateMachineBehaviour 
{
    /// <summary>
    /// Looked up on the first entry and kept afterwards.
    /// </summary>
    MovingEntity movingEntity;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (movingEntity == null)
        {
            movingEntity = MovingEntity.GetMovingEntity(animator.gameObject, false);
        }
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.applyRootMotion = true;
        // Set again on each update, not only once.
        movingEntity.rigidBody.useGravity = false;
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.applyRootMotion = false;
        movingEntity.rigidBody.useGravity = true;
    }
}
