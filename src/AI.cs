/*
 * Runs the per-frame logic of a networked AI character and routes damage, stuns and network
 * messages into its behaviour stack. Each frame, speed and the vision cone are blended first, then
 * shadow-volume checks, throttled sensing/decision/behaviour updates, the gun-aim rotation clamp,
 * wait and idle handling, network-client interpolation, counters and animation parameters run in a
 * fixed order. A per-instance round-robin number taken from a static counter in Awake staggers the
 * throttled work so that different AIs run it on different frames. Health changes split into death
 * (seated death animation or ragdoll, colliders off, inventory dropped), a stun coroutine that
 * pushes a placeholder behaviour and blocks behaviour changes, or a notification to the current
 * combat behaviour. RPCs carry combat animation overrides, takedown ownership and body-bag
 * creation, and the body bag uses one scene view ID shared by every peer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using Pathfinding.RVO;
using UnityEngine;

/// <summary>
/// Unity adds a NetView and an AIObserved to the GameObject whenever this component is added, so
/// Awake can look up AIObserved and the RPC methods can rely on a NetView.
/// </summary>
[RequireComponent(typeof(NetView))]
[RequireComponent(typeof(AIObserved))]
public abstract class AI : MovingEntity
{
	/// <summary>
	/// Called from OnEnable, so an existing UpdateTime is re-initialised rather than replaced each
	/// time the AI is re-enabled.
	/// </summary>
	protected void InitGreetingsTime()
	{
		if (this.m_greetingsUpdateTime == null)
		{
			this.m_greetingsUpdateTime = new UpdateTime();
		}
		this.m_greetingsUpdateTime.Init();
	}

	/// <summary>
	/// A fixed rate of 10 means greeting checks pass on one frame in ten for each AI.
	/// </summary>
	private int GetGreetingsRoundRobinRate()
	{
		return 10;
	}

	/// <summary>
	/// updateTime is written only when the method returns true, so on false the caller's reference
	/// is left as it was.
	/// </summary>
	public bool ShouldGreet(ref UpdateTime updateTime)
	{
		int greetingsRoundRobinRate = this.GetGreetingsRoundRobinRate();
		// The AI's slot is its round-robin number modulo the rate. For example, number 23 with
		// rate 10 gives slot 3, so this passes on frames 3, 13, 23 and so on.
		if (Time.frameCount % greetingsRoundRobinRate == this.AIRoundRobinNumber % greetingsRoundRobinRate)
		{
			this.m_greetingsUpdateTime.Update();
			updateTime = this.m_greetingsUpdateTime;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Forces the next rate computation to return 1. Any frame count modulo 1 equals any number
	/// modulo 1, so the behaviour then runs on the very next frame, whatever the AI's slot.
	/// </summary>
	public void SetBehaviourStackNeedsUpdate()
	{
		this.m_behaviourStackNeedsUpdate = true;
	}

	protected void InitBehaviourTime()
	{
		if (this.m_behaviourUpdateTime == null)
		{
			this.m_behaviourUpdateTime = new UpdateTime();
		}
		this.m_behaviourUpdateTime.Init();
	}

	/// <summary>
	/// Reading the rate consumes the forced-update flag. Otherwise the rate is 15 frames while the
	/// current behaviour reports Calm and 6 frames for any other state of mind. The state comes
	/// from the current behaviour, not from the stateOfMind property.
	/// </summary>
	private int GetBehaviourRoundRobinRate()
	{
		if (this.m_behaviourStackNeedsUpdate)
		{
			this.m_behaviourStackNeedsUpdate = false;
			return 1;
		}
		bool flag = this.BehaviourStack.CurrentBehaviour().GetStateOfMind() != AIBehaviour.StateOfMind.Calm;
		return (!flag) ? 15 : 6;
	}

	/// <summary>
	/// Can be called more than once in a frame, from UpdateBehaviour and from TakeVisionData. The
	/// flag is true only on the first call in a frame, so the rate is recomputed once and the
	/// UpdateTime is advanced once. Later calls in the same frame get the same answer and the same
	/// UpdateTime without counting time twice.
	/// </summary>
	public bool ShouldDoBehaviour(ref UpdateTime updateTime)
	{
		int frameCount = Time.frameCount;
		bool flag = frameCount != this.m_behaviourLastTimeUpdateFrame;
		this.m_behaviourLastTimeUpdateFrame = frameCount;
		if (flag)
		{
			this.m_behaviourRoundRobinRate = this.GetBehaviourRoundRobinRate();
		}
		// For example, with rate 6 and round-robin number 14 the slot is 2, so the behaviour runs
		// on frames 2, 8, 14 and so on. A forced rate of 1 matches on every frame.
		if (Time.frameCount % this.m_behaviourRoundRobinRate == this.AIRoundRobinNumber % this.m_behaviourRoundRobinRate)
		{
			if (flag)
			{
				this.m_behaviourUpdateTime.Update();
			}
			updateTime = this.m_behaviourUpdateTime;
			return true;
		}
		return false;
	}

	private int GetShadowVolumeChecksRoundRobinRate()
	{
		return 10;
	}

	/// <summary>
	/// Vision data is taken only on frames on which the behaviour update also runs, and null is
	/// returned on every other frame.
	/// </summary>
	protected override UpdateTime TakeVisionData()
	{
		UpdateTime result = null;
		return (!this.ShouldDoBehaviour(ref result)) ? null : result;
	}

	/// <summary>
	/// Get the associated body bag.
	/// </summary>
	/// <value>The body bag.</value>
	public BodyBag BodyBag
	{
		get
		{
			return this.m_bodyBag;
		}
	}

	public AIInventory inventory
	{
		get
		{
			return this.m_Inventory;
		}
		set
		{
			this.m_Inventory = value;
		}
	}

	public AnimatedObject BipedAnimComponent
	{
		get
		{
			return this.m_BipedAnimComponent;
		}
		set
		{
			this.m_BipedAnimComponent = value;
		}
	}

	/// <summary>
	/// Gets the type of the class.
	/// </summary>
	/// <value>The type of the class.</value>
	public ClassType ClassType
	{
		get
		{
			return this.m_ClassType;
		}
	}

	/// <summary>
	/// Assigned in Awake. If it is missing, an error is logged, and network-client code that reads
	/// it will then fail.
	/// </summary>
	public AIObserved AIObserved { get; private set; }

	/// <summary>
	/// Is this the network client
	/// </summary>
	/// <value>True if this instance is a network client.</value>
	public bool IsNetWorkClient
	{
		get
		{
			return this.NetView != null && !this.NetView.isMine;
		}
	}

	/// <summary>
	/// This dude no longer has a life
	/// </summary>
	public void RequestDisable()
	{
		this.m_disableRequested = true;
	}

	/// <summary>
	/// Cancels the disable request.
	/// </summary>
	public void CancelRequestDisable()
	{
		this.m_disableRequested = false;
	}

	/// <summary>
	/// Disable request status
	/// </summary>
	/// <returns><c>true</c>, if a disable was requested, <c>false</c> otherwise.</returns>
	public bool DisableRequested()
	{
		return this.m_disableRequested;
	}

	public int TakeDownOwnerID
	{
		get
		{
			return this.m_TakedownOwnerID;
		}
		set
		{
			this.m_TakedownOwnerID = value;
		}
	}

	/// <summary>
	/// Gets or sets the Decision Manager.
	/// </summary>
	/// <value>The Decision Manager.</value>
	public DecisionManagerBase DecisionManager
	{
		get
		{
			return this.m_DecisionManager;
		}
		set
		{
			this.m_DecisionManager = value;
		}
	}

	/// <summary>
	/// Gets or sets the behaviour stack.
	/// </summary>
	/// <value>The behaviour stack.</value>
	public BehaviourStack BehaviourStack
	{
		get
		{
			return this.m_behaviour_Stack;
		}
		set
		{
			this.m_behaviour_Stack = value;
		}
	}

	/// <summary>
	/// Gets or sets the ai traits.
	/// </summary>
	/// <value>The ai traits.</value>
	public AITraits AITraits
	{
		get
		{
			return this.m_aiTraits;
		}
		set
		{
			this.m_aiTraits = value;
		}
	}

	/// <summary>
	/// Gets or sets the ai threat event cache.
	/// </summary>
	/// <value>The ai threat event cache.</value>
	public AIThreatEventCache AIThreatEventCache
	{
		get
		{
			return this.m_aiThreatEventCache;
		}
		set
		{
			this.m_aiThreatEventCache = value;
		}
	}

	/// <summary>
	/// Gets or sets the last reacted item type.
	/// </summary>
	/// <value>The last reacted item type.</value>
	public ItemKing.Item LastReactedItemType
	{
		get
		{
			return this.m_lastReactedItemType;
		}
		set
		{
			this.m_lastReactedItemType = value;
		}
	}

	/// <summary>
	/// Gets the AIVO.
	/// </summary>
	/// <value>The AIVO.</value>
	public AIVO AIVO
	{
		get
		{
			return this.m_aiVO;
		}
	}

	/// <summary>
	/// The zone that set us off to the search the area.
	/// </summary>
	/// <value>The zone the this AI is searching for specifically</value>
	public AlertZone m_ZoneOverlord { get; set; }

	/// <summary>
	/// Gets or sets the ai director that this AI is associated with.
	/// </summary>
	/// <value>The ai director.</value>
	public AIDirector m_aiDirector { get; set; }

	/// <summary>
	/// Gets the time since the ai was in chase mode.
	/// </summary>
	/// <value>The time since last in chase.</value>
	public float TimeSinceLastInChase
	{
		get
		{
			return this.m_timeSinceLastInChase;
		}
	}

	/// <summary>
	/// Gets the time since last in combat.
	/// </summary>
	/// <value>The time since last in combat.</value>
	public float TimeSinceLastInCombat
	{
		get
		{
			return this.m_timeSinceLastInCombat;
		}
	}

	public bool HasBeenInChaseBeahaviourAtleastOnce
	{
		get
		{
			return this.m_hasBeenInChaseBehaviourAtleastOnce;
		}
	}

	/// <summary>
	/// Gets a personalityID, comprised of a random number from 0 - 3.
	/// </summary>
	/// <value>The personality ID.</value>
	public int personality { get; private set; }

	/// <summary>
	/// Gives each class type a block of four ids, offset by personality and made one-based. For
	/// example, StartingType 2 with personality 3 gives 2*4+3+1 = 12. With no ClassType the result
	/// is personality + 1.
	/// </summary>
	public int VOAudioType
	{
		get
		{
			if (this.ClassType != null)
			{
				return (int)this.ClassType.StartingType * 4 + this.personality + 1;
			}
			return this.personality + 1;
		}
	}

	protected abstract void SetClassVO();

	protected abstract void UpdateTannoyVO();

	/// <summary>
	/// Subclasses fill m_classVORange through SetClassVO during Start_Setup. Reading it before then
	/// logs an error but still returns whatever the field holds.
	/// </summary>
	public int ClassVO
	{
		get
		{
			if (!this.m_classVORangeSet)
			{
				Debug.LogError("Asking for ClassVO when it hasn't been set yet.");
			}
			return this.m_classVORange;
		}
	}

	public float LastTimeNuralised
	{
		get
		{
			return this.m_lastTimeNeuralisedTimeStep;
		}
	}

	/// <summary>
	/// The setter records a real-time timestamp only when the value becomes true, so clearing the
	/// flag leaves the last neuralised time in place.
	/// </summary>
	public bool Neuralised
	{
		get
		{
			return this.m_neuralised;
		}
		private set
		{
			this.m_neuralised = value;
			if (this.m_neuralised)
			{
				this.m_lastTimeNeuralisedTimeStep = Time.realtimeSinceStartup;
			}
		}
	}

	/// <summary>
	/// Only the move from Calm to a non-calm state stamps the time. Moving between two non-calm
	/// states keeps the first stamp, so TimeSinceCalm covers the whole spell away from Calm.
	/// </summary>
	public AIBehaviour.StateOfMind stateOfMind
	{
		get
		{
			return this.m_stateOfMind;
		}
		set
		{
			if (this.m_stateOfMind == AIBehaviour.StateOfMind.Calm && value != AIBehaviour.StateOfMind.Calm)
			{
				this.m_timeLastLeftCalm = Time.timeSinceLevelLoad;
			}
			this.m_stateOfMind = value;
		}
	}

	/// <summary>
	/// Zero while calm. For example, leaving Calm at 30 s and reading at 42 s gives 12 s.
	/// </summary>
	public float TimeSinceCalm
	{
		get
		{
			return (this.m_stateOfMind != AIBehaviour.StateOfMind.Calm) ? (Time.timeSinceLevelLoad - this.m_timeLastLeftCalm) : 0f;
		}
	}

	public int lastGrenadeEvadedGameObjectInstanceID { get; set; }

	public bool PlayedPlayerSpottedSoundSinceLastCalm { get; set; }

	public KeyValuePair<MovingEntity, float> LastShooterSeenTime { get; set; }

	/// <summary>
	/// Dangerous: Do not call Movement functions unless you know what you're doing.
	/// </summary>
	/// <param name="pos">position</param>
	public override void SetPosition(Vector3 pos)
	{
		base.transform.position = pos;
	}

	/// <summary>
	/// Sets the rotation.
	/// </summary>
	/// <param name="rot">Rot.</param>
	public override void SetRotation(Quaternion rot)
	{
		base.transform.rotation = rot;
	}

	/// <summary>
	/// The getter returns the smoothed current cap, while the setter only sets the behaviour's
	/// target, which UpdateSpeeds then approaches. A read straight after a write can therefore
	/// return a different value.
	/// </summary>
	public float EntityMaxSpeed
	{
		get
		{
			return this.m_currentMaxSpeed;
		}
		set
		{
			this.m_behaviourMaxSpeed = value;
		}
	}

	public float WaitTimer
	{
		get
		{
			return this.m_WaitTimer;
		}
	}

	/// <summary>
	/// Gets or sets the time to wait before moving again
	/// </summary>
	/// <value>Waiting time.</value>
	public float WaitTime
	{
		get
		{
			return this.m_WaitTime;
		}
		set
		{
			this.m_WaitTime = value;
		}
	}

	/// <summary>
	/// Trigger starts the waiting procedure
	/// </summary>
	/// <value><c>true</c> if wait trigger; otherwise, <c>false</c>.</value>
	public bool WaitTrigger
	{
		get
		{
			return this.m_WaitTriggered;
		}
		set
		{
			if (this.m_WaitTriggered != value)
			{
				this.m_WaitTriggered = value;
				if (this.m_WaitTriggered)
				{
					this.m_WaitTimer = 0f;
					this.m_IdleAnimationSet = false;
				}
				else
				{
					this.RichAIComponent.SetRepathNeeded(false);
				}
			}
		}
	}

	/// <summary>
	/// The next node on the current path.
	/// </summary>
	/// <value>The current node.</value>
	public INode currentNode
	{
		get
		{
			return this.current_Node;
		}
		set
		{
			this.current_Node = value;
		}
	}

	/// <summary>
	/// Rotate the AI towards the targetNode property
	/// </summary>
	/// <value><c>true</c> if rotate towards target nodeID; otherwise, <c>false</c>.</value>
	private bool RotateTowardsTargetNode
	{
		get
		{
			return !this.IsNetWorkClient && this.currentNode != null && (this.WaitTrigger || this.BehaviourStack.CurrentBehaviour().ShouldRotateToTargetNode());
		}
	}

	public float XDir
	{
		get
		{
			return this.xDir;
		}
		set
		{
			this.xDir = value;
		}
	}

	public float ZDir
	{
		get
		{
			return this.zDir;
		}
		set
		{
			this.zDir = value;
		}
	}

	public float HeadRotationAngleDegrees
	{
		get
		{
			return this.m_headRotationAngleDegrees;
		}
		set
		{
			this.m_headRotationAngleDegrees = value;
		}
	}

	public bool m_TurnAnimationControl { get; set; }

	/// <summary>
	/// Read by SlowWhenNotFacingTarget and used in UpdateCheckVolumes to keep shadow checks running
	/// every frame while an alcove is being checked.
	/// </summary>
	public bool CheckingAlcove
	{
		get
		{
			return this.m_shadowVolumeChecks.CheckingAlcove;
		}
	}

	public GameObject shootTarget
	{
		get
		{
			return this.m_shootTarget;
		}
		set
		{
			this.m_shootTarget = value;
		}
	}

	/// <summary>
	/// Gets the held gun.
	/// </summary>
	/// <value>The held gun.</value>
	public Gun heldGun
	{
		get
		{
			return this.held_Gun;
		}
	}

	public bool IsHoldingGun
	{
		get
		{
			return this.held_Gun != null;
		}
	}

	public AICombat m_aiCombat { get; set; }

	/// <summary>
	/// Whether the ai is involved in combat.
	/// </summary>
	/// <value><c>true</c> if in combat; otherwise, <c>false</c>.</value>
	public bool InCombat
	{
		// Asks the shared AI director with a zero argument, so the answer reflects the director's
		// bookkeeping rather than this AI's current behaviour.
		get
		{
			return this.m_aiDirector.InvolvedInCombat(this, 0f);
		}
	}

	/// <summary>
	/// Taken from a static counter that goes up once per Awake across all AI instances. It is used
	/// only modulo a rate, so its absolute size does not matter.
	/// </summary>
	public int AIRoundRobinNumber { get; private set; }

	/// <summary>
	/// The component lookups come first because later steps and every update depend on them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.m_Inventory = base.GetComponent<AIInventory>();
		this.m_behaviour_Stack = base.GetComponent<BehaviourStack>();
		this.m_aiTraits = base.GetComponent<AITraits>();
		this.m_aiThreatEventCache = base.GetComponent<AIThreatEventCache>();
		this.m_aiVO = base.GetComponent<AIVO>();
		this.m_ClassType = base.GetComponent<ClassType>();
		this.m_aiCombat = base.GetComponent<AICombat>();
		this.AIObserved = base.GetComponent<AIObserved>();
		if (this.AIObserved == null)
		{
			Debug.LogErrorFormat(this, "Missing AIObserved component on {0}", new object[]
			{
				base.gameObject.name
			});
		}
		// The post-increment gives each new AI the next free number.
		this.AIRoundRobinNumber = AI.m_aiRoundRobinCount++;
		this.m_spawnerResponsibilityCreators = new List<AICharacterResponsibilityCreator>();
		this.m_proxyItemResponsibilityCreators = new List<AIItemResponsibilityCreator>();
		// The base rotation speed is captured before any multiplier is pushed, so the multipliers
		// always scale from this value.
		this.m_originalRVOControllerRotationSpeed = this.RVOControllerComponent.RotationSpeed;
		this.m_aiDirector = (AIDirector)GameLogic.AIDirector;
		this.TargetVec = base.transform.position;
		this.m_lastNetwork = new AI.LastNetworkState(this);
		this.m_random = this.CreateRand();
		// A random sign on the sweep rate means different AIs start sweeping their heads in
		// opposite directions.
		if (this.m_random.boolean)
		{
			this.m_headRotationRate *= -1f;
		}
		// The personality feeds VOAudioType and is drawn from this AI's own BasicRand.
		this.personality = this.m_random.Range(0, kMaxPersonalityTypes);
		// Must come before the cover raycast bender is set up, because the bender's colliders are
		// pointed at the hit collider that AssignColliders selects.
		this.AssignColliders();
		// The bender is placed 0.9 units above the AI's origin and parented to it so that it moves
		// with the AI. It stays inactive until SetCoverColliderState turns it on.
		this.m_coverRaycastBender = UnityEngine.Object.Instantiate<GameObject>(this.m_AIManager.CoverRaycastBenderPrefab);
		this.m_coverRaycastBender.transform.position = new Vector3(base.transform.position.x, base.transform.position.y + 0.9f, base.transform.position.z);
		this.m_coverRaycastBender.transform.parent = base.transform;
		this.m_coverRaycastBender.gameObject.layer = MultiFloor.stopChangeLayerRecursion;
		foreach (CoverBendRaycastCollider coverBendRaycastCollider in this.m_coverRaycastBender.GetComponentsInChildren<CoverBendRaycastCollider>())
		{
			coverBendRaycastCollider.m_targetCollider = this.GetCollider(MovingEntity.ColliderType.Hit);
		}
		this.m_coverRaycastBender.SetActive(false);
		this.m_shadowVolumeChecks.Init(this);
		// The collision collider is told to ignore every collider the manager lists for AI.
		// SetIgnoreCollider skips this for AIs that are already dead.
		foreach (Collider collider in this.m_AIManager.m_collidersAIShouldIgnore)
		{
			this.SetIgnoreCollider(collider);
		}
	}

	/// <summary>
	/// Decision manager lookup and frustum loading happen here rather than in Awake, after the base
	/// class has discovered its own components.
	/// </summary>
	protected override void Start_DiscoverComponents()
	{
		base.Start_DiscoverComponents();
		this.m_DecisionManager = base.GetComponent<DecisionManagerBase>();
		if (this.m_LevelData)
		{
			// The six frustums are stored in the same order as the VisionConeType values Normal to
			// Outer. UpdateVisionFrustum casts the enum straight to an index, so the order must
			// match.
			this.m_visionConeFrustums[0] = new VisionConeFrustum(this.m_LevelData, "AIVisionCone/");
			this.m_visionConeFrustums[1] = new VisionConeFrustum(this.m_LevelData, "AIInterestedVisionCone/");
			this.m_visionConeFrustums[2] = new VisionConeFrustum(this.m_LevelData, "AIAttackVisionCone/");
			this.m_visionConeFrustums[3] = new VisionConeFrustum(this.m_LevelData, "AIPreoccupiedVisionCone/");
			this.m_visionConeFrustums[4] = new VisionConeFrustum(this.m_LevelData, "AITalkingVisionCone/");
			this.m_visionConeFrustums[5] = new VisionConeFrustum(this.m_LevelData, "AIOuterVisionCone/");
		}
		else
		{
			// Without LevelData the frustum entries stay null, and the vision code that reads them
			// will not have valid cones.
			Debug.LogWarning("Failed to locate LevelData object");
		}
		// The director listens to this AI's health changes, and OnDestroy removes the same
		// listener.
		this.m_HealthComponent.AddHealthChangeListener(this.m_aiDirector);
		base.transform.tag = "AI";
	}

	/// <summary>
	/// The lerp state starts at the Normal cone with progress 0, so the first UpdateVisionFrustum
	/// has a valid start and target.
	/// </summary>
	protected override void Start_Setup()
	{
		base.SetUpCharacterModel(this.InitialModel, MovingEntity.ModelChangeReason.CharacterAssign, false);
		this.m_visionConeLerpFrom = this.m_visionConeFrustums[0];
		this.m_visionConePreviousTarget = this.m_visionConeLerpFrom;
		this.m_visionConeLerpVal = 0f;
		this.SetVisionFrustum(VisionSensor.FrustumType.Main, this.m_visionConePreviousTarget);
		base.Start_Setup();
		this.CreateSensors();
		// AINormal instances get a red vision cone and every other subclass a yellow-green one.
		this.SetVisionConeColour(((this is AINormal) ? new Color(1f, 0f, 0f) : new Color(0.81960785f, 1f, 0f)));
		this.Ragdoll(false);
		// Class type5 AIs take their invincibility and stun immunity from a static AIManager flag.
		if (this.m_ClassType != null && this.m_ClassType.StartingType == global::ClassType.type.type5)
		{
			this.m_HealthComponent.Indestructable = AIManager.m_class5HealthComponentInvincible;
			this.m_HealthComponent.UnStunnable = AIManager.m_class5HealthComponentInvincible;
		}
		this.SetClassVO();
		this.AddInfoProjector();
		// SetClassVO, the info projector, the no-projector helper and the body bag all run after
		// base setup, so the model and renderers already exist.
		this.multiFloorNoProjector = MultiFloorNoProjector.Create(this, this.m_allRenderersIncludingInactive, base.transform, null);
		this.AddBodyBag();
	}

	/// <summary>
	/// Expects exactly two colliders, one trigger and one solid. The trigger becomes the hit
	/// collider and the solid one the collision collider, and only the collision collider is
	/// registered here. In any other case both stay unassigned and an error is logged.
	/// </summary>
	private void AssignColliders()
	{
		Collider[] components = base.GetComponents<Collider>();
		if (components.Length == 2)
		{
			if (components[0].isTrigger != components[1].isTrigger)
			{
				if (components[0].isTrigger)
				{
					this.m_CollisionCollider = components[1];
					this.m_HitCollider = components[0];
				}
				else
				{
					this.m_CollisionCollider = components[0];
					this.m_HitCollider = components[1];
				}
				this.AddColliderToRegistry(this.m_CollisionCollider, true);
			}
			else
			{
				Debug.LogError("We expect one collision and one hit collider on an AI", this);
			}
		}
		else
		{
			Debug.LogError("We expect 2 colliders on an AI", this);
		}
	}

	/// <summary>
	/// Multiplies every pushed multiplier together, and an empty list gives 1. For example, 0.5 and
	/// 2 give 1, while any pushed 0 holds rotation at 0 until it is popped.
	/// </summary>
	private float GetCurrentRVOControllerRotationSpeedMultiplier()
	{
		float num = 1f;
		int i = 0;
		int count = this.m_RVOControllerRotationSpeedMultiplier.Count;
		while (i < count)
		{
			num *= this.m_RVOControllerRotationSpeedMultiplier[i].m_multiplier;
			i++;
		}
		return num;
	}

	/// <summary>
	/// The returned id is the only handle for popping. Ids come from a static counter, so they are
	/// unique across all AIs.
	/// </summary>
	public int PushRVOControllerRotationSpeedMultiplier(float multiplier)
	{
		AI.SpeedMultiplierData item = new AI.SpeedMultiplierData(multiplier);
		this.m_RVOControllerRotationSpeedMultiplier.Add(item);
		this.RVOControllerComponent.RotationSpeed = this.m_originalRVOControllerRotationSpeed * this.GetCurrentRVOControllerRotationSpeedMultiplier();
		return item.m_id;
	}

	/// <summary>
	/// Removes the entry with that id and recomputes the product. An unknown id only logs an error
	/// and leaves the rotation speed unchanged.
	/// </summary>
	public void PopRVOControllerRotationSpeedMultiplier(int id)
	{
		int num = this.m_RVOControllerRotationSpeedMultiplier.FindIndex((AI.SpeedMultiplierData d) => d.m_id == id);
		if (num != -1)
		{
			this.m_RVOControllerRotationSpeedMultiplier.RemoveAt(num);
			this.RVOControllerComponent.RotationSpeed = this.m_originalRVOControllerRotationSpeed * this.GetCurrentRVOControllerRotationSpeedMultiplier();
		}
		else
		{
			Debug.LogError("Unknown id " + id.ToString());
		}
	}

	/// <summary>
	/// Blends the main vision frustum toward the cone chosen by the current behaviour.
	/// </summary>
	private void UpdateVisionFrustum()
	{
		AI.VisionConeType visionConeType = this.BehaviourStack.CurrentBehaviour().GetVisionConeType();
		VisionConeFrustum visionConeFrustum = this.m_visionConeFrustums[(int)visionConeType];
		// When the target changes, the blend restarts from the frustum currently applied rather
		// than the old target. Switching in the middle of a blend therefore continues from where
		// the cone is instead of jumping.
		if (visionConeFrustum != this.m_visionConePreviousTarget)
		{
			this.m_visionConeLerpFrom = this.m_visionConeFrustum;
			this.m_visionConeLerpVal = 0f;
			this.m_visionConePreviousTarget = visionConeFrustum;
		}
		// Progress rises by 2 per second, so a full blend takes half a second. For example, at 0.1
		// s per frame it takes 5 frames.
		this.m_visionConeLerpVal = Mathf.Clamp01(this.m_visionConeLerpVal + Time.deltaTime * 2f);
		VisionConeFrustum visionConeFrustum2;
		// m_visionConeScratch is passed to Lerp as working storage for the blended result.
		VisionConeFrustum.Lerp(out visionConeFrustum2, this.m_visionConeLerpFrom, visionConeFrustum, this.m_visionConeLerpVal, this.m_visionConeScratch);
		this.SetVisionFrustum(VisionSensor.FrustumType.Main, visionConeFrustum2);
	}

	/// <summary>
	/// While the combat component says it is aiming at a target, a zero rotation multiplier is
	/// pushed so that the RVO controller cannot turn the AI. The multiplier is popped when aiming
	/// stops.
	/// </summary>
	private void UpdateAimGun()
	{
		if (this.m_aiCombat != null && this.m_aiCombat.ApplyAimGunRequest() == AICombat.AimGunType.AimAtTarget)
		{
			// m_setRotationClamp is -1 when no clamp is held, which keeps at most one clamp pushed
			// at a time.
			if (this.m_setRotationClamp == -1)
			{
				this.m_setRotationClamp = this.PushRVOControllerRotationSpeedMultiplier(0f);
			}
		}
		else if (this.m_setRotationClamp != -1)
		{
			this.PopRVOControllerRotationSpeedMultiplier(this.m_setRotationClamp);
			this.m_setRotationClamp = -1;
		}
	}

	/// <summary>
	/// Only network clients interpolate from observed data, and only while the AI is alive. When a
	/// forced position is active it overrides speed, position and rotation interpolation.
	/// </summary>
	private void NetworkClientUpdate()
	{
		if (!this.IsNetWorkClient)
		{
			return;
		}
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkAIPos))
		{
			DebugHelpers.PrimitiveDrawerLine(base.transform.position, this.m_lastNetwork.position, new Color?(Color.magenta), 0f);
			DebugHelpers.PrimitiveDrawerCrosshair(this.m_lastNetwork.position, 1f, new Color?(Color.magenta), 0f);
		}
		Health healthComponent = this.GetHealthComponent();
		if (healthComponent != null && healthComponent.Alive())
		{
			if (!this.m_NetworkForcePositionRotation.Active)
			{
				this.UpdateNetworkedSpeed();
				this.UpdateNetworkedPosition();
				this.UpdateNetworkedRotation();
			}
			else
			{
				this.UpdateForcedNetworkedPositionRotation();
			}
			this.UpdateNetworkBehaviourIcons();
		}
	}

	/// <summary>
	/// Each counter is held at 0 while the matching behaviour is current and otherwise grows by
	/// frame time. Both start at 11 from their field initialisers, so a new AI reads as having been
	/// out of chase and combat for a while.
	/// </summary>
	private void UpdateCounters()
	{
		if (this.m_behaviour_Stack.CurrentBehaviourIsType<Chase>())
		{
			this.m_timeSinceLastInChase = 0f;
			this.m_hasBeenInChaseBehaviourAtleastOnce = true;
		}
		else
		{
			this.m_timeSinceLastInChase += Time.deltaTime;
		}
		if (this.m_behaviour_Stack.CurrentBehaviourIsType<CombatBehaviour>())
		{
			this.m_timeSinceLastInCombat = 0f;
		}
		else
		{
			this.m_timeSinceLastInCombat += Time.deltaTime;
		}
		// The spotted-sound flag is cleared once the AI is calm again, so a player can be
		// announced again after the next alert.
		if (this.PlayedPlayerSpottedSoundSinceLastCalm && this.stateOfMind == AIBehaviour.StateOfMind.Calm)
		{
			this.PlayedPlayerSpottedSoundSinceLastCalm = false;
		}
	}

	/// <summary>
	/// Speeds and the vision cone are updated before the main update, so behaviours and sensing
	/// read this frame's values.
	/// </summary>
	protected override void MovingEntityEarlyUpdate()
	{
		this.UpdateSpeeds();
		this.UpdateVisionFrustum();
	}

	/// <summary>
	/// The order matters. Volume checks feed the behaviour update, the behaviour update sets the
	/// aim request and target that UpdateAimGun and WaitingMovement read, and the network update
	/// sets XDir and ZDir before ControlAnimation passes them to the animator.
	/// </summary>
	protected override void MovingEntityUpdate()
	{
		this.UpdateCheckVolumes();
		this.UpdateBehaviour();
		this.UpdateAimGun();
		this.WaitingMovement(Time.deltaTime);
		this.NetworkClientUpdate();
		this.UpdateCounters();
		this.ControlAnimation();
		this.HeadIKControl(false);
		this.CheckSortResponsibilities();
		this.UpdateTannoyVO();
	}

	private void UpdateCheckVolumes()
	{
		int shadowVolumeChecksRoundRobinRate = this.GetShadowVolumeChecksRoundRobinRate();
		// Runs every frame while the AI is in a large shadow volume or checking an alcove.
		// Otherwise it runs one frame in ten, staggered by the round-robin number.
		if (this.m_shadowVolumeChecks.InLargeShadowVolume || this.m_shadowVolumeChecks.CheckingAlcove || Time.frameCount % shadowVolumeChecksRoundRobinRate == this.AIRoundRobinNumber % shadowVolumeChecksRoundRobinRate)
		{
			this.m_shadowVolumeChecks.UpdateCheckVolumes();
		}
	}

	/// <summary>
	/// Sensing, the decision manager and the behaviour stack run only on this AI's throttled frames
	/// and share one UpdateTime. The continuous stack update runs every frame.
	/// </summary>
	private void UpdateBehaviour()
	{
		UpdateTime updateTime = null;
		if (this.ShouldDoBehaviour(ref updateTime))
		{
			this.SensedObjectLogic();
			this.m_DecisionManager.DecisionManagerUpdate(updateTime);
			this.m_behaviour_Stack.BehaviourStackUpdate(updateTime);
		}
		this.m_behaviour_Stack.ContinuousBehaviourStackUpdate();
	}

	/// <summary>
	/// A lower target is reached gradually at the behaviour's slowdown rate, while a higher target
	/// is applied at once. For example, current 4, target 1, rate 2 per second and 0.5 s frames
	/// give 3, then 2, then 1. The result is written to both movement components.
	/// </summary>
	private void UpdateSpeeds()
	{
		if (this.m_behaviourMaxSpeed < this.m_currentMaxSpeed)
		{
			this.m_currentMaxSpeed = Mathf.Max(this.m_currentMaxSpeed - this.BehaviourStack.CurrentBehaviour().GetMaxSpeedSlowdownRate() * Time.deltaTime, this.m_behaviourMaxSpeed);
		}
		else if (this.m_behaviourMaxSpeed > this.m_currentMaxSpeed)
		{
			this.m_currentMaxSpeed = this.m_behaviourMaxSpeed;
		}
		if (this.RVOControllerComponent != null)
		{
			this.RVOControllerComponent.maxSpeed = this.m_currentMaxSpeed;
		}
		if (this.RichAIComponent != null)
		{
			this.RichAIComponent.maxSpeed = this.m_currentMaxSpeed;
		}
	}

	/// <summary>
	/// The state of mind is copied through the setter so that the calm timing also works on
	/// clients. The icon sprite and colour are refreshed only when the networked indicator differs
	/// from the last one applied.
	/// </summary>
	private void UpdateNetworkBehaviourIcons()
	{
		this.stateOfMind = this.AIObserved.stateOfMind;
		if (this.mentalStateIcon != null && this.m_lastNetwork.behaviourIndicator != this.AIObserved.BehaviourIndicator)
		{
			Enum attributedEnum = AIBehaviour.BehaviourIndicatorCache.Get((byte)this.AIObserved.BehaviourIndicator);
			Sprite behaviourIconSprite = EnumHelpers.GetAttribute<AIBehaviour.BehaviourIndicatorAttribute>(ref attributedEnum).BehaviourIconSprite;
			this.mentalStateIcon.SetIcon(behaviourIconSprite);
			this.mentalStateIcon.SetColour(EnumHelpers.GetAttribute<AIBehaviour.BehaviourIndicatorAttribute>(ref attributedEnum).BehaviourIconColour);
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkMentalState))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkMentalState, "UpdateNetworkBehaviourIcons : {0} : CHANGE : {1} <---> {2}", new object[]
				{
					base.gameObject.name,
					this.m_lastNetwork.behaviourIndicator.ToString(),
					this.AIObserved.BehaviourIndicator.ToString()
				});
			}
			this.m_lastNetwork.behaviourIndicator = this.AIObserved.BehaviourIndicator;
		}
	}

	/// <summary>
	/// Gets the current speed
	/// </summary>
	/// <value>The speed.</value>
	public float Speed
	{
		get
		{
			return (!NetManager.isMasterClient || this.PathFindingComponentsShouldBeEnabled()) ? this.m_Speed : 0f;
		}
	}

	/// <summary>
	/// Sets the speed
	/// </summary>
	/// <param name="value">speed.</param>
	public void SetSpeed(float value)
	{
		this.m_Speed = value;
	}

	/// <summary>
	/// Normalised against the player's maximum speed and clamped to 0..1. For example, speed 3 with
	/// a player max of 6 gives 0.5, and a non-positive max gives 0.
	/// </summary>
	public override float GetMovementSpeed01()
	{
		return (MovingEntity.m_PlayerMaxSpeed <= 0f) ? 0f : Mathf.Clamp01(this.Speed / MovingEntity.m_PlayerMaxSpeed);
	}

	private void UpdateNetworkedSpeed()
	{
		this.SetSpeed(this.AIObserved.Speed);
	}

	/// <summary>
	/// Turns from the last applied rotation toward the observed one at no more than 800 degrees per
	/// second, then stores the result as the next baseline.
	/// </summary>
	private void UpdateNetworkedRotation()
	{
		base.transform.rotation = Quaternion.RotateTowards(this.m_lastNetwork.rotation, this.AIObserved.Rotation, 800f * Time.deltaTime);
		this.m_lastNetwork.rotation = base.transform.rotation;
	}

	/// <summary>
	/// Clients handle three cases. They snap when the owner flagged a teleport or the gap exceeds
	/// the teleport distance, freeze while turn animation has control, and otherwise extrapolate.
	/// </summary>
	private void UpdateNetworkedPosition()
	{
		if (this.AIObserved.GetTeleportedByCode(false) || (this.AIObserved.TeleportEnabled && Vector3.Distance(base.transform.position, this.AIObserved.Position) > this.AIObserved.TeleportIfDistanceGreaterThan))
		{
			base.transform.position = this.AIObserved.Position;
			this.m_RigidBody.position = this.AIObserved.Position;
			this.m_RigidBody.velocity = Vector3.zero;
			this.SetSpeed(0f);
			this.m_RigidBody.angularVelocity = Vector3.zero;
			this.ZDir = 0f;
			this.XDir = 0f;
		}
		else if (this.m_TurnAnimationControl)
		{
			this.m_RigidBody.velocity = Vector3.zero;
			this.SetSpeed(0f);
			this.m_RigidBody.angularVelocity = Vector3.zero;
			this.ZDir = 0f;
			this.XDir = 0f;
		}
		else
		{
			// The age of the last packet minus its ping estimates how far the owner has moved
			// since sending it.
			float num = (float)(NetManager.NetworkTime - this.AIObserved.LastNetworkDataReceivedTime);
			float num2 = num - this.AIObserved.LastNetworkDataRxPingTime;
			// The predicted position moves along the horizontal observed direction. For example,
			// speed 2, age 0.3 s and ping 0.1 s predict 0.4 m ahead of the observed position.
			Vector3 vector = this.AIObserved.Position + new Vector3(this.AIObserved.Direction.x, 0f, this.AIObserved.Direction.z) * this.AIObserved.Speed * num2;
			// The step is capped at observed speed times frame time, so corrections look like
			// walking instead of teleporting. For example, speed 2 at 0.02 s per frame moves at
			// most 0.04 m.
			base.transform.position = Vector3.MoveTowards(this.m_lastNetwork.position, vector, this.AIObserved.Speed * Time.deltaTime);
			Vector3 vector2 = base.transform.position - this.m_lastNetwork.position;
			// Unity's Normalize yields zero for a near-zero vector, so a frame without movement
			// drives the blend values toward zero.
			vector2.Normalize();
			// The movement direction is projected onto the body's forward and right axes and
			// blended at 5 per second into ZDir and XDir, which ControlAnimation sends to the
			// animator.
			float num3 = Vector3.Dot(vector2, base.transform.forward) * this.AIObserved.Speed;
			float num4 = Vector3.Dot(vector2, base.transform.right) * this.AIObserved.Speed;
			this.ZDir = Mathf.Lerp(this.ZDir, num3, 5f * Time.deltaTime);
			this.XDir = Mathf.Lerp(this.XDir, num4, 5f * Time.deltaTime);
		}
		// The next frame's MoveTowards and direction are measured from where this frame placed the
		// AI.
		this.m_lastNetwork.position = base.transform.position;
	}

	/// <summary>
	/// Pins the transform to the forced pose and makes it the interpolation baseline, so normal
	/// interpolation resumes from there when forcing ends.
	/// </summary>
	private void UpdateForcedNetworkedPositionRotation()
	{
		base.transform.position = this.m_NetworkForcePositionRotation.Position;
		base.transform.rotation = this.m_NetworkForcePositionRotation.Rotation;
		this.m_lastNetwork.position = base.transform.position;
		this.m_lastNetwork.rotation = base.transform.rotation;
	}

	/// <summary>
	/// Once a frame update all info for the human. Integrate physics,
	/// rotate transforms, ect
	/// </summary>
	public override void DUOLateUpdate()
	{
		base.DUOLateUpdate();
		if (this.RotateTowardsTargetNode)
		{
			Quaternion targetRotation = this.currentNode.GetTargetRotation();
			this.SetRotation(Quaternion.RotateTowards(base.transform.rotation, targetRotation, AI.m_rotateToNodeSpeed * Time.deltaTime));
		}
		Gun gun = this.Inventory.GetGun(this.Inventory.m_WeaponSelectState, false);
		// While a held gun is aiming, the lower spine keeps its own pitch but takes the body's
		// horizontal facing.
		if (this.GetHealthComponent().Alive() && gun != null && gun.aiming)
		{
			Vector3 vector = new Vector3(base.transform.forward.x, this.m_LowerSpine.forward.y, base.transform.forward.z);
			this.m_LowerSpine.rotation = Quaternion.LookRotation(vector, Vector3.up);
		}
		// A requested disable is applied at the end of the late update and then cleared, so the AI
		// finishes its frame before its GameObject is deactivated.
		if (this.m_disableRequested)
		{
			base.gameObject.SetActive(false);
			this.CancelRequestDisable();
		}
	}

	protected override void UpdateSensorUpdateData()
	{
		base.UpdateSensorUpdateData();
		// The hearing sensor follows the head's position and rotation rather than the body's.
		if (this.m_hearingSensor != null)
		{
			Head head = this.GetHead();
			this.m_hearingSensor.updateData.Set(head.GetHeadPosition(), head.GetHeadRotation());
		}
	}

	/// <summary>
	/// The outer cone goes into the Outer frustum slot, and one hearing sensor is added with a
	/// single "Trigger" threshold of 0.04.
	/// </summary>
	private void CreateSensors()
	{
		this.SetVisionFrustum(VisionSensor.FrustumType.Outer, this.m_visionConeFrustums[5]);
		this.m_hearingSensor = new HearingSensor(4, 0.02f, base.gameObject);
		SensorManager senses = this.Senses;
		HearingSensor hearingSensor = this.m_hearingSensor;
		float timeSinceEventUntilDetectedProbability = 1f;
		SensorThreshold[] array = new SensorThreshold[1];
		int num = 0;
		string name = "Trigger";
		float maxThreshold = 0.04f;
		array[num] = new SensorThreshold(name, maxThreshold);
		SensorData.TimeUntilSensedDelegate timeUntilSensedDelegate;
		// The delegate is created once and cached in a static field, so every AI shares it.
		// HearingTimeUntilSensed returns zero for both times, so heard events register at once.
		if ((timeUntilSensedDelegate = AI.m_hearingTimeUntilSensedDelegate) == null)
		{
			timeUntilSensedDelegate = (AI.m_hearingTimeUntilSensedDelegate = new SensorData.TimeUntilSensedDelegate(AI.HearingTimeUntilSensed));
		}
		senses.AddSensor(hearingSensor, timeSinceEventUntilDetectedProbability, array, timeUntilSensedDelegate);
	}

	public void SeenBullet(MovingEntity shooter, bool mainVisionFrustum)
	{
		// Records the shooter and the level time at which the bullet was seen.
		this.LastShooterSeenTime = new KeyValuePair<MovingEntity, float>(shooter, Time.timeSinceLevelLoad);
	}

	public bool HasGlobalKnowledge()
	{
		// Only AINormal instances share what they know through the global last-known-position
		// store.
		return this is AINormal;
	}

	public LastKnownPosition GetLastKnownPosition(GameObject go, bool forceLocalKnowledgeOnly)
	{
		// Forcing local knowledge passes false for global access, even for an AI that normally has
		// it.
		return this.m_lastKnownPositionManager.GetLastKnownPosition(base.gameObject, go, (!forceLocalKnowledgeOnly) ? this.HasGlobalKnowledge() : false);
	}

	public void TransferLocalKnowledge(UnityEngine.Object target)
	{
		this.m_lastKnownPositionManager.TransferLocalKnowledge(base.gameObject, target);
	}

	public void MakeLocalKnowledgeGlobal()
	{
		// AIs without global knowledge keep their sightings local, so this call does nothing for
		// them.
		if (this.HasGlobalKnowledge())
		{
			this.m_lastKnownPositionManager.MakeLocalKnowledgeGlobal(base.gameObject);
		}
	}

	/// <summary>
	/// The smallest time since any player with a GameObject was sensed. With no such player it is
	/// float.MaxValue.
	/// </summary>
	public float TimeSinceSensedAPlayer
	{
		get
		{
			float num = float.MaxValue;
			using (IEnumerator<UserManager.Player> enumerator = this.m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
			{
				while (enumerator.MoveNext())
				{
					UserManager.Player player = enumerator.Current;
					if (player != null && player.PlayerGO != null)
					{
						float num2 = this.TimeSinceSensed(player.MovingEntity.VisionSenseTarget, Time.timeSinceLevelLoad);
						if (num2 < num)
						{
							num = num2;
						}
					}
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Only dead AIs other than this one count, and only sightings made after the death. For
	/// example, a body dead for 5 s and sensed 2 s ago gives 2. If it was last sensed 8 s ago,
	/// while still alive, it is ignored.
	/// </summary>
	public float TimeSinceSensedABody
	{
		get
		{
			float num = float.MaxValue;
			int i = 0;
			int num2 = AIManager.all_AI.Length;
			while (i < num2)
			{
				AI ai = AIManager.all_AI[i];
				if (ai != this && ai.GetHealthComponent().Dead())
				{
					float timeBeenDeadFor = ai.GetHealthComponent().TimeBeenDeadFor;
					float num3 = this.TimeSinceSensed(ai.VisionSenseTarget, Time.timeSinceLevelLoad);
					if (num3 < timeBeenDeadFor && num3 < num)
					{
						num = num3;
					}
				}
				i++;
			}
			return num;
		}
	}

	/// <summary>
	/// Gets or sets the time a body was last reported.
	/// </summary>
	/// <value>The time body last reported.</value>
	public float TimeBodyLastReported
	{
		get
		{
			return this.m_timeBodyLastReported;
		}
		// The setter also marks that a body has been reported, which changes
		// TimeSinceReportedABody from its default.
		set
		{
			this.m_anyBodyReported = true;
			this.m_timeBodyLastReported = value;
		}
	}

	/// <summary>
	/// How long since reporting a body
	/// </summary>
	/// <value>The time body reported.</value>
	public float TimeSinceReportedABody
	{
		get
		{
			// Returns 11 until a report has been made, the same starting value as the chase and
			// combat counters.
			return (!this.m_anyBodyReported) ? 11f : (Time.timeSinceLevelLoad - this.TimeBodyLastReported);
		}
	}

	public void LastKnownPositionCollections(LastKnownPositionManager.CollectionDelegate d)
	{
		this.m_lastKnownPositionManager.LastKnownPositionCollections(base.gameObject, this.HasGlobalKnowledge(), d);
	}

	/// <summary>
	/// Entries that are null or have no vision target are skipped. Each seen object is reported to
	/// the last-known-position store with its current position and layer, then checked for global
	/// threat events.
	/// </summary>
	private void SensedObjectLogic()
	{
		SensedObject[] array;
		int sensedObjects = this.Senses.GetSensedObjects(out array);
		for (int i = 0; i < sensedObjects; i++)
		{
			SensedObject sensedObject = array[i];
			if (sensedObject != null && sensedObject.visionSenseTarget != null)
			{
				this.m_lastKnownPositionManager.ReportSighting(base.gameObject, sensedObject.GetGameObject(), sensedObject.GetCurrentPosition(), sensedObject.GetGameObject().layer);
				GlobalThreatEventsHelper.CheckSeenGlobalThreatEvent(sensedObject, this.m_aiDirector, this, base.gameObject);
			}
		}
	}

	/// <summary>
	/// Players score 1, other AIs 0.75 and everything else 0.5. A player in shadow who is outside
	/// every frustum and trackable in an alcove scores 0.
	/// </summary>
	protected override float ShouldTrackWithEyes(VisionSenseTarget target, VisionSenseTarget.VisibleState targetVisibleState, VisionSensor.FrustumType frustumType)
	{
		if (target.IsPlayer())
		{
			if (frustumType == VisionSensor.FrustumType.None && targetVisibleState == VisionSenseTarget.VisibleState.InShadow && ShadowVolume.TrackableInAnyAlcove(target.GetPlayer()))
			{
				return 0f;
			}
			return 1f;
		}
		else
		{
			if (target.IsAI())
			{
				return 0.75f;
			}
			return 0.5f;
		}
	}

	protected override bool CanSeeInTheDark()
	{
		return false;
	}

	/// <summary>
	/// A sneaking player, or one interacting who was sneaking before, gives 0.6. Otherwise it is 1
	/// plus 4.5 times movement speed, from 1 standing to 5.5 at full speed, so half speed gives
	/// 3.25. Non-players return -1.
	/// </summary>
	protected override float CircleVisionDistance(VisionSenseTarget target)
	{
		if (target.IsPlayer())
		{
			PlayerControl player = target.GetPlayer();
			if (player.SneakingEnabled || ((player.AbilityInteraction > 0 || player.GeneralInteraction > 0) && player.PreviousSneakValue))
			{
				return 0.6f;
			}
			return 1f + player.GetMovementSpeed01() * 4.5f;
		}
		return -1f;
	}

	/// <summary>
	/// Outer-cone sightings become noticed after the outer cone's max time but are never fully
	/// sensed.
	/// </summary>
	protected override void TimeUntilSensedEyes(SensedObject sensedObject, out float timeUntilNoticed, out float timeUntilSensed)
	{
		VisionSensorMetadata visionSensorMetadata = sensedObject.GetMetadata() as VisionSensorMetadata;
		VisionSensor.FrustumType frustumType = visionSensorMetadata.frustumType;
		if (frustumType == VisionSensor.FrustumType.Outer)
		{
			float maxTimeToSee = this.m_visionConeFrustums[5].m_maxTimeToSee;
			timeUntilNoticed = maxTimeToSee;
			timeUntilSensed = float.MaxValue;
		}
		else if (sensedObject.visionSenseTarget != null && sensedObject.visionSenseTarget.IsPlayer())
		{
			bool flag = false;
			if (this.m_behaviour_Stack != null)
			{
				AIBehaviour aibehaviour = this.m_behaviour_Stack.CurrentBehaviour();
				if (aibehaviour != null)
				{
					flag = aibehaviour.InstantVisionSense();
				}
			}
			// A behaviour that asks for instant vision makes players both noticed and sensed at
			// once.
			if (flag)
			{
				timeUntilNoticed = 0f;
				timeUntilSensed = 0f;
			}
			else if (frustumType == VisionSensor.FrustumType.None)
			{
				timeUntilNoticed = 0f;
				timeUntilSensed = float.MaxValue;
			}
			else
			{
				Vector3 rhs = this.ThreadSafePosition();
				float maxDistance = this.m_visionConeFrustum.m_maxDistance;
				float instantSeeDistance = this.m_visionConeFrustum.m_instantSeeDistance;
				float maxTimeToSee2 = this.m_visionConeFrustum.m_maxTimeToSee;
				timeUntilNoticed = 0f;
				// Time to sense grows with distance beyond the instant-see distance. For example,
				// max distance 20, instant 5, max time 2 and distance 15 give (10/20)*2 = 1 s, and
				// anything within 5 gives 0.
				timeUntilSensed = Mathf.Clamp01(((sensedObject.GetCachedPosition() - rhs).magnitude - instantSeeDistance) / maxDistance) * maxTimeToSee2;
			}
		}
		else
		{
			// Targets that are not players are noticed and sensed at once.
			timeUntilNoticed = 0f;
			timeUntilSensed = 0f;
		}
	}

	/// <summary>
	/// Cached per frame because Speed and CanBeMovedByRichAI can ask many times in one frame. Only
	/// the master client, with pathfinding enabled and no special stop animation, gets true.
	/// </summary>
	private bool PathFindingComponentsShouldBeEnabled()
	{
		int frameCount = Time.frameCount;
		if (frameCount != this.m_pathFindingComponentsShouldBeEnabledUpdateFrame)
		{
			this.m_pathFindingComponentsShouldBeEnabledCachedValue = (NetManager.isMasterClient && this.PathFindingEnabled() && !this.SpecialStopAnimation());
			this.m_pathFindingComponentsShouldBeEnabledUpdateFrame = frameCount;
		}
		return this.m_pathFindingComponentsShouldBeEnabledCachedValue;
	}

	/// <summary>
	/// True while turn animation has control or a takedown reaction animation is playing.
	/// </summary>
	public bool SpecialStopAnimation()
	{
		return this.m_TurnAnimationControl || this.m_AnimatedObjComponent.CurrentInt(AnimationID.TakeDownReaction) > 0;
	}

	/// <summary>
	/// Controls all of the animation and gesturing that the ai performs.
	/// </summary>
	public virtual void ControlAnimation()
	{
		float num = this.Speed * this.m_AnimationSpeedScaler;
		num = Mathf.Clamp(num, 0f, 4f);
		this.m_AnimatedObjComponent.SetAnimationFloat(AnimationID.Speed, num, false);
		this.m_AnimatedObjComponent.SetAnimationFloat(AnimationID.VelX, this.XDir, false);
		this.m_AnimatedObjComponent.SetAnimationFloat(AnimationID.VelZ, this.ZDir, false);
	}

	/// <summary>
	/// Hands control back from a turn animation by clearing the turning indicator, root motion and
	/// the turn flag together.
	/// </summary>
	private void TurnBlend()
	{
		this.m_AnimatedObjComponent.SetAnimationInt(AnimationID.TurningIndicator, 0, false);
		this.AnimatorComponent.applyRootMotion = false;
		this.m_TurnAnimationControl = false;
	}

	protected override void OnAnimatorIK(int layerIndex)
	{
		base.OnAnimatorIK(layerIndex);
	}

	/// <summary>
	/// With head IK on, the look angle sweeps at the rate's speed until it reaches 35 degrees
	/// either side. It then reverses, steps back inside the limit and pauses for the pause time.
	/// For example, at 20 degrees per second it reaches the limit after 1.75 s and then pauses 2 s.
	/// </summary>
	private void HeadIKControl(bool doHeadIK)
	{
		if (doHeadIK)
		{
			if (this.m_HeadIkPauseTimer < this.m_HeadIkPauseTimeAmount)
			{
				this.m_HeadIkPauseTimer += Time.deltaTime;
			}
			else
			{
				this.m_headRotationAngleDegrees += this.m_headRotationRate * Time.deltaTime;
				if (Mathf.Abs(this.m_headRotationAngleDegrees) >= AI.m_headRotationAngleDegreesMax)
				{
					this.m_headRotationRate *= -1f;
					this.m_headRotationAngleDegrees += this.m_headRotationRate * this.m_headRotationSpeed * Time.deltaTime;
					this.m_HeadIkPauseTimer = 0f;
				}
			}
			Quaternion rotation = Quaternion.Euler(0f, this.m_headRotationAngleDegrees, 0f);
			// The look target is a point 10 units ahead of the eyes, turned by the sweep angle.
			Vector3 headIKPosition = this.GetHead().GetEyePosition() + rotation * (base.transform.forward * 10f);
			this.SetHeadIK(headIKPosition, MovingEntity.HeadIKPriority.Default);
		}
		else
		{
			// With head IK off, the weight fades at 1.5 per second to 0 and the pause timer keeps
			// running.
			this.m_headIKWeight -= 1.5f * Time.deltaTime;
			this.m_headIKWeight = Mathf.Clamp(this.m_headIKWeight, 0f, 1f);
			this.m_HeadIkPauseTimer += Time.deltaTime;
		}
	}

	public bool CanDoReactionAnim
	{
		get
		{
			// At least 10 s must pass between reaction animations. The timestamp starts at minus
			// float.MaxValue, so the first one is always allowed.
			return Time.timeSinceLevelLoad - this.m_lastReactionAnimTime > AI.kMinTimeBetweenAnimations;
		}
	}

	public void ReactionAnimStarted()
	{
		this.m_lastReactionAnimTime = Time.timeSinceLevelLoad;
	}

	public override void HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
	{
		base.HealthChanged(health, oldHealth, newHealth, stunTime, doneBy, damageType, itemType, damagePoint);
		// While a forced pose is active, the current pose is written into the force data of this
		// AI and of both melee partners, so they all hold the position where the damage landed.
		if (this.m_NetworkForcePositionRotation.Active)
		{
			this.m_NetworkForcePositionRotation.SetTransformData(base.transform.position, base.transform.rotation, false);
			if (this.CurrentEnemyBeingMeleeAttacked != null)
			{
				this.CurrentEnemyBeingMeleeAttacked.m_NetworkForcePositionRotation.SetTransformData(base.transform.position, base.transform.rotation, false);
			}
			if (this.CurrentEnemyMeleeAttackingUs != null)
			{
				this.CurrentEnemyMeleeAttackingUs.m_NetworkForcePositionRotation.SetTransformData(base.transform.position, base.transform.rotation, false);
			}
		}
		// Any drop in health or any stun is passed to the decision manager. Player-caused damage
		// to an AI that is not an AINPC is also reported as a stat.
		if (newHealth < oldHealth || stunTime > 0f)
		{
			this.m_DecisionManager.TakenDamage(doneBy, stunTime > 0f);
			AINPC ainpc = this as AINPC;
			if (doneBy != null && doneBy.IsPlayer && !ainpc)
			{
				StatEventSystem.ReportStat(StatsEvent.EnemyDamaged, doneBy.Player.PlayerControl, null);
			}
		}
		if (health.Dead())
		{
			AINPC ainpc2 = this as AINPC;
			if (doneBy != null && doneBy.IsPlayer && !ainpc2)
			{
				StatEventSystem.ReportStat(StatsEvent.EnemyKilled, doneBy.Player.PlayerControl, new EnemyKilledStatEventMetaData(this.m_ClassType.StartingType, doneBy, this.BehaviourStack.CurrentBehaviour().behaviourName));
			}
			// Kills by takedown do not play the kill sound. It plays only when a local player
			// kills in another way.
			bool flag = damageType == DamageDealer.DamageType.LoudTakedown || damageType == DamageDealer.DamageType.QuietTakedown || damageType == DamageDealer.DamageType.LoudTakedownSeated || damageType == DamageDealer.DamageType.QuietTakedownSeated;
			if (!flag && doneBy != null && doneBy.IsPlayer && doneBy.Player.IsLocal)
			{
				this.m_AudioManager.Play("Spec_AIKilled", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1f, 1f, null, 0);
			}
			// The stack is cleared and blocked for Dead only when the current block allows it, so
			// an existing block is respected.
			if (this.BehaviourStack.AllowBehaviourChange(global::BehaviourStack.BehaviourStackChangeBlockReason.Dead))
			{
				this.BehaviourStack.Clear();
				this.BehaviourStack.BlockBehaviourChange(global::BehaviourStack.BehaviourStackChangeBlockReason.Dead);
			}
			this.DisablePathFinding("Death");
			this.RichAIComponent.enabled = false;
			this.RVOControllerComponent.enabled = false;
			AnimatorStateInfo currentAnimatorStateInfo = this.m_Animator.GetCurrentAnimatorStateInfo(0);
			// An AI killed while in one of the seated animation states dies in the seat through
			// animation, unless the damage was explosive or from a door. Seated takedowns keep
			// their own death type. Every other death uses the ragdoll.
			if ((currentAnimatorStateInfo.IsID(AnimationStateID.SitDownLeftWait) || currentAnimatorStateInfo.IsID(AnimationStateID.SitDownRightWait) || currentAnimatorStateInfo.IsID(AnimationStateID.SatDownStunTaserHit) || currentAnimatorStateInfo.IsID(AnimationStateID.SittingIdles) || currentAnimatorStateInfo.IsID(AnimationStateID.StrangleSeatTakedown) || currentAnimatorStateInfo.IsID(AnimationStateID.SlamSeatTakedown) || currentAnimatorStateInfo.IsID(AnimationStateID.SatDownStunTaserLoop)) && damageType != DamageDealer.DamageType.Explosive && damageType != DamageDealer.DamageType.Door)
			{
				if (damageType != DamageDealer.DamageType.QuietTakedownSeated && damageType != DamageDealer.DamageType.LoudTakedownSeated)
				{
					this.m_AnimatedObjComponent.SetAnimationInt(AnimationID.SeatDeathType, 1, false);
				}
				this.m_AnimateDeath = true;
			}
			else
			{
				this.Ragdoll(true);
			}
			// Every collider on the corpse is disabled, which is also why SetIgnoreCollider skips
			// dead AIs.
			foreach (Collider collider in base.GetComponents<Collider>())
			{
				collider.enabled = false;
			}
			if (this.m_Inventory != null)
			{
				this.m_Inventory.DropInventory(false);
			}
			// Sticky distractions and throwing knives attached to the body are moved to the
			// persistent null transform, so they are no longer children of the corpse.
			foreach (Transform transform in base.transform)
			{
				Item component = transform.gameObject.GetComponent<Item>();
				if (component != null && (component.m_itemType == ItemKing.Item.StickyDistractionGrenade || component.m_itemType == ItemKing.Item.StickyDistraction || component.m_itemType == ItemKing.Item.ThrowingKnife))
				{
					transform.parent = PersistentScripts.nullTransform;
				}
			}
			if (this.m_visionSenseTarget != null)
			{
				this.m_visionSenseTarget.DiscoverColliders(true);
			}
			// Camera shows owned by this AI are destroyed 2 s after death.
			base.StartCoroutine(this.WaitToDestroyCameraShows());
			// After a takedown, the player's hit collider stops colliding with the corpse's
			// colliders.
			if (doneBy != null && doneBy.IsPlayer && flag)
			{
				PlayerControl player = doneBy.Player.PlayerControl;
				foreach (Collider col in this.colliders)
				{
					Helpers.IgnoreCollision(player.GetCollider(MovingEntity.ColliderType.Hit), col, true);
				}
			}
			this.ApplyDeathForce(doneBy);
			if (this.mentalStateIcon != null)
			{
				this.mentalStateIcon.SetIsActive(false, false);
			}
		}
		else if (stunTime > 0f && !this.m_HealthComponent.UnStunnable)
		{
			bool hasBeenNeuralised = false;
			// Only neural damage from a player counts as neuralising.
			if (doneBy != null && doneBy.IsPlayer && damageType == DamageDealer.DamageType.Neural)
			{
				hasBeenNeuralised = true;
			}
			AINPC ainpc3 = this as AINPC;
			if (doneBy != null && doneBy.IsPlayer && !ainpc3)
			{
				StatEventSystem.ReportStat(StatsEvent.EnemyStunned, doneBy.Player.PlayerControl, null);
			}
			// A stunned-body threat event is cached unless the AI was neuralised, in combat or
			// triggering an alarm.
			if (!hasBeenNeuralised && !this.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>() && !this.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>())
			{
				this.AIThreatEventCache.CacheEventReport(new AIThreatEvent(new StunnedAIThreatId(this), base.gameObject, AIDirector.ThreatEvent.FoundStunnedBody, VOManager.VO.None, null, this.m_aiDirector));
			}
			// The stun animation type is 1 by default, 2 for electric damage and 3 for neural
			// damage.
			int num = 1;
			if (doneBy != null && damageType == DamageDealer.DamageType.Electric)
			{
				num = 2;
			}
			else if (doneBy != null && damageType == DamageDealer.DamageType.Neural)
			{
				num = 3;
			}
			// Only stuns by a player on an AI that is not an AINPC pass a player to report once
			// the stun ends.
			PlayerControl reportDetectedPlayer = null;
			if (ainpc3 == null && doneBy != null && doneBy.IsPlayer)
			{
				reportDetectedPlayer = doneBy.Player.PlayerControl;
			}
			base.StartCoroutine(this.StunnedCoroutine(stunTime, num, hasBeenNeuralised, reportDetectedPlayer));
			this.inventory.DropAllCollectables();
		}
		else
		{
			CombatBehaviour combatBehaviour = this.BehaviourStack.CurrentBehaviour() as CombatBehaviour;
			if (combatBehaviour)
			{
				combatBehaviour.HasTakenDamage(doneBy);
			}
		}
	}

	public bool m_IdleAnimationSet { get; set; }

	/// <summary>
	/// Resets the idle animation values.
	/// </summary>
	public void ResetIdleAnimationValues()
	{
		// Clears the idle animation and draws a new cooldown between the static minimum and
		// maximum, 3 and 6 s by default.
		this.AnimatedObjComponent.SetAnimationInt(AnimationID.IdleType, 0, false);
		this.AnimatedObjComponent.SetAnimationBool(AnimationID.IdlePlaying, false, false);
		this.m_IdleAnimationSet = false;
		this.m_IdleAnimationTimer = this.m_random.Range(AI.m_IdleAnimationCooldownMinTime, AI.m_IdleAnimationCooldownMaxTime);
	}

	public override bool NeedToWaitForNextPathBeforeMoving()
	{
		AIBehaviour aibehaviour = this.BehaviourStack.CurrentBehaviour();
		// Defers to the current behaviour, which resets its own flag as it answers. With no
		// behaviour the base class decides.
		return (!(aibehaviour != null)) ? base.NeedToWaitForNextPathBeforeMoving() : aibehaviour.NeedToWaitForNextPathBeforeMoving_ResetFlag();
	}

	/// <summary>
	/// Waits the timer and performs animations while "waiting"
	/// </summary>
	/// <param name="dt">delta time</param>
	private void WaitingMovement(float dt)
	{
		// TargetVec follows the behaviour's target every frame, or the AI's own position when
		// there is no behaviour.
		AIBehaviour aibehaviour = this.BehaviourStack.CurrentBehaviour();
		if (aibehaviour != null)
		{
			this.TargetVec = aibehaviour.targetPos;
		}
		else
		{
			this.TargetVec = base.transform.position;
		}
		if (this.WaitTrigger)
		{
			this.m_WaitTimer += dt;
			if (this.m_IdleAnimationTimer > 0f)
			{
				this.m_IdleAnimationTimer -= dt;
			}
			else
			{
				// A new idle animation is picked only when more than 2 s of waiting remain and the
				// selected gun defines idle types. Below threat level Threat3 the gun's normal
				// idles are used, otherwise its threat-level idles.
				if (!this.m_IdleAnimationSet)
				{
					Gun gun = this.m_Inventory.GetGun(this.m_Inventory.m_WeaponSelectState, false);
					if (this.m_WaitTime - this.m_WaitTimer > 2f && gun != null && gun.m_IdleAnimationTypes.Length > 0)
					{
						int intValue = 0;
						if (this.m_aiDirector.CurrentThreatLevel < AIDirector.ThreatLevel.Threat3)
						{
							intValue = gun.m_IdleAnimationTypes[this.m_random.Range(0, gun.m_IdleAnimationTypes.Length)];
						}
						else
						{
							intValue = gun.m_ThreatLevelIdleAnimations[this.m_random.Range(0, gun.m_ThreatLevelIdleAnimations.Length)];
						}
						this.AnimatedObjComponent.SetAnimationInt(AnimationID.IdleType, intValue, false);
						this.m_IdleAnimationSet = true;
					}
				}
				// The cooldown is re-drawn each time it runs out, whether or not an animation was
				// picked. An endless wait stretches it four times, for example 3–6 s becomes 12–24
				// s.
				this.m_IdleAnimationTimer = this.m_random.Range(AI.m_IdleAnimationCooldownMinTime, AI.m_IdleAnimationCooldownMaxTime);
				if (this.WaitTime == float.PositiveInfinity)
				{
					this.m_IdleAnimationTimer *= 4f;
				}
			}
			// When the wait ends, WaitTime is reset and WaitTrigger goes false, which also clears
			// RichAI's repath flag.
			if (this.m_WaitTimer >= this.m_WaitTime)
			{
				this.WaitTime = 0f;
				this.WaitTrigger = false;
			}
		}
	}

	/// <summary>
	/// Returns the requested collider component, <see cref="ColliderType"/>.
	/// Each Character can contain multiple colliders. There are two important ones.
	/// The one used as the characters own collision (like hitting a wall), and the one they are hit as
	/// (like a bullet).
	/// </summary>
	public override Collider GetCollider(MovingEntity.ColliderType type)
	{
		switch (type)
		{
		case MovingEntity.ColliderType.Collision:
			return this.m_CollisionCollider;
		case MovingEntity.ColliderType.Hit:
			return this.m_HitCollider;
		default:
			return null;
		}
	}

	/// <summary>
	/// Both capsules get the same height and centre height for the cover state. The cover raycast
	/// bender is toggled only when its state actually changes.
	/// </summary>
	public override void SetCoverColliderState(bool active)
	{
		float num;
		float num2;
		this.GetColliderHeightAndCenter(active, out num, out num2);
		CapsuleCollider capsuleCollider = this.m_HitCollider as CapsuleCollider;
		CapsuleCollider capsuleCollider2 = this.m_CollisionCollider as CapsuleCollider;
		capsuleCollider.height = num;
		capsuleCollider.center = new Vector3(capsuleCollider.center.x, num2, capsuleCollider.center.z);
		capsuleCollider2.height = num;
		capsuleCollider2.center = new Vector3(capsuleCollider2.center.x, num2, capsuleCollider2.center.z);
		if (this.m_coverRaycastBender.GetActive() != active)
		{
			this.m_coverRaycastBender.SetActive(active);
		}
	}

	/// <summary>
	/// Ignores a collision with the designated collider
	/// </summary>
	/// <param name="col">collider.</param>
	public override void SetIgnoreCollider(Collider col)
	{
		// Dead AIs have their colliders disabled, so ignore pairs are no longer set for them.
		if (!this.GetHealthComponent().Dead())
		{
			Helpers.IgnoreCollision(this.m_CollisionCollider, col, true);
		}
	}

	public void AddOwnedCameraShow(GameObject cameraShow)
	{
		// Destroyed entries are pruned before adding, so the list does not keep growing with dead
		// references.
		this.m_ownedCameraShows.RemoveAll((GameObject ownedCamera) => ownedCamera == null);
		this.m_ownedCameraShows.Add(cameraShow);
	}

	/// <summary>
	/// Waits 2 s, destroys every owned camera show still alive and empties the list.
	/// </summary>
	private IEnumerator WaitToDestroyCameraShows()
	{
		yield return new WaitForSeconds(2f);
		foreach (GameObject g in this.m_ownedCameraShows)
		{
			if (g != null)
			{
				UnityEngine.Object.Destroy(g);
			}
		}
		this.m_ownedCameraShows.Clear();
	}

	/// <summary>
	/// When the object is enabled
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		this.InitGreetingsTime();
		this.InitBehaviourTime();
		Helpers.AddToArray<AI>(ref AIManager.all_AI, this);
		Helpers.RemoveFromArrayQuick<AI>(ref AIManager.AllDisabledAI, this);
	}

	/// <summary>
	/// When the object is disabled
	/// </summary>
	protected override void OnDisable()
	{
		Helpers.RemoveFromArrayQuick<AI>(ref AIManager.all_AI, this);
		Helpers.AddToArray<AI>(ref AIManager.AllDisabledAI, this);
		base.OnDisable();
	}

	/// <summary>
	/// Called when [destroy].
	/// </summary>
	protected override void OnDestroy()
	{
		// Colliders are unregistered only if they are still registered, because the hit collider
		// is registered only while stunned.
		if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(this.m_CollisionCollider))
		{
			this.RemoveColliderFromRegistry(this.m_CollisionCollider, true);
		}
		if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(this.m_HitCollider))
		{
			this.RemoveColliderFromRegistry(this.m_HitCollider, true);
		}
		UnityEngine.Object.Destroy(this.m_coverRaycastBender);
		// Drops responsibility references, disposes the hearing sensor, detaches the shadow checks
		// and removes the director's health listener added in Start_DiscoverComponents.
		for (int i = 0; i < this.m_numResponsibilities; i++)
		{
			this.m_responsibilities[i] = null;
		}
		this.m_responsibilities = null;
		this.m_numResponsibilities = 0;
		this.m_spawnerResponsibilityCreators = null;
		this.m_proxyItemResponsibilityCreators = null;
		this.m_greetingsUpdateTime = null;
		this.m_behaviourUpdateTime = null;
		if (this.m_hearingSensor != null)
		{
			this.m_hearingSensor.Dispose();
			this.m_hearingSensor = null;
		}
		if (this.m_shadowVolumeChecks != null)
		{
			this.m_shadowVolumeChecks.Init(null);
			this.m_shadowVolumeChecks = null;
		}
		if (this.m_HealthComponent != null && this.m_aiDirector != null)
		{
			this.m_HealthComponent.RemoveHealthChangeListener(this.m_aiDirector);
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Saves the alarm target and threat target of a TriggerAlarm behaviour before the stun
	/// overwrites the stack, so the alarm can be resumed afterwards.
	/// </summary>
	private IEnumerator StunnedCoroutine(float stunTime, int animationType, bool hasBeenNeuralised, PlayerControl reportDetectedPlayer)
	{
		AIBehaviour behaviourBeforeStunned = this.BehaviourStack.CurrentBehaviour();
		Alarm targetAlarmBeforeStun = null;
		VisionSenseTarget visionSenseTargetBeforeStun = null;
		if (this.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>())
		{
			TriggerAlarm triggerAlarm = this.BehaviourStack.CurrentBehaviour() as TriggerAlarm;
			visionSenseTargetBeforeStun = triggerAlarm.ThreatTarget;
			targetAlarmBeforeStun = triggerAlarm.TargetAlarm;
		}
		// Any earlier Stunned block is lifted so that a NullBehaviour showing the stunned or
		// neuralised icon can be pushed. The stack is blocked again once the stun state is set.
		this.BehaviourStack.AllowBehaviourChange(global::BehaviourStack.BehaviourStackChangeBlockReason.Stunned);
		NullBehaviour nullBehaviour = ScriptableObject.CreateInstance<NullBehaviour>();
		nullBehaviour.BehaviourIcon = ((!hasBeenNeuralised) ? AIBehaviour.eBehaviourIndicator.Stunned : AIBehaviour.eBehaviourIndicator.Neuralised);
		int behaviourId = this.BehaviourStack.AddToStackWithoutPreservation(nullBehaviour);
		this.Neuralised = hasBeenNeuralised;
		// The hit collider is registered for the length of the stun and removed again when it
		// ends.
		if (!ColliderRegistry<MovingEntity>.ColliderIsRegistered(this.m_HitCollider))
		{
			this.AddColliderToRegistry(this.m_HitCollider, true);
		}
		this.rigidBody.isKinematic = true;
		this.m_AnimatedObjComponent.SetAnimationInt(AnimationID.Stunned, animationType, false);
		this.m_Animator.applyRootMotion = true;
		// The key returned here is needed to turn pathfinding back on after the stun.
		int pathFindingDisabledKey = this.DisablePathFinding("Stunned");
		this.BehaviourStack.BlockBehaviourChange(global::BehaviourStack.BehaviourStackChangeBlockReason.Stunned);
		yield return new WaitForSeconds(stunTime);
		// Recovery runs only if the AI survived and was not taken down during the stun. Otherwise
		// the null behaviour, kinematic body and disabled pathfinding are left in place.
		if (!this.m_HealthComponent.Dead() && this.BehaviourStack.CurrentBlockReason != global::BehaviourStack.BehaviourStackChangeBlockReason.Takendown)
		{
			this.BehaviourStack.AllowBehaviourChange(global::BehaviourStack.BehaviourStackChangeBlockReason.Stunned);
			this.BehaviourStack.Kill(behaviourId);
			int numResponsibilities = this.GetNumResponsibilities();
			// Every responsibility picks a new check time after the stun.
			for (int i = 0; i < numResponsibilities; i++)
			{
				this.GetResponsibility(i).PickNewCheckTime();
			}
			if (!hasBeenNeuralised)
			{
				if (reportDetectedPlayer != null)
				{
					StatEventSystem.ReportStat(StatsEvent.SeenByEnemy, reportDetectedPlayer, null);
				}
				if (this.ClassType != null && this.ClassType.StartingType != global::ClassType.type.type5)
				{
					// Class types other than type5 react after a plain stun. An AI stunned while
					// raising an alarm, with no alarm active, retries its original alarm if that
					// alarm has not been triggered, and otherwise the nearest alarm.
					if (behaviourBeforeStunned.behaviourType == AIBehaviour.Type.TriggerAlarm && !Alarm.m_anyAlarmCurrentlyActivated)
					{
						AINormal ainormal = this as AINormal;
						Alarm alarmToTrigger = ainormal.NearAlarm;
						if (targetAlarmBeforeStun != null && !targetAlarmBeforeStun.AlarmBeenTriggered)
						{
							alarmToTrigger = targetAlarmBeforeStun;
						}
						// A new TriggerAlarm is handed over only when the alarm is not already
						// targeted and a TriggerAlarmRequested decision exists.
						if (alarmToTrigger != null && !alarmToTrigger.AlarmBeingTargeted)
						{
							TriggerAlarmRequested decisionOfType = this.DecisionManager.GetDecisionOfType<TriggerAlarmRequested>();
							if (decisionOfType != null)
							{
								TriggerAlarm triggerAlarm2 = ScriptableObject.CreateInstance<TriggerAlarm>();
								triggerAlarm2.Init(alarmToTrigger, visionSenseTargetBeforeStun, false);
								decisionOfType.SetBehaviour(triggerAlarm2);
							}
						}
					}
					else
					{
						LocalSearchRequested decisionOfType2 = this.DecisionManager.GetDecisionOfType<LocalSearchRequested>();
						LocalSearch localSearch = ScriptableObject.CreateInstance<LocalSearch>();
						// Otherwise a long unguided local search of the AI's room is started, and
						// it is destroyed if its initialisation fails.
						if (localSearch.InitCheckReturnValue(new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(this), int.MaxValue), LocalSearch.DurationTime(LocalSearch.Duration.Long), false))
						{
							decisionOfType2.SetBehaviour(localSearch);
						}
						else
						{
							UnityEngine.Object.Destroy(localSearch);
						}
					}
				}
			}
			else if (this.AIVO != null)
			{
				this.AIVO.RequestPlayVO(VOManager.VO.Neuraliser, 0, true);
			}
			this.RemoveColliderFromRegistry(this.m_HitCollider, true);
			this.rigidBody.isKinematic = this.IsKinematicByDefault;
			this.EnablePathFinding(pathFindingDisabledKey);
			this.m_AnimatedObjComponent.SetAnimationInt(AnimationID.Stunned, 0, false);
			this.m_Animator.applyRootMotion = false;
		}
		// The neuralised flag is always cleared at the end, even when recovery was skipped.
		this.Neuralised = false;
	}

	private void ItemPickedUp(int armPickup)
	{
	}

	private void ResetAnimValues()
	{
	}

	/// <summary>
	/// The RPC goes to all targets, so the sender applies the override through the same path as
	/// every other peer.
	/// </summary>
	internal void CombatAnimBehaviourOverrideBegin(global::BehaviourStack.BehaviourStackChangeBlockReason blockReason)
	{
		if (this.NetView != null)
		{
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkAI))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkAI, base.gameObject, "AI.CombatAnimBehaviourOverrideBegin - Sending from this.gameObject = {0}, m_netView.netViewID = {1}", new object[]
				{
					base.gameObject.name,
					this.NetView.netViewID
				});
			}
			this.NetView.RPC("RPC_AICombatAnimBehaviourOverrideBegin", NetTargets.All, new object[]
			{
				(byte)blockReason
			});
		}
		else
		{
			Debug.LogErrorFormat(this, "AI.TakeDownSetup : NetView component missing from {0}", new object[]
			{
				base.gameObject.name
			});
		}
	}

	[PunRPC]
	public void RPC_AICombatAnimBehaviourOverrideBegin(byte blockReason)
	{
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkAI))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkAI, base.gameObject, "AI.CombatAnimBehaviourOverrideBegin - this.gameObject = {0}, m_netView.netViewID = {1}", new object[]
			{
				base.gameObject.name,
				this.NetView.netViewID
			});
		}
		// Only when the block allows this reason is an earlier override behaviour removed and a
		// new NullBehaviour pushed, with its id kept. The block for the reason is applied either
		// way.
		if (this.BehaviourStack.AllowBehaviourChange((global::BehaviourStack.BehaviourStackChangeBlockReason)blockReason))
		{
			this.CheckKillCombatOverrideBehaviour();
			this.m_combatOverrideBehaviourID = this.BehaviourStack.AddToStackWithoutPreservation(ScriptableObject.CreateInstance<NullBehaviour>());
		}
		this.BehaviourStack.BlockBehaviourChange((global::BehaviourStack.BehaviourStackChangeBlockReason)blockReason);
	}

	internal void CombatAnimBehaviourOverrideEnd(global::BehaviourStack.BehaviourStackChangeBlockReason blockReason)
	{
		if (this.NetView != null)
		{
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkAI))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkAI, base.gameObject, "AI.CombatAnimBehaviourOverrideEnd - Sending from this.gameObject = {0}, m_netView.netViewID = {1}", new object[]
				{
					base.gameObject.name,
					this.NetView.netViewID
				});
			}
			this.NetView.RPC("RPC_AICombatAnimBehaviourOverrideEnd", NetTargets.All, new object[]
			{
				(byte)blockReason
			});
		}
		else
		{
			Debug.LogErrorFormat(this, "AI.TakeDownSetup : NetView component missing from {0}", new object[]
			{
				base.gameObject.name
			});
		}
	}

	[PunRPC]
	public void RPC_AICombatAnimBehaviourOverrideEnd(byte blockReason)
	{
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkAI))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkAI, base.gameObject, "AI.CombatAnimBehaviourOverrideEnd - this.gameObject = {0}, m_netView.netViewID = {1}", new object[]
			{
				base.gameObject.name,
				this.NetView.netViewID
			});
		}
		// The end message removes the override behaviour if the reason allows it and does not
		// block the stack again.
		if (this.BehaviourStack.AllowBehaviourChange((global::BehaviourStack.BehaviourStackChangeBlockReason)blockReason))
		{
			this.CheckKillCombatOverrideBehaviour();
		}
	}

	/// <summary>
	/// -1 means no override behaviour is on the stack.
	/// </summary>
	private void CheckKillCombatOverrideBehaviour()
	{
		if (this.m_combatOverrideBehaviourID != -1)
		{
			this.BehaviourStack.Kill(this.m_combatOverrideBehaviourID);
			this.m_combatOverrideBehaviourID = -1;
		}
	}

	/// <summary>
	/// Sent only to the master client, which decides who owns the takedown.
	/// </summary>
	public void _RequestTakeDownOwnership(short playerNetID, byte takedownType)
	{
		this.NetView.RPC("RPC_RequestTakeDownOwnership", NetTargets.MasterClient, new object[]
		{
			playerNetID,
			takedownType
		});
	}

	[PunRPC]
	public void RPC_RequestTakeDownOwnership(short playerNetID, byte takedownType)
	{
		// The first request received while the owner is -1 wins and is broadcast to everyone.
		// Later requests are ignored while an owner is set.
		if (this.TakeDownOwnerID == -1)
		{
			this.TakeDownOwnerID = (int)playerNetID;
			this.NetView.RPC("RPC_RequestTakeDownOwnershipResponse", NetTargets.All, new object[]
			{
				playerNetID,
				takedownType
			});
		}
	}

	[PunRPC]
	public void RPC_RequestTakeDownOwnershipResponse(short playerNetID, byte takedownType)
	{
		// Every peer finds the player whose net view id matches and hands the result to that
		// player's combat component.
		using (IEnumerator<UserManager.Player> enumerator = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
		{
			while (enumerator.MoveNext())
			{
				UserManager.Player player = enumerator.Current;
				if (player.NetView.netViewID == (int)playerNetID)
				{
					player.PlayerControl.m_PlayerCombat.RequestTakeDownOwnershipResponse((Combat.AttackType)takedownType);
				}
			}
		}
	}

	/// <summary>
	/// True only if no local player's camera frustum contains the collider. m_frustumPlanes is a
	/// shared static buffer for the plane test.
	/// </summary>
	protected static bool IsOffScreen(Collider npcCollider)
	{
		UserManager instance = UserManager.Instance;
		using (IEnumerator<UserManager.Player> enumerator = instance.GetPlayerEnumerator(UserManager.PlayerKind.Local))
		{
			while (enumerator.MoveNext())
			{
				UserManager.Player player = enumerator.Current;
				if (player.Camera != null && CameraHelpers.ObjectInFrustum(player.Camera, npcCollider, AI.m_frustumPlanes))
				{
					return false;
				}
			}
		}
		return true;
	}

	public override bool CanBeMovedByRichAI()
	{
		return this.PathFindingComponentsShouldBeEnabled() && !this.m_TurnAnimationControl;
	}

	public override bool CanBeRotatedByAI()
	{
		return !this.RotateTowardsTargetNode;
	}

	public override bool Waiting()
	{
		// Counts as waiting while an idle animation is flagged on an initialised animator, or
		// while WaitTrigger is set.
		return (Helpers.IsAnimatorInitialised(this.AnimatorComponent) && this.AnimatorComponent.GetBool(AnimationID.IdlePlaying)) || this.WaitTrigger;
	}

	public override bool SlowWhenNotFacingTarget()
	{
		return !this.CheckingAlcove && !this.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>();
	}

	protected override void IdleAnimationCheck()
	{
		// Idle animations are cleared for every behaviour except Patrol.
		if (!this.BehaviourStack.CurrentBehaviourIsType<Patrol>())
		{
			this.AnimatedObjComponent.SetAnimationBool(AnimationID.IdlePlaying, false, false);
		}
	}

	public override bool IsAtStoppingDistance(Vector3 myPos, Vector3 position)
	{
		AIBehaviour aibehaviour = this.BehaviourStack.CurrentBehaviour();
		if (aibehaviour != null)
		{
			return aibehaviour.IsAtStoppingDistance(myPos, position, 0f);
		}
		return base.IsAtStoppingDistance(myPos, position);
	}

	public override float GetStoppingDistance(Vector3 myPos, Vector3 position)
	{
		// While waiting, the stopping distance is tiny, so the AI stops essentially on its target.
		if (this.WaitTrigger)
		{
			return 0.01f;
		}
		AIBehaviour aibehaviour = this.BehaviourStack.CurrentBehaviour();
		if (aibehaviour != null)
		{
			return aibehaviour.GetStoppingDistance(myPos, position);
		}
		return base.GetStoppingDistance(myPos, position);
	}

	public override int GetRoundRobinNumber()
	{
		return this.AIRoundRobinNumber;
	}

	public void AddSpawnerResponsibility(CharacterSpawn spawner, bool responsibilitiesPreventMapSearches)
	{
		this.m_spawnerResponsibilityCreators.Add(new AICharacterResponsibilityCreator(this, spawner, responsibilitiesPreventMapSearches));
	}

	public void AddSpawnerResponsibility(ProxyItem proxyItem, bool responsibilitiesPreventMapSearches)
	{
		this.m_proxyItemResponsibilityCreators.Add(new AIItemResponsibilityCreator(this, proxyItem, responsibilitiesPreventMapSearches));
	}

	/// <summary>
	/// The array doubles when full, for example from 16 to 32, with a warning.
	/// </summary>
	public void AddResponsibility(AIResponsibility responsibility)
	{
		if (this.m_numResponsibilities == this.m_responsibilities.Length)
		{
			Debug.LogWarning("Needing to grow the responsibilities list");
			Array.Resize<AIResponsibility>(ref this.m_responsibilities, this.m_numResponsibilities * 2);
		}
		this.m_responsibilities[this.m_numResponsibilities++] = responsibility;
	}

	/// <summary>
	/// Removes only the first match and shifts the later entries down, so order is kept and the
	/// freed last slot is cleared.
	/// </summary>
	public void RemoveResponsibility(AIResponsibility responsibility)
	{
		for (int i = 0; i < this.m_numResponsibilities; i++)
		{
			if (this.m_responsibilities[i] == responsibility)
			{
				for (int j = i + 1; j < this.m_numResponsibilities; j++)
				{
					this.m_responsibilities[j - 1] = this.m_responsibilities[j];
				}
				this.m_responsibilities[--this.m_numResponsibilities] = null;
				break;
			}
		}
	}

	public bool HasResponsibilities()
	{
		return this.m_numResponsibilities > 0;
	}

	public bool HasResponsibilitiesThatPreventMapSearches()
	{
		for (int i = 0; i < this.m_numResponsibilities; i++)
		{
			if (this.m_responsibilities[i].ResponsibilityPreventsMapSearches())
			{
				return true;
			}
		}
		return false;
	}

	public bool HasResponsibilitiesThatRestrictMovement()
	{
		for (int i = 0; i < this.m_numResponsibilities; i++)
		{
			if (this.m_responsibilities[i].ResponsibilityRestrictsMovement())
			{
				return true;
			}
		}
		return false;
	}

	public void RequestSortResponsibilitiesOnTimeSinceChecked()
	{
		this.m_responsibilitySortRequested = true;
	}

	/// <summary>
	/// Sorting is deferred to one pass per frame in MovingEntityUpdate and covers only the used
	/// part of the array.
	/// </summary>
	public void CheckSortResponsibilities()
	{
		if (this.m_responsibilitySortRequested)
		{
			Array.Sort<AIResponsibility>(this.m_responsibilities, 0, this.m_numResponsibilities, this.m_responsibilityListComparer);
			this.m_responsibilitySortRequested = false;
		}
	}

	public int GetNumResponsibilities()
	{
		return this.m_numResponsibilities;
	}

	public AIResponsibility GetResponsibility(int index)
	{
		return this.m_responsibilities[index];
	}

	/// <summary>
	/// Returns the first living AI among the responsibilities' check objects.
	/// allSpawnedEscortTargetsDead becomes true only if at least one check object existed and none
	/// was a living AI, and false when there were none.
	/// </summary>
	public AI TryGetEscortTarget(ref bool allSpawnedEscortTargetsDead)
	{
		bool flag = false;
		int numResponsibilities = this.GetNumResponsibilities();
		for (int i = 0; i < numResponsibilities; i++)
		{
			GameObject checkGameObject = this.GetResponsibility(i).GetCheckGameObject();
			if (checkGameObject != null)
			{
				flag = true;
				AI ai = AI.GetAI(checkGameObject, true);
				if (ai != null && ai.GetHealthComponent().Alive())
				{
					allSpawnedEscortTargetsDead = false;
					return ai;
				}
			}
		}
		allSpawnedEscortTargetsDead = flag;
		return null;
	}

	protected override string GetFootStepAudio()
	{
		return "Imp_AIFootsteps";
	}

	/// <summary>
	/// The behaviour indicator that this character is currently displaying
	/// </summary>
	/// <value>The behaviour indicator.</value>
	public AIBehaviour.eBehaviourIndicator behaviourIndicator
	{
		get
		{
			AIBehaviour.eBehaviourIndicator result = AIBehaviour.eBehaviourIndicator.None;
			// Clients show the networked indicator. The owner takes it from the current behaviour,
			// and None is returned when there is none.
			if (this.IsNetWorkClient)
			{
				result = this.AIObserved.BehaviourIndicator;
			}
			else
			{
				AIBehaviour aibehaviour = this.BehaviourStack.CurrentBehaviour();
				if (aibehaviour != null)
				{
					result = aibehaviour.BehaviourIndicator;
				}
			}
			return result;
		}
	}

	private void AddBodyBag()
	{
		// If the RPC arrived before this AI could create the bag, the stored ID is used now.
		// Otherwise the master client, or an offline game, allocates one scene view ID and
		// broadcasts it, so every peer creates the bag with the same ID. Other clients wait for
		// that RPC.
		if (this.m_bodyBagSceneViewIDFromRPC != -1)
		{
			this._AddBodyBag(this.m_bodyBagSceneViewIDFromRPC);
		}
		else if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			if (this.NetView != null)
			{
				this.NetView.RPC("RPC_AddBodyBag", NetTargets.All, new object[]
				{
					(short)NetManager.AllocateSceneViewID()
				});
			}
			else
			{
				Debug.LogErrorFormat(this, "AI.AddBodyBag : NetView component missing from {0}", new object[]
				{
					base.gameObject.name
				});
			}
		}
	}

	[PunRPC]
	public void RPC_AddBodyBag(short sceneViewID)
	{
		this._AddBodyBag((int)sceneViewID);
	}

	/// <summary>
	/// Needs the inventory's right hand. Until it exists, the ID is stored and AddBodyBag in
	/// Start_Setup uses it later.
	/// </summary>
	private void _AddBodyBag(int sceneViewID)
	{
		if (this.m_inventory != null && this.m_inventory.m_RightHand != null)
		{
			UnityEngine.Object bodyBagPrefab = ItemKing.GetItemPrefab(ItemKing.Item.BodyBag);
			if (bodyBagPrefab != null)
			{
				// The name comes from the scene view ID, so it is the same on every peer.
				// SetNextName and ValidateNameUsed wrap the instantiation so that the
				// deterministic update data gets that name.
				string text = "BodyBag" + sceneViewID;
				GameObject gameObject = null;
				try
				{
					DeterministicUpdateObjectData.SetNextName(text);
					gameObject = NetHelpers.Instantiate(sceneViewID, bodyBagPrefab, base.transform.position, Quaternion.identity);
					DeterministicUpdateObjectData.ValidateNameUsed();
					gameObject.transform.parent = PersistentScripts.nullTransform;
					gameObject.name = text;
					this.m_bodyBag = gameObject.GetComponentInChildren<BodyBag>(true);
					gameObject.layer = base.gameObject.layer;
					this.m_bodyBag.SetFloorByLayer(base.gameObject.layer, FloorFilter.SetFloorReason.Relocate);
					if (this.m_bodyBagTrigger != null)
					{
						this.m_bodyBagTrigger.Init(this.m_bodyBag, this);
					}
					// The bag is created inactive, parented to the persistent null transform and
					// stored as look-at point 3.
					gameObject.SetActive(false);
					this.m_lookAtPoints[3][0] = gameObject;
				}
				catch (Exception ex)
				{
					Debug.LogError("Failed to instantiate " + text + " correctly." + ex.Message);
					if (gameObject != null)
					{
						UnityEngine.Object.Destroy(gameObject);
					}
				}
			}
		}
		else
		{
			this.m_bodyBagSceneViewIDFromRPC = sceneViewID;
		}
	}

	/// <summary>
	/// Hides the character.
	/// </summary>
	public void SetBagged()
	{
		this.SetCharacterMeshRendererEnabled(false);
	}

	protected override bool UpdateTransformFromRagdoll
	{
		get
		{
			// A bagged AI no longer takes its transform from the ragdoll. Otherwise the base class
			// decides.
			return !(this.m_bodyBag != null) || !this.m_bodyBag.AIBagged ? base.UpdateTransformFromRagdoll : false;
		}
	}

	protected override MovingEntity.VisionSenseTargetState TargetVisionSenseTargetState()
	{
		// A bagged body is reported to vision as Bagged instead of the base state.
		if (this.m_bodyBag != null && this.m_bodyBag.AIBagged)
		{
			return MovingEntity.VisionSenseTargetState.Bagged;
		}
		return base.TargetVisionSenseTargetState();
	}

	private static void HearingTimeUntilSensed(SensedObject sensedObject, out float timeUntilNoticed, out float timeUntilSensed)
	{
		// Heard events are noticed and sensed at once, with no delay.
		timeUntilNoticed = 0f;
		timeUntilSensed = 0f;
	}

	private const int kMaxPersonalityTypes = 4;

	private const float m_headRotationAngleDegreesMax = 35f;

	private const float m_rotateToNodeSpeed = 420f;

	private const float kMinTimeBetweenAnimations = 10f;

	private UpdateTime m_greetingsUpdateTime;

	private bool m_behaviourStackNeedsUpdate;

	/// <summary>
	/// -1 makes the first ShouldDoBehaviour call count as a new frame.
	/// </summary>
	private int m_behaviourLastTimeUpdateFrame = -1;

	/// <summary>
	/// Starts at 1, the safe rate before the first computation, so any modulo test matches.
	/// </summary>
	private int m_behaviourRoundRobinRate = 1;

	private UpdateTime m_behaviourUpdateTime;

	/// <summary>
	/// The body bag trigger.
	/// </summary>
	public BodyBagTriggerTarget m_bodyBagTrigger;

	private BodyBag m_bodyBag;

	private int m_bodyBagSceneViewIDFromRPC = -1;

	protected AIInventory m_Inventory;

	private AnimatedObject m_BipedAnimComponent;

	private ClassType m_ClassType;

	private bool m_disableRequested;

	private int m_TakedownOwnerID = -1;

	private AI.LastNetworkState m_lastNetwork;

	protected DecisionManagerBase m_DecisionManager;

	private BehaviourStack m_behaviour_Stack;

	private AITraits m_aiTraits;

	private AIThreatEventCache m_aiThreatEventCache;

	/// <summary>
	/// 11 s makes a new AI read as well past any recent chase.
	/// </summary>
	private float m_timeSinceLastInChase = 11f;

	private float m_timeSinceLastInCombat = 11f;

	private ItemKing.Item m_lastReactedItemType;

	private AIVO m_aiVO;

	private Collider m_CollisionCollider;

	private Collider m_HitCollider;

	private GameObject m_coverRaycastBender;

	private bool m_hasBeenInChaseBehaviourAtleastOnce;

	protected int m_classVORange;

	protected bool m_classVORangeSet;

	protected static float m_timeToNextTannoyVO = 0f;

	protected float m_timeWaitedForTannoyVO;

	private float m_lastTimeNeuralisedTimeStep;

	private bool m_neuralised;

	/// <summary>
	/// Six entries, one per VisionConeType value before NUM.
	/// </summary>
	private VisionConeFrustum[] m_visionConeFrustums = new VisionConeFrustum[6];

	private VisionConeFrustum m_visionConeScratch = new VisionConeFrustum();

	private VisionConeFrustum m_visionConeLerpFrom;

	private VisionConeFrustum m_visionConePreviousTarget;

	private float m_visionConeLerpVal;

	private AIBehaviour.StateOfMind m_stateOfMind;

	private float m_timeLastLeftCalm;

	private float m_currentMaxSpeed;

	private float m_behaviourMaxSpeed;

	private float m_WaitTimer;

	private float m_WaitTime;

	private bool m_WaitTriggered;

	private INode current_Node;

	protected float xDir;

	protected float zDir;

	private float m_headRotationAngleDegrees;

	/// <summary>
	/// Degrees per second for the head sweep, and its sign is flipped at random in Awake.
	/// </summary>
	private float m_headRotationRate = 20f;

	private float m_HeadIkPauseTimeAmount = 2f;

	private float m_HeadIkPauseTimer;

	private float m_headRotationSpeed = 2f;

	protected BasicRand m_random;

	private AIShadowVolumeChecks m_shadowVolumeChecks = new AIShadowVolumeChecks();

	protected GameObject m_RightHandPosition;

	private GameObject m_shootTarget;

	protected Gun held_Gun;

	/// <summary>
	/// Should the debug markers be drawn
	/// </summary>
	public bool drawDebugMarkers;

	/// <summary>
	/// Should the debug a* be drawn
	/// </summary>
	public bool drawDebugAStar;

	private List<GameObject> m_ownedCameraShows = new List<GameObject>();

	private float m_Speed;

	private float m_originalRVOControllerRotationSpeed = 1f;

	/// <summary>
	/// The pushed rotation multipliers, in push order. Their product scales the original rotation
	/// speed.
	/// </summary>
	private List<AI.SpeedMultiplierData> m_RVOControllerRotationSpeedMultiplier = new List<AI.SpeedMultiplierData>(16);

	/// <summary>
	/// Id of the zero multiplier held while aiming, or -1 when none is held.
	/// </summary>
	private int m_setRotationClamp = -1;

	private HearingSensor m_hearingSensor;

	private bool m_anyBodyReported;

	/// <summary>
	/// Minus float.MaxValue stands for no report yet, and TimeSinceReportedABody checks
	/// m_anyBodyReported instead of this value.
	/// </summary>
	private float m_timeBodyLastReported = -3.40282347E+38f;

	private bool m_pathFindingComponentsShouldBeEnabledCachedValue;

	private int m_pathFindingComponentsShouldBeEnabledUpdateFrame = -1;

	private float m_IdleAnimationTimer;

	private float m_AnimationSpeedScaler = 1.6f;

	private float m_lastReactionAnimTime = -3.40282347E+38f;

	private int m_combatOverrideBehaviourID = -1;

	private int m_numResponsibilities;

	/// <summary>
	/// Starts with room for 16 and doubles in AddResponsibility when full. Only the first
	/// m_numResponsibilities entries are in use.
	/// </summary>
	private AIResponsibility[] m_responsibilities = new AIResponsibility[16];

	private List<AICharacterResponsibilityCreator> m_spawnerResponsibilityCreators;

	private List<AIItemResponsibilityCreator> m_proxyItemResponsibilityCreators;

	private AIResponsibilityListComparer m_responsibilityListComparer = new AIResponsibilityListComparer();

	private bool m_responsibilitySortRequested;

	/// <summary>
	/// Shared by all AIs, so each Awake takes the next round-robin number.
	/// </summary>
	private static int m_aiRoundRobinCount = 0;

	private static float m_IdleAnimationCooldownMinTime = 3f;

	private static float m_IdleAnimationCooldownMaxTime = 6f;

	private static Plane[] m_frustumPlanes = new Plane[6];

	private static SensorData.TimeUntilSensedDelegate m_hearingTimeUntilSensedDelegate;

	[StructLayout(LayoutKind.Sequential, Size = 1)]
	private struct LastNetworkState
	{
		public LastNetworkState(Component c)
		{
			this.position = c.transform.position;
			this.rotation = c.transform.rotation;
		}

		public Vector3 position { get; set; }

		public Quaternion rotation { get; set; }

		public AIBehaviour.eBehaviourIndicator behaviourIndicator { get; set; }
	}

	/// <summary>
	/// The VisionConeFrustum that the ai uses to determine their main visibility.
	/// </summary>
	public enum VisionConeType
	{
		Normal,
		Interested,
		Attack,
		Preoccupied,
		Talking,
		Outer,
		NUM
	}

	/// <summary>
	/// Each pushed rotation multiplier gets an id from a static counter shared by all AIs, so pops
	/// from one AI cannot match another AI's entries.
	/// </summary>
	private class SpeedMultiplierData
	{
		public SpeedMultiplierData(float multiplier)
		{
			this.m_id = AI.SpeedMultiplierData.m_nextId++;
			this.m_multiplier = multiplier;
		}

		private static int m_nextId;

		public int m_id;

		public float m_multiplier;
	}
}
