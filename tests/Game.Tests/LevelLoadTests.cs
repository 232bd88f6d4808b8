using System.Linq;
using UnityEngine;
using Xunit;

// A level as its scene holds it, loaded the game's way (GameBoot.BootLevel), and a local player on a pad.
public class LevelLoadTests : System.IDisposable
{
	public LevelLoadTests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
	}

	// A pistol lying in the level, named as the scene names it.
	static void Pistol(string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.position = position;
		go.AddComponent<PhotonView>();
		go.AddComponent<NetShowInfoOfPlayer>();
		go.AddComponent<NetView>();
		go.AddComponent<BoxCollider>();
		go.AddComponent<MeshRenderer>();
		Gun gun = go.AddComponent<Gun>();
		gun.m_itemType = ItemKing.Item.Pistol;
		gun.laser_Sight = go.AddComponent<LineRenderer>();
		go.SetActive(true);
	}

	static void GuardSpawn(string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<EnemySpawn>();
	}

	[Fact]
	public void ALevelLoadsThroughTheNavMeshLoaderWithEveryItemAndSpawnerRegistered()
	{
		int itemsBefore = 0, itemsAfter = 0;
		GameBoot.BootLevel(logic =>
		{
			ItemManager items = Object.FindObjectOfType<ItemManager>();
			itemsBefore = items.numObjects;
			Pistol("Pistol", new Vector3(2f, 0f, 0f));
			Pistol("Pistol (1)", new Vector3(3f, 0f, 0f));
			itemsAfter = items.numObjects;
			GuardSpawn("EnemySpawn", new Vector3(0f, 0f, 8f));
			GuardSpawn("EnemySpawn (1)", new Vector3(4f, 0f, 8f));
		});

		Assert.Equal(LevelData.LevelLoadState.Loaded, LevelData.levelLoadState);
		Assert.Equal(GameLogic.Phase.Execution, GameLogic.GameplayPhase);
		// The level's AI edges, which the loader builds from the navmesh it loads.
		Assert.NotNull(NavMeshLoader.AILevelEdges);
		Assert.Equal(itemsBefore + 2, itemsAfter);
		EnemySpawn[] spawns = Object.FindObjectsOfType<EnemySpawn>();
		Assert.Equal(2, spawns.Length);
		Assert.All(spawns, spawn => Assert.Single(spawn.ObjectsSpawned()));
	}

	[Fact]
	public void APadPlayerMovesWithTheLeftStick()
	{
		GameBoot.BootLevel(device: "pad 1 Wireless Controller");
		UserManager.Player player = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true);
		Assert.Equal(PlayerControls.DeviceType.Joystick1, player.PlayerControls.deviceType);
		float z = player.PlayerGO.transform.position.z;

		// Pushed forwards: the stick's second axis reads up as negative.
		EngineLoop.FeedInput("axis Axis2_1 -1");
		GameBoot.RunUntil(() => false, 30);

		Assert.True(player.PlayerGO.transform.position.z - z > 0.5f);
	}
}
