/*
 * Drives the in-game HUD: the objective bar with a selectable current objective, a
 * completed-objective banner, the threat meter, the round timer, the bleedout indicator with its
 * heartbeat audio, a picture-in-picture panel and a restart countdown. Init caches the managers
 * when the component is enabled or a level finishes loading, and ConfigureLayout picks the
 * single-player or split-screen widgets. DUOUpdate then runs a fixed sequence of per-frame
 * updates. The owning peer, or an instance with no NetView, reads threat from the AI director and
 * writes it into NetworkData, which Photon serializes. Other peers animate the meter from that
 * data, and objective selection changes reach them by RPC.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Awake gives the required NetView a reserved ID, so every peer's HUD maps to the same network
/// view.
/// </summary>
[RequireComponent(typeof(NetView))]
public class HUDGlobal : GenericDeterministicUpdateObject, IPunObservable, IThreatEventListener, ILevelState
{
    /// <summary>
    /// Stays false until the first full DUOUpdate has run, and is exposed through the initialised
    /// property.
    /// </summary>
    private bool m_initialised = false;
    /// <summary>
    /// On Loaded, Init runs again with its silent-fail flag left false. On Unloading, the cached
    /// manager references are dropped; the audio manager and UserManager are fetched again lazily
    /// where they are used.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Loaded)
        {
            Init();
        }
        else if (state == LevelData.LevelLoadState.Unloading)
        {
            m_gameLogic = null;
            m_userManager = null;
            m_audioManager = null;
            m_playerScoreTracking = null;
        }
    }
#region Objective Bar

    /// <summary>
    /// Seconds the current objective description stays up. DisplayObjectiveDescription compares
    /// m_missionDisplayedTime against this value.
    /// </summary>
    private const float m_timeToDisplayMissionFor = 5.0f;

    /// <summary>
    /// Single-player and split-screen variants of the two bars. ConfigureLayout activates one pair
    /// and Init feeds score tracking into all four.
    /// </summary>
    public HUDObjectiveBar m_currentObjectiveBarSP = null;
    public HUDObjectiveBar m_completedObjectiveBarSP = null;

    public HUDObjectiveBar m_currentObjectiveBarMP = null;
    public HUDObjectiveBar m_completedObjectiveBarMP = null;

    /// <summary>
    /// The active pair, assigned only by ConfigureLayout. The per-frame updates dereference them,
    /// so ConfigureLayout must run before the first DUOUpdate.
    /// </summary>
    private HUDObjectiveBar m_currentObjectiveBar;
    private HUDObjectiveBar m_completedObjectiveBar;

    /// <summary>
    /// Feeds UpdateCompletedObjectiveDisplay. Init re-initialises it with the score tracker unless
    /// the pause flag is set.
    /// </summary>
    private HUDCompletedAndProgressedObjectivesQueue m_completedAndProgressedObjectivesQueue = new HUDCompletedAndProgressedObjectivesQueue();

    public GameObject m_splitScreenBar = null;

    /// <summary>
    /// Seconds since the description was last shown. The DisplayObjectiveDescription setter resets
    /// it to 0 or pushes it past the limit.
    /// </summary>
    private float m_missionDisplayedTime = 0.0f;

    /// <summary>
    /// The previous value is the last offset broadcast; UpdateNetworkSyncedObjectiveSelection
    /// compares against it each frame to detect a change.
    /// </summary>
    private int m_previousSelectedObjectiveOffset = 0;
    /// <summary>
    /// Index into the combined list of eligible objectives built by FindObjectiveAtSelectedOffset:
    /// never-completed ones first, then previously completed ones. A value of -1 means the exit is
    /// selected or nothing is selected.
    /// </summary>
    private int m_selectedObjectiveOffset = 0;

    /// <summary>
    /// The other peer's selection from RPC_RemotePlayerSelectedObjectiveChanged, with -1 meaning
    /// they have the exit selected.
    /// </summary>
    private int m_remotePlayerSelectedObjectiveOffset = 0;

    private bool m_exitObjectiveSelected = false;

    /// <summary>
    /// What the bar last showed, with NumObjectiveTypes and -1 as the "nothing" pair. When it
    /// changes, the description is re-shown for its full time.
    /// </summary>
    private PlayerScoreTracking.ObjectiveType m_currentlyDisplayedObjectiveType = PlayerScoreTracking.ObjectiveType.NumObjectiveTypes;
    private int m_currentlyDisplayedObjectiveID = -1;

    /// <summary>
    /// More than one local player means split-screen. Each branch sets the full state of both
    /// variants, so calling it again switches cleanly. SetParent with worldPositionStays false
    /// keeps each widget's local layout relative to its new anchor. The bleedout indicator shares
    /// the downed-timer anchor.
    /// </summary>
    public void ConfigureLayout(int totalLocalPlayers)
    {
        if (totalLocalPlayers > 1)
        {
            m_currentObjectiveBarSP.gameObject.SetActive(false);
            m_completedObjectiveBarSP.gameObject.SetActive(false);

            m_currentObjectiveBarMP.gameObject.SetActive(true);
            m_completedObjectiveBarMP.gameObject.SetActive(true);

            m_currentObjectiveBar = m_currentObjectiveBarMP;
            m_completedObjectiveBar = m_completedObjectiveBarMP;

            m_timer.transform.SetParent(m_timerParentMP.transform, false);
            m_downedTimer.transform.SetParent(m_downedtimerParentMP.transform, false);
            m_bleedoutIndicator.transform.SetParent(m_downedtimerParentMP.transform, false);

            m_threatMeter.transform.SetParent(m_threatMeterParentMP.transform, false);

            m_noiseMeter.Init(false);

            m_splitScreenBar.SetActive(true);
        }
        else
        {
            m_currentObjectiveBarSP.gameObject.SetActive(true);
            m_completedObjectiveBarSP.gameObject.SetActive(true);

            m_currentObjectiveBarMP.gameObject.SetActive(false);
            m_completedObjectiveBarMP.gameObject.SetActive(false);

            m_currentObjectiveBar = m_currentObjectiveBarSP;
            m_completedObjectiveBar = m_completedObjectiveBarSP;

            m_timer.transform.SetParent(m_timerParentSP.transform, false);
            m_downedTimer.transform.SetParent(m_downedTimerParentSP.transform, false);
            m_bleedoutIndicator.transform.SetParent(m_downedTimerParentSP.transform, false);

            m_threatMeter.transform.SetParent(m_threatMeterParentSP.transform, false);

            m_noiseMeter.Init(true);

            m_splitScreenBar.SetActive(false);
        }
        
    }

    public bool ReinforcementExitCallout { get; set; }
    /// <summary>
    /// Setting true forces the offset to -1, which the next sync broadcasts. Setting false leaves
    /// the offset untouched; SelectNextObjectiveForDisplay clears the flag itself before stepping.
    /// </summary>
    public bool ExitObjectiveSelected
    {
        get { return m_exitObjectiveSelected; }
        set
        {
            m_exitObjectiveSelected = value;
            if (value)
            {
                m_selectedObjectiveOffset = -1;
            }
        }
    }

    /// <summary>
    /// Only the per-frame Update path is used, and it reaches DUOUpdate.
    /// </summary>
    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }
    public override bool DoUpdate { get { return true; } }
    public bool initialised { get { return m_initialised; } }

    public HUDPromptDetails HUDPromptDetails { get { return m_hudPromptDetails; } }
    /// <summary>
    /// True while either the current bar or the completed bar reports it is showing.
    /// </summary>
    public bool ShowingObjective { get { return m_currentObjectiveBar.Showing || m_completedObjectiveBar.Showing; } }

    /// <summary>
    /// The getter is true for the first 5 seconds. Setting false stores 6 seconds, so the getter
    /// turns false at once and no timer tick is needed.
    /// </summary>
    public bool DisplayObjectiveDescription
    {
        get { return m_missionDisplayedTime <= m_timeToDisplayMissionFor; }
        set
        {
            if (value)
            {
                m_missionDisplayedTime = 0.0f;
                m_currentObjectiveBar.Show();
            }
            else
            {
                m_missionDisplayedTime = m_timeToDisplayMissionFor + 1.0f;
                m_currentObjectiveBar.Hide();
            }
        }
    }

    /// <summary>
    /// A value from 0 to 1 advanced by UpdatePIPBlend.
    /// </summary>
    public float PipBlendValue { get { return m_pipBlendValue; } }

    #endregion

    #region Timer

    /// <summary>
    /// ConfigureLayout reparents m_timer under one of these anchors, and UpdateTimer toggles the
    /// anchor along with the timer.
    /// </summary>
    public GameObject m_timerParentSP;
    public GameObject m_timerParentMP;
    public GameObject m_timer;
    public Text m_timerText;

    public GameObject m_downedTimerParentSP;
    public GameObject m_downedtimerParentMP;
    public GameObject m_downedTimer;
    public Text m_downedTimerText;
    /// <summary>
    /// Moved under the downed-timer anchor by ConfigureLayout. UpdateDownedTimer shows or hides it
    /// together with that parent.
    /// </summary>
    public GameObject m_bleedoutIndicator;
    public Image m_bleedoutIndicatorImage;
    public Image m_bleedoutIndicatorFlash;

    /// <summary>
    /// Ping-pong state for the interrogation flash: false fades and true glows. Alpha moves by 1
    /// per second. Init copies the colour from the flash image so that only alpha changes.
    /// </summary>
    private bool m_pulseDirection = false;
    private float m_pulseAlpha = 0;
    private Color m_pulseColor;

    #endregion
    #region ThreatMeter

    public GameObject m_threatMeterParentSP;
    public GameObject m_threatMeterParentMP;

    public UI_ThreatMeter m_threatMeter;

    public UI_NoiseMeter m_noiseMeter;

    /// <summary>
    /// Blend units per second, so a full 0→1 blend takes 2 seconds.
    /// </summary>
    private const float m_pipBlendRate = 0.5f;

    #endregion
    
    #region Misc

    /// <summary>
    /// Steps forward and probes the new offset without wrap-around. Past the last objective it
    /// switches to the exit, with offset -1. The next call clears the exit and brings -1 to 0, so
    /// with three objectives the selection cycles 0, 1, 2, exit, 0.
    /// </summary>
    public void SelectNextObjectiveForDisplay()
    {
        m_exitObjectiveSelected = false;
        m_selectedObjectiveOffset += 1;

        PlayerScoreTracking.ObjectiveType type;
        int missionId;
        Objective objective;
        GetCurrentObjective(out type, out missionId, out objective, false);
        if (objective == null)
        {
            m_exitObjectiveSelected = true;
            m_selectedObjectiveOffset = -1;
        }
    }

    /// <summary>
    /// The first pass matches never-completed objectives. The second pass continues the same
    /// numSkipped count into previously completed ones, so one offset spans both lists. If nothing
    /// matches, the offset is past the end (0 &lt; numSkipped ≤ offset) and wrap is allowed, the
    /// offset resets to 0 and the search retries. Example: with 3 eligible objectives and offset 5,
    /// numSkipped is 3 and 3 ≤ 5, so the retry returns the first. Otherwise the outputs are the
    /// "none" sentinels and the offset becomes -1.
    /// </summary>
    public void GetCurrentObjective(out PlayerScoreTracking.ObjectiveType type, out int missionId, out Objective objective, bool allowLoopOnInvalidOffset = true)
    {
        if (m_exitObjectiveSelected == false)
        {
            int numSkipped = 0;
            FindObjectiveAtSelectedOffset(out type, out missionId, out objective, ref numSkipped, true);

            if (objective == null)
            {
                FindObjectiveAtSelectedOffset(out type, out missionId, out objective, ref numSkipped, false);
            }

            if (objective != null)
            {
                return;
            }
            else if (allowLoopOnInvalidOffset)
            {
                // numSkipped > 0 guarantees an objective exists at offset 0, so the retry finds
                // one and recurses only once.
                if (numSkipped > 0 && numSkipped <= m_selectedObjectiveOffset)
                {
                    m_selectedObjectiveOffset = 0;
                    GetCurrentObjective(out type, out missionId, out objective);
                    return;
                }
            }
        }

        type = PlayerScoreTracking.ObjectiveType.NumObjectiveTypes;
        missionId = -1;
        objective = null;
        m_selectedObjectiveOffset = -1;
    }

    /// <summary>
    /// Reuses the local search by swapping in the remote offset and restoring the local state
    /// afterward. A wrap-around reset during the search therefore cannot alter the local selection,
    /// and the stored remote offset is left as it was.
    /// </summary>
    public void GetRemotePlayerCurrentObjective(out PlayerScoreTracking.ObjectiveType type, out int missionId, out Objective objective)
    {
        int offsetBackup = m_selectedObjectiveOffset;
        bool exitSelectedBackup = m_exitObjectiveSelected;

        m_selectedObjectiveOffset = m_remotePlayerSelectedObjectiveOffset;
        m_exitObjectiveSelected = (m_remotePlayerSelectedObjectiveOffset == -1);

        GetCurrentObjective(out type, out missionId, out objective);

        m_selectedObjectiveOffset = offsetBackup;
        m_exitObjectiveSelected = exitSelectedBackup;
    }

    /// <summary>
    /// Walks types in enum order, then IDs, skipping completed objectives and filtering by the lead
    /// player's history for this pass. numSkipped counts eligible entries. On a match, the offset
    /// is overwritten with that count, which turns a -1 offset into the index of the first eligible
    /// objective.
    /// </summary>
    private void FindObjectiveAtSelectedOffset(out PlayerScoreTracking.ObjectiveType type, out int missionId, out Objective objective, ref int numSkipped, bool neverCompleted)
    {
        for (int i = 0; i < (int)PlayerScoreTracking.ObjectiveType.NumObjectiveTypes; ++i)
        {
            int objectiveCount = m_playerScoreTracking.GetNumberOfObjectives((PlayerScoreTracking.ObjectiveType)i);
            for (int j = 0; j < objectiveCount; ++j)
            {
                if (m_playerScoreTracking.GetObjectiveComplete((PlayerScoreTracking.ObjectiveType)i, j, true, true))
                {
                    continue;
                }

                // With no local lead player, every entry is skipped, so numSkipped stays 0 and
                // GetCurrentObjective does not wrap.
                if (m_userManager.GetLocalLeadPlayer(true) == null)
                {
                    continue;
                }

                // The two flags are complements; which one is tested depends on the pass.
                var hasNeverCompletedObjective = !m_userManager.GetLocalLeadPlayer(false).PlayerStats.HasCompletedObjective((PlayerScoreTracking.ObjectiveType)i, j);
                var hasPreviouslyCompletedObjective = m_userManager.GetLocalLeadPlayer(false).PlayerStats.HasCompletedObjective((PlayerScoreTracking.ObjectiveType)i, j);
                if ((neverCompleted == true && hasNeverCompletedObjective == false) ||
                    (neverCompleted == false && hasPreviouslyCompletedObjective == false))
                {
                    continue;
                }

                // An offset of -1 matches the first eligible objective of the pass.
                if (numSkipped == m_selectedObjectiveOffset || m_selectedObjectiveOffset == -1)
                {
                    type = (PlayerScoreTracking.ObjectiveType)i;
                    missionId = j;
                    objective = m_playerScoreTracking.GetObjective(type, missionId);

                    m_selectedObjectiveOffset = numSkipped;
                    return;
                }

                ++numSkipped;
            }
        }

        type = PlayerScoreTracking.ObjectiveType.NumObjectiveTypes;
        missionId = -1;
        objective = null;
    }
    
    /// <summary>
    /// Resolves the selection each frame, which may wrap the offset. Any change, including a change
    /// to the "none" sentinel, restarts the description timer. Returns false when there is no
    /// objective, so the caller shows the escape instead.
    /// </summary>
    private bool TryDisplayIncompleteObjective()
    {
        PlayerScoreTracking.ObjectiveType objectiveType;
        int objectiveID;
        Objective objective;
        
        GetCurrentObjective(out objectiveType, out objectiveID, out objective);
        if (m_currentlyDisplayedObjectiveType != objectiveType || objectiveID != m_currentlyDisplayedObjectiveID)
        {
            m_currentlyDisplayedObjectiveType = objectiveType;
            m_currentlyDisplayedObjectiveID = objectiveID;

            DisplayObjectiveDescription = true;
        }

        if (objectiveType != PlayerScoreTracking.ObjectiveType.NumObjectiveTypes)
        {
            m_currentObjectiveBar.ShowObjective(objectiveType, objectiveID, false, null, false);
            return true;
        }

        return false;
    }
    #endregion

    #region Unity

    /// <summary>
    /// Assigning the reserved ID here, before network use, lets peers agree on the view. Without a
    /// NetView, DUOUpdate acts as owner and no RPC is sent.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_netView = gameObject.GetComponent<NetView>();
        if (m_netView != null)
        {
            m_netView.netViewID = NetConfig.GetReservedNetID(NetConfig.ReservedNetID.HudGlobal);
        }
        else
        {
            Debug.LogErrorFormat(this, "HUDGlobal.Awake - missing NetView component on {0}.", gameObject.name);
        }
    }

    /// <summary>
    /// Passes true for silentFailFindPersistentComponents, which is forwarded to each .value(...)
    /// lookup in Init.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        Init(true);
    }

    /// <summary>
    /// Unregisters so the director stops queuing events into a disabled HUD, and stops any bleedout
    /// loop started by StartHeartBeatAudio.
    /// </summary>
    protected override void OnDisable()
    {
        if (m_aiDirector)
        {
            m_aiDirector.RemoveThreatEventListener(this);
        }
        StopHeartBeatAudio();
        base.OnDisable();
    }

    /// <summary>
    /// Order matters here. The objective display may reset the description timer before this
    /// frame's tick adds deltaTime. The completed banner runs after the tick, so it can force the
    /// description off. The selection sync comes after both, so a wrap-around reset made this frame
    /// is broadcast in the same frame.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        UpdateObjectiveDisplay();
        if (m_netView == null || m_netView.isMine)
        {
            UpdateThreatDisplay();
        }
        else
        {
            UpdateNetworkThreatDisplay();
        }
        UpdateObjectiveDisplayTimer();
        UpdateCompletedObjectiveDisplay();
        UpdateNetworkSyncedObjectiveSelection();
        UpdatePIPBlend();
        UpdateTimer();
        UpdateDownedTimer();
        UpdateRestartTime();

        m_initialised = true;
    }

    /// <summary>
    /// The remote-peer mirror of UpdateThreatDisplay. Threat points and the event come from
    /// NetworkData. A new event is detected when the serialized pending counter differs from the
    /// locally kept last value, and it is then held for 2 seconds. The local queue is still pruned
    /// of events older than 5 seconds, and the combat flash uses the local AI director.
    /// </summary>
    private void UpdateNetworkThreatDisplay()
    {
        if (m_aiDirector != null)
        {
            int newPoints = m_networkData.currentThreatPoints;
            if (newPoints != m_lastFrameThreatPoints)
            {
                m_threatMeter.StartMeterAnimation(m_threatPointsLerpRate, m_currentThreatPoints, newPoints);
                m_lastFrameThreatPoints = newPoints;
            }
            m_currentThreatPoints = newPoints;

            m_remainingThreatDisplayTime -= Time.deltaTime;
            if (m_remainingThreatDisplayTime <= 0)
            {
                // The index advances only when nothing was removed, because removal shifts later
                // entries down. Example: at time 10 with events reported at 1, 2 and 9, the cutoff
                // is 5, so the first two are removed at index 0 and the one at 9 is kept.
                for (int i = 0; i < m_eventsQueuedForDisplay.Length;)
                {
                    if (m_eventsQueuedForDisplay[i].m_eventReportTime < Time.time - m_threatDescriptionDiscardTime)
                    {
                        Helpers.RemoveFromArrayMaintainOrder(ref m_eventsQueuedForDisplay, i);
                    }
                    else
                    {
                        ++i;
                    }
                }

                // The counter only ever increments on the owner, so any difference means at least
                // one new event was published.
                if (m_networkData.threatEventDisplayedLast != m_networkData.threatEventDisplayedPending)
                {
                    m_threatMeter.ShowThreatEventIcon(m_networkData.threatEvent);
                    m_networkData.threatEventDisplayedLast = m_networkData.threatEventDisplayedPending;
                    m_remainingThreatDisplayTime = m_threatDescriptionDisplayTime;
                }
                else
                {
                    m_threatMeter.HideThreatEventIcon();
                }
            }

            if (m_aiDirector.CombatInprogress() || m_threatMeter.ShowHitSquadIcon)
            {
                m_threatMeter.ShowThreatFlash();
            }
        }
    }

    /// <summary>
    /// Advances the queue, then shows its current item on the completed bar and suppresses the
    /// current-objective description. When the queue has nothing left and the bar is still up, the
    /// bar hides. After a completed objective, the description is shown again and its 5 seconds
    /// restart; after a progress update, the out sound plays instead.
    /// </summary>
    private void UpdateCompletedObjectiveDisplay()
    {
        m_completedAndProgressedObjectivesQueue.Update();

        PlayerScoreTracking.ObjectiveType currentType = PlayerScoreTracking.ObjectiveType.NumObjectiveTypes;
        int currentID = -1, currentProgressCount = 0;
        Objective completedObjective = null;
        m_completedAndProgressedObjectivesQueue.GetCompletedObjectiveToShow(out currentType, out currentID, out currentProgressCount, out completedObjective);

        // Display Completed Objective
        if (completedObjective != null)
        {
            // The previous progress count is passed only when the queue asks for it, and null
            // otherwise.
            m_completedObjectiveBar.ShowObjective(currentType, currentID, m_completedAndProgressedObjectivesQueue.ShowCompleteCheck, m_completedAndProgressedObjectivesQueue.ShowPreviousProgressCount ? currentProgressCount : (int?)null, !m_completedAndProgressedObjectivesQueue.ShowingCompletedObjective);
            m_completedObjectiveBar.Show();
            DisplayObjectiveDescription = false;
        }
        else if (m_completedObjectiveBar.Showing)
        {
            bool showCompleted = m_completedAndProgressedObjectivesQueue.ShowingCompletedObjective;

            m_completedObjectiveBar.Hide();

            if (showCompleted)
            {
                DisplayObjectiveDescription = true;
            }
            else
            {
                // Fetched again here because unloading clears the cached reference.
                if (m_audioManager == null)
                {
                    m_audioManager = PersistentScripts.AudioManager;
                }
                m_audioManager.Play("UI_ObjectiveOut", AudioManager.Category.SFX, false,
                    PooledObject<AudioLocation>.GetInstance().Construct(true));
            }
        }
    }

    /// <summary>
    /// Skipped while score tracking is null, as in the menu scene or after unloading. With no
    /// selectable objective, the bar shows the escape.
    /// </summary>
    private void UpdateObjectiveDisplay()
    {
        if (m_playerScoreTracking != null)
        {
            if (TryDisplayIncompleteObjective() == false)
            {
                m_currentObjectiveBar.ShowEscape();
            }
        }
    }

    /// <summary>
    /// Past 5 seconds, the out sound plays only if the bar is still showing.
    /// DisplayObjectiveDescription is then set false, which stores 6 seconds and hides the bar.
    /// </summary>
    private void UpdateObjectiveDisplayTimer()
    {
        m_missionDisplayedTime += Time.deltaTime;

        if (m_missionDisplayedTime > m_timeToDisplayMissionFor)
        {
            if (m_currentObjectiveBar.Showing)
            {
                if (m_audioManager == null)
                {
                    m_audioManager = PersistentScripts.AudioManager;
                }
                m_audioManager.Play("UI_ObjectiveOut", AudioManager.Category.SFX, false,
                    PooledObject<AudioLocation>.GetInstance().Construct(true));
            }
            DisplayObjectiveDescription = false;
        }
    }

    /// <summary>
    /// Cast to byte, -1 becomes 255 in the default unchecked context, and the RPC maps 255 back to
    /// -1. The previous value is updated even without a NetView, so the change is handled once.
    /// </summary>
    private void UpdateNetworkSyncedObjectiveSelection()
    {
        if (m_selectedObjectiveOffset != m_previousSelectedObjectiveOffset)
        {
            if (m_netView != null)
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkPlayers, "HUDGlobal:UpdateNetworkSyncedObjectiveSelection: Objective Offset is {0}", m_selectedObjectiveOffset);
                m_netView.RPC("RPC_RemotePlayerSelectedObjectiveChanged", NetTargets.Others, (byte)m_selectedObjectiveOffset);
            }

            m_previousSelectedObjectiveOffset = m_selectedObjectiveOffset;
        }
    }

    /// <summary>
    /// The value stored here is consumed only by GetRemotePlayerCurrentObjective.
    /// </summary>
    [PunRPC]
    public void RPC_RemotePlayerSelectedObjectiveChanged(byte objectiveOffsetIndex)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkPlayers, "RPC_RemotePlayerSelectedObjectiveChanged objectiveOffsetIndex = {0}", objectiveOffsetIndex);
        m_remotePlayerSelectedObjectiveOffset = objectiveOffsetIndex == byte.MaxValue ? -1 : objectiveOffsetIndex;
    }
    #endregion

    /// <summary>
    /// Out and BlendingOut move the value toward 0; BlendingIn and In move it toward 1, clamped at
    /// each end. Example: after 1 second of BlendingIn from 0 the value is 0.5, and after 2 seconds
    /// it is 1. State changes to In or Out happen only in PIPBlendedIn and PIPBlendedOut.
    /// </summary>
    private void UpdatePIPBlend()
    {
        switch (m_pipState)
        {
            case PIPState.Out:
            case PIPState.BlendingOut:
                m_pipBlendValue = Mathf.Max(0.0f, m_pipBlendValue - (Time.deltaTime * m_pipBlendRate));
                break;
            case PIPState.BlendingIn:
            case PIPState.In:
                m_pipBlendValue = Mathf.Min(1.0f, m_pipBlendValue + (Time.deltaTime * m_pipBlendRate));
                break;
        }
    }

    /// <summary>
    /// Static, so one counter serves all instances. Only the holder of the newest id can change or
    /// disable the panel. Example: if A gets 1 and then B gets 2, A's DisablePIP(1) returns false.
    /// </summary>
    static long m_lastPIPId = 0;
    /// <summary>
    /// Starts the blend-out from any state and clears both textures. The id is kept, so the same
    /// caller can call it again.
    /// </summary>
    public bool DisablePIP(long id)
    {
        if (id == m_lastPIPId)
        {
            m_pipState = PIPState.BlendingOut;
            m_pipAnimation.SetBool("isVisible", false);
            m_pipAnimationCoop.SetBool("isVisible", false);
            if (m_pipTextureCoop != null)
            {
                m_pipTextureCoop.texture = null;
            }
            if (m_pipTexture != null)
            {
                m_pipTexture.texture = null;
            }
            return true;
        }
        return false;            
    }

    public PIPState GetPIPState()
    {
        return m_pipState;
    }

    public delegate Texture GetTexture();
    /// <summary>
    /// Shows the co-op panel when more than one local player exists, and the single panel
    /// otherwise. The texture callback is stored and only invoked by PIPBlendedIn. The returned id
    /// is the caller's handle for later changes.
    /// </summary>
    public long EnablePIP(GetTexture pipGetTexture)
    {
        m_pipState = PIPState.BlendingIn;
        bool coopActive = m_userManager && m_userManager.GetNumPlayers(UserManager.PlayerKind.Local) > 1;

        ActivateChildGameObjects(m_pipAnimation, !coopActive);
        m_pipAnimation.SetBool("isVisible", !coopActive);
        ActivateChildGameObjects(m_pipAnimationCoop, coopActive);
        m_pipAnimationCoop.SetBool("isVisible", coopActive);

        m_pipGetTexture = pipGetTexture;

        return ++m_lastPIPId;
    }

    /// <summary>
    /// Accepted only for the newest id once fully blended in. Before that, the texture comes from
    /// the callback given to EnablePIP.
    /// </summary>
    public bool ChangePIPTexture(long id, Texture texture)
    {
        if (id == m_lastPIPId && m_pipState == PIPState.In)
        {
            m_pipTextureCoop.texture = m_pipTexture.texture = texture;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same gating as ChangePIPTexture; both panels receive the same localized reason.
    /// </summary>
    public bool ChangePIPReason(long id, LocalisationID reason)
    {
        if (id == m_lastPIPId && m_pipState == PIPState.In)
        {
            LocalisationSystem.SetUIText(m_pipReasonText, reason);
            LocalisationSystem.SetUIText(m_pipReasonTextCoop, reason);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Acts only from BlendingIn, so a call arriving after DisablePIP has started a blend-out is
    /// ignored.
    /// </summary>
    public void PIPBlendedIn()
    {
        if (m_pipState == PIPState.BlendingIn)
        {
            m_pipState = PIPState.In;
            var pipTexture = m_pipGetTexture();
            m_pipTextureCoop.texture = m_pipTexture.texture = pipTexture;
        }
    }
    /// <summary>
    /// Acts only from BlendingOut. Init also calls it, which settles a blend-out that was still
    /// running.
    /// </summary>
    public void PIPBlendedOut()
    {
        if (m_pipState == PIPState.BlendingOut)
        {
            m_pipState = PIPState.Out;
            m_pipTextureCoop.texture = m_pipTexture.texture = null;
        }
    }

    /// <summary>
    /// The owner path. Points come from the AI director and are mirrored into NetworkData. Every 2
    /// seconds, events older than 5 seconds are pruned and the front of the sorted queue is shown,
    /// published and removed. Each publish bumps the pending counter; for example 3→4 differs from
    /// a remote peer's last value of 3, so the remote shows the event.
    /// </summary>
    private void UpdateThreatDisplay()
    {
        if (m_aiDirector != null)
        {
            int newPoints = m_aiDirector.CurrentThreatPoints;
            if (newPoints != m_lastFrameThreatPoints)
            {
                m_threatMeter.StartMeterAnimation(m_threatPointsLerpRate, m_currentThreatPoints, newPoints);
                m_lastFrameThreatPoints = newPoints;
                m_networkData.currentThreatPoints = newPoints;
            }
            m_currentThreatPoints = newPoints;

            m_remainingThreatDisplayTime -= Time.deltaTime;
            if (m_remainingThreatDisplayTime <= 0)
            {
                for (int i = 0; i < m_eventsQueuedForDisplay.Length;)
                {
                    if (m_eventsQueuedForDisplay[i].m_eventReportTime < Time.time - m_threatDescriptionDiscardTime)
                    {
                        Helpers.RemoveFromArrayMaintainOrder(ref m_eventsQueuedForDisplay, i);
                    }
                    else
                    {
                        ++i;
                    }
                }

                if (m_eventsQueuedForDisplay.Length > 0)
                {
                    AIThreatEvent aithreatEvent = m_eventsQueuedForDisplay[0];
                    m_networkData.threatEvent = aithreatEvent.m_threatEvent;

                    m_networkData.threatEventDisplayedPending++;
                    m_remainingThreatDisplayTime = m_threatDescriptionDisplayTime;
                    m_threatMeter.ShowThreatEventIcon(aithreatEvent.m_threatEvent);

                    Helpers.RemoveFromArrayMaintainOrder(ref m_eventsQueuedForDisplay, 0);
                }
                else
                {
                    m_threatMeter.HideThreatEventIcon();
                }
            }

            if (m_aiDirector.CombatInprogress() || m_threatMeter.ShowHitSquadIcon)
            {
                m_threatMeter.ShowThreatFlash();
            }
        }

    }

    /// <summary>
    /// Does nothing while GameLogic is not cached. The timer is blanked and hidden, together with
    /// its parent anchor, when it is disabled or has run out. For example, 5.9 seconds left shows
    /// red text.
    /// </summary>
    private void UpdateTimer()
    {
        if (m_gameLogic == null)
        {
            return;
        }

        bool active = true;
        float secondsLeft = ((GameTime)GameLogic.GameTime).TimeRemaining;
        if (secondsLeft < 6f)   // Show red for last 5 seconds
        {
            m_timerText.color = Color.red;
        }
        else
        {
            m_timerText.color = Color.white;
        }

        if (((GameTime)GameLogic.GameTime).TimerEnabled && secondsLeft > 0)
        {
            m_timerText.text = UI_Helpers.TimerFormatString(secondsLeft);
        }
        else
        {
            m_timerText.text = string.Empty;
            active = false;
        }

        if (m_timer.transform.parent != null)
        {
            m_timer.transform.parent.gameObject.SetActive(active);
        }

        m_timer.SetActive(active);
    }

    /// <summary>
    /// Only the first downed local player found drives the indicator. The fill is time left divided
    /// by bleedout length; for example 15 of 30 gives 0.5, and "Dying" is set to 1 − 0.5 = 0.5,
    /// rising as time runs out. The hide branch runs only while the indicator is active, so audio
    /// stops once per transition.
    /// </summary>
    private void UpdateDownedTimer()
    {
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        if (m_userManager != null)
        {
            Health downedLocalPlayerHealth = null;
            // Only local players count here, and the first downed player found drives the
            // indicator.
            using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                while (players.MoveNext())
                {
                    UserManager.Player player = players.Current;
                    if (player.Health.Downed)
                    {
                        downedLocalPlayerHealth = player.Health;
                        break;
                    }
                }
            }

            if (downedLocalPlayerHealth != null)
            {
                m_bleedoutIndicator.SetActive(true);
                m_bleedoutIndicator.transform.parent.gameObject.SetActive(true);

                if (m_bleedoutIndicatorImage != null)
                {
                    m_bleedoutIndicatorImage.fillAmount = downedLocalPlayerHealth.DownedTimeLeft() / downedLocalPlayerHealth.BleedoutLength;
                    // Called every frame while a player is down, but it creates a sound only when
                    // no valid instance exists.
                    StartHeartBeatAudio();
                    if(m_BleedoutAudio !=null && m_audioManager != null)
                        m_audioManager.SetAudioParameter(m_BleedoutAudio, Dying, new AudioParameterValue().SetFloat(1 - m_bleedoutIndicatorImage.fillAmount));                    
                }

                // Flashes while the downed player is being interrogated. A missing PlayerControl
                // counts as not being interrogated.
                PulseBleedoutInterrogate(downedLocalPlayerHealth.PlayerControl != null ? downedLocalPlayerHealth.PlayerControl.BeingInterrogated : false);
            }
            else
            {
                if (m_bleedoutIndicator.activeSelf)
                {
                    m_bleedoutIndicator.SetActive(false);
                    m_bleedoutIndicator.transform.parent.gameObject.SetActive(false);
                    StopHeartBeatAudio();
                }
            }
        }
    }

    /// <summary>
    /// Starts "UI_PlayerDown" with "Dying" at 1 through the reused one-element parameter array.
    /// Does nothing until an audio manager is cached.
    /// </summary>
    public void StartHeartBeatAudio()
    {
        if(m_audioManager != null)
        {
            if (m_BleedoutAudio == null || !m_BleedoutAudio.Valid)
            {
                m_BleedoutAudio = new AudioClipInstance();
                m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(Dying, new AudioParameterValue().SetFloat(1));
                m_audioManager.Play("UI_PlayerDown", AudioManager.Category.SFX, true,
                        PooledObject<AudioLocation>.GetInstance().Construct(true),
                        false, m_BleedoutAudio, null, 1, 1, m_audioParams);
            }
        }
    }

    public void StopHeartBeatAudio()
    {
        if(m_BleedoutAudio != null && m_audioManager != null)
            m_audioManager.Stop(m_BleedoutAudio);
    }

    /// <summary>
    /// While interrogated, alpha bounces between its bounds at 1 per second, reversing on the frame
    /// after it reaches a bound, so a full cycle takes about 2 seconds. Otherwise it fades down and
    /// settles at 0.
    /// </summary>
    private void PulseBleedoutInterrogate(bool shouldPulse)
    {
        if (m_bleedoutIndicatorFlash != null)
        {
            if (shouldPulse)
            {//Fade
                if (m_pulseDirection == false)
                {
                    if (m_pulseAlpha > 0)
                    {
                        m_pulseAlpha -= 1.0f * Time.deltaTime;
                    }
                    else
                    {
                        m_pulseDirection = !m_pulseDirection;
                    }
                }
                else//Glow
                {
                    if (m_pulseAlpha < 1)
                    {
                        m_pulseAlpha += 1.0f * Time.deltaTime;
                    }
                    else
                    {
                        m_pulseDirection = !m_pulseDirection;
                    }
                }
            }
            else if(m_pulseAlpha > 0)
            {
                m_pulseAlpha -= 1.0f * Time.deltaTime;
            }
            else
            {
                m_pulseAlpha = 0.0f;
            }
            m_pulseColor.a = m_pulseAlpha;
            m_bleedoutIndicatorFlash.color = m_pulseColor;
        }
    }

    /// <summary>
    /// Uses realtimeSinceStartup, so the countdown ignores Time.timeScale. The text shows only
    /// while a delayed restart has time left.
    /// </summary>
    private void UpdateRestartTime()
    {
        if (m_restartManager != null)
        {
            float timeLeft = m_restartManager.CountDownFinishTime - Time.realtimeSinceStartup;
            bool restarting = m_restartManager.RestartingWithDelay && timeLeft > 0;

            m_restartingText.gameObject.SetActive(restarting);

            if (restarting)
            {
                // "Restarting level in xx seconds" (no n on seconds)
                m_restartingText.text = LocalisationSystem.GetText(LocalisationID.PROMPT_RETRY) + " " + UI_Helpers.TimerFormatString(timeLeft);
            }
        }
    }

    /// <summary>
    /// Caches the singletons; in the menu scene, score tracking and the AI director stay null,
    /// which turns off the objective and threat displays. While m_disabledBecauseOfPause is set,
    /// the objective selection, the completed queue and the threat baseline are kept. The threat
    /// queue, PIP, threat icon and description timer are always reset, so the description shows for
    /// 5 seconds.
    /// </summary>
    private void Init(bool silentFailFindPersistentComponents = false)
    {
        m_gameLogic = GameLogic.Instance;
        m_userManager = UserManager.Instance;
        m_audioManager = PersistentScripts.AudioManager.value(silentFailFindPersistentComponents);
        m_playerScoreTracking = Helpers.IsInMenuScene() ? null : PersistentScripts.PlayerScoreTracking.value(silentFailFindPersistentComponents);
        m_aiDirector = Helpers.IsInMenuScene() ? null : GameLogic.AIDirector.value(silentFailFindPersistentComponents);
        m_hudPromptDetails = FindObjectOfType<HUDPromptDetails>();
        m_restartManager = GameLogic.RestartManager.value(silentFailFindPersistentComponents);

        if (m_disabledBecauseOfPause == false)
        {
            // Set to -1 so the next update sees a change and starts a meter animation from 0.
            m_lastFrameThreatPoints = -1;
        }
        if (m_aiDirector != null)
        {
            m_aiDirector.AddThreatEventListener(this);
        }
        // Resizing also allocates the array when it is still null, so the update loops can read
        // Length.
        Array.Resize(ref m_eventsQueuedForDisplay, 0);
        m_remainingThreatDisplayTime = 0.0f;
        m_currentThreatPoints = 0;

        ActivateChildGameObjects(m_pipAnimationCoop, false);
        PIPBlendedOut();

        m_threatMeter.HideThreatEventIcon();

        if (m_disabledBecauseOfPause == false)
        {
            m_selectedObjectiveOffset = 0;
            m_exitObjectiveSelected = false;

            m_currentlyDisplayedObjectiveType = PlayerScoreTracking.ObjectiveType.NumObjectiveTypes;
            m_currentlyDisplayedObjectiveID = -1;

            m_completedAndProgressedObjectivesQueue.Init(m_playerScoreTracking);
        }

        m_missionDisplayedTime = 0.0f;

        // All four bars receive the tracker, including inactive ones, so a later ConfigureLayout
        // switch works.
        m_currentObjectiveBarSP.PlayerScoreTracking = m_playerScoreTracking;
        m_completedObjectiveBarSP.PlayerScoreTracking = m_playerScoreTracking;

        m_currentObjectiveBarMP.PlayerScoreTracking = m_playerScoreTracking;
        m_completedObjectiveBarMP.PlayerScoreTracking = m_playerScoreTracking;

        if (m_bleedoutIndicatorFlash != null)
        {
            m_pulseColor = m_bleedoutIndicatorFlash.color;
        }
    }

    /// <summary>
    /// Toggles only the animator's direct children, not the animator's own object.
    /// </summary>
    private void ActivateChildGameObjects(Animator animator, bool value)
    {
        foreach (Transform child in animator.transform)
        {
            GameObject go = child.gameObject;
            if (go)
            {
                go.SetActive(value);
            }
        }
    }


    #region Network Syncing

    /// <summary>
    /// State shared through Photon, written in a fixed order that the read side must follow.
    /// threatEventDisplayedLast is never sent and stays local to each receiver. The event is sent
    /// as a byte, so its values must fit in 0 to 255.
    /// </summary>
    private class NetworkData
    {
        public int currentThreatPoints { get; set; } // Syncing Int vs Float as Unity poorly supports Single formats
        public AIDirector.ThreatEvent threatEvent { get; set; }
        public int threatEventDisplayedPending { get; set; } // Sync threatEventDisplayedLast from this
        public int threatEventDisplayedLast { get; set; }  // If different to threatEventDisplayedPending, set threatEvent and show

        internal void SerializeState(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(currentThreatPoints);
                stream.SendNext((byte)threatEvent);
                stream.SendNext(threatEventDisplayedPending);
            }
            else
            {
                currentThreatPoints = (int)stream.ReceiveNext();
                threatEvent = (AIDirector.ThreatEvent)(byte)stream.ReceiveNext();
                threatEventDisplayedPending = (int)stream.ReceiveNext();
            }
        }
    }
    #endregion

    #region Network Syncing

    /// <summary>
    /// Photon calls this; the owner writes and the other peers read.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        m_networkData.SerializeState(stream, info);
    }

    #endregion

    // Threat Meter
    private GameLogic m_gameLogic;
    private UserManager m_userManager;
    private AudioManager m_audioManager;
    private PlayerScoreTracking m_playerScoreTracking;
    private HUDPromptDetails m_hudPromptDetails;
    private RestartManager m_restartManager;

    /// <summary>
    /// Last threat value seen; Init sets -1 so the first update counts as a change.
    /// </summary>
    private int m_lastFrameThreatPoints;
    private const float m_threatPointsLerpRate = 3.0f;

    /// <summary>
    /// Counts down to the next chance to swap the event icon.
    /// </summary>
    private float m_remainingThreatDisplayTime;

    /// <summary>
    /// Each event stays up for 2 seconds, and events reported more than 5 seconds ago are dropped
    /// before the next one is picked.
    /// </summary>
    private const float m_threatDescriptionDisplayTime = 2.0f;
    private const float m_threatDescriptionDiscardTime = 5.0f;

    /// <summary>
    /// Kept sorted by the comparer, so index 0 is the next event to show.
    /// </summary>
    private AIThreatEvent[] m_eventsQueuedForDisplay;
    private AIThreatEventListComparer m_aiThreatEventListComparer = new AIThreatEventListComparer();

    /// <summary>
    /// Appends and re-sorts on every event, whatever its order of arrival.
    /// </summary>
    void IThreatEventListener.AIThreatEventReceived(AIThreatEvent aithreatEvent)
    {
        Helpers.AddToArray(ref m_eventsQueuedForDisplay, aithreatEvent);
        Array.Sort(m_eventsQueuedForDisplay, m_aiThreatEventListComparer);
    }

    private int m_currentThreatPoints;
    /// <summary>
    /// Static and shared. When true, Init keeps the selection and objective state across a
    /// pause-triggered disable and enable.
    /// </summary>
    public static bool m_disabledBecauseOfPause = false;
    // PIP
    public enum PIPState
    {
        /// <summary>
        /// Order of states: EnablePIP → BlendingIn, PIPBlendedIn → In, DisablePIP → BlendingOut,
        /// PIPBlendedOut → Out.
        /// </summary>
        Out,
        BlendingIn,
        In,
        BlendingOut,
    }
    /// <summary>
    /// The co-op variants are used when more than one local player exists; texture and reason
    /// updates write to both.
    /// </summary>
    public Animator m_pipAnimation;
    public RawImage m_pipTexture;
    public Text m_pipReasonText;
    public Animator m_pipAnimationCoop;
    public RawImage m_pipTextureCoop;
    public Text m_pipReasonTextCoop;
    private GetTexture m_pipGetTexture;

    public Color m_HVTBoxColor = new Color(1, 1, 1);
    public Color m_MVTBoxColor = new Color(1, 1, 1);
    public Color m_EscapeBoxColor = new Color(1, 1, 1);
    public Text m_restartingText = null;

    /// <summary>
    /// Starts as Out, the enum default.
    /// </summary>
    private PIPState m_pipState;
    private float m_pipBlendValue;
    private AIDirector m_aiDirector;

    // Networking Stuff

    private NetView m_netView;
    private NetworkData m_networkData = new NetworkData();
    /// <summary>
    /// Audio parameter name; its value goes from 1 to 0 as the bleedout fill drains.
    /// </summary>
    private const string Dying = "Dying";
    private KeyValuePair<String, AudioParameterValue>[] m_audioParams = new KeyValuePair<String, AudioParameterValue>[1];
    /// <summary>
    /// Handle for the looping bleedout sound; it is recreated when null or no longer valid.
    /// </summary>
    private AudioClipInstance m_BleedoutAudio;
}
