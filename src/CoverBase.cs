using UnityEngine;

/// <summary>
/// Caches the animated object and its player controller when a cover state starts, for use by
/// derived behaviours.
/// </summary>
public class CoverBase : StateMachineBehaviour {
    protected GameObject m_Player;
    protected PlayerControl m_PlayerControl;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_Player = animator.gameObject;
        // May yield null when the object is not a player, and derived classes use it without
        // checking.
        m_PlayerControl = MovingEntity.GetPlayer(m_Player, false);
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

    }
}
