using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;
using Xunit;

public class AITests : System.IDisposable
{
	public AITests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
	}

	static void BootIntoExecution()
	{
		GameBoot.BootLevelUntil(() => GameLogic.GameplayPhase == GameLogic.Phase.CreatePlayers && LevelData.TuneablesLoaded);
		GameBoot.EnterExecution();
		GameObject ground = new GameObject("Ground");
		ground.transform.position = new Vector3(0f, -0.1f, 0f);
		ground.AddComponent<BoxCollider>().size = new Vector3(100f, 0.2f, 100f);
		ground.layer = MultiFloor.FloorNumberToLayer(1);
	}

	/// <summary>
	/// The level's vision cone tuneables, as a gameplay level's file sets them.
	/// </summary>
	static System.Collections.Generic.Dictionary<string, object> LevelTuneables()
	{
		LevelData levelData = PersistentScripts.LevelData.value();
		return levelData.LevelTunables;
	}

	/// <summary>
	/// Every class walks, runs and searches at the same percentage of 4 m/s: the level's AISpeeds tuneables, handed out as
	/// the level load does when its tuneables are in.
	/// </summary>
	static void SetSpeeds(double percentOfMax)
	{
		var speeds = new System.Collections.Generic.Dictionary<string, object> { { "LocomotionMaxSpeed", 4.0 } };
		for (int c = 1; c <= 5; c++)
		{
			for (int v = 1; v <= 2; v++)
			{
				foreach (string name in System.Enum.GetNames(typeof(AIManager.MovementSpeed)))
				{
					speeds["Class" + c + "Variant" + v + name] = percentOfMax;
				}
			}
		}
		LevelTuneables()["AISpeeds"] = speeds;
		var loaded = (System.MulticastDelegate)typeof(LevelData).GetField("OnTuneablesLoaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		loaded.DynamicInvoke(PersistentScripts.LevelData.value());
	}

	static void SetVisionCones(double maxDistance, double instantSeeDistance, double maxTimeToSee)
	{
		foreach (string cone in new[] { "AIVisionCone", "AIInterestedVisionCone", "AIAttackVisionCone", "AIPreoccupiedVisionCone", "AITalkingVisionCone", "AIOuterVisionCone" })
		{
			LevelTuneables()[cone] = new System.Collections.Generic.Dictionary<string, object>
			{
				{ "MaxDistance", maxDistance }, { "InstantSeeDistance", instantSeeDistance }, { "MaxTimeToSee", maxTimeToSee },
				{ "HorizontalFOVDeg", 90.0 }, { "VerticalFOVDeg", 90.0 }
			};
		}
	}

	static PlayerControl CreatePlayer(Vector3 position)
	{
		GameObject go = new GameObject("Player1");
		go.transform.position = position;
		go.AddComponent<Health>();
		go.AddComponent<Rigidbody>().useGravity = false;
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<AnimatedObject>();
		go.AddComponent<VisionSenseTarget>();
		go.AddComponent<VentPlayerControl>();
		go.AddComponent<PlayerControls>();
		PlayerControl player = go.AddComponent<PlayerControl>();
		go.SendMessage("set_IsPlayerLocal", true, SendMessageOptions.DontRequireReceiver);
		return player;
	}

	/// <summary>
	/// A flat 40 m square of navmesh around the origin, as a level's navmesh asset would give.
	/// </summary>
	static void LoadFloorNavMesh()
	{
		var vertices = new[] { new[] { -20000, 0, -20000 }, new[] { 20000, 0, -20000 }, new[] { 20000, 0, 20000 }, new[] { -20000, 0, 20000 } };
		var triangles = new[] { new[] { 0, 3, 2 }, new[] { 0, 2, 1 } };
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { graphs = new[] { new { characterRadius = 0.3f, vertices, triangles } } });
		new GameObject("NavMesh").AddComponent<AstarPath>().astarData.DeserializeGraphs(System.Text.Encoding.UTF8.GetBytes(json));
	}

	static void RunFrames(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.RunFrame();
		}
	}

	static AIDirector Director { get { return (AIDirector)GameLogic.AIDirector; } }

	[Fact]
	public void AGuardThatSeesThePlayerGivesChase()
	{
		BootIntoExecution();
		LoadFloorNavMesh();
		SetVisionCones(10.0, 2.0, 1.0);
		AINormal guard = GameBoot.CreateGuard(Vector3.zero);
		PlayerControl player = CreatePlayer(new Vector3(0f, 0f, 5f));
		// Five metres ahead in the light: a glimpse makes the guard look into it, then, seen, it gives chase.
		RunFrames(20);
		Assert.True(guard.BehaviourStack.CurrentBehaviourIsType<InvestigatePlayer>(), guard.BehaviourStack.CurrentBehaviour().ToString());
		RunFrames(120);
		Assert.True(guard.TimeSensedFor(player) > 0f);
		Assert.True(guard.BehaviourStack.CurrentBehaviourIsType<Chase>(), guard.BehaviourStack.CurrentBehaviour().ToString());
		Assert.Equal(AIBehaviour.StateOfMind.Agro, guard.stateOfMind);
	}

	[Fact]
	public void APlayerBehindTheGuardOrBeyondItsConeIsNotSeen()
	{
		BootIntoExecution();
		LoadFloorNavMesh();
		SetVisionCones(10.0, 2.0, 1.0);
		AINormal guard = GameBoot.CreateGuard(Vector3.zero);
		PlayerControl behind = CreatePlayer(new Vector3(0f, 0f, -5f));
		PlayerControl far = CreatePlayer(new Vector3(0f, 0f, 18f));
		RunFrames(140);
		Assert.Equal(0f, guard.TimeSensedFor(behind));
		Assert.Equal(0f, guard.TimeSensedFor(far));
		Assert.True(guard.BehaviourStack.CurrentBehaviourIsType<StillLookAround>());
	}

	[Fact]
	public void AThreatEventRaisesTheThreatLevelAndReachesTheGuards()
	{
		BootIntoExecution();
		AINormal guard = GameBoot.CreateGuard(Vector3.zero);
		RunFrames(2);
		DecisionManagerBase decisions = guard.GetComponent<DecisionManagerBase>();
		GameObject body = new GameObject("Body");
		AIThreatEvent found = new AIThreatEvent(new ObjectAIThreatId(body), body, AIDirector.ThreatEvent.FoundDeadBody, VOManager.VO.None, null, Director);

		Assert.True(Director.ReportAIThreatEvent(found, guard.gameObject));
		Assert.Equal(10, Director.CurrentThreatPoints);
		Assert.Equal(AIDirector.ThreatLevel.Threat2, Director.CurrentThreatLevel);
		Assert.Equal(AIDirector.ThreatLevel.Threat2, decisions.m_currentThreatLevel);

		// The same body reported again by another guard is discarded.
		AIThreatEvent again = new AIThreatEvent(new ObjectAIThreatId(body), body, AIDirector.ThreatEvent.FoundDeadBody, VOManager.VO.None, null, Director);
		Assert.False(Director.ReportAIThreatEvent(again, guard.gameObject));
		Assert.Equal(10, Director.CurrentThreatPoints);

		// Lowering steps back down and never below zero points.
		Director.AdjustThreatLevel(-25);
		Assert.Equal(0, Director.CurrentThreatPoints);
		Assert.Equal(AIDirector.ThreatLevel.Threat1, decisions.m_currentThreatLevel);
	}

	[Fact]
	public void ALevelTriggerReportsItsThreatEventOnce()
	{
		BootIntoExecution();
		GameObject go = new GameObject("AlarmTrigger");
		go.SetActive(false);
		AIThreatEventTriggerTarget trigger = go.AddComponent<AIThreatEventTriggerTarget>();
		trigger.m_aiThreatEvent = new AIThreatEvent { m_threatEvent = AIDirector.ThreatEvent.AlarmActivated };
		go.SetActive(true);

		trigger.Activate(null, TriggerCollider.ActivateReason.Enter, null);
		Assert.Equal(10, Director.CurrentThreatPoints);
		Assert.Same(go, trigger.m_aiThreatEvent.m_eventLocation);
		trigger.Activate(null, TriggerCollider.ActivateReason.Enter, null);
		Assert.Equal(10, Director.CurrentThreatPoints);
	}

	/// <summary>
	/// A closed route of patrol nodes under one NodeManager, as a level lays them out.
	/// </summary>
	static GameObject CreateRoute(params Vector3[] points)
	{
		GameObject route = new GameObject("Route");
		route.SetActive(false);
		Node[] nodes = new Node[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			GameObject node = new GameObject("Node" + i);
			node.transform.SetParent(route.transform, false);
			node.transform.position = points[i];
			node.AddComponent<SphereCollider>().isTrigger = true;
			nodes[i] = node.AddComponent<Node>();
		}
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i].m_nextNode = nodes[(i + 1) % nodes.Length];
			nodes[i].m_previousNode = nodes[(i + nodes.Length - 1) % nodes.Length];
		}
		route.AddComponent<NodeManager>();
		route.SetActive(true);
		return route;
	}

	[Fact]
	public void AGuardWalksItsPatrolRoute()
	{
		BootIntoExecution();
		LoadFloorNavMesh();
		SetSpeeds(50.0);
		// A square, so each turn is one the guard makes while walking (a turn-around needs the turn animation).
		Vector3[] corners = { new Vector3(0f, 0f, 4f), new Vector3(4f, 0f, 4f), new Vector3(4f, 0f, 8f), new Vector3(0f, 0f, 8f) };
		GameObject route = CreateRoute(corners);
		AINormal guard = GameBoot.CreateGuard(Vector3.zero, DispositionOptions.Disposition.Patrol, route);
		System.Collections.Generic.List<Vector3> reached = new System.Collections.Generic.List<Vector3>();
		for (int frame = 0; frame < 900 && reached.Count < 5; frame++)
		{
			EngineLoop.RunFrame();
			foreach (Vector3 corner in corners)
			{
				if ((guard.transform.position - corner).magnitude < 1.2f && (reached.Count == 0 || reached[reached.Count - 1] != corner))
				{
					reached.Add(corner);
				}
			}
		}
		Assert.True(guard.BehaviourStack.CurrentBehaviourIsType<Patrol>());
		// From the nearest corner on round the square, in one direction, back to where it began.
		Assert.Equal(5, reached.Count);
		Assert.Equal(corners[0], reached[0]);
		Assert.Equal(corners[0], reached[4]);
		Assert.Equal(corners[2], reached[2]);
	}
}
