// Stand-in for Photon PUN: PhotonNetwork with a local stand-in server holding one client (this one).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;

    public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
    public static int MaxResendsBeforeDisconnect = 5;
    public static bool autoJoinLobby = true;
    public static bool automaticallySyncScene;
    public static bool PhotonRpcTTY;
    public static HashSet<GameObject> SendMonoMessageTargets;
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    static bool s_offline;
    static ClientState s_state = ClientState.PeerCreated;
    static Room s_room;
    static PhotonPlayer s_player = new PhotonPlayer(true, -1, "");
    static readonly List<Action> s_pending = new List<Action>();
    static PhotonHandler s_handler;
    static readonly Dictionary<int, PhotonView> s_views = new Dictionary<int, PhotonView>();
    static int s_lastSubId, s_lastSceneSubId;

    public static PhotonPlayer player { get { return s_player; } }
    public static Room room { get { return s_room; } }
    public static TypedLobby lobby { get; } = new TypedLobby("");
    public static bool inRoom { get { return s_room != null; } }
    public static PhotonPlayer masterClient { get { return s_offline || s_room != null ? s_player : null; } }
    public static bool isMasterClient { get { return s_offline || (s_room != null); } }
    public static PhotonPlayer[] playerList { get { return s_room != null ? new[] { s_player } : new PhotonPlayer[0]; } }
    public static ClientState connectionStateDetailed { get { return s_state; } }
    public static bool connected { get { return s_offline || (s_state != ClientState.PeerCreated && s_state != ClientState.Disconnected && s_state != ClientState.Disconnecting); } }
    public static bool connectedAndReady
    {
        get { return connected && s_state != ClientState.Joining && s_state != ClientState.Leaving && s_state != ClientState.ConnectingToMasterserver; }
    }
    public static ConnectionState connectionState
    {
        get
        {
            if (s_offline) return ConnectionState.Connected;
            if (s_state == ClientState.ConnectingToMasterserver) return ConnectionState.Connecting;
            if (s_state == ClientState.Disconnecting) return ConnectionState.Disconnecting;
            return connected ? ConnectionState.Connected : ConnectionState.Disconnected;
        }
    }
    /// <summary>
    /// The address is fixed here, while PUN reports the address of the server it is connected to.
    /// </summary>
    public static string ServerAddress { get { return connected && !s_offline ? "127.0.0.1" : "<not connected>"; } }
    public static double time { get { return s_offline ? Time.time : (uint)networkingPeer.ServerTimeInMilliSeconds / 1000.0; } }

    public static bool offlineMode
    {
        get { return s_offline; }
        set
        {
            if (value == s_offline) return;
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            s_offline = value;
            s_room = null;
            s_player.ID = value ? 1 : -1;
            s_state = value ? ClientState.ConnectedToMaster : ClientState.PeerCreated;
            // OnConnectedToMaster comes on the next frame here, while PUN sends it as soon as
            // offline mode is set.
            if (value) Dispatch(() => SendMonoMessage("OnConnectedToMaster"));
        }
    }

    /// <summary>
    /// The ping is always 0 here, while PUN returns the measured round-trip time to the server.
    /// </summary>
    public static int GetPing() { return 0; }

    /// <summary>
    /// The list is always empty here, while PUN returns the room list last received in the lobby.
    /// </summary>
    public static RoomInfo[] GetRoomList() { return new RoomInfo[0]; }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'.");
            return false;
        }
        s_state = ClientState.ConnectingToMasterserver;
        Then(ClientState.ConnectingToMasterserver, () =>
        {
            SendMonoMessage("OnConnectedToPhoton");
            ArriveOnMaster();
        });
        return true;
    }

    static void ArriveOnMaster()
    {
        s_state = ClientState.ConnectedToMaster;
        if (autoJoinLobby && !s_offline) JoinLobby();
        else SendMonoMessage("OnConnectedToMaster");
    }

    public static bool JoinLobby()
    {
        if (!connected || s_room != null) return false;
        Dispatch(() =>
        {
            if (!connected || s_room != null) return;
            s_state = ClientState.JoinedLobby;
            SendMonoMessage("OnJoinedLobby");
            SendMonoMessage("OnReceivedRoomListUpdate");
        });
        return true;
    }

    static bool CanEnterRoom()
    {
        if (!connected || s_room != null || s_state == ClientState.Joining || s_state == ClientState.Leaving)
        {
            Debug.LogError("Can't create or join a room now, client state: " + s_state);
            return false;
        }
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!CanEnterRoom()) return false;
        s_state = ClientState.Joining;
        Then(ClientState.Joining, () => EnterRoom(new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions), true));
        return true;
    }

    static void EnterRoom(Room newRoom, bool created)
    {
        s_room = newRoom;
        s_player.ID = 1;
        s_state = ClientState.Joined;
        if (created) SendMonoMessage("OnCreatedRoom");
        SendMonoMessage("OnJoinedRoom");
    }

    // Only this client is on the server, so no other room exists to join, except offline, where joining opens the offline room.
    static bool Join(string failCallback)
    {
        if (!CanEnterRoom()) return false;
        ClientState before = s_state;
        s_state = ClientState.Joining;
        Then(ClientState.Joining, () =>
        {
            if (s_offline)
            {
                EnterRoom(new Room("offline room", null), true);
                return;
            }
            s_state = before;
            SendMonoMessage(failCallback);
        });
        return true;
    }

    public static bool JoinRoom(string roomName) { return Join("OnPhotonJoinRoomFailed"); }

    public static bool JoinRandomRoom() { return Join("OnPhotonRandomJoinFailed"); }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers) { return Join("OnPhotonRandomJoinFailed"); }

    public static bool LeaveRoom()
    {
        if (s_room == null)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one.");
            return false;
        }
        s_state = ClientState.Leaving;
        Then(ClientState.Leaving, () =>
        {
            s_room = null;
            if (!s_offline) s_player.ID = -1;
            SendMonoMessage("OnLeftRoom");
            ArriveOnMaster();
        });
        return true;
    }

    public static void Disconnect()
    {
        if (!connected) return;
        bool wasInRoom = s_room != null;
        s_offline = false;
        s_state = ClientState.Disconnecting;
        Then(ClientState.Disconnecting, () =>
        {
            s_room = null;
            s_player.ID = -1;
            s_state = ClientState.Disconnected;
            if (wasInRoom) SendMonoMessage("OnLeftRoom");
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>
    /// This only loads the scene, while PUN's LoadLevel also pauses the message queue and, with
    /// automaticallySyncScene, makes other clients load it.
    /// </summary>
    public static void LoadLevel(string levelName)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);
    }

    // Only buffered RPCs could be removed; nothing is buffered for clients that join later, as none can.
    public static void RemoveRPCs(PhotonView targetPhotonView) { }

    public static int AllocateViewID() { return AllocateViewID(s_player.ID, ref s_lastSubId); }

    public static int AllocateSceneViewID()
    {
        if (!isMasterClient)
        {
            Debug.LogError("Only the Master Client can AllocateSceneViewID(). Check PhotonNetwork.isMasterClient!");
            return -1;
        }
        return AllocateViewID(0, ref s_lastSceneSubId);
    }

    static int AllocateViewID(int ownerId, ref int lastSubId)
    {
        for (int i = 1; i < MAX_VIEW_IDS; i++)
        {
            lastSubId = lastSubId % (MAX_VIEW_IDS - 1) + 1;
            int id = ownerId * MAX_VIEW_IDS + lastSubId;
            if (!s_views.ContainsKey(id)) return id;
        }
        throw new Exception(string.Format("AllocateViewID() failed. User {0} is out of subIds, as all viewIDs are used.", ownerId));
    }

    public static void ResetLastUsedViewSubId()
    {
        s_lastSubId = 0;
        s_lastSceneSubId = 0;
    }

    internal static void RegisterView(PhotonView view)
    {
        PhotonView other;
        if (s_views.TryGetValue(view.viewID, out other) && other != view && other != null)
            Debug.LogError(string.Format("PhotonView ID duplicate found: {0}. New: {1} old: {2}.", view.viewID, view, other));
        s_views[view.viewID] = view;
    }

    internal static void UnregisterView(PhotonView view, int id)
    {
        PhotonView known;
        if (s_views.TryGetValue(id, out known) && known == view) s_views.Remove(id);
    }

    internal static PhotonView FindView(int id)
    {
        PhotonView view;
        return s_views.TryGetValue(id, out view) && view != null ? view : null;
    }

    // Server answers reach the client on its next service call (each frame, through the handler object).
    internal static void Dispatch(Action answer)
    {
        s_pending.Add(answer);
        if (s_handler == null)
        {
            GameObject go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_handler = go.AddComponent<PhotonHandler>();
        }
    }

    internal static void Restart()
    {
        s_offline = false;
        s_state = ClientState.PeerCreated;
        s_room = null;
        s_player = new PhotonPlayer(true, -1, "");
        s_pending.Clear();
        s_views.Clear();
        s_handler = null;
        SendMonoMessageTargets = null;
        ResetLastUsedViewSubId();
    }

    // An answer is dropped when a later call (a disconnect, a switch to offline mode) has moved the client on.
    static void Then(ClientState expected, Action answer)
    {
        Dispatch(() => { if (s_state == expected) answer(); });
    }

    // One call delivers what was pending when it began; answers queued meanwhile wait for the next.
    internal static void Service()
    {
        List<Action> answers = new List<Action>(s_pending);
        s_pending.Clear();
        foreach (Action answer in answers) answer();
    }

    internal static void SendMonoMessage(string methodName, params object[] parameters)
    {
        IEnumerable<GameObject> targets = SendMonoMessageTargets;
        if (targets == null)
        {
            HashSet<GameObject> all = new HashSet<GameObject>();
            foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) all.Add(mb.gameObject);
            targets = all;
        }
        foreach (GameObject go in new List<GameObject>(targets))
        {
            if (go == null) continue;
            if (parameters.Length == 0) go.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
            else go.SendMessage(methodName, parameters[0], SendMessageOptions.DontRequireReceiver);
        }
    }
}

public class PhotonHandler : UnityEngine.MonoBehaviour
{
    void Update() { PhotonNetwork.Service(); }

    // Destroyed only when the program ends or the engine is reset: the client starts over.
    void OnDestroy() { PhotonNetwork.Restart(); }
}

public class NetworkingPeer
{
    static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();

    public List<string> AvailableRegions { get { return null; } }
    public string CloudRegion { get { return "none"; } }
    public int PlayersOnMasterCount { get { return PhotonNetwork.connected && !PhotonNetwork.offlineMode && !PhotonNetwork.inRoom ? 1 : 0; } }
    public int PlayersInRoomsCount { get { return PhotonNetwork.inRoom && !PhotonNetwork.offlineMode ? 1 : 0; } }
    public int RoomsCount { get { return PhotonNetwork.inRoom && !PhotonNetwork.offlineMode ? 1 : 0; } }
    /// <summary>
    /// This is the time since the program started, while PUN gives the server's clock, which all
    /// clients share.
    /// </summary>
    public int ServerTimeInMilliSeconds { get { return (int)s_clock.ElapsedMilliseconds; } }
    public ServerConnection Server { get { return PhotonNetwork.inRoom ? ServerConnection.GameServer : ServerConnection.MasterServer; } }

    public void Service() { PhotonNetwork.Service(); }

    public bool SendOutgoingCommands() { return false; }
}
