using System.Collections.Generic;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;

/// <summary>
/// Base of every character (AI and PlayerControl). MovingEntityManager updates it each frame: it
/// takes its sensors' results, runs the subclass update, the inventory and combat updates, drives
/// path finding, then hands the sensors to a worker thread for the next frame.
/// </summary>
[RequireComponent(typeof(Health))]
public abstract class MovingEntity : DeterministicUpdateObject<MovingEntity>, ITrackable, IMultiFloorLayer, IHealthListener, AlvoVo.IThreadJob
{
	public enum ColliderType
	{
		Collision,
		Hit
	}

	public enum CoverStatus
	{
		None,
		Covering
	}

	/// <summary>
	/// Playing is the normal, still-in-the-mission state; its other names share its value.
	/// </summary>
	public enum PlayerState
	{
		Playing,
		Default = Playing,
		Normal = Playing,
		normal = Playing,
		Alive = Playing,
		IsAlive = Playing,
		Escaped,
		Failed,
		Dead
	}

	public enum ModelChangeReason
	{
		CharacterAssign,
		LootBagInteraction
	}

	/// <summary>
	/// A head IK request only replaces the current one when its priority is at least as high.
	/// </summary>
	public enum HeadIKPriority
	{
		Default,
		Behaviour,
		Corpse,
		AlcoveCheck
	}

	/// <summary>
	/// Which set of look-at points others see this entity by (an index of m_lookAtPoints).
	/// </summary>
	public enum VisionSenseTargetState
	{
		Alive,
		Downed,
		Dead,
		Bagged
	}

	/// <summary>
	/// While Active, the network copies hold this position and rotation instead of interpolating.
	/// </summary>
	public class NetworkForcePositionRotation
	{
		public bool Active { get; private set; }
		public Vector3 Position { get; private set; }
		public Quaternion Rotation { get; private set; }

		public void SetTransformData(Vector3 position, Quaternion rotation, bool active)
		{
			Position = position;
			Rotation = rotation;
			Active = active;
		}
	}

	private class SensorThreadData
	{
		public float m_dt;
		public bool m_sensorsActive;
		public Vector3 m_groundNormal;
	}

	private const string kCharacterModelsPath = "Prefabs/Characters/";
	private const float kGroundRayLength = 100f;
	private const float kDefaultStoppingDistance = 0.5f;
	private const float kCoverHeightFraction = 0.6f;

	public static float m_PlayerMaxSpeed = 4f;

	/// <summary>
	/// Finds an entity by its object without GetComponent. Entries are set in Awake and OnEnable
	/// and removed in OnDestroy.
	/// </summary>
	private static Dictionary<GameObject, MovingEntity> m_entities = new Dictionary<GameObject, MovingEntity>();
	/// <summary>
	/// Prefabs by model name, shared by every entity until UnloadCharacterModels. A failed load is
	/// kept as null, so it is not tried again.
	/// </summary>
	private static Dictionary<string, GameObject> m_loadedModels = new Dictionary<string, GameObject>();
	/// <summary>
	/// Every entity's ragdoll colliders, read by ColliderIsFromAMovingEntity.
	/// </summary>
	private static HashSet<Collider> m_allRagdollColliders = new HashSet<Collider>();
	/// <summary>
	/// The count keeps same-named entities apart. The id is a hash, so two ids can still coincide.
	/// </summary>
	private static int m_nextUniqueId;
	/// <summary>
	/// Starts at 1 and only grows, so keys are never reused and never equal the -1 meaning no key.
	/// </summary>
	private static int m_nextPathFindingKey = 1;
	/// <summary>
	/// 0 means not worked out yet.
	/// </summary>
	private static int m_groundLayerMask;
	/// <summary>
	/// A shared hit buffer for main-thread queries. Hits past the 16th are dropped.
	/// </summary>
	private static RaycastHit[] m_groundHits = new RaycastHit[16];

	public static ICollection<Collider> AllRagdollColliders { get { return m_allRagdollColliders; } }

	protected AnimatedObject m_AnimatedObjComponent;
	protected Animator m_Animator;
	protected Rigidbody m_RigidBody;
	protected Health m_HealthComponent;
	protected Inventory m_inventory;
	protected CharacterDetails m_CharacterDetails;
	protected VisionSenseTarget m_visionSenseTarget;
	protected Transform m_LowerSpine;
	protected AIManager m_AIManager;
	protected LevelData m_LevelData;
	protected UserManager m_userManager;
	protected LastKnownPositionManager m_lastKnownPositionManager;
	protected PlayerScoreTracking playerScoreTracking;
	public AudioManager m_AudioManager;

	public SkinnedMeshRenderer m_skinnedMeshRenderer;
	protected Renderer m_CharacterMeshRenderer;
	protected Renderer[] m_allRenderersIncludingInactive;
	public VisionConeFrustum m_visionConeFrustum = new VisionConeFrustum();
	public Transform headTop;
	public Transform leftFoot;
	public Transform rightFoot;
	public GameObject m_ThrowingArcStandingPos;
	public GameObject m_ThrowingArcSneakingPos;
	public MentalStateIcon mentalStateIcon;
	public MultiFloorNoProjector multiFloorNoProjector;
	/// <summary>
	/// One array per VisionSenseTargetState, indexed by its value.
	/// </summary>
	public GameObject[][] m_lookAtPoints = new GameObject[4][];
	public float m_headIKWeight;
	public RaycastHit groundInfo;
	public RaycastHit roofInfo;
	public int lastZone = -1;
	public int animationLogicPathFindingDisabledKey = -1;
	public bool m_TakeDownActive;
	public bool m_AnimateDeath;
	public bool m_ModelSwappingActive;
	public GameObject m_LadderClimbObject;
	public NetworkForcePositionRotation m_NetworkForcePositionRotation = new NetworkForcePositionRotation();

	private DUOUniqueId m_uniqueId;
	private BasicRand m_baseRand;
	private Head m_head;
	private SensorManager m_senses;
	private VisionSensor m_visionSensor;
	private AlvoVo.ThreadJobInstance m_threadJob;
	private SensorThreadData m_threadData = new SensorThreadData();
	private UpdateTime m_sensorUpdateTime;
	/// <summary>
	/// Guards what the sensor worker shares: the position copy and the sensed-time tables.
	/// </summary>
	private readonly object m_lock = new object();
	/// <summary>
	/// A copy of transform.position for the worker thread to read, since the transform belongs to
	/// the main thread.
	/// </summary>
	private Vector3 m_threadSafePosition;
	private Dictionary<VisionSenseTarget, float> m_lastSensedTime = new Dictionary<VisionSenseTarget, float>();
	private Dictionary<VisionSenseTarget, float> m_lastInstantSensedTime = new Dictionary<VisionSenseTarget, float>();
	private Dictionary<VisionSenseTarget, float> m_sensedSince = new Dictionary<VisionSenseTarget, float>();
	private List<VisionSenseTarget> m_scratchTargets = new List<VisionSenseTarget>();
	private Dictionary<int, string> m_pathFindingDisablers = new Dictionary<int, string>();
	private List<FootstepVolume> m_footstepVolumes = new List<FootstepVolume>();
	private List<Collider> m_colliders = new List<Collider>();
	private Collider[] m_collidersArray = new Collider[0];
	private Rigidbody[] m_ragdollRigidbodies = new Rigidbody[0];
	private Collider[] m_ragdollColliders = new Collider[0];
	private GameObject m_model;
	private string m_modelName;
	private InfoProjector m_infoProjector;
	private ShowInfoOfAI m_showInfoOfAI;
	private LineRenderer m_lineRenderer;
	private Color m_visionConeColour = Color.white;
	private HeadIKPriority m_headIKPriority;
	/// <summary>
	/// -1 makes the next UpdateLookAtPoints apply whatever state it finds.
	/// </summary>
	private int m_lookAtState = -1;
	private float m_standingColliderHeight = 1.8f;
	private Vector3 m_headIKPosition;
	/// <summary>
	/// -1 means no frame has had a head IK request yet.
	/// </summary>
	private int m_headIKFrame = -1;
	private Dictionary<Camera, int> m_visibleBehindObjectFrame = new Dictionary<Camera, int>();
	private Vector3 m_lastPosition;
	private float m_stationaryTime;
	private int m_lastReactionValue;
	private int m_cachedLayer;
	private int m_cachedFloorLayer;
	private LevelEdges m_levelEdges;
	private LevelEdges.GetPointsRetArrayContainer m_levelEdgesResults = new LevelEdges.GetPointsRetArrayContainer();
	private bool m_levelEdgesJobPending;
	private bool m_levelEdgesResultsReady;
	private LevelEdges.PointRequirement m_levelEdgesRequirement;
	private Vector3 m_levelEdgesStart;
	private Vector3 m_levelEdgesNormal;
	/// <summary>
	/// Float arguments of the edge request, in the order GetPoints takes them.
	/// </summary>
	private float[] m_levelEdgesParams = new float[5];

	public string InitialModel { get; set; }
	public Vector3 TargetVec { get; set; }
	public bool IsKinematicByDefault { get; private set; }
	public bool DisableSenses { get; set; }
	public bool TriggerActionAnimationEnded { get; set; }
	public MovingEntity CurrentEnemyBeingMeleeAttacked { get; set; }
	public MovingEntity CurrentEnemyMeleeAttackingUs { get; set; }
	public AnimatedObject AnimatedObjComponent { get { return m_AnimatedObjComponent; } }
	public Animator AnimatorComponent { get { return m_Animator; } }
	public Rigidbody rigidBody { get { return m_RigidBody; } }
	public Rigidbody CharacterRootRigidBody { get; private set; }
	public Rigidbody[] ragdollRigidbodies { get { return m_ragdollRigidbodies; } }
	public RichAI RichAIComponent { get; private set; }
	public RVOController RVOControllerComponent { get; private set; }
	public Inventory Inventory { get { return m_inventory; } }
	public NetView NetView { get; private set; }
	public CharacterDetails CharacterDetails { get { return m_CharacterDetails; } }
	public Combat CombatComponent { get; private set; }
	public Collider[] colliders { get { return m_collidersArray; } }
	public VisionSenseTarget VisionSenseTarget { get { return m_visionSenseTarget; } }
	public VisionSensor VisionSensor { get { return m_visionSensor; } }
	public SensorManager Senses { get { return m_senses; } }
	public Transform LowerSpine { get { return m_LowerSpine; } }
	public InfoProjector InfoProjector { get { return m_infoProjector; } }
	public ShowInfoOfAI ShowInfoOfAI { get { return m_showInfoOfAI; } }
	public LevelData levelData { get { return m_LevelData; } }
	public ZoneManager zoneManager { get { return ZoneManager.Instance; } }
	public string jobName { get { return name; } }

	/// <summary>
	/// No fixed update. DUOUpdate and DUOLateUpdate run every frame.
	/// </summary>
	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return true; } }
	public override bool DoUpdate { get { return true; } }

	public override MovingEntity DUOGetObject()
	{
		return this;
	}

	public override DUOUniqueId DUOGetUniqueId()
	{
		return m_uniqueId;
	}

	#region Look-ups

	public static MovingEntity GetMovingEntity(GameObject go, bool allowNull = false)
	{
		MovingEntity movingEntity = null;
		// A destroyed entity left in the map compares equal to null, so the component is looked up
		// again.
		if (go != null && (!m_entities.TryGetValue(go, out movingEntity) || movingEntity == null))
		{
			// Before Awake has registered it, the component itself is the answer.
			movingEntity = go.GetComponent<MovingEntity>();
		}
		// allowNull only silences the log, and null is returned either way.
		if (movingEntity == null && !allowNull)
		{
			Debug.LogErrorFormat("No MovingEntity on {0}", go != null ? go.name : "null");
		}
		return movingEntity;
	}

	public static AI GetAI(GameObject go, bool nullOK = false)
	{
		// True is passed so that only this method's own message is logged.
		AI ai = GetMovingEntity(go, true) as AI;
		if (ai == null && !nullOK)
		{
			Debug.LogErrorFormat("No AI on {0}", go != null ? go.name : "null");
		}
		return ai;
	}

	public static PlayerControl GetPlayer(GameObject go, bool nullOK = false)
	{
		PlayerControl player = GetMovingEntity(go, true) as PlayerControl;
		if (player == null && !nullOK)
		{
			Debug.LogErrorFormat("No PlayerControl on {0}", go != null ? go.name : "null");
		}
		return player;
	}

	public static AINPC GetAINPC(GameObject go, bool nullOK = false)
	{
		AINPC npc = GetMovingEntity(go, true) as AINPC;
		if (npc == null && !nullOK)
		{
			Debug.LogErrorFormat("No AINPC on {0}", go != null ? go.name : "null");
		}
		return npc;
	}

	public static AINormal GetAINormal(GameObject go, bool nullOK = false)
	{
		AINormal guard = GetMovingEntity(go, true) as AINormal;
		if (guard == null && !nullOK)
		{
			Debug.LogErrorFormat("No AINormal on {0}", go != null ? go.name : "null");
		}
		return guard;
	}

	/// <summary>
	/// The entity owning a registered collision/hit collider or one of its ragdoll colliders.
	/// </summary>
	public static MovingEntity GetMovingEntityColliderBelongsTo(Collider collider)
	{
		// Body colliders are checked first, then ragdoll colliders.
		if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider))
		{
			return ColliderRegistry<MovingEntity>.GetRegisteredObjectForCollider(collider);
		}
		if (ColliderRegistry<MovingEntityWithRagdollColliderRegistryObject>.ColliderIsRegistered(collider))
		{
			return ColliderRegistry<MovingEntityWithRagdollColliderRegistryObject>.GetRegisteredObjectForCollider(collider).movingEntity;
		}
		return null;
	}

	public static bool ColliderIsFromAMovingEntity(Collider collider)
	{
		// Uses the ragdoll set, which RegisterRagdollColliders fills together with the ragdoll
		// registry.
		return ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider) || m_allRagdollColliders.Contains(collider);
	}

	/// <summary>
	/// The nearest floor-layer hit along the ray, triggers and ignoreCollider left out.
	/// </summary>
	public static bool GroundDetection(Vector3 origin, Vector3 direction, out RaycastHit hit, Collider ignoreCollider = null)
	{
		// Worked out on first use. A mask that is really 0 would be worked out again on every
		// call.
		if (m_groundLayerMask == 0)
		{
			m_groundLayerMask = MultiFloor.GetAllFloorsVisibleCullingMask(0);
		}
		int numHits = Physics.RaycastNonAlloc(origin, direction, m_groundHits, kGroundRayLength, m_groundLayerMask, QueryTriggerInteraction.Ignore);
		hit = new RaycastHit();
		bool found = false;
		for (int i = 0; i < numHits; i++)
		{
			// RaycastNonAlloc does not sort its hits, so the nearest one is searched for.
			if (m_groundHits[i].collider != ignoreCollider && (!found || m_groundHits[i].distance < hit.distance))
			{
				hit = m_groundHits[i];
				found = true;
			}
		}
		return found;
	}

	/// <summary>
	/// Forgets the cached model prefabs, so the next level loads its own.
	/// </summary>
	public static void UnloadCharacterModels()
	{
		m_loadedModels.Clear();
	}

	#endregion

	#region Lifetime

	protected override void Awake()
	{
		m_uniqueId = new DUOUniqueId((GetType().Name + name + m_nextUniqueId++).GetHashCode());
		// Overwrites any earlier entry for this object. OnDestroy removes the entry only while it
		// is this entity's.
		m_entities[gameObject] = this;
		m_AnimatedObjComponent = GetComponent<AnimatedObject>();
		m_Animator = GetComponent<Animator>();
		m_RigidBody = GetComponent<Rigidbody>();
		// Taken before anything here changes isKinematic, so it is the prefab's own setting.
		IsKinematicByDefault = m_RigidBody != null && m_RigidBody.isKinematic;
		m_HealthComponent = GetComponent<Health>();
		m_inventory = GetComponent<Inventory>();
		m_visionSenseTarget = GetComponent<VisionSenseTarget>();
		RichAIComponent = GetComponent<RichAI>();
		RVOControllerComponent = GetComponent<RVOController>();
		NetView = GetComponent<NetView>();
		CombatComponent = GetComponent<Combat>();
		m_lineRenderer = GetComponentInChildren<LineRenderer>(true);
		m_AIManager = PersistentScripts.AIManager.value(true);
		m_LevelData = PersistentScripts.LevelData.value(true);
		m_AudioManager = PersistentScripts.AudioManager.value(true);
		playerScoreTracking = PersistentScripts.PlayerScoreTracking.value(true);
		m_userManager = UserManager.Instance;
		// One Head per entity. Start_Setup and ApplyCharacterDetails Init it once the head
		// transform is known.
		m_head = ScriptableObject.CreateInstance<Head>();
		SetLookAtPoints();
		// Throws start above the shoulder, lower when sneaking, unless the prefab placed them.
		if (m_ThrowingArcStandingPos == null)
		{
			m_ThrowingArcStandingPos = CreateChild("ThrowingArcStandingPos", new Vector3(0.2f, 1.6f, 0.3f));
		}
		if (m_ThrowingArcSneakingPos == null)
		{
			m_ThrowingArcSneakingPos = CreateChild("ThrowingArcSneakingPos", new Vector3(0.2f, 1.1f, 0.3f));
		}
		// Both copies start where the entity stands, so the first stationary check sees no
		// movement.
		m_threadSafePosition = transform.position;
		m_lastPosition = transform.position;
		// Registers with MovingEntityManager, which gives this entity its random seed.
		base.Awake();
	}

	protected override void Start()
	{
		// Registered for updates first: as in Unity, a setup that fails does not stop the updates.
		base.Start();
		// Components come before setup: Start_Setup starts the sensor worker, which uses the
		// SensorManager made there.
		Start_DiscoverComponents();
		Start_Setup();
	}

	protected virtual void Start_DiscoverComponents()
	{
		m_lastKnownPositionManager = GameLogic.LastKnownPositionManager.value(true);
		if (m_HealthComponent != null)
		{
			m_HealthComponent.AddHealthChangeListener(this);
			// A tougher variant (multiplier 1.5) takes two thirds of the damage.
			float healthMultiplier = GetStartingHealthMultiplier();
			m_HealthComponent.HealthModifer = healthMultiplier > 0f ? 1f / healthMultiplier : 1f;
		}
		m_senses = new SensorManager();
		m_visionSensor = new VisionSensor(SensorManager.SensedObjectsPerSensorCacheSize, m_visionConeFrustum.m_maxDistance, m_visionConeFrustum.m_horizontalFOVDegrees, m_visionConeFrustum.m_verticalFOVDegrees, ShouldTrackWithEyes, CanSeeInTheDark, CircleVisionDistance, m_visionSenseTarget);
		m_senses.AddSensor(m_visionSensor, 1f, new SensorThreshold[] { new SensorThreshold("Seen", 1f) }, TimeUntilSensedEyes);
		m_sensorUpdateTime = new UpdateTime();
		m_sensorUpdateTime.Init();
	}

	protected virtual void Start_Setup()
	{
		// Only when no earlier SetUpCharacterModel has set the details.
		if (m_CharacterDetails == null)
		{
			m_CharacterDetails = GetComponentInChildren<CharacterDetails>(true);
			ApplyCharacterDetails();
		}
		if (mentalStateIcon == null)
		{
			mentalStateIcon = MentalStateIcon.AddTo(gameObject);
		}
		// The ragdoll comes before the look-at points, because the floor look-at point is the
		// ragdoll's root body.
		AssignRagdoll();
		SetLookAtPoints();
		CapsuleCollider capsule = GetCollider(ColliderType.Collision) as CapsuleCollider;
		if (capsule != null)
		{
			// The standing height is kept for GetColliderHeightAndCenter.
			m_standingColliderHeight = capsule.height;
		}
		// Ground comes first, because the head is set up with the ground normal.
		UpdateGroundInfo();
		m_head.Init(GetHeadTransform(), GroundNormal());
		UpdateSensorUpdateData();
		if (ThreadingSystem.instance != null)
		{
			// Without a threading system there is no job, and the sensors run on the main thread
			// in StartSensorCompute.
			m_threadJob = new AlvoVo.ThreadJobInstance(this, m_threadData);
			ThreadingSystem.instance.AddJob(m_threadJob);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Registers again on every enable, so the map points at this entity.
		m_entities[gameObject] = this;
	}

	protected override void OnDestroy()
	{
		// The worker job is removed before the sensors it uses are disposed.
		StopThread();
		if (m_HealthComponent != null)
		{
			m_HealthComponent.RemoveHealthChangeListener(this);
		}
		MovingEntity registered;
		if (m_entities.TryGetValue(gameObject, out registered) && registered == this)
		{
			m_entities.Remove(gameObject);
		}
		// Ragdoll colliders leave the shared registry, so they no longer lead to this entity.
		RegisterRagdollColliders(false);
		if (m_senses != null)
		{
			m_senses.Dispose();
			m_senses = null;
		}
		if (m_baseRand != null)
		{
			m_baseRand.Dispose();
			m_baseRand = null;
		}
		base.OnDestroy();
	}

	private void StopThread()
	{
		if (m_threadJob != null)
		{
			if (ThreadingSystem.instance != null)
			{
				ThreadingSystem.instance.RemoveJob(m_threadJob);
			}
			m_threadJob = null;
		}
	}

	#endregion

	#region Update

	public override void DUOUpdate()
	{
		// Ground comes first, because the floor layer, the ragdoll placement and the thread data
		// all read it.
		UpdateGroundInfo();
		lock (m_lock)
		{
			// Copied under the lock, since the worker reads it.
			m_threadSafePosition = transform.position;
		}
		// Collected before the subclass update, so that update acts on the sensing from last
		// frame. The worker has finished with the shared data after this.
		CollectSensorData();
		UpdateStationary();
		MovingEntityEarlyUpdate();
		MovingEntityUpdate();
		if (m_inventory != null)
		{
			m_inventory.InventoryUpdate();
		}
		if (CombatComponent != null)
		{
			CombatComponent.CombatUpdate();
		}
		// After the subclass update, which sets TargetVec.
		UpdatePathFinding();
		// Last, so the worker runs while the rest of the frame goes on. CollectSensorData waits
		// for it next frame.
		StartSensorCompute();
	}

	public override void DUOLateUpdate()
	{
		m_head.UpdateHead_MAIN();
		if (m_visionSenseTarget != null)
		{
			// Others see this entity by its look-at points where they are now, as it moves.
			m_visionSenseTarget.UpdateCachedPosition();
		}
		if (UpdateTransformFromRagdoll && CharacterRootRigidBody != null && !CharacterRootRigidBody.isKinematic)
		{
			Vector3 root = CharacterRootRigidBody.transform.position;
			Vector3 childPosition = CharacterRootRigidBody.transform.position;
			// The root moves to the ragdoll's x and z at floor height, with y kept when there is
			// no ground.
			transform.position = new Vector3(root.x, groundInfo.collider != null ? groundInfo.point.y : transform.position.y, root.z);
			// The child is put back, because moving its parent dragged it along.
			CharacterRootRigidBody.transform.position = childPosition;
		}
		// Cached for the shader and floor checks, which read these rather than the object.
		m_cachedLayer = gameObject.layer;
		m_cachedFloorLayer = ((IMultiFloorLayer)this).GetFloorLayer();
		UpdateLookAtPoints();
		if (mentalStateIcon != null)
		{
			mentalStateIcon.UpdateMentalStateIcon();
		}
		if (m_infoProjector != null && m_infoProjector.enabled)
		{
			m_infoProjector.InfoProjectorUpdate();
		}
	}

	protected virtual void MovingEntityEarlyUpdate()
	{
	}

	protected virtual void MovingEntityUpdate()
	{
	}

	private void UpdateGroundInfo()
	{
		// Cast from 0.5 up, so a floor just above the feet is still found.
		Vector3 origin = transform.position + Vector3.up * 0.5f;
		GroundDetection(origin, Vector3.down, out groundInfo);
		// The roof ray hits any default layer, not only floors.
		Physics.Raycast(origin, Vector3.up, out roofInfo, kGroundRayLength, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
	}

	private Vector3 GroundNormal()
	{
		return groundInfo.collider != null ? groundInfo.normal : Vector3.up;
	}

	private void UpdateStationary()
	{
		Vector3 position = transform.position;
		// A move under 0.01 (0.0001 squared) counts as standing still.
		if ((position - m_lastPosition).sqrMagnitude > 0.0001f)
		{
			m_stationaryTime = 0f;
			// Called on every frame the entity moves.
			IdleAnimationCheck();
		}
		else
		{
			m_stationaryTime += Time.deltaTime;
		}
		m_lastPosition = position;
	}

	/// <summary>
	/// The path finder follows TargetVec while the entity may be moved by it.
	/// </summary>
	private void UpdatePathFinding()
	{
		bool move = CanBeMovedByRichAI();
		if (RichAIComponent != null)
		{
			RichAIComponent.target = TargetVec;
			RichAIComponent.enableRotation = CanBeRotatedByAI();
			if (RichAIComponent.enabled != move)
			{
				RichAIComponent.enabled = move;
			}
		}
		if (RVOControllerComponent != null && RVOControllerComponent.enabled != move)
		{
			RVOControllerComponent.enabled = move;
		}
	}

	#endregion

	#region Sensors

	/// <summary>
	/// Waits for the worker, then flips the sensor buffers. Returns the results computed from last
	/// frame's data.
	/// </summary>
	private void CollectSensorData()
	{
		if (m_senses == null)
		{
			return;
		}
		WaitForSensorThread();
		// Null from an override means no vision data this frame. The buffers are still flipped,
		// but the sensed times are left alone.
		UpdateTime updateTime = TakeVisionData();
		m_senses.FlipBuffers_MAIN(updateTime, updateTime);
		if (updateTime != null)
		{
			RecordSensedTimes();
		}
	}

	private void StartSensorCompute()
	{
		if (m_senses == null)
		{
			return;
		}
		UpdateSensorUpdateData();
		m_threadData.m_dt = Time.deltaTime;
		m_threadData.m_sensorsActive = !DisableSenses && m_HealthComponent != null && m_HealthComponent.Alive();
		m_threadData.m_groundNormal = GroundNormal();
		if (SensorThreadRunning())
		{
			// The worker takes m_threadData from here, so the main thread must not change it
			// before WaitForSensorThread.
			m_threadJob.SignalReady(false);
		}
		else
		{
			// With no worker it runs in place, so the results are ready at once.
			ThreadFunc(m_threadData);
		}
	}

	/// <summary>
	/// The worker is only waited on while the threading system runs; without it the sensors are
	/// updated on the main thread.
	/// </summary>
	private bool SensorThreadRunning()
	{
		return m_threadJob != null && ThreadingSystem.instance != null;
	}

	private void WaitForSensorThread()
	{
		if (SensorThreadRunning())
		{
			m_threadJob.WaitOnResults();
		}
	}

	/// <summary>
	/// Runs on a worker thread: only the data copied before SignalReady may be used.
	/// </summary>
	public void ThreadFunc(object threadInfo)
	{
		SensorThreadData data = (SensorThreadData)threadInfo;
		m_head.UpdateHead_THREAD(data.m_groundNormal);
		m_senses.Update_THREAD(data.m_dt, data.m_sensorsActive);
		// An edge request set on the main thread runs here, after the sensors.
		if (m_levelEdgesJobPending)
		{
			m_levelEdges.GetPoints(m_levelEdgesResults, m_levelEdgesRequirement, m_levelEdgesStart, m_levelEdgesNormal, m_levelEdgesParams[0], m_levelEdgesParams[1], m_levelEdgesParams[2], m_levelEdgesParams[3], m_levelEdgesParams[4]);
			// The flags are set last. The main thread reads them only after WaitForSensorThread.
			m_levelEdgesJobPending = false;
			m_levelEdgesResultsReady = true;
		}
	}

	/// <summary>
	/// The clock the vision results are taken with, or null on frames they are not taken.
	/// </summary>
	protected virtual UpdateTime TakeVisionData()
	{
		m_sensorUpdateTime.Update();
		return m_sensorUpdateTime;
	}

	protected virtual void UpdateSensorUpdateData()
	{
		if (m_visionSensor != null)
		{
			m_visionSensor.updateData.Set(m_head.GetEyePosition(), m_head.GetEyeRotation());
		}
	}

	private void RecordSensedTimes()
	{
		Sensor sensor;
		SensorData data;
		if (!m_senses.GetSensorDataForSensor(Sensor.SensorType.Eyes, out sensor, out data))
		{
			return;
		}
		// Level time, the same clock TimeSensedFor uses.
		float now = Time.timeSinceLevelLoad;
		lock (m_lock)
		{
			foreach (KeyValuePair<SensedObject, SensorData.RealSensorData> pair in data.GetRealSensorData())
			{
				VisionSenseTarget target = pair.Key.visionSenseTarget;
				if (target == null)
				{
					continue;
				}
				// Every target the eyes report counts as in view, whether sensed or not.
				m_lastInstantSensedTime[target] = now;
				if (pair.Value.sensed)
				{
					m_lastSensedTime[target] = now;
					if (!m_sensedSince.ContainsKey(target))
					{
						m_sensedSince[target] = now;
					}
				}
			}
			// Removed after the loop, because removing inside it would break the enumeration.
			m_scratchTargets.Clear();
			foreach (KeyValuePair<VisionSenseTarget, float> pair in m_sensedSince)
			{
				float last;
				// A target not sensed in this update loses its streak, so its next sighting starts
				// from 0.
				if (!m_lastSensedTime.TryGetValue(pair.Key, out last) || last < now)
				{
					m_scratchTargets.Add(pair.Key);
				}
			}
			for (int i = 0; i < m_scratchTargets.Count; i++)
			{
				m_sensedSince.Remove(m_scratchTargets[i]);
			}
		}
	}

	public float TimeSinceSensed(VisionSenseTarget target, float now)
	{
		return TimeSince(m_lastSensedTime, target, now);
	}

	/// <summary>
	/// Since the target was last in view at all, noticed or not.
	/// </summary>
	public float TimeSinceInstantSensed(VisionSenseTarget target, float now)
	{
		return TimeSince(m_lastInstantSensedTime, target, now);
	}

	private float TimeSince(Dictionary<VisionSenseTarget, float> times, VisionSenseTarget target, float now)
	{
		float time;
		lock (m_lock)
		{
			if (target == null || !times.TryGetValue(target, out time))
			{
				// MaxValue for a target never seen, so time-since checks treat it as long ago.
				return float.MaxValue;
			}
		}
		// Subtracted outside the lock, since only the read needs it.
		return now - time;
	}

	/// <summary>
	/// How long this entity has been sensing the other without a break; 0 when it does not sense it.
	/// </summary>
	public float TimeSensedFor(MovingEntity other)
	{
		if (other == null || other.VisionSenseTarget == null)
		{
			return 0f;
		}
		float since;
		lock (m_lock)
		{
			if (!m_sensedSince.TryGetValue(other.VisionSenseTarget, out since))
			{
				return 0f;
			}
		}
		return Time.timeSinceLevelLoad - since;
	}

	public void SetVisionFrustum(VisionSensor.FrustumType frustumType, VisionConeFrustum frustum)
	{
		if (frustumType == VisionSensor.FrustumType.Main)
		{
			// Kept so that Start makes the vision sensor from it if the sensor does not exist yet.
			m_visionConeFrustum = frustum;
		}
		if (m_visionSensor != null)
		{
			m_visionSensor.SetFrustum(frustumType, frustum.m_maxDistance, frustum.m_horizontalFOVDegrees, frustum.m_verticalFOVDegrees);
		}
	}

	protected virtual float ShouldTrackWithEyes(VisionSenseTarget target, VisionSenseTarget.VisibleState targetVisibleState, VisionSensor.FrustumType frustumType)
	{
		// By default the eyes follow AI targets only.
		return target.IsAI() ? 1f : 0f;
	}

	protected virtual bool CanSeeInTheDark()
	{
		return true;
	}

	protected virtual float CircleVisionDistance(VisionSenseTarget target)
	{
		return -1f;
	}

	protected virtual void TimeUntilSensedEyes(SensedObject sensedObject, out float timeUntilNoticed, out float timeUntilSensed)
	{
		// By default a target is noticed and sensed at once.
		timeUntilNoticed = 0f;
		timeUntilSensed = 0f;
	}

	public Vector3 ThreadSafePosition()
	{
		lock (m_lock)
		{
			return m_threadSafePosition;
		}
	}

	public Head GetHead()
	{
		return m_head;
	}

	private Transform GetHeadTransform()
	{
		return m_CharacterDetails != null && m_CharacterDetails.head != null ? m_CharacterDetails.head : transform;
	}

	#endregion

	#region Level edge points

	/// <summary>
	/// Asks for edge points worked out on the sensor thread; false while a request is in flight or
	/// the level has no edges.
	/// </summary>
	public bool SetLevelEdgesGetPointsJob(LevelEdges.PointRequirement pointRequirement, Vector3 referencePosition, Vector3 referenceForwards, float maxXZDistance, float maxYDelta, float maxAngleFromForwardsDegrees, float moveInDistance, float minPointAngleDegrees)
	{
		if (m_levelEdges == null)
		{
			m_levelEdges = FindObjectOfType<LevelEdges>();
		}
		// One request at a time. Another is refused until ThreadFunc has run this one.
		if (m_levelEdges == null || m_levelEdgesJobPending)
		{
			return false;
		}
		// Waited on so the worker is not reading the request while it is written.
		WaitForSensorThread();
		m_levelEdgesRequirement = pointRequirement;
		m_levelEdgesStart = referencePosition;
		m_levelEdgesNormal = referenceForwards;
		m_levelEdgesParams[0] = maxXZDistance;
		m_levelEdgesParams[1] = maxYDelta;
		m_levelEdgesParams[2] = maxAngleFromForwardsDegrees;
		m_levelEdgesParams[3] = moveInDistance;
		m_levelEdgesParams[4] = minPointAngleDegrees;
		m_levelEdgesResultsReady = false;
		// Set last, and the next worker run picks it up.
		m_levelEdgesJobPending = true;
		return true;
	}

	/// <summary>
	/// The results once, when ready; null until then.
	/// </summary>
	public LevelEdges.GetPointsRetArrayContainer GetLevelEdgesGetPointsResults()
	{
		WaitForSensorThread();
		// Results are handed out once, and later calls return null until another request
		// completes. The same container is refilled by the next request.
		if (!m_levelEdgesResultsReady)
		{
			return null;
		}
		m_levelEdgesResultsReady = false;
		return m_levelEdgesResults;
	}

	#endregion

	#region Components and model

	public Health GetHealthComponent()
	{
		return m_HealthComponent;
	}

	public DamageDealer GetDamageDealer()
	{
		DamageDealer damageDealer = GetComponent<DamageDealer>();
		// Added on first use, then found by GetComponent after that.
		return damageDealer != null ? damageDealer : gameObject.AddComponent<DamageDealer>();
	}

	public LineRenderer GetLineRenderer()
	{
		if (m_lineRenderer == null)
		{
			m_lineRenderer = gameObject.AddComponent<LineRenderer>();
			// A newly added renderer starts hidden.
			m_lineRenderer.enabled = false;
		}
		return m_lineRenderer;
	}

	public BasicRand CreateRand()
	{
		BasicRand rand = new BasicRand();
		// Seeded from the base generator once it is set, so every sequence follows its seed.
		// Before that it is seeded from the object's hash.
		rand.Init(m_baseRand != null ? m_baseRand.Range(0, int.MaxValue) : GetHashCode());
		return rand;
	}

	public void SetBaseRand(BasicRand baseRand)
	{
		m_baseRand = baseRand;
	}

	public virtual Collider GetCollider(ColliderType type = ColliderType.Collision)
	{
		return GetComponent<Collider>();
	}

	public virtual void SetCoverColliderState(bool active)
	{
	}

	public virtual void SetIgnoreCollider(Collider col)
	{
		Collider own = GetCollider(ColliderType.Collision);
		if (own != null && col != null)
		{
			Helpers.IgnoreCollision(own, col, true);
		}
	}

	public void AddColliderToRegistry(Collider collider, bool addToColliders)
	{
		if (collider == null)
		{
			return;
		}
		if (!ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider))
		{
			ColliderRegistry<MovingEntity>.RegisterCollider(collider, this);
		}
		if (addToColliders && !m_colliders.Contains(collider))
		{
			m_colliders.Add(collider);
			// Rebuilt only on change, so colliders can hand the array out without allocating.
			m_collidersArray = m_colliders.ToArray();
		}
	}

	public void RemoveColliderFromRegistry(Collider collider, bool removeFromColliders)
	{
		if (collider == null)
		{
			return;
		}
		ColliderRegistry<MovingEntity>.UnregisterCollider(collider);
		if (removeFromColliders && m_colliders.Remove(collider))
		{
			m_collidersArray = m_colliders.ToArray();
		}
	}

	/// <summary>
	/// The capsule height and centre standing (as set up), or crouched behind cover when active.
	/// </summary>
	public void GetColliderHeightAndCenter(bool active, out float height, out float centre)
	{
		// E.g. a standing height of 1.8 gives 1.08 in cover, with the centre at 0.54.
		height = active ? m_standingColliderHeight * kCoverHeightFraction : m_standingColliderHeight;
		centre = height * 0.5f;
	}

	/// <summary>
	/// Swaps the character model to the named prefab under kCharacterModelsPath, keeping the loaded
	/// prefabs for the level. Without forceReload an already loaded model only has its skin applied.
	/// </summary>
	public void SetUpCharacterModel(string model, ModelChangeReason reason, bool forceReload)
	{
		if (string.IsNullOrEmpty(model))
		{
			return;
		}
		// The same model is already in place, so only the skin is applied.
		if (!forceReload && model == m_modelName && m_model != null)
		{
			ApplySkin();
			return;
		}
		GameObject prefab;
		if (!m_loadedModels.TryGetValue(model, out prefab))
		{
			prefab = Resources.Load<GameObject>(kCharacterModelsPath + model);
			m_loadedModels[model] = prefab;
		}
		if (prefab == null)
		{
			Debug.LogWarningFormat("MovingEntity.SetUpCharacterModel - no model {0} for {1} ({2})", model, name, reason);
			return;
		}
		m_ModelSwappingActive = true;
		if (m_model != null)
		{
			// The old ragdoll colliders leave the registry before the model holding them is
			// destroyed.
			RegisterRagdollColliders(false);
			Destroy(m_model);
		}
		m_model = Instantiate(prefab, transform.position, transform.rotation);
		// The world position is kept, so the model sits on the entity.
		m_model.transform.SetParent(transform, true);
		m_modelName = model;
		m_CharacterDetails = m_model.GetComponentInChildren<CharacterDetails>(true);
		ApplyCharacterDetails();
		// The ragdoll comes before the look-at points, which use its root body. The skin comes
		// last, on the finished model.
		AssignRagdoll();
		SetLookAtPoints();
		ApplySkin();
		m_ModelSwappingActive = false;
	}

	private GameObject CreateChild(string childName, Vector3 localPosition)
	{
		GameObject child = new GameObject(childName);
		child.transform.SetParent(transform, false);
		child.transform.localPosition = localPosition;
		return child;
	}

	private void ApplyCharacterDetails()
	{
		if (m_CharacterDetails != null)
		{
			m_CharacterDetails.SetMovingEntity(this);
			m_LowerSpine = m_CharacterDetails.lowerSpine;
			if (m_inventory != null)
			{
				// Held items go in the model's right hand (AI.Start_Setup makes the body bag there next).
				m_inventory.m_RightHand = m_CharacterDetails.RightHandPosition;
			}
			if (m_CharacterDetails.characterMesh != null)
			{
				m_CharacterMeshRenderer = m_CharacterDetails.characterMesh.GetComponent<Renderer>();
			}
			m_head.Init(GetHeadTransform(), GroundNormal());
		}
		m_skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>(true);
		if (m_CharacterMeshRenderer == null)
		{
			m_CharacterMeshRenderer = m_skinnedMeshRenderer;
		}
		m_allRenderersIncludingInactive = GetComponentsInChildren<Renderer>(true);
	}

	protected virtual void ApplySkin()
	{
	}

	protected virtual float GetStartingHealthMultiplier()
	{
		return 1f;
	}

	public void SetCharacterMeshRendererEnabled(bool enabledIn)
	{
		if (m_allRenderersIncludingInactive == null)
		{
			return;
		}
		for (int i = 0; i < m_allRenderersIncludingInactive.Length; i++)
		{
			if (m_allRenderersIncludingInactive[i] != null)
			{
				m_allRenderersIncludingInactive[i].enabled = enabledIn;
			}
		}
	}

	/// <summary>
	/// The ragdoll is every rigidbody under the entity but its own; its colliders are registered
	/// so they can be traced back to the entity.
	/// </summary>
	private void AssignRagdoll()
	{
		// The old colliders leave the registry before the lists are replaced.
		RegisterRagdollColliders(false);
		List<Rigidbody> bodies = new List<Rigidbody>();
		List<Collider> ragdollColliders = new List<Collider>();
		foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>(true))
		{
			// The entity's own rigidbody is not part of the ragdoll.
			if (body != m_RigidBody)
			{
				bodies.Add(body);
				Collider collider = body.GetComponent<Collider>();
				if (collider != null)
				{
					ragdollColliders.Add(collider);
				}
			}
		}
		m_ragdollRigidbodies = bodies.ToArray();
		m_ragdollColliders = ragdollColliders.ToArray();
		// The first body found is the root. GetComponentsInChildren lists parents before their
		// children.
		CharacterRootRigidBody = m_ragdollRigidbodies.Length > 0 ? m_ragdollRigidbodies[0] : null;
		RegisterRagdollColliders(true);
	}

	private void RegisterRagdollColliders(bool register)
	{
		MovingEntityWithRagdollColliderRegistryObject registryObject = register ? new MovingEntityWithRagdollColliderRegistryObject(this) : null;
		for (int i = 0; i < m_ragdollColliders.Length; i++)
		{
			Collider collider = m_ragdollColliders[i];
			if (register)
			{
				m_allRagdollColliders.Add(collider);
				// A collider that is already registered keeps its existing owner.
				if (!ColliderRegistry<MovingEntityWithRagdollColliderRegistryObject>.ColliderIsRegistered(collider))
				{
					ColliderRegistry<MovingEntityWithRagdollColliderRegistryObject>.RegisterCollider(collider, registryObject);
				}
			}
			else
			{
				m_allRagdollColliders.Remove(collider);
				ColliderRegistry<MovingEntityWithRagdollColliderRegistryObject>.UnregisterCollider(collider);
			}
		}
	}

	/// <summary>
	/// On, the ragdoll bodies take over from the animator; off, they are kinematic and their
	/// colliders are off.
	/// </summary>
	public void Ragdoll(bool active)
	{
		for (int i = 0; i < m_ragdollRigidbodies.Length; i++)
		{
			m_ragdollRigidbodies[i].isKinematic = !active;
		}
		for (int i = 0; i < m_ragdollColliders.Length; i++)
		{
			m_ragdollColliders[i].enabled = active;
		}
		// The animator is turned off only when there is a ragdoll to take over.
		if (m_Animator != null && m_ragdollRigidbodies.Length > 0)
		{
			m_Animator.enabled = !active;
		}
	}

	/// <summary>
	/// Pushes the ragdoll body nearest the damage point away from it with the dealer's force.
	/// </summary>
	public void ApplyDeathForce(DamageDealer doneBy)
	{
		if (doneBy == null || doneBy.m_RagdollForce <= 0f || m_ragdollRigidbodies.Length == 0)
		{
			return;
		}
		Rigidbody nearest = null;
		float nearestSqr = float.MaxValue;
		for (int i = 0; i < m_ragdollRigidbodies.Length; i++)
		{
			// Squared distance gives the same order as distance without a square root.
			float sqr = (m_ragdollRigidbodies[i].transform.position - doneBy.m_RagdollForcePosition).sqrMagnitude;
			if (sqr < nearestSqr)
			{
				nearestSqr = sqr;
				nearest = m_ragdollRigidbodies[i];
			}
		}
		// Zero when the point is at the body's centre, and then there is no push.
		Vector3 direction = (nearest.transform.position - doneBy.m_RagdollForcePosition).normalized;
		nearest.AddForce(direction * doneBy.m_RagdollForce, ForceMode.Impulse);
	}

	protected virtual bool UpdateTransformFromRagdoll
	{
		// Dead bodies follow the ragdoll unless the death is animated.
		get { return m_HealthComponent != null && m_HealthComponent.Dead() && !m_AnimateDeath; }
	}

	protected virtual VisionSenseTargetState TargetVisionSenseTargetState()
	{
		if (m_HealthComponent != null && m_HealthComponent.Dead())
		{
			return VisionSenseTargetState.Dead;
		}
		// Dead wins over downed.
		return m_HealthComponent != null && m_HealthComponent.Downed ? VisionSenseTargetState.Downed : VisionSenseTargetState.Alive;
	}

	/// <summary>
	/// Standing, others look for the head and the body; down or dead, for the body on the floor.
	/// AI puts its body bag in the Bagged slot.
	/// </summary>
	private void SetLookAtPoints()
	{
		GameObject head = m_CharacterDetails != null && m_CharacterDetails.head != null ? m_CharacterDetails.head.gameObject : null;
		GameObject body = m_LowerSpine != null ? m_LowerSpine.gameObject : gameObject;
		GameObject floorBody = CharacterRootRigidBody != null ? CharacterRootRigidBody.gameObject : body;
		m_lookAtPoints[(int)VisionSenseTargetState.Alive] = head != null ? new GameObject[] { head, body } : new GameObject[] { body };
		m_lookAtPoints[(int)VisionSenseTargetState.Downed] = new GameObject[] { floorBody };
		m_lookAtPoints[(int)VisionSenseTargetState.Dead] = new GameObject[] { floorBody };
		// A Bagged entry that is already set is kept, so an AI's body bag survives a model swap.
		if (m_lookAtPoints[(int)VisionSenseTargetState.Bagged] == null)
		{
			m_lookAtPoints[(int)VisionSenseTargetState.Bagged] = new GameObject[] { floorBody };
		}
		// Makes the state apply to the arrays just built.
		m_lookAtState = -1;
		UpdateLookAtPoints();
	}

	private void UpdateLookAtPoints()
	{
		int state = (int)TargetVisionSenseTargetState();
		if (state != m_lookAtState && m_visionSenseTarget != null)
		{
			m_visionSenseTarget.m_lookAtPositions = m_lookAtPoints[state];
			m_lookAtState = state;
		}
	}

	public void AddInfoProjector()
	{
		if (m_infoProjector == null)
		{
			m_infoProjector = gameObject.AddComponent<InfoProjector>();
		}
	}

	public void AddShowInfoOfAI()
	{
		AI ai = this as AI;
		if (m_showInfoOfAI == null && ai != null)
		{
			m_showInfoOfAI = gameObject.AddComponent<ShowInfoOfAI>();
			m_showInfoOfAI.Init(ai, true, ShowInfoOfAI.GlobalMode);
		}
	}

	public void RemoveShowInfoOfAI()
	{
		if (m_showInfoOfAI != null)
		{
			Destroy(m_showInfoOfAI);
			m_showInfoOfAI = null;
		}
	}

	#endregion

	#region Movement and state

	public virtual void SetPosition(Vector3 pos)
	{
		transform.position = pos;
		lock (m_lock)
		{
			// Updated at once rather than at the next update, so the worker never reads the old
			// spot.
			m_threadSafePosition = pos;
		}
	}

	public virtual void SetRotation(Quaternion rot)
	{
		transform.rotation = rot;
	}

	/// <summary>
	/// Speed as a fraction of the player's top speed.
	/// </summary>
	public abstract float GetMovementSpeed01();

	public float TimeStationary()
	{
		return m_stationaryTime;
	}

	/// <summary>
	/// A key to give back to EnablePathFinding; path finding runs only while no key is out.
	/// </summary>
	public int DisablePathFinding(string reason)
	{
		int key = m_nextPathFindingKey++;
		m_pathFindingDisablers.Add(key, reason);
		return key;
	}

	public void EnablePathFinding(int key)
	{
		// A key that is unknown or given back twice only warns.
		if (!m_pathFindingDisablers.Remove(key))
		{
			Debug.LogWarningFormat("MovingEntity.EnablePathFinding - unknown key {0} on {1}", key, name);
		}
	}

	public bool PathFindingEnabled()
	{
		return m_pathFindingDisablers.Count == 0;
	}

	public IEnumerable<KeyValuePair<int, string>> PathFindingDisablers()
	{
		// The live dictionary, not a copy.
		return m_pathFindingDisablers;
	}

	public virtual bool NeedToWaitForNextPathBeforeMoving()
	{
		return false;
	}

	public virtual bool CanBeMovedByRichAI()
	{
		return PathFindingEnabled() && m_HealthComponent != null && m_HealthComponent.Alive();
	}

	public virtual bool CanBeRotatedByAI()
	{
		return true;
	}

	public virtual bool Waiting()
	{
		return false;
	}

	public virtual bool SlowWhenNotFacingTarget()
	{
		return true;
	}

	protected virtual void IdleAnimationCheck()
	{
	}

	public virtual bool IsAtStoppingDistance(Vector3 myPos, Vector3 position)
	{
		Vector3 delta = position - myPos;
		delta.y = 0f;
		// Horizontal distance only, so height differences are ignored.
		return delta.magnitude <= GetStoppingDistance(myPos, position);
	}

	public virtual float GetStoppingDistance(Vector3 myPos, Vector3 position)
	{
		return kDefaultStoppingDistance;
	}

	public virtual int GetRoundRobinNumber()
	{
		return 0;
	}

	public bool IsAliveNotDowned()
	{
		return m_HealthComponent != null && m_HealthComponent.Alive() && !m_HealthComponent.Downed;
	}

	public bool IsConsciousNotStunned()
	{
		return IsAliveNotDowned() && !m_HealthComponent.Stunned();
	}

	public bool AliveAndNotBeingTakendown()
	{
		return m_HealthComponent != null && m_HealthComponent.Alive() && !m_TakeDownActive && CurrentEnemyMeleeAttackingUs == null;
	}

	/// <summary>
	/// A shot reaction animation different from the last one given.
	/// </summary>
	public int GetNewReactionValue()
	{
		// Results run 1..3, e.g. a last value of 3 and a draw of 0 give 1 + 3 % 3 = 1.
		int value = 1 + (m_lastReactionValue + (m_baseRand != null ? m_baseRand.Range(0, 2) : 0)) % 3;
		m_lastReactionValue = value;
		return value;
	}

	public void SetLadderStatus(bool climbing, GameObject climbObject)
	{
		m_LadderClimbObject = climbing ? climbObject : null;
		if (m_AnimatedObjComponent != null)
		{
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.LadderInteraction, climbing ? 1 : 0, false);
		}
		if (m_RigidBody != null)
		{
			// No gravity on the ladder, and velocity is cleared so the entity does not slide.
			m_RigidBody.useGravity = !climbing;
			if (climbing)
			{
				m_RigidBody.velocity = Vector3.zero;
			}
		}
	}

	public void SetHeadIK(Vector3 position, HeadIKPriority priority)
	{
		// On a new frame any request is taken. Within one frame, only an equal or higher priority
		// replaces the current one.
		if (m_headIKFrame != Time.frameCount || priority >= m_headIKPriority)
		{
			m_headIKPosition = position;
			m_headIKPriority = priority;
			m_headIKFrame = Time.frameCount;
		}
	}

	protected virtual void OnAnimatorIK(int layerIndex)
	{
		if (m_Animator == null)
		{
			return;
		}
		// A request this frame fades the look in; without one it fades out.
		m_headIKWeight = Mathf.Clamp01(m_headIKWeight + (m_headIKFrame == Time.frameCount ? 2f : -2f) * Time.deltaTime);
		m_Animator.SetLookAtWeight(m_headIKWeight);
		m_Animator.SetLookAtPosition(m_headIKPosition);
	}

	public void AddFootstepVolume(FootstepVolume volume)
	{
		if (!m_footstepVolumes.Contains(volume))
		{
			m_footstepVolumes.Add(volume);
		}
	}

	public void RemoveFootstepVolume(FootstepVolume volume)
	{
		m_footstepVolumes.Remove(volume);
	}

	protected virtual string GetFootStepAudio()
	{
		return "Imp_PlayerFootsteps";
	}

	/// <summary>
	/// Animation event: a foot lands; the surface is the last footstep volume entered.
	/// </summary>
	private void FootStep()
	{
		if (m_AudioManager == null)
		{
			return;
		}
		KeyValuePair<string, AudioParameterValue>[] parameters = null;
		// The last volume entered wins. A destroyed one gives no surface parameter.
		if (m_footstepVolumes.Count > 0 && m_footstepVolumes[m_footstepVolumes.Count - 1] != null)
		{
			parameters = new KeyValuePair<string, AudioParameterValue>[] { new KeyValuePair<string, AudioParameterValue>("Surface", new AudioParameterValue().SetInt((int)m_footstepVolumes[m_footstepVolumes.Count - 1].m_surfaceType)) };
		}
		m_AudioManager.Play(GetFootStepAudio(), AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, true, -1f, 2f, false, true), false, null, null, 1f, 1f, parameters);
	}

	#endregion

	#region Visibility

	public void SetVisionConeColour(Color colour)
	{
		m_visionConeColour = colour;
	}

	public Color GetVisionConeColour()
	{
		return m_visionConeColour;
	}

	/// <summary>
	/// Visible to players, as the vision sense target judges it from the lit volumes.
	/// </summary>
	public bool IsVisible()
	{
		return m_visionSenseTarget == null || m_visionSenseTarget.cachedVisibleState == VisionSenseTarget.VisibleState.Visible;
	}

	/// <summary>
	/// Outlines are only drawn for entities on a layer the camera draws.
	/// </summary>
	public bool StandardShaderSwapCheck(int cullingMask)
	{
		// A bit test of the layer cached in DUOLateUpdate, e.g. layer 9 needs bit 512.
		return (cullingMask & (1 << m_cachedLayer)) != 0;
	}

	public bool StandardOverdrawCheck(int layer)
	{
		return m_cachedLayer == layer;
	}

	public bool StandardPreShaderSwapCheck(CameraBase camera)
	{
		return Helpers.IsInGameplayScene() && gameObject.activeInHierarchy;
	}

	/// <summary>
	/// True when something solid lies between the camera's target and this entity.
	/// </summary>
	public bool VisibleBehindObjectShaderSwapper_ShouldSwap(CameraBase camera, GameObject cameraTarget)
	{
		if (cameraTarget == null || cameraTarget == gameObject)
		{
			return false;
		}
		// Both ends are raised by 1, so the ray runs above the floor.
		Vector3 from = cameraTarget.transform.position + Vector3.up;
		Vector3 to = transform.position + Vector3.up;
		RaycastHit hit;
		// A hit on this entity's own collider does not count as hiding it.
		return Physics.Raycast(from, to - from, out hit, (to - from).magnitude, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) && GetMovingEntityColliderBelongsTo(hit.collider) != this;
	}

	public void SetVisibleBehindObject(Camera camera)
	{
		if (camera != null)
		{
			m_visibleBehindObjectFrame[camera] = Time.frameCount;
		}
	}

	public bool GetVisibleBehindObject(Camera camera)
	{
		int frame;
		// A mark counts for its own frame and the next, so a mark made late in one frame still
		// shows in the next.
		return camera != null && m_visibleBehindObjectFrame.TryGetValue(camera, out frame) && Time.frameCount - frame <= 1;
	}

	#endregion

	#region Interfaces

	public virtual void HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
	{
		// Only damage shows the health display, healing does not.
		if (newHealth < oldHealth && m_infoProjector != null)
		{
			m_infoProjector.RequestDisplayHealth();
		}
	}

	Collider ITrackable.GetTrackableCollider()
	{
		return GetCollider(ColliderType.Collision);
	}

	int IMultiFloorLayer.GetObjectLayer()
	{
		return gameObject.layer;
	}

	int IMultiFloorLayer.GetFloorLayer()
	{
		// The floor under the entity, or its own layer when no ground was found.
		return groundInfo.collider != null ? groundInfo.collider.gameObject.layer : gameObject.layer;
	}

	int IMultiFloorLayer.GetCachedObjectLayer()
	{
		return m_cachedLayer;
	}

	int IMultiFloorLayer.GetCachedFloorLayer()
	{
		return m_cachedFloorLayer;
	}

	#endregion
}
