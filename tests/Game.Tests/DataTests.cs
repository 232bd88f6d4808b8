using System;
using System.IO;
using UnityEngine;
using Xunit;

// The data the code loads by path: the localisation, the job templates, the safe house's level file and the AI keys
// that a level's file includes (the test level's file, Resources/TuneableFiles/TestLevel, only includes AI's and
// names two jobs).
public class DataTests : IDisposable
{
	public DataTests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
	}

	static PlayerControl Player1 { get { return UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl; } }

	[Fact]
	public void EveryLocalisedLookupFindsItsEntry()
	{
		GameBoot.StartBootstrap();
		Assert.DoesNotContain(Enum.GetValues<LocalisationID>(), id => LocalisationSystem.GetText(id) == "LOCALISED_TEXT_NOT_FOUND");
	}

	[Fact]
	public void AnUnknownSteamLanguageFallsBackToEnglishUSAndItsPlaceholderText()
	{
		Environment.SetEnvironmentVariable("STEAM_LANGUAGE", "klingon");
		try
		{
			GameBoot.StartBootstrap();
		}
		finally
		{
			Environment.SetEnvironmentVariable("STEAM_LANGUAGE", null);
		}
		Assert.Equal(Language.EnglishUS, LocalisationSystem.GetCurrentLanguage());
		Assert.Equal("SCREENTITLE_MULTIPLAYER", LocalisationSystem.GetText(LocalisationID.SCREENTITLE_MULTIPLAYER));
	}

	[Fact]
	public void ALevelsJobsGoToThePlayerAndOneCompletes()
	{
		GameBoot.BootLevel();
		Undertaking[] jobs = ((JobsSystem)GameLogic.JobsSystem).GetJobsForPlayer(UserManager.PlayerNumber.P1).m_jobs;
		Assert.Equal(new[] { "JobTakeDown", "JobLootCreditsCollected" }, Array.ConvertAll(jobs, job => job.m_UndertakingName));

		StatEventSystem.ReportStat(StatsEvent.LootCreditsCollected, Player1, new IntegerStatEventMetaData(1));
		Assert.False(jobs[0].Completed);
		Assert.True(jobs[1].Completed);
	}

	[Fact]
	public void TheSafeHouseLoadsEveryTuneableItReads()
	{
		// The safe house's scene holds a spawn point, the player spawner and the game logic; its navmesh is test data.
		NetConfig.MadeOnlineOrOfflineChoice = true;
		GameBoot.SetLevelContent(Helpers.SafeHouseLevelName, logic => logic.AddComponent<SafeHouseGameLogic>());
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			GameBoot.StartBootstrap();
			FadeinOut.GetFader().FadeOut(Helpers.SafeHouseLevelName);
			GameBoot.RunUntil(() => GameLogic.GameplayPhase == GameLogic.Phase.Execution, 600);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Equal(LevelData.LevelLoadState.Loaded, LevelData.levelLoadState);
		Assert.True(Helpers.IsInSafeHouse());
		foreach (string missing in new[] { "No tunables file", "Missing AISpeeds", "Missing Class5Tuneables", "LevelTier has not been set", "Failed to load layout", "No Total_Time" })
		{
			Assert.DoesNotContain(missing, log.ToString());
		}
	}
}
