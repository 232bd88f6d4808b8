/*
 * Seats an AI on a Seat, plays a sitting animation, nudges the chair, waits for the seat's sit
 * time, then stands up and ends. Start targets the seat's position reference, marks the seat
 * occupied and records the chair's start and pushed-back positions. ExecuteBehaviour waits until
 * the AI is within about 0.7 units of that reference (squared 0.5), then chooses the left or right
 * sitting animation. While seated, one timer slides the AI into place and then moves the chair,
 * and m_satTimer counts to the seat's sit time before a one-second stand-up phase and KillSelf.
 * LeavingTopOfStack frees the seat, releases path finding and shows the gun again.
 */
using UnityEngine;

public class Sitting : AIBehaviour
{
	/// <summary>
	/// Must be set before Start, which reads its position reference.
	/// </summary>
	public Seat m_TargetSeat{get;set;}
	SimpleNode m_targetSimpleNode;

	Vector3 m_TargetPosition;
	
	float m_TransformSpeed;

	float m_MoveToSeatSpeed = 6;
	float m_GetUpSeatSpeed = 2;
	float m_RotateToSeatDirSpeed = 8;
	
	float m_ChairMoveTimer = 0;
	float m_ChairMoveTimeAmount = 2.7f;
	Vector3 m_ChairStartPosition;
	Vector3 m_ChairMovePosition;

	bool m_Sitting = false;
	float m_satTimer = 0;

	float m_StandUpTimer = 0f;
	float m_StandUpTimeAmount = 1f;

	float m_SitDownIdleTimer = 0;
	float m_SitDownIdleCooldown = 10f;

	bool m_pathFindingDisabled = false;
	int m_pathFindingDisabledKey = -1;

	Gun m_StartingGun;
	
	public Sitting()
		: base(Type.Sitting)
	{
	}
	
	public override void Start()
	{
		base.Start();

		if(m_TargetSeat.m_PositionRef != null)
		{
			m_targetSimpleNode = new SimpleNode();
			if(m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_TargetSeat.m_PositionRef.transform.position, true))
			{
				PopulateTargetNodeList(m_targetSimpleNode, false);
			}

			m_TargetSeat.m_SeatOccupied = true;

			m_ChairStartPosition = m_TargetSeat.transform.position;
			// A quarter unit back along the reference's forward axis. The chair is eased here
			// while the AI sits and returned to m_ChairStartPosition afterwards.
			m_ChairMovePosition = m_TargetSeat.transform.position - (m_TargetSeat.m_PositionRef.transform.forward / 4);
			m_TransformSpeed = m_MoveToSeatSpeed;
		}

		// The gun held on entry, hidden while the AI is seated and shown again on standing or
		// leaving.
		m_StartingGun = AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState);
	}
	
	public override bool ShouldHeadLookAround()
	{
		return false;
	}
	
	public override void LeavingTopOfStack(){
		base.LeavingTopOfStack();
		m_TargetSeat.m_SeatOccupied = false;
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction,0);

		if(m_pathFindingDisabled)
		{
			AIObj.EnablePathFinding(m_pathFindingDisabledKey);
			m_pathFindingDisabled = false;
		}

		if(m_StartingGun != null && m_StartingGun.m_Renderer != null)
		{
			m_StartingGun.m_Renderer.enabled = true;
		}

		// Losing the top of the stack also ends the behaviour.
		KillSelf();
	}
	
	public override AIManager.MovementSpeed GetMovementSpeed(){
		return AIManager.MovementSpeed.WalkingSpeed;
	}
	
	public override float GetMaxSpeedSlowdownRate()
	{
		// The largest float leaves the slowdown rate effectively uncapped.
		return float.MaxValue;
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Calm;
	}
	
	public override void ExecuteBehaviour(UpdateTime updateTime){
		base.ExecuteBehaviour(updateTime);
		
		if(AIObj.AIObserved != null)
		{
			// Called every tick, since this behaviour writes the AI's transform directly below.
			AIObj.AIObserved.SetTeleportedByCode();
		}
		
		if(!m_Sitting)
		{
			if((m_TargetSeat.m_PositionRef.transform.position - AIObj.transform.position).sqrMagnitude < 0.5f)
			{

				// The left side uses animation value 8 and the right uses 5, each also stored as
				// PreviousSitting. Any other side sets no animation but still counts as seated.
				if(m_TargetSeat.m_ChairSide == Seat.RefPositionSide.Left)
				{
					AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 8);
					AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.PreviousSitting, 8);
				}
				else if(m_TargetSeat.m_ChairSide == Seat.RefPositionSide.Right)
				{
					AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 5);
					AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.PreviousSitting, 5);
				}
				// Only x and z of the reference are used, so the AI keeps its height.
				m_TargetPosition = new Vector3(m_TargetSeat.m_PositionRef.transform.position.x,
				                                   AIObj.transform.position.y,
				                                  m_TargetSeat.m_PositionRef.transform.position.z);
				m_Sitting = true;
			}

		}
		else
		{
			if(m_StartingGun != null && m_StartingGun.m_Renderer != null)
			{
				m_StartingGun.m_Renderer.enabled = false;
			}

			if(m_ChairMoveTimer < m_ChairMoveTimeAmount)
			{
				m_ChairMoveTimer += updateTime.deltaTime;
				// For the first 0.5 seconds the AI is lerped onto the seat. From then until 2.7
				// seconds the chair moves toward m_ChairMovePosition at 1 unit per second.
				if(m_ChairMoveTimer > 0.5f)
				{
					m_TargetSeat.transform.position = Vector3.MoveTowards(m_TargetSeat.transform.position, m_ChairMovePosition, (1 * updateTime.deltaTime));
				}
				else
				{
					// Example: at a speed of 6 and 60 frames per second, the AI closes a tenth of
					// the remaining gap each frame.
					AIObj.transform.position = Vector3.Lerp(AIObj.transform.position, m_TargetPosition, m_TransformSpeed * updateTime.deltaTime);
				}

				Quaternion FacePos = Quaternion.LookRotation(m_TargetSeat.m_PositionRef.transform.forward);
				Quaternion FaceDir = Quaternion.Slerp(AIObj.transform.rotation, FacePos, updateTime.deltaTime * m_RotateToSeatDirSpeed);
				AIObj.transform.rotation = FaceDir;
			}
			else
			{
				// After 2.7 seconds the chair moves back toward its start at 1 unit per second.
				m_TargetSeat.transform.position = Vector3.MoveTowards(m_TargetSeat.transform.position, m_ChairStartPosition, (1 * updateTime.deltaTime));
			}
			
			
			if(m_satTimer < m_TargetSeat.m_SitDownTime)
			{
				m_satTimer += updateTime.deltaTime;

				if(m_SitDownIdleTimer < m_SitDownIdleCooldown)
				{
					m_SitDownIdleTimer += updateTime.deltaTime;
				}
				else
				{
					// Rounding a value from 1 to 3 gives 1, 2 or 3, with 2 about twice as likely
					// as each end.
					float rand = Random.Range(1f,3f);
					rand = Mathf.RoundToInt(rand);
					AIObj.AnimatedObjComponent.SetAnimationFloat(AnimationID.SittingIdleType, rand);

					m_SitDownIdleTimer = 0;
				}
			}
			else
			{
				// For one second the sitting animation is cleared, the lerp speed drops to 2, and
				// the target moves half a unit in front of the chair.
				if(m_StandUpTimer < m_StandUpTimeAmount)
				{
					m_StandUpTimer += updateTime.deltaTime;
					AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction,0);
					m_TransformSpeed = m_GetUpSeatSpeed;
					m_TargetPosition = new Vector3(m_TargetSeat.transform.position.x,
					                                   AIObj.transform.position.y,
					                               m_TargetSeat.transform.position.z) + (m_TargetSeat.transform.forward / 2f);
					if(m_StartingGun != null && m_StartingGun.m_Renderer != null)
					{
						m_StartingGun.m_Renderer.enabled = true;
					}
				}
				else
				{
					KillSelf();
				}

			}

			// Path finding is disabled only on the first seated tick, and the key is kept for
			// LeavingTopOfStack.
			if(!m_pathFindingDisabled)
			{
				m_pathFindingDisabledKey = AIObj.DisablePathFinding("Sitting");
				m_pathFindingDisabled = true;
			}

			// The collision collider is set as a trigger on every seated tick.
			AIObj.GetCollider(MovingEntity.ColliderType.Collision).isTrigger = true;
		}
	}
}
