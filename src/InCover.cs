/*
 * Animator state behaviour that, while the player is in cover, eases the player's rotation and
 * horizontal position toward the current cover point each frame. Exiting cover is allowed once 0.5
 * seconds have built up in the state. Leaving the state blocks exiting again and resets the timer.
 */
using UnityEngine;

public class InCover : CoverBase {
    /// <summary>
    /// Reset only in OnStateExit, so each entry starts the 0.5 second wait from zero.
    /// </summary>
    private float m_CanExitTimer;
    private float m_CanExitTimerAmount = 0.5f;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);

        // A factor scaled by deltaTime eases smoothly; at 60 fps the rotation closes 15/60 = 25%
        // of the remaining gap per frame.
        m_Player.transform.rotation = Quaternion.Lerp(m_Player.transform.rotation, m_PlayerControl.CurrentCoverPosition.transform.rotation, 15 * Time.deltaTime);
        // Y stays at the player's own height, so only X and Z move toward the cover point.
        m_Player.transform.position = Vector3.Lerp(m_Player.transform.position, new Vector3(m_PlayerControl.CurrentCoverPosition.transform.position.x, m_Player.transform.position.y, m_PlayerControl.CurrentCoverPosition.transform.position.z), 20 * Time.deltaTime);

        if (m_CanExitTimer < m_CanExitTimerAmount)
        {
            m_CanExitTimer += Time.deltaTime;
        }
        else
        {
            m_PlayerControl.CanExitCover = true;
        }
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        m_PlayerControl.CanExitCover = false;
        m_CanExitTimer = 0;
    }
}
