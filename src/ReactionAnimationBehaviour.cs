/*
 * Plays a one-shot reaction animation toward an object. Init stores the object and the search flag
 * and builds a single path node at the given position. TopOfStack picks an animation number by the
 * held gun's grip, turns the AI to face the object and starts the reaction. A reaction-end trigger
 * clears the animation, optionally queues a long map search and removes the behaviour. It reacts
 * at most once: any later TopOfStack, or one without CanDoReactionAnim, kills it, and leaving the
 * top clears the animation and kills it too.
 */
using System;
using UnityEngine;

public class ReactionAnimationBehaviour : AIBehaviour
{
	private GameObject m_objectiveObject;

	private bool m_AnimationSetOnce;

	private bool m_searchAfterReact;

	/// <summary>
	/// Picked at random for one-handed guns; the rifle list below is used for two-handed guns.
	/// </summary>
	private int[] m_PistolReactions = new int[3] { 26, 32, 33 };

	private int[] m_RifleReactions = new int[3] { 27, 34, 35 };

	public ReactionAnimationBehaviour()
		: base(AIBehaviour.Type.ReactionAnimationBehaviour)
	{
	}

	public bool InitCheckReturnValue(Vector3 position, GameObject objectiveObject, bool searchAfterReact = false)
	{
		m_objectiveObject = objectiveObject;
		m_searchAfterReact = searchAfterReact;
		SimpleNode simpleNode = new SimpleNode();
		if (simpleNode.SetTargetPositionCheckReturnValue(position))
		{
			PopulateTargetNodeList(simpleNode);
			return true;
		}
		return false;
	}

	public override void Start()
	{
		base.Start();
	}

	public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		base.AnimationTrigger(behaviourAnimation);
		// Any of these three triggers ends the reaction, including Unknown.
		if (behaviourAnimation == BehaviourAnimationEnum.SeenSomethingReaction || behaviourAnimation == BehaviourAnimationEnum.HeardSomethingReaction || behaviourAnimation == BehaviourAnimationEnum.Unknown)
		{
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
			if (m_searchAfterReact)
			{
				StackParent.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearch(DispositionOptions.Disposition.SearchMap, LocalSearch.Duration.Long);
			}
			KillSelf();
		}
	}

	public override bool CanBeAddedToStack()
	{
		if (!AIObj.CanDoReactionAnim)
		{
			return false;
		}
		return base.CanBeAddedToStack();
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		if (!m_AnimationSetOnce && AIObj.CanDoReactionAnim)
		{
			// Stays 0 with no gun or with a hold type outside the two handled.
			int value = 0;
			Gun gun = AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState);
			if (gun != null)
			{
				int num = 0;
				if (gun.holdType == ItemKing.WeaponHoldType.SingleHand)
				{
					// The int overload's upper bound is exclusive, so the index is 0, 1 or 2.
					num = UnityEngine.Random.Range(0, m_PistolReactions.Length);
					value = m_PistolReactions[num];
				}
				else if (gun.holdType == ItemKing.WeaponHoldType.BothHands)
				{
					num = UnityEngine.Random.Range(0, m_RifleReactions.Length);
					value = m_RifleReactions[num];
				}
			}
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, value);
			// The target's height is replaced by the AI's own, so the turn is only around the
			// vertical axis.
			Vector3 forward = (new Vector3(m_objectiveObject.transform.position.x, AIObj.transform.position.y, m_objectiveObject.transform.position.z) - AIObj.transform.position).normalized;
			AIObj.transform.rotation = Quaternion.LookRotation(forward);
			AIObj.ReactionAnimStarted();
			m_AnimationSetOnce = true;
		}
		else
		{
			KillSelf();
		}
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
		KillSelf();
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Calm;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.Stationary;
	}

	public override float GetMaxSpeedSlowdownRate()
	{
		return float.MaxValue;
	}
}
