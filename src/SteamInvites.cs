/*
 * Handles Steam friend invites by linking a Steam lobby to a Photon room name through small text
 * messages sent over Steam peer-to-peer packets. When the local user accepts an invite, it
 * remembers the Steam lobby and asks the inviter for their room name. The inviter answers with
 * "ProcessInvite", and that handler joins the Steam lobby. When the lobby is entered, the room
 * name is handed to the title screen. Update must be called regularly, as SteamMain does each
 * frame, to drain incoming packets and keep the lobby's joinable flag in line with its member
 * count.
 */
using Steamworks;
using System.Text;

public class SteamInvites
{
    /// <summary>
    /// The callback handles are kept in fields so the registrations made in Start last as long as
    /// this object.
    /// </summary>
    private Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested;
    private Callback<P2PSessionRequest_t> m_P2PMessageReceived;
    private Callback<LobbyCreated_t> m_LobbyCreated;
    private Callback<LobbyEnter_t> m_LobbyEntered;
    private CSteamID m_CurrentLobby;
    /// <summary>
    /// Cached joinable flag. Because it starts false, the first Update that finds a free slot calls
    /// SetLobbyJoinable(true).
    /// </summary>
    private bool m_CurrentLobbyJoinableState = false;
    /// <summary>
    /// Room name received through "ProcessInvite". It waits here until LobbyEntered uses it, and
    /// null means no invite is pending.
    /// </summary>
    private string m_InviteAttemptingRoomJoinName = null;

    public SteamInvites()
    {
        Start();
    }

    private void Start()
    {
        m_GameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
        m_P2PMessageReceived = Callback<P2PSessionRequest_t>.Create(P2PMessageReceived);
        m_LobbyCreated = Callback<LobbyCreated_t>.Create(LobbyCreated);
        m_LobbyEntered = Callback<LobbyEnter_t>.Create(LobbyEntered);
    }

    public void Update()
    {
        // All Steam calls are skipped until the Steam manager reports that it is initialised.
        if (SteamManager.Initialized)
        {
            ReceiveP2PMethodCall();
            UpdateJoinableLobbyState();
        }
    }

    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t pCallback)
    {
        // The lobby ID is stored here because ProcessInvite later joins this lobby, not one sent
        // over the wire.
        m_CurrentLobby = pCallback.m_steamIDLobby;

        SendP2PMethodCall(pCallback.m_steamIDFriend, "RequestPhotonLobbyName");
    }

    public void SendP2PMethodCall(CSteamID steamRemoteID, string functionName, string parameter = "")
    {
        // Wire format is "name,parameter". Because the receiver keeps only the text between the
        // first and second comma, a parameter must not contain a comma.
        string data = functionName + "," + parameter;
        byte[] bytes = Encoding.ASCII.GetBytes(data);
        SteamNetworking.SendP2PPacket(steamRemoteID, bytes, (uint)bytes.Length, EP2PSend.k_EP2PSendReliable);
    }

    private void ReceiveP2PMethodCall()
    {
        uint messageSize;

        // Drains every packet pending at this moment, so one Update can dispatch several calls.
        while (SteamNetworking.IsP2PPacketAvailable(out messageSize))
        {
            byte[] data = new byte[messageSize];
            uint bytesRead;
            CSteamID steamIdRemote;
            
            if (SteamNetworking.ReadP2PPacket(data, messageSize, out bytesRead, out steamIdRemote))
            {
                string fullString = Encoding.Default.GetString(data);
                string[] split = fullString.Split(',');
                // Packets with no comma are dropped, and names that match no case below are
                // ignored.
                if (split.Length < 2)
                {
                    continue;
                }
                string functionName = split[0];
                string parameter = split[1];
                switch (functionName)
                {
                    case "RequestPhotonLobbyName":
                        RequestPhotonLobbyName(steamIdRemote, parameter);
                        break;
                    case "RequestSteamLobbyName":
                        RequestSteamLobbyName(steamIdRemote, parameter);
                        break;
                    case "ProcessInvite":
                        ProcessInvite(steamIdRemote, parameter);
                        break;
                    case "ProcessMatchMaking":
                        ProcessMatchMaking(steamIdRemote, parameter);
                        break;
                }
            }
        }
    }

    private void P2PMessageReceived(P2PSessionRequest_t pCallback)
    {
        // Every incoming session request is accepted, otherwise the packets exchanged above could
        // not be read.
        SteamNetworking.AcceptP2PSessionWithUser(pCallback.m_steamIDRemote);
    }

    private void LobbyCreated(LobbyCreated_t pCallback)
    {
        // A failed lobby creation resets the lobby state through LobbyExited.
        if (pCallback.m_eResult != EResult.k_EResultOK)
        {
            LobbyExited();
        }
    }

    private void LobbyEntered(LobbyEnter_t pCallback)
    {
        // The raw lobby ID is rebuilt as a chat-type account ID before it is used with matchmaking
        // calls.
        m_CurrentLobby = new CSteamID(pCallback.m_ulSteamIDLobby);
        m_CurrentLobby.SetEAccountType(EAccountType.k_EAccountTypeChat);

        if (!string.IsNullOrEmpty(m_InviteAttemptingRoomJoinName))
        {
            CSteamID owner = SteamMatchmaking.GetLobbyOwner(m_CurrentLobby);
            // Nothing happens when the local user owns the lobby. Only a joiner is sent to the
            // room.
            if (owner != SteamUser.GetSteamID())
            {
                //If the user accepted an invite through steam, attempt to join when we return to the Main Screen
                UI_TitleScreenWaitUntilMainProfileLoaded.CustomDataInvite_RoomToJoin = m_InviteAttemptingRoomJoinName;
                // Before the first boot completes, only the stored room name is set and no quit to
                // the main menu is triggered.
                if (UI_TitleScreenWaitUntilMainProfileLoaded.FirstBootCompleted)
                {
                    UI_PauseMenuController.Instance.QuitToMainMenu();
                }
            }
        }
    }

    public void LobbyExited()
    {
        SteamMatchmaking.LeaveLobby(m_CurrentLobby);
        // Resets the lobby to an empty ID of the invalid account type, which also clears any
        // pending invite room name.
        m_CurrentLobby = new CSteamID();
        m_CurrentLobby.SetEAccountType(EAccountType.k_EAccountTypeInvalid);
        m_InviteAttemptingRoomJoinName = null;
    }

    private void RequestPhotonLobbyName(CSteamID steamRemoteID, string parameter)
    {
        // The requester gets a reply only when this player is in a named room; otherwise no answer
        // is sent.
        if (NetLobbyManager.Instance != null && !string.IsNullOrEmpty(NetLobbyManager.Instance.RoomName))
        {
            SendP2PMethodCall(steamRemoteID, "ProcessInvite", NetLobbyManager.Instance.RoomName);
        }
    }

    private void RequestSteamLobbyName(CSteamID steamRemoteID, string parameter)
    {
		// Replies with the current lobby's 64-bit ID written as a decimal string, which
		// ProcessMatchMaking parses back.
		SendP2PMethodCall(steamRemoteID, "ProcessMatchMaking", System.Convert.ToString(m_CurrentLobby.m_SteamID));
	}

    private void ProcessInvite(CSteamID SteamRemoteID, string roomName)
    {
        m_InviteAttemptingRoomJoinName = roomName;
        // Joins the lobby saved by OnGameLobbyJoinRequested. The resulting LobbyEntered callback
        // then reads the room name stored just above.
        SteamMatchmaking.JoinLobby(m_CurrentLobby);
    }

    private void ProcessMatchMaking(CSteamID SteamRemoteID, string lobbyName)
    {
        long parsedLobbyID;
        // Non-numeric text is dropped, while an empty string passes and leads to joining lobby ID
        // 0 through GetSteamIDFromString.
        if (!string.IsNullOrEmpty(lobbyName) && !long.TryParse(lobbyName, out parsedLobbyID))
        {
            return;
        }
		// Clearing the room name stops LobbyEntered from sending this join on to a Photon room.
		m_InviteAttemptingRoomJoinName = null;
        SteamMatchmaking.JoinLobby(SteamHelpers.GetSteamIDFromString(lobbyName));
    }

    private void UpdateJoinableLobbyState()
    {
        // Joinable while members are below the limit, for example 3 of 4. Steam is only called
        // when this result changes from the cached value.
        bool lobbyJoinable = SteamMatchmaking.GetNumLobbyMembers(m_CurrentLobby) < SteamMatchmaking.GetLobbyMemberLimit(m_CurrentLobby);

        if (lobbyJoinable != m_CurrentLobbyJoinableState)
        {
            SteamMatchmaking.SetLobbyJoinable(m_CurrentLobby, lobbyJoinable);
            m_CurrentLobbyJoinableState = lobbyJoinable;
        }
    }
}
