/*
 * Turns each object in m_targets about its local up axis in step with a button hold, from 0 up to
 * m_endingRotationDegrees as the hold nears the condition's hold time. When the hold is released,
 * DUOUpdate winds the objects back at the same rate. A completed Activate clears m_fallBack, and
 * after that DUOUpdate never rotates again.
 */
using System;
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Scene/Lever Trigger Target")]
public class RotateObjectTriggerTarget : TriggerTarget
{
	public float			m_endingRotationDegrees = 90.0f;		// degrees

	private float			m_previousRotation;
	private float			m_previousHoldTime;
	private bool			m_holdBegun;
	private float			m_conditionHoldTime;
	private float			m_currentHoldTime;

	bool m_fallBack = true;

	public RotateObjectTriggerTarget()
	{
	}

	public override bool	DoUpdate
	{
		get
		{
			return true;
		}
	}
    
	public override void		Activate				(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		base.Activate(activator, reason, conditionMet);
		
		if (conditionMet.m_triggerType != TriggerCondition.TriggerType.ButtonHold)
		{
			Debug.LogError("LeverTriggerTarget expects to activated from a ButtonHold condition. Please correct the Trigger Type property of this target's conditions.", this);
		}
		
		m_holdBegun = false;
		// This permanently stops the hold-driven rotation in DUOUpdate.
		m_fallBack = false;
	}
	
	public override void		BeginHoldActivate		(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
	{
		base.BeginHoldActivate(triggerColliderState, conditionMet);

		if (m_holdBegun)
		{
			Debug.LogError("Lever Trigger Target received multiple BeginHoldActivate calls in a row. Ignoring later calls.", this);
			return;
		}

		m_holdBegun = true;

		// Resumes from the remaining hold time, so grabbing again during unwind continues from the
		// current angle. Max clamps the negative value that unwinding can leave.
		m_currentHoldTime = Mathf.Max(0.0f, m_previousHoldTime);
		m_conditionHoldTime = conditionMet.GetHoldTime(conditionMet.ConditionMetKey);
	}
		
	public override void		CancelHoldActivate	(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
	{
		base.CancelHoldActivate(triggerColliderState, conditionMet);

		m_holdBegun = false;
	}
	
	public override void		DUOUpdate				()
	{
		base.DUOUpdate();

		if (	m_targets == null
			||	m_targets.Length == 0
			||	m_fallBack == false
			)
		{
			return;
		}

		if (m_holdBegun)
		{
			m_currentHoldTime += Time.deltaTime;
			// Example: with 90 degrees and a 2 second hold, 1 second held gives 45. Lerp clamps
			// the fraction, so holding past 2 seconds adds no more turn. Only the change since the
			// last frame is applied.
			float newPrevRotation = Mathf.Lerp(0.0f, m_endingRotationDegrees, m_currentHoldTime / m_conditionHoldTime);

			foreach (GameObject target in m_targets)
			{
				target.transform.Rotate(Vector3.up, newPrevRotation - m_previousRotation);
			}

			m_previousRotation = newPrevRotation;
			m_previousHoldTime = m_currentHoldTime;
		}
		else
		{
			// Unwinds using the pre-decrement time and stops once the time reaches 0 or below.
			if (m_previousHoldTime > 0.0f)
			{
				float newPrevRotation = Mathf.Lerp(0.0f, m_endingRotationDegrees, m_previousHoldTime / m_conditionHoldTime);
				foreach (GameObject target in m_targets)
				{
					target.transform.Rotate(Vector3.up, -(m_previousRotation - newPrevRotation));
				}

				m_previousRotation = newPrevRotation;
				m_previousHoldTime -= Time.deltaTime;
			}
		}
	}
	
	public override void		OnStayTriggerNonEmpty	()
	{
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		return true;
	}
}
