/// <summary>
/// Holds an AI still in a suspicious state after a sticky device hit, starting with the
/// DamageNoThreat voice line. On reaching the top of the stack it disables path finding under a
/// key. It ends itself once it has been on top for kStopTime (3 s). When it leaves the top, it
/// re-enables path finding with that same key and ends.
/// </summary>
public class StuckWithStickyDeviceReactionBehaviour : AIBehaviour
{
	private const float kStopTime = 3f;

	private int m_pathFindingDisabledKey;

	public StuckWithStickyDeviceReactionBehaviour()
		: base(AIBehaviour.Type.StuckWithStickyDeviceReactionBehaviour)
	{
	}

	public override eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return eBehaviourIndicator.Suspicious;
		}
	}

	public override StateOfMind GetStateOfMind()
	{
		return StateOfMind.Suspicious;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.Stationary;
	}

	protected override VOManager.VO GetBehaviourStartedVO()
	{
		return VOManager.VO.DamageNoThreat;
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		m_pathFindingDisabledKey = AIObj.DisablePathFinding("StuckWithStickyDevice");
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		base.ExecuteBehaviour(updateTime);
		if (TopOfStackTime >= kStopTime)
		{
			KillSelf();
		}
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		AIObj.EnablePathFinding(m_pathFindingDisabledKey);
		KillSelf();
	}
}
