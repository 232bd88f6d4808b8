/*
 * Calm behaviours that keep the AI where it is. Still reports walking speed and an unlimited
 * slowdown rate. StillLookAround lets the head look around unless an override animation is active,
 * and sets an empty target node list in Start.
 */
using Pathfinding;

public class Still : AIBehaviour
{
	public Still(string name)
		:base(Type.Still)
	{}
	
	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Calm;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.WalkingSpeed;
	}
	
	public override float GetMaxSpeedSlowdownRate()
	{
		return float.MaxValue;
	}
}

public class StillLookAround : Still
{
	public StillLookAround()
		: base("StillLookAround")
	{}
	
	public override void Start()
	{
		base.Start();
		PopulateTargetNodeList(null, false); //NOTE: Fill in a list of target nodes(and height nodes) here to make them look around more
	}
	
	public override bool ShouldHeadLookAround()
	{
		if(HeadLookOverrideAnimationActive())
			return false;
		return true;
	}
	
	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.WalkingSpeed;
	}
	
	public override float GetMaxSpeedSlowdownRate()
	{
		return float.MaxValue;
	}
}
