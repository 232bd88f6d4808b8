/*
 * Drives a level select screen that moves through five modes: location list, mission list, play
 * menu, leaderboard type choice, and leaderboard view. MenuAction moves one mode forward and
 * MenuCancel moves one back, each through a Set…Mode method that swaps which menu is active and
 * focused. SelectedOption keeps the location and mission strings in step with menu focus and
 * raises m_refreshNeeded, which the per-frame DUOUpdate uses to run RefreshScreen once. Init needs
 * both the player number and the mission database, so whichever of SetPlayerNumber or Awake runs
 * second calls it. ConfirmMissionSelect writes the choice to PlanDetails and the player profile,
 * then opens the van, starts a tour or fades out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UI_LevelSelectScreenController : UI_MenuAction, UI_IPlayerNumberDependent, ILeaderboardDisconnectionHandler {

    /// <summary>
    /// Seconds between leaderboard availability checks. These checks repeat only while in mission
    /// select and while the last result was one of the two disconnected results.
    /// </summary>
    private const float CheckCanViewLeaderboardsRate = 5.0f;

    public Text m_titleText;
    public UI_TypeWriterText m_titleTypeWriterText;

    public UI_LocationDetailsPanel m_locationDetailsPanel;
    public UI_MissionDetailsPanel m_missionDetailsPanel;

    public UI_Menu m_locationMenu;
    public UI_Menu[] m_missionMenus;
    public UI_Menu m_PlayMenu;
    public UI_Menu m_LeaderboardSelectionMenu;

    public Text[] m_LocationTexts;
    public Text[] m_MissionTexts;
    public Text m_StartMissionText;

    public Image[] m_missionIconImages;
    public Image[] m_missionNewImages;
    public Image[] m_missionLockIconImages;
    public Image[] m_locationIcons;
    public Image[] m_locationNewMissionIcons;
    public Image[] m_locationLockedIcons;
    public Image[] m_locationCompletedIcons;

    public Text m_circlePromptText;

    public UI_Leaderboard m_leaderboard;

    public GameObject m_hardcoreModeTogglePrompt;
    public Image m_hardcoreModeTogglePromptIcon;
    public UI_NPBarAnimation m_NPBarAnimation;
    public ScrollRect m_scrollRect;

    public Text m_confirmPromptText;
    public Image m_confirmPromptImage;

    public GameObject m_locationTargetHighlight;
    public Image m_locationTargetHighlightImage;

    private GameObject m_previousSelectedObject;

    private CoroutineHoster m_coroutineHoster;
    private bool m_justCameFromLeaderboard = false;

    /// <summary>
    /// Indexed by (int)MissionData.m_missionType, so it holds one entry per MissionType value. For
    /// example, a MissionType with four values gives four slots.
    /// </summary>
    public MissionTypeSprites[] m_missionTypeSprites = new MissionTypeSprites[System.Enum.GetValues(typeof(MissionDB.MissionType)).Length];

    private enum LevelSelectScreenMode {
        LocationSelect,
        MissionSelect,
        PlayMenu,
        LeaderboardSelect,
        Leaderboard
    };

    [System.Serializable]
    public struct MissionTypeSprites {
        public Sprite m_sprite;
        public Sprite m_lockedSprite;
    }

    /// <summary>
    /// Units of normalized scroll position per unscaled second. Opening and closing the leaderboard
    /// flip its sign. At magnitude 1 the scroll rect crosses its full width (0 to 1) in one second.
    /// </summary>
    public float m_scrollVelocity = -1.0f;

    public Animator m_zoomAnimator;
    public string[] m_missionZoomAnimations;

    /// <summary>
    /// While set, LocationTargetLogic lets the highlight snap to a new target once its image has
    /// faded out, instead of gliding there.
    /// </summary>
    private bool m_targetRaidalNewJumpPosition = false;
    /// <summary>
    /// Cleared elsewhere when zooming in. DUOUpdate sets it again once the zoom animator has played
    /// back to its start in location select mode.
    /// </summary>
    private bool m_canSelectLocation = true;

    /// <summary>
    /// Holds the enum default LocationSelect until the first mode change. Because of this, the
    /// first SetLocationSelectMode call plays no close sound.
    /// </summary>
    private LevelSelectScreenMode m_currentScreenMode;
    private MissionDB m_missionDB;
    private UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;

    private UI_CustomEventSystem m_customEventSystem;
    private UI_AudioPlayer m_audioPlayer;

    private PlanDetails m_planDetails;
    private UserManager m_userManager;
    private SafeHouseVanSwapper m_safeHouseVanSwapper;

    private bool m_playerNumberSet;
    private bool m_foundPlayerStats;
    private UserManager.Player m_player;

    /// <summary>
    /// Consumed once per frame by DUOUpdate, so several changes in one frame give only one
    /// RefreshScreen.
    /// </summary>
    bool m_refreshNeeded;

    /// <summary>
    /// Holds a location index in location select and a mission index within the location in mission
    /// select. LocationTargetLogic compares it with the current menu's selectedIndex to decide when
    /// to restart the highlight glide.
    /// </summary>
    int m_previousSelectedLocation = 0;

    /// <summary>
    /// Real time, in seconds, when the highlight glide last restarted.
    /// </summary>
    float m_indexChangeTimeStep = 0.0f;

    Vector3 m_startLerpPos;

    /// <summary>
    /// One flag per mission option within a single location, indexed by option index. MenuAction
    /// reads it to allow moving to the play menu only for available missions.
    /// </summary>
    bool[] m_ActiveMissions = new bool[3];

    /// <summary>
    /// Set while viewing FirstBank missions. Location select then hides the new-mission star of the
    /// mission at the current flat index.
    /// </summary>
    bool m_needToClearFirstBankMissionNewUnlockStar = false;

    private int m_firstBankMissionIndex = 12;
    private Color m_hardcoreModeEnabledColor = Color.white;
    private Color m_hardcoreModeDisabledColor = new Color(0.7f, 0.7f, 0.7f, 0.7f);

    private PlayerProfile m_playerProfile;

    public Animator m_leaderboardAnimator;

    /// <summary>
    /// Shared by all instances. CanViewLeaderBoardsCallback stores a result only while at least one
    /// instance is enabled, so a callback arriving after every instance is disabled is dropped.
    /// </summary>
    private static int m_instanceCount = 0;

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber) {
        // A second call logs an error but still overwrites the number and reloads the profile.
        if (m_playerNumberSet) {
            Debug.LogError("UI_LevelSelectScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
        }
        m_playerNumber = playerNumber;
        m_playerNumberSet = true;
        ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
        m_playerProfile = profilePersistence.GetProfile(m_playerNumber);

        // The profile must be loaded first, because the restore reads the last selected location
        // from it.
        RestoreSelectedIndex();
        
        // If Awake has already found the mission database, Init runs now. Otherwise Awake runs it
        // when it sees m_playerNumberSet.
        if (m_missionDB != null) {
            Init();
        }
    }

    void ILeaderboardDisconnectionHandler.OnLeaderboardDisconnected() {

        // Store the disconnected result before closing. CloseLeaderboard only re-sends the stored
        // result when it equals CanView, and then a new availability query starts.
        m_lastCanViewLeaderboardsCheckResult = UI_Helpers.CanViewLeaderboardsResult.Disconnected;
        CloseLeaderboard();
        UI_Helpers.CanViewLeaderboards(m_player, CanViewLeaderBoardsCallback);
    }

    public override bool DoUpdate { get { return (true); } }

    PlayerStats PlayerStats {
        get {
            // The lookup repeats on every access until both the player and their stats are
            // non-null, after which the cached m_player is reused.
            if (!m_foundPlayerStats) {
                if (m_userManager == null) {
                    m_userManager = UserManager.Instance;
                }
                if (m_userManager != null) {
                    if (!m_playerNumberSet) {
                        Debug.LogError("UI_LevelSelectScreenController.PopulateGridMenu - using m_playerIndex before it has been set. Not currently supported.");
                    }
                    m_player = m_userManager.GetPlayer( m_playerNumber, true );
                    if (m_player != null && m_player.PlayerStats != null) {
                        m_foundPlayerStats = true;
                    }
                }
            }
            return (m_player.PlayerStats);
        }
    }

    string m_locationString;
    string m_missionString;
    /// <summary>
    /// The mission database key is the location value followed by the mission value. An empty
    /// result means neither has been chosen.
    /// </summary>
    string m_currentLevelName {
        get {
            return( m_locationString + m_missionString );
        }
    }

    protected override void OnEnable() {
        base.OnEnable();

        // Counted for CanViewLeaderBoardsCallback, which ignores results while the count is zero.
        m_instanceCount++;
    }

    protected override void OnDisable() {
        m_instanceCount--;
        base.OnDisable();
    }

    protected override void Awake() {
        base.Awake();

        m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
        m_audioPlayer = UI_AudioPlayer.Instance;

        m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
        m_userManager = UserManager.Instance;
        m_safeHouseVanSwapper = SafeHouseVanSwapper.Instance;

        if (m_planDetails == null) {
            Debug.LogError("UI_LevelSelectScreenController couldn't find PlanDetails to record level selection in.");
        }
        else {
            // Start from the plan's current location and mission, so that ReselectPreviousLocation
            // in Init can focus the same location.
            m_locationString = m_planDetails.m_locationString;
            m_missionString = m_planDetails.m_missionString;
        }

        Bootstrap bootstrap = Bootstrap.Instance;
        if (bootstrap != null) {
            m_missionDB = bootstrap.missionDB;
        }

        if (m_missionDB == null) {
            Debug.LogError("UI_LevelSelectScreenController couldn't find MissionDB, won't be able to populate screen.", this);
        }

        // Covers the case where SetPlayerNumber ran before Awake. If it has not run yet,
        // SetPlayerNumber calls Init later.
        if (m_playerNumberSet) {
            Init();
        }
        

        // OnDestroy clears this again.
        UI_Helpers.ExclusiveOverlayEnabled = true;
        m_locationTargetHighlight.SetActive(false);

        // The highlight stays hidden for five frames, during which RestoreSelectedIndex and the
        // menus can place it.
        StartCoroutine(DelayShowingTargetRadial());
        // The "Multiplier" parameter is set to -1 here, and OpenLeaderBoardMode sets it to 1.
        // Restarting the current state at time 0 with a negative multiplier holds the leaderboard
        // panel at its start.
        m_leaderboardAnimator.SetFloat("Multiplier", -1.0f);
        m_leaderboardAnimator.Play(m_leaderboardAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, 0f);
        m_zoomAnimator.enabled = false;
    }

    System.Collections.IEnumerator DelayShowingTargetRadial() {

        // Waits five end-of-frame yields, not a fixed time.
        for (int i = 0; i < 5; ++i) {
            yield return ( new WaitForEndOfFrame() );
        }

        m_locationTargetHighlight.SetActive(true);
    }

    void RestoreSelectedIndex() {

        string locationAndMissionLastPlayed;

        if (m_playerProfile != null) {
            // ConfirmMissionSelect saves the location string under this key, so the match is
            // against option values.
            locationAndMissionLastPlayed = m_playerProfile.SafeHouseStats.GetStringProfileValue("LastMissionLocationSelected", string.Empty);
        }
        else {
            locationAndMissionLastPlayed = string.Empty;
        }

        if (!string.IsNullOrEmpty(locationAndMissionLastPlayed)) {

            // check top level (location) menu first
            for (int locationIndex = 0; locationIndex < m_locationMenu.menuOptions.Length; ++locationIndex) {
                UI_MenuOption locationOption = m_locationMenu.menuOptions[locationIndex];
                // If no option matches, selectedIndex keeps its current value, and the highlight
                // is still moved to that option below.
                if (locationOption.m_value == locationAndMissionLastPlayed) {
                    m_locationMenu.selectedIndex = locationIndex;
                    m_previousSelectedLocation = locationIndex;
                    break;
                }
            }
            m_locationTargetHighlight.transform.position = m_locationMenu.menuOptions[m_locationMenu.selectedIndex].gameObject.transform.position;
            // Starting the glide from the highlight's own position means the next
            // LocationTargetLogic call does not move it.
            m_startLerpPos = m_locationTargetHighlight.transform.position;

            //check the second level (mission) menu
            for (int missionIndex = 0; missionIndex < m_missionMenus[m_locationMenu.selectedIndex].menuOptions.Length; ++missionIndex) {
                UI_MenuOption missionOption = m_missionMenus[m_locationMenu.selectedIndex].menuOptions[missionIndex];
                if (missionOption.m_value == locationAndMissionLastPlayed) {
                    m_missionMenus[m_locationMenu.selectedIndex].selectedIndex = missionIndex;
                    break;
                }
            }
        }
    }

    void Init() {
        // Switching to location mode first makes the location menu active and focused before its
        // index is set.
        SetLocationSelectMode();
        ReselectPreviousLocation();

        SetIconImages();
        SetHardcoreModeIcon();

        m_refreshNeeded = true;

        // Passing the same current XP as start and end shows the bar at its current level, with no
        // visible fill change.
        m_NPBarAnimation.StartBarAnimation(0.001f, PlayerStats.GetCurrentXP(), PlayerStats.GetCurrentXP());
        // The result arrives through CanViewLeaderBoardsCallback and is stored for later mode
        // changes and DUOUpdate checks.
        UI_Helpers.CanViewLeaderboards(m_player, CanViewLeaderBoardsCallback);
    }

    protected override void Start() {
        base.Start();

        m_coroutineHoster = CoroutineHoster.Create("LevelSelectHoster");

        // Counts only missions found in the database, so m_MissionTexts fills in flat
        // location-then-mission order with no gaps for missing entries.
        int missionTexIndex = 0;
        for (int locationIndex = 0; locationIndex < m_locationMenu.menuOptions.Length; ++locationIndex) {
            for (int i = 0; i < m_missionMenus[locationIndex].menuOptions.Length; ++i) {
                UI_MenuOption menuOption = m_missionMenus[locationIndex].menuOptions[i];
                string mission = m_locationMenu.menuOptions[locationIndex].m_value + menuOption.m_value;
                MissionDB.MissionData missionData = m_missionDB.GetMissionData(mission);
                // Indexed by option position within a location, so after the outer loop the array
                // holds the values for the last location. RefreshScreen refills it for the
                // selected location.
                m_ActiveMissions[i] = PlayerStats.MissionAvailable(missionData, false);
                if (missionData != null) {
                    m_MissionTexts[missionTexIndex].text = LocalisationSystem.ConvertToTitleCase(LocalisationSystem.GetText(missionData.m_missionTitle));
                    missionTexIndex++;
                }                

                UI_TickerText tt = menuOption.GetComponentInChildren<UI_TickerText>();
                if(tt != null)
                {
                    tt.UpdateTickerText();
                }
            }
        }

        // Every mission menu starts hidden. SetMissionSelectMode shows only the chosen location's
        // menu.
        for (int i = 0; i < m_missionMenus.Length; ++i) {
            m_missionMenus[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Remembers which location's mission menu was last shown, so that mode changes can hide it or
    /// show it again.
    /// </summary>
    int m_lastSelectLocationIndex = 0;
    void SetLocationSelectMode() {

        // Hides the mission menu of the last opened location, which is the one left active by
        // mission select or returned to from the play menu.
        m_missionMenus[m_lastSelectLocationIndex].gameObject.SetActive(false);
        m_missionMenus[m_lastSelectLocationIndex].MouseStateChange(false);
        m_locationMenu.gameObject.SetActive(true);

        for (int i = 0; i < m_LocationTexts.Length; ++i) {
            m_LocationTexts[i].text = LocalisationSystem.ConvertToTitleCase(m_LocationTexts[i].text);
        }

        // The close sound plays only when arriving from another mode. The first call from Init is
        // silent because the mode still holds its default.
        if (m_currentScreenMode != LevelSelectScreenMode.LocationSelect) {
            m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.MissionSelectClose, null, AudioManager.Category.UI);
        }

        m_currentScreenMode = LevelSelectScreenMode.LocationSelect;
        m_locationDetailsPanel.gameObject.SetActive(true);
        m_missionDetailsPanel.gameObject.SetActive(false);

        m_customEventSystem.SetSelectedGameObject(m_locationMenu.gameObject);

        LocalisationSystem.SetUIText(m_titleText, LocalisationID.SCREENTITLE_LOCATION_SELECT);
        m_titleTypeWriterText.StartTypeWriterText(LocalisationSystem.GetText(LocalisationID.SCREENTITLE_LOCATION_SELECT));
        m_refreshNeeded = true;

        // Restores full alpha on the confirm prompt, leaving its color unchanged.
        if (m_confirmPromptText != null) {
            m_confirmPromptText.color = new Color(m_confirmPromptText.color.r, m_confirmPromptText.color.g, m_confirmPromptText.color.b, 1.0f);
        }
        if (m_confirmPromptImage != null) {
            m_confirmPromptImage.color = new Color(m_confirmPromptImage.color.r, m_confirmPromptImage.color.g, m_confirmPromptImage.color.b, 1.0f);
        }

        LocalisationSystem.SetUIText(m_circlePromptText, LocalisationID.PROMPT_EXIT);
    }

    void SetMissionSelectMode(int locationIdx) {
        m_currentScreenMode = LevelSelectScreenMode.MissionSelect;
        m_locationDetailsPanel.gameObject.SetActive(false);
        m_missionDetailsPanel.gameObject.SetActive(true);
        m_PlayMenu.gameObject.SetActive(false);

        m_lastSelectLocationIndex = locationIdx;

        // Re-sends the stored result through the callback only when it is CanView.
        if (m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.CanView) {
            CanViewLeaderBoardsCallback(m_lastCanViewLeaderboardsCheckResult);
        }

        m_locationMenu.gameObject.SetActive(false);
        m_missionMenus[locationIdx].gameObject.SetActive(true);

        m_customEventSystem.SetSelectedGameObject(m_missionMenus[locationIdx].gameObject);

        m_refreshNeeded = true;

        m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.MissionSelectOpen, null, AudioManager.Category.UI);

        LocalisationSystem.SetUIText(m_titleText, LocalisationID.SCREENTITLE_MISSION_SELECT);
        m_titleTypeWriterText.StartTypeWriterText(LocalisationSystem.GetText(LocalisationID.SCREENTITLE_MISSION_SELECT));

        // Every mission menu returns to its first option, so entering a location always starts at
        // its first mission.
        foreach (UI_Menu m in m_missionMenus) {
            m.selectedIndex = 0;
        }

        m_locationMenu.MouseStateChange(false);

        LocalisationSystem.SetUIText(m_circlePromptText, LocalisationID.PROMPT_BACK);
    }

    /// <summary>
    /// Reached from mission select, and back from leaderboard selection on cancel. It hides the
    /// current location's mission menu and focuses the play menu.
    /// </summary>
    void SetPlayMissionSelectMode() {
        m_currentScreenMode = LevelSelectScreenMode.PlayMenu;

        if ( m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.CanView ) {
            CanViewLeaderBoardsCallback( m_lastCanViewLeaderboardsCheckResult );
        }

        m_locationMenu.gameObject.SetActive(false);
        m_LeaderboardSelectionMenu.gameObject.SetActive(false);
        m_PlayMenu.gameObject.SetActive(true);
        m_missionMenus[m_lastSelectLocationIndex].gameObject.SetActive(false);
        

        m_customEventSystem.SetSelectedGameObject(m_PlayMenu.gameObject);

        m_refreshNeeded = true;

        m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.MissionSelectOpen, null, AudioManager.Category.UI);

        // Converts whatever text the label currently holds to title case on every entry.
        m_StartMissionText.text = LocalisationSystem.ConvertToTitleCase(m_StartMissionText.text);

        m_PlayMenu.selectedIndex = 0;

        m_missionMenus[m_lastSelectLocationIndex].MouseStateChange(false);
    }
    void SetLeaderBoardMode() {
        m_currentScreenMode = LevelSelectScreenMode.LeaderboardSelect;

        m_LeaderboardSelectionMenu.gameObject.SetActive(true);
        m_PlayMenu.gameObject.SetActive(false);

        // Saves the current focus so that a later restore can return to it.
        m_previousSelectedObject = m_customEventSystem.GetSelectedGameObject();
        m_customEventSystem.SetSelectedGameObject(m_LeaderboardSelectionMenu.gameObject);
        m_LeaderboardSelectionMenu.selectedIndex = 0;
    }

    /// <summary>
    /// Opens the leaderboard view filtered by type. It also flips the scroll direction and marks
    /// m_justCameFromLeaderboard, so the next mission select refresh skips rebuilding the details
    /// and leaderboard.
    /// </summary>
    void OpenLeaderBoardMode(NetGaeLeaderboardManager.LBMode type) {
        m_leaderboard.SetLeaderBoardFilter(type);
        m_scrollVelocity = -m_scrollVelocity;
        m_currentScreenMode = LevelSelectScreenMode.Leaderboard;
        m_justCameFromLeaderboard = true;
        // This overwrites the focus saved by SetLeaderBoardMode. CloseLeaderboard restores this
        // one, which is the leaderboard selection menu.
        m_previousSelectedObject = m_customEventSystem.GetSelectedGameObject();
        m_customEventSystem.SetSelectedGameObject(m_leaderboard.gameObject);
        
        // Enabled only while the leaderboard is open. CloseLeaderboard turns it off.
        m_leaderboard.RunDisconnectionTest = true;
        if ( !m_leaderboard.Initialized ) {
            m_leaderboard.InitLeaderboard(m_currentLevelName, m_planDetails.m_hardcoreMode, this);
        }

        // Continues from the current playback point so an interrupted close reverses smoothly. For
        // example, a close stopped at 0.4 plays forward from 0.4.
        float normalizedTime = m_leaderboardAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;

        //If we reverse the animation from the start it will throw an error, just start it from 0
        if(m_leaderboardAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.0f)
        {
            normalizedTime = 0.0f;
        }
        m_leaderboardAnimator.CrossFade(m_leaderboardAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0f, 0, normalizedTime );
        m_leaderboardAnimator.SetFloat("Multiplier", 1.0f);
        m_LeaderboardSelectionMenu.MouseStateChange(false);
    }

    protected override void OnDestroy() {
        // Undoes the flag set in Awake.
        UI_Helpers.ExclusiveOverlayEnabled = false;

        LevelData levelData = (LevelData)PersistentScripts.LevelData;
        levelData.MusicSetMenuParameter(false);

        base.OnDestroy();
    }

    void SetIconImages() {
        // A flat index across all locations' missions, matching the layout of the mission image
        // arrays and GetCurrentMissionIndex.
        int idx = 0;
        for (int locationIndex = 0; locationIndex < m_locationMenu.menuOptions.Length; ++locationIndex) {

            string locationStr = m_locationMenu.menuOptions[locationIndex].m_value;
            bool locationContainsNewMissions = false;
            // A location counts as locked until any one of its missions is available. It counts as
            // complete until any mission's completed value differs from its total.
            bool locationIsLocked = true;
            bool locationAllMissionsComplete = true;

            for (int i = 0; i < m_missionMenus[locationIndex].menuOptions.Length; ++i) {
                UI_MenuOption menuOption = m_missionMenus[locationIndex].menuOptions[i];
                string mission = locationStr + menuOption.m_value;
                MissionDB.MissionData missionData = m_missionDB.GetMissionData(mission);
                bool missionAvailable = PlayerStats.MissionAvailable(missionData, false);
                m_missionIconImages[idx].sprite = missionAvailable ? m_missionTypeSprites[(int)missionData.m_missionType].m_sprite : m_missionTypeSprites[(int)missionData.m_missionType].m_lockedSprite;
                m_missionLockIconImages[idx].enabled = !missionAvailable;
                m_missionNewImages[idx].enabled = false;

                if (missionAvailable) {
                    locationIsLocked = false;
                    // Missions unlocked from the start never get the new marker. Other available
                    // missions get it until SeenInSafeHouse marks them as seen.
                    if (!missionData.m_initalUnlockedLevel) {
                        if (!PlayerStats.SeenInSafeHouse[mission]) {
                            locationContainsNewMissions = true;
                            m_missionNewImages[idx].enabled = true;                            
                        }
                    }
                }

                // Once one mission is incomplete, the completion data is not calculated for the
                // rest of the location.
                if ( locationAllMissionsComplete ) {
                    MissionCompletion.MissionCompletionData completionData = MissionCompletion.CalculateMissionCompletionData(m_userManager, m_missionDB, m_player, mission);
                    if (completionData.completedValue != completionData.totalValue) {
                        locationAllMissionsComplete = false;
                    }
                }

                idx++;
            }

            // Locked locations are disabled in the menu and their icon is shown at half alpha.
            m_locationMenu.menuOptions[locationIndex].m_disabled = locationIsLocked;
            m_locationMenu.RefreshSelectionIndicators();
            m_locationNewMissionIcons[locationIndex].enabled = locationContainsNewMissions;
            m_locationLockedIcons[locationIndex].enabled = locationIsLocked;
            if (locationIsLocked) {
                m_locationIcons[locationIndex].color = new Color(m_locationIcons[locationIndex].color.r, m_locationIcons[locationIndex].color.g, m_locationIcons[locationIndex].color.b, 0.5f);
            } else {
                m_locationIcons[locationIndex].color = new Color(m_locationIcons[locationIndex].color.r, m_locationIcons[locationIndex].color.g, m_locationIcons[locationIndex].color.b, 1.0f);
            }
            m_locationCompletedIcons[locationIndex].enabled = locationAllMissionsComplete;

        }
    }

    bool HardcoreModeSupported() {
        return ( false );
    }

    void SetHardcoreModeIcon() {
        if (HardcoreModeSupported()) {
            m_hardcoreModeTogglePromptIcon.color = m_planDetails.m_hardcoreMode ? m_hardcoreModeEnabledColor : m_hardcoreModeDisabledColor;
        } else {
            m_hardcoreModeTogglePromptIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Converts the selected location and mission into the flat index used by the mission image
    /// arrays. It adds the option counts of all earlier locations and then the mission index. With
    /// counts 3, 3, 3, location 2 and mission 1, the result is 3 + 3 + 1 = 7.
    /// </summary>
    int GetCurrentMissionIndex() {
        int index = 0;
        for (int i = 0; i < m_locationMenu.menuOptions.Length && i < m_locationMenu.selectedIndex; ++i) {
            index += m_missionMenus[i].menuOptions.Length;
        }
        index += m_missionMenus[m_locationMenu.selectedIndex].selectedIndex;
        return (index);
    }

    /// <summary>
    /// Recomputes the selected location's new marker. The marker stays on while any available
    /// mission is still unseen, and stops at the first one found.
    /// </summary>
    void UpdateCurrentLocationNewIcon() {
        bool someThingIsNew = false;

        int selectedIndex = m_locationMenu.selectedIndex;
        for (int i = 0; i < m_missionMenus[selectedIndex].menuOptions.Length; ++i) {
            UI_MenuOption menuOption = m_missionMenus[selectedIndex].menuOptions[i];
            // Builds the mission key from m_locationString, not from the option at the selected
            // index.
            string mission = m_locationString + menuOption.m_value;
            MissionDB.MissionData missionData = m_missionDB.GetMissionData(mission);
            bool missionAvailable = PlayerStats.MissionAvailable(missionData, false);
            if (missionAvailable && !PlayerStats.SeenInSafeHouse[mission]) {
                someThingIsNew = true;
                break;
            }
        }

        m_locationNewMissionIcons[selectedIndex].enabled = someThingIsNew;
    }

    private UI_Helpers.CanViewLeaderboardsResult m_lastCanViewLeaderboardsCheckResult = UI_Helpers.CanViewLeaderboardsResult.Unknown;
    private float m_nextCheckCanViewLeaderboards = 0.0f;


    public override void DUOUpdate() {
        base.DUOUpdate();

        // Clears the flag after the refresh, so a refresh requested during RefreshScreen itself is
        // dropped.
        if (m_refreshNeeded) {
            RefreshScreen();
            m_refreshNeeded = false;
        }

        if (m_currentScreenMode == LevelSelectScreenMode.MissionSelect)
        {
            //If we aren't connected to the leaderboard server, constantly check
            if (m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.Disconnected || m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.NotSignedIntoPSN)
            {
                // Real time is used, so the five-second cadence holds even when game time is
                // scaled or paused.
                if (Time.realtimeSinceStartup > m_nextCheckCanViewLeaderboards)
                {
                    m_nextCheckCanViewLeaderboards = Time.realtimeSinceStartup + CheckCanViewLeaderboardsRate;
                    UI_Helpers.CanViewLeaderboards(m_player, CanViewLeaderBoardsCallback);
                }
            }
        }

        // Toggling with the square button works in every mode except the open leaderboard view,
        // and it rebuilds the leaderboard for the new setting.
        if (HardcoreModeSupported() && m_player.PlayerControls.GetValue(PlayerControls.ActionMapEntry.GUISquare, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) > 0.0f && m_currentScreenMode != LevelSelectScreenMode.Leaderboard) {
            m_planDetails.m_hardcoreMode = !m_planDetails.m_hardcoreMode;
            m_leaderboard.InitLeaderboard(m_currentLevelName, m_planDetails.m_hardcoreMode, this);
            SetHardcoreModeIcon();
        }

        // Moves only while the position can still move in the velocity's direction. The sum is
        // clamped, so with velocity -1 and position 0.05 a 0.1 s frame gives 0.
        if ( ( m_scrollVelocity > 0.0f && m_scrollRect.horizontalNormalizedPosition < 1.0f ) ||
             ( m_scrollVelocity < 0.0f && m_scrollRect.horizontalNormalizedPosition > 0.0f ) ) {
            m_scrollRect.horizontalNormalizedPosition = Mathf.Clamp( m_scrollRect.horizontalNormalizedPosition + m_scrollVelocity * Time.unscaledDeltaTime, 0.0f, 1.0f );
        }

        if (m_currentScreenMode == LevelSelectScreenMode.LocationSelect) {
            if (!m_canSelectLocation) {
                // A zoom reversed back to its start frees location selection again and stops the
                // animator.
                if (m_zoomAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 0.0f) {
                    m_canSelectLocation = true;
                    m_zoomAnimator.enabled = false;
                }
            }
        }

        LocationTargetLogic();
    }

    /// <summary>
    /// Moves the location highlight each frame. It either snaps after a fade-out jump or glides
    /// over 0.25 real seconds toward the focused location or mission option.
    /// </summary>
    void LocationTargetLogic() {

        // Jump case: the image is fully transparent, so the move cannot be seen. In mission select
        // the highlight snaps to the focused mission and both the glide start and the tracked
        // index are reset.
        if (m_locationTargetHighlightImage.color.a <= 0.0f && m_targetRaidalNewJumpPosition) {
            if (m_currentScreenMode == LevelSelectScreenMode.MissionSelect) {
                UI_Menu missionMenu;
                missionMenu = m_missionMenus[m_locationMenu.selectedIndex];
                m_locationTargetHighlight.transform.position = missionMenu.menuOptions[missionMenu.selectedIndex].gameObject.transform.position;
                m_startLerpPos = m_locationTargetHighlight.transform.position;
                m_previousSelectedLocation = missionMenu.selectedIndex;
            }

            m_targetRaidalNewJumpPosition = false;
        }
        else if ((!m_targetRaidalNewJumpPosition && m_currentScreenMode == LevelSelectScreenMode.LocationSelect) || (m_targetRaidalNewJumpPosition && m_currentScreenMode != LevelSelectScreenMode.LocationSelect)) {

            // A new index restarts the glide from the current position. This also happens when a
            // mode switch leaves a mission index stored here.
            if (m_previousSelectedLocation != m_locationMenu.selectedIndex) {
                m_indexChangeTimeStep = Time.realtimeSinceStartup;
                m_startLerpPos = m_locationTargetHighlight.transform.position;
                m_previousSelectedLocation = m_locationMenu.selectedIndex;
            }

            float timeDelta = Time.realtimeSinceStartup - m_indexChangeTimeStep;
            // Lerp clamps t to 0..1, so the move ends after 0.25 s. For example, 0.1 s after the
            // change t is 0.4, two fifths of the way.
            m_locationTargetHighlight.transform.position = Vector3.Lerp(m_startLerpPos, m_locationMenu.menuOptions[m_locationMenu.selectedIndex].gameObject.transform.position, timeDelta / 0.25f);

        }
        else if (!m_targetRaidalNewJumpPosition) {
            UI_Menu missionMenu;
            missionMenu = m_missionMenus[m_locationMenu.selectedIndex];

            if (m_previousSelectedLocation != missionMenu.selectedIndex) {
                m_indexChangeTimeStep = Time.realtimeSinceStartup;
                m_startLerpPos = m_locationTargetHighlight.transform.position;
                m_previousSelectedLocation = missionMenu.selectedIndex;
            }

            float timeStep = Time.realtimeSinceStartup - m_indexChangeTimeStep;
            m_locationTargetHighlight.transform.position = Vector3.Lerp(m_startLerpPos, missionMenu.menuOptions[missionMenu.selectedIndex].gameObject.transform.position, timeStep / 0.25f);

        }
        else if (m_locationTargetHighlightImage.color.a == 1.0f) {
            if (m_zoomAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 0.0f) {
                m_targetRaidalNewJumpPosition = false;
            }
        }
    }


    /// <summary>
    /// Same glide as the location branch of LocationTargetLogic: it restarts on an index change and
    /// reaches the option 0.25 real seconds later.
    /// </summary>
    void TargetTrackLocationSelect() {
        if (m_previousSelectedLocation != m_locationMenu.selectedIndex) {
            m_indexChangeTimeStep = Time.realtimeSinceStartup;
            m_startLerpPos = m_locationTargetHighlight.transform.position;
            m_previousSelectedLocation = m_locationMenu.selectedIndex;
        }
        float timeStep = Time.realtimeSinceStartup - m_indexChangeTimeStep;
        m_locationTargetHighlight.transform.position = Vector3.Lerp(m_startLerpPos, m_locationMenu.menuOptions[m_locationMenu.selectedIndex].gameObject.transform.position, timeStep / 0.25f);
    }

    /// <summary>
    /// A mission missing from the database counts as unavailable, so the stats check never gets a
    /// null.
    /// </summary>
    bool MissionAvailable(string mission, bool lockedAreAvailable) {
        MissionDB.MissionData missionData = m_missionDB.GetMissionData(mission);
        if (missionData != null) {
            return (PlayerStats.MissionAvailable(missionData, lockedAreAvailable));
        }
        else {
            return (false);
        }
    }

    /// <summary>
    /// Rebuilds the panel for the current mode. Location select shows the location's details and
    /// completion. Mission select shows mission details, the leaderboard and the new-marker
    /// updates.
    /// </summary>
    void RefreshScreen() {
        if (m_missionDB == null) {
            Debug.LogError("No MissionDB object found, unable to populate level select screen.", this);
            return;
        }

        if (m_currentScreenMode == LevelSelectScreenMode.LocationSelect) {
            // One completion entry per mission option of the selected location, in option order.
            MissionCompletion.MissionCompletionData[] missionCompletionDatas = new MissionCompletion.MissionCompletionData[m_missionMenus[m_locationMenu.selectedIndex].menuOptions.Length];
            for (int i = 0; i < m_missionMenus[m_locationMenu.selectedIndex].menuOptions.Length; ++i) {
                missionCompletionDatas[i] = MissionCompletion.CalculateMissionCompletionData(m_userManager, m_missionDB, m_player, m_locationString + m_missionMenus[m_locationMenu.selectedIndex].menuOptions[i].m_value);
            }

            // Nothing is shown until a location or mission string exists.
            if (!string.IsNullOrEmpty(m_currentLevelName)) {
                MissionDB.MissionData missionData = m_missionDB.GetMissionData(m_currentLevelName);


                string missionDate = missionData.m_date;
                string missionTime = missionData.m_time;

                // Use the date and time of the first mission in the same location that has no
                // required mission. If none is found, the current mission's values are kept.
                MissionDB.MissionData[] missions = m_missionDB.Missions(true).ToArray();
                foreach (MissionDB.MissionData md in missions)
                {
                    if (md.m_missionLocation == missionData.m_missionLocation)
                    {
                        if (string.IsNullOrEmpty(md.m_requiredMissionCompleted))
                        {
                            missionDate = md.m_date;
                            missionTime = md.m_time;
                            break;
                        }
                    }
                }


                m_locationDetailsPanel.DisplayLocationDetails(missionData.m_missionLocation, missionData.m_locationDescription, missionCompletionDatas, missionDate, missionTime);
                // Location select shows no leaderboard, so any load in progress is cancelled.
                m_leaderboard.CancelLeaderboard();
                if (m_needToClearFirstBankMissionNewUnlockStar) {
                    m_missionNewImages[GetCurrentMissionIndex()].enabled = false;
                }
            }
        }
        else if (m_currentScreenMode == LevelSelectScreenMode.MissionSelect) {

            MissionDB.MissionData newMissionData = m_missionDB.GetMissionData(m_currentLevelName);
            if (newMissionData == null) {
                Debug.LogWarning("Unable to find mission data in DB for " + m_currentLevelName + " unable to populate level select screen.", this);
            }

            // Returning from the leaderboard keeps the details and leaderboard already shown, and
            // the flag is cleared below.
            if (!m_justCameFromLeaderboard) {
                int locationIndex = 0;
                int missionTexIndex = 0;
                // Steps through the text slots three per location until locationIndex reaches the
                // selected location, then refills m_ActiveMissions for it and stops. For example,
                // with selected location 1, slots 0 and 1 advance the counter, slot 2 moves to
                // location 1, and slot 3 fills the flags.
                for (int i = 0; i < m_MissionTexts.Length; ++i) {
                    if (locationIndex < m_locationMenu.selectedIndex) {
                        if (missionTexIndex < 2) {
                            missionTexIndex++;
                        }
                        else {
                            locationIndex++;
                            missionTexIndex = 0;
                        }
                    }
                    else {
                        for (int j = 0; j < m_missionMenus[locationIndex].menuOptions.Length; ++j) {
                            UI_MenuOption menuOption = m_missionMenus[locationIndex].menuOptions[j];
                            string mission = m_locationString + menuOption.m_value;
                            MissionDB.MissionData missionData = m_missionDB.GetMissionData(mission);
                            m_ActiveMissions[j] = PlayerStats.MissionAvailable(missionData, false);
                        }
                        break;
                    }
                }

                m_missionDetailsPanel.DisplayMissionDetails(newMissionData, PlayerStats);
                m_leaderboard.InitLeaderboard(m_currentLevelName, m_planDetails.m_hardcoreMode, this);
            }

            m_justCameFromLeaderboard = false;

            // The recount is needed only while the marker is showing. Viewing a mission can turn
            // it off.
            if (m_locationNewMissionIcons[m_locationMenu.selectedIndex].enabled) {
                UpdateCurrentLocationNewIcon();
            }

            // Outside FirstBank, viewing a mission clears its new star at once. In FirstBank the
            // star is left for location select, unless the viewed flat index is past
            // m_firstBankMissionIndex, which clears both that mission's star and the one at
            // m_firstBankMissionIndex.
            if (m_locationMenu.selectedIndex != (int)MissionDB.Location.FirstBank) {
                m_missionNewImages[GetCurrentMissionIndex()].enabled = false;
            }
            else {
                m_needToClearFirstBankMissionNewUnlockStar = true;
                if (GetCurrentMissionIndex() > m_firstBankMissionIndex) {
                    m_missionNewImages[GetCurrentMissionIndex()].enabled = false;
                    m_missionNewImages[m_firstBankMissionIndex].enabled = false;
                }
            }
        }
    }

    public void FadeOut(string targetLevel) {
        FadeinOut.GetFader().FadeOut( targetLevel, null, null );
    }

    /// <summary>
    /// Confirm moves one mode forward. In the play and leaderboard-select modes the option value
    /// strings, compared without case, choose the action.
    /// </summary>
    public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData) {

        if (m_currentScreenMode == LevelSelectScreenMode.LocationSelect) {
            if (actioningMenu == m_locationMenu) {
                SetMissionSelectMode(optionIdx);
            }
        }
        else if (m_currentScreenMode == LevelSelectScreenMode.MissionSelect) {
            // optionIdx is the mission's position within its location, matching how
            // m_ActiveMissions is filled.
            if (m_ActiveMissions[optionIdx])
            {
                SetPlayMissionSelectMode();
            }
        }
        else if (m_currentScreenMode == LevelSelectScreenMode.PlayMenu)
        {
            if (string.Compare(value, "Play", true) == 0)
            {
                ConfirmMissionSelect();
            }
            else if (string.Compare(value, "Leaderboard", true) == 0)
            {
                SetLeaderBoardMode();
            }

        }
        else if (m_currentScreenMode == LevelSelectScreenMode.LeaderboardSelect)
        {
            if (string.Compare(value, "Friends", true) == 0)
            {
                OpenLeaderBoardMode(NetGaeLeaderboardManager.LBMode.FriendsPivot);
            }
            else if(string.Compare(value, "Global", true) == 0)
            {
                OpenLeaderBoardMode(NetGaeLeaderboardManager.LBMode.PlayerPivot);
            }
        }
    }

    void ConfirmMissionSelect() {
        // Both the option's disabled flag and mission availability must pass. Otherwise only the
        // locked sound plays.
        if (!m_missionMenus[m_locationMenu.selectedIndex].menuOptions[m_missionMenus[m_locationMenu.selectedIndex].selectedIndex].m_disabled && MissionAvailable(m_currentLevelName, false)) {

            SafeHouseGameLogic safehouseLogic = SafeHouseGameLogic.Instance;

            // Only write this once we know we are about to exit back to the plan screen with this mission as the current selection
            m_planDetails.m_locationString = m_locationString;
            m_planDetails.m_missionString = m_missionString;

            if ( m_playerProfile != null ) {
                // The second "LastMissionLocationSelected" entry is what RestoreSelectedIndex
                // reads on the next visit.
                m_playerProfile.SafeHouseStats.SetProfileValue("FirstTimeMissionSelected", false, false);
                m_playerProfile.SafeHouseStats.SetProfileValue("LastMissionLocationSelected", m_locationString, true);
            }
                            
            if (safehouseLogic != null) {
                safehouseLogic.RefreshNewIndicators();
            }

            // Only the master client publishes the chosen level name to the room.
            if (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient) {
                
                string CurLocationXMission = m_planDetails.m_locationString + m_planDetails.m_missionString;
                NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.RoomLevelName, CurLocationXMission);
            }

            if ( safehouseLogic != null ) {
                safehouseLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.MissionSelected);
                if (m_safeHouseVanSwapper != null) {
                    // The tour path opens the van after a one-second delay. Otherwise the van
                    // opens at once. With no safe house logic the plan's current level is faded to
                    // instead.
                    if (safehouseLogic.OkayToDoTour() ) {
                        m_safeHouseVanSwapper.m_safeHouseVanPan.StartTour( m_player.PlayerControl );
                        if (m_coroutineHoster != null) {
                            m_coroutineHoster.Run(StartTourAfterDelay());
                        }
                    }
                    else {
                        OpenVan();
                    }
                }
            }
            else {
                FadeOut(m_planDetails.m_currentLevelName);
            }
        }
        else {
            if (m_audioPlayer != null) {
                m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.LockedGlobal, null, AudioManager.Category.UI);
            }
        }
    }

    /// <summary>
    /// Waits one real second in end-of-frame steps, so time scaling does not stretch it. Then it
    /// opens the van and stops the hoster that ran it.
    /// </summary>
    System.Collections.IEnumerator StartTourAfterDelay() {
        float startWaitTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < startWaitTime + 1.0f) {
            yield return (new WaitForEndOfFrame());
        }

        OpenVan();

        if (m_coroutineHoster != null) {
            m_coroutineHoster.Stop();
        }
    }

    void OpenVan() {
        // An empty current level name selects the stripper van variant.
        bool levelIsStripper = string.IsNullOrEmpty(m_planDetails.m_currentLevelName);
        m_safeHouseVanSwapper.SetCorrectVanActive(levelIsStripper, true);

        SafeHouseGameLogic safehouseLogic = SafeHouseGameLogic.Instance;
        if (safehouseLogic != null) {
            foreach (GameObject vanChild in SafeHouseGameLogic.Instance.m_vanTurnedOnObjects) {
                vanChild.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Cancel moves one mode back. In location select it leaves the screen through the safe house
    /// decorator and restores the correct van.
    /// </summary>
    public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData) {
        if (m_currentScreenMode == LevelSelectScreenMode.LocationSelect) {
            if (actioningMenu != m_locationMenu) {
                Debug.LogError("UI_LevelSelectScreenController receiving menu cancel that isn't from location menu while in location select mode.", actioningMenu);
                return;
            }

            SafeHouseGameLogic safehouseLogic = SafeHouseGameLogic.Instance;
            if (safehouseLogic != null) {
                safehouseLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);

                if (m_safeHouseVanSwapper != null) {
                    bool levelIsStripper = string.IsNullOrEmpty(m_planDetails.m_currentLevelName);
                    m_safeHouseVanSwapper.SetCorrectVanActive(levelIsStripper, true);
                }
            }
        }
        else if (m_currentScreenMode == LevelSelectScreenMode.MissionSelect) {
            SetLocationSelectMode();
        }
        else if(m_currentScreenMode == LevelSelectScreenMode.PlayMenu)
        {
            SetMissionSelectMode(m_lastSelectLocationIndex);
        }
        else if(m_currentScreenMode == LevelSelectScreenMode.LeaderboardSelect)
        {
            SetPlayMissionSelectMode();
        }
        else if (m_currentScreenMode == LevelSelectScreenMode.Leaderboard)
        {
            CloseLeaderboard();
        }
    }

    void CloseLeaderboard()
    {
        // Flipping the sign again reverses the scroll set when the leaderboard opened.
        m_scrollVelocity = -m_scrollVelocity;

        m_currentScreenMode = LevelSelectScreenMode.LeaderboardSelect;
        // Restores the focus saved by OpenLeaderBoardMode, which is the leaderboard selection
        // menu.
        m_customEventSystem.SetSelectedGameObject(m_previousSelectedObject);

        m_leaderboard.RunDisconnectionTest = false;
        if ( m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.CanView ) {
            CanViewLeaderBoardsCallback( m_lastCanViewLeaderboardsCheckResult );
        }

        m_leaderboardAnimator.SetFloat("Multiplier", -1.0f);
        float normalizedTime = m_leaderboardAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;

        // Clamps to 1 so that a panel that has finished opening reverses from its end frame. For
        // example, 1.3 becomes 1.
        if (m_leaderboardAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
        {
            normalizedTime = 1.0f;
        }
        m_leaderboardAnimator.CrossFade(m_leaderboardAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash, 0f, 0, normalizedTime);
    }

    /// <summary>
    /// Focus changes update the strings that make up m_currentLevelName. A location refresh happens
    /// only when the value changes, but a mission refresh happens on every selection from the
    /// current location's mission menu.
    /// </summary>
    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx) {
        if (actioningMenu == m_locationMenu) {
            if (m_locationString != value) {
                m_locationString = value;
                m_refreshNeeded = true;
            }
        }
        else if (actioningMenu == m_missionMenus[m_locationMenu.selectedIndex]) {
            if (m_missionString != value) {
                m_missionString = value;
            }
            m_refreshNeeded = true;
        }
    }

    /// <summary>
    /// Focuses the location option whose value matches m_locationString. If none matches, the index
    /// is unchanged.
    /// </summary>
    void ReselectPreviousLocation() {

        for (int i = 0; i < m_locationMenu.menuOptions.Length; ++i) {
            if (m_locationMenu.menuOptions[i].m_value == m_locationString) {
                m_locationMenu.selectedIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Stores the latest availability result only while an instance is enabled. DUOUpdate and the
    /// mode methods read it.
    /// </summary>
    void CanViewLeaderBoardsCallback(UI_Helpers.CanViewLeaderboardsResult canViewResult) {
        if (m_instanceCount > 0) {
            m_lastCanViewLeaderboardsCheckResult = canViewResult;
        }
    }
}
