using UnityEngine;

/// @ingroup Network
public class SafeHouseVanSwapper : Photon.MonoBehaviour
{
    NetView m_netView;
	public VanTransitionController m_EscapeVan;
    public UI_ExecuteMissionSafeHouseDecorator m_vanDecorator;
    public Collider m_VanEnterTrigger;

    PlanDetails m_planDetails;
    public UnityEngine.Animator[] m_vanAnimators;
    public SafeHouseCameraPanTour m_safeHouseVanPan;

    private int m_localVanFlags;
    private bool m_setInitialVanLocation = false;

    public GameObject m_LiftAudio;
    public GameObject m_LiftAudioParameter;
    private bool VanFakeCameraSetup = false;

    // an enum to give names to integer flags
    // and reserve values for future use / reserve bits
    [System.Flags]
    private enum VanFlags
    {
        /// <summary>
        /// The flags are packed into one int so a single room property carries the whole van state.
        /// For example, doors closed and raised gives 6.
        /// </summary>
        ReachedTop = (1 << 0),
        DoorsClosed = (1 << 1),
        RaiseVan = (1 << 2)
    };

    // simple singleton cache
    // no need to sweet clean it because we never set it unless th single possible instance of the actual object is set
    private static SafeHouseVanSwapper m_instance = null;
    public static SafeHouseVanSwapper Instance
    {
        get
        {
            return m_instance;
        }
    }

    public void Awake()
    {
        // A second instance logs an error and neither replaces the first nor subscribes.
        if (m_instance != null)
        {
            Debug.LogError("More than one SafeHouseVanSwapper instance has been created, it expects to be a singleton.", this);
            return;
        }

        m_instance = this;

        if (NetRoomGameView.Instance != null)
        {
            NetRoomGameView.Instance.OnSafeHouseVanFlagsPropertyChanged += SafeHouseVanFlagsPropertyChanged;
            // NOTE; if property not yet synced at this point ReadProperties will read the defaults for NetRoomGameView
            // the property callback will not be run because it won't have been syced from master client so Start
            // will look as if internally changed properties for DoorsClosed = False and RaiseVan = True this will animate vans
            // out of  their preloaded states for an early frame
        }
    }

    public void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }

        if (NetRoomGameView.Instance != null)
        {
            NetRoomGameView.Instance.OnSafeHouseVanFlagsPropertyChanged -= SafeHouseVanFlagsPropertyChanged;
        }
    }
    /// @defgroup admin_vans van_admin Safe house Van Booleans
    /// @ingroup admin_vans
	
    /// disallow transition at top
    /// @ingroup admin_vans
    public bool ForcedExitToOfflineSafehouse { get; set; }

    /// force vans to close in safehouse - intended to be run on a new master client after UDC
    /// to fix up any wrongly configured vans left behindby a disconnected master
    /// @ingroup admin_vans
    public bool EnsureVanDoorsAreClosed { get; set; }

    /// <summary>
    /// Offline this reads the local copy. Online it reads the room property, or 0 while that is
    /// unset.
    /// </summary>
    int getVanFlags()
    {
        if (NetManager.offlineMode)
        {
            return m_localVanFlags;
        }

        int result = 0;
        if (NetRoomGameView.Instance != null)
        {
            var tmp = NetRoomGameView.Instance[NetRoomGameView.CustomProperty.SafeHouseVanFlags];
            if (tmp != null)
            {
                result = (int)tmp;
            }
        }
        return result;
    }

    bool getVanFlag(VanFlags flag)
    {
        return (getVanFlags() & (int)flag) == (int)flag;
    }

    /// <summary>
    /// Does nothing if the value matches the local copy. Otherwise the local copy is always
    /// updated, but the value is published only offline or by the host, and never while a scene or
    /// its data is loading or unloading.
    /// </summary>
    void setVanFlags(int value)
    {
        if (m_localVanFlags != value)
        {
            m_localVanFlags = value;
            if (NetManager.offlineMode ||
                (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient))
            {
                if (LevelData.levelLoadState != LevelData.LevelLoadState.LoadingScene &&
                    LevelData.levelLoadState != LevelData.LevelLoadState.LoadingData &&
                    LevelData.levelLoadState != LevelData.LevelLoadState.Unloading &&
                    LevelData.levelLoadState != LevelData.LevelLoadState.Unloaded &&
                    NetRoomGameView.Instance != null)
                {
                    NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.SafeHouseVanFlags, value);
                }
            }
        }
    }

    /// <summary>
    /// Read-modify-write on the current shared value, so the other bits are kept.
    /// </summary>
    void setVanFlag(VanFlags flag, bool value)
    {
        int vanFlags = getVanFlags();
        if (value)
        {
            vanFlags |= (int)flag;
        }
        else
        {
            vanFlags &= ~(int)flag;
        }
        setVanFlags(vanFlags);
    }

    public bool ReachedTop
    {
        get
        {
            // Reads false until Update has placed the van for the first time, even if the flag is
            // set.
            return m_setInitialVanLocation && getVanFlag(VanFlags.ReachedTop);
        }
        private set
        {
            setVanFlag(VanFlags.ReachedTop, value);
        }
    }

    public bool DoorsClosed
    {
        get
        {
            return getVanFlag(VanFlags.DoorsClosed);
        }
        private set
        {
            setVanFlag(VanFlags.DoorsClosed, value);
        }
    }

    private bool RaiseVan
    {
        get
        {
            return getVanFlag(VanFlags.RaiseVan);
        }
        set
        {
            setVanFlag(VanFlags.RaiseVan, value);
        }
    }

    public void OnEnable()
    {
        if(NetManager.Instance != null)
        {
            NetManager.Instance.OnBecameMasterClient += OnBecameMasterClient;
        }
    }

    public void OnDisable()
    {
        if(NetManager.Instance != null)
        {
            NetManager.Instance.OnBecameMasterClient -= OnBecameMasterClient;
        }
    }

    /// react to having taken master during an UDC
    /// @ingroup Network
    public void OnUDCHostMigrationNewMasterClient()
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.VanState, "OnUDCHostMigrationNewMasterClient - Force Van State after UDC");
        // Clearing this makes Update run the initial van placement again during Execution.
        m_setInitialVanLocation = false;
        ForceChooseLevelAgainOrExitToOfflineSafehouse();
    }

    void OnBecameMasterClient()
    {
        ForceChooseLevelAgainOrExitToOfflineSafehouse();
    }

    /// <summary>
    /// If any local player has escaped, no second escape is allowed and the game returns to the
    /// offline safe house. Otherwise the van is reset to raised with its doors closed. Either way
    /// the exit countdown is cancelled.
    /// </summary>
    void ForceChooseLevelAgainOrExitToOfflineSafehouse()
    {
        bool anyPlayerArrivedAtExit = false;

        if (UserManager.Instance != null)
        {
            // Target any Local Player
            using (var playerEnumerator = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                while (playerEnumerator.MoveNext())
                {
                    var player = playerEnumerator.Current;
                    PlayerControl playerControl = player == null ? null : player.PlayerControl;
                    if (playerControl != null && playerControl.playerState == PlayerControl.PlayerState.Escaped)
                    {
                        anyPlayerArrivedAtExit = true;
                    }
                }
            }
        }

        // If any player has already escaped we do not allow another attempt at escape instead we go back to offline safehouse
        if (anyPlayerArrivedAtExit)
        {
            // To prevent the master client's client from coming out of the game we explicitly check it and quit to offline safehouse
            ForcedExitToOfflineSafehouse = true;
            NetDisconnectUI netDisconnectHandler = FindObjectOfType<NetDisconnectUI>();
            if (netDisconnectHandler != null)
            {
                netDisconnectHandler.ShowNotificationReturnSafeHouse(LocalisationSystem.GetText(LocalisationID.NETWORK_GENERICERROR));
            }
            else
            {
                Debug.LogErrorFormat("NetRoomManager:Update - Failed to find NetDisconnectUI");
            }
        }
        else
        {
            // This means we can recover from escape back to execution choose level screen if any player arrived at exit
            // make sure the local stack has the correct operation for new master
            SetCorrectVanActive(true, true);
            // make sure the van doors are actually closed not just the stack is showing them as shut
            if (m_EscapeVan != null)
            {
                m_EscapeVan.TransitionDoors(VanTransitionController.DoorTransitionState.Closed);
            }
        }

        GameLogic.Instance.CancelExitSafehouseCountdown();
    }

    public void Start()
    {
        m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
        m_netView = GetComponent<NetView>();
        if (m_netView == null)
        {
            Debug.LogError("SafeHouseVanSwapper.Start - NetView not found", gameObject);
        }


        if (m_setInitialVanLocation)
        {
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.VanState, "SafeHouseVanSwapper.Start - m_setInitialVanLocation Set !!!");

            // Cleared so that the initial placement always happens in Update.
            m_setInitialVanLocation = false;
        }
    }

    public void LowerVan()
    {
        SetCorrectVanActive(true, false);
        m_LiftAudio.SetActive(true);
    }

    /// <summary>
    /// Applied only offline or by the host. Other clients follow through the flags property.
    /// </summary>
    public void OnVanReachedTop()
    {
        // On home van we control vans from master client only
        bool apply = NetManager.offlineMode || NetManager.isMasterClient;
        if (apply)
        {
            _OnVanReachedTop();
        }
    }

    internal void ForceVanToTop()
    {
        if (m_vanAnimators != null)
        {
            foreach (var vanAnimator in m_vanAnimators)
            {
                vanAnimator.SetBool("FinishedRaising", true);
            }
        }
    }

    /// <summary>
    /// The animators are flagged on every call, but players are moved out and ReachedTop is set
    /// only on the first arrival at the top.
    /// </summary>
    private void _OnVanReachedTop()
    {
        if (m_vanAnimators != null)
        {
            foreach (var vanAnimator in m_vanAnimators)
            {
                vanAnimator.SetBool("FinishedRaising", true);
            }
        }

        bool reachedTop = ReachedTop;
        if (!reachedTop)
        {
            // transitions players out of van when the van reaches the top
            if (UserManager.Instance != null)
            {
                // Target any player, local or remote
                using (var playerEnumerator = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                {
                    while (playerEnumerator.MoveNext())
                    {
                        var player = playerEnumerator.Current;
                        var playerControl = player.PlayerControl;
                        if (playerControl != null)
                        {
                            if (playerControl.FoundVanController != null && playerControl.m_VanEntry)
                            {
                                // The delay index is 2 plus the player number, so the table needs
                                // an entry for every player number.
                                playerControl.FoundVanController.VanExitDelay(PlayerControl.m_VanExitDelays[2 + (int)player.PlayerNumber], playerControl, false);
                            }
                        }
                    }
                }
            }

            ReachedTop = true;
            m_LiftAudioParameter.SetActive(true);
        }
    }

	// on the home van we need to control the van doors when the van is lowered/raised
	public void SetCorrectVanActive(bool vanDoorsClosed, bool raiseVan)
	{
        // On home van we control vans from master client only
        bool apply = NetManager.offlineMode || NetManager.isMasterClient;
        if (apply)
        {
            _SetCorrectVanActive(vanDoorsClosed, raiseVan);
        }
    }

    /// <summary>
    /// The flags are written first so that other players receive them. Closing the doors hides the
    /// decorator and disables the entry trigger, while opening them does the reverse and opens the
    /// doors. Lowering the van resets FinishedRaising and ReachedTop.
    /// </summary>
    private void _SetCorrectVanActive(bool vanDoorsClosed, bool raiseVan)
    {

        DoorsClosed = vanDoorsClosed;
        RaiseVan = raiseVan;

        m_LiftAudioParameter.SetActive(false);

        if (m_planDetails != null)
		{
			if (vanDoorsClosed)
			{
				m_vanDecorator.gameObject.SetActive(false);
				m_VanEnterTrigger.enabled = false;
			}
			else
			{
				m_EscapeVan.TransitionDoors(VanTransitionController.DoorTransitionState.Open);
				m_vanDecorator.gameObject.SetActive(true);
				m_VanEnterTrigger.enabled = true;
			}
		}

        if (m_vanAnimators != null)
        {
            foreach (var vanAnimator in m_vanAnimators)
            {
                vanAnimator.SetBool("Raised", raiseVan);
                if (!raiseVan)
                {
                    vanAnimator.SetBool("FinishedRaising", false);
                }
            }
        }

        if (!raiseVan)
        {
            ReachedTop = false;
        }
    }

	public void Update()
	{
        // The fake camera is set up once, only offline, and is retried each frame until a local
        // lead player exists.
        if (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded && !VanFakeCameraSetup)
        {
            if (NetManager.offlineMode)
            {
                // offline, do fake locations for the local player only
                var player = UserManager.Instance.GetLocalLeadPlayer(true);
                if (player != null)
                {
                    player.cameraBehaviour.SetFakePlayer(m_EscapeVan.m_MultiPlayerTransitionPoints[0].insidePosition.gameObject, null);
                    VanFakeCameraSetup = true;
                }
            }
        }

		if (!m_setInitialVanLocation)
		{
			if(GameLogic.GameplayPhase == GameLogic.Phase.Execution)
			{
                m_setInitialVanLocation = true;

                // Online, the van is taken to be at the top already and the lift audio is switched
                // off.
                if (NetConfig.NetOnlineMode)
                {
                    ReachedTop = true;
                    m_LiftAudio.SetActive(false);
                }

                {
                    if(ReachedTop)
                    {
                        _OnVanReachedTop();
                    }
                    else
                    {
                        SetCorrectVanActive(true, true);
                    }
                }

                // On home van we control vans from master client only
                bool apply = NetManager.offlineMode || NetManager.isMasterClient;
                if (apply)
                {
                    // Once a level name is set, the mission and location strings are cleared.
                    if(m_planDetails != null && !m_planDetails.m_currentLevelName.Equals(string.Empty))
                    {
                        m_planDetails.m_missionString = string.Empty;
				        m_planDetails.m_locationString = string.Empty;
                    }

                    SetCorrectVanActive(true, true);
                    if (EnsureVanDoorsAreClosed)
                    {
                        EnsureVanDoorsAreClosed = false;
				// Make sure the spawn point in the safe house van is set correctly
                        if (m_EscapeVan != null)
                        {
                            m_EscapeVan.TransitionDoors(VanTransitionController.DoorTransitionState.Closed);
                        }
                    }
                }
			}
		}
	}

    /// <summary>
    /// Runs for every client that receives the property. It applies the top state first, then the
    /// door and raise bits decoded from the value.
    /// </summary>
    void SafeHouseVanFlagsPropertyChanged(int value)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.VanState, "SafeHouseVanFlagsPropertyChanged value = {0} VanFlags = '{1}'", value, (VanFlags)value);

        bool reachedTop = (value & (int)VanFlags.ReachedTop) == (int)VanFlags.ReachedTop;
        if (reachedTop)
        {
            _OnVanReachedTop();
        }
        _SetCorrectVanActive((value & (int)VanFlags.DoorsClosed) == (int)VanFlags.DoorsClosed, (value & (int)VanFlags.RaiseVan) == (int)VanFlags.RaiseVan);
    }
}
