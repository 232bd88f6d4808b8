/*
 * Runs the in-game pause menu. Each update it polls every local player's pause and back inputs,
 * opens the menu for whoever pressed pause, and later closes it through a coroutine. Opening takes
 * a pause token from PauseManager, gives the pausing player a UI action map and every other player
 * a Null map (handles kept in m_actionMaps), hides the HUD and starts a background sound. Closing
 * undoes these steps, after a half-second real-time delay when asked to. Menu choices go through
 * MenuAction, which opens restart, leave-level and quit confirmations and then restarts, fades to
 * another level with online room clean-up, or quits the application.
 */
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using Photon;
using UnityEngine;

public class UI_PauseMenuController : UI_MenuAction, ILevelState
{
    /// <summary>
    /// Static gate for all pause polling in DUOUpdate. OnPause sets it back to true every time the
    /// menu opens.
    /// </summary>
    public static bool PauseMenuEnabled = true;

    /// <summary>
    /// Backing field for PauseMenuActive. It is true from OnPause until ClosePauseMenu finishes,
    /// which can be half a second after m_show has gone false.
    /// </summary>
    private static bool m_pauseMenuActive;

    /// <summary>
    /// Maps each player's controls to the handle returned by PushActiveMap. ClosePauseMenu pops
    /// each handle and clears the dictionary. OnPause uses Add, which throws if a player already
    /// has an entry, so the previous close must have cleared it before the menu opens again.
    /// </summary>
    private readonly Dictionary<PlayerControls, long> m_actionMaps = new Dictionary<PlayerControls, long>();

    public UI_Menu m_pauseMenu;
    public UI_NPBarAnimation m_NPBarAnimation;
    public UI_PauseMenuMissionDetailsPanel m_missionDetailsPanel;

    /// <summary>
    /// OnPause activates this object only outside a gameplay scene.
    /// </summary>
    public GameObject m_inMissionEffect;

    /// <summary>
    /// OnPause activates these objects only in a gameplay scene and deactivates them elsewhere.
    /// </summary>
    public GameObject[] m_disableObjects;

    public UI_PauseMenuLoadoutPanel m_loadoutPanel;

    public UI_Menu m_restartConfirmation;
    public UI_Menu m_exitConfirmation;
    public UI_Menu m_quitGameConfirmation;

    public UI_ActionMenu m_menuSelectablesActionMenu;
    /// <summary>
    /// OpenConfirmMenu saves the current selection here and CloseConfirmMenu restores it, so
    /// closing a confirmation returns focus to the pause menu item that opened it.
    /// </summary>
    private GameObject m_previousSelectObject;
    public UI_TypeWriterText m_playerNumberText;
    public GameObject m_versionNumberDisplay;

    /// <summary>
    /// Filled by PauseManager.PauseGame in OnPause. ClosePauseMenu releases it only on the delayed
    /// path. Otherwise OnRestart passes it to RestartManager.Restart, or OnLevelSelect passes it to
    /// FadeOut.
    /// </summary>
    private PauseManager.PauseToken m_pauseToken;

    private UserManager m_userManager;

    private PlayerScoreTracking m_scoreTracking;
    private MissionDB m_missionDB;

    private UI_CustomEventSystem m_eventSystem;
    /// <summary>
    /// True while the menu is showing. OnResume clears it at once, before the close coroutine
    /// finishes.
    /// </summary>
    private bool m_show = false;

    // Member to avoid repeating some logic in the OnPause/OnResume code path
    private bool m_waitingForClose = false;

    private AudioManager m_audioManager;

    /// <summary>
    /// Filled by the AudioManager.Play call in OnPause. OnResume and OnDestroy stop the sound only
    /// while this handle reports Valid.
    /// </summary>
    private AudioClipInstance m_uiBackgroundSoundClipInstance = new AudioClipInstance();

    /// <summary>
    /// Both arrays are gathered once in Start and include inactive children, so parts of the menu
    /// that start hidden are still covered.
    /// </summary>
    private Animator[] m_animators;
    private FadeInOnParentHighlight[] m_faders;
    public Canvas m_canvas;

    /// <summary>
    /// While true, DUOUpdate does nothing at all, including the room open/close logic. Only
    /// SetOptionsMenuOpen changes it.
    /// </summary>
    private bool m_optionsMenuOpen = false;
    private GameObject m_optionsMenuGO;
    private UI_AudioPlayer m_audioPlayer;
    /// <summary>
    /// Set through the write-only PauseMenuCanOpen property. OnPause does nothing while it is
    /// false.
    /// </summary>
    private bool m_pauseMenuCanOpen = true;

    public UI_MenuOption m_exitGameButton;

    public DisableUIElement[] m_disableUIElements;

    public UI_ButtonIconSwitcher[] m_buttonImageSwitchers;

    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        // If the level starts unloading while the menu is showing, the menu is force-resumed so
        // the pause token and the pushed action maps are released.
        if (state == LevelData.LevelLoadState.Unloading && m_show)
        {
            Debug.LogError(
                "Managed to be unloading the level with the pause menu showing. Please tell Alex if you see this because he doesn't want to need this code.");
            OnResume(true);
        }
    }

    /// <summary>
    /// Caches the managers and hides the menu root (first child) and the version display.
    /// m_missionDB is set only when a Bootstrap instance exists.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        m_userManager = UserManager.Instance;
        m_scoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;

        var bootstrap = Bootstrap.Instance;
        if (bootstrap)
        {
            m_missionDB = bootstrap.missionDB;
        }

        m_eventSystem = transform.GetComponentInChildren<UI_CustomEventSystem>();
        m_animators = GetComponentsInChildren<Animator>(true);
        m_faders = GetComponentsInChildren<FadeInOnParentHighlight>(true);

        m_show = false;
        m_pauseMenuCanOpen = true;
        // Clears the owning player until OnPause assigns the one who paused.
        m_eventSystem.m_playerNum = UserManager.PlayerNumber.Invalid;
        transform.GetChild(0).gameObject.SetActive(false);
        m_versionNumberDisplay.SetActive(false);

        // Going through the property also applies its saving rule outside the safe house.
        PauseMenuActive = false;
    }


    public override bool DoUpdate
    {
        get { return true; }
    }

    /// <summary>
    /// Per-update driver. It is skipped entirely while the options menu is open.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (!m_optionsMenuOpen)
        {
            // Only the online master manages room visibility. Example with NumMaxOnlinePlayers =
            // 4: four players in an open, unlocked room close it; three players in a closed,
            // unlocked room reopen it. RoomLockedMode blocks both changes.
            bool inMaster = NetManager.NetOnlineMode && NetManager.isMasterClient;
            bool isRoomOpen = inMaster && NetManager.RoomOpen;
            if (inMaster)
            {
                bool shouldClose =
                    !NetRoomGameView.Instance.RoomLockedMode
                    && isRoomOpen
                    && m_userManager.GetNumPlayers(UserManager.PlayerKind.Any) >= m_userManager.NumMaxOnlinePlayers;

                bool shouldOpen =
                    !NetRoomGameView.Instance.RoomLockedMode
                    && !isRoomOpen
                    && m_userManager.GetNumPlayers(UserManager.PlayerKind.Any) < m_userManager.NumMaxOnlinePlayers;

                if (shouldClose)
                {
                    NetManager.RoomClosedAndInvisible();
                }
                else if (shouldOpen)
                {
                    NetManager.RoomOpenAndVisible();
                }
            }

            if (PauseMenuEnabled)
            {
                // Stops at the first local player whose pause press was detected, so at most one
                // player toggles the menu per update, even if several press pause in the same
                // frame.
                using(IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                {
                    while (players.MoveNext())
                    {
                        var player = players.Current;

                        if (player.IsLocal)
                        {
                            if (DoPauseMenuLogic(player))
                            {
                                break;
                            }
                        }
                    }
                }

                // If it's time to display the pause menu and we've just paused the game, 
                // manually step the pause menu so that it's positioned correctly.
                if (Time.timeScale == 0.0f)
                {
                    foreach (var animator in m_animators)
                    {
                        animator.Update(0.016666668f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true whenever this player pressed pause, even if nothing toggled. Pause is ignored
    /// in the Results phase. A pause press opens a hidden menu, and closes a shown one only when no
    /// confirmation is open.
    /// </summary>
    private bool DoPauseMenuLogic(UserManager.Player player)
    {
        bool isPauseButtonPressedDown = false;

        if (player != null)
        {
            PlayerControls playerControls = player.PlayerControls;
            if (playerControls != null
                && GameLogic.GameplayPhase != GameLogic.Phase.Results
                && playerControls.GetValue(PlayerControls.ActionMapEntry.Pause, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0.0f)
            {
                isPauseButtonPressedDown = true;

                // A pause press during the close delay does nothing, so the menu cannot bounce
                // straight back open.
                if (m_waitingForClose == false)
                {
                    if (m_show == false)
                    {
                        OnPause(player);
                    }
                    else
                    {
                        if (!m_restartConfirmation.gameObject.activeInHierarchy &&
                            !m_exitConfirmation.gameObject.activeInHierarchy &&
                            !m_quitGameConfirmation.gameObject.activeInHierarchy)
                        {
                            OnResume(true);
                        }
                    }
                }
            }

            // Handle back presses from the controller
            if (playerControls != null &&
                playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick && 
                m_show &&
                !m_restartConfirmation.gameObject.activeInHierarchy &&
                !m_exitConfirmation.gameObject.activeInHierarchy &&
                !m_quitGameConfirmation.gameObject.activeInHierarchy &&
                playerControls.GetValue(PlayerControls.ActionMapEntry.GUIBack, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0.0f)
            {
                // m_audioPlayer is assigned in OnPause, and m_show can only be true after OnPause
                // has run.
                m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);
                OnResume(true);
            }
        }

        return isPauseButtonPressedDown;
    }

    /// <summary>
    /// Opens the menu for the given player. The order is: configure the contents, enable the root,
    /// pause the game, then push action maps. ClosePauseMenu later undoes the token and the maps.
    /// </summary>
    public void OnPause(UserManager.Player player)
    {
        // Don't pause if we're mid way through closing the pause menu
        if (m_waitingForClose == false && m_pauseMenuCanOpen && m_show == false)
        {
            PlayerControls pressingPlayerControls = player.PlayerControls;

            // The exclusive overlay and the HUD pause flag are set here and cleared in
            // ClosePauseMenu.
            UI_Helpers.ExclusiveOverlayEnabled = true;
            HUDGlobal.m_disabledBecauseOfPause = true;
            m_userManager.EnableHud(false);
            PauseMenuEnabled = true;
            m_show = true;
            PauseMenuActive = true;
            m_eventSystem.m_playerNum = player.PlayerNumber;
            m_eventSystem.SetSelectedGameObject(m_pauseMenu.gameObject);
            m_pauseMenu.selectedIndex = 0;

            // Must run before the menu is shown, because it depends on the current scene and
            // network role.
            SetRestartOptionEnableState(player);

            if (m_playerNumberText != null)
            {
                m_playerNumberText.gameObject.SetActive(false);
                // The typewriter label appears only with more than one local player. For example,
                // with two players sharing a screen it names the one who paused.
                if (m_userManager.GetNumPlayers(UserManager.PlayerKind.Local) > 1)
                {
                    m_playerNumberText.gameObject.SetActive(true);
                    m_playerNumberText.StartTypeWriterText(player.PlayerNumber.ToString());
                }
            }

            // Update text which appears based upon player number
            UI_IPlayerNumberDependent[] numberDependentElements = gameObject.GetInterfacesInChildren<UI_IPlayerNumberDependent>(true);
            foreach (var numberDependent in numberDependentElements)
            {
                numberDependent.SetPlayerNumber(player.PlayerNumber);
            }

            // Helpers.IsInGameplayScene is checked again here and in each later step rather than
            // stored.
            foreach (var obj in m_disableObjects)
            {
                obj.SetActive(Helpers.IsInGameplayScene());
            }

            if (m_inMissionEffect != null)
            {
                m_inMissionEffect.SetActive(!Helpers.IsInGameplayScene());
            }
            
            if (Helpers.IsInGameplayScene())
            {
                // The mission is looked up by the loaded scene's name.
                string missionName = Helpers.GetLoadedSceneName();
                MissionDB.MissionData currentMissionData = m_missionDB.GetMissionData(missionName);
                
                m_missionDetailsPanel.gameObject.SetActive(true);
                m_missionDetailsPanel.DisplayMissionDetails(currentMissionData, m_scoreTracking, player);
            }
            else
            {
                m_missionDetailsPanel.gameObject.SetActive(false);
            }
            
            // Start and end values are both the current XP, so the bar is set to that value rather
            // than filling up.
            m_NPBarAnimation.StartBarAnimation(0.001f, 
                player.PlayerStats.GetCurrentXP(), 
                player.PlayerStats.GetCurrentXP() 
            );

            if (m_loadoutPanel != null)
            {
                m_loadoutPanel.DisplayLoadout(player, false);
            }

            // Enable menu UI
            transform.GetChild(0).gameObject.SetActive(true);

            // Now show the menu, pause the game and animate the UI
            m_pauseToken = PauseManager.PauseGame(false);

            // Covers every player, including remote ones that have PlayerControls. Players whose
            // controls are null are skipped and get no entry to pop later.
            using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
                while (players.MoveNext())
                {
                    var player1 = players.Current;
                    PlayerControls playerControls = player1.PlayerControls;
                    if (playerControls != null)
                    {
                        // Set our desired UI action map as current for the pausing player, block input for the others
                        if (playerControls == pressingPlayerControls)
                        {
                            m_actionMaps.Add(playerControls, playerControls.PushActiveMap(PlayerControls.ActionMap.UI, 30));
                        }
                        else
                        {
                            m_actionMaps.Add(playerControls, playerControls.PushActiveMap(PlayerControls.ActionMap.Null, 30));
                        }
                    }
                }
            }

            // Faders are reset on each open so highlight fades start again from the beginning.
            foreach (var fader in m_faders)
            {
                fader.Reset();
            }

            // The audio manager and UI audio player are fetched lazily on the first pause and then
            // reused.
            if (m_audioManager == null)
            {
                m_audioManager = (AudioManager)PersistentScripts.AudioManager;
            }

            if (m_audioPlayer == null)
            {
                m_audioPlayer = UI_AudioPlayer.Instance;
            }

            // The UI background sound plays into m_uiBackgroundSoundClipInstance so OnResume can
            // stop it later.
            m_audioManager.Play("UI_Screens", AudioManager.Category.SFX, false,
                PooledObject<AudioLocation>.GetInstance().Construct(true), true,
                m_uiBackgroundSoundClipInstance, null, 1.0f, 1.0f, null, 0);
        }
    }

    /// <summary>
    /// Hides the menu at once. The rest of the teardown happens in ClosePauseMenu, and only if
    /// PauseMenuActive is still true. Passing false means the caller takes over the pause token
    /// instead of unpausing.
    /// </summary>
    public void OnResume(bool unPauseAfterDelay)
    {
        m_show = false;
        m_eventSystem.m_playerNum = UserManager.PlayerNumber.Invalid;
        transform.GetChild(0).gameObject.SetActive(m_show);
        // With unPauseAfterDelay false the coroutine has no yield, so Unity runs it to the end
        // inside StartCoroutine, before OnResume returns.
        if (PauseMenuActive)
        {
            StartCoroutine(ClosePauseMenu(unPauseAfterDelay));
        }

        if (m_audioManager != null && m_uiBackgroundSoundClipInstance != null && m_uiBackgroundSoundClipInstance.Valid)
        {
            m_audioManager.Stop(m_uiBackgroundSoundClipInstance);
        }

        // Clears the cursor shown while the menu was up.
        PlayerControls.SetCursor(PlayerControls.CursorType.None);
    }

    /// <summary>
    /// The HUD is re-enabled right away, except in the safe house. The action maps stay pushed
    /// until after the optional delay.
    /// </summary>
    protected IEnumerator ClosePauseMenu(bool unPauseAfterDelay)
    {
        m_waitingForClose = true;

        UI_Helpers.ExclusiveOverlayEnabled = false;
        if (!Helpers.IsInSafeHouse())
        {
            m_userManager.EnableHud(true);
        }
        HUDGlobal.m_disabledBecauseOfPause = false;

        if (unPauseAfterDelay)
        {
            // The delay uses real time because game time is frozen while paused. Example: started
            // at 100.0 s, the loop exits on the first frame at or after 100.5 s.
            float endTime = Time.realtimeSinceStartup + 0.5f;

            while (Time.realtimeSinceStartup < endTime)
            {
                yield return null;
            }
        }

        foreach (var actionMap in m_actionMaps)
        {
            actionMap.Key.PopActiveMap(actionMap.Value);
        }
        m_actionMaps.Clear();

        // On the immediate path the token is left for the caller, who passes it on.
        if (unPauseAfterDelay)
        {
            PauseManager.UnPauseGame(ref m_pauseToken);
        }

        m_waitingForClose = false;
        PauseMenuActive = false;
    }

    /// <summary>
    /// Telemetry is sent first, while the gameplay scene is still loaded. The menu then closes
    /// without unpausing, and the still-held token goes to the restart.
    /// </summary>
    public void OnRestart(UI_CustomEventData eventData)
    {
        PostMissionEndTelemetry(GameAnalytics.MissionEnd.Reason.userRestart);

        OnResume(false);

        RestartManager restartManager = (RestartManager)GameLogic.RestartManager;
        restartManager.Restart(m_pauseToken);
    }

    /// <summary>
    /// Fades to the main menu or the online hub level. Online, the lead player or a forced quit
    /// also leaves the network room. If no fader exists, only the telemetry and the menu close
    /// happen.
    /// </summary>
    public void OnLevelSelect(UI_CustomEventData eventData, bool forceQuitToMainMenu = false)
    {
        PostMissionEndTelemetry(forceQuitToMainMenu ? GameAnalytics.MissionEnd.Reason.systemQuit : GameAnalytics.MissionEnd.Reason.userQuit);

        OnResume(false);

        FadeinOut fader = FadeinOut.GetFader();
        if (fader != null)
        {
            // When going to the home screen set the load the sandbox intro on the next level.
            LevelData levelData = (LevelData)PersistentScripts.LevelData;
            if (levelData != null)
            {
                // Clears the flag that loads the previous data file on the next level.
                levelData.LoadPreviousDataFile = false;
            }

            // Indicates whether the player who access the pause menu is the master client
            bool localIsMaster = NetManager.isMasterClient;
            // Defaults to true, so calls with null eventData (OnQuit and QuitToMainMenu) count as
            // the leader. For example, if player 2 confirms while player 1 is lead, localIsLeader
            // is false and the else branch runs.
            bool localIsLeader = true;
            UserManager.PlayerNumber playerNumber = UserManager.PlayerNumber.Invalid;
            if (eventData != null)
            {
                playerNumber = eventData.playerNumber;
                UserManager.Player leadPlayer = UserManager.Instance.GetLocalLeadPlayer();
                if (leadPlayer != null)
                {
                    localIsLeader = leadPlayer.PlayerNumber == playerNumber;
                }
            }

            if (NetManager.NetOnlineMode && 
                (localIsLeader || forceQuitToMainMenu))
            {
                // Example: a forced quit goes to NetConfig.DefaultMainMenu, and a normal leave
                // goes to NetConfig.DefaultOnlineHubLevel.
                string levelName = forceQuitToMainMenu ? NetConfig.DefaultMainMenu : NetConfig.DefaultOnlineHubLevel;

                // Clean-up for the different scenarios
                if (NetManager.isMasterClient)
                {
                    // Ensure auto sync scene is false when leaving a mission without quitting to the main menu
                    if (Helpers.IsInSafeHouse() == false &&
                        forceQuitToMainMenu == false)
                    {
                        NetManager.automaticallySyncScene = false;
                    }

                    localIsMaster = false;

                    // Leave room to allow new player to be mastermind when joining back
                    NetConnectAndJoinRoom.Instance.ForceLeaveRoom(); // Because of async behaviour of LeaveRoom
                }
                else if (!NetManager.isMasterClient)
                {
                    if (Helpers.IsInSafeHouse())
                    {
                        // A non-master leaving from the safe house also resets the plan details
                        // before leaving the room.
                        PlanDetails planDetails = (PlanDetails)PersistentScripts.PlanDetails;
                        if (planDetails != null)
                        {
                            planDetails.ResetPlan();
                        }
                    }

                    NetConnectAndJoinRoom.Instance.ForceLeaveRoom();
                }

                // Reset everyone's level loaded state when leaving as master
                if (localIsMaster)
                {
                    NetRoomManager.Instance.ResetAllPlayersLevelLoaded();
                }

                // set next load level completely after syncing on all players that the game has been left
                if (NetManager.isMasterClient && Helpers.IsInGameplayScene())
                {
                    NetRoomGameView.Instance.MasterSetNextLoadLevel(levelName, GameLogic.Instance.HardcoreMode);
                }

                // The callback receives the level name after the fade. If this client is master
                // and in the safe house, it unlocks the room and opens it.
                FadeinOut.GetFader().FadeOut(levelName,
                    (string level) =>
                    {
                        if (NetManager.isMasterClient && Helpers.IsInSafeHouse())
                        {
                            // Reset the creating room and open the room.
                            NetRoomGameView.Instance.RoomLockedMode = false;
                            NetManager.RoomOpenAndVisible();
                        }

                    }, m_pauseToken
                );
            }
            else
            {
                // The offline or non-leader path leaves no room. It picks the main menu when
                // forced or in the safe house, and the hub otherwise.
                string levelName = forceQuitToMainMenu || Helpers.IsInSafeHouse()
                    ? NetConfig.DefaultMainMenu
                    : NetConfig.DefaultOnlineHubLevel;

                fader.FadeOut(levelName, null, m_pauseToken);
            }
        }
    }

    /// <summary>
    /// Logs one MissionEnd event per player of any kind, local or remote, with the same reason for
    /// all.
    /// </summary>
    private static void PostMissionEndTelemetry(GameAnalytics.MissionEnd.Reason reason)
    {
        // Only post this telemetry for when leaving a mission
        if (Helpers.IsInGameplayScene())
        {
            using (IEnumerator<UserManager.Player> players = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
                while (players.MoveNext())
                {
                    var player = players.Current;
                    NetAnalytics.Instance.LogGameAnalytics(new GameAnalytics.MissionEnd(player, reason));
                }
            }
        }
    }

    /// <summary>
    /// Loads and instantiates the options prefab from Resources on every call. Nothing happens when
    /// eventData is null. m_optionsMenuOpen is not changed here; SetOptionsMenuOpen sets it.
    /// </summary>
    public void OnOptions(UI_CustomEventData eventData)
    {
        if (eventData != null)
        {
            m_optionsMenuGO = Instantiate(Resources.Load("Prefabs/UI/OptionsMenuPC")) as GameObject;

            // Update text which appears based upon player number
            UI_IPlayerNumberDependent[] numberDependentElements = m_optionsMenuGO.GetInterfacesInChildren<UI_IPlayerNumberDependent>(true);
            foreach (var numberDependent in numberDependentElements)
            {
                numberDependent.SetPlayerNumber(eventData.playerNumber);
            }
        }
    }

    /// <summary>
    /// Leaves the level with null event data, so the call counts as the leader and is not a forced
    /// main-menu quit.
    /// </summary>
    public void OnQuit()
    {
        OnLevelSelect(null);
    }

    /// <summary>
    /// Closes an active briefing screen first, then forces a quit to the main menu.
    /// </summary>
    internal void QuitToMainMenu()
    {
        var briefingScreenController = FindObjectOfType<UI_BriefingScreenController>();
        if (briefingScreenController != null && briefingScreenController.isActiveAndEnabled)
        {
            briefingScreenController.Close();
        }
        
        OnLevelSelect(null, true);
    }

    /// <summary>
    /// Restart is shown only outside the safe house, and only when offline or the master client.
    /// Example: an online non-master in a mission has the option disabled and hidden.
    /// </summary>
    private void SetRestartOptionEnableState(UserManager.Player player)
    {
        // The restart option should be disabled in the safe house so one can't restart levels
        // The restart option should also only be available to master in online sessions.
        foreach (var menuOption in m_pauseMenu.menuOptions)
        {
            if (string.Compare(menuOption.m_value, "restart", true) == 0)
            {
                bool restartMenuState = !Helpers.IsInSafeHouse() && (NetConfig.NetOnlineMode == false || (NetConfig.NetOnlineMode && NetManager.isMasterClient));
                menuOption.m_disabled = !restartMenuState;
                menuOption.gameObject.SetActive(restartMenuState);
            }
        }

        m_pauseMenu.selectedIndex = m_pauseMenu.selectedIndex;
    }

    /// <summary>
    /// eventData must be non-null, because the player is looked up from its number. Values are
    /// compared case-insensitively.
    /// </summary>
    public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        PlayerControls playerControls = UserManager.Instance.GetPlayer(eventData.playerNumber, false).PlayerControls;

        m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);
        if (string.Compare(value, "resume", true) == 0)
        {
            OnResume(true);
        }
        else if (string.Compare(value, "restart", true) == 0)
        {
            OpenConfirmMenu(m_restartConfirmation);
        }
        else if (string.Compare(value, "levelselect", true) == 0)
        {
            OpenConfirmMenu(m_exitConfirmation);
        }
        else if (string.Compare(value, "options", true) == 0)
        {
            OnOptions(eventData);
        }
        else if (string.Compare(value, "ExitGame", true) == 0)
        {
            OpenConfirmMenu(m_quitGameConfirmation);
        }
        else if (actioningMenu == m_restartConfirmation)
        {
            bool menuOptionTriggered = false;
            if (playerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
            {
                if (string.Compare(value, "Confirm", true) == 0)
                {
                    menuOptionTriggered = true;
                }
                else if (string.Compare(value, "Cancel", true) == 0)
                {
                    MenuCancel(value, actioningMenu, optionIdx, eventData);
                }
            }
            else if (playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
            {
                menuOptionTriggered = true;
            }

            if (menuOptionTriggered)
            {
                CloseConfirmMenu(m_restartConfirmation);
                // The dialog closes before the restart so the previous selection is restored
                // first.
                OnRestart(eventData);
            }
        }
        else if (actioningMenu == m_exitConfirmation)
        {
            bool menuOptionTriggered = false;
            if (playerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
            {
                if (string.Compare(value, "Confirm", true) == 0)
                {
                    menuOptionTriggered = true;
                }
                else if (string.Compare(value, "Cancel", true) == 0)
                {
                    MenuCancel(value, actioningMenu, optionIdx, eventData);
                }
            }
            else if (playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
            {
                menuOptionTriggered = true;
            }

            if (menuOptionTriggered)
            {
                CloseConfirmMenu(m_exitConfirmation);
                OnLevelSelect(eventData);
            }
        }
        else if (actioningMenu == m_quitGameConfirmation)
        {
            bool menuOptionTriggered = false;
            if (playerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
            {
                if (string.Compare(value, "Confirm", true) == 0)
                {
                    menuOptionTriggered = true;
                }
                else if (string.Compare(value, "Cancel", true) == 0)
                {
                    MenuCancel(value, actioningMenu, optionIdx, eventData);
                }
            }
            else if (playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
            {
                menuOptionTriggered = true;
            }

            if (menuOptionTriggered)
            {
                CloseConfirmMenu(m_quitGameConfirmation);
                // The confirmation closes before the application quits.
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// The selection is saved only when the menu is not already open, so a repeated call cannot
    /// overwrite it with the confirmation's own selection.
    /// </summary>
    private void OpenConfirmMenu(UI_Menu confirmMenu)
    {
        if (confirmMenu.gameObject.activeInHierarchy == false)
        {
            confirmMenu.gameObject.SetActive(true);

            m_previousSelectObject = m_eventSystem.GetSelectedGameObject();
            m_eventSystem.SetSelectedGameObject(confirmMenu.gameObject);
        }
    }

    private void CloseConfirmMenu(UI_Menu confirmMenu)
    {
        confirmMenu.gameObject.SetActive(false);

        m_eventSystem.SetSelectedGameObject(m_previousSelectObject);
    }

    /// <summary>
    /// Closes only the first active confirmation, checked in the order restart, exit, quit.
    /// </summary>
    public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        if (m_restartConfirmation.gameObject.activeInHierarchy)
        {
            CloseConfirmMenu(m_restartConfirmation);
        }
        else if (m_exitConfirmation.gameObject.activeInHierarchy)
        {
            CloseConfirmMenu(m_exitConfirmation);
        }
        else if (m_quitGameConfirmation.gameObject.activeInHierarchy)
        {
            CloseConfirmMenu(m_quitGameConfirmation);
        }
    }

    /// <summary>
    /// Selecting an option without activating it needs no response here.
    /// </summary>
    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
    {
    }

    /// <summary>
    /// A duplicate instance logs an error and returns before claiming m_instance or touching the
    /// exit button, so the first instance stays registered.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Ensure a single UI_PauseMenuController can only be made in the scene
        if (m_instance != null)
        {
            Debug.LogError("More than one UI_PauseMenuController instance has been created, it expects to be a singleton.", this);
            return;
        }

        m_instance = this;

        if (m_exitGameButton != null)
        {
            m_exitGameButton.m_disabled = false;
            m_exitGameButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the static instance only if it is this object, so destroying a duplicate leaves the
    /// registered instance in place.
    /// </summary>
    protected override void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }

        if (m_audioManager != null && m_uiBackgroundSoundClipInstance != null && m_uiBackgroundSoundClipInstance.Valid)
        {
            m_audioManager.Stop(m_uiBackgroundSoundClipInstance);
        }

        base.OnDestroy();
    }

    private static UI_PauseMenuController m_instance;

    public static UI_PauseMenuController Instance
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// Setting this to either value outside the safe house sets ProfilePersistence.AllowSaving to
    /// false. In the safe house saving is left unchanged.
    /// </summary>
    public static bool PauseMenuActive
    {
        get
        {
            return m_pauseMenuActive;
        }
        set
        {
            m_pauseMenuActive = value;
            if (Helpers.IsInSafeHouse() == false)
            {
                ProfilePersistence.AllowSaving = false;
            }
        }
    }

    /// <summary>
    /// Write-only. OnPause reads the backing field.
    /// </summary>
    public bool PauseMenuCanOpen
    {
        set
        {
            m_pauseMenuCanOpen = value;
        }
    }

    /// <summary>
    /// Ensures the pause menu is closed so the summary screen doesn't hide behind the pause menu. The pause menu
    /// will only be closed if it is opened, there isn't a close coroutine and requirements are met.
    /// </summary>
    internal void EnsurePauseMenuClosedDuringMissionSummary()
    {
        // The options menu is destroyed and its flag cleared before resuming, so DUOUpdate runs
        // again and the canvas is re-enabled. The resume then unpauses after the usual delay.
        if (m_waitingForClose == false && m_show)
        {
            if (m_optionsMenuOpen)
            {
                if (m_optionsMenuGO != null)
                {
                    Destroy(m_optionsMenuGO);
                }

                SetOptionsMenuOpen(false);
            }

            OnResume(true);
        }
    }

    /// <summary>
    /// The pause event system is disabled while options are open. Closing re-enables the canvas,
    /// but opening leaves disabling it to SetCanvasEnabled callers.
    /// </summary>
    public void SetOptionsMenuOpen(bool enabled)
    {
        m_eventSystem.enabled = !enabled;
        m_optionsMenuOpen = enabled;

        if (enabled == false)
        {
            SetCanvasEnabled(!enabled);
        }
    }

    public void SetCanvasEnabled(bool enabled)
    {
        m_canvas.enabled = enabled;
    }
}
