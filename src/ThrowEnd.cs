/*
 * Clears throw state when a throw animation state ends. Each lookup is cached after its first
 * success. Right resets only player objects, with bypass true on the Throw bool. Left resets only
 * AI objects, with bypass false. A reset turns off Throw, zeroes ThrowType and clears the
 * inventory's Throwing flag.
 */
using UnityEngine;

/// <summary>
/// This is for the moment at which the animation will stop playing the hand movements for the throw itself
/// </summary>
public class ThrowEnd : StateMachineBehaviour 
{
    /// <summary>
    /// Chooses which kind of entity this state instance resets.
    /// </summary>
    public enum HandType
    {
        Right,
        Left
    }

	// member variables
    //------------------
	public HandType m_HandType = HandType.Right;

	AnimatedObject m_AnimatedObjectComponent = null;
	AI m_AIComponent = null;
    PlayerControl m_PlayerControlComponent = null;
    MovingEntity m_MovingEntity = null;

	// functions
    //------------------
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_PlayerControlComponent == null)
		{
			m_PlayerControlComponent = MovingEntity.GetPlayer(animator.gameObject, false);
		}
		if (m_AIComponent == null)
		{
			m_AIComponent = MovingEntity.GetAI(animator.gameObject, false);
		}
		if (m_MovingEntity == null)
		{
			m_MovingEntity = MovingEntity.GetMovingEntity(animator.gameObject, false);
		}

		// A Right instance on an AI, or a Left instance on a player, does nothing.
		if (m_HandType == HandType.Right && m_PlayerControlComponent != null)
		{
			Reset(animator.gameObject, true);
		}
		else if (m_HandType == HandType.Left && m_AIComponent != null)
		{
			Reset(animator.gameObject, false);
		}
	}

	private void Reset(GameObject obj, bool bypass)
	{
		if (m_AnimatedObjectComponent == null)
		{
			// Cached on first reset.
			m_AnimatedObjectComponent = obj.GetComponent<AnimatedObject>();
		}

		m_AnimatedObjectComponent.SetAnimationBool(AnimationID.Throw, false, bypass);
		// ThrowType is always set without bypass, whatever the bypass flag.
		m_AnimatedObjectComponent.SetAnimationFloat(AnimationID.ThrowType, 0, false);

		// Uses the moving entity cached in OnStateExit.
		m_MovingEntity.Inventory.Throwing = false;
	}
}
