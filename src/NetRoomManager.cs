/*
 * Tracks who is in a Photon room and coordinates a level change in four phases (unload, load,
 * spawn, RPC-ready) with the master client as the authority. Each client reports its phases to the
 * master by RPC. The master records them in a slot table kept per player number, and on the next
 * update publishes that table as a room custom property string. Clients resend a phase every
 * second until their own view of the table shows it. A 70-second timer lets the master mark
 * stragglers as quit; DUOUpdate then removes them, and if the player who quit is the master that
 * started the load, everyone is disconnected.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


/// <summary>
/// Awake enforces a single instance, which Instance exposes. Registering in OnEnable lets the
/// instance draw a debug panel as an IOnGUIUnderling.
/// </summary>
public class NetRoomManager : NetPhotonSendMonoMessageTargetGenericDeterministicUpdateObject, IOnGUIUnderling
{
	// offline room name
	public const string OFFLINE_ROOM_NAME = "offline room";

    /// <summary>
    /// Set as GUI.skin before the debug panels are drawn; when it is null the current skin is kept.
    /// </summary>
    public GUISkin Skin;

	/// <summary>
	/// Filled from UserManager.Instance by whichever runs first, Start or DoSomeGUI.
	/// </summary>
	private UserManager m_userManager = null;
	/// <summary>
	/// Looked up on this GameObject by DUOUpdate until one is found. Until then,
	/// SetPlayerReadyState and the client Send methods log an error and send nothing.
	/// </summary>
	private NetView m_netView = null;
	/// <summary>
	/// Slot table indexed by (int)UserManager.PlayerNumber; a slot is free when its PlayerId and
	/// NetView are both -1. The master writes phase flags here and serialises the table through
	/// NetPlayerStateMapping; the Check methods read it for the local player.
	/// </summary>
	private NetRoomManager.NetPlayerState[] m_networkPlayerStateView = null;

	private static NetRoomManager _instance = null;

	/// <summary>
	/// Set by OnJoinedRoom only for a non-offline room and cleared by OnLeftRoom.
	/// </summary>
	private bool m_hasJoinedOnlineRoom = false;
	/// <summary>
	/// Dirty flag that the master-side handlers OR in. DUOUpdate consumes it once per frame, so
	/// several changes in one frame produce a single property write.
	/// </summary>
	private bool m_updatePlayerStateCustomProperty = false;

	/// <summary>
	/// Interval between client resends of a phase the table does not yet show.
	/// </summary>
	private const uint m_resendLoadingStateTime = 1000;	/* 1 second */

    /// <summary>
    /// Local-clock deadline for the next resend; 0 means no resend is armed. Both the duplicate
    /// check in the Send methods and the resend loop in DUOUpdate rely on that zero.
    /// </summary>
    private uint m_resendLoadingStateTimeout = 0;
    /// <summary>
    /// Counts resends since SetLevelLoadingTimer; shown as LR in the debug panel.
    /// </summary>
    private int m_resendLoadingStateCount = 0;

	/// <summary>
	/// Load time, counted after unloading finished, beyond which the all-player checks give up and
	/// force cleanup.
	/// </summary>
	private const uint m_maxLevelLoadingTimeout = 70 * 1000;		/* 70 seconds */
	private bool m_levelLoadingTimeoutActive = false;
	/// <summary>
	/// Milliseconds from load start until the local unload was reported, or 0 before that.
	/// Subtracting it makes the timeout count only time after unloading. Example: start at 10000
	/// and unload reported at 14000 stores 4000; at 30000 the measured time is (30000 - 10000) -
	/// 4000 = 16000.
	/// </summary>
	private uint m_levelUnloadingFinished = 0;
	private uint m_levelLoadingStarted = 0;
	private uint m_levelLoadingTimeout = 0;
	/// <summary>
	/// Makes CheckAllPlayersLevelLoaded log its finish only once per load; SetLevelLoadingTimer
	/// clears it.
	/// </summary>
	private bool m_allPlayerLoadingDetected = false;

	/// <summary>
	/// Last phase the local player reported, or the timer outcome; the resend switch in DUOUpdate
	/// chooses what to resend from it.
	/// </summary>
	NetRoomManager.NetLoadingState m_playerLoadingState = NetRoomManager.NetLoadingState.LevelUnloaded;

	/// <summary>
	/// Photon ID of the master client when the current load began. If that player is later marked
	/// quit, the disconnect pass waits less and then ends the session for everyone.
	/// </summary>
	int m_masterClientWhoStartedLoad = -1;

	/// <summary>
	/// Set by ForcePlayersTimeoutCleanup; drives the two-stage removal in DUOUpdate.
	/// </summary>
	private bool m_updatePlayerDisconnected = false;
	/// <summary>
	/// Normal wait before acting on a quit player; the next constant is used instead when the
	/// quitter started the load.
	/// </summary>
	private const uint m_waitingForPlayertoDieDelayTime = 3000;		/* 3 seconds */
	private const uint m_switchToNotificationDieDelayTime = 100;	/* 0.1 seconds */

	/// <summary>
	/// True between the frame that picks the removal delay and the frame that acts on it.
	/// </summary>
	private bool m_waitingForPlayertoDieTimeoutActive = false;
	private uint m_waitingForPlayertoDieTimeout = 0;

	/// <summary>
	/// Local machine timestamp of the load start, used only in log lines.
	/// </summary>
	private string m_tslevelLoadingStarted = string.Empty;

	/// <summary>
	/// Recomputed on every GUI pass; true only while the connection state is Joined.
	/// </summary>
	private bool m_displayPhotonPlayerListGui = true;
	/// <summary>
	/// Room members added through AddNetPlayer and AddPlayer. This list is kept apart from the slot
	/// table and feeds the debug panel.
	/// </summary>
	private List<NetRoomManager.NetPhotonPlayer> m_roomPlayersList = new List<NetRoomManager.NetPhotonPlayer>();
	/// <summary>
	/// Empty until InitialLoadLevel is assigned; HasInitialLevelBeenLoaded tests it.
	/// </summary>
	private string m_initialloadLevel = string.Empty;

	    #region MonobehaviourMethods

	    /// <summary>
	    /// Only the per-frame update is wanted; the fixed and late update hooks report false.
	    /// </summary>
	    public override bool DoFixedUpdate 
	    {
	        get { return false; }
	    }
	 
	    public override bool DoLateUpdate 
	    {
	        get { return false; }
	    }
	 
	    public override bool DoUpdate 
	    {
	        get { return true; }
	    }

	/// <summary>
	/// Text form of the whole slot table, one line per slot in slot order. Each line holds the
	/// eight comma-separated fields written by NetPlayerStateConverter; a free slot reads
	/// False,-1,False,-1,False,False,False,False.
	/// </summary>
	public string NetPlayerStateMapping
	{
		get
		{
			using (var stringWriter = new StringWriter())
			{
				// Start must have run first; the table is null before then.
				foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
				{
					stringWriter.WriteLine(TypeDescriptor.GetConverter(netPlayerState).ConvertToString(netPlayerState));
				}
				return stringWriter.ToString();
			}
		}
		set
		{
			// Clone copies only the array of references. Parsing puts new NetPlayerState objects
			// into the slots, so copying the saved references back restores the previous table
			// exactly.
			var original = (NetRoomManager.NetPlayerState[])m_networkPlayerStateView.Clone();
			try
			{
				using (var stringReader = new StringReader(value))
				{
					int index = 0;
					string line = stringReader.ReadLine();
					// Reading stops at the first empty line or at the end of the text, so fewer
					// lines than slots leave the remaining slots unchanged. More lines than slots
					// throw on the index and trigger the restore below.
					while (!string.IsNullOrEmpty(line))
					{
						// Malformed lines throw inside the converter and take the same restore
						// path.
						m_networkPlayerStateView[index++] = (NetRoomManager.NetPlayerState)TypeDescriptor.GetConverter(typeof(NetRoomManager.NetPlayerState)).ConvertFromString(line);
						line = stringReader.ReadLine();
					}
				}
			}
			catch (Exception)
			{
				// If anything goes wrong, restore the original
				original.CopyTo(m_networkPlayerStateView, 0);
				// Re-throw the exception
				throw;
			}
		}
	} 

    /// <summary>
    /// Null until the first instance's Awake has run.
    /// </summary>
    public static NetRoomManager Instance
    {
        get
        {
            return _instance;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // A second instance throws here before assigning, so _instance keeps pointing at the first
        // one.
        if (_instance != null)
        {
            throw new System.Exception("You cannot have multiple managers");
        }
        _instance = this;
    }

	protected override void Start()
	{
		base.Start();

        if(m_userManager == null) 
        {
            m_userManager = UserManager.Instance;
        }
		// The array length equals the count of player numbers, and each slot is indexed by the
		// enum value cast to int. The PlayerNumbers values must therefore run from 0 to Count-1.
		// Every slot starts free.
		m_networkPlayerStateView = new NetRoomManager.NetPlayerState[UserManager.PlayerNumbers.Count];

		foreach (UserManager.PlayerNumber nPlayer in UserManager.PlayerNumbers)
		{
			m_networkPlayerStateView[(int)nPlayer] = new NetRoomManager.NetPlayerState();
		}
	}
	
    protected override void OnEnable()
    {
        base.OnEnable();

        // Mirrors OnDisable, so the panel is drawn only while the component is enabled.
        OnGUIOverlord.RegisterOnGUIUnderling(this);
    }

    protected override void OnDisable()
    {
        // Unregisters before the base teardown, the reverse of the order used in OnEnable.
        OnGUIOverlord.UnRegisterOnGUIUnderling(this);

        base.OnDisable();
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

		// Retried every frame until a NetView is attached. Once found, its synchronisation mode is
		// switched to ReliableDeltaCompressed that one time.
		if (m_netView == null)
		{
			m_netView = GetComponent<NetView>();
			if (m_netView != null)
			{
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetViewID))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetViewID, "NetRoomManager: Activate: Set ViewID " + m_netView.netViewID);
				}
				Debug.LogFormat("Display viewSchronisation - {0} - {1}", m_netView.name, m_netView.NetViewSynchronization.ToString());
				m_netView.NetViewSynchronization = NetViewSynchronization.ReliableDeltaCompressed;
			}
		}

		// Runs every frame, so the manual network-pull input is noticed even when no loading check
		// is being polled.
		CheckForUserForceNetworkError();

		// Only the master publishes the table. The flag is cleared on every machine either way, so
		// a non-master never publishes a stale change later.
		if (m_updatePlayerStateCustomProperty == true)
		{
			// Set the Room Property if we are connected to Photon 
			if (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient)
			{
				NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.NetPlayerState, NetPlayerStateMapping.ToString());
			}
			m_updatePlayerStateCustomProperty = false;
		}

		// Resend loop, run on non-master clients while a load is timed and the deadline has
		// passed. It checks whether the local player's slot shows the phase last reported. If not,
		// it sends again and re-arms the deadline; otherwise it disarms.
		if (m_levelLoadingTimeoutActive == true)
		{
			if (m_resendLoadingStateTimeout != 0 && NetTimeManager.Instance.GetLocalTimeInMS() > m_resendLoadingStateTimeout)
			{
				if (NetManager.isMasterClient == false)
				{
					switch (m_playerLoadingState)
					{
						case NetRoomManager.NetLoadingState.LevelUnloaded:
							if (CheckPlayerLevelUnlLoaded() == false)
							{
                                m_resendLoadingStateCount++;

                                // The deadline must be zeroed first. Each Send method skips
                                // sending when the state already matches and a deadline is armed,
                                // so without this the resend would be dropped. The other three
                                // cases below follow the same pattern.
                                m_resendLoadingStateTimeout = 0;
								SendPlayerLevelUnLoaded();
                                m_resendLoadingStateTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_resendLoadingStateTime;
							}
							else
							{
								// The slot shows the phase, so resending stops until the next Send
								// call arms the deadline again.
								m_resendLoadingStateTimeout = 0;
							}

							break;

						case NetRoomManager.NetLoadingState.LevelLoaded:
							if (CheckPlayerLevelLoaded() == false)
							{
                                m_resendLoadingStateCount++;

                                m_resendLoadingStateTimeout = 0;
								SendPlayerLevelLoadedComplete();
                                m_resendLoadingStateTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_resendLoadingStateTime;
							}
							else
							{
								m_resendLoadingStateTimeout = 0;
							}

							break;

						case NetRoomManager.NetLoadingState.LevelSpawned:
							if (CheckPlayerLevelSpawned() == false)
							{
                                m_resendLoadingStateCount++;

                                m_resendLoadingStateTimeout = 0;
								SendPlayerSpawningFinished();
                                m_resendLoadingStateTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_resendLoadingStateTime;
							}
							else
							{
								m_resendLoadingStateTimeout = 0;
							}
						
							break;

						case NetRoomManager.NetLoadingState.LevelRpcReady:
							if (CheckPlayerRpcReady() == false)
							{
                                m_resendLoadingStateCount++;

                                m_resendLoadingStateTimeout = 0;
								SendPlayerRpcReady();
                                m_resendLoadingStateTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_resendLoadingStateTime;
							}
							else
							{
								m_resendLoadingStateTimeout = 0;
							}

							break;

						// LevelUnloading, LevelFinished and LevelFailed have nothing to resend.
						default:
							break;
					}
				}
			}
		}

		// Two-stage removal of players that ForcePlayersTimeoutCleanup flagged as quit. The first
		// frame only picks a delay; a later frame acts once the delay has passed.
		if (m_updatePlayerDisconnected == true)
		{
			if (m_waitingForPlayertoDieTimeoutActive == false)
			{
				m_waitingForPlayertoDieTimeoutActive = true;

				// A qualifying quitter who is the master that started the load cuts the wait from
				// 3000 ms to 100 ms.
				bool forceshutdown = false;

				foreach (UserManager.PlayerNumber nPlayer in UserManager.PlayerNumbers)
				{
					NetRoomManager.NetPlayerState netPlayerState = m_networkPlayerStateView[(int)nPlayer];

					if (netPlayerState.PlayerQuit == true && netPlayerState.PlayerId != -1 && netPlayerState.NetView != -1)
					{
						if (netPlayerState.PlayerId == m_masterClientWhoStartedLoad)
						{
							forceshutdown = true;
						}
					}
				}

				if (forceshutdown)
				{
					m_waitingForPlayertoDieTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_switchToNotificationDieDelayTime;
				}
				else
				{
					m_waitingForPlayertoDieTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_waitingForPlayertoDieDelayTime;
				}
			}
			else if (m_waitingForPlayertoDieTimeoutActive == true && NetTimeManager.Instance.GetLocalTimeInMS() > m_waitingForPlayertoDieTimeout)
			{
				bool forceshutdown = false;

				foreach (UserManager.PlayerNumber nPlayer in UserManager.PlayerNumbers)
				{
					NetRoomManager.NetPlayerState netPlayerState = m_networkPlayerStateView[(int)nPlayer];

					if (netPlayerState.PlayerQuit == true && netPlayerState.PlayerId != -1 && netPlayerState.NetView != -1)
					{
						UserManager.Player player = m_userManager.GetPlayer(nPlayer, true);

						if (player != null)
						{
							m_userManager.OnClientDisconnected(netPlayerState.PlayerId);

                            netPlayerState.PlayerQuit = false;
							m_updatePlayerDisconnected = false;
							m_waitingForPlayertoDieTimeoutActive = false;
							m_waitingForPlayertoDieTimeout = 0;
						}

						// Checked separately from the player lookup above, so the session still
						// ends when that player's UserManager entry is already gone.
						if (netPlayerState.PlayerId == m_masterClientWhoStartedLoad)
						{
							forceshutdown = true;
						}
					}
				}

				// OnlineFailedLoadLevel is set before the notification is shown; of the code here,
				// only SetLevelLoadingTimer sets it back to false.
				if (forceshutdown)
				{
                    NetDisconnectUI footerui = GameObject.FindObjectOfType<NetDisconnectUI>();
                    if(footerui != null)
                    {
				        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetClientDisconnect))
				        {
					        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetClientDisconnect, "NetRoomManager.Update: Force Notification");
				        }

                        OnlineFailedLoadLevel = true;
                        footerui.ShowNotificationAndDisconnect(LocalisationSystem.GetText(LocalisationID.NETWORK_GENERICERROR));
		                
                    }
                    else
                    {
                        Debug.LogErrorFormat("NetRoomManager:Update - Failed to find NetDisconnectUI");
                    }
				}
			}
		}
    }


	/// <summary>
	/// Offline mode always counts as joined. Online, the value follows OnJoinedRoom and OnLeftRoom.
	/// </summary>
	public bool HasJoinedOnlineRoom
	{
		get{ return NetConfig.NetOfflineMode || m_hasJoinedOnlineRoom; }
	}


	// GUI
    public void DoSomeGUI()
    {
        if (NetConfig.NetDebugGuiPanel == false)
        {
            return;
        }

        if (Skin != null)
        {
            GUI.skin = Skin;
        }

        if(m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        if (NetManager.ConnectionDetailed == NetPeerState.Joined)
        {
            m_displayPhotonPlayerListGui = true;
        }
        else
        {
            m_displayPhotonPlayerListGui = false;
        }

		float netRoomPanelWidth = NetConfig.NetGuiRoomPanelWidth;
		float netRoomPanelHeight = NetConfig.NetGuiWindowHeight;

		// Take Default Offset
		Rect r = new Rect(NetConfig.NetGuiRoomPanelOffset, NetConfig.NetGuiWindowYOffset, netRoomPanelWidth, netRoomPanelHeight);
		GUILayout.BeginArea(r, GUI.skin.box);

		string serverAddressString = string.Empty;
		// Labels the server as self-hosted when its address contains a fixed local-network prefix,
		// and as a Photon host otherwise. The label stays empty when no address is known.
		if (PhotonNetwork.ServerAddress != null && PhotonNetwork.ServerAddress.Contains("192.168.12"))
		{
			serverAddressString = " Self Hosted : " + PhotonNetwork.ServerAddress;
		}
		else if (PhotonNetwork.ServerAddress != null)
		{
			serverAddressString = " Photon Host : " + PhotonNetwork.ServerAddress;
		}

		GUILayout.Label("P [" + m_roomPlayersList.Count + "/" + m_userManager.NumMaxPlayers + "]] Server : [" + serverAddressString + "]");

		if (m_displayPhotonPlayerListGui == true)
		{
			// The room list is drawn only while Joined; the header line above is drawn in every
			// state.
			for (int nPlayer = 0; nPlayer < m_roomPlayersList.Count; nPlayer++)
			{
				string localPlayer = m_roomPlayersList[nPlayer].IsLocal ? "1" : "0";
				UserManager.PlayerNumber playerNumber = UserManager.PlayerNumber.Invalid;
				if(m_userManager && m_roomPlayersList[nPlayer] != null){
                    // The player number comes from the entry's view ID and stays Invalid when
                    // there is no UserManager.
                    playerNumber = m_userManager.GetPlayerNumberByNetViewID(m_roomPlayersList[nPlayer].PlayerViewId);
                }
				PlayerControls.DeviceType deviceType = PlayerControls.DeviceType.Unset;
                string name = m_roomPlayersList[nPlayer].PlayerName;
				// When a UserManager player exists, its owner name and device type replace the
				// stored Photon name and Unset.
				if (m_userManager) {
					UserManager.Player player = m_userManager.GetPlayer(playerNumber, true);
					if (player != null) {
						deviceType = player.PlayerControls.deviceType;													
                        name = player.ownerName;
					}
				}
				bool disconnected = m_userManager.GetPlayerHasDisconnectedByNetViewID(m_roomPlayersList[nPlayer].PlayerViewId);
				GUILayout.Label("[" + nPlayer + "/" + m_roomPlayersList.Count + "] P[" + playerNumber + "] C[" + deviceType + "] [" + name + "] I[" + m_roomPlayersList[nPlayer].PlayerId + "] V[" + m_roomPlayersList[nPlayer].PlayerViewId + "] L[" + localPlayer + "] D[" + disconnected + "]");
			}
		}

		GUILayout.EndArea();

		// Debug Photon Player List
		if (m_displayPhotonPlayerListGui == true && PhotonNetwork.playerList.Length > 0)
		{
			float netRoomListPanelWidth = NetConfig.NetGuiRoomListPanelWidth;
			float netRoomListPanelHeight = NetConfig.NetGuiWindowHeight;

			// Take Default Offset
			r = new Rect(NetConfig.NetGuiRoomListPanelOffset, NetConfig.NetGuiWindowYOffset, netRoomListPanelWidth, netRoomListPanelHeight);
			GUILayout.BeginArea(r, GUI.skin.box);

			string localTime = NetTimeManager.Instance.GetLocalMachineTimeStamp();
			string gaeLoginActive = NetGaeLoginManager.Instance.GetGAELoginStatus ? "ACTIVE" : "FAILED";

			GUILayout.Label("LS[" + LevelData.levelLoadState + "] LR[" + m_resendLoadingStateCount + "] GAE[" + gaeLoginActive + "]");
			GUILayout.Label("Ping:[" + PhotonNetwork.GetPing() + "] LT:" + localTime);

			// Falls back to 4 when not in a room.
			int maxPlayers = 4;
			if (PhotonNetwork.room != null)
			{
				maxPlayers = PhotonNetwork.room.maxPlayers;
			}
			GUILayout.Label("Online Players: [" + PhotonNetwork.playerList.Length + "/" + maxPlayers + "]");

			PhotonPlayer[] playerList = PhotonNetwork.playerList;
			for (int nPlayer = 0; nPlayer < playerList.Length; nPlayer++)
			{
				PhotonPlayer player = playerList[nPlayer];
				string statusMaster = ((player.isMasterClient) ? ("Master") : ("Client"));
				string statusLocal = ((player.isLocal) ? ("Local") : ("Remote"));

				string playerName = player.name;
				// A Photon player with an empty name is shown by its ToString form instead.
				if (playerName.Equals(string.Empty))
				{
					playerName = player.ToString();
				}
				GUILayout.Label("[" + nPlayer + "/" + playerList.Length + "] [" + playerName + "] ID[" + player.ID + "] [" + statusMaster + "] [" + statusLocal + "]");
			}

			GUILayout.EndArea();

		}
    }

	/// <summary>
	/// Set true by the disconnect pass when the load-starting master quits; cleared by
	/// SetLevelLoadingTimer.
	/// </summary>
	public bool OnlineFailedLoadLevel { get; set; }

	/// <summary>
	/// Setting the level only stores and optionally logs it; no loading starts here.
	/// </summary>
	public string InitialLoadLevel 
	{
		get { return m_initialloadLevel; }
		set 
		{
			m_initialloadLevel = value;
			if (NetConfig.NetPhotonTTY)
			{
				Debug.Log("InitialLoadLevel: Initial Level : " + m_initialloadLevel);
			}
		}
	}

	/// <summary>
	/// False only while the stored name equals string.Empty; any other value gives true.
	/// </summary>
	public bool HasInitialLevelBeenLoaded()
	{
		return m_initialloadLevel == string.Empty ? false : true;
	}

    /// <summary>
    /// Converts milliseconds to seconds for logs, so 1500 gives 1.5; 0 returns 0 directly.
    /// </summary>
    private float DisplayTimeInMSAsFloat(uint timeInMS)
    {
        if (timeInMS == 0)
        {
            return 0f;
        }
        float asFloat = (float)timeInMS;
		return asFloat/1000f;
    }

    #endregion

    #region Photon Player table handling

	/// <summary>
	/// Clears only the room list; the slot table is untouched.
	/// </summary>
	public void ClearNetPlayersInRoom()
	{
		if (NetConfig.NetPhotonTTY)
		{
			Debug.Log("ClearNetPlayersInRoom: RESETING : room player list");
		}
		m_roomPlayersList.Clear();
	}

	/// <summary>
	/// Updates an entry in place when one has the same player ID and view ID, and appends
	/// otherwise. Either way the view ID is then marked ready through SetPlayerReadyState. An entry
	/// with the same player ID but a different view ID counts as new.
	/// </summary>
	public void AddNetPlayer(NetRoomManager.NetPhotonPlayer newPlayer)
	{
		for (int nPlayer = 0; nPlayer < m_roomPlayersList.Count; nPlayer++)
		{
			NetRoomManager.NetPhotonPlayer player = m_roomPlayersList[nPlayer];

			// find photon player with the same player ID and view ID
			if (player.PlayerId == newPlayer.PlayerId && player.PlayerViewId == newPlayer.PlayerViewId)
			{
				if (NetConfig.NetPhotonTTY)
				{
					Debug.Log("AddNetPlayer: EXISTS : OwnerID=" + newPlayer.PlayerId + " ViewID = " + newPlayer.PlayerViewId);
				}
				player.PlayerName = newPlayer.PlayerName;
				player.PlayerViewId = newPlayer.PlayerViewId;

				SetPlayerReadyState(newPlayer.PlayerViewId, true);

				return;
			}
		}
		
		// Appending does not check for an existing entry with only the player ID in common.
		m_roomPlayersList.Add(newPlayer);
		SetPlayerReadyState(newPlayer.PlayerViewId, true);
	}

	/// <summary>
	/// Matches on view ID only, and netOwnerID is used just for the log. The first match is removed
	/// and its view ID is marked not ready.
	/// </summary>
	public void RemoveNetPlayer(int netOwnerID, int netViewID)
	{
		for (int nPlayer = 0; nPlayer < m_roomPlayersList.Count; nPlayer++)
		{
			NetRoomManager.NetPhotonPlayer player = m_roomPlayersList[nPlayer];

			// find photon player with the same view ID
			if (player.PlayerViewId == netViewID)
			{
				if (NetConfig.NetPhotonTTY)
				{
					Debug.Log("RemoveNetPlayer: REMOVE : OwnerID=" + netOwnerID + " ViewID = " + netViewID);
				}

				// The removed entry is still held in player, so its view ID can be used after
				// RemoveAt.
				m_roomPlayersList.RemoveAt(nPlayer);
				SetPlayerReadyState(player.PlayerViewId, false);

				return;
			}
		}

		Debug.LogWarning("RemoveNetPlayer: Failed to find player: ID:" + netViewID);
	}

	/// <summary>
	/// Wraps a Photon player with view ID -1. It is marked local only if Photon reports it local
	/// and the user manager does not report its ID as disconnected.
	/// </summary>
	public void AddPlayer(PhotonPlayer newPlayer)
	{
		NetRoomManager.NetPhotonPlayer player = new NetPhotonPlayer(newPlayer.ToString(), newPlayer.ID, -1, newPlayer.isLocal && !m_userManager.GetPlayerHasDisconnectedByNetViewID(newPlayer.ID), newPlayer.isMasterClient);
		AddNetPlayer(player);
	}

	/// <summary>
	/// Matches on Photon player ID, removes the first match and marks its stored view ID not ready.
	/// </summary>
	public void RemovePlayer(PhotonPlayer removePlayer)
	{
		for (int nPlayer = 0; nPlayer < m_roomPlayersList.Count; nPlayer++)
		{
			NetRoomManager.NetPhotonPlayer player = m_roomPlayersList[nPlayer];

			// find photon player with the same player ID
			if (player.PlayerId == removePlayer.ID)
			{
				if (NetConfig.NetPhotonTTY)
				{
					Debug.Log("RemovePlayer: REMOVE : OwnerID=" + removePlayer.ID);
				}

				m_roomPlayersList.RemoveAt(nPlayer);
				SetPlayerReadyState(player.PlayerViewId, false);

				return;
			}
		}

		Debug.LogWarning("RemovePlayer: Failed to find player: ID:" + removePlayer.ID);
	}

	/// <summary>
	/// Linear search of the room list; returns the first entry with this player ID, or null.
	/// </summary>
	private NetRoomManager.NetPhotonPlayer FindPlayerByID(int netPlayerId)
	{
		for (int nPlayer = 0; nPlayer < m_roomPlayersList.Count; nPlayer++)
		{
			if (m_roomPlayersList[nPlayer].PlayerId == netPlayerId)
			{
				return m_roomPlayersList[nPlayer];
			}
		}
		return null;
	}

	/// <summary>
	/// Same search keyed on view ID; returns the first match or null.
	/// </summary>
	private NetRoomManager.NetPhotonPlayer FindPlayerByNetViewID(int netViewId)
	{
		for (int nPlayer = 0; nPlayer < m_roomPlayersList.Count; nPlayer++)
		{
			if (m_roomPlayersList[nPlayer].PlayerViewId == netViewId)
			{
				return m_roomPlayersList[nPlayer];
			}
		}
		return null;
	}

    #endregion

    #region Photon Events

	/// <summary>
	/// Only a real online room sets m_hasJoinedOnlineRoom and asks NetRoomGameView for its delayed
	/// room setup.
	/// </summary>
	public void OnJoinedRoom()
	{
		if (NetConfig.NetPhotonTTY)
		{
			Debug.Log("OnJoinedRoom(" + PhotonNetwork.room + "). " + PhotonNetwork.lobby + " GameServer:" + PhotonNetwork.ServerAddress);
		}

		if (NetManager.NetOnlineMode && PhotonNetwork.room.name.CompareTo( OFFLINE_ROOM_NAME) != 0)
		{
			m_hasJoinedOnlineRoom = true;
			// Update the Online Room View
			NetRoomGameView.Instance.DelayedRoomModeSetup();
		}
	}

	public void OnLeftRoom()
	{
		if (NetConfig.NetPhotonTTY)
		{
			Debug.Log("OnLeftRoom() called by PUN. Now this client has left the room.");
		}
		m_hasJoinedOnlineRoom = false;
	}

	public void OnCreatedRoom()
	{
		if (NetConfig.NetPhotonTTY)
		{
			Debug.Log("OnCreatedRoom(" + PhotonNetwork.room + "). " + PhotonNetwork.lobby + " GameServer:" + PhotonNetwork.ServerAddress);
		}
	}

	/// <summary>
	/// Shared by the three Photon failure callbacks below. For an invite join, it clears the
	/// invite, marks it failed, leaves the room and shows a notification. All of that happens only
	/// if a NetDisconnectUI exists; otherwise the invite state is kept and an error is logged.
	/// </summary>
	internal void HandleFailedToJoinRoom()
	{
		if(NetConnectAndJoinRoom.Instance.GameInviteRequest)
		{
			if(DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetRoomManager.HandleFailedToJoinRoom: InviteRequest={0} InviteRoom={1}", NetConnectAndJoinRoom.Instance.GameInviteRequest, NetConnectAndJoinRoom.Instance.GameInviteRoomName);
			}

            NetDisconnectUI footerui = GameObject.FindObjectOfType<NetDisconnectUI>();
            if(footerui != null)
            {
			    NetConnectAndJoinRoom.Instance.GameInviteRequest = false;
			    NetConnectAndJoinRoom.Instance.GameInviteRoomName = string.Empty;
			    NetConnectAndJoinRoom.Instance.GameInvitedFailed = true;
			    NetConnectAndJoinRoom.Instance.ForceLeaveRoom();

			    if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
			    {
				    DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetRoomManager.HandleFailedToJoinRoom: Failed to Join Room Notification");
			    }

                footerui.ShowNotificationAndDisconnect(LocalisationSystem.GetText(LocalisationID.NETWORK_FAILED_TO_CREATEJOIN_ROOM));
            }
            else
            {
                Debug.LogErrorFormat("NetRoomManager.HandleFailedToJoinRoom: Failed to find NetDisconnectUI");
            }
		}
		else
		{
			// Without an invite a new room is created and joined. Unity's integer Random.Range
			// excludes its upper bound, so the argument is 5, 6, 7 or 8.
			if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetRoomManager.HandleFailedToJoinRoom: Normal Handling of Error");
			}

			// Otherwise go through the normal process
			NetConnectAndJoinRoom.Instance.CreateAndJoinRoom(UnityEngine.Random.Range(5, 9));
		}
	}

	// Failed to create room so we forcably keep creating rooms until something sticks.
	// At this point if we had more logic we could fail back, report the room, set a bit in the room name.
	public virtual void OnPhotonCreateRoomFailed()
	{
		if (NetConfig.NetPhotonTTY)
		{
			Debug.LogWarning("OnPhotonCreateRoomFailed(" + PhotonNetwork.room + "). " + PhotonNetwork.lobby + " GameServer:" + PhotonNetwork.ServerAddress);
		}

		if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetRoomManager.OnPhotonCreateRoomFailed: InviteRequest={0} InviteRoom={1}", NetConnectAndJoinRoom.Instance.GameInviteRequest, NetConnectAndJoinRoom.Instance.GameInviteRoomName);
		}

		// Handle Errors for a failed creation
		HandleFailedToJoinRoom();
	}
	
	public virtual void OnPhotonRandomJoinFailed()
	{
		if (NetConfig.NetPhotonTTY)
		{
			Debug.LogWarning("OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one.");
		}

		if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetRoomManager.OnPhotonRandomJoinFailed: InviteRequest={0} InviteRoom={1}", NetConnectAndJoinRoom.Instance.GameInviteRequest, NetConnectAndJoinRoom.Instance.GameInviteRoomName);
		}

		// Handle Errors for a failed creation
		HandleFailedToJoinRoom();
	}

	public virtual void OnPhotonJoinRoomFailed()
	{
		if (NetConfig.NetPhotonTTY)
		{
			Debug.LogWarning("OnPhotonJoinRoomFailed() was called by PUN. Failed to Join Room, Could be in CLOSED state, so we create one.");
		}

		if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetRoomManager.OnPhotonCreateRoomFailed: InviteRequest={0} InviteRoom={1}", NetConnectAndJoinRoom.Instance.GameInviteRequest, NetConnectAndJoinRoom.Instance.GameInviteRoomName);
		}

		// Handle Errors for a failed creation
		HandleFailedToJoinRoom();
	}


	/// <summary>
	/// Returns the first slot with PlayerId and NetView both -1. When every slot is taken, it logs
	/// an error and returns null.
	/// </summary>
	private NetRoomManager.NetPlayerState FindFreePlayerStateSlot()
	{
		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId == -1 && netPlayerState.NetView == -1)
			{
				return netPlayerState;
			}
		}

		Debug.LogError("FindFreePlayerStateSlot: No Free Player State Slots!!!");

		return null;
	}

	/// <summary>
	/// Returns the first slot with this player ID, or null; passing -1 finds a free slot.
	/// </summary>
	private NetRoomManager.NetPlayerState FindPlayerStateByID(int netPlayerId)
	{
		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId == netPlayerId)
			{
				return netPlayerState;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first slot holding this view ID, or null.
	/// </summary>
	private NetRoomManager.NetPlayerState FindPlayerStateByNetView(int netViewId)
	{
		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.NetView == netViewId)
			{
				return netPlayerState;
			}
		}

		return null;
	}

	/// <summary>
	/// Offline, the handler runs directly. Online and Joined, only the owner of this NetView
	/// broadcasts, to everyone including the sender, so all tables get the same update. On other
	/// machines, and when not Joined, nothing happens.
	/// </summary>
	public void SetPlayerReadyState(int netViewID, bool readyflag)
	{
		if (NetManager.offlineMode)
		{
			RPC_SetPlayerReady(netViewID, readyflag);
		}
		else if (NetManager.ConnectionDetailed == NetPeerState.Joined)
		{
			if (m_netView != null)
			{
				// from a client to ALL (including sender)
				if (m_netView.isMine)
				{
					m_netView.RPC("RPC_SetPlayerReady", NetTargets.All, netViewID, readyflag);
				}
			}
			else
			{
				Debug.LogErrorFormat(this, "SetPlayerReadyState : NetView component missing from {0}", gameObject.name);
			}

		}
	}

	[PunRPC]
	public void RPC_SetPlayerReady(int netViewID, bool readyState)
	{
		// Updates the slot already holding this view ID; otherwise it claims a free slot and
		// derives the player ID from the view ID.
		NetRoomManager.NetPlayerState netPlayerState = FindPlayerStateByNetView(netViewID);

		if (netPlayerState != null)
		{
			netPlayerState.PlayerReady = readyState;
			if (NetConfig.NetPhotonTTY)
			{
				if (m_netView != null && m_netView.isMine)
				{
					Debug.Log("RPC_SetPlayerReady: LOCAL: NetviewID = " + netViewID + "State = " + readyState);
				}
				else
				{
					Debug.Log("RPC_SetPlayerReady: REMOTE:NetviewID = " + netViewID + "State = " + readyState);
				}
			}
		}
		else
		{
			NetRoomManager.NetPlayerState newPlayerState = FindFreePlayerStateSlot();
			// Integer division by the per-player view ID range. With a range of 1000, view ID 2001
			// gives player ID 2.
			newPlayerState.PlayerId = netViewID / NetConfig.GetPlayerMaxViewIds();
			newPlayerState.NetView = netViewID;
			newPlayerState.PlayerReady = readyState;
			if (NetConfig.NetPhotonTTY)
			{
				Debug.Log("RPC_SetPlayerReady: Adding New Player playerViewID =" + netViewID);
			}
		}
	}

#endregion

    #region PreviousLevelLoaded

    /// <summary>
    /// Runs on the master or offline only. It rebuilds the table from the NetIDMapping room
    /// property at the start of a level change, arms the loading timer and marks the table for
    /// publishing. When the property is empty or there is no UserManager, the table is left as it
    /// is, but the timer still starts.
    /// </summary>
    public void ResetAllPlayersLevelLoaded()
	{
		bool networkInitialise = NetManager.offlineMode || NetManager.isMasterClient;

		if (networkInitialise)
		{
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "MC -- ResetAllPlayersLevelLoaded");
			}

			NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "--------");
			NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "--------");
			NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "MASTERCLIENT -- ResetAllPlayersLevelLoaded");

			// The same mapping is handed to the UserManager before the slots are read back from
			// it.
			string netIdMapping = NetRoomGameView.Instance[NetRoomGameView.CustomProperty.NetIDMapping] as string;
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "MC -- ResetAllPlayersLevelLoaded NetIDMapping = {0}", netIdMapping);

			if (!string.IsNullOrEmpty(netIdMapping) && m_userManager != null)
			{
				m_userManager.NetIdMapping = netIdMapping;

				Debug.Log("ResetAllPlayersLevelLoaded: Lets Setup Player LoadingStates : " + netIdMapping);

				foreach (UserManager.PlayerNumber nPlayer in UserManager.PlayerNumbers)
				{
					NetRoomManager.NetPlayerState netPlayerState = m_networkPlayerStateView[(int)nPlayer];

					PlayerControls.DeviceType type;
					int playerId;
					int netViewId;
					byte[] characterData;
					int playerNumber;
					GameObject gameObject;
                    bool playerQuit;

					// A slot with a mapping entry takes its player and view IDs and has its load,
					// spawn and RPC-ready flags cleared.
					if (m_userManager.GetNetIDMapping(nPlayer, out type, out playerId, out characterData, out netViewId, out playerNumber, out gameObject, out playerQuit) == true)
					{
						netPlayerState.PlayerId = playerId;
						netPlayerState.NetView = netViewId;
						netPlayerState.Loaded = false;
						netPlayerState.PlayerQuit = false;

						netPlayerState.Loaded = false;
						netPlayerState.PlayerSpawning = false;
						netPlayerState.PlayerRpcReady = false;

						// A player already recorded as quit is pre-marked Loaded, so the
						// all-loaded check does not wait for them.
						if (playerQuit == true)
						{
							netPlayerState.Loaded = true;
							netPlayerState.PlayerQuit = playerQuit;
						}
					}
					else
					{
						// A slot with no mapping entry becomes free, with every flag cleared.
						netPlayerState.PlayerId = -1;
						netPlayerState.NetView = -1;
						netPlayerState.PlayerReady = false;
						netPlayerState.Loaded = false;
						netPlayerState.PlayerQuit = false;

						netPlayerState.PlayerSpawning = false;
						netPlayerState.PlayerRpcReady = false;
					}
				}
			}

			SetLevelLoadingTimer();

			// Always true inside this branch, so every rebuild is published on the next update.
			m_updatePlayerStateCustomProperty |= networkInitialise;
		}
	}

	/// <summary>
	/// The flags choose which later phases count as missing. The spawning timeout passes (true,
	/// false), the loaded timeout (false, false), and the RPC-ready timeout uses the defaults.
	/// </summary>
	public void ForcePlayersTimeoutCleanup(bool checkSpawning = true, bool checkRpcReady = true)
	{
		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId != -1 && netPlayerState.NetView != -1)
			{
				// Any occupied slot still missing the phase that timed out, or an earlier one, is
				// treated as quit; later phases nobody has reached yet are not checked. All its phase
				// flags are forced true so the other all-player checks pass, and the disconnect pass
				// in DUOUpdate removes it.
				if (netPlayerState.Loaded == false || (checkSpawning && netPlayerState.PlayerSpawning == false) || (checkRpcReady && netPlayerState.PlayerRpcReady == false))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "MC -- ForcePlayersTimeoutCleanup - playerId={0} NetViewId={1} loaded={2} Spawned={3}", netPlayerState.PlayerId, netPlayerState.NetView, netPlayerState.Loaded, netPlayerState.PlayerSpawning);

					m_updatePlayerDisconnected = true;

					netPlayerState.PlayerQuit = true;
					netPlayerState.Loaded = true;

					netPlayerState.PlayerSpawning = true;
					netPlayerState.PlayerRpcReady = true;
				}
			}
		}

		// Stops the timeout and records LevelFailed, so the check that called this does not time
		// out again on its next call.
		ResetLevelLoadingTimer(true);
	}

	/// <summary>
	/// Finds the slot holding the current Photon master's ID and returns its spawning flag. It
	/// returns false when no slot holds that ID or that slot has not spawned.
	/// </summary>
	public bool CheckMasterFinishedSpawning()
	{
		bool masterSpawned = false;

		PhotonPlayer playerMaster = PhotonNetwork.masterClient;
	
		for (int nPlayer = 0; nPlayer < m_networkPlayerStateView.Length; nPlayer++)
		{
			if (playerMaster.ID == m_networkPlayerStateView[nPlayer].PlayerId)
			{
				if (m_networkPlayerStateView[nPlayer].PlayerSpawning == true)
				{
					masterSpawned = true;

					if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
					{
						DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "MC -- CheckMasterFinishedSpawning - MC READY- ID = [{0}]", playerMaster.ID);
					}

					return masterSpawned;
				}
			}
		}


		return masterSpawned;
	}
    
    /// <summary>
    /// Polled by the master; true means the spawn phase can end. That happens on timeout after
    /// stragglers are forced quit, when at most one slot is occupied, or when every slot with a
    /// player ID has spawned or quit. A true result that was not a timeout resets this machine's
    /// timer as finished.
    /// </summary>
    public bool CheckAllPlayersFinishedSpawning()
    {
        CheckForUserForceNetworkError();
        
		
		bool allPlayerLoaded = true;
		// Unsigned milliseconds since unloading finished, measured from load start. With start
		// 10000, unload offset 4000 and now 80000, this gives 66000, still under the 70000 limit.
		uint levelLoadTime = (NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted) - m_levelUnloadingFinished;

        
		if (m_levelLoadingTimeoutActive == true &&  levelLoadTime > m_levelLoadingTimeout)
		{
			Debug.LogError("CheckAllPlayersFinishedSpawning: Timeout Condition been Hit!!!");

			NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "CheckAllPlayersFinishedSpawning: SPAWNING: Timeout");

			// Checks Loaded and PlayerSpawning but not PlayerRpcReady, a phase nobody has reached
			// yet.
			ForcePlayersTimeoutCleanup(true, false);

			return allPlayerLoaded;
		}

		int numPlayersInPlay = 0;

		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId != -1 && netPlayerState.NetView != -1)
			{
				numPlayersInPlay++;
			}

			// Quit slots never hold up the result. A slot with a player ID but NetView -1 can
			// still hold it up, even though it is not counted as in play.
			if (netPlayerState.PlayerId != -1 && netPlayerState.PlayerSpawning == false && netPlayerState.PlayerQuit == false)
			{
				allPlayerLoaded = false;
			}
		}

		// With one or no occupied slot there is nobody to wait for.
		if (numPlayersInPlay <= 1 || allPlayerLoaded == true)
		{
			if (m_levelUnloadingFinished != 0)
			{
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "CheckAllPlayersFinishedSpawning - ONLY LOADING -- Spawning Time = [{0}] tsNow = [{1}] tsStart=[{2}]", DisplayTimeInMSAsFloat(levelLoadTime), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
				}
			}
			else
			{
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "CheckAllPlayersFinishedSpawning - WITH UNLOADING -- Spawning Time = [{0}] tsNow = [{1}] tsStart=[{2}]", DisplayTimeInMSAsFloat(levelLoadTime), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
				}
			}

			// Deactivates the timeout, so later checks skip their timeout branch until
			// SetLevelLoadingTimer runs again.
			ResetLevelLoadingTimer(false);

			return true;
		}
		
		return allPlayerLoaded;
    }

	/// <summary>
	/// Same shape as the spawning check, for the Loaded flag. It does not reset the timer on
	/// success, so the same timeout keeps running into the spawn phase.
	/// </summary>
	public bool CheckAllPlayersLevelLoaded()
	{
	    CheckForUserForceNetworkError();
	    
		bool allPlayerLoaded = true;
		uint levelLoadTime = (NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted) - m_levelUnloadingFinished;

		if (m_levelLoadingTimeoutActive == true &&  levelLoadTime > m_levelLoadingTimeout)
		{
			Debug.LogError("CheckAllPlayersLevelLoaded: Timeout Condition been Hit!!!");

			NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "CheckAllPlayersLevelLoaded: LOADED: Timeout");

			// Only Loaded is checked on this timeout; later phases are left alone.
			ForcePlayersTimeoutCleanup(false, false);

			return allPlayerLoaded;
		}

		int numPlayersInPlay = 0;

		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId != -1 && netPlayerState.NetView != -1)
			{
				numPlayersInPlay++;
			}

			if (netPlayerState.PlayerId != -1 && netPlayerState.Loaded == false && netPlayerState.PlayerQuit == false)
			{
				allPlayerLoaded = false;
			}
		}

		if (numPlayersInPlay <= 1 || allPlayerLoaded == true)
		{
			// Stays true for the rest of this load, so repeated polling logs the finish once.
			if (m_allPlayerLoadingDetected == false)
			{
				// reduce logging
				m_allPlayerLoadingDetected = true;

				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "CheckAllPlayersLevelLoaded - Finished Loading -- Time = [{0}] tsNow = [{1}] tsStart=[{2}]", DisplayTimeInMSAsFloat(levelLoadTime), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
				}
			}
			return true;
		}

		return allPlayerLoaded;
	}

	/// <summary>
	/// True when the local player's slot shows Loaded; DUOUpdate uses this to decide whether to
	/// resend.
	/// </summary>
	public bool CheckPlayerLevelLoaded()
	{
		bool playerFlag = false;

		PhotonPlayer localPlayer = PhotonNetwork.player;

		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId == localPlayer.ID && netPlayerState.Loaded == true)
			{
				playerFlag = true;
				break;
			}
		}

		return playerFlag;
	}

	/// <summary>
	/// Reports the local player as loaded, only when online-or-offline mode is enabled and the
	/// connection is Joined. The master applies the report locally. A client sends it to the master
	/// and arms a resend one second later. A repeat call with the same state and an armed deadline
	/// sends nothing.
	/// </summary>
	public void SendPlayerLevelLoadedComplete()
	{
		// Get the Local Player
		PhotonPlayer localPlayer = PhotonNetwork.player;

		bool networkLoad = NetManager.NetOfflineAndOnlineModeEnabled();
		bool networkInitialise = NetManager.offlineMode || NetManager.isMasterClient;

		// Only Proceed if online and connected
		if (networkLoad && NetManager.ConnectionDetailed == NetPeerState.Joined)
		{
			// The master has no one to send to, so it records its own slot directly and arms no
			// resend.
			if (networkInitialise)
			{
				// Local Machine
				RPC_PlayerLevelLoaded(localPlayer.ID);

				m_playerLoadingState = NetRoomManager.NetLoadingState.LevelLoaded;
			}
			else
			{
				if (m_netView != null)
				{
					if (m_playerLoadingState == NetLoadingState.LevelLoaded && m_resendLoadingStateTimeout != 0)
					{
						// don't send twice
					}
					else
					{
						// get some profiling timer;
						if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
						{
							uint levelLoadTimer = NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted;
							DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "TX -- SendPlayerLevelLoadedComplete - Player ID [{0}] LevelLoadTime =[{1}] tsNow = [{2}] tsStart=[{3}]", localPlayer.ID, DisplayTimeInMSAsFloat(levelLoadTimer), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
						}

						NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "CL -- TX -- RPC_PlayerLevelLoaded --------- ID=[{0}]", localPlayer.ID);
						
						// When NetForceClientLoadingRPCError is on, the RPC is skipped, but the
						// state and deadline are still set, so the resend path runs instead.
						if (!NetConfig.NetForceClientLoadingRPCError)
						{
							// from a local client
							m_netView.RPC("RPC_PlayerLevelLoaded", NetTargets.MasterClient, localPlayer.ID);
						}

						m_playerLoadingState = NetRoomManager.NetLoadingState.LevelLoaded;
                        m_resendLoadingStateTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_resendLoadingStateTime;

						NetManager.CriticalMessageNeedToSendNow();
					}
				}
				else
				{
					Debug.LogErrorFormat(this, "SetPlayerLevelLoadedComplete : NetView component missing from {0}", gameObject.name);
				}
			}
		}
	}

	/// <summary>
	/// Sets Loaded on the slot with this player ID if it is not already set, so repeats from
	/// resends change nothing. Unlike the other phase handlers, it applies on any machine where
	/// online-or-offline mode is enabled, but only the master marks the table for publishing.
	/// </summary>
	[PunRPC]
	public void RPC_PlayerLevelLoaded(int netPlayerId)
	{
		bool playerUpdated = false;

		bool networkInitialise = NetManager.isMasterClient;

		if (NetManager.NetOfflineAndOnlineModeEnabled())
		{
			foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
			{
				if (netPlayerState.PlayerId == netPlayerId && netPlayerState.Loaded == false)
				{
					playerUpdated = true;
					netPlayerState.Loaded = true;

					if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
					{
						// get some profiling timer;
						uint levelLoadTimer = NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted;
						DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "RX -- RPC_PlayerLevelLoaded - ID=[{0}] NetviewID = [{1}] LevelLoadTime =[{2}] tsNow = [{3}] tsStart=[{4}]", netPlayerId, netPlayerState.NetView, DisplayTimeInMSAsFloat(levelLoadTimer), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
					}

					NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "RX -- RPC_PlayerLevelLoaded - UPDATE - ID=[{0}]:[{1}]", netPlayerId, netPlayerState.NetView);
				}
			}

		}

		// A duplicate report leaves playerUpdated false and causes no extra property write.
		if (networkInitialise && playerUpdated)
		{
			m_updatePlayerStateCustomProperty |= networkInitialise;
		}
	}

#endregion

#region SpawnedLevel

	/// <summary>
	/// True when the local player's slot shows PlayerSpawning; used by the resend loop.
	/// </summary>
	public bool CheckPlayerLevelSpawned()
	{
		bool playerFlag = false;

		PhotonPlayer localPlayer = PhotonNetwork.player;

		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId == localPlayer.ID && netPlayerState.PlayerSpawning == true)
			{
				playerFlag = true;
				break;
			}
		}

		return playerFlag;
	}

	/// <summary>
	/// Same flow as SendPlayerLevelLoadedComplete, for the spawn phase and the LevelSpawned state.
	/// </summary>
	public void SendPlayerSpawningFinished()
	{
		// Get the Local Player
		PhotonPlayer localPlayer = PhotonNetwork.player;

		// Only Proceed if online and connected
		if (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.ConnectionDetailed == NetPeerState.Joined)
		{
			if (NetManager.offlineMode|| NetManager.isMasterClient)
			{
				// Local Machine
				RPC_PlayerSpawningFinished(localPlayer.ID);

				m_playerLoadingState = NetRoomManager.NetLoadingState.LevelSpawned;
			}
			else
			{
				if (m_netView != null)
				{
					// Skips a second send while LevelSpawned is already recorded and a resend is
					// armed; DUOUpdate zeroes the deadline when it wants a resend.
					if (m_playerLoadingState == NetLoadingState.LevelSpawned && m_resendLoadingStateTimeout != 0)
					{
						// don't send twice
					}
					else
					{
						// get some profiling timer;
						if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
						{
							DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "TX -- SendPlayerSpawningFinished - Player ID [{0}]", localPlayer.ID);
						}
						NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "CL -- TX -- RPC_PlayerSpawningFinished --------- ID=[{0}]", localPlayer.ID);

						if (!NetConfig.NetForceClientLoadingRPCError)
						{
							// from a local client
							m_netView.RPC("RPC_PlayerSpawningFinished", NetTargets.MasterClient, localPlayer.ID);
						}

						m_playerLoadingState = NetRoomManager.NetLoadingState.LevelSpawned;
                        m_resendLoadingStateTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_resendLoadingStateTime;

						NetManager.CriticalMessageNeedToSendNow();
					}
				}
				else
				{
					Debug.LogErrorFormat(this, "SetPlayerSpawningFinished : NetView component missing from {0}", gameObject.name);
				}
			}
		}
	}

	/// <summary>
	/// Runs on the master or offline only. It flips PlayerSpawning from false to true for the
	/// matching slot and marks the table dirty only when something changed.
	/// </summary>
	[PunRPC]
	public void RPC_PlayerSpawningFinished(int netPlayerId)
	{
		bool playerUpdated = false;

		bool networkInitialise = NetManager.offlineMode || NetManager.isMasterClient;

		if (networkInitialise)
		{
			foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
			{
				if (netPlayerState.PlayerId == netPlayerId && netPlayerState.PlayerSpawning == false)
				{
					playerUpdated = true;
					netPlayerState.PlayerSpawning = true;

					if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
					{
						// get some profiling timer;
						uint levelLoadTimer = NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted;
						DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "RX -- RPC_PlayerSpawningFinished - ID=[{0}] NetviewID = [{1}] LevelLoadTime =[{2}] tsNow = [{3}] tsStart = [{4}]", netPlayerId, netPlayerState.NetView, DisplayTimeInMSAsFloat(levelLoadTimer), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
					}

					NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "RX -- RPC_PlayerSpawningFinished - UPDATE - ID=[{0}]:[{1}]", netPlayerId, netPlayerState.NetView);
				}
			}
			if (networkInitialise && playerUpdated)
			{
				m_updatePlayerStateCustomProperty |= networkInitialise;
			}
		}
	}

#endregion

#region UnLoadedLevel

	/// <summary>
	/// True when the local player's slot shows Unloaded; used by the resend loop.
	/// </summary>
	public bool CheckPlayerLevelUnlLoaded()
	{
		bool playerFlag = false;

		PhotonPlayer localPlayer = PhotonNetwork.player;

		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId == localPlayer.ID && netPlayerState.Unloaded == true)
			{
				playerFlag = true;
				break;
			}
		}

		return playerFlag;
	}

	/// <summary>
	/// Unlike the other Send methods, this one has no online or Joined check. It always records the
	/// unload time relative to load start before branching.
	/// </summary>
	public void SendPlayerLevelUnLoaded()
	{
		// Get the Local Player
		PhotonPlayer localPlayer = PhotonNetwork.player;

		bool networkInitialise = NetManager.offlineMode || NetManager.isMasterClient;

		// Calling this before SetLevelLoadingTimer measures from the previous start value.
		m_levelUnloadingFinished = NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted;

		if (networkInitialise)
		{
			// Local Machine
			RPC_PlayerLevelUnLoaded(localPlayer.ID);

			m_playerLoadingState = NetRoomManager.NetLoadingState.LevelUnloaded;
		}
		else
		{
			if (m_netView != null)
			{
				// Duplicate guard, the same as in the other Send methods, for the LevelUnloaded
				// state.
				if (m_playerLoadingState == NetLoadingState.LevelUnloaded && m_resendLoadingStateTimeout != 0)
				{
				}
				else
				{
					if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
					{
						// get some profiling timer;
						uint levelLoadTimer = NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted;
						DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "TX -- SendPlayerLevelUnLoaded - Player ID [{0}] LevelLoadTime =[{1}] tsNow = [{2}] tsStart=[{3}]", localPlayer.ID, DisplayTimeInMSAsFloat(levelLoadTimer), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
					}
					NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "CL -- TX -- RPC_PlayerLevelUnLoaded --------- ID=[{0}]", localPlayer.ID);

					if (!NetConfig.NetForceClientLoadingRPCError)
					{
						// from a local client
						m_netView.RPC("RPC_PlayerLevelUnLoaded", NetTargets.MasterClient, localPlayer.ID);
					}

					m_playerLoadingState = NetRoomManager.NetLoadingState.LevelUnloaded;
                    m_resendLoadingStateTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_resendLoadingStateTime;
					NetManager.CriticalMessageNeedToSendNow();
				}
			}
			else
			{
				Debug.LogErrorFormat(this, "SetPlayerLevelLoadedComplete : NetView component missing from {0}", gameObject.name);
			}
		}
	}

	/// <summary>
	/// Runs on the master or offline only. It flips Unloaded from false to true for the matching
	/// slot and marks the table dirty on change.
	/// </summary>
	[PunRPC]
	public void RPC_PlayerLevelUnLoaded(int netPlayerId)
	{
		bool playerUpdated = false;

		bool networkInitialise = NetManager.offlineMode || NetManager.isMasterClient;
		if (networkInitialise)
		{
			foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
			{
				if (netPlayerState.PlayerId == netPlayerId && netPlayerState.Unloaded == false)
				{
					playerUpdated = true;
					netPlayerState.Unloaded = true;

					if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
					{
						// get some profiling timer;
						uint levelLoadTimer = NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted;
						DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "RX -- RPC_PlayerLevelUnLoaded - ID=[{0}] NetviewID = [{1}] LevelLoadTime =[{2}] tsNow = [{3}] tsStart=[{4}]", netPlayerId, netPlayerState.NetView, DisplayTimeInMSAsFloat(levelLoadTimer), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
					}

					NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "RX -- RPC_PlayerLevelUnLoaded - UPDATE - ID=[{0}]:[{1}]", netPlayerId, netPlayerState.NetView);
				}
			}
		}

		if (networkInitialise && playerUpdated)
		{
			m_updatePlayerStateCustomProperty |= networkInitialise;
		}
	}

#endregion

#region RPC READY State

	/// <summary>
	/// Gate for sending RPCs and serialised state. Online, once NetRoomGameView reports
	/// BeenInOnlineSafeHouse, it returns false until the local slot shows PlayerRpcReady. In every
	/// other case it returns true.
	/// </summary>
	public bool NetworkReadyForRpcAndSerialisation()
	{
		if (NetManager.NetOnlineMode && NetRoomGameView.Instance.BeenInOnlineSafeHouse)
		{
			// Check the ready state and to make sure we don't send incorrectly
			if (!Instance.CheckPlayerRpcReady())
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// True when the local player's slot shows PlayerRpcReady; used by the resend loop and the gate
	/// above.
	/// </summary>
	public bool CheckPlayerRpcReady()
	{
		bool playerFlag = false;

		PhotonPlayer localPlayer = PhotonNetwork.player;

		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId == localPlayer.ID && netPlayerState.PlayerRpcReady == true)
			{
				playerFlag = true;
				break;
			}
		}

		return playerFlag;
	}

	/// <summary>
	/// Same shape as the spawning check, for PlayerRpcReady, including the timer reset on success.
	/// </summary>
	public bool CheckAllPlayersRpcReady()
    {
        CheckForUserForceNetworkError();

		bool allPlayerLoaded = true;
		uint levelLoadTime = (NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted) - m_levelUnloadingFinished;

		if (m_levelLoadingTimeoutActive == true &&  levelLoadTime > m_levelLoadingTimeout)
		{
			Debug.LogError("CheckAllPlayersRpcReady: Timeout Condition been Hit!!!");

			NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "CheckAllPlayersRpcReady: RPCREADY : Timeout");

			// By this phase every earlier one should be done, so all phase flags are checked.
			ForcePlayersTimeoutCleanup();

			return allPlayerLoaded;
		}

		int numPlayersInPlay = 0;

		foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
		{
			if (netPlayerState.PlayerId != -1 && netPlayerState.NetView != -1)
			{
				numPlayersInPlay++;
			}

			// Quit slots do not block readiness, and free slots with PlayerId -1 are ignored.
			if (netPlayerState.PlayerId != -1 && netPlayerState.PlayerRpcReady == false && netPlayerState.PlayerQuit == false)
			{
				allPlayerLoaded = false;
			}
		}

		if (numPlayersInPlay <= 1 || allPlayerLoaded == true)
        {
			if (m_levelUnloadingFinished != 0)
			{
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "CheckAllPlayersRpcReady - ONLY LOADING -- Spawning Time = [{0}] tsNow = [{1}] tsStart=[{2}]", DisplayTimeInMSAsFloat(levelLoadTime), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
				}
			}
			else
			{
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "CheckAllPlayersRpcReady - WITH UNLOADING -- Spawning Time = [{0}] tsNow = [{1}] tsStart=[{2}]", DisplayTimeInMSAsFloat(levelLoadTime), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
				}
			}

			ResetLevelLoadingTimer(false);

			return true;
		}

		return allPlayerLoaded;
    }

	/// <summary>
	/// Same flow as SendPlayerLevelLoadedComplete, for the RPC-ready phase and the LevelRpcReady
	/// state.
	/// </summary>
	public void SendPlayerRpcReady()
	{
		// Get the Local Player
		PhotonPlayer localPlayer = PhotonNetwork.player;

		// Only Proceed if online and connected
		if (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.ConnectionDetailed == NetPeerState.Joined)
		{
			if (NetManager.offlineMode || NetManager.isMasterClient)
			{
				// Local Machine
				RPC_PlayerRpcReady(localPlayer.ID);

				m_playerLoadingState = NetRoomManager.NetLoadingState.LevelRpcReady;
			}
			else
			{
				if (m_netView != null)
				{
					if (m_playerLoadingState == NetLoadingState.LevelRpcReady && m_resendLoadingStateTimeout != 0)
					{
						// don't send twice
					}
					else
					{
						// get some profiling timer;
						if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
						{
							DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "TX -- SendPlayerRpcReady - Player ID [{0}]", localPlayer.ID);
						}

						NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "CL -- TX -- RPC_PlayerRpcReady --------- ID=[{0}]", localPlayer.ID);

						if (!NetConfig.NetForceClientLoadingRPCError)
						{
							// from a local client
							m_netView.RPC("RPC_PlayerRpcReady", NetTargets.MasterClient, localPlayer.ID);
						}

						m_playerLoadingState = NetRoomManager.NetLoadingState.LevelRpcReady;
                        m_resendLoadingStateTimeout = NetTimeManager.Instance.GetLocalTimeInMS() + m_resendLoadingStateTime;
						NetManager.CriticalMessageNeedToSendNow();
					}
				}
				else
				{
					Debug.LogErrorFormat(this, "SendPlayerRpcReady : NetView component missing from {0}", gameObject.name);
				}
			}
		}
	}

	/// <summary>
	/// Runs on the master or offline only. It flips PlayerRpcReady from false to true for the
	/// matching slot and marks the table dirty on change.
	/// </summary>
	[PunRPC]
	public void RPC_PlayerRpcReady(int netPlayerId)
	{
		bool playerUpdated = false;

		bool networkInitialise = NetManager.offlineMode || NetManager.isMasterClient;

		if (networkInitialise)
		{
			foreach (NetRoomManager.NetPlayerState netPlayerState in m_networkPlayerStateView)
			{
				if (netPlayerState.PlayerId == netPlayerId && netPlayerState.PlayerRpcReady == false)
				{
					playerUpdated = true;
					netPlayerState.PlayerRpcReady = true;

					if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
					{
						// get some profiling timer;
						uint levelLoadTimer = NetTimeManager.Instance.GetLocalTimeInMS() - m_levelLoadingStarted;
						DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "RX -- RPC_PlayerRpcReady - ID=[{0}] NetviewID = [{1}] LevelLoadTime =[{2}] tsNow = [{3}] tsStart = [{4}]", netPlayerId, netPlayerState.NetView, DisplayTimeInMSAsFloat(levelLoadTimer), NetTimeManager.Instance.GetLocalMachineTimeStamp(), m_tslevelLoadingStarted);
					}
					NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "RX -- RPC_PlayerRpcReady - UPDATE - ID=[{0}]:[{1}]", netPlayerId, netPlayerState.NetView);
				}
			}

			if (networkInitialise && playerUpdated)
			{
				m_updatePlayerStateCustomProperty |= networkInitialise;
			}
		}
	}

#endregion

	/// <summary>
	/// Values set in this class: LevelUnloaded by SetLevelLoadingTimer and SendPlayerLevelUnLoaded;
	/// LevelLoaded, LevelSpawned and LevelRpcReady by the matching Send methods; LevelFinished and
	/// LevelFailed by ResetLevelLoadingTimer.
	/// </summary>
	private enum NetLoadingState
	{
		LevelUnloading,
		LevelUnloaded,
		LevelLoaded,
		LevelSpawned,
		LevelFinished,
		LevelRpcReady,

		LevelFailed,
	}

	/// <summary>
	/// Starts a level change. It arms the 70-second timeout from now, clears the unload offset and
	/// finish logging, clears OnlineFailedLoadLevel, sets the local phase back to LevelUnloaded and
	/// zeroes the resend count. The resend deadline itself is not touched.
	/// </summary>
	public void SetLevelLoadingTimer()
	{
		m_levelLoadingTimeoutActive = true;
		m_levelLoadingStarted = NetTimeManager.Instance.GetLocalTimeInMS();
		m_levelLoadingTimeout = m_maxLevelLoadingTimeout;
		m_levelUnloadingFinished = 0;
		m_allPlayerLoadingDetected = false;
		m_tslevelLoadingStarted = NetTimeManager.Instance.GetLocalMachineTimeStamp();

		// Recorded so the disconnect pass can tell whether a quit player was the master that began
		// this load.
		m_masterClientWhoStartedLoad = NetManager.masterClientID;
		OnlineFailedLoadLevel = false;

		m_playerLoadingState = NetRoomManager.NetLoadingState.LevelUnloaded;
        m_resendLoadingStateCount = 0;
    }

	/// <summary>
	/// Stops the timeout and clears the unload offset, then sets the phase to LevelFailed or
	/// LevelFinished. DUOUpdate resends only while the timeout is active, so this also ends
	/// resending on this machine.
	/// </summary>
	public void ResetLevelLoadingTimer(bool failed)
	{
		m_levelLoadingTimeoutActive = false;
		m_levelLoadingTimeout = 0;
		m_levelUnloadingFinished = 0;

		if (failed)
		{
			m_playerLoadingState = NetRoomManager.NetLoadingState.LevelFailed;
		}
		else
		{
			m_playerLoadingState = NetRoomManager.NetLoadingState.LevelFinished;
		}
	}

    /// <summary>
    /// Checks every pad for a NetworkPull press while online and connected to the game server. If a
    /// NetDisconnectUI exists, it shows the generic network error and disconnects. Called every
    /// frame and at the start of each all-players check.
    /// </summary>
    internal void CheckForUserForceNetworkError()
    {
        // Check for input and display INFO NOTIFICATION 
        if (NetManager.NetOnlineMode && NetManager.isConnectedToGamerServer && UI_Controls_Helper.GetButtonAnyPad(PlayerControls.ActionMapEntry.NetworkPull, PlayerControls.ActionType.Pressed, true))
        {
            NetDisconnectUI footerui = GameObject.FindObjectOfType<NetDisconnectUI>();
            if (footerui != null)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetClientDisconnect))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetClientDisconnect, "NetManager.Update -- Force Network Disconnect !!!!");
                }
                footerui.ShowNotificationAndDisconnect(LocalisationSystem.GetText(LocalisationID.NETWORK_GENERICERROR));
            }
        }    
    }

	    /// <summary>
	    /// Lets TypeDescriptor turn a NetPlayerState into one comma-separated line and back. Both
	    /// sides use the field order ready, id, quit, view, unloaded, loaded, spawning, rpcready,
	    /// so changing one side requires changing the other.
	    /// </summary>
	    public class NetPlayerStateConverter : TypeConverter
	    {
		    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		    {
			    if (sourceType == typeof(string))
			    {
				    return true;
			    }
			    return base.CanConvertFrom(context, sourceType);
		    }
		 
		    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		    {
			    if (value is string)
			    {
				    // Exactly eight fields are expected. Fewer throw IndexOutOfRangeException, and
				    // unparseable text throws FormatException, both of which reach the restore in
				    // the NetPlayerStateMapping setter. bool values are written as True or False,
				    // which bool.Parse reads back.
				    var args = ((string)value).Split(new[] {','});

				    return new NetRoomManager.NetPlayerState(bool.Parse(args[0]), Int32.Parse(args[1]), bool.Parse(args[2]), Int32.Parse(args[3]), bool.Parse(args[4]), bool.Parse(args[5]), bool.Parse(args[6]), bool.Parse(args[7]));
			    }
			    return base.ConvertFrom(context, culture, value);
		    }
		 
		    /// <summary>
		    /// Any destination type other than string falls through to the base converter.
		    /// </summary>
		    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		    {
			    if (destinationType == typeof(string))
			    {
				    return ((NetRoomManager.NetPlayerState)value).PlayerReady + "," +  ((NetRoomManager.NetPlayerState)value).PlayerId + "," +  ((NetRoomManager.NetPlayerState)value).PlayerQuit + "," +  ((NetRoomManager.NetPlayerState)value).NetView + "," +  ((NetRoomManager.NetPlayerState)value).Unloaded + "," +  ((NetRoomManager.NetPlayerState)value).Loaded + "," +  ((NetRoomManager.NetPlayerState)value).PlayerSpawning + "," +  ((NetRoomManager.NetPlayerState)value).PlayerRpcReady;
			    }
			        return base.ConvertTo(context, culture, value, destinationType);
		    }
	    }
	    /// <summary>
	    /// One slot of the table: a player's Photon ID and view ID, a ready flag, a quit flag and
	    /// one flag per loading phase.
	    /// </summary>
	    [TypeConverter(typeof(NetPlayerStateConverter))]
	    public class NetPlayerState
	    {
		    /// <summary>
		    /// Argument order matches the serialised field order, not the order of the backing
		    /// fields.
		    /// </summary>
		    public NetPlayerState(bool ready, int id, bool quit, int netView, bool unloaded, bool loaded, bool spawning, bool rpcready)
		    {
			    m_playerId = id;
			    m_playerNetView = netView;
			    m_readyState = ready;
			    m_playerQuit = quit;

			    m_prevLevelUnloaded = unloaded;
			    m_newLevelLoaded = loaded;

			    m_playerSpawning = spawning;
			    m_playerRpcReady = rpcready;
		    }

		    	// ready check
		    private bool m_readyState;

		    // player id
		    private int m_playerId;
		    private bool m_playerQuit;
		    private int m_playerNetView;
		    private bool m_prevLevelUnloaded;
		    private bool m_newLevelLoaded;

		    private bool m_playerSpawning;
		    private bool m_playerRpcReady;

		    /// <summary>
		    /// The default is a free slot, with both IDs -1 and every flag false;
		    /// FindFreePlayerStateSlot looks for this state.
		    /// </summary>
		    public NetPlayerState()
			    : this(false, -1, false, -1, false, false, false, false)
		    {
		    }

		    public bool PlayerReady { get { return m_readyState; } set { m_readyState = value; } }

		    public int PlayerId { get { return m_playerId; } set { m_playerId = value; } }
		    public bool PlayerQuit { get { return m_playerQuit; } set { m_playerQuit = value; } }

			public int NetView { get { return m_playerNetView; } set { m_playerNetView = value; } }
			public bool Unloaded { get { return m_prevLevelUnloaded; } set { m_prevLevelUnloaded = value; } }
			public bool Loaded { get { return m_newLevelLoaded; } set { m_newLevelLoaded = value; } }

			public bool PlayerSpawning { get { return m_playerSpawning; } set { m_playerSpawning = value; } }
			public bool PlayerRpcReady { get { return m_playerRpcReady; } set { m_playerRpcReady = value; } }
	    }

		/// <summary>
		/// An entry of the room list shown in the debug panel. AddNetPlayer and RemoveNetPlayer
		/// pass its view ID to SetPlayerReadyState, which applies it to the slot table.
		/// </summary>
		public class NetPhotonPlayer
		{
			public NetPhotonPlayer(string name, int id, int viewId, bool local, bool master)
			{
				m_playerName = name;
				m_playerId = id;
				m_playerViewId = viewId;
				m_playerIsLocal = local;
				m_playerIsMaster = master;
			}

			// player name
			private string m_playerName;
			// player id
			private int m_playerId;
			// player view id
			private int m_playerViewId;
			// am i this player
			private bool m_playerIsLocal;
			// is this player the master client
			private bool m_playerIsMaster;

			public string PlayerName { get { return m_playerName; } set { m_playerName = value; } }
			public int PlayerId { get { return m_playerId; } set { m_playerId = value; } }
			public int PlayerViewId { get { return m_playerViewId; } set { m_playerViewId = value; } }

			public bool IsLocal { get { return m_playerIsLocal; } set { m_playerIsLocal = value; } }
			public bool IsMaster { get { return m_playerIsMaster; } set { m_playerIsMaster = value; } }
	    }
}
