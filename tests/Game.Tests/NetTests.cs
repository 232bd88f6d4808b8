using UnityEngine;
using Xunit;

// Online play through the game's net managers, over the Photon stand-in's local server.
public class NetTests : System.IDisposable
{
	public NetTests()
	{
		// Each test starts from a fresh engine.
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		// Static net choices outlive the engine reset; cleared so the next test starts undecided
		// and offline.
		NetConfig.MadeOnlineOrOfflineChoice = false;
		NetConfig.NetOnlineMode = false;
	}

	static void Boot()
	{
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		// Five frames are enough for the game to settle in the offline room.
		GameBoot.RunFrames(5);
	}

	static NetView View(string name, int viewID)
	{
		NetView view = new GameObject(name).AddComponent<NetView>();
		view.netViewID = viewID;
		return view;
	}

	[Fact]
	public void TheGameStartsOfflineInTheOfflineRoomAndADroppedObjectKillsAGuard()
	{
		Boot();
		Assert.True(NetManager.offlineMode);
		Assert.Equal("offline room", PhotonNetwork.room.name);
		Assert.NotNull(NetRoomGameView.Instance[NetRoomGameView.CustomProperty.UniqueGameID]);

		Health guard = View("Guard", 501).gameObject.AddComponent<Health>();
		DamageDealer crate = View("Crate", 502).gameObject.AddComponent<DamageDealer>();
		// One frame lets both new views register before the crate is given as the killer.
		GameBoot.RunFrames(1);
		guard.SetHealth(0f, 0f, crate);
		Assert.False(guard.Alive());
	}

	// The level select's hard mode toggle goes into the plan the room shares with the other players.
	[Fact]
	public void HardModeChosenOnTheHostGoesIntoTheRoomsPlan()
	{
		Boot();
		PersistentScripts.PlanDetails.value().m_hardcoreMode = true;
		// One frame lets the changed plan be written into the room's shared properties.
		GameBoot.RunFrames(1);
		Assert.Contains("\"m_hardcoreMode\":true", (string)NetRoomGameView.Instance[NetRoomGameView.CustomProperty.PlanDetails]);
	}

	[Fact]
	public void GoingOnlineConnectsJoinsTheLobbyThenCreatesANamedRoom()
	{
		Boot();
		NetConfig.SetNetOnlineMode();
		// Five frames to connect and join the lobby.
		GameBoot.RunFrames(5);
		Assert.Equal(NetPeerState.JoinedLobby, NetManager.ConnectionDetailed);
		Assert.True(NetTimeManager.Instance.LobbyServerActive);

		string name = NetConnectAndJoinRoom.Instance.CreateAndJoinRoom("Host", 3);
		GameBoot.RunFrames(3);
		// The room is named after the host and the given number; the player limit is 2 whatever
		// number is passed.
		Assert.Equal("Host-R3", name);
		Assert.Equal(name, PhotonNetwork.room.name);
		Assert.Equal(2, PhotonNetwork.room.maxPlayers);
		Assert.True(NetTimeManager.Instance.RoomServerActive);
		Assert.True(NetManager.isMasterClient);
		Assert.NotNull(NetRoomGameView.Instance[NetRoomGameView.CustomProperty.UniqueGameID]);
	}

	[Fact]
	public void LeavingAnOnlineRoomDisconnectsAndFallsBackToOffline()
	{
		Boot();
		NetConfig.SetNetOnlineMode();
		GameBoot.RunFrames(5);
		NetConnectAndJoinRoom.Instance.CreateAndJoinRoom("Host", 1);
		GameBoot.RunFrames(3);
		NetConnectAndJoinRoom.Instance.ForceLeaveRoom();
		GameBoot.RunFrames(5);
		// Both flags must flip: online mode is off and the game is back in the offline room.
		Assert.False(NetManager.NetOnlineMode);
		Assert.True(NetManager.offlineMode);
		Assert.Equal("offline room", PhotonNetwork.room.name);
	}

	[Fact]
	public void AnInvitedJoinThatFailsShowsTheNetworkPrompt()
	{
		Boot();
		NetConfig.SetNetOnlineMode();
		GameBoot.RunFrames(5);
		// The title screen's join of an invite's room; no such room is on the server.
		NetConnectAndJoinRoom.Instance.AttemptJoinRoom("Elsewhere-R1", true);
		// The failed join should raise the prompt within 10 frames.
		Assert.True(GameBoot.RunUntil(() => NetDisconnectUI.DisconnectNotificationShowing, 10), "no prompt");
		UI_Notification prompt = System.Array.Find(Object.FindObjectsOfType<UI_Notification>(), n => n.m_messageText.text == LocalisationSystem.GetText(LocalisationID.NETWORK_FAILED_TO_CREATEJOIN_ROOM));
		Assert.NotNull(prompt);
		Assert.True(PauseManager.GamePaused);
		// A key, once the prompt takes one, accepts it: the room is left and the pause released.
		Assert.True(GameBoot.RunUntil(() => prompt.m_CanUseInput, 300));
		EngineLoop.FeedInput("press Space");
		Assert.True(GameBoot.RunUntil(() => !NetDisconnectUI.DisconnectNotificationShowing, 10), "prompt not answered");
		Assert.False(PauseManager.GamePaused);
	}
}
