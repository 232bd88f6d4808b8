using UnityEngine;

/// <summary>
/// FSM for thief melee
/// </summary>
public class MeleeReset : StateMachineBehaviour 
{
    MovingEntity movingEntity;
	PlayerControl pControl;

    // functions
    //------------------
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator != null)
        {
            // References are cached on the first exit and reused on later exits.
            if (movingEntity == null)
            {
                movingEntity = MovingEntity.GetMovingEntity(animator.gameObject, false);
            }

			if (pControl == null)
			{
				pControl = MovingEntity.GetPlayer(animator.gameObject, false);
			}

            // If the state is left for some reason and didnt follow the stock process of animation then this resets the params
            if (movingEntity != null && movingEntity.AnimatedObjComponent != null)
            {
                // Bypass is true here so the reset goes through even when the state was left
                // early.
                movingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.MeleeInteraction, 0, true);
            }

			// Turn off the melee collider
			if (pControl != null)
			{
				// Zero turns the melee collider off, so a hit cannot land after the swing has
				// ended.
				pControl.MeleeColliderStateAnimationListener(0);
			}
        }
    }
}
