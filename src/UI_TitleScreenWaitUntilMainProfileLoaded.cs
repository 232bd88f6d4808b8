/*
 * Keeps the title screen's UI objects hidden until the primary user profile has loaded and the
 * game is unpaused, then shows them each frame unless ForceHidden is on. Once the profile is
 * ready, Update does one of two things. Normally it switches the network layer to offline mode
 * once. If a room name has been placed in CustomDataInvite_RoomToJoin, it instead starts the
 * JoinRoomFromInvite coroutine and clears the name. While that coroutine runs,
 * m_joiningRoomFromInvite keeps the UI hidden. The coroutine checks the connection and membership,
 * reports failures through a notification, and on success switches to online mode, fades to the
 * online hub level and joins the room.
 */
using UnityEngine;
using Sony.NP;
using System.Collections;

public class UI_TitleScreenWaitUntilMainProfileLoaded : MonoBehaviour
{
    const float PSNConnectionConfirmationTimeout = 5f;
    const float PSPlusCheckTimeout = 5f;
    /// <summary>
    /// Length in seconds of the hide grace period that every write to ForceHidden starts.
    /// </summary>
    const float ForceHiddenExpiry = 0.25f;

    public GameObject[] m_hideUntilReady;
    ProfilePersistence m_profilePersistence;
    /// <summary>
    /// True from the first step of JoinRoomFromInvite until it gives up or the room join starts;
    /// while true, Update neither shows the UI nor takes another invite.
    /// </summary>
    bool m_joiningRoomFromInvite = false;
    /// <summary>
    /// Makes NetConfig.SetNetOfflineMode run once per instance rather than on every ready frame.
    /// </summary>
    bool m_setOfflineMode;
    /// <summary>
    /// Handle of the failure notification. It is checked before showing so a second notification is
    /// not stacked on an open one, and it is polled to wait for dismissal.
    /// </summary>
    PromptHandle m_promptHandle;
    bool m_forceHidden;
    float m_forceHiddenExpiry;
	public GameObject m_PS4Continue;
	public GameObject m_PCContinue;
	public UI_BootflowSkipper m_Skipper;
	public UI_TitleScreenController m_titleController;

    //instance
    static UI_TitleScreenWaitUntilMainProfileLoaded m_instance = null;
    static public UI_TitleScreenWaitUntilMainProfileLoaded Instance { get { return m_instance; } }
    void Awake()
    {
        // A second instance logs an error and is not registered, so Instance keeps pointing at the
        // first.
        if (m_instance != null)
        {
            Debug.LogError("More than one UI_TitleScreenWaitUntilMainProfileLoaded instance has been created, it expects to be a singleton.", this);
            return;
        }

        m_instance = this;
    }
    public void OnDestroy()
    {
        // Only the registered instance clears the static, so destroying a rejected duplicate
        // leaves Instance intact.
        if (m_instance == this)
        {
            m_instance = null;
        }
    }
    

    /// <summary>
    /// Static, so once any instance has seen a loaded primary profile it stays true for the rest of
    /// the run, even after this screen is destroyed.
    /// </summary>
    public static bool FirstBootCompleted { get; private set; }
    /// <summary>
    /// Set from elsewhere to a room name; Update consumes it and resets it to empty so the join
    /// starts only once.
    /// </summary>
    public static string CustomDataInvite_RoomToJoin { get; set; }

    public bool ForceHidden
    {
        get
        {
            // Setting it to false at realtime 10.0 still reports true until 10.25, so the UI
            // reappears a quarter second later.
            return m_forceHidden || Time.realtimeSinceStartup < m_forceHiddenExpiry;
        }
        set
        {
            // Every write, true or false, restarts the grace period.
            m_forceHidden = value;
            m_forceHiddenExpiry = Time.realtimeSinceStartup + ForceHiddenExpiry;
        }
    }

    void Start()
    {
        // Update treats a null result as a profile that has not loaded and keeps the UI hidden.
        m_profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
        foreach (GameObject go in m_hideUntilReady)
        {
            if (go != null)
            {
                go.SetActive(false);
            }
        }

        m_PS4Continue.SetActive(false);
        m_PCContinue.SetActive(true);
    }

    void Update()
    {
        // Stays false unless every readiness condition below holds, so any failing condition hides
        // the UI for that frame.
        bool enableUI = false;
     
        if (m_profilePersistence != null
            && m_profilePersistence.GetPrimaryUserProfile() != null 
            && PauseManager.GamePaused == false)
        {
            FirstBootCompleted = true;
            if (!m_joiningRoomFromInvite)
            {
                if (string.IsNullOrEmpty(CustomDataInvite_RoomToJoin))
                {
                    
                    if (!m_setOfflineMode)
                    {
                        m_setOfflineMode = true;
                        NetConfig.SetNetOfflineMode();
                    }
                                        
                    enableUI = true;
                }
                else
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "UI_TitleScreenWaitUntilMainProfileLoaded:  CustomDataInvite_RoomToJoin = '{0}'", CustomDataInvite_RoomToJoin);
                    // StartCoroutine runs the coroutine up to its first yield immediately, so
                    // m_joiningRoomFromInvite is already true when the name is cleared and the
                    // next frame cannot start a second join.
                    StartCoroutine(JoinRoomFromInvite(CustomDataInvite_RoomToJoin));
                    CustomDataInvite_RoomToJoin = string.Empty;
                }
            }
        }
        // ForceHidden overrides readiness, including during its 0.25 second grace period.
        if (ForceHidden)
        {
            enableUI = false;
        }
        
        foreach (GameObject go in m_hideUntilReady)
        {
            if (go != null)
            {
                go.SetActive(enableUI);
            }
        }

		// A key press while the PC prompt is active, and only before the boot flow has played,
		// records keyboard and mouse as the boot device and starts the offline "SafeHouse" path.
		// Marking the boot flow played stops this from repeating.
		if (m_PCContinue.activeInHierarchy && Input.anyKeyDown && !UI_BootflowSkipper.m_bootFlowPlayed)
		{
			SafeHouseGameLogic.m_bootflowDeviceType = PlayerControls.DeviceType.KeyboardMouse;
			m_Skipper.SetBootFlowPlayed (true);
			m_titleController.OnOfflineButtonClicked ("SafeHouse");
		}
    }

    bool PrimaryUserHasCheckPlusResult()
    {
        return true;
    }

    bool PrimaryUserHasPSPlus()
    {
        return true;
    }

    void PrimaryUserPurchasePlusDialog()
    {
        
    }

    bool PrimaryUserHasPSNConnection()
    {
        return true;
    }

    internal IEnumerator JoinRoomFromInvite(string roomName)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "UI_TitleScreenWaitUntilMainProfileLoaded.JoinRoomFromInvite:  inviteRoomName = '{0}', NetManager.NetOfflineAndOnlineModeEnabled = {1}", roomName, NetManager.NetOfflineAndOnlineModeEnabled());
        m_joiningRoomFromInvite = true;
        // Deadline in realtime seconds, unaffected by time scale or pause.
        float timeout = Time.realtimeSinceStartup + PSNConnectionConfirmationTimeout;
        bool primaryUserHasPSNConnection = false;
        // The do-while checks at least once and yields a frame each pass, ending when the check
        // passes or 5 seconds have elapsed.
        do
        {
            primaryUserHasPSNConnection = PrimaryUserHasPSNConnection();
            yield return Patchable.System.WaitForIt();
        }
        while (!primaryUserHasPSNConnection && Time.realtimeSinceStartup < timeout);

        if (!primaryUserHasPSNConnection)
        {
            // On failure, shows the PSN error only if no notification from this screen is still
            // open, then waits each frame until it is dismissed. It then drops the invite, so
            // Update can show the UI again.
            if (!PromptHandle.IsValid(m_promptHandle))
            {
                UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.NetworkInfo, LocalisationSystem.GetText(LocalisationID.NETWORK_PSN_ERROR)/*Cannot play online because no PSN Connection.*/, true, ref m_promptHandle);
            }
            do
            {
                yield return Patchable.System.WaitForIt();
            }
            while (PromptHandle.IsValid(m_promptHandle));

            // Do nothing and dump invite
            m_joiningRoomFromInvite = false;
            yield break;
        }

        // Second gate: the same polling pattern for the membership check result, with its own 5
        // second deadline and the same failure handling and message.
        timeout = Time.realtimeSinceStartup + PSPlusCheckTimeout;
        bool primaryUserHasCheckPlusResult = false;
        do
        {
            primaryUserHasCheckPlusResult = PrimaryUserHasCheckPlusResult();
            yield return Patchable.System.WaitForIt();
        }
        while (!primaryUserHasCheckPlusResult && Time.realtimeSinceStartup < timeout);

        if (!primaryUserHasCheckPlusResult)
        {
            if (!PromptHandle.IsValid(m_promptHandle))
            {
                UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.NetworkInfo, LocalisationSystem.GetText(LocalisationID.NETWORK_PSN_ERROR), true, ref m_promptHandle);
            }
            do
            {
                yield return Patchable.System.WaitForIt();
            }
            while (PromptHandle.IsValid(m_promptHandle));

            // Do nothing and dump invite
            m_joiningRoomFromInvite = false;
            yield break;
        }

        // Without membership, the purchase dialog is offered and the coroutine waits while a Sony
        // NP dialog is open. It then re-polls the check result so the membership test below sees
        // the update.
        if (!PrimaryUserHasPSPlus())
        {
            // Offer the chance to buy PS_Plus
            PrimaryUserPurchasePlusDialog();
            // Wait for it
            do
            {
                yield return Patchable.System.WaitForIt();
            }
            while (Sony.NP.Dialogs.IsDialogOpen);

            // Wait for the check plus result to update
            timeout = Time.realtimeSinceStartup + PSPlusCheckTimeout;
            primaryUserHasCheckPlusResult = false;
            do
            {
                primaryUserHasCheckPlusResult = PrimaryUserHasCheckPlusResult();
                yield return Patchable.System.WaitForIt();
            }
            while (!primaryUserHasCheckPlusResult && Time.realtimeSinceStartup < timeout);
        }

        // if joined from enter game with the right conditions for an online session, join a room
        if (PrimaryUserHasPSPlus() && NetManager.NetOfflineAndOnlineModeEnabled())
        {
            // Reached only when membership is confirmed and NetManager allows both offline and
            // online modes; otherwise the else branch quietly drops the invite.
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "UI_TitleScreenWaitUntilMainProfileLoaded.JoinRoomFromInvite : ONLINE ENABLED", new object[0]);

            NetConfig.SetNetOnlineMode();
            NetRoomGameView.Instance.BeenInOnlineSafeHouse = false;
            if(DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "UI_TitleScreenWaitUntilMainProfileLoaded.JoinRoomFromInvite: Invite == {0}", roomName);
            }

            // The join runs in the fade-out callback, after the online hub level is reached.
            // m_joiningRoomFromInvite is cleared only there, so the title UI stays hidden through
            // the fade.
            FadeinOut fader = FadeinOut.GetFader();
            fader.FadeOut(NetConfig.DefaultOnlineHubLevel,
                delegate (string level)
                {
                    NetConnectAndJoinRoom.Instance.AttemptJoinRoom(roomName, true);
                    m_joiningRoomFromInvite = false;
                });
        }
        else
        {
            // The invite is dropped without any message when online play is not available.
            m_joiningRoomFromInvite = false;
        }
        yield break;
    }
}
