using UnityEngine;

public class ExitCover : CoverBase {
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        // Clears the cover state and sets the cover interaction parameter back to 0, so the
        // animator does not re-enter cover.
        m_PlayerControl.CurrentCoverStatus = PlayerControl.CoverStatus.None;
        m_PlayerControl.CanExitCover = false;
        animator.gameObject.GetComponent<AnimatedObject>().SetAnimationInt(AnimationID.CoverInteraction, 0);
    }
}
