using UnityEngine;

/// <summary>
/// FSM for thief melee
/// </summary>
public class ShoveReaction : AnimationLogicBase
{
	MovingEntity m_MovingEntity;

    // functions
    //------------------

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        if (m_MovingEntity == null)
        {
            m_MovingEntity = MovingEntity.GetMovingEntity(animator.gameObject, false);
        }

        if (m_MovingEntity != null)
        {
            // Senses stay off for the whole reaction; exit turns them back on.
            m_MovingEntity.DisableSenses = true;
        }

        if (m_MovingEntity != null && m_MovingEntity.m_AudioManager != null)
        {
            // The sound is attached to the shoved entity's own game object.
            m_MovingEntity.m_AudioManager.Play("Imp_Melee", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(m_MovingEntity.gameObject, true, float.MinValue, float.MaxValue, true, true));
        }
    }


    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		// If no entity was found on enter, exit leaves senses and the parameter alone.
		if (m_MovingEntity != null)
		{
            // stop this AI's reaction
            // set param to null to avoid testing against return order in NetAnimation.animationInt_listener and MeleeReaction state (it can return in either order)
            m_MovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.MeleeReaction, 0, true);
            m_MovingEntity.DisableSenses = false;
        }
	}
}
