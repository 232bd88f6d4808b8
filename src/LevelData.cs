/*
 * Runs the load lifecycle of each level. When a non-empty scene loads, it may first bring
 * patchable config up to date, then pre-caches tuneable files and reads a global and a per-level
 * tuneable dictionary. DUOUpdate then moves a static LevelLoadState machine through fixup, proxy
 * spawning, player creation, spawning, a one-frame delay and a readiness check until Loaded. In
 * online sessions that have been in the online safe house, each step waits on all-player checks
 * from the room manager. Every state change goes through SetLevelLoadState, which logs timings,
 * notifies ILevelState implementors and traffic stats, and clears the invite-safe flag. The class
 * also drives level music from AI threat and a hold parameter, sets online presence text, and
 * saves, loads and uploads per-level session data as JSON through coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ExtensionMethods;
using Assets.Scripts.TuneableData;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;

/// <summary>
/// The load state, tier, threat level, invite flag and tuneables-loaded flag are static, so any
/// code can read them; the tuneable dictionaries and session data belong to the instance.
/// </summary>
public class LevelData : GenericDeterministicUpdateObject
{
    /// <summary>
    /// The values follow the order DUOUpdate moves through. CreatePlayers is entered only by online
    /// sessions that have been in the online safe house; otherwise SpawningProxyItems goes straight
    /// to Spawning. LoadingScene comes only from SetSceneLoading, and Unloading only from
    /// SetLevelUnloading.
    /// </summary>
    public enum LevelLoadState
    {
        Unloaded = 0,
        LoadingScene,
        LoadingData,
        DataLoaded,
        SpawningProxyItems,
        CreatePlayers,
        Spawning,
        SpawningDelay,
        LevelReady,
        Loaded,
        Unloading
    }

    /// <summary>
    /// A zero-length array used only as the lock object for m_tuneablesLoaded.
    /// </summary>
    private static object[] m_tuneablesLoadedMutex = new object[0];
    private static bool m_tuneablesLoaded = false;

    private static LevelLoadState m_levelLoadState = LevelLoadState.Unloaded;

    /// <summary>
    /// Local millisecond time of the last logged state change, used to compute the logged interval;
    /// zero means no reference time has been taken yet.
    /// </summary>
    private static uint m_mslevelStateChangeHappened = 0;

    /// <summary>
    /// Pending value that SetSafeToAcceptInviteAfterDelay copies into SafeToAcceptInvite. Every
    /// state change resets it to false, so a state change during the delay turns the pending true
    /// into false.
    /// </summary>
    private bool m_SafeToAcceptInviteNextValue = false;
    /// <summary>
    /// Becomes true only after the first Loaded update of a scene plus m_rampUpTime seconds of real
    /// time with no state change in between.
    /// </summary>
    public static bool SafeToAcceptInvite { get; private set; }

    /// <summary>
    /// Created per load in gameplay and safe-house scenes; destroyed before a new one is made, and
    /// on every update in the Unloading state.
    /// </summary>
    private NavMeshLoader m_navMeshLoader = null;

    public delegate void OnTuneablesLoadedEventHandler(LevelData levelData);
    public static event OnTuneablesLoadedEventHandler OnTuneablesLoaded;

    /// <summary>
    /// Handle of the patchables notification currently shown; the prompt callbacks compare against
    /// it by reference so callbacks from other prompts are ignored.
    /// </summary>
    private PromptHandle m_updatePatchablesPromptHandle = null;

    /// <summary>
    /// When true, LevelFixup restores session data from the previous save file and then clears the
    /// flag, so it affects a single load.
    /// </summary>
    public bool m_loadPreviousDataFile = false;
    
    /// <summary>
    /// Zero-based tier: the LevelTier tuneable 1, 2 or 3 maps to 0, 1 or 2; a missing or
    /// out-of-range value gives 0.
    /// </summary>
    public static int levelTier { get; private set; }

    /// <summary>
    /// Only DoUpdate returns true, so DUOUpdate is the only update hook this object opts into.
    /// </summary>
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
    /// Reads and writes go through the lock. Awake sets it false, the end of LoadLevelData sets it
    /// true, and the DataLoaded case of DUOUpdate waits on it.
    /// </summary>
    public static bool TuneablesLoaded
    {
        get
        {
            bool loaded = false;
            lock (m_tuneablesLoadedMutex)
            {
                loaded = m_tuneablesLoaded;
            }
            return loaded;
        }

        set
        {
            lock (m_tuneablesLoadedMutex)
            {
                m_tuneablesLoaded = value;
            }
        }
    }

    /// <summary>
    /// Set by ReturnToMainMenuCallback; the Loaded case of DUOUpdate acts on it once, using
    /// ForcedExitToMainMenu to avoid repeating the disconnect and fade.
    /// </summary>
    public bool ForceExitToMainMenu { get; private set; }

    private bool ForcedExitToMainMenu { get; set; }

    /// <summary>
    /// Makes the first-Loaded work (presence, invite delay, safe-house log) run once per scene
    /// load; LoadLevelDataForCurrentScene clears it.
    /// </summary>
    private bool FirstLoadedDone { get; set; }

    public bool LoadPreviousDataFile
    {
        get
        {
            return m_loadPreviousDataFile;
        }
        set
        {
            m_loadPreviousDataFile = value;
        }
    }

    /// <summary>
    /// Armed whenever the state changes to LoadingData and cleared just before LevelFixup runs, so
    /// fixup happens once per data load.
    /// </summary>
    private bool m_levelFixupRequired = false;

    /// <summary>
    /// The start is stamped on entering Unloading and the end on entering Loaded, so
    /// LevelLoadDuration spans from the unload of one level to the full load of the next. Example:
    /// Unloading at 120.0 s and Loaded at 134.5 s gives 14.5.
    /// </summary>
    private static float m_levelLoadStartTime = 0f;
    private static float m_levelLoadEndTime = 0f;
    public static LevelLoadState levelLoadState { get { return m_levelLoadState; } }
    public static float LevelLoadDuration { get { return m_levelLoadEndTime - m_levelLoadStartTime; } }
    
    /// <summary>
    /// Timing and logs run only when the state actually changes. The assignment, duration stamps,
    /// listener notifications and invite reset run even when newState equals the current state.
    /// </summary>
    private void SetLevelLoadState(LevelLoadState newState)
    {
        if ( m_levelLoadState != newState)
        {
            // Entering LoadingData arms the one-time LevelFixup that DUOUpdate runs later.
            if (newState == LevelLoadState.LoadingData)
            {
                m_levelFixupRequired = true;
            }

            // Logged when no interval can be measured.
            float DiffTimeInS = 1f;

            // Interval tracking runs only while session data exists;
            // DeserializeLevelSessionDataAndApply can leave it null when no saved file is read.
            if (m_LevelSessionData != null) //Ignore first set. Can only log the real times.
            {
                // Entering Unloading resets the reference to now, so that change logs a near-zero
                // interval and later changes measure from it.
                if (newState == LevelLoadState.Unloading) //Only begin the count on state changes to Unloading
                {
                    m_mslevelStateChangeHappened = NetTimeManager.Instance.GetLocalTimeInMS();
                }

                if (m_mslevelStateChangeHappened > 0 && NetTimeManager.Instance != null)
                {
                    // The subtraction is ordered so the unsigned result cannot wrap when the clock
                    // reads lower than the stored time. Example: stored 5000 ms and now 7350 ms
                    // gives 2.35 s.
                    if (NetTimeManager.Instance.GetLocalTimeInMS() > m_mslevelStateChangeHappened)
                    {
                        DiffTimeInS = ((float)(NetTimeManager.Instance.GetLocalTimeInMS() - m_mslevelStateChangeHappened)) / 1000.0f;
                    }
                    else
                    {
                        DiffTimeInS = ((float)(m_mslevelStateChangeHappened - NetTimeManager.Instance.GetLocalTimeInMS())) / 1000.0f;
                    }
                    // Moving the reference to now makes each log show the time since the previous
                    // change.
                    m_mslevelStateChangeHappened = NetTimeManager.Instance.GetLocalTimeInMS();


                }
                else if (NetTimeManager.Instance != null)
                {
                    // With no reference yet, this change only records the time; the next change
                    // measures from it.
                    m_mslevelStateChangeHappened = NetTimeManager.Instance.GetLocalTimeInMS();//Fallback for loading state change. Listen Server start point set.
                }
            }

            if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress))
            {
                string FromType = NetConfig.NetLevelLoadMethod == NetConfig.LevelLoadingMode.Asynchronous ? "ASYNC" : "SYNC";
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsync, "SetLevelLoadState: [{0}] : {1} : {2} : {3} :--->: {4}", DiffTimeInS, FromType, m_LevelSessionData != null ? m_LevelSessionData.LoadedLevelName : string.Empty, m_levelLoadState, newState);
            }

            // The on-screen log uses a one-letter tag for the loading mode.
            string FromModeType = NetConfig.NetLevelLoadMethod == NetConfig.LevelLoadingMode.Asynchronous ? "A" : "S";
            NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "[{0}]:[{1}]:[{2}] :--->: [{3}]", DiffTimeInS, FromModeType, m_levelLoadState, newState);
        }

        m_levelLoadState = newState;

        // Duration stamps use real time since startup, which is unaffected by time scale.
        if (m_levelLoadState == LevelLoadState.Unloading)
        {
            m_levelLoadStartTime = Time.realtimeSinceStartup;
        }
        else if (m_levelLoadState == LevelLoadState.Loaded)
        {
            m_levelLoadEndTime = Time.realtimeSinceStartup;
            Debug.LogFormat("LevelLoadDuration - Loaded '{0}' in {1}s", Helpers.GetLoadedSceneName(), LevelLoadDuration);
            
            if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsync, "LevelLoadDuration - Loaded '{0}' in {1}s", Helpers.GetLoadedSceneName(), LevelLoadDuration);
            }

            NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "LevelLoadDuration - Loaded '{0}' in {1}s", Helpers.GetLoadedSceneName(), LevelLoadDuration);
        }

        // Every ILevelState implementor returned by Helpers.ImplementorsOf is told the new state,
        // then the traffic stats are told too.
        foreach (ILevelState levelState in Helpers.ImplementorsOf<ILevelState>(true))
        {
            levelState.LevelLoadStateChanged(m_levelLoadState);
        }

        NetPhotonTrafficStats.OnLevelLoadStateChanged(m_levelLoadState);

        // Any state change cancels invite readiness: both the pending and the published value go
        // false until a later Loaded restarts the delay.
        m_SafeToAcceptInviteNextValue = false;
        SafeToAcceptInvite = false;
    }

    /// <summary>
    /// Entry point for code outside this class to mark that a scene load has begun.
    /// </summary>
    public void SetSceneLoading()
    {
        SetLevelLoadState(LevelLoadState.LoadingScene);
    }

    /// <summary>
    /// Random containers are destroyed and inactive views unregistered before the state becomes
    /// Unloading, so listeners see the change after this cleanup. Entering Unloading also starts
    /// the LevelLoadDuration timer.
    /// </summary>
    public void SetLevelUnloading()
    {
        foreach (IRandContainer randContainer in Helpers.ImplementorsOf<IRandContainer>())
        {
            randContainer.DestroyRand();
        }

        NetView.EnsureInactiveViewsAreUnregistered();

        SetLevelLoadState(LevelLoadState.Unloading);
    }

    /// <summary>
    /// Returns the live per-level dictionary; it is null between LoadLevelDataForCurrentScene
    /// clearing it and LoadTunables replacing it.
    /// </summary>
    public Dictionary<string, object> LevelTunables
    {
        get
        {
            return m_tuneables;
        }
    }

    /// <summary>
    /// Returns the last globals dictionary read; it is not cleared when a new scene starts loading.
    /// </summary>
    public Dictionary<string, object> GlobalTunables
    {
        get
        {
            return m_globalTuneables;
        }
    }

    /// <summary>
    /// The Ultra quality level, matched by name, forces true. Otherwise NeoMode, being in the safe
    /// house or the static tuneable flag enables it; the flag keeps the value read for the last
    /// loaded level.
    /// </summary>
    public static bool LPPVEnabled
    {
        get
        {
            int qualityindex = QualitySettings.GetQualityLevel();
            if (QualitySettings.names[qualityindex] == "Ultra")
            {
                return true;
            }

            return Bootstrap.NeoMode || Helpers.IsInSafeHouse() || m_LPPVEnabled;
        }
    }

    Dictionary<string, object> m_tuneables = null;
    Dictionary<string, object> m_globalTuneables = null;
    /// <summary>
    /// Read from GameMusicPlayOnLevelStart; in SpawningDelay it decides whether the level track or
    /// silence is started.
    /// </summary>
    private bool m_PlayOnStart = false;

    private static bool m_LPPVEnabled = false;

    /// <summary>
    /// Starts non-null. LevelFixup replaces it with a fresh instance unless previous data is
    /// loaded, in which case it holds the deserialized result, which may be null; the Record and
    /// Apply methods skip a null value.
    /// </summary>
    private Assets.Scripts.TuneableData.LevelSessionData m_LevelSessionData = new Assets.Scripts.TuneableData.LevelSessionData();

    /// <summary>
    /// Null in menu scenes, where MusicControl keeps the threat level at zero.
    /// </summary>
    private AIDirector m_aiDirector = null;

    private bool m_musicEnabled = true;

    private SimpleMusicManager m_musicManager = null;

    private ProfilePersistence m_profilePersistence = null;

    private SpawnerManager m_spawnerManager = null;

    /// <summary>
    /// Makes SpawningDelay finish one update late: the first completed delay update sets it true
    /// and the next update moves on to LevelReady.
    /// </summary>
    private bool m_spawnersFinishedNextFrame = false;

    /// <summary>
    /// Cached so that the platform presence is only updated when the text changes.
    /// </summary>
    private string m_presenceText = string.Empty;

    //Music
    private const float kMusicThreatLevelIncreaseTime = 1f;
    /// <summary>
    /// The smoothed threat level rises by at most 1 per second and falls by at most 0.1 per second.
    /// </summary>
    private const float kMusicThreatLevelReturnTime = 10f;

    /// <summary>
    /// The integer part follows the AI threat level, the fraction is the progress within that
    /// level's band, and combat adds 1.
    /// </summary>
    public static float musicThreatLevel { get; private set; }

    /// <summary>
    /// Seconds of real time after the first Loaded update before SafeToAcceptInvite can become
    /// true.
    /// </summary>
    private const float m_rampUpTime = 2f;

    private bool m_interactionIsHeld = false;
    /// <summary>
    /// Starting at float.MinValue makes the first hold time huge, so the first lerp is fully at its
    /// target, 0 while not held.
    /// </summary>
    private float m_heldStateChangedTimeStamp = float.MinValue;
    private float m_holdParameterValue = 0.0f;
    private float m_holdParameterValueAtStateChange = 0.0f;

    /// <summary>
    /// The scene-loaded handler is what starts each level's data load. The static TuneablesLoaded
    /// flag is cleared for the whole game here.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        SceneManager.sceneLoaded += OnSceneLoaded;
        TuneablesLoaded = false;
    }

    /// <summary>
    /// Called in the DataLoaded case once tuneables are loaded; the AI director is not looked up in
    /// menu scenes.
    /// </summary>
    private void Init()
    {
        m_spawnerManager = SpawnerManager.FindObjectOfType<SpawnerManager>();
        m_aiDirector = Helpers.IsInMenuScene() ? null : (AIDirector)GameLogic.AIDirector;
        m_musicManager = (SimpleMusicManager)PersistentScripts.SimpleMusicManager;
    }

    /// <summary>
    /// Unsubscribes first so no load starts during teardown. Loaded and any mid-load state run the
    /// unload cleanup; mid-load states also log a warning. Unloading and Unloaded need nothing
    /// more.
    /// </summary>
    protected override void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;

        switch (m_levelLoadState)
        {
            // the main scene was abruptly unloaded due to game close
            case LevelLoadState.Loaded:
                SetLevelUnloading();
                break;
            case LevelLoadState.Unloading:
            case LevelLoadState.Unloaded:
                break;
            default:
                Debug.LogWarning(string.Format("Shutting down game during level load state '{0}', bad stuff may happen", m_levelLoadState));
                SetLevelUnloading();
                break;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// The load mode is ignored; only the empty-scene check decides whether level data is loaded.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Only load LevelData when we're not in the always loaded EmptyScene.
        if (!Helpers.IsInEmptyScene())
        {
            LoadLevelDataForCurrentScene();
        }
    }

    /// <summary>
    /// Plays the track named by the GameMusic tuneable; if the key is missing it logs once and
    /// starts silence instead.
    /// </summary>
    public void StartLevelMusic()
    {
        string trackName;
        if (this.TryGetValue<string>("GameMusic", out trackName))
        {
            StartLevelMusic(trackName);
        }
        else
        {
            DebugHelpers.LogErrorFormatOnceOnly("No music track for this scene found");
            StartLevelMusic(null);
        }
    }

    /// <summary>
    /// The music manager is fetched lazily. Music disabled by the tuneable, or a null or empty
    /// track, goes to StartMusic with no track and zero volumes, which is also how StopLevelMusic
    /// silences music. The threat level is reset only when StartMusic reports success.
    /// </summary>
    public void StartLevelMusic(string trackName)
    {
        if (m_musicManager == null)
        {
            m_musicManager = (SimpleMusicManager)PersistentScripts.SimpleMusicManager;
        }

        if( m_musicManager == null )
        {
            Debug.LogError("Can't start music as we don't have a music manager");
            return;
        }

        if (m_musicEnabled && !string.IsNullOrEmpty(trackName))
        {
            // During the CreatePlayers or Execution phase in a gameplay scene the paused volume
            // uses the default paused multiplier; otherwise both volumes are the default.
            bool startPaused = (GameLogic.GameplayPhase == GameLogic.Phase.CreatePlayers || GameLogic.GameplayPhase == GameLogic.Phase.Execution) && Helpers.IsInGameplayScene();

            float activeVolume = MusicManager.m_defaultVolumeMultiplier;
            float pausedVolume = startPaused ? MusicManager.m_defaultPausedVolumeMultiplier : MusicManager.m_defaultVolumeMultiplier;

            if (m_musicManager.StartMusic(trackName, activeVolume, pausedVolume ))
            {
                musicThreatLevel = 0f;
            }
        }
        else
        {
            if( m_musicManager.StartMusic(null, 0.0f, 0.0f ) )
            {
                musicThreatLevel = 0f;
            }
        }
    }

    /// <summary>
    /// Same silencing call as the null-track branch of StartLevelMusic, with the same lazy lookup
    /// of the manager.
    /// </summary>
    public void StopLevelMusic()
    {
        if (m_musicManager == null)
        {
            m_musicManager = (SimpleMusicManager)PersistentScripts.SimpleMusicManager;
        }

        if ( m_musicManager == null )
        {
            Debug.LogError ("Can't stop music as we don't have a music manager");
            return;
        }

        if (m_musicManager.StartMusic( null, 0.0f, 0.0f ) )
        {
            musicThreatLevel = 0f;
        }
    }

    /// <summary>
    /// Called every update while Loaded. Example: threat level 1 with band 10 to 30 and 20 points
    /// gives 1 + 10/20 = 1.5, and 2.5 during combat; rising from 1.0 at a 0.02 s frame, the value
    /// moves to 1.02 that frame.
    /// </summary>
    void MusicControl()
    {
        if (m_aiDirector != null)
        {
            int currentThreatPoints = m_aiDirector.CurrentThreatPoints;
            AIDirector.ThreatLevel threatLevel = AIDirector.GetThreatLevel(currentThreatPoints);
            int lowerBound = AIDirector.GetThreatLevelLowerBound(threatLevel);
            int upperBound = AIDirector.GetThreatLevelUpperBound(threatLevel);
            float newThreatLevel = (int)threatLevel;
            // Threat levels at or above Threat4 get no fractional part.
            if (threatLevel < AIDirector.ThreatLevel.Threat4)
            {
                newThreatLevel += (float)(currentThreatPoints - lowerBound) / (float)(upperBound - lowerBound);
            }
            if (m_aiDirector.CombatInprogress())
            {
                newThreatLevel += 1;
            }

            // Rising is capped at deltaTime per kMusicThreatLevelIncreaseTime and falling at
            // deltaTime per kMusicThreatLevelReturnTime, so the music builds quickly and calms
            // slowly.
            if (newThreatLevel >= musicThreatLevel)
            {
                musicThreatLevel = Mathf.Min(newThreatLevel, musicThreatLevel + (Time.deltaTime / kMusicThreatLevelIncreaseTime));
            }
            else
            {
                musicThreatLevel = Mathf.Max(newThreatLevel, musicThreatLevel - (Time.deltaTime / kMusicThreatLevelReturnTime));
            }
        }
        else
        {
            musicThreatLevel = 0f;
        }
    }

    /// <summary>
    /// Resets the per-load flags and chooses a path. The patchables update is used only in gameplay
    /// or safe-house scenes, with the config service connected, no disconnect notice showing, and
    /// patchables enabled. Online it is always used; offline only when the local file set id is
    /// lower than RecentVersion. Every other case goes straight to caching and loading.
    /// </summary>
    private void LoadLevelDataForCurrentScene()
    {
        ForceExitToMainMenu = false;
        ForcedExitToMainMenu = false;
        FirstLoadedDone = false;

        // start returning everything to default, just to avoid any inconsistency
        m_tuneables = null;

        bool usePatchables = false;
        if (NetGaeConfigManager.Instance != null && NetGaeConfigManager.Instance.GAEConnected && !NetDisconnectUI.DisconnectNotificationShowing)
        {
            if (Helpers.IsInGameplayScene() || Helpers.IsInSafeHouse())
            {
                if (Bootstrap.CmdLineOptions.UsingPatchables || NetConfig.PatchingMode)
                {
                    if (NetManager.NetOnlineMode)
                    {
                        usePatchables = true;
                    }
                    else if( NetGaeAssetsManager.Instance != null )
                    {
                        usePatchables = Patchable.System.fileSetId < NetGaeConfigManager.Instance.RecentVersion;
                    }
                }
            }
        }

        if (usePatchables)
        {
            UpdatePatchables();
        }
        else
        {
            CacheTuneablesAndLoadLevelData();
        }
    }

    /// <summary>
    /// A cancellable progress prompt is shown only offline with a nonzero file set id; cancelling
    /// it sets AbortUpdatePatchables.
    /// </summary>
    void UpdatePatchables()
    {
        if (NetConfig.NetOfflineMode && Patchable.System.fileSetId != 0)
        {
            UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.Patchables,
                LocalisationSystem.GetText(LocalisationID.UPDATING_PATCHABLES), false, ref m_updatePatchablesPromptHandle, UpdatePatchablesCancelCallback);
        }

        StartCoroutine(UpdatePatchablesSystem());
    }

    /// <summary>
    /// Waits for patchable initialisation, then hides the progress prompt. If still out of date
    /// online, it shows a blocking prompt and loads no data here; ReturnToMainMenuCallback later
    /// loads data with ForceExitToMainMenu set, so the level reaches Loaded and then exits from
    /// there.
    /// </summary>
    IEnumerator UpdatePatchablesSystem()
    {
        MonoBehaviorExtensions.Coroutine<object> initialisePatchables = this.StartCoroutine<object>(Patchable.System.Initialise(this));
        yield return initialisePatchables.coroutine;

        if (m_updatePatchablesPromptHandle != null)
        {
            UI_NotificationSystem.HideNotification(ref m_updatePatchablesPromptHandle);
        }

        bool backingOut = false;
        if (NetConfig.NetOnlineMode && Patchable.System.status != Patchable.System.Status.upToDate && !NetDisconnectUI.DisconnectNotificationShowing)
        {
            UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.Patchables,
                LocalisationSystem.GetText(LocalisationID.OUT_OF_DATE_GAME_CONFIG), true, ref m_updatePatchablesPromptHandle, ReturnToMainMenuCallback);

            backingOut = true;
        }

        if (!backingOut)
        {
            MonoBehaviorExtensions.Coroutine<object> preCacheAllTuneableFiles = this.StartCoroutine<object>(TuneableReader.PreCacheAllTuneableFiles(this));
            yield return preCacheAllTuneableFiles.coroutine;

            LoadLevelData(Helpers.GetLoadedSceneName());
        }

        yield break;
    }

    /// <summary>
    /// Only the prompt currently held in the handle can abort the update.
    /// </summary>
    void UpdatePatchablesCancelCallback(PromptHandle prompt)
    {
        if (object.ReferenceEquals(prompt, m_updatePatchablesPromptHandle))
        {
            Patchable.System.AbortUpdatePatchables = true;
        }
    }

    /// <summary>
    /// Sets the exit flag before loading, so the state machine reaches Loaded and then performs the
    /// disconnect and fade.
    /// </summary>
    void ReturnToMainMenuCallback(PromptHandle prompt)
    {
        if (object.ReferenceEquals(prompt, m_updatePatchablesPromptHandle))
        {
            ForceExitToMainMenu = true;
            CacheTuneablesAndLoadLevelData();
        }
    }

    /// <summary>
    /// The path without patchables: pre-cache all tuneable files, then load this scene's data.
    /// </summary>
    void CacheTuneablesAndLoadLevelData()
    {
        StartCoroutine(PreCacheAllTuneableFiles());
    }

    IEnumerator PreCacheAllTuneableFiles()
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "LevelData.PreCacheAllTuneableFiles");
        MonoBehaviorExtensions.Coroutine<object> preCacheAllTuneableFiles = this.StartCoroutine<object>(TuneableReader.PreCacheAllTuneableFiles(this));
        yield return preCacheAllTuneableFiles.coroutine;

        LoadLevelData(Helpers.GetLoadedSceneName());
    }

    /// <summary>
    /// Entering LoadingData arms fixup, then globals are read, then the level file. The level file
    /// must be read before LevelTier because TryGetValue reads only the level dictionary. Example:
    /// LevelTier 2 gives tier 1; 0 or 4 logs an error and gives 0.
    /// </summary>
    void LoadLevelData(string name)
    {
        SetLevelLoadState(LevelLoadState.LoadingData);

        LoadTunables("Global", ref m_globalTuneables);

        LoadTunables(name, ref m_tuneables);

        int tier;
        if (this.TryGetValue<int>("LevelTier", out tier))
        {
            if (tier >= 1 && tier <= 3)
            {
                levelTier = tier - 1;
            }
            else
            {
                Debug.LogError("LevelTier not in the correct range for level " + name);
                levelTier = 0;
            }
        }
        else
        {
            Debug.LogError("LevelTier has not been set for level " + name);
            levelTier = 0;
        }

        ProcessLocalTuneables();

        // Handlers run while TuneablesLoaded is still false; it is set right after.
        if (OnTuneablesLoaded != null)
        {
            OnTuneablesLoaded(this);
        }

        TuneablesLoaded = true;       

        // Only gameplay and safe-house scenes get a nav mesh. Any previous loader is destroyed
        // first, and the LoadingData case waits until NavMeshLoader.m_loading is false before
        // fixup.
        if (Helpers.IsInGameplayScene() || Helpers.IsInSafeHouse())
        {
            if (m_navMeshLoader != null)
            {
                Destroy(m_navMeshLoader);
                m_navMeshLoader = null;
            }

            m_navMeshLoader = ScriptableObject.CreateInstance<NavMeshLoader>();
            StartCoroutine(m_navMeshLoader.LoadOrCreate(name));
        }
    }

    /// <summary>
    /// Keys with the globals/ prefix are also read from the level dictionary through TryGetValue.
    /// Music defaults to enabled and the LPPV flag to false when their keys are missing.
    /// </summary>
    void ProcessLocalTuneables()
    {
        if (!this.TryGetValue<bool>("globals/Music_Enabled", out m_musicEnabled))
        {
            m_musicEnabled = true;
        }

        this.TryGetValue<bool>("GameMusicPlayOnLevelStart", out m_PlayOnStart);
       
        if (!this.TryGetValue<bool>("globals/LPPVEnabled", out m_LPPVEnabled))
        {
            m_LPPVEnabled = false;
        }
        
    }

    /// <summary>
    /// The ref parameter lets the caller's field be replaced by the dictionary that ReadFile
    /// returns.
    /// </summary>
    void LoadTunables(string name, ref Dictionary<string, object> tunables)
    {
        TuneableReader reader = new TuneableReader(null);
        tunables = reader.ReadFile(name);
    }
   
    /// <summary>
    /// A place for us to do some things once the level has been loaded.
    /// </summary>
    void LevelFixup()
    {
        // Runs from the LoadingData case once the nav mesh has finished loading and a primary user
        // profile exists. Every path ends by setting DataLoaded, either here or after the
        // deserialize coroutine.
        Shader.WarmupAllShaders();
        
        foreach (IRandContainer randContainer in Helpers.ImplementorsOf<IRandContainer>())
        {
            randContainer.InitialiseRand();
        }

        // Load level data from previous session
        if (LoadPreviousDataFile)
        {
            // The flag is cleared as soon as the coroutine starts, so the next load starts with
            // fresh data; the state stays LoadingData until the coroutine sets DataLoaded.
            StartCoroutine( DeserializeLevelSessionDataAndApply( Helpers.GetLoadedSceneName() ) );
            LoadPreviousDataFile = false;
        }
        else
        {
            m_LevelSessionData = new LevelSessionData();

            SetLevelLoadState(LevelLoadState.DataLoaded);
        }
    }

    /// <summary>
    /// A failed read leaves m_LevelSessionData null and skips Apply, but the state still moves to
    /// DataLoaded so loading is not held up; the Record methods then do nothing for this level.
    /// </summary>
    public IEnumerator DeserializeLevelSessionDataAndApply( string levelName)
    {
        MonoBehaviorExtensions.Coroutine<LevelSessionData> routine = this.StartCoroutine<LevelSessionData>(DeserializeLevelSessionData(levelName));
        yield return routine.coroutine;

        m_LevelSessionData = routine.Value;

        if (m_LevelSessionData != null)
        {
            m_LevelSessionData.Apply(this);
        }

        SetLevelLoadState(LevelLoadState.DataLoaded);
    }

    /// <summary>
    /// Reads the saved text, then deserializes it with Json.NET. The final yield hands the result,
    /// null on a missing or empty file, to the Coroutine wrapper whose Value the caller reads.
    /// </summary>
    private IEnumerator DeserializeLevelSessionData(string levelName)
    {
        LevelSessionData data = null;
        MonoBehaviorExtensions.Coroutine<string> routine = this.StartCoroutine<string>(DeserializeLevelSessionDataToString(levelName));
        yield return routine.coroutine;

        if (string.IsNullOrEmpty(routine.Value))
        {
            Debug.LogWarning(string.Format("DeserializeLevelSessionData failed loading {0}.", levelName));
        }
        else
        {
            using (var sr = new StringReader(routine.Value))
            {
                JsonSerializer serializer = new JsonSerializer();
                data = (LevelSessionData)serializer.Deserialize(sr, typeof(LevelSessionData));
            }
        }
        yield return data;
    }

    /// <summary>
    /// Reads levelName.json from the session-data directory on the temp-data mount, waiting one
    /// step per poll until the load reports it has finished.
    /// </summary>
    private IEnumerator DeserializeLevelSessionDataToString(string levelName)
    {
        var loadDataAsync = new LoadDataAsync(mountPoint.tempData, 0, LevelSessionData.DirectoryName(), levelName + ".json");
        while (!loadDataAsync.Finished()) 
        { 
            yield return Patchable.System.WaitForIt(); 
        }
        yield return loadDataAsync.data;
    }


    /// <summary>
    /// Starts the save and returns at once; the caller does not wait for the write.
    /// </summary>
    public void SerializeLevelSessionData(LevelSessionData data)
    {
        StartCoroutine(SerializeLevelSessionDataAsync(data));
    }

    /// <summary>
    /// Serializes to indented JSON in memory, then saves it as LoadedLevelName.json in the
    /// session-data directory. A failed save is only logged, and the success flag is the
    /// coroutine's last yielded value.
    /// </summary>
    private IEnumerator SerializeLevelSessionDataAsync(LevelSessionData data)
    {
        using (StringWriter sw = new StringWriter())
        using (JsonTextWriter jsonTextWriter = new JsonTextWriter(sw))
        {
            JsonSerializerSettings JSSettings = new JsonSerializerSettings();
            jsonTextWriter.Formatting = Formatting.Indented;
            JsonSerializer serializer = JsonSerializer.Create(JSSettings);
            serializer.Serialize(jsonTextWriter, data);
            var saveDataAsync = new SaveDataAsync(mountPoint.tempData, 0, LevelSessionData.DirectoryName(), data.LoadedLevelName + ".json", sw.ToString());
            while (!saveDataAsync.Finished())
            {
                yield return Patchable.System.WaitForIt();
            }

            if (!saveDataAsync.success)
            {
                Debug.LogWarning("SerializeLevelSessionDataAsync failed.");
                Debug.LogWarning(string.Format("SerializeLevelSessionData failed saving {0}.", data.LoadedLevelName));
            }

            yield return saveDataAsync.success;
        }
    }

    /// <summary>
    /// Advances the load state machine while not in the empty scene. The hold parameter is updated
    /// on every call in any scene.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (!Helpers.IsInEmptyScene())
        {
            switch (m_levelLoadState)
            {
                // While unloaded in an online session that has been in the online safe house, the
                // unloaded message is sent on every update.
                case LevelLoadState.Unloaded:
                    if (NetManager.NetOnlineMode && NetRoomGameView.Instance.BeenInOnlineSafeHouse)
                    {
                        NetRoomManager.Instance.SendPlayerLevelUnLoaded();
                    }
                    break;
                case LevelLoadState.LoadingScene:
                    break;
                // Fixup waits for three conditions: the nav mesh is not loading, fixup is armed,
                // and a primary user profile is available.
                case LevelLoadState.LoadingData:
                    if (!NavMeshLoader.m_loading && m_levelFixupRequired)
                    {
                        if (m_profilePersistence == null)
                        {
                            m_profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
                        }

                        if (m_profilePersistence != null && m_profilePersistence.GetPrimaryUserProfile() != null)
                        {
                            m_levelFixupRequired = false;

                            LevelFixup();
                        }
                   }
                    break;
                // Inactive views are registered and GUIDs made valid before the state moves on;
                // the loaded-complete message is sent in every mode.
                case LevelLoadState.DataLoaded:
                    if (TuneablesLoaded)
                    {
                        Init();
                        GameobjectSpawner.ResetSpawnCounter();
                        ProxyItem.ResetSpawnCount();

                        // enable all the newly active game objects so that they are registered and ready to be spawned
                        NetView.EnsureInactiveViewsAreRegistered();
                        GuidComponent.EnsureInactiveGuidComponentsHaveValidGuids();

                        SetLevelLoadState(LevelLoadState.SpawningProxyItems);
                        NetRoomManager.Instance.SendPlayerLevelLoadedComplete();
                    }
                    break;
                // Online sessions that have been in the online safe house wait until all players
                // have loaded. The proxy spawn queue is then serviced once per update until it
                // reports empty.
                case LevelLoadState.SpawningProxyItems:
                  bool safeToProcessSpawnQueue = true;

                    if (NetManager.NetOnlineMode && NetRoomGameView.Instance.BeenInOnlineSafeHouse )
                    {
                        if ( !NetRoomManager.Instance.CheckAllPlayersLevelLoaded() )
                        {
                            safeToProcessSpawnQueue = false;
                        }
                    }

                  if (safeToProcessSpawnQueue)
                  {
                        bool spawnQueueEmpty;
                        ProxyItem.ServiceSpawnQueue(out spawnQueueEmpty);
                        if (spawnQueueEmpty)
                        {
                            if (NetManager.NetOnlineMode && NetRoomGameView.Instance.BeenInOnlineSafeHouse)
                            {
                                SetLevelLoadState(LevelLoadState.CreatePlayers); 
                            }
                            else
                            {
                                SetLevelLoadState(LevelLoadState.Spawning);
                                m_spawnersFinishedNextFrame = false;
                            }
                        }
                    }
                    break;
                // The master client starts spawning once all players have loaded; other clients
                // also wait until the master reports it has finished spawning.
                case LevelLoadState.CreatePlayers:
                    if (NetManager.NetOnlineMode && NetRoomManager.Instance.CheckAllPlayersLevelLoaded())
                    {
                        if (NetManager.isMasterClient)
                        {
                            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
                            {
                                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "MC -- CheckAllPlayersLevelLoaded - All Players Ready");
                            }
                            m_spawnersFinishedNextFrame = false;
                            SetLevelLoadState(LevelLoadState.Spawning);
                        }
                        else if (NetRoomManager.Instance.CheckMasterFinishedSpawning())
                        {
                            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
                            {
                                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "CL -- CheckMasterFinishedSpawning - Client's Can Start Spawning");
                            }
                            m_spawnersFinishedNextFrame = false;
                            SetLevelLoadState(LevelLoadState.Spawning);
                        }
                    }
                    break;
                // Spawning is done when no spawns are in progress, or there is no spawner manager.
                // Outside the default gameplay phase the create-players phase must also be
                // complete.
                case LevelLoadState.Spawning:
                    bool allSpawnsDone = m_spawnerManager == null || m_spawnerManager.GetNumInProgressSpawns() == 0;
                    if (GameLogic.GameplayPhase != default(GameLogic.Phase))
                    {
                        allSpawnsDone &= GameLogicCreatePlayersPhase.PhaseComplete;
                    }

                    if (NetManager.NetOnlineMode && NetRoomGameView.Instance.BeenInOnlineSafeHouse && allSpawnsDone)
                    {
                        NetRoomManager.Instance.SendPlayerSpawningFinished();
                    }

                    if (allSpawnsDone)
                    {
                        SetLevelLoadState(LevelLoadState.SpawningDelay);
                    }
                    break;
                // Offline, an active Steam overlay holds this state. Online sessions from the safe
                // house wait for every player to finish spawning. Shaders are warmed on each
                // completed update, so at least twice.
                case LevelLoadState.SpawningDelay:
                    // if the SteamOverlay is Activiated then we need to pause on this state,
                    // as the consequences could break the spawning.
                    if (!NetManager.NetOnlineMode && SteamManager.SteamOverlayActivate)
                    {
                        break;
                    }

                    bool delayComplete = true;
                    
                    if (NetManager.NetOnlineMode && NetRoomGameView.Instance.BeenInOnlineSafeHouse)
                    {
                        if (!NetRoomManager.Instance.CheckAllPlayersFinishedSpawning())
                        {
                            delayComplete = false;
                        }
                        else
                        {
                            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
                            {
                                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "CheckAllPlayersFinishedSpawning: READY :");
                            }
                        }

                    }

                    if (delayComplete)
                    {
                        Shader.WarmupAllShaders();

                        // The second completed update starts music and records planning details
                        // before LevelReady; RPC readiness is announced only after the state
                        // change.
                        if (m_spawnersFinishedNextFrame)
                        {
                            if (m_PlayOnStart)
                            {
                                StartLevelMusic();
                            }
                            else
                            {
                                StartLevelMusic(null);
                            }

                            RecordPlanningDetails(Helpers.GetLoadedSceneName());

                            SetLevelLoadState(LevelLoadState.LevelReady);

                            if (NetManager.NetOnlineMode && NetRoomGameView.Instance.BeenInOnlineSafeHouse)
                            {
                                NetRoomManager.Instance.SendPlayerRpcReady();
                            }
                        }
                        m_spawnersFinishedNextFrame = true;
                    }
                    break;
                // Moves to Loaded once no spawns are in progress and, for online sessions from the
                // safe house, every player is RPC ready.
                case LevelLoadState.LevelReady:
                    bool isReady = m_spawnerManager == null || m_spawnerManager.GetNumInProgressSpawns() == 0;
                    if (isReady)
                    {
                        bool isRpcReady = true;
                        if (NetManager.NetOnlineMode && NetRoomGameView.Instance.BeenInOnlineSafeHouse)
                        {
                            if (!NetRoomManager.Instance.CheckAllPlayersRpcReady())
                            {
                                isRpcReady = false;
                            }
                            else
                            {
                                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
                                {
                                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "CheckAllPlayersRpcReady: READY :");
                                }

                            }
                        }

                        if (isRpcReady)
                        {
                            SetLevelLoadState(LevelLoadState.Loaded);
                        }
                    }
                    break;
                // A forced exit runs once and skips music control. Otherwise the first update sets
                // presence and starts the invite delay, and every update drives music from the
                // threat level.
                case LevelLoadState.Loaded:
                    if (ForceExitToMainMenu && !ForcedExitToMainMenu)
                    {
                        NetConnectAndJoinRoom.Instance.OnDisconnectedFromPhoton();

                        FadeinOut.GetFader().FadeOut(NetConfig.DefaultMainMenu, null);
                        ForcedExitToMainMenu = true;
                    }
                    else
                    {
                        if (!FirstLoadedDone)
                        {
                            SetOnlinePresence();

                            FirstLoadedDone = true;

                            m_SafeToAcceptInviteNextValue = true;
                            StartCoroutine(SetSafeToAcceptInviteAfterDelay(m_rampUpTime));

                            if (Helpers.IsInSafeHouse())
                            {
                                UI_SafeHouseDecorator.LogScreenSafeHouse();
                            }
                        }
                        
                        MusicControl();
                    }
                    break;
                // Runs on every update while unloading; the loader is released only once because
                // the field is cleared.
                case LevelLoadState.Unloading:
                    MovingEntity.UnloadCharacterModels();

                    if (m_navMeshLoader != null)
                    {
                        Destroy(m_navMeshLoader);
                        m_navMeshLoader = null;
                    }
                    break;
            }
        }

        MusicHoldParameterControl();
    }

    /// <summary>
    /// Uses real time, so time scale does not affect the wait. It copies the pending value, which
    /// any state change during the wait will have reset to false.
    /// </summary>
    protected IEnumerator SetSafeToAcceptInviteAfterDelay(float delaySecs) 
    {
		float endTime = Time.realtimeSinceStartup + delaySecs;
		while( Time.realtimeSinceStartup < endTime)
		{
            yield return Patchable.System.WaitForIt();
		}
        SafeToAcceptInvite = m_SafeToAcceptInviteNextValue;
	}

    /// <summary>
    /// The platform presence is touched only when the text changes and the platform instance
    /// exists; an empty text clears it.
    /// </summary>
    public string PresenceText
    {
        get
        {
            return m_presenceText;
        }

        set
        {
            if( m_presenceText != value)
            {
                m_presenceText = value;

                if( SonyNpMain.Instance != null)
                {
                    if( string.IsNullOrEmpty(m_presenceText))
                    {
                        SonyNpMain.Instance.ClearPresence();
                    }
                    else
                    {
                        SonyNpMain.Instance.SetOnlinePresence(m_presenceText);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Menus clear the presence and the safe house uses online or offline text. Gameplay scenes
    /// scan the single-player or multiplayer range of LocalisationID values for a name ending with
    /// the upper-case scene name. Example: scene Bank becomes BANK and matches PRESENCE_SP_BANK
    /// offline. With no match the presence is left unchanged.
    /// </summary>
    void SetOnlinePresence()
    {
        if( Helpers.IsInMenuScene())
        {
            PresenceText = string.Empty;            
        }
        else if( Helpers.IsInSafeHouse())
        {
            if( NetConfig.NetOfflineMode)
            {
                PresenceText = LocalisationSystem.GetText(LocalisationID.PRESENCE_SAFEHOUSE_OFFLINE);
            }
            else
            {
                PresenceText = LocalisationSystem.GetText(LocalisationID.PRESENCE_SAFEHOUSE_ONLINE);
            }
        }
        else if( Helpers.IsInGameplayScene())
        {
            int startOffset;
            int endOffset;

            if( NetConfig.NetOfflineMode)
            {
                startOffset = (int)LocalisationID.PRESENCE_SP_BANK;
                endOffset = (int)LocalisationID.PRESENCE_SP_TOWER_03;
            }
            else
            {
                startOffset = (int)LocalisationID.PRESENCE_MP_BANK;
                endOffset = (int)LocalisationID.PRESENCE_MP_TOWER_03;
            }

            string levelName = Helpers.GetLoadedSceneName().ToUpper();

            for( int presenceID = startOffset; presenceID <= endOffset; presenceID++)
            {
                LocalisationID localisationID = (LocalisationID)presenceID;
                if( localisationID.ToString().EndsWith( levelName))
                {
                    PresenceText = (LocalisationSystem.GetText (localisationID));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Looks up only the per-level dictionary, not GlobalTunables.
    /// </summary>
    public bool TryGetValue<TValue>(string key, out TValue value)
    {
        return TunableHelpers.TryGetValue(m_tuneables, key, out value);
    }

    /// <summary>
    /// Adds the score section and saves the whole session object again; nothing happens when it is
    /// null.
    /// </summary>
    public void RecordPlayerScore(PlayerScoreTracking playerScore)
    {
        if(m_LevelSessionData != null)
        {
            m_LevelSessionData.Populate(LevelSessionData.DataSectionFlags.PlayerScore, playerScore);

            SerializeLevelSessionData(m_LevelSessionData);
        }
    }

    /// <summary>
    /// Called in SpawningDelay just before LevelReady; adds the planning section and saves the
    /// whole object.
    /// </summary>
    public void RecordPlanningDetails(string levelName)
    {
        if (m_LevelSessionData != null)
        {
            m_LevelSessionData.Populate(LevelSessionData.DataSectionFlags.Planning, levelName);

            SerializeLevelSessionData(m_LevelSessionData);
        }
    }

    /// <summary>
    /// Applies saved data to a single component; it does nothing when no session data was loaded.
    /// </summary>
    public void ApplyIndividual(Component component)
    {
        if (m_LevelSessionData != null)
        {
            m_LevelSessionData.ApplyIndividual(component);
        }
    }
    
    /// <summary>
    /// On a change, the current time and value are recorded so the ramp continues smoothly from
    /// where it was.
    /// </summary>
    public void MusicSetHoldParameter(bool isHeld)
    {
        if (isHeld != m_interactionIsHeld)
        {
            m_heldStateChangedTimeStamp = Time.realtimeSinceStartup;
            m_holdParameterValueAtStateChange = m_holdParameterValue;
        }

        m_interactionIsHeld = isHeld;
    }

    /// <summary>
    /// While held, the value ramps to 1 at 0.5 per second, taking 2 × (1 − start) seconds; when
    /// released it falls to 0 over 3 seconds whatever the start. Example: pressed at 0.4, it
    /// reaches 1 after 1.2 s; released at 0.6, it falls 0.2 per second.
    /// </summary>
    void MusicHoldParameterControl()
    {
        float holdTime = Time.realtimeSinceStartup - m_heldStateChangedTimeStamp;

        if (m_interactionIsHeld)
        {
            m_holdParameterValue = Mathf.Lerp(m_holdParameterValueAtStateChange, 1f, holdTime / (2f - 2f * m_holdParameterValueAtStateChange));
        }
        else
        {
            m_holdParameterValue = Mathf.Lerp(m_holdParameterValueAtStateChange, 0f, holdTime / 3f);
        }

        if (m_musicManager != null)
        {
            m_musicManager.SetHoldParam(m_holdParameterValue);
        }
    }
    
    /// <summary>
    /// Sends 1 while in a menu and 0 otherwise; it does nothing before a music manager has been
    /// found.
    /// </summary>
    public void MusicSetMenuParameter(bool isInMenu)
    {
        if (m_musicManager != null)
        {
            m_musicManager.SetMenusParam(isInMenu ? 1f : 0f);
        }
    }

    /// <summary>
    /// Reads the saved file for the level and uploads its raw JSON text; nothing is uploaded when
    /// the file is missing or empty.
    /// </summary>
    internal void UploadLevelSessionData(string levelName)
    {
        StartCoroutine(UploadLevelSessionDataAsync(levelName));
    }

    IEnumerator UploadLevelSessionDataAsync(string levelName)
    {
        MonoBehaviorExtensions.Coroutine<string> routine = this.StartCoroutine<string>(DeserializeLevelSessionDataToString(levelName));
        yield return routine.coroutine;

        if (!string.IsNullOrEmpty(routine.Value))
        {
            NetGaePlayerLevelManager.Instance.UploadPlayerLevelSessionData(levelName, routine.Value);
        }
    }
}
