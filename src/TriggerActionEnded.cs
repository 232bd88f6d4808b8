/*
 * When the state is left, sets the entity's TriggerActionAnimationEnded flag to signal that the
 * action animation has finished.
 */
using UnityEngine;

public class TriggerActionEnded : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        MovingEntity movingEntity = MovingEntity.GetMovingEntity(animator.gameObject);

        movingEntity.TriggerActionAnimationEnded = true;
    }
}
