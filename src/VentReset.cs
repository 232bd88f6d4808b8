/*
 * When a vent state ends, zeroes VentInteraction on the animator's moving entity, caching the
 * lookup.
 */
using UnityEngine;

/// <summary>
/// FSM for thief melee
/// </summary>
public class VentReset : StateMachineBehaviour 
{
    MovingEntity m_MovingEntity;

	// functions
    //------------------
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        if (m_MovingEntity == null)
        {
            m_MovingEntity = MovingEntity.GetMovingEntity(animator.gameObject, false);
        }

		if (m_MovingEntity != null)
		{
			// Zero resets the parameter, passed with bypass false.
			m_MovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.VentInteraction, 0, false);
        }
    }
}
