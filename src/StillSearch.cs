/*
 * Makes an AI stand on its current spot, sweeping its head left and right for a set time before
 * ending. Start puts a target node at the AI's own position and ends the behaviour if that fails.
 * It also creates a random source whose first value picks the sweep direction, and records the
 * start time. Init chooses the duration. If Init is not called, the time stays 0 and the first
 * execute ends the behaviour. Leaving the top of the stack also ends it, so it never resumes.
 */
using UnityEngine;

public class StillSearch : AIBehaviour
{
	public enum Duration
	{
		Short,
		Normal,
		Long
	}

	/// <summary>
	/// The head yaw turns back once it reaches plus or minus this many degrees.
	/// </summary>
	private const float m_headRotationAngleDegreesMax = 70f;

	private BasicRand m_random;

	private SimpleNode m_targetSimpleNode;

	private float m_timeToSearch;

	private float m_timeStarted;

	private float m_headRotationAngleDegrees;

	/// <summary>
	/// Degrees per second. Its sign is the current sweep direction and flips at each limit.
	/// </summary>
	private float m_headRotationRate = 90f;

	public StillSearch()
		: base(AIBehaviour.Type.StillSearch)
	{
	}

	protected override float StoppingDistance()
	{
		return 1.5f;
	}

	public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return AIBehaviour.eBehaviourIndicator.Search;
		}
	}

	public override void Start()
	{
		base.Start();
		m_targetSimpleNode = new SimpleNode();
		if (m_targetSimpleNode.SetTargetPositionCheckReturnValue(AIObj.transform.position))
		{
			PopulateTargetNodeList(m_targetSimpleNode);
		}
		else
		{
			Debug.LogWarning("Failed to set initial position so killing still search behaviour", AIObj);
			KillSelf();
		}
		m_random = AIObj.CreateRand();
		if (m_random.boolean)
		{
			m_headRotationRate = 0f - m_headRotationRate;
		}
		m_timeStarted = Time.timeSinceLevelLoad;
	}

	public void Init(Duration duration)
	{
		// Indexed by enum order: Short gives 5 s, Normal 10 s and Long 15 s.
		float[] array = new float[3] { 5f, 10f, 15f };
		m_timeToSearch = array[(int)duration];
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Suspicious;
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		KillSelf();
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

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		base.ExecuteBehaviour(updateTime);
		// Elapsed time is measured against level time, not summed update deltas.
		float num = Time.timeSinceLevelLoad - m_timeStarted;
		if (num >= m_timeToSearch)
		{
			KillSelf();
			return;
		}
		m_headRotationAngleDegrees += m_headRotationRate * updateTime.deltaTime;
		// Reverses the sweep and steps back twice this frame's step. For example, an angle of 69
		// with rate 90 and dt 0.1 reaches 78. The rate then becomes -90, and adding -18 gives 60,
		// back inside the limit.
		if (Mathf.Abs(m_headRotationAngleDegrees) >= m_headRotationAngleDegreesMax)
		{
			m_headRotationRate = 0f - m_headRotationRate;
			m_headRotationAngleDegrees += m_headRotationRate * 2f * updateTime.deltaTime;
		}
		Quaternion quaternion = Quaternion.Euler(0f, m_headRotationAngleDegrees, 0f);
		// The look point is 10 units along the body's forward direction, turned by the sweep yaw
		// and measured from the eyes.
		Vector3 position = AIObj.GetHead().GetEyePosition() + quaternion * (AIObj.transform.forward * 10f);
		AIObj.SetHeadIK(position, MovingEntity.HeadIKPriority.Behaviour);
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
