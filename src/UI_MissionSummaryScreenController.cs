/*
 * Runs the end-of-mission results screen. Start records each player's XP, builds the rank-up and
 * end-game screens, pauses the game and enters the Unlocks state, whose coroutine chain reveals
 * objectives, then score bonuses, then credits, XP and unlock previews with timed animator and
 * sound steps. The shared flag m_animationInProgress gates the timed waits, most sounds and how
 * animators start, so when a skip press clears it Update stops the coroutines and the Instant*
 * methods put all three panels straight into their final layout. Update also polls input, host
 * timeouts and leaderboard availability, and routes accept and back presses to the leaderboard,
 * the retry and hideout menus, the rank-up screen or GetNextState. SetState changes phase only
 * when the state differs; leaving through ReturnToSafeHouse, GoToEndGameFlow or RetryMission sets
 * m_fadeoutStarted, after which Update does nothing, and the master client decides when everyone
 * moves on using flags on NetRoomGameView.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using Photon;

/// <summary>
/// Acts as a UI_MenuAction so the Retry/Hideout and restart menus report to MenuAction and
/// MenuCancel, and as the disconnection handler handed to the leaderboard.
/// </summary>
public class UI_MissionSummaryScreenController : UI_MenuAction, ILeaderboardDisconnectionHandler
{
	/// <summary>
	/// m_leaderboard gets this controller as its handler in PopulateLeaderBoardPanel. On a
	/// disconnection the board is closed, the objects it had hidden come back, and availability is
	/// asked again so the stored result and the toggle prompt catch up; m_showLeaderboardRequested
	/// is left as it was, so a later CanView answer reopens the board while a request is still set.
	/// </summary>
	void ILeaderboardDisconnectionHandler.OnLeaderboardDisconnected ()
	{
		UI_Helpers.CanViewLeaderboards (m_currentPlayer, new UI_Helpers.CanViewLeaderboardsCB (CanViewLeaderBoardsCallback));
		m_leaderboardObj.SetActive (false);
		foreach (GameObject obj in m_leaderboardHideObject) {
			obj.SetActive (true);
		}
	}

	/// <summary>
	/// Phases of the screen: SetState starts each one's work and GetNextState picks the successor.
	/// Start enters Unlocks directly, and that phase plays the objectives, score and unlocks panels
	/// in turn.
	/// </summary>
	enum ResultsScreenState { Init, Objectives, Score, Unlocks, ReturnToSafeHouse, MissionFailed, MissionSuccess, RankUpVideo, EndGameFlow };
	
	/// <summary>
	/// Starts as Init so the SetState(Unlocks) call in Start is not dropped as a repeat of the
	/// current state.
	/// </summary>
	ResultsScreenState m_currentResultsScreenState = ResultsScreenState.Init;
	
	/// <summary>
	/// Seconds of network server time the online host allows on the summary before Update forces
	/// everyone off, unless a key rank-up is still pending.
	/// </summary>
	const float m_maxMissionSummaryDisplayTime = 40.0f;
	/// <summary>
	/// Seconds of server time allowed for the rank-up flow; the host arms this timer in Update once
	/// the results flow has timed out.
	/// </summary>
	const float m_maxRankUpDisplayTime = 30.0f;
	const float m_screenTransitionTime = 0.25f;
	/// <summary>
	/// Pause after each objective or job checkbox appears during the animated reveal.
	/// </summary>
	const float m_objectiveWaitDisplayTime = 0.15f;
	/// <summary>
	/// Pause after the rank-up text appears, before the next-unlocks box animates in.
	/// </summary>
	const float m_rankUpWaitDisplayTime = 1.5f;
	
	public UI_TypeWriterText m_titleTypeWriterText;
	
	/// <summary>
	/// Both texts always receive the same credit values; UpdateCreditsTotal gives this one the
	/// 0–999 range and the next one 1000–999999.
	/// </summary>
	public UI_DigitTextLerp m_upToThreeDigitsCreditsText;
	public UI_DigitTextLerp m_overThreeDigitsCreditsText;
	public Text m_currentTierText;
	/// <summary>
	/// Recomputed by UpdatePrompts every frame; Update only honours a circle press while it is
	/// true.
	/// </summary>
	bool m_circlePromptActive;
	
	public GameObject m_crossPrompt;
	public GameObject m_circlePrompt;
	public GameObject m_leaderboardPrompt;
	public GameObject m_leaderboardTogglePrompt;
	/// <summary>
	/// Hidden while the leaderboard is open and shown again when it closes.
	/// </summary>
	public GameObject[] m_leaderboardHideObject;
	public Text m_circlePromptText;
	public Text m_crossPromptText;
	/// <summary>
	/// Shown by PopulateMissionFailed and hidden by HideAll.
	/// </summary>
	public GameObject[] m_missionFailedObjects;
	/// <summary>
	/// Shown by PopulateMissionComplete and hidden by HideAll.
	/// </summary>
	public GameObject[] m_missionSuccessObjects;

	public UI_NPBarAnimation m_NPBarAnimation;
	public UI_Leaderboard m_leaderboard;
	public GameObject m_leaderboardObj;
	
	public UI_MissionSummaryObjectivePanel m_HVTObjectivesPanel;
	/// <summary>
	/// One slot per secondary objective; slots past the objective count are deactivated.
	/// </summary>
	public UI_MissionSummaryObjectivePanel[] m_MVTObjectivesPanels;
	/// <summary>
	/// One slot per job; jobs beyond this count are logged as errors and not shown.
	/// </summary>
	public UI_MissionSummaryJobPanel[] m_jobsPanels;

	public UI_UnlocksPanel m_unlocksPanel;

	public UI_DigitTextLerp m_totalCredits;
	/// <summary>
	/// Receives the same value as m_totalCredits; which one is revealed depends on whether the
	/// credit total reaches 1000.
	/// </summary>
	public UI_DigitTextLerp m_totalCreditsLessThan1000;
	public UI_DigitTextLerp m_totalXP;
	/// <summary>
	/// Receives the same value as m_totalXP; which one is revealed depends on whether the XP total
	/// reaches 1000.
	/// </summary>
	public UI_DigitTextLerp m_totalXPLessThan1000;

	public GameObject m_newRankPanel;
	public Text m_newRankNumber;
	public GameObject m_nextUnlocksPanel;

	public Animator m_tipAnimator;
	public Text m_nextRankUnlocks;
	/// <summary>
	/// Slot images for the next-rank preview; the name and overlay arrays below are indexed with
	/// the same slot number, so they need at least as many entries as this one.
	/// </summary>
	public Image[] m_nextRankUnlockItems;
	public Text[] m_nextRankUnlockItemsNames;
	public Image[] m_nextRankUnlockItemsOverlays;
	
	/// <summary>
	/// Instance of m_gameCompleteFlowPrefab made in Start; HideAll deactivates it.
	/// </summary>
	GameObject m_endGameFlow;
	/// <summary>
	/// Found inside the end-game flow, inactive children included, and passed to the helper when
	/// working out whether the final mission was completed.
	/// </summary>
	UI_CreditsScreenController m_creditsController;
	public Animator m_missionTextAnimator;
	public Animator m_missionCompleteTextAnimator;
	public Animator m_failMissionTextAnimator;
	public Animator m_missionFailTextAnimator;
	public Animator m_HVTBoxAnimator;
	public Animator m_HVTObjectivePanelTitleAnimator;
	public Animator m_MVTBoxAnimator;
	public Animator m_MVTObjectivePanelTitleAnimator;
	public Animator m_JobsBoxAnimator;
	public Animator m_JobsPanelTitleAnimator;
	public Animator m_summaryXPBoxAnimator;
	public Animator m_summaryXPTitleAnimator;
	public Animator m_failTipTitleAnimator;
	public Animator m_creditsIconAnimator;
	public Animator m_creditsTextAnimator;
	public Animator m_creditsTextLessThan1000Animator;
	public Animator m_XPIconAnimator;
	public Animator m_XPTextsAnimator;
	public Animator m_XPTextLessThan1000Animator;
	public Animator m_UnlocksTitleAnimator;
	public Animator m_UnlocksSubTitleAnimator;
	public Animator m_UnlocksArtifactCollected;
	public Animator m_nextUnlocksBoxAnimator;
	public Animator m_nextUnlocksTitleAnimator;
	public Animator m_newUnlocksTitleAnimator;
	public Animator m_rankUpTextAnimator;
	/// <summary>
	/// Preview item animators; index i matches slot i filled by SetupNextUnlockItems, and each
	/// one's parent object is activated to show the slot.
	/// </summary>
	public Animator[] m_newItemsAnimators;
	public Animator m_scoreBonusBoxAnimator;
	public Animator m_scoreBonusBoxTitleAnimator;
	public Animator m_totalScoreBoxAnimator;
	public Animator m_totalScoreTitleAnimator;
	public UI_ScoreIcons m_noAlertsScoreIcon;
	public UI_ScoreIcons m_noDamageScoreIcon;
	public UI_ScoreIcons m_unseenScoreIcon;
	public UI_ScoreIcons m_escapedScoreIcon;
	public UI_ScoreIcons m_killsScoreIcon;
	public UI_ScoreIcons m_cashScoreIcon;
	public UI_ScoreIcons m_penaltiesScoreIcon;
	public UI_ScoreIcons m_artifactScoreIcon;
	/// <summary>
	/// Played only when credits are above zero and the reveal was not skipped.
	/// </summary>
	public Animator m_creditsSlideAnimator;
	public Text m_creditsTextAnimate;
	/// <summary>
	/// Played only when XP is above zero and the reveal was not skipped.
	/// </summary>
	public Animator m_xpSlideAnimator;
	public Text m_xpTextAnimate;
	public Text m_rankUpRewardsText;
	public GameObject m_rankUpRewardsHeading;
	/// <summary>
	/// Disabled at the start of the unlocks stage when no animation is in progress.
	/// </summary>
	public Animator[] m_rankUpImagesAnimators;
	public UI_DigitTextLerp m_totalScore;
	public Animator m_totalScoreStampAnimator;
	/// <summary>
	/// Hidden on entering RankUpVideo.
	/// </summary>
	public GameObject m_hostLeftNotification;
	
	/// <summary>
	/// Shown by UpdatePrompts on a client when the accept prompt is off.
	/// </summary>
	public Text m_waitingForHostText;
	/// <summary>
	/// Shown by UpdatePrompts on the host when the accept prompt is off.
	/// </summary>
	public Text m_waitingForClientText;

	/// <summary>
	/// Hidden by UpdatePrompts for keyboard players when accept is not offered.
	/// </summary>
	public GameObject m_PressAnyText;

	/// <summary>
	/// Restart confirmation; controller players reach it directly from Update, keyboard players
	/// through the selection menu.
	/// </summary>
	public UI_ActionMenu m_restartConfirmation;
	/// <summary>
	/// Keyboard-only menu with Retry and Hideout options, handled in MenuAction.
	/// </summary>
	public UI_ActionMenu m_SelectionConfirmation;

	/// <summary>
	/// Set once in Start; chooses the success or failure heading and audio, which credit total is
	/// read, and whether the unlocks stage previews next items or shows the failure tip.
	/// </summary>
	bool m_missionSuccessFul;
	/// <summary>
	/// Filled by GetFinalMissionCompleted only when the mission succeeded; sends Unlocks and
	/// RankUpVideo on to EndGameFlow.
	/// </summary>
	bool m_finalMissionCompleted;
	/// <summary>
	/// Also filled by GetFinalMissionCompleted; while set, the retry and hideout choices and the
	/// circle prompt are withheld.
	/// </summary>
	bool m_firstTimeFinalMissionCompleted;

	public GameObject m_FailedAudioObj;
	public GameObject m_SuccessAudioObj;
	/// <summary>
	/// XP of one player at mission start and after adding the mission's XP, as read in
	/// SetupXPRecords.
	/// </summary>
	class PlayerXPRecord
	{
		public int m_previousXP;
		public int m_newXP;

		public PlayerXPRecord(int previousXP, int newXP)
		{
			m_previousXP = previousXP;
			m_newXP = newXP;
		}
	}
	
	/// <summary>
	/// Indexed by (int)PlayerNumber; slots for players who are not present stay null, which
	/// PopulateUnlocksPanel checks for the lead player.
	/// </summary>
	PlayerXPRecord[] m_playerXPRecords = new PlayerXPRecord[UserManager.PlayerNumbers.Count];
	
	UI_RankUpScreenController m_rankUpScreenController;
	UserManager m_userManager;
	PlayerScoreTracking m_scoreTracking;
	MissionDB m_missionDB;
	JobsSystem m_jobsSystem;
	FadeinOut m_fader;
	UI_AudioPlayer m_audioPlayer;
	AudioManager m_audioManager;

	/// <summary>
	/// Handle of the background UI sound started in Start, used to stop it in OnDestroy and when
	/// entering EndGameFlow.
	/// </summary>
	AudioClipInstance m_uiBackgroundSoundClipInstance = new AudioClipInstance ();

	/// <summary>
	/// Set by the timeouts and by the host's choice check in Update; Update leaves through
	/// ReturnToSafeHouse at its force-off check, which clears the flag again.
	/// </summary>
	bool m_forceOffMissionSummaryScreen = false;
	/// <summary>
	/// Host-only summary timer, armed in Start when online as master client.
	/// </summary>
	bool m_missionSummaryTimerActive = false;
	float m_missionSummaryTimeout = 0.0f;
	/// <summary>
	/// Rank-up timer, armed by the host when ResultsFlowHasTimedOut is seen.
	/// </summary>
	bool m_rankUpTimerActive = false;
	float m_rankUpTimeout = 0.0f;
	/// <summary>
	/// Set when a scene change begins; from then on Update returns at once.
	/// </summary>
	bool m_fadeoutStarted = false;

	UserManager.Player m_currentPlayer;
	/// <summary>
	/// Taken by PauseGame in Start and handed back in OnDestroy.
	/// </summary>
	PauseManager.PauseToken m_pauseToken;
	
	/// <summary>
	/// Lerp time for the running credits total in UpdateCreditsTotal.
	/// </summary>
	float m_scoreLerpTime = 1.5f;
	float m_shortWaitTime = 0.5f;
	/// <summary>
	/// Seconds the XP bar takes to fill.
	/// </summary>
	float m_xpBarAnimTime = 5.0f;
	float m_delayBeforeObjectivesAnimates = 0.5f;
	float m_delayBeforeCreditsAnimates = 0.375f;
	float m_delayBetweenMenuCatagories = 0.375f;
	float m_bonusScoreCountUptime = 1.5f;
	/// <summary>
	/// Count-up time for the credit and XP totals; PopulateUnlocksPanel zeroes it for the rest of
	/// the screen's life once it sees no animation in progress.
	/// </summary>
	float m_creditsCountupTime = 1.5f;
	float m_delayBetweenScoreIcons = 0.5f;
	float m_delayBeforeAutomatedNextState = 2.0f;
	/// <summary>
	/// True while a reveal plays. Cleared by a skip press, by InstantPopulateScorePanel and at the
	/// end of the reveal coroutines; while false, waits end at once, PlaySound stays silent unless
	/// forced, and EnableAnimator sends animators straight to their end.
	/// </summary>
	bool m_animationInProgress = false;
	/// <summary>
	/// Set once the unlocks stage has finished; from then on SetState starts each new phase with
	/// m_animationInProgress false.
	/// </summary>
	bool m_skipToEnd = false;
	/// <summary>
	/// The unlocks coroutine runs its body only while this is true; it also decides whether score
	/// titles are shown during the score reveal.
	/// </summary>
	bool m_firstTimeThroughUnlock = true;
	/// <summary>
	/// The score coroutine runs its body only while this is true.
	/// </summary>
	bool m_firstTimeThroughScore = true;
	/// <summary>
	/// Start time shared by WaitForTime and the inline waits in the objectives reveal; each wait
	/// overwrites it.
	/// </summary>
	float m_startedWaitingTime = 0.0f;
	public Color m_TotalScoreNegativeColor;
	/// <summary>
	/// Whether the local lead player has a key rank-up to show; when set, the flow passes through
	/// RankUpVideo.
	/// </summary>
	bool m_showKeyRankUp = false;
	/// <summary>
	/// Becomes true while in RankUpVideo once accept is seen released (controller) or a key is
	/// pressed (keyboard), so a later accept on the host can be passed to the rank-up screen.
	/// </summary>
	bool m_acceptKeyReleasedOnRankUpScreen = false;
	UI_MissionSummaryHelper m_missionSummaryHelper;
	
	public GameObject m_keyRankUpPrefab;
	public GameObject m_gameCompleteFlowPrefab;

	EndOfLevelBonuses m_endOfLevelBonuses;
	
	/// <summary>
	/// Accept action, the cross button on a controller.
	/// </summary>
	PlayerControls.ActionMapEntry m_crossKey = PlayerControls.ActionMapEntry.GUIAccept;
	/// <summary>
	/// Back action, the circle button; pressed by the host it leads to GoToHideout.
	/// </summary>
	PlayerControls.ActionMapEntry m_circleKey = PlayerControls.ActionMapEntry.GUIBack;

	/// <summary>
	/// Last answer from the leaderboard availability check; drives the toggle prompt and the
	/// periodic re-check in Update.
	/// </summary>
	UI_Helpers.CanViewLeaderboardsResult m_lastCanViewLeaderboardsCheckResult = 0;
	/// <summary>
	/// Set when the player asks for the leaderboard; the callback opens it only while this is set.
	/// </summary>
	bool m_showLeaderboardRequested = false;

	/// <summary>
	/// Seconds of real time between availability re-checks while not signed in or unknown.
	/// </summary>
	const float CheckCanViewLeaderboardsRate = 5.0f;
	float m_nextCheckCanViewLeaderboards = 0.0f;

	UI_CustomEventSystem m_customEventSystem;

	public GameObject m_KeyRankUpScreenPosition;

	/// <summary>
	/// Keyboard accept presses spent on the leaderboard after the reveal; the first two go there,
	/// later ones move the flow on.
	/// </summary>
	int m_ShownLeaderBoardsCount = 0;

	/// <summary>
	/// Sets up everything Update and the reveal coroutines read, then starts the first phase; when
	/// PlayerScoreTracking is missing it only logs and returns.
	/// </summary>
	protected override void Start ()
	{
        base.Start ();

		m_endOfLevelBonuses = FindObjectOfType<EndOfLevelBonuses>();
		m_missionSummaryHelper = new UI_MissionSummaryHelper();
		m_scoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
		if (m_scoreTracking == null) {
			Debug.LogWarning("PlayerScoreTracking is not in the scene");
			return;
		} 
		
		m_customEventSystem = GetComponent<UI_CustomEventSystem> ();

		// A missing fader only logs a warning; the fader is handed to the helper for every scene
		// change.
		m_fader = FadeinOut.GetFader ();
		if (!m_fader) {
			Debug.LogWarning ("Couldn't find FadeinOut from GameLogic");
		}
		
		m_audioPlayer = UI_AudioPlayer.Instance;
		
		m_userManager = UserManager.Instance;
		Bootstrap bootstrap = Bootstrap.Instance;
        // Without a Bootstrap instance m_missionDB stays null and is passed on as null.
        if (bootstrap != null)
        {
            m_missionDB = bootstrap.missionDB;
        }
		m_jobsSystem = (JobsSystem)GameLogic.JobsSystem;
		
		// All per-player work on this screen, input, XP, credits, objectives and unlocks, is for
		// this player.
		m_currentPlayer = m_userManager.GetLocalLeadPlayer(false);
		
		// Needs m_userManager and m_scoreTracking, so it must stay after both lookups.
		SetupXPRecords ();

		// The rank-up screen is created under m_KeyRankUpScreenPosition at unit scale and kept
		// inactive until SetState enters RankUpVideo.
		GameObject rankUpScreenObject = Instantiate (m_keyRankUpPrefab);
		rankUpScreenObject.transform.position = transform.position;
		rankUpScreenObject.transform.SetParent (m_KeyRankUpScreenPosition.transform);
		rankUpScreenObject.transform.localScale = new Vector3 (1, 1, 1);
		m_rankUpScreenController = rankUpScreenObject.GetComponent<UI_RankUpScreenController>();
		rankUpScreenObject.SetActive(false);

		// The end-game flow is parented to this screen, and zero offsets make its RectTransform
		// fill its anchors.
		m_endGameFlow = Instantiate (m_gameCompleteFlowPrefab);
		m_endGameFlow.transform.position = transform.position;
		m_endGameFlow.transform.SetParent (transform);
		m_endGameFlow.transform.localScale = new Vector3 (1, 1, 1);
		m_creditsController = m_endGameFlow.GetComponentInChildren<UI_CreditsScreenController>(true);
		RectTransform rectTransform = m_endGameFlow.GetComponent<RectTransform> ();
		rectTransform.offsetMin = new Vector2 (0, 0);
		rectTransform.offsetMax = new Vector2 (0, 0);

		// Success is decided once here and also handed to the rank-up screen.
		m_missionSuccessFul = m_missionSummaryHelper.GetMissionSuccessful(m_userManager);
		m_rankUpScreenController.MissionSuccessful = m_missionSuccessFul;
		// Both are reset first because the helper only fills them for a successful mission.
		m_finalMissionCompleted = m_firstTimeFinalMissionCompleted = false;
		
		if (m_missionSuccessFul) {
			// Advance is handed over as a delegate so the helper can step this state machine.
			m_missionSummaryHelper.GetFinalMissionCompleted(m_currentPlayer, m_scoreTracking, Advance, m_missionDB, m_creditsController, out m_finalMissionCompleted, out m_firstTimeFinalMissionCompleted);
		}
		
		m_showKeyRankUp = m_missionSummaryHelper.PlayerHasKeyRankUp(m_currentPlayer);
		
		// A client publishes whether it has a key rank-up and marks itself not ready, which the
		// host's GetNextState uses to hold Unlocks until the client is ready.
		if(!NetManager.isMasterClient)
		{
			NetRoomGameView.Instance.ClientHasKeyRankUp = m_showKeyRankUp;
			NetRoomGameView.Instance.ClientSetIsReady = false;
		}
		
		// Cleared so a value left over in NetRoomGameView does not push this screen straight into
		// the rank-up flow.
		NetRoomGameView.Instance.ResultsFlowHasTimedOut = false;
		
		// The hideout choice is withheld on the first completion of the final mission;
		// UpdatePrompts recomputes both prompts each frame.
		m_circlePromptActive = !m_firstTimeFinalMissionCompleted;
		m_crossPrompt.SetActive(m_circlePromptActive);
		
		// The title stays hidden until PopulateHeader starts the typewriter.
		if(m_titleTypeWriterText != null)
		{
			m_titleTypeWriterText.gameObject.SetActive(false);
		}
		
		// The XP bar and credits start at their pre-mission values; the unlocks stage later
		// animates them to the new ones.
		PopulateXPBar(false);
		UpdateCreditsTotal (false);
		PopulateLeaderBoardPanel ();
		
		// Starts the reveal chain: the Unlocks case in SetState runs PopulateObjectivesPanel,
		// which starts the score stage, which starts the unlocks stage.
		SetState(ResultsScreenState.Unlocks);
		
		if(m_missionSuccessFul)
		    m_SuccessAudioObj.SetActive(true);
		else
			m_FailedAudioObj.SetActive(true);
		
		m_pauseToken = PauseManager.PauseGame(true);

		ProfilePersistence.AllowSaving = true;
		
		// Only the online host runs the summary timeout, measured in network server time.
		if(NetManager.NetOnlineMode && NetManager.isMasterClient)
		{
			m_missionSummaryTimerActive = true;
			m_missionSummaryTimeout = NetManager.NetServerTime + m_maxMissionSummaryDisplayTime;
		}
		else
		{
			m_missionSummaryTimerActive = false;
			m_missionSummaryTimeout = 0.0f;
		}
		
		m_forceOffMissionSummaryScreen = false;
		
		m_fadeoutStarted = false;
		
		// Child UI depending on a player number gets the lead player's number; true includes
		// inactive children.
		foreach(UI_IPlayerNumberDependent PlayerNumberDependent in gameObject.GetInterfacesInChildren<UI_IPlayerNumberDependent>(true))
		{
			PlayerNumberDependent.SetPlayerNumber(m_currentPlayer.PlayerNumber);
		}
		
		PopulateHeader();
		
		UI_Helpers.ExclusiveOverlayEnabled = true;
		
		// Removed again in OnDestroy.
		NetManager.Instance.OnNewMasterClient += OnNewMasterClient;
		
		UI_PauseMenuController pauseUI = FindObjectOfType<UI_PauseMenuController>();
		
		// Any pause menu in the scene is told to resume.
		if(pauseUI != null)
		{
			pauseUI.OnResume(true);
		}
		
		if(m_audioManager == null)
		{
			m_audioManager = (AudioManager)PersistentScripts.AudioManager;
		}

		m_audioManager.Play("UI_Screens", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), true, m_uiBackgroundSoundClipInstance);

		// First availability check; the answer arrives in CanViewLeaderBoardsCallback.
		UI_Helpers.CanViewLeaderboards (m_currentPlayer, new UI_Helpers.CanViewLeaderboardsCB (CanViewLeaderBoardsCallback));

		// Keyboard and mouse players get no cursor until SetSelectionMenuActive shows the UI
		// cursor.
		if (m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse) {
			PlayerControls.SetCursor (PlayerControls.CursorType.None);
		}
	}
	
	/// <summary>
	/// This undoes Start: it stops the background loop, drops the exclusive overlay, releases
	/// the pause token and stops listening for host migrations.
	/// </summary>
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		if (NetManager.Instance != null) {
			NetManager.Instance.OnNewMasterClient -= OnNewMasterClient;
		}
		if (m_audioManager != null && m_uiBackgroundSoundClipInstance != null && m_uiBackgroundSoundClipInstance.Valid) {
			m_audioManager.Stop (m_uiBackgroundSoundClipInstance);
		}

		UI_Helpers.ExclusiveOverlayEnabled = false;
		PauseManager.UnPauseGame(ref m_pauseToken);
	}
	
	/// <summary>
	/// For every player of any kind, stores XP at mission start and start plus the mission's
	/// TotalXP: a start of 1200 with 350 earned gives a record of 1200 to 1550.
	/// </summary>
	void SetupXPRecords()
	{
		using(IEnumerator<UserManager.Player> playerEnumerator = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
		{
			while(playerEnumerator.MoveNext())
			{
				UserManager.Player thePlayer = playerEnumerator.Current;
				PlayerScoreTracking.PlayerScoreData playerScoreData = m_scoreTracking.GetScoreDataForPlayer(thePlayer.PlayerNumber);
				int xpAtMissionStart = playerScoreData.GetXPAtMissionStart();
				int totalXP = playerScoreData.TotalXP;
				m_playerXPRecords[(int)thePlayer.PlayerNumber] = new PlayerXPRecord(xpAtMissionStart, xpAtMissionStart + totalXP);
			}
		}
	}
	
	/// <summary>
	/// Types out the success or failure heading when a title text is assigned.
	/// </summary>
	void PopulateHeader() 
	{
		if(m_titleTypeWriterText != null)
		{
			m_titleTypeWriterText.gameObject.SetActive(true);
			LocalisationID titleID = m_missionSuccessFul ? LocalisationID.HEADING_SUCCESS : LocalisationID.HEADING_FAILED;
			m_titleTypeWriterText.StartTypeWriterText(LocalisationSystem.GetText(titleID));
		}
	}

	/// <summary>
	/// Animates the bar over m_xpBarAnimTime (5 s) from the previous XP to the new XP, or holds it
	/// at the previous XP when includeNewXP is false. No sound plays when XP did not change; the
	/// rank-bar sound can be forced, while the counter sound still needs an animation in progress.
	/// </summary>
	void PopulateXPBar(bool includeNewXP, bool forcePlaySound = false)
	{
		if(m_playerXPRecords[(int)m_currentPlayer.PlayerNumber].m_previousXP != m_playerXPRecords[(int)m_currentPlayer.PlayerNumber].m_newXP) 
		{
			PlaySound(UI_AudioPlayer.UISound.ResRankBarIncrease, forcePlaySound);
			PlaySound (UI_AudioPlayer.UISound.ResXPCounter);
		}

		m_NPBarAnimation.StartBarAnimation(m_xpBarAnimTime, m_playerXPRecords[(int)m_currentPlayer.PlayerNumber].m_previousXP, includeNewXP ? m_playerXPRecords[(int)m_currentPlayer.PlayerNumber].m_newXP : m_playerXPRecords[(int)m_currentPlayer.PlayerNumber].m_previousXP, m_currentTierText);
	}
	
	/// <summary>
	/// Treats the player's stored credit total as already including this mission: with 5200 stored
	/// and 700 earned this mission, the pre-mission total is 4500.
	/// </summary>
	void UpdateCreditsTotal (bool includeNewCredits)
	{
		int starterCreditsTotal = m_currentPlayer.PlayerStats.GetTotalCredits ();
		int previousTotalCredits = starterCreditsTotal - m_scoreTracking.GetTotalCredits (m_currentPlayer.PlayerNumber, m_missionSuccessFul);
		
		// Each text gets its own visible range, so one of the pair handles values up to 999 and
		// the other larger ones, while both receive the same numbers.
		m_upToThreeDigitsCreditsText.SetVisibleRange (0, 999);
		m_overThreeDigitsCreditsText.SetVisibleRange (1000, 999999);

		// With new credits the texts lerp from 4500 to 5200 in the example over m_scoreLerpTime
		// (1.5 s); otherwise they are set to the pre-mission total.
		if (includeNewCredits) {
			m_upToThreeDigitsCreditsText.SetLerpFromValue (previousTotalCredits);
			m_upToThreeDigitsCreditsText.SetInteger (m_scoreLerpTime, starterCreditsTotal);
			m_overThreeDigitsCreditsText.SetLerpFromValue (previousTotalCredits);
			m_overThreeDigitsCreditsText.SetInteger (m_scoreLerpTime, starterCreditsTotal);
		} else {
			m_upToThreeDigitsCreditsText.SetInteger (m_scoreLerpTime, previousTotalCredits);
			m_upToThreeDigitsCreditsText.SetLerpFromCurrentValue ();
			m_overThreeDigitsCreditsText.SetInteger (m_scoreLerpTime, previousTotalCredits);
			m_overThreeDigitsCreditsText.SetLerpFromCurrentValue ();
		}
	}
	
	void PopulateLeaderBoardPanel ()
	{
		// Sets the board up for the loaded scene and hardcore setting and registers this
		// controller as its disconnection handler.
		m_leaderboard.InitLeaderboard (Helpers.GetLoadedSceneName (), GameLogic.Instance.HardcoreMode, this);
	}
	
	/// <summary>
	/// Waits until time seconds of real time have passed or m_animationInProgress goes false,
	/// checking once per frame, so a skip ends every pending wait at once.
	/// Time.realtimeSinceStartup is not affected by the game's time scale.
	/// </summary>
	IEnumerator WaitForTime(float time)
	{
		m_startedWaitingTime = Time.realtimeSinceStartup;
		
		while(m_animationInProgress && Time.realtimeSinceStartup < (m_startedWaitingTime + time))
			yield return new WaitForEndOfFrame ();
	}
	
	/// <summary>
	/// Plays only while a reveal is animating, unless alwaysPlay is set, so skipped reveals stay
	/// silent.
	/// </summary>
	void PlaySound (UI_AudioPlayer.UISound sound, bool alwaysPlay = false)
	{
		if (m_animationInProgress || alwaysPlay) {
			m_audioPlayer.PlayUISound (sound);
		}
	}

	/// <summary>
	/// Used by the instant layouts. An animator that is disabled or sits on an inactive object is
	/// left disabled; a running one is not stopped but gets SkipToEnd set.
	/// </summary>
	void DisableAnimator(Animator anim)
	{
		if (!anim.enabled || !anim.gameObject.activeInHierarchy) 
		{
			anim.enabled = false;
		}
		else
		{
			anim.SetBool ("SkipToEnd", true);
		}
	}

	/// <summary>
	/// Final objectives layout without waits, used when a skip interrupts the reveal. It fills the
	/// secondary and job panels, hides unused secondary slots and shows every box, title and
	/// completion status with animators skipped; the primary panel only has its status set here, as
	/// PopulateObjectivesPanel fills it before its first yield.
	/// </summary>
	void InstantPopulateObjectivesPanel()
	{
		int numSecondaryObjectiveSlots = m_MVTObjectivesPanels.Length;
		int numSecondaryObjectives = m_scoreTracking.GetNumberOfObjectives(PlayerScoreTracking.ObjectiveType.Secondary);
		
		for (int objectiveIndex = 0; objectiveIndex < numSecondaryObjectives; ++objectiveIndex) 
		{
			m_MVTObjectivesPanels [objectiveIndex].PopulateObjectivesResultPanel (m_scoreTracking, PlayerScoreTracking.ObjectiveType.Secondary, objectiveIndex);
		}
		
		for(int objectiveIndex = numSecondaryObjectives; objectiveIndex < numSecondaryObjectiveSlots; ++objectiveIndex)
		{
			m_MVTObjectivesPanels[objectiveIndex].gameObject.SetActive(false);
		}
		
		JobSet jobSet = m_jobsSystem.GetJobsForPlayer(m_currentPlayer.PlayerNumber);
		
		for (int jobIndex = 0; jobIndex < jobSet.m_jobs.Length; jobIndex++)
		{
			if(jobIndex < m_jobsPanels.Length)
			{
				m_jobsPanels[jobIndex].PopulateJobResultPanel(jobSet.m_jobs[jobIndex]);
			}
			else
			{
				Debug.LogError("Not enough slots for all jobs", this);
			}
		}

		if (m_HVTBoxAnimator != null) 
		{
			m_HVTBoxAnimator.gameObject.SetActive(true);
			DisableAnimator(m_HVTBoxAnimator);
		}
		
		if (m_HVTObjectivePanelTitleAnimator != null) 
		{
			m_HVTObjectivePanelTitleAnimator.gameObject.SetActive(true);
			DisableAnimator(m_HVTObjectivePanelTitleAnimator);
		}
		
		m_HVTObjectivesPanel.ShowCompleteStatus(true, true);
		
		if (m_MVTBoxAnimator != null) 
		{
			m_MVTBoxAnimator.gameObject.SetActive(true);
			DisableAnimator(m_MVTBoxAnimator);
		}
		
		if (m_MVTObjectivePanelTitleAnimator != null) 
		{
			m_MVTObjectivePanelTitleAnimator.gameObject.SetActive(true);
			DisableAnimator(m_MVTObjectivePanelTitleAnimator);
		}
		
		for (int objectiveIndex = 0; objectiveIndex < numSecondaryObjectives; ++objectiveIndex) 
		{
			m_MVTObjectivesPanels [objectiveIndex].ShowCompleteStatus(true, true);
		}
		
		if (m_JobsBoxAnimator != null) 
		{
			m_JobsBoxAnimator.gameObject.SetActive(true);
			DisableAnimator(m_JobsBoxAnimator);
		}
		
		if (m_JobsPanelTitleAnimator != null) 
		{
			m_JobsPanelTitleAnimator.gameObject.SetActive(true);
			DisableAnimator(m_JobsPanelTitleAnimator);
		}
		
		for (int jobIndex = 0; jobIndex < jobSet.m_jobs.Length && jobIndex < m_jobsPanels.Length; jobIndex++) 
		{
			m_jobsPanels[jobIndex].ShowCompleteStatus(true, true);
		}
		
	}
	
	/// <summary>
	/// First stage of the reveal chain. Panels are filled at once; then, with 0.5 s pauses, come
	/// the primary box, its title and result, the secondary box, title and each objective, then the
	/// jobs, each checkbox followed by a 0.15 s pause. Every animator it enables is collected so
	/// they can be snapped to their end, and the stage finishes by starting PopulateScorePanel.
	/// </summary>
	IEnumerator PopulateObjectivesPanel()
	{
		List<Animator> animatorsActived = new List<Animator>();

		m_HVTObjectivesPanel.PopulateObjectivesResultPanel(m_scoreTracking, PlayerScoreTracking.ObjectiveType.Primary, 0);
		
		int numSecondaryObjectiveSlots = m_MVTObjectivesPanels.Length;
		int numSecondaryObjectives = m_scoreTracking.GetNumberOfObjectives(PlayerScoreTracking.ObjectiveType.Secondary);
		
		// Extra secondary objectives beyond the slot count are logged and dropped from the
		// display.
		if(numSecondaryObjectives > numSecondaryObjectiveSlots)
		{
			Debug.LogError("Not enough slots for all secondary objectives", this);
			numSecondaryObjectives = numSecondaryObjectiveSlots;
		}
		
		for (int objectiveIndex = 0; objectiveIndex < numSecondaryObjectives; ++objectiveIndex) 
		{
			m_MVTObjectivesPanels [objectiveIndex].PopulateObjectivesResultPanel(m_scoreTracking, PlayerScoreTracking.ObjectiveType.Secondary, objectiveIndex);
		}
		
		for(int objectiveIndex = numSecondaryObjectives; objectiveIndex < numSecondaryObjectiveSlots; ++objectiveIndex)
		{
			m_MVTObjectivesPanels[objectiveIndex].gameObject.SetActive(false);
		}
		
		JobSet jobSet = m_jobsSystem.GetJobsForPlayer(m_currentPlayer.PlayerNumber);
		
		for (int jobIndex = 0; jobIndex < jobSet.m_jobs.Length; jobIndex++)
		{
			if(jobIndex < m_jobsPanels.Length)
			{
				m_jobsPanels[jobIndex].PopulateJobResultPanel(jobSet.m_jobs[jobIndex]);
			}
			else
			{
				Debug.LogError("Not enough slots for all jobs", this);
			}
		}
		
		// Yielding a started coroutine resumes this one only after the nested wait ends.
		yield return StartCoroutine(WaitForTime (m_delayBeforeObjectivesAnimates));
		
		if (m_HVTBoxAnimator != null) 
		{
			m_HVTBoxAnimator.gameObject.SetActive (true);
			m_HVTBoxAnimator.enabled = true;
			animatorsActived.Add (m_HVTBoxAnimator);
		}
		
		yield return StartCoroutine(WaitForTime (m_delayBeforeObjectivesAnimates));
		
		if (m_HVTObjectivePanelTitleAnimator != null) 
		{
			m_HVTObjectivePanelTitleAnimator.gameObject.SetActive (true);
			m_HVTObjectivePanelTitleAnimator.enabled = true;
			animatorsActived.Add (m_HVTObjectivePanelTitleAnimator);
			PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
		}
		
		yield return StartCoroutine(WaitForTime (m_delayBeforeObjectivesAnimates));
		
		m_HVTObjectivesPanel.ShowCompleteStatus (true, false);
		if (m_HVTObjectivesPanel.Completed) 
		{
			PlaySound (UI_AudioPlayer.UISound.ResPrimaryObjective);
		}
		animatorsActived.AddRange(m_HVTObjectivesPanel.m_animators);
		
		// Same wait as WaitForTime, written inline, so the checkbox sound and pause follow the
		// primary result.
		m_startedWaitingTime = Time.realtimeSinceStartup;
		PlaySound (UI_AudioPlayer.UISound.ResCheckBoxSwipeIn);
		while(m_animationInProgress && Time.realtimeSinceStartup < (m_startedWaitingTime + m_objectiveWaitDisplayTime))
			yield return new WaitForEndOfFrame ();
		
		yield return StartCoroutine(WaitForTime (m_delayBetweenMenuCatagories)); //Delay by time.
		
		if (m_MVTBoxAnimator != null) 
		{
			m_MVTBoxAnimator.gameObject.SetActive (true);
			m_MVTBoxAnimator.enabled = true;
			animatorsActived.Add (m_MVTBoxAnimator);
		}
		
		yield return StartCoroutine(WaitForTime (m_delayBeforeObjectivesAnimates));
		
		if (m_MVTObjectivePanelTitleAnimator != null) 
		{
			m_MVTObjectivePanelTitleAnimator.gameObject.SetActive (true);
			m_MVTObjectivePanelTitleAnimator.enabled = true;
			animatorsActived.Add (m_MVTObjectivePanelTitleAnimator);
			PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
		}
		
		yield return StartCoroutine(WaitForTime (m_delayBeforeObjectivesAnimates));
		
		for (int objectiveIndex = 0; objectiveIndex < numSecondaryObjectives; ++objectiveIndex) 
		{
			m_MVTObjectivesPanels[objectiveIndex].ShowCompleteStatus(true, false);
			
			if (m_MVTObjectivesPanels[objectiveIndex].Completed) 
			{
				PlaySound (UI_AudioPlayer.UISound.ResSecObjectiveChall);
			}
			animatorsActived.AddRange (m_MVTObjectivesPanels[objectiveIndex].m_animators);
			
			m_startedWaitingTime = Time.realtimeSinceStartup;
			PlaySound (UI_AudioPlayer.UISound.ResCheckBoxSwipeIn);
			// The first part of this condition holds on every pass, so each secondary objective,
			// the last one included, is followed by the 0.15 s pause.
			while(objectiveIndex < numSecondaryObjectives && (m_animationInProgress && Time.realtimeSinceStartup < (m_startedWaitingTime + m_objectiveWaitDisplayTime)))
				yield return new WaitForEndOfFrame ();
		}
		yield return StartCoroutine(WaitForTime (m_delayBetweenMenuCatagories)); //Delay by time.
		
		if (m_JobsBoxAnimator != null) 
		{
			m_JobsBoxAnimator.gameObject.SetActive (true);
			m_JobsBoxAnimator.enabled = true;
			animatorsActived.Add (m_JobsBoxAnimator);
		}
		
		yield return StartCoroutine(WaitForTime (m_delayBeforeObjectivesAnimates));
		
		if (m_JobsPanelTitleAnimator != null) 
		{
			m_JobsPanelTitleAnimator.gameObject.SetActive (true);
			m_JobsPanelTitleAnimator.enabled = true;
			animatorsActived.Add (m_JobsPanelTitleAnimator);
			PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
		}
		
		yield return StartCoroutine(WaitForTime (m_delayBeforeObjectivesAnimates));
		
		for (int jobIndex = 0; jobIndex < jobSet.m_jobs.Length && jobIndex < m_jobsPanels.Length; jobIndex++) 
		{
			m_jobsPanels[jobIndex].ShowCompleteStatus(true, false);
			
			if (m_jobsPanels[jobIndex].Completed) 
			{
				PlaySound (UI_AudioPlayer.UISound.ResSecObjectiveChall);
			}
			animatorsActived.AddRange (m_jobsPanels[jobIndex].m_animators);
			
			m_startedWaitingTime = Time.realtimeSinceStartup;
			PlaySound (UI_AudioPlayer.UISound.ResCheckBoxSwipeIn);
			// Here the pause is left out after the last job, when jobIndex equals Length − 1.
			while(jobIndex < jobSet.m_jobs.Length-1 && (m_animationInProgress && Time.realtimeSinceStartup < (m_startedWaitingTime + m_objectiveWaitDisplayTime)))
				yield return new WaitForEndOfFrame ();

		}
		// If animation stopped before this point, every animator started above is snapped to its
		// end state.
		if (!m_animationInProgress) {
			foreach (Animator aAnimator in animatorsActived) {
				if (aAnimator.enabled && aAnimator.gameObject.activeInHierarchy) {
					aAnimator.SetBool("SkipToEnd", true);
				}
			}
		}

		// No objective checkbox sound, next animation should be a score one instead

		yield return StartCoroutine(WaitForTime (m_delayBeforeObjectivesAnimates));

		// Not yielded: the score stage runs as its own coroutine while this one finishes its last
		// wait and ends.
		StartCoroutine (PopulateScorePanel());
	}
	
	/// <summary>
	/// Puts a score icon in its final look without a count: the on or off variant by state, and the
	/// value text only for an awarded icon that is not stopping on its title. With stopOnTitle the
	/// on-title stays visible at its last frame instead of the value, which the artifact icon uses
	/// with a score of 0.
	/// </summary>
	void SetUIScoreFinalState (UI_ScoreIcons icon, bool state, int score, bool stopOnTitle = false)
	{
		if(icon.m_text != null)
		{
			icon.m_text.gameObject.SetActive(state && !stopOnTitle);
			icon.m_text.SetInteger(0.0f, score);
		}

		if(icon.m_onAnimator != null)
		{
			icon.m_onAnimator.gameObject.SetActive(state);
		}

		if(icon.m_offAnimator != null)
		{
			icon.m_offAnimator.gameObject.SetActive(!state);	
		}

		if(icon.m_onTitleAnimator != null)
		{
			icon.m_onTitleAnimator.enabled = stopOnTitle;
			icon.m_onTitleAnimator.gameObject.SetActive(stopOnTitle);
			if (stopOnTitle) 
			{
				icon.m_onTitleAnimator.SetBool ("SkipToEnd", true);
			}
		}
		
		if(icon.m_offTitleAnimator != null)
		{
			icon.m_offTitleAnimator.gameObject.SetActive(!state);
		}
	}
	
	/// <summary>
	/// Final score layout without waits. Called on a skip, and again each time the controller
	/// triangle toggles the leaderboard, so it must set every icon from the tracking data alone.
	/// </summary>
	void InstantPopulateScorePanel()
	{
		m_scoreBonusBoxAnimator.gameObject.SetActive(true);
		DisableAnimator(m_scoreBonusBoxAnimator);
		
		m_scoreBonusBoxTitleAnimator.gameObject.SetActive(true);
		DisableAnimator(m_scoreBonusBoxTitleAnimator);
		
		m_totalScoreBoxAnimator.gameObject.SetActive(true);
		DisableAnimator(m_totalScoreBoxAnimator);
		
		m_totalScoreTitleAnimator.gameObject.SetActive(true);
		DisableAnimator(m_totalScoreTitleAnimator);
		
		m_totalScoreStampAnimator.gameObject.SetActive(true);
		DisableAnimator(m_totalScoreStampAnimator);

		m_animationInProgress = false;

		m_noAlertsScoreIcon.DisableAllAnimators ();
		m_noDamageScoreIcon.DisableAllAnimators ();
		m_unseenScoreIcon.DisableAllAnimators ();
		m_escapedScoreIcon.DisableAllAnimators ();
		m_killsScoreIcon.DisableAllAnimators ();
		m_cashScoreIcon.DisableAllAnimators ();
		m_penaltiesScoreIcon.DisableAllAnimators ();
		// On a failed mission the penalties icon is made visible; its on or off look is set
		// further down from the punishment total.
		if (!m_missionSuccessFul) 
		{
			m_penaltiesScoreIcon.gameObject.SetActive(true);
		}
		// Called again because the failure case may just have activated the icon.
		m_penaltiesScoreIcon.DisableAllAnimators ();

		SetUIScoreFinalState(m_noAlertsScoreIcon, m_endOfLevelBonuses.BonusAwarded(PlayerScoreTracking.ScoreEvent.NoAlarmsBonus), PlayerScoreTracking.GetSharedMoney(PlayerScoreTracking.ScoreEvent.NoAlarmsBonus), false);
		SetUIScoreFinalState(m_noDamageScoreIcon, m_endOfLevelBonuses.BonusAwarded(PlayerScoreTracking.ScoreEvent.NoDamageBonus), PlayerScoreTracking.GetSharedMoney(PlayerScoreTracking.ScoreEvent.NoDamageBonus), false);
		SetUIScoreFinalState(m_unseenScoreIcon, m_endOfLevelBonuses.BonusAwarded(PlayerScoreTracking.ScoreEvent.NotSeenBonus), PlayerScoreTracking.GetSharedMoney(PlayerScoreTracking.ScoreEvent.NotSeenBonus), false);
		// The escaped icon shows the player's CoOp category money and is hidden entirely when that
		// bonus was not awarded.
		SetUIScoreFinalState (m_escapedScoreIcon, m_endOfLevelBonuses.BonusAwarded (PlayerScoreTracking.ScoreEvent.EscapedBonus), m_scoreTracking.GetTotalMoneyForCategory (PlayerScoreTracking.ScoreCategory.CoOp, m_currentPlayer.PlayerNumber), false);
		m_escapedScoreIcon.gameObject.SetActive (m_endOfLevelBonuses.BonusAwarded (PlayerScoreTracking.ScoreEvent.EscapedBonus));

		int killsScore = m_scoreTracking.GetTotalMoneyForCategory (PlayerScoreTracking.ScoreCategory.Kills, m_currentPlayer.PlayerNumber);
		SetUIScoreFinalState(m_killsScoreIcon, true, CapValueNotNegative(killsScore), false);

		// Cash is collectables plus objectives plus carried items; kills and cash are clamped at
		// zero, so a kills total of −150 shows as 0.
		int cashScore = (m_scoreTracking.GetTotalMoneyForCategory(PlayerScoreTracking.ScoreCategory.Collectables, m_currentPlayer.PlayerNumber) + m_scoreTracking.GetTotalMoneyForCategory(PlayerScoreTracking.ScoreCategory.Objectives, m_currentPlayer.PlayerNumber)  + m_scoreTracking.GetTotalMoneyForCategory(PlayerScoreTracking.ScoreCategory.CarryItems, m_currentPlayer.PlayerNumber));
		SetUIScoreFinalState(m_cashScoreIcon, true, CapValueNotNegative(cashScore), false);

		//Ensure that on/off states don't overlay on each other
		m_killsScoreIcon.m_onImage.color = new Color(m_killsScoreIcon.m_onImage.color.r, m_killsScoreIcon.m_onImage.color.g, m_killsScoreIcon.m_onImage.color.b, 1f);
		m_cashScoreIcon.m_onImage.color = new Color(m_cashScoreIcon.m_onImage.color.r, m_cashScoreIcon.m_onImage.color.g, m_cashScoreIcon.m_onImage.color.b, 1f);
		m_penaltiesScoreIcon.m_onImage.color = new Color(m_penaltiesScoreIcon.m_onImage.color.r, m_penaltiesScoreIcon.m_onImage.color.g, m_penaltiesScoreIcon.m_onImage.color.b, 1f);
		m_artifactScoreIcon.m_onImage.color = new Color(m_artifactScoreIcon.m_onImage.color.r, m_artifactScoreIcon.m_onImage.color.g, m_artifactScoreIcon.m_onImage.color.b, 1f);

		int penaltyScore = m_scoreTracking.GetTotalMoneyForCategory (PlayerScoreTracking.ScoreCategory.Punishment, m_currentPlayer.PlayerNumber);

		// The icon is on when any punishment money was recorded and then shows the shared
		// death-penalty amount.
		SetUIScoreFinalState(m_penaltiesScoreIcon, penaltyScore != 0, PlayerScoreTracking.GetSharedMoney(PlayerScoreTracking.ScoreEvent.DeathPenalty), false);
		
		// The artifact only counts on a successful mission; its icon shows the title rather than a
		// value.
		bool artifactCollected = m_missionSummaryHelper.GetArtifactCollectedForPlayer(m_currentPlayer) && m_missionSuccessFul;
		m_artifactScoreIcon.gameObject.SetActive(artifactCollected);
		m_artifactScoreIcon.DisableAllAnimators();
		SetUIScoreFinalState (m_artifactScoreIcon, artifactCollected, 0, true);

		// The total is all of the player's mission money, clamped at zero and shown without a
		// count.
		int totalScore = m_scoreTracking.GetTotalMoney(m_currentPlayer.PlayerNumber);
		
		m_totalScore.SetInteger(0.0f, CapValueNotNegative(totalScore));
	}
	
	/// <summary>
	/// Second stage of the chain, run once per screen through m_firstTimeThroughScore. Values go
	/// into the icon texts up front, then icons are revealed in order: no alarms, no damage,
	/// unseen, escaped when awarded, kills, cash, artifact on a successful mission, then the total
	/// box, title and stamp. An awarded bonus runs stamp, sound, title, then value; a missed one
	/// shows its off stamp and title with failure sounds.
	/// </summary>
	IEnumerator PopulateScorePanel()
	{
		if(m_firstTimeThroughScore)
		{
			
			List<Animator> animatorsActived = new List<Animator>();

			int totalScore = m_scoreTracking.GetTotalMoney(m_currentPlayer.PlayerNumber);
			int cashScore = (m_scoreTracking.GetTotalMoneyForCategory(PlayerScoreTracking.ScoreCategory.Collectables, m_currentPlayer.PlayerNumber) + m_scoreTracking.GetTotalMoneyForCategory(PlayerScoreTracking.ScoreCategory.Objectives, m_currentPlayer.PlayerNumber)  + m_scoreTracking.GetTotalMoneyForCategory(PlayerScoreTracking.ScoreCategory.CarryItems, m_currentPlayer.PlayerNumber));
			int penaltyScore = m_scoreTracking.GetTotalMoneyForCategory (PlayerScoreTracking.ScoreCategory.Punishment, m_currentPlayer.PlayerNumber);
			int killsScore = m_scoreTracking.GetTotalMoneyForCategory (PlayerScoreTracking.ScoreCategory.Kills, m_currentPlayer.PlayerNumber);

			m_killsScoreIcon.m_text.SetInteger(0.0f, CapValueNotNegative(killsScore));
			m_cashScoreIcon.m_text.SetInteger(0.0f, CapValueNotNegative(cashScore));
			// Unlike kills and cash, the penalty text is not clamped.
			m_penaltiesScoreIcon.m_text.SetInteger(0.0f, penaltyScore);

			// Hidden for now; shown again just before kills when there is a penalty, and its
			// stamp, title and value come after the total.
			if(penaltyScore == 0)
			{
				m_penaltiesScoreIcon.gameObject.SetActive(false);
			}
			
			// Timing per icon: the stamp sound comes 0.15 s after the stamp, the title a further
			// 0.3 − 0.15 = 0.15 s later, and the value 0.8 s after the title.
			float m_delayBeforeValue = 0.8f; //Delay in time.
			float m_delayBeforeTitle = 0.3f; //Delay in time.
			float m_delayBeforeStampSound = 0.15f; //Delay in time.
			
			if (m_endOfLevelBonuses.BonusAwarded (PlayerScoreTracking.ScoreEvent.EscapedBonus)) 
			{
				m_escapedScoreIcon.gameObject.SetActive(true);
			}

			if (m_scoreBonusBoxAnimator != null) 
			{
				m_scoreBonusBoxAnimator.gameObject.SetActive (true);
				EnableAnimator(m_scoreBonusBoxAnimator);
				animatorsActived.Add (m_scoreBonusBoxAnimator);
			}

			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

			if (m_scoreBonusBoxTitleAnimator != null) 
			{
				m_scoreBonusBoxTitleAnimator.gameObject.SetActive (true);
				EnableAnimator(m_scoreBonusBoxTitleAnimator);
				animatorsActived.Add (m_scoreBonusBoxTitleAnimator);
				PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
			}

			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));
			
			if (m_endOfLevelBonuses.BonusAwarded (PlayerScoreTracking.ScoreEvent.NoAlarmsBonus)) 
			{
				m_noAlertsScoreIcon.m_onAnimator.gameObject.SetActive (true);
				EnableAnimator(m_noAlertsScoreIcon.m_onAnimator);
				animatorsActived.Add (m_noAlertsScoreIcon.m_onAnimator);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResNoAlarmsSwipeIn);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResSuccessTextSwipeIn);

				// Titles appear only before the unlocks stage has run, and are hidden again once
				// the value shows.
				m_noAlertsScoreIcon.m_onTitleAnimator.gameObject.SetActive (m_firstTimeThroughUnlock);
				EnableAnimator(m_noAlertsScoreIcon.m_onTitleAnimator);
				animatorsActived.Add (m_noAlertsScoreIcon.m_onTitleAnimator);

				yield return StartCoroutine (WaitForTime (m_delayBeforeValue));
				PlaySound (UI_AudioPlayer.UISound.ResAlarmDamSeenPointsSwipeIn);
				m_noAlertsScoreIcon.m_text.gameObject.SetActive (true);
				EnableAnimator (m_noAlertsScoreIcon.m_textAnimator);
				animatorsActived.Add (m_noAlertsScoreIcon.m_textAnimator);
				m_noAlertsScoreIcon.m_text.SetInteger (0.0f, PlayerScoreTracking.GetSharedMoney(PlayerScoreTracking.ScoreEvent.NoAlarmsBonus));
				m_noAlertsScoreIcon.m_onTitleAnimator.gameObject.SetActive(false);
			} 
			else 
			{
				m_noAlertsScoreIcon.m_offAnimator.gameObject.SetActive (true);
				EnableAnimator(m_noAlertsScoreIcon.m_offAnimator);
				animatorsActived.Add (m_noAlertsScoreIcon.m_offAnimator);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResFailed);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResFailedTextSwipeIn);
				m_noAlertsScoreIcon.m_offTitleAnimator.gameObject.SetActive (true);
				EnableAnimator(m_noAlertsScoreIcon.m_offTitleAnimator);
				animatorsActived.Add (m_noAlertsScoreIcon.m_offTitleAnimator);
			}

			yield return StartCoroutine (WaitForTime (m_delayBetweenScoreIcons)); //Delay by time.

			if (m_endOfLevelBonuses.BonusAwarded (PlayerScoreTracking.ScoreEvent.NoDamageBonus)) 
			{
				m_noDamageScoreIcon.m_onAnimator.gameObject.SetActive (true);
				EnableAnimator(m_noDamageScoreIcon.m_onAnimator);
				animatorsActived.Add (m_noDamageScoreIcon.m_onAnimator);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResNoDamageSwipeIn);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResSuccessTextSwipeIn);
				m_noDamageScoreIcon.m_onTitleAnimator.gameObject.SetActive (m_firstTimeThroughUnlock);
				EnableAnimator(m_noDamageScoreIcon.m_onTitleAnimator);
				animatorsActived.Add (m_noDamageScoreIcon.m_onTitleAnimator);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeValue));
				PlaySound (UI_AudioPlayer.UISound.ResAlarmDamSeenPointsSwipeIn);
				m_noDamageScoreIcon.m_text.gameObject.SetActive (true);
				EnableAnimator (m_noDamageScoreIcon.m_textAnimator);
				animatorsActived.Add (m_noDamageScoreIcon.m_textAnimator);
				m_noDamageScoreIcon.m_text.SetInteger(0.0f, PlayerScoreTracking.GetSharedMoney(PlayerScoreTracking.ScoreEvent.NoDamageBonus));
				m_noDamageScoreIcon.m_onTitleAnimator.gameObject.SetActive(false);
			} 
			else 
			{
				m_noDamageScoreIcon.m_offAnimator.gameObject.SetActive (true);
				EnableAnimator(m_noDamageScoreIcon.m_offAnimator);
				animatorsActived.Add (m_noDamageScoreIcon.m_offAnimator);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResFailed);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResFailedTextSwipeIn);
				m_noDamageScoreIcon.m_offTitleAnimator.gameObject.SetActive (true);
				EnableAnimator(m_noDamageScoreIcon.m_offTitleAnimator);
				animatorsActived.Add (m_noDamageScoreIcon.m_offTitleAnimator);
			}

			yield return StartCoroutine (WaitForTime (m_delayBetweenScoreIcons)); //Delay by time.

			if (m_endOfLevelBonuses.BonusAwarded (PlayerScoreTracking.ScoreEvent.NotSeenBonus)) 
			{
				m_unseenScoreIcon.m_onAnimator.gameObject.SetActive (true);
				EnableAnimator(m_unseenScoreIcon.m_onAnimator);
				animatorsActived.Add (m_unseenScoreIcon.m_onAnimator);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResNotSeenSwipeIn);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResSuccessTextSwipeIn);
				m_unseenScoreIcon.m_onTitleAnimator.gameObject.SetActive (m_firstTimeThroughUnlock);
				EnableAnimator(m_unseenScoreIcon.m_onTitleAnimator);
				animatorsActived.Add (m_unseenScoreIcon.m_onTitleAnimator);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeValue));
				PlaySound (UI_AudioPlayer.UISound.ResAlarmDamSeenPointsSwipeIn);
				m_unseenScoreIcon.m_text.gameObject.SetActive (true);
				EnableAnimator (m_unseenScoreIcon.m_textAnimator);
				animatorsActived.Add (m_unseenScoreIcon.m_textAnimator);
				m_unseenScoreIcon.m_text.SetInteger(0.0f, PlayerScoreTracking.GetSharedMoney(PlayerScoreTracking.ScoreEvent.NotSeenBonus));
				m_unseenScoreIcon.m_onTitleAnimator.gameObject.SetActive(false);
			} 
			else 
			{
				m_unseenScoreIcon.m_offAnimator.gameObject.SetActive (true);
				EnableAnimator(m_unseenScoreIcon.m_offAnimator);
				animatorsActived.Add (m_unseenScoreIcon.m_offAnimator);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResFailed);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResFailedTextSwipeIn);
				m_unseenScoreIcon.m_offTitleAnimator.gameObject.SetActive (true);
				EnableAnimator(m_unseenScoreIcon.m_offTitleAnimator);
				animatorsActived.Add (m_unseenScoreIcon.m_offTitleAnimator);
			}

			if (m_endOfLevelBonuses.BonusAwarded (PlayerScoreTracking.ScoreEvent.EscapedBonus)) 
			{
				yield return StartCoroutine (WaitForTime (m_delayBetweenScoreIcons)); //Delay by time.

				m_escapedScoreIcon.m_onAnimator.gameObject.SetActive (true);
				EnableAnimator(m_escapedScoreIcon.m_onAnimator);
				animatorsActived.Add (m_escapedScoreIcon.m_onAnimator);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResNotSeenSwipeIn);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResSuccessTextSwipeIn);
				m_escapedScoreIcon.m_onTitleAnimator.gameObject.SetActive (m_firstTimeThroughUnlock);
				EnableAnimator(m_escapedScoreIcon.m_onTitleAnimator);
				animatorsActived.Add (m_escapedScoreIcon.m_onTitleAnimator);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeValue));
				PlaySound (UI_AudioPlayer.UISound.ResAlarmDamSeenPointsSwipeIn);
				m_escapedScoreIcon.m_text.gameObject.SetActive (true);
				EnableAnimator (m_escapedScoreIcon.m_textAnimator);
				animatorsActived.Add (m_escapedScoreIcon.m_textAnimator);
				m_escapedScoreIcon.m_text.SetInteger(0.0f, m_scoreTracking.GetTotalMoneyForCategory (PlayerScoreTracking.ScoreCategory.CoOp, m_currentPlayer.PlayerNumber));
				m_escapedScoreIcon.m_onTitleAnimator.gameObject.SetActive(false);
			}

			yield return StartCoroutine (WaitForTime (m_delayBetweenScoreIcons)); //Delay by time.

			bool artifactCollected = m_missionSummaryHelper.GetArtifactCollectedForPlayer(m_currentPlayer);
			if (artifactCollected && m_missionSuccessFul) 
			{
				m_artifactScoreIcon.gameObject.SetActive (true);
			}

			if(penaltyScore != 0)
			{
				m_penaltiesScoreIcon.gameObject.SetActive(true);
			}

			m_killsScoreIcon.m_onAnimator.gameObject.SetActive (true);
			EnableAnimator(m_killsScoreIcon.m_onAnimator);
			animatorsActived.Add (m_killsScoreIcon.m_onAnimator);
			yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
			
			// A kills score of zero or below plays the failure stamp sound here and the no-points
			// sound when the value appears.
			if(CapValueNotNegative (killsScore) != 0)
			{
				PlaySound (UI_AudioPlayer.UISound.ResKillsSwipeIn);
			}
			else
			{
				PlaySound (UI_AudioPlayer.UISound.ResFailed);
			}
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
			PlaySound (UI_AudioPlayer.UISound.ResFailedTextSwipeIn);
			m_killsScoreIcon.m_onTitleAnimator.gameObject.SetActive (m_firstTimeThroughUnlock);
			EnableAnimator(m_killsScoreIcon.m_onTitleAnimator);
			animatorsActived.Add (m_killsScoreIcon.m_onTitleAnimator);
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeValue));

			if(CapValueNotNegative (killsScore) == 0)
			{
				PlaySound (UI_AudioPlayer.UISound.ResNoPoints);	
			}
			else
			{
				PlaySound (UI_AudioPlayer.UISound.ResKillsPointsSwipeIn);
			}

			m_killsScoreIcon.m_text.gameObject.SetActive (true);
			EnableAnimator (m_killsScoreIcon.m_textAnimator);
			animatorsActived.Add (m_killsScoreIcon.m_textAnimator);
			m_killsScoreIcon.m_onTitleAnimator.gameObject.SetActive(false);
			yield return StartCoroutine (WaitForTime (m_delayBetweenScoreIcons)); //Delay by time.
			
			m_cashScoreIcon.m_onAnimator.gameObject.SetActive (true);
			EnableAnimator(m_cashScoreIcon.m_onAnimator);
			animatorsActived.Add (m_cashScoreIcon.m_onAnimator);
			yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
			
			// Same rule as kills, applied to the clamped cash score.
			if(CapValueNotNegative (cashScore) != 0)
			{
				PlaySound (UI_AudioPlayer.UISound.ResXPSwipeIn);
			}
			else
			{
				PlaySound (UI_AudioPlayer.UISound.ResFailed);
			}
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
			PlaySound (UI_AudioPlayer.UISound.ResFailedTextSwipeIn);
			m_cashScoreIcon.m_onTitleAnimator.gameObject.SetActive (m_firstTimeThroughUnlock);
			EnableAnimator(m_cashScoreIcon.m_onTitleAnimator);
			animatorsActived.Add (m_cashScoreIcon.m_onTitleAnimator);
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeValue));

			if(CapValueNotNegative (cashScore) == 0)
			{
				PlaySound (UI_AudioPlayer.UISound.ResNoPoints);
			}
			else
			{
				PlaySound (UI_AudioPlayer.UISound.ResXPPointsSwipeIn);
			}
				
			m_cashScoreIcon.m_text.gameObject.SetActive (true);
			EnableAnimator (m_cashScoreIcon.m_textAnimator);
			animatorsActived.Add (m_cashScoreIcon.m_textAnimator);
			m_cashScoreIcon.m_onTitleAnimator.gameObject.SetActive(false);
			yield return StartCoroutine (WaitForTime (m_delayBetweenScoreIcons)); //Delay by time.

			// Unlike the other bonuses the artifact shows no value, only its stamp and title.
			if (m_missionSuccessFul && artifactCollected) 
			{
				m_artifactScoreIcon.m_onAnimator.gameObject.SetActive (true);
				EnableAnimator (m_artifactScoreIcon.m_onAnimator);
				animatorsActived.Add (m_artifactScoreIcon.m_onAnimator);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResXPSwipeIn);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle - m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResXPPointsSwipeIn);
				m_artifactScoreIcon.m_onTitleAnimator.gameObject.SetActive (m_firstTimeThroughUnlock);
				EnableAnimator (m_artifactScoreIcon.m_onTitleAnimator);
				animatorsActived.Add (m_artifactScoreIcon.m_onTitleAnimator);
			}

			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

			if (m_totalScoreBoxAnimator != null) 
			{
				m_totalScoreBoxAnimator.gameObject.SetActive (true);
				EnableAnimator(m_totalScoreBoxAnimator);
				animatorsActived.Add (m_totalScoreBoxAnimator);
			}
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

			if (m_totalScoreTitleAnimator != null) 
			{
				m_totalScoreTitleAnimator.gameObject.SetActive (true);
				EnableAnimator(m_totalScoreTitleAnimator);
				animatorsActived.Add (m_totalScoreTitleAnimator);
				PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
			}
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

			if (m_totalScoreStampAnimator != null) 
			{
				m_totalScoreStampAnimator.gameObject.SetActive (true);
				EnableAnimator(m_totalScoreStampAnimator);
				animatorsActived.Add (m_totalScoreStampAnimator);
			}
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

			// The colour is saved so the negative tint used while counting off the penalty can be
			// undone.
			Color totalScoreStartColor = m_totalScore.TextItem.color;
			// While animating, the total first counts over 1.5 s to total minus penalty: a total
			// of 900 with a penalty of −200 counts to 1100. Without animation the final total is
			// shown at once.
			if (m_firstTimeThroughScore && m_animationInProgress) 
			{
				if(CapValueNotNegative (totalScore - penaltyScore) > 0)
				{
					PlaySound (UI_AudioPlayer.UISound.ResTotalScore);
				}
				// Clamped at zero, so a total minus penalty below zero shows as 0.
				m_totalScore.SetInteger (m_bonusScoreCountUptime, CapValueNotNegative (totalScore - penaltyScore));
			} 
			else 
			{
				m_totalScore.SetInteger (0.0f, CapValueNotNegative (totalScore));
			}
			
			if (penaltyScore != 0) 
			{
				yield return StartCoroutine (WaitForTime (m_delayBeforeValue));

				m_penaltiesScoreIcon.m_onAnimator.gameObject.SetActive (true);
				yield return StartCoroutine (WaitForTime (m_delayBeforeStampSound));
				PlaySound (UI_AudioPlayer.UISound.ResPenalty);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeTitle-m_delayBeforeStampSound));
				m_penaltiesScoreIcon.m_onTitleAnimator.gameObject.SetActive (m_firstTimeThroughUnlock);
				EnableAnimator(m_penaltiesScoreIcon.m_onTitleAnimator);
				animatorsActived.Add (m_penaltiesScoreIcon.m_onTitleAnimator);
				
				yield return StartCoroutine (WaitForTime (m_delayBeforeValue));
				m_penaltiesScoreIcon.m_text.gameObject.SetActive (true);
				EnableAnimator (m_penaltiesScoreIcon.m_textAnimator);
				animatorsActived.Add (m_penaltiesScoreIcon.m_textAnimator);
				EnableAnimator (m_penaltiesScoreIcon.m_onAnimator);
				animatorsActived.Add (m_penaltiesScoreIcon.m_onAnimator);
				m_penaltiesScoreIcon.m_onTitleAnimator.gameObject.SetActive(false);
			}
			
			// With no animation in progress the final count takes no time.
			float countTime = m_bonusScoreCountUptime;
			if (!m_animationInProgress) 
			{
				countTime = 0.0f;
			}
			
			// With a penalty, points from kills or cash, and animation still running, the tinted
			// total counts from the first value to the real total, 1100 down to 900 in the same
			// example, with the lose-points sound.
			if (penaltyScore != 0 && m_animationInProgress && killsScore+cashScore > 0)
			{
				yield return StartCoroutine (WaitForTime (m_delayBetweenScoreIcons)); //Delay by time.

				m_totalScore.TextItem.color = m_TotalScoreNegativeColor;
				m_totalScore.SetInteger(countTime, CapValueNotNegative (totalScore));
				PlaySound (UI_AudioPlayer.UISound.ResLosePoints);

				yield return StartCoroutine (WaitForTime (countTime));
			}

			m_totalScore.TextItem.color = totalScoreStartColor;

			foreach (Animator aAnimator in animatorsActived) {
				if (aAnimator.enabled && aAnimator.gameObject.activeInHierarchy) {
					aAnimator.SetBool("SkipToEnd", true);
				}
			}

			// Cleared so a later start of this coroutine does nothing; the unlocks stage is then
			// started without being yielded.
			m_firstTimeThroughScore = false;

			StartCoroutine (PopulateUnlocksPanel());
		}
	}	
	
	/// <summary>
	/// Activates the object, and enables its animator only when one is given and doAnimate is set.
	/// </summary>
	void StartAnimation (GameObject animatedObject, Animator animator, bool doAnimate)
	{
		animatedObject.SetActive (true);
		
		if (animator != null && doAnimate) {
			animator.enabled = true;
		}
	}
	
	/// <summary>
	/// Shared money for the event when the bonus was awarded, otherwise 0.
	/// </summary>
	int GetBonusAmount (EndOfLevelBonuses endOfLevelBonuses, PlayerScoreTracking.ScoreEvent scoreEvent)
	{
		int bonusScore = 0;
		if(endOfLevelBonuses.BonusAwarded(scoreEvent))
		{
			bonusScore = PlayerScoreTracking.GetSharedMoney(scoreEvent);
		}
		return bonusScore;
	}
	
	/// <summary>
	/// Clamps below at zero: −40 gives 0, 250 stays 250.
	/// </summary>
	int CapValueNotNegative (int value)
	{
		return Mathf.Max(0, value);
	}

	IEnumerable WaitForAnimation(bool doFullWait)
	{
		m_startedWaitingTime = Time.realtimeSinceStartup;
		while(m_animationInProgress && Time.realtimeSinceStartup < (m_startedWaitingTime + (doFullWait ? m_scoreLerpTime : m_shortWaitTime)))
			yield return new WaitForEndOfFrame ();

		m_totalScore.SetLerpFromCurrentValue();
	}
	
	bool SetBonusScoreText (EndOfLevelBonuses endOfLevelBonuses, UI_DigitTextLerp scoreText, UI_CheckBox scoreCheckBox, PlayerScoreTracking.ScoreEvent scoreEvent)
	{
		if(endOfLevelBonuses.BonusAwarded(scoreEvent))
		{
			scoreText.gameObject.SetActive(false);
			scoreCheckBox.SetChecked(true);
			return true;
		}
		else
		{
			scoreText.gameObject.SetActive(false);
			scoreCheckBox.SetChecked(false);
			return false;
		}
	}
	
	/// <summary>
	/// Runs for the MissionSuccess state: shows the success objects, reveals the two mission-text
	/// animators 0.375 s apart, snaps them to their end, and after 2 s ends the animation.
	/// </summary>
	IEnumerator PopulateMissionComplete ()
	{
		List<Animator> animatorsActivated = new List<Animator> ();

		foreach(GameObject successObject in m_missionSuccessObjects)
		{
			successObject.SetActive(true);
		}

		yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));

		m_missionTextAnimator.gameObject.SetActive (true);
		animatorsActivated.Add (m_missionTextAnimator);

		yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));

		m_missionCompleteTextAnimator.gameObject.SetActive (true);
		animatorsActivated.Add (m_missionCompleteTextAnimator);

		yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));

		foreach (Animator aAnimator in animatorsActivated) {
			if (aAnimator.enabled && aAnimator.gameObject.activeInHierarchy) {
				aAnimator.SetBool("SkipToEnd", true);
			}
		}

		yield return StartCoroutine (WaitForTime (m_delayBeforeAutomatedNextState));

		m_animationInProgress = false;
	}
	
	/// <summary>
	/// Runs for the MissionFailed state, with the same timing as PopulateMissionComplete but the
	/// failure objects and texts.
	/// </summary>
	IEnumerator PopulateMissionFailed ()
	{
		List<Animator> animatorsActivated = new List<Animator> ();

		foreach(GameObject failedObject in m_missionFailedObjects)
		{
			failedObject.SetActive(true);
		}
		
		yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));
			
		m_failMissionTextAnimator.gameObject.SetActive (true);
		animatorsActivated.Add (m_failMissionTextAnimator);
			
		yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));
			
		m_missionFailTextAnimator.gameObject.SetActive (true);
		animatorsActivated.Add (m_missionFailTextAnimator);
			
		yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));

		foreach (Animator aAnimator in animatorsActivated) {
			if (aAnimator.enabled && aAnimator.gameObject.activeInHierarchy) {
				aAnimator.SetBool("SkipToEnd", true);
			}
		}

		yield return StartCoroutine (WaitForTime (m_delayBeforeAutomatedNextState));

		m_animationInProgress = false;
	}
	
	/// <summary>
	/// Final unlocks layout without waits, mirroring the end state of PopulateUnlocksPanel: credit
	/// and XP totals set directly, XP bar filled with its sound forced, then either the rank-up
	/// texts and unlocks panel or the next-tier preview or failure tip. It also sets the flags that
	/// stop the unlocks coroutine from running its body later.
	/// </summary>
	void InstantPopulateUnlocksPanel()
	{
		PlayerProfile playerProfile = m_currentPlayer.PlayerStats.Profile;
		if(playerProfile == null) 
		{
			Debug.LogError("Mission Summary screen couldn't get profile for player " + m_currentPlayer.PlayerNumber, this);
			return;
		}
		PlayerScoreTracking.Tier playerTier = m_currentPlayer.PlayerStats.GetCurrentTier();
		// The same set is later passed to SetNewTiersNotified, so it is read before anything is
		// marked.
		HashSet<PlayerScoreTracking.Tier> showTierSet = m_missionSummaryHelper.GetNewTiersForPlayer(playerProfile, playerTier);
	
		List<ItemKing.Item> newItemsList = (m_missionSummaryHelper.GetUnlockItemsForPlayer(showTierSet, playerTier, false));
		bool newMissionsUnlocked = false;
		
		newMissionsUnlocked = m_missionSummaryHelper.GetAndSetNewMissionsUnlockedForPlayer(m_missionDB, m_currentPlayer, playerProfile);
		
		// A rank-up counts as rewarding when it brought new items or missions; only then is the
		// rewards text filled and the unlocks panel shown.
		bool rankUpOccured = newItemsList.Count > 0 || newMissionsUnlocked;
			
		if (m_summaryXPBoxAnimator != null) 
		{
			m_summaryXPBoxAnimator.gameObject.SetActive (true);
			DisableAnimator(m_summaryXPBoxAnimator);
		}
		if (m_summaryXPTitleAnimator != null) 
		{
			m_summaryXPTitleAnimator.gameObject.SetActive (true);
			DisableAnimator(m_summaryXPTitleAnimator);
		}

		m_creditsIconAnimator.gameObject.SetActive (true);
		DisableAnimator(m_creditsIconAnimator);

		int creditsTotal = m_scoreTracking.GetTotalCredits(m_currentPlayer.PlayerNumber, m_missionSuccessFul);
		
		// Only one of the two credit animators is shown, chosen at the 1000 mark, but both texts
		// receive the value.
		if(creditsTotal >= 1000)
		{
			m_creditsTextAnimator.gameObject.SetActive (true);
			DisableAnimator(m_creditsTextAnimator);
		}
		else
		{
			m_creditsTextLessThan1000Animator.gameObject.SetActive (true);
			DisableAnimator(m_creditsTextLessThan1000Animator);
		}
		m_totalCredits.SetInteger(0.0f, creditsTotal);
		m_totalCreditsLessThan1000.SetInteger(0.0f, creditsTotal);

		m_XPIconAnimator.gameObject.SetActive(true);
		DisableAnimator (m_XPIconAnimator);

		int xpTotal = m_scoreTracking.GetTotalXP(m_currentPlayer.PlayerNumber);

		if(xpTotal >= 1000)
		{
			m_XPTextsAnimator.gameObject.SetActive(true);
			DisableAnimator (m_XPTextsAnimator);
		}
		else
		{
			m_XPTextLessThan1000Animator.gameObject.SetActive(true);
			DisableAnimator (m_XPTextLessThan1000Animator);
		}
		m_totalXP.SetInteger(0.0f, xpTotal);
		m_totalXPLessThan1000.SetInteger(0.0f, xpTotal);

		PopulateXPBar (true, true);

		// The rank-up path needs at least one tier in the set and a current tier other than the
		// enum's zero value.
		if (showTierSet.Count > 0 && playerTier != 0) 
		{
			m_missionSummaryHelper.FireRankUpStatEvent (m_currentPlayer);

			if (m_rankUpTextAnimator != null) 
			{
				m_rankUpTextAnimator.gameObject.SetActive (true);
				DisableAnimator(m_rankUpTextAnimator);

			}
			
			if (m_nextUnlocksBoxAnimator != null) 
			{
				m_nextUnlocksBoxAnimator.gameObject.SetActive (true);
				DisableAnimator(m_nextUnlocksBoxAnimator);
			}
			
			if (rankUpOccured) 
			{
				m_rankUpRewardsText.text = m_missionSummaryHelper.GetUnlockedString(newItemsList, newMissionsUnlocked, false);
			}

			if (m_newUnlocksTitleAnimator != null) 
			{
				m_newUnlocksTitleAnimator.gameObject.SetActive (true);
				DisableAnimator(m_newUnlocksTitleAnimator);
			}

			if (rankUpOccured) 
			{
				m_unlocksPanel.Show (newItemsList, true);
			}
			
			m_missionSummaryHelper.SetNewTiersNotified (playerProfile, showTierSet);
		}
		else if(playerTier != PlayerScoreTracking.Tier.Tier14)
		{
			int numNextUnlockItems = SetupNextUnlockItems (playerTier);
			
			if(m_missionSuccessFul)
			{
                int i;

				for (i = 0; i < numNextUnlockItems; i++) 
				{
					m_newItemsAnimators[i].transform.parent.gameObject.SetActive (true);
				}
				
				if (numNextUnlockItems > 0) 
				{
					if (m_nextUnlocksBoxAnimator != null) 
					{
						m_nextUnlocksBoxAnimator.gameObject.SetActive (true);
						DisableAnimator(m_nextUnlocksBoxAnimator);
					}

					if (m_nextUnlocksTitleAnimator != null) 
					{
						m_nextUnlocksTitleAnimator.gameObject.SetActive (true);
						DisableAnimator(m_nextUnlocksTitleAnimator);
					}

					for (i = 0; i < numNextUnlockItems; i++) 
					{
						m_newItemsAnimators[i].gameObject.SetActive (true);
						m_newItemsAnimators[i].enabled = false;
					}
				}
			}
			else
			{
				//fail message
				if (m_nextUnlocksBoxAnimator != null) 
				{
					m_nextUnlocksBoxAnimator.gameObject.SetActive (true);
					DisableAnimator(m_nextUnlocksBoxAnimator);
				}

				if (m_failTipTitleAnimator != null) 
				{
					m_failTipTitleAnimator.gameObject.SetActive (true);
					DisableAnimator(m_failTipTitleAnimator);
				}

				m_tipAnimator.gameObject.SetActive (true);
				DisableAnimator(m_tipAnimator);
			}
		}

		// Same end flags as the animated stage, so later phases start without animation.
		m_animationInProgress = false;
		m_skipToEnd = true;
		m_firstTimeThroughUnlock = false;
	}
	
	/// <summary>
	/// Third stage of the chain, run once per screen through m_firstTimeThroughUnlock. It reveals
	/// the summary box and title, the credits icon with its total counting up, then the XP the same
	/// way, fills the XP bar, and ends with either the rank-up texts and unlocks panel or the
	/// next-tier preview or failure tip.
	/// </summary>
	IEnumerator PopulateUnlocksPanel()
	{
		if(m_firstTimeThroughUnlock)
		{
			List<Animator> animatorsActivated = new List<Animator> ();

			// Stops with an error when the lead player's number is invalid or it has no XP record.
			if(!PlayerNumberExtensions.IsValid (m_currentPlayer.PlayerNumber) || m_playerXPRecords[(int)m_currentPlayer.PlayerNumber] == null)
			{
				Debug.LogError("Mission Summary screen doesn't have NP details for player " + m_currentPlayer.PlayerNumber, this);
				yield break;
			}
			
			PlayerProfile playerProfile = m_currentPlayer.PlayerStats.Profile;
			if(playerProfile == null) 
			{
				Debug.LogError("Mission Summary screen couldn't get profile for player " + m_currentPlayer.PlayerNumber, this);
				yield break;
			}

			PlayerScoreTracking.Tier playerTier = m_currentPlayer.PlayerStats.GetCurrentTier();
			HashSet<PlayerScoreTracking.Tier> showTierSet = m_missionSummaryHelper.GetNewTiersForPlayer(playerProfile, playerTier);
			
			List<ItemKing.Item> newItemsList = (m_missionSummaryHelper.GetUnlockItemsForPlayer(showTierSet, playerTier, false));
			bool newMissionsUnlocked = false;
			
			newMissionsUnlocked = m_missionSummaryHelper.GetAndSetNewMissionsUnlockedForPlayer(m_missionDB, m_currentPlayer, playerProfile);
			
			bool rankUpOccured = newItemsList.Count > 0 || newMissionsUnlocked;

			yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));

			// With no animation in progress these animators are disabled before their objects are
			// shown; EnableAnimator later re-enables them with SkipToEnd set.
			if (!m_animationInProgress) 
			{
				m_creditsIconAnimator.enabled = false;
				m_creditsTextAnimator.enabled = false;
				m_creditsTextLessThan1000Animator.enabled = false;
				m_XPIconAnimator.enabled = false;
				m_XPTextsAnimator.enabled = false;
				m_XPTextLessThan1000Animator.enabled = false;

				for (int imageIndex = 0; imageIndex < m_rankUpImagesAnimators.Length; imageIndex++) 
				{
					m_rankUpImagesAnimators[imageIndex].enabled = false;
				}

				for (int itemIndex = 0; itemIndex < m_newItemsAnimators.Length; itemIndex++) 
				{
					m_newItemsAnimators[itemIndex].enabled = false;
				}

				if (m_UnlocksTitleAnimator != null) 
				{
					m_UnlocksTitleAnimator.enabled = false;
				}
				m_UnlocksSubTitleAnimator.enabled = false;
				m_UnlocksArtifactCollected.enabled = false;
			}
			
			if (m_summaryXPBoxAnimator != null) 
			{
				m_summaryXPBoxAnimator.gameObject.SetActive (true);
				EnableAnimator(m_summaryXPBoxAnimator);
				animatorsActivated.Add(m_summaryXPBoxAnimator);
			}

			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

			if (m_summaryXPTitleAnimator != null) 
			{
				m_summaryXPTitleAnimator.gameObject.SetActive (true);
				EnableAnimator(m_summaryXPTitleAnimator);
				animatorsActivated.Add(m_summaryXPTitleAnimator);
				PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
			}
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

			PlaySound (UI_AudioPlayer.UISound.ResCashRankSwipeIn);
			m_creditsIconAnimator.gameObject.SetActive (true);
			EnableAnimator(m_creditsIconAnimator);
			animatorsActivated.Add(m_creditsIconAnimator);
			int creditsTotal = m_scoreTracking.GetTotalCredits(m_currentPlayer.PlayerNumber, m_missionSuccessFul);
			if(creditsTotal >= 1000)
			{
				m_creditsTextAnimator.gameObject.SetActive (true);
				EnableAnimator(m_creditsTextAnimator);
				animatorsActivated.Add(m_creditsTextAnimator);
			}
			else
			{
				m_creditsTextLessThan1000Animator.gameObject.SetActive (true);
				EnableAnimator(m_creditsTextLessThan1000Animator);
				animatorsActivated.Add(m_creditsTextLessThan1000Animator);
			}

			yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));

			// Once no animation is in progress the count-up time is zeroed for the rest of the
			// screen, so totals jump straight to their value.
			if (!m_animationInProgress) 
			{
				m_creditsCountupTime = 0.0f;
			}

			m_totalCredits.SetInteger(m_creditsCountupTime, creditsTotal);
			m_totalCreditsLessThan1000.SetInteger(m_creditsCountupTime, creditsTotal);
			
			if(creditsTotal > 0)
			{
				PlaySound (UI_AudioPlayer.UISound.ResCashRankCounter);
				// The wait covers the count-up plus the category gap; afterwards the lerp start
				// moves to the value now shown.
				yield return StartCoroutine (WaitForTime (m_creditsCountupTime+m_delayBetweenMenuCatagories));
				
				m_totalCredits.SetLerpFromCurrentValue ();

				if (m_creditsSlideAnimator != null && m_creditsTextAnimate && m_animationInProgress) {
					m_creditsTextAnimate.text = creditsTotal.ToString ();
					m_creditsTextAnimate.gameObject.SetActive(true);
					m_creditsSlideAnimator.enabled = true;
				}
			}

			if(m_firstTimeThroughUnlock)
			{
				// Moves the running credits total from its pre-mission value to the current one.
				UpdateCreditsTotal (true);
			}

			PlaySound (UI_AudioPlayer.UISound.ResCashRankSwipeIn);
			m_XPIconAnimator.gameObject.SetActive(true);
			EnableAnimator(m_XPIconAnimator);
			animatorsActivated.Add (m_XPIconAnimator);
			
			int xpTotal = m_scoreTracking.GetTotalXP(m_currentPlayer.PlayerNumber);
			if(xpTotal >= 1000)
			{
				m_XPTextsAnimator.gameObject.SetActive(true);
				EnableAnimator(m_XPTextsAnimator);
				animatorsActivated.Add (m_XPTextsAnimator);
			}
			else
			{
				m_XPTextLessThan1000Animator.gameObject.SetActive(true);
				EnableAnimator(m_XPTextLessThan1000Animator);
				animatorsActivated.Add (m_XPTextLessThan1000Animator);
			}
			
			yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates));

			if (!m_animationInProgress) 
			{
				m_creditsCountupTime = 0.0f;
			}
			
			m_totalXP.SetInteger(m_creditsCountupTime, xpTotal);
			m_totalXPLessThan1000.SetInteger(m_creditsCountupTime, xpTotal);
			
			if(xpTotal > 0)
			{
				PlaySound (UI_AudioPlayer.UISound.ResCashRankCounter);
				yield return StartCoroutine (WaitForTime (m_creditsCountupTime));
				m_totalXP.SetLerpFromCurrentValue ();
				
				yield return StartCoroutine (WaitForTime (m_delayBetweenMenuCatagories));

				if (m_xpSlideAnimator != null && m_xpTextAnimate != null && m_animationInProgress) {
					m_xpTextAnimate.text = xpTotal.ToString ();
					m_xpTextAnimate.gameObject.SetActive(true);
					m_xpSlideAnimator.enabled = true;
				}
			}
			
			if(m_firstTimeThroughUnlock)
			{
				// Fills the XP bar from the pre-mission to the new XP.
				PopulateXPBar (true);
			}
			if (showTierSet.Count > 0 && playerTier != 0) 
			{
				if(m_firstTimeThroughUnlock)
				{
					PlaySound (UI_AudioPlayer.UISound.ResRankUp);
					m_missionSummaryHelper.FireRankUpStatEvent (m_currentPlayer); //Don't want to be firing the event more than once.
				}

				if (m_rankUpTextAnimator != null)
				{
					m_rankUpTextAnimator.gameObject.SetActive (true);
					EnableAnimator (m_rankUpTextAnimator);
					animatorsActivated.Add (m_rankUpTextAnimator);
				}
				
				// Holds 1.5 s on the rank-up text before the next box.
				yield return StartCoroutine (WaitForTime (m_rankUpWaitDisplayTime));

				if (m_nextUnlocksBoxAnimator != null) 
				{
					m_nextUnlocksBoxAnimator.gameObject.SetActive (true);
					EnableAnimator (m_nextUnlocksBoxAnimator);
					animatorsActivated.Add (m_nextUnlocksBoxAnimator);
				}

				yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));
				
				if (rankUpOccured) 
				{
					m_rankUpRewardsText.text = m_missionSummaryHelper.GetUnlockedString(newItemsList, newMissionsUnlocked, false);
				}
				
				if (m_newUnlocksTitleAnimator != null) 
				{
					m_newUnlocksTitleAnimator.gameObject.SetActive (true);
					EnableAnimator (m_newUnlocksTitleAnimator);
					animatorsActivated.Add (m_newUnlocksTitleAnimator);
					PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
				}

				yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

				foreach (Animator aAnimator in animatorsActivated) {
					if (aAnimator.enabled && aAnimator.gameObject.activeInHierarchy) {
						aAnimator.SetBool("SkipToEnd", true);
					}
				}
				m_animationInProgress = true;

				if (rankUpOccured) 
				{
					m_unlocksPanel.Show (newItemsList, false);
				}
				
				m_missionSummaryHelper.SetNewTiersNotified (playerProfile, showTierSet);
			}
			else if(playerTier != PlayerScoreTracking.Tier.Tier14)
			{
				// Same preview as the instant layout, revealed with pauses.
				int numNextUnlockItems = SetupNextUnlockItems (playerTier);
				
				if(m_missionSuccessFul)
				{
                    int i;

					for (i = 0; i < numNextUnlockItems; i++) 
					{
						m_newItemsAnimators[i].transform.parent.gameObject.SetActive (true);
					}
					
					if (numNextUnlockItems > 0) 
					{
						if (m_nextUnlocksBoxAnimator != null) 
						{
							m_nextUnlocksBoxAnimator.gameObject.SetActive (true);
							EnableAnimator(m_nextUnlocksBoxAnimator);
							animatorsActivated.Add (m_nextUnlocksBoxAnimator);
						}

						yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

						if (m_nextUnlocksTitleAnimator != null) 
						{
							m_nextUnlocksTitleAnimator.gameObject.SetActive (true);
							EnableAnimator(m_nextUnlocksTitleAnimator);
							animatorsActivated.Add (m_nextUnlocksTitleAnimator);
							PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
						}

						yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));
						
						for (i = 0; i < numNextUnlockItems; i++) 
						{
							m_newItemsAnimators[i].gameObject.SetActive (true);
							animatorsActivated.Add(m_newItemsAnimators[i]);

							// Each preview item appears, its sound plays 0.2 s later, then the
							// rest of 0.375 s passes: 0.375 − 0.2 = 0.175 s.
							float m_delayInSeconds = 0.2f;
							
							yield return StartCoroutine (WaitForTime (m_delayInSeconds));

							PlaySound (UI_AudioPlayer.UISound.ResAvailSoonSwipeIn);
							
							yield return StartCoroutine (WaitForTime (m_delayBeforeCreditsAnimates-m_delayInSeconds));
						}
					}
				}
				else
				{
					//fail message
					if (m_nextUnlocksBoxAnimator != null) 
					{
						m_nextUnlocksBoxAnimator.gameObject.SetActive (true);
						EnableAnimator(m_nextUnlocksBoxAnimator);
						animatorsActivated.Add (m_nextUnlocksBoxAnimator);
					}
					
					yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));

					if (m_failTipTitleAnimator != null) 
					{
						m_failTipTitleAnimator.gameObject.SetActive (true);
						EnableAnimator(m_failTipTitleAnimator);
						animatorsActivated.Add (m_failTipTitleAnimator);
						PlaySound (UI_AudioPlayer.UISound.ResPrimSecChalTextSwipeIn);
					}
					
					yield return StartCoroutine (WaitForTime (m_delayBeforeObjectivesAnimates));
					
					m_tipAnimator.gameObject.SetActive (true);
					EnableAnimator(m_tipAnimator);
					animatorsActivated.Add (m_tipAnimator);
				}
			}
			foreach (Animator aAnimator in animatorsActivated) {
				if (aAnimator.enabled && aAnimator.gameObject.activeInHierarchy) {
					aAnimator.SetBool("SkipToEnd", true);
				}
			}
			// Same end flags as InstantPopulateUnlocksPanel.
			m_animationInProgress = false;
			m_skipToEnd = true;
			m_firstTimeThroughUnlock = false;
		}
	}	 
	
	/// <summary>
	/// Fills the next-rank preview for currentTier + 1: the tier's unlock label, then for each item
	/// whose unlock tier is that one its armoury sprite, localised name and a colour, the assault
	/// colour for Assault and the tactical colour for any other playstyle. Returns how many slots
	/// were filled: with two slots and three matching items it fills two, logs an error and returns
	/// 2.
	/// </summary>
	int SetupNextUnlockItems(PlayerScoreTracking.Tier currentTier)
	{
		PlayerScoreTracking.Tier nextTier = currentTier+1;
		
		LocalisationSystem.SetUIText(m_nextRankUnlocks, PlayerScoreTracking.GetTierUnlockString(nextTier));
		
		int numItemsThisTier = 0;
		
		foreach(ItemKing.Item item in ItemKing.cachedItemEnum)
		{
			if(ItemKing.GetUnlockTier(item) == nextTier)
			{
				if(numItemsThisTier >= m_nextRankUnlockItems.Length)
				{
					Debug.LogError ("ERROR: Sam promised only 2 unlock items per tier and the next tier has more than 2");
					break;
				}
				
				m_nextRankUnlockItems[numItemsThisTier].sprite = ItemKing.GetSprite(item, ItemKing.ItemSpriteType.Armoury);
				m_nextRankUnlockItemsNames[numItemsThisTier].text = LocalisationSystem.GetText(ItemKing.GetLocalisedName(item));
				
				ItemKing.ItemPlaystyle playstyle = ItemKing.GetItemPlaystyle(item);
				
				if(playstyle == ItemKing.ItemPlaystyle.Assault)
				{
					m_nextRankUnlockItemsOverlays[numItemsThisTier].color = HUDIndividual.m_assaultColor;
				}
				else
				{
					m_nextRankUnlockItemsOverlays[numItemsThisTier].color = HUDIndividual.m_tacticalColor;
				}
				
				numItemsThisTier++;
			}
		}
		
		
		return numItemsThisTier;
	}

	/// <summary>
	/// With no animation in progress, SkipToEnd is set before enabling so the element appears in
	/// its end pose.
	/// </summary>
	void EnableAnimator (Animator animator)
	{
		if (!m_animationInProgress) 
		{
			animator.SetBool ("SkipToEnd", true);
		}

		animator.enabled = true;
	}
	
	/// <summary>
	/// Per-frame driver. Order matters: timeouts are checked first so a forced exit wins over
	/// input, then accept, circle and triangle input, the host's choice check, the leaderboard
	/// re-check and the prompts.
	/// </summary>
	void Update ()
	{
		// Nothing more happens once a scene change has started.
		if(m_fadeoutStarted) return;
		
		// Host summary timeout, armed only for the online master client in Start.
		if(m_missionSummaryTimerActive && NetManager.NetServerTime > m_missionSummaryTimeout)
		{
			// Forces everyone off only when neither the local player nor the client has a key
			// rank-up still pending; otherwise the host raises ResultsFlowHasTimedOut so players
			// with a rank-up are moved on below.
			if(!m_showKeyRankUp && (!NetRoomGameView.Instance.ClientHasKeyRankUp || (NetRoomGameView.Instance.ClientHasKeyRankUp && NetRoomGameView.Instance.ClientSetIsReady)))
			{
				//timeout!
				Debug.LogWarning("UI_MissionSummaryScreenController: Forcing you off this Screen.", this);
				m_forceOffMissionSummaryScreen = true;
			}
			else if(NetManager.isMasterClient)
			{
				NetRoomGameView.Instance.ResultsFlowHasTimedOut = true;
			}
		}
		
		// Rank-up timeout, checked on the host only.
		if(m_rankUpTimerActive && NetManager.NetServerTime > m_rankUpTimeout && NetManager.isMasterClient)
		{
			// With no choice made the host leaves; with a choice made, HasTimedOut lets the choice
			// check further down act without waiting for the client.
			if(!m_rankUpScreenController.PlayerHasMadeChoice)
			{
				//timeout!
				Debug.LogWarning("UI_MissionSummaryScreenController: Forcing you off this Screen.", this);
				m_forceOffMissionSummaryScreen = true;
			}
			else
			{
				m_rankUpScreenController.HasTimedOut = true;
			}
		}
		
		if(NetRoomGameView.Instance.ResultsFlowHasTimedOut)
		{
			// The host arms the rank-up timer once, 30 s of server time from now.
			if(NetManager.isMasterClient && !m_rankUpTimerActive)
			{
				m_rankUpTimerActive = true;
				m_rankUpTimeout = NetManager.NetServerTime + m_maxRankUpDisplayTime;
			}
			
			// A player with a key rank-up is moved into RankUpVideo once the results flow has
			// timed out.
			if(m_showKeyRankUp && m_currentResultsScreenState != ResultsScreenState.RankUpVideo)
			{
				SetState(ResultsScreenState.RankUpVideo);
			}
		}
		
		// ReturnToSafeHouse also sets m_fadeoutStarted, so later frames stop at the top.
		if(m_forceOffMissionSummaryScreen)
		{
			//timeout
			ReturnToSafeHouse ();
		}
		else if((m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick && m_currentPlayer.PlayerControls.GetValue(m_crossKey, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0.0f)
		        || (m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && Input.anyKeyDown && !UI_NotificationSystem.IsNotificationShowing ()))
		{
			// Accept was pressed: the controller cross, or any key for keyboard players while no
			// notification is up. The branches below are tried in order and only the first match
			// acts.
			bool retryActivated = false;
			// A controller accept while the restart confirmation is open closes both copies of it
			// and keeps the first retry branch below from reopening it on this press.
			if ((m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick && m_restartConfirmation.gameObject.activeInHierarchy) ) {
				m_restartConfirmation.gameObject.SetActive (false);
				m_rankUpScreenController.m_restartConfirmation.SetActive (false);
				retryActivated = true;
			}

			// While a reveal plays, accept skips it: coroutines stop and all three panels are laid
			// out in their final state.
			if(m_animationInProgress)
			{
				m_animationInProgress = false;
				StopAllCoroutines();
				InstantPopulateObjectivesPanel ();
				InstantPopulateScorePanel();
				InstantPopulateUnlocksPanel();
			} 
			else if(m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && m_ShownLeaderBoardsCount < 2)
			{
				// Keyboard players' first two accepts after the reveal go to the leaderboard: in
				// Unlocks the first asks to open it and one made while it is open changes its
				// filter. The counter goes up on each such press even outside Unlocks.
				if(m_currentResultsScreenState == ResultsScreenState.Unlocks && !UI_NotificationSystem.IsNotificationShowing ())
				{
					if(!m_leaderboardObj.activeInHierarchy)
					{
						m_showLeaderboardRequested = true;
						UI_Helpers.CanViewLeaderboards (m_currentPlayer, new UI_Helpers.CanViewLeaderboardsCB (CanViewLeaderBoardsCallback));
					}
					else
					{
						m_leaderboard.ChangeLeaderBoardFilter();
					}
				}

				++m_ShownLeaderBoardsCount;
			}
			else if (!m_restartConfirmation.gameObject.activeInHierarchy && (!m_showKeyRankUp || m_currentResultsScreenState == ResultsScreenState.RankUpVideo) && !retryActivated && !m_rankUpScreenController.PlayerHasMadeChoice && NetManager.isMasterClient && !m_firstTimeFinalMissionCompleted) 
			{
				// Host's next accept, with no local rank-up pending or already showing and no
				// choice made yet: keyboard players get the Retry/Hideout menu, controller players
				// the restart confirmation.
				if(m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse){
					SetSelectionMenuActive ();
				} else if(m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
				{
					RetryActive();
				}
			}
			else if(m_currentResultsScreenState == ResultsScreenState.RankUpVideo || (HostHasntRankedUpAndHasntMadeAChoice() && m_acceptKeyReleasedOnRankUpScreen))
			{
				// In RankUpVideo, or while the host waits on a client's rank-up after accept was
				// released, accept goes to the rank-up screen; a controller host also takes it as
				// the retry choice.
				m_rankUpScreenController.AcceptedPressed ();
				if(NetManager.isMasterClient && m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick){
					RetrySelected ();
				}
			}
			else if (!m_showKeyRankUp && !m_firstTimeFinalMissionCompleted)
			{
				// Reached, for example, when a controller accept closes an open restart
				// confirmation; the host then takes it as the retry choice.
				if(NetManager.isMasterClient && m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick){
					RetrySelected ();
				}
			} else {
				// Otherwise the state machine steps on, for example from Unlocks to
				// ReturnToSafeHouse or EndGameFlow.
				SetState(GetNextState());
			}
		}
		else if(m_circlePromptActive && NetManager.isMasterClient && (m_currentPlayer.PlayerControls.GetValue(m_circleKey, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0.0f) && m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
		{
			// Circle on the host with a controller, while the circle prompt is live, takes the
			// hideout path.
			GoToHideout();
		}

		if(!m_restartConfirmation.gameObject.activeInHierarchy && !m_animationInProgress && m_currentPlayer.PlayerControls.GetValue(PlayerControls.ActionMapEntry.GUITriangle, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0.0f && !UI_NotificationSystem.IsNotificationShowing() && m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick) 
		{
			// Triangle toggles the leaderboard for controller players once the reveal is over;
			// closing also stops the board's disconnection test, opening goes through the
			// availability check.
			if(m_leaderboardObj.activeInHierarchy)
			{
				m_showLeaderboardRequested = false;
				m_leaderboardObj.SetActive(false);
				m_leaderboard.RunDisconnectionTest = false;
				foreach(GameObject obj in m_leaderboardHideObject) 
				{
					obj.SetActive(true);
				}
			}
			else
			{
				m_showLeaderboardRequested = true;
				UI_Helpers.CanViewLeaderboards (m_currentPlayer, new UI_Helpers.CanViewLeaderboardsCB (CanViewLeaderBoardsCallback));
			}
			
			// The score panel is laid out again in its final state after each toggle.
			InstantPopulateScorePanel();
		}

		if(m_currentResultsScreenState == ResultsScreenState.RankUpVideo)
		{
			// && binds tighter than ||, so this reads as keyboard with a key down and no
			// notification, or controller with the cross not held.
			if (m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && Input.anyKeyDown && !UI_NotificationSystem.IsNotificationShowing () || m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick && m_currentPlayer.PlayerControls.GetValue(m_crossKey, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) == 0.0f) {
				m_acceptKeyReleasedOnRankUpScreen = true;
			}
		}

		if(m_currentResultsScreenState == ResultsScreenState.RankUpVideo || (!m_showKeyRankUp && !m_firstTimeFinalMissionCompleted))
		{
			// On the host, once a choice exists and the client is ready or the rank-up timer has
			// run out, the choice is carried out: retry, or leave for the safe house.
			if(NetManager.isMasterClient && m_rankUpScreenController.PlayerHasMadeChoice)
			{
				if(m_rankUpScreenController.ClientIsReady() || m_rankUpScreenController.HasTimedOut)
				{
					if(m_rankUpScreenController.PlayerChooseToRetry)
					{
						RetryMission();
					}
					else
					{
						//timeout!
						Debug.LogWarning("UI_MissionSummaryScreenController: Forcing you off this Screen.", this);
						m_forceOffMissionSummaryScreen = true;
					}
				}
			}
		}
		
		// Re-asks every 5 s of real time while the player is not signed in or the answer is
		// unknown.
		if(m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.NotSignedIntoPSN || m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.Unknown)
		{
			if(Time.realtimeSinceStartup > m_nextCheckCanViewLeaderboards)
			{
				m_nextCheckCanViewLeaderboards = Time.realtimeSinceStartup + CheckCanViewLeaderboardsRate;
				UI_Helpers.CanViewLeaderboards (m_currentPlayer, new UI_Helpers.CanViewLeaderboardsCB (CanViewLeaderBoardsCallback));
			}
		}
		UpdatePrompts();

		if(m_currentResultsScreenState == ResultsScreenState.Unlocks)
		{
			// Square released changes the leaderboard filter while the board is open in Unlocks.
			if(m_currentPlayer.PlayerControls.GetValue(PlayerControls.ActionMapEntry.GUISquare, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) > 0.0f && !UI_NotificationSystem.IsNotificationShowing() && m_leaderboardObj.activeInHierarchy)
			{
				m_leaderboard.ChangeLeaderBoardFilter();
			}
		}
	}

	/// <summary>
	/// Shows the restart confirmation; for controller players the rank-up screen's own copy is
	/// shown too.
	/// </summary>
	void RetryActive()
	{
		m_restartConfirmation.gameObject.SetActive (true);
		if (m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick) {
			m_rankUpScreenController.m_restartConfirmation.SetActive (true);
		}
	}

	/// <summary>
	/// With no choice made yet, retries at once when the rank-up screen reports the client ready;
	/// otherwise it records a retry choice, which the choice check in Update carries out once the
	/// client is ready or the rank-up timer has run out.
	/// </summary>
	void RetrySelected()
	{
		//ClientIsReady will return false if we have full mission experiance as the LoadAndWaitForPlayersScreenController won't be running since we are back in the safehouse
		if (!m_rankUpScreenController.PlayerHasMadeChoice) {
			if (m_rankUpScreenController.ClientIsReady ()) {
				RetryMission ();
			} else {
				m_rankUpScreenController.PlayerHasMadeChoice = true;
				m_rankUpScreenController.m_playerChooseToRetry = true;
			}
		}
	}

	/// <summary>
	/// True on the host while the client has a key rank-up, has not set itself ready, and no choice
	/// has been made on the rank-up screen.
	/// </summary>
	bool HostHasntRankedUpAndHasntMadeAChoice()
	{
		return NetManager.isMasterClient && NetRoomGameView.Instance.ClientHasKeyRankUp && !NetRoomGameView.Instance.ClientSetIsReady && !m_rankUpScreenController.PlayerHasMadeChoice;
	}

	/// <summary>
	/// Recomputes the prompts each frame until the screen is leaving. Outside RankUpVideo it
	/// decides accept and circle visibility, the waiting texts and the accept label; the
	/// leaderboard prompts are updated in every state.
	/// </summary>
	void UpdatePrompts()
	{
		if(m_currentResultsScreenState != ResultsScreenState.ReturnToSafeHouse && !m_fadeoutStarted && !m_forceOffMissionSummaryScreen)
		{
			if(m_currentResultsScreenState != ResultsScreenState.RankUpVideo)
			{
				// Accept is offered to a host not waiting on a client's rank-up, to anyone with a
				// local key rank-up or during a reveal (to skip), after a first final completion,
				// while the host waits on a client's rank-up with no choice made, and to keyboard
				// players with leaderboard presses left.
				bool enableCross = ((NetManager.isMasterClient && !NetRoomGameView.Instance.ClientHasKeyRankUp)
				                    || (NetManager.isMasterClient && NetRoomGameView.Instance.ClientHasKeyRankUp && NetRoomGameView.Instance.ClientSetIsReady)
				                    || (m_showKeyRankUp || HostHasntRankedUpAndHasntMadeAChoice() || m_animationInProgress || m_firstTimeFinalMissionCompleted)
									|| (m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && m_ShownLeaderBoardsCount < 2));
				m_crossPrompt.SetActive(enableCross);

				// Circle needs the host, an accept prompt, no local key rank-up, no first final
				// completion and no reveal in progress.
				bool enableCircle = (NetManager.isMasterClient && enableCross && !m_showKeyRankUp && !m_firstTimeFinalMissionCompleted && NetManager.isMasterClient && !m_animationInProgress);
				m_circlePrompt.SetActive(enableCircle);
				m_circlePromptText.text = LocalisationSystem.GetText (LocalisationID.PROMPT_SAFE_HOUSE);
				m_circlePromptActive = enableCircle;

				// When accept is off, clients see the waiting-for-host text and the host sees
				// waiting-for-client.
				m_waitingForHostText.gameObject.SetActive (!enableCross && !NetManager.isMasterClient);
				m_waitingForClientText.gameObject.SetActive (!enableCross && NetManager.isMasterClient);
				if(m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && !enableCross)
				{
					m_PressAnyText.SetActive(false);
				}

				// Accept reads Skip during a reveal, Retry when there is no key rank-up and no
				// first final completion, and Continue otherwise.
				if (m_animationInProgress)
				{
					m_crossPromptText.text = LocalisationSystem.GetText (LocalisationID.PROMPT_SKIP);
				}
				else if(!m_showKeyRankUp && !m_firstTimeFinalMissionCompleted)
				{
					m_crossPromptText.text = LocalisationSystem.GetText (LocalisationID.PROMPT_RETRY);
				}
				else
				{
					m_crossPromptText.text = LocalisationSystem.GetText (LocalisationID.PROMPT_CONTINUE);
				}
			}
			else if(NetManager.isMasterClient)
			{
				// In RankUpVideo the host's circle stays usable while the prompt objects are left
				// as they were.
				m_circlePromptActive = true;
			}
			
			// The leaderboard toggle prompt shows only after the reveal and when the last check
			// allowed viewing.
			m_leaderboardTogglePrompt.SetActive (!m_animationInProgress && m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.CanView);
			if(m_leaderboardPrompt != null)
			{
				m_leaderboardPrompt.SetActive(m_leaderboardObj.activeInHierarchy);
			}
		}
	}
	
	/// <summary>
	/// Public step to the next phase; Start hands it to GetFinalMissionCompleted as a delegate.
	/// </summary>
	public void Advance()
	{
		SetState(GetNextState());
	}
	
	/// <summary>
	/// Picks the successor phase from the current one and the local and network flags; returning
	/// the current state means stay, since SetState ignores repeats.
	/// </summary>
	ResultsScreenState GetNextState()
	{
		switch (m_currentResultsScreenState) 
		{
		case ResultsScreenState.Init:
			return ResultsScreenState.MissionSuccess;
		case ResultsScreenState.MissionFailed:
		case ResultsScreenState.MissionSuccess:
			return ResultsScreenState.Unlocks;
		case ResultsScreenState.Objectives:
			return ResultsScreenState.Score;
		case ResultsScreenState.Score:
			return ResultsScreenState.Unlocks;
		case ResultsScreenState.Unlocks:
			// From Unlocks: a local key rank-up goes to RankUpVideo; a host waiting on a client's
			// rank-up stays; a completed final mission goes to EndGameFlow; the host otherwise
			// leaves and a client stays.
			if(m_showKeyRankUp)
			{
				return ResultsScreenState.RankUpVideo;
			}
			else if(NetManager.isMasterClient && (NetRoomGameView.Instance.ClientHasKeyRankUp && !NetRoomGameView.Instance.ClientSetIsReady))
			{
				return m_currentResultsScreenState;
			}
			else if (m_finalMissionCompleted) 
			{
				return ResultsScreenState.EndGameFlow;
			}
			else if(NetManager.isMasterClient)
			{
				return ResultsScreenState.ReturnToSafeHouse;
			}
			else
			{
				return ResultsScreenState.Unlocks; //Client stay on unlocks screen until host moves forward
			}
		case ResultsScreenState.ReturnToSafeHouse:
			return ResultsScreenState.ReturnToSafeHouse;
		case ResultsScreenState.RankUpVideo:
			// After the rank-up video, a completed final mission goes to EndGameFlow, the host
			// otherwise leaves, and a client waits.
			if (m_finalMissionCompleted) 
			{
				return ResultsScreenState.EndGameFlow;
			}
			else if(NetManager.isMasterClient)
			{
				return ResultsScreenState.ReturnToSafeHouse;
			}
			else
			{
				return ResultsScreenState.RankUpVideo; //Client stay on rank up screen until host moves forward
			}
		case ResultsScreenState.EndGameFlow:
			if(NetManager.isMasterClient)
			{
				return ResultsScreenState.ReturnToSafeHouse;
			}
			else
			{
				return ResultsScreenState.EndGameFlow; //Client stay on creditscreen until host moves forward
			}
		}
		
		// Every state has a case above, so this return only covers values outside the enum.
		return ResultsScreenState.ReturnToSafeHouse;
	}
	
	/// <summary>
	/// Steps back from Unlocks to Score and from Score to Objectives; any other state maps to
	/// itself.
	/// </summary>
	ResultsScreenState GetPreviousState()
	{
		switch (m_currentResultsScreenState) 
		{
		case ResultsScreenState.Unlocks:
			return ResultsScreenState.Score;
		case ResultsScreenState.Score:
			return ResultsScreenState.Objectives;
		}
		
		return m_currentResultsScreenState;
	}
	
	/// <summary>
	/// Switches phase and starts its work. The animation flag is set before the switch, true until
	/// the unlocks stage has finished and false afterwards, so the coroutines started here see the
	/// right value from their first step.
	/// </summary>
	void SetState(ResultsScreenState state)
	{
		// Repeats are ignored, which lets GetNextState answer stay by returning the current state.
		if (m_currentResultsScreenState == state) {
			return;
		}
		else {
			m_currentResultsScreenState = state;
		}

		if (!m_skipToEnd) {
			m_animationInProgress = true;
		} else {
			m_animationInProgress = false;
		}

		switch (m_currentResultsScreenState) 
		{
		case ResultsScreenState.Objectives:
			HideAll ();
			StartCoroutine(PopulateObjectivesPanel ());
			break;
		case ResultsScreenState.Score:
			HideAll ();
			StartCoroutine(PopulateScorePanel ());
			break;
		case ResultsScreenState.Unlocks:
			HideAll ();
			// Unlocks starts from the objectives stage; the chain continues through score to
			// unlocks.
			StartCoroutine(PopulateObjectivesPanel ());
			break;
		case ResultsScreenState.ReturnToSafeHouse:
			// Leaving for the safe house does not call HideAll.
			ReturnToSafeHouse ();
			break;
		case ResultsScreenState.MissionFailed:
			HideAll ();
			StartCoroutine(PopulateMissionFailed ());
			break;
		case ResultsScreenState.MissionSuccess:
			HideAll ();
			StartCoroutine(PopulateMissionComplete ());
			break;
		// Opens the rank-up screen for the lead player over a cleared screen, with the unlocks
		// panel stopped and no animation in progress.
		case ResultsScreenState.RankUpVideo:
			HideAll ();
			m_hostLeftNotification.gameObject.SetActive(false);
			m_unlocksPanel.Stop();
			m_rankUpScreenController.gameObject.SetActive(true);
			m_rankUpScreenController.SetupMenu(m_currentPlayer);
			m_animationInProgress = false;
			break;
		case ResultsScreenState.EndGameFlow:
			// The background UI sound is stopped before the end-game scene change.
			if (m_audioManager != null && m_uiBackgroundSoundClipInstance != null && m_uiBackgroundSoundClipInstance.Valid) {
				m_audioManager.Stop (m_uiBackgroundSoundClipInstance);
			}
			HideAll ();
			GoToEndGameFlow();
			m_animationInProgress = false;
			break;
		}
	}
	
	/// <summary>
	/// False only once the safe-house phase has been entered.
	/// </summary>
	bool CanUpdateNextAndPreviousPrompt()
	{
		return !(m_currentResultsScreenState == ResultsScreenState.ReturnToSafeHouse);
	}
	
	/// <summary>
	/// Hides the result objects, leaderboard prompts, end-game flow and rank-up screen and stops
	/// the leaderboard's disconnection test; panel animators are left alone.
	/// </summary>
	void HideAll()
	{
		foreach (GameObject failedObject in m_missionFailedObjects)
		{
			failedObject.SetActive (false);
		}
		foreach (GameObject successObject in m_missionSuccessObjects)
		{
			successObject.SetActive (false);
		}

		if(m_leaderboardPrompt != null)
		{
			m_leaderboardPrompt.SetActive (false);
		}

		if (m_leaderboardTogglePrompt != null) 
		{
			m_leaderboardTogglePrompt.SetActive (false);
		}

		m_leaderboard.RunDisconnectionTest = false;

		if(m_endGameFlow != null) 
		{
			m_endGameFlow.SetActive(false);
		}
		if (m_rankUpScreenController != null) 
		{
			m_rankUpScreenController.gameObject.SetActive(false);
		}
	}
	
	void ReturnToSafeHouse()
	{
		// Starts the scene change to the safe house; clearing the force flag and summary timer
		// keeps Update from triggering it again.
		m_missionSummaryHelper.ChangeScene (m_fader, m_audioPlayer, Helpers.SafeHouseLevelName);

		if(m_forceOffMissionSummaryScreen)
		{
			m_forceOffMissionSummaryScreen = false;
			m_missionSummaryTimerActive = false;
		}

		// Update returns at once from here on.
		m_fadeoutStarted = true;
	}
	
	void GoToEndGameFlow()
	{
		// Scene change to the end-game flow; Update stops once m_fadeoutStarted is set.
		m_missionSummaryHelper.ChangeScene (m_fader, m_audioPlayer, Helpers.EndGameFlowLevelName);

		m_fadeoutStarted = true;
	}

	/// <summary>
	/// On a host change the client's ready flag is set, so nothing keeps waiting on that client's
	/// rank-up.
	/// </summary>
	void OnNewMasterClient(PhotonPlayer newMasterClient)
	{
		NetRoomGameView.Instance.ClientSetIsReady = true;
	}
	
	
	void RetryMission()
	{
		// The helper restarts the mission; m_fadeoutStarted stops Update from acting meanwhile.
		m_missionSummaryHelper.RetryMission (m_scoreTracking, m_fader, m_audioPlayer);

		m_fadeoutStarted = true;
	}

	/// <summary>
	/// Stores the answer, which drives the prompt and the re-check in Update, and opens the board,
	/// hiding the covered objects, only when viewing is allowed and a request is set.
	/// </summary>
	void CanViewLeaderBoardsCallback(UI_Helpers.CanViewLeaderboardsResult canViewResult)
	{
		m_lastCanViewLeaderboardsCheckResult = canViewResult;
		
		if(m_lastCanViewLeaderboardsCheckResult == UI_Helpers.CanViewLeaderboardsResult.CanView && m_showLeaderboardRequested)
		{
			m_leaderboardObj.SetActive(true);
			m_leaderboard.RunDisconnectionTest = true;
			foreach(GameObject obj in m_leaderboardHideObject) 
			{
				obj.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Keyboard players only. On the selection menu, Retry opens the restart confirmation and
	/// Hideout takes the hideout path; on the restart confirmation, Confirm records or carries out
	/// the retry and Cancel returns to the selection menu. Value comparisons ignore case.
	/// </summary>
	public override void MenuAction (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData) 
	{
		if(m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
		{
			if(actioningMenu == m_SelectionConfirmation)
			{
				if(string.Compare(value, "Retry", true) == 0)
				{
					SetRetryMenuActiveKeyboard();
				}
				else if(string.Compare(value, "Hideout", true) == 0)
				{
					GoToHideout();
					//Set activeness after go to hide out is called.
					actioningMenu.gameObject.SetActive(false);
				}

			}

			if(actioningMenu == m_restartConfirmation)
			{
				if(string.Compare(value, "Confirm", true) == 0)
				{
					RetrySelected();
					actioningMenu.gameObject.SetActive(false);
				}
				else if(string.Compare(value, "Cancel", true) == 0)
				{
					SetSelectionMenuActive();
				}
			}
		}
	}

	/// <summary>
	/// Cancelling the restart confirmation returns keyboard players to the selection menu.
	/// </summary>
	public override void MenuCancel (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		if(m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
		{
			if(actioningMenu == m_restartConfirmation)
			{
				SetSelectionMenuActive();
			}
		}
	}

	/// <summary>
	/// Selection changes need no handling on this screen.
	/// </summary>
	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
	{
	}

	/// <summary>
	/// Shows the selection menu with focus from the custom event system, hides both restart
	/// confirmations and, for keyboard players, shows the UI cursor that Start hid.
	/// </summary>
	void SetSelectionMenuActive()
	{
		m_SelectionConfirmation.gameObject.SetActive(true);
		m_customEventSystem.SetSelectedGameObject(m_SelectionConfirmation.gameObject);
		m_restartConfirmation.gameObject.SetActive(false);
		m_rankUpScreenController.m_restartConfirmation.SetActive(false);

		m_SelectionConfirmation.MouseStateChange(false);

		if(m_currentPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
		{
			PlayerControls.SetCursor(PlayerControls.CursorType.UICursor);
		}
	}

	/// <summary>
	/// Swaps the selection menu for the restart confirmation and moves focus to it.
	/// </summary>
	void SetRetryMenuActiveKeyboard()
	{
		m_SelectionConfirmation.gameObject.SetActive(false);
		RetryActive();
		m_customEventSystem.SetSelectedGameObject(m_restartConfirmation.gameObject);
		m_restartConfirmation.MouseStateChange (false);
	}

	/// <summary>
	/// Back action, tried in order: an open restart confirmation is closed; in RankUpVideo, or in
	/// Unlocks while the host waits on a client's rank-up, cancel goes to the rank-up screen and
	/// the host either moves on at once when the client is ready or records a non-retry choice for
	/// Update to carry out; otherwise a host with no client rank-up steps to the next phase.
	/// </summary>
	void GoToHideout()
	{
		if (m_restartConfirmation.gameObject.activeInHierarchy) {

			m_restartConfirmation.gameObject.SetActive (false);
			m_rankUpScreenController.m_restartConfirmation.SetActive (false);

		} else if (m_currentResultsScreenState == ResultsScreenState.RankUpVideo || (HostHasntRankedUpAndHasntMadeAChoice() && m_currentResultsScreenState == ResultsScreenState.Unlocks)) {
			m_rankUpScreenController.CancelPressed();
			
			if(NetManager.isMasterClient && !m_rankUpScreenController.PlayerHasMadeChoice)
			{	
				//ClientIsReady will return false if we have full mission experiance as the LoadAndWaitForPlayersScreenController won't be running since we are back in the safehouse
				if(m_rankUpScreenController.ClientIsReady())
				{
					SetState(GetNextState());
				}
				else
				{
					m_rankUpScreenController.PlayerHasMadeChoice = true;
					m_rankUpScreenController.PlayerChooseToRetry = false;
				}
			}
		} else if(!NetRoomGameView.Instance.ClientHasKeyRankUp && NetManager.isMasterClient){
			SetState(GetNextState());
		}
	}
}
