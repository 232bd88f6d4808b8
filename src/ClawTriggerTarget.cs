/*
 * Rotates every target about its local forward axis from 0 up to m_endingRotationDegrees while a
 * button is held. The targets lock in place once the hold completes. BeginHoldActivate starts a
 * timer using the condition's hold time, CancelHoldActivate pauses it, and DUOUpdate applies the
 * rotation each frame. Activate marks completion, after which SpecificShouldTrigger refuses
 * further triggers.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Scene/Claw Trigger Target")]
public class ClawTriggerTarget : TriggerTarget 
{
	public float m_endingRotationDegrees = 90.0f;
	
	/// <summary>
	/// The angle applied so far, so each frame rotates only by the difference.
	/// </summary>
	private float m_previousRotation;

	private bool m_holdBegun;
	private bool m_holdCompleted;

	private float m_conditionHoldTime;
	private float m_currentHoldTime;

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}
	
	public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		base.Activate(activator, reason, conditionMet);

		if(conditionMet.m_triggerType != TriggerCondition.TriggerType.ButtonHoldTriggerOnRelease)
		{
			Debug.LogError("ClawTriggerTarget expects to activated from a ButtonHoldTriggerOnRelease condition. Please correct the Trigger Type property of this target's conditions.", this);
		}

		if(!conditionMet.m_onlyFireOnce)
		{
			Debug.LogError("ClawTriggerTarget can only fire once. Please tick the Only Fire Once property of this target's conditions.", this);
		}

		// Ends rotation for good and blocks further triggering.
		m_holdCompleted = true;
	}

	public override void BeginHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        base.BeginHoldActivate(triggerColliderState, conditionMet);

		// A repeated begin is ignored, so the first hold's timer is kept.
		if(m_holdBegun)
		{
			Debug.LogError("Claw Trigger Target received multiple BeginHoldActivate calls in a row. Ignoring later calls.", this);
			return;
		}

		m_holdBegun = true;
		m_currentHoldTime = 0.0f;
		// The hold duration comes from the condition for the key that met it, so the rotation
		// completes exactly as the hold does.
		m_conditionHoldTime = conditionMet.GetHoldTime(conditionMet.ConditionMetKey);
    }

    public override void CancelHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        base.CancelHoldActivate(triggerColliderState, conditionMet);

		m_holdBegun = false;
    }

    public override void DUOUpdate() 
    {
        //Use the State to generate the appropriate actions.
        base.DUOUpdate();

		if(m_targets == null || m_targets.Length == 0)
		{
			return;
		}

		if(m_holdBegun && !m_holdCompleted)
		{
			m_currentHoldTime += Time.deltaTime;
			// For example, with 90° over a 2 s hold, after 0.5 s rot = 22.5 and targets turn by
			// 22.5 minus the previous angle. Mathf.Lerp clamps, so rotation stops at 90°.
			float rot = Mathf.Lerp(0.0f, m_endingRotationDegrees, m_currentHoldTime / m_conditionHoldTime);

			foreach(GameObject target in m_targets)
			{
				// Rotate is relative, so only the difference is applied each frame.
				target.transform.Rotate(Vector3.forward, rot - m_previousRotation); 
			}

			m_previousRotation = rot;
		}
	}


	public override void OnStayTriggerNonEmpty()
    {
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        return !m_holdCompleted;
	}
}
