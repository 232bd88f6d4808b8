/*
 * Runs the in-level play phase. On entry a hosted coroutine resets per-level state, hooks health
 * and respawn events for each player that has a PlayerControl, and may show a briefing screen that
 * holds play until it closes. Each Update, once playing is true, tallies player states to decide
 * when the level ends, including a timed safehouse exit countdown when remote players are present.
 * The end runs through a delayed coroutine into EndLevel. In missions EndLevel reports stats,
 * rewards and leaderboards and fades toward the results phase; in the safehouse it hands off to
 * the van decorator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// Executes the actual game:
public class GameLogicExecutionPhase : GameLogicPhase,  IHealthListener
{
    /// <summary>
    /// Seconds the remaining players get, after a player escapes in the safehouse with remote
    /// players present, before the level ends for everyone.
    /// </summary>
    const float exitSafeHouseCountdownDuration = 30f;
    /// <summary>
    /// Handle for the "PlayerDead" snapshot, kept so ExitPhase can stop exactly that sound later.
    /// </summary>
    AudioClipInstance m_playerDeadSnapShotClipInstance = new AudioClipInstance();
    /// <summary>
    /// Receives the absolute Time.time at which the safehouse exit countdown will finish, not a
    /// duration.
    /// </summary>
    public delegate void SafehouseTimeoutBegan(float finishedTime);
    /// <summary>
    /// Static, so it is shared by every phase instance and outlives them; subscribers are added and
    /// removed through the Register and Unregister methods below.
    /// </summary>
    public static SafehouseTimeoutBegan timeoutBeganCallBack = null;
    
    /// Whether the level is (already) ending.
    bool levelIsEnding;
    
    /// <summary>
    /// Looked up when the phase starts; it may be null in a scene without one, and EndLevel checks
    /// for that.
    /// </summary>
    EndOfLevelBonuses m_endOfLevelBonuses;
    JobsSystem m_jobSystem;

    /// <summary>
    /// Briefing instance created in the coroutine; ExitPhase destroys it if it still exists.
    /// </summary>
    GameObject m_briefingScreen;
    VanTransitionController m_VanTransitionController;
    /// <summary>
    /// Zero means no countdown is running; otherwise it is the Time.time deadline compared against
    /// in EndLevelLogic.
    /// </summary>
    float m_exitSafehouseTime = 0f;

    /// <summary>
    /// The phase class is not a MonoBehaviour, so this hoster runs EnterPhaseCoroutine on its
    /// behalf.
    /// </summary>
    CoroutineHoster m_coroutineHoster;

    /// <summary>
    /// Reacts only to deaths. It first pops the dead player's action map so they stop receiving
    /// game input, then looks for any non-null player still alive. Only when none is alive does it
    /// play the death snapshot and stop the music. Example: with two players, the first death only
    /// pops that player's map; the second death also triggers the snapshot.
    /// </summary>
    void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
    {
        if (health.Dead())
        {
            var playerControl = health.MovingEntity as PlayerControl;
            if (playerControl != null)
            {
                PopActionMap(playerControl.player);
            }

            bool dupedPlayerStandingUp = false;
            foreach (UserManager.Player player in m_gameLogic.UserManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
                if (player!=null && player.Health.Alive())
                {
                    dupedPlayerStandingUp = true;
                    break;
                }
            }

            if (!dupedPlayerStandingUp)
            {
                AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
                // Passing the stored clip instance lets ExitPhase and OnDestroy stop this snapshot
                // later.
                audioManager.Play("PlayerDead", AudioManager.Category.Snapshot, false, PooledObject<AudioLocation>.GetInstance().Construct(true), true, m_playerDeadSnapShotClipInstance, null);

                SimpleMusicManager musicManager = (SimpleMusicManager)PersistentScripts.SimpleMusicManager;
                musicManager.StartMusic(null, 0f, 0f); // close the music
            }
        }
    }

	public GameLogicExecutionPhase(GameLogic logic)
	: base(logic)
	{
	}

    private void AddGameplayElements()
    {
    }

    public bool playing
    { get; private set; }

    /// <summary>
    /// Attached in EnterPhaseCoroutine. A death pops the player's map in HealthChanged, so a
    /// respawn pushes the Game map again at priority 20, the same map the phase's own PushActionMap
    /// uses. A second push for controls that are already tracked is ignored, so repeated respawn
    /// events do not stack maps.
    /// </summary>
    void PlayerRespawn(object sender, PlayerControl.PlayerRespawnEventArgs e)
    {
        // Respawned player needs to have control mapping be pushed
		if ((e != null) && (e.GameObject != null))
		{
			UserManager.Player player = m_gameLogic.UserManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, e.GameObject);
			if (player != null)
			{
				PushActionMap(player, PlayerControls.ActionMap.Game, 20);
			}
		}
	}

	/// <summary>
	/// The base call pushes the Game map for local players. Most setup is deferred to the
	/// coroutine, because it yields once per player while waiting for PlayerControl to exist.
	/// </summary>
	public override void EnterPhase()
	{
		base.EnterPhase();

        if (!LevelData.LPPVEnabled)
        {
            LightProbeProxyVolume[] lightProbeProxyVolumes = Object.FindObjectsOfType<LightProbeProxyVolume>();
            for(int i = 0, porbeProxyVolumesLength = lightProbeProxyVolumes.Length; i < porbeProxyVolumesLength; ++i)
            {
                lightProbeProxyVolumes[i].enabled = false;
            }
        }

		// Host a coroutine for this phase.
        m_coroutineHoster = CoroutineHoster.Create("GameLogicExecutionPhase", true, true);
        // If no hoster is created, the coroutine never runs; playing then stays false and Update
        // never checks for the level end.
        if(m_coroutineHoster != null)
        {
            m_coroutineHoster.Run(EnterPhaseCoroutine());
        }
    }

    /// <summary>
    /// Stops the hosted coroutine and drops the reference so it cannot keep running, then stops the
    /// death snapshot if an audio manager is available.
    /// </summary>
    void OnDestroy()
    {
        if (m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
            m_coroutineHoster = null;
        }
        if (m_playerDeadSnapShotClipInstance != null)
        {
            AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
            if (audioManager != null)
            {
                audioManager.Stop(m_playerDeadSnapShotClipInstance);
            }
        }
    }

    /// <summary>
    /// Sets playing to false first, so Update does not evaluate end conditions while players are
    /// still being wired up. Playing becomes true later in this method, or in BriefingScreenClosed
    /// when a briefing is shown.
    /// </summary>
    IEnumerator EnterPhaseCoroutine()
    {
        playing = false;
		
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
        // In the safehouse the music and ambience are left at their current level.
        if (audioManager != null && !Helpers.IsInSafeHouse())
        {
            // Disable music and ambient volume while the briefing screen is open.
            const float phaseVolume = 0f;
            audioManager.SetGamePhaseVolume(1f, phaseVolume, phaseVolume, 1f);
        }

        // Clears the stash before the level starts, so the stashed items EndLevel treats as
        // carried out come only from this level.
        Carryable.ResetStashedItems();
        RadioJammer.Reset();
		
		// Cache new values for this level.
		m_endOfLevelBonuses = Object.FindObjectOfType<EndOfLevelBonuses>();
        m_jobSystem = (JobsSystem)GameLogic.JobsSystem;

        m_VanTransitionController = VanTransitionController.Instance;

        if (userManager != null)
        {
            foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
                // A player without an inventory gets neither a health listener nor a respawn
                // handler. After the reset, the coroutine yields once, and any player whose
                // PlayerControl is still null after that also misses both hooks.
                PlayerInventory inventory = player.Inventory; // PlayerControl will not be created yet.
				if (inventory != null)
				{
					inventory.Reset();
                    yield return Patchable.System.WaitForIt();
                    PlayerControl playerControl = player.PlayerControl;
					if (playerControl != null)
					{
						playerControl.GetHealthComponent().AddHealthChangeListener(this);
						playerControl.PlayerRespawn += new PlayerControl.PlayerRespawnHandler(this.PlayerRespawn);				
					}
				}

                if (Helpers.IsInGameplayScene())
                {
                    // Mission start analytics are logged for every player in a gameplay scene,
                    // whether or not they were hooked above.
                    NetAnalytics.Instance.LogGameAnalytics(new GameAnalytics.MissionStart(player));
                }
            }
        }

        // A briefing is shown only in gameplay scenes that have a prefab and whose online level
        // load did not fail; otherwise play starts immediately.
        if (Helpers.IsInGameplayScene() && GameLogic.m_briefingScreenPrefab != null && !NetRoomManager.Instance.OnlineFailedLoadLevel)
        {
            // Instantiate the briefing canvas:
            DeterministicUpdateObjectData.SetNextName("BriefingCanvas");
            // The name is set just before Instantiate and validated just after, so no other object
            // creation may come between these three lines.
            m_briefingScreen = UnityEngine.Object.Instantiate(GameLogic.m_briefingScreenPrefab);
            DeterministicUpdateObjectData.ValidateNameUsed();            

            // Ensure UI controls get routed to briefing:
            PopActionMap();
            // Replaces the Game map (priority 20) that EnterPhase pushed with the UI map at
            // priority 30 for each local player.
            PushActionMap(PlayerControls.ActionMap.UI, 30);

			// Disable controlling the player and activate the UI pointer until the briefing screen is closed.
            UI_BriefingScreenController briefingScreenController = m_briefingScreen.GetComponent<UI_BriefingScreenController>();
			if (briefingScreenController != null)
			{
				// BriefingScreenClosed is what sets playing, so without the controller nothing
				// would; the else branch starts play at once.
				briefingScreenController.m_openCallback += BriefingScreenOpened;
				briefingScreenController.m_closeCallback += BriefingScreenClosed;
			}
            else
            {
                playing = true;
            }
		}
        else
        {
            playing = true;
        }

        // Misc. lighting related gameplay elements:
        AddGameplayElements();
        // Be careful not to overwrite previous pushed stat events
        ProfilePersistence.AllowSaving = Helpers.IsInSafeHouse();

        // Skipped when there is no local lead player, which leaves the room properties unchanged.
        if (NetManager.NetOnlineMode && NetManager.isMasterClient)
        {
            // write room tier in room properties
            // while online missions can only run at master client(room hosting user), we can safely assume room tier is same as room hosting user's tier
            UserManager.Player localLeadPlayer = userManager.GetLocalLeadPlayer();
            if (localLeadPlayer != null)
            {
                int playerTierLevel = (int)localLeadPlayer.PlayerStats.GetCurrentTier();
                NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.RoomTierLevel, playerTierLevel);

                // set room mode
                NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.RoomModeType, (int)NetRoomGameView.Instance.LobbyRoomMode);
            }
        }
    }

	/// <summary>
	/// The base call pops every tracked action map. This method then stops the death snapshot,
	/// restores full volume, destroys the briefing if it still exists, and removes this listener
	/// from every player's health.
	/// </summary>
	public override void ExitPhase()
	{
		base.ExitPhase();

		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			if (m_playerDeadSnapShotClipInstance != null)
			{
				audioManager.Stop(m_playerDeadSnapShotClipInstance);
			}

			const float phaseVolume = 1f;
			audioManager.SetGamePhaseVolume(1f, phaseVolume, phaseVolume, 1f);
		}

        // Uses Unity's object check, so a briefing that was already destroyed is skipped.
        if(m_briefingScreen)
        {
            Object.Destroy(m_briefingScreen);
        }

		if (userManager != null)
		{
			foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
			{
                Health health = player.Health;
                if (health != null)
                {
                    health.RemoveHealthChangeListener(this);
                }
			}
		}
       
        PopActionMap();
    }

    // Begin callback from briefing:
    private void BriefingScreenOpened()
	{
		// Volume was zeroed in the coroutine outside the safehouse; it comes back to full as soon
		// as the briefing appears.
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			const float phaseVolume = 1f;
			audioManager.SetGamePhaseVolume(1f, phaseVolume, phaseVolume, 1f);
		}
	}

    // Close callback from briefing:
    void BriefingScreenClosed()
    {
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			// Restore music and ambient volume after briefing.
			const float phaseVolume = 1f;
			audioManager.SetGamePhaseVolume(1f, phaseVolume, phaseVolume, 1f);
			audioManager.Play("UI_EnterMission", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), true, null, null);
		}

        // Ensure UI controls get routed to game controls:
        PopActionMap();
        PushActionMap();
        playing = true;
    }
    
    /// <summary>
    /// Does nothing until playing is set, either in the coroutine or when the briefing closes.
    /// </summary>
    public override void Update()
    {
        // End game?
        if (playing)
        {
            EndLevelLogic();
        }
    }

    /// <summary>
    /// Counts failed players, players still playing (alive, not downed and in the Playing state)
    /// and escaped players. Any failure ends the level after 2 seconds. Otherwise the level ends
    /// after 0.7 seconds when nobody is still playing, or when the safehouse countdown deadline has
    /// passed. Example: outside the safehouse, one escaped player and one downed player give
    /// numPlaying 0, so the level ends.
    /// </summary>
    void EndLevelLogic()
    {
        if (NetRoomManager.Instance.OnlineFailedLoadLevel)
        {
            return; // we should use state machine to manage game logic phases, but in an emergency we can use this to exit current level
        }

        // Once an end is scheduled this flag blocks further checks, so EndLevelAfterDelay starts
        // only once.
        if (levelIsEnding)
        {
            return;
        }

        // Check to see if the level should end:
        int numFailed = 0;
        int numPlaying = 0;
        int numEscaped = 0;

        foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
        {
            PlayerControl playerControl = player.PlayerControl; // May be null during creation until PlayerControl is created.

            if (playerControl != null)
            {
                if (playerControl.playerState == PlayerControl.PlayerState.Failed)
                {
                    numFailed++;
                }

                // A downed or dead player does not count as playing even if their state is still
                // Playing.
                if (!playerControl.GetHealthComponent().Dead()
                    && !playerControl.GetHealthComponent().Downed
                    && playerControl.playerState == PlayerControl.PlayerState.Playing)
                {
                    numPlaying++;
                }

                if (playerControl.playerState == PlayerControl.PlayerState.Escaped)
                {
                    numEscaped++;

                    // Does this state need to be changed to safeHouseCountdown?
                    if (m_exitSafehouseTime == 0f && Helpers.IsInSafeHouse())
                    {
                        // Without remote players no countdown starts; a local-only group waits
                        // until numPlaying reaches zero.
                        if (userManager.GetNumPlayers(UserManager.PlayerKind.Remote) > 0)
                        {
                            // Start the countdown for all the remaining players:
                            float finishedTime = Time.time + exitSafeHouseCountdownDuration;
                            m_exitSafehouseTime = finishedTime;
                            // Send the countdown finished time to the UI (and allow remaining players to cancel the exit):
                            if (timeoutBeganCallBack != null)
                            {
                                timeoutBeganCallBack(finishedTime);
                            }
                        }
                    }
                }
            }
        }

        // Failure takes precedence over escape and countdown endings and uses the longer 2-second
        // delay.
        if (numFailed > 0)
        {
            levelIsEnding = true;
            m_gameLogic.StartCoroutine(EndLevelAfterDelay(2.0f));
        }
        else if (numPlaying == 0 || (m_exitSafehouseTime > 0f && Time.time > m_exitSafehouseTime))
        {
            // Show the doors are closed then move on.
            levelIsEnding = true;

            // The doors are closed right away; the level itself ends only after the 0.7-second
            // delay below.
            if (m_VanTransitionController != null)
            {
                m_VanTransitionController.TransitionDoors(VanTransitionController.DoorTransitionState.Closed);
            }

            // Van door closing even for the wrong exit on any mission:
            if (numEscaped > 0 && !Helpers.IsInSafeHouse())
            {
                AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
                if (audioManager != null)
                {
                    audioManager.Play("UI_ExitMission", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), true, null, null);
                }
            }

            m_gameLogic.StartCoroutine(EndLevelAfterDelay(0.7f));
        }
    }

    /// <summary>
    /// Subscribers should unregister, because the static delegate keeps them referenced after this
    /// phase is gone.
    /// </summary>
    public static void RegisterTimeoutBeganCallBack(SafehouseTimeoutBegan cb)
    {
        timeoutBeganCallBack += cb;
    }

    public static void UnregisterTimeoutBeganCallBack(SafehouseTimeoutBegan cb)
    {
        timeoutBeganCallBack -= cb;
    }
    
    /// <summary>
    /// Waits with WaitForSeconds, so the delay follows scaled time. It then pops all action maps,
    /// runs EndLevel and clears the cursor.
    /// </summary>
    IEnumerator EndLevelAfterDelay(float sec)
    {
        levelIsEnding = true;
        yield return new WaitForSeconds(sec);

        PopActionMap();

        EndLevel();
		
		PlayerControls.SetCursor (PlayerControls.CursorType.None);
	}
	
    /// <summary>
    /// Outside the safehouse it decides success or failure and reports stats, rewards, leaderboards
    /// and analytics, then fades toward Results. In the safehouse it only asks the van decorator to
    /// execute the mission.
    /// </summary>
    void EndLevel()
    {
        if (!Helpers.IsInSafeHouse())
        {
            LevelData levelData = ((LevelData)PersistentScripts.LevelData);
            if (levelData != null)
            {
                levelData.StopLevelMusic();
            }

            UI_PauseMenuController.Instance.EnsurePauseMenuClosedDuringMissionSummary();

            // Find how many players are dead.
            int numDead = 0;

            if (userManager != null)
            {
                foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                {
                    PlayerControl playerControl = player.PlayerControl; // May be null during creation until PlayerControl is created.

                    if (playerControl != null)
                    {
                        if (playerControl.playerState == PlayerControl.PlayerState.Dead || playerControl.GetHealthComponent().Downed)
                        {
                            numDead++;
                        }
                    }
                }

                // Determine failure/success return.
                bool missionFailure = numDead >= userManager.GetNumPlayers(UserManager.PlayerKind.Any);
                // Failure needs every player to be dead or downed: with two players and one
                // downed, numDead is 1, which is less than 2. Success also needs time remaining
                // that is not zero, so a level that ran out of time is not a failure but is not a
                // success either. It still gets the end-of-level bonuses, yet it takes the reset
                // branch below.
                bool missionSuccess = (!missionFailure && ((GameTime)GameLogic.GameTime).TimeRemaining != 0f);

                if (missionSuccess)
                {
                    foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                    {
                        // Only living players with an inventory and health carry their items out
                        // of the level.
                        if (player != null && player.Inventory != null && player.Health != null && player.Health.Alive())
                        {
                            // Add stats:
                            StatEventSystem.ReportStat(StatsEvent.CarryablesTakenOutOfLevel, player.PlayerControl, new IntegerStatEventMetaData(player.Inventory.carryableCount));

                            // Signal the items that they are being carried out:
                            foreach (Item item in player.Inventory.GetAllKindsOfEverything(true, true))
                            {
                                item.CarriedOutOfLevel();
                            }
                        }
                    }

                    // Signal the stashed items:
                    foreach (Item item in Carryable.StashedItems)
                    {
                        // Stashed items count as carried out no matter which player stashed them.
                        item.CarriedOutOfLevel();
                    }
                }
                // Runs whether or not the mission succeeded.
                CheckEndOfLevelObjectives();

                if(m_endOfLevelBonuses != null)
                {
                    m_endOfLevelBonuses.AwardEndOfLevelBonuses(!missionFailure);
                }

                levelIsEnding = true;

                if (Helpers.IsInGameplayScene())
                {
                    foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                    {
                        // Analytics: mission end.
                        NetAnalytics.Instance.LogGameAnalytics(new GameAnalytics.MissionEnd(player, missionSuccess ? GameAnalytics.MissionEnd.Reason.endLevelSuccess : GameAnalytics.MissionEnd.Reason.endLevelFail));
                    }
                }

                // Show results screen.
                ReturnToSafehouseVO.MissionComplete = false;
                // These are static flags, so both are cleared before the decision, keeping a
                // previous level's result from carrying over.
                ReturnToSafehouseVO.MissionFailed = false;
                
                if(m_gameLogic != null)
                {
					if (missionSuccess)
					{
						// Most important person makes the decision of mission complete.
						if (m_gameLogic.PlayerScore.GetObjectiveComplete(PlayerScoreTracking.ObjectiveType.Primary, 0, false, false))
						{
							ReturnToSafehouseVO.MissionComplete = true;
						}
					}
					else
					{
						// Clears objective completion and XP before the money recording below, so
						// the per-player records see the reset score.
						m_gameLogic.PlayerScore.ResetObjectiveCompletionAndXP();
						ReturnToSafehouseVO.MissionFailed = true;
					}

					Bootstrap bootStrap = Bootstrap.Instance;
                    GameLogic gameLogic = m_gameLogic;
					// Read once before the loop, so every player's money record is compared
					// against the same value.
					PlayerScoreTracking.PlayerScoreData prevLocalPlayerScore = gameLogic.PlayerScore.GetScoreDataForPlayer(UserManager.PlayerNumber.Invalid);
					
					foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
					{
						if ((player.PlayerStats != null) && (player.PlayerControl != null))
						{
							// This split ignores missionSuccess: any player not in the Dead state,
							// including a downed one, gets a success count.
							if (player.PlayerControl.playerState != PlayerControl.PlayerState.Dead)
							{
								player.PlayerStats.IncrementCurrentMissionSuccessCount();
								MissionDB missionDB = bootStrap.missionDB;
								MissionDB.MissionData missionData = missionDB.GetMissionData(Helpers.GetLoadedSceneName());

								int totalMoney = gameLogic.PlayerScore.GetTotalMoney(player.PlayerNumber);
								StatEventSystem.ReportStat(StatsEvent.EscapedSuccessfully, player.PlayerControl, new EscapedSuccessfullyStatEventMetaData(totalMoney, missionData.m_missionType));
							}
							else
							{
								player.PlayerStats.IncrementCurrentMissionFailureCount();
							}

							// Report all money collected.
							player.PlayerStats.RecordCurrentMoney(gameLogic.PlayerScore, gameLogic.PlayerScore.GetScoreDataForPlayer(player.PlayerNumber), prevLocalPlayerScore);
						}
					}

                    // Job rewards are granted after per-player stats and before credits are
                    // awarded.
                    m_jobSystem.RewardCompletedJobs();

					// Sales/Purchases
					gameLogic.PlayerScore.AwardCredits(missionSuccess);

                    foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                    {
                        if ((player.PlayerStats != null) && (player.PlayerControl != null))
                        {
                            MissionCompletion.ReportMissionCompletion(userManager, bootStrap.missionDB, player);
                        }
                    }

                    UserManager.Player localLeadPlayer = userManager.GetLocalLeadPlayer();
                    if (localLeadPlayer != null)
                    {
                        // Seconds times 1000, floored and capped at 1799999. For example, 95.4321
                        // s gives 95432, and 2000 s gives 2000000, which is capped to 1799999.
                        int completeTimeSecond = Mathf.Min(Mathf.FloorToInt(((GameTime)GameLogic.GameTime).LevelTimeInSeconds * 1000f), 1799999);

                        // global leaderboard
                        if (NetGaeLeaderboardManager.Instance.CheckLeaderBoardExist(NetGaeConfig.GlobalID, false, NetGaeLeaderboardManager.LBMode.PlayerPivot))
                        {
                            int playerTotalMoney = localLeadPlayer.PlayerStats.GetPlayerTotalMoney();
                            // Posts only a positive total, and only when the cached-entry check
                            // accepts this score and time.
                            if (playerTotalMoney > 0 && NetGaeLeaderboardManager.Instance.CheckCachedLeaderboardEntryScore(NetGaeConfig.GlobalID, false, playerTotalMoney, completeTimeSecond))
                            {
                                NetGaeLeaderboardManager.Instance.PostLeaderboardScoreWithTime(NetGaeConfig.GlobalID, false, playerTotalMoney, completeTimeSecond);
                            }
                        }

                        // map leaderboard
                        string missionID = Helpers.GetLoadedSceneName();
                        bool hardcore = GameLogic.Instance.HardcoreMode;
    
                        // The per-mission board is keyed by the loaded scene name and the hardcore
                        // flag.
                        if (NetGaeLeaderboardManager.Instance.CheckLeaderBoardExist(missionID, hardcore, NetGaeLeaderboardManager.LBMode.PlayerRanked))
                        {                           
                            int roundScore = gameLogic.PlayerScore.GetTotalMoney(localLeadPlayer.PlayerNumber); // cash on hand for now
                            if (roundScore > 0 && NetGaeLeaderboardManager.Instance.CheckCachedLeaderboardEntryScore(missionID, hardcore, roundScore, completeTimeSecond))
                            {
                                NetGaeLeaderboardManager.Instance.PostLeaderboardScoreWithTime(missionID, hardcore, roundScore, completeTimeSecond);
                            }
                        }

                        if (gameLogic.m_levelData != null)
                        {
                            gameLogic.m_levelData.RecordPlayerScore(gameLogic.PlayerScore);
                            
                            string levelName = gameLogic.PlayerScore.GetLevelName();
                            Debug.LogFormat("Online: Hook to upload level Data -- {0}", levelName);
                        }
                    }

                    // Do this before setting TimeScale = 0
                    FadeinOut.GetFader().FadeOut(GameLogic.Phase.Results.ToString());
                }
            }
        }
        else
        {
            // allow van crew head to decorate van here 
            SafeHouseVanSwapper safeHouseVanSwapper = SafeHouseVanSwapper.Instance;
            // No stats or rewards are handled in the safehouse; only the decorator's mission runs.
            if (safeHouseVanSwapper != null && safeHouseVanSwapper.m_vanDecorator != null)
            {
                safeHouseVanSwapper.m_vanDecorator.ExecuteMission();
            }
            else
            {
                Debug.LogErrorFormat("GameLogicExecutionPhase.EnterPhase - missing safeHouseVanSwapper.m_vanDecorator");
            }
        }
    }

    /// <summary>
    /// Tells each end-of-level objective in the scene that the level ended, then lets objectives
    /// waiting on the primary one check the final score.
    /// </summary>
    void CheckEndOfLevelObjectives()
    {
        EndOfLevelObjective[] objs = Object.FindObjectsOfType<EndOfLevelObjective>();
        foreach (EndOfLevelObjective obj in objs)
        {
            obj.LevelEnded();
        }

        // Check any other objectives waiting on level end
        Objective.CheckForObjectivesWaitingOnPrimary(m_gameLogic.PlayerScore);
    }

    /// <summary>
    /// Zero is read by EndLevelLogic as no countdown; a player still in the Escaped state will
    /// start a new one.
    /// </summary>
    internal void CancelExitSafehouseCountdown()
    {
        m_exitSafehouseTime = 0f;
    }

    /// <summary>
    /// Used by EnterPhase through the base class and again after the briefing closes.
    /// </summary>
    protected override void PushActionMap()
	{
		PushActionMap(PlayerControls.ActionMap.Game, 20);
	}
}
