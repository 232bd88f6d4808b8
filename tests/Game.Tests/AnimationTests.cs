using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The steps the characters' animator controllers do: their states' behaviours and their clips' events, played by the
/// Animator from the spawned player's and a guard's controller.
/// </summary>
public class AnimationTests : System.IDisposable
{
	public AnimationTests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
	}

	/// <summary>
	/// Boots into the test level, its scene holding a floor and what the test adds, and plays into it; gives the local
	/// player, spawned at the origin.
	/// </summary>
	static PlayerControl BootLevel(System.Action level = null)
	{
		GameBoot.BootLevel(logic =>
		{
			GameBoot.CreateFloor();
			level?.Invoke();
		});
		return UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl;
	}

	static void Press(string key)
	{
		EngineLoop.FeedInput("down " + key);
		EngineLoop.RunFrame();
		EngineLoop.FeedInput("up " + key);
		EngineLoop.RunFrame();
	}

	/// <summary>
	/// Presses interact in an interaction's volume: the volume reads it in the physics step, which not every frame has.
	/// </summary>
	static void Interact()
	{
		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(3);
		EngineLoop.FeedInput("up E");
		EngineLoop.RunFrame();
	}

	/// <summary>
	/// A level's interaction: a volume the player presses interact in, firing the target.
	/// </summary>
	static T CreateInteraction<T>(Vector3 at) where T : TriggerTarget
	{
		TriggerCollider trigger = GameBoot.CreateTrigger(at, TriggerCondition.TriggerType.ButtonPress, TriggerCondition.TriggerBy.Player);
		T target = trigger.gameObject.AddComponent<T>();
		trigger.m_triggerLogic.m_triggerTargets = new TriggerTarget[] { target };
		return target;
	}

	[Fact]
	public void ALadderClimbEndsAtTheTop()
	{
		PlayerControl player = BootLevel();
		ClimbLadderTriggerTarget ladder = CreateInteraction<ClimbLadderTriggerTarget>(new Vector3(0f, 0f, 0.5f));
		ladder.gameObject.AddComponent<LadderAnimations>().m_ClimbPositions = new[] { ladder.gameObject };
		GameBoot.RunFrames(3);

		Interact();
		Assert.Same(ladder.gameObject, player.m_LadderClimbObject);
		float bottom = player.transform.position.y;
		EngineLoop.FeedInput("down W");
		Assert.True(GameBoot.RunUntil(() => player.m_LadderClimbObject == null, 300));
		// The climb state lasts 2 s, climbed at 1.5 m/s.
		Assert.InRange(player.transform.position.y - bottom, 2.8f, 3.05f);
		Assert.Equal(0, player.AnimatorComponent.GetInteger(AnimationID.LadderInteraction));
		Assert.False(player.GetCollider(MovingEntity.ColliderType.Collision).isTrigger);
		Assert.True(player.rigidBody.useGravity);
	}

	static Vent CreateVent(Vector3 at)
	{
		GameObject go = new GameObject("Vent");
		go.transform.position = at;
		go.AddComponent<NetView>();
		Vent vent = go.AddComponent<Vent>();
		vent.m_enterPosition = vent.m_exitPosition = go.transform;
		vent.m_travelTime = 0.5f;
		return vent;
	}

	[Fact]
	public void AVentCrawlEntersAndComesOutOfTheOtherVent()
	{
		PlayerControl player = BootLevel();
		Vent from = CreateVent(new Vector3(0f, 0f, 1f));
		Vent to = CreateVent(new Vector3(8f, 0f, 8f));
		from.m_exitVent = to;
		to.m_exitVent = from;
		CreateInteraction<VentTriggerTarget>(new Vector3(0f, 0f, 1f)).m_ventScript = from;
		GameBoot.RunFrames(3);

		Interact();
		VentPlayerControl vents = player.m_VentPlayerControl;
		Assert.True(GameBoot.RunUntil(() => vents.VentInteractionActive && vents.m_ActiveVentTransitionEvent.CurrentVentState == VentPlayerControl.VentTransitionEvent.VentState.Waiting, 300));
		Press("E");
		Assert.True(GameBoot.RunUntil(() => !vents.VentInteractionActive, 300));
		// The crawl's last step stops a frame short of the exit.
		Assert.True(Vector3.Distance(to.transform.position, player.transform.position) < 0.5f);
		Assert.False(player.GetCollider(MovingEntity.ColliderType.Collision).isTrigger);
		Assert.True(GameBoot.RunUntil(() => player.AnimatorComponent.GetInteger(AnimationID.VentInteraction) == 0, 30));
	}

	[Fact]
	public void AReloadRefillsTheGun()
	{
		PlayerControl player = BootLevel();
		// The gun of the level's loadout, in hand.
		Gun gun = player.Inventory.GetGun(player.Inventory.m_WeaponSelectState);
		gun.m_AmmoCount = 2;
		int pool = gun.m_BulletPool;

		Press("R");
		Assert.True(player.Inventory.m_Reloading);
		Assert.True(GameBoot.RunUntil(() => !player.Inventory.m_Reloading, 120));
		Assert.Equal(gun.m_AmmoCap, gun.m_AmmoCount);
		Assert.Equal(pool - (gun.m_AmmoCap - 2), gun.m_BulletPool);
		Assert.Equal(0, player.AnimatorComponent.GetInteger(AnimationID.Reload));
	}

	[Fact]
	public void ATakedownFromCoverTakesTheGuardDown()
	{
		EnemySpawn spawn = null;
		PlayerControl player = BootLevel(() => spawn = GameBoot.CoverWithAGuardBehind());
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);

		EngineLoop.FeedInput("down LeftControl");
		Press("E");
		Assert.Equal(MovingEntity.CoverStatus.Covering, player.CurrentCoverStatus);
		Press("Mouse2");
		Assert.True(GameBoot.RunUntil(() => guard.GetHealthComponent().Dead(), 300));
		Assert.True(GameBoot.RunUntil(() => player.AnimatorComponent.GetInteger(AnimationID.TakeDownInteraction) == 0, 60));
		Assert.Null(player.CurrentEnemyBeingMeleeAttacked);
	}

	[Fact]
	public void AMeleeHitDamagesTheGuardInFront()
	{
		EnemySpawn spawn = null;
		PlayerControl player = BootLevel(() => spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 0.9f)));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		float health = guard.GetHealthComponent().GetHealth01();
		// The first swing waits out the cool-down from the start of play.
		GameBoot.RunUntil(() => Time.time > player.m_MeleeCoolDown, 60);

		Press("Mouse2");
		Assert.True(GameBoot.RunUntil(() => guard.GetHealthComponent().GetHealth01() < health, 60));
		Assert.True(GameBoot.RunUntil(() => player.AnimatorComponent.GetInteger(AnimationID.MeleeInteraction) == 0, 60));
	}

	[Fact]
	public void AGuardWithACachedThreatReportsItOnTheRadio()
	{
		EnemySpawn spawn = null;
		// Facing away from the player.
		BootLevel(() => spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 10f)));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		AIDirector director = (AIDirector)GameLogic.AIDirector;
		GameObject body = new GameObject("Body");
		guard.AIThreatEventCache.CacheEventReport(new AIThreatEvent(new ObjectAIThreatId(body), body, AIDirector.ThreatEvent.FoundDeadBody, VOManager.VO.None, null, director));

		Assert.True(GameBoot.RunUntil(() => guard.BehaviourStack.CurrentBehaviourIsType<ReportThreats>(), 120));
		Assert.Equal(0, director.CurrentThreatPoints);
		Assert.True(GameBoot.RunUntil(() => !guard.BehaviourStack.CurrentBehaviourIsType<ReportThreats>(), 300));
		Assert.True(director.CurrentThreatLevel > AIDirector.ThreatLevel.Threat1);
		Assert.False(guard.AnimatorComponent.GetBool(AnimationID.Reporting));
	}

	[Fact]
	public void AGuardWhoSeesADeadGuardInspectsItAndRadiosItIn()
	{
		EnemySpawn watcherSpawn = null, victimSpawn = null;
		// Both facing away from the player, the body in front of the watcher.
		BootLevel(() =>
		{
			watcherSpawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 4f));
			victimSpawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 9f));
		});
		AINormal watcher = GameBoot.Spawned<AINormal>(watcherSpawn);
		AINormal victim = GameBoot.Spawned<AINormal>(victimSpawn);
		AIDirector director = (AIDirector)GameLogic.AIDirector;
		GameBoot.RunFrames(3);

		victim.GetHealthComponent().SetHealth(0f, 0f, null, false);
		Assert.True(GameBoot.RunUntil(() => watcher.BehaviourStack.CurrentBehaviourIsType<InspectFloor>(), 300));
		// The reaction plays, then the guard goes to the body, and once done with it reports it on the radio.
		Assert.True(GameBoot.RunUntil(() => watcher.BehaviourStack.CurrentBehaviourIsType<ReportThreats>(), 900));
		Assert.True(Vector3.Distance(watcher.transform.position, victim.transform.position) < 2.5f);
		Assert.True(GameBoot.RunUntil(() => director.CurrentThreatLevel > AIDirector.ThreatLevel.Threat1, 300));
	}

	[Fact]
	public void AGuardPressesTheAlarmButtonAndTheAlarmSounds()
	{
		EnemySpawn spawn = null;
		Alarm alarm = null;
		BootLevel(() =>
		{
			spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 6f));
			// An alarm box on a wall, the spot to press it from in front of it.
			GameObject box = new GameObject("Alarm");
			box.transform.position = new Vector3(3f, 1.2f, 9f);
			box.AddComponent<NetView>();
			GameObject point = new GameObject("TargetPoint");
			point.transform.position = new Vector3(3f, 0f, 8.2f);
			point.transform.SetParent(box.transform, true);
			alarm = box.AddComponent<Alarm>();
			alarm.m_AlarmMesh = box;
			alarm.m_TargetPoint = point;
			alarm.m_ObjectsToActivate = new GameObject[0];
			alarm.m_ObjectsToDeactivate = new GameObject[0];
		});
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		GameBoot.RunFrames(3);

		// As a chasing guard with the alarm near asks for it.
		TriggerAlarm pressAlarm = ScriptableObject.CreateInstance<TriggerAlarm>();
		pressAlarm.Init(alarm, null, false);
		guard.DecisionManager.GetDecisionOfType<TriggerAlarmRequested>().SetBehaviour(pressAlarm);
		Assert.True(GameBoot.RunUntil(() => guard.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>(), 60));
		Assert.True(GameBoot.RunUntil(() => alarm.AlarmBeenTriggered, 600));
		Assert.True(Alarm.m_anyAlarmCurrentlyActivated);
		Assert.True(Vector3.Distance(guard.transform.position, alarm.m_TargetPoint.transform.position) < 1f);
		Assert.True(GameBoot.RunUntil(() => !guard.BehaviourStack.CurrentBehaviourIsType<TriggerAlarm>(), 120));
		Assert.Equal(0, guard.AnimatorComponent.GetInteger(AnimationID.GeneralInteraction));
	}

	[Fact]
	public void AGuardInterrogatesADownedPlayerAndExecutesHim()
	{
		EnemySpawn spawn = null;
		// Facing away from the first player.
		BootLevel(() => spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 7f)));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		PlayerControl downed = UserManager.Instance.CreatePlayer(UserManager.PlayerNumber.P2, PlayerControls.DeviceType.Joystick1, PhotonNetwork.player.ID, new byte[0], 2002, 0).PlayerControl;
		// Downed in front of the guard.
		downed.transform.position = new Vector3(0f, 0f, 9f);
		GameBoot.RunFrames(3);

		downed.GetHealthComponent().SetHealth(0f, 0f, null, false);
		Assert.True(GameBoot.RunUntil(() => guard.BehaviourStack.CurrentBehaviourIsType<Interrogate>(), 300));
		Assert.True(GameBoot.RunUntil(() => Playing(downed, "Interrogated"), 600));
		Assert.False(downed.ReadyForInterrogation);
		Assert.True(GameBoot.RunUntil(() => downed.GetHealthComponent().Dead(), 300));
		Assert.True(GameBoot.RunUntil(() => !guard.BehaviourStack.CurrentBehaviourIsType<Interrogate>(), 300));
	}

	[Fact]
	public void ATakedownTriedOnAnArmouredGuardGetsThePlayerShovedOff()
	{
		EnemySpawn spawn = null;
		PlayerControl player = BootLevel(() =>
		{
			GameObject go = new GameObject("CoverPoint");
			go.transform.position = new Vector3(0f, 0f, 0.3f);
			go.AddComponent<NetView>();
			go.AddComponent<BoxCollider>().enabled = false;
			go.AddComponent<CoverPoint>().m_ShadowVolume = new GameObject("ShadowVolume");
			// An armoured guard facing away from the player, whom it has never seen.
			spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 1.2f));
			spawn.enemyOptions.enemyType = EnemyOptions.EnemyType.Class4;
		});
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		Assert.Equal(ClassType.type.type4, guard.ClassType.StartingType);

		EngineLoop.FeedInput("down LeftControl");
		Press("E");
		Assert.Equal(MovingEntity.CoverStatus.Covering, player.CurrentCoverStatus);
		Press("Mouse2");
		Assert.True(GameBoot.RunUntil(() => Playing(player, "Shove Reaction"), 60));
		Assert.True(player.DisableSenses);
		Assert.True(GameBoot.RunUntil(() => Playing(player, "Forwards Locomotion"), 300));
		Assert.False(player.DisableSenses);
		Assert.Equal(0, player.AnimatorComponent.GetInteger(AnimationID.MeleeReaction));
		Assert.Equal(0, guard.AnimatorComponent.GetInteger(AnimationID.MeleeInteraction));
		Assert.Null(guard.CurrentEnemyBeingMeleeAttacked);
		Assert.False(guard.GetHealthComponent().Dead());
	}

	/// <summary>
	/// The game's state scripts (each StateMachineBehaviour no other derives from) each sit on a state of the
	/// characters' controllers, as the player's and a guard's animators load them; the jobs above run some, while
	/// others are on steps these tests do not reach (a seated guard and its takedown, guards' talks, idles and turns,
	/// the player's throws, pick-ups and door actions).
	/// </summary>
	[Fact]
	public void EveryStateScriptOfTheGameIsOnAStateOfTheCharactersControllers()
	{
		EnemySpawn spawn = null;
		PlayerControl player = BootLevel(() => spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 10f)));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		HashSet<string> onStates = new HashSet<string>();
		foreach (RuntimeAnimatorController controller in new[] { player.AnimatorComponent.runtimeAnimatorController, guard.AnimatorComponent.runtimeAnimatorController })
		{
			foreach (JToken script in JObject.FromObject(controller).SelectTokens("layers[*].states[*].behaviours[*].type"))
			{
				onStates.Add((string)script);
			}
		}

		Type[] scripts = typeof(PlayerControl).Assembly.GetTypes().Where(t => typeof(StateMachineBehaviour).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
		foreach (Type script in scripts.Where(t => !scripts.Any(other => other.BaseType == t)))
		{
			Assert.Contains(script.Name, onStates);
		}
	}

	static bool Playing(MovingEntity character, string state)
	{
		return character.AnimatorComponent.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash(state);
	}

	/// <summary>
	/// The local player's gear: <paramref name="item"/> from its prefab, placed where the player stands as the held use
	/// button does.
	/// </summary>
	static void Place(PlayerControl player, ItemKing.Item item)
	{
		player.Inventory.CreateAndPickupItem(item);
		EngineLoop.RunFrame();
		player.Inventory.UseItem(player.Inventory.m_GearSelectState);
		EngineLoop.RunFrame();
	}

	[Fact]
	public void AGuardOnAStunMineIsStunnedThenRecovers()
	{
		EnemySpawn spawn = null;
		// A patrol round beside the player, one side of it through where the player stands; the guard walks it from
		// its far corner, away from the player.
		PlayerControl player = BootLevel(() => spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(10f, 0f, -6f), DispositionOptions.Disposition.Patrol,
			GameBoot.Route(new Vector3(0f, 0f, -3f), new Vector3(0f, 0f, 3f), new Vector3(10f, 0f, 3f), new Vector3(10f, 0f, -6f))));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);

		Place(player, ItemKing.Item.StunMine);
		// The player sneaks off out of the guard's sight; the guard's round takes him onto the mine, armed by then.
		EngineLoop.FeedInput("down LeftControl");
		EngineLoop.FeedInput("down A");
		GameBoot.RunFrames(540);
		EngineLoop.FeedInput("up A");
		EngineLoop.FeedInput("up LeftControl");
		Assert.True(guard.BehaviourStack.CurrentBehaviourIsType<Patrol>());
		Assert.True(GameBoot.RunUntil(() => Playing(guard, "Stunned"), 900));
		Assert.True(guard.GetHealthComponent().Stunned());
		GameBoot.RunFrames(2);
		Assert.False(guard.rigidBody.useGravity);
		Assert.True(GameBoot.RunUntil(() => Playing(guard, "Forwards Locomotion"), 900));
		Assert.Equal(0, guard.AnimatorComponent.GetInteger(AnimationID.Stunned));
		Assert.True(guard.rigidBody.useGravity);
		Assert.False(guard.AnimatorComponent.applyRootMotion);
		Assert.False(guard.BehaviourStack.CurrentBehaviourIsType<NullBehaviour>());
	}

	[Fact]
	public void AGuardNearAnExplosionReactsAndCarriesOn()
	{
		EnemySpawn spawn = null;
		// Facing away, outside the blast.
		PlayerControl player = BootLevel(() => spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 4.5f)));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		Place(player, ItemKing.Item.RemoteMine);
		player.transform.position = new Vector3(-8f, 0f, 0f);
		GameBoot.RunFrames(3);

		player.Inventory.UseItem(player.Inventory.m_GearSelectState);
		Assert.True(GameBoot.RunUntil(() => Playing(guard, "Explosion Reaction"), 200));
		Assert.True(guard.BehaviourStack.CurrentBehaviourIsType<ExplosionReactionAnimationBehaviour>());
		Assert.False(guard.GetHealthComponent().Dead());
		Assert.True(GameBoot.RunUntil(() => !guard.BehaviourStack.CurrentBehaviourIsType<ExplosionReactionAnimationBehaviour>(), 200));
		Assert.True(Playing(guard, "Forwards Locomotion"));
		Assert.Equal(0, guard.AnimatorComponent.GetInteger(AnimationID.ExplosionReaction));
	}

	[Fact]
	public void AGuardWithoutAVoiceIsLeftToPhysicsWhileReactingToAnExplosion()
	{
		EnemySpawn spawn = null;
		PlayerControl player = BootLevel(() => spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 4.5f)));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		UnityEngine.Object.Destroy(guard.AIVO);
		Place(player, ItemKing.Item.RemoteMine);
		player.transform.position = new Vector3(-8f, 0f, 0f);
		GameBoot.RunFrames(3);

		player.Inventory.UseItem(player.Inventory.m_GearSelectState);
		Assert.True(GameBoot.RunUntil(() => Playing(guard, "Explosion Reaction"), 200));
		Assert.False(guard.rigidBody.isKinematic);
	}

	[Fact]
	public void ADownedPlayerWaitsReadyForInterrogationUntilRevived()
	{
		PlayerControl first = BootLevel();
		// A second player beside the first, as a second pad joins.
		PlayerControl downed = UserManager.Instance.CreatePlayer(UserManager.PlayerNumber.P2, PlayerControls.DeviceType.Joystick1, PhotonNetwork.player.ID, new byte[0], 2002, 0).PlayerControl;
		GameBoot.RunFrames(3);

		Health health = downed.GetHealthComponent();
		health.SetHealth(0f, 0f, null, false);
		Assert.True(health.Downed);
		Assert.False(health.Dead());
		Assert.True(first.IsAliveNotDowned());
		Assert.True(GameBoot.RunUntil(() => Playing(downed, "Waiting Downed"), 5));
		Assert.True(downed.ReadyForInterrogation);
		// The first player holds revive beside it.
		EngineLoop.FeedInput("down E");
		Assert.True(GameBoot.RunUntil(() => !health.Downed, 200));
		EngineLoop.FeedInput("up E");
		Assert.True(health.Alive());
		Assert.Equal(PlayerControl.PlayerState.Playing, downed.playerState);
		Assert.True(Playing(downed, "Revived"));
		Assert.True(GameBoot.RunUntil(() => Playing(downed, "Forwards Locomotion"), 120));
	}
}
