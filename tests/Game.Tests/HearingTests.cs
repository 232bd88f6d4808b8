using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;
using Xunit;

// Guards hear the game's sounds: AudioManager's threat callback, the hearing sensors, and the heard-threat decisions.
public class HearingTests : System.IDisposable
{
	public HearingTests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
	}

	// A flat 40 m navmesh, its AI edges and the zones NavMeshLoader.LoadOrCreate makes from them.
	static void LoadFloorNavMeshAndZones()
	{
		var vertices = new[] { new[] { -20000, 0, -20000 }, new[] { 20000, 0, -20000 }, new[] { 20000, 0, 20000 }, new[] { -20000, 0, 20000 } };
		var triangles = new[] { new[] { 0, 3, 2 }, new[] { 0, 2, 1 } };
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { graphs = new[] { new { characterRadius = 0.3f, vertices, triangles } } });
		new GameObject("NavMesh").AddComponent<AstarPath>().astarData.DeserializeGraphs(System.Text.Encoding.UTF8.GetBytes(json));
		LevelEdges edges = new GameObject("AI").AddComponent<LevelEdges>();
		edges.GenerateLevelEdgeData("AI");
		ZoneManager zones = new GameObject("Zones").AddComponent<ZoneManager>();
		zones.ClearData();
		zones.CreateZones(edges);
		GameBoot.RunUntil(() => zones.numInFlightAsyncOperations == 0, 100);
	}

	// A bag dropped the given distance in front of a standing guard, played as Carryable.OnCollisionEnter plays it.
	static AINormal DropBagInFrontOfAGuard(float distance)
	{
		// As GameBoot.BootOfflineWithPlayerSpawner, with the level's zones, search and investigate overlords.
		NetConfig.MadeOnlineOrOfflineChoice = true;
		GameBoot.StartBootstrap();
		GameBoot.CreateSpawnPoint();
		new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
		LoadFloorNavMeshAndZones();
		GameObject logic = new GameObject("GameLogic");
		logic.AddComponent<NetView>();
		logic.AddComponent<AIDirector>();
		logic.AddComponent<LastKnownPositionManager>();
		logic.AddComponent<SearchOverlord>();
		logic.AddComponent<InvestigateOverlord>();
		logic.AddComponent<GameLogic>();
		GameBoot.RunUntil(() => GameLogic.GameplayPhase == GameLogic.Phase.Execution, 600);
		AINormal guard = GameBoot.CreateGuard(new Vector3(0f, 0f, 8f));
		GameBoot.RunUntil(() => LevelData.levelLoadState == LevelData.LevelLoadState.Loaded, 100);

		GameObject bag = new GameObject("Bag");
		bag.transform.position = new Vector3(0f, 0f, 8f + distance);
		((AudioManager)PersistentScripts.AudioManager).Play("Imp_DropBag", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(bag, -1f, 2f, false, bag.transform.position, true, false));
		GameBoot.RunUntil(() => guard.BehaviourStack.BehaviourTypeInStack<Investigate>(), 60);
		return guard;
	}

	[Fact]
	public void AGuardInvestigatesANoiseInRange()
	{
		// Imp_DropBag: threat 0.5, heard to 10 m.
		Assert.True(DropBagInFrontOfAGuard(8f).BehaviourStack.BehaviourTypeInStack<Investigate>());
	}

	[Fact]
	public void AGuardDoesNotHearANoiseJustOutOfRange()
	{
		Assert.False(DropBagInFrontOfAGuard(11f).BehaviourStack.BehaviourTypeInStack<Investigate>());
	}
}
