/*
 * Keeps a held-up AI in a surrender animation while a player threatens it, then hands it over to
 * Flee. TopOfStack and LeavingTopOfStack set and clear the ThreatenReaction animation integer.
 * Each update checks whether the AI may run: the player must be gone, stunned or not alive, or
 * more than 3 units away with a zero sensed time for this AI. When it may run, Kill adds a Flee
 * behaviour unless one is already in the stack, and this behaviour ends.
 */
using UnityEngine;

public class HoldUp : AIBehaviour
{
	private const float m_runFromPlayerDistance = 3f;

	private PlayerControl m_holdingUpPlayer;

	public PlayerControl HoldingUpPlayer
	{
		get
		{
			return m_holdingUpPlayer;
		}
	}

	public HoldUp()
		: base(Type.HoldUp)
	{
	}

	public void Init(PlayerControl holdingUpPlayer)
	{
		m_holdingUpPlayer = holdingUpPlayer;
	}

	public override eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return eBehaviourIndicator.Scared;
		}
	}

	public override StateOfMind GetStateOfMind()
	{
		return StateOfMind.Scared;
	}

	protected override VOManager.VO GetBehaviourStartedVO()
	{
		return VOManager.VO.Surrender;
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.ThreatenReaction, 1, false);
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.ThreatenReaction, 0, false);
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		base.ExecuteBehaviour(updateTime);
		if (CanRunFromPlayer())
		{
			Kill();
		}
	}

	private bool CanRunFromPlayer()
	{
		if (m_holdingUpPlayer == null || m_holdingUpPlayer.GetHealthComponent().Stunned() || !m_holdingUpPlayer.GetHealthComponent().Alive())
		{
			return true;
		}
		// Both conditions must hold: being 3 units away is not enough while the player's sensed
		// time for this AI is non-zero.
		if (Vector3.Distance(m_holdingUpPlayer.gameObject.transform.position, AIObj.transform.position) > m_runFromPlayerDistance && m_holdingUpPlayer.TimeSensedFor(AIObj) == 0f)
		{
			return true;
		}
		return false;
	}

	private void Kill()
	{
		// Adding Flee only when none exists avoids stacking a second Flee on an AI that is already
		// fleeing.
		if (!AIObj.BehaviourStack.BehaviourTypeInStack<Flee>())
		{
			AIObj.BehaviourStack.AddToStackWithPreservation(this, ScriptableObject.CreateInstance<Flee>());
		}
		KillSelf();
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.WalkingSpeed;
	}

	public override float GetMaxSpeedSlowdownRate()
	{
		return float.MaxValue;
	}
}
