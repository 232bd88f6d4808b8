using UnityEngine;

public class AdditiveReactionReset : StateMachineBehaviour
{
    //Stores the human that we are working with
    protected MovingEntity m_MovingEntity;

    /// <summary>
    /// This method is called when the state is entered and resets the shot reaction parameter
    /// </summary>
    /// <param name="animator">The animator for which a state is entered</param>
    /// <param name="stateInfo">The state for which this method was invoked</param>
    /// <param name="layerIndex">The layer of the state</param>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The lookup is cached on the first entry and retried while it keeps returning null.
        if (m_MovingEntity == null)
        {
            m_MovingEntity = MovingEntity.GetMovingEntity(animator.gameObject, true);
        }

        if( m_MovingEntity != null )
        {
            // Setting ShotReaction back to 0 on entry stops the same additive reaction from firing
            // again.
            m_MovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.ShotReaction, 0);
        }
    }
}
