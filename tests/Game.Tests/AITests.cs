using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;
using Xunit;

public class AITests : System.IDisposable
{
	public AITests()
	{
		EngineLoop.Reset();
		NetManager.offlineMode = true;
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		NetManager.offlineMode = false;
	}

	static void BootIntoExecution()
	{
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();
		GameObject logic = new GameObject("GameLogic");
		logic.AddComponent<NetView>();
		logic.AddComponent<AIDirector>();
		logic.AddComponent<LastKnownPositionManager>();
		logic.AddComponent<GameLogic>();
		for (int i = 0; i < 300 && GameLogic.GameplayPhase != GameLogic.Phase.CreatePlayers; i++)
		{
			EngineLoop.RunFrame();
		}
		GameLogic.GameplayPhase = GameLogic.Phase.Execution;
		EngineLoop.RunFrame();
	}

	static AINormal CreateGuard(Vector3 position)
	{
		// As a prefab instance: every component is there before any Awake runs.
		GameObject go = new GameObject("Guard");
		go.SetActive(false);
		go.transform.position = position;
		go.AddComponent<NetView>();
		go.AddComponent<Health>();
		go.AddComponent<Rigidbody>();
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<CapsuleCollider>().isTrigger = true;
		go.AddComponent<RichAI>();
		go.AddComponent<RVOController>();
		go.AddComponent<AnimatedObject>();
		go.AddComponent<VisionSenseTarget>();
		go.AddComponent<BehaviourStack>();
		go.AddComponent<AIInventory>();
		go.AddComponent<AITraits>();
		go.AddComponent<AIThreatEventCache>();
		go.AddComponent<AIVO>();
		go.AddComponent<ClassType>();
		go.AddComponent<AICombat>();
		go.AddComponent<AINormalObserved>();
		AINormal guard = go.AddComponent<AINormal>();
		go.SetActive(true);
		// As CharacterSpawn.SetupCharacter does.
		DispositionBehaviour disposition = ScriptableObject.CreateInstance<DispositionBehaviour>();
		disposition.Init(new DispositionOptions { m_disposition = DispositionOptions.Disposition.Still }, new PatrolOptions());
		guard.BehaviourStack.AddToStackWithoutPreservation(disposition);
		return guard;
	}

	static PlayerControl CreatePlayer(Vector3 position)
	{
		GameObject go = new GameObject("Player1");
		go.transform.position = position;
		go.AddComponent<Health>();
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<AnimatedObject>();
		go.AddComponent<VisionSenseTarget>();
		go.AddComponent<PlayerControls>();
		PlayerControl player = go.AddComponent<PlayerControl>();
		go.SendMessage("set_IsPlayerLocal", true, SendMessageOptions.DontRequireReceiver);
		return player;
	}

	[Fact]
	public void Explore()
	{
		var w = new System.IO.StreamWriter("/tmp/h12/explore.txt");
		var old = System.Console.Out;
		System.Console.SetOut(w);
		try
		{
			BootIntoExecution();
			System.Console.WriteLine("=== booted");
			AINormal guard = CreateGuard(Vector3.zero);
			System.Console.WriteLine("=== guard created");
			PlayerControl player = CreatePlayer(new Vector3(0, 0, 5));
			for (int i = 0; i < 60; i++) { EngineLoop.RunFrame(); }
			System.Console.WriteLine("=== top " + guard.BehaviourStack.CurrentBehaviour() + " threat " + ((AIDirector)GameLogic.AIDirector).CurrentThreatLevel);
		}
		finally { System.Console.SetOut(old); w.Close(); }
	}
}
