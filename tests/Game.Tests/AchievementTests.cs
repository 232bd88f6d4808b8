using System;
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

// Achievements (TuneableFiles/Achievements) awarded from stat events through AchievementSystem to the Steam stand-in.
public class AchievementTests : IDisposable
{
	readonly string m_folder = Path.Combine(Path.GetTempPath(), "achievements-" + Guid.NewGuid().ToString("N"));

	public AchievementTests()
	{
		EngineLoop.Reset();
		GameBoot.ResetLevelLoadState();
		EngineLoop.SetDataFolder(m_folder);
		GameBoot.ResetSteamStarted();
		// Offline, as PlayerTests boots: the level's spawn point and spawner create the local player, whose
		// achievements are made once the level has loaded.
		GameBoot.BootOfflineWithPlayerSpawner(Vector3.zero);
	}

	public void Dispose()
	{
		GameBoot.EndRun();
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
