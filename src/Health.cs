/*
 * Tracks a networked object's hit points, stun and downed state, and keeps every client in step
 * through Photon RPCs. Damage and healing enter through ApplyDamage, IncrementHealth or SetHealth,
 * which pick one client to broadcast RPC_HealthSetHealth. Each receiver then runs _SetHealth,
 * which clamps the value, notifies listeners, toggles the death and stun objects and updates the
 * recharge bookkeeping. Each Update, DUOUpdate regenerates player health toward a target taken
 * from tuneable tables and counts down the bleed-out timer while the player is downed. Static
 * registries map GameObjects and colliders to instances, and all instances share the recharge
 * tables and a single recharge DamageDealer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tests.SceneValidation;

/// <summary>
/// RequireComponent makes Unity add a NetView alongside this component; Start still checks for it
/// and logs an error if it is missing.
/// </summary>
[RequireComponent(typeof(NetView))]
public class Health : GenericDeterministicUpdateObject, ILevelState
{
    /// <summary>
    /// Current hit points, kept within 0..m_initialHealth by _SetHealth; exactly 0 counts as not
    /// Alive.
    /// </summary>
    float m_health = 0.0f;

    bool m_indestructable = false;
    bool m_unStunable = false;

    public float m_initialHealth = 10.0f;

    float m_diedTime = 0.0f;

    /// <summary>
    /// Passed by ref to the add and remove helpers, so _SetHealth reads the field afresh on each
    /// iteration instead of caching the array.
    /// </summary>
    IHealthListener[] m_healthListeners = new IHealthListener[0];

    public enum BodyHiddenState
    {
        notHidden,  // normal
        hiding,
        hidden,
    }

    /// <summary>
    /// Changed only through the bodyHiddenState setter, which acts only when the value really
    /// changes.
    /// </summary>
    BodyHiddenState m_bodyHiddenState;

    // in game responsibilities
    [TestNullGameObjectReferences]
    public GameObject[] m_disableObjectsOnDeath;

    // outgame responsibilities
    [TestNullGameObjectReferences]
    public GameObject[] m_enableObjectsOnDeath;

    [TestNullGameObjectReferences]
    public GameObject[] m_enableObjectsWhileStunned;

    [TestNullGameObjectReferences]
    public GameObject[] m_disableObjectsWhileStunned;
    bool m_stunned;
    /// <summary>
    /// Incremented by every Stun coroutine; a coroutine clears the stun only if no later stun
    /// started while it waited.
    /// </summary>
    int m_stunGeneration = 0;

    /// <summary>
    /// Stays 0 until the first stun ends, so for a never-stunned object
    /// TimeSinceRecoveredFromBeingStunned equals the time since level load.
    /// </summary>
    float m_lastRecoveredFromStunnedTime = 0.0f;
    public bool HasBeenStunned { get; private set; }
    public float BecameStunnedTime { get; private set; }
    public float TimeSinceRecoveredFromBeingStunned
    {
        get
        {
            return Time.timeSinceLevelLoad - m_lastRecoveredFromStunnedTime;
        }
    }
    bool m_downed = false;
    /// <summary>
    /// Seconds a downed player has before bleeding out; copied into m_downedTimeLeft each time
    /// Downed is set to true.
    /// </summary>
    float m_bleedoutLength = 25.0f;

    float m_downedTimeLeft = 0.0f;

    PlayerControl m_playerControl;

    Animator m_animator;


    PlayerInventory m_playerInventory;

    MovingEntity m_movingEntity;

    UserManager m_userManager;

    /// <summary>
    /// Lowest health reached since Awake or the last respawn; the recharge target is recalculated
    /// only when damage pushes health below it.
    /// </summary>
    float m_baseHealthNoRecharge = 0;
    /// <summary>
    /// Health a player regenerates up to, looked up from the current recharge table; while it is 0
    /// no regeneration happens.
    /// </summary>
    int m_rechargeTarget = 0;
    float m_lastDamagedTime = 0.0f;

    /// <summary>
    /// Multiplies incoming damage in ApplyDamage; written through the write-only HealthModifer
    /// property.
    /// </summary>
    float m_healthModifier = 1.0f;
    LastGunHitInfo m_lastGunHitInfo = new LastGunHitInfo();

    /// <summary>
    /// One recharge dealer shared by all instances and created by the first Health to run Start; it
    /// is passed as doneBy for regeneration and bleed-out.
    /// </summary>
    static DamageDealer m_rechargeDamageDealer;

    /// <summary>
    /// Creating this instance runs TuneablesUpdater's static constructor, which subscribes the
    /// table reload to LevelData.OnTuneablesLoaded once.
    /// </summary>
    private static TuneablesUpdater m_tuneablesUpdater = new TuneablesUpdater();
    /// <summary>
    /// Holds only enabled instances: entries are added in OnEnable and removed in OnDisable.
    /// </summary>
    private static Dictionary<GameObject, Health> m_gameObjectToHealth = new Dictionary<GameObject, Health>();
    public static HashSet<Health> m_all = new HashSet<Health>();

    private static RechargeData m_normalRechargeData = new RechargeData();
    private static RechargeData m_hardcoreModeRechargeData = new RechargeData();

    [System.Serializable]
    public struct DamageParam
    {
        public float m_damageAmount;
        public float m_stunTime;

        public DamageParam(float damage, float stunTime = 0f)
        {
            m_damageAmount = damage;
            m_stunTime = stunTime;
        }
    }

    public class LastGunHitInfo
    {
        public Vector3 m_LastGunHitPoint;
        public Vector3 m_impactDirection;
        public bool m_ReceivedValues;
    }

    /// <summary>
    /// On Loaded, deactivates every on-death object, or only the items its ItemSpawner has spawned,
    /// so they appear only when _SetHealth brings health to zero.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Loaded)
        {
            // Turn off the items the client will be picking up
            // because they start on the ground rather than in the player's inventory and
            // we can't parent them to the player.
            foreach (GameObject go in m_enableObjectsOnDeath)
            {
                if (go != null)
                {
                    ItemSpawner spawner = go.GetComponent<ItemSpawner>();
                    if (spawner != null)
                    {
                        spawner.SetSpawnedItemsActive(false);
                    }
                    else
                    {
                        go.SetActive(false);
                    }
                }
            }
        }
    }

    public override bool DoFixedUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoLateUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Finds enabled instances only, so a disabled or never-enabled Health gives null. go must not
    /// be null, because Dictionary.TryGetValue throws on a null key; nullOK only suppresses the
    /// error log.
    /// </summary>
    public static Health GetHealth(GameObject go, bool nullOK = false)
    {
        Health health;
        if (m_gameObjectToHealth.TryGetValue(go, out health))
        {
            return health;
        }

        if (!nullOK)
        {
            Debug.LogError("Unknown Health " + go);
        }

        return null;
    }

    private class RechargeData
    {
        private const float DefaultReviveAmount = 100.0f;

        public float m_rechargeRate = 0;
        public float m_rechargeDelay = 0;

        public Dictionary<int, int> m_rechargeTable = new Dictionary<int, int>();

        public float m_reviveAmount = DefaultReviveAmount;

        /// <summary>
        /// Reads the section named by rechargeType, for example the key
        /// "Normal/RechargeValues/HealthPerSecond". Rate and delay keep their previous values when
        /// their keys are absent.
        /// </summary>
        public void ReadFromTunable(string rechargeType)
        {
            Assets.Scripts.TuneableData.TuneableReader reader = new Assets.Scripts.TuneableData.TuneableReader();
            Dictionary<string, object> tuneableData = reader.ReadFile("HealthRecharging");
            if (tuneableData != null)
            {
                // The table is cleared only when the file loaded; if the read returns null,
                // earlier entries stay.
                m_rechargeTable.Clear();
                float rechargeRate = 0;
                if (TunableHelpers.TryGetValue<float>(tuneableData, rechargeType + "/RechargeValues/HealthPerSecond", out rechargeRate))
                {
                    m_rechargeRate = rechargeRate;
                }
                float rechargeDelay = 0;
                if (TunableHelpers.TryGetValue<float>(tuneableData, rechargeType + "/RechargeValues/DelayBeforeRecharge", out rechargeDelay))
                {
                    m_rechargeDelay = rechargeDelay;
                }

                List<object> rechargeTable = null;
                TunableHelpers.TryGetValue<List<object>>(tuneableData, rechargeType + "/RechargeRanges", out rechargeTable);
                if (rechargeTable != null)
                {
                    // Only the first element of the RechargeRanges list is read. Its string keys
                    // are health thresholds mapped to regeneration targets: an entry "50": 75 lets
                    // a player whose lowest health is at least 50 regenerate to 75, as
                    // CalculateRechargeAmount applies it.
                    Dictionary<string, object> rangeTable = rechargeTable[0] as Dictionary<string, object>;
                    foreach (KeyValuePair<string, object> kvp in rangeTable)
                    {
                        int playerHealth = int.Parse(kvp.Key);
                        int healthTarget = System.Convert.ToInt32(kvp.Value);
                        if (!m_rechargeTable.ContainsKey(playerHealth))
                        {
                            m_rechargeTable.Add(playerHealth, healthTarget);
                        }
                        else
                        {
                            // On a duplicate threshold the first value read is kept.
                            Debug.LogErrorFormat("Trying to load duplicate recharge range {0} into table", playerHealth);
                        }
                    }

                }

                // TryGetValue writes m_reviveAmount directly, so a missing key has to be restored
                // to the default.
                if (!TunableHelpers.TryGetValue<float>(tuneableData, rechargeType + "/ReviveAmount", out m_reviveAmount))
                {
                    m_reviveAmount = DefaultReviveAmount;
                }
            }
            // Ensures threshold 1, the fallback key in CalculateRechargeAmount, exists, mapping to
            // 1 unless the file supplied its own entry for it.
            if (!m_rechargeTable.ContainsKey(1))
            {
                m_rechargeTable.Add(1, 1);
            }
        }
    }

    private class TuneablesUpdater
    {
        static TuneablesUpdater()
        {
            // Both tables reload on every tuneables load, and instances read them live through
            // m_currentRechargeData, so new values apply from the next frame.
            LevelData.OnTuneablesLoaded += (LevelData levelData) =>
            {
                m_normalRechargeData.ReadFromTunable("Normal");
                m_hardcoreModeRechargeData.ReadFromTunable("Hardcore");
            };
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Health starts full and the recharge baseline equals it, so the first damage always sets
        // a new low and computes a recharge target.
        m_health = m_initialHealth;
        m_baseHealthNoRecharge = m_health;
        m_lastDamagedTime = Time.timeSinceLevelLoad;

        // Puts the while-stunned objects into their unstunned state.
        UpdateStunnedEnableDisableObjects(false);

        m_animator = GetComponent<Animator>();

        m_playerInventory = GetComponent<PlayerInventory>();

        m_userManager = UserManager.Instance;
    }

    protected override void Start()
    {
        base.Start();

        // m_playerControl stays null for non-player entities, which turns off regeneration,
        // damage-time tracking and respawn for them.
        m_movingEntity = MovingEntity.GetMovingEntity(gameObject, true);
        m_playerControl = (m_movingEntity != null) ? m_movingEntity as PlayerControl: null;

        NetView = GetComponent<NetView>();
        if( NetView == null )
        {
            Debug.LogErrorFormat(gameObject, "Missing NetView component on {0}", gameObject.name );
        }
        
        // Every collider on the object is registered with ColliderRegistry<Health> against this
        // component; OnDestroy unregisters them, so registration is not tied to enable and
        // disable.
        Collider[] colliders = gameObject.GetComponents<Collider>();
        foreach (Collider collider in colliders)
        {
            ColliderRegistry<Health>.RegisterCollider(collider, this);
        }

        if(m_rechargeDamageDealer == null)
        {
            GameObject rechargeDealerGo = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/HealthRecharger"));
            if(rechargeDealerGo != null)
            {
                // The reserved network ID gives the recharger the same netViewID on each client,
                // so RPC_HealthSetHealth can resolve it as doneBy.
                NetHelpers.SetNetViewID(rechargeDealerGo, NetConfig.GetReservedNetID(NetConfig.ReservedNetID.HealthRecharger));
                m_rechargeDamageDealer = rechargeDealerGo.GetComponent<DamageDealer>();
            }
        }
    }

    protected override void OnDestroy()
    {
        Collider[] colliders = gameObject.GetComponents<Collider>();
        foreach (Collider collider in colliders)
        {
            ColliderRegistry<Health>.UnregisterCollider(collider);
        }

        base.OnDestroy();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        m_all.Add(this);
        // Dictionary.Add throws when the GameObject is already mapped, so only one Health per
        // GameObject can be enabled at a time.
        m_gameObjectToHealth.Add(gameObject, this);
    }

    protected override void OnDisable()
    {
        m_all.Remove(this);
        m_gameObjectToHealth.Remove(gameObject);
        base.OnDisable();
    }

    public void AddHealthChangeListener( IHealthListener listener )
    {
        Helpers.AddToArray<IHealthListener>(ref m_healthListeners, listener);
    }

    public void RemoveHealthChangeListener( IHealthListener listener)
    {
        Helpers.RemoveFromArrayQuick<IHealthListener>( ref m_healthListeners, listener );
    }

    /// <summary>
    /// Fraction of full health; for example, 7 of 10 gives 0.7, and values outside 0..1 are
    /// clamped.
    /// </summary>
    public float GetHealth01()
    {
        return Mathf.Clamp01(m_health / m_initialHealth);
    }

    /// <summary>
    /// Set body hidden state (to hide this object's body), sends RPC to all clients if master.
    /// </summary>
    public void SetBodyHiddenState(BodyHiddenState bodyHiddenState)
    {
        // Non-master clients do nothing; the master or offline client broadcasts, and each target
        // applies the state through RPC_SetBodyHiddenState.
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            if (NetView != null)
            {
                NetView.RPC("RPC_SetBodyHiddenState", NetTargets.All, (byte)bodyHiddenState);
            }
        }
    }

    // Set body hidden state when received RPC
    [PunRPC]
    public void RPC_SetBodyHiddenState(byte hiddenStateAsByte)
    {
        _SetBodyHiddenState((BodyHiddenState)hiddenStateAsByte);
    }

    // _SetBodyHiddenState, but only commit changes if the state differs
    private void _SetBodyHiddenState(BodyHiddenState bodyHiddenState)
    {
        // Assigning through the property setter is what skips unchanged states and deactivates
        // hidden bodies.
        this.bodyHiddenState = bodyHiddenState;
    }

    /// <summary>
    /// Only one client broadcasts a change: the owner of doneBy's NetView, or the master or offline
    /// client when there is no dealer NetView. Any other caller returns without effect.
    /// </summary>
    public void SetHealth(float health, float stunTime, DamageDealer doneBy, bool allowIncrement = false)
    {
        DebugHelpers.LogMethod(DebugHelpers.LogGroup.Health, health, stunTime, doneBy);

        // self inflicted damage are not allowed
        if (doneBy != null)
        {
            if (doneBy.gameObject == gameObject)
            {
                return;
            }
        }

        // determine if we should send the RPC from a master client
        bool sendFromMasterClient;
        if (doneBy != null && doneBy.NetView != null)
        {
            // if whomever did it is the owner then we send the RPC
            sendFromMasterClient = doneBy.NetView.isMine;
        }
        else if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            // if we don't have a doneBy player then it could be anyone
            // so first come first served
            sendFromMasterClient = true;
        }
        else
        {
            sendFromMasterClient = false;
        }

        if (sendFromMasterClient && NetView != null)
        {
            // -1 means no dealer, and RPC_HealthSetHealth skips the lookup for it; the ID travels
            // as a short and the damage type and item as bytes.
            int doneByNetViewID = -1;

            if (doneBy != null && doneBy.NetView != null)
            {
                doneByNetViewID = doneBy.NetView.netViewID;
            }

            Vector3 damagePoint = Vector3.zero;

            if (doneBy != null)
            {
                damagePoint = doneBy.transform.position;
            }

            DamageDealer.DamageType damageType = (doneBy != null) ? doneBy.CurrentDamageType : DamageDealer.DamageType.Normal;
            ItemKing.Item itemType = (doneBy != null) ? doneBy.ItemType : ItemKing.Item.Empty;
            
            // A zero netViewID is not used as an RPC target here, so the change is applied only on
            // this client and an error is logged once.
            if( NetView.netViewID == 0)
            {
                _SetHealth(health, stunTime, doneBy, damageType, itemType, damagePoint, allowIncrement);
                DebugHelpers.LogErrorFormatOnceOnly(this, "SetHealth - NetView.netViewID == 0 on {0}", this.gameObject.name);
            }
            else
            {
                NetView.RPC("RPC_HealthSetHealth", NetTargets.All, health, stunTime, (short)doneByNetViewID, (byte)damageType, (byte)itemType, damagePoint, allowIncrement);
            }
        }
    }

    [PunRPC]
    public void RPC_HealthSetHealth(float health, float stunTime, short doneByNetViewID, byte damageTypeAsByte, byte itemTypeAsByte, Vector3 damagePoint, bool allowIncrement)
    {
        DebugHelpers.LogMethod(DebugHelpers.LogGroup.Health, health, stunTime, doneByNetViewID, damageTypeAsByte, itemTypeAsByte, damagePoint, allowIncrement);

        DamageDealer doneBy = null;

        if (doneByNetViewID != -1)
        {
            doneBy = NetView.Find<DamageDealer>(doneByNetViewID);
            if (doneBy != null)
            {
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.Health, "Found doneBy = {0} for id {1}", doneBy.name, doneByNetViewID);
            }
            else
            {
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.Health, "Failed to find doneBy for id {0}", doneByNetViewID);
            }
        }

        _SetHealth(health, stunTime, doneBy, (DamageDealer.DamageType)damageTypeAsByte, (ItemKing.Item)itemTypeAsByte, damagePoint, allowIncrement);
    }

    /// <summary>
    /// Applies a change on this client only. Health changes when the new value is lower and the
    /// object is not Indestructable, or higher with allowIncrement, and is clamped to
    /// 0..m_initialHealth. With max 10 and current 4, 7 with allowIncrement gives 7, 7 without it
    /// is ignored, and -2 gives 0.
    /// </summary>
    void _SetHealth(float health, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 _damagePoint, bool allowIncrement)
    {
        float originalHealth = m_health;

        if ((!Indestructable && health < m_health) || (allowIncrement && health > m_health))
        {
            m_health = Mathf.Clamp(health, 0.0f, m_initialHealth);
        }

        // The stun time is stamped even when the hit kills; the Stun coroutine itself starts only
        // if the object is still alive.
        if (stunTime > 0.0f && !UnStunnable)
        {
            BecameStunnedTime = Time.timeSinceLevelLoad;
            HasBeenStunned = true;
        }

        // The count is taken before the loop, so listeners added during a callback are not called
        // for this change.
        int numListenersToUpdate = m_healthListeners.Length;
        if( numListenersToUpdate > 0 )
        {
            Vector3 damagePoint;
            if (doneBy != null)
            {
                damagePoint = _damagePoint;
            }
            else
            {
                damagePoint = _damagePoint;
            }

            for(int index = 0; index < numListenersToUpdate; ++index)
            {
                IHealthListener listener = m_healthListeners[index];
                listener.HealthChanged(this, originalHealth, m_health, stunTime, doneBy, damageType, itemType, damagePoint);

                // Handle the case where the item was removed from within the listener
                if (index == m_healthListeners.Length || m_healthListeners[index] != listener)
                {
                    --index;
                    --numListenersToUpdate;
                }
            }
        }


        if (m_health != originalHealth)
        {
            // Only players record the damage time and lower the recharge baseline; healing never
            // raises the baseline, only RPC_HealthRespawn resets it.
            if (m_health < originalHealth && m_playerControl != null)
            {
                m_lastDamagedTime = Time.timeSinceLevelLoad;
                if (m_health < m_baseHealthNoRecharge)
                {
                    m_baseHealthNoRecharge = m_health;
                    CalculateRechargeAmount();
                }
            }

            // Health can reach exactly zero because of the clamp, and this block runs only on the
            // change to zero, so the death objects toggle once per death.
            if (m_health == 0.0f)
            {
                if (m_disableObjectsOnDeath != null)
                {
                    foreach (GameObject go in m_disableObjectsOnDeath)
                    {
                        if (go != null)
                            go.SetActive(false);
                        else
                        {
                            Debug.LogError("Missing disable object on death [click me]", this);
                        }
                    }
                }

                if(m_enableObjectsOnDeath != null)
                {
                    foreach (GameObject go in m_enableObjectsOnDeath)
                    {
                        if (go != null)
                        {
                            ItemSpawner spawner = go.GetComponent<ItemSpawner>();
                            if (spawner != null)
                            {
                                spawner.SetSpawnedItemsActive(true);
                            }
                            else
                            {
                                go.SetActive(true);
                            }
                        }
                        else
                        {
                            Debug.LogError("Missing enable object on death [click me]", this);
                        }
                    }
                }

                m_diedTime = Time.timeSinceLevelLoad;
            }
        }

        // Checks health after the change, so a killing blow starts no stun.
        if (Alive() && (stunTime > 0.0f) && !UnStunnable)
        {
            StartCoroutine(Stun(stunTime));
        }
    }

    /// <summary>
    /// With overlapping stuns, the latest one decides when the stun ends. A 3 s stun at t=0 and a 1
    /// s stun at t=1 get generations 1 and 2; at t=2 generation 2 clears the stun, and the first
    /// coroutine, waking at t=3, does nothing. WaitForSeconds counts scaled time.
    /// </summary>
    IEnumerator Stun(float stunTime)
    {
        int generation = ++m_stunGeneration;
        UpdateStunnedEnableDisableObjects(true);
        yield return new WaitForSeconds(stunTime);
        if (generation == m_stunGeneration)
        {
            UpdateStunnedEnableDisableObjects(false);
            m_lastRecoveredFromStunnedTime = Time.timeSinceLevelLoad;
        }
    }

    void UpdateStunnedEnableDisableObjects(bool stunned)
    {
        // Stunned() reads this flag.
        m_stunned = stunned;

        if(m_enableObjectsWhileStunned != null)
        {
            for(int i = 0; i < m_enableObjectsWhileStunned.Length; ++i)
            {
                GameObject go = m_enableObjectsWhileStunned[i];
                if (go != null)
                    go.SetActive(m_stunned);
                else
                {
                    Debug.LogError("Missing enable while stunned object [click me]", this);
                }
            }
        }

        if (m_disableObjectsWhileStunned != null)
        {
            for (int i = 0; i < m_disableObjectsWhileStunned.Length; ++i)
            {
                GameObject go = m_disableObjectsWhileStunned[i];
                if (go != null)
                    go.SetActive(!m_stunned);
                else
                {
                    Debug.LogError("Missing disable while stunned object [click me]", this);
                }
            }
        }
    }

    public void IncrementHealth(float delta, float stunTime, DamageDealer doneBy)
    {
        // A positive delta allows an increase; zero or negative deltas follow the damage rule, and
        // the change goes through the networked SetHealth path.
        SetHealth(m_health + delta, stunTime, doneBy, (delta > 0.0f));
    }

    public LastGunHitInfo lastGunHitInfo
    {
        get { return m_lastGunHitInfo; }
        set { m_lastGunHitInfo = value; }
    }
    
    public void ApplyDamage(DamageParam damageParam, float damageMultiplier, DamageDealer doneBy)
    {
        // For example, damage 2 with multiplier 1.5 and modifier 1 gives a delta of -3.
        IncrementHealth(-(damageParam.m_damageAmount * damageMultiplier * m_healthModifier), damageParam.m_stunTime, doneBy);
    }

    public float HealthModifer
    {
        set { m_healthModifier = value; }
    }

    public bool Alive()
    {
        return m_health > 0.0f;
    }

    public bool Dead()
    {
        // A downed player with zero health does not count as dead.
        if (!Downed && !Alive())
        {
            return true;
        }

        return false;
    }

    public float TimeBeenDeadFor
    {
        get
        {
            return Time.timeSinceLevelLoad - m_diedTime;
        }
    }

    public bool Stunned()
    {
        return m_stunned;
    }

    public void SetLastGunInfo(Vector3 lastPoint, Vector3 impactDirection)
    {
        // Targets only the master client, so only its LastGunHitInfo receives the values.
        NetView.RPC("RPC_SetLastGunInfo", NetTargets.MasterClient, lastPoint, impactDirection);
    }

    [PunRPC]
    public void RPC_SetLastGunInfo(Vector3 lastPoint, Vector3 impactDirection)
    {
        // Mutates the current info object, which is shared with anyone who read it through
        // lastGunHitInfo.
        lastGunHitInfo.m_LastGunHitPoint = lastPoint;
        lastGunHitInfo.m_impactDirection = impactDirection;
        lastGunHitInfo.m_ReceivedValues = true;
    }

    RechargeData m_currentRechargeData
    {
        get
        {
            // Chosen on every access, so switching hardcore mode applies immediately.
            return GameLogic.Instance.HardcoreMode ? m_hardcoreModeRechargeData : m_normalRechargeData;
        }
    }

    /// <summary>
    /// Runs each frame on each client, and only for players.
    /// </summary>
    void HealthRechargeControl()
    {
        if (m_playerControl != null)
        {
            if (!Downed)
            {
                // Taking the minimum keeps the target within max health; a target of 0 means the
                // first condition below never holds.
                float m_targetHealth = Mathf.Min(m_initialHealth, m_rechargeTarget);
                // 1. only recharge if we aren't already above the target
                // 2. Don't recharge if we are dead (re: repeople)
                // 3. only recharge if enough time has passed
                if (m_health < m_targetHealth && m_health != 0 && (Time.timeSinceLevelLoad - m_lastDamagedTime) > m_currentRechargeData.m_rechargeDelay)
                {
                    // For example, 5 health per second over a 0.02 s frame adds 0.1.
                    float newHealth = m_health + m_currentRechargeData.m_rechargeRate * Time.deltaTime;

                    // Intermediate steps are applied locally through _SetHealth on each client
                    // without an RPC; the final step goes through IncrementHealth, which lands
                    // exactly on the target through the networked path.
                    if (newHealth < m_targetHealth)
                    {
                        _SetHealth(newHealth, 0f, m_rechargeDamageDealer, m_rechargeDamageDealer.CurrentDamageType, m_rechargeDamageDealer.ItemType, m_rechargeDamageDealer.transform.position, true);
                    }
                    else
                    {
                        IncrementHealth(m_targetHealth - m_health, 0.0f, m_rechargeDamageDealer);
                    }
                }
            }
            else
            {
                // set m_lastDamagedTime = Time.timeSinceLevelLoad while downed
                // so auto-revive can work when person is not damaged for at least MinDelayBeforeRecharge (default to 2 seconds in tunable data file)
                m_lastDamagedTime = Time.timeSinceLevelLoad;
            }
        }
    }

    void HealthBleedOutControl()
    {
        // Dead() is false whenever Downed is true, so this block runs on every downed frame.
        if (Downed && !Dead())
        {
            if (m_downedTimeLeft > 0.0f)
            {
                bool bleedOut = true;
                if (m_playerControl != null)
                {
                    // no bleeding out while being interrogated
                    if (m_playerControl.BeingInterrogated)
                    {
                        bleedOut = false;
                    }
                }

                if (bleedOut)
                {
                    // While the player is being interrogated the timer pauses.
                    m_downedTimeLeft -= Time.deltaTime;
                }

                
            }
            else
            {
                // When the timer runs out, health is set to zero through the networked path, with
                // the recharger as the dealer.
                SetHealth(0.0f, 0.0f, m_rechargeDamageDealer, false);
            }
        }
    }


    /// <summary>
    /// User must check is Health is downed first;
    /// </summary>
    public float DownedTimeLeft()
    {
        // The timer can overshoot below zero by up to one frame's deltaTime, so negative values
        // read as 0.
        return m_downedTimeLeft >= 0.0f ? m_downedTimeLeft : 0.0f;
    }

    public bool RechargePending()
    {
        float m_targetHealth = Mathf.Min(m_initialHealth, m_rechargeTarget);
        // Unlike HealthRechargeControl, this ignores the recharge delay and the zero-health check.
        return (m_health < m_targetHealth) && !m_downed;
    }

    /// <summary>
    /// Takes the first table key, in the order the dictionary enumerates them, that the lowest
    /// health reached meets or exceeds. If the keys come out as 75, 50, 1 and the lowest health is
    /// 60, then 75 is skipped, 50 is chosen and the target becomes table[50]; below every key,
    /// base_target stays 1.
    /// </summary>
    void CalculateRechargeAmount()
    {
        int base_target = 1; // this is the default
        foreach (KeyValuePair<int, int> kvp in m_currentRechargeData.m_rechargeTable)
        {
            if (m_baseHealthNoRecharge >= kvp.Key)
            {
                base_target = kvp.Key;
                break;
            }
        }
        // TryGetValue assigns 0 to m_rechargeTarget when the key is absent, as with an empty table
        // before the tuneables load.
        m_currentRechargeData.m_rechargeTable.TryGetValue(base_target, out m_rechargeTarget);
    }

    internal void Revive()
    {
        if (NetView != null)
        {
            // Both the revive amount and Respawn's 100 are clamped to m_initialHealth by
            // _SetHealth.
            NetView.RPC("RPC_HealthRespawn", NetTargets.All, m_currentRechargeData.m_reviveAmount);
        }
    }

    internal void Respawn()
    {
        if (NetView != null)
        {
            NetView.RPC("RPC_HealthRespawn", NetTargets.All, 100.0f);
        }
    }

    [PunRPC]
    public void RPC_HealthRespawn(float health)
    {
        // All four components must be present, so non-player objects only log the message.
        if (m_playerControl != null && m_animator != null && m_movingEntity != null && m_playerInventory != null)
        {
            m_playerControl.playerState = PlayerControl.PlayerState.Playing;
            // allowIncrement lets health rise, even when the object is Indestructable, and the
            // baseline is then reset to the revived value so regeneration starts from it.
            _SetHealth(health, 0, null, DamageDealer.DamageType.Normal, ItemKing.Item.Empty, Vector3.zero, true);
            m_baseHealthNoRecharge = m_health;
            CalculateRechargeAmount();

            m_animator.enabled = true;

            m_playerControl.OnPlayerRespawn(new PlayerControl.PlayerRespawnEventArgs(gameObject));
            m_playerControl.AnimatedObjComponent.SetAnimationInt(AnimationID.ShotReaction, 4);

            m_playerControl.m_regularCollider.radius = m_playerControl.StartingHitRadius;

            // send it for respawning
            if (m_playerControl.m_NetworkForcePositionRotation.Active)
                m_playerControl.m_NetworkForcePositionRotation.SetTransformData(m_playerControl.transform.position, m_playerControl.transform.rotation, false);
            m_playerControl.m_AudioManager.Play("UI_Revive", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));
            // Downed is cleared last, after health has been restored.
            Downed = false;
        }
        else
        {
            Debug.Log("Error - Missing component required for respawn");
        }
    }

    internal void Suicide()
    {
        if (NetView != null)
        {
            NetView.RPC("RPC_HealthSuicide", NetTargets.All);
        }
    }

    public bool Downed
    {
        get
        {
            return m_downed;
        }
        set
        {
            m_downed = value;
            // Setting true again while already downed restarts the full bleed-out timer.
            if (m_downed)
            {
                m_downedTimeLeft = m_bleedoutLength;
            }
        }
    }

    public float BleedoutLength
    {
        get
        {
            return m_bleedoutLength;
        }
    }

    public bool Indestructable
    {
        get
        {
            return m_indestructable;
        }
        set
        {
            m_indestructable = value;
        }
    }

    public bool UnStunnable
    {
        get
        {
            return m_unStunable;
        }
        set
        {
            m_unStunable = value;
        }
    }

    public bool Invincible
    {
        get
        {
            // True only when both flags are set.
            return m_indestructable && m_unStunable;
        }
    }

    public bool CommittedSuicide { get; private set; }

    [PunRPC]
    public void RPC_HealthSuicide()
    {
        // Only objects known to the user manager as players can suicide. -1 clamps to 0, but an
        // Indestructable player keeps its health while CommittedSuicide still becomes true.
        UserManager.Player usr = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject);
        if (usr != null)
        {
            CommittedSuicide = true;
            _SetHealth(-1.0f, 0.0f, null, DamageDealer.DamageType.Normal, ItemKing.Item.Empty, Vector3.zero, false);
        }
    }

    public override void DUOUpdate()
    {
        // Regeneration runs before the bleed-out countdown each frame.
        base.DUOUpdate();
        HealthRechargeControl();
        HealthBleedOutControl();
    }

    public NetView NetView { get; private set; }

    public PlayerControl PlayerControl
    {
        get
        {
            return m_playerControl;
        }
    }

    public MovingEntity MovingEntity
    {
        get
        {
            return m_movingEntity;
        }
    }

    // When a body is superfluous, it should be hidden so other objects can use its cell.
    public BodyHiddenState bodyHiddenState
    {
        get
        {
            return m_bodyHiddenState;
        }
        private set
        {
            // Only a real change does anything.
            if (m_bodyHiddenState != value)
            {
                m_bodyHiddenState = value;

                // notHidden and hiding only record the state; hidden deactivates the character
                // details and this object, and the deactivation runs OnDisable, which removes the
                // object from the registries.
                if (m_bodyHiddenState == BodyHiddenState.hidden)
                {
                    MovingEntity me = MovingEntity;
                    if(me != null)
                    {
                        me.CharacterDetails.gameObject.SetActive(false);
                    }

                    this.gameObject.SetActive(false);
                }
            }
        }
    }
}
