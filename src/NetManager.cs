using System;
using ExitGames.Client.Photon;
using Photon;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using Steamworks;

/*
 * Available Settings in PhotonNetwork.PhotonServerSettings / PhotonServerSetting (ScriptableObject) 
    - LogLevel
    - RunInBackground
    - MasterServerAddress (if no custom server address is used)
    - AutoJoinLobby   
    - DevServerAddress / StagingServerAddress / ProductionServerAddress
    - DefaultCloudServer (server index) 
    - PingDuringLobby 
 */

public class NetManager : PhotonGenericDeterministicUpdateObject
{
    #region NetDisconnectCause

    /// <summary>
    /// Values are cast straight from Photon's DisconnectCause by number, so each value must equal
    /// the DisconnectCause member it stands for. Declaration order does not matter. A cause with no
    /// member here is still stored as its bare number.
    /// </summary>
    private enum NetDisconnectCause
    {
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_EXCEPTIONONCONNECT)] ExceptionOnConnect = 1,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_SECURITYEXCEPTIONONCONNECT)] SecurityExceptionOnConnect = 8,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_DISCONNECTBYCLIENTTIMEOUT)] DisconnectByClientTimeout = 9,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_INTERNALRECEIVEEXCEPTION)] InternalReceiveException = 10,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_DISCONNECTBYSERVERTIMEOUT)] DisconnectByServerTimeout = 2,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_DISCONNECTBYSERVERLOGIC)] DisconnectByServerLogic = 3,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_DISCONNECTBYSERVERUSERLIMIT)] DisconnectByServerUserLimit = 0,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_EXCEPTION)] Exception = 4,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_INVALIDREGION)] InvalidRegion = 7,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_MAXCCUREACHED)] MaxCcuReached = 6,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_INVALIDAUTHENTICATION)] InvalidAuthentication = 5,
        [NetDisconnectCauseAttribute(LocalisationID.DISCONNECT_CAUSE_AUTHENTICATIONTICKETEXPIRED)] AuthenticationTicketExpired = 11,
    }

    /// <summary>
    /// Ties each disconnect cause to the localisation ID of its text.
    /// </summary>
    private class NetDisconnectCauseAttribute : System.Attribute
    {
        public NetDisconnectCauseAttribute(LocalisationID localisationID)
        {
            LocalisationID = localisationID;
        }


        public LocalisationID LocalisationID { get; set; }
    }

    #endregion

    /// <summary>
    /// Null means no connect failure has been recorded since the last connect. The two failure
    /// callbacks set it, and it is cleared on connect and after a disconnect is handled.
    /// </summary>
    private NetDisconnectCause? m_lastNetDisconnectCause;

    /// <summary>
    /// Called when the client becomes the master client.
    /// This can happen when a master client leaves the game, 
    /// the second client to connect to the game automatically becomes the master client after the first disconnects.
    /// </summary>
    public delegate void OnBecameMasterClientEventHandler();
    public event OnBecameMasterClientEventHandler OnBecameMasterClient;

    /// <summary>
    /// Triggers whenever a new master client is set
    /// </summary>
    /// <param name="newMasterClient">The new master client</param>
    public delegate void OnNewMasterClientEventHandler(PhotonPlayer newMasterClient);
    public event OnNewMasterClientEventHandler OnNewMasterClient;

    /// <summary>
    /// Identifies host disconnect and some other cases (see PhotonRTSCustomPopupMessageCodes)
    /// </summary>
    public delegate void OnClientDisconnectEventHandler();
    public event OnClientDisconnectEventHandler OnClientDisconnect;

    /// <summary>
    /// These are the last states seen by DUOUpdate, kept only so that it logs each change once.
    /// </summary>
    private static NetConnectionState m_netConnectionState = NetConnectionState.Disconnected;    // This is Photon Network Status
    private static NetPeerState m_netConnectionPeerState;    // This is Photon Network Detailed

    private static NetManager m_instance;

    /// <summary>
    /// A join asked for while still in a room waits here until the client is back on the master server.
    /// </summary>
    private static string m_pendingJoinRoomName;
    private static bool m_pendingJoinRandomRoom;

    #region SingletonMonoBehaviour

    /// <summary>
    /// Of the deterministic update hooks, only Update runs, and it drives DUOUpdate.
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

    public static NetManager Instance
    {
        get
        {
            // No error is logged while quitting, where a missing instance is expected.
            if (m_instance == null && !PersistentScripts.IsApplicationQuitting)
            {
                Debug.LogError("NetManager.Instance: being used before instance has been created (proper instance will be created on PersistentScripts).");
            }
            return m_instance;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // A second manager throws before taking over, so the first one stays the instance.
        // DontDestroyOnLoad keeps it across scene loads.
        if (m_instance != null)
        {
            throw new Exception("You cannot have multiple managers");
        }

        m_instance = this;
        DontDestroyOnLoad(this);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The handler is subscribed while enabled and removed in OnDisable, so the static event
        // never calls a disabled or destroyed manager.
        NetGaeLoginManager.OnLoginSuccess += this.HandleOnLoginSuccess;
    }

    protected override void OnDisable()
    {
        NetGaeLoginManager.OnLoginSuccess -= this.HandleOnLoginSuccess;

        base.OnDisable();
    }

    #endregion // SingletonMonoBehaviour


    private void HandleOnLoginSuccess(object sender, EventArgs args)
    {
        if (!PhotonNetwork.offlineMode)
        {
            Debug.Log("NetManager:HandleOnLogin: Switch Photon Networking - ONLINE");
        }
        else
        {
            Debug.Log("NetManager:HandleOnLogin: Switch Photon Networking - OFFLINE");
        }


        // The command-line log level is applied only after login succeeds.
        PhotonNetwork.logLevel = Bootstrap.CmdLineOptions.NetLogLevel;
        Debug.LogFormat("NetManager: Photon Resend Count = {0}, PhotonNetwork.logLevel = {1}", PhotonNetwork.MaxResendsBeforeDisconnect, PhotonNetwork.logLevel.ToString());
    }

    #region PROPERTIES

    public static NetConnectionState ConnectionState
    {
        // These are plain casts, so NetConnectionState and NetPeerState must keep Photon's
        // numbering.
        get { return (NetConnectionState)PhotonNetwork.connectionState; }
    }

    public static NetPeerState ConnectionDetailed
    {
        get { return (NetPeerState)PhotonNetwork.connectionStateDetailed; }
    }

    public static bool NetOfflineAndOnlineModeEnabled()
    {
        return NetConfig.NetOnlineMode || NetConfig.NetOfflineMode;
    }

    public int GetNumNetworkPlayers()
    {
        return PhotonNetwork.playerList.Length;
    }

    #endregion // PROPERTIES

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Print Photon Networking States
        if (m_netConnectionState != (NetConnectionState)PhotonNetwork.connectionState)
        {
            string mode = NetOfflineMode ? "OFFLINE" : "ONLINE ";
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetManager : {0} : Connect -- {1} <--> {2} :: {3}", mode, m_netConnectionState, PhotonNetwork.connectionState, PhotonNetwork.connectionStateDetailed);
            }
            m_netConnectionState = (NetConnectionState)PhotonNetwork.connectionState;
        }
        if (m_netConnectionPeerState != (NetPeerState)PhotonNetwork.connectionStateDetailed)
        {
            string mode = NetOfflineMode ? "OFFLINE" : "ONLINE ";
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetManager : {0} : Detailed -- {1}  :: {2} <--> {3}", mode, m_netConnectionState, m_netConnectionPeerState, PhotonNetwork.connectionStateDetailed);
            }
            m_netConnectionPeerState = (NetPeerState)PhotonNetwork.connectionStateDetailed;
        }
    }

    #region PhotonCallbackMessages

    public void OnPhotonMaxCccuReached()
    {
        Debug.LogError("NetManager::OnPhotonMaxCccuReached - ERROR");

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPhotonError))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPhotonError, "NetManager::OnPhotonMaxCccuReached - Error: ");
        }
    }

    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        Debug.Log("NetManager::OnMasterClientSwitched --");

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPhotonEvent))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPhotonEvent, "NetManager::OnMasterClientSwitched --");
        }

        // This runs before either event, so NetRoomGameView.Instance must exist whenever the
        // master switches.
        NetRoomGameView.Instance.TransmitNewMasterClientRPC();  // If we know the host has swapped, resend the latest room settings

        // OnBecameMasterClient fires only when the local player is the new master. It fires before
        // OnNewMasterClient, which fires on every switch.
        if (newMasterClient == PhotonNetwork.player && OnBecameMasterClient != null)
        {
            OnBecameMasterClient();
        }

        if (OnNewMasterClient != null)
        {
            OnNewMasterClient(newMasterClient);
        }
    }

    public void OnDisconnectedFromPhoton()
    {
        Debug.Log("NetManager::OnDisconnectedFromPhoton: INFO");

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPhotonEvent))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPhotonEvent, "NetManager::OnDisconnectedFromPhoton");
        }

        NetDisconnectUI ui = FindObjectOfType<NetDisconnectUI>();
        // The popup shows only if a failure cause was recorded since the last connect, so a
        // disconnect without one shows nothing. The text is always the generic error, not the
        // cause's own. The cause is then cleared, so a later disconnect needs a new failure before
        // the popup shows again.
        if (ui != null && m_lastNetDisconnectCause != null)
        {
            ui.ShowNotificationReturnSafeHouse(LocalisationSystem.GetText(LocalisationID.NETWORK_GENERICERROR));
        }

        m_lastNetDisconnectCause = null;
        m_pendingJoinRoomName = null;
        m_pendingJoinRandomRoom = false;
    }

    // Un-usable! --- This is for the connection to the master server (nameserver) only!!!
    public void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        Debug.LogWarningFormat("NetManager::OnFailedToConnectToPhoton: Cause = {0}", cause);

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPhotonEvent))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPhotonEvent, "NetManager::OnFailedToConnectToPhoton: Cause = {0}", cause);
        }

        // Numeric cast; see NetDisconnectCause.
        m_lastNetDisconnectCause = (NetDisconnectCause)cause;
    }

    // This only works until we connect to the NAMESERVER
    public void OnConnectionFail(DisconnectCause cause)
    {
        Debug.LogWarningFormat("NetManager::OnConnectionFail: Cause = {0}", cause);
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPhotonEvent))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPhotonEvent, "NetManager::OnConnectionFail: Cause = {0}", cause);
        }

        m_lastNetDisconnectCause = (NetDisconnectCause)cause;
    }

    // Only clear it here
    public void OnConnectedToPhoton()
    {
        m_lastNetDisconnectCause = null;
    }

    public void OnConnectedToMaster()
    {
        JoinPendingRoom();
    }

    public void OnJoinedLobby()
    {
        JoinPendingRoom();
    }

    private static void JoinPendingRoom()
    {
        if (m_pendingJoinRoomName != null)
        {
            string roomName = m_pendingJoinRoomName;
            m_pendingJoinRoomName = null;
            PhotonNetwork.JoinRoom(roomName);
        }
        else if (m_pendingJoinRandomRoom)
        {
            m_pendingJoinRandomRoom = false;
            PhotonNetwork.JoinRandomRoom();
        }
    }
    #endregion // PhotonCallbackMessages

    // PhotonNetwork Layer

    public static bool offlineMode
    {
        get
        {
            // This isn't Inversus' fault, PhotonNetwork requires both PhotonNetwork.offlineMode && PhotonNetwork.connectedAndReady 
            // to be true in order to be where PhotonNetwork.OnGameMode() is false. So make sure we default to TRUE for offlineMode
            // until it's decided by and then set
            if (NetConfig.MadeOnlineOrOfflineChoice)
            {
                return PhotonNetwork.offlineMode;
            }

            return true;
        }
        // The setter writes straight through to Photon even before the online/offline choice is
        // made, while the getter keeps reporting true until then.
        set { PhotonNetwork.offlineMode = value; }
    }

    public static bool autoJoinLobby
    {
        get { return PhotonNetwork.autoJoinLobby; }
        set { PhotonNetwork.autoJoinLobby = value;}
    }

    public static bool automaticallySyncScene
    {
        get { return PhotonNetwork.automaticallySyncScene; }
        set { PhotonNetwork.automaticallySyncScene = value; }
    }

    public static bool isConnectedToLobbyServer
    {
        get 
        {
            // This includes the connecting and authenticating states, so it is true while still on
            // the way to the master server, not only once in a lobby.
            if (ConnectionDetailed == NetPeerState.JoinedLobby       ||
                ConnectionDetailed == NetPeerState.Authenticating    ||
                ConnectionDetailed == NetPeerState.Authenticated     ||
                ConnectionDetailed == NetPeerState.ConnectingToNameServer ||
                ConnectionDetailed == NetPeerState.ConnectedToNameServer ||
                ConnectionDetailed == NetPeerState.ConnectingToMasterserver ||
                ConnectionDetailed == NetPeerState.ConnectedToMaster)
            {
                return true;
            }
            return false;
        }
    }

    public static bool isConnectedToNameAndMasterServer
    {
        get
        {
            // Only settled states count here; connecting or authenticating gives false.
            if (ConnectionDetailed == NetPeerState.JoinedLobby ||
                ConnectionDetailed == NetPeerState.ConnectedToNameServer ||
                ConnectionDetailed == NetPeerState.ConnectedToMaster)
            {
                return true;
            }
            return false;
        }
    }

    public static bool isConnectedToGamerServer
    {
        get
        {
            // True while the join is still in progress, not only once in the room.
            if (ConnectionDetailed == NetPeerState.Joining ||
                ConnectionDetailed == NetPeerState.Joined)
            {
                return true;
            }
            return false;
        }
    }
    public static bool isMasterClient
    {
        get
        {
            // Any lobby-side state, including connecting, counts as master before Photon is asked.
            if (isConnectedToLobbyServer)
            {
                return true;
            }

            // This isn't Inversus' fault, PhotonNetwork requires both PhotonNetwork.offlineMode && PhotonNetwork.connectedAndReady 
            // to be true in order to be where PhotonNetwork.OnGameMode() is false. So make sure we default to TRUE for isMasterClient
            // until it's decided by NetInstectorsLocal.Awake() and then set


            if (NetConfig.MadeOnlineOrOfflineChoice)
            {
                return PhotonNetwork.isMasterClient;
            }

            return true;
        }
    }

    public static int masterClientID
    {
        get
        {
            // This isn't Inversus' fault, PhotonNetwork requires both PhotonNetwork.offlineMode && PhotonNetwork.connectedAndReady 
            // to be true in order to be where PhotonNetwork.OnGameMode() is false. So make sure we default to TRUE for masterClientID
            // until it's decided by NetInstectorsLocal.Awake() and then set
            if (NetConfig.MadeOnlineOrOfflineChoice)
            {
                // Returns 0 both before the online/offline choice and when Photon has no master
                // client.
                if (PhotonNetwork.masterClient != null)
                {
                    return PhotonNetwork.masterClient.ID;
                }
                return 0;
            }

            return 0;
        }
    }


    public static int ClientActorNr
    {
        get
        {
             // This isn't Inversus' fault, PhotonNetwork requires both PhotonNetwork.offlineMode && PhotonNetwork.connectedAndReady 
            // to be true in order to be where PhotonNetwork.OnGameMode() is false. So make sure we default to TRUE for PhotonNetwork.player 
            // until it's decided by NetInstectorsLocal.Awake() and then set
            if (NetConfig.MadeOnlineOrOfflineChoice)
            {
                // Assumes PhotonNetwork.player exists once the choice is made.
                return PhotonNetwork.player.ID;
            }

            return 0;
        }
    }

    // For communication

    public static void CriticalMessageNeedToSendNow()
    {
        // Sends queued commands now rather than on the next regular dispatch. Does nothing without
        // a peer.
        if (PhotonNetwork.networkingPeer != null)
        {
            Debug.LogFormat("CriticalMessageNeedToSendNow: Causing Message Flush!!!");
            PhotonNetwork.networkingPeer.SendOutgoingCommands();
        }
    }

    public static void StopNetworkMessageWhileLoading(string levelName)
    {
        // This will load the scene and immediately switch networking off it's timer before loading (see LoadLevelIfSynced) and re-enable it after loading is finished
        PhotonNetwork.LoadLevel(levelName);
    }

    public static int AllocateSceneViewID() 
{
        return PhotonNetwork.AllocateSceneViewID();
    }

    public static int AllocateViewID()
    {
        return PhotonNetwork.AllocateViewID();
    }


    // Photon.NetworkPeer layer

    public static int CountOfPlayersOnMaster
    {
        // These counters read networkingPeer without a null check, so a peer must exist.
        get { return PhotonNetwork.networkingPeer.PlayersOnMasterCount; }
    }

    public static int CountOfPlayersInRooms
    {
        get { return PhotonNetwork.networkingPeer.PlayersInRoomsCount; }
    }

    public static int CountOfPlayers
    {
        get { return PhotonNetwork.networkingPeer.PlayersInRoomsCount + PhotonNetwork.networkingPeer.PlayersOnMasterCount; }
    }

    public static int CountOfRooms
    {
        get { return PhotonNetwork.networkingPeer.RoomsCount; }
    }

    public static bool RoomVisibility
    {
        get
        {
            // With no room, the getter reports true and the setter only logs an error.
            if (PhotonNetwork.room != null)
            {
                return PhotonNetwork.room.visible;
            }
            return true;
        }
        set
        {
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.room.visible = value;
            }
            else
            {
                Debug.LogErrorFormat("RoomVisibility: No PhotonNetwork.room !!");
            }
        }
    }

    public static bool RoomOpen
    {
        get
        {
            if (PhotonNetwork.room != null)
            {
                return PhotonNetwork.room.open;
            }
            return true;
        }
        set
        {
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.room.open = value;
            }
            else
            {
                Debug.LogErrorFormat("RoomState: No PhotonNetwork.room !!");
            }
        }
    }

    public static void RoomClosedAndInvisible()
    {
        // The room is closed before it is hidden; RoomOpenAndVisible uses the same order.
        RoomOpen = false;
        RoomVisibility = false;
    }

    public static void RoomOpenAndVisible()
    {
        RoomOpen = true;
        RoomVisibility = true;
    }

    // With Photon matchmaking we are able to re-join 
    public static bool JoinRoom(string roomName)
    {
        // Any current room is left first. Online, the join then waits until the client is back on
        // the master server and true is returned; otherwise the return value is Photon's answer
        // for the join request.
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
            if (!PhotonNetwork.offlineMode)
            {
                m_pendingJoinRoomName = roomName;
                m_pendingJoinRandomRoom = false;
                return true;
            }
        }

        return PhotonNetwork.JoinRoom(roomName);
    }

    public static bool JoinRandomRoom()
    {
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
            if (!PhotonNetwork.offlineMode)
            {
                m_pendingJoinRoomName = null;
                m_pendingJoinRandomRoom = true;
                return true;
            }
        }

        return PhotonNetwork.JoinRandomRoom();
    }


    public static float PingInSeconds
    {
        // Ping is in milliseconds, so 120 ms gives 0.12 s.
        get { return PhotonNetwork.GetPing() * 0.001f; }
    }

    public static double NetworkTime
    {
        get { return PhotonNetwork.time; }
    }

    public static int NetworkTickCount
    {
        get { return SupportClass.GetTickCount(); }
    }


    // straight from networkPEER
    public static float NetServerTime
    {
        get
        {
            // The cast to float keeps about seven significant digits, so near 100000 s the steps
            // are about 8 ms.
            return (float)PhotonNetwork.time;
        }
    }
    // straight from networkPEER
    public static int ServerTimeInMS
    {
        get
        {
            // Offline this is Environment.TickCount, milliseconds since system start. It wraps
            // negative after about 24.9 days and is not comparable with server time.
            if (PhotonNetwork.offlineMode)
                return Environment.TickCount;

            return PhotonNetwork.networkingPeer.ServerTimeInMilliSeconds;
        }
    }



    public static bool NetOnlineMode
    {
        get { return NetConfig.NetOnlineMode; }
    }

    public static bool NetOfflineMode
    {
        get { return NetConfig.NetOfflineMode; }
    }


    /// <summary>
    /// Are we connected to the Master Server (not the name server which we're on as the first connection).
    /// </summary>
    /// <returns></returns>
    public static bool ClientOnMasterServerConnectedAndReady()
    {
        // True only on the master server itself, not the name or game server, and only when Photon
        // is connected and ready.
        if (PhotonNetwork.networkingPeer.Server == ServerConnection.MasterServer && PhotonNetwork.connectedAndReady == true)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Converts our npId back to a string but strips the trailing zeros.
    /// </summary>
    /// <returns></returns>
    public static string NetNpIdToString(byte[] npId)
    {
        // Reads the bytes up to the first zero as UTF-8 and ignores the rest. For example, {0x41,
        // 0x42, 0x00, 0x43} gives "AB". Null, empty or a leading zero gives an empty string.
        if (npId == null)
        {
            return string.Empty;
        }

        if (npId.Length <= 0)
        {
            return string.Empty;
        }

        int actualSize = 0;

        foreach (var singleByte in npId)
        {
            // The count is raised before the check and taken back on the zero. So actualSize is
            // the number of bytes before the first zero, or the full length if there is none.
            actualSize++;
            if (singleByte == 0)
            {
                Debug.LogFormat("NetNpIdToString: Actual Size npId.Length = {0} @ actualSize = {1}", npId.Length, actualSize);
                actualSize--;
                break;
            }
        }

        byte[] output = new byte[actualSize];

        int byteCount = 0;
        // Copies the same prefix, so output is filled exactly.
        foreach (var singleByte in npId)
        {
            if (singleByte == 0)
            {
                break;
            }
            output[byteCount] = singleByte;
            byteCount++;
        }

        return System.Text.Encoding.UTF8.GetString(output);
    }

    // Just a MD5Sum
    public static string GenerateMd5Sum(string strToEncrypt)
    {
        // MD5 gives 16 bytes, and each is padded to two lowercase hex digits (0x0a becomes "0a"),
        // so the result is 32 characters. A null input throws in GetBytes.
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // encrypt bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the encrypted bytes back to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');

    }

    public static string Utf16ToUtf8(string utf16String)
    {
        /**************************************************************
         * Every .NET string will store text with the UTF16 encoding, *
         * known as Encoding.Unicode. Other encodings may exist as    *
         * Byte-Array or incorrectly stored with the UTF16 encoding.  *
         *                                                            *
         * UTF8 = 1 bytes per char                                    *
         *    ["100" for the ANSI 'd']                                *
         *    ["206" in the first byte, and "186" in the second, for  *
         *          the Russian 'д']                                  *
         *                                                            *
         * UTF16 = 2 bytes per char                                   *
         *    ["100" for the ANSI 'd'], and a "0" is also added*      *
         *    ["1076" for the Russian 'д']                            *
         *                                                            *
         * UTF8 inside UTF16                                          *
         *    ["100" for the ANSI 'd'], and a "0" is also added*      *
         *    ["206"+"0", "186"+"0", for the Russian 'д']             *
         *                                                            *
         *                                                            *
         * * unicode padding                                          *
         **************************************************************/

        string outputString = string.Empty;

        // The result holds one char per UTF-8 byte, each char's code equal to that byte, so its
        // Length is the UTF-8 byte count. For example, "é" (U+00E9) becomes two chars, 0xC3 and
        // 0xA9.
        Encoding unicode = Encoding.Unicode;

        // Convert the string into a byte[] in UTF16 (how it is stored in .NET)
        byte[] unicodeBytes = unicode.GetBytes(utf16String);    // for UTF8-to-UTF16 just change the unicode to utf8

        // Perform the conversion from one encoding to the other.
        byte[] asciiBytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, unicodeBytes);

        // Read the output string
        for (int i = 0; i < asciiBytes.Length; i++)
        {
            // The byte goes in the low position, so on little-endian platforms BitConverter reads
            // a char whose code equals the byte.
            byte[] singleAscii = { asciiBytes[i], 0 }; // we take out the 0 or unicode char 

            outputString += BitConverter.ToChar(singleAscii, 0); // The converted string
        }

        return outputString;
    }

    public void OnClientDisconnectEvent()
    {
        // With no handler subscribed this does nothing.
        if (OnClientDisconnect != null)
        {
            OnClientDisconnect();
        }
    }

    static NetworkManagerState.ConnectionState s_lastNetworkState;

    /// <summary>
    /// Offline outside online mode, Room once joined, otherwise Lobby; HasChanged compares with the
    /// previous call's reading.
    /// </summary>
    public static NetworkState GetNetworkState()
    {
        NetworkManagerState.ConnectionState state = !NetOnlineMode ? NetworkManagerState.ConnectionState.Offline
            : ConnectionDetailed == NetPeerState.Joined ? NetworkManagerState.ConnectionState.Room : NetworkManagerState.ConnectionState.Lobby;
        NetworkState networkState = new NetworkState(state, s_lastNetworkState);
        s_lastNetworkState = state;
        return networkState;
    }

    public static bool hasLeftTeamLobby { get; private set; }

    public static void SetLobbyHasBeenLeft()
    {
        hasLeftTeamLobby = false;
    }
}
