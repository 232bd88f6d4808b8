/*
 * Runs one networked door: its lock colour (Green, Yellow, Red or Black), the trigger conditions
 * players and AI use on it, its swing animation, auto-close, and breaking into hinged physics
 * pieces that later fade out. Start registers the door in a static lookup, caches the physics
 * pieces and outlines, then DoInitialization clones materials and finds the child trigger
 * components. Each update, ReconfigureDoorType re-applies outline colours and trigger conditions
 * whenever m_doorType has changed, and DoorSwingControl turns the leaves in fixed update. Opening
 * goes through SetDoorAnimateRPC into RPC_SetDoorAnimateFlag, which sets the swing state,
 * DoorIsOpen and the look from SetDoorState. Type changes go through SetDoorType, SetDoorTypeRPC
 * and RPC_SetDoorType, and after each swing the master client rebroadcasts DoorIsOpen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using static Keys;
using UnityEngine;
using Pathfinding;

using Gameplay;
using Items.PlayerItems;
using UI.PlayerHUD;

[RequireComponent (typeof(NetView))]
public class Door : GenericDeterministicUpdateObject, IPunObservable, IHealthListener, IRandContainer {
	/// <summary>
	/// HealthBreakDoor searches these entries to match each disabled door object with its physics
	/// door, so stuck items can be moved onto the piece that replaces it.
	/// </summary>
	public CorrespondingDoors[] m_AllCorrespondingDoorsComponent = new CorrespondingDoors[0];

	[System.Serializable]
	public enum DoorInteractionType {
		DoorPick,			
		DoorKick
	}
	
	[System.Serializable]
	public enum DoorConstructionMaterialType {
		Wood,
		Metal
	}
	
	[System.Serializable]
	public enum OpenDirectionType {
		Dynamic,
		OpenOutwards,
		OpenInwards
	}

	public enum DoorMaterialType {
		Junkyard,
		Bank,
		Den,
		Tower,
		Mansion,
	}

	public enum DoorModelType {
		Door,
		Gate,
		Toilet
	}

	public enum DoorMaterialVariant {
		Variant1,
		Variant2
	}

	public enum DoorType { Green, Red, Yellow, Black}
	public const PlayerControls.ActionMapEntry YellowDoorKickKey = PlayerControls.ActionMapEntry.KickDoor;

	/// <summary>
	/// Swing lengths in seconds. A kicked Yellow door uses the short one. The base value is also
	/// written into the hinge spring strength when the door breaks.
	/// </summary>
	private const float m_totalTimeToOpenKick = 0.25f;
	private const float m_totalTimeToOpenBase = 0.6f;

	/// <summary>
	/// Animated door leaves. Each one needs a BoxCollider, a Rigidbody and a MeshRenderer, and is
	/// registered in m_AllDoors. Leaf 0 turns by +angle and every other leaf by -angle, which
	/// mirrors double gates.
	/// </summary>
	public GameObject[] m_DoorObjects;
	public GameObject[] m_doorOutlineRenderObjects;
	public GameObject[] m_blackDoorBars;
	public GameObject[] m_disableDoorObjects;
	public GameObject m_DoorFrame;
	/// <summary>
	/// Hinged pieces switched on when the door breaks. Each needs a Rigidbody, Collider, HingeJoint
	/// and DoorHingeInfo, plus a DeathVolume in its children, which HealthBreakDoor uses without a
	/// null check.
	/// </summary>
	public GameObject[] m_physicsDoors;
	private Rigidbody[] m_physicsDoorsRigidbodies;
	private MultiFloorIgnoreRaycastNoProjector[] m_doorProjectors;
	public BoxCollider[] m_doorRagdollColliders;
	public GameObject m_Distraction;

	private Collider[] m_DoorFrameCollisions;
	
	private AIManager m_aiManager;
	private UserManager m_userManager;
	private Rand m_random;

	[HideInInspector] public BoxCollider[] m_doorBoxColliders { get; private set; }
	private Rigidbody[] m_DoorObjsRigidBodies;

	/// <summary>
	/// Items stuck to a leaf. Breaking moves them onto the physics pieces, and fading waits for
	/// sticky distractions among them to finish.
	/// </summary>
	private List<StuckItem> m_StuckItems = new List<StuckItem>();

	/// <summary>
	/// Records the pair as given. The same item may be added more than once.
	/// </summary>
	public void AddStuckItem(GameObject door, Item item)
	{
		StuckItem newStuckItem = new StuckItem();
		newStuckItem.m_Door = door;
		newStuckItem.m_Item = item;
		m_StuckItems.Add(newStuckItem);
	}

	// Door params
	public DoorConstructionMaterialType m_constructionMaterial = DoorConstructionMaterialType.Wood;
	public DoorMaterialType m_DoorMaterialType = DoorMaterialType.Tower;

	public DoorMaterialVariant m_DoorMaterialVariant = DoorMaterialVariant.Variant1;
	public DoorModelType m_DoorModelType = DoorModelType.Door;

	public DoorType m_doorType = DoorType.Black;

	public TriggerParams.TriggerRequirement[] m_triggerRequirements;
	public GameObject[] m_additionalTargets;
	
	public float m_yellowHoldTime = 2f;
	public float m_yellowToggleTime = 2f;
	private TriggerParams.TriggerRequirement[] m_YellowDoorRequirements;

	/// <summary>
	/// The door type, as an int, that ReconfigureDoorType last applied. DoInitialization sets it to
	/// -1, which no DoorType value equals, so the first reconfigure always runs.
	/// </summary>
	private int m_appliedDoorType;
	
	/// <summary>
	/// Maps the door root and every leaf to their Door, so collision code can go from a hit object
	/// to the door. Dictionary.Add throws on a key already present, so a leaf can belong to only
	/// one door, and OnDestroy must remove the entries.
	/// </summary>
	public static Dictionary<GameObject, Door> m_AllDoors = new Dictionary<GameObject, Door>();
	private MeshRenderer[] m_doorMeshRenderers;
	private List<MeshRenderer> m_physicsDoorsRenderers = new List<MeshRenderer>();

	// Trigger bits.
	private TriggerCollider m_playerTriggerCollider;
  private TriggerCollider m_aiTriggerCollider;

  private DoorVisibilityTriggerTarget m_playerTriggerTarget;
  private TriggerConditionComponent m_AITriggerTarget;
	private NavmeshCut m_NavMeshcut;
	private bool m_initDone;

	public TriggerCollider AITriggerCollider { get { return this.m_aiTriggerCollider; } }
	/// <summary>
	/// True once FindComponents has found a TriggerCollider on a child named Player_Trigger.
	/// </summary>
	public bool UseNewTriggers { get { return this.m_playerTriggerCollider != null; } }

	public override bool DoFixedUpdate { get { return true; } }
	public override bool DoLateUpdate { get { return false; } }
	public override bool DoUpdate { get { return true; } }
	
	// Door swinging info
	private bool m_isSwinging = false;
	/// <summary>
	/// Signed target angle in degrees for the current swing. It comes from the RPC, so every client
	/// animates toward the same value.
	/// </summary>
	private float m_openTargetAngle = 0.0f;
	/// <summary>
	/// Chooses the sign of the opening angle: fixed outward (+), fixed inward (-), or based on
	/// which side the activator stands.
	/// </summary>
	public OpenDirectionType m_doorDirectionType = OpenDirectionType.OpenOutwards;
	/// <summary>
	/// Runtime swing state, flipped after each swing ends. OpenOutwards means the next swing goes
	/// from 0 to the target (opening), and OpenInwards means it goes back to 0 (closing).
	/// </summary>
	public OpenDirectionType m_doorOpenDirection = OpenDirectionType.OpenOutwards;
	private float m_openTargetBaseAngle = 85f;
	
	/// <summary>
	/// Swing duration in use. DoorSwingBegin resets it to the base value and shortens it for kicks.
	/// </summary>
	private float m_totalTimeToOpen = m_totalTimeToOpenBase;
	private float m_swingTime = 0.0f;
	/// <summary>
	/// The rotation already applied in the current swing. DoorSwingControl turns the bodies only by
	/// the difference from this each step.
	/// </summary>
	private float m_previousRotation = 0.0f;
	/// <summary>
	/// Once a kick starts a short swing, later activations no longer reverse it mid-swing.
	/// </summary>
	private bool m_doorBreakingOpen = false;

	private RenderOutline[] m_renderOutlines;

	private Material m_doorMaterialNormal;
	private Material m_doorMaterialTransparent;

	private bool m_beingInteractedWithByPlayer =  false;

	private AudioManager m_audioManager;

	//store last player data
	private PlayerControl m_lastPlayerInteracting;
	private DoorInteractionType m_lastInteractionType;

	public bool BeingInteractedWithByPlayer
	{
		get { return m_beingInteractedWithByPlayer; }
		set { m_beingInteractedWithByPlayer = value; }
	}

	public PlayerControl LastPlayerInteracting
	{
		get { return m_lastPlayerInteracting; }
		set { m_lastPlayerInteracting = value; }
	}

	public DoorInteractionType LastInteractionType
	{
		get { return m_lastInteractionType; }
		set { m_lastInteractionType = value; }
	}

	public GameObject m_doorwayAudioPoint;

	// Player and AI indicator
	[HideInInspector]
	public bool DoorIsOpen { get; set; }

	public bool DoorIsTransitioningState { get { return m_isSwinging; } }

	public Health m_Health { get; set; }

	private NetView m_netView;

	public NetView GetNetView()
	{
		return m_netView;
	}

	public bool DEBUG_THIS_DOOR;

	/// <summary>
	/// Auto-close start time, taken from realtimeSinceStartup. The delay is static, so a tuneable
	/// load changes it for every door.
	/// </summary>
	private float m_doorAutoCloseTimeStamp = 0.0f;
	private static float m_doorAutoCloseTime = 1.0f;
	private bool m_doorShouldAutoClose;

	/// <summary>
	/// Hold times for the Yellow door's lockpick and kick prompts. They are static and filled from
	/// level tuneables.
	/// </summary>
	private static float m_yellowDoorKickTime = 0.0f;
	private static float m_yellowDoorPickTime = 0.0f;

	/// <summary>
	/// Exists only so that its static constructor subscribes to LevelData.OnTuneablesLoaded. Every
	/// tuneables load then overwrites the static timing fields shared by all doors.
	/// </summary>
	private class TuneablesUpdater
	{
		public TuneablesUpdater()
		{}

		static TuneablesUpdater()
		{
			LevelData.OnTuneablesLoaded += LevelData_OnTuneablesLoaded;
		}

		private static void LevelData_OnTuneablesLoaded(LevelData levelData)
		{
			if (levelData != null)
			{
				levelData.TryGetValue<float>("RadialLengths/YellowDoorPicked", out m_yellowDoorPickTime);
				levelData.TryGetValue<float>("RadialLengths/YellowDoorKicked", out m_yellowDoorKickTime);
				levelData.TryGetValue<float>("DoorTuneables/DoorAutoCloseTime", out m_doorAutoCloseTime);
			}
		}
	}
	/// <summary>
	/// Creating an instance here runs the static constructor above when Door's own statics
	/// initialise, so the subscription is made once.
	/// </summary>
	private static TuneablesUpdater m_tuneablesUpdater = new TuneablesUpdater();

	#region TRIGGERING
	public TriggerCondition m_redCondition = new TriggerCondition();
	/// <summary>
	/// Every door condition name starts with this prefix. ReconfigureTriggerConditions relies on it
	/// to strip old door conditions before adding the new one.
	/// </summary>
	public const string door_prefix = "dr";

	public const string GreenCondName = "drGreen";
	public const string YellowPickLockCondName = "drYellowPickLock";
	public const string YellowKickDoorCondName = "drYellowKick";
	public const string RedCondName = "drRed";
	#endregion

	/// <summary>
	/// Sets defaults before Unity applies serialized values. The single trigger requirement is the
	/// one SyncRedTriggerRequirementsToRedConditionV1 reads at index 0. The red condition starts as
	/// a player button press with a 2 second hold.
	/// </summary>
	public Door()
	{
		m_triggerRequirements = new TriggerParams.TriggerRequirement[1];
		m_triggerRequirements[0] = new TriggerParams.TriggerRequirement();
		m_redCondition = new TriggerCondition();
		m_redCondition.m_conditionName = RedCondName;
		m_redCondition.m_triggerType = TriggerCondition.TriggerType.ButtonPress;
		m_redCondition.m_triggerBy = TriggerCondition.TriggerBy.Player;
		m_redCondition.HoldTime = 2f;
	}
	
	/// <summary>
	/// One slot shared by every door. SetMaterialAudioParam overwrites slot 0 just before each
	/// damage sound uses it.
	/// </summary>
	private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

	/// <summary>
	/// Creates the Rand lazily and binds it to this door. DestroyRand disposes it and clears the
	/// field, so InitialiseRand can run again.
	/// </summary>
	void IRandContainer.InitialiseRand()
	{
		if (m_random == null)
		{
			m_random = new Rand();
			m_random.Init(this);
		}
	}

	void IRandContainer.DestroyRand()
	{
		if (m_random != null)
		{
			m_random.Dispose();
			m_random = null;
		}
	}

	/// <summary>
	/// Order matters: registration, health listener, physics piece info, leaf components, outlines
	/// (SetupOutlineObjects sizes the array that the keypad code below fills), and finally
	/// DoInitialization, which needs the leaves and physics doors.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		m_audioManager = (AudioManager)PersistentScripts.AudioManager;

		for (int i = 0; i < m_DoorObjects.Length; i++)
			m_AllDoors.Add(m_DoorObjects[i], this);

		m_AllDoors.Add(gameObject, this);

		// A Health must exist on this object or a child, because the next line calls into it.
		m_Health = gameObject.GetComponentInChildren<Health>();
		m_Health.AddHealthChangeListener(this);

		// PhysicsDoorInfo is a struct, so each field below is written in place through the array
		// index rather than through a copy.
		PhysicsDoorInfoList = new PhysicsDoorInfo[m_physicsDoors.Length];
		for (int i = 0; i < m_physicsDoors.Length; i++)
		{
			GameObject o = m_physicsDoors[i];
			PhysicsDoorInfoList[i].doorRigidBody = o.GetComponent<Rigidbody>();
			PhysicsDoorInfoList[i].doorCollider = o.GetComponent<Collider>();
			PhysicsDoorInfoList[i].doorHinge = o.GetComponent<HingeJoint>();

			DoorHingeInfo hingeInfo = o.GetComponent<DoorHingeInfo>();
			PhysicsDoorInfoList[i].maxForwardSwing = hingeInfo.m_ForwardSwingCap;
			PhysicsDoorInfoList[i].maxBackwardsSwing = hingeInfo.m_BackwardsSwingCap;

			// includeInactive is true, so the DeathVolume is found even while the piece is
			// inactive.
			DeathVolume dv = o.GetComponentInChildren<DeathVolume>(true);
			if (dv != null)
				PhysicsDoorInfoList[i].deathVolume = dv;
		}

		m_DoorFrameCollisions = m_DoorFrame.GetComponents<Collider>();

		// NET_ID
		if (m_netView == null)
		{
			m_netView = GetComponent<NetView>();

			if (m_netView != null && m_netView.netViewID != 0 && DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetViewID))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetViewID, "Door: {0} - NetView = {1} - ViewID = {2}", gameObject.ToString(), m_netView.ToString(), m_netView.netViewID);
			}
		}

		// Each leaf gets a projector component, switched off here. SetDoorState enables it only
		// while the door is swinging.
		if (m_DoorObjects.Length > 0)
		{
			m_doorProjectors = new MultiFloorIgnoreRaycastNoProjector[m_DoorObjects.Length];
			m_doorBoxColliders = new BoxCollider[m_DoorObjects.Length];
			m_DoorObjsRigidBodies = new Rigidbody[m_DoorObjects.Length];
			for (int i = 0; i < m_DoorObjects.Length; i++) {
				m_doorProjectors[i] = m_DoorObjects[i].AddComponent<MultiFloorIgnoreRaycastNoProjector>();
				m_doorProjectors[i].enabled = false;
				m_doorBoxColliders[i] = m_DoorObjects[i].GetComponent<BoxCollider> ();
				m_DoorObjsRigidBodies [i] = m_DoorObjects [i].GetComponent<Rigidbody> ();
			}
		}

		// Bars are switched on for Black doors here. DoInitialization sets them again for every
		// type.
		if (m_doorType == DoorType.Black)
		{
			foreach(GameObject barObj in m_blackDoorBars)
			{
				barObj.SetActive(true);
			}
		}

		SetupOutlineObjects();

		// Keypad outlines go in the slots after the door outline objects: the main keypad first,
		// then each additional keypad in order.
		int outlineIndex = m_doorOutlineRenderObjects.Length;
		if (m_redCondition.m_doorKeypad != null)
		{
			m_redCondition.m_doorKeypad.Init(this);
			// The main keypad is coloured like the door. Additional keypads use the overload that
			// fixes their outline type to DoorGreen.
			AddRenderOutlineToObject(m_redCondition.m_doorKeypad.gameObject, outlineIndex, m_redCondition.m_doorKeypad.m_enableOverDrawOutline);
			outlineIndex++;
		}
		
		if (m_redCondition.m_additionalDoorKeypads != null && m_redCondition.m_additionalDoorKeypads.Count() > 0)
		{
			foreach (DoorKeypad additionalDoorKeypad in m_redCondition.m_additionalDoorKeypads)
			{
				additionalDoorKeypad.Init(this);
				AddRenderOutlineToObject(additionalDoorKeypad.gameObject, outlineIndex, RenderOutline.Type.DoorGreen, additionalDoorKeypad.m_enableOverDrawOutline);
				outlineIndex++;
			}
		}

		// When the red condition needs a collectable class, every off-screen indicator under the
		// door shows that class's sprite texture.
		if (m_redCondition.m_CollectableClassType != TriggerCondition.CollectableClassType.none)
		{
			OffScreenIndicator[] indicators = this.gameObject.GetComponentsInChildren<OffScreenIndicator>();
			System.Enum keyClassType = Keys.KeyClassTypeCache.Get((int)m_redCondition.m_CollectableClassType);
			Sprite offscreenIndicatorSprite = EnumHelpers.GetAttribute<Keys.KeyClassTypeAttribute>(ref keyClassType).OffscreenIndicatorSprite;
			foreach (OffScreenIndicator indicator in indicators)
			{
				indicator.m_texture = offscreenIndicatorSprite.texture;
			}
		}
		
		DoInitialization();
	}

	/// <summary>
	/// Sizes m_renderOutlines for the door outline objects plus every keypad, but fills only the
	/// door slots. For example, 2 outline objects, a main keypad and 3 additional keypads give 6
	/// slots; 0 and 1 are filled here and 2 to 5 in Start. With no outline objects and no keypads
	/// the array stays null, which ForceDoorInitialisation tests for.
	/// </summary>
	private void SetupOutlineObjects()
	{
		if (m_doorOutlineRenderObjects.Length > 0 || m_redCondition.m_doorKeypad != null || (m_redCondition.m_additionalDoorKeypads != null && m_redCondition.m_additionalDoorKeypads.Count() > 0))
		{
			int additionalOutlines = 0;
			if (m_redCondition.m_doorKeypad != null)
			{
				additionalOutlines++;
			}
		
			if (m_redCondition.m_additionalDoorKeypads != null && m_redCondition.m_additionalDoorKeypads.Count() > 0)
			{
				additionalOutlines += m_redCondition.m_additionalDoorKeypads.Count();
			}
		
			m_renderOutlines = new RenderOutline[m_doorOutlineRenderObjects.Length + additionalOutlines];
			for (int i = 0; i < m_doorOutlineRenderObjects.Length; ++i)
			{
				GameObject outlineObject = m_doorOutlineRenderObjects[i];
				// Null entries are skipped and leave their slot null, which
				// SetRenderOutlineColorOfDoor tolerates.
				if (outlineObject != null)
				{
					AddRenderOutlineToObject(outlineObject, i);
				}
			}
		}
	}
	
	/// <summary>
	/// Removes the ragdoll callback and clears the flag, so DoorAutoCloseControl registers it again
	/// once the door updates again.
	/// </summary>
	protected override void OnDisable()
	{
		if(m_aiTriggerCollider != null)
		{
			m_aiTriggerCollider.UnregisterRagDollLeftColliderCallBack(SetDoorAutoClosing);
			m_hasSetUpDoorCloseDelgate = false;
		}

		base.OnDisable();
	}

	/// <summary>
	/// Destroys the per-door material instances created in DoInitialization and through
	/// renderer.material, unregisters the root and each leaf from m_AllDoors, and stops listening
	/// to health.
	/// </summary>
	protected override void OnDestroy()
	{
		if(m_needToDestroyDoorRendererMaterials)
		{
			foreach (MeshRenderer physDoorRenderer in m_physicsDoorsRenderers)
			{
				Destroy(physDoorRenderer.material);
			}

			m_needToDestroyDoorRendererMaterials = false;
		}

		if(m_needToDestroydoorMeshRendererMaterials)
		{
			foreach (MeshRenderer doorRenderer in m_doorMeshRenderers)
			{
				Destroy(doorRenderer.material);
			}
			
			m_needToDestroydoorMeshRendererMaterials = false;
		}
		
		if (m_AllDoors.ContainsKey(gameObject))
			m_AllDoors.Remove(gameObject);

		for (int i = 0; i < m_DoorObjects.Length; i++)
		{
			GameObject door = m_DoorObjects[i];
			if (m_AllDoors.ContainsKey(door))
				m_AllDoors.Remove(door);
		}

		if (m_Health != null)
			m_Health.RemoveHealthChangeListener(this);

		if (m_doorMaterialNormal != null) {
			Destroy(m_doorMaterialNormal);
			m_doorMaterialNormal = null;
		}
		
		if (m_doorMaterialTransparent != null) {
			Destroy(m_doorMaterialTransparent);
			m_doorMaterialTransparent = null;
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Returns null for any object that no door has registered.
	/// </summary>
	public static Door GetDoorFromCollision(GameObject obj)
	{
		Door door = null;
		m_AllDoors.TryGetValue(obj, out door);
		return door;
	}

	/// <summary>
	/// Also sets the outline colour and enabled state from the door type. The overload below sets a
	/// fixed type and leaves enabled alone.
	/// </summary>
	private void AddRenderOutlineToObject(GameObject outlineObject, int index, bool overdraw = false)
	{
		// Outline renderer.
		RenderOutline ro = outlineObject.GetComponent<RenderOutline>();
		if (ro == null)
		{
			ro = outlineObject.AddComponent<RenderOutline>();
		}
		if (ro != null)
		{
			ro.m_overdraw = overdraw;
			ro.m_renderOnlyWhenInSightOfPlayer = false;
			SetRenderOutlineColorOfDoor(ro);
			m_renderOutlines[index] = ro;
		}
	}

	private void AddRenderOutlineToObject(GameObject outlineObject, int index, RenderOutline.Type renderType, bool overdraw = false)
	{
		// Outline renderer.
		RenderOutline ro = outlineObject.GetComponent<RenderOutline>();
		if (ro == null)
		{
			ro = outlineObject.AddComponent<RenderOutline>();
		}
		if (ro != null)
		{
			ro.m_overdraw = overdraw;
			ro.m_renderOnlyWhenInSightOfPlayer = false;
			ro.m_type = renderType;
			m_renderOutlines[index] = ro;
		}
	}

	/// <summary>
	/// Guarded by m_initDone, so both Start and ForceDoorInitialisation can call it. Junkyard doors
	/// of model Door add a variant folder. Junkyard, Door, Variant1 gives "Materials/Door
	/// Materials/Junkyard/Door/Variant1/Door_Junkyard_", and Bank, Gate gives "Materials/Door
	/// Materials/Bank/Gate/Gate_Bank_", before "Normal" or "Transparent" is appended.
	/// </summary>
	public void DoInitialization()
	{
		if (!m_initDone)
		{
			m_initDone = true;
			// Initialise materials
			string materialTypeAsString = m_DoorMaterialType.ToString();
			
			string doorModelType = m_DoorModelType.ToString();
			string variant = "/";
			if(m_DoorModelType == DoorModelType.Door && m_DoorMaterialType == DoorMaterialType.Junkyard)
			{
				variant = "/" + m_DoorMaterialVariant + "/";
			}
			
			string materialsString = "Materials/Door Materials/" + materialTypeAsString + "/" + doorModelType +variant + doorModelType + "_" + materialTypeAsString + "_";
			
			DoorMaterials materials;
			// Loaded materials are cached statically by path and shared. Instantiate then gives
			// this door its own copies, so its alpha changes never reach other doors.
			if (!m_doorMaterialCollection.TryGetValue(materialsString, out materials))
			{
				var normal = Resources.Load<Material>(materialsString + "Normal");
				var transparent = Resources.Load<Material>(materialsString + "Transparent");
				materials = new DoorMaterials(normal, transparent);
				m_doorMaterialCollection.Add(materialsString, materials);
			}
			materials.Instantiate(ref m_doorMaterialNormal, ref m_doorMaterialTransparent);

			// DOOR MESH
			m_doorMeshRenderers = new MeshRenderer[m_DoorObjects.Length];
			if(m_DoorObjects.Length > 0)
			{
				for(int i = 0; i < m_DoorObjects.Length; i++)
				{
					m_doorMeshRenderers[i] = m_DoorObjects[i].GetComponent<MeshRenderer>();
					m_doorMeshRenderers[i].material = m_doorMaterialNormal;
					m_needToDestroydoorMeshRendererMaterials = true;
				}
			}
			
			// Collects every renderer under each physics piece, inactive ones included, so fading
			// can recolour all of them.
			m_physicsDoorsRigidbodies = new Rigidbody[m_physicsDoors.Length];

			for(int i = 0; i < m_physicsDoorsRigidbodies.Length; i++)
			{
				m_physicsDoorsRigidbodies[i] = m_physicsDoors[i].GetComponent<Rigidbody>();

				MeshRenderer[] kidsMeshRenderer = m_physicsDoors[i].GetComponentsInChildren<MeshRenderer>(true);
				foreach(MeshRenderer mesh in kidsMeshRenderer)
				{
					m_physicsDoorsRenderers.Add(mesh);
					mesh.material = m_doorMaterialNormal;
					m_needToDestroyDoorRendererMaterials = true;
				}
			}


			if(m_doorType == DoorType.Black)
			{
				foreach(GameObject barObj in m_blackDoorBars)
				{
					barObj.SetActive(true);
				}
			}
			else
			{
				foreach(GameObject barObj in m_blackDoorBars)	
				{
					barObj.SetActive(false);
				}
			}


			// Moves ragdoll colliders to the Ignore Raycast layer.
			int doorRagdollLayer = LayerMask.NameToLayer("Ignore Raycast");
			for(int j = 0; j < m_doorRagdollColliders.Length; j++)
			{
				m_doorRagdollColliders[j].gameObject.layer = doorRagdollLayer;
			}

			m_appliedDoorType = -1;
			FindComponents();

			#region TRIGGERING

			SyncRedTriggerRequirementsToRedCondition();

			#endregion
		}
	}

	void FindComponents()
	{
    // Looks up children by the names Player_Trigger and AI_Trigger. The AI manager is fetched only
    // in play mode and stays null in the editor.
    m_playerTriggerCollider = this.transform.Find<TriggerCollider>("Player_Trigger");
    m_aiTriggerCollider = this.transform.Find<TriggerCollider>("AI_Trigger");

    m_playerTriggerTarget = this.transform.Find<DoorVisibilityTriggerTarget>("Player_Trigger");
    m_AITriggerTarget = this.transform.Find<TriggerConditionComponent>("AI_Trigger");
    m_NavMeshcut = this.GetComponent<NavmeshCut>();
    m_aiManager = Application.isPlaying ? (AIManager)PersistentScripts.AIManager : null;
    m_userManager = UserManager.Instance;
	}

  /// <summary>
  /// The swing is advanced in fixed update because it turns the leaf Rigidbodies with MoveRotation.
  /// </summary>
  public override void DUOFixedUpdate()
	{
		base.DUOFixedUpdate();
		if (m_DoorObjects.Length > 0) {
			DoorSwingControl ();
		}
	}
	public override void DUOUpdate()
	{
		base.DUOUpdate ();
		// Type changes are applied only during the execution phase. Until then a new m_doorType
		// waits here.
		if(GameLogic.GameplayPhase == GameLogic.Phase.Execution) {
			ReconfigureDoorType();
		}
		DoorAutoCloseControl();

		TrophyKillCheck();

		BrokenDoorsUpdate();

		// Makes sure that online doors state is always relevant.
		MaintainOnlineDoorState();
		
		if(m_DoorsCanFade)
		DoorFade();
	}

	/// <summary>
	/// When set, the master client sends DoorIsOpen to others once Time.time passes the stored time
	/// plus 0.5 seconds.
	/// </summary>
	private float m_LastChangedStateTime = 0.0f;
	private bool m_CanSendStateChanged = false;
	private float m_LastChangedStateTimeAmount = 0.5f;

	/// <summary>
	/// Armed when a swing ends on the master client. For example, a swing ending at t=10.0 is
	/// broadcast on the first update after t=10.5, and the stored time is then reset.
	/// </summary>
	private void MaintainOnlineDoorState()
	{
		if (PhotonNetwork.isMasterClient && m_CanSendStateChanged && Time.time > m_LastChangedStateTime + m_LastChangedStateTimeAmount && m_netView != null)
		{
			m_netView.RPC("RPC_MaintainDoorNetworkState", NetTargets.Others, DoorIsOpen);
			m_CanSendStateChanged = false;
			m_LastChangedStateTime = 0.0f;
		}
	}

  #region BROKEN_DOORS_BITS
  private bool m_DoorsBroken = false;
  private bool m_KeepRigidBodiesAwake = false;
  private float m_RigidbodySleepTimer = 0.0f;
  /// <summary>
  /// After a break, the physics pieces are kept awake for 15 seconds.
  /// </summary>
  private float m_RigidbodySleepTime = 15.0f;
  private float m_FadeStartTimer = 0.0f;
  private float m_FadeTimer = 0.0f;
  /// <summary>
  /// Fading becomes possible 4 seconds after the break, and the alpha starts dropping 2.5 seconds
  /// after that.
  /// </summary>
  private float m_FadeStartTime = 4.0f;
  private float m_FadeTimeAmount = 2.5f;
  private bool m_FadeColliderIgnoreSet = false;
  private bool m_DoorsCanFade = false;
  private bool m_needToDestroydoorMeshRendererMaterials;
  private bool m_needToDestroyDoorRendererMaterials;
  private PhysicsDoorInfo[] PhysicsDoorInfoList;
  private bool m_CheckDoors = false;
  private DamageDealer m_BrokenDoorsDamageDealer = null;

  struct PhysicsDoorInfo
  {
    public Rigidbody doorRigidBody;
    public Collider doorCollider;
    public HingeJoint doorHinge;
    public float maxForwardSwing;
    public float maxBackwardsSwing;
    public DeathVolume deathVolume;
  }

  struct StuckItem
  {
    public GameObject m_Door;
    public Item m_Item;
  }

  /// <summary>
  /// Each frame while the keep-awake flag is set, the timer advances and every physics piece is
  /// woken, so hinges keep swinging instead of sleeping. Once the 4 second start delay has passed,
  /// fading is allowed only when the count below is 0.
  /// </summary>
  private void BrokenDoorsUpdate()
  {
    if (m_KeepRigidBodiesAwake)
    {
      if (m_RigidbodySleepTimer < m_RigidbodySleepTime)
      {
        m_RigidbodySleepTimer += Time.deltaTime;

        foreach (var info in PhysicsDoorInfoList)
          info.doorRigidBody.WakeUp();
      }
      else
      {
        m_KeepRigidBodiesAwake = false;
      }
    }

    if (m_DoorsBroken)
    {
      if (m_FadeStartTimer < m_FadeStartTime)
      {
        m_FadeStartTimer += Time.deltaTime;
      }
      else
      {
        if (m_StuckItems.Count > 0)
        {
          // Counts stuck sticky distractions whose m_finished is still false. Any other kind of
          // stuck item never blocks fading.
          int numFinished = 0;
          for (int i = 0; i < m_StuckItems.Count; i++)
          {
            StickyDistraction stickyDistraction = m_StuckItems[i].m_Item as StickyDistraction;
            if (stickyDistraction != null && !stickyDistraction.m_finished)
            {
              numFinished++;
            }
          }
          if (numFinished == 0)
          {
            m_DoorsCanFade = true;
          }
        }
        else
        {
          m_DoorsCanFade = true;
        }
      }
    }
  }

  /// <summary>
  /// Runs every update once fading is allowed. The first renderer's colour drives all of them, so
  /// at least one physics renderer must exist. After the 2.5 second wait, alpha drops by 0.4 per
  /// second until it reaches 0.5 or less, and then every piece is deactivated. From 1.0 that takes
  /// 1.25 seconds.
  /// </summary>
  private void DoorFade()
  {
    // Check if the physics doors have been deactivated.
    bool allPhysicsDoorsHaveFinished = false;
    // The flag ends up true when any physics piece is still active, so work continues only while
    // something remains to fade.
    for (int i = 0; i < m_physicsDoors.Length; ++i)
    {
      if (m_physicsDoors[i].activeInHierarchy)
      {
        allPhysicsDoorsHaveFinished = true;
        break;
      }
    }

    if (allPhysicsDoorsHaveFinished)
    {
      if (m_FadeTimer < m_FadeTimeAmount)
      {
        m_FadeTimer += Time.deltaTime;
      }
      else
      {
        Color doorPhysicsColor = m_physicsDoorsRenderers[0].material.color;

        if (doorPhysicsColor.a > 0.5f)
        {
          doorPhysicsColor.a -= 0.4f * Time.deltaTime;

          // On the first fading frame, the per-renderer material instances are destroyed and the
          // shared transparent material is assigned. Setting .color below then makes a fresh
          // instance per renderer, hence the destroy flag.
          if (!m_FadeColliderIgnoreSet)
          {
            if(m_needToDestroyDoorRendererMaterials)
            {
              foreach (MeshRenderer mesh in m_physicsDoorsRenderers)
              {
                Destroy(mesh.material);
              }
              
              m_needToDestroyDoorRendererMaterials = false;
            }

            foreach (MeshRenderer mesh in m_physicsDoorsRenderers)
            {
              mesh.material = m_doorMaterialTransparent;
              m_needToDestroyDoorRendererMaterials = true;
            }
          }

          foreach (MeshRenderer mesh in m_physicsDoorsRenderers)
          {
            mesh.material.color = doorPhysicsColor;
          }

          // Makes every player and AI ignore each piece's collider, so the fading pieces no longer
          // block movement.
          if (!m_FadeColliderIgnoreSet)
          {
            for (int i = 0; i < m_physicsDoors.Length; i++)
            {
              Collider physicsDoorCollider = m_physicsDoors[i].GetComponent<Collider>();
              
              using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
              {
                while (players.MoveNext())
                {
                  players.Current.PlayerControl.SetIgnoreCollider(physicsDoorCollider);
                }
              }
              
              foreach (MovingEntity ai in AIManager.all_AI)
              {
                ai.SetIgnoreCollider(physicsDoorCollider);
              }
              
              m_FadeColliderIgnoreSet = true;
            }
          }
        }
        else
        {
          for (int i = 0; i < m_physicsDoors.Length; ++i)
          {
            m_physicsDoors[i].SetActive(false);
          }
        }
      }
    }
  }

  
  /// <summary>
  /// Turns each hinged piece loose and gives it an impulse of 40 along its right axis. The side the
  /// hit landed on sets the hinge limits and spring target. info is a struct copy, but its members
  /// are component references, so the changes reach the real hinge and bodies.
  /// </summary>
  private void HealthBreakDoor(Vector3 damagePoint, DamageDealer doneBy)
  {
    m_KeepRigidBodiesAwake = true;
    m_DoorsBroken = true;

    
    for (int i = 0; i < m_physicsDoors.Length; i++)
    {
      GameObject physicsDoor = m_physicsDoors[i];
      PhysicsDoorInfo info = PhysicsDoorInfoList[i];

      // Moves the piece up one level in the hierarchy, out from under its current parent.
      physicsDoor.transform.parent = physicsDoor.transform.parent.parent;
      
      physicsDoor.SetActive(true);

      // Kill credit goes to the player's GameObject for player damage, otherwise to the dealer's
      // own GameObject. The damage type is set to Door either way.
      if (doneBy != null)
      {
        if (doneBy.IsPlayer == true)
        {
          info.deathVolume.damageDealer.AssignDamageFromGameObject(doneBy.Player.PlayerGO);
        }
        else
        {
          info.deathVolume.damageDealer.AssignDamageFromGameObject(doneBy.gameObject);
        }
      }

      info.deathVolume.damageDealer.Set(ItemKing.Item.Empty, DamageDealer.DamageType.Door);

      //ignore collisions with bits of the door.
      foreach (Collider col in m_DoorFrameCollisions)
      {
        if (col.enabled && col.gameObject.activeInHierarchy)
          Helpers.IgnoreCollision(col, info.doorCollider, true);
      }

      Vector3 relativeDamagePoint = physicsDoor.transform.InverseTransformPoint(damagePoint);

      float force = 40;
      Vector3 forceDir = physicsDoor.transform.right;
      Vector3 neckToHinge = physicsDoor.transform.forward;


      JointLimits limit = info.doorHinge.limits;
      limit.bounciness = 0.8f;

      var spring = info.doorHinge.spring;
      
      spring.spring = m_totalTimeToOpenBase;
      spring.damper = 0.3f;

      // Piece 1 swings opposite to the others. For piece 0, a hit at local x=-0.3 gives limits [0,
      // maxForward] and a push along +right; a hit at x=+0.3 gives [-maxBackwards, 0] and a push
      // along -right. At exactly x=0 the hinge keeps its existing limits and the push is along
      // +right.
      if (i == 1)
      {
        if (relativeDamagePoint.x < 0)
        {
          forceDir *= -1;
          neckToHinge *= -1;
          limit.min = -info.maxBackwardsSwing;
          limit.max = 0;
          spring.targetPosition = -info.maxBackwardsSwing;
        }
        else if (relativeDamagePoint.x > 0)
        {
          limit.min = 0;
          limit.max = info.maxForwardSwing;
          spring.targetPosition = info.maxForwardSwing;
        }
      }
      else
      {
        if (relativeDamagePoint.x < 0)
        {
          limit.min = 0;
          limit.max = info.maxForwardSwing;
          spring.targetPosition = info.maxForwardSwing;
        }
        else if (relativeDamagePoint.x > 0)
        {
          forceDir *= -1;
          neckToHinge *= -1;
          limit.min = -info.maxBackwardsSwing;
          limit.max = 0;
          spring.targetPosition = -info.maxBackwardsSwing;
        }
      }

      info.doorHinge.spring = spring;
      info.doorHinge.limits = limit;
      info.doorHinge.useLimits = true;
      info.doorHinge.useSpring = true;

      DisableDoors(info.doorCollider);

      info.doorRigidBody.AddForce(forceDir * force, ForceMode.Impulse);
      // The collider is turned off after the impulse is queued.
      info.doorCollider.enabled = false;

      if(m_doorwayAudioPoint != null)
      {
        m_doorwayAudioPoint.SetActive(true);
      }
    }

    // Each stuck item recorded against a disabled door object that matches a corresponding-doors
    // entry is moved under that entry's physics door, so it travels with the broken piece.
    for(int i = 0; i < m_disableDoorObjects.Length; i++)
    {
      GameObject doorObj = m_disableDoorObjects[i];

      for(int j = 0; j < m_AllCorrespondingDoorsComponent.Length; j++)
      {
        CorrespondingDoors corrDoor = m_AllCorrespondingDoorsComponent[j];

        if(doorObj == corrDoor.m_CorrespondingDoors.m_Door)
        {
          for(int k = 0; k < m_StuckItems.Count; k++)
          {
            StuckItem item = m_StuckItems[k];

            if(item.m_Door == corrDoor.m_CorrespondingDoors.m_Door)
            {
              item.m_Item.transform.parent = corrDoor.m_CorrespondingDoors.m_PhysicsDoor.transform;
            }
          }
        }
      }
    }

    // m_Distraction must be assigned, because it is switched on unconditionally.
    m_Distraction.SetActive(true);
  }

  /// <summary>
  /// Runs once per physics piece. It adds the collider to every AI's ignore list and to the
  /// manager's shared list, then switches off all disabled-door objects, which is repeated for each
  /// piece.
  /// </summary>
  private void DisableDoors(Collider physicsDoorCollider)
  {
    
    foreach (MovingEntity ai in AIManager.all_AI)
    {
      ai.SetIgnoreCollider(physicsDoorCollider);
    }
    
    m_aiManager.m_collidersAIShouldIgnore.Add(physicsDoorCollider);

    //disable colliders now, they aren't needed anymore
    foreach (GameObject o in m_disableDoorObjects)
    {
      o.SetActive(false);
    }
  }

  /// <summary>
  /// Setups the trophy check.
  /// </summary>
  /// <param name="killDamageDealer">The death damage dealer - simply cached for a later check.</param>
  private void SetupTrophyCheck(DamageDealer killDamageDealer)
  {
    // doneBy can be null. TrophyKillCheck then never passes its null test.
    m_BrokenDoorsDamageDealer = killDamageDealer;
    m_CheckDoors = true;
  }

  /// <summary>
  /// A kill on the frame to see if we have any kills that should count
  /// towards our Door Explosion trophy
  /// </summary>
  private void TrophyKillCheck()
  {
    // Only explosive kills count. Any active piece whose death volume has recorded an enemy kill
    // reports the stat and disarms the check for later frames.
    if(m_CheckDoors == true && m_BrokenDoorsDamageDealer != null && m_BrokenDoorsDamageDealer.CurrentDamageType == DamageDealer.DamageType.Explosive)
    {
      for (int i = 0; i < m_physicsDoors.Length; i++)
      {
        GameObject physicsDoor = m_physicsDoors[i];
        PhysicsDoorInfo info = PhysicsDoorInfoList[i];

        if(physicsDoor.activeInHierarchy && info.deathVolume.m_numberEnemyKilled > 0)
        {
          StatEventSystem.ReportStat(StatsEvent.ExplodedDoorKilledEnemy, null, null);
          m_CheckDoors = false;
        }
      }
    }
  }
	#endregion

  #region HEALTH_HANDLING
  /// <summary>
  /// Only Green and Yellow doors break when health dies. Any change with zero stun time plays the
  /// impact sound, and that includes the breaking hit when its stun time is 0.
  /// </summary>
  void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
  {
    // Don't break down red or black doors.
    if (health.Dead() && m_doorType != DoorType.Red && m_doorType != DoorType.Black)
    {
      HealthBreakDoor(damagePoint, doneBy);
      SetupTrophyCheck(doneBy);
			UI_NoiseMeter.RegisterLoudNoise();
    }

    if (stunTime == 0.0f)
    {
      PlayDamageAudio();
    }
  }
	#endregion

	/// <summary>
	/// Write-only. Without a NetView the type is set directly, otherwise it goes through the RPC
	/// path. Either way the new type takes effect on the next execution-phase ReconfigureDoorType.
	/// </summary>
	public Door.DoorType SetDoorType
	{
		set { 
			if (m_netView == null)
			{
				m_doorType = value;
			}
			else 
			{
				SetDoorTypeRPC(value);
			}
		}
	}
	
	#region DOOR_TYPE_SETTING
	/// <summary>
	/// Does nothing unless the type differs from the one last applied, so a type change
	/// reconfigures outlines and triggers once.
	/// </summary>
	public void ReconfigureDoorType()
	{
		if (m_appliedDoorType != (int)m_doorType)
		{
			m_appliedDoorType = (int)m_doorType;
			
			//Set outline
			if (m_renderOutlines != null)
			{
				foreach (RenderOutline ro in m_renderOutlines)
				{
					// The inner loop breaks on its first pass, so each outline is compared only
					// with the first additional keypad. An outline on that keypad keeps its type,
					// and any other outline is recoloured.
					if (m_redCondition.m_additionalDoorKeypads.Length > 0)
					{
						foreach (DoorKeypad keypad in m_redCondition.m_additionalDoorKeypads)
						{
							if(keypad.gameObject == ro.gameObject)
							{
								break;
							}

							SetRenderOutlineColorOfDoor(ro);
							break;
						}
					}
					else
					{
						SetRenderOutlineColorOfDoor(ro);
					}
				}
			}
			
			//Set trigger collider
			ReconfigureTriggerCollider();
			
			//Set actions
			ReconfigureTriggerActions();
			
			//Set conditions
			ReconfigureTriggerConditions();
		}
	}

	/// <summary>
	/// Deactivates the additional keypads first, then the main keypad if there is one.
	/// </summary>
	public void DeactivateAllKeypads()
	{
		foreach(DoorKeypad keypad in m_redCondition.m_additionalDoorKeypads)
		{
			keypad.DeactivateKeypad();
		}

		if (m_redCondition.m_doorKeypad != null)
		{
			m_redCondition.m_doorKeypad.DeactivateKeypad();
		}
	}

	/// <summary>
	/// Builds two requirements: index 0 needs the Picklock trait and index 1 needs the KickDoor
	/// trait.
	/// </summary>
	void CreateYellowDoorRequirements()
	{
		m_YellowDoorRequirements = new TriggerParams.TriggerRequirement[2];
		m_YellowDoorRequirements[0] = new TriggerParams.TriggerRequirement();
		m_YellowDoorRequirements[1] = new TriggerParams.TriggerRequirement();

		// Picklock
		m_YellowDoorRequirements[0].m_traitsRequiredAllOf |= PlayerClassStats.Traits.Picklock;

		// Kick
		m_YellowDoorRequirements[1].m_traitsRequiredAllOf |= PlayerClassStats.Traits.KickDoor;
	}

	/// <summary>
	/// Only a Yellow door keeps the kick input on the player trigger.
	/// </summary>
	public void ReconfigureTriggerCollider()
	{
		if (m_playerTriggerCollider != null)
		{
			switch (m_doorType)
			{
			case DoorType.Green:
          // Don't want to be able to kick doors after opening the door
          m_playerTriggerCollider.RemoveInteractInput(PlayerControls.ActionMapEntry.KickDoor);
				break;
			case DoorType.Red:
          // Don't want to be able to see the kick anywhere for red doors
          m_playerTriggerCollider.RemoveInteractInput(PlayerControls.ActionMapEntry.KickDoor);
				break;
			case DoorType.Yellow:
				m_playerTriggerCollider.AddInteractInput(PlayerControls.ActionMapEntry.KickDoor);
				break;
			case DoorType.Black:
          // Black doors don't need the kick input either
          m_playerTriggerCollider.RemoveInteractInput(PlayerControls.ActionMapEntry.KickDoor);
				break;
			}
		}
	}

	public void ReconfigureTriggerActions()
	{
		// Actions are in the triggers.
		// Trigger types are components.  Just add them!
	}

    /// <summary>
    /// Used initialize all the doors in the game in case we need
    /// to access the RenderOutlines of a keypad on a door that the player hasn't
    /// seen yet.
    /// </summary>
    public static void ForceAllDoorsInitialisation()
    {
      // FindObjectsOfType returns only active doors, so inactive doors are not forced.
      Door[] doors = UnityEngine.Object.FindObjectsOfType<Door>();
      foreach (Door door in doors)
      {
        try
        {
          door.ForceDoorInitialisation();
        }
        catch (Exception)
        {
          //do nothing as we only want it to attempt to set outlines if it possibly can.
        }
      }
    }

	/// <summary>
	/// Ensures that the doors have gone through the Do Initialisation method
	/// which sets up the RenderOutlines. We need to be able to access these,
	/// even if they are setup later on when we are in the execution phase.
	/// </summary>
	public void ForceDoorInitialisation()
	{
		// A null outline array means Start has not yet built it. DoInitialization's own guard
		// stops a second initialisation. Keypad slots are not filled here and stay null, which
		// SetRenderOutlineColorOfDoor accepts.
		if (m_renderOutlines == null)
		{
			DoInitialization();
			SetupOutlineObjects();
			foreach (RenderOutline ro in m_renderOutlines)
			{
				SetRenderOutlineColorOfDoor(ro);
			}
		}
	}

	/// <summary>
	/// Removes every "dr" condition from the player trigger, then adds or updates the one condition
	/// for the current type. For non-Black doors it also shows the AI trigger and turns the navmesh
	/// cut off so paths go through; Black reverses both so paths avoid the door.
	/// </summary>
	public void ReconfigureTriggerConditions(bool replaceConditions = true)
	{
		if (m_playerTriggerCollider != null)
		{
			if (replaceConditions)
			{
				// Find conditions in the trigger which are door ones
				List<TriggerConditionComponent> doorConditions = new List<TriggerConditionComponent>(m_playerTriggerCollider.FindConditions(tcc => tcc.m_triggerCondition.m_conditionName.StartsWith(door_prefix)));
				
				// Remove it.
				for (int i = doorConditions.Count, j = 0; j < i; j++)
				{
					// The matches were copied into a list first, so removing from Conditions here
					// cannot disturb that enumeration.
					TriggerConditionComponent condComp = doorConditions[j];
					if (condComp != null)
					{
						m_playerTriggerCollider.Conditions.Remove(condComp);
						
						// Edit mode cannot use Destroy, so DestroyImmediate is used there.
						if (Application.isPlaying)
						{
							Destroy(condComp);
						}
						else
						{
							DestroyImmediate(condComp);
						}
					}
				}
			}
			
			// Enable everything necessary for green and yellow.
			if (m_doorType != DoorType.Black)
			{
				if (m_AITriggerTarget != null)
				{
					m_AITriggerTarget.gameObject.SetActive(true);
				}
				
				if (m_NavMeshcut != null)
				{
					m_NavMeshcut.enabled = false;
				}
			}
			
			switch (m_doorType)
			{
			case DoorType.Green:
				// Create trigger and assign requirements.
				TriggerCondition condGreen = FindOrAddNamedCondition(GreenCondName);
				condGreen.m_triggerType = TriggerCondition.TriggerType.ButtonPress;
				condGreen.m_triggerBy = TriggerCondition.TriggerBy.Player;
				break;
			case DoorType.Red:
				// Create trigger and assign requirements.
				m_redCondition.m_conditionName = RedCondName;
				// The found or new condition copies the whole configured red condition through
				// Init.
				TriggerCondition condRed = FindOrAddNamedCondition(RedCondName);
				condRed.Init(m_redCondition);
				
				if (m_playerTriggerTarget != null)
				{
					// Visibility targets are the leaf renderer objects followed by the extra
					// targets. For example, 2 leaves and 1 extra give [leaf0, leaf1, extra0].
					if (m_additionalTargets != null && m_additionalTargets.Length > 0)
					{
						m_playerTriggerTarget.m_targets = new GameObject[m_additionalTargets.Length + m_doorMeshRenderers.Length];
						for (int i = 0; i < m_doorMeshRenderers.Length; i++)
						{
							m_playerTriggerTarget.m_targets[i] = m_doorMeshRenderers[i] != null ? m_doorMeshRenderers[i].gameObject : null;
						}
						System.Array.Copy(m_additionalTargets, 0, m_playerTriggerTarget.m_targets, m_doorMeshRenderers.Length, m_additionalTargets.Length);
					}
					else
					{
						m_playerTriggerTarget.m_targets = new GameObject[m_doorMeshRenderers.Length];
						for (int i = 0; i < m_doorMeshRenderers.Length; i++)
						{
							m_playerTriggerTarget.m_targets[i] = m_doorMeshRenderers[i] != null ? m_doorMeshRenderers[i].gameObject : null;
						}
					}
				}
				break;
			case DoorType.Yellow:
										// Create trigger and assign requirements.
				TriggerCondition condYellow = FindOrAddNamedCondition(YellowPickLockCondName);
				condYellow.m_triggerType = TriggerCondition.TriggerType.ButtonHold;
				condYellow.m_triggerBy = TriggerCondition.TriggerBy.Player;
				condYellow.HoldTime = m_yellowDoorPickTime;
				condYellow.m_traitsRequiredAllOf |= PlayerClassStats.Traits.Picklock;

				condYellow.ExtraButtonHoldTime = m_yellowDoorKickTime;

				condYellow.m_hasCustomPromptText = true;
				condYellow.m_customPromptID = LocalisationID.PROMPT_LOCKPICK;

				condYellow.m_hasCustomExtraButtonPromptText = true;
				condYellow.m_customExtraButtonPromptID = LocalisationID.PROMPT_DOORKICK;
				break;
			case DoorType.Black:
				//Disable everything necessary for black.
				if (m_AITriggerTarget != null)
				{
					m_AITriggerTarget.gameObject.SetActive(false);
				}
				
				if (m_NavMeshcut != null)
				{
					m_NavMeshcut.enabled = true;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Returns the first condition on the player trigger with this exact name. Otherwise it adds a
	/// new TriggerConditionComponent to the trigger object, registers it and names it. An empty or
	/// null name skips the search and always adds.
	/// </summary>
	TriggerCondition FindOrAddNamedCondition(string condName)
	{
		TriggerCondition condition = null;
		
		TriggerConditionComponent foundComp = null;
		
		if (!string.IsNullOrEmpty(condName))
		{
			foundComp = m_playerTriggerCollider.FindConditions(tcc => tcc.m_triggerCondition.m_conditionName.CompareTo(condName) == 0).FirstOrDefault();
		}
		
		if (foundComp == null)
		{
			// None found.
			// Add one!
			foundComp = m_playerTriggerCollider.gameObject.AddComponent<TriggerConditionComponent>();
			if (foundComp != null)
			{
				m_playerTriggerCollider.Conditions.Add(foundComp);
				condition = foundComp.m_triggerCondition;
				condition.m_conditionName = condName;
			}
		}
		else
		{
			// Something's there.
			condition = foundComp.m_triggerCondition;
		}
		
		return condition;
	}
	#endregion

	/// <summary>
	/// Static cache of loaded materials by resource path, shared by all doors. Only the clones made
	/// by Instantiate belong to a single door.
	/// </summary>
	private static Dictionary<string, DoorMaterials> m_doorMaterialCollection = new Dictionary<string, DoorMaterials>();
	private class DoorMaterials
	{
		public DoorMaterials(Material normal, Material transparent)
		{
			m_normal = normal;
			m_transparent = transparent;
		}
		
		private Material m_normal;
		private Material m_transparent;

		/// <summary>
		/// Writes fresh clones of both materials into the caller's fields. OnDestroy destroys them.
		/// </summary>
		public void Instantiate(ref Material normal, ref Material transparent)
		{
			normal = UnityEngine.Object.Instantiate(m_normal);
			transparent = UnityEngine.Object.Instantiate(m_transparent);
		}
	}


	/// <summary>
	/// Cancels any pending auto-close first. A player opening a Red door turns it Green and swings
	/// it. A Yellow door picked with Interact turns Green and plays the unlock sound but does not
	/// swing. A Yellow door kicked with KickDoor takes 100 damage, which is also sent to others,
	/// and still swings. AI activators change no type and always swing.
	/// </summary>
	public void OnActivateDoorTriggerTarget(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		//Stop the door from trying to close when an interaction is happening, pretty hacky.
		m_doorShouldAutoClose = false;

		DoorType previousDoorType = m_doorType;

		bool swing = true;
		
		if (activator.m_player != null)
		{
			if (m_doorType == DoorType.Red)
			{
				SetDoorType = DoorType.Green;
			}
			else if (m_doorType == DoorType.Yellow && conditionMet != null)
			{
				if (conditionMet.ConditionMetKey == PlayerControls.ActionMapEntry.Interact)
				{
					SetDoorType = DoorType.Green;
					PlayDoorSound("Act_UnlockDoor");
					swing = false;
				}
				else if (conditionMet.ConditionMetKey == PlayerControls.ActionMapEntry.KickDoor)
				{
					float dmg = 100.0f;
					m_Health.ApplyDamage(new Health.DamageParam(dmg, 0.0f), 1.0f, activator.m_player.MovingEntity.GetDamageDealer());
					ApplyDoorDamageRPC(activator);
					activator.m_playerControl.ActivateDoorKickVibrator();
				}
			}
		}

		if (swing)
		{
			if (DEBUG_THIS_DOOR)
			{
				Debug.Log("blarg");
			}
			DoorSwingBegin(activator, conditionMet, previousDoorType);
		}
	}

	public void SetMaterialAudioParam()
	{
		// The audio parameter "Type" is 0 for wood and 1 for metal.
		int materialType = m_constructionMaterial == DoorConstructionMaterialType.Wood ? 0 : 1;

		m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Type", new AudioParameterValue().SetInt(materialType));
	}

	public void DoorUnlockedFromKeypad()
	{
		SetDoorType = DoorType.Green;
	}

	private void PlayDoorSound(string doorSound, KeyValuePair<string, AudioParameterValue>[] defaultParams = null)
	{
		// Plays the sound from a pooled AudioLocation built on this door's GameObject.
		m_audioManager.Play(doorSound, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, true, -1.0f, 2.0f, false, true, false),
		                    false, null, null, 1f, 1f, defaultParams, 0);
	}

	/// <summary>
	/// Player activations need conditionMet, because its key is read below. Not swinging: an
	/// opening swing heads for ±85 degrees from 0, and a closing swing starts back from the stored
	/// angle. Already swinging and not kicked: the swing reverses from the same spot. With 0.6
	/// seconds total and 0.2 gone, the leaf is at 85·0.2/0.6 ≈ 28.3 degrees; restarting at 0.4 with
	/// the direction flipped gives 85·(1−0.4/0.6) ≈ 28.3 degrees.
	/// </summary>
	private void DoorSwingBegin(TriggerCollider.TriggerColliderState activator, TriggerCondition conditionMet, DoorType previousDoorType)
	{
		//Check if AI so that we can set state correctly
		bool aiActivator = activator.m_ai == null ? false : true;

		if (m_DoorObjects.Length > 0)
		{
			float playerDir = m_openTargetBaseAngle;

			if(m_doorDirectionType == OpenDirectionType.OpenOutwards)
			{
				playerDir = m_openTargetBaseAngle;
			}
			else if(m_doorDirectionType == OpenDirectionType.OpenInwards)
			{
				playerDir = -m_openTargetBaseAngle;
			}
			// Whichever direction to open based on behaviour
			else if (m_doorDirectionType == OpenDirectionType.Dynamic)
			{
				// You need to open towards you if you are in front of a left door or behind a right door
				GameObject ac = activator.m_gameObject;
				// A positive dot means the activator is on the door's +right side. A single door
				// then opens to −85, and a double gate opens to +85.
				Vector3 doorRight = ac.transform.position - this.transform.position;
				doorRight.Normalize();
				float sign = Mathf.Sign(Vector3.Dot(this.transform.right, doorRight));
				
				if(sign > 0)
				{
					playerDir = -m_openTargetBaseAngle;
					
					// Different case for double gates, so invert the direction
					if(m_DoorObjects.Length > 1)
					{
						playerDir = m_openTargetBaseAngle;
					}
				}
				else
				{
					playerDir = m_openTargetBaseAngle;
					
					// Different case for double gates, so invert the direction
					if(m_DoorObjects.Length > 1)
					{
						playerDir = -m_openTargetBaseAngle;
					}
					
				}
			}

			m_totalTimeToOpen = m_totalTimeToOpenBase;
			
			// Kicked yellow doors swing open faster.
			if (activator.m_playerControl != null && previousDoorType == DoorType.Yellow && conditionMet.ConditionMetKey == PlayerControls.ActionMapEntry.KickDoor)
			{
				m_totalTimeToOpen = m_totalTimeToOpenKick;
				m_doorBreakingOpen = true;
			}

			if (!m_isSwinging)
			{
				if(m_doorOpenDirection == OpenDirectionType.OpenOutwards)
				{
					SetDoorAnimateRPC(aiActivator, true, playerDir, 0.0f, false, m_doorOpenDirection);

					bool playOpenAudio = true;
					if (activator.m_playerControl != null && conditionMet.ConditionMetKey == PlayerControls.ActionMapEntry.KickDoor && previousDoorType != DoorType.Green)
					{
						// don't play the opening audio if we are kicking the door and it's locked
						playOpenAudio = false;
					}

					if (playOpenAudio)
					{
						PlayDoorSound("Act_DoorOpen");
					}
				}
				else
				{
					SetDoorAnimateRPC(aiActivator, true, m_openTargetAngle, 0.0f, false, m_doorOpenDirection);
				}
			}
			else
			{
				// only if it hasn't started shorter swing
				if (!m_doorBreakingOpen)
				{
					float doorSwingTime = m_totalTimeToOpen - m_swingTime;
					SetDoorAnimateRPC(aiActivator, true, m_openTargetAngle, doorSwingTime, true, m_doorOpenDirection);
				}
			}
		}
	}

	/// <summary>
	/// Any value other than OpenOutwards, Dynamic included, becomes OpenOutwards.
	/// </summary>
	private void FlipDoorOpenDirection()
	{
		if (m_doorOpenDirection == OpenDirectionType.OpenOutwards)
		{
			m_doorOpenDirection = OpenDirectionType.OpenInwards;
		}
		else
		{
			m_doorOpenDirection = OpenDirectionType.OpenOutwards;	
		}
	}

	/// <summary>
	/// While swinging: box colliders off, ragdoll colliders solid, projectors on, the doorway audio
	/// point on, and the transparent material at alpha 60/255 ≈ 0.24. At rest the reverse applies,
	/// with the opaque material at alpha 1. The first leaf renderer supplies the colour, so at
	/// least one leaf must exist.
	/// </summary>
	private void SetDoorState()
	{
		if( m_doorBoxColliders != null )
		{
			for( int i = 0; i < m_doorBoxColliders.Length; ++i )
			{
				var boxCollider = m_doorBoxColliders[i];
				if( boxCollider != null )
				{
					boxCollider.enabled = !m_isSwinging;
				}
			}
		}

		for (int i = 0; i < m_doorRagdollColliders.Length; i++)
		{
			m_doorRagdollColliders[i].isTrigger = !m_isSwinging;
		}

		Color doorMaterialColor = m_doorMeshRenderers[0].material.color;
		Material doorMaterial = m_doorMaterialNormal;

		if (!m_isSwinging)
		{
			doorMaterialColor.a = 1.0f;

			if(m_doorwayAudioPoint != null)
			{
				m_doorwayAudioPoint.SetActive(false);
			}
		}
		else
		{
			doorMaterialColor.a = 60.0f / 255.0f;
			doorMaterial = m_doorMaterialTransparent;

			if(m_doorwayAudioPoint != null)
			{
				m_doorwayAudioPoint.SetActive(true);
			}
		}
		
		if( m_doorProjectors != null )
		{
			for( int i = 0; i < m_doorProjectors.Length; ++i )
			{
				m_doorProjectors[i].enabled = m_isSwinging;
			}
		}
		
		// Destroys the previous per-renderer instances. Setting .color after assignment makes new
		// instances, so the flag is set again.
		if(m_needToDestroydoorMeshRendererMaterials)
		{
			foreach (MeshRenderer doorRenderer in m_doorMeshRenderers)
			{
				Destroy(doorRenderer.material);
			}
			
			m_needToDestroydoorMeshRendererMaterials = false;
		}

		foreach (MeshRenderer doorRenderer in m_doorMeshRenderers)
		{
			doorRenderer.material = doorMaterial;
			m_needToDestroydoorMeshRendererMaterials = true;
			doorRenderer.material.color = doorMaterialColor;
		}
	}
	#region RENDER_OUTLINE
	private void SetRenderOutlineColorOfDoor(RenderOutline renderOutline)
	{
		if(renderOutline != null)
		{
			if (m_doorType == DoorType.Green)
			{
				renderOutline.m_type = RenderOutline.Type.DoorGreen;
				
			}
			else if (m_doorType == DoorType.Yellow)
			{
				renderOutline.m_type = RenderOutline.Type.DoorYellow;
			}
			else if (m_doorType == DoorType.Red)
			{
				renderOutline.m_type = RenderOutline.Type.DoorRed;
			}
			
			// Black keeps whatever type it had but is hidden.
			renderOutline.enabled = !(m_doorType == DoorType.Black);
		}
	}
	#endregion

	#region AUTO_CLOSE
	/// <summary>
	/// Registered as the AI trigger's ragdoll-left callback. realtimeSinceStartup ignores time
	/// scale, so the delay runs in real seconds.
	/// </summary>
	public void SetDoorAutoClosing()
	{
		m_doorAutoCloseTimeStamp = Time.realtimeSinceStartup;
		m_doorShouldAutoClose = true;
	}
	
	/// <summary>
	/// Keeps trying to register the callback each frame until an AI trigger exists. Once the delay
	/// passes (default 1 second, so a callback at 100.0 is checked on the first frame after 101.0),
	/// an open door closes if the AI trigger is empty. The request is dropped either way, so an
	/// occupied trigger waits for the next callback.
	/// </summary>
	private void DoorAutoCloseControl()
	{
		if(m_hasSetUpDoorCloseDelgate == false && m_aiTriggerCollider != null)
		{
			m_aiTriggerCollider.RegisterRagDollLeftColliderCallBack(SetDoorAutoClosing);
			
			m_hasSetUpDoorCloseDelgate = true;
		}


		if (m_doorShouldAutoClose)
		{
			float timeElapsed = Time.realtimeSinceStartup - m_doorAutoCloseTimeStamp;
			
			if (timeElapsed > m_doorAutoCloseTime)
			{
				if (m_aiTriggerCollider.CollidersInTrigger.Count == 0)
				{
					if (DoorIsOpen)
					{
						// Do RPC
						SetDoorAutoCloseRPC(true, m_openTargetAngle, 0.0f, false, m_doorOpenDirection);
					}
					
					m_doorShouldAutoClose = false;
				}
				else
				{
					m_doorShouldAutoClose = false;
				}
			}
		}
	}
	#endregion

	private bool m_hasSetUpDoorCloseDelgate = false;

	/// <summary>
	/// Each fixed step lerps from the swing's start to its end and turns each leaf body by the
	/// change since the previous step. With a target of 85, 0.6 seconds total and a 0.02 second
	/// step, the first step turns 2.83 degrees. When time runs out, the local rotation snaps to its
	/// final value and the direction flips.
	/// </summary>
	private void DoorSwingControl()
	{
		if (m_isSwinging)
		{
			m_swingTime += Time.deltaTime;

			if (m_swingTime < m_totalTimeToOpen)
			{
				float currentRotation = 0.0f;

				if (m_doorOpenDirection == OpenDirectionType.OpenOutwards)
				{
					currentRotation = Mathf.Lerp(0.0f, m_openTargetAngle, m_swingTime / m_totalTimeToOpen);
				}
				else
				{
					currentRotation = Mathf.Lerp(m_openTargetAngle, 0.0f, m_swingTime / m_totalTimeToOpen);
				}
				
				for (int i = 0; i < m_DoorObjects.Length; i++)
				{
					Rigidbody body = m_DoorObjsRigidBodies[i];
					int m = (i == 0)?1:-1;
					Quaternion deltaRot = Quaternion.Euler(new Vector3(0, (currentRotation - m_previousRotation)*m, 0));
					body.MoveRotation(body.rotation * deltaRot);
				}
				
				m_previousRotation = currentRotation;
			}
			else
			{
				m_swingTime = 0.0f;
				m_isSwinging = false;

				// The master client arms MaintainOnlineDoorState to rebroadcast DoorIsOpen.
				if(PhotonNetwork.isMasterClient)
				{
					// Force an RPC after .5 seconds
					m_LastChangedStateTime = Time.time;
					m_CanSendStateChanged = true;
				}

				Vector3 newRotation = new Vector3( m_DoorObjects[0].transform.localRotation.x, m_DoorObjects[0].transform.localRotation.y, m_DoorObjects[0].transform.localRotation.z);

				// Only a finished close restores the resting state and plays the close sound.
				// After an open, the swinging look from RPC_SetDoorAnimateFlag remains, with
				// colliders off and the transparent material.
				if(m_doorOpenDirection == OpenDirectionType.OpenInwards)
				{
					newRotation.y = 0;
					SetDoorState();
					PlayDoorSound("Act_DoorClose");
				}
				else
				{
					newRotation.y = m_openTargetAngle;
				}

				// Invert for the other door
				for (int i = 0; i < m_DoorObjects.Length; i++)
				{
					GameObject door = m_DoorObjects[i];
					int m = (i == 0)?1:-1;
					door.transform.localRotation = Quaternion.Euler(newRotation * m);
				}
				FlipDoorOpenDirection();
			}
		}
	}
	
	/// <summary>
	/// Sets the material parameter first, because the sound reads the shared parameter array.
	/// </summary>
	public void PlayDamageAudio()
	{
		SetMaterialAudioParam();
		PlayDoorSound ("Imp_MeleeDoor", m_audioParams);
		UI_NoiseMeter.RegisterQuietNoise ();
	}

	/// <summary>
	/// Editor icon by door type. An unknown type logs an error.
	/// </summary>
	private void OnDrawGizmos()
	{
	  switch (m_doorType)
	  {
	    case DoorType.Green:
	      Gizmos.DrawIcon(this.transform.position, "greendooricon.png");
	      break;
	    case DoorType.Yellow:
	      Gizmos.DrawIcon(this.transform.position, "yellowdooricon.png");
	      break;
	    case DoorType.Red:
	      Gizmos.DrawIcon(this.transform.position, "reddooricon.png");
	      break;
	    case DoorType.Black:
	      Gizmos.DrawIcon(this.transform.position, "blackdooricon.png");
	      break;
	    default:
	      Debug.LogError("New door type?");
	      break;
	  }
	}

    /// <summary>
    /// Serialized version stamp. Data saved before this existed reads 0, so the V1 copy runs once,
    /// and the stamp is then raised to 1 so it does not run again.
    /// </summary>
    [SerializeField]
    private int m_syncRedTriggerRequirements;
    private const int SyncRedTriggerRequirementsVersion = 1;

    /// <summary>
    /// Returns true only on the call that upgraded the data.
    /// </summary>
    public bool SyncRedTriggerRequirementsToRedCondition()
    {
      bool changed = false;
      if (m_syncRedTriggerRequirements != SyncRedTriggerRequirementsVersion)
      {
        if (m_syncRedTriggerRequirements < 1)
        {
          SyncRedTriggerRequirementsToRedConditionV1();
        }

        m_syncRedTriggerRequirements = SyncRedTriggerRequirementsVersion;
        changed = true;
      }

      return changed;
    }

    static TriggerCollider.TriggerLogic.FindConditionsDelegate cbj;
    /// <summary>
    /// Copies the first trigger requirement's settings into the red condition. Array.Clone makes
    /// shallow array copies, so the two no longer share arrays but do share the elements.
    /// </summary>
    private void SyncRedTriggerRequirementsToRedConditionV1()
    {
      TriggerParams.TriggerRequirement triggerReq = m_triggerRequirements[0];

      m_redCondition.m_aiFromAlertZones = (AlertZone[])triggerReq.m_aiFromAlertZones.Clone();
      m_redCondition.m_requiredCollectables = (ProxyItem[])triggerReq.m_requiredCollectables.Clone();
      m_redCondition.m_consumeRequiredCollectables = triggerReq.m_consumeRequiredCollectables;
      m_redCondition.m_traitsRequiredAllOf = triggerReq.m_traitsRequiredAllOf;
      m_redCondition.m_traitsRequiredAnyOf = triggerReq.m_traitsRequiredAnyOf;
      m_redCondition.m_consumeRequiredTraits = triggerReq.m_consumeRequiredTraits;
    }
  #region ONLINE_CALLBACKS
  /// <summary>
  /// Nothing is streamed; door state travels by the RPCs in this region.
  /// </summary>
  public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  {
  }

  //This frames doors state to both sides of the network 
  //(the target for this frames doors state is determined by who is calling this function)
  private void SetDoorAnimateRPC(bool aiActivator, bool isSwinging, float openTargetAngle, float doorSwingTime, bool flipOpenDir, OpenDirectionType doorDirection)
  {
    //Network targeting
    if (aiActivator == true)
    {
      if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
      {
        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "SetDoorAnimateRPC : AI - {0} m_netView = {1}", gameObject.name, m_netView.netViewID);
      }

      if (NetManager.NetOfflineAndOnlineModeEnabled())
      {
        //Synced Variables
        DoorIsOpen = !DoorIsOpen;

        RPC_SetDoorAnimateFlag(NetHelpers.GetNameHash(gameObject.name), isSwinging, openTargetAngle, doorSwingTime, flipOpenDir, (byte)doorDirection, DoorIsOpen);
      }
    }
    else
    {
      if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
      {
        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "SetDoorAnimateRPC : PLAYER -- {0} m_netView = {1}", gameObject.name, m_netView.netViewID);
      }

      if (NetManager.NetOfflineAndOnlineModeEnabled())
      {
        if (m_netView != null)
        {
          //Synced Variables
          m_netView.RPC("RPC_SetDoorAnimateFlag",
          NetTargets.All,
          NetHelpers.GetNameHash(gameObject.name),
          isSwinging,
          openTargetAngle,
          doorSwingTime,
          flipOpenDir,
          (byte)doorDirection,
          !DoorIsOpen
          );
        }
        else
        {
          Debug.LogErrorFormat(this, "SetDoorAnimateRPC : NetView component missing from {0}", gameObject.name);
        }
      }
    }
  }

  /// <summary>
  /// Sets the state of the doors to all players, without modifying the state of the door
  /// on your end.
  /// </summary>
  /// <param name="isSwinging">Is swinging.</param>
  /// <param name="openTargetAngle">Open target angle.</param>
  /// <param name="doorSwingTime">Door swing time.</param>
  /// <param name="flipOpenDir">If set to <c>true</c> flip open dir.</param>
  /// <param name="doorDirection">Door direction.</param>
  private void SetDoorAutoCloseRPC(bool isSwinging, float openTargetAngle, float doorSwingTime, bool flipOpenDir, OpenDirectionType doorDirection)
  {
    //netview targeting
    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
    {
      DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "SetDoorAutoCloseRPC : m_netView = {0}", m_netView.netViewID);
    }

    //Synced Variables
    if (NetManager.NetOfflineAndOnlineModeEnabled())
    {
      RPC_SetDoorAnimateFlag(NetHelpers.GetNameHash(gameObject.name),
        isSwinging,
        openTargetAngle,
        doorSwingTime,
        flipOpenDir,
        (byte)doorDirection,
        !DoorIsOpen);
    }
  }

  //##Network Remote procedures--------------------
  //Sets the state of the door, or forces an update on the state of the door
  [PunRPC]
  public void RPC_SetDoorAnimateFlag(int goTargetNameHash, bool isSwinging, float openTargetAngle, float doorSwingTime, bool flipOpenDir, byte doorDirection, bool doorIsOpen)
  {
    // RPCs carry a hash of the GameObject name. The state is applied only when it matches this
    // object's name.
    if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
    {
      if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
      {
        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "RPC_SetDoorAnimateFlag : m_netView = {0} goTargetName = {1} openTargetAngle = {2} doorDirection={3} doorIsOpen={4}", m_netView.netViewID, gameObject.name, openTargetAngle, doorDirection, doorIsOpen);
      }

      // Starts a swing at doorSwingTime seconds in, adopts the given open flag and direction,
      // flips the direction if asked, and then applies the swinging look.
      m_isSwinging = true;
      m_openTargetAngle = openTargetAngle;
      m_swingTime = doorSwingTime;
      DoorIsOpen = doorIsOpen;
      m_doorOpenDirection = (OpenDirectionType)doorDirection;

      if (flipOpenDir)
      {
        FlipDoorOpenDirection();
      }

      SetDoorState();

      if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
      {
        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "RPC_SetDoorAnimateFlag: UPDATE : {0}  =  Active = {1}", gameObject.name, m_isSwinging);
      }
    }
  }

  //Mantains the state of the door when clients transition through network
  [PunRPC]
  public void RPC_MaintainDoorNetworkState(bool doorIsOpen)
  {
    //Only do this if our state is different
    if (DoorIsOpen != doorIsOpen)
    {
      //Only do this when a player hasn't just kicked a door down, as RPCs are not recieved in door kick animation time
      if (m_doorShouldAutoClose == false)
      {
        RPC_SetDoorAnimateFlag(NetHelpers.GetNameHash(gameObject.name), true, m_openTargetAngle, 0, false, (byte)m_doorOpenDirection, doorIsOpen);
      }
    }
  }

  /// <summary>
  /// Applies the type locally first, then sends it to the others in online mode only.
  /// </summary>
  private void SetDoorTypeRPC(Door.DoorType doorType)
  {
    //This method is used by Keypads and as such is safe to use on First frame.

    // Not on net yet.
    if (m_netView == null)
    {
      m_doorType = doorType;
      return;
    }

    byte doorTypeAsByte = (byte)doorType;
    //apply locally
    RPC_SetDoorType(NetHelpers.GetNameHash(gameObject.name), doorTypeAsByte);
    
    if (NetManager.NetOnlineMode)
    {
      m_netView.RPC("RPC_SetDoorType",
        NetTargets.Others,
        NetHelpers.GetNameHash(gameObject.name),
        doorTypeAsByte);
    }
  }

  //Update the door type to its new Synced variable
  [PunRPC]
  public void RPC_SetDoorType(int goTargetNameHash, byte doorTypeAsByte)
  {
    if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
    {
      if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
      {
        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "RPC_SetDoorType : {0} : m_netView = {1} goTargetName = {2} doorType = {3}", gameObject.name, m_netView.netViewID, gameObject.name, doorTypeAsByte);
      }

      // The byte is cast back to DoorType. The field is written only when the type actually
      // changes.
      DoorType newDoorTypeAsEnum = (DoorType)doorTypeAsByte;

      if (m_doorType != newDoorTypeAsEnum)
      {
        m_doorType = newDoorTypeAsEnum;

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
        {
          DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "RPC_SetDoorType: UPDATE : {0}  =  DoorType = {1}", gameObject.name, doorTypeAsByte);
        }
      }
    }
  }

  //Sync the Door taking damage to other clients
  private void ApplyDoorDamageRPC(TriggerCollider.TriggerColliderState activator)
  {
    if (m_netView != null && NetManager.NetOnlineMode)
    {
      //Get the actor responsibly
      int actorNetViewID = activator.m_player.PlayerNetViewID;

      m_netView.RPC("RPC_ApplyDoorDamage",
        NetTargets.Others,
        NetHelpers.GetNameHash(gameObject.name),
        (short)actorNetViewID);
    }
  }

  //Applies the doors damage from another client
  [PunRPC]
  public void RPC_ApplyDoorDamage(int goTargetNameHash, short netActorViewID)
  {
    if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
    {
      if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
      {
        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "RPC_ApplyDoorDamage : {0}:{1} - goTargetName = {2} netActorViewID = {3}", gameObject.name, m_netView.netViewID, gameObject.name, netActorViewID);
      }

      // The id is mapped back to a player. If none is found, no damage is applied; otherwise the
      // same 100 damage breaks the door here too.
      UserManager.PlayerNumber targetPlayerNum = m_userManager.GetPlayerNumberByNetViewID(netActorViewID);
      UserManager.Player targetPlayer = m_userManager.GetPlayer(targetPlayerNum);

      if (targetPlayer != null)
      {
        //Make sure the door breaks open
        float dmg = 100.0f;
        m_Health.ApplyDamage(new Health.DamageParam(dmg, 0.0f), 1.0f, targetPlayer.MovingEntity.GetDamageDealer());
      }

      if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetDoorTriggerTarget))
      {
        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetDoorTriggerTarget, "RPC_ApplyDoorDamage: UPDATE : {0}  =  Actor Kicking Door In = {1}", gameObject.name, netActorViewID);
      }
    }
  }
  #endregion

}
