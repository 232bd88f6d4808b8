/*
 * Plays an explosion-reaction animation while the AI stays stationary and its behaviour stack is
 * blocked with the Stunned reason. The first TopOfStack starts the animation and blocks changes.
 * Each update then waits for the animator's ExplosionReaction integer to read 0. At that point it
 * either registers the explosion for investigation (when there is no combat target) or relies on
 * LeavingTopOfStack to hand the AI back to combat, then unblocks and ends. If the behaviour
 * returns to the top of the stack a second time, it ends at once instead of replaying the
 * animation.
 */
using UnityEngine;

public class ExplosionReactionAnimationBehaviour : AIBehaviour
{
	private bool m_animationSetOnce;

	private bool m_showAgroIcon;

	private int m_explosionReactionAnimationValue;

	private Vector3 m_explosionLocation;

	private VisionSenseTarget m_returnToCombatTarget;

	public ExplosionReactionAnimationBehaviour()
		: base(Type.ExplosionReactionAnimationBehaviour)
	{
	}

	public void Init(int explosionReactionAnimValue, Vector3 explosionLocation, bool showAgroIcon, VisionSenseTarget returnToCombatTarget)
	{
		m_explosionReactionAnimationValue = explosionReactionAnimValue;
		m_explosionLocation = explosionLocation;
		// A combat target always forces the agro icon on, whatever showAgroIcon says.
		m_showAgroIcon = showAgroIcon || returnToCombatTarget != null;
		m_returnToCombatTarget = returnToCombatTarget;
	}

	public override eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return (!m_showAgroIcon) ? eBehaviourIndicator.None : eBehaviourIndicator.Agro;
		}
	}

	public override StateOfMind GetStateOfMind()
	{
		return StateOfMind.Calm;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.Stationary;
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		if (!m_animationSetOnce)
		{
			// The block is lifted in both ExecuteBehaviour and LeavingTopOfStack, so it is
			// released whether the animation finishes or the behaviour is displaced.
			StackParent.BlockBehaviourChange(BehaviourStack.BehaviourStackChangeBlockReason.Stunned);
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.ExplosionReaction, m_explosionReactionAnimationValue, false);
			m_animationSetOnce = true;
			AINormal aINormal = AIObj as AINormal;
			if (aINormal != null)
			{
				aINormal.m_aiCombatThreatReporter.CancelReportIfInProgress();
			}
		}
		else
		{
			KillSelf();
		}
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		base.ExecuteBehaviour(updateTime);
		// The animation start and this check are linked by the same animator integer; a 0 value
		// here means the reaction has finished.
		if (AIObj.AnimatorComponent.GetInteger(AnimationID.ExplosionReaction) == 0)
		{
			if (m_returnToCombatTarget == null)
			{
				// Investigation is registered only when there is no combat target to return to.
				ReactedToExplosionInvestigate decisionOfType = AIObj.DecisionManager.GetDecisionOfType<ReactedToExplosionInvestigate>();
				if (decisionOfType != null)
				{
					decisionOfType.RegisterStartedExplosionReaction(m_explosionLocation);
				}
			}
			StackParent.AllowBehaviourChange(BehaviourStack.BehaviourStackChangeBlockReason.Stunned);
			KillSelf();
		}
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		// The animation integer is reset to 0 so the reaction does not carry over into whatever
		// behaviour runs next.
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.ExplosionReaction, 0, false);
		if (m_returnToCombatTarget != null)
		{
			CombatBehaviour combatBehaviour = null;
			ReturnToCombatRequested decisionOfType = AIObj.DecisionManager.GetDecisionOfType<ReturnToCombatRequested>();
			if (decisionOfType != null && !decisionOfType.ActionRequested)
			{
				Gun gun = AIObj.Inventory.GetGun(AIObj.Inventory.m_WeaponSelectState, true);
				if (gun != null)
				{
					combatBehaviour = ScriptableObject.CreateInstance<CombatBehaviour>();
					combatBehaviour.Init(m_returnToCombatTarget, gun);
				}
			}
			if (combatBehaviour != null)
			{
				decisionOfType.SetBehaviour(combatBehaviour);
			}
		}
		StackParent.AllowBehaviourChange(BehaviourStack.BehaviourStackChangeBlockReason.Stunned);
		KillSelf();
	}
}
