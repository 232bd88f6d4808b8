/*
 * Runs the safe house hub scene once GameLogic enters the Execution phase. Setup caches the shared
 * managers, forces the safe house split-screen layout and hides every player. Update shows the
 * players again, one time only, once the van swapper reaches the top, and hooks each player's van
 * exit to the tour, controller-configuration and unlock flows. Decorator stations, the tour and
 * the overlays take input through PushActionMap, which keeps one UI action map handle per
 * PlayerControls; PopActionMap releases all of them together. Local join and leave travel as
 * network RPCs: a join goes to the master client, which creates the player and broadcasts the
 * result, while a leave is broadcast directly. New or unnotified missions and items drive the
 * decorator indicators and the unlock overlay, and an online timeout countdown is shown in a text
 * field.
 */
using ExtensionMethods;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

// IPhaseState - Register ourselves to intepret the state transitions
[RequireComponent(typeof(NetView))]
public class SafeHouseGameLogic : MonoBehaviour, IPhaseState
{
    /// <summary>
    /// Set by the first instance in Awake, and cleared in OnDestroy only while it still refers to
    /// that same object.
    /// </summary>
    private static SafeHouseGameLogic m_instance;

    private UserManager m_userManager;
    private GameLogic m_gameLogic;
    /// <summary>
    /// Created during Execution phase setup and destroyed in OnDestroy.
    /// </summary>
    private GameObject m_rootObject;

    public UI_SafeHouseDecorator m_missionSelectDecorator;
    public UI_SafeHouseDecorator m_armouryDecorator;
    public UI_SafeHouseDecorator m_tutorialDecorator;
    /// <summary>
    /// The decorator that is open right now. While it is non-null, UpdateDecoratorInteraction
    /// returns early and Update skips join and leave. Only ActivateDecorator sets it;
    /// DecoratorActivateFailed and DeactivateSelectedDecorator clear it.
    /// </summary>
    private UI_SafeHouseDecorator m_selectedDecorator;
    public UI_NewUnlocksOverlay m_newUnlocksOverlay;

    private AudioManager m_audioManager;
    private UI_AudioPlayer m_audioPlayer;
    private TutorialController m_tutorialController;
    private ProfilePersistence m_profilePersistence;

    /// <summary>
    /// Stays false until Execution phase setup has cached the managers, so Update never runs
    /// against null references before then.
    /// </summary>
    private bool m_readyToUpdate;
    /// <summary>
    /// Set when a join request is sent. It is cleared when the master reports that no player was
    /// created, or when the join callback runs, so only one request is in flight at a time.
    /// </summary>
    private bool m_sentPlayerJoin;
    /// <summary>
    /// Set when a leave is broadcast and cleared in RPC_SafeHousePlayerLeave.
    /// </summary>
    private bool m_sentPlayerLeave;
    private NetView m_netView;
    private SafeHouseVanSwapper m_safeHouseVanSwapper;
    /// <summary>
    /// Latches after players are reactivated at the top of the van, so Update does that
    /// reactivation only once.
    /// </summary>
    private bool m_hasShownPlayers;

    private bool m_isDoingTour;
    private bool m_showingXboxConfigBox;

    public static PlayerControls.DeviceType m_bootflowDeviceType = PlayerControls.DeviceType.Unset;

    public SafeHouseCameraPanTour m_safehouseCameraPan;

    /// <summary>
    /// m_newMissions and m_newItems are rebuilt by UpdateNewItemsAndMissions. Each is true when at
    /// least one unlocked, non-default mission or item has not been seen in the safe house yet.
    /// </summary>
    private bool m_newMissions;
    private bool m_newItems;
    // These are true if the player has not been shown the flow to show new items.
    private bool m_unnotifiedMissions;
    private bool m_unnotifiedItems;

    public Text m_multiplayerTimeoutTimer;
    private bool m_showTimer;
    /// <summary>
    /// An absolute Time.time value at which the countdown reaches zero, set by OnTimeoutBegin.
    /// </summary>
    private float m_timeOutTime;

    /// <summary>
    /// Maps each PlayerControls to the handle that PushActiveMap returned. PushActionMap adds at
    /// most one entry per controls, so a second push for the same controls does nothing until
    /// PopActionMap pops every entry and clears the map.
    /// </summary>
    private Dictionary<PlayerControls, long> m_actionMaps = new Dictionary<PlayerControls, long>();

    public GameObject[] m_vanTurnedOnObjects;

    public GameObject m_xboxConfigurationScreen;

    /// <summary>
    /// Camera points of interest, indexed by the player number cast to int. The four slots cover
    /// player numbers 0 to 3. Entries are removed on leave and in OnDestroy.
    /// </summary>
    private GameObject[] m_addedPointsOfInterest = new GameObject[4];

    // IPhaseState functions
    void IPhaseState.PhaseChanged(GameLogic.Phase oldPhase, GameLogic.Phase newPhase)
    {
        // Only the Execution phase triggers setup; every other phase is ignored.
        if (newPhase == GameLogic.Phase.Execution)
        {
            m_userManager = UserManager.Instance;
            m_gameLogic = GameLogic.Instance;
            m_profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
            m_audioManager = (AudioManager)PersistentScripts.AudioManager;
            m_netView = GetComponent<NetView>();
            m_safeHouseVanSwapper = SafeHouseVanSwapper.Instance;

            m_rootObject = new GameObject("SafeHouseObjects");
            // Has to run after m_userManager is cached above, because
            // EnforceSafeHouseSplitScreenLayout does nothing while the user manager is unset.
            EnforceSafeHouseSplitScreenLayout(true);

            m_audioPlayer = UI_AudioPlayer.Instance;
            if (m_audioPlayer == null)
            {
                Debug.LogError("Couldn't find a UI_AudioPlayer in SafeHouse");
            }

            // Can be null. EnforceSafeHouseSplitScreenLayout and the HUD check treat a missing
            // tutorial controller as an inactive tutorial.
            m_tutorialController = FindObjectOfType<TutorialController>();

            // This makes sure we update the indicators for when we have just spawned in.
            RefreshNewIndicators();

            // Make all the players start inactive while we wait for the door opening anim
            m_readyToUpdate = true;

            // Deactivate all players until this phase, then GameLogic will reinit players as needed (cache their positions etc)
            using (IEnumerator<UserManager.Player> itr = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
                // Every player is hidden here. Update shows them again once the van swapper
                // reports ReachedTop. SetPlayerActive only has an effect offline.
                while (itr.MoveNext())
                {
                    SetPlayerActive(itr.Current, false);
                }
            }
        }
    }

    /// <summary>
    /// Not needed; all setup happens in PhaseChanged.
    /// </summary>
    void IPhaseState.PostPhaseChanged(GameLogic.Phase oldPhase, GameLogic.Phase newPhase)
    {
    }

    /** Getters and setters */
    public static SafeHouseGameLogic Instance { get { return m_instance; } }

    /// <summary>
    /// Set to true by RefreshNewIndicatorsAfterDelay when the unlock flow is due, and back to false
    /// when that flow ends. While it is true, UpdatePlayerLeaveJoin returns early.
    /// </summary>
    public bool DoingTour
    {
        get { return m_isDoingTour; }
        set { m_isDoingTour = value; }
    }

    /// <summary>
    /// Written by outside code; while true, players cannot join or leave.
    /// </summary>
    public bool ShowingXboxConfigBox
    {
        get { return m_showingXboxConfigBox; }
        set { m_showingXboxConfigBox = value; }
    }

    /// <summary>
    /// Keeps the first instance as the singleton.
    /// </summary>
    public void Awake()
    {
        // Validation.
        if (m_instance != null)
        {
            // A second instance logs this error and leaves m_instance on the first one. The
            // equality check in OnDestroy then stops the second one from clearing it.
            Debug.LogError(
                "More than one SafeHouseGameLogic instance has been created, it expects to be a singleton.",
                this);
            return;
        }

        m_instance = this;
    }

    void Start()
    {
        // Start subscribes to two events, and OnDestroy removes the same two handlers.
        UI_Decorator.CreateDecorator2DPool();
        NetManager.Instance.OnNewMasterClient += OnNewMasterClient;
        GameLogicExecutionPhase.RegisterTimeoutBeganCallBack( OnTimeoutBegin );
    }

    void OnDestroy()
    {
        NetManager.Instance.OnNewMasterClient -= OnNewMasterClient;
        GameLogicExecutionPhase.UnregisterTimeoutBeganCallBack(OnTimeoutBegin);

        if (m_instance == this)
            m_instance = null;

        if (m_rootObject)
            Destroy(m_rootObject);

        // Removes every camera point of interest this object added, so the camera keeps no
        // references to departed players.
        for (int i = 0; i < m_addedPointsOfInterest.Length; ++i)
        {
            if (m_addedPointsOfInterest[i] != null)
            {
                GameCamera.RemovePointOfInterest(m_addedPointsOfInterest[i], UserManager.PlayerNumber.P1, 0);
                m_addedPointsOfInterest[i] = null;
            }
        }
        // Also drops any entries whose objects were destroyed elsewhere.
        GameCamera.CleanUpNullPointsOfInterest();

        // Passing false applies layout -1 instead of the safe house layout 1.
        EnforceSafeHouseSplitScreenLayout(false);

        // Releases any UI action maps still held, for example if the scene ends while a decorator
        // is open.
        PopActionMap();
    }

    private void Update()
    {
        // Stays inactive until Execution phase setup has run.
        if (!m_readyToUpdate)
            return;

        // Runs before the join/leave check, so a decorator opened this frame already blocks join
        // and leave.
        UpdateDecoratorInteraction();

        // Only allow to join and leave the safehouse if we are not looking at the decorators
        if (m_selectedDecorator == null && !UI_PauseMenuController.PauseMenuActive)
        {
            UpdatePlayerLeaveJoin();
        }

        if (m_userManager != null)
        {
            // Because m_lastNumPlayers starts at -1, the first Update always refreshes the
            // indicators. After that, a change such as 1 to 2 local players refreshes them again.
            int playerCount = m_userManager.GetNumPlayers(UserManager.PlayerKind.Local);
            if (m_lastNumPlayers != playerCount)
            {
                m_lastNumPlayers = playerCount;
                RefreshNewIndicators();
            }
        }

        if (m_safeHouseVanSwapper != null)
        {
            if (!m_hasShownPlayers)
            {
                // Players come back only when the van reaches the top. Each player's van-exit
                // callback is registered here, so PlayerExitVan runs once that player's van
                // transition ends.
                if (m_safeHouseVanSwapper.ReachedTop)
                {
                    // Looked up once for all players; if it is missing, no exit callback is
                    // registered.
                    var transitionController = FindObjectOfType<VanTransitionController>();
                    using (IEnumerator<UserManager.Player> itr = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                    {
                        while (itr.MoveNext())
                        {
                            UserManager.Player player = itr.Current;
                            if (player != null)
                            {
                                SetPlayerActive(player, true);
                                SafeHouseGameCompleteNotifier.CheckShowGameComplete();

                                if (transitionController != null)
                                {
                                    transitionController.RegisterVanTransitionOverCallBack(PlayerExitVan);
                                }
                            }
                        }
                    }
                    m_hasShownPlayers = true;
                }
            }
        }
        else
        {
            // Without the swapper, players are never shown again.
            Debug.LogError("SafeHouseGameLogic.Update - m_safeHouseVanSwapper is null");
        }

        UpdateMultiplayerTimeoutTimer();
    }

    private void UpdateMultiplayerTimeoutTimer()
    {
        if( m_showTimer )
        {
            // For example, a finishTime of 65.3 with Time.time at 60 leaves 5.3 seconds, which is
            // rounded to 5 for display.
            float timeLeft = m_timeOutTime - Time.time;
            if( timeLeft > 0 )
            {
                m_multiplayerTimeoutTimer.text = LocalisationSystem.GetText( LocalisationID.HEADING_LEVEL_STARTING ) + UI_Helpers.TimerFormatString( Mathf.RoundToInt( timeLeft ) );
            }
            else
            {
                // Once the deadline has passed, the text is hidden and the timer stops updating
                // until OnTimeoutBegin starts it again.
                m_multiplayerTimeoutTimer.gameObject.SetActive( false );
                m_showTimer = false;
            }
        }
    }

    /// <summary>
    /// Counts players of any kind, remote ones included, so the tour only runs when exactly one
    /// player is in the session.
    /// </summary>
    public bool OkayToDoTour()
    {
        return (UserManager.Instance.GetNumPlayers(UserManager.PlayerKind.Any) == 1);
    }

    private void PlayerExitVan(PlayerControl playerControl)
    {
        UserManager.Player player = playerControl.player;

        // If it's the player's first time, we do the tour. The player's PlayerStats might not have been initialized yet,
        // probably because the login process is asynchronous.
        bool isFirstTime = (player.PlayerStats == null ? true : player.PlayerStats.GetFirstTimeInSafeHouse());

        if (isFirstTime)
        {
            // We're only going to show the safehouse flow if this player is the only player.

            if (OkayToDoTour())
            {
                // Disable player input during the cutscene.
                PushActionMap(player.PlayerControls, PlayerControls.ActionMap.UI, 30);
                // Hides the cursor while the camera pan controls the view.
                PlayerControls.SetCursor(PlayerControls.CursorType.None);

                // The player is not allowed to interact with the menus while the camera pan is on screen
                m_safehouseCameraPan.RegisterEndTourCallBack(TourEnded);
                // TourEnded pops the action map and can open the controller configuration screen.
                m_safehouseCameraPan.StartTour(playerControl);
            }
            else
            {
                // show the config screen if they have already done the tour
                CheckShouldShowXboxControllerConfiguration(player);
            }
        }
        else
        {
            // show the config screen if they have already done the tour
            CheckShouldShowXboxControllerConfiguration(player);
        }

        if (m_newUnlocksOverlay != null)
        {
            // Missions take priority for the voice line: when both missions and items are
            // unnotified, only the new-missions line plays.
            if (ShouldShowUnlockFlow())
            {
                if (m_unnotifiedMissions)
                {
                    m_audioManager.Play("VO_RonnieNewMissions", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));
                }
                else if (m_unnotifiedItems)
                {
                    m_audioManager.Play("VO_RonnieNewItems", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));
                }

                // The overlay opens if anything is new, even when only some of it is unnotified.
                if (m_newMissions || m_newItems)
                {
                    // Disable player input during the cutscene.
                    PushActionMap(player.PlayerControls, PlayerControls.ActionMap.UI, 30);
                    PlayerControls.SetCursor(PlayerControls.CursorType.None);

                    // If the tour already pushed a map for this player, the push above does
                    // nothing. TourEnded and UnlocksFlowEnded each call PopActionMap, so whichever
                    // runs first releases the map.
                    m_newUnlocksOverlay.Show(m_newMissions, m_newItems, m_missionSelectDecorator, m_armouryDecorator, UnlocksFlowEnded, player);
                }
            }
        }

        // Spawn our character model (disabled while in van)
        playerControl.DisplayAvatar();

        // Switches off every object that was turned on for the van.
        foreach (GameObject turnedOnGameObject in m_vanTurnedOnObjects)
        {
            // hack fix for wrong particles showing for tutorial characters
            turnedOnGameObject.SetActive(false);
        }
    }

    // shows config screen if necessary
    private void CheckShouldShowXboxControllerConfiguration(UserManager.Player player)
    {
        // Applies only to a joystick whose current pad mapping resolves to one of the two default
        // PC Xbox schemes.
        if (player.PlayerControl != null)
        {
            PlayerControls playerControls = player.PlayerControls;
            if (playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
            {
                PlayerControls.ActionMapType controlScheme = PlayerControls.GetActionMapTypeFromPreferredIndex(playerControls.padMapping);
                if (controlScheme == PlayerControls.ActionMapType.Default_PC_XBoxOne || controlScheme == PlayerControls.ActionMapType.Default_PC_XBox)
                {
                    // Defaults to showing the screen when there is no profile or no saved
                    // preference.
                    bool showConfigScreen = true;
                    PlayerProfile playerProfile = (player.PlayerStats != null) ? player.PlayerStats.Profile : null;
                    if (playerProfile != null)
                    {
                        int controllerPreference = playerProfile.GameOptions.GetIntProfileValue("PreferredJoystickLayout", -1);
                        // A saved layout other than Default_PC_XBox counts as already set up, so the
                        // prompt is skipped; no profile, or a preference of -1, means it is shown.
                        if (controllerPreference >= 0 && PlayerControls.GetActionMapTypeFromPreferredIndex(controllerPreference) != PlayerControls.ActionMapType.Default_PC_XBox)
                        {
                            showConfigScreen = false;
                        }
                    }

                    if (showConfigScreen)
                    {
                        // The screen is instantiated fresh each time it is shown.
                        ShowXboxConfigurationScreen(player);
                    }
                }
            }
        }
    }

    private void ShowXboxConfigurationScreen(UserManager.Player player)
    {
        // The UI map is pushed for every local player, not just the one being configured, so all
        // input stays with the screen. CloseXboxConfigurationScreen pops them all.
        using (IEnumerator<UserManager.Player> itr = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
            while (itr.MoveNext())
            {
                UserManager.Player localPlayer = itr.Current;
                PushActionMap(localPlayer.PlayerControls, PlayerControls.ActionMap.UI, 30);
            }
        }

        GameObject configScreen = Instantiate<GameObject>(m_xboxConfigurationScreen);
        if (configScreen != null)
        {
            // The true argument includes inactive children, so hidden parts of the screen also get
            // the player number.
            foreach (UI_IPlayerNumberDependent playerNumberDependent in configScreen.GetInterfacesInChildren<UI_IPlayerNumberDependent>(true))
            {
                playerNumberDependent.SetPlayerNumber(player.PlayerNumber);
            }
        }
    }

    public void CloseXboxConfigurationScreen()
    {
        // Pops every held map, including any pushed for other flows.
        PopActionMap();
    }

    private bool ShouldShowUnlockFlow()
    {
        // The unlock flow runs only when something is unnotified, the game is offline and exactly
        // one local player is present.
        return (m_unnotifiedMissions || m_unnotifiedItems) && !NetManager.NetOnlineMode && m_userManager.GetNumPlayers(UserManager.PlayerKind.Local) == 1;
    }

    private void TourEnded()
    {
        // We re-enable input to decorators at this point because the unlocks flow will take over.
        RefreshNewIndicators();
        // Pops before the configuration check, which may push the UI maps again.
        PopActionMap();

        //show the config screen if they are required
        CheckShouldShowXboxControllerConfiguration( m_userManager.GetLocalLeadPlayer( false ) );
    }

    private void UnlocksFlowEnded()
    {
        // Marks every unseen item as notified, so the next indicator refresh no longer triggers
        // the flow.
        PopActionMap();
        UpdateNewItemsAndMissions(true);
        DoingTour = false;
    }

    private void UpdateDecoratorInteraction()
    {
        // While a decorator is open, nobody can open another.
        if (m_selectedDecorator != null)
        {
            return;
        }

        // Players are checked in enumeration order, and the first one to press Interact on their
        // highlighted decorator wins. The break stops any other player from opening one in the
        // same frame.
        using (IEnumerator<UserManager.Player> itr = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
        {
            while (itr.MoveNext())
            {
                UserManager.Player player = itr.Current;
                if(player != null)
                {
                    UI_SafeHouseDecorator selectedDecorator = UI_SafeHouseDecorator.GetSelectedSafeHouseDecoratorForPlayer(player.PlayerNumber);
                    if(selectedDecorator != null)
                    {
                        if(player.PlayerControls.GetValue(PlayerControls.ActionMapEntry.Interact, PlayerControls.ActionType.Pressed) > 0f)
                        {
                            ActivateDecorator(player.PlayerControls, selectedDecorator);
                            break;
                        }
                    }
                }
            }
        }
    }

    private void ActivateDecorator(PlayerControls playerControls, UI_SafeHouseDecorator selectedDecorator)
    {
        // The decorator decides whether these controls may open it; if not, nothing changes.
        if(selectedDecorator.CanActivate(playerControls))
        {
            if (m_selectedDecorator != null)
            {
                Debug.LogError("Trying to activate a new selected safe house decorator when we already have one.", selectedDecorator);
                return;
            }
            // Controls that belong to no player are ignored, and no selection is made.
            UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, playerControls.gameObject);
            if (player != null)
            {
                // The selection and the UI map are set before Activate, so DecoratorActivateFailed
                // always has both to undo.
                m_selectedDecorator = selectedDecorator;

                PushActionMap(playerControls, PlayerControls.ActionMap.UI, 30);
                selectedDecorator.Activate(player);
            }
        }
    }

    public void DecoratorActivateFailed(UI_SafeHouseDecorator selectedDecorator)
    {
        // A mismatch is only logged; the selection is cleared and the maps are popped either way.
        if (m_selectedDecorator != selectedDecorator)
        {
            Debug.LogError("Received callback for activate failed on a decorator that isn't the selected one.");
        }
        m_selectedDecorator = null;

        PopActionMap();
    }

    /// <summary>
    /// Plays the Back sound unless the caller passes a different one.
    /// </summary>
    public void DeactivateSelectedDecorator(UI_AudioPlayer.UISound deactivateSound = UI_AudioPlayer.UISound.Back)
    {
        if (m_selectedDecorator == null)
        {
            Debug.LogError("Trying to deactivate a safe house decorator when we don't have one selected.", this);
            return;
        }

        // The decorator is told first, then the selection is cleared, so a new decorator can be
        // chosen from the next Update.
        m_selectedDecorator.Deactivate(deactivateSound);
        m_selectedDecorator = null;

        PopActionMap();
    }

    private void UpdatePlayerLeaveJoin()
    {
        // Join and leave are locked until the van is at the top, and during the tour and the
        // configuration box.
        if (!m_safeHouseVanSwapper.ReachedTop || m_isDoingTour || m_showingXboxConfigBox)
            return;

        // In online mode this local join/leave path is skipped entirely.
        if (NetConfig.NetOnlineMode)
            return;

        int numberOfPlayers = m_userManager.GetNumPlayers(UserManager.PlayerKind.Any);
        // With one player, an Accept press from any device other than P1's asks to join as a
        // second player. A press from P1's own device is ignored.
        if (numberOfPlayers == 1)
        {
            UserManager.Player player = m_userManager.GetPlayer(UserManager.PlayerNumber.P1, true);

            // Check to see if a new device needs to join
            PlayerControls.DeviceType joiningDevice = PlayerControls.ButtonPressed(PlayerControls.Buttons.Accept);
            if (player != null && joiningDevice != PlayerControls.DeviceType.Unset && player.PlayerControls != null && joiningDevice != player.PlayerControls.deviceType)
            {
                // Sends the request to the master client, guarded by m_sentPlayerJoin.
                SafeHouseRequestPlayerJoin(joiningDevice);
            }
        }
        else if (numberOfPlayers == 2)
        {
            // With two players, only P2 can leave from here. A local P2 is also added once as a
            // camera point of interest.
            UserManager.Player secondPlayer = m_userManager.GetPlayer(UserManager.PlayerNumber.P2, true);
            if(secondPlayer != null)
            {
                if (secondPlayer.IsLocal)
                {
                    if(m_addedPointsOfInterest[(int)secondPlayer.PlayerNumber] == null)
                    {
                        GameCamera.AddPointOfInterest(secondPlayer.PlayerGO, UserManager.PlayerNumber.P1, true);
                        m_addedPointsOfInterest[(int)secondPlayer.PlayerNumber] = secondPlayer.PlayerGO;
                    }
                }
            }
            // Check to see if an existing device wants to leave
            if (secondPlayer != null
                && secondPlayer.PlayerControl != null
                && secondPlayer.PlayerControl.m_CurrentVanTransitionController == null
                && !secondPlayer.PlayerControl.m_VanEntry
                && secondPlayer.PlayerControl.playerState == PlayerControl.PlayerState.Playing
                && secondPlayer.PlayerControls != null
                && secondPlayer.PlayerControls.GetValue(PlayerControls.ActionMapEntry.LeaveSafehouse, PlayerControls.ActionType.Pressed) > 0.0f)
            {
                // P2 can leave only when it has no active van transition, is not entering a van,
                // is in the Playing state and presses LeaveSafehouse this frame.
                PlayerLeave(secondPlayer.PlayerNumber);
            }
        }
    }

    public void PlayerLeave(UserManager.PlayerNumber playerNumber)
    {
        // Broadcasts the leave, guarded by m_sentPlayerLeave.
        SafeHousePlayerLeave(playerNumber);

        // We make sure we switch back to split-screen in case we switched just before we left the safe house.
        EnforceSafeHouseSplitScreenLayout(true);
    }

    /// <summary>
    /// The joining device type is sent as a byte; the master answers with RPC_SafeHousePlayerJoin
    /// to all clients.
    /// </summary>
    private void SafeHouseRequestPlayerJoin(PlayerControls.DeviceType deviceType)
    {
        // Don't spam the master client as it might not be able to keep up and will send a backlog of messages later.
        if (m_sentPlayerJoin == true)
            return;

        // Set before the network check, so it stays set if the NetView is missing.
        m_sentPlayerJoin = true;

        // Tell the network that we've joined so others can see us
        if (m_netView != null)
        {
            DebugHelpers.LogFormat( DebugHelpers.LogGroup.SafeHouse, "SafeHouseRequestPlayerJoin m_netView.netViewID = {0}, m_netView.isMine = {1}, deviceType = {2}, NetManager.clientID = {3}", m_netView.netViewID, m_netView.isMine, deviceType, NetManager.ClientActorNr);
            byte[] encoded = new byte[1];
            // The login name is sent as ASCII bytes in the npID argument.
            encoded = System.Text.Encoding.ASCII.GetBytes(NetGaeLoginManager.Instance.GetLoginName);

            // Uses model 0 when the device's player has no profile, or when the profile has no
            // saved model.
            int chosenModel = 0;
            PlayerProfile playerProfile = m_profilePersistence.GetProfile(m_profilePersistence.GetPlayerNameForDevice(deviceType));
            if (playerProfile != null)
            {
                chosenModel = playerProfile.PlayerStats.GetIntProfileValue("ChosenModel", 0);
            }
            // Both the device type and the model are cast to byte, so values above 255 would wrap.
            m_netView.RPC("RPC_SafeHouseRequestPlayerJoin", NetTargets.MasterClient, (byte)deviceType, NetManager.ClientActorNr, (byte)chosenModel, encoded);
        }
        else
        {
            Debug.LogErrorFormat(this, "SafeHouseRequestPlayerJoin : NetView component missing from {0}", this.gameObject.name);
        }
    }

    /// <summary>
    /// On success, the master client (or the offline game) creates the player entry and broadcasts
    /// the join with the new player number and net view ID.
    /// </summary>
    [PunRPC]
    public void RPC_SafeHouseRequestPlayerJoin(byte deviceTypeByte, int ownerID, byte chosenModel, byte[] npID)
    {
        // Only the master client (or an offline game) deals with this RPC
        if (NetManager.offlineMode == false && NetManager.isMasterClient == false)
        {
            return;
        }

        if (m_userManager != null)
        {
            UserManager.PlayerNumber playerIndex;
            int netViewID;
            // A false result means no slot was available or creation was refused, so nothing is
            // broadcast.
            if (m_userManager.RequestCreatePlayer(ownerID, npID, out playerIndex, out netViewID, chosenModel))
            {
                if (m_netView != null)
                {
                    DebugHelpers.LogFormat( DebugHelpers.LogGroup.SafeHouse, "RPC_SafeHouseRequestPlayerJoin m_netView.netViewID = {0}, m_netView.isMine = {1}, playerIndex = {2}, deviceType = {3}, ownerID = {4}, netViewID = {5}", m_netView.netViewID, m_netView.isMine, playerIndex, deviceTypeByte, ownerID, netViewID);
                    // Sent to all targets, so the master also runs RPC_SafeHousePlayerJoin and
                    // creates the player locally.
                    m_netView.RPC("RPC_SafeHousePlayerJoin", NetTargets.All, (byte)playerIndex, deviceTypeByte, ownerID, npID, (short)netViewID, chosenModel);
                }
                else
                {
                    Debug.LogErrorFormat(this, "RPC_SafeHouseRequestPlayerJoin : NetView component missing from {0}", this.gameObject.name);
                }
            }
            else
            {
                // No player was created, so no join reply follows; allow another request.
                m_sentPlayerJoin = false;
            }
        }
    }

    [PunRPC]
    public void RPC_SafeHousePlayerJoin(byte playerNumberAsByte, byte deviceTypeByte, int ownerID, byte[] npID, short netViewID, byte chosenModel)
    {
        // A byte cannot be negative, so checking against the array length is enough to keep the
        // index valid.
        if (playerNumberAsByte >= m_addedPointsOfInterest.Length)
        {
            Debug.LogErrorFormat(this, "RPC_SafeHousePlayerJoin : player number {0} is out of range", playerNumberAsByte);
            return;
        }

        UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)playerNumberAsByte;
        DebugHelpers.LogMethod( DebugHelpers.LogGroup.SafeHouse, playerNumberAsByte, deviceTypeByte, ownerID, netViewID, chosenModel);

        // These references are fetched again so they are set even if this RPC arrives before
        // Execution phase setup.
        m_userManager = UserManager.Instance;
        m_gameLogic = GameLogic.Instance;
        m_netView = GetComponent<NetView>();

        // The player is created asynchronously, and the delegate runs once it exists, or with null
        // if creation failed.
        m_gameLogic.CreatePlayer(
                delegate(UserManager.Player player)
                {
                    if (player != null)
                    {
                        int pointOfInterestIndex = (int)player.PlayerNumber;
                        // Only player numbers inside the four slots are recorded for later
                        // removal.
                        if (pointOfInterestIndex >= 0 && pointOfInterestIndex < m_addedPointsOfInterest.Length)
                        {
                            GameCamera.AddPointOfInterest(player.PlayerGO, UserManager.PlayerNumber.P1, true);
                            m_addedPointsOfInterest[pointOfInterestIndex] = player.PlayerGO;
                        }
                        // Pushed directly and not stored in m_actionMaps, so PopActionMap never
                        // removes this Game map.
                        player.PlayerControls.PushActiveMap(PlayerControls.ActionMap.Game, 20);

                        DebugHelpers.LogFormat( DebugHelpers.LogGroup.SafeHouse, "RPC_SafeHousePlayerJoin2 m_netView.netViewID = {0}, m_netView.isMine = {1}, playerIndex = {2}, deviceType = {3}, ownerID = {4}, netViewID = {5}", m_netView.netViewID, m_netView.isMine, playerNumberAsByte, deviceTypeByte, ownerID, netViewID);

                        // We make sure we switch to split-screen in case we switched just before we joined the safe house.
                        EnforceSafeHouseSplitScreenLayout(true);

                        if (m_safeHouseVanSwapper != null)
                        {
                            // A player who joins before the van reaches the top stays hidden until
                            // Update shows everyone.
                            if (!m_safeHouseVanSwapper.ReachedTop)
                            {
                                SetPlayerActive(player, false);
                            }
                        }
                        else
                        {
                            Debug.LogError("SafeHouseGameLogic.RPC_SafeHousePlayerJoin - m_safeHouseVanSwapper is null");
                        }
                    }
                    // Cleared whether or not a player was created, which allows the next join
                    // request.
                    m_sentPlayerJoin = false;
                },
            playerNumber, PlayerControls.SafeDeviceTypeFromInt(deviceTypeByte), ownerID, npID , netViewID, chosenModel);
    }

    /// <summary>
    /// Looks up the player's network mapping and broadcasts the leave by net view ID.
    /// </summary>
    void SafeHousePlayerLeave(UserManager.PlayerNumber playerNumber)
    {
        // Don't spam the master client as it might not be able to keep up and will send a backlog of messages later.
        if (m_sentPlayerLeave == true)
            return;

        // Set before the mapping lookup, so it stays set when no mapping is found; only
        // RPC_SafeHousePlayerLeave clears it.
        m_sentPlayerLeave = true;

        // Tell the network that we've left so others can see us
        if (m_netView != null)
        {
            PlayerControls.DeviceType deviceType;
            int ownerID;
            int netViewID;
            int mappedPlayerIndex;
            UnityEngine.GameObject playerPrefab;
            bool mappingFlag;
            bool foundMap;
            byte[] npID;

            // First find the net ID mapping so we can let the master know we're leaving
            foundMap = m_userManager.GetNetIDMapping(playerNumber, out deviceType, out ownerID, out npID, out netViewID, out mappedPlayerIndex, out playerPrefab, out mappingFlag);
            if (foundMap == true)
            {
                DebugHelpers.LogFormat( DebugHelpers.LogGroup.SafeHouse, "SafeHouseRequestPlayerLeave ownerID = {0}, netViewId = {1}, deviceType = {2}, playerIndex = {3}", ownerID, netViewID, deviceType.ToString(), playerNumber);
                // The net view ID is sent as a short to every client, the sender included.
                m_netView.RPC("RPC_SafeHousePlayerLeave", NetTargets.All, (short)netViewID);
            }
        }
        else
        {
            Debug.LogErrorFormat(this, "SafeHousePlayerLeave : NetView component missing from {0}", this.gameObject.name);
        }
    }

    [PunRPC]
    public void RPC_SafeHousePlayerLeave(short netViewID)
    {
        DebugHelpers.LogMethod( DebugHelpers.LogGroup.SafeHouse, netViewID);
        if (m_userManager != null)
        {
            // The camera point of interest is removed only when the net view ID maps to a valid
            // player number with a stored entry.
            UserManager.PlayerNumber playerNumber = m_userManager.GetPlayerNumberByNetViewID(netViewID);
            if (playerNumber != UserManager.PlayerNumber.Invalid && m_addedPointsOfInterest[(int)playerNumber] != null)
            {
                GameCamera.RemovePointOfInterest(m_addedPointsOfInterest[(int)playerNumber], UserManager.PlayerNumber.P1, 0);
                m_addedPointsOfInterest[(int)playerNumber] = null;
            }
            // Destroys the networked player, whether or not a point of interest was removed.
            m_userManager.NetworkDestroyPlayer(netViewID);

            // We make sure we switch back to split-screen in case we switched just before we left the safe house.
            EnforceSafeHouseSplitScreenLayout(true);
        }

        // Cleared even if the user manager is missing, which allows the next leave.
        m_sentPlayerLeave = false;
    }

    /* When updating our chosen character we can rely on the fact that
     * we know who the requesting Player is and whether we're responding like the MasterClient */
    public void SafeHousePlayerUpdateCharacter(UserManager.PlayerNumber playerNumber, int chosenModel)
    {
        // Update our local version of the mapping at the point we've made the request
        m_userManager.UpdateNetIDMappingChosenModel(playerNumber, chosenModel);

        // Only an online non-master client forwards the change to the master. The master and
        // offline games only need the local update above.
        if (NetManager.NetOnlineMode && !NetManager.isMasterClient)
        {
            DebugHelpers.LogFormat( DebugHelpers.LogGroup.SafeHouse, "SafeHousePlayerUpdateCharacter m_netView.netViewID = {0}, playerNum = {1}, chosenModel={2}", m_netView.netViewID, playerNumber, chosenModel);
            // Both values are cast to byte for the RPC.
            m_netView.RPC("RPC_SafeHousePlayerChangedModel", NetTargets.MasterClient, (byte)playerNumber, (byte)chosenModel);
        }
    }

    [PunRPC]
    public void RPC_SafeHousePlayerChangedModel(byte playerNumberAsByte, byte chosenModel)
    {
        DebugHelpers.LogMethod( DebugHelpers.LogGroup.SafeHouse, playerNumberAsByte, chosenModel);

        // Rejects player numbers outside the four slots before casting.
        if (playerNumberAsByte >= m_addedPointsOfInterest.Length)
        {
            Debug.LogErrorFormat(this, "RPC_SafeHousePlayerChangedModel : player number {0} is out of range", playerNumberAsByte);
            return;
        }

        if (m_userManager != null)
        {
            UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)playerNumberAsByte;
            // Updates the master's copy of the chosen model for that player's mapping.
            m_userManager.UpdateNetIDMappingChosenModel(playerNumber, chosenModel);
            DebugHelpers.LogFormat( DebugHelpers.LogGroup.SafeHouse, "SafeHousePlayerUpdateCharacter UPDATE -- m_netView.netViewID = {0}, playerNum = {1}, chosenModel={2}", m_netView.netViewID, playerNumber, chosenModel);
        }
    }

    void EnforceSafeHouseSplitScreenLayout(bool bEnforce)
    {
        // Does nothing until the user manager has been cached.
        if (m_userManager)
        {
            if (bEnforce)
            {
                // Layout 1 while in the safe house, and -1 when releasing it in OnDestroy.
                m_userManager.ApplySplitScreenLayout(1);
            }
            else
            {
                m_userManager.ApplySplitScreenLayout(-1);
            }

            // The HUD is hidden unless a tutorial is running, and it is turned off in both
            // directions.
            if (m_tutorialController == null || !m_tutorialController.TutorialActive)
            {
                m_userManager.EnableHud(false);
            }
        }
    }

    public void PushActionMap(PlayerControls playerControls, PlayerControls.ActionMap actionMap, int priority)
    {
        // Pushes only if the given controls belong to a current player, and only if no map is
        // already held for them, so repeated pushes without a pop do nothing.
        using (IEnumerator<UserManager.Player> itr = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
        {
            while (itr.MoveNext())
            {
                UserManager.Player player = itr.Current;
                if(player != null)
                {
                    if (player.PlayerControls == playerControls)
                    {
                        if (m_actionMaps.ContainsKey(playerControls) == false)
                        {
                            m_actionMaps.Add(player.PlayerControls, player.PlayerControls.PushActiveMap(actionMap, priority));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pops every stored handle on its own controls, then clears the map so later pushes take
    /// effect.
    /// </summary>
    public void PopActionMap()
    {
        var actionMapEnumerator = m_actionMaps.GetEnumerator();
        while (actionMapEnumerator.MoveNext())
        {
            actionMapEnumerator.Current.Key.PopActiveMap(actionMapEnumerator.Current.Value);
        }
        m_actionMaps.Clear();
    }

    /// <summary>
    /// Starts a coroutine; several quick calls each run their own delayed refresh.
    /// </summary>
    public void RefreshNewIndicators()
    {
        // Check the new items after a little delay so it has time to update itself from a network request (if any).
        StartCoroutine(RefreshNewIndicatorsAfterDelay(0.1f));
    }

    protected IEnumerator RefreshNewIndicatorsAfterDelay(float delay)
    {
        // Waits 0.1 seconds before reading the flags.
        yield return new WaitForSeconds(delay);

        UpdateNewItemsAndMissions(false);

        // The first-visit flag on all three decorators follows the lead local player, and is left
        // unchanged if that player has no stats.
        UserManager.Player player = m_userManager.GetLocalLeadPlayer(true);
        if (player != null)
        {
            PlayerStats playerStats = player.PlayerStats;
            if (playerStats != null)
            {
                // Forced to false online, so first-visit behaviour only appears offline.
                bool firstTimeInSafehouse = playerStats.GetFirstTimeInSafeHouse() && !NetManager.NetOnlineMode;
                m_missionSelectDecorator.FirstTimeInSafeHouse = firstTimeInSafehouse;
                m_armouryDecorator.FirstTimeInSafeHouse = firstTimeInSafehouse;
                m_tutorialDecorator.FirstTimeInSafeHouse = firstTimeInSafehouse;
            }
        }

        // Find the first time it's been played though
        PlayerProfile playerProfile = m_profilePersistence.GetPrimaryUserProfile();
        // Both flags default to true when the key is missing, and to false when there is no
        // primary profile.
        bool firstTimeMissionSelect = (playerProfile != null) ? playerProfile.SafeHouseStats.GetBoolProfileValue("FirstTimeMissionSelected", true) : false;

        bool firstTimeTutorial = (playerProfile != null) ? playerProfile.SafeHouseStats.GetBoolProfileValue("FirstTimeTutorial", true) : false;

        ReturnToSafehouseVO returnToSafehouseVO = FindObjectOfType(typeof(ReturnToSafehouseVO)) as ReturnToSafehouseVO;

        // Don't do this if we're doing the tour, it will be dealt with by the post-tour flow
        if (!ShouldShowUnlockFlow())
        {
            if (m_missionSelectDecorator != null)
            {
                // The new marker on mission select is shown only on the master client, for new
                // missions or a first visit.
                m_missionSelectDecorator.ShowNewIndicator = (m_newMissions || firstTimeMissionSelect) && NetManager.isMasterClient;
            }

            if (m_armouryDecorator != null)
            {
                m_armouryDecorator.ShowNewIndicator = m_newItems;
            }

            if (m_tutorialDecorator != null)
            {
                m_tutorialDecorator.ShowNewIndicator = firstTimeTutorial;
            }

            if (returnToSafehouseVO != null)
            {
                returnToSafehouseVO.CheckPlayVO();
            }
        }
        else
        {
            // Clear out flags because we will be playing post-tour flows
            if (returnToSafehouseVO != null)
            {
                // Clears the voice flags instead of playing them, because the unlock flow will
                // handle the voice lines.
                returnToSafehouseVO.ClearVOFlags();
            }

            DoingTour = true; // May want to check this works with two players.
        }
    }

    /// <summary>
    /// Resets all four flags, then scans the lead local player's missions and items. With
    /// markNotified set to true, it also marks each unnotified entry as notified.
    /// </summary>
    private void UpdateNewItemsAndMissions(bool markNotified)
    {
        m_newMissions = false;
        m_newItems = false;
        m_unnotifiedMissions = false;
        m_unnotifiedItems = false;

        if (m_userManager != null)
        {
            UserManager.Player player = m_userManager.GetLocalLeadPlayer(true);
            if (player != null)
            {
                PlayerStats playerStats = player.PlayerStats;
                if (playerStats != null)
                {
                    // Check to see if we have any new unlocks using PlayerProfile and MissionDB use logic
                    foreach (MissionDB.MissionData mission in Bootstrap.Instance.missionDB.Missions(true))
                    {
                        // Skips initially unlocked missions and unavailable missions, and anything
                        // already seen in the safe house.
                        if (!mission.m_initalUnlockedLevel && playerStats.MissionAvailable(mission, false) && !playerStats.SeenInSafeHouse[mission.m_missionName])
                        {
                            m_newMissions = true;
                            if (!playerStats.NotifiedInSafeHouse[mission.m_missionName])
                            {
                                m_unnotifiedMissions = true;
                                if (markNotified)
                                {
                                    playerStats.NotifiedInSafeHouse[mission.m_missionName] = true;
                                }
                                else
                                {
                                    // When not marking, the loop stops at the first unnotified
                                    // mission, because both mission flags are already true and
                                    // further entries cannot change them.
                                    break;
                                }
                            }
                        }
                    }
                    // Walks every ItemKing.Item enum value, using the same rules as missions.
                    foreach (ItemKing.Item item in System.Enum.GetValues(typeof(ItemKing.Item)))
                    {
                        // Items in the default unlock tier (Tier0) never count as new.
                        if (ItemKing.GetUnlockTier(item) != PlayerScoreTracking.Tier.Tier0 && playerStats.IsItemUnlocked(item) && !playerStats.SeenInSafeHouse[item])
                        {
                            m_newItems = true;

                            if (!playerStats.NotifiedInSafeHouse[item])
                            {
                                m_unnotifiedItems = true;
                                if (markNotified)
                                {
                                    playerStats.NotifiedInSafeHouse[item] = true;
                                }
                                else
                                {
                                    // Stops early for the same reason as the mission loop.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the control, animator and mesh of the player on or off together.
    /// </summary>
    void SetPlayerActive(UserManager.Player player, bool active)
    {
        // Only do this in offline mode, as Van transition code takes out the player control components in online mode already
        if(NetConfig.NetOfflineMode)
        {
            // Assumes the player has a control and a moving entity while offline.
            player.PlayerControl.enabled = active;
            player.MovingEntity.AnimatorComponent.enabled = active;
            player.PlayerControl.SetCharacterMeshRendererEnabled(active);
        }
    }

    /// <summary>
    /// Starts at -1 so the first Update always counts as a change in player count.
    /// </summary>
    private int m_lastNumPlayers = -1;

    /// <summary>
    /// Refreshes the indicators, because the mission select marker depends on which client is the
    /// master.
    /// </summary>
    public void OnNewMasterClient(PhotonPlayer newMasterClient)
    {
        RefreshNewIndicators();
    }

    private void OnTimeoutBegin( float finishTime )
    {
        // The countdown is shown only online with more than one player; otherwise it stays hidden.
        if(NetManager.NetOnlineMode && m_userManager.GetNumPlayers( UserManager.PlayerKind.Any ) > 1 )
        {
            m_showTimer = true;
            m_multiplayerTimeoutTimer.gameObject.SetActive( true );
            m_timeOutTime = finishTime;
        }
    }
}
