using System;
using UnityEngine;

// Handles a general search of a specific position. This starts either with a walk to the searched position, or starts with a pause
// facing the target position, then moves to the position.
//
// After that it just calls Kill.

public class Investigate : AIBehaviour {
    public Investigate() : base(AIBehaviour.Type.Investigate) {
	}

	public enum EndBehaviour // names of what function is run on bad investigations, 
	{
		Nothing,
		LocalSearch, // short search in an area around target - bad idea for gunshots
		BigSearch,	// gets map wide disposition plan for current Ai and executes that
	}

	public enum Reason // to allow chase actions never to go through investigation
	{
		Camera, // used for most investigations: killing, stunning bodies, sounds and just about anything
		Instructed,	// do an investigation outside the investigation overlord limits
		Violence, // combat weapons going off, including missed shots
		Sound, // sneak weapons going off + alcohol stun
		PostInterrogate, // investigation after having interrogated someone
		Backup, // the AI is going for backup, so is wandering towards the noise that caused responding to backup
		FromOutsideTheZone,
	}

	public enum SearchType
	{
		MoveToTarget, 			// go towards the target
		OrientToTarget,			// ends once the AI is facing the target
	}

	private enum State
	{
		Invalid,
		PauseLookAtSeenPosition,	// this happens whilst we are perched at the end of the SimpleNode, facing the search position, intending to stay there
		WalkingToTarget,
	}

	const float TimeBetweenSpecSounds = 1f;
    private static float LastTimeSpecSoundPlayed = 0;

    private float                   m_timePathFailingFor;                            // time that we've been either unable to find a path, or recently had a path fail
	private const float				kTimePathCanFailBeforeKill = 1.5f;             // time we can be unable to find a path for before we give up and consider the target too far away

	private SearchType				m_searchType;
	private EndBehaviour			m_failureEndBehaviour;

	public float					ThreatLevel			{ get { return m_threatLevel; } }
	public SearchType				searchType			{ get { return m_searchType; } }
	public EndBehaviour				endBehaviour		{ get { return m_failureEndBehaviour; } }
	public Investigate.Reason		reason				{ get; private set; }

	/// <summary>
	/// An investigation may replace the current behaviour only when behaviour changes are allowed
	/// and the guard is not chasing, raising the alarm, distracted, interrogating or in combat.
	/// Inspect and investigate behaviours can only be overridden when the new investigation saw a
	/// player.
	/// </summary>
	public static bool CurrentBehaviourCanBeReplacedWithSummonedInvestigate(AI ai, bool playerSpottedInNewInvestigate)
	{
		return ai.BehaviourStack.allowBehaviourChange && !ai.BehaviourStack.CurrentBehaviourIsType<Chase>() && !ai.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>() && !ai.BehaviourStack.CurrentBehaviourIsType<Distracted>()
			&& !ai.BehaviourStack.CurrentBehaviourIsType<Interrogate>() && !ai.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>() 
			&& ( playerSpottedInNewInvestigate || (!ai.BehaviourStack.CurrentBehaviourIsType<InspectFloor>() && !ai.BehaviourStack.CurrentBehaviourIsType<InspectMissingItem>() && !ai.BehaviourStack.CurrentBehaviourIsType<Investigate>() && !ai.BehaviourStack.CurrentBehaviourIsType<InvestigatePlayer>()));
	}

	public PlayerControl PlayerToSearchTowards
	{
		get { return m_playerToSearchTowards; }
	}

	public bool InitCheckReturnValue(Vector3 targetPosition, SearchType searchType, EndBehaviour failureEndBehaviour, float threatLevel, Reason reasonIn, Distraction distraction = null, PlayerControl playerToSearchTowards = null)
	{
		return InitCheckReturnValue(targetPosition, searchType, failureEndBehaviour, threatLevel, threatLevel, reasonIn, distraction, playerToSearchTowards);
	}

	/// <summary>
	/// Returns false, leaving state Invalid, when no path node exists for the target. A distraction
	/// overrides targetPosition with its target object's position, or with its own position when it
	/// has no target object. The starting state depends on the heard threat level, while
	/// m_threatLevel stores the original threat level.
	/// </summary>
	public bool InitCheckReturnValue(Vector3 targetPosition, SearchType searchType, EndBehaviour failureEndBehaviour, float heardThreatLevel, float originalThreatLevel, Reason reasonIn, Distraction distraction, PlayerControl playerToSearchTowards)
	{
		m_distraction = distraction;
		m_playerToSearchTowards = playerToSearchTowards;

		if (distraction)
		{
			m_originalTargetPosition = distraction.m_distractionTargetObject == null ? distraction.transform.position : distraction.m_distractionTargetObject.transform.position;
		}
		else
		{
			m_originalTargetPosition = targetPosition;
		}

		m_threatLevel = originalThreatLevel;
		reason = reasonIn;

		m_targetSimpleNode = new SimpleNode();

		if (m_targetSimpleNode.SetTargetPositionCheckReturnValue( m_originalTargetPosition))
		{
			PopulateTargetNodeList(m_targetSimpleNode, true);

			m_searchType			= searchType;
			m_failureEndBehaviour 	= failureEndBehaviour;
			// Only quiet sounds, with a heard threat below 1.0, start with the pause-and-look.
			// Every other investigation walks straight to the target.
			state					= (reason == Reason.Sound && heardThreatLevel < 1.0f) ? State.PauseLookAtSeenPosition : State.WalkingToTarget;

			return true;
		}
		else return false;
	}

    public override bool ShouldHeadLookAround()
	{
		return false;
	}

	public override RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
	{
		if (m_threatLevel >= 1.0f && AIObj.AnimatorComponent.GetInteger(AnimationID.ExplosionReaction) == 0) // if i'm in the middle of an explosion reaction i don't want to raise the gun as it messes with the m_ParamNME_AnimatingInteractionTime anim param
		{
			return RaiseGunType.RaiseGunLow;
		}

		return base.RaiseGun(ref targetMovingEntity, ref aimPos);
	}

	public override eBehaviourIndicator BehaviourIndicator
	{
		get { return eBehaviourIndicator.Suspicious; }
	}

	public override bool AllowedToCheckAlcoves()
	{
		return m_threatLevel >= CorpseThreatLevel && m_distraction == null;
	}

	public override void Start ()
	{
		base.Start();

		m_successful			= false;
		m_kill					= false;

		m_investigateOverlord	= InvestigateOverlord.Instance;
		
		m_investigateOverlord.RegisterInvestigate(this);

		// The suspicion sound is shared by all investigations through a static timestamp, so it
		// plays at most once per second however many guards start investigating together.
		if (Time.timeSinceLevelLoad - LastTimeSpecSoundPlayed >= TimeBetweenSpecSounds)
		{
			audio_Manager.Play("Spec_SuspicionRaised", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1f, 1f, null, 0);
			LastTimeSpecSoundPlayed = Time.timeSinceLevelLoad;
		}
	}

	public override StateOfMind GetStateOfMind() 	
	{ 
		return StateOfMind.Suspicious; 
	}

	public override AI.VisionConeType GetVisionConeType()
	{
		// && binds tighter than ||, so the threat threshold only applies to Sound. Backup and
		// Violence always get this cone.
		if (reason == Reason.Backup || reason == Reason.Violence || reason == Reason.Sound && m_threatLevel >= MaxSoundThreatLevel)
		{
			return AI.VisionConeType.Interested;
		}

		return base.GetVisionConeType();
	}
	protected override VOManager.VO GetBehaviourStartedVO()
	{
		return global::VOManager.VO.SearchStartSuspicious;
	}
	public override AIManager.MovementSpeed GetMovementSpeed() 
	{ 
		if (reason == Reason.Backup || reason == Reason.Violence || reason == Reason.Sound && m_threatLevel >= MaxSoundThreatLevel)
		{
			return AIManager.MovementSpeed.FastInvestigatingSpeed; 
		}

		return AIManager.MovementSpeed.InvestigatingSpeed; 
	}

	protected override float StoppingDistance()
	{
		if (m_distraction == null)
		{
			return 1.5f;
		}

		return base.StoppingDistance();
	}


	public override void TopOfStack()
	{
		m_aiDirector.SearchBehaviourStarted(AIObj);

		base.TopOfStack();

		if (m_distraction != null)
		{
			m_distraction.RegisterDistractedAI( AIObj );
		}

		if (state == State.PauseLookAtSeenPosition)
		{
			m_pathFindingDisabledKey = AIObj.DisablePathFinding("Investigate");
		}
	}


	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();

		// Here 0 means "pathfinding not disabled", unlike Interrogate's -1. The key is cleared
		// once it is re-enabled, so the pause branch and this method never release it twice.
		if (m_pathFindingDisabledKey != 0)
		{
			AIObj.EnablePathFinding(m_pathFindingDisabledKey);
			m_pathFindingDisabledKey = 0;
		}

		AIObj.AnimatedObjComponent.SetAnimationInt( AnimationID.GeneralInteraction, 0 );

		// The distraction is only unregistered when no Distracted behaviour was added. Once one is
		// added, that behaviour owns the registration.
		if (m_distraction != null && m_distractedBehaviourAdded == false)
		{
			m_distraction.UnRegisterDistractedAI( AIObj ); // leaving the top of the stack here means any distraction behaviour we added is now responsible
		}

		KillSelf();
	}

	public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		base.AnimationTrigger(behaviourAnimation);

		if (behaviourAnimation==BehaviourAnimationEnum.SeenSomethingReaction)
		{
			m_PauseAnimationCompleted = true;
		}
		else if (behaviourAnimation==BehaviourAnimationEnum.HeardSomethingReaction)
		{
			m_PauseAnimationCompleted = true;
		}
		else if (behaviourAnimation==BehaviourAnimationEnum.NoReaction)
		{
			m_PauseAnimationCompleted = true;
		}
	}

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if (state == State.Invalid)
		{
			Debug.LogError("Target not set for Investigate behaviour", AIObj);
			m_kill = true;
		}
		else if (state == State.PauseLookAtSeenPosition)
		{
			if (m_PauseAnimationCompleted==false)
			{
				// Waits m_PauseAnimationTime (0.1s) before choosing the pistol or rifle reaction
				// animation, and chooses it only once. A missing gun counts as one-handed. Any
				// other hold type sets no animation, which then relies on one of the reaction
				// triggers to complete the pause.
				if (m_PauseAnimationTimer > m_PauseAnimationTime)
				{
					if (m_PauseAnimationSet==false)
					{

						Gun currentInventoryGun=AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState);

						if (currentInventoryGun==null || currentInventoryGun.holdType==ItemKing.WeaponHoldType.SingleHand)
						{
							AIObj.AnimatedObjComponent.SetAnimationInt( AnimationID.GeneralInteraction, m_AnimationPistolValue );

						}
						else if (currentInventoryGun!=null && currentInventoryGun.holdType==ItemKing.WeaponHoldType.BothHands)
						{
							AIObj.AnimatedObjComponent.SetAnimationInt( AnimationID.GeneralInteraction, m_AnimationRifleValue ); 

						}


						m_PauseAnimationSet = true;
					}
				}
				else
				{
					m_PauseAnimationTimer += updateTime.deltaTime;
				}
			}
			else
			{

				if (m_pathFindingDisabledKey != 0)
				{
					AIObj.EnablePathFinding(m_pathFindingDisabledKey);
					m_pathFindingDisabledKey = 0;
				}

				AIObj.AnimatedObjComponent.SetAnimationInt( AnimationID.GeneralInteraction, 0 );

				state = State.WalkingToTarget;
			}
			
		}
		else if (state == State.WalkingToTarget)
		{
			// After 1.5s of continuous path errors, the guard gives up. Any error-free frame
			// resets the count.
			if (m_RichAIComponent.targetPathErrored || m_RichAIComponent.mostRecentPathAttemptErrored)
			{
				// if we're struggling to find a path then we'll kill eventually
				m_timePathFailingFor += updateTime.deltaTime;

				if (m_timePathFailingFor >= kTimePathCanFailBeforeKill)
				{
					m_kill = true;
				}
			}
			else
			{
				// we're not having any trouble - so we don't want to kill
				m_timePathFailingFor = 0;
			}

			if (reason != Reason.Backup)
			{
				if (IsAlmostAtStoppingDistance(targetPos))
				{
					m_kill					= true;
					m_killingAsAtDestination	= true;
				}
			}
			else
			{
				// A backup investigation ends within 5 units of the target, and only when a ray
				// cast from the target back toward the guard first hits the guard's own collider.
				// In other words, the guard must have line of sight to the spot.
				if (IsAlmostAtStoppingDistance(targetPos, 5.0f))
				{
					Ray ray = new Ray(targetPos, AIObj.transform.position - targetPos);
					RaycastHit hit;

					if (Physics.Raycast(ray, out hit))
					{
						if (hit.collider == AIObj.GetCollider(MovingEntity.ColliderType.Hit) || hit.collider == AIObj.GetCollider(MovingEntity.ColliderType.Collision))
						{
							m_kill					= true;
							m_killingAsAtDestination = true;
						}
					}
				}
			}

			if (m_searchType == SearchType.OrientToTarget)
			{
				// A 25-degree half-angle measured on the horizontal plane, so the facing cone is
				// 50 degrees wide. twoDforwards is not renormalised, so a pitched head makes the
				// dot product smaller and the check stricter.
				float desiredOrientationHalfAngle = Mathf.Deg2Rad * 25.0f;

				Head head = AIObj.GetHead();

				Vector3 eyePos		= head.GetEyePosition();
				Quaternion eyeRot	= head.GetEyeRotation();

				Vector3 forwards	= eyeRot * Vector3.forward;

				// see if the angle from here to the target is below our cone, if it is we're looking at the target
				Vector3 twoDEyePos		= new Vector3(eyePos.x, 0.0f, eyePos.z);
				Vector3 twoDforwards	= new Vector3(forwards.x, 0.0f, forwards.z);
				Vector3 twoDTarget		= new Vector3(m_originalTargetPosition.x, 0.0f, m_originalTargetPosition.z);

				if (Mathf.Acos(Vector3.Dot(twoDforwards, (twoDTarget - twoDEyePos).normalized)) <= desiredOrientationHalfAngle)
				{
					m_kill					= true;
					m_killingAsAtDestination	= true;
				}
			}

			if (!m_kill)
			{
				AIObj.SetHeadIK(m_originalTargetPosition, MovingEntity.HeadIKPriority.Behaviour);
			}
		}

        if (m_kill)
        {
			Kill();

        }

		base.ExecuteBehaviour(updateTime);
	}


    private void Kill()
    {
        // Follow-up behaviours are only pushed when the investigation was not marked successful.
        // When it arrived at a distraction, the Distracted behaviour takes priority over the
        // failure end behaviour.
        if (m_successful == false)
        {
			if (m_killingAsAtDestination && m_distraction != null)
			{
				Distracted revengeBehaviour = ScriptableObject.CreateInstance<Distracted>();

				if (revengeBehaviour.SetDistractionPositionCheckReturnValue( m_distraction.DistractionPosition, m_distraction))
				{
					revengeBehaviour.SetDistractionTime(m_distraction.m_distractionTime);
				}

				StackParent.AddToStackWithPreservation(this, revengeBehaviour);

				m_distractedBehaviourAdded = true;
			}
			else switch (m_failureEndBehaviour)
			{
				case EndBehaviour.Nothing:
					break;

				case EndBehaviour.LocalSearch:

					LocalSearch intenseSearch;

					intenseSearch = ScriptableObject.CreateInstance<LocalSearch>();

					// The local search is centred on the tracked player unless that player is
					// hidden in an alcove, in which case the investigated position is used
					// instead.
					if (intenseSearch.InitCheckReturnValue(new LocalSearch.InitialPositionPlan(new LocalSearch.GoToPointData( m_playerToSearchTowards != null && ShadowVolume.TrackableInAnyAlcove(m_playerToSearchTowards) == false ? m_playerToSearchTowards.transform.position : targetPos), AIObj, int.MaxValue), LocalSearch.DurationTime(LocalSearch.Duration.Normal)))
					{
						StackParent.AddToStackWithPreservation(this, intenseSearch);
					}
					else UnityEngine.Object.Destroy(intenseSearch);

					break;

				case EndBehaviour.BigSearch:
					
					AIBehaviour behaviour = StackParent.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearchReturnBehaviour(DispositionOptions.Disposition.SearchMap, LocalSearch.Duration.Long,m_playerToSearchTowards);
					
					if (behaviour != null)
					{
						StackParent.AddToStackWithPreservation(this, behaviour);
					}

					break;
			}
        }

        KillSelf();
    }

	public override void Destroying()
	{
		m_aiDirector.SearchBehaviourEnded(AIObj);

		// The "search ended" voice line plays only for unsuccessful investigations with no
		// follow-up search, since a follow-up behaviour would speak for itself.
		if (m_successful == false && m_failureEndBehaviour == EndBehaviour.Nothing && AIObj.AIVO != null)
		{
			AIObj.AIVO.RequestPlayVO(VOManager.VO.SearchEndSuspicious, 0, true);
		}

		m_investigateOverlord.UnregisterInvestigate(this);
	}

	public override bool CanBeAddedToStack()
	{
		// Rejected, and treated as successful so that no follow-up runs, when another
		// investigation in the stack has an equal or higher threat level, or when the distraction
		// cannot take more guards.
		if (StackParent.InvestigateInStackWithGreaterEqualThreatLevelAndNot(m_threatLevel, this) || (m_distraction != null && m_distraction.CanDistractMoreAI() == false))
		{
			m_successful = true;
			return false;
		}

		return base.CanBeAddedToStack();
	}

    public void SetAggresiveInvestigate()
    {
		reason = Reason.Backup;
	}

	private Vector3					m_originalTargetPosition;

	private Distraction				m_distraction;

	private PlayerControl			m_playerToSearchTowards;
	
	public const float				DistractionThreatLevel		= 0.4f;
	public const float				MinSoundThreatLevel			= 0.5f;
	/// <summary>
	/// A threat level at or above this allows alcove checks, but only when there is no distraction.
	/// </summary>
	public const float				CorpseThreatLevel			= 0.999f; // minimum to check behind walls
	public const float				MaxSoundThreatLevel			= 1.0f;
	public const float				PlayerThreatLevel			= 1.5f;

	private State 					state;
	
	private bool					m_successful;
	private bool					m_killingAsAtDestination;
	private bool					m_kill;

	private float					m_threatLevel;

	private int						m_pathFindingDisabledKey;

	private SimpleNode				m_targetSimpleNode;

	private bool					m_distractedBehaviourAdded;

	private InvestigateOverlord	 	m_investigateOverlord;

	private bool					m_PauseAnimationCompleted=false;
	private float					m_PauseAnimationTimer=0f;
	private float					m_PauseAnimationTime=0.1f;
	private bool					m_PauseAnimationSet=false;

	private int 					m_AnimationPistolValue=36;
	private int 					m_AnimationRifleValue=37;
}
