using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// A level as its scene holds it, loaded the game's way (GameBoot.BootLevel), and a local player on a pad.
public class LevelLoadTests : System.IDisposable
{
	readonly StringWriter m_log = new StringWriter();
	readonly TextWriter m_out = System.Console.Out;

	public LevelLoadTests()
	{
		GameBoot.StartOfflineRun();
		System.Console.SetOut(m_log);
	}

	public void Dispose()
	{
		System.Console.SetOut(m_out);
		GameBoot.EndRun();
	}

	// Pistols lying in the level, from the item's prefab, each named as the scene names it before it wakes.
	static void Pistols(params Vector3[] positions)
	{
		GameObject items = new GameObject("Items");
		items.SetActive(false);
		for (int i = 0; i < positions.Length; i++)
		{
			GameObject pistol = (GameObject)Object.Instantiate(ItemKing.GetItemPrefab(ItemKing.Item.Pistol), positions[i], Quaternion.identity, items.transform);
			pistol.name = i == 0 ? "Pistol" : "Pistol (" + i + ")";
		}
		items.SetActive(true);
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
			Pistols(new Vector3(2f, 0f, 0f), new Vector3(3f, 0f, 0f));
			itemsAfter = items.numObjects;
			GuardSpawn("EnemySpawn", new Vector3(0f, 0f, 8f));
			GuardSpawn("EnemySpawn (1)", new Vector3(4f, 0f, 8f));
		});
		GameBoot.RunFrames(30);

		Assert.Equal(LevelData.LevelLoadState.Loaded, LevelData.levelLoadState);
		Assert.Equal(GameLogic.Phase.Execution, GameLogic.GameplayPhase);
		// The level's AI edges, which the loader builds from the navmesh it loads.
		Assert.NotNull(NavMeshLoader.AILevelEdges);
		Assert.Equal(itemsBefore + 2, itemsAfter);
		EnemySpawn[] spawns = Object.FindObjectsOfType<EnemySpawn>();
		Assert.Equal(2, spawns.Length);
		Assert.All(spawns, spawn => Assert.Single(spawn.ObjectsSpawned()));
		// Nothing on the way threw: the engine logs an exception from a message (its type, then its stack) and goes on.
		string[] thrown = Regex.Matches(m_log.ToString(), @"^\w*Exception: .*\r?\n   at .*", RegexOptions.Multiline).Select(m => m.Value).ToArray();
		Assert.True(thrown.Length == 0, string.Join("\n", thrown));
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
