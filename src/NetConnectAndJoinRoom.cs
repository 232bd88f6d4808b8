/*
 * Manages the Photon connection as a single scene object: it builds the application version,
 * reconnects from its update tick, and joins, creates or leaves rooms. Joining by name or at
 * random goes through AttemptJoinRoom or JoinRandomRoomUsingFilter. CreateAndJoinRoom picks a free
 * room name and creates it with retries. When a room cannot be made or joined, the code falls back
 * to NetDisconnectUI notifications. The leave methods set m_autoConnect and m_connectInUpdate so
 * that DUOUpdate calls ConnectUsingSettings again. Photon callbacks then continue the flow: master
 * to lobby or random join, random join failure to room creation, lobby join back to room creation
 * after a leave, and room join to a new unique game ID.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using Photon;
using SelvaTra.Diagnostic;
using System.Collections.Generic;

// NetConnectAndJoinRoom handles the network connection, all connection set up and all
// handling of time outs etc

public class NetConnectAndJoinRoom : NetPhotonSendMonoMessageTargetGenericDeterministicUpdateObject {

    /// <summary>
    /// Set once in Start as "major.minor" and passed to ConnectUsingSettings.
    /// </summary>
    private string m_applicationVersion;

    /// <summary>
    /// The attempt cap shared by CreateAndJoinRoom and JoinRandomRoomUsingFilter.
    /// </summary>
    private const int m_joinRoomRetryAttempts = 5;
    /// <summary>
    /// The number of one-second waits per failed create attempt while the client is not connected
    /// to the name and master servers.
    /// </summary>
    private const int m_masterAndNameServerRetryAttempts = 5;
	/// <summary>
	/// Set by the leave methods. OnJoinedLobby reads it once to decide whether to create a room
	/// again, then clears it.
	/// </summary>
	private bool m_leftRoomInGame;
	private bool m_gameInviteRequest = false;
	private bool m_gameInviteFailed = false;
    
    public byte m_version_minor                     = 0;            // Change if not using Unity Dev Console network debug facilities
    public byte m_version_major                     = 9;            // Change between daily drops with new features
    public byte m_lobbyVersion                      = 100;            // DO NOT TOUCH. Forcing all platforms to the same version

    /// <summary>
    /// Only DoUpdate is true, so DUOUpdate is the only tick this object gets from its base class.
    /// </summary>
    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }
    public override bool DoUpdate { get { return true; } }

    public string NetApplicationVersion()
    {
        return m_applicationVersion;
    }

    public static NetConnectAndJoinRoom Instance
    {
        get { return m_instance; }
    }

    // Unity ------------------
    protected override void Awake()
    {
        base.Awake();

        // Enforces a single instance. A second copy in a scene throws from Awake, after base.Awake
        // has already run.
        if (m_instance != null)
        {
            throw new System.Exception("You cannot have multiple managers");
        }
        m_instance = this;
    }

    protected override void Start()
    {
        base.Start();

        // The string is fixed here from the inspector values. The increment of m_version_major
        // further down does not change it, so with the defaults it is "9.0".
        m_applicationVersion = m_version_major + "." + m_version_minor;

        // The lobby is joined automatically on connect. Scene sync is left off here and is turned
        // off again after each room creation.
        NetManager.autoJoinLobby = true;
        NetManager.automaticallySyncScene = false;

        // In non-debug builds the field is bumped after the version string has been built, so only
        // later readers of m_version_major and the log see the new number.
        if (!Debug.isDebugBuild)
        {
            m_version_major++;
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom:Start : m_version_major={0}", m_version_major);
            }
        }
    }

	public bool GameInviteRequest
	{
		get { return m_gameInviteRequest; }
		set { m_gameInviteRequest = value; }
	}
	
	public string GameInviteRoomName
	{
		get { return m_gameInviteRoomName; }
		set { m_gameInviteRoomName = value; }
	}
	
	public bool GameInvitedFailed
	{
		get { return m_gameInviteFailed; }
		set { m_gameInviteFailed = value; }	
	}
	
	/// <summary>
	/// Returns whether the join request was issued; the join itself completes later through Photon
	/// callbacks. An invite sets the invite fields first, so failure handling and later code know
	/// which room was requested.
	/// </summary>
	public bool AttemptJoinRoom(string roomName, bool fromInvite)
    {
		if(fromInvite)
		{
			GameInviteRequest = true;
			GameInviteRoomName = roomName;
			GameInvitedFailed = false;
		}
		
        bool result = false;
        // An empty name means any room. A null name throws here, because Equals is called on it.
        if (roomName.Equals(string.Empty))
        {
            result = NetManager.JoinRandomRoom();
            if (result == false)
            {
                Debug.LogWarningFormat("AttemptJoinRoom@ failed to join room!! Investigate");
            }
        }
        else
        {
            result = NetManager.JoinRoom(roomName);
            if (result == false)
            {
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
	            {
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom.AttemptJoinRoom: Failed to Join={0}", roomName);
				}
                Debug.LogWarningFormat("AttemptJoinRoom@ failed to join room {0} !!", roomName);
				
				// Only invite joins tell the player about a failure. They clear the pending invite
				// and disconnect through NetDisconnectUI. Without that UI object, the invite state
				// is left set and only an error is logged.
				if(fromInvite)
				{
					if(DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
					{
						DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetConnectAndJoinRoom.AttemptJoinRoom: Failed to Join Room Notification");					
					}
					
					NetDisconnectUI disconnectUI = FindObjectOfType<NetDisconnectUI>();
                    if (disconnectUI != null)
                    {
						GameInviteRequest = false;
						GameInviteRoomName = string.Empty;
						
						if(DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
						{
							DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetConnectAndJoinRoom.AttemptJoinRoom: Failed to Join Room Notification");
						}
                        disconnectUI.ShowNotificationAndDisconnect(LocalisationSystem.GetText(LocalisationID.NETWORK_FAILED_TO_CREATEJOIN_ROOM));
                    }
                    else
                    {
                        Debug.LogErrorFormat("NetCOnnectAndJoinRoom.AttemptJoinRoom: - Failed to find NetDisconnectUI");
                    }
				}
            }
            else {
				if(DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.CustomGameInvite))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "NetConnectAndJoinRoom.AttemptJoinRoom: Joined from Invite == {0}", roomName);
				}
			}
        }
        return (result);
    }

    /// <summary>
    /// Uses the login name as the base of the room name.
    /// </summary>
    public string CreateAndJoinRoom( int roomNumber = 1)
    {
        return CreateAndJoinRoom( NetGaeLoginManager.Instance.GetLoginName, roomNumber);
    }

    /// <summary>
    /// Returns the name actually used. It may have a higher number than the one requested if rooms
    /// with the lower names already exist.
    /// </summary>
    public string CreateAndJoinRoom(string roomName, int roomNumber = 1)
    {
        // For example, base "host" with roomNumber 1 gives "host-R1".
        string newRoomName = roomName + "-R" + roomNumber;

        bool recreate = false;

        // Compares against the lobby's cached room list, so a room not yet in that list is not
        // detected here.
        List<NetRoomListManager.NetPhotonRoom> roomList = NetRoomListManager.Instance.GetLobbyRoomList();
        for (int roomListNdx = 0; roomListNdx < roomList.Count; roomListNdx++)
        {
            if (roomList[roomListNdx].GameName.Equals(newRoomName))
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom: Room Already Exist !!! - " + newRoomName);
                }
                recreate = true;
            }
        }
        // Recreate/Re-Attemp
        if (recreate)
        {
            // Recurses with the next number. If "host-R1" and "host-R2" are both listed, the
            // result is "host-R3". Each recursive level does its own creation attempt, and the
            // outer level then only returns the name.
            roomNumber++;
            newRoomName = CreateAndJoinRoom( roomName, roomNumber);
        }
        else // create & join room
        {
            // These are the keys the lobby exposes for filtering. RoomModeType is listed, but no
            // value for it is set in the properties below.
            string[] customRoomPropertiesForLobby = new string[] { NetRoomGameView.CustomProperty.RoomPlayerCount.ToString(), NetRoomGameView.CustomProperty.RoomTierLevel.ToString(), NetRoomGameView.CustomProperty.RoomPlatformType.ToString(), NetRoomGameView.CustomProperty.RoomGameVersion.ToString(), NetRoomGameView.CustomProperty.RoomModeType.ToString(), NetRoomGameView.CustomProperty.RoomLevelName.ToString() };

            int tier = 0;
            // The tier is always 0. The platform and version come from NetConfig, which makes
            // these rooms visible to JoinRandomRoomUsingFilter on the same build.
            ExitGames.Client.Photon.Hashtable roomProperties = new ExitGames.Client.Photon.Hashtable()
            {
                { NetRoomGameView.CustomProperty.RoomTierLevel.ToString(), tier },
                { NetRoomGameView.CustomProperty.RoomPlatformType.ToString(), NetConfig.NetGetPlatformType() },
                { NetRoomGameView.CustomProperty.RoomGameVersion.ToString(), NetConfig.NetGetGameVersion() },
                { NetRoomGameView.CustomProperty.RoomLevelName.ToString(), Helpers.SafeHouseLevelName },
            };

            RoomOptions roomOptions = new RoomOptions();
            // There is room for two players in total.
            roomOptions.MaxPlayers                  = 2;
            roomOptions.CustomRoomPropertiesForLobby = customRoomPropertiesForLobby;
            roomOptions.CustomRoomProperties = roomProperties;

            int retry4CreateRoom = 0;
            // The counter is post-incremented, so a success on the first try leaves it at 1. Five
            // failures end the loop with it at 6.
            while (retry4CreateRoom++ < m_joinRoomRetryAttempts)
            {
                bool result = PhotonNetwork.CreateRoom(newRoomName, roomOptions, null);

                // The NetForceCreateJoinError debug flag sends even a successful CreateRoom call
                // down the retry path.
                if ((result == false) || NetConfig.NetForceCreateJoinError)
                {
                    Debug.LogWarningFormat("CreateAndJoinRoom: Room Created Failed !!! - {0} - Retry = {1}", newRoomName, retry4CreateRoom);
                }
                else if (result == true)
                {
                    Debug.LogFormat("CreateAndJoinRoom: Room Created. !!! - {0} - Retry = {1}", newRoomName, retry4CreateRoom);
                    break;
                }
                // After a failed attempt, this waits for the name and master server connection, up
                // to five times per attempt.
                int retryCount = 0;
                while (NetManager.isConnectedToNameAndMasterServer == false)
                {
                    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetClientDisconnect))
                    {
                        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetClientDisconnect, "CreateAndJoinRoom[%d]: Thread Sleep time", retryCount);
                    }
                    // This blocks the calling thread for one second. Service() is then pumped by
                    // hand, because Photon's normal update does not run while this method is
                    // holding the thread.
                    System.Threading.Thread.Sleep(1000);
                    PhotonNetwork.networkingPeer.Service();

                    retryCount++;
                    if (retryCount >= m_masterAndNameServerRetryAttempts)
                    {
                        break;
                    }
                }
            }
            // The limit is compared with the counter after the loop. After five failures the
            // counter is 6, so the player is told and sent back to the safe house.
            if (retry4CreateRoom >= m_joinRoomRetryAttempts)
            {
                NetDisconnectUI disconnectUI = FindObjectOfType<NetDisconnectUI>();
                if (disconnectUI != null)
                {
                    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetClientDisconnect))
                    {
                        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetClientDisconnect, "CreateAndJoinRoom: Force Notification");
                    }
                    disconnectUI.ShowNotificationReturnSafeHouse(LocalisationSystem.GetText(LocalisationID.NETWORK_FAILED_TO_CREATEJOIN_ROOM));
                }
                else
                {
                    Debug.LogErrorFormat("CreateAndJoinRoom:Update - Failed to find NetDisconnectUI");
                }
            }
        }
        NetManager.automaticallySyncScene = false;
        return (newRoomName);

    }

    /// <summary>
    /// Returns the result of the last JoinRandomRoom request. A match or a failure is reported
    /// later through Photon callbacks, one of which is OnPhotonRandomJoinFailed.
    /// </summary>
    public bool JoinRandomRoomUsingFilter()
    {
        bool result = false;
        //Get a random game  matching the requested mode, platform and game version.
        ExitGames.Client.Photon.Hashtable desiredMatchingPropteries = new ExitGames.Client.Photon.Hashtable()
        {
            { NetRoomGameView.CustomProperty.RoomModeType.ToString(),1},
            { NetRoomGameView.CustomProperty.RoomPlatformType.ToString(),NetConfig.NetGetPlatformType()},
            { NetRoomGameView.CustomProperty.RoomGameVersion.ToString(),NetConfig.NetGetGameVersion()},
        };

        int retry4JoinRoom = 0;
        // Uses the same post-increment counting as CreateAndJoinRoom, with at most five requests.
        while (retry4JoinRoom++ < m_joinRoomRetryAttempts)
        {
            // The filter asks for mode 1 and the same platform and game version, for rooms with at
            // most two players.
            result = PhotonNetwork.JoinRandomRoom(desiredMatchingPropteries, (byte)MaxPlays.Two);
            if (result == true)
            {
                // Tells the lobby manager that a matchmaking join is in progress.
                NetLobbyManager.Instance.m_WaitingToJoinViaMatchmaking = true;
                Debug.LogWarningFormat("JoinRandomRoomUsingFilter: Joined room using - Retry {0} !!", retry4JoinRoom);
                break;
            }
            Debug.LogWarningFormat("JoinRandomRoomUsingFilter: failed to join room - Retry {0} !!", retry4JoinRoom);
        }

        // The counter reaches 6 when all five requests fail. The player then gets the create/join
        // failure notice and is sent back to the safe house.
        if (retry4JoinRoom >= m_joinRoomRetryAttempts)
        {
            NetDisconnectUI disconnectUI = FindObjectOfType<NetDisconnectUI>();
            if (disconnectUI != null)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetClientDisconnect))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetClientDisconnect, "JoinRandomRoomUsingFilter: Force Notification");
                }
                disconnectUI.ShowNotificationReturnSafeHouse(LocalisationSystem.GetText(LocalisationID.NETWORK_FAILED_TO_CREATEJOIN_ROOM));
            }
            else
            {
                Debug.LogErrorFormat("JoinRandomRoomUsingFilter - Failed to find NetDisconnectUI");
            }

        }

        return (result);
    }
    /// <summary>
    /// Leaves any room first, then puts Photon into offline mode. Both branches set the same value.
    /// </summary>
    internal void OnDisconnectedFromPhoton()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom : OnDisconnectedFromPhoton");
        }

        // This only acts while joining, joined or in the lobby, and in those states it also arms a
        // reconnect.
        ForceLeaveRoom();

        if (NetManager.NetOnlineMode)
        {
            NetConfig.NetOfflineMode    = true;
        }
        else
        {
            NetConfig.NetOfflineMode    = true;
        }
    }

    /// <summary>
    /// Leaves the room without disconnecting or clearing properties. OnJoinedLobby uses
    /// m_leftRoomInGame to recreate a room when offline mode is set.
    /// </summary>
    public void JustLeaveRoom()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom : JustLeaveRoom : NetPeerState = {0}", NetManager.ConnectionDetailed);
        }
        // We only have to leave a room if we's joined it or something
        NetPeerState petPeerState = NetManager.ConnectionDetailed;

        // Outside these three peer states the call does nothing, and m_leftRoomInGame stays as it
        // was.
        if ((petPeerState == NetPeerState.Joining) || (petPeerState == NetPeerState.Joined) || (petPeerState == NetPeerState.JoinedLobby))
        {
            m_leftRoomInGame = true;
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.LeaveRoom();
            }
        }
    }

    /// <summary>
    /// A full teardown: leave the room, clear the room's custom properties, disconnect, drop to
    /// offline if online, then arm the reconnect in DUOUpdate.
    /// </summary>
    public void ForceLeaveRoom()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom : ForceLeaveRoom : NetPeerState = {0}", NetManager.ConnectionDetailed);
        }
        // We only have to leave a room if we's joined it or something
        NetPeerState petPeerState = NetManager.ConnectionDetailed;

        if ((petPeerState == NetPeerState.Joining) || (petPeerState == NetPeerState.Joined) || (petPeerState == NetPeerState.JoinedLobby))
        {
            m_leftRoomInGame = true;
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.LeaveRoom();
            }

            // Properties are cleared before Disconnect, so the next room does not start with stale
            // values.
            NetRoomGameView.Instance.ClearCustomProperties();
            PhotonNetwork.Disconnect();

            // SetNetOfflineMode also marks the online/offline choice as made and tells Steam
            // invites the lobby was left.
            if (NetManager.NetOnlineMode)
            {
                NetConfig.SetNetOfflineMode();
            }

            // DUOUpdate reconnects only while NetManager reports online mode and Photon is not
            // connected.
            m_autoConnect = true;
            m_connectInUpdate = true;
        }
    }

    /// <summary>
    /// Unlike ForceLeaveRoom, this also acts when already disconnected or disconnecting. It does
    /// not clear room properties or change the online/offline mode.
    /// </summary>
    public void ForceLeaveRoomFromSafeHouse()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom : ForceLeaveRoomFromSafeHouse : {0}:{1}", NetManager.ConnectionState, NetManager.ConnectionDetailed);
        }
        // We ony want to shut down stuff in safehouse
        NetConnectionState        connectionState      = NetManager.ConnectionState;
        NetPeerState              peerState            = NetManager.ConnectionDetailed;

        // The two switches sort the connection state into not connected and connected. Any other
        // state leaves both flags false, and nothing happens.
        bool notConnectedFunctioning = false;
        switch (connectionState)
        {
            case NetConnectionState.Disconnected: { notConnectedFunctioning = true; break; }
            case NetConnectionState.Disconnecting: { notConnectedFunctioning = true; break; }
        }

        bool isConnectedFunctioning = false;
        switch (connectionState)
        {
            case NetConnectionState.Connecting: { isConnectedFunctioning = true; break; }
            case NetConnectionState.Connected: { isConnectedFunctioning = true; break; }
        }

        // When disconnected, the peer state is ignored. When connecting or connected, it only
        // proceeds if a room or lobby is involved.
        if (notConnectedFunctioning || (isConnectedFunctioning && (peerState == NetPeerState.Joining || peerState == NetPeerState.Joined || peerState == NetPeerState.JoinedLobby)))
        {
            m_leftRoomInGame = true;
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.LeaveRoom();
            }
            // Disconnect is skipped when the connection is already down or going down.
            if (isConnectedFunctioning)
            {
                PhotonNetwork.Disconnect();
            }

            m_autoConnect = true;
            m_connectInUpdate = true;
        }
    }

    /// <summary>
    /// The per-tick reconnect. It fires at most once each time the leave methods set
    /// m_connectInUpdate again.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (NetManager.NetOnlineMode)
        {
            if (m_connectInUpdate && m_autoConnect && !PhotonNetwork.connected)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom : Update : ONLINE : m_connectInUpdate = {0} m_autoConnect = {1} STATE : {2}:{3}", m_connectInUpdate, m_autoConnect, PhotonNetwork.connectionState, PhotonNetwork.connectionStateDetailed);
                }

                // Cleared before connecting, so that later ticks do not start a second connection
                // while this one is still pending.
                m_connectInUpdate = false; // set this to one, so wont try to connect in the update again.

                // The version string decides which clients Photon puts together, so builds with
                // different strings do not meet.
                PhotonNetwork.ConnectUsingSettings(m_applicationVersion);

                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom : Update : Application Version ={0}", m_applicationVersion);
                }
            }
        }
    }

    //----------------------------------------------------------------------------------------------------------------
    public virtual void OnConnectedToMaster()
    {
        // the following method checks if there are any available regions.
        if (PhotonNetwork.networkingPeer.AvailableRegions != null)
        {
            // the PhotonNetwork know your Master Server ("the whereabouts") and should be able to connect.

            Debug.LogWarning("NetConnectAndJoinRoom: List of available regions counts " + PhotonNetwork.networkingPeer.AvailableRegions.Count + ". First: " + PhotonNetwork.networkingPeer.AvailableRegions[0] + " \t Current Region: " + PhotonNetwork.networkingPeer.CloudRegion);
        }

        // After the master server connects, offline mode goes straight to a random room, while
        // online mode first joins the lobby.
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom: OnConnectedToMaster()");
        }
        // Random automatched Room
        if (NetConfig.NetOfflineMode)
        {
            // In offline mode this ends in a local room.
            NetManager.JoinRandomRoom();
        }
        else
        {
            PhotonNetwork.JoinLobby();
        }
    }

    //----------------------------------------------------------------------------------------------------------------
    public virtual void OnPhotonRandomJoinFailed() // photon callback
    {
        // Photon calls this when no random room matched. The fallback creates a room named from
        // the login name, starting at number 1.
        string roomName = CreateAndJoinRoom(1);
        Debug.LogWarning("NetConnectAndJoinRoom: OnPhotonRandomJoinFailed: Create Room " + roomName);

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom: OnPhotonRandomJoinFailed: Create Room " + roomName);
        }
    }

    //----------------------------------------------------------------------------------------------------------------
    // Event
    public void OnJoinedRoom()
    {
        //--- we're only ever going to be a MasterClient in local NETWORK mode
        if (NetManager.offlineMode || ((NetManager.NetOfflineAndOnlineModeEnabled() == true) && (NetManager.isMasterClient == true)))
        {
            // centrally trigger the one-off Unique Game ID assignment as early after joining a room as possible
            string newUniqueGameId = System.Guid.NewGuid().ToString();
            // Only the master client (or offline mode) writes a new GUID into the room, so each
            // room gets one ID from a single source.
            NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.UniqueGameID, newUniqueGameId);
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom: MC -- Unique Game ID - {0}", newUniqueGameId);
            }
        }
    }

    //----------------------------------------------------------------------------------------------------------------
    public void OnJoinedLobby()
    {
        // After a leave, a room is created again only in offline mode. The flag is cleared either
        // way, so this happens once per leave.
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetConnectAndJoinRoom: OnJoinedLobby(). Decide if we need to join Room");
        }
        if (m_leftRoomInGame)
        {
            if (NetConfig.NetOfflineMode)
            {
                Debug.LogWarning("NetConnectAndJoinRoom: OnJoinedLobby(): Going to Create and Join Room.");
                CreateAndJoinRoom(1);
            }
            m_leftRoomInGame = false;
        }
    }
    //----------------------------------------------------------------------------------------------------------------
    public bool m_autoConnect = true;

    /// <summary>
    /// Starts true, so the first online DUOUpdate connects. The leave methods set it to true again.
    /// </summary>
    bool m_connectInUpdate = true;
    /// <summary>
    /// Assigned in Awake and returned by Instance. It is null until Awake has run.
    /// </summary>
    static NetConnectAndJoinRoom m_instance = null;

    /// <summary>
    /// Set by AttemptJoinRoom for invites and cleared when an invite join fails and the UI is
    /// found.
    /// </summary>
    string m_gameInviteRoomName = string.Empty;
}
