/*
 * Runs a game item's shared behaviour: it tracks who owns it, switches its colliders and renderer
 * on pickup and drop, applies damage and impact effects when it hits something, and syncs its
 * transform over Photon. Awake adds the item to static registries, caches managers and components
 * through Init, attaches a FloorFilter and an outline with visibility callbacks, and applies base
 * tuneable values; OnEnable and OnDisable keep the static item and collider arrays matched to the
 * enabled items. The owner setter is the hub that recomputes cached owner data and fires
 * ownerChanged. Each late update interpolates network positions and then caches position and
 * layers for lock-free reads.
 */
using ExtensionMethods;
using Photon;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Item : DeterministicUpdateObject<Item>, IPunObservable, IItemSoundOwner, IMultiFloorLayer
{
    // Arrays for items management
    public static Item[] m_allItems = new Item[0];
    /// <summary>
    /// Filled in Awake and emptied in OnDestroy, so it also holds disabled items; OnEnable re-adds
    /// only when missing, which keeps each game object in it once.
    /// </summary>
    public static HashSet<GameObject> m_allItemGameObjects = new HashSet<GameObject>();
    /// <summary>
    /// Runs parallel to m_allItems and holds each enabled item's itemCollider, added in OnEnable
    /// and removed in OnDisable.
    /// </summary>
    public static Collider[] m_AllItemColliders = new Collider[0];
    public static List<Item> loot_List = new List<Item>();
    /// <summary>
    /// Maps each item's game object to the item as a sound owner; Awake adds one entry and
    /// OnDestroy removes it.
    /// </summary>
    public static Dictionary<GameObject, IItemSoundOwner> ownedAudio = new Dictionary<GameObject, IItemSoundOwner>();
    /// <summary>
    /// Loaded once by PreLoadPrefabs together with m_shotParticlePrefab, and chosen between in
    /// ApplyDamage by whether the target is a player or friendly AI.
    /// </summary>
    protected static UnityEngine.Object m_bloodPrefab = null;
    protected static UnityEngine.Object m_shotParticlePrefab = null;
    /// <summary>
    /// A single-entry parameter buffer shared by all items and reused on every impact sound;
    /// ApplyDamage overwrites slot 0 right before each Play call.
    /// </summary>
    private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];


    /// <summary>
    /// Set in Awake from ToString after SetName, and hashed into m_uniqueId, so two items whose
    /// names hash alike share an id.
    /// </summary>
    private string m_uniqueName;
    private DUOUniqueId m_uniqueId;

    /// <summary>
    /// Flat damage given to health-bearing targets that are not a damaged player, friendly AI, door
    /// or placed device; it drops to zero when both damage params of this item are zero.
    /// </summary>
    public const float InanimateObjectDamageAmount = 10;

    #region Delegates

    public delegate void ItemPickedUpOrDroppedDelegate(Item item);
    public delegate void OwnerChangedDelegate(Item item);
    public delegate void ItemDisableDelegate(Item item);

    #endregion

    #region Fields

    /// <summary>
    /// Called once the item has been picked up
    /// </summary>
    private ItemPickedUpOrDroppedDelegate m_itemPickedUpCallbacks;

    /// <summary>
    /// Called once the item has been dropped
    /// </summary>
    private ItemPickedUpOrDroppedDelegate m_itemDroppedCallbacks;

    public Inventory.StorageList m_CurrentStoredList { get; set; }

    protected VisionSenseTarget m_ownerVisionSenseTarget;
    protected FloorFilter m_ownerFloorFilter;



    /// <summary>
    /// The netview component on the item if any
    /// </summary>
    private NetView m_netView;

    public NetView NetView {
        get { return m_netView; }
    }

    /// <summary>
    /// Key for every ItemKing lookup here: tuneable values, HUD sprite, pickup sound, prompt
    /// details and the outline overdraw check.
    /// </summary>
    public ItemKing.Item m_itemType;

    /// <summary>
    /// Used only when the hit object is tagged Player; m_aiDamage is used only for friendly AI,
    /// with its stun time scaled by the enemy variant.
    /// </summary>
    public Health.DamageParam m_playerDamage;
    public Health.DamageParam m_aiDamage;
    
    // For audio manager
    protected PlayerControls controls;

    // Manager Globals
    protected AudioManager audioManager;
    protected AIManager ai_Manager;
    protected UserManager m_userManager;
    protected LevelData m_LevelData;
    protected PlayerStats m_playerStats;
    /// <summary>
    /// Reset to -1 on each Pickup and filled only when the owner is a PlayerControl that
    /// UserManager can match to a player.
    /// </summary>
    protected int m_playerViewID;

    // Interaction Variables
    public enum Interaction_Type
    {
        press,
        hold
    }

    /// <summary>
    /// Set true by ApplyUpgradeProperties even when no upgrade values were found for the item type.
    /// </summary>
    public bool Upgraded { get; private set; }
    public Interaction_Type use_Type;
    public float m_HoldUseTime;

    public Interaction_Type pickup_Type;
    public Collider pickup_Trigger;       // Each Item has its own Collider used to detect if the player in in a few to pick it up

    public bool m_hasCustomPromptText;
    public string m_customPromptIDText;
    /// <summary>
    /// Parsed from m_customPromptIDText in Awake; if parsing fails an error is logged and the field
    /// keeps its default value.
    /// </summary>
    private LocalisationID m_customPromptID;
    /// <summary>
    /// Built on the first GetPickupPromptDetails call with a custom prompt, then returned as is on
    /// later calls.
    /// </summary>
    private HUDPromptDetails.ButtonPromptDetails m_pickupPromptDetails;

    /// <summary>
    /// When non-empty it replaces the ItemKing pickup sound for this item type.
    /// </summary>
    public string m_customPickupSound;

    // For tracking player score
    protected PlayerScoreTracking m_playerScoreTracking;
    private PlayerControl m_playerPickingUp;

    // For item values related tuning
    protected TuneableItemValues m_baseValues;
    protected TuneableItemValues m_upgradeValues;

    // Thread-safe data that needs to be visible from outside.
    private Vector3 m_threadSafePosition;

    /// <summary>
    /// Was the object once picked up?
    /// </summary>
    protected bool m_consumed;
    protected bool m_consumable;

    /// <summary>
    /// Returns the copy of transform.position taken in each DUOLateUpdate, so it can lag the real
    /// position by up to one frame.
    /// </summary>
    public Vector3 ThreadSafePosition() { return m_threadSafePosition; }
    public bool Consumed { get { return m_consumed; } }

    public bool Consumable { get { return m_consumable; } set { m_consumable = value; } }

    

    private GameObject m_owner;
    public MovingEntity m_currentOrLastOwnerMovingEntity { get; set; }
    public MovingEntity m_currentMovingEntity { get; set; }

    /// <summary>
    /// Every assignment goes through here, so the owner-derived caches below are only consistent if
    /// m_owner is never written directly.
    /// </summary>
    public GameObject owner {
        get { return this.m_owner; }
        set {
            this.m_owner = value;
            // Set the m_currentMovingEntity
            m_currentMovingEntity = this.m_owner != null ? MovingEntity.GetMovingEntity(m_owner) : null;
            // Set the m_currentOrLastOwnerMovingEntity
            m_currentOrLastOwnerMovingEntity = this.m_currentMovingEntity != null ? this.m_currentMovingEntity : m_currentOrLastOwnerMovingEntity;
            // Because it reads the remembered entity, this stays true after a player drops the
            // item; m_currentOwnerIsPlayer also needs a live owner.
            m_ownerIsPlayer = m_currentOrLastOwnerMovingEntity is PlayerControl;
            m_currentOwnerIsPlayer = m_ownerIsPlayer && m_owner != null;
            m_ownerVisionSenseTarget = m_owner != null ? m_owner.GetComponent<VisionSenseTarget>() : null;
            m_ownerFloorFilter = m_owner != null ? m_owner.GetComponent<FloorFilter>() : null;
            // Clearing the owner stamps LastDropTimeStamp with the level time; it stays -1 until
            // the first clear.
            if (value == null) {
                LastDropTimeStamp = Time.timeSinceLevelLoad;
            }
            // Overdraw depends on whether there is an owner, so it is recomputed on every change.
            SetItemOutlineOverdraw();

            // Fired last, so handlers see all the owner-derived fields already updated.
            if (ownerChanged != null) {
                ownerChanged(this);
            }
        }
    }

    /// <summary>
    /// A plain delegate property: assigning it replaces any handler already attached instead of
    /// adding one.
    /// </summary>
    public OwnerChangedDelegate ownerChanged { get; set; }

    int IItemSoundOwner.GetItemGameObjectInstanceID() { return this.gameObject.GetInstanceID(); }

    /// <summary>
    /// True for any Grenade subclass instance, tested by type rather than by item type.
    /// </summary>
    bool IItemSoundOwner.ItemIsGrenade() { return this is Grenade; }
    MovingEntity IItemSoundOwner.GetCurrentOrLastOwnerMovingEntity() { return m_currentOrLastOwnerMovingEntity; }

    /// <summary>
    /// Returns the item that owns the given game object's sounds, or null when the object is not an
    /// item's game object.
    /// </summary>
    public static IItemSoundOwner IsOwnedAudioGameObject(GameObject go) {
        IItemSoundOwner owner;
        if (ownedAudio.TryGetValue(go, out owner)) {
            return owner;
        }
        return null;
    }

    // ======================================================================================================
    // Thread-safe variables, containing basic data about this item's owner, etc.

    // The actual owner of this item.  Up to the client to make sure this doesn't become invalid before use.

    // These are cached because calls to Unity API's are not thread safe.  Example: "owner.GetComponent<PlayerControl>() != null"
    // Since this will be queried from the Services Thread, we'll using the the thread-safe
    // variables defined within MovingEntity.

    // Updated when the owner changes
    protected bool m_ownerIsPlayer;
    protected bool m_currentOwnerIsPlayer;

    public bool ownerIsPlayer { get { return m_ownerIsPlayer; } }
    public bool currentOwnerIsPlayer { get { return m_currentOwnerIsPlayer; } } 

    // This is attached/unattached upon Pickup and Drop
    // Note that this may be NULL during an update if the object's owner is marked for deletion. 
    // (Yes, this has been observed to happen as of release 0.3.3, 16th December 2016)
    public MovingEntity ownerMovingEntity { get { return this.m_owner != null ? m_currentOrLastOwnerMovingEntity : null; } }
    
    private Rigidbody m_rigidBody;
    private Collider m_itemCollider;
    /// <summary>
    /// Gathered from this transform including inactive children, limited by the stop layer, and
    /// handed to the MultiFloorNoProjector.
    /// </summary>
    private Renderer[] m_allRenderersIncludingInactive;
    private MultiFloorNoProjector m_multiFloorNoProjector;
    public Rigidbody rigidBody { get { return m_rigidBody; } }
    public Collider itemCollider { get { return m_itemCollider; } }

    private Color m_outlineColour;
    protected ItemOutline m_itemOutline;
    private bool m_outlineColourSet;
    protected VisionSenseTarget m_visionSenseTarget;
    protected bool m_forceShowOutline;

    /// <summary>
    /// Call after adding or removing renderer children; it refills the array in place and passes
    /// the new set to the projector if one exists.
    /// </summary>
    protected void RenderersChanged() {
        Helpers.GetComponentsInChildrenUsingStopLayer(ref m_allRenderersIncludingInactive, transform, true);
        if (m_multiFloorNoProjector != null) {
            m_multiFloorNoProjector.SetRenderers(m_allRenderersIncludingInactive);
        }
    }

    /// <summary>
    /// Toggles both the pickup trigger and the physical collider; Pickup passes false so a carried
    /// item neither collides nor offers pickup.
    /// </summary>
    public void SetColliderState(bool set) {
        if (pickup_Trigger != null) {
            pickup_Trigger.enabled = set;
        }
        if (itemCollider != null) {
            itemCollider.enabled = set;
        }
    }

    /// <summary>
    /// Cached here because Unity physics update happens before Update by default.
    /// If we don't cache here, some items will not be renderered on the day they are dropped
    /// because the overridden OnPreRender checks if m_owner is NULL, and if it is, it turns the renderer OFF.
    /// </summary>
    public Renderer m_Renderer { get; set; }
    public Vector3 m_GrabPointOffset;
    /// <summary>
    /// Invoked from OnDisable after the item has left the static arrays and before the base class
    /// disable runs.
    /// </summary>
    private ItemDisableDelegate m_itemDisableDelegate;

    public PlayerControl PlayerPickingUp {
        get {
            return this.m_playerPickingUp;
        }
        set {
            this.m_playerPickingUp = value;
        }
    }
    /// <summary>
    /// True from when PlayerPickingUp is assigned until Init next runs, since Init clears it,
    /// including the Init at the start of Pickup.
    /// </summary>
    public bool IsBeingPickedUp {
        get {
            return this.PlayerPickingUp != null;
        }
    }
    /// <summary>
    /// Gives the same answer as m_ownerIsPlayer but tests the remembered owner entity at call time.
    /// </summary>
    public bool CurrentOrLastOwnerIsPlayer {
        get {
            if (m_currentOrLastOwnerMovingEntity != null) {
                PlayerControl player = m_currentOrLastOwnerMovingEntity as PlayerControl;
                if (player != null) {
                    return true;
                }
            }
            return false;
        }
    }

    public Color GetOutlineColour() {
        return m_outlineColour;
    }
    /// <summary>
    /// Marks the colour as set; if this runs before the outline set-up in Awake, the type-based
    /// default colour is skipped.
    /// </summary>
    public void SetOutlineColour(Color colour) {
        m_outlineColour = colour;
        m_outlineColourSet = true;
    }

    #endregion

    /// <summary>
    /// The name and unique id are computed before base.Awake runs, so the id is already available
    /// during the base set-up.
    /// </summary>
    protected override void Awake() {
        this.SetName(); 
        this.m_uniqueName = this.ToString();
        this.m_uniqueId = new DUOUniqueId(Animator.StringToHash(this.m_uniqueName));

        base.Awake();

        m_allItemGameObjects.Add(this.gameObject);
        ownedAudio.Add(this.gameObject, this);

        // Seeding -1000 makes TimeSinceSensedByPlayer start high, e.g. 1005 at 5 seconds into the
        // level, so the two-second outline check fails until the item is sensed.
        lock (m_lastSensedByPlayerLockObj) {
            foreach (UserManager.PlayerNumber playerNumber in UserManager.PlayerNumbers) {
                m_lastSensedByPlayer[(int)playerNumber] = -1000f;
            }
        }

        // Init fills only fields that are still null, so the second call after the proxy and
        // NetView lookups only completes what the first missed, and each call clears
        // m_playerPickingUp.
        Init();

        if (GetComponent<ProxyItem>()) {
            m_IsProxyItem = true;
        }

        m_netView = GetComponent<NetView>();

        Init();

        // The layer is read before adding the FloorFilter so the new filter's floor can be set
        // from the item's current layer.
        int cachedLayer = this.gameObject.layer;
        m_FloorFilter = this.gameObject.AddComponent<FloorFilter>();
        SetFloorByLayer(cachedLayer, FloorFilter.SetFloorReason.Relocate);

        // Only some items support outline rendering at the moment
        m_itemOutline = this.gameObject.GetComponent<ItemOutline>();

        // Turrets get no outline; any other item without an ItemOutline gets an ItemRenderOutline
        // added here.
        if (m_itemOutline == null && !(this is Turret))
        {
            m_itemOutline = this.gameObject.AddComponent<ItemRenderOutline>();
            SetItemOutlineOverdraw();
        }

        // set ItemOutline color type
        if (!m_outlineColourSet) {
            // The checks run in order, so the first match wins: collectables and loot-bag
            // carryables, then artifacts, then inventory items, else the generic item colour.
            SetOutlineColour(this is CollectableItem || (this is Carryable && m_itemType == ItemKing.Item.LootBag) ? RenderOutline.kColourForType[RenderOutline.Type.LVT] :
                         this is Artifact ? RenderOutline.kColourForType[RenderOutline.Type.Artifact] :
                         this is InventoryItem ? RenderOutline.kColourForType[RenderOutline.Type.Weapon] :
                         RenderOutline.kColourForType[RenderOutline.Type.Item]);
        }

        if (m_itemOutline != null) {
            // The first callback chooses how the item stands out: unowned items on the same floor,
            // owned ones on any floor if the owner is visible behind objects for that camera. The
            // second shows the outline when owned, sensed by that camera's player within two
            // seconds, or forced, but never for a thrown throwable.
            m_itemOutline.Init(this,
                this.GetOutlineColour,
                (CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer) => {
                    if (owner == null) {
                        return ItemOutline.ShouldStandOutRet.YesOnSameFloor;
                    }
                    if (ShouldBeVisibleBehindObjectBecauseOfOwner(camera.GetCamera())) {
                        return ItemOutline.ShouldStandOutRet.YesOnAnyFloor;
                    }
                    return ItemOutline.ShouldStandOutRet.No;
                },
                (GameCamera gameCamera) => {
                    if(owner != null || TimeSinceSensedByPlayer(gameCamera.GetPlayerNumber()) <= 2 || m_forceShowOutline) {
                        ThrowableItem thi = this as ThrowableItem;
                        if(thi && thi.thrown)
                            return false;
                        return true;
                    }
                    return false;
                }
            );
        }

        // Only the base values are applied here; upgrade values are applied later by
        // ApplyUpgradeProperties, which looks them up again.
        m_baseValues = ItemKing.GetBaseTuneableItemValues(this.m_itemType);
        m_upgradeValues = ItemKing.GetUpgradeTuneableItemValues(this.m_itemType);
        if (m_baseValues != null) {
            ApplyTuneableItemValues(m_baseValues);
        }

        if(m_hasCustomPromptText) {
            LocalisationID parsedCustomPrompt;

            if(Enum.TryParse<LocalisationID>(m_customPromptIDText, out parsedCustomPrompt)) {
                m_customPromptID = parsedCustomPrompt;
            } else {
                Debug.LogError("Item has a custom prompt text field which isn't a valid localisation ID");
            }
        }

        // Renderers are gathered last so components added above are already in place before the
        // projector is created.
        Helpers.GetComponentsInChildrenUsingStopLayer(ref m_allRenderersIncludingInactive, transform, true);
        m_multiFloorNoProjector = MultiFloorNoProjector.Create(
            this,
            m_allRenderersIncludingInactive,
            transform
        );
    }

    /// <summary>
    /// Only an unowned item whose type ItemKing rejects as invalid loses overdraw; owned items and
    /// unowned valid items both keep it.
    /// </summary>
    protected void SetItemOutlineOverdraw() {
        if (m_itemOutline != null) {
            if (this.owner != null) {
                m_itemOutline.currentOverdraw = true;
            } else if (!ItemKing.IsValidItem(m_itemType)) {
                m_itemOutline.currentOverdraw = false;
            } else {
                m_itemOutline.currentOverdraw = true;
            }
        }
    }

    /// <summary>
    /// Needs a live owner and a remembered owner entity that reports being visible behind objects
    /// for this camera.
    /// </summary>
    private bool ShouldBeVisibleBehindObjectBecauseOfOwner(Camera camera) {
        return m_owner != null && m_currentOrLastOwnerMovingEntity != null && m_currentOrLastOwnerMovingEntity.GetVisibleBehindObject(camera);
    }

    /// <summary>
    /// Registers with the NetView for unreliable on-change sync and caches both layers, so the
    /// cached layer getters hold real values before the first late update.
    /// </summary>
    protected override void Start() {
        base.Start();

        if (m_netView != null) {
            this.m_netView.AddToObservedComponents(this);
            this.m_netView.NetViewSynchronization = NetViewSynchronization.UnreliableOnChange;
        }

        m_cachedLayer = ((IMultiFloorLayer)this).GetObjectLayer();
        m_cachedFloorLayer = ((IMultiFloorLayer)this).GetFloorLayer();

        Init();
    }

    /// <summary>
    /// Network interpolation runs first so the cached position and layers reflect where this frame
    /// moved the item.
    /// </summary>
    public override void DUOLateUpdate() {
        base.DUOLateUpdate();

        NetworkTransformUpdate();

        m_threadSafePosition = this.transform.position;

        // HACK: States can move items around WITHOUT setting the relevant trigger within its vision sense target.  We don't want this for performance reasons in other cases.
        if (m_visionSenseTarget != null) {
            // The threshold is on the squared distance, so 0.01 means 0.1 units; a move of 0.2
            // units gives 0.04 and refreshes the vision target's cached position.
            if ((m_visionSenseTarget.PossiblyOutOfDatePosition() - m_threadSafePosition).sqrMagnitude > 0.01f) {
                m_visionSenseTarget.UpdateCachedPosition();
            }
        }

        // These cached values are what GetCachedObjectLayer and GetCachedFloorLayer return until
        // the next late update.
        m_cachedLayer = ((IMultiFloorLayer)this).GetObjectLayer();
        m_cachedFloorLayer = ((IMultiFloorLayer)this).GetFloorLayer();
    }

    /// <summary>
    /// Of the deterministic update passes only the late update is used, which runs DUOLateUpdate.
    /// </summary>
    public override bool DoFixedUpdate { get { return false; } }

    public override bool DoLateUpdate { get { return true; } }

    public override bool DoUpdate { get { return false; } }

    /// <summary>
    /// Each cached reference is fetched only while it is still null, so repeat calls are cheap and
    /// change nothing except clearing m_playerPickingUp.
    /// </summary>
    protected virtual void Init() {
        if (audioManager == null) {
            audioManager = PersistentScripts.AudioManager.value();
        }

        if (ai_Manager == null) {
            ai_Manager = PersistentScripts.AIManager.value();
        }

        if (m_userManager == null) {
            this.m_userManager = UserManager.Instance;
        }

        if (m_playerScoreTracking == null) {
            this.m_playerScoreTracking = PersistentScripts.PlayerScoreTracking.value();
        }

        if(m_FloorFilter == null)
        {
            m_FloorFilter = GetComponent<FloorFilter>();
        }

        if (m_LevelData == null) {
            m_LevelData = PersistentScripts.LevelData.value();
        }

        if (m_rigidBody == null) {
            this.m_rigidBody = GetComponent<Rigidbody>();
        }

        // The root's own collider is preferred; otherwise the first non-trigger child collider is
        // used. If all are triggers the field stays null and is searched again on the next Init.
        if (m_itemCollider == null) {
            this.m_itemCollider = GetComponent<Collider>();
            if (this.m_itemCollider == null) {
                Collider[] colliders = GetComponentsInChildren<Collider>();
                for (int i = 0; i < colliders.Length; ++i) {
                    Collider collider = colliders[i];
                    if (!collider.isTrigger) {
                        this.m_itemCollider = collider;
                        break;
                    }
                }
            }
        }

        if (m_Renderer == null) {
            this.m_Renderer = GetComponent<Renderer>();
        }

        if(m_visionSenseTarget == null) {
            m_visionSenseTarget = GetComponent<VisionSenseTarget>();
        }

        this.m_playerPickingUp = null;

        // Maps the collider to this item once, so hits on it can be traced back to the item;
        // OnDestroy removes the mapping.
        if(m_itemCollider != null) {
            if(!ColliderRegistry<Item>.ColliderIsRegistered(m_itemCollider)) {
                ColliderRegistry<Item>.RegisterCollider(m_itemCollider, this);
            }
        }
    }

    /// <summary>
    /// Undoes the registrations made in Awake and Init before the base teardown.
    /// </summary>
    protected override void OnDestroy() {
        if (m_itemCollider != null && ColliderRegistry<Item>.ColliderIsRegistered(m_itemCollider))
        {
            ColliderRegistry<Item>.UnregisterCollider(m_itemCollider);
        }
        ownedAudio.Remove(this.gameObject);

        m_allItemGameObjects.Remove(this.gameObject);

        base.OnDestroy();
    }

	#region PickUp and Drops

    /// <summary>
    /// Needs a non-null owner, since it reads owner.layer.
    /// </summary>
    public void SetLayerToOwner() {
        SetFloorByLayer(owner.layer, FloorFilter.SetFloorReason.Relocate);
    }

    /// <summary>
    /// The owner must already be set before this call, since it reads owner's components and layer.
    /// Stats and net view id are reset, then filled only for a player owner UserManager knows;
    /// colliders and renderer are turned off before the pickup callbacks run.
    /// </summary>
    public virtual void Pickup() {
        this.Init();
        this.controls = this.owner.GetComponent<PlayerControls>();
        SetFloorByLayer(owner.layer, FloorFilter.SetFloorReason.Relocate);

        m_playerStats = null;
        m_playerViewID = -1;
        if (m_currentOrLastOwnerMovingEntity is PlayerControl) {
            UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, owner);
            if (player != null) {
                m_playerStats = player.PlayerStats;
                m_playerViewID = player.PlayerNetViewID;
            }
        }

        SetColliderState(false);
        
        if (m_Renderer != null) {
            m_Renderer.enabled = false;
        }

        if (m_itemPickedUpCallbacks != null) {
            m_itemPickedUpCallbacks(this);
        }
    }

    public virtual bool CanUse() {
        return true;
    }

    public virtual bool CanUseInVent() {
        return false;
    }

    public virtual bool UseBreaksInvisibility() {
        return true;
    }

    /// <summary>
    /// The base behaviour only ends the player owner's invisibility when UseBreaksInvisibility is
    /// true; overrides keep it only by calling base.
    /// </summary>
    public virtual void Use() {
        if(m_ownerIsPlayer && UseBreaksInvisibility()) {
            PlayerControl playerControl = m_currentOrLastOwnerMovingEntity as PlayerControl;
            if (playerControl != null) {
                playerControl.ForceEndInvisibility();
            }
        }
    }

    /// <summary>
    /// Only implemented by some derivatives. Called each frame while using is held.
    /// </summary>
    /// <param name="useHeldTime"> The time in seconds that the use button has been held. </param>
    public virtual void UpdateItemHoldUseProgress(float useHeldTime) {
    }

    /// <summary>
    /// Shows the renderer and runs the dropped callbacks, then ignores collisions with a dead owner
    /// and with every player, and finally asks the master client to release the ownership id.
    /// </summary>
    public virtual void Drop(bool destroyOnDrop) {
        if (this.m_Renderer != null)
        {
            this.m_Renderer.enabled = true;
        }

        if (m_itemDroppedCallbacks != null) {
            m_itemDroppedCallbacks(this);
        }

        // check to see if we're dead if so ignore collision with item we just dropped
        if (this.m_currentOrLastOwnerMovingEntity.GetHealthComponent().Dead() && itemCollider != null) {
            foreach (Collider collider in this.m_currentOrLastOwnerMovingEntity.colliders) {
                Helpers.IgnoreCollision(collider, this.itemCollider);
            }
        }

        // Make sure it doesn't collide with the player
        using (var enumerator = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any)) {
            while (enumerator.MoveNext()) {
                UserManager.Player j = enumerator.Current;
                if (j != null) {
                    // Each player's collider is told to ignore this item's collider, so a dropped
                    // item does not collide with any player.
                    Helpers.IgnoreCollision(j.PlayerControl.GetCollider(), this.itemCollider);
                }
            }
        }

        // The master client runs ReleaseOwnershipID, resetting its ownership id to -1 so the next
        // SetOwnershipID can take effect there.
        this.NetView.RPC("ReleaseOwnershipID", NetTargets.MasterClient);
        
    }

    public virtual void CarriedOutOfLevel() {

    }
    #endregion

    public virtual Sprite GetSprite(bool selected) {
        return ItemKing.GetSprite(this.m_itemType, ItemKing.ItemSpriteType.HUD);
    }

    public string GetPickupSound() {
        if (!string.IsNullOrEmpty(m_customPickupSound)) {
            return m_customPickupSound;
        } else {
            return ItemKing.GetItemPickupSound(this.m_itemType);
        }
    }

    /// <summary>
    /// With a custom prompt, ItemKing's details are copied into a new instance before the text is
    /// replaced, so the shared details are left unchanged.
    /// </summary>
    public HUDPromptDetails.ButtonPromptDetails GetPickupPromptDetails() {
        if(m_hasCustomPromptText) {
            if(m_pickupPromptDetails != null) {
                return m_pickupPromptDetails;
            } 

            m_pickupPromptDetails = new HUDPromptDetails.ButtonPromptDetails(ItemKing.GetPickupPromptDetails(m_itemType));
            
            m_pickupPromptDetails.m_promptText = m_customPromptID;
            return m_pickupPromptDetails;
        }
        return ItemKing.GetPickupPromptDetails(this.m_itemType);
    }

    /// <summary>
    /// Casts twice from the item toward the player, first along the ground plane and then along the
    /// full 3D direction, both limited to the 3D distance. Each cast passes if it hits nothing or
    /// its first hit is tagged Player; false only when both are blocked.
    /// </summary>
    public bool CanPickUpRay(GameObject player)
    {
        Vector3 playerItemVector;
        Ray ItemPlayerRay;
        RaycastHit hitInfo;
        hitInfo = new RaycastHit();
        
        // The y difference is zeroed, so for an item at the origin and a player at (3,4,0) the
        // first ray runs along +x for 5 units.
        playerItemVector = new Vector3(player.transform.position.x - this.transform.position.x, 0, player.transform.position.z - this.transform.position.z);
        ItemPlayerRay = new Ray(this.transform.position, playerItemVector);
        // The range is the distance to the player.
        if (Physics.Raycast(ItemPlayerRay, out hitInfo, (player.transform.position - this.transform.position).magnitude))
        {
            Debug.DrawRay(ItemPlayerRay.origin, playerItemVector);
            if (hitInfo.collider.CompareTag("Player")) {
                return true;
            }
        }
        else {
            return true;
        }

        playerItemVector = new Vector3(player.transform.position.x - this.transform.position.x, player.transform.position.y - this.transform.position.y, player.transform.position.z - this.transform.position.z);
        ItemPlayerRay = new Ray(this.transform.position, playerItemVector);
        if (Physics.Raycast(ItemPlayerRay, out hitInfo, (player.transform.position - this.transform.position).magnitude)) {
            Debug.DrawRay(ItemPlayerRay.origin, playerItemVector);
            if (hitInfo.collider.CompareTag("Player")) {
                return true;
            }
        }
        else {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Both prefabs are loaded together the first time, with the blood prefab's null check as the
    /// only guard.
    /// </summary>
    internal static void PreLoadPrefabs() {
        if(m_bloodPrefab == null)
        {
            m_bloodPrefab = Resources.Load("Blood");
            m_shotParticlePrefab = Resources.Load("ShotParticle");
        }
    }


    protected virtual float GetDamageMultiplier(GameObject hit, Vector3 hitPoint) {
        return 1.0f;
    }

    protected virtual bool UseShotReactionsOnDamage() {
        return true;
    }

    /// <summary>
    /// Classifies the target by tag in the order AI, Player, Door, picks damage, applies shot
    /// reactions and impact effects, and returns the target's GetHealth01 or 100 when it has no
    /// Health.
    /// </summary>
    protected float ApplyDamage(GameObject hit, Vector3 hitPoint, Vector3 impactDirection) {
        bool isPlayer = false;
        bool isAI = false;
        bool isDoor = false;
        if (hit.CompareTag("AI")) {
            isAI = true;
        }
        else if (hit.CompareTag("Player")) {
            isPlayer = true;
        }
        else if (hit.CompareTag("Door")) {
            isDoor = true;
        }

        // Check if the hit object was a Placed Device, for sound impact calculation.
        bool isPlacedMineOrSecurityCamera = PlacedRemoteDevice.ActivePlacedMines.Contains(hit) || SecurityCameraBehaviour.AllSecurityCameraGOs.Contains(hit);
        // True only for an AI hit by an item whose current or last owner was a player; an AI hit
        // by any other item falls to the inanimate branch below.
        bool isFriendlyAI = isAI ? ownerIsPlayer : false;

        Health health = hit.GetComponent<Health>();

        // The last owner's damage dealer is told about this item before any damage is applied, and
        // its damage type drives the reaction and effect checks below.
        DamageDealer damageDealer = m_currentOrLastOwnerMovingEntity.GetDamageDealer();
        if(damageDealer) damageDealer.Set(this);

        if (health != null) {
            if (isPlayer) {
                // Ensure we are not already dead.
                if (!health.Downed) {
                    health.SetLastGunInfo(hitPoint, impactDirection);
                    health.ApplyDamage(new Health.DamageParam(m_playerDamage.m_damageAmount, m_playerDamage.m_stunTime), GetDamageMultiplier(hit, hitPoint), damageDealer);
                }
            }
            else if (isFriendlyAI) {
                health.SetLastGunInfo(hitPoint, impactDirection);
                health.ApplyDamage(new Health.DamageParam(
                                       m_aiDamage.m_damageAmount, 
                                       CalculateStunMultiplier(m_aiDamage.m_stunTime, hit.gameObject)
                                    ), 
                                    GetDamageMultiplier(hit, hitPoint), damageDealer);
            }
            else if (!isDoor && !isPlacedMineOrSecurityCamera) {
                // Apply damage to "inanimate" object.
                // Explosive Barrels have health and can be destroyed by a few shots.
                float inanimateObjectDamageAmount = InanimateObjectDamageAmount;
                if(m_aiDamage.m_damageAmount == 0 && m_playerDamage.m_damageAmount == 0) {
                    inanimateObjectDamageAmount = 0;
                }
                // Damage type is left to the item's damage multiplier; stun time is always zero
                // for this branch.
                health.ApplyDamage(new Health.DamageParam(inanimateObjectDamageAmount, 0), GetDamageMultiplier(hit, hitPoint), damageDealer);
            }
        }

        // Apply shot reaction to targets we shot AI at
        if (isFriendlyAI) {
            AI ai = MovingEntity.GetAI(hit.gameObject, true);
            // Shot reactions need an initialised animator, the subclass to allow them, and a
            // non-electric damage type.
            if (ai != null && Helpers.IsAnimatorInitialised(ai.AnimatorComponent) && UseShotReactionsOnDamage() && !(damageDealer.CurrentDamageType == DamageDealer.DamageType.Electric)) {
                ai.AnimatedObjComponent.SetAnimationInt(AnimationID.ShotReaction, ai.GetNewReactionValue());
            }
        }

        // Instantiate impact prefab if target was not a placed device
        if (!isPlacedMineOrSecurityCamera) {
            bool isTargetValid = isPlayer || isFriendlyAI;

            // Electric and neural damage spawn no particles, matching the gas comment, while the
            // sound below still plays.
            if (    // gasses have no blood or particle effect
                damageDealer.CurrentDamageType != DamageDealer.DamageType.Electric
             && damageDealer.CurrentDamageType != DamageDealer.DamageType.Neural
            ) {
                Quaternion rot = Quaternion.FromToRotation(Vector3.down, impactDirection);

                if (DamageParticleEmitter.Spawn(hit, hitPoint, rot, this.gameObject.layer)) {
                    UnityEngine.Object impactParticlePrefab = isTargetValid ? m_bloodPrefab : m_shotParticlePrefab;
                    // The spawned particle is moved onto the item's layer recursively so it
                    // appears on the same floor.
                    GameObject particle = Instantiate(impactParticlePrefab, hitPoint, rot) as GameObject;
                    if (particle != null) {
                        Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(particle.transform, this.gameObject.layer, true);
                    }
                }
            }

            // If target hit wasn't a player determine if sound should be played on that surface
            int surface = isTargetValid ? 2 : 0; // default to flesh/default
            if (!isTargetValid) {
                SurfaceObject.SurfaceType? surfaceType = SurfaceObject.GetSurfaceType(hit.gameObject);

                if (surfaceType.HasValue) {
                    switch (surfaceType.Value) {
                        case SurfaceObject.SurfaceType.Glass:
                            surface = 1;
                            break;
                        case SurfaceObject.SurfaceType.Wood:
                            surface = 0;
                            break;
                        case SurfaceObject.SurfaceType.Metal:
                            surface = 3;
                            break;
                    }
                }
            }

            m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Surface", new AudioParameterValue().SetInt(surface));
            audioManager.Play("Imp_Bullets", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(hit.gameObject, -1, 2, false, hitPoint), false, null, null, 1, 1, m_audioParams);
            // health may be null here when the target had no Health component.
            OnApplyDamage(health);
        }

        return health != null ? health.GetHealth01() : 100;
    }

    /// <summary>
    /// Only an AI that is not an NPC gets its variant's multiplier, e.g. stun 2 with multiplier 1.5
    /// gives 3; everything else keeps the stun time unchanged.
    /// </summary>
    private float CalculateStunMultiplier(float stunTime, GameObject gameObject) {
        float bonusTimeMultiplier = 1;

        AI targetAI = MovingEntity.GetAI(gameObject, false);
        AINPC targetNPC = MovingEntity.GetAINPC(gameObject, false);
        if (targetAI != null && targetNPC == null) {
            bonusTimeMultiplier = EnemyVariants.GetVariantStunTimeMultiplier(targetAI.ClassType.m_VariantType);
        }

        return stunTime * bonusTimeMultiplier;
    }

    /// <summary>
    /// Gives subclasses the opportunity to modify player stats and such after the target Health component has been hit.
    /// </summary>
    /// <param name="targetHealthComponent"> The target Health component that was hit. </param>
    protected virtual void OnApplyDamage(Health targetHealthComponent) {

    }

    /// <summary>
    /// Re-enabling re-adds the item to the static arrays and, if it is carried, moves its floor to
    /// the owner's.
    /// </summary>
    protected override void OnEnable() {
		base.OnEnable();

        Helpers.AddToArray(ref m_allItems, this);
        if (!m_allItemGameObjects.Contains(this.gameObject)) {
            m_allItemGameObjects.Add(this.gameObject);
        }
        Helpers.AddToArray(ref m_AllItemColliders, this.itemCollider);
        if (this.owner != null) {
            SetFloorByLayer(this.owner.layer, FloorFilter.SetFloorReason.Relocate);
        }
    }

    /// <summary>
    /// A layer that maps to floor number -1000 is skipped, leaving the filter's floor unchanged.
    /// </summary>
    public void SetFloorByLayer(int layer, FloorFilter.SetFloorReason reason) {
        int floorNum = MultiFloor.LayerToFloorNumber(layer);
        if (floorNum != -1000) {
            m_FloorFilter.SetFloor(floorNum, reason);
        }
    }

	/// <summary>
	/// The item leaves the static arrays before the disable delegates run, so handlers no longer
	/// find it there.
	/// </summary>
	protected override void OnDisable() {
        Helpers.RemoveFromArrayQuick(ref m_allItems, this);
        Helpers.RemoveFromArrayQuick(ref m_AllItemColliders, this.itemCollider);

        if(m_itemDisableDelegate != null) {
            m_itemDisableDelegate(this);
        }

		base.OnDisable();
	}

	#region Item Tuneable Functions

    /// <summary>
    /// Only values actually present override fields; a null stack limit leaves m_StackMaxLimit as
    /// it was. Subclasses extend this for their own fields.
    /// </summary>
    protected virtual void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues) {
        if(tuneableItemsValues != null) {
            if(tuneableItemsValues.m_stackMaxLimit != null) m_StackMaxLimit = tuneableItemsValues.m_stackMaxLimit.Value;
        }
    }

    /// <summary>
    /// Fills each missing tuneable with the item's current value, so callers get a complete set.
    /// </summary>
    protected virtual void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
    {
        if (tuneableItemsValues != null)
        {
            if(tuneableItemsValues.m_stackMaxLimit == null) tuneableItemsValues.m_stackMaxLimit = m_StackMaxLimit;
        }
    }

    /// <summary>
    /// Looks the upgrade values up afresh, logs an error if none exist, and marks the item upgraded
    /// either way.
    /// </summary>
    public void ApplyUpgradeProperties() {
        TuneableItemValues upgradeValues = ItemKing.GetUpgradeTuneableItemValues(this.m_itemType);
        if (upgradeValues != null) {
            ApplyTuneableItemValues(upgradeValues);
        }
        else {
            Debug.LogErrorFormat("Error: Trying to apply upgrade item values for {0} but non are found. Please set them up in items.json", this.m_itemType.ToString());
        }
        Upgraded = true;
    }

    /// <summary>
    /// May hand back null when ItemKing has no values for the type; the fill step accepts null.
    /// </summary>
    public TuneableItemValues GetTunableItemValues(bool isUpgraded) {
        TuneableItemValues values = isUpgraded ? ItemKing.GetUpgradeTuneableItemValues(this.m_itemType) : ItemKing.GetBaseTuneableItemValues(this.m_itemType);
        GetUntunedTunableValues(values);
        return values;
    }

    #endregion

    #region Network

    /// <summary>
    /// Bit flags 1, 2, 4 and 8 packed into the first byte of each update; computeSerializeFlags
    /// here sets only the first two.
    /// </summary>
    protected const byte ContainsAnyData = 1 << 0;
    protected const byte ContainsTransform = 1 << 1;
    protected const byte ContainsAmmoInfo = 1 << 2;
    protected const byte ContainsGrenadeInfo = 1 << 3;

    protected byte m_serializeFlags;
    /// <summary>
    /// Incremented before the flags are computed, so with a rate of 3 data goes out on writes 3, 6,
    /// 9 and so on, and the first two writes carry only the flags.
    /// </summary>
    int m_serializeWriteCount;

    protected virtual int ItemSerializeRate {
        get {
            return 3;
        }
    }


    /// <summary>
    /// The transform bit is set only while the item is unowned and has moved; it is sent only when
    /// the any-data bit is set on the same write.
    /// </summary>
    protected virtual byte computeSerializeFlags() {
        byte flags = 0;
        if (m_serializeWriteCount % ItemSerializeRate == 0) {
            flags |= ContainsAnyData;
        }
        if (this.owner == null && NetworkTransformChanged()) {
            flags |= ContainsTransform;
        }

        return flags;
    }

    /// <summary>
    /// Returns false here, so items that do not override it write and read nothing, and both ends
    /// must agree.
    /// </summary>
    protected virtual bool ShouldSerializeItem() {
        return false;
    }

    protected virtual bool ShouldSerializeRenderState() {
        return true;
    }

    /// <summary>
    /// Writer and reader must stay in the same order: flags byte, then position, rotation and
    /// velocity if the transform bit is set, then the render bool if ShouldSerializeRenderState,
    /// all only when the any-data bit is set.
    /// </summary>
    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if(!ShouldSerializeItem()) {
            return;
        }

        if (stream.isWriting) {
            m_serializeWriteCount++;

            m_serializeFlags = computeSerializeFlags();
            stream.SendNext(m_serializeFlags);

            // check for conditions of serializing
            if ((m_serializeFlags & ContainsAnyData) == ContainsAnyData) {
                if ((m_serializeFlags & ContainsTransform) == ContainsTransform) {
                    stream.SendNext(this.transform.position);
                    stream.SendNext(this.transform.rotation);
                    stream.SendNext(this.rigidBody.velocity);

                    // The sent values become the baseline for NetworkTransformChanged, so only
                    // later movement counts as a change.
                    m_LastNetworkPosition = this.transform.position;
                    m_LastNetworkRotation = this.transform.rotation;
                    m_LastNetworkDirection = this.rigidBody.velocity;
                }

                if(ShouldSerializeRenderState()) {
                    bool enabled = false;
                    // False is sent when the item is unowned or has no renderer, whatever the
                    // renderer's state.
                    if (m_Renderer != null && owner != null) {
                        enabled = this.m_Renderer.enabled;
                    }
                    stream.SendNext(enabled);
                }

                // The writing side never interpolates toward received positions.
                m_UseNetworkPositions = false;
            }


        } else {
            m_serializeFlags = (byte)stream.ReceiveNext();

            if ((m_serializeFlags & ContainsAnyData) == ContainsAnyData) {
                if ((m_serializeFlags & ContainsTransform) == ContainsTransform) {
                    m_LastNetworkPosition = (Vector3)stream.ReceiveNext();
                    m_LastNetworkRotation = (Quaternion)stream.ReceiveNext();
                    m_LastNetworkDirection = (Vector3)stream.ReceiveNext();
                    // The delay between send and receipt is saved so extrapolation can subtract it
                    // later.
                    this.LastNetworkDataRxPingTime = (float)(NetManager.NetworkTime - info.timestamp);
                    this.LastNetworkDataReceivedTime = info.timestamp;
                    m_UseNetworkPositions = true;
                } else {
                    // A data update without a transform turns interpolation off until the next
                    // transform arrives.
                    m_UseNetworkPositions = false;
                }

                if (ShouldSerializeRenderState()) {
                    bool enabled = (bool)stream.ReceiveNext();
                    // The received render state is applied only while this copy also has an owner
                    // and a renderer.
                    if (m_Renderer != null && owner != null) {
                        this.m_Renderer.enabled = enabled;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Compared against squared distances, so position and velocity must change by about 0.032
    /// units to count.
    /// </summary>
    const float m_networkTransformChangedDelta = 0.001f;
    bool NetworkTransformChanged() {
        return (this.m_LastNetworkPosition - this.transform.position).sqrMagnitude > m_networkTransformChangedDelta
            || (this.m_LastNetworkDirection - this.rigidBody.velocity).sqrMagnitude > m_networkTransformChangedDelta
            || !this.m_LastNetworkRotation.AlmostEquals(this.transform.rotation, m_networkTransformChangedDelta);
    }

    /// <summary>
    /// Only unowned items holding received network positions are driven here; physics is switched
    /// to kinematic without gravity. A gap over 1 unit snaps straight to the received transform.
    /// </summary>
    protected virtual void NetworkTransformUpdate() {   
        // when NOT controlled by local player
        if (this.m_owner == null && m_UseNetworkPositions) {
            // set rigidbody to kinematic
            this.rigidBody.isKinematic = true;
            this.rigidBody.useGravity = false;
            

            // make sure we arent too far away for some reason
            if (Vector3.Distance(m_LastNetworkPosition, transform.position) > 1f) {
                transform.position = m_LastNetworkPosition;
                transform.rotation = m_LastNetworkRotation;
            } else {
                // Elapsed time since receipt minus the measured delay: received 0.15s ago with a
                // 0.05s delay gives 0.1, so velocity (2,0,0) aims 0.2 units past the last
                // position.
                float timeSince = (float)(NetManager.NetworkTime - this.LastNetworkDataReceivedTime);
                float timeDif = timeSince - this.LastNetworkDataRxPingTime;

                // Update Position
                Vector3 syncPosition = m_LastNetworkPosition + (m_LastNetworkDirection * timeDif);
                float speed = m_LastNetworkDirection.magnitude;
                if (speed <= 0f) {
                    // A stationary item still closes on its target at 5 units per second;
                    // otherwise it moves at the received speed.
                    speed = 5f;
                }
                transform.position = Vector3.MoveTowards(gameObject.transform.position, syncPosition, speed * Time.deltaTime);
                // Rotation turns up to 1000 degrees per second toward the received rotation.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, m_LastNetworkRotation, 1000f * Time.deltaTime);
            }          
        }
    }

    double LastNetworkDataReceivedTime;
    float LastNetworkDataRxPingTime;

    Vector3 m_LastNetworkPosition;
    Quaternion m_LastNetworkRotation;
    Vector3 m_LastNetworkDirection;
    bool m_UseNetworkPositions;

    #endregion

    #region Drop Order needed to match on all clients

    float m_LastDropTimeStamp = -1f;

    public float LastDropTimeStamp {
        get { return m_LastDropTimeStamp; }
        set {
            m_LastDropTimeStamp = value;
        }
    }

    #endregion

    #region Grant of ownership for sound origin to throwables

    /// <summary>
    /// -1 indicates invalid.
    /// No longer related with an InventorySlot instance ID; instead a permavalue assigned from the InventorySlot's owner (alive or dead moving entity) game object's GetInstanceID().
    /// </summary>
    int m_CurrentOwnershipID = -1;

    public int GetOwnershipID() {
        return m_CurrentOwnershipID;
    }

    /// <summary>
    /// Only takes effect while the id is -1, so the first claim holds until ReleaseOwnershipID
    /// resets it.
    /// </summary>
    public void SetOwnershipID(int id) {
        if (m_CurrentOwnershipID == -1) {
            m_CurrentOwnershipID = id;
        }
    }

    [PunRPC]
    public void ReleaseOwnershipID() {
        m_CurrentOwnershipID = -1;
    }
    #endregion


    #region Localising

    /// <summary>
    /// One slot per player number, indexed by casting the number, and guarded by the lock object
    /// below.
    /// </summary>
    float[] m_lastSensedByPlayer = new float[UserManager.PlayerNumbers.Count];
    object m_lastSensedByPlayerLockObj = new object();

    /// <summary>
    /// Invalid player numbers are logged and ignored without touching the array.
    /// </summary>
    public void SetSensedByPlayer(UserManager.PlayerNumber playerNumber, float timeSinceLevelLoad) {
        if(playerNumber.IsValid()) {
            lock (m_lastSensedByPlayerLockObj) {
                m_lastSensedByPlayer[(int) playerNumber] = timeSinceLevelLoad;
            }
        } else {
            Debug.LogError("Invalid playerNumber: " + playerNumber);
            return;
        }
    }

    /// <summary>
    /// Invalid player numbers give float.MaxValue, so any recent-sense check fails for them.
    /// </summary>
    public float TimeSinceSensedByPlayer(UserManager.PlayerNumber playerNumber) {
        if(playerNumber.IsValid()) {
            lock (m_lastSensedByPlayerLockObj) {
                return Time.timeSinceLevelLoad - m_lastSensedByPlayer[(int) playerNumber];
            }
        } else {
            return float.MaxValue;
        }
    }
    #endregion

    public virtual void FixAttachRotations() { }

    public VisionSenseTarget GetOwnerVisionSenseTarget() {
        return m_ownerVisionSenseTarget;
    }

    /// <summary>
    /// Adds to a multicast delegate that Pickup invokes after hiding the item.
    /// </summary>
    public void AddItemPickedUpDelegate(ItemPickedUpOrDroppedDelegate itemPickedUpDelegate) {
        m_itemPickedUpCallbacks += itemPickedUpDelegate;
    }

    public void RemoveItemPickedUpDelegate(ItemPickedUpOrDroppedDelegate itemPickedUpDelegate) {
        m_itemPickedUpCallbacks -= itemPickedUpDelegate;
    }

    public void AddItemDroppedDelegate(ItemPickedUpOrDroppedDelegate itemDroppedDelegate) {
        m_itemDroppedCallbacks += itemDroppedDelegate;
    }

    public void RemoveItemDroppedDelegate(ItemPickedUpOrDroppedDelegate itemDroppedDelegate) {
        m_itemDroppedCallbacks -= itemDroppedDelegate;
    }

    public override Item DUOGetObject() {
        return this;
    }

    public override DUOUniqueId DUOGetUniqueId() {
        return m_uniqueId; 
    }

    /// <summary>
    /// Is this item a complete instance, or just a "shell" for a NetView?
    /// </summary>
    public bool m_IsProxyItem {
        get;
        set;
    }

    public FloorFilter m_FloorFilter {
        get;
        set;
    } 

    public void AddItemDisableDelegate(ItemDisableDelegate d) {
        m_itemDisableDelegate += d;
    }

    public void RemoveItemDisableDelegate(ItemDisableDelegate d) {
        m_itemDisableDelegate -= d;
    }
    
    /// <summary>
    /// Last ground cast result, refreshed only when DoGroundDetection decides to recast.
    /// </summary>
    public RaycastHit groundInfo {
        get
        {
            return m_groundInfo;
        }
    }

    /// <summary>
    /// Starting at the maximum position makes the squared distance overflow to infinity, so the
    /// first detection always casts.
    /// </summary>
    private Vector3 m_groundInfoPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
    protected RaycastHit m_groundInfo = new RaycastHit();

    protected virtual void DoGroundDetection()
    {
        // Recasts only after moving more than 1 unit, starting 1 unit above the item and casting
        // down.
        if ((transform.position - m_groundInfoPosition).sqrMagnitude > 1.0f)
        {
            // Only ray cast down if we've moved
            MovingEntity.GroundDetection(transform.position + Vector3.up, Vector3.down, out m_groundInfo);
            m_groundInfoPosition = transform.position;
        }
    }

    int IMultiFloorLayer.GetObjectLayer() {
        return this.gameObject.layer;
    }

    /// <summary>
    /// A carried item takes its owner's floor layer; otherwise the layer of the ground collider
    /// below, or the item's own layer when nothing was hit.
    /// </summary>
    int IMultiFloorLayer.GetFloorLayer() {
        if (this.m_currentMovingEntity != null) {
            return ((IMultiFloorLayer)this.m_currentMovingEntity).GetFloorLayer();
        } else {
            DoGroundDetection();
            return this.m_groundInfo.collider != null ? m_groundInfo.collider.gameObject.layer : (((IMultiFloorLayer)this).GetObjectLayer());
        }
    }

    private int m_cachedLayer;
    private int m_cachedFloorLayer;

    int IMultiFloorLayer.GetCachedObjectLayer() {
        return m_cachedLayer;
    }

    int IMultiFloorLayer.GetCachedFloorLayer() {
        return m_cachedFloorLayer;
    }

    /// <summary>
    /// Defaults to one per stack until a tuneable stack limit overrides it.
    /// </summary>
    protected int m_StackMaxLimit = 1;
    public int StackAmountLimit() { return this.m_StackMaxLimit;  }
}
