/*
 * Keeps an AI calmly idling by alternating between standing still (StillLookAround) and short
 * walks to random navigable points 2 to 4 units from where the behaviour started. It places each
 * child behaviour on its parent stack above itself with preservation. On each update it drops the
 * child once it has left the stack, or kills it when the state timeout is reached. Whenever no
 * child is current, ExecuteBehaviour chooses the next one: a walk after waiting, a wait after
 * walking. The random source is created on the first execute, which also picks a random starting
 * state.
 */
using System;
using UnityEngine;

public class Wander : AIBehaviour
{
	private enum State
	{
		Wait,
		Move,
		NumStates
	}

	private const float kMinWait = 1f;

	private const float kMaxWait = 8f;

	private const float kMinDistance = 2f;

	private const float kMaxDistance = 4f;

	/// <summary>
	/// A walk is cut off after this many seconds even if the AI has not arrived.
	/// </summary>
	private const float kMaxMoveTime = 1.5f;

	private State m_state;

	private float m_stateTime;

	/// <summary>
	/// Timeout for the current child, either the chosen wait time or kMaxMoveTime.
	/// </summary>
	private float m_stateTimoutTime;

	/// <summary>
	/// Set once in Start, so every walk target is measured from the same spot and the AI does not
	/// drift.
	/// </summary>
	private Vector3 m_referencePosition;

	private AIBehaviour m_currentBehaviour;

	private BasicRand m_random;

	private Pathfinding.NNConstraint m_astarPathConstraint = Pathfinding.NNConstraint.Default;

	public Wander()
		: base(Type.Wander)
	{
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

	public override void Start()
	{
		base.Start();
		m_referencePosition = AIObj.transform.position;
		m_currentBehaviour = null;
	}

	public override void UpdateBehaviour(UpdateTime updateTime)
	{
		if (m_currentBehaviour != null)
		{
			m_stateTime += updateTime.deltaTime;
			// The child has ended on its own or been removed, so a new one will be chosen.
			if (!StackParent.BehaviourInStack(m_currentBehaviour.UniqueId))
			{
				m_currentBehaviour = null;
			}
			else if (m_stateTime >= m_stateTimoutTime)
			{
				StackParent.Kill(m_currentBehaviour.UniqueId);
				m_currentBehaviour = null;
			}
		}
		base.UpdateBehaviour(updateTime);
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Calm;
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.WalkingSpeed;
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if (m_random == null)
		{
			m_random = AIObj.CreateRand();
			// The first child depends on this randomly chosen state.
			m_state = (State)m_random.Range(0, 2);
		}
		if (m_currentBehaviour == null)
		{
			ChooseNewBehaviour();
		}
		base.ExecuteBehaviour(updateTime);
	}

	private void ChooseNewBehaviour()
	{
		// The state names the child that just finished, so the opposite kind is started.
		switch (m_state)
		{
		case State.Wait:
			Move();
			break;
		case State.Move:
			Wait();
			break;
		}
	}

	private void Wait()
	{
		Wait(m_random.Range(kMinWait, kMaxWait));
	}

	private void Wait(float time)
	{
		m_currentBehaviour = ScriptableObject.CreateInstance<StillLookAround>();
		StackParent.AddToStackWithPreservation(this, m_currentBehaviour);
		ChangeState(State.Wait, time);
	}

	private void Move()
	{
		Pathfinding.NNInfo nearest;
		do
		{
			Vector3 normalised;
			do
			{
				normalised = m_random.onUnitSphere;
			}
			while (!CameraHelpers.FlattenNormaliseVectorInY(ref normalised));
			// For example, a reference point of (10,0,10), a direction of (0.6,0,0.8) and a
			// distance of 3 give (11.8,0,12.4).
			Vector3 position = m_referencePosition + normalised * m_random.Range(kMinDistance, kMaxDistance);
			nearest = AstarPath.active.GetNearest(position, m_astarPathConstraint);
		}
		while (nearest.node == null);
		Move(nearest.clampedPosition, kMaxMoveTime);
	}

	private void Move(Vector3 position, float maxTime)
	{
		MoveToObjective moveToObjective = ScriptableObject.CreateInstance<MoveToObjective>();
		if (moveToObjective.InitCheckReturnValue(position, MoveToObjective.EndBehaviour.Nothing, 0f, null))
		{
			m_currentBehaviour = moveToObjective;
			StackParent.AddToStackWithPreservation(this, m_currentBehaviour);
			ChangeState(State.Move, maxTime);
			return;
		}
		// A move that cannot be initialised is destroyed, and the whole wander behaviour ends.
		UnityEngine.Object.Destroy(moveToObjective);
		Debug.LogWarning("Failed to set move to destination so killing wander behaviour", AIObj);
		KillSelf();
	}

	private void ChangeState(State state, float timeout)
	{
		m_state = state;
		// Resets elapsed time so the new child gets its full timeout.
		m_stateTime = 0f;
		m_stateTimoutTime = timeout;
	}
}
