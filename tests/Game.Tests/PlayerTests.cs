using UnityEngine;
using Xunit;

public class PlayerTests : System.IDisposable
{
	public PlayerTests()
	{
		EngineLoop.Reset();
		NetManager.offlineMode = true;
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		NetManager.offlineMode = false;
	}

	static UserManager.Player BootWithPlayer()
	{
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();
		SpawnPoint spawn = new GameObject("Spawn").AddComponent<SpawnPoint>();
		spawn.m_defaultSpawn = true;
		spawn.m_player1SpawnLocation = new GameObject("P1Spawn");
		spawn.m_player2SpawnLocation = new GameObject("P2Spawn");
		spawn.m_player2SpawnLocation.transform.position = new Vector3(1f, 0f, 0f);
		GameObject logic = new GameObject("GameLogic");
		logic.AddComponent<NetView>();
		logic.AddComponent<AIDirector>();
		logic.AddComponent<LastKnownPositionManager>();
		logic.AddComponent<GameLogic>();
		for (int i = 0; i < 400 && GameLogic.GameplayPhase != GameLogic.Phase.Execution; i++)
		{
			EngineLoop.RunFrame();
		}
		System.Console.WriteLine("PHASE " + GameLogic.GameplayPhase + " players " + UserManager.Instance.GetNumPlayers(UserManager.PlayerKind.Any));
		return UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true);
	}

	[Fact]
	public void Explore()
	{
		System.IO.StringWriter w = new System.IO.StringWriter();
		System.IO.TextWriter old = System.Console.Out;
		System.Console.SetOut(w);
		try
		{
			UserManager.Player p = BootWithPlayer();
			System.Console.WriteLine("PLAYER " + (p != null) + " " + (p != null && p.PlayerControl != null));
		}
		finally
		{
			System.Console.SetOut(old);
			System.IO.File.WriteAllText("/tmp/h13/explore.log", w.ToString());
		}
	}
}
