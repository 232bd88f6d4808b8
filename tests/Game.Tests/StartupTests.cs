using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Parts a level's life joins: the kill-streak tracker, the loadout chosen in the safe house.
public class StartupTests : IDisposable, IStatsEventListener
{
	readonly List<int> m_streaks = new List<int>();

	public StartupTests()
	{
		EngineLoop.Reset();
		GameBoot.ResetLevelLoadState();
		StatEventSystem.RegisterStatsEventListener(this);
	}

	public void Dispose()
	{
		StatEventSystem.UnregisterStatsEventListener(this);
		GameBoot.EndRun();
	}

	void IStatsEventListener.StatsEventHappened(StatsEvent eventType, PlayerControl player, StatEventMetaData metaData)
	{
		if (eventType == StatsEvent.UndamagedKillStreak)
		{
			m_streaks.Add(((IntegerStatEventMetaData)metaData).m_integer);
		}
	}

	[Fact]
	public void TwoKillsWithoutDamageReportAStreakOfOneThenTwo()
	{
		EnemySpawn[] spawns = new EnemySpawn[2];
		GameBoot.BootLevel(logic =>
		{
			spawns[0] = GameBoot.Spawner<EnemySpawn>(new Vector3(5f, 0f, 0f));
			spawns[1] = GameBoot.Spawner<EnemySpawn>(new Vector3(6f, 0f, 0f));
		});
		DamageDealer weapon = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerGO.GetComponent<DamageDealer>();
		foreach (EnemySpawn spawn in spawns)
		{
			GameBoot.Spawned<AINormal>(spawn).GetComponent<Health>().SetHealth(0f, 0f, weapon);
			EngineLoop.RunFrame();
		}
		Assert.Equal(new[] { 1, 2 }, m_streaks);
	}

	static void FadeTo(string scene)
	{
		FadeinOut.GetFader().FadeOut(scene);
		Assert.True(GameBoot.RunUntil(() => Helpers.IsInScene(scene) && GameLogic.GameplayPhase == GameLogic.Phase.Execution, 600), "no play in " + scene);
	}

	[Fact]
	public void APlayerSpawnsHoldingTheLoadoutChosenInTheSafeHouse()
	{
		NetConfig.MadeOnlineOrOfflineChoice = true;
		GameBoot.SetLevelContent(Helpers.SafeHouseLevelName);
		GameBoot.SetLevelContent(GameBoot.TestLevel);
		GameBoot.StartBootstrap();
		FadeTo(Helpers.SafeHouseLevelName);
		// The armoury's choice (PlanDetails.SetSlotItem, as the safe house's UI makes it).
		PersistentScripts.PlanDetails.value().SetSlotItem(UserManager.PlayerNumber.P1, 0, ItemKing.Item.Revolver, ItemKing.ItemInventorySlotType.Weapon);

		FadeTo(GameBoot.TestLevel);
		Item weapon = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).Inventory.StoredWeapons[0][0];
		Assert.Equal(ItemKing.Item.Revolver, weapon.m_itemType);
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	// The safe house's scene beside what a level holds for its players: a floor, the safe house's game logic, and the van
	// the crew leaves in, 4 m ahead of the player (its transition points and doors, the lift's animator that reports the
	// top, the mission decorator, the entry trigger that takes a player in, the lift's sounds).
	static void SafeHouseContent(GameObject logic)
	{
		GameBoot.CreateFloor();
		logic.AddComponent<SafeHouseGameLogic>();
		GameObject van = new GameObject("Van");
		van.SetActive(false);
		van.transform.position = new Vector3(0f, 0f, 4f);
		van.AddComponent<NetView>();
		VanTransitionController transitions = van.AddComponent<VanTransitionController>();
		transitions.m_MultiPlayerTransitionPoints[0].insidePosition = Child(van, "Inside").transform;
		transitions.m_SinglePlayerTransitionPoints[0].outsidePosition = Child(van, "Outside").transform;
		transitions.m_DoorAnimators = new[] { Child(van, "DoorL").AddComponent<Animator>(), Child(van, "DoorR").AddComponent<Animator>() };
		SafeHouseVanSwapper swapper = van.AddComponent<SafeHouseVanSwapper>();
		swapper.m_EscapeVan = transitions;
		GameObject body = Child(van, "Body");
		Animator lift = body.AddComponent<Animator>();
		lift.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animation/SafeHouseVan");
		body.AddComponent<SafeHouseVanReporter>();
		swapper.m_vanAnimators = new[] { lift };
		swapper.m_vanDecorator = Child(van, "ExecuteMission").AddComponent<UI_ExecuteMissionSafeHouseDecorator>();
		TriggerCollider entry = GameBoot.CreateTrigger(van.transform.position, TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.Player);
		entry.transform.SetParent(van.transform, true);
		EscapeVehicleTriggerTarget enter = entry.gameObject.AddComponent<EscapeVehicleTriggerTarget>();
		enter.m_VanTransitionController = transitions;
		entry.m_triggerLogic.m_triggerTargets = new TriggerTarget[] { enter };
		swapper.m_VanEnterTrigger = entry.GetComponent<BoxCollider>();
		swapper.m_LiftAudio = Child(van, "LiftAudio");
		swapper.m_LiftAudioParameter = Child(van, "LiftAudioParameter");
		van.SetActive(true);
	}

	// A safe house camera tour with an intro line and a single stop, as the vault door starts its tour: the stop shows
	// over the intro, then the tour ends.
	[Fact]
	public void ATourWithAnIntroAndOneStopEnds()
	{
		NetConfig.MadeOnlineOrOfflineChoice = true;
		EngineLoop.FeedInput("mouse 0 0");
		GameBoot.SetLevelContent(Helpers.SafeHouseLevelName, SafeHouseContent);
		GameBoot.StartBootstrap();
		UI_TitleScreenController.LoadLevelOffline(Helpers.SafeHouseLevelName);
		Assert.True(GameBoot.RunUntil(() => Helpers.IsInSafeHouse() && GameLogic.GameplayPhase == GameLogic.Phase.Execution, 600), "no play in the safe house");

		SafeHouseCameraPanTour tour = new GameObject("Tour").AddComponent<SafeHouseCameraPanTour>();
		tour.m_tourIntroAudioClip = "VO_RonnieVault";
		SafeHouseCameraPanNode stop = Child(tour.gameObject, "Stop").AddComponent<SafeHouseCameraPanNode>();
		stop.m_targetOutlines = new RenderOutline[0];
		stop.m_ActivateComponents = new Behaviour[0];
		tour.m_cameraPanNodes = new[] { stop };
		tour.StartTour(UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl);
		Assert.True(SafeHouseGameLogic.Instance.DoingTour);
		Assert.True(GameBoot.RunUntil(() => !SafeHouseGameLogic.Instance.DoingTour, 600), "the tour did not end");
	}

	[Fact]
	public void TheSafeHouseFromTheOfflineStartPlaysOnAndAMissionChosenThereLoads()
	{
		NetConfig.MadeOnlineOrOfflineChoice = true;
		// The player plays with keyboard and mouse.
		EngineLoop.FeedInput("mouse 0 0");
		GameBoot.SetLevelContent(Helpers.SafeHouseLevelName, SafeHouseContent);
		GameBoot.SetLevelContent(GameBoot.TestLevel);
		GameBoot.StartBootstrap();
		// The title screen's offline start.
		UI_TitleScreenController.LoadLevelOffline(Helpers.SafeHouseLevelName);
		Assert.True(GameBoot.RunUntil(() => Helpers.IsInSafeHouse() && GameLogic.GameplayPhase == GameLogic.Phase.Execution, 600), "no play in the safe house");
		// Play goes on past its start (the van's flags set into the room come back once, not round and round).
		GameBoot.RunFrames(30);

		// The level select screen's choice, which opens the van (UI_LevelSelectScreenController.OpenVan); then the player
		// walks into the van and the crew leaves in it.
		PersistentScripts.PlanDetails.value().m_missionString = GameBoot.TestLevel;
		SafeHouseVanSwapper.Instance.SetCorrectVanActive(false, true);
		PlayerControl player = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl;
		EngineLoop.FeedInput("down W");
		Assert.True(GameBoot.RunUntil(() => player.playerState == PlayerControl.PlayerState.Escaped, 600), "the player did not get into the van");
		EngineLoop.FeedInput("up W");
		Assert.True(GameBoot.RunUntil(() => Helpers.IsInScene(GameBoot.TestLevel) && GameLogic.GameplayPhase == GameLogic.Phase.Execution, 900), "the mission did not load");
	}
}

// Starts as the README's start does, pointed at the game server stand-in; with -usingpatchables, a newer file set
// on the stand-in replaces a tuneable file.
public class ServedStartTests : IDisposable
{
	readonly GameHttpServer.Server m_server = new GameHttpServer.Server();
	readonly string m_folder = Path.Combine(Path.GetTempPath(), "patchables-" + Guid.NewGuid().ToString("N"));

	public ServedStartTests()
	{
		GameBoot.StartServerRun();
		EngineLoop.SetDataFolder(Path.Combine(m_folder, "data"));
		m_server.Start(GameBoot.FreeLoopbackPort());
	}

	public void Dispose()
	{
		GameBoot.EndServerRun();
		GameBoot.ResetLevelLoadState();
		Bootstrap.CmdLineOptions.UsingPatchables = false;
		m_server.Stop();
		EngineLoop.SetDataFolder(Path.Combine(Directory.GetCurrentDirectory(), "PlayerData"));
		Directory.Delete(m_folder, true);
	}

	[Fact]
	public void AStartLogsNoException()
	{
		Bootstrap.CmdLineOptions.ServerAddress = m_server.Address;
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			GameBoot.StartBootstrap();
			GameBoot.RunUntilServed(() => false, 100);
		}
		finally { Console.SetOut(old); }
		string[] exceptions = Regex.Matches(log.ToString(), @"^\S*Exception\b.*\n.*", RegexOptions.Multiline).Select(m => m.Value).ToArray();
		Assert.True(exceptions.Length == 0, string.Join("\n", exceptions));
		Assert.NotNull(NetRoomGameView.Instance);
	}

	[Fact]
	public void ANewerTuneableFileOnTheServerIsDownloadedCheckedAndUsed()
	{
		// File set 2 on the server holds the safe house's level file, version 2, in the form the game reads a tuneable file.
		string served = Path.Combine(m_folder, "served");
		Directory.CreateDirectory(Path.Combine(served, "TuneableFiles"));
		File.WriteAllText(Path.Combine(served, "localVersions.json"), "{\"fileSetId\":2,\"m_fileset\":{\"TuneableFiles/SafeHouse.json\":2}}");
		File.WriteAllText(Path.Combine(served, "TuneableFiles", "SafeHouse.json.2"), GameBoot.Enc("{\"#include\":\"AI\",\"LevelTier\":3}"));
		m_server.PatchablesFolder = served;
		Bootstrap.CmdLineOptions.UsingPatchables = true;
		Bootstrap.CmdLineOptions.ServerAddress = m_server.Address;
		GameBoot.StartBootstrap();
		Assert.True(GameBoot.RunUntilServed(() => NetGaeConfigManager.Instance.RecentVersion == 2), "no newer file set");

		// The safe house's level data loads through the patchables.
		FadeinOut.GetFader().FadeOut(Helpers.SafeHouseLevelName);
		Assert.True(GameBoot.RunUntilServed(() => Helpers.IsInSafeHouse() && LevelData.levelLoadState >= LevelData.LevelLoadState.LoadingData && LevelData.levelLoadState != LevelData.LevelLoadState.Unloading), "no level data");
		Assert.Equal(Patchable.System.Status.upToDate, Patchable.System.status);
		Assert.Equal(2, Patchable.System.fileSetId);
		Assert.Equal(2, LevelData.levelTier);
	}
}

// The PS4 path: the platform object the PS4's first scene holds, over the Sony NP stand-in.
public class SonyNpTests : IDisposable
{
	public SonyNpTests() { EngineLoop.Reset(); }
	public void Dispose()
	{
		GameBoot.EndRun();
		UI_TitleScreenWaitUntilMainProfileLoaded.CustomDataInvite_RoomToJoin = string.Empty;
	}

	[Fact]
	public void OnceTheToolkitStartsTheSignedInUsersProfileAndFriendsAreRequested()
	{
		GameObject platform = new GameObject("SonyNp");
		platform.AddComponent<OnScreenLog>();
		SonyNpMain np = platform.AddComponent<SonyNpMain>();
		Assert.True(GameBoot.RunUntil(() => np.GotFriendsList, 5), "no friends list");
		Assert.True(Sony.NP.User.IsUserProfileBusy, "own profile not requested");
	}

	[Fact]
	public void TheResultsLeaderboardFillsWithTheToolkitsProfilesOfItsPlayers()
	{
		GameHttpServer.Server server = new GameHttpServer.Server();
		server.Start(GameBoot.FreeLoopbackPort());
		try
		{
			Bootstrap.CmdLineOptions.ServerAddress = server.Address;
			GameBoot.BootLevel(logic => logic.AddComponent<EndOfLevelBonuses>());
			GameObject platform = new GameObject("SonyNp");
			platform.AddComponent<OnScreenLog>();
			SonyNpMain np = platform.AddComponent<SonyNpMain>();
			Assert.True(GameBoot.RunUntilServed(() => NetGaeLoginManager.Instance.GetGAELoginStatus), "no login");

			// The player escapes (the run's score goes to the level's leaderboard); two keys show the leaderboard.
			UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl.playerState = PlayerControl.PlayerState.Escaped;
			Assert.True(GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<UI_MissionSummaryScreenController>() != null, 900));
			Transform leaderboard = UnityEngine.Object.FindObjectOfType<UI_MissionSummaryScreenController>().transform.Find("Leaderboard");
			for (int i = 0; i < 2; i++)
			{
				EngineLoop.FeedInput("press Space");
				GameBoot.RunFrames(5);
			}
			UI_LeaderboardEntryPanel row = leaderboard.Find("Row0").GetComponent<UI_LeaderboardEntryPanel>();
			Assert.True(GameBoot.RunUntilServed(() => row.m_scoreTexts[0].text != string.Empty), "no rows");
			Assert.True(row.m_scoreTexts[0].enabled);
			// The player's own row, checked against the profile the toolkit found: not officially verified.
			bool verified;
			Assert.True(np.TryGetIsOfficiallyVerified(NetGaeLoginManager.Instance.GetLoginName, out verified));
			Assert.False(verified || row.m_verifiedTick.enabled || np.ErrorGettingRemoteUserProfiles);
		}
		finally
		{
			server.Stop();
			Bootstrap.CmdLineOptions.ServerAddress = TestSettings.NoServer;
		}
	}

	[Fact]
	public void AnInviteOpenedFromTheSystemNamesTheRoomToJoinOnceInvitesAreSafe()
	{
		GameBoot.StartBootstrap();
		GameObject platform = new GameObject("SonyNp");
		platform.AddComponent<OnScreenLog>();
		platform.AddComponent<SonyNpMain>();
		Assert.True(GameBoot.RunUntil(() => LevelData.SafeToAcceptInvite, 600), "invites never safe");

		// The attachment as the sender's game writes it (SonyNpMessaging.Invite).
		string inbox = Path.Combine(Application.persistentDataPath, "PSN", "Inbox");
		Directory.CreateDirectory(inbox);
		using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(inbox, "invite"))))
		{
			writer.Write("Room1");
		}
		Assert.True(GameBoot.RunUntil(() => UI_TitleScreenWaitUntilMainProfileLoaded.CustomDataInvite_RoomToJoin == "Room1", 5));
	}
}
