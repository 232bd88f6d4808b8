/*
 * Tracks which Photon lobby and room the client is in and mirrors each transition onto
 * NetTimeManager's master, lobby and room server flags. The callbacks arrive as Photon messages
 * because the base class registers this GameObject as a message target on enable. While
 * NetConfig.NetDebugGuiPanel is set, OnGUIOverlord drives DoSomeGUI each GUI pass to draw a small
 * status panel. A room joined while m_WaitingToJoinViaMatchmaking is set also starts the Steam
 * side of matchmaking once.
 */
using System;
using ExitGames.Client.Photon;
using Steamworks;
using UnityEngine;

public class NetLobbyManager : NetPhotonSendMonoMessageTarget, IOnGUIUnderling
{
    public GUISkin Skin;

    private TypedLobby m_joinedLobby;
    private Room m_joinedPhotonRoom;
    private bool m_displayConnectGui = true;

    private static NetLobbyManager m_instance = null;
    public static NetLobbyManager Instance
    {
        get { return m_instance; }
    }

    /// <summary>
    /// Only the first instance becomes Instance; a later one logs an error and is left in place
    /// without replacing it.
    /// </summary>
    public void Awake()
    {
        if (m_instance != null)
        {
            Debug.LogError("More than one UserManager instance has been created, it expects to be a singleton.", this);
            return;
        }

        m_instance = this;
    }

    public void OnDestroy()
    {
        // Guarded so that destroying a rejected duplicate does not clear the live instance.
        if (m_instance == this)
        {
            m_instance = null;
        }
    }


    public override void OnEnable()
    {
        // Base registration comes first so Photon callbacks can reach this object; OnDisable
        // undoes the two steps in reverse order.
        base.OnEnable();

        OnGUIOverlord.RegisterOnGUIUnderling(this);
    }
    public override void OnDisable()
    {
        OnGUIOverlord.UnRegisterOnGUIUnderling(this);

        base.OnDisable();
    }

    public void DoSomeGUI()
    {
        if (!NetConfig.NetDebugGuiPanel)
        {
            return;
        }

        if (Skin != null)
        {
            GUI.skin = Skin;
        }

        // Are we displaying anything?
        if (m_joinedLobby != null || NetManager.ConnectionDetailed == NetPeerState.Joined)
        {
            // m_joinedLobby is assigned only in OnJoinedLobby and is not reset here, so once any
            // lobby has been joined the panel keeps showing, even out of a room.
            m_displayConnectGui = true;
        }
        else
        {
            m_displayConnectGui = false;
        }

        // Do the connection UI
        if (m_displayConnectGui)
        {
            var adjustwidth = NetConfig.NetGuiConnectPanelWidth;
            var adjustheight = NetConfig.NetGuiWindowHeight;
            var adjustY = NetConfig.NetGuiWindowYOffset;

            var connectArea = new Rect(NetConfig.NetGuiConnectPanelOffset, adjustY, adjustwidth, adjustheight);

            GUILayout.BeginArea(connectArea, GUI.skin.box);

            string mode = "Offline";
            // Offline is shown only when online mode is off and offline mode is on; with both
            // flags false the label still reads Online.
            if (NetConfig.NetOnlineMode || !NetConfig.NetOfflineMode)
            {
                mode = "Online";
            }

            GUILayout.Label("Photon Lobby:" + PhotonNetwork.lobby); 
            GUILayout.Label("TS: " + NetTimeManager.Instance.GetServerTimeMode() + " Time: " + NetTimeManager.Instance.GetServerTimeStamp()); 
            GUILayout.Label(PhotonNetwork.connectionState + " :: " + PhotonNetwork.connectionStateDetailed);
            GUILayout.Label("PhotonMode: " + mode);
            if (m_joinedPhotonRoom != null)
            {
                GUILayout.Label("Room: " + m_joinedPhotonRoom.name);
                GUILayout.Label("Visable: " + m_joinedPhotonRoom.visible + " Open: " + m_joinedPhotonRoom.open);
            }

            GUILayout.EndArea();
        }
    }

    #region PhotonCallbackMessages

    #region LOBBY

    public void OnJoinedLobby()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetLobbyManager: OnJoinedLobby = {0}", PhotonNetwork.lobby);
        }

        // Joining a lobby means no room is held, so the cached room is dropped and only the lobby
        // flag stays set.
        m_joinedLobby = PhotonNetwork.lobby;
        m_joinedPhotonRoom = null;

        NetTimeManager.Instance.MasterServerActive = false;
        NetTimeManager.Instance.LobbyServerActive  = true;
    }

    /// <summary>
    /// Set from outside before joining; OnJoinedRoom reads it and clears it.
    /// </summary>
    public bool m_WaitingToJoinViaMatchmaking { get; set; }

    public void OnJoinedRoom()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetLobbyManager: OnJoinedRoom ({0}) ({1}) GameServer:({2})",
                                    PhotonNetwork.room, PhotonNetwork.lobby, PhotonNetwork.ServerAddress);
        }

        m_joinedPhotonRoom = PhotonNetwork.room;
        NetTimeManager.Instance.MasterServerActive = false;
        NetTimeManager.Instance.LobbyServerActive = false;
        // RoomServerActive == Game Server
        if (m_joinedPhotonRoom.name.Equals("offline room"))
        {
            // A room whose name is exactly "offline room" (case-sensitive) is not counted as an
            // active game server.
            NetTimeManager.Instance.RoomServerActive = false;
        }
        else
        {
            NetTimeManager.Instance.RoomServerActive = true;
        }

        // Steamworks matchmaking.
        if (m_WaitingToJoinViaMatchmaking)
        {
            // The master client's player name is parsed as a Steam ID, and that peer is sent a P2P
            // request for the lobby name with an empty argument.
            if (!string.IsNullOrEmpty(PhotonNetwork.masterClient.name))
            {
                // Re-send the lobby code word.
                CSteamID memberId = SteamHelpers.GetSteamIDFromString(PhotonNetwork.masterClient.name);
                SteamMain.Instance.m_SteamInvites.SendP2PMethodCall(memberId, "RequestSteamLobbyName", string.Empty);
            }
            else
            {
                // With no master client name, a public Steam lobby capped at two members is
                // created.
                SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 2);
            }

            // Cleared in both branches, so later room joins do not repeat the Steam step until the
            // flag is set again.
            m_WaitingToJoinViaMatchmaking = false;
        }
    }

    public void OnLeftRoom()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetLobbyManager: OnLeftRoom() - Say Bye Bye");
        }

        // The lobby cache is kept, so the debug panel stays up after leaving.
        m_joinedPhotonRoom = null;
        NetTimeManager.Instance.RoomServerActive = false;
    }

    #endregion // LOBBY

    #region CONNECT

    public virtual void OnConnectedToMaster()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "NetLobbyManager: OnConnectedToMaster()");
        }
        NetTimeManager.Instance.MasterServerActive = true;
    }

    public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        Debug.LogWarningFormat("NetLobbyManager::OnFailedToConnectToPhoton - ERROR - Cause: {0}", cause);

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPhotonError))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPhotonError, "NetLobbyManager::OnFailedToConnectToPhoton - ERROR -- Cause: {0}", cause);
        }
        // Only the master flag is reset; the lobby and room flags keep their previous values.
        NetTimeManager.Instance.MasterServerActive = false;
    }

    #endregion // CONNECT

    #endregion // PhotonCallbackMessages

    public string RoomName
    {
        // Empty string when no room is held, so callers need no null check.
        get { return m_joinedPhotonRoom == null ? string.Empty : m_joinedPhotonRoom.name; }
    }
}
