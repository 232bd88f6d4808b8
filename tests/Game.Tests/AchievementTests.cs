using System;
using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

// Achievements (TuneableFiles/Achievements) awarded from stat events through AchievementSystem to the Steam stand-in.
public class AchievementTests : IDisposable
{
	readonly string m_folder = Path.Combine(Path.GetTempPath(), "h14-achievements-" + Guid.NewGuid().ToString("N"));

	// A destroyed level leaves the static load state at Unloading, in which CoroutineHoster (the audio clips' set-up) refuses to start.
	static void ResetLevelState()
	{
		typeof(LevelData).GetField("m_levelLoadState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, LevelData.LevelLoadState.Unloaded);
	}

	public AchievementTests()
	{
		EngineLoop.Reset();
		ResetLevelState();
		EngineLoop.SetDataFolder(m_folder);
		typeof(Bootstrap).Assembly.GetType("SteamManager").GetField("s_EverInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// Offline, as PlayerTests boots: the level's spawn point and spawner create the local player, whose
		// achievements are made once the level has loaded.
		NetConfig.MadeOnlineOrOfflineChoice = true;
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();
		SpawnPoint spawn = new GameObject("Spawn").AddComponent<SpawnPoint>();
		spawn.m_defaultSpawn = true;
		spawn.m_player1SpawnLocation = new GameObject("P1Spawn");
		spawn.m_player2SpawnLocation = new GameObject("P2Spawn");
		new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
		GameObject logic = new GameObject("GameLogic");
		logic.AddComponent<NetView>();
		logic.AddComponent<AIDirector>();
		logic.AddComponent<LastKnownPositionManager>();
		logic.AddComponent<GameLogic>();
		for (int i = 0; i < 600 && GameLogic.GameplayPhase != GameLogic.Phase.Execution; i++)
		{
			EngineLoop.RunFrame();
		}
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		NetManager.offlineMode = false;
		NetConfig.MadeOnlineOrOfflineChoice = false;
		ResetLevelState();
		EngineLoop.SetDataFolder(Path.Combine(Directory.GetCurrentDirectory(), "PlayerData"));
		Directory.Delete(m_folder, true);
	}

	static string[] Awarded()
	{
		string file = Path.Combine(Application.persistentDataPath, "Steam", SteamUser.GetSteamID().ToString(), "stats", "achievements.txt");
		return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
	}

	[Fact]
	public void AStatEventAwardsAnAchievementOnSteam()
	{
		StatEventSystem.ReportStat(StatsEvent.HitSquadTriggered);
		Assert.Equal(new[] { "HitSquad" }, Awarded());
	}

	[Fact]
	public void MetaDataBelowTheThresholdAndFailEventsAwardNothing()
	{
		StatEventSystem.ReportStat(StatsEvent.SeenByEnemy);
		StatEventSystem.ReportStat(StatsEvent.EscapedSuccessfully, null, new EscapedSuccessfullyStatEventMetaData(0, MissionDB.MissionType.Steal));
		StatEventSystem.ReportStat(StatsEvent.CarryablesTakenOutOfLevel, null, new IntegerStatEventMetaData(1));
		Assert.Empty(Awarded());
		StatEventSystem.ReportStat(StatsEvent.CarryablesTakenOutOfLevel, null, new IntegerStatEventMetaData(2));
		Assert.Equal(new[] { "TwoLootbagEscape" }, Awarded());
	}
}
