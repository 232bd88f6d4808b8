using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Guards and civilians come from the level's spawners through the game's own spawning (the AIEnemy and AINPC
/// prefabs), and each player gets the game camera prefab.
/// </summary>
public class SpawnTests : IDisposable
{
	readonly StringWriter m_log = new StringWriter();
	readonly TextWriter m_out = Console.Out;

	public SpawnTests()
	{
		GameBoot.StartOfflineRun();
		Console.SetOut(m_log);
	}

	public void Dispose()
	{
		Console.SetOut(m_out);
		GameBoot.EndRun();
	}

	/// <summary>
	/// Boots into the test level (GameBoot.BootLevel), its scene holding the floor and what <paramref name="level"/>
	/// adds (given the level's wave manager); runs into play.
	/// </summary>
	static void BootLevel(Action<AIWaveManager> level)
	{
		GameBoot.BootLevel(logic =>
		{
			GameBoot.CreateFloor();
			level(logic.GetComponent<AIWaveManager>());
		});
		Assert.Equal(GameLogic.Phase.Execution, GameLogic.GameplayPhase);
	}

	void AssertNoInstantiateOfNull()
	{
		Assert.DoesNotContain("The Object you want to instantiate is null", m_log.ToString());
	}

	[Fact]
	public void SpawnedGuardsAndACivilianAppearAndAGuardChasesThePlayerItSees()
	{
		EnemySpawn patrolling = null, watching = null;
		NPCSpawn civilian = null;
		BootLevel(waves =>
		{
			// A guard on patrol out of the player's way; six metres from the player, one stands facing away from the
			// player; a civilian stands aside.
			Vector3[] corners = { new Vector3(14f, 0f, -14f), new Vector3(18f, 0f, -14f), new Vector3(18f, 0f, -10f) };
			patrolling = GameBoot.Spawner<EnemySpawn>(new Vector3(14f, 0f, -18f), DispositionOptions.Disposition.Patrol, GameBoot.Route(corners));
			watching = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 6f));
			civilian = GameBoot.Spawner<NPCSpawn>(new Vector3(-10f, 0f, 10f));
		});
		PlayerControl player = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl;
		AINormal guard = GameBoot.Spawned<AINormal>(watching);
		Assert.True(GameBoot.Spawned<AINormal>(patrolling).BehaviourStack.CurrentBehaviourIsType<Patrol>());
		Assert.NotNull(GameBoot.Spawned<AINPC>(civilian));
		Assert.Equal(ClassType.type.type1, guard.ClassType.StartingType);

		// The player steps in front of the standing guard: seen, it gives chase, and its state icon shows it.
		player.transform.position = new Vector3(0f, 0f, 12f);
		bool seen = false, chased = false, agroIcon = false;
		for (int frame = 0; frame < 300 && !(seen && agroIcon); frame++)
		{
			EngineLoop.RunFrame();
			seen |= guard.TimeSensedFor(player) > 0f;
			chased |= guard.BehaviourStack.CurrentBehaviourIsType<Chase>();
			agroIcon |= chased && guard.AIObserved.BehaviourIndicator == AIBehaviour.eBehaviourIndicator.Agro;
		}
		Assert.True(seen);
		Assert.True(chased, guard.BehaviourStack.CurrentBehaviour().ToString());
		Assert.True(agroIcon);
		AssertNoInstantiateOfNull();
	}

	[Fact]
	public void AThreatLevelReleasesItsReinforcements()
	{
		EnemyReinforcementsSpawn reinforcements = null;
		BootLevel(waves =>
		{
			// Reinforcements for threat level 2, one player: held out of play until then, let in at a point over 17 m
			// from the players.
			reinforcements = GameBoot.Spawner<EnemyReinforcementsSpawn>(new Vector3(10f, 0f, 10f), DispositionOptions.Disposition.SearchMapSummonBackup);
			GameObject point = new GameObject("ReinforcementsPoint");
			point.transform.position = new Vector3(-15f, 0f, 15f);
			reinforcements.m_spawnTransforms = new[] { point.transform };
			AIWaveManager.ThreatLevelEnemiesPlayers levels = waves.m_threatLevelEnemiesPlayers;
			levels.m_1Player.m_threatLevel2EnemySpawners = new EnemySpawn[] { reinforcements };
			waves.m_threatLevelEnemiesPlayers = levels;
		});
		AINormal guard = GameBoot.Spawned<AINormal>(reinforcements);
		Assert.False(guard.gameObject.activeSelf);

		((AIDirector)GameLogic.AIDirector).AdjustThreatLevel(10);
		EngineLoop.RunFrame();
		Assert.Equal(AIDirector.ThreatLevel.Threat2, ((AIDirector)GameLogic.AIDirector).CurrentThreatLevel);
		Assert.True(guard.gameObject.activeSelf);
		Assert.Equal(new Vector3(-15f, 0f, 15f), guard.transform.position);
		// Back with the wave's disposition: it summons backup, then searches the map.
		DispositionBehaviour disposition = guard.BehaviourStack.GetBehaviourOfType<DispositionBehaviour>();
		Assert.True(GameBoot.RunUntil(() => disposition.GetCurrentDisposition() == DispositionOptions.Disposition.SearchMap, 30), disposition.GetCurrentDisposition().ToString());
		AssertNoInstantiateOfNull();
	}

	// The camera draws the screen's full height from x, width wide.
	static void AssertScreenPart(float x, float width, Camera camera)
	{
		Assert.Equal(x, camera.rect.x, 3);
		Assert.Equal(width, camera.rect.width, 3);
		Assert.Equal(0f, camera.rect.y, 3);
		Assert.Equal(1f, camera.rect.height, 3);
	}

	[Fact]
	public void EachPlayerGetsAGameCameraThatFollowsThemSideBySide()
	{
		BootLevel(waves => { });
		UserManager users = UserManager.Instance;
		UserManager.Player first = users.GetPlayer(UserManager.PlayerNumber.P1, true);
		EngineLoop.RunFrame();
		Assert.Same(first.PlayerGO, first.cameraBehaviour.m_gameCamera.GetTarget());
		Assert.True(first.Camera.enabled);
		AssertScreenPart(0f, 1f, first.Camera);

		// A second pad joins: the screen splits left and right, each camera on its own player.
		UserManager.Player second = users.CreatePlayer(UserManager.PlayerNumber.P2, PlayerControls.DeviceType.Joystick1, PhotonNetwork.player.ID, new byte[0], 2002, 0);
		second.PlayerGO.transform.position = new Vector3(10f, 0f, 10f);
		for (int i = 0; i < 120; i++)
		{
			EngineLoop.RunFrame();
		}
		AssertScreenPart(0f, 0.5f, first.Camera);
		AssertScreenPart(0.5f, 0.5f, second.Camera);
		Assert.Same(second.PlayerGO, second.cameraBehaviour.m_gameCamera.GetTarget());
		Vector3 firstLook = first.Camera.transform.position - first.PlayerGO.transform.position, secondLook = second.Camera.transform.position - second.PlayerGO.transform.position;
		Assert.True((firstLook - secondLook).magnitude < 0.5f, firstLook + " " + secondLook);
		AssertNoInstantiateOfNull();
	}
}
