/*
 * Makes an AI run from a live grenade until it stands outside the grenade's evade radius.
 * ExecuteBehaviour picks a run-away point through InitRunAwayPos, which tries directions in a
 * fixed order, then waits for arrival. On arrival it stops if the AI is now far enough away, or
 * otherwise picks again from where it stands. The behaviour ends when the grenade is gone or
 * disabled, or when no valid point is found. When it leaves the top of the stack, it can hand the
 * AI back to combat against the stored target.
 */
using UnityEngine;

public class EvadeGrenade : AIBehaviour
{
	private SimpleNode m_targetSimpleNode;

	/// <summary>
	/// Reused scratch node: once a point is accepted, m_targetSimpleNode refers to this same
	/// object, so each later attempt rewrites it in place.
	/// </summary>
	private SimpleNode m_tempNode = new SimpleNode();

	private Grenade m_grenade;

	private VisionSenseTarget m_returnToCombatTarget;

	public EvadeGrenade()
		: base(Type.EvadeGrenade)
	{
	}

	public void InitEvadeGrenade(Grenade grenade, VisionSenseTarget returnToCombatTarget)
	{
		m_grenade = grenade;
		m_returnToCombatTarget = returnToCombatTarget;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.RunningSpeed;
	}

	public override StateOfMind GetStateOfMind()
	{
		return StateOfMind.Agro;
	}

	public override eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return (!(m_returnToCombatTarget != null)) ? eBehaviourIndicator.None : eBehaviourIndicator.Agro;
		}
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		// A missing or disabled grenade leaves nothing to evade, so the behaviour ends.
		if (m_grenade != null && m_grenade.isActiveAndEnabled)
		{
			if (m_targetSimpleNode == null && !InitRunAwayPos())
			{
				KillSelf();
			}
			if (m_targetSimpleNode != null)
			{
				// Only on arrival is the position rechecked; the AI is not re-routed while still
				// running.
				if (IsAlmostAtStoppingDistance(((INode)m_targetSimpleNode).GetTargetPosition(), 0f))
				{
					if (PointIsFarEnoughFromGrenade(AIObj.transform.position))
					{
						KillSelf();
					}
					else
					{
						InitRunAwayPos();
					}
				}
			}
			else
			{
				KillSelf();
			}
		}
		else
		{
			KillSelf();
		}
		base.ExecuteBehaviour(updateTime);
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		AINormal aINormal = AIObj as AINormal;
		if (aINormal != null)
		{
			// A combat threat report in progress is cancelled while the AI runs for cover.
			aINormal.m_aiCombatThreatReporter.CancelReportIfInProgress();
		}
	}

	public override void LeavingTopOfStack()
	{
		// The hand-off happens only when a combat target was given, the ReturnToCombatRequested
		// decision exists and is not already requested, and a gun can be fetched for the current
		// weapon selection; otherwise no combat behaviour is created.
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
		KillSelf();
		base.LeavingTopOfStack();
	}

	/// <summary>
	/// Tries directions in this order: away from the grenade (only if the AI already faces away),
	/// forward, a randomly chosen side, the other side, then backward. Every candidate is placed
	/// twice the evade radius from the AI, for example 10 units when EvadeRadius is 5.
	/// </summary>
	private bool InitRunAwayPos()
	{
		float evadeDistance = m_grenade.EvadeRadius * 2f;
		Vector3 pointPosToUnitVector = AIObj.transform.position - m_grenade.transform.position;
		float distanceFromGrenade = pointPosToUnitVector.magnitude;
		Vector3 awayDirection = pointPosToUnitVector / distanceFromGrenade;
		float awayDotForward = Vector3.Dot(awayDirection, AIObj.transform.forward);
		if (awayDotForward > 0f && TrySetEvadeDirection(awayDirection, evadeDistance))
		{
			return true;
		}
		// A dot product below -0.707 means forward is within about 45 degrees of pointing at the
		// grenade. Running forward is skipped only when that holds and the AI is within half the
		// affect radius, for example within 4 units when AffectRadius is 8.
		bool facingGrenade = awayDotForward < -0.707f;
		bool outsideHalfAffectRadius = distanceFromGrenade > m_grenade.AffectRadius / 2f;
		bool skipForward = facingGrenade && !outsideHalfAffectRadius;
		if (!skipForward && TrySetEvadeDirection(AIObj.transform.forward, evadeDistance))
		{
			return true;
		}
		Vector3 sideDirection = ((UnityEngine.Random.Range(0, 2) != 0) ? AIObj.transform.right : (-AIObj.transform.right));
		if (TrySetEvadeDirection(sideDirection, evadeDistance))
		{
			return true;
		}
		sideDirection = -sideDirection;
		if (TrySetEvadeDirection(sideDirection, evadeDistance))
		{
			return true;
		}
		if (TrySetEvadeDirection(-AIObj.transform.forward, evadeDistance))
		{
			return true;
		}
		return false;
	}

	private bool TrySetEvadeDirection(Vector3 direction, float dist)
	{
		// Fails when the direction has no horizontal component to flatten; otherwise it offsets
		// from the AI's current position.
		return CameraHelpers.FlattenNormaliseVectorInY(ref direction) && InitIfValidPosition(m_tempNode, ref m_targetSimpleNode, AIObj.transform.position + direction * dist);
	}

	private bool InitIfValidPosition(SimpleNode sourceNode, ref SimpleNode targetNode, Vector3 position)
	{
		// A point is accepted only if the node accepts the position and that position lies outside
		// the evade radius. The grenade's instance ID is then recorded on the AI.
		if (sourceNode.SetTargetPositionCheckReturnValue(position, true) && PointIsFarEnoughFromGrenade(((INode)sourceNode).GetTargetPosition()))
		{
			targetNode = sourceNode;
			PopulateTargetNodeList(targetNode, false, -1);
			AIObj.lastGrenadeEvadedGameObjectInstanceID = m_grenade.gameObject.GetInstanceID();
			return true;
		}
		return false;
	}

	private bool PointIsFarEnoughFromGrenade(Vector3 point)
	{
		// Squared lengths are compared to avoid a square root, and the test is strict, so a point
		// exactly on the radius is not far enough.
		return (point - m_grenade.transform.position).sqrMagnitude > m_grenade.EvadeRadius * m_grenade.EvadeRadius;
	}
}
