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
		for (int i = 0; i < 300 && (GameLogic.GameplayPhase != GameLogic.Phase.CreatePlayers || !LevelData.TuneablesLoaded); i++)
		{
			EngineLoop.RunFrame();
		}
		GameLogic.GameplayPhase = GameLogic.Phase.Execution;
		EngineLoop.RunFrame();
		GameObject ground = new GameObject("Ground");
		ground.transform.position = new Vector3(0f, -0.1f, 0f);
		ground.AddComponent<BoxCollider>().size = new Vector3(100f, 0.2f, 100f);
		ground.layer = MultiFloor.FloorNumberToLayer(1);
	}

	/// <summary>
	/// The parameters the characters' animator controller (an art asset) declares, by the types the code sets them with.
	/// </summary>
	static void GiveControllerParameters(Animator animator)
	{
		foreach (string name in "AimingGunFloat ArmAngle HoldingRifleMask IKGrabAnimationType LevelTransitionType LocomotionType MeleeAttackType ReloadVariantType ShotReactionType SittingIdleType Speed ThrowType TurnAngle VelX VelZ".Split(' '))
		{
			animator.SetFloat(name, 0f);
		}
		foreach (string name in "AimingGun AimingGunRetracted AimingItem IdlePlaying LeftArmFull LockOutStrafe LowerPistolArms MeleeAttack PickingUpItem PreviousSneakValue Reporting RightStickEngaged Scared ShotFired Throw VentInteractionActive".Split(' '))
		{
			animator.SetBool(name, false);
		}
		foreach (string name in "AbilityInteraction CoverInteraction DoorInteraction ExplosionReaction GeneralInteraction GunAimType HeldWeaponType HumanInteraction HumanReaction IKGrab IdleType InteractStrafe LadderInteraction LevelTransition MeleeInteraction MeleeReaction PickUpHeight PreviousSitting Reload SeatDeathType ShotBehindReact ShotReaction SneakType Stunned TacticalGesture TakeDownInteraction TakeDownReaction ThreatenInteraction ThreatenReaction TurningIndicator VentInteraction".Split(' '))
		{
			animator.SetInteger(name, 0);
		}
	}

	/// <summary>
	/// The level's vision cone tuneables, as a gameplay level's file sets them.
	/// </summary>
	static System.Collections.Generic.Dictionary<string, object> LevelTuneables()
	{
		LevelData levelData = PersistentScripts.LevelData.value();
		System.Console.WriteLine("=== tun " + (levelData.LevelTunables == null) + " " + (levelData.GlobalTunables == null) + " " + levelData.name);
		return levelData.LevelTunables;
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

	static AINormal CreateGuard(Vector3 position)
	{
		// As a prefab instance: every component is there before any Awake runs.
		GameObject go = new GameObject("Guard");
		go.SetActive(false);
		go.transform.position = position;
		go.AddComponent<NetView>();
		go.AddComponent<Health>();
		go.AddComponent<Rigidbody>().useGravity = false;
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<CapsuleCollider>().isTrigger = true;
		go.AddComponent<RichAI>();
		go.AddComponent<RVOController>();
		GiveControllerParameters(go.AddComponent<Animator>());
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
			SetVisionCones(10.0, 2.0, 1.0);
			AINormal guard = CreateGuard(Vector3.zero);
			System.Console.WriteLine("=== guard created");
			PlayerControl player = CreatePlayer(new Vector3(0, 0, 5));
			for (int i = 0; i < 240; i++) { EngineLoop.RunFrame(); if (i % 15 == 0) System.Console.WriteLine("=== " + i + " " + GameLogic.GameplayPhase + " " + guard.BehaviourStack.CurrentBehaviour() + " " + guard.stateOfMind + " seen " + guard.TimeSensedFor(player) + " dm " + guard.GetComponent<DecisionManagerBase>() + " so " + guard.Senses.GetSensedObjects(out SensedObject[] so) + " cone " + guard.m_visionConeFrustum.m_maxDistance + " vis " + player.VisionSenseTarget.cachedVisibleState + " all " + VisionSenseTarget.AllCount + " eye " + guard.GetHead().GetEyePosition() + guard.GetHead().GetEyeRotation().eulerAngles + " p " + player.VisionSenseTarget.ThreadSafePosition() + " n " + player.VisionSenseTarget.GetNumLookAtPositions(guard.VisionSenseTarget, player.VisionSenseTarget.numCachedLookAtPositions)); }
			System.Console.WriteLine("=== top " + guard.BehaviourStack.CurrentBehaviour() + " threat " + ((AIDirector)GameLogic.AIDirector).CurrentThreatLevel);
		}
		finally { System.Console.SetOut(old); w.Close(); }
	}
}
