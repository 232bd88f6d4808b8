/*
 * Keeps an AI stationary, calm and not looking around; its indicator is whatever was last written
 * to the write-only BehaviourIcon, else the enum's zero value.
 */
using System;
using UnityEngine;

public class NullBehaviour : AIBehaviour
{
	private AIBehaviour.eBehaviourIndicator m_BehaviourIcon;

	public AIBehaviour.eBehaviourIndicator BehaviourIcon
	{
		set
		{
			m_BehaviourIcon = value;
		}
	}

	public NullBehaviour()
		: base(AIBehaviour.Type.NullBehaviour)
	{
	}

	public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return m_BehaviourIcon;
		}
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

	public override bool ShouldHeadLookAround()
	{
		return false;
	}
}
