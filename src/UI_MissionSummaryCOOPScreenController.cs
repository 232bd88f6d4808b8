/*
 * Runs the two-player mission results screen as a small state machine: objectives, then both
 * players' scores, then both players' unlocks, then a key rank-up screen, the end-of-game flow or
 * a return to the safe house. Start pauses the game, finds the lead and other local player, builds
 * the rank-up and end-game objects hidden, and enters Objectives. Each populate coroutine reveals
 * its panel at a paced rate and then calls SetState(GetState()) to start the next one. A skip
 * clears m_animationInProgress, stops the coroutines and fills every panel at once through the
 * instant methods. After that, Update and MenuAction turn pad or keyboard input into retry,
 * rank-up or safe-house choices.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ItemKing;
using ExtensionMethods;

/// <summary>
/// Derives from UI_MenuAction so it can override MenuAction and MenuCancel, which compare
/// actioningMenu against the two keyboard menus declared further down.
/// </summary>
public class UI_MissionSummaryCOOPScreenController : UI_MenuAction
{
    #region Consts

    /// <summary>
    /// Seconds of real time each objective or job row is held before the next one appears.
    /// WaitForTime measures it, and a skip cuts it short.
    /// </summary>
    private const float m_objectiveWaitDisplayTime = 0.15f;

    #endregion

    #region Inspector Vars

    public UI_TypeWriterText m_titleTypeWriterText = null;
    public Text m_crossPromptText = null;
    public Text m_circlePromptText = null;

    /// <summary>
    /// Both prefabs are instantiated once in Start. The rank-up copy is parented under
    /// m_KeyRankUpScreenPosition and the end-game copy under this screen, and both start hidden or
    /// inactive until their stage is entered.
    /// </summary>
    public GameObject m_keyRankUpPrefab = null;
    public GameObject m_gameCompleteFlowPrefab = null;

    public UI_NPBarAnimation m_NPBarAnimation = null;

    #endregion

    #region Private Vars

    // Services
    private UserManager m_userManager = null;
    private PlayerScoreTracking m_scoreTracking = null;
    private JobsSystem m_jobsSystem = null;
    private FadeinOut m_fader = null;
    private UI_AudioPlayer m_audioPlayer = null;
    private MissionDB m_missionDB = null;

    // UI Helper
    private UI_MissionSummaryHelper m_missionSummaryHelper = null;

    // Player Vars
    private UserManager.Player m_localLeadPlayer = null;
    /// <summary>
    /// The first local player other than the lead, found in Start. The score and unlock panels show
    /// this player beside the lead, and the jobs panels pair this player's jobs with the lead's by
    /// index.
    /// </summary>
    private UserManager.Player m_otherPlayer = null;

    /// <summary>
    /// Taken in Start and released by reference in OnDestroy, so the pause brackets the screen's
    /// whole life.
    /// </summary>
    private PauseManager.PauseToken m_pauseToken;

    /// <summary>
    /// Screen stages in the order GetState walks them. Init is only the value held before Start
    /// enters Objectives. SetState ignores a request for the stage that is already current.
    /// </summary>
    private enum ResultsScreenCOOPState
    {
        Init,
        Objectives,
        Score,
        Unlocks,
        ReturnToSafeHouse,
        KeyRankUp,
        EndGameFlow
    }

    // Unscaled wait time
    private float m_startedWaitingTime;

    /// <summary>
    /// Gates every animator, sound and wait. While false, WaitForTime returns at once and animators
    /// are left disabled, so the coroutines finish their population without pacing. It is true
    /// from the screen's opening until a skip or the end of the unlocks panel.
    /// </summary>
    private bool m_animationInProgress = true;
    /// <summary>
    /// Extra real-time pause between objective categories and before each unlocks item panel is
    /// shown. At zero, those waits end on their first check.
    /// </summary>
    private float m_delayBetweenMenuCatagories = 0.0f;

    /// <summary>
    /// Recomputed by UpdatePrompts at the end of every Update. When Update tests the pad's back
    /// action, it therefore reads the value from the previous frame.
    /// </summary>
    private bool m_circlePromptActive = false;

    /// <summary>
    /// Set once in Start. It chooses the heading, is handed to the rank-up controller and to the
    /// credit totals, and gates the final-mission check.
    /// </summary>
    private bool m_missionSuccessful = false;

    /// <summary>
    /// Animators revealed by the objectives and unlocks coroutines. When one of those coroutines
    /// finishes after a skip, each entry that is still enabled and active is sent SkipToEnd. The
    /// list is never cleared, so entries from earlier panels are visited again on later passes.
    /// </summary>
    private List<Animator> m_animatorsActived = new List<Animator>();

    /// <summary>
    /// True when the helper reports a key rank-up for the lead player only. It inserts the
    /// KeyRankUp stage after Unlocks and changes what cross does once the animation is over.
    /// </summary>
    private bool m_showKeyRankUp = false;
    private ResultsScreenCOOPState m_currentResultsScreenState = ResultsScreenCOOPState.Init;

    // Keeps track of the state of the credits scroll
    private UI_CreditsScreenController m_creditsController = null;

    // Manages everything to do with the flow for finishing the game
    private GameObject m_endGameFlow = null;

    // Manages everything to do with the key rank up
    private UI_RankUpScreenController m_rankUpScreenController = null;

    // Keeps track of whether the game is complete yet
    private bool m_finalMissionCompleted = false;
    /// <summary>
    /// Both final-mission flags keep their false defaults unless the mission succeeded.
    /// m_finalMissionCompleted routes GetState to EndGameFlow, and the first-time flag keeps the
    /// back prompt hidden.
    /// </summary>
    private bool m_firstTimeFinalMissionCompleted = false;

    private GameObject m_keyRankUpScreen = null;

    /// <summary>
    /// Set once a scene change or retry has begun. Every cross and back check in Update requires it
    /// to be false, so repeated presses cannot start a second transition.
    /// </summary>
    private bool m_lockInput = false;
    #endregion

    #region MissionObjectivesElements

    // References.
    public Animator m_HVTObjectivePanelTitleAnimator;
    public Animator m_MVTObjectivePanelTitleAnimator;
    public Animator m_JobsPanelTitleAnimator;

    public UI_MissionSummaryObjectivePanel m_HVTObjectivePanel;
    public UI_MissionSummaryObjectivePanel[] m_MVTObjectivesPanels;
    public UI_MissionSummaryJobPanel[] m_jobsPanels;

    public Animator m_HVTBoxAnimator;
    public Animator m_MVTBoxAnimator;
    public Animator m_jobsBoxAnimator;

    // Wait between showing items, a pacing variable.
    private float m_delayBeforeObjectivesAnimates = 0.0f;
    /// <summary>
    /// Makes SetupObjectivePanel run only once, whichever of the animated or instant objective
    /// paths reaches it first.
    /// </summary>
    private bool m_hasSetup = false;
    #endregion

    #region MissionScoreElements

    // LocalPlayer
    public Animator m_localLeadPlayerScoreBoxAnimator;

    public Animator[] m_localLeadPlayerScoreTitleAnimators;

    public Animator m_localLeadPlayerCreditsIconAnimator;
    public Animator m_localLeadPlayerCreditsTextAnimator;
    public Animator m_localLeadPlayerCreditsTextLessthan1000Animator;

    public Animator m_localLeadPlayerXPIconAnimator;
    public Animator m_localLeadPlayerXPTextsAnimator;
    public Animator m_localLeaderPlayerXPTextLessThan1000Animator;

    public UI_DigitTextLerp m_localLeadPlayerTotalCreditsText;
    public UI_DigitTextLerp m_localLeadPlayerTotalCreditsLessThan1000Text;
    public UI_DigitTextLerp m_localLeadPlayerTotalXPText;
    public UI_DigitTextLerp m_localLeadPlayerTotalXPLessThan1000Text;
    public UI_DigitTextLerp m_localLeadPlayerTotalScoreText;
    public Animator m_localLeadPlayerScoreTextAnimator;

    // OtherPlayer
    public Animator m_otherPlayerScoreBoxAnimator;

    public Animator[] m_otherPlayerScoreTitleAnimators;

    public Animator m_otherPlayerCreditsIconAnimator;
    public Animator m_otherPlayerCreditsTextAnimator;
    public Animator m_otherPlayerCreditsTextLessthan1000Animator;

    public Animator m_otherPlayerXPIconAnimator;
    public Animator m_otherPlayerXPTextsAnimator;
    public Animator m_otherPlayerXPTextLessThan1000Animator;

    public UI_DigitTextLerp m_otherPlayerTotalCreditsText;
    public UI_DigitTextLerp m_otherPlayerTotalCreditsLessThan1000Text;
    public UI_DigitTextLerp m_otherPlayerTotalXPText;
    public UI_DigitTextLerp m_otherPlayerTotalXPLessThan1000Text;
    public UI_DigitTextLerp m_otherPlayerTotalScoreText;
    public Animator m_otherPlayerScoreTextAnimator;

    // Wait between showing items, a pacing variable.
    private float m_delayBeforeCreditsAnimates = 0.0f;
    /// <summary>
    /// Seconds the digit texts count up while animating. After a skip a lerp time of zero is used
    /// instead, so totals appear at once.
    /// </summary>
    private float m_creditsCountupTime = 2.0f;
    #endregion

    #region MissionUnlocksElements

    // LocalPlayer
    public Animator m_localLeadPlayerItemBoxAnimator;

    public Animator[] m_localLeadPlayerItemTitleAnimator;

    public UI_UnlocksPanel m_localLeadPlayerUnlocksPanel;

    public Animator m_localLeadPlayerItemsPanelRankUpAnimator;

    public Animator m_localLeadPlayerRankUpIconAnimator;
    public Text m_localLeadPlayerRankUpIconText;
    public Text m_localLeadPlayerDescriptionText;

    // OtherPlayer
    public Animator m_otherPlayerItemBoxAnimator;

    public Animator[] m_otherPlayerItemTitleAnimator;

    public UI_UnlocksPanel m_otherPlayerUnlocksPanel;

    public Animator m_otherPlayerItemsPanelRankUpAnimator;

    public Animator m_otherPlayerRankUpIconAnimator;
    public Text m_otherPlayerRankUpIconText;
    public Text m_otherPlayerDescriptionText;

    // Unsclaed Time
    private float m_showRankUpLength = 1.0f;

    #endregion

    #region Menu
    /// <summary>
    /// Keyboard/mouse menus: the selection menu offers retry or hideout, and the restart menu
    /// confirms or cancels a retry. The pad path shows and hides m_restartConfirmation directly
    /// rather than acting on menu choices.
    /// </summary>
    public UI_ActionMenu m_SelectionConfirmation;
    public UI_ActionMenu m_restartConfirmation;
    /// <summary>
    /// Parent for the instantiated rank-up screen.
    /// </summary>
    public GameObject m_KeyRankUpScreenPosition;

    //Keyboard
    private UI_CustomEventSystem m_customEventSystem = null;
    #endregion

    #region Unity Functions

    /// <summary>
    /// Called when Unity is ready to start
    /// </summary>
    protected override void Start()
    {
        base.Start();
        UI_Helpers.ExclusiveOverlayEnabled = true;

        // The token is stored so OnDestroy can hand the same token back to UnPauseGame.
        m_pauseToken = PauseManager.PauseGame(true);

        // Make sure we can save everything that happens at this screen
        ProfilePersistence.AllowSaving = true;

        // MenuAction Custom Eventing
        m_customEventSystem = this.GetComponent<UI_CustomEventSystem>();

        // Set up the score screen helper
        m_missionSummaryHelper = new UI_MissionSummaryHelper();

        // Get the player to play music to
        m_audioPlayer = UI_AudioPlayer.Instance;

        // Find the fader
        m_fader = FadeinOut.GetFader();
        // A missing fader is only logged. The same fader reference is still passed to the helper
        // for scene changes and retries.
        if (!m_fader)
        {
            Debug.LogWarning("Couldn't find FadeinOut from GameLogic");
        }

        // Set the userManager
        m_userManager = UserManager.Instance;

        // Set the score tracking
        m_scoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
        // Returning here skips every later step, including the player lookup, the creation of the
        // rank-up and end-game objects, and the move into the Objectives stage.
        if (m_scoreTracking == null)
        {
            Debug.LogWarning("PlayerScoreTracking is not in the scene");
            return;
        }

        // Set up the jobsSystem
        m_jobsSystem = (JobsSystem)GameLogic.JobsSystem;

        // Set the mission database
        Bootstrap bootstrap = Bootstrap.Instance;
        // Without a Bootstrap, m_missionDB stays null and is passed on as null to the
        // final-mission and new-mission checks.
        if (bootstrap != null)
        {
            m_missionDB = bootstrap.missionDB;
        }

        // Get the local player
        m_localLeadPlayer = m_userManager.GetLocalLeadPlayer(false);

        // Get the other player array
        using (IEnumerator<UserManager.Player> localPlayerEnumerator
            = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
            // Walks the local players and keeps the first non-null one that is not the lead. With
            // three local players, the third is never shown.
            while (localPlayerEnumerator.MoveNext())
            {
                UserManager.Player currentPlayer = localPlayerEnumerator.Current;
                if (currentPlayer != null && currentPlayer != m_localLeadPlayer)
                {
                    m_otherPlayer = currentPlayer;
                    break;
                }
            }
        }

        // Only logged. The objectives, score and unlocks code all read m_otherPlayer, so the
        // screen relies on a second local player being present.
        if (m_otherPlayer == null)
        {
            Debug.LogError("Error: No non localLeadPlayer found in UI_MissionSummaryCOOPScreenController");
        }

        // Mission success is computed once here. Everything below that branches on success reads
        // this stored value.
        m_missionSuccessful = m_missionSummaryHelper.GetMissionSuccessful(m_userManager);

        // Set up whether or not we're doing a key rank up
        m_showKeyRankUp = m_missionSummaryHelper.PlayerHasKeyRankUp(m_localLeadPlayer);

        // The rank-up screen is built now but kept inactive until SetState enters KeyRankUp. Its
        // controller also owns a second restart confirmation that this class shows and hides
        // together with its own.
        m_keyRankUpScreen = Instantiate(m_keyRankUpPrefab);
        m_keyRankUpScreen.transform.position = transform.position; ;
        m_keyRankUpScreen.transform.SetParent(m_KeyRankUpScreenPosition.transform);
        // SetParent keeps the world transform by default, which can change the child's local
        // scale. Resetting the local scale to one afterwards gives the prefab its parent's scale.
        // The same is done for the end-game object below.
        m_keyRankUpScreen.transform.localScale = new Vector3(1, 1, 1);

        m_rankUpScreenController = m_keyRankUpScreen.GetComponent<UI_RankUpScreenController>();
        m_keyRankUpScreen.SetActive(false);

        m_rankUpScreenController.MissionSuccessful = m_missionSuccessful;
        // Set up the elements related to the end of the game
        m_endGameFlow = Instantiate(m_gameCompleteFlowPrefab);
        m_endGameFlow.transform.position = transform.position; ;
        m_endGameFlow.transform.SetParent(transform);
        m_endGameFlow.transform.localScale = new Vector3(1, 1, 1);
        // The credits controller is found including inactive children, so it is located even
        // though the end-game object's parts may start disabled.
        m_creditsController = m_endGameFlow.GetComponentInChildren<UI_CreditsScreenController>(true);

        // Make sure the credits are full screen.
        RectTransform creditsRectTransform = m_endGameFlow.GetComponent<RectTransform>();
        // Zero offsets place the rect's edges exactly on its anchors.
        creditsRectTransform.offsetMin = new Vector2(0.0f, 0.0f);
        creditsRectTransform.offsetMax = new Vector2(0.0f, 0.0f);

        // On a failed mission this block is skipped. Both final-mission flags stay false, so
        // GetState can never return EndGameFlow.
        if (m_missionSuccessful)
        {
            // Set up variables determining if final mission is complete.
            m_missionSummaryHelper.GetFinalMissionCompleted(m_localLeadPlayer, m_scoreTracking, this.Advance, m_missionDB, m_creditsController,
                            out m_finalMissionCompleted, out m_firstTimeFinalMissionCompleted);
        }

        // Populate the NP Player Numbers
        foreach (UI_IPlayerNumberDependent playerDependent in gameObject.GetInterfacesInChildren<UI_IPlayerNumberDependent>(true))
        {
            // Every player-number-dependent component under this object, including inactive ones,
            // is pointed at the lead player's number.
            playerDependent.SetPlayerNumber(m_localLeadPlayer.PlayerNumber);
        }

        // Set up the NP Bar
        if (m_NPBarAnimation != null)
        {
            // The bar is started with the lead player's current XP as both of its XP arguments.
            m_NPBarAnimation.StartBarAnimation(0.001f, m_localLeadPlayer.PlayerStats.GetCurrentXP(),
                m_localLeadPlayer.PlayerStats.GetCurrentXP());
        }

        // If the screen is first instansiated and the pause menu is present, we need to ensure that it it's removed
        UI_PauseMenuController pauseMenuController = FindObjectOfType<UI_PauseMenuController>();
        if (pauseMenuController != null)
        {
            // The results screen can open while the pause menu is up. Resuming it here means the
            // two are not shown together.
            pauseMenuController.OnResume(true);
        }

        // Display the title of the screen
        if (m_titleTypeWriterText != null)
        {
            m_titleTypeWriterText.gameObject.SetActive(true);

            // The typewriter heading reads complete or failed from the stored mission result.
            LocalisationID titleID = m_missionSuccessful
                ? LocalisationID.HEADING_COMPLETE
                : LocalisationID.HEADING_FAILED;

            m_titleTypeWriterText.StartTypeWriterText(LocalisationSystem.GetText(titleID));
        }

        // Animate the objectives screen
        SetState(ResultsScreenCOOPState.Objectives);

        // Change the mouse cursor if required
        if(m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            // The cursor is hidden while the panels animate. SetSelectionMenuActive switches to
            // the UI cursor once the keyboard menu opens.
            PlayerControls.SetCursor(PlayerControls.CursorType.None);
        }
    }

    /// <summary>
    /// Called when the object is destroyed
    /// </summary>
    protected override void OnDestroy()
    {
        // Cleared on destroy to undo the exclusive overlay set at the top of Start.
        UI_Helpers.ExclusiveOverlayEnabled = false;

        // Releases the pause taken in Start, using the stored token.
        PauseManager.UnPauseGame(ref m_pauseToken);

        base.OnDestroy();
    }

    /// <summary>
    /// Called each frame
    /// </summary>
    void Update()
    {
        // Input variables
        PlayerControls.ActionMapEntry onCross = PlayerControls.ActionMapEntry.GUIAccept;
        PlayerControls.ActionMapEntry onCircle = PlayerControls.ActionMapEntry.GUIBack;

        // If we're currently playing the animation, pressing cross/cicle/any key will skip
        bool crossPressed;
        // A pad skips only on the accept action. Keyboard/mouse skips on any key. Neither does
        // once input is locked.
        if (m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick && m_localLeadPlayer.PlayerControls.GetValue(onCross, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0 && !m_lockInput)
        {
            // After this chain, crossPressed only says that an accept-type input arrived this
            // frame. What it does depends on whether the animation is still running and on the
            // device.
            crossPressed = true;
        }
        else if (m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && Input.anyKeyDown && !m_lockInput)
        {
            crossPressed = true;
        }
        else
        {
            crossPressed = false;
        }

        if (crossPressed)
        {
            if (m_animationInProgress)
            {
                // A skip: clearing the flag makes every running WaitForTime end, leaves newly
                // shown animators disabled and mutes PlaySound. It stays false from here on, so
                // the next cross goes to the branches below.
                m_animationInProgress = false;
                // Entering Unlocks starts its coroutine, which runs at most to its first yield
                // before StopAllCoroutines ends it. What matters is the stored state, which later
                // advances read through GetState. If the state is already Unlocks, SetState does
                // nothing and the running unlocks coroutine is stopped as well.
                SetState(ResultsScreenCOOPState.Unlocks);
                StopAllCoroutines();

                // The three instant methods draw the final contents of every panel in order,
                // whatever stage the coroutines had reached.
                InstantPopulateObjectivePanel();
                InstantPopulateScorePanel();
                InstantPopulateUnlocksPanel();
            }
            else if (m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
            {
                // Pad after the animation. Without a key rank-up, cross goes straight to the
                // two-step retry confirmation. With one, the first cross moves from Unlocks to
                // KeyRankUp, and only in that stage does cross reach the confirmation.
                if (!m_showKeyRankUp)
                {
                    CrossPressed();
                }
                else if (m_currentResultsScreenState != ResultsScreenCOOPState.KeyRankUp)
                {
                    SetState(GetState());
                }
                else
                {
                    CrossPressed();
                }
            }
            else if (m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse &&
                (!m_restartConfirmation.gameObject.activeInHierarchy) && !m_lockInput)
            {
                // Keyboard after the animation, while the restart menu is closed. Any key opens
                // the retry/hideout selection menu. With a key rank-up pending, it first advances
                // from Unlocks to KeyRankUp.
                if (!m_showKeyRankUp)
                {
                    SetSelectionMenuActive();
                }
                else if (m_currentResultsScreenState != ResultsScreenCOOPState.KeyRankUp)
                {
                    SetState(GetState());
                }
                else
                {
                    SetSelectionMenuActive();
                }
            }
        }

        // The circle prompt currently indicates that we're safehouse
        if (m_circlePromptActive 
            && NetManager.isMasterClient
            && m_localLeadPlayer.PlayerControls.GetValue(onCircle, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0 
            && !m_lockInput 
            && m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
        {
            // Pad back, only on the master client, while the back prompt is live. An open restart
            // confirmation is closed, both this screen's copy and the rank-up screen's copy,
            // instead of leaving. Otherwise the state advances, which from Unlocks or KeyRankUp
            // means the safe house or the end-game flow.
            if(m_restartConfirmation.gameObject.activeInHierarchy)
            {
                m_restartConfirmation.gameObject.SetActive(false);
                m_rankUpScreenController.m_restartConfirmation.SetActive(false);
            }
            else
            {
                SetState(GetState());
            }
        }

        // Runs last, so the prompts reflect any state change made above in the same frame.
        UpdatePrompts();
    }

    #endregion

    #region Private Functions

    private void CrossPressed()
    {
        // Two-step retry for the pad. The first press shows both copies of the restart
        // confirmation, and a press while it is shown starts the retry.
        if (!m_restartConfirmation.gameObject.activeInHierarchy)
        {
            m_restartConfirmation.gameObject.SetActive(true);
            m_rankUpScreenController.m_restartConfirmation.SetActive(true);
        }
        else
        {
            RetryMission();
        }
    }

    /// <summary>
    /// Updates the prompts
    /// </summary>
    private void UpdatePrompts()
    {
        // We can go to safe house from the results page OR the unlocks page
        // When the final mission is complete, get the opportunity to return on the credits screen
        m_circlePromptActive = (!m_showKeyRankUp || m_showKeyRankUp
            && m_currentResultsScreenState == ResultsScreenCOOPState.KeyRankUp) && !m_firstTimeFinalMissionCompleted && !m_animationInProgress;

        // The Cross prompt
        if (!m_animationInProgress)
        {
            // If we're at the key rank up screen, press cross to confirm the upgrade
            if (!m_showKeyRankUp)
            {
                // After the animation, cross reads retry when there is no key rank-up and continue
                // when there is one, whatever the current stage.
                m_crossPromptText.text = LocalisationSystem.GetText(LocalisationID.PROMPT_RETRY);
            }
            else
            {
                m_crossPromptText.text = LocalisationSystem.GetText(LocalisationID.PROMPT_CONTINUE);
            }
        }
        else
        {
            // If we're at the objectives or the unlocks
            m_crossPromptText.text = LocalisationSystem.GetText(LocalisationID.PROMPT_SKIP);
        }

        // The circle prompt should always say safehouse
        m_circlePromptText.text = LocalisationSystem.GetText(LocalisationID.PROMPT_SAFE_HOUSE);
        // The back prompt's parent object is shown only when back is live: not animating, not a
        // first completion of the final mission, and either no key rank-up or the KeyRankUp stage
        // already entered. Example: with a key rank-up pending and the state at Unlocks, it stays
        // hidden until cross moves on.
        m_circlePromptText.transform.parent.gameObject.SetActive(m_circlePromptActive);
    }

    /// <summary>
    /// Allows the state machine to populate the uiManager.
    /// </summary>
    private void SetState(ResultsScreenCOOPState state)
    {
        // Re-entering the current stage is ignored, so repeated advance calls cannot start a
        // stage's coroutine or scene change twice.
        if (m_currentResultsScreenState == state)
        {
            return;
        }

        m_currentResultsScreenState = state;

        switch (m_currentResultsScreenState)
        {
            case ResultsScreenCOOPState.Objectives:
                // The objectives and score coroutines each end by calling SetState(GetState())
                // themselves. The unlocks coroutine only clears m_animationInProgress and leaves
                // the next step to input.
                StartCoroutine(PopulateObjectivesPanel());
                break;

            case ResultsScreenCOOPState.Score:
                StartCoroutine(PopulateScorePanel());
                break;

            case ResultsScreenCOOPState.Unlocks:
                StartCoroutine(PopulateUnlocksPanel());
                break;

            case ResultsScreenCOOPState.ReturnToSafeHouse:
                // Go to the safe house
                m_missionSummaryHelper.ChangeScene(m_fader, m_audioPlayer, Helpers.SafeHouseLevelName);

                // Lock to prevent spamming buttons causing one menu to skip onto the next
                m_lockInput = true;
                // Input was locked on the line above so that a further press cannot advance past
                // the scene change that has already started.
                break;

            case ResultsScreenCOOPState.KeyRankUp:
                // Stop the animations currently going
                m_localLeadPlayerUnlocksPanel.Stop();
                // Both players' unlocks panels are stopped before the rank-up screen covers them.
                m_otherPlayerUnlocksPanel.Stop();

                // The rank-up screen, inactive since Start, is shown and set up for the lead
                // player only. m_showKeyRankUp likewise looks only at the lead player.
                m_rankUpScreenController.gameObject.SetActive(true);
                m_rankUpScreenController.SetupMenu(m_localLeadPlayer);
                break;

            case ResultsScreenCOOPState.EndGameFlow:
                // Start the region where the game is complete.
                m_endGameFlow.SetActive(true); // Call to start the animations.
                break;
        }
    }

    /// <summary>
    /// Allows us to quickly get the next state from the current state.
    /// </summary>
    /// <returns>The state to progress to</returns>
    private ResultsScreenCOOPState GetState()
    {
        // Maps the current stage to the next and changes nothing itself, so callers pair it with
        // SetState. Example: in Unlocks, with a key rank-up and the final mission done, the first
        // advance gives KeyRankUp and the next gives EndGameFlow.
        switch (m_currentResultsScreenState)
        {
            case ResultsScreenCOOPState.Objectives:
                return ResultsScreenCOOPState.Score;

            case ResultsScreenCOOPState.Score:
                return ResultsScreenCOOPState.Unlocks;

            case ResultsScreenCOOPState.Unlocks:

                // If we have a key rank up, we go to key rank up!
                if (m_showKeyRankUp)
                {
                    // The key rank-up comes before the final-mission check, so a player with both
                    // sees the rank-up screen first.
                    return ResultsScreenCOOPState.KeyRankUp;
                }

                // Check if we should end the game
                if (m_finalMissionCompleted)
                {
                    return ResultsScreenCOOPState.EndGameFlow;
                }

                // Go to the safehouse
                return ResultsScreenCOOPState.ReturnToSafeHouse;

            case ResultsScreenCOOPState.KeyRankUp:
                // Check if we should end the game
                if (m_finalMissionCompleted)
                {
                    return ResultsScreenCOOPState.EndGameFlow;
                }

                // Go to the safehouse
                return ResultsScreenCOOPState.ReturnToSafeHouse;

            default:
                // Init, ReturnToSafeHouse and EndGameFlow all lead to ReturnToSafeHouse. From
                // ReturnToSafeHouse, SetState ignores the request. From EndGameFlow, it leaves for
                // the safe house.
                return ResultsScreenCOOPState.ReturnToSafeHouse;
        }
    }

    /// <summary>
    /// Interface for UI screens - this allows this screen to be skipped.
    /// </summary>
    public void Advance()
    {
        // Public way to move to the next stage. Start hands it to the helper's final-mission
        // check, and it advances exactly as the input handlers do.
        SetState(GetState());
    }

    #endregion

    #region  Animation Coroutines

    /// <summary>
    /// Waits for time amount of seconds to show the next.
    /// </summary>
    /// <param name="time">Wait Length</param>
    /// <returns>IEnumerator</returns>
    private IEnumerator WaitForTime(float time)
    {
        // realtimeSinceStartup is not affected by Time.timeScale, so the pacing keeps running
        // while the game is paused. The start time is stored in a field shared by every wait.
        // Waits run one after another through yield, and each overwrites the field when it begins.
        m_startedWaitingTime = Time.realtimeSinceStartup;

        // Make it skippable. Check before wait and in loop.
        while (m_animationInProgress && Time.realtimeSinceStartup < (m_startedWaitingTime + time))
        {
            // The loop also ends as soon as a skip clears m_animationInProgress. With a time of
            // zero, as with the zero delays, the first check fails and no frame is yielded inside.
            // Example: a 0.15 s wait started at 10.00 keeps yielding until real time reaches
            // 10.15.
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Pre-Sets up the Objective Panel with scores.
    /// </summary>
    private void SetupObjectivePanel()
    {
        // If already setup, do not re-setup.
        if (!m_hasSetup)
        {
            // Panels past the secondary-objective count are hidden. For example, five panels and
            // three objectives fill indices 0 to 2 and hide 3 and 4.
            int numOptionalSoFar = m_MVTObjectivesPanels.Length;
            int totalMVTobj = m_scoreTracking.GetNumberOfObjectives(PlayerScoreTracking.ObjectiveType.Secondary);

            // Setup the secondary banners and hide unused ones
            for (int i = 0; i < totalMVTobj; i++)
            {
                // Setup the Secondary Banners.
                m_MVTObjectivesPanels[i].PopulateObjectivesResultPanel(m_scoreTracking, PlayerScoreTracking.ObjectiveType.Secondary, i);
            }
            for (int i = totalMVTobj; i < numOptionalSoFar; i++)
            {
                m_MVTObjectivesPanels[i].gameObject.SetActive(false);
            }

            // Setup the jobs panels
            JobSet localJobSet = m_jobsSystem.GetJobsForPlayer(m_localLeadPlayer.PlayerNumber);
            JobSet otherJobSet = m_jobsSystem.GetJobsForPlayer(m_otherPlayer.PlayerNumber);
            // Jobs are paired by index between the two players, and a pair is shown only when both
            // names match. An index past the available panels is logged and skipped. A name
            // mismatch only logs, and that panel is left unpopulated.
            for (int i = 0; i < localJobSet.m_jobs.Length; i++)
            {
                // Make sure we have enought space
                if (i < m_jobsPanels.Length)
                {
                    // If names are the same, we're looking at the same job and the prompt/animations should be the same
                    if (localJobSet.m_jobs[i].m_UndertakingName.Equals(otherJobSet.m_jobs[i].m_UndertakingName))
                    {
                        m_jobsPanels[i].PopulateJobResultPanel(localJobSet.m_jobs[i], otherJobSet.m_jobs[i]);

                        // Determine who earned the job (so jobs completed in previous reruns do not get attributed to other player)
                        if (localJobSet.m_jobs[i].Completed || localJobSet.m_jobs[i].PreviouslyCompleted)
                        {
                            // Either call, or both, can run for one panel: true for the lead
                            // player's completion and false for the other player's. A job finished
                            // in an earlier run counts just as one finished now does.
                            m_jobsPanels[i].SetPlayerCompleted(true);
                        }
                        if (otherJobSet.m_jobs[i].Completed || otherJobSet.m_jobs[i].PreviouslyCompleted)
                        {
                            m_jobsPanels[i].SetPlayerCompleted(false);
                        }
                    }
                    else
                    {
                        Debug.Log("Player jobsSet out of sync! Objective screen is broken and probably showing incorrect data");
                    }
                }
                else
                {
                    Debug.LogError("Not enough slots for all jobs", this);
                }
            }

            m_hasSetup = true;
        }
    }

    private void InstantPopulateObjectivePanel()
    {
        // Draws the objectives panels in their final state with no waits or sounds, for the skip
        // path. Setup runs first unless the animated path already did it.
        int totalMVTobj = m_scoreTracking.GetNumberOfObjectives(PlayerScoreTracking.ObjectiveType.Secondary);
        JobSet localJobSet = m_jobsSystem.GetJobsForPlayer(m_localLeadPlayer.PlayerNumber);

        // Setup the locations for all of them first
        SetupObjectivePanel();
        
        // HVT
        if (m_HVTBoxAnimator)
        {
            m_HVTBoxAnimator.gameObject.SetActive(true);
            // DisableAnimator sends SkipToEnd to an animator that is running, or keeps one that is
            // off or inactive disabled. Either way the element ends up shown without playing
            // through its animation.
            DisableAnimator(m_HVTBoxAnimator);
        }

        if (m_HVTObjectivePanelTitleAnimator != null)
        {
            m_HVTObjectivePanelTitleAnimator.gameObject.SetActive(true);
            DisableAnimator(m_HVTObjectivePanelTitleAnimator);
        }

        // Population
        m_HVTObjectivePanel.ShowCompleteStatus(true, true);

        
        // MVT
        if (m_MVTBoxAnimator)
        {
            m_MVTBoxAnimator.gameObject.SetActive(true);
            DisableAnimator(m_MVTBoxAnimator);
        }

        if (m_MVTObjectivePanelTitleAnimator != null)
        {
            m_MVTObjectivePanelTitleAnimator.gameObject.SetActive(true);
            DisableAnimator(m_MVTObjectivePanelTitleAnimator);
        }

        // Population
        for (int i = 0; i < totalMVTobj; i++)
        {
            // Completion is shown with the instant flag set, matching what the animated path does
            // after a skip.
            m_MVTObjectivesPanels[i].ShowCompleteStatus(true, true);
        }

        // Jobs
        if (m_jobsBoxAnimator != null)
        {
            m_jobsBoxAnimator.gameObject.SetActive(true);
            DisableAnimator(m_jobsBoxAnimator);
        }

        if (m_JobsPanelTitleAnimator != null)
        {
            m_JobsPanelTitleAnimator.gameObject.SetActive(true);
            DisableAnimator(m_JobsPanelTitleAnimator);
        }

        // Population
        for (int i = 0; i < localJobSet.m_jobs.Length && i < m_jobsPanels.Length; i++)
        {
            // Bounded by both the lead player's job count and the panel count, like the animated
            // loop.
            m_jobsPanels[i].ShowCompleteStatus(true, true);
        }
    }

    /// <summary>
    /// Sets the Objective Panel with scores.
    /// </summary>
    private IEnumerator PopulateObjectivesPanel()
    {
        // Show all HVT info.
        m_HVTObjectivePanel.PopulateObjectivesResultPanel(m_scoreTracking, PlayerScoreTracking.ObjectiveType.Primary, 0);

        // Only Optional Objectives in scenes are Secondary Types, not Jobs.
        int numOptionalSoFar = m_MVTObjectivesPanels.Length;
        int totalMVTobj = m_scoreTracking.GetNumberOfObjectives(PlayerScoreTracking.ObjectiveType.Secondary);

        // Example: four secondary objectives and three panels logs an error and reveals only three
        // rows.
        if (totalMVTobj > numOptionalSoFar)
        {
            Debug.LogError("Not enough slots for all secondary objectives", this);
            totalMVTobj = numOptionalSoFar;
        }

        // Get Jobs.
        JobSet localJobSet = m_jobsSystem.GetJobsForPlayer(m_localLeadPlayer.PlayerNumber);

        // Setup fills the panels before anything is revealed. ShowCompleteStatus below then only
        // displays results already written into them.
        SetupObjectivePanel();

        // Wait to kick it off.
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));
        
        // HVT
        if (m_HVTBoxAnimator)
        {
            m_HVTBoxAnimator.gameObject.SetActive(true);
            // The element is shown either way. Its animator runs only while animating, so after a
            // skip it is left switched off.
            m_HVTBoxAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_HVTBoxAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        if (m_HVTObjectivePanelTitleAnimator != null)
        {
            m_HVTObjectivePanelTitleAnimator.gameObject.SetActive(true);
            m_HVTObjectivePanelTitleAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_HVTObjectivePanelTitleAnimator);

            PlaySound(UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        // Check the completion status of the HVT. Objectives has been completed already. Just display it.
        m_HVTObjectivePanel.ShowCompleteStatus(m_animationInProgress, false);
        // The primary-objective sound plays only when that objective was completed. PlaySound is
        // silent after a skip in any case.
        if(m_HVTObjectivePanel.Completed)
        {
            PlaySound(UI_AudioPlayer.UISound.ResPrimaryObjective);
        }
        // Recording the panel's own animators lets the skip pass at the end fast-forward them too.
        m_animatorsActived.AddRange(m_HVTObjectivePanel.m_animators);
        
        PlaySound(UI_AudioPlayer.UISound.ResCheckBoxSwipeIn);
        // With the constants as set, the pause after the primary objective is 0.15 s, because both
        // added delays are zero.
        yield return StartCoroutine(WaitForTime(m_objectiveWaitDisplayTime + m_delayBetweenMenuCatagories));
        
        // MVT
        if (m_MVTBoxAnimator)
        {
            m_MVTBoxAnimator.gameObject.SetActive(true);
            m_MVTBoxAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_MVTBoxAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        if (m_MVTObjectivePanelTitleAnimator != null)
        {
            m_MVTObjectivePanelTitleAnimator.gameObject.SetActive(true);
            m_MVTObjectivePanelTitleAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_MVTObjectivePanelTitleAnimator);

            PlaySound(UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        // Populate the MVT, HVT is only one thing.
        for (int i = 0; i < totalMVTobj; i++)
        {
            // Check the completion status of the MVT. Objectives has been completed already. Just display it.
            m_MVTObjectivesPanels[i].ShowCompleteStatus(m_animationInProgress, false);
            if (m_MVTObjectivesPanels[i].Completed)
            {
                PlaySound(UI_AudioPlayer.UISound.ResSecObjectiveChall);
            }
            m_animatorsActived.AddRange(m_MVTObjectivesPanels[i].m_animators);

            m_startedWaitingTime = Time.realtimeSinceStartup;
            PlaySound(UI_AudioPlayer.UISound.ResCheckBoxSwipeIn);
            // With n secondary rows, this section takes about n × 0.15 s of real time while
            // animating. For example, three rows take about 0.45 s.
            yield return StartCoroutine(WaitForTime(m_objectiveWaitDisplayTime));
        }

        yield return StartCoroutine(WaitForTime(m_delayBetweenMenuCatagories));

        // Jobs
        if (m_jobsBoxAnimator != null)
        {
            m_jobsBoxAnimator.gameObject.SetActive(true);
            m_jobsBoxAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_jobsBoxAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        if (m_JobsPanelTitleAnimator != null)
        {
            m_JobsPanelTitleAnimator.gameObject.SetActive(true);
            m_JobsPanelTitleAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_JobsPanelTitleAnimator);

            PlaySound(UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        // Populate the Jobs
        for (int i = 0; i < localJobSet.m_jobs.Length && i < m_jobsPanels.Length; i++)
        {
            // Check the completion status of the Jobs. Jobs has been completed already. Just display it.
            m_jobsPanels[i].ShowCompleteStatus(m_animationInProgress, false);
            if (m_jobsPanels[i].Completed)
            {
                PlaySound(UI_AudioPlayer.UISound.ResSecObjectiveChall);
            }
            m_animatorsActived.AddRange(m_jobsPanels[i].m_animators);

            m_startedWaitingTime = Time.realtimeSinceStartup;
            PlaySound(UI_AudioPlayer.UISound.ResCheckBoxSwipeIn);
            yield return StartCoroutine(WaitForTime(m_objectiveWaitDisplayTime));
        }

        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        // After a skip, each recorded animator that is still enabled and active is pushed to its
        // end. While animating, they are left to finish on their own.
        if (!m_animationInProgress)
        {
            // End All instances animation.
            foreach (Animator currentAnimator in m_animatorsActived)
            {
                if (currentAnimator.enabled && currentAnimator.gameObject.activeInHierarchy)
                {
                    currentAnimator.SetBool("SkipToEnd", true);
                }
            }
        }

        // Advances to Score, which starts the score coroutine.
        SetState(GetState());
    }

    /// <summary>
    /// Sets the Score Panel with data.
    /// </summary>
    private void InstantPopulateScorePanel()
    {
        // LocalPlayer
        if (m_localLeadPlayerScoreBoxAnimator != null)
        {
            m_localLeadPlayerScoreBoxAnimator.gameObject.SetActive(true);
            DisableAnimator(m_localLeadPlayerScoreBoxAnimator);
        }

        // Set up the animators
        foreach (Animator anim in m_localLeadPlayerScoreTitleAnimators)
        {
            anim.gameObject.SetActive(true);
            DisableAnimator(anim);
        }

        m_localLeadPlayerCreditsIconAnimator.gameObject.SetActive(true);
        DisableAnimator(m_localLeadPlayerCreditsIconAnimator);
        // Each total has a wide and a narrow text variant, and only the one matching the value is
        // shown, split at 1000. Example: 999 credits shows the under-1000 variant, and 1000 shows
        // the other one.
        int creditsTotal = m_scoreTracking.GetTotalCredits(m_localLeadPlayer.PlayerNumber, m_missionSuccessful);
        if (creditsTotal >= 1000)
        {
            m_localLeadPlayerCreditsTextAnimator.gameObject.SetActive(true);
            DisableAnimator(m_localLeadPlayerCreditsTextAnimator);
        }
        else
        {
            m_localLeadPlayerCreditsTextLessthan1000Animator.gameObject.SetActive(true);
            DisableAnimator(m_localLeadPlayerCreditsTextLessthan1000Animator);
        }

        // Make sure we have a maximum value
        m_localLeadPlayerTotalCreditsText.SetInteger(0.0f, creditsTotal);
        // Both variants receive the value with a lerp time of zero, so whichever one is visible
        // shows the final number at once.
        m_localLeadPlayerTotalCreditsLessThan1000Text.SetInteger(0.0f, creditsTotal);

        m_localLeadPlayerXPIconAnimator.gameObject.SetActive(true);
        DisableAnimator(m_localLeadPlayerXPIconAnimator);
        int xpTotal = m_scoreTracking.GetTotalXP(m_localLeadPlayer.PlayerNumber);
        if (xpTotal >= 1000)
        {
            m_localLeadPlayerXPTextsAnimator.gameObject.SetActive(true);
            DisableAnimator(m_localLeadPlayerXPTextsAnimator);
        }
        else
        {
            m_localLeaderPlayerXPTextLessThan1000Animator.gameObject.SetActive(true);
            DisableAnimator(m_localLeaderPlayerXPTextLessThan1000Animator);
        }

        m_localLeadPlayerTotalXPText.SetInteger(0.0f, xpTotal);
        m_localLeadPlayerTotalXPLessThan1000Text.SetInteger(0.0f, xpTotal);

        // Show the total score at the bottom
        if (m_localLeadPlayerScoreTextAnimator != null)
        {
            m_localLeadPlayerScoreTextAnimator.gameObject.SetActive(true);
            DisableAnimator(m_localLeadPlayerScoreTextAnimator);
        }
        // A negative money total is shown as zero.
        int totalMoney = CapValueNotNegative(m_scoreTracking.GetTotalMoney(m_localLeadPlayer.PlayerNumber));
        m_localLeadPlayerTotalScoreText.SetInteger(0.0f, totalMoney);

        // OtherPlayer
        if (m_otherPlayerScoreBoxAnimator != null)
        {
            m_otherPlayerScoreBoxAnimator.gameObject.SetActive(true);
            DisableAnimator(m_otherPlayerScoreBoxAnimator);
        }

        // Set up the animators
        foreach (Animator anim in m_otherPlayerScoreTitleAnimators)
        {
            anim.gameObject.SetActive(true);
            DisableAnimator(anim);
        }

        m_otherPlayerCreditsIconAnimator.gameObject.SetActive(true);
        DisableAnimator(m_otherPlayerCreditsIconAnimator);
        // The other player's block mirrors the lead player's, using the other player's number and
        // the same mission-success flag.
        int otherPlayerCreditsTotal = m_scoreTracking.GetTotalCredits(m_otherPlayer.PlayerNumber, m_missionSuccessful);
        if (otherPlayerCreditsTotal >= 1000)
        {
            m_otherPlayerCreditsTextAnimator.gameObject.SetActive(true);
            DisableAnimator(m_otherPlayerCreditsTextAnimator);
        }
        else
        {
            m_otherPlayerCreditsTextLessthan1000Animator.gameObject.SetActive(true);
            DisableAnimator(m_otherPlayerCreditsTextLessthan1000Animator);
        }

        // Make sure we have a maximum value
        m_otherPlayerTotalCreditsText.SetInteger(0.0f, otherPlayerCreditsTotal);
        m_otherPlayerTotalCreditsLessThan1000Text.SetInteger(0.0f, otherPlayerCreditsTotal);

        m_otherPlayerXPIconAnimator.gameObject.SetActive(true);
        DisableAnimator(m_otherPlayerXPIconAnimator);
        int otherPlayerXPTotal = m_scoreTracking.GetTotalXP(m_otherPlayer.PlayerNumber);
        if (otherPlayerXPTotal >= 1000)
        {
            m_otherPlayerXPTextsAnimator.gameObject.SetActive(true);
            DisableAnimator(m_otherPlayerXPTextsAnimator);
        }
        else
        {
            m_otherPlayerXPTextLessThan1000Animator.gameObject.SetActive(true);
            DisableAnimator(m_otherPlayerXPTextLessThan1000Animator);
        }

        m_otherPlayerTotalXPText.SetInteger(0.0f, otherPlayerXPTotal);
        m_otherPlayerTotalXPLessThan1000Text.SetInteger(0.0f, otherPlayerXPTotal);

        // Show the total score at the bottom
        if (m_otherPlayerScoreTextAnimator != null)
        {
            m_otherPlayerScoreTextAnimator.gameObject.SetActive(true);
            DisableAnimator(m_otherPlayerScoreTextAnimator);
        }
        int otherPlayerTotalMoney = CapValueNotNegative(m_scoreTracking.GetTotalMoney(m_otherPlayer.PlayerNumber));
        m_otherPlayerTotalScoreText.SetInteger(0.0f, otherPlayerTotalMoney);

    }

    /// <summary>
    /// Sets up the Score Panel with data.
    /// </summary>
    private IEnumerator PopulateScorePanel()
    {
        List<Animator> scoreAnimators = new List<Animator>();
        // Short wait at the start of the score animation
        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        // LocalPlayer
        if (m_localLeadPlayerScoreBoxAnimator != null)
        {
            m_localLeadPlayerScoreBoxAnimator.gameObject.SetActive(true);
            m_localLeadPlayerScoreBoxAnimator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_localLeadPlayerScoreBoxAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        // Set up the animators
        foreach (Animator anim in m_localLeadPlayerScoreTitleAnimators)
        {
            anim.gameObject.SetActive(true);
            anim.enabled = m_animationInProgress;
            scoreAnimators.Add(anim);
        }

        PlaySound(UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        // Display the credits stage
        PlaySound(UI_AudioPlayer.UISound.ResCashRankSwipeIn);
        m_localLeadPlayerCreditsIconAnimator.gameObject.SetActive(true);
        m_localLeadPlayerCreditsIconAnimator.enabled = m_animationInProgress;
        scoreAnimators.Add(m_localLeadPlayerCreditsIconAnimator);

        // Credits are asked for with the mission-success flag. The XP total below is read without
        // it.
        int creditsTotal = m_scoreTracking.GetTotalCredits(m_localLeadPlayer.PlayerNumber, m_missionSuccessful);
        if (creditsTotal >= 1000)
        {

            m_localLeadPlayerCreditsTextAnimator.gameObject.SetActive(true);
            m_localLeadPlayerCreditsTextAnimator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_localLeadPlayerCreditsTextAnimator);
        }
        else
        {
            m_localLeadPlayerCreditsTextLessthan1000Animator.gameObject.SetActive(true);
            m_localLeadPlayerCreditsTextLessthan1000Animator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_localLeadPlayerCreditsTextLessthan1000Animator);
        }

        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        // Make sure we have a maximum value
        float lerpTime = m_animationInProgress ? m_creditsCountupTime : 0.0f;
        
        // lerpTime is fixed once, when the credits stage is reached: 2 s while animating, 0 after
        // a skip. If a skip comes later, this coroutine is stopped and the instant path calls
        // SetInteger on the same texts again with zero time.
        m_localLeadPlayerTotalCreditsText.SetInteger(lerpTime, creditsTotal);
        m_localLeadPlayerTotalCreditsLessThan1000Text.SetInteger(lerpTime, creditsTotal);
        // The counter sound plays only for a positive total, so zero credits stay silent.
        if (creditsTotal > 0)
        {
            PlaySound(UI_AudioPlayer.UISound.ResCashRankCounter);
        }

        // Display the credits stage
        PlaySound(UI_AudioPlayer.UISound.ResCashRankSwipeIn);
        m_localLeadPlayerXPIconAnimator.gameObject.SetActive(true);
        m_localLeadPlayerXPIconAnimator.enabled = m_animationInProgress;
        scoreAnimators.Add(m_localLeadPlayerXPIconAnimator);

        int xpTotal = m_scoreTracking.GetTotalXP(m_localLeadPlayer.PlayerNumber);
        if (xpTotal >= 1000)
        {
            m_localLeadPlayerXPTextsAnimator.gameObject.SetActive(true);
            m_localLeadPlayerXPTextsAnimator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_localLeadPlayerXPTextsAnimator);
        }
        else
        {
            m_localLeaderPlayerXPTextLessThan1000Animator.gameObject.SetActive(true);
            m_localLeaderPlayerXPTextLessThan1000Animator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_localLeaderPlayerXPTextLessThan1000Animator);
        }

        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        m_localLeadPlayerTotalXPText.SetInteger(lerpTime, xpTotal);
        m_localLeadPlayerTotalXPLessThan1000Text.SetInteger(lerpTime, xpTotal);
        if (xpTotal > 0)
        {
            PlaySound(UI_AudioPlayer.UISound.ResCashRankCounter);
        }

        // Show the total score at the bottom
        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        if (m_localLeadPlayerScoreTextAnimator != null)
        {
            m_localLeadPlayerScoreTextAnimator.gameObject.SetActive(true);
            m_localLeadPlayerScoreTextAnimator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_localLeadPlayerScoreTextAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        // Example: a tracked money total of -300 is shown as 0 and plays no total-score sound.
        int totalMoney = CapValueNotNegative(m_scoreTracking.GetTotalMoney(m_localLeadPlayer.PlayerNumber));
        if (totalMoney > 0)
        {
            PlaySound(UI_AudioPlayer.UISound.ResTotalScore);
        }
        m_localLeadPlayerTotalScoreText.SetInteger(lerpTime, totalMoney);

        // OtherPlayer
        if (m_otherPlayerScoreBoxAnimator != null)
        {
            m_otherPlayerScoreBoxAnimator.gameObject.SetActive(true);
            m_otherPlayerScoreBoxAnimator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_localLeadPlayerScoreBoxAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        // Set up the animators
        foreach (Animator anim in m_otherPlayerScoreTitleAnimators)
        {
            anim.gameObject.SetActive(true);
            anim.enabled = m_animationInProgress;
            scoreAnimators.Add(anim);
        }

        PlaySound(UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));
        // Display the credits stage
        PlaySound(UI_AudioPlayer.UISound.ResCashRankSwipeIn);
        m_otherPlayerCreditsIconAnimator.gameObject.SetActive(true);
        m_otherPlayerCreditsIconAnimator.enabled = m_animationInProgress;
        scoreAnimators.Add(m_otherPlayerCreditsIconAnimator);

        // The other player's block repeats the lead player's sequence and timing, with the same
        // lerpTime chosen above.
        int otherPlayerCreditsTotal = m_scoreTracking.GetTotalCredits(m_otherPlayer.PlayerNumber, m_missionSuccessful);
        if (otherPlayerCreditsTotal >= 1000)
        {

            m_otherPlayerCreditsTextAnimator.gameObject.SetActive(true);
            m_otherPlayerCreditsTextAnimator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_otherPlayerCreditsTextAnimator);
        }
        else
        {
            m_otherPlayerCreditsTextLessthan1000Animator.gameObject.SetActive(true);
            m_otherPlayerCreditsTextLessthan1000Animator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_otherPlayerCreditsTextLessthan1000Animator);
        }

        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        m_otherPlayerTotalCreditsText.SetInteger(lerpTime, otherPlayerCreditsTotal);
        m_otherPlayerTotalCreditsLessThan1000Text.SetInteger(lerpTime, otherPlayerCreditsTotal);
        if (otherPlayerCreditsTotal > 0)
        {
            PlaySound(UI_AudioPlayer.UISound.ResCashRankCounter);
        }

        // Display the credits stage
        PlaySound(UI_AudioPlayer.UISound.ResCashRankSwipeIn);
        m_otherPlayerXPIconAnimator.gameObject.SetActive(true);
        m_otherPlayerXPIconAnimator.enabled = m_animationInProgress;
        scoreAnimators.Add(m_otherPlayerXPIconAnimator);

        int otherPlayerXPTotal = m_scoreTracking.GetTotalXP(m_otherPlayer.PlayerNumber);
        if (otherPlayerXPTotal >= 1000)
        {
            m_otherPlayerXPTextsAnimator.gameObject.SetActive(true);
            m_otherPlayerXPTextsAnimator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_otherPlayerXPTextsAnimator);
        }
        else
        {
            m_otherPlayerXPTextLessThan1000Animator.gameObject.SetActive(true);
            m_otherPlayerXPTextLessThan1000Animator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_otherPlayerXPTextLessThan1000Animator);
        }

        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        m_otherPlayerTotalXPText.SetInteger(lerpTime, otherPlayerXPTotal);
        m_otherPlayerTotalXPLessThan1000Text.SetInteger(lerpTime, otherPlayerXPTotal);
        if (otherPlayerXPTotal > 0)
        {
            PlaySound(UI_AudioPlayer.UISound.ResCashRankCounter);
        }

        // Show the total score at the bottom
        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        if (m_otherPlayerScoreTextAnimator != null)
        {
            m_otherPlayerScoreTextAnimator.gameObject.SetActive(true);
            m_otherPlayerScoreTextAnimator.enabled = m_animationInProgress;
            scoreAnimators.Add(m_otherPlayerScoreTextAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeCreditsAnimates));

        int otherPlayerTotalMoney = CapValueNotNegative(m_scoreTracking.GetTotalMoney(m_otherPlayer.PlayerNumber));
        if (otherPlayerTotalMoney > 0)
        {
            PlaySound(UI_AudioPlayer.UISound.ResTotalScore);
        }
        m_otherPlayerTotalScoreText.SetInteger(lerpTime, otherPlayerTotalMoney);

        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));


        // After a skip, the shared list of recorded animators is fast-forwarded, as at the end of
        // the objectives coroutine.
        if (!m_animationInProgress)
        {
            // End All instances animation.
            foreach (Animator currentAnimator in m_animatorsActived)
            {
                if (currentAnimator.enabled && currentAnimator.gameObject.activeInHierarchy)
                {
                    currentAnimator.SetBool("SkipToEnd", true);
                }
            }
        }

        // Advances to Unlocks, which starts the unlocks coroutine.
        SetState(GetState());
    }

    /// <summary>
    /// Sets the Unlocks Panel - No Animation
    /// </summary>
    private void InstantPopulateUnlocksPanel()
    {
        /* Set up the unlocks for the local player */
        // Quick error checks
        if (!m_localLeadPlayer.PlayerNumber.IsValid())
        {
            // Any failed check logs and returns. The other player's checks run before either
            // player is drawn, so one missing profile leaves both unlock panels as they were.
            Debug.LogError("Mission Summary screen doesn't have NP details for player " + m_localLeadPlayer.PlayerNumber.ToString(), this);
            return;
        }
        PlayerProfile localLeadProfile = m_localLeadPlayer.PlayerStats.Profile;
        if (localLeadProfile == null)
        {
            Debug.LogError("Mission Summary screen couldn't get profile for player " + m_localLeadPlayer.PlayerNumber.ToString(), this);
            return;
        }

        // Quick error checks
        if (!m_otherPlayer.PlayerNumber.IsValid())
        {
            Debug.LogError("Mission Summary screen doesn't have NP details for player " + m_otherPlayer.PlayerNumber.ToString(), this);
            return;
        }
        PlayerProfile otherProfile = m_otherPlayer.PlayerStats.Profile;
        if (otherProfile == null)
        {
            Debug.LogError("Mission Summary screen couldn't get profile for player " + m_otherPlayer.PlayerNumber.ToString(), this);
            return;
        }

        // localPlayer
        PlayerScoreTracking.Tier localLeadPlayerRank = m_localLeadPlayer.PlayerStats.GetCurrentTier();
        // New tiers are read from the player's profile against the current tier. Their count
        // decides below whether this counts as a rank-up.
        HashSet<PlayerScoreTracking.Tier> localLeadPlayerTier = m_missionSummaryHelper.GetNewTiersForPlayer(localLeadProfile, localLeadPlayerRank);
        List<ItemKing.Item> localLeadPlayerunlockedItems = m_missionSummaryHelper.GetUnlockItemsForPlayer(localLeadPlayerTier, localLeadPlayerRank, false);
        bool localLeadPlayerNewMissionsUnlocked = m_missionSummaryHelper.GetAndSetNewMissionsUnlockedForPlayer(m_missionDB, m_localLeadPlayer, localLeadProfile);
        bool localLeadPlayerArtifactCollected = m_missionSummaryHelper.GetArtifactCollectedForPlayer(m_localLeadPlayer);

        // OtherPlayer
        PlayerScoreTracking.Tier otherPlayerRank = m_otherPlayer.PlayerStats.GetCurrentTier();
        HashSet<PlayerScoreTracking.Tier> otherPlayerTier = m_missionSummaryHelper.GetNewTiersForPlayer(otherProfile, otherPlayerRank);
        List<ItemKing.Item> otherPlayerunlockedItems = m_missionSummaryHelper.GetUnlockItemsForPlayer(otherPlayerTier, otherPlayerRank, false);
        bool otherPlayerNewMissionsUnlocked = m_missionSummaryHelper.GetAndSetNewMissionsUnlockedForPlayer(m_missionDB, m_otherPlayer, otherProfile);
        bool otherPlayerArtifactCollected = m_missionSummaryHelper.GetArtifactCollectedForPlayer(m_otherPlayer);


        // Display the box
        if (m_localLeadPlayerItemBoxAnimator != null)
        {
            m_localLeadPlayerItemBoxAnimator.gameObject.SetActive(true);
            DisableAnimator(m_localLeadPlayerItemBoxAnimator);
        }

        // Worked cases: new tiers and a tier above Tier0 give a rank-up. No new tiers at Tier14
        // hides the rank information entirely. No new tiers below Tier14 shows the next tier's
        // items instead.
        bool playerRankedUp = localLeadPlayerTier.Count > 0 && localLeadPlayerRank != PlayerScoreTracking.Tier.Tier0;
        bool displayRankInformation = localLeadPlayerTier.Count > 0 || localLeadPlayerRank != PlayerScoreTracking.Tier.Tier14;

        // If necessary, show the ranked up panel
        if (playerRankedUp)
        {
            // The instant path leaves the rank-up banner and icon hidden, so the skipped screen
            // goes straight to the titles and items rather than the banner.
            m_localLeadPlayerItemsPanelRankUpAnimator.gameObject.SetActive(false);
            DisableAnimator(m_localLeadPlayerItemsPanelRankUpAnimator);

            // Check for aria achievement
            m_missionSummaryHelper.FireRankUpStatEvent(m_localLeadPlayer);

            m_localLeadPlayerItemsPanelRankUpAnimator.gameObject.SetActive(false);

            m_localLeadPlayerRankUpIconAnimator.gameObject.SetActive(false);
            DisableAnimator(m_localLeadPlayerRankUpIconAnimator);
        }

        // Check for aria achievement
        if (playerRankedUp && !m_animationInProgress)
        {
            m_missionSummaryHelper.FireRankUpStatEvent(m_localLeadPlayer);
        }


        // If necessary, show the ranked up panel
        if (displayRankInformation)
        {
            foreach (Animator anim in m_localLeadPlayerItemTitleAnimator)
            {
                anim.gameObject.SetActive(true);
                DisableAnimator(anim);
            }
        }


        // display if necessary
        if (playerRankedUp)
        {
            // The description combines the unlocked items, whether new missions opened and whether
            // an artifact was collected. The items panel is shown with its flag set to true, where
            // the animated path passes false.
            m_localLeadPlayerDescriptionText.text = m_missionSummaryHelper.GetUnlockedString(localLeadPlayerunlockedItems, localLeadPlayerNewMissionsUnlocked, localLeadPlayerArtifactCollected);
            m_localLeadPlayerUnlocksPanel.Show(localLeadPlayerunlockedItems, true);
            // Called only on the rank-up branch, after the unlocked items are shown.
            m_missionSummaryHelper.SetNewTiersNotified(localLeadProfile, localLeadPlayerTier);
        }
        else if (localLeadPlayerRank != PlayerScoreTracking.Tier.Tier14) // Has not reached the max ranked reached yet.
        {
            m_localLeadPlayerDescriptionText.text = LocalisationSystem.GetText(LocalisationID.HEADING_AVAILABLE_SOON);
            HashSet<PlayerScoreTracking.Tier> notRankUpTier = new HashSet<PlayerScoreTracking.Tier>();
            // Adding one to the enum gives the tier after the current one. The true flag asks
            // GetUnlockItemsForPlayer for this preview list rather than the unlocked one.
            notRankUpTier.Add(localLeadPlayerRank + 1);
            List<ItemKing.Item> notRankedUpItems = m_missionSummaryHelper.GetUnlockItemsForPlayer(notRankUpTier, localLeadPlayerRank, true);
            m_localLeadPlayerUnlocksPanel.Show(notRankedUpItems, true);
        }
        /* ----------------------- end local player ----------------------------*/


        /* Set up the unlocks for the Other player */
        // Display the box
        if (m_otherPlayerItemBoxAnimator != null)
        {
            m_otherPlayerItemBoxAnimator.gameObject.SetActive(true);
            DisableAnimator(m_otherPlayerItemBoxAnimator);
        }

        // The same two flags are reused and recomputed for the other player with the same rules.
        playerRankedUp = otherPlayerTier.Count > 0 && otherPlayerRank != PlayerScoreTracking.Tier.Tier0;
        displayRankInformation = otherPlayerTier.Count > 0 || otherPlayerRank != PlayerScoreTracking.Tier.Tier14;

        // If necessary, show the ranked up panel
        if (playerRankedUp)
        {
            m_otherPlayerItemsPanelRankUpAnimator.gameObject.SetActive(false);
            DisableAnimator(m_otherPlayerItemsPanelRankUpAnimator);

            // Check for aria achievement
            m_missionSummaryHelper.FireRankUpStatEvent(m_otherPlayer);

            m_otherPlayerItemsPanelRankUpAnimator.gameObject.SetActive(false);

            m_otherPlayerRankUpIconAnimator.gameObject.SetActive(false);
            DisableAnimator(m_otherPlayerRankUpIconAnimator);
        }

        // Check for aria achievement
        if (playerRankedUp && !m_animationInProgress)
        {
            m_missionSummaryHelper.FireRankUpStatEvent(m_otherPlayer);
        }

        // If necessary, show the ranked up panel
        if (displayRankInformation)
        {
            foreach (Animator anim in m_otherPlayerItemTitleAnimator)
            {
                anim.gameObject.SetActive(true);
                DisableAnimator(anim);
            }
        }

        // display if necessary
        if (playerRankedUp)
        {
            m_otherPlayerDescriptionText.text = m_missionSummaryHelper.GetUnlockedString(otherPlayerunlockedItems, otherPlayerNewMissionsUnlocked, otherPlayerArtifactCollected);
            m_otherPlayerUnlocksPanel.Show(otherPlayerunlockedItems, true);
            m_missionSummaryHelper.SetNewTiersNotified(otherProfile, otherPlayerTier);
        }
        else if (otherPlayerRank != PlayerScoreTracking.Tier.Tier14) // Has not reached the max ranked reached yet.
        {
            m_otherPlayerDescriptionText.text = LocalisationSystem.GetText(LocalisationID.HEADING_AVAILABLE_SOON);
            HashSet<PlayerScoreTracking.Tier> notRankUpTier = new HashSet<PlayerScoreTracking.Tier>();
            notRankUpTier.Add(otherPlayerRank + 1);
            List<ItemKing.Item> notRankedUpItems = m_missionSummaryHelper.GetUnlockItemsForPlayer(notRankUpTier, otherPlayerRank, true);
            m_otherPlayerUnlocksPanel.Show(notRankedUpItems, true);
        }
        /* ----------------------- end other player ----------------------------*/
    }

    /// <summary>
    /// Sets the Unlocks Panel
    /// </summary>
    private IEnumerator PopulateUnlocksPanel()
    {
        /* Set up the unlocks for the local player */
        // Quick error checks
        if (!m_localLeadPlayer.PlayerNumber.IsValid())
        {
            Debug.LogError("Mission Summary screen doesn't have NP details for player " + m_localLeadPlayer.PlayerNumber.ToString(), this);
            // A failed check ends the coroutine before the line at its end that clears
            // m_animationInProgress.
            yield break;
        }
        PlayerProfile localLeadProfile = m_localLeadPlayer.PlayerStats.Profile;
        if (localLeadProfile == null)
        {
            Debug.LogError("Mission Summary screen couldn't get profile for player " + m_localLeadPlayer.PlayerNumber.ToString(), this);
            yield break;
        }

        // Quick error checks
        if (!m_otherPlayer.PlayerNumber.IsValid())
        {
            Debug.LogError("Mission Summary screen doesn't have NP details for player " + m_otherPlayer.PlayerNumber.ToString(), this);
            yield break;
        }
        PlayerProfile otherProfile = m_otherPlayer.PlayerStats.Profile;
        if (otherProfile == null)
        {
            Debug.LogError("Mission Summary screen couldn't get profile for player " + m_otherPlayer.PlayerNumber.ToString(), this);
            yield break;
        }

        // localPlayer
        PlayerScoreTracking.Tier localLeadPlayerRank = m_localLeadPlayer.PlayerStats.GetCurrentTier();
        // Each player's data is gathered up front, before any waits, so later stages of the
        // coroutine work from this snapshot.
        HashSet<PlayerScoreTracking.Tier> localLeadPlayerTier = m_missionSummaryHelper.GetNewTiersForPlayer(localLeadProfile, localLeadPlayerRank);
        List<ItemKing.Item> localLeadPlayerunlockedItems = m_missionSummaryHelper.GetUnlockItemsForPlayer(localLeadPlayerTier, localLeadPlayerRank, false);
        bool localLeadPlayerNewMissionsUnlocked = m_missionSummaryHelper.GetAndSetNewMissionsUnlockedForPlayer(m_missionDB, m_localLeadPlayer, localLeadProfile);
        bool localLeadPlayerArtifactCollected = m_missionSummaryHelper.GetArtifactCollectedForPlayer(m_localLeadPlayer);

        // OtherPlayer
        PlayerScoreTracking.Tier otherPlayerRank = m_otherPlayer.PlayerStats.GetCurrentTier();
        HashSet<PlayerScoreTracking.Tier> otherPlayerTier = m_missionSummaryHelper.GetNewTiersForPlayer(otherProfile, otherPlayerRank);
        List<ItemKing.Item> otherPlayerunlockedItems = m_missionSummaryHelper.GetUnlockItemsForPlayer(otherPlayerTier, otherPlayerRank, false);
        bool otherPlayerNewMissionsUnlocked = m_missionSummaryHelper.GetAndSetNewMissionsUnlockedForPlayer(m_missionDB, m_otherPlayer, otherProfile);
        bool otherPlayerArtifactCollected = m_missionSummaryHelper.GetArtifactCollectedForPlayer(m_otherPlayer);


        // Display the box
        if (m_localLeadPlayerItemBoxAnimator != null)
        {
            m_localLeadPlayerItemBoxAnimator.gameObject.SetActive(true);
            m_localLeadPlayerItemBoxAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_localLeadPlayerItemBoxAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        bool playerRankedUp = localLeadPlayerTier.Count > 0 && localLeadPlayerRank != PlayerScoreTracking.Tier.Tier0;
        bool displayRankInformation = localLeadPlayerTier.Count > 0 || localLeadPlayerRank != PlayerScoreTracking.Tier.Tier14;

        // If necessary, show the ranked up panel
        if (playerRankedUp && m_animationInProgress)
        {
            // The banner-and-icon sequence runs only while animating. The banner shows for
            // m_showRankUpLength, then the rank-up sound and icon play for the same time, 2 s in
            // all with the default of 1 s.
            PlaySound(UI_AudioPlayer.UISound.ResNewItemCollected);

            m_localLeadPlayerItemsPanelRankUpAnimator.gameObject.SetActive(true);
            m_localLeadPlayerItemsPanelRankUpAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_localLeadPlayerItemsPanelRankUpAnimator);

            // Check for aria achievement
            m_missionSummaryHelper.FireRankUpStatEvent(m_localLeadPlayer);

            yield return StartCoroutine(WaitForTime(m_showRankUpLength));
            PlaySound(UI_AudioPlayer.UISound.ResRankUp);
            m_localLeadPlayerItemsPanelRankUpAnimator.gameObject.SetActive(false);

            // The icon text is the highest new tier's integer value plus one. For example, new
            // tiers with values 3 and 4 give "5".
            m_localLeadPlayerRankUpIconAnimator.gameObject.SetActive(true);
            m_localLeadPlayerRankUpIconAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_localLeadPlayerRankUpIconAnimator);

            // Set the text to the highest newly reached rank
            m_localLeadPlayerRankUpIconText.text = ((int)HighestTierInHashSet(localLeadPlayerTier) + 1).ToString();

            yield return StartCoroutine(WaitForTime(m_showRankUpLength));
        }

        // Check for aria achievement
        if (playerRankedUp && !m_animationInProgress)
        {
            // When the sequence above was skipped, the rank-up stat event fires here instead, so
            // it is raised on either path.
            m_missionSummaryHelper.FireRankUpStatEvent(m_localLeadPlayer);
        }

        // Both transitional elements are hidden whichever branch ran, before the titles and items
        // appear.
        m_localLeadPlayerRankUpIconAnimator.gameObject.SetActive(false);
        m_localLeadPlayerItemsPanelRankUpAnimator.gameObject.SetActive(false);

        // If necessary, show the ranked up panel
        if (displayRankInformation)
        {
            // Show proper heading
            if (!playerRankedUp)
            {
                // The heading sound differs between a preview of the next tier and a real rank-up.
                PlaySound(UI_AudioPlayer.UISound.ResAvailSoonSwipeIn);
            }
            else
            {
                PlaySound(UI_AudioPlayer.UISound.ResUnlockedatRank);
            }

            foreach (Animator anim in m_localLeadPlayerItemTitleAnimator)
            {
                anim.gameObject.SetActive(true);
                anim.enabled = m_animationInProgress;
                m_animatorsActived.Add(anim);
            }
        }


        // display if necessary
        if (playerRankedUp)
        {
            m_localLeadPlayerDescriptionText.text = m_missionSummaryHelper.GetUnlockedString(
                    localLeadPlayerunlockedItems, localLeadPlayerNewMissionsUnlocked, localLeadPlayerArtifactCollected);
            // The description is set before the category pause, and the items panel is shown after
            // it.
            yield return StartCoroutine(WaitForTime(m_delayBetweenMenuCatagories));

            m_localLeadPlayerUnlocksPanel.Show(localLeadPlayerunlockedItems, false);
            m_missionSummaryHelper.SetNewTiersNotified(localLeadProfile, localLeadPlayerTier);
        }
        else if (localLeadPlayerRank != PlayerScoreTracking.Tier.Tier14) // Has not reached the max ranked reached yet.
        {
            m_localLeadPlayerDescriptionText.text = LocalisationSystem.GetText(LocalisationID.HEADING_AVAILABLE_SOON);
            HashSet<PlayerScoreTracking.Tier> notRankUpTier = new HashSet<PlayerScoreTracking.Tier>();
            notRankUpTier.Add(localLeadPlayerRank + 1);
            List<ItemKing.Item> notRankedUpItems = m_missionSummaryHelper.GetUnlockItemsForPlayer(notRankUpTier, localLeadPlayerRank, true);
            yield return StartCoroutine(WaitForTime(m_delayBetweenMenuCatagories));

            m_localLeadPlayerUnlocksPanel.Show(notRankedUpItems, false);
        }

        // Give time to look at the local player's unlocks
        if (displayRankInformation)
        {
            // Holds 1 s of real time on the lead player's unlocks before the other player's box
            // appears, unless a skip cuts it short.
            yield return StartCoroutine(WaitForTime(m_showRankUpLength));
        }
        /* ----------------------- end local player ----------------------------*/


        /* Set up the unlocks for the Other player */
        // Display the box
        if (m_otherPlayerItemBoxAnimator != null)
        {
            m_otherPlayerItemBoxAnimator.gameObject.SetActive(true);
            m_otherPlayerItemBoxAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_otherPlayerItemBoxAnimator);
        }
        yield return StartCoroutine(WaitForTime(m_delayBeforeObjectivesAnimates));

        // The other player's section repeats the lead player's sequence, including its own banner,
        // icon and stat event.
        playerRankedUp = otherPlayerTier.Count > 0 && otherPlayerRank != PlayerScoreTracking.Tier.Tier0;
        displayRankInformation = otherPlayerTier.Count > 0 || otherPlayerRank != PlayerScoreTracking.Tier.Tier14;

        // If necessary, show the ranked up panel
        if (playerRankedUp && m_animationInProgress)
        {
            PlaySound(UI_AudioPlayer.UISound.ResNewItemCollected);

            m_otherPlayerItemsPanelRankUpAnimator.gameObject.SetActive(true);
            m_otherPlayerItemsPanelRankUpAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_otherPlayerItemsPanelRankUpAnimator);

            // Check for aria achievement
            m_missionSummaryHelper.FireRankUpStatEvent(m_otherPlayer);

            yield return StartCoroutine(WaitForTime(m_showRankUpLength));
            PlaySound(UI_AudioPlayer.UISound.ResRankUp);
            m_otherPlayerItemsPanelRankUpAnimator.gameObject.SetActive(false);

            m_otherPlayerRankUpIconAnimator.gameObject.SetActive(true);
            m_otherPlayerRankUpIconAnimator.enabled = m_animationInProgress;
            m_animatorsActived.Add(m_otherPlayerRankUpIconAnimator);

            // Set the text to the highest newly reached rank
            m_otherPlayerRankUpIconText.text = ((int)HighestTierInHashSet(otherPlayerTier) + 1).ToString();

            yield return StartCoroutine(WaitForTime(m_showRankUpLength));
        }

        // Check for aria achievement
        if (playerRankedUp && !m_animationInProgress)
        {
            m_missionSummaryHelper.FireRankUpStatEvent(m_otherPlayer);
        }

        m_otherPlayerRankUpIconAnimator.gameObject.SetActive(false);
        m_otherPlayerItemsPanelRankUpAnimator.gameObject.SetActive(false);

        // If necessary, show the ranked up panel
        if (displayRankInformation)
        {
            // Show proper heading
            if (!playerRankedUp)
            {
                PlaySound(UI_AudioPlayer.UISound.ResAvailSoonSwipeIn);
            }
            else
            {
                PlaySound(UI_AudioPlayer.UISound.ResUnlockedatRank);
            }

            foreach (Animator anim in m_otherPlayerItemTitleAnimator)
            {
                anim.gameObject.SetActive(true);
                anim.enabled = m_animationInProgress;
                m_animatorsActived.Add(anim);
            }
        }

        // display if necessary
        if (playerRankedUp)
        {
            m_otherPlayerDescriptionText.text = m_missionSummaryHelper.GetUnlockedString(otherPlayerunlockedItems, otherPlayerNewMissionsUnlocked, otherPlayerArtifactCollected);
            yield return StartCoroutine(WaitForTime(m_delayBetweenMenuCatagories));

            m_otherPlayerUnlocksPanel.Show(otherPlayerunlockedItems, false);
            m_missionSummaryHelper.SetNewTiersNotified(otherProfile, otherPlayerTier);
        }
        else if (otherPlayerRank != PlayerScoreTracking.Tier.Tier14) // Has not reached the max ranked reached yet.
        {
            m_otherPlayerDescriptionText.text = LocalisationSystem.GetText(LocalisationID.HEADING_AVAILABLE_SOON);
            HashSet<PlayerScoreTracking.Tier> notRankUpTier = new HashSet<PlayerScoreTracking.Tier>();
            notRankUpTier.Add(otherPlayerRank + 1);
            List<ItemKing.Item> notRankedUpItems = m_missionSummaryHelper.GetUnlockItemsForPlayer(notRankUpTier, otherPlayerRank, true);
            yield return StartCoroutine(WaitForTime(m_delayBetweenMenuCatagories));

            m_otherPlayerUnlocksPanel.Show(notRankedUpItems, false);
        }

        if (!m_animationInProgress)
        {
            // End All instances animation.
            foreach (Animator currentAnimator in m_animatorsActived)
            {
                if (currentAnimator.enabled && currentAnimator.gameObject.activeInHierarchy)
                {
                    currentAnimator.SetBool("SkipToEnd", true);
                }
            }
        }

        // Clearing the flag ends the animated phase. UpdatePrompts then switches cross from skip
        // to retry or continue and may show the back prompt, and a later cross no longer counts as
        // a skip. No state change follows, so the next stage waits for input.
        m_animationInProgress = false;
    }
    #endregion

    #region Other

    /// <summary>
    /// Gets the highest tier present in the tier hashset parameter.
    /// </summary>
    private PlayerScoreTracking.Tier HighestTierInHashSet(HashSet<PlayerScoreTracking.Tier> tiers)
    {
        // Starts from Tier0, so an empty set returns Tier0. The callers here only use it when the
        // set is not empty.
        PlayerScoreTracking.Tier highestTier = PlayerScoreTracking.Tier.Tier0;
        foreach (PlayerScoreTracking.Tier currentTier in tiers)
        {
            if (currentTier > highestTier)
            {
                highestTier = currentTier;
            }
        }

        return highestTier;
    }

    /// <summary>
    /// Plays the given sound while animating, or always if requested
    /// </summary>
    private void PlaySound(UI_AudioPlayer.UISound sound, bool alwaysPlay = false)
    {
        // Sounds are muted after a skip unless alwaysPlay is set, which keeps the instant path
        // silent.
        if (m_animationInProgress || alwaysPlay)
        {
            m_audioPlayer.PlayUISound(sound, null, AudioManager.Category.UI);
        }
    }

    /// <summary>
    /// Skip the animator to the end
    /// </summary>
    /// <param name="anim">The animator to end.</param>
    private void DisableAnimator(Animator anim)
    {
        // An animator that is off, or sits on an inactive object, is just kept disabled. A running
        // one gets SkipToEnd and stays enabled.
        if (!anim.enabled || !anim.gameObject.activeInHierarchy)
        {
            anim.enabled = false;
            return;
        }

        anim.SetBool("SkipToEnd", true);
    }

    /// <summary>
    /// Takes a user input dependent value and clamps it between 0 and int.MaxValue.
    /// This is useful when we don't want to have a return value less than zero.
    /// </summary>
    /// <returns>value clamped between 0 and int.MaxValue</returns>
    private int CapValueNotNegative(int value)
    {
        // Example: -50 becomes 0 and 1200 stays 1200. There is no upper clamp beyond the range of
        // int itself.
        return Mathf.Max(0, value);
    }

    #endregion

    #region RetryCode

    /// <summary>
    /// The rank-up screen's copy of the confirmation is only shown for a pad.
    /// </summary>
    private void RetryActive()
    {
        // The restart menu itself is always shown. The rank-up screen's copy is shown only for a
        // pad.
        m_restartConfirmation.gameObject.SetActive(true);
        if (m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
        {
            m_rankUpScreenController.m_restartConfirmation.SetActive(true);
        }
    }

    private void RetrySelected()
    {
        // Acts only while the rank-up controller has no recorded choice. If that controller
        // reports the client ready, the retry starts now. Otherwise the retry is stored on the
        // controller as the player's choice.
        if (!m_rankUpScreenController.PlayerHasMadeChoice)
        {
            if (m_rankUpScreenController.ClientIsReady())
            {
                RetryMission();
            }
            else
            {
                m_rankUpScreenController.PlayerHasMadeChoice = true;
                m_rankUpScreenController.m_playerChooseToRetry = true;
            }
        }

    }

    private void RetryMission()
    {
        // The helper starts the retry. Both confirmation copies are then hidden and input is
        // locked, so Update ignores any further cross or back press.
        m_missionSummaryHelper.RetryMission(m_scoreTracking, m_fader, m_audioPlayer);
        m_restartConfirmation.gameObject.SetActive(false);
        m_rankUpScreenController.m_restartConfirmation.SetActive(false);

        m_lockInput = true;
    }
    #endregion

    #region UI

    public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {

        // Only keyboard/mouse choices are handled here. Values are compared ignoring case.
        if (m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            // CONFIRM MENU
            if (actioningMenu == m_SelectionConfirmation)
            {
                if (string.Compare(value, "Retry", true) == 0)
                {
                    SetRetryMenuActiveKeyboard();
                }
                else if (string.Compare(value, "Hideout", true) == 0)
                {
                    // Hideout advances the state, which from Unlocks or KeyRankUp leads to the
                    // safe house or the end-game flow, then closes the selection menu.
                    GoToHideout();
                    actioningMenu.gameObject.SetActive(false);
                }
            }

            // RESTART MENU
            if (actioningMenu == m_restartConfirmation)
            {
                if (string.Compare(value, "Confirm", true) == 0)
                {
                    // Confirm hands off to RetrySelected, which may retry at once or only record
                    // the choice, and then closes the restart menu.
                    RetrySelected();
                    actioningMenu.gameObject.SetActive(false);

                }
                else if (string.Compare(value, "Cancel", true) == 0)
                {
                    // Cancel returns to the selection menu, which also hides both restart
                    // confirmation copies.
                    SetSelectionMenuActive();
                }
            }
        }
    }

    /// <summary>
    /// Handles the cancel event toggle between the outer confirmation menu and the game hub/retry menu
    /// </summary>
    public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        // A keyboard cancel on the restart menu goes back to the selection menu, the same as
        // choosing Cancel.
        if (m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && actioningMenu == m_restartConfirmation)
        {
            SetSelectionMenuActive();
        }
    }

    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx) { }

    private void SetSelectionMenuActive()
    {
        // Opening the selection menu gives it focus through the custom event system and closes
        // both copies of the restart confirmation. Only one of the two keyboard menus is shown at
        // a time.
        m_SelectionConfirmation.gameObject.SetActive(true);
        m_customEventSystem.SetSelectedGameObject(m_SelectionConfirmation.gameObject);

        m_restartConfirmation.gameObject.SetActive(false);

        m_rankUpScreenController.m_restartConfirmation.SetActive(false);

        m_SelectionConfirmation.MouseStateChange(false);

        // Switch to custom cursor mouse
        if (m_localLeadPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            // Replaces the hidden cursor set in Start with the UI cursor while a menu is open.
            PlayerControls.SetCursor(PlayerControls.CursorType.UICursor);
        }
    }

    private void SetRetryMenuActiveKeyboard()
    {
        // Swaps the selection menu for the restart menu and moves focus to it. Because this path
        // is keyboard-only, RetryActive leaves the rank-up screen's copy hidden.
        m_SelectionConfirmation.gameObject.SetActive(false);

        RetryActive();
        m_customEventSystem.SetSelectedGameObject(m_restartConfirmation.gameObject);
        m_restartConfirmation.MouseStateChange(false);
    }

    private void GoToHideout()
    {
        // Uses the state machine instead of changing scene directly, so a completed final mission
        // leads to the end-game flow rather than the safe house.
        SetState(GetState());
    }

    #endregion
}
