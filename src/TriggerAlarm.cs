/*
 * Sends an AI running to an alarm's target point, where it presses the alarm and then hands over
 * to a chase or a local search. Init must be called first: it claims the alarm through
 * AlarmBeingTargeted, and Destroying releases that claim. TopOfStack builds a path node facing the
 * alarm mesh and opens a picture-in-picture camera. When the AI arrives, ExecuteBehaviour starts
 * the press animation, and the ButtonPressed animation event activates the alarm and reports the
 * threat. After a short delay, Kill pushes the follow-up behaviour. LeavingTopOfStack destroys the
 * camera and ends without any follow-up.
 */
using System;
using UnityEngine;

public class TriggerAlarm : AIBehaviour
{
	private Alarm m_TargetAlarm;

	private VisionSenseTarget m_threatTarget;

	/// <summary>
	/// Decides in Kill whether the follow-up is a chase of the threat target or a local search.
	/// </summary>
	private bool m_returnToChase;

	private SimplePathNode m_targetSimplePathNode;

	private AIManager.MovementSpeed m_movementSpeed;

	private GameObject m_PIPCamera;

	private bool m_animationStarted;

	private bool m_alarmTriggerComplete;

	private float m_KillTimer;

	/// <summary>
	/// Seconds to wait after the alarm is activated before ending.
	/// </summary>
	private float m_KillTime = 0.5f;

	public Alarm TargetAlarm
	{
		get
		{
			return m_TargetAlarm;
		}
	}

	public VisionSenseTarget ThreatTarget
	{
		get
		{
			return m_threatTarget;
		}
	}

	public TriggerAlarm()
		: base(Type.TriggerAlarm)
	{
	}

	private bool SetObjectivePositionCheckReturnValue()
	{
		m_targetSimplePathNode = new SimplePathNode();
		// Horizontal direction from the target point to the alarm mesh. For example, a point at
		// (0,0,0) and a mesh at (3,1,4) give (0.6,0,0.8), so the node faces the alarm.
		Vector3 upwards = new Vector3(m_TargetAlarm.m_AlarmMesh.transform.position.x - m_TargetAlarm.m_TargetPoint.transform.position.x, 0f, m_TargetAlarm.m_AlarmMesh.transform.position.z - m_TargetAlarm.m_TargetPoint.transform.position.z).normalized;
		if (m_targetSimplePathNode.Init(m_TargetAlarm.m_TargetPoint.transform.position, Quaternion.LookRotation(upwards, AIObj.transform.up)))
		{
			PopulateTargetNodeList(m_targetSimplePathNode);
			return true;
		}
		return false;
	}

	public void Init(Alarm targetAlarm, VisionSenseTarget threatTarget, bool returnToChase)
	{
		m_TargetAlarm = targetAlarm;
		// The error is only logged, and this AI still takes the claim.
		if (targetAlarm.AlarmBeingTargeted)
		{
			Debug.LogError("Init called on Trigger Alarm behaviour for an alarm that is already being targetted by another AI.", targetAlarm);
		}
		targetAlarm.AlarmBeingTargeted = true;
		m_threatTarget = threatTarget;
		m_returnToChase = returnToChase;
	}

	public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
	{
		get
		{
			return AIBehaviour.eBehaviourIndicator.Alarm;
		}
	}

	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Agro;
	}

	protected override VOManager.VO GetBehaviourStartedVO()
	{
		return VOManager.VO.RunForAlarm;
	}

	public override bool ShouldRotateToTargetNode()
	{
		// The AI turns to the node's rotation only once it is within 1 unit of the target.
		return IsAlmostAtStoppingDistance(targetPos, 1f);
	}

	public override void TopOfStack()
	{
		base.TopOfStack();
		// With no alarm nothing is set up, and ExecuteBehaviour then ends the behaviour because
		// the target is null.
		if (!(m_TargetAlarm != null))
		{
			return;
		}
		m_movementSpeed = AIManager.MovementSpeed.RunningSpeed;
		if (SetObjectivePositionCheckReturnValue())
		{
			// Kept in m_PIPCamera so LeavingTopOfStack can destroy it.
			m_PIPCamera = CameraShow.Create(AIObj.gameObject, AIObj.VisionSenseTarget.Colliders, new float[1], 999f, 2f, CameraShow.CameraPullType.OnlyIfSingleLocalPlayer, LocalisationID.PIPREASON_TRIGGER_ALARM, CameraShow.CameraShowPriority.AlarmTrigger);
			AIObj.currentNode = targetNode;
		}
		else
		{
			KillSelf();
		}
	}

	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return m_movementSpeed;
	}

	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		if (m_PIPCamera != null)
		{
			UnityEngine.Object.Destroy(m_PIPCamera);
			m_PIPCamera = null;
		}
		// No follow-up is pushed when something else takes over the top of the stack.
		Kill(false);
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		base.ExecuteBehaviour(updateTime);
		// The completion check stops the global activated flag from aborting the behaviour once
		// this AI's own press has finished.
		if (m_TargetAlarm == null || !m_TargetAlarm.enabled || !m_TargetAlarm.gameObject.activeInHierarchy || (Alarm.m_anyAlarmCurrentlyActivated && !m_alarmTriggerComplete))
		{
			Kill(true);
		}
		else if (!m_animationStarted && IsAtStoppingDistance(AIObj.transform.position, targetPos, 0.5f))
		{
			// Stops the AI and sets the interaction to 3, the value TriggerActionAnimation's
			// ButtonPress attribute also uses.
			m_movementSpeed = AIManager.MovementSpeed.Stationary;
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 3);
			m_animationStarted = true;
		}
		if (!m_alarmTriggerComplete)
		{
			return;
		}
		// For example, with dt 0.1 the timer passes 0.5 after 5 frames, and the following frame
		// ends the behaviour.
		if (m_KillTimer < m_KillTime)
		{
			m_KillTimer += updateTime.deltaTime;
		}
		else
		{
			Kill(true);
		}
	}

	public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		base.AnimationTrigger(behaviourAnimation);
		if (behaviourAnimation == BehaviourAnimationEnum.ButtonPressed)
		{
			m_TargetAlarm.AlarmActivated();
			// The report names the alarm object as the threat and this AI as the reporter.
			AIObj.AIThreatEventCache.CacheEventReport(new AIThreatEvent(new ObjectAIThreatId(m_TargetAlarm.gameObject), AIObj.gameObject, AIDirector.ThreatEvent.AlarmActivated, VOManager.VO.None, null, AIObj.m_aiDirector));
			AINormal aINormal = AIObj as AINormal;
			if (aINormal != null)
			{
				aINormal.MakeRadioReport();
			}
			m_alarmTriggerComplete = true;
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
		}
	}

	/// <summary>
	/// Always clears the interaction animation and ends the behaviour. The flag decides only
	/// whether a follow-up is queued.
	/// </summary>
	private void Kill(bool pushNextBehaviour)
	{
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);
		if (pushNextBehaviour)
		{
			if (m_returnToChase)
			{
				ReturnToChaseRequested decisionOfType = AIObj.DecisionManager.GetDecisionOfType<ReturnToChaseRequested>();
				if (decisionOfType != null)
				{
					Chase chase = ScriptableObject.CreateInstance<Chase>();
					// The chase is handed over only if it accepts the target. Otherwise the new
					// instance is destroyed.
					if (chase.SetTargetCheckReturnValue(m_threatTarget, false))
					{
						decisionOfType.SetBehaviour(chase);
					}
					else
					{
						UnityEngine.Object.Destroy(chase);
					}
				}
				else
				{
					Debug.LogError("TriggerAlarm unable to return to chase at end as AI doesn't have a ReturnToChaseRequested decision.", AIObj);
				}
			}
			else
			{
				LocalSearchRequested decisionOfType2 = AIObj.DecisionManager.GetDecisionOfType<LocalSearchRequested>();
				if (decisionOfType2 != null)
				{
					LocalSearch.Plan plan = null;
					// If the threat is a moving entity, the search starts from its current
					// position. Otherwise it is an unguided search of the AI's room.
					if (m_threatTarget != null && m_threatTarget.IsMovingEntity())
					{
						MovingEntity movingEntity = m_threatTarget.GetMovingEntity();
						plan = new LocalSearch.InitialPositionPlan(new LocalSearch.GoToPointData(movingEntity.transform.position), movingEntity);
					}
					else
					{
						plan = new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(AIObj));
					}
					LocalSearch localSearch = ScriptableObject.CreateInstance<LocalSearch>();
					if (localSearch.InitCheckReturnValue(plan, LocalSearch.DurationTime(LocalSearch.Duration.Normal)))
					{
						decisionOfType2.SetBehaviour(localSearch);
					}
					else
					{
						// A search that fails to initialise is destroyed rather than handed over.
						UnityEngine.Object.Destroy(localSearch);
					}
				}
				else
				{
					Debug.LogError("TriggerAlarm unable to push local search at end as AI doesn't have a LocalSearchRequested decision.", AIObj);
				}
			}
		}
		KillSelf();
	}

	public override void Destroying()
	{
		if (m_TargetAlarm != null)
		{
			// Releases the claim so another AI can target this alarm.
			m_TargetAlarm.AlarmBeingTargeted = false;
		}
		base.Destroying();
	}
}
