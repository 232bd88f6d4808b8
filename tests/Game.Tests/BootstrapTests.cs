using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BootstrapTests : System.IDisposable
{
	/// <summary>
	/// Static because the nested update objects hold no reference to the test; it is cleared in
	/// both constructor and Dispose so calls never leak between tests.
	/// </summary>
	static readonly List<string> s_calls = new List<string>();

	class CountingObject : GenericDeterministicUpdateObject
	{
		public int updates;
		/// <summary>
		/// Only DoUpdate is on, so each object records exactly one call per frame.
		/// </summary>
		public override bool DoFixedUpdate { get { return false; } }
		public override bool DoLateUpdate { get { return false; } }
		public override bool DoUpdate { get { return true; } }
		public override void DUOUpdate() { updates++; s_calls.Add("generic"); }
	}

	class EarlyObject : EarlyOrderedUpdateObject
	{
		public override uint updateOrderIndex { get { return 1; } }
		public override bool DoFixedUpdate { get { return false; } }
		public override bool DoLateUpdate { get { return false; } }
		public override bool DoUpdate { get { return true; } }
		public override void DUOUpdate() { s_calls.Add("early"); }
	}

	class LateObject : LateOrderedUpdateObject
	{
		/// <summary>
		/// The late object's index (0) is lower than the early one's (1), so the expected order
		/// shows that the update group decides before the index.
		/// </summary>
		public override uint updateOrderIndex { get { return 0; } }
		public override bool DoFixedUpdate { get { return false; } }
		public override bool DoLateUpdate { get { return false; } }
		public override bool DoUpdate { get { return true; } }
		public override void DUOUpdate() { s_calls.Add("late"); }
	}

	public BootstrapTests()
	{
		EngineLoop.Reset();
		s_calls.Clear();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		s_calls.Clear();
		// Destroying the loaded level leaves the static load state at Unloading, which later
		// tests would inherit (CoroutineHoster refuses to start while unloading).
		typeof(LevelData).GetField("m_levelLoadState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, LevelData.LevelLoadState.Unloaded);
	}

	static void Boot()
	{
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		// The first frame loads the main menu scene.
		EngineLoop.RunFrame();
		// The second frame lets the loaded menu scene become active before the tests check it.
		EngineLoop.RunFrame();
	}

	[Fact]
	public void BootUpdatesAGenericDeterministicUpdateObjectEveryFrame()
	{
		Boot();
		Assert.Equal(NetConfig.DefaultMainMenu, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		CountingObject counter = new GameObject("Counter").AddComponent<CountingObject>();
		for (int i = 0; i < 5; i++)
		{
			EngineLoop.RunFrame();
		}
		// Exactly five: an object added between frames is not updated until the next frame, then
		// once per frame.
		Assert.Equal(5, counter.updates);
	}

	[Fact]
	public void EarlyObjectsUpdateBeforeGenericOnesAndLateOnesLast()
	{
		Boot();
		// Added in the reverse of the expected order, so creation order cannot explain the result.
		new GameObject("Late").AddComponent<LateObject>();
		new GameObject("Generic").AddComponent<CountingObject>();
		new GameObject("Early").AddComponent<EarlyObject>();
		EngineLoop.RunFrame();
		Assert.Equal(new[] { "early", "generic", "late" }, s_calls);
	}

	[Fact]
	public void PersistentScriptsSurviveTheMainMenuLoad()
	{
		Boot();
		LevelData levelData = PersistentScripts.LevelData.value(true);
		Assert.NotNull(levelData);
		Assert.Same(levelData, Object.FindObjectOfType<LevelData>());
		// Assert.True uses UnityEngine.Object's bool conversion, which is false once the object is
		// destroyed.
		Assert.True(Bootstrap.Instance);
	}

	[Fact]
	public void TheMainMenuLevelDataLoads()
	{
		Boot();
		for (int i = 0; i < 300 && LevelData.levelLoadState != LevelData.LevelLoadState.Loaded; i++)
		{
			EngineLoop.RunFrame();
		}
		Assert.Equal(LevelData.LevelLoadState.Loaded, LevelData.levelLoadState);
		Assert.NotNull(Bootstrap.Instance.missionDB);
	}

	[Fact]
	public void EndOfLevelBonusesPayOnlyWhatTheReportedEventsAllow()
	{
		Boot();
		EndOfLevelBonuses bonuses = new GameObject("Bonuses").AddComponent<EndOfLevelBonuses>();
		StatEventSystem.ReportStat(StatsEvent.AlarmsTriggered);
		StatEventSystem.ReportStat(StatsEvent.SeenByCamera);
		// The two reported events rule out the alarm and not-seen bonuses; with no damage
		// reported, that bonus pays.
		bonuses.AwardEndOfLevelBonuses(true);
		Assert.False(bonuses.BonusAwarded(PlayerScoreTracking.ScoreEvent.NoAlarmsBonus));
		Assert.False(bonuses.BonusAwarded(PlayerScoreTracking.ScoreEvent.NotSeenBonus));
		Assert.True(bonuses.BonusAwarded(PlayerScoreTracking.ScoreEvent.NoDamageBonus));
		Assert.True(bonuses.BonusAwarded(PlayerScoreTracking.ScoreEvent.EscapedBonus));
		// A second call with false withdraws the escape bonus, so each call recomputes the awards
		// instead of adding to them.
		bonuses.AwardEndOfLevelBonuses(false);
		Assert.False(bonuses.BonusAwarded(PlayerScoreTracking.ScoreEvent.EscapedBonus));
	}

	[Fact]
	public void ConfigurationFlagsCastToTheGroupsAndAnalyticsOfTheSameName()
	{
		foreach (ConfigurationControl.LogGroupFlags flag in System.Enum.GetValues(typeof(ConfigurationControl.LogGroupFlags)))
		{
			string name = ((DebugHelpers.LogGroup)flag).ToString();
			// VOManager is the one flag whose group is named differently.
			Assert.True(name == flag.ToString() || (flag == ConfigurationControl.LogGroupFlags.VOManager && name == "VO"), flag.ToString());
		}
		foreach (ConfigurationControl.LogNetGroupFlags flag in System.Enum.GetValues(typeof(ConfigurationControl.LogNetGroupFlags)))
		{
			// Two flags are misspelt in ConfigurationControl; the groups keep the spelling their callers use.
			Assert.Equal(flag.ToString().Replace("LeveL", "Level").Replace("Ownersip", "Ownership"), ((DebugHelpers.LogNetGroup)flag).ToString());
		}
		foreach (ConfigurationControl.AnalyticTrackerFlags flag in System.Enum.GetValues(typeof(ConfigurationControl.AnalyticTrackerFlags)))
		{
			// The NONE flags have no member of the same name in the other enum.
			if (flag != ConfigurationControl.AnalyticTrackerFlags.AT_NONE)
			{
				// The cast goes by numeric value, so this holds only while each flag's value
				// matches the tracker of the same name without the prefix.
				Assert.Equal(flag.ToString(), "AT_" + (NetAnalytics.Tracker)flag);
			}
		}
		foreach (ConfigurationControl.AnalyticEventFlags flag in System.Enum.GetValues(typeof(ConfigurationControl.AnalyticEventFlags)))
		{
			if (flag != ConfigurationControl.AnalyticEventFlags.AE_NONE)
			{
				Assert.Equal(flag.ToString(), "AE_" + (NetAnalytics.EventCategory)flag);
			}
		}
	}

	[Fact]
	public void CommandLineReadsOptionsAndIgnoresUnknownArguments()
	{
		// The first argument is the program name; the trailing -logNetGroups with no value must
		// give an empty list.
		Bootstrap.CommandLine options = Bootstrap.CommandLine.Parse(new[]
		{
			"game", "-unknown", "-serverAddress", "http://127.0.0.1:8080", "-skipBootFlow", "-logGroups", "Gun,VO", "-netLogLevel", "Full", "-logNetGroups",
		});
		Assert.Equal("http://127.0.0.1:8080", options.ServerAddress);
		Assert.True(options.SkipBootFlow);
		// Options absent from the arguments keep their default of false.
		Assert.False(options.UsingPatchables);
		Assert.Equal(new[] { "Gun", "VO" }, options.ActiveLogGroups);
		Assert.Empty(options.ActiveLogNetGroups);
		Assert.Equal(PhotonLogLevel.Full, options.NetLogLevel);
	}
}
