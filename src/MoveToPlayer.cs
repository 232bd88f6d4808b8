/*
 * Chases one player: SetTargetCheckReturnValue stores the player, builds a single path node at
 * their position and sets the state to Init, and each ExecuteBehaviour then works out a
 * destination and repaths when it differs enough from the current target position. In an alcove
 * the destination is two units in front of the first alcove holding the player. Under invisibility
 * gear it is the player's position plus a random offset of up to five units. Otherwise it is the
 * player's position. A player using a nearby vent also offers a guard-vent behaviour through the
 * decision manager. The random source is created on the first TopOfStack and disposed in
 * Destroying.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoveToPlayer : AIBehaviour
{
	/// <summary>
	/// The declared order matters: LeavingTopOfStack compares with &gt;=, so Running must stay
	/// after Init.
	/// </summary>
	private enum State
	{
		Invalid,
		Init,
		Running
	}

	private const float kDistanceToSwitchWhenCantReach = 5f;

	private PlayerControl m_target;

	private SimpleNode m_targetSimpleNode;

	private State state;

	private BasicRand m_random;

	private bool m_targetWasInvisibleLastUpdate;

	private bool m_targetWasInAlcoveLastUpdate;

	private Vector2 m_invisibleTargetRandomOffset;

	public GameObject Target
	{
		get
		{
			return m_target.gameObject;
		}
	}

	public MoveToPlayer()
		: base(AIBehaviour.Type.MoveToPlayer)
	{
		state = State.Invalid;
	}

	public override bool InstantVisionSense()
	{
		return true;
	}

	public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return AIBehaviour.eBehaviourIndicator.Agro;
		}
	}

	/// <summary>
	/// On failure the target and node are already replaced but the state is left unchanged, so a
	/// behaviour never set before stays Invalid and logs an error on its first update.
	/// </summary>
	public bool SetTargetCheckReturnValue(PlayerControl target, bool shouldWaitForPathResultBeforeMoving = true)
	{
		m_target = target;
		// A fresh node on every call; the same node is then reused for each repath in
		// ExecuteBehaviour.
		m_targetSimpleNode = new SimpleNode();
		if (m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_target.transform.position))
		{
			PopulateTargetNodeList(m_targetSimpleNode, shouldWaitForPathResultBeforeMoving);
			state = State.Init;
			return true;
		}
		return false;
	}

	public override void Destroying()
	{
		if (m_random != null)
		{
			m_random.Dispose();
			m_random = null;
		}
		base.Destroying();
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Agro;
	}

	public override bool AllowedToCheckAlcoves()
	{
		return true;
	}

	public override bool AllowedToRecheckRecentlyCheckedAlcoves()
	{
		return true;
	}

	public override bool AllowedToCheckSpecificAlcove(ShadowVolume shadowVolume)
	{
		if (shadowVolume != null)
		{
			// Only an alcove that currently holds the chased player may be checked; a null volume
			// is refused.
			return shadowVolume.TrackableInThisVolume(m_target, true);
		}
		return false;
	}

	public override AI.VisionConeType GetVisionConeType()
	{
		return AI.VisionConeType.Attack;
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		if (m_random == null)
		{
			m_random = AIObj.CreateRand();
		}
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		// Characters whose starting class type is type5 chase at investigating speed; all others
		// run.
		if (AIObj.ClassType.StartingType == ClassType.type.type5)
		{
			return AIManager.MovementSpeed.InvestigatingSpeed;
		}
		return AIManager.MovementSpeed.RunningSpeed;
	}

	public override AIBehaviour.RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
	{
		return base.RaiseGun(ref targetMovingEntity, ref aimPos);
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		// Demotes Running to Init; the behaviour is killed either way when it leaves the top of
		// the stack.
		if (state >= State.Running)
		{
			state = State.Init;
		}
		KillSelf();
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if (state == State.Invalid)
		{
			Debug.LogError("Target not set for chase behaviour", AIObj);
			KillSelf();
		}
		// Any player state other than zero, or a destroyed player, ends the chase; the code below
		// still runs for this update.
		if (m_target == null || m_target.playerState != 0)
		{
			state = State.Invalid;
			KillSelf();
		}
		if (state == State.Init)
		{
			state = State.Running;
		}
		if (state == State.Running)
		{
			Vector3 vector;
			if (ShadowVolume.TrackableInAnyAlcove(m_target))
			{
				// While the player stays in an alcove the current target position is kept, so only
				// the first update in the alcove searches. If no alcove matches, the target is
				// left where it was.
				vector = targetPos;
				if (!m_targetWasInAlcoveLastUpdate)
				{
					using (IEnumerator<ShadowVolume> enumerator = ShadowVolume.Alcoves().GetEnumerator())
					{
						ShadowVolume current;
						while (enumerator.MoveNext())
						{
							current = enumerator.Current;
							if (current.TrackableInThisVolume(m_target, true))
							{
								vector = current.FloorPosition + current.Forward * 2f;
								break;
							}
						}
					}
					m_targetWasInAlcoveLastUpdate = true;
				}
			}
			else
			{
				m_targetWasInAlcoveLastUpdate = false;
				if (m_target.GearInvisibilityActive)
				{
					// A new offset is drawn when invisibility has just begun or when the AI is
					// almost at stopping distance (1) of its current target, so it wanders between
					// nearby guesses.
					if (!m_targetWasInvisibleLastUpdate || IsAlmostAtStoppingDistance(targetPos, 1f))
					{
						m_invisibleTargetRandomOffset = m_random.insideUnitCircle * 5f;
						m_targetWasInvisibleLastUpdate = true;
					}
					// The offset's x goes on world x and its y on world z, keeping the player's
					// height; with offset (3, -4) and player at (10, 0, 10) the destination is
					// (13, 0, 6).
					vector = new Vector3(m_target.transform.position.x + m_invisibleTargetRandomOffset.x, m_target.transform.position.y, m_target.transform.position.z + m_invisibleTargetRandomOffset.y);
				}
				else
				{
					m_targetWasInvisibleLastUpdate = false;
					vector = m_target.transform.position;
				}
			}
			// Compares squared distance, so the destination must move more than about 0.71 units;
			// a 0.6 unit move gives 0.36 and no repath. The node is only updated once that test
			// passes.
			if ((targetPos - vector).sqrMagnitude > 0.5f && m_targetSimpleNode.SetTargetPositionCheckReturnValue(vector))
			{
				PopulateTargetNodeList(m_targetSimpleNode);
			}
		}
		// The vent check is made when the AI is almost at stopping distance (5) of its target, the
		// vent the player started from, or that vent's exit point.
		if (m_target != null && m_target.m_VentPlayerControl.VentInteractionActive && (IsAlmostAtStoppingDistance(targetPos, 5f) || IsAlmostAtStoppingDistance(m_target.m_VentPlayerControl.m_ActiveVentTransitionEvent.m_StartingVent.transform.position, 5f) || IsAlmostAtStoppingDistance(m_target.m_VentPlayerControl.m_ActiveVentTransitionEvent.m_StartingVent.m_exitPosition.transform.position, 5f)))
		{
			// A guard-vent behaviour is only created if the AI's decision manager has a
			// GuardVentRequested decision to hand it to.
			GuardVentRequested decisionOfType = AIObj.DecisionManager.GetDecisionOfType<GuardVentRequested>();
			if (decisionOfType != null)
			{
				GuardVentBehaviour guardVentBehaviour = ScriptableObject.CreateInstance<GuardVentBehaviour>();
				guardVentBehaviour.InitGuardVentCheckReturnValue(m_target, AIObj.transform.position);
				decisionOfType.SetBehaviour(guardVentBehaviour);
			}
		}
		base.ExecuteBehaviour(updateTime);
	}
}
