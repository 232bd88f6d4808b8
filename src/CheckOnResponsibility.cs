/*
 * Walks the AI to a responsibility's check position to see whether it is still OK, then reports
 * the outcome through AIResponsibility's static report calls. A static set of instances at top of
 * stack lets ResponsibilityIsBeingChecked stop two AI from checking the same object at once. Each
 * update counts the time the check object is sensed, follows the check position if it moves, and
 * reports OK or not OK from how long it has been seen and how close the AI is. CheckEndSuccess and
 * CheckEndFailure end the behaviour; failure also drops the responsibility and sets a map-search
 * disposition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CheckOnResponsibility : AIBehaviour
{
    public CheckOnResponsibility() : base(AIBehaviour.Type.CheckOnResponsibility) { }

    /// <summary>
    /// Sensed time is summed across frames and reset only in TopOfStack, so it need not be one
    /// unbroken look.
    /// </summary>
    private const float kTimeRequiredSeeingResponsibility = 2.0f;
	/// <summary>
	/// Within this distance of the target the AI reports without having to see the object long
	/// enough.
	/// </summary>
	private const float kMaxWalkToWithoutSeeingDistance = 1.5f;

	public AIResponsibility Responsibility													{get{return m_responsibility;}}
	
	private static HashSet<CheckOnResponsibility> m_allTopOfStack = new HashSet<CheckOnResponsibility>();
	/// <summary>
	/// Matches by check game object, so two responsibilities that share an object count as the
	/// same; responsibility must not be null.
	/// </summary>
	public static bool ResponsibilityIsBeingChecked(AIResponsibility responsibility)
	{
		GameObject respGameObj = responsibility.GetCheckGameObject();
		foreach(CheckOnResponsibility checkResp in m_allTopOfStack)
		{
			if(checkResp.m_responsibility != null
				&& checkResp.m_responsibility.GetCheckGameObject() == respGameObj)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns false when the first check position is rejected; the responsibility and target
	/// object are stored either way.
	/// </summary>
	public bool InitCheckReturnValue(AIResponsibility responsibility)
	{
		m_responsibility = responsibility;
	
		m_targetObject = m_responsibility.GetCheckGameObject();
		m_targetSimpleNode = new SimpleNode();
		m_lastCheckPosition = responsibility.GetCheckPosition();
		if(m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_lastCheckPosition))
        {
            PopulateTargetNodeList(m_targetSimpleNode);
            return true;
        }
        return false;
	}
		
	public override AIManager.MovementSpeed GetMovementSpeed(){return AIManager.MovementSpeed.WalkingSpeed;}
    public override StateOfMind GetStateOfMind() { return StateOfMind.Calm; }

	public override void TopOfStack()
	{
		base.TopOfStack();
		// Runs before this instance is added to the set, so it never matches itself.
		if(m_responsibility == null || ResponsibilityIsBeingChecked(m_responsibility))
		{
			KillSelf();
		}
		m_allTopOfStack.Add(this);
        m_timeSeeingResponsibility = 0.0f;
	}

    public override void LeavingTopOfStack()
	{
		// Removed before base so the set is updated first.
		m_allTopOfStack.Remove(this);
		base.LeavingTopOfStack();
	}
	
	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		// A lost responsibility counts as a failed check.
		if(m_responsibility == null)
		{
			CheckEndFailure();
			return;
		}
		
		bool seenTarget = false;
		SensedObject[] sensedObjects;
		// Only the first count entries of the array are valid.
		int count = AIObj.Senses.GetSensedObjects(out sensedObjects);
		for(int i = 0; i < count; ++i)
		{
			SensedObject obj = sensedObjects[i];
			// Compares with the stored check object captured at init, not the responsibility's
			// current one.
			if(obj != null && obj.GetGameObject() == m_targetObject)//Do not do object detection with selection on what was last sensed, as this will generate garbage
			{
                seenTarget = true;
				break;
			}
		}
        if (seenTarget)
        {
            m_timeSeeingResponsibility += updateTime.deltaTime;
        }
		
		Vector3 respPos = m_responsibility.GetCheckPosition();
		// A squared distance over 0.5 means the check point moved more than about 0.71 units,
		// which triggers a new target.
		if(Vector3.SqrMagnitude(m_lastCheckPosition - respPos) > 0.5f)
		{
			m_lastCheckPosition = respPos;
			// If the new position is rejected, the responsibility is reported OK and nothing moves
			// this frame.
			if(!m_targetSimpleNode.SetTargetPositionCheckReturnValue(respPos))
			{
				AIResponsibility.ReportResponsibilityOK(m_responsibility);
				return;
			}
		}
		AIObj.SetHeadIK(respPos, MovingEntity.HeadIKPriority.Behaviour);
		if(m_responsibility.CheckIsResponsibilityOK())
		{
            // If it's an escort, we're done here too (since the threat will have already been cleared (no point coming back to an escort later)
            EscortBehaviour escortBeh = StackParent.GetBehaviourOfType<EscortBehaviour>();
            // When the enclosing escort's target is the object being checked, OK is reported at
            // once without the time or distance checks.
            if (escortBeh != null && escortBeh.EscortTarget != null && escortBeh.EscortTarget.gameObject == m_responsibility.GetCheckGameObject())
            {
                // Stops after reporting OK for an escort, so only one report is sent in one frame.
                AIResponsibility.ReportResponsibilityOK(m_responsibility);
                return;
            }

            // Seen long enough (2 seconds in total) is enough to report OK from any distance.
            if (m_timeSeeingResponsibility >= kTimeRequiredSeeingResponsibility)
            {
                AIResponsibility.ReportResponsibilityOK(m_responsibility);
                return;
            }
            else if (IsAlmostAtStoppingDistance(targetPos, kMaxWalkToWithoutSeeingDistance))
            {
                // Arriving within 1.5 units also reports OK, even if the object was not seen for 2
                // seconds.
                AIResponsibility.ReportResponsibilityOK(m_responsibility);
                return;
            }
		}
		else if(IsAlmostAtStoppingDistance(targetPos, kMaxWalkToWithoutSeeingDistance))
		{
			// Not OK is only reported once the AI reaches the check point, so it keeps walking
			// until then.
			AIResponsibility.ReportResponsibilityNotOK(m_responsibility);
			return;
		}
			
		// Movement only runs on frames where no report was sent.
		base.ExecuteBehaviour(updateTime);
	}
    public void CheckEndSuccess()
    {
        KillSelf();
    }

    public void CheckEndFailure()
    {
        // Drops the responsibility from the AI before setting the fallback disposition.
        AIObj.RemoveResponsibility(m_responsibility);
        StackParent.dispositionBehaviour.EnsureGoodGenericDisposition(DispositionOptions.Disposition.SearchMap);
        KillSelf();
    }
	
	private AIResponsibility m_responsibility;
	private SimpleNode m_targetSimpleNode;
	private GameObject m_targetObject;
	private Vector3 m_lastCheckPosition = new Vector3();
    /// <summary>
    /// Total seconds the check object has been sensed since the last TopOfStack.
    /// </summary>
    float m_timeSeeingResponsibility = 0.0f;
}
