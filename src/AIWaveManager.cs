/*
 * Turns on enemy reinforcement spawners in response to three triggers: AI director threat-level
 * changes, detected objects crossing per-wave body limits, and the count of live guards falling to
 * a threshold read from level data. When the level finishes loading, the spawner sets for the
 * current player count are chosen and the class 5 thresholds are read. Threat levels 2 and 3
 * enable spawners at once. Threat level 4 and the class 5 check instead queue a HUD countdown,
 * sent by RPC to every client and run one at a time from DUOUpdate; when a countdown reaches zero
 * its spawners are enabled and alerts play. Separately, reference counts track objects that AI are
 * about to report, alongside the list of objects already detected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIWaveManager : GenericDeterministicUpdateObject, IThreatLevelListener, ILevelState
{
    /// <summary>
    /// Selects which spawner array SetReinforcementsEnabled works on; the value crosses the network
    /// as an int in RPC_CreateHUDTimerEvent, so sender and receiver must agree on this order.
    /// </summary>
    public enum ActivateEnemySpawners
    {
        Class2EnemySpawners,
        Class3EnemySpawners,
        Class4EnemySpawners,
        Class5EnemySpawners,
        BodyCountSpawners
    };

    /// <summary>
    /// Counts how many reports of one object are in progress at once; the count starts at 1 because
    /// an instance is only created by the first AboutToReportObject call for that object.
    /// </summary>
    private class InProgressObjectReport
    {
        public GameObject m_gameObject;
        public int m_inProgressCount;

        public InProgressObjectReport(GameObject gameObject)
        {
            m_gameObject = gameObject;
            m_inProgressCount = 1;
        }
    }

    /// <summary>
    /// One queued countdown; m_countdownAudioClip is the sound instance whose Valid state is
    /// checked during the last seconds and which is stopped when the event completes.
    /// </summary>
    private class HudTimerEventData
    {
        public const float m_countdownAudioDuration = 10.0f;

        public float TimerTotalTime;
        public ActivateEnemySpawners SpawnersToActivate;
        public bool displayEscapeHUD;
        public AudioClipInstance m_countdownAudioClip = new AudioClipInstance();
    }

    /// <summary>
    /// UpdateCurrentWave compares m_bodyLimit with the detected count plus m_bodyCountModifier, and
    /// subtracts each fired limit from the modifier. With limits 2 then 3, wave 0 fires at 2
    /// detections and wave 1 at 5.
    /// </summary>
    [Serializable]
    public struct EnemyWave
    {
        [Tooltip("Number of bodies seen to trigger this wave. Not cumulative.")]
        public int m_bodyLimit;
        public EnemySpawn[] m_type4EnemySpawners;
    }

    /// <summary>
    /// One wave list per player count; LevelLoadStateChanged copies the matching one into
    /// m_chosenEnemyWaves.
    /// </summary>
    [Serializable]
    public struct EnemyWavePlayers
    {
        public EnemyWave[] m_1Player;
        public EnemyWave[] m_2Players;
        public EnemyWave[] m_3Players;
        public EnemyWave[] m_4Players;
    }

    /// <summary>
    /// Spawners for threat levels 2, 3 and 4; missing level 2 or 3 spawners are logged as errors on
    /// load, while an empty level 4 array is only logged as information.
    /// </summary>
    [Serializable]
    public struct ThreatLevelEnemies
    {
        public EnemySpawn[] m_threatLevel2EnemySpawners;
        public EnemySpawn[] m_threatLevel3EnemySpawners;
        public EnemySpawn[] m_threatLevel4EnemySpawners;
    }

    [Serializable]
    public struct ThreatLevelEnemiesPlayers
    {
        public ThreatLevelEnemies m_1Player;
        public ThreatLevelEnemies m_2Players;
        public ThreatLevelEnemies m_3Players;
        public ThreatLevelEnemies m_4Players;
    }

    public EnemyWavePlayers m_enemyWaves;
    public ThreatLevelEnemiesPlayers m_threatLevelEnemiesPlayers = new ThreatLevelEnemiesPlayers();

    /// <summary>
    /// Assigned only when the level loads with 1 to 4 players; UpdateCurrentWave and TriggerEnemies
    /// check for null before using it.
    /// </summary>
    private EnemyWave[] m_chosenEnemyWaves;
    private ThreatLevelEnemies m_chosenThreatLevelEnemies;
    /// <summary>
    /// Objects counted toward wave body limits. AddDetectedObject does not check for duplicates, so
    /// an object added twice counts twice.
    /// </summary>
    private List<GameObject> m_detectedObjects = new List<GameObject>();
    /// <summary>
    /// Index of the next wave to fire; it equals the array length once every wave has fired.
    /// </summary>
    private int m_currentEnemyWave = 0;
    /// <summary>
    /// Added to the detected count before it is compared with a wave limit; TriggerEnemies sets it
    /// and UpdateCurrentWave lowers it by each fired limit.
    /// </summary>
    private int m_bodyCountModifier = 0;

    /// <summary>
    /// Maps a threat level to a live guard count at or below which a class 5 countdown is queued;
    /// filled from the "AINumbersForClass5" level data entry.
    /// </summary>
    private Dictionary<AIDirector.ThreatLevel, int> m_class5Thresholds = new Dictionary<AIDirector.ThreatLevel, int>(AIDirector.ThreatLevelEqualityComparer.Default);

    public bool m_spawnReinforcementsOnBodiesFound = false;
    public bool m_spawnReinforcementsOnThreatLevels = true;

    public EnemySpawn[] m_class5Spawners;

    LevelData m_LevelData;

    AIDirector m_aiDirector;
    Bootstrap m_bootstrap;
    AudioManager m_audioManager;

    List<InProgressObjectReport> m_objectsBeingReported = new List<InProgressObjectReport>();

    NetView m_Netview;

    #region ILevelState implementation

    /// <summary>
    /// Acts only on the Loaded state. Each entry in the class 5 list is a dictionary with a
    /// "ThreatLevel" name and an "AINumberForClass5" count; entries lacking either key are skipped.
    /// </summary>
    void ILevelState.LevelLoadStateChanged (LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Loaded)
        {
            UserManager userManager = UserManager.Instance;

            if (userManager != null)
            {
                int numberOfPlayers = userManager.GetNumPlayers(UserManager.PlayerKind.Any);
                switch (numberOfPlayers)
                {
                    case 1:
                        m_chosenEnemyWaves = m_enemyWaves.m_1Player;
                        m_chosenThreatLevelEnemies = m_threatLevelEnemiesPlayers.m_1Player;
                        break;
                    case 2:
                        m_chosenEnemyWaves = m_enemyWaves.m_2Players;
                        m_chosenThreatLevelEnemies = m_threatLevelEnemiesPlayers.m_2Players;
                        break;
                    case 3:
                        m_chosenEnemyWaves = m_enemyWaves.m_3Players;
                        m_chosenThreatLevelEnemies = m_threatLevelEnemiesPlayers.m_3Players;
                        break;
                    case 4:
                        m_chosenEnemyWaves = m_enemyWaves.m_4Players;
                        m_chosenThreatLevelEnemies = m_threatLevelEnemiesPlayers.m_4Players;
                        break;
                    // With any other player count the chosen arrays keep their previous values,
                    // which on a first load are a null wave array and a ThreatLevelEnemies whose
                    // arrays are null.
                    default:
                        Debug.LogError("Unsupported number of players: " + numberOfPlayers, this);
                        break;
                }

                if (Helpers.IsInGameplayScene())
                {
                    if (m_chosenThreatLevelEnemies.m_threatLevel2EnemySpawners == null ||
                        m_chosenThreatLevelEnemies.m_threatLevel2EnemySpawners.Length == 0)
                    {
                        Debug.LogError("We have no enemies to spawn for threat level 2. Please add them to the AIWaveManager", this);
                    }
                    if (m_chosenThreatLevelEnemies.m_threatLevel3EnemySpawners == null ||
                        m_chosenThreatLevelEnemies.m_threatLevel3EnemySpawners.Length == 0)
                    {
                        Debug.LogError("We have no enemies to spawn for threat level 3. Please add them to the AIWaveManager", this);
                    }
                    if (m_chosenThreatLevelEnemies.m_threatLevel4EnemySpawners == null ||
                        m_chosenThreatLevelEnemies.m_threatLevel4EnemySpawners.Length == 0)
                    {
                        Debug.Log("We have no enemies to spawn for threat level 4 so no extra AI will be spawned at that threat level", this);
                    }
                }

                List<object> threatLevelClass5Configs;
                if (m_LevelData.TryGetValue("AINumbersForClass5", out threatLevelClass5Configs))
                {
                    // Cleared only when the key exists, so a level without class 5 data keeps any
                    // thresholds already held.
                    m_class5Thresholds.Clear();
                    foreach (object threatLevelClass5Config in threatLevelClass5Configs)
                    {
                        Dictionary<string, object> threatLevelClass5ConfigData = threatLevelClass5Config as Dictionary<string, object>;

                        object threatLevelConfigData;
                        if (threatLevelClass5ConfigData.TryGetValue("ThreatLevel", out threatLevelConfigData))
                        {
                            // Parsed by enum name with case ignored, so "threat3" gives
                            // ThreatLevel.Threat3.
                            AIDirector.ThreatLevel threatLevel = (AIDirector.ThreatLevel)Enum.Parse(typeof(AIDirector.ThreatLevel), threatLevelConfigData.ToString(), true); 

                            if (threatLevelClass5ConfigData.TryGetValue("AINumberForClass5", out threatLevelConfigData))
                            {
                                int numberOfAI = Convert.ToInt32(threatLevelConfigData);
                                m_class5Thresholds.Add(threatLevel, numberOfAI);
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("No user manager, can't continue", this);
            }
        }
    }

    #endregion

    #region IThreatLevelListener implementation

    /// <summary>
    /// Acts only when both arguments are equal. Threat levels 2 and 3 enable their spawners at once
    /// with doPIP set, threat level 4 queues a countdown for class 4 without the escape HUD, and
    /// any other level is ignored. Each matching call repeats its action, so a second Threat4 call
    /// queues a second countdown.
    /// </summary>
    void IThreatLevelListener.AIThreatLevelChanged (AIDirector.ThreatLevel newThreatLevel, AIDirector.ThreatLevel targetThreatLevel)
    {
        if (m_spawnReinforcementsOnThreatLevels && newThreatLevel == targetThreatLevel)
        {
            switch (newThreatLevel)
            {
                case AIDirector.ThreatLevel.Threat2:
                    SetReinforcementsEnabled(ActivateEnemySpawners.Class2EnemySpawners, true);
                    break;
                case AIDirector.ThreatLevel.Threat3:
                    SetReinforcementsEnabled(ActivateEnemySpawners.Class3EnemySpawners, true);
                    break;
                case AIDirector.ThreatLevel.Threat4:
                    // setup timer values based on level data configuration settings
                    float threatClass5Timer = 15f;
                    m_LevelData.TryGetValue("RenforcementHUDTimers/Class4Time", out threatClass5Timer);
                    CreateHUDTimerEvent(threatClass5Timer, ActivateEnemySpawners.Class4EnemySpawners, false);
                    break;
                default:
                    break;
            }
        }
    }

    #endregion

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
    /// Caches the director, audio manager and level data, registers as a threat listener and
    /// replays the current level. It then turns off the spawners for every player-count
    /// configuration, not just the chosen one, rewrites their dispositions where needed, and turns
    /// them back on, so no spawner is enabled while its disposition is being changed.
    /// </summary>
    protected override void Start ()
    {
        base.Start ();

        m_aiDirector = (AIDirector)GameLogic.AIDirector;
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
        m_LevelData = (LevelData)PersistentScripts.LevelData;

        m_Netview = GetComponent<NetView>();
        
        if (m_aiDirector != null)
        {
            m_aiDirector.AddThreatLevelListener (this);

            // tell new listeners of current threat level
            ((IThreatLevelListener)this).AIThreatLevelChanged (m_aiDirector.CurrentThreatLevel, m_aiDirector.CurrentThreatLevel);
        }
        else
        {
            Debug.LogError ("AIWaveManager couldn't find AIDirector.", this);
        }

        m_bootstrap = Bootstrap.Instance;
        if (m_bootstrap == null)
        {
            Debug.LogError ("AIWaveManager couldn't find bootstrap", this);
        }

        // Resets the detection list and wave index; m_bodyCountModifier is left as it is here.
        m_detectedObjects.Clear ();

        m_currentEnemyWave = 0;

        SetSpawnersEnabled (m_enemyWaves.m_1Player, false);
        SetSpawnersEnabled (m_enemyWaves.m_2Players, false);
        SetSpawnersEnabled (m_enemyWaves.m_3Players, false);
        SetSpawnersEnabled (m_enemyWaves.m_4Players, false);

        SetSpawnersEnabled (m_threatLevelEnemiesPlayers.m_1Player, false);
        SetSpawnersEnabled (m_threatLevelEnemiesPlayers.m_2Players, false);
        SetSpawnersEnabled (m_threatLevelEnemiesPlayers.m_3Players, false);
        SetSpawnersEnabled (m_threatLevelEnemiesPlayers.m_4Players, false);

        // Wave and threat-level spawners fall back to SearchMapSummonBackup, while class 5
        // spawners below fall back to SearchAndDestroy.
        ForceSpawnersToAppropriateDisposition(m_enemyWaves.m_1Player, DispositionOptions.Disposition.SearchMapSummonBackup);
        ForceSpawnersToAppropriateDisposition(m_enemyWaves.m_3Players, DispositionOptions.Disposition.SearchMapSummonBackup);
        ForceSpawnersToAppropriateDisposition(m_enemyWaves.m_4Players, DispositionOptions.Disposition.SearchMapSummonBackup);
        ForceSpawnersToAppropriateDisposition(m_enemyWaves.m_2Players, DispositionOptions.Disposition.SearchMapSummonBackup);

        ForceSpawnersToAppropriateDisposition(m_threatLevelEnemiesPlayers.m_1Player, DispositionOptions.Disposition.SearchMapSummonBackup);
        ForceSpawnersToAppropriateDisposition(m_threatLevelEnemiesPlayers.m_2Players, DispositionOptions.Disposition.SearchMapSummonBackup);
        ForceSpawnersToAppropriateDisposition(m_threatLevelEnemiesPlayers.m_3Players, DispositionOptions.Disposition.SearchMapSummonBackup);
        ForceSpawnersToAppropriateDisposition(m_threatLevelEnemiesPlayers.m_4Players, DispositionOptions.Disposition.SearchMapSummonBackup);

        ForceSpawnersToAppropriateDisposition(m_class5Spawners, DispositionOptions.Disposition.SearchAndDestroy);

        SetSpawnersEnabled (m_enemyWaves.m_1Player, true);
        SetSpawnersEnabled (m_enemyWaves.m_2Players, true);
        SetSpawnersEnabled (m_enemyWaves.m_3Players, true);
        SetSpawnersEnabled (m_enemyWaves.m_4Players, true);

        SetSpawnersEnabled (m_threatLevelEnemiesPlayers.m_1Player, true);
        SetSpawnersEnabled (m_threatLevelEnemiesPlayers.m_2Players, true);
        SetSpawnersEnabled (m_threatLevelEnemiesPlayers.m_3Players, true);
        SetSpawnersEnabled (m_threatLevelEnemiesPlayers.m_4Players, true);

        SetSpawnersEnabled (m_class5Spawners, true);

        // Hide the hit squad icon
        if (UserManager.Instance.HUDGlobal != null)
        {
            UserManager.Instance.HUDGlobal.m_threatMeter.ShowHitSquadIcon = false;
        }

        // The class 5 live-guard check is not started in the safe house, so no class 5 countdown
        // is queued there by this class.
        if (!Helpers.IsInSafeHouse())
        {
            StartCoroutine(UpdateLiveGuardsCount());
        }

    }

    /// <summary>
    /// Unregisters from the director, then drains the timer queue with shuttingDown set, which
    /// stops countdown audio without enabling any spawners.
    /// </summary>
    protected override void OnDestroy ()
    {
        if (m_aiDirector != null)
        {
            m_aiDirector.RemoveThreatLevelListener (this);
        }

        CleanUpTimerEvents();
        
        base.OnDestroy();
    }

    /// <summary>
    /// Applies the flag to the spawners of every wave in the list.
    /// </summary>
    private void SetSpawnersEnabled (EnemyWave[] waves, bool enabled)
    {
        foreach (EnemyWave wave in waves)
        {
            SetSpawnersEnabled (wave.m_type4EnemySpawners, enabled);
        }
    }

    private void SetSpawnersEnabled (ThreatLevelEnemies threatLevelEnemies, bool enabled)
    {
        SetSpawnersEnabled(threatLevelEnemies.m_threatLevel2EnemySpawners, enabled);
        SetSpawnersEnabled(threatLevelEnemies.m_threatLevel3EnemySpawners, enabled);
        SetSpawnersEnabled(threatLevelEnemies.m_threatLevel4EnemySpawners, enabled);
    }

    /// <summary>
    /// A null entry is logged and skipped, so the remaining spawners still change.
    /// </summary>
    private void SetSpawnersEnabled (EnemySpawn[] spawners, bool enabled)
    {
        for (int j = 0; j < spawners.Length; j++)
        {
            if (spawners[j] != null)
            {
                spawners[j].enabled = enabled;
            }
            else
            {
                Debug.LogError ("Missing Enemy spawner", this);
            }
        }
    }

    /// <summary>
    /// BodyCountSpawners reads the wave at m_currentEnemyWave, so UpdateCurrentWave calls this
    /// before it increments the index. Each entry must be an EnemyReinforcementsSpawn; other types
    /// are logged and skipped. doPIP is passed through as given: threat-level and timer paths pass
    /// true, the body-count path passes false.
    /// </summary>
    private void SetReinforcementsEnabled(ActivateEnemySpawners spawnersType, bool doPIP)
    {
        EnemySpawn[] spawners = null;
        switch(spawnersType)
        {
            case ActivateEnemySpawners.Class2EnemySpawners:
                spawners = m_chosenThreatLevelEnemies.m_threatLevel2EnemySpawners;
                break;
            case ActivateEnemySpawners.Class3EnemySpawners:
                spawners = m_chosenThreatLevelEnemies.m_threatLevel3EnemySpawners;
                break;
            case ActivateEnemySpawners.Class4EnemySpawners:
                spawners = m_chosenThreatLevelEnemies.m_threatLevel4EnemySpawners;
                break;
            case ActivateEnemySpawners.Class5EnemySpawners:
                spawners = m_class5Spawners;
                break;
            case ActivateEnemySpawners.BodyCountSpawners:
                spawners = m_chosenEnemyWaves[m_currentEnemyWave].m_type4EnemySpawners;
                break;
        }

        // Only the master instance can actually spawn AI
        if (PhotonNetwork.isMasterClient)
        {
            for (int j = 0; j < spawners.Length; j++)
            {
                EnemyReinforcementsSpawn spawner = spawners[j] as EnemyReinforcementsSpawn;
                if (spawner != null)
                {
                    spawner.EnableReinforcements(doPIP);
                }
                else
                {
                    Debug.LogError("Expecting an EnemyReinforcementsSpawn");
                }
            }
        }
    }

    private void ForceSpawnersToAppropriateDisposition (EnemyWave[] waves, DispositionOptions.Disposition disposition)
    {
        foreach (EnemyWave wave in waves)
        {
            ForceSpawnersToAppropriateDisposition (wave.m_type4EnemySpawners, disposition);
        }
    }

    private void ForceSpawnersToAppropriateDisposition (ThreatLevelEnemies threatLevelEnemies, DispositionOptions.Disposition disposition)
    {
        ForceSpawnersToAppropriateDisposition(threatLevelEnemies.m_threatLevel2EnemySpawners, disposition);
        ForceSpawnersToAppropriateDisposition(threatLevelEnemies.m_threatLevel3EnemySpawners, disposition);
        ForceSpawnersToAppropriateDisposition(threatLevelEnemies.m_threatLevel4EnemySpawners, disposition);
    }

    /// <summary>
    /// Keeps a disposition that is already one of the four reinforcement ones; for example, a
    /// ReinforcementGuard spawner is left alone, while any other disposition is replaced by the
    /// argument.
    /// </summary>
    private void ForceSpawnersToAppropriateDisposition (EnemySpawn[] spawners, DispositionOptions.Disposition disposition)
    {
        for (int j = 0; j < spawners.Length; j++)
        {
            if (spawners[j] != null && !DispositionIsReinforcementAppropriate (spawners[j].dispositionOptions.m_disposition))
            {
                spawners[j].dispositionOptions.m_disposition = disposition;
            }
        }
    }

    private bool DispositionIsReinforcementAppropriate (DispositionOptions.Disposition disposition)
    {
        return disposition == DispositionOptions.Disposition.SearchMap ||
            disposition == DispositionOptions.Disposition.SearchMapSummonBackup ||
            disposition == DispositionOptions.Disposition.SearchMapThenGuard ||
            disposition == DispositionOptions.Disposition.ReinforcementGuard;
    }

    #region "Timer Methods"

    /// <summary>
    /// Countdown state for the active event; m_CurrentTimerInteger is m_TimeLeft truncated, so 7.6
    /// seconds left gives 7.
    /// </summary>
    public float m_TimeLeft { get; set; }
    public float m_InitialTimerLength { get; set; }
    public int m_LastTimerInteger { get; set; }
    public int m_CurrentTimerInteger { get; set; }

    /// <summary>
    /// FIFO queue of countdowns; only index 0 runs, and it is removed when it completes.
    /// </summary>
    List<HudTimerEventData> TimerEvents = new List<HudTimerEventData>();

    /// <summary>
    /// Only the NetView owner sends the RPC, and it goes to all clients, including the sender, so
    /// every client queues the same countdown. Without a NetView, or on a non-owner, nothing is
    /// queued.
    /// </summary>
    public void CreateHUDTimerEvent (float totalTime, ActivateEnemySpawners spawners, bool displayEscape)
    {
        if (m_Netview != null && m_Netview.isMine)
        {
            m_Netview.RPC("RPC_CreateHUDTimerEvent", NetTargets.All, totalTime, (int)spawners, displayEscape);
        }
    }

    /// <summary>
    /// Runs on each client and only appends; HUDTimerUpdate starts the event once earlier ones have
    /// finished.
    /// </summary>
    [PunRPC]
    public void RPC_CreateHUDTimerEvent(float totalTime, int spawners, bool displayEscape)
    {
        HudTimerEventData timerEntry = new HudTimerEventData();
        timerEntry.TimerTotalTime = totalTime;
        timerEntry.SpawnersToActivate = (ActivateEnemySpawners)spawners;
        timerEntry.displayEscapeHUD = displayEscape;

        TimerEvents.Add(timerEntry);
    }

    /// <summary>
    /// True while TimerEvents[0] is counting down; cleared by TimerEventComplete.
    /// </summary>
    bool m_TimerActive = false;

    /// <summary>
    /// Starts the head event when idle and then counts it down by frame time. After m_TimeLeft is
    /// clamped to zero, the next call takes the else branch and completes it, one frame later. A
    /// total time of zero or less fails the &gt; 0 test on the same call that starts the event, so
    /// it completes in that frame.
    /// </summary>
    void HUDTimerUpdate()
    {
        // Activate the next timer event in the queue
        if (!m_TimerActive && TimerEvents.Count > 0)
        {
            HudTimerEventData timerData = TimerEvents[0];

            m_TimeLeft = m_InitialTimerLength = timerData.TimerTotalTime;
            m_CurrentTimerInteger = (int) m_TimeLeft;
            m_LastTimerInteger = (int) m_TimeLeft;

            // Escape events, queued by the class 5 check, set the HUD exit flags and play the
            // incoming voice line as soon as the countdown begins.
            if (timerData.displayEscapeHUD)
            {
                if (UserManager.Instance.HUDGlobal != null)
                {
                    UserManager.Instance.HUDGlobal.ReinforcementExitCallout = true;
                    UserManager.Instance.HUDGlobal.ExitObjectiveSelected = true;
                    UserManager.Instance.HUDGlobal.DisplayObjectiveDescription = true;
                }
           
                // Play "Enemies Incoming" VO.
                m_audioManager.Play("VO_HitSquadIncoming", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, timerData.m_countdownAudioClip, null, 1.0f, 1.0f, null, 0);
            }

            m_TimerActive = true;
        }

        if (m_TimerActive && m_TimeLeft > 0.0f)
        {
            m_TimeLeft -= Time.deltaTime;
            // The clamp stops m_TimeLeft from going below zero, so the > 0 test ends the countdown
            // and the displayed value stops at 0.
            m_TimeLeft = Mathf.Clamp (m_TimeLeft, 0.0f, float.PositiveInfinity);

            m_CurrentTimerInteger = (int)m_TimeLeft;

            // Checked every frame during the last 10 seconds, so the countdown sound is started
            // again whenever its instance is missing or no longer valid.
            if (m_TimeLeft <= 10.0f)
            {
                HudTimerEventData timerData = TimerEvents[0];

                // If we are close to the timer end and we don't have a countdown sound playing, then start one
                if (timerData.m_countdownAudioClip == null || !timerData.m_countdownAudioClip.Valid)
                {
                    // make sure we have an audio manager
                    if (m_audioManager == null)
                    {
                        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
                    }
                    m_audioManager.Play("UI_ReinforcmentsCountdown", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, timerData.m_countdownAudioClip, null, 1.0f, 1.0f, null, 0);
                }
            }
        }
        else if (m_TimerActive)
        {
            // TIMER EVENT IS COMPLETE!                    
            TimerEventComplete(false);
        }
    }

    /// <summary>
    /// Requires a non-empty queue. Passing TimerEvents[0] to Remove removes that head entry,
    /// because its first match is itself; clearing m_TimerActive lets the next event start on the
    /// following update.
    /// </summary>
    void TimerEventComplete (bool shuttingDown)
    {
        OnTimerComplete(TimerEvents[0], shuttingDown);
        TimerEvents.Remove(TimerEvents[0]);
        
        m_TimerActive = false;
    }

    // Cleans up remaining events without activating associated spawners.
    void CleanUpTimerEvents ()
    {
        // Each pass removes one event, so the loop ends with the queue empty and m_TimerActive
        // cleared.
        while (TimerEvents.Count > 0)
        {
            TimerEventComplete(true);
        }
    }

    /// <summary>
    /// On a normal finish it enables the event's spawners, which happens only on the master client,
    /// and plays the alert. Escape events also show the hit squad icon, report the stat and replay
    /// the voice line. Stopping the countdown sound happens in both cases, so it never outlives its
    /// event.
    /// </summary>
    void OnTimerComplete(HudTimerEventData timerEvent, bool shuttingDown)
    {
        if (!shuttingDown)
        {
            SetReinforcementsEnabled(timerEvent.SpawnersToActivate, true);

            if (timerEvent.displayEscapeHUD)
            {
                if (UserManager.Instance.HUDGlobal != null)
                {
                    UserManager.Instance.HUDGlobal.m_threatMeter.ShowHitSquadIcon = true;
                    StatEventSystem.ReportStat(StatsEvent.HitSquadTriggered, null, null);
                }
            }
        }

        if (timerEvent.m_countdownAudioClip != null && m_audioManager != null)
        {
            m_audioManager.Stop(timerEvent.m_countdownAudioClip, false);
        }

        // Play reinforcements audio
        if (!shuttingDown)
        {
            // make sure we have an audio manager
            if (m_audioManager == null)
            {
                m_audioManager = (AudioManager)PersistentScripts.AudioManager;
            }
            m_audioManager.Play("UI_ReinforcmentsAlert", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1.0f, 1.0f, null, 0);

            if (timerEvent.displayEscapeHUD)  // Play "Enemies Incoming" VO.
            {
                m_audioManager.Play("VO_HitSquadIncoming", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1.0f, 1.0f, null, 0);
            }
        }
    }

    #endregion

    /// <summary>
    /// Fires at most one wave per call, and only when the body-count option is on, waves are chosen
    /// and any remain. Returns true when a wave fired; later waves need further calls.
    /// </summary>
    bool UpdateCurrentWave()
    {
        if (m_spawnReinforcementsOnBodiesFound && m_chosenEnemyWaves != null && m_currentEnemyWave < m_chosenEnemyWaves.Length && (m_detectedObjects.Count + m_bodyCountModifier >= m_chosenEnemyWaves[m_currentEnemyWave].m_bodyLimit))
        {
            SetReinforcementsEnabled(ActivateEnemySpawners.BodyCountSpawners, false);
            // Subtracting the fired limit makes the next limit count only detections after this
            // wave: with limits 2 and 3 and no modifier, the modifier becomes -2, and wave 1 needs
            // 5 detections.
            m_bodyCountModifier -= m_chosenEnemyWaves[m_currentEnemyWave].m_bodyLimit;
            m_currentEnemyWave++;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs every frame, whatever the load state, asking each disabled AI's inventory to do its
    /// deferred item attach.
    /// </summary>
    void DisabledAIInventoryDeferredAttachUpdate ()
    {
        AI[] disabledAIScripts = AIManager.AllDisabledAI;
        for (int i = 0; i < disabledAIScripts.Length; ++i)
        {
            disabledAIScripts[i].Inventory.DoDeferredAttachItemToSpawnLocation();
        }
    }

    public override void DUOUpdate ()
    {
        base.DUOUpdate();

        // Countdowns only advance once the level is loaded; queued events wait until then.
        if (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded)
        {
            HUDTimerUpdate();
        }

        DisabledAIInventoryDeferredAttachUpdate();
    }

    /// <summary>
    /// Counts AINormal entries with a class type that are alive. If the current threat level has a
    /// threshold and the count is at or below it, a class 5 countdown with the escape HUD is
    /// requested and the loop ends, so at most one request is made per run. For example, with
    /// Threat3 mapped to 4, four live guards at Threat3 trigger it. Polling happens every 5 seconds
    /// once the level is loaded and every frame before that; a null class 5 array skips the loop
    /// entirely.
    /// </summary>
    IEnumerator UpdateLiveGuardsCount ()
    {
        // Check this every 5 seconds rather than every frame
        bool hasSpawnedClass5 = false;
        while (!hasSpawnedClass5 && m_class5Spawners != null)
        {
            if (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded)
            {
                int numAliveGuards = 0;
                int numAI = AIManager.all_AI.Length;

                for (int i = 0; i < numAI; i++)
                {
                    if (AIManager.all_AI[i] is AINormal && AIManager.all_AI[i].ClassType != null && AIManager.all_AI[i].GetHealthComponent().Alive())
                    {
                        numAliveGuards++;
                    }
                }

                int numAIForClass5 = 0;

                if (m_class5Thresholds.TryGetValue(m_aiDirector.CurrentThreatLevel, out numAIForClass5) && numAliveGuards <= numAIForClass5)
                {
                    // setup timer values based on level data configuration settings
                    float threatClass5Timer = 15f;
                    m_LevelData.TryGetValue("RenforcementHUDTimers/Class5Time", out threatClass5Timer);

                    CreateHUDTimerEvent(threatClass5Timer, ActivateEnemySpawners.Class5EnemySpawners, true);
                    // Set even on clients that do not own the NetView and so send nothing; they
                    // receive the owner's RPC instead.
                    hasSpawnedClass5 = true;
                }

                yield return new WaitForSeconds(5.0f);
            }
            else
            {
                // Fail-safe : return at every frame until others are loaded
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Returns false for an object already detected; otherwise it adds one to that object's
    /// in-progress count, creating the entry if needed, and returns true. AddDetectedObject does
    /// not touch these entries, so they leave only through CancelAboutToReportObject.
    /// </summary>
    public bool AboutToReportObject (GameObject obj, GameObject reporter)
    {
        if (ObjectSeen(obj))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "Not about to report object {0} as already reported.", obj);
            return false;
        }

        // Check if the object is already being reported
        InProgressObjectReport objectReport = null;
        foreach (InProgressObjectReport report in m_objectsBeingReported)
        {
            if (report.m_gameObject == obj)
            {
                objectReport = report;
                break;
            }
        }

        if (objectReport != null)
        {
            // Increment the count of in progress (possibly by other AI at the same time) reports for the object
            objectReport.m_inProgressCount++;
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "About to report object: {0} which was already about to be reported.", obj);
        }
        else
        {
            // First time that the object has started being reported
            m_objectsBeingReported.Add(new InProgressObjectReport(obj));
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "About to report object: {0}.", obj);
        }
        
        // Object now marked as being reported
        return true;
    }

    /// <summary>
    /// An object with no entry is ignored. Each call removes one count, and the entry is dropped
    /// and logged only when the count reaches zero.
    /// </summary>
    public void CancelAboutToReportObject (GameObject obj, GameObject reporter)
    {
        // Find the object report
        InProgressObjectReport objectReport = null;
        foreach (InProgressObjectReport report in m_objectsBeingReported)
        {
            if (report.m_gameObject == obj)
            {
                objectReport = report;
                break;
            }
        }

        if (objectReport != null)
        {
            // Decrement the count of in progress reports and clear it if it has gone to 0.
            if (--objectReport.m_inProgressCount == 0)
            {
                m_objectsBeingReported.Remove(objectReport);
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "Cancelling about to report object: {0}.", obj);
            }
        }
    }

    /// <summary>
    /// Linear search of the detected list, so cost grows with the number of detections.
    /// </summary>
    public bool ObjectSeen (GameObject obj)
    {
        return m_detectedObjects.Contains (obj);
    }

    /// <summary>
    /// Returns true only if this detection fired a wave.
    /// </summary>
    public bool AddDetectedObject (GameObject obj)
    {
        m_detectedObjects.Add (obj);

        return UpdateCurrentWave();
    }

    /// <summary>
    /// The count test is a second guard; entries are removed as soon as their count reaches zero.
    /// </summary>
    public bool ObjectBeingReported (GameObject obj)
    {
        foreach (InProgressObjectReport objectReport in m_objectsBeingReported)
        {
            if (objectReport.m_gameObject == obj && objectReport.m_inProgressCount > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Before wave 0 has fired, sets the modifier so that detections plus modifier equal wave 0's
    /// limit, which lets UpdateCurrentWave fire wave 0 at once if body-count spawning is on. With a
    /// limit of 3 and 1 detection, the modifier becomes 2 and wave 0 fires. The modifier then
    /// becomes -1, so a next limit of 2 fires at 3 detections, two more bodies. After wave 0 the
    /// call only tries to advance.
    /// </summary>
    public bool TriggerEnemies ()
    {
        if (m_chosenEnemyWaves != null)
        {
            if (m_currentEnemyWave == 0 && m_chosenEnemyWaves.Length > 0)
            {
                m_bodyCountModifier = m_chosenEnemyWaves[m_currentEnemyWave].m_bodyLimit - m_detectedObjects.Count;
            }
        }
        else
        {
            Debug.LogWarning("Not triggering enemy wave as we have not chosen the waves to use", this);
        }

        return UpdateCurrentWave();
    }
}
