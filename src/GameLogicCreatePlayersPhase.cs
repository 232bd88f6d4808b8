using UnityEngine;
using System.Text;

// Supervises creation of players.
public class GameLogicCreatePlayersPhase : GameLogicPhase
{
	/// <summary>
	/// Static so other code can poll it; the constructor resets it, so each new phase instance
	/// starts incomplete.
	/// </summary>
	public static bool PhaseComplete = false;

    bool m_requestCreatePlayersDone = false;
    bool m_createdLocalPlayer = false;
    /// <summary>
    /// Count of create requests sent but not yet confirmed by PlayerCreated; the phase waits until
    /// it returns to zero.
    /// </summary>
    int m_inProgress = 0;
    ProfilePersistence m_profilePersistence = null;

	public GameLogicCreatePlayersPhase(GameLogic logic)
	: base(logic)
	{
		PhaseComplete = false;
	}

	public override void EnterPhase()
	{
		base.EnterPhase();

		// Disable music and ambient volume while the camera is zooming out.
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			const float phaseVolume = 0f;
			audioManager.SetGamePhaseVolume(1f, phaseVolume, phaseVolume, 1f);
		}

		// Cache these for easier access later.
		m_profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
	}

	public override void ExitPhase()
	{
		base.ExitPhase();
		// Restore music and ambient volume.
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			const float phaseVolume = 1f;
			audioManager.SetGamePhaseVolume(1f, phaseVolume, phaseVolume, 1f);
		}
	}

    /// <summary>
    /// Two stages: first wait for the level load state and the room join to send creation requests,
    /// then wait for all outstanding creates before making the local player and marking the phase
    /// complete.
    /// </summary>
    public override void Update()
    {
        if (!m_requestCreatePlayersDone)
        {
            if ((LevelData.levelLoadState == LevelData.LevelLoadState.CreatePlayers)
                || (LevelData.levelLoadState == LevelData.LevelLoadState.Spawning))
            {
                // A failed invite ends the first stage with nothing outstanding, so the second
                // stage goes straight to requesting the local player.
                if (NetConnectAndJoinRoom.Instance.GameInvitedFailed)
                {
                    // remote player may already left the game and we would never receives invite setup messages. simply handle fail case here.
                    m_inProgress = 0;
                    m_requestCreatePlayersDone = true;
                }
                else if (NetRoomManager.Instance.HasJoinedOnlineRoom && userManager != null) // waiting joined online room done
                {
                    CreatePlayersUsingNetIDMapping();
                    m_requestCreatePlayersDone = true;
                }
            }
        }
        else
        {
            // Waiting for zero keeps the local player request from overlapping the mapped players
            // still being created.
            if (m_inProgress == 0)
            {
                if (!m_createdLocalPlayer)
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "GameLogicCreatePlayersPhase.Update - creating local player");

                    PlayerControls.DeviceType deviceType = PlayerControls.GetDefaultPlayerDeviceType();

                    RequestCreatePlayer(deviceType);

                    // On a failed invite no confirmation may ever arrive, so the phase is
                    // completed right after the request is sent rather than waiting for the local
                    // player.
                    if (NetConnectAndJoinRoom.Instance.GameInvitedFailed)
                    {
                        // remote player may already left the game and we would never receives invite setup messages. simply handle fail case here.
                        PhaseComplete = true;
                    }
                }
                else
                {
                    if (!PhaseComplete)
                    {
                        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "GameLogicCreatePlayersPhase.Update - SpawnsFinished");
                    }

					// Set every frame once the local player exists; the log above only fires on
					// the first such frame.
					PhaseComplete = true;
				}
			}
		}
	}


    // here only master client does the player creation
    void CreatePlayersUsingNetIDMapping()
    {
        string netIDMapping = NetRoomGameView.Instance[NetRoomGameView.CustomProperty.NetIDMapping] as string;
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "CreatePlayersUsingNetIDMapping NetIDMapping = {0}", netIDMapping);

        // An empty mapping means the previous session ended in the lobby, so there are no players
        // to recreate.
        if (!string.IsNullOrEmpty(netIDMapping))  // empty string mean lobby state in last game session
        {
            userManager.NetIdMapping = netIDMapping;
           
            if (Helpers.IsInSafeHouse() || Helpers.IsInGameplayScene()) // only cull disconnected players in safehouse and mission scene
            {
                userManager.CullDisconnectedNetIdIDMappings();
            }

            // Four player slots are tried; only slots with a valid mapping add to the outstanding
            // count.
            for (int playerIndex = 0; playerIndex < 4; ++playerIndex)
            {
                PlayerControls.DeviceType deviceType;
                int ownerID;
                int netViewID;
                int secondaryID;
                byte[] UserId;
                GameObject existingPlayer;
                bool isAI;

                if ( userManager.GetNetIDMapping((UserManager.PlayerNumber)playerIndex, out deviceType, out ownerID, out UserId, out netViewID, out secondaryID, out existingPlayer, out isAI))
                {
                    // Incremented before the RPC so a quick PlayerCreated callback cannot push the
                    // count below zero.
                    m_inProgress++;
                    DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "CreatePlayersUsingNetIDMapping i = {0}, deviceType = {1}, ownerID = {2}, netViewID = {3}", playerIndex, deviceType, ownerID, netViewID);
                    // The casts narrow the values: netViewID to short, the slot, device type and
                    // secondaryID to byte, so larger values wrap.
                    m_gameLogic.RPC_CreatePlayer((byte)playerIndex, (byte)deviceType, ownerID, UserId, (short)netViewID, (byte)secondaryID);
                }
            }
        }
    }


	void RequestCreatePlayer(PlayerControls.DeviceType deviceType)
	{
		if (m_gameLogic.NetView != null)
		{
			// Request creation of a player.
			byte[] LoginName = new byte[1];
			// This replaces the one-byte array allocated above; the login name goes over the wire
			// as ASCII bytes.
			LoginName = Encoding.ASCII.GetBytes(NetGaeLoginManager.Instance.GetLoginName);
			m_inProgress++;
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "RequestCreatePlayer deviceType = {0}, m_outstandingPlayerCreates = {1}", deviceType, m_inProgress);

			int modelIntValue = 0;
			// The chosen model defaults to 0 when there is no profile or no stored value.
			PlayerProfile profile = m_profilePersistence.GetProfile(m_profilePersistence.GetPlayerNameForDevice(deviceType));
			if(profile != null)
			{
				modelIntValue = profile.PlayerStats.GetIntProfileValue("ChosenModel", 0);
			}
			m_gameLogic.NetView.RPC("RPC_RequestCreatePlayer", NetTargets.MasterClient, (byte)deviceType, NetManager.ClientActorNr, LoginName, (byte)modelIntValue);
		}
		else
		{
			Debug.LogErrorFormat(m_gameLogic, "RequestCreatePlayer : NetView component missing from {0}", m_gameLogic.name);
		}
	}

	protected override void PushActionMap()
	{
        // not using action map anymore
	}


	internal void PlayerCreated(UserManager.Player player)
	{
		// Every creation, local or remote, reduces the outstanding count, matching the increments
		// made when requests were sent; it never drops below zero.
		if (m_inProgress > 0)
		{
			m_inProgress --;
		}

		NetView netView = player.NetView;
		// Only a player whose network view this client owns counts as the local player.
		if (netView && netView.isMine)
		{
			m_createdLocalPlayer = true;
		}

		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "GameLogicCreatePlayersPhase.PlayerCreated player = {0}, m_inProgress = {1}", player.PlayerGO.name, m_inProgress);
	}
}
