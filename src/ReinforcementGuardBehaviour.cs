/*
 * Sends an AI to a reinforcement guard point and keeps it there.
 * InitReinforcementGuardCheckReturnValue asks ReinforcementGuardPoint for the best available
 * point, moves the AI's registration from the old point to the new one and paths to the point's
 * position and rotation. ExecuteBehaviour reruns that choice when the point is no longer valid,
 * warning once until a point is found. It also reruns it on general points whenever the AI is
 * almost there. Destroying removes the registration.
 */
using System;
using UnityEngine;

public class ReinforcementGuardBehaviour : AIBehaviour
{
	private SimplePathNode m_targetSimplePathNode;

	private ReinforcementGuardPoint m_guardPoint;

	private bool m_warnedAboutInvalidPoint;

	public ReinforcementGuardBehaviour()
		: base(AIBehaviour.Type.ReinforcementGuardBehaviour)
	{
	}

	public bool InitReinforcementGuardCheckReturnValue(Vector3 startingPosition, ReinforcementGuardPoint currentValidGuardPoint = null)
	{
		ReinforcementGuardPoint bestAvailableGuardPoint = ReinforcementGuardPoint.GetBestAvailableGuardPoint(startingPosition, currentValidGuardPoint);
		if (bestAvailableGuardPoint != null)
		{
			if (m_guardPoint != null)
			{
				// Refuses to trade a still-valid specific point for a general one; the held point
				// and path are then kept.
				if (m_guardPoint.CurrentlyValid && !m_guardPoint.IsGeneralPoint && bestAvailableGuardPoint.IsGeneralPoint)
				{
					return false;
				}
				m_guardPoint.RemoveGuardingAI(AIObj);
			}
			m_guardPoint = bestAvailableGuardPoint;
			// Without an AI yet, registration waits for Start.
			if (AIObj != null)
			{
				m_guardPoint.RegisterGuardingAI(AIObj);
			}
			m_warnedAboutInvalidPoint = false;
			m_targetSimplePathNode = new SimplePathNode();
			if (m_targetSimplePathNode.Init(m_guardPoint.transform.position, m_guardPoint.transform.rotation))
			{
				PopulateTargetNodeList(m_targetSimplePathNode, true);
				if (AIObj != null)
				{
					AIObj.currentNode = targetNode;
				}
				return true;
			}
			Debug.LogError("Couldn't init guard position.");
			return false;
		}
		// Only logged when no point is held at all; a failed reselection while holding one stays
		// silent.
		if (m_guardPoint == null)
		{
			Debug.LogError("Couldn't find active reinforcement guard point, please add more or relax constraints on existing ones.");
		}
		return false;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.GuardPointSpeed;
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Agro;
	}

	public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return AIBehaviour.eBehaviourIndicator.Guard;
		}
	}

	public override AI.VisionConeType GetVisionConeType()
	{
		return AI.VisionConeType.Interested;
	}

	public override bool ShouldRotateToTargetNode()
	{
		// The AI only turns to the node's rotation once almost at stopping distance (0.5) of it.
		return IsAlmostAtStoppingDistance(m_targetSimplePathNode.GetTargetPosition(), 0.5f);
	}

	public override void Start()
	{
		base.Start();
		m_guardPoint.RegisterGuardingAI(AIObj);
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		AIObj.currentNode = targetNode;
	}

	public override void Destroying()
	{
		if (m_guardPoint != null)
		{
			m_guardPoint.RemoveGuardingAI(AIObj);
		}
		base.Destroying();
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		// Normal movement runs before the point is rechecked.
		base.ExecuteBehaviour(updateTime);
		if (!m_guardPoint.CurrentlyValid)
		{
			if (!InitReinforcementGuardCheckReturnValue(AIObj.transform.position) && !m_warnedAboutInvalidPoint)
			{
				Debug.LogError("Guard is in ReinforcementGuardBehaviour, with a guard point that is no-longer valid and can't find a new one to move to.", AIObj);
				m_warnedAboutInvalidPoint = true;
			}
		}
		else if (m_guardPoint.IsGeneralPoint && IsAlmostAtStoppingDistance(targetPos, 0.5f))
		{
			// Passing the current point lets the selection weigh it while choosing again.
			InitReinforcementGuardCheckReturnValue(AIObj.transform.position, m_guardPoint);
		}
	}
}
