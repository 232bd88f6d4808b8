/*
 * Runs the parent reaction toward a body with a search afterwards, and on each TopOfStack hands
 * the body to the ExpectedBodyNotReportedReport decision when the AI has one. It can always be
 * stacked, skipping the parent's CanDoReactionAnim check.
 */
using UnityEngine;

public class ReactToBodyReportLater : ReactionAnimationBehaviour
{
	private VisionSenseTarget m_bodyToReport;

	public ReactToBodyReportLater()
	{
	}

	public bool InitCheckReturnValue(Vector3 position, VisionSenseTarget body)
	{
		m_bodyToReport = body;
		// Passing true makes the parent start a long map search when the reaction ends.
		return InitCheckReturnValue(position, body.gameObject, true);
	}

	public override bool CanBeAddedToStack()
	{
		return true;
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		// Registration runs before the parent may kill this behaviour for not being able to react.
		if (AIObj != null)
		{
			ExpectedBodyNotReportedReport decisionOfType = AIObj.DecisionManager.GetDecisionOfType<ExpectedBodyNotReportedReport>();
			if (decisionOfType != null)
			{
				decisionOfType.AddExpectedBodyReport(m_bodyToReport);
			}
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
}
