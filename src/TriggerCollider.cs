/*
 * Turns a trigger volume into configurable interactions for registered moving entities, keeping
 * one TriggerColliderState per occupying GameObject from enter until exit, death or disable.
 * Physics callbacks reach FilteredOnTriggerEnter, FilteredOnTriggerStay and FilteredOnTriggerExit
 * through a filter component added in Awake. Each callback asks the nested TriggerLogic which
 * condition, if any, is met, and then fires trigger targets, shows HUD button prompts or runs a
 * button-hold timer. Hold time advances only while the instance sits in a static update list
 * ticked by UpdateHoldTimeUpdating. In online mode a hold is guarded by an owner ID negotiated
 * with the master client, and holds, cancels and fire-once state are mirrored to other clients by
 * name hashes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

/// <summary>
/// Unity adds a NetView and a Collider alongside this component; FindNetView, the RPC methods and
/// DebugRender look those up with GetComponent.
/// </summary>
[RequireComponent(typeof(NetView))]
[RequireComponent(typeof(Collider))]
[AddComponentMenu("New Triggers/Trigger Collider")]
public class TriggerCollider : MonoBehaviour , IHealthListener
{
    #region Static Members
    

    /// <summary>
    /// Holds every enabled instance: OnEnable adds it and OnDisable removes it.
    /// </summary>
    public static HashSet<TriggerCollider> m_all = new HashSet<TriggerCollider>();

    /// <summary>
    /// Reset means the instance is out of the static hold-time update list. Increment and Decrement
    /// keep it in the list so UpdateCurrentHoldTime grows or drains m_currentHoldTime each tick.
    /// </summary>
    enum HoldTimeState
    {        
        Reset,
        Increment,
        Decrement,        
            
    }

    #region Hold Time Updates

    /// <summary>
    /// Unordered-by-design growable array: only the first m_numHoldTimeUpdating slots are live, and
    /// the capacity starts at 16.
    /// </summary>
    static TriggerCollider[] m_holdTimeUpdating = new TriggerCollider[16];
    static int m_numHoldTimeUpdating = 0;

    /// <summary>
    /// Advances hold time for every instance currently in the list. An update that drains to zero
    /// calls ClearAllHoldProgress, which removes that instance from the array during this loop and
    /// shifts later entries down.
    /// </summary>
    public static void UpdateHoldTimeUpdating()
    {
        for(int i=0 ; i<m_numHoldTimeUpdating ; ++i)
        {
            m_holdTimeUpdating[i].UpdateCurrentHoldTime();
        }
    }    

    /// <summary>
    /// Linear search over the live slots by reference; returns -1 when the instance is absent.
    /// </summary>
    static int GetHoldTimeUpdatingIndex(TriggerCollider tc)
    {
        for(int i=0 ; i<m_numHoldTimeUpdating ; ++i)
        {
            if(m_holdTimeUpdating[i] == tc)
            {
                return i;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Adds an instance only if it is not already listed, so the list never holds duplicates. When
    /// the array is full it grows by 16 slots, for example from 16 to 32 when the seventeenth
    /// instance joins. Returns true only when an entry was added.
    /// </summary>
    static bool AddHoldTimeUpdating(TriggerCollider tc)
    {
        if(GetHoldTimeUpdatingIndex(tc) == -1)
        {
            if(m_holdTimeUpdating.Length == m_numHoldTimeUpdating)
            {
                Array.Resize(ref m_holdTimeUpdating, m_numHoldTimeUpdating + 16);
            }
            m_holdTimeUpdating[m_numHoldTimeUpdating++] = tc;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true whenever the instance was found, even if the helper reports no shrink; the live
    /// count drops only when the helper says it removed an element, keeping the remaining entries
    /// in their order.
    /// </summary>
    static bool RemoveHoldTimeUpdating(TriggerCollider tc)
    {
        int index = GetHoldTimeUpdatingIndex(tc);          
        if(index != -1)
        {                 
            if(Helpers.RemoveFromArrayMaintainOrderDontResize(ref m_holdTimeUpdating, tc, m_numHoldTimeUpdating))
            {   // array was reduced in size
                --m_numHoldTimeUpdating;
            }            

            return true;
        }       

        return false;
    }

    #endregion

    #endregion

    #region Public Members and Marked up Fields
    /// <summary>
    /// Dictionary of Colliders currently in this trigger, indexed by their gameObject.
    /// </summary>
    public Dictionary<GameObject, TriggerColliderState> CollidersInTrigger
    {
        // Returns the live dictionary itself, so callers see and can change the same records this
        // component updates.
        get { return m_collidersInTrigger; }
    }

    public bool MovingEntityRIPInCollider
    {
        // False when Awake found no DeadAITriggerTracker in this object or its children.
        get { return m_deadAITriggerTracker != null ? m_deadAITriggerTracker.MovingEntityRIPInCollider : false; }
    }

    /// <summary>
    /// Empty marker attribute placed on the m_triggerLogic field.
    /// </summary>
    public class TriggerLogicAttribute : PropertyAttribute
    { }
    
    
    /// <summary>
    /// Serialized pairing of conditions and targets. Conditions are tested in list order and the
    /// first one met wins; the targets then decide whether anything actually fires.
    /// </summary>
    [Serializable]
    public class TriggerLogic
    {
        public TriggerTarget[] m_triggerTargets;
        /// <summary>
        /// Only used as the context object for error logs, so clicking a log entry selects the
        /// owning trigger.
        /// </summary>
        private TriggerCollider m_parent;
        
        /// <summary>
        /// Conditions that must be met for this trigger to be activated
        /// </summary>
        public List<TriggerConditionComponent> m_conditions = new List<TriggerConditionComponent>();

        /// <summary>
        /// Called once from Awake. Parses the custom prompt and custom extra-button prompt IDs of
        /// each non-null condition; an invalid ID is logged as an error but does not stop
        /// initialisation of the rest.
        /// </summary>
        public void Init(TriggerCollider parent)
        {
            m_parent = parent;

            foreach (TriggerConditionComponent tcc in m_conditions)
            {
                if (tcc != null)
                {
                    if (!tcc.m_triggerCondition.InitParseCustomLocalisationID())
                    {
                        Debug.LogError("Trigger Condition has a custom prompt but it doesn't appear to be a valid localisation ID.", tcc);
                    }

                    if (!tcc.m_triggerCondition.InitParseCustomExtraButtonLocalisationID())
                    {
                        Debug.LogError("Trigger Condition has a custom Sneak prompt but it doesn't appear to be a valid localisation ID.", tcc);
                    }
                }
            }
        }

        /// <summary>
        /// Two stages decide the result. First the conditions are walked in order, and the first
        /// whose CanTrigger accepts the state and the current holder's controls becomes
        /// conditionMet; null entries are logged and skipped. Then every non-null target must be
        /// either hold-active or accept the state through SpecificShouldTrigger. For example, with
        /// targets A accepting and B refusing, the loop stops at B and the method returns false. On
        /// any false result conditionMet is reset to null, so callers never get a condition without
        /// a true result.
        /// </summary>
        public bool CanTrigger(TriggerColliderState triggerColliderState, PlayerControls currentButtonHoldPlayerControls, out TriggerCondition conditionMet)
        {            
            conditionMet = null;

            if (m_conditions != null)
            {
                foreach (var condition in m_conditions)
                {
                    if (condition != null)
                    {
                        if (condition.m_triggerCondition.CanTrigger(triggerColliderState, currentButtonHoldPlayerControls))
                        {
                            conditionMet = condition.m_triggerCondition;
                            break;
                        }                        
                    }
                    else { Debug.LogError("Trigger collider with null trigger condition. Did you forget to attach a trigger condition to the trigger collider? [click me]", m_parent); }
                }
            }

            if(conditionMet != null && m_triggerTargets != null)
            {
                int numTca = m_triggerTargets.Length;

                bool canActivate = false;
                // canActivate starts false, so an empty target array, or one holding only null
                // entries, makes the whole check fail even when a condition was met.
                for (int j = 0; j < numTca; ++j)
                {
                    if(m_triggerTargets[j] != null)
                    {                        
                        canActivate =
                            m_triggerTargets[j].IsHoldActive() ||
                            m_triggerTargets[j].SpecificShouldTrigger(triggerColliderState);

                        if (!canActivate)
                            break;
                    }
                    else { Debug.LogError("Trigger collider with null trigger target [click me]", m_parent); }
                }

                if(canActivate)
                    return true;
            }

            // Reached when no condition matched or a target refused; clearing here also undoes a
            // condition chosen in the first stage.
            conditionMet = null;

            return false;
        }

        /// <summary>
        /// True as soon as any non-null target reports an active hold; null entries are logged and
        /// skipped.
        /// </summary>
        public bool HoldActive()
        {
            int numTriggerTargets = m_triggerTargets.Length;
            for(int i=0 ; i<numTriggerTargets ; ++i)
            {
                if (m_triggerTargets[i] != null)
                {
                    if (m_triggerTargets[i].IsHoldActive())
                    {
                        return true;
                    }
                }
                else
                {
                    Debug.LogError("Trigger collider with null trigger target [click me]", m_parent);
                }                    
            }

            return false;
        }

        public delegate bool FindConditionsDelegate(TriggerConditionComponent tcc);

        /// <summary>
        /// Lazy iterator: conditions are tested only as the caller enumerates, null entries are
        /// never passed to the test, and changing m_conditions while enumerating makes the List
        /// enumerator throw.
        /// </summary>
        public IEnumerable<TriggerConditionComponent> FindConditions(FindConditionsDelegate test)
        {
            if (m_conditions != null)
            {
                using(var conditionsEnumerator = m_conditions.GetEnumerator())
                {
                    while(conditionsEnumerator.MoveNext())
                    {
                        var triggerCondition = conditionsEnumerator.Current;

                        if (triggerCondition != null && test(triggerCondition))
                            yield return triggerCondition;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CanTrigger, each target decides independently here: only those whose
        /// SpecificShouldTrigger accepts the state are activated and the rest are skipped.
        /// </summary>
        public void Activate(TriggerColliderState triggerColliderState, ActivateReason reason, TriggerCondition conditionMet)
        {
            if (m_triggerTargets != null)
            {
                int numTca = m_triggerTargets.Length;

                for (int i = 0; i < numTca; ++i)
                {
                    if (m_triggerTargets[i].SpecificShouldTrigger(triggerColliderState))
                        m_triggerTargets[i].Activate(triggerColliderState, reason, conditionMet);
                }
            }
        }

        /// <summary>
        /// Starts a hold on each target that accepts the state, using the same per-target filter as
        /// Activate.
        /// </summary>
        public void BeginHoldActivate(TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
        {
            if (m_triggerTargets != null)
            {
                int numTca = m_triggerTargets.Length;

                for (int i = 0; i < numTca; ++i)
                {
                    if (m_triggerTargets[i].SpecificShouldTrigger(triggerColliderState))
                        m_triggerTargets[i].BeginHoldActivate(triggerColliderState, conditionMet);
                }
            }
        }


        /// <summary>
        /// Filters on IsHoldActive rather than SpecificShouldTrigger, so a target that is holding
        /// is cancelled even if the state no longer qualifies for it.
        /// </summary>
        public void CancelHoldActivate(TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
        {
            if (m_triggerTargets != null)
            {
                int numTca = m_triggerTargets.Length;

                for (int i = 0; i < numTca; ++i)
                {
                    if (m_triggerTargets[i].IsHoldActive())
                        m_triggerTargets[i].CancelHoldActivate(triggerColliderState, conditionMet);
                }
            }
        }

        /// <summary>
        /// Per-frame stay notification, forwarded only to targets with an active hold.
        /// </summary>
        public void OnStayTriggerNonEmpty(TriggerColliderState triggerColliderState)
        {
            if (m_triggerTargets != null)
            {
                int numTca = m_triggerTargets.Length;

                for (int i = 0; i < numTca; ++i)
                {
                    if (m_triggerTargets[i].IsHoldActive())
                        m_triggerTargets[i].OnStayTriggerNonEmpty();
                }
            }
        }
        
        /// <summary>
        /// Lazy filter over the target array using a type cast; null entries and targets of other
        /// types are skipped.
        /// </summary>
        public IEnumerable<T> FindTriggerTargets<T>() where T : TriggerTarget
        {
            if (m_triggerTargets != null)
            {
                int numTriggerTargets = m_triggerTargets.Length;
                int triggerTargetIndex = 0;
                while (triggerTargetIndex < numTriggerTargets)
                {
                    T childAsT = m_triggerTargets[triggerTargetIndex] as T;                    
                    if (childAsT != null)
                        yield return childAsT;
                    
                    ++triggerTargetIndex;
                }
            }
        }
    }

    [TriggerLogic]
    public TriggerLogic m_triggerLogic = new TriggerLogic();

    /// <summary>
    /// Snapshot of the components of one occupying object, resolved once when it enters and reused
    /// for every later check on that object.
    /// </summary>
    public class TriggerColliderState
    {
        public UserManager.Player m_player;
        public GameObject m_gameObject;
        public Collider m_collider;
        public Health m_health;
        public PlayerControls m_controls;
        public MovingEntity m_movingEntity;
        public PlayerControl m_playerControl;
        public Inventory m_inventory;
        public PlayerClassStats m_playerClassStats;
        public AI m_ai;
        public AITraits m_aiTraits;
        public HUDIndividual m_hudIndividual;
        public PromptHandle m_promptHandle;
        public TriggerCondition m_promptCondition;
        public bool m_triggeredRemotely;

        /// <summary>
        /// A null collider yields a state with every component reference null; ForceActivate relies
        /// on this. A recognised player takes its components from the UserManager player record,
        /// while any other object is searched directly, which is the only path that sets m_ai and
        /// m_aiTraits.
        /// </summary>
        public TriggerColliderState(Collider collider, UserManager userManager, bool TriggeredRemotely = false)
        {
            m_collider = collider;            
            if (collider)
            {
                m_gameObject = collider.gameObject;
                m_triggeredRemotely = TriggeredRemotely;

                m_player = userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, m_gameObject);
                if(m_player != null)
                {
                    m_health = m_player.Health;
                    m_controls = m_player.PlayerControls;
                    m_inventory = m_player.Inventory;
                    m_playerClassStats = m_player.PlayerClassStats;
                    m_hudIndividual = m_player.Hud;
                    m_movingEntity = m_player.MovingEntity;
                    m_playerControl = m_player.PlayerControl;
                }
                else
                {
                    m_health = m_gameObject.GetComponent<Health>();
                    m_inventory = m_gameObject.GetComponent<Inventory>();
                    // allowNull lets objects without a moving entity still get a state; m_ai below
                    // then stays null.
                    m_movingEntity = MovingEntity.GetMovingEntity(m_gameObject, allowNull:true);
                    m_aiTraits = m_gameObject.GetComponent<AITraits>();
                    // Null when the moving entity is not an AI, such as a non-player object that
                    // only has a plain moving entity.
                    m_ai = m_movingEntity as AI;
                }
            }

            // No prompt exists yet; ShowPrompt and HidePrompt manage these two fields together.
            m_promptHandle = null;
            m_promptCondition = null;
        }

        /// <summary>
        /// Net view ID of the occupant: the player's ID when a player was resolved, otherwise the
        /// AI's net view ID, and -1 when neither exists.
        /// </summary>
        public int CollideeNetViewID
        {
            get
            {
                int netViewID = -1;

                if (m_player != null)
                {
                    netViewID = m_player.PlayerNetViewID;
                }
                else
                {
                    if (m_ai != null && m_ai.NetView != null)
                    {
                        netViewID = m_ai.NetView.netViewID;
                    }
                }

                return netViewID;
            }
        }
    }

    #endregion

    #region Networking

    /// <summary>
    /// Cached by FindNetView on first use; the RPC paths call FindNetView before using it.
    /// </summary>
    private NetView m_tcNetView = null;
    /// <summary>
    /// Net view ID of the lead player that holds this trigger, or -1 when nobody owns it. Set by
    /// RPC_TC_ChangeOwnership and cleared by RPC_TC_ReleaseOwnership.
    /// </summary>
    public int TriggerColliderOwnerID
    {
        get
        {
            return m_tcOwnerID;
        }
        set
        {
            m_tcOwnerID = value;
        }
    }
    private int m_tcOwnerID = -1;

    /// <summary>
    /// Runs on other clients after BeginHoldActivate broadcasts. The trigger is matched by the hash
    /// of its GameObject name and the condition by the hash of its condition name; every matching
    /// condition starts a hold, but only if the sending player's object currently has a record in
    /// this trigger. The hold-begun audio plays whenever the object name matches, even if no player
    /// or condition matched.
    /// </summary>
    [PunRPC]
    public void RPC_TriggerScript_BeginHoldActivate(short sNetPlayerViewID, int goTriggerColliderHash, int szConditionNameHash)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate, "RPC_TriggerScript_BeginHoldActivate " +
                                    "{0} : sNetPlayerViewID={1} goColliderTrigger={2} conditionName={3}",
                                    m_tcNetView.netViewID, sNetPlayerViewID, goTriggerColliderHash, szConditionNameHash);
        }

        if (NetHelpers.HashMatchesName(gameObject.name, goTriggerColliderHash) && m_triggerLogic != null)
        {
            // The sender packs the player's net view ID as a short; it is widened back to int for
            // the lookup.
            int playerNetID = sNetPlayerViewID;

            TriggerLogic tl = m_triggerLogic;

            if (tl != null)
            {
                for (int k = 0; k < tl.m_conditions.Count; ++k)
                {
                    TriggerConditionComponent tcc = tl.m_conditions[k];
                    
                    if (NetHelpers.HashMatchesName(tcc.m_triggerCondition.m_conditionName, szConditionNameHash))
                    {
                        // Maps the remote net view ID to a player number and then to that player's
                        // record, whose PlayerGO is the dictionary key used below.
                        UserManager.PlayerNumber controlLeadPlayerNumber = UserManager.Instance.GetPlayerNumberByNetViewID(playerNetID);

                        UserManager.Player ownerPlayer = UserManager.Instance.GetPlayer(controlLeadPlayerNumber, false);
                        if (ownerPlayer != null)
                        {
                            TriggerColliderState triggerColliderState = null;
                            if (m_collidersInTrigger.TryGetValue(ownerPlayer.PlayerGO, out triggerColliderState))
                            {
                                tl.BeginHoldActivate(triggerColliderState, tcc.m_triggerCondition);
                                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate))
                                {
                                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate, "RPC_TriggerScript_BeginHoldActivate : " +
                                                            "{0} UPDATE : triggerColliderState={1} condition = {2}",
                                                            m_tcNetView.netViewID, triggerColliderState.ToString(), tcc.m_triggerCondition.m_conditionName);
                                }
                            }
                        }
                    }
                }
            }

            if (m_triggerInteractAudio != null)
                m_triggerInteractAudio.TriggerHoldBegun();
        }
    }

    /// <summary>
    /// Mirror of the begin RPC for cancelling: same name-hash matching and same requirement that
    /// the sending player is recorded in this trigger. RPC_TC_FailedOwnership also calls it locally
    /// to undo a refused hold.
    /// </summary>
    [PunRPC]
    public void RPC_TriggerScript_CancelHoldActivate(short sNetPlayerViewID, int goTriggerColliderHash, int szConditionNameHash)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate, "RPC_TriggerScript_CancelHoldActivate:" +
                                    "{0} : netPlayerID={1} goColliderTrigger={2} conditionName={3}",
                                    m_tcNetView.netViewID, sNetPlayerViewID, goTriggerColliderHash, szConditionNameHash);
        }

        if (NetHelpers.HashMatchesName(gameObject.name, goTriggerColliderHash) && m_triggerLogic != null)
        {
            int playerNetID = sNetPlayerViewID;

            TriggerLogic tl = m_triggerLogic;

            if (tl != null)
            {
                for (int k = 0; k < tl.m_conditions.Count; ++k)
                {
                    TriggerConditionComponent tcc = tl.m_conditions[k];

                    if (NetHelpers.HashMatchesName(tcc.m_triggerCondition.m_conditionName, szConditionNameHash))
                    {
                        UserManager.PlayerNumber controlLeadPlayerNumber = UserManager.Instance.GetPlayerNumberByNetViewID(playerNetID);

                        UserManager.Player ownerPlayer = UserManager.Instance.GetPlayer(controlLeadPlayerNumber, false);
                        if (ownerPlayer != null)
                        {
                            TriggerColliderState triggerColliderState = null;
                            if (m_collidersInTrigger.TryGetValue(ownerPlayer.PlayerGO, out triggerColliderState))
                            {
                                tl.CancelHoldActivate(triggerColliderState, tcc.m_triggerCondition);
                                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate))
                                {
                                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerBeginHoldActivate, "RPC_TriggerScript_CancelHoldActivate:" +
                                                            "{0} UPDATE : triggerColliderState={1} condition = {2}",
                                                            m_tcNetView.netViewID, triggerColliderState.ToString(), tcc.m_triggerCondition.m_conditionName);
                                }
                            }
                        }
                    }
                }
            }
            if (m_triggerInteractAudio != null)
                m_triggerInteractAudio.TriggerHoldCancelled();
        }
    }

    /// <summary>
    /// Marks each matching fire-once condition so it stops activating on this client. It only ever
    /// sets m_preventFurtherActivations to true; a condition already blocked is left alone.
    /// </summary>
    [PunRPC]
    public void RPC_TriggerScript_FireOnlyOnceState(int goTriggerColliderHash, int szConditionNameHash)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerConditionScript))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerConditionScript, "RPC_TriggerScript_FireOnlyOnceState : "+
                                    "netViewID = {0} goColliderTrigger = {1} conditionName = {2}",
                                    m_tcNetView.netViewID, goTriggerColliderHash, szConditionNameHash);
        }

        if (NetHelpers.HashMatchesName(gameObject.name, goTriggerColliderHash) && m_triggerLogic != null)
        {
            TriggerLogic tl = m_triggerLogic;

            if (tl != null && tl.m_conditions != null)
            {
                if (tl.m_conditions.Count > 0)
                {
                    for (int k = 0; k < tl.m_conditions.Count; ++k)
                    {
                        TriggerConditionComponent tcc = tl.m_conditions[k];

                        if (NetHelpers.HashMatchesName(tcc.m_triggerCondition.m_conditionName, szConditionNameHash))
                        {
                            if (tcc.m_triggerCondition.m_onlyFireOnce && !tcc.m_triggerCondition.m_preventFurtherActivations)
                            {
                                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerConditionScript))
                                {
                                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerConditionScript, "RPC_TriggerScript_FireOnlyOnceState : " +
                                                            "UPDATE : condition = {0} preventFurtherActivations ",
                                                            tcc.m_triggerCondition.m_conditionName);
                                }

                                tcc.m_triggerCondition.m_preventFurtherActivations = true;
                            }
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends an ownership request for this trigger. On the master client the request handler runs
    /// directly instead of being sent; other clients send it to the master. Without a net view or
    /// with a net view ID of 0 only an error is logged. requestedAtTime is used only in logs.
    /// </summary>
    private void _TC_OwnershipRequestRPC(int playerNetID, int goTriggerColliderHash, int szConditionNameHash)
    {
        FindNetView();

        if (m_tcNetView != null && m_tcNetView.netViewID != 0)
        {
            int requestedAtTime = NetManager.ServerTimeInMS;            
            if (NetManager.isMasterClient)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership,
                                            "MC --- _TC_OwnershipRequestRPC {0}:{1} : REQUEST : playerNetID={2} requestedAtTime={3}",
                                            gameObject.name, m_tcNetView.netViewID, playerNetID, requestedAtTime);
                }

                RPC_TC_OwnershipRequest((short)m_tcNetView.netViewID, (short)playerNetID, requestedAtTime, goTriggerColliderHash, szConditionNameHash);
            }
            else
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership,
                                            "CL --- _TC_OwnershipRequestRPC {0}:{1} : REQUEST : playerNetID={2} requestedAtTime={3}",
                                            gameObject.name, m_tcNetView.netViewID, playerNetID, requestedAtTime);
                }

                m_tcNetView.RPC("RPC_TC_OwnershipRequest", NetTargets.MasterClient, (short)m_tcNetView.netViewID, (short)playerNetID, requestedAtTime, goTriggerColliderHash, szConditionNameHash);
            }
        }
        else
        {
            Debug.LogErrorFormat("_TC_OwnershipRequestRPC: Failed to find NetView - {0}", gameObject.ToString());
        }
    }

    /// <summary>
    /// Runs on the master client. If nobody owns the trigger it broadcasts RPC_TC_ChangeOwnership
    /// to all clients, itself included; otherwise it logs a warning and sends
    /// RPC_TC_FailedOwnership to the other clients, which cancels the refused requester's hold
    /// there. Requests for another net view ID are ignored.
    /// </summary>
    [PunRPC]
    public void RPC_TC_OwnershipRequest(short sTcNetID, short sPlayerNetID, int requestedAtTime, int szGameObjectNameHash, int szConditionNameHash)
    {
        int tcNetID = sTcNetID;
        int playerNetID = sPlayerNetID;

        FindNetView();

        if (m_tcNetView.netViewID == tcNetID)
        {
            if (TriggerColliderOwnerID == -1)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership,
                                            "RPC_TC_OwnershipRequest {0}:{1} : REQUEST : tcNetID={2} playerNetID={3} requestedAtTime={4}",
                                            gameObject.name, m_tcNetView.netViewID, sTcNetID, sPlayerNetID, requestedAtTime);
                }

                // The owner is not set here; it changes only when the broadcast
                // RPC_TC_ChangeOwnership arrives, on the master as on every other client.
                int changedAtTime = NetManager.ServerTimeInMS;
                m_tcNetView.RPC("RPC_TC_ChangeOwnership", NetTargets.All, sTcNetID, sPlayerNetID, changedAtTime);
            }
            else
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership,
                                            "RPC_TC_OwnershipRequest {0}:{1} : FAILED : tcNetID={2} playerNetID={3} requestedAtTime={4}",
                                            gameObject.name, m_tcNetView.netViewID, sTcNetID, sPlayerNetID, requestedAtTime);
                }
                Debug.LogWarningFormat("RPC_TC_OwnershipRequest: {0}:{1} : FAILED : playerNetID={2} requestedAtTime={3}", gameObject.name, m_tcNetView.netViewID, playerNetID, requestedAtTime);

                int failedAtTime = NetManager.ServerTimeInMS;
                m_tcNetView.RPC("RPC_TC_FailedOwnership", NetTargets.Others, sTcNetID, sPlayerNetID, failedAtTime, szGameObjectNameHash, szConditionNameHash);
            }
        }
    }

    /// <summary>
    /// Records the granted owner on each client whose trigger has the matching net view ID;
    /// changedAtTime is used only in the log.
    /// </summary>
    [PunRPC]
    public void RPC_TC_ChangeOwnership(short sTcNetID, short sPlayerNetID, int changedAtTime)
    {
        int tcNetID = sTcNetID;
        int playerNetID = sPlayerNetID;

        FindNetView();

        if (m_tcNetView.netViewID == tcNetID)
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership))
            {
                int rxChangedTimeStamp = NetManager.ServerTimeInMS;
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership,
                                        "RPC_TC_ChangeOwnership {0}:{1} : CHANGE : {2} <--> {3} : changedAtTime={4} rxChangedTimeStamp={5}",
                                        gameObject.name, m_tcNetView.netViewID, TriggerColliderOwnerID, sPlayerNetID, changedAtTime, rxChangedTimeStamp);
            }

            TriggerColliderOwnerID = playerNetID;
        }
    }

    /// <summary>
    /// Asks every client, this one included, to clear the owner, but only when an owner is recorded
    /// locally. Both branches send the same RPC to all clients.
    /// </summary>
    public void _TC_ReleaseOwnershipRPC(int playerNetID)
    {
        FindNetView();

        if (m_tcNetView != null && m_tcNetView.netViewID != 0)
        {
            if (TriggerColliderOwnerID != -1)
            {
                int releasedAtTime = NetManager.ServerTimeInMS;
                if (NetManager.isMasterClient)
                {
                    m_tcNetView.RPC("RPC_TC_ReleaseOwnership", NetTargets.All, (short)m_tcNetView.netViewID, (short)playerNetID, releasedAtTime);
                }
                else
                {
                    m_tcNetView.RPC("RPC_TC_ReleaseOwnership", NetTargets.All, (short)m_tcNetView.netViewID, (short)playerNetID, releasedAtTime);
                }
            }
        }
        else
        {
            Debug.LogErrorFormat("_ReleaseOwnershipRPC: Failed to find NetView - {0}", gameObject.ToString());
        }
    }

    /// <summary>
    /// Resets the owner to -1 on each receiving client whose net view ID matches and which still
    /// has an owner recorded.
    /// </summary>
    [PunRPC]
    public void RPC_TC_ReleaseOwnership(short sTcNetID, short sPlayerNetID, int releasedAtTime)
    {
        int tcNetID = sTcNetID;
        int playerNetID = sPlayerNetID;

        FindNetView();

        if (m_tcNetView.netViewID == tcNetID)
        {
            if (TriggerColliderOwnerID != -1)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership,
                                            "RPC_TC_ReleaseOwnership {0}:{1} : RELEASE : {2} <--> {3} : playerNetID={4} releasedAtTime={5}",
                                            gameObject.name, m_tcNetView.netViewID, TriggerColliderOwnerID, -1, playerNetID, releasedAtTime);
                }
                TriggerColliderOwnerID = -1;
            }
        }
    }

    /// <summary>
    /// Cancels the refused player's hold through the cancel RPC handler with the same name hashes.
    /// The master sends this only to other clients, so it does not run on the master itself.
    /// </summary>
    [PunRPC]
    public void RPC_TC_FailedOwnership(short sTcNetID, short sPlayerNetID, int failedAtTime, int szGameObjectNameHash, int szConditionNameHash)
    {
        int tcNetID = sTcNetID;

        FindNetView();

        if (m_tcNetView.netViewID == tcNetID)
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderOwnership,
                                        "RPC_TC_FailedOwnership {0}:{1} : FAILED : sPlayerNetID={2} failedAtTime={3} szGameObjectName={4} szConditionName={5}",
                                        gameObject.name, m_tcNetView.netViewID, sPlayerNetID, failedAtTime, szGameObjectNameHash, szConditionNameHash);
            }
            RPC_TriggerScript_CancelHoldActivate(sPlayerNetID, szGameObjectNameHash, szConditionNameHash);
        }
    }

    #endregion

    #region Internal Members

    /// <summary>
    /// Called from HealthChanged when an occupant dies. ExitCleanup runs with mustBeEnabled false
    /// so death is handled even while this component is disabled; ExitCleanup removes the record,
    /// and the prompt of the state fetched here is then hidden. An object without a record is
    /// logged and ignored.
    /// </summary>
    private void OnOccupantDeath(GameObject gameObject)
    {
        if (gameObject == null)
            return;

        TriggerColliderState triggerColliderState = null;

        if (m_collidersInTrigger.TryGetValue(gameObject, out triggerColliderState) == false)
        {
            Debug.LogError("OnOccupantDeath for a collider we don't have trigger state for." + gameObject.name, gameObject);
            return;
        }
        else if (triggerColliderState != null)
        {
            ExitCleanup(triggerColliderState.m_collider, false);
            EnsureNotShowingPrompt(triggerColliderState);
        }
    }

    /// <summary>
    /// Gate used for every enter, stay, exit and prompt check. Online, when an owner is set and it
    /// is not the local lead player's net view ID, everything is refused; with no local leader the
    /// ID stays -1, so any owner blocks. Players in a vent transition, able to revive, downed or
    /// stunned are then refused. Only after these does the trigger logic run with the current
    /// holder's controls.
    /// </summary>
    private bool CanTrigger(TriggerColliderState triggerColliderState, out TriggerCondition conditionMet)
    {
        Health healthOfCollidee = triggerColliderState == null ? null : triggerColliderState.m_health;

        if (NetManager.NetOnlineMode == true)
        {
            // Somebody needs to do overall control...

            // Is the current Local User the 'Leader'
            UserManager.Player localLeader = UserManager.Instance.GetLocalLeadPlayer();
            int leaderNetID = -1;
            if (localLeader != null)
                leaderNetID = localLeader.NetView.netViewID;

            if (TriggerColliderOwnerID != -1)
            {
                // If we are no the leader then just silently ignore the request
                if (leaderNetID != TriggerColliderOwnerID)
                {
                    conditionMet = null;
                    return false;
                }
            }
        }

        // Only player states carry a PlayerControl, so AI and other objects skip the block below.
        bool collideeHasPlayerControls = triggerColliderState.m_playerControl != null;

        if(collideeHasPlayerControls)
        {
            if (triggerColliderState.m_playerControl.m_VentPlayerControl.m_ActiveVentTransitionEvent != null ||
                triggerColliderState.m_playerControl.m_CanRevive ||
                healthOfCollidee != null && healthOfCollidee.Downed || healthOfCollidee.Stunned())
            {
                conditionMet = null;
                return false;
            }
        }
       
        // m_buttonHoldPlayerControls is passed through so conditions can take the current holder
        // into account.
        bool triggerResult = m_triggerLogic.CanTrigger(triggerColliderState, m_buttonHoldPlayerControls, out conditionMet);

        return triggerResult;
    }

    private bool HoldActive()
    {
        bool holdActive = m_triggerLogic.HoldActive();
        return holdActive;
    }

    /// <summary>
    /// Order matters: targets fire first, then the local lead player releases ownership if it holds
    /// it, then a fire-once condition is announced to other clients before the condition's own
    /// Activate, and last the hold music, audio, prompts and debug colour are updated. With a null
    /// condition, as from ForceActivate, the condition-specific steps are skipped.
    /// </summary>
    public void Activate(TriggerColliderState triggerColliderState, ActivateReason reason, TriggerCondition conditionMet, PlayerControls.ActionMapEntry? actionMap = null)
    {
        m_triggerLogic.Activate(triggerColliderState, reason, conditionMet);

        if (NetManager.NetOnlineMode == true)
        {
            if (TriggerColliderOwnerID != -1)
            {
                if (m_tcNetView != null)
                {
                    UserManager.Player localLeader = UserManager.Instance.GetLocalLeadPlayer();
                    if (localLeader != null)
                    {
                        if (localLeader.NetView.netViewID == TriggerColliderOwnerID)
                        {
                            _TC_ReleaseOwnershipRPC(TriggerColliderOwnerID);
                        }
                    }
                }
            }
        }

        if (conditionMet != null)
        {
            if (NetManager.NetOnlineMode && conditionMet.m_onlyFireOnce && !conditionMet.m_preventFurtherActivations)
            {
                // The RPC needs m_tcNetView, which FindNetView fills if it is not cached yet.
                FindNetView();
                m_tcNetView.RPC("RPC_TriggerScript_FireOnlyOnceState", NetTargets.Others, NetHelpers.GetNameHash(gameObject.name), NetHelpers.GetNameHash(conditionMet.m_conditionName));
            }
            conditionMet.Activate(triggerColliderState, reason);
        }

        // Only a completed hold switches the music hold parameter back off; presses, enters and
        // exits leave it unchanged.
        if (reason == ActivateReason.Hold)
        {
            m_levelData.MusicSetHoldParameter(isHeld: false);
        }

        if (m_triggerInteractAudio != null)
            m_triggerInteractAudio.TriggerActivated();

        // An activation can change which conditions hold, so every occupant's prompt is
        // re-checked.
        RemoveInvalidPrompts();

        // Debug boxes drawn by DebugRender turn from red to green after the first activation.
        this.m_debugDrawColor = Color.green;
    }

    /// <summary>
    /// Online, when the holding player is the local lead player, an unowned trigger triggers an
    /// ownership request and the hold carries on at once without waiting for the grant; an owned
    /// trigger, whoever owns it, returns before anything else happens. The hold is then announced
    /// to other clients, the music and audio switch to the held state, and targets begin their
    /// hold.
    /// </summary>
    public void BeginHoldActivate(TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        // Send Message to All networked Clients including the Local Client
        if (m_tcNetView != null && NetManager.NetOnlineMode)
        {
            // If we haven't already taken ownership of this TriggerCollider the request that we do so
            UserManager.Player localLeader = UserManager.Instance.GetLocalLeadPlayer();
            int localleaderNetID = -1;
            if (localLeader != null)
                localleaderNetID = localLeader.NetView.netViewID;

            // Reads m_player, so in online mode with a net view the state must belong to a player.
            if (localleaderNetID == triggerColliderState.m_player.NetView.netViewID)
            {
                if (TriggerColliderOwnerID == -1)
                {
                    _TC_OwnershipRequestRPC(localLeader.NetView.netViewID, NetHelpers.GetNameHash(gameObject.name), NetHelpers.GetNameHash(conditionMet.m_conditionName));
                }
                else
                {
                    return; // Somebody else has got there first... DownVote them if you want
                }
            }
        }

        // Broadcast by name hashes so each receiver can find its own trigger and condition in
        // RPC_TriggerScript_BeginHoldActivate.
        if (conditionMet != null && NetManager.NetOnlineMode && m_tcNetView != null)
        {
            // Tell Everybody else we are doing this
            int primaryPlayerID = triggerColliderState.m_player.NetView.netViewID;
            m_tcNetView.RPC("RPC_TriggerScript_BeginHoldActivate", NetTargets.Others, (short)primaryPlayerID, NetHelpers.GetNameHash(gameObject.name), NetHelpers.GetNameHash(conditionMet.m_conditionName));
        }

        m_levelData.MusicSetHoldParameter(isHeld: true);
        if (m_triggerInteractAudio != null)
            m_triggerInteractAudio.TriggerHoldBegun();

        m_triggerLogic.BeginHoldActivate(triggerColliderState, conditionMet);
    }

    /// <summary>
    /// Online, the local lead player first releases ownership if it holds it, and the cancel is
    /// announced to other clients only when a condition is known. Callers passing a null condition,
    /// such as the stay and exit paths when the occupant no longer qualifies, therefore cancel
    /// locally only. The music, audio and hold-active targets are reset in every case.
    /// </summary>
    public void CancelHoldActivate(TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        // Send Message to All Clients including the Local Client
        if (NetManager.NetOnlineMode == true)
        {
            if (TriggerColliderOwnerID != -1)
            {
                if (m_tcNetView != null)
                {
                    UserManager.Player localLeader = UserManager.Instance.GetLocalLeadPlayer();
                    if (localLeader != null)
                    {
                        if (localLeader.NetView.netViewID == TriggerColliderOwnerID)
                        {
                            _TC_ReleaseOwnershipRPC(TriggerColliderOwnerID);
                        }
                    }
                }
            }

            if (conditionMet != null && m_tcNetView != null)
            {
                int primaryPlayerID = triggerColliderState.m_player.NetView.netViewID;
                m_tcNetView.RPC("RPC_TriggerScript_CancelHoldActivate", NetTargets.Others, (short)primaryPlayerID, NetHelpers.GetNameHash(gameObject.name), NetHelpers.GetNameHash(conditionMet.m_conditionName));
            }
        }

        m_levelData.MusicSetHoldParameter(isHeld: false);

        if (m_triggerInteractAudio != null)
            m_triggerInteractAudio.TriggerHoldCancelled();

        m_triggerLogic.CancelHoldActivate(triggerColliderState, conditionMet);
    }

    private void OnStayTriggerNonEmpty(TriggerColliderState triggerColliderState)
    {
        m_triggerLogic.OnStayTriggerNonEmpty(triggerColliderState);
    }

    /// <summary>
    /// Hides the prompt of every occupant that has one but no longer passes CanTrigger, which
    /// includes the ownership gate, so online a non-owner's prompt is hidden while someone else
    /// holds. Only fields of the states change, so iterating the dictionary here is allowed.
    /// </summary>
    private void RemoveInvalidPrompts()
    {
        foreach (var playerTriggerColliderStatePair in m_collidersInTrigger)
        {
            if (playerTriggerColliderStatePair.Value.m_promptHandle != null)
            {
                TriggerCondition dummy = null;
                if (!CanTrigger(playerTriggerColliderStatePair.Value, out dummy))
                {
                    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt))
                    {
                        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt, "TriggerCollider.RemoveInvalidPrompts: {0}:{1} - TCS={2} -- Calling Hide prompt",
                                               gameObject.name, m_tcNetView.netViewID, playerTriggerColliderStatePair.Value.m_player.NetView.netViewID);
                    }
                    HidePrompt(playerTriggerColliderStatePair.Value);
                }
            }
        }
    }
    
    /// <summary>
    /// Shows a prompt only for local players while the global HUD exists. A missing HUD or
    /// controls, or an existing handle, is logged without stopping. One button entry is built per
    /// allowed interact input, as Pressed for ButtonPress and Held otherwise, and the handle is
    /// written back through ref together with the condition it was shown for.
    /// </summary>
    private void ShowPrompt(TriggerColliderState triggerColliderState, TriggerCondition condition)
    {
        if (UserManager.Instance.HUDGlobal != null)
        {
            if(triggerColliderState.m_player != null && triggerColliderState.m_player.IsLocal)
            {
                if (triggerColliderState.m_hudIndividual == null)
                {
                    Debug.LogError("Trying to show a prompt for collider without a HUD.", this);
                }

                if (triggerColliderState.m_controls == null)
                {
                    Debug.LogError("Trying to show a prompt for collider without player controls.", this);
                }

                if (triggerColliderState.m_promptHandle != null)
                {
                    Debug.LogError("Trying to show a prompt for collider we already have a prompt handle for.", this);
                }

                int numButtonPrompts = m_allowedInteractInput.Count;

                var buttonPromptDetails = new HUDPromptDetails.ButtonPromptDetails[numButtonPrompts];

                for (int i = 0; i < numButtonPrompts; ++i)
                {
                    var buttonPromptDetail = UserManager.Instance.HUDGlobal.HUDPromptDetails.GetButtonPromptDetails(m_allowedInteractInput[i], condition.m_triggerType == TriggerCondition.TriggerType.ButtonPress ? PlayerControls.ActionType.Pressed : PlayerControls.ActionType.Held);
                    buttonPromptDetails[i] = buttonPromptDetail;

                    // Button text choice: the first button uses the custom prompt when set, and
                    // later buttons prefer the extra-button text. For example, with inputs
                    // Interact and a second entry and both custom flags set, slot 0 gets
                    // m_customPromptID and slot 1 gets m_customExtraButtonPromptID; with neither
                    // flag the HUD's default text stays.
                    LocalisationID customTextID = LocalisationID.EMPTY_STRING;

                    if(condition.m_hasCustomPromptText)
                    {
                        customTextID = condition.m_customPromptID;
                    }

                    if(i > 0 && condition.m_hasCustomExtraButtonPromptText)
                    {
                        customTextID = condition.m_customExtraButtonPromptID;
                    }

                    // A new struct value is built instead of editing the stored one, copying
                    // action, action type and button and replacing only the text.
                    if(customTextID != LocalisationID.EMPTY_STRING)
                    {
                        buttonPromptDetails[i] = new HUDPromptDetails.ButtonPromptDetails()
                        {
                            m_action = buttonPromptDetail.m_action,
                            m_actionType = buttonPromptDetail.m_actionType,
                            m_button = buttonPromptDetail.m_button,
                            m_promptText = customTextID,
                        };
                    }
                }

                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt, "TriggerCollider.ShowPrompt: {0}:{1} TCS={2} TCC={3} - Show prompt",
                                           gameObject.name, m_tcNetView.netViewID, triggerColliderState.m_player.NetView.netViewID, condition.m_conditionName);
                }

                triggerColliderState.m_hudIndividual.HUDPrompt.ShowUIPrompt(HUDPrompt.PromptType.Environment, buttonPromptDetails, ref triggerColliderState.m_promptHandle);
                triggerColliderState.m_promptCondition = condition;
            }
        }
    }


    /// <summary>
    /// Finds the prompt slot of the given button by its index in m_allowedInteractInput; a null or
    /// unlisted button falls back to slot 0.
    /// </summary>
    private void UpdatePromptHoldProgress(TriggerColliderState triggerColliderState, PlayerControls.ActionMapEntry? button, float holdProgress)
    {
        int numAllowed = m_allowedInteractInput.Count;

        int buttonIndex = 0;
        for (int i = 0; i < numAllowed; ++i)
        {
            if (m_allowedInteractInput[i] == button && button != null)
            {
                buttonIndex = i;
                break;
            }
        }

        triggerColliderState.m_hudIndividual.HUDPrompt.UpdatePromptHoldProgress(ref triggerColliderState.m_promptHandle, buttonIndex, holdProgress);
    }

    /// <summary>
    /// Writes the same progress into every button slot of every occupant whose prompt handle is
    /// still valid.
    /// </summary>
    private void SetAllHoldProgress(float progress)
    {
        int numAllowed = m_allowedInteractInput.Count;

        foreach (var playerTriggerColliderStatePair in m_collidersInTrigger)
        {
            var triggerColliderState = playerTriggerColliderStatePair.Value;
            if (triggerColliderState.m_hudIndividual != null && PromptHandle.IsValid(triggerColliderState.m_promptHandle))
            {
                for (int i = 0; i < numAllowed; ++i)
                {
                    triggerColliderState.m_hudIndividual.HUDPrompt.UpdatePromptHoldProgress(ref triggerColliderState.m_promptHandle, i, progress);
                }
            }
        }
    }

    /// <summary>
    /// Resets displayed progress and the timer, and the Reset state takes this instance out of the
    /// static update list.
    /// </summary>
    private void ClearAllHoldProgress()
    {
        SetAllHoldProgress(0.0f);
        m_currentHoldTime = 0.0f;
        SetCurrentHoldTimeState(HoldTimeState.Reset);
    }
    
    /// <summary>
    /// Does nothing unless both a HUD and a handle exist; otherwise hides the prompt and clears
    /// both prompt fields so EnsureShowingPrompt will build a new one.
    /// </summary>
    private void HidePrompt(TriggerColliderState triggerColliderState)
    {
        if (triggerColliderState.m_hudIndividual != null && triggerColliderState.m_promptHandle != null)
        {
            triggerColliderState.m_hudIndividual.HUDPrompt.HideUIPrompt(ref triggerColliderState.m_promptHandle);
            triggerColliderState.m_promptHandle = null;
            triggerColliderState.m_promptCondition = null;
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt, "TriggerCollider.HidePrompt: {0}:{1} - TCS={2} -- Hide prompt",
                                       gameObject.name, m_tcNetView.netViewID, triggerColliderState.m_player.NetView.netViewID);
            }
        }
    }

    /// <summary>
    /// Hides the prompt only when a handle exists, so it can be called on every frame and on every
    /// exit.
    /// </summary>
    private void EnsureNotShowingPrompt(TriggerColliderState triggerColliderState)
    {
        if (triggerColliderState.m_promptHandle != null)
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt, "TriggerCollider.EnsureNotShowingPrompt: {0}:{1} - TCS={2} -- Calling Hide prompt",
                                       gameObject.name, m_tcNetView.netViewID, triggerColliderState.m_player.NetView.netViewID);
            }

            HidePrompt(triggerColliderState);
        }
    }

    /// <summary>
    /// Shows a prompt when none exists; when one exists for a different condition it is hidden and
    /// rebuilt, so the buttons and texts always match the condition currently met.
    /// </summary>
    private void EnsureShowingPrompt(TriggerColliderState triggerColliderState, TriggerCondition condition)
    {
        if (triggerColliderState.m_promptHandle == null)
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt, "TriggerCollider.EnsureShowingPrompt: {0}:{1} - TCS={2} TCC={3} - NEW -- prompt", 
                                       gameObject.name, m_tcNetView.netViewID, triggerColliderState.m_player.NetView.netViewID, condition.m_conditionName);
            }
            ShowPrompt(triggerColliderState, condition);
        }
        else
        {
            // The object casts force a reference identity check, so any overloaded equality on
            // TriggerCondition is not used.
            if ((object)triggerColliderState.m_promptCondition != (object)condition)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt, "TriggerCollider.EnsureShowingPrompt: {0}:{1} - TCS={2} TCC={3} - EXISTING -- prompt",
                                           gameObject.name, m_tcNetView.netViewID, triggerColliderState.m_player.NetView.netViewID, condition.m_conditionName);
                }
                HidePrompt(triggerColliderState);
                ShowPrompt(triggerColliderState, condition);
            }
        }
    }

    /// <summary>
    /// Handles only colliders registered as moving entities. The record is created before the
    /// bagged check, so bagged AI are still tracked and cleaned up on exit. A health listener is
    /// added for death handling, and the first condition met then decides the action: Enter types
    /// fire at once, button types only show a prompt for Player-tagged colliders, Stay fires for
    /// the first triggering occupant, and AnimationEndTrigger hands an animation behaviour to the
    /// AI.
    /// </summary>
    private void FilteredOnTriggerEnter(Collider collider)
    {
        if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider) == false)
            return;

        // Reported to the filter before the enabled check, so its stay tracking also happens while
        // this component is inactive.
        m_onTriggerFilter.TrackTriggerStay(collider);

        if (isActiveAndEnabled == false)
            return;

        // A second collider on the same object, or a repeated enter, keeps the existing record.
        if (m_collidersInTrigger.ContainsKey(collider.gameObject))
        {
            return;
        }

        TriggerColliderState triggerColliderState = new TriggerColliderState(collider, UserManager.Instance);
        
        m_collidersInTrigger.Add(triggerColliderState.m_gameObject, triggerColliderState);

        if (triggerColliderState.m_ai != null && triggerColliderState.m_ai.BodyBag != null && triggerColliderState.m_ai.BodyBag.AIBagged)
        {
            // Don't even bother with players that are bagged.
            return;
        }

        if (triggerColliderState.m_health != null)
        {
            triggerColliderState.m_health.AddHealthChangeListener(this);
        }

        TriggerCondition conditionMet;
        bool canTrigger = CanTrigger(triggerColliderState, out conditionMet);
        if (!canTrigger)
        {
            return;
        }

        if (conditionMet.m_triggerType == TriggerCondition.TriggerType.Enter || conditionMet.m_triggerType == TriggerCondition.TriggerType.EnterAndExit)
        {
            Activate(triggerColliderState, ActivateReason.Enter, conditionMet);
            m_triggeringObjectsInTrigger.Add(triggerColliderState.m_gameObject);
        }
        else if (
            (conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonPress || 
             conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHold ||
             conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHoldTriggerOnRelease) && 
            collider.CompareTag("Player"))
        {
            ShowPrompt(triggerColliderState, conditionMet);
            
            m_triggeringObjectsInTrigger.Add(triggerColliderState.m_gameObject);
        }
        else if (conditionMet.m_triggerType == TriggerCondition.TriggerType.Stay)
        {
            // Only the first triggering occupant fires a Stay on entry. For example, when A enters
            // the set is empty, so A activates and is added; when B then enters the count is 1, so
            // B is only added.
            if (m_triggeringObjectsInTrigger.Count == 0)
            {
                Activate(triggerColliderState, ActivateReason.Enter, conditionMet);
                m_stayTriggeredOnEnter = true;
            }

            m_triggeringObjectsInTrigger.Add(triggerColliderState.m_gameObject);
        }
        else if (conditionMet.m_triggerType == TriggerCondition.TriggerType.AnimationEndTrigger)
        {
            // Counted as triggering before the animation is set up, so the exit path sees it.
            m_triggeringObjectsInTrigger.Add(triggerColliderState.m_gameObject);

            // A fresh behaviour instance configured from the condition's animation type and
            // location; when no path below hands it to the AI it is destroyed, so the instance
            // does not linger.
            TriggerActionAnimation triggerAnimation = ScriptableObject.CreateInstance<TriggerActionAnimation>();
            triggerAnimation.animationType = (TriggerActionAnimation.AnimationType) conditionMet.m_AnimationToPlay;
            triggerAnimation.m_TargetPosition = conditionMet.m_AnimationLocation;

            AIBehaviour currentBehaviour = triggerColliderState.m_ai.BehaviourStack.CurrentBehaviour();

            // An AI moving to an objective gets the animation pushed on top with that behaviour
            // preserved; otherwise, unless it is already animating or searching the map, the
            // animation goes through its PositionalActionRequested decision.
            if (currentBehaviour is MoveToObjective)
            {
                triggerColliderState.m_ai.BehaviourStack.AddToStackWithPreservation(currentBehaviour, triggerAnimation);
            }
            else if (!(currentBehaviour is TriggerActionAnimation) && triggerColliderState.m_ai.BehaviourStack.dispositionBehaviour.GetCurrentDisposition() != DispositionOptions.Disposition.SearchMap)
            {
                PositionalActionRequested decision = triggerColliderState.m_ai.DecisionManager.GetDecisionOfType<PositionalActionRequested>();
                if (decision != null)
                    decision.SetBehaviour(triggerAnimation);
                else
                    //This can happen when doing cheaty respawn ai
                    Debug.LogError("Couldn't add trigger action behaviour to " + triggerColliderState.m_ai.name + ", it doesn't have a PositionalActionRequested decision", triggerColliderState.m_ai);
            }
            else
            {
                Destroy(triggerAnimation);
            }
        }
    }

    /// <summary>
    /// Red until the first activation, then green; DebugRender draws with this colour.
    /// </summary>
    private Color m_debugDrawColor = Color.red;
    public TriggerInteractAudio m_triggerInteractAudio;

    /// <summary>
    /// Runs each physics step for each occupant. A missing record triggers a fake enter while the
    /// object is active in the hierarchy. If no condition is met the prompt is hidden and, when
    /// this occupant is the holder, the whole hold is torn down. Otherwise Player-tagged occupants
    /// run press, hold or stay handling, and then Stay and AnimationEndTrigger conditions get their
    /// per-frame notifications.
    /// </summary>
    private void FilteredOnTriggerStay(Collider collider)
    {
        if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider) == false)
            return;

        if (isActiveAndEnabled == false)
            return;

        TriggerColliderState triggerColliderState = null;
        if (!m_collidersInTrigger.TryGetValue(collider.gameObject, out triggerColliderState) && gameObject.activeInHierarchy == true)
        {
            Debug.LogWarningFormat(this, "<size=30><color=orange>'{0}' received trigger stay for a collider that we don't have a record of '{1}'. Trying to fake a FilteredOnTriggerEnter...</color></size>", name, collider.name);
            FilteredOnTriggerEnter(collider);

            if (!m_collidersInTrigger.TryGetValue(collider.gameObject, out triggerColliderState))
            {
                Debug.LogWarningFormat(this, "<size=30><color=red>'{0}' received trigger stay for a collider that we don't have a record of '{1}'. Faking a FilteredOnTriggerEnter didn't work :-(</color></size>", name, collider.name);
                return;
            }
            else
            {
                Debug.LogWarningFormat(this, "<size=30><color=yellow>'{0}' received trigger stay for a collider that we don't have a record of '{1}'. Faking a FilteredOnTriggerEnter did the trick :-)</color></size>", name, collider.name);
            }
        }
        // Bagged AI keep their record but are never evaluated.
        if (triggerColliderState.m_ai != null && triggerColliderState.m_ai.BodyBag != null && triggerColliderState.m_ai.BodyBag.AIBagged)
        {
            // Don't even bother with players that are bagged.
            return;
        }

        TriggerCondition conditionMet;
        bool found = CanTrigger(triggerColliderState, out conditionMet);
        if (!found)
        {
            EnsureNotShowingPrompt(triggerColliderState);

            // The holder stopped qualifying, so its hold ends here.
            if (m_buttonHoldPlayerControls != null && m_buttonHoldPlayerControls == triggerColliderState.m_controls)
            {
                EndActiveWhilstButtonHeld(null);
                if (HoldActive())
                {
                    CancelHoldActivate(triggerColliderState, null);
                }
                ClearAllHoldProgress();
                m_buttonHoldPlayerControls = null;
                m_firedWhileHolding = false;
            }
            return;
        }

        // Stays null unless CheckInteractInputState finds one of the allowed inputs pressed or
        // held this frame.
        PlayerControls.ActionMapEntry? interactKeyUsedThisUpdate = null;

        if (collider.CompareTag("Player"))
        {
            PlayerControl player = MovingEntity.GetPlayer(collider.gameObject);

            if (conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonPress)
            {
                EnsureShowingPrompt(triggerColliderState, conditionMet);

                if (triggerColliderState.m_controls != null)
                {
                    // A press fires on every frame the Pressed value is above zero while the
                    // condition holds.
                    if (CheckInteractInputState(triggerColliderState, PlayerControls.ActionType.Pressed, out interactKeyUsedThisUpdate))
                    {
                        Activate(triggerColliderState, ActivateReason.Press, conditionMet);
                    }
                }
            }
            else if (conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHold ||
                     conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHoldTriggerOnRelease)
            {
                EnsureShowingPrompt(triggerColliderState, conditionMet);

                // Hold sequence: switching to another input restarts the hold, the key is stored
                // on the condition, and until the hold has fired, progress runs only while the
                // player can animate. For example, with a hold time of 1.0, the first frame begins
                // the hold; once ticks bring m_currentHoldTime to 1.0, Activate fires with reason
                // Hold, progress clears and m_firedWhileHolding blocks further firing until
                // release.
                if (triggerColliderState.m_controls && CheckInteractInputState(triggerColliderState, PlayerControls.ActionType.Held, out interactKeyUsedThisUpdate))
                {
                    // If they have switched inputs then cancel the current hold
                    if (m_lastInteractKeyUsed != null && m_lastInteractKeyUsed != interactKeyUsedThisUpdate)
                    {
                        m_currentHoldTime = 0.0f;

                        // The timer was just zeroed, so this writes 0 into the previous key's
                        // slot.
                        UpdatePromptHoldProgress(triggerColliderState, m_lastInteractKeyUsed, m_currentHoldTime / conditionMet.GetHoldTime(interactKeyUsedThisUpdate.Value));

                        m_buttonHoldPlayerControls = null;
                        CancelHoldActivate(triggerColliderState, conditionMet);
                    }

                    conditionMet.ConditionMetKey = interactKeyUsedThisUpdate.Value;

                    if (!m_firedWhileHolding)
                    {
                        if (player != null && player.m_CanAnimate)
                        {
                            // Time itself grows only when UpdateHoldTimeUpdating ticks; this
                            // frame's progress uses the value from the last tick.
                            SetCurrentHoldTimeState(HoldTimeState.Increment);
                            UpdatePromptHoldProgress(triggerColliderState, interactKeyUsedThisUpdate, m_currentHoldTime / conditionMet.GetHoldTime(interactKeyUsedThisUpdate.Value));
                            m_totalHoldTime = conditionMet.GetHoldTime(interactKeyUsedThisUpdate.Value);
                        }

                        // Sampled before the fire check, so the first frame of a hold still
                        // registers the holder and begins the hold even if that same frame fired.
                        bool firstHold = (m_buttonHoldPlayerControls == null);

                        if (m_currentHoldTime >= conditionMet.GetHoldTime(interactKeyUsedThisUpdate.Value))
                        {
                            EndActiveWhilstButtonHeld(conditionMet);

                            Activate(triggerColliderState, ActivateReason.Hold, conditionMet);
                            ClearAllHoldProgress();
                            m_firedWhileHolding = true;
                        }

                        if (firstHold)
                        {
                            BeginActiveWhilstButtonHeld(conditionMet);
                            m_buttonHoldPlayerControls = triggerColliderState.m_controls;
                            // Fires once when we START holding.
                            BeginHoldActivate(triggerColliderState, conditionMet);
                        }
                    }
                }
                else if (m_buttonHoldPlayerControls == triggerColliderState.m_controls)
                {
                    EndActiveWhilstButtonHeld(conditionMet);
                    if (conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHoldTriggerOnRelease)
                    {
                        Activate(triggerColliderState, ActivateReason.Hold, conditionMet);
                    }
                    else
                    {
                        CancelHoldActivate(triggerColliderState, conditionMet);
                    }
                    ClearAllHoldProgress();

                    m_buttonHoldPlayerControls = null;
                    m_firedWhileHolding = false;
                }

                // Remembered so a change of input on a later frame can be detected and restart the
                // hold.
                if (interactKeyUsedThisUpdate != null)
                    m_lastInteractKeyUsed = interactKeyUsedThisUpdate.Value;
            }
            else if (!m_stayTriggeredOnEnter && conditionMet.m_triggerType == TriggerCondition.TriggerType.Stay)
            {
                Activate(triggerColliderState, ActivateReason.Enter, conditionMet);
                m_stayTriggeredOnEnter = true;
            }

        }
        else if (collider.CompareTag("AI"))
        {
        }

        // Stay conditions notify hold-active targets every frame while any triggering occupant is
        // present.
        if (conditionMet.m_triggerType == TriggerCondition.TriggerType.Stay)
        {
            if (m_triggeringObjectsInTrigger.Count > 0)
            {
                OnStayTriggerNonEmpty(triggerColliderState);
            }
        }
        else if (conditionMet.m_triggerType == TriggerCondition.TriggerType.AnimationEndTrigger)
        {
            // The AI sets this flag when the trigger animation ends; clearing it after activating
            // makes each animation fire once.
            if (triggerColliderState.m_ai.TriggerActionAnimationEnded)
            {
                OnStayTriggerNonEmpty(triggerColliderState);
                Activate(triggerColliderState, ActivateReason.Enter, conditionMet);
                triggerColliderState.m_ai.TriggerActionAnimationEnded = false;
            }
        }


    }

    /// <summary>
    /// Checks allowed inputs in list order and reports the first whose value is above zero, so
    /// earlier entries win when several are held; key stays null when none is.
    /// </summary>
    private bool CheckInteractInputState(TriggerColliderState triggerColliderState, PlayerControls.ActionType actionType, out PlayerControls.ActionMapEntry? key)
    {
        key = null;
        foreach (var entry in m_allowedInteractInput)
        {
            if (triggerColliderState.m_controls.GetValue(entry, actionType, PlayerControls.CallingContext.Detect) > 0)
            {
                key = entry;
                return true;
            }
        }

        return false;
    }

    private void FilteredOnTriggerExit(Collider collider)
    {
        ExitCleanup(collider, mustBeEnabled: true);
    }

    /// <summary>
    /// Shared by physics exits, occupant death and OnDisable; mustBeEnabled false lets the last two
    /// run while the component is disabled. The record is removed before the condition is
    /// re-evaluated, so Stay counting sees the set without this occupant. The result then picks
    /// exit activation, hold release or prompt cleanup.
    /// </summary>
    private void ExitCleanup(Collider collider, bool mustBeEnabled)
    {
        if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider) == false || mustBeEnabled && !isActiveAndEnabled)
            return;

        TriggerColliderState triggerColliderState = null;

        if (m_collidersInTrigger.TryGetValue(collider.gameObject, out triggerColliderState) == false)
        {
            Debug.LogError("ExitCleanup for a collider we don't have trigger state for." + collider.name, this);
            return;
        }

        // Removed before any early return, so even bagged AI leave no stale record.
        m_collidersInTrigger.Remove(collider.gameObject);
        m_triggeringObjectsInTrigger.Remove(collider.gameObject);

        if (triggerColliderState.m_ai != null && triggerColliderState.m_ai.BodyBag != null && triggerColliderState.m_ai.BodyBag.AIBagged)
        {
            // Don't even bother with players that are bagged.
            return;
        }

        // Computed before m_buttonHoldPlayerControls is cleared below, so later branches still
        // know this occupant was the holder.
        bool isCurrentButtonHoldingCollider = m_buttonHoldPlayerControls != null && m_buttonHoldPlayerControls == triggerColliderState.m_controls;

        if (triggerColliderState.m_health != null)
        {
            triggerColliderState.m_health.RemoveHealthChangeListener(this);
        }

        // Decrement lets the timer drain through UpdateCurrentHoldTime. The button branch below
        // calls ClearAllHoldProgress, which zeroes and resets it again, so the gradual drain
        // remains only on the other paths.
        if (triggerColliderState.m_playerControl != null && isCurrentButtonHoldingCollider)
        {
            SetCurrentHoldTimeState(HoldTimeState.Decrement);

            m_buttonHoldPlayerControls = null;
        }

        TriggerCondition conditionMet;
        // Re-evaluated with the holder already cleared, so the conditions see no active holder.
        bool canTrigger = CanTrigger(triggerColliderState, out conditionMet);
        // Sampled before any branch cancels, so the non-qualifying branch knows whether a hold was
        // running.
        bool holdActive = HoldActive();

        if (canTrigger)
        {
            if (conditionMet.m_triggerType == TriggerCondition.TriggerType.Exit || conditionMet.m_triggerType == TriggerCondition.TriggerType.EnterAndExit)
            {
                Activate(triggerColliderState, ActivateReason.Exit, conditionMet);
            }
            else if (
                (conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonPress ||
                 conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHold ||
                 conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHoldTriggerOnRelease) &&
                 collider.CompareTag("Player"))
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTriggerColliderPrompt, "TriggerCollider.ExitCleanup: {0}:{1} - TCS={2} -- Calling Hide prompt",
                                           gameObject.name, m_tcNetView.netViewID, triggerColliderState.m_player.NetView.netViewID);
                }

                HidePrompt(triggerColliderState);

                EndActiveWhilstButtonHeld(conditionMet);

                // A release action or cancel runs if the player can animate, has an interaction
                // animation position, or had accumulated hold time; otherwise only the prompt and
                // hold state are reset.
                if (triggerColliderState.m_playerControl.m_CanAnimate ||
                    triggerColliderState.m_playerControl.InteractionAnimPosition != null ||
                    m_currentHoldTime > 0.0f)
                {
                    if (conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonHoldTriggerOnRelease)
                    {
                        Activate(triggerColliderState, ActivateReason.Hold, conditionMet);
                    }
                    else
                    {
                        CancelHoldActivate(triggerColliderState, conditionMet);
                    }
                }

                m_firedWhileHolding = false;
                ClearAllHoldProgress();
            }
            else if (
                conditionMet.m_triggerType == TriggerCondition.TriggerType.Stay &&
                m_triggeringObjectsInTrigger.Count == 0)
            {
                Activate(triggerColliderState, ActivateReason.Exit, conditionMet);
                m_stayTriggeredOnEnter = false;
            }
        }
        else
        {
            // The occupant no longer qualifies, so no exit action runs; only its prompt and, if it
            // was holding, its hold are cleaned up.
            EnsureNotShowingPrompt(triggerColliderState);

            if (isCurrentButtonHoldingCollider)
            {
                if (holdActive)
                {
                    EndActiveWhilstButtonHeld(null);
                    CancelHoldActivate(triggerColliderState, null);
                }
                                
                m_firedWhileHolding = false;                
            }

            m_stayTriggeredOnEnter = false;
        }

    }

    #endregion

    #region Unity Messages

    /// <summary>
    /// Only death matters here: a dead occupant is removed as if it had left the trigger.
    /// </summary>
    void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
    {
        if (health.Dead())
            OnOccupantDeath(health.gameObject);
    }

    /// <summary>
    /// Runs in the editor; whenever legacy targets were loaded, they are moved into the trigger
    /// logic.
    /// </summary>
    public void OnValidate()
    {
        if(m_LEGACY_triggerTargets != null && m_LEGACY_triggerTargets.Length > 0)
        {
            MigrateLegacyTriggerTargets();
        }
    }

    /// <summary>
    /// Replaces the logic's target array with a copy of the legacy array and clears the legacy
    /// field, so the move happens once per object.
    /// </summary>
    private void MigrateLegacyTriggerTargets()
    {
        if (m_triggerLogic != null)
        {
            if (m_LEGACY_triggerTargets != null && m_LEGACY_triggerTargets.Length > 0)
            {
                m_triggerLogic.m_triggerTargets = new TriggerTarget[m_LEGACY_triggerTargets.Length];
                m_LEGACY_triggerTargets.CopyTo(m_triggerLogic.m_triggerTargets, 0);
                m_LEGACY_triggerTargets = null;
            }
        }
    }

    /// <summary>
    /// Data serialized under the old field name m_triggerTargets loads into this field, from which
    /// MigrateLegacyTriggerTargets moves it.
    /// </summary>
    [FormerlySerializedAs("m_triggerTargets")]
    public TriggerTarget[] m_LEGACY_triggerTargets = null;

    /// <summary>
    /// One record per occupying GameObject, however many of its colliders are inside.
    /// </summary>
    protected Dictionary<GameObject, TriggerColliderState> m_collidersInTrigger = new Dictionary<GameObject, TriggerColliderState>();
    /// <summary>
    /// Order sets both prompt button slots and input priority; Awake adds Interact first, and
    /// entries added later appear only in prompts built afterwards.
    /// </summary>
    protected List<PlayerControls.ActionMapEntry> m_allowedInteractInput = new List<PlayerControls.ActionMapEntry>();

    /// <summary>
    /// Occupants whose entry met a condition; Stay conditions use its count to fire once on the
    /// first entry and once on the last exit.
    /// </summary>
    private HashSet<GameObject> m_triggeringObjectsInTrigger = new HashSet<GameObject>();
    /// <summary>
    /// True after a Stay activation fired for the current group of occupants; cleared when a Stay
    /// exit fires or a non-qualifying occupant leaves.
    /// </summary>
    private bool m_stayTriggeredOnEnter;
    /// <summary>
    /// True once a hold fired while the button is still held, blocking repeats until release or
    /// exit.
    /// </summary>
    private bool m_firedWhileHolding;

    private OnTriggerEnterExitStayFilterSELECTIVE m_onTriggerFilter;

    /// <summary>
    /// Controls of the occupant currently holding a button hold, or null when nobody holds; passed
    /// into condition checks.
    /// </summary>
    protected PlayerControls m_buttonHoldPlayerControls = null;

    /// <summary>
    /// Seconds of hold accumulated by UpdateCurrentHoldTime, drained back to 0 when holding stops
    /// on a decrementing path.
    /// </summary>
    protected float m_currentHoldTime = 0.0f;
    HoldTimeState m_currentHoldTimeState = HoldTimeState.Reset;

    /// <summary>
    /// No-op when the state does not change. Reset leaves the static update list, while Increment
    /// and Decrement join it, so switching between those two keeps the single existing entry.
    /// </summary>
    void SetCurrentHoldTimeState(HoldTimeState state)
    {
        if ( state != m_currentHoldTimeState )
        {
            m_currentHoldTimeState = state;
            switch ( state )
            {
                case HoldTimeState.Reset:
                {
                    RemoveHoldTimeUpdating(this);
                }
                break;

                case HoldTimeState.Increment:
                case HoldTimeState.Decrement:
                {
                    AddHoldTimeUpdating(this);
                }
                break;
            }
        }
    }    

    /// <summary>
    /// Called only from UpdateHoldTimeUpdating. Increment adds the frame time and leaves prompt
    /// display to FilteredOnTriggerStay. Otherwise time drains, clamped at 0, and prompts show the
    /// remaining fraction; for example, with a total of 2.0, 1.5 held and a delta of 0.5, time
    /// becomes 1.0 and every prompt shows 0.5. At 0 everything clears and the instance leaves the
    /// list.
    /// </summary>
    void UpdateCurrentHoldTime()
    {
        if ( m_currentHoldTimeState == HoldTimeState.Increment )
        {
            m_currentHoldTime += UnityEngine.Time.deltaTime;
        }
        else
        {
            m_currentHoldTime = UnityEngine.Mathf.Max(0.0f, m_currentHoldTime - UnityEngine.Time.deltaTime);
            if (m_currentHoldTime > 0.0f)
            {
                SetAllHoldProgress(m_currentHoldTime / m_totalHoldTime);
            }
            else
            {
                ClearAllHoldProgress();
            }
        }
    }
    
    /// <summary>
    /// List of conditions that are currently activated because their player controls are holding an action... 
    /// Could be removed if we somehow rework how we do this so we use event driven input rather than constantly
    /// polling every frame. This is used to ensure that holding a button overrides the movement direction of the owning player.
    /// </summary>
    private List<TriggerCondition> m_buttonHoldingTriggerConditions = new List<TriggerCondition>();

    /// <summary>
    /// Hold time of the condition last incremented; the divisor for drained progress.
    /// </summary>
    private float m_totalHoldTime;
    /// <summary>
    /// Input used for the hold on the previous frame; null until a hold input is seen.
    /// </summary>
    private PlayerControls.ActionMapEntry? m_lastInteractKeyUsed = null;

    /// <summary>
    /// Set in Start; the hold and activation paths write the music hold parameter through it.
    /// </summary>
    private LevelData m_levelData;

    /// <summary>
    /// Each condition is added once; only on that first add is it told it is active whilst the
    /// button is held.
    /// </summary>
    private void BeginActiveWhilstButtonHeld(TriggerCondition triggerCondition)
    {
        if (triggerCondition == null)
            return;

        if (!m_buttonHoldingTriggerConditions.Contains(triggerCondition))
        {
            m_buttonHoldingTriggerConditions.Add(triggerCondition);
            triggerCondition.ActivateActiveWhilstButtonHeld(true);
        }
    }

    /// <summary>
    /// With a condition, only that one is ended if it was active; with null, every active condition
    /// is ended and the list is emptied.
    /// </summary>
    private void EndActiveWhilstButtonHeld(TriggerCondition triggerCondition)
    {
        if (triggerCondition != null)
        {
            if (m_buttonHoldingTriggerConditions.Contains(triggerCondition))
            {
                m_buttonHoldingTriggerConditions.Remove(triggerCondition);
                triggerCondition.ActivateActiveWhilstButtonHeld(false);
            }
        }
        else
        {
            foreach (var condition in m_buttonHoldingTriggerConditions)
            {
                condition.ActivateActiveWhilstButtonHeld(false);
            }
            m_buttonHoldingTriggerConditions.Clear();
        }
    }

    /// <summary>
    /// Adds the trigger filter as a new component fed with all of this object's colliders, so
    /// physics events arrive through the three Filtered methods. Interact becomes the first allowed
    /// input, and the trigger logic is initialised.
    /// </summary>
    void Awake()
    {
        var colliders = GetComponents<Collider>();

        m_onTriggerFilter = gameObject.AddComponent<OnTriggerEnterExitStayFilterSELECTIVE>();
        m_deadAITriggerTracker = GetComponentInChildren<DeadAITriggerTracker>();

        m_onTriggerFilter.Init("TriggerCollider", colliders, FilteredOnTriggerEnter, FilteredOnTriggerExit, FilteredOnTriggerStay);

        m_allowedInteractInput.Add(PlayerControls.ActionMapEntry.Interact);

        m_triggerLogic.Init(this);
    }

    /// <summary>
    /// Caches the net view and the level data used for the hold music parameter.
    /// </summary>
    void Start()
    {
        FindNetView();

        m_levelData = (LevelData)PersistentScripts.LevelData;
    }

    PrimitiveDrawer m_primitiveDrawer;
    Collider m_collider;
    

    /// <summary>
    /// Looks the NetView up only while none is cached; the log runs only for a nonzero ID, and
    /// callers check the ID themselves before sending RPCs.
    /// </summary>
    private void FindNetView()
    {
        if (m_tcNetView == null)
        {
            m_tcNetView = GetComponent<NetView>();
            if (m_tcNetView != null && m_tcNetView.netViewID != 0)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetViewID))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetViewID, "TriggerCollider: {0} - NetView = {1} - ViewID = {2}",
                                           gameObject.ToString(), m_tcNetView.ToString(), m_tcNetView.netViewID);
                }
            }
        }
    }

    void OnEnable()
    {        
        m_all.Add(this);
    }

    /// <summary>
    /// Colliders are copied first because ExitCleanup removes dictionary entries, and changing a
    /// Dictionary while enumerating it throws. mustBeEnabled is false because the component already
    /// counts as disabled here. Colliders Unity has destroyed are skipped, and the final Clear
    /// drops their records.
    /// </summary>
    void OnDisable()
    {
        // Clean up when we are disabled... 
        int numEntries = 0;
        List<Collider> cachedCollidersInTrigger = new List<Collider>();

        foreach(var collidersInTrigger in m_collidersInTrigger)
        {
            cachedCollidersInTrigger.Add(collidersInTrigger.Value.m_collider);
            numEntries++;
        }

        for(int index = 0 ; index < numEntries ; ++ index)
        {            
            var collider = cachedCollidersInTrigger[index];
            if(collider != null)
            {
                ExitCleanup(collider, mustBeEnabled: false);                
            }
        }

        m_collidersInTrigger.Clear();        

        // Leaves the static update list and releases every held condition, so no hold outlives the
        // disabled trigger.
        ClearAllHoldProgress();
        EndActiveWhilstButtonHeld(null);
        m_buttonHoldPlayerControls = null;

        m_all.Remove(this);
    }

    /// <summary>
    /// Same reset as OnDisable, taking the instance out of the static hold-time list before it is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        ClearAllHoldProgress();
        EndActiveWhilstButtonHeld(null);
        m_buttonHoldPlayerControls = null;
    }

    /// <summary>
    /// Reason passed to targets and conditions on activation; Hold also switches the music hold
    /// parameter off in Activate.
    /// </summary>
    public enum ActivateReason
    {
        Enter,
        Exit,
        Press,
        Hold,
        TimerToggle,
        ForcedActivation,
    }

    private DeadAITriggerTracker m_deadAITriggerTracker;
    
    #endregion

    /// <summary>
    /// Live condition list of the trigger logic, not a copy.
    /// </summary>
    public List<TriggerConditionComponent> Conditions
    {
        get { return m_triggerLogic.m_conditions; }
    }

    /// <summary>
    /// Forwarded to the tracker found in Awake; without one the callback is silently not
    /// registered.
    /// </summary>
    public void RegisterRagDollLeftColliderCallBack(DeadAITriggerTracker.RagDollColliderLeftTriggerCallBack cb)
    {
        if (m_deadAITriggerTracker != null)
        {
            m_deadAITriggerTracker.RegisterRagDollLeftColliderCallBack(cb);
        }
    }

    public void UnregisterRagDollLeftColliderCallBack(DeadAITriggerTracker.RagDollColliderLeftTriggerCallBack cb)
    {
        if (m_deadAITriggerTracker != null)
        {
            m_deadAITriggerTracker.UnregisterRagDollLeftColliderCallBack(cb);
        }
    }

    /// <summary>
    /// Activates with an empty state, the ForcedActivation reason and no condition, so only targets
    /// that accept an empty state fire and condition-specific steps are skipped.
    /// </summary>
    public void ForceActivate()
    {
        Activate(new TriggerColliderState(null, UserManager.Instance), ActivateReason.ForcedActivation, null);
    }

    public IEnumerable<T> FindTriggerTargets<T>() where T : TriggerTarget
    {
        return m_triggerLogic.FindTriggerTargets<T>();
    }

    /// <summary>
    /// Returns the logic's lazy iterator, so the test runs only when the result is enumerated.
    /// </summary>
    public IEnumerable<TriggerConditionComponent> FindConditions(TriggerLogic.FindConditionsDelegate test)
    {
        return m_triggerLogic.FindConditions(test);
    }

    /// <summary>
    /// Duplicates are allowed; a new entry goes last, with the lowest input priority and the last
    /// prompt slot.
    /// </summary>
    public void AddInteractInput(PlayerControls.ActionMapEntry entry)
    {
        m_allowedInteractInput.Add(entry);
    }

    /// <summary>
    /// Removes only the first occurrence of the entry.
    /// </summary>
    public void RemoveInteractInput(PlayerControls.ActionMapEntry entry)
    {
        bool hadEntry = m_allowedInteractInput.Contains(entry);

        if(hadEntry)
            m_allowedInteractInput.Remove(entry);
    }

    /// <summary>
    /// Draws the trigger as twelve box edges for one frame, centred on the transform position, with
    /// half-sizes from the collider's world bounds extents laid along the transform's right, up and
    /// forward axes. The t corners form the minus-forward face and the b corners the plus-forward
    /// face; four lines close each face and four join them.
    /// </summary>
    public void DebugRender()
    {
        if (m_collider == null)
        {
            m_collider = gameObject.GetComponent<Collider>();
        }

        var boxCollider = m_collider as BoxCollider;
        
        if (boxCollider != null)
        {
            if (m_primitiveDrawer == null)
            {
                m_primitiveDrawer = (PrimitiveDrawer)PersistentScripts.PrimitiveDrawer;
            }

            Vector3 center = transform.position;
            Vector3 extents = boxCollider.bounds.extents;

            Vector3 right = extents.x * transform.right;
            Vector3 up = extents.y * transform.up;
            Vector3 forward = extents.z * transform.forward;

            Vector3 t1 = center - right + up - forward;
            Vector3 t2 = center + right + up - forward;
            Vector3 t3 = center - right - up - forward;
            Vector3 t4 = center + right - up - forward;
            Vector3 b1 = center - right + up + forward;
            Vector3 b2 = center + right + up + forward;
            Vector3 b3 = center - right - up + forward;
            Vector3 b4 = center + right - up + forward;

            float duration = 0;
            
            // Edges of the minus-forward face.
            m_primitiveDrawer.AddLine(t1, t2, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(t2, t4, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(t4, t3, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(t3, t1, m_debugDrawColor, duration);

            // Edges of the plus-forward face.
            m_primitiveDrawer.AddLine(b1, b2, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(b2, b4, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(b4, b3, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(b3, b1, m_debugDrawColor, duration);

            // Edges joining matching corners of the two faces.
            m_primitiveDrawer.AddLine(t1, b1, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(t2, b2, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(t3, b3, m_debugDrawColor, duration);
            m_primitiveDrawer.AddLine(t4, b4, m_debugDrawColor, duration);

        }
        else
        {
            Debug.LogError("Can't debug draw trigger with collider that isn't a box, Alex didn't bother supporting this.", this);
        }
    }
}
