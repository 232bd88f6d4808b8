using UnityEngine;
using Xunit;

/// <summary>
/// The level's world, as a level runs it: the trigger chain, doors, objectives, security and spawning.
/// </summary>
public class WorldTests : System.IDisposable
{
	public WorldTests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
		// Doors keep the loaded materials (assets, which a reset destroys) and every door by object.
		((System.Collections.IDictionary)typeof(Door).GetField("m_doorMaterialCollection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		Door.m_AllDoors.Clear();
	}

	/// <summary>
	/// Boots and enters the execution phase, with players made as the level's PlayerSpawner makes
	/// them (from the player prefab at the level's spawn point).
	/// </summary>
	static UserManager.Player[] BootIntoExecution(int players = 0)
	{
		GameBoot.StartBootstrap();
		GameBoot.CreateSpawnPoint();
		GameBoot.CreateGameLogic();
		EngineLoop.RunFrame();
		GameLogic.GameplayPhase = GameLogic.Phase.Execution;
		UserManager.Player[] created = new UserManager.Player[players];
		for (int i = 0; i < players; i++)
		{
			created[i] = UserManager.Instance.CreatePlayer((UserManager.PlayerNumber)i, PlayerControls.DeviceType.KeyboardMouse, PhotonNetwork.player.ID, new byte[0], 2001 + i, 0);
		}
		if (players > 0)
		{
			GameBoot.UseKeyboardAndMouse(created[0].PlayerControls);
		}
		EngineLoop.RunFrame();
		return created;
	}

	static VisibilityTriggerTarget CreateVisibilityTarget(GameObject shown)
	{
		GameObject go = new GameObject("Show");
		go.AddComponent<NetView>();
		VisibilityTriggerTarget target = go.AddComponent<VisibilityTriggerTarget>();
		target.m_targets = new[] { shown };
		target.m_visibilityAction = VisibilityTriggerTarget.VisibilityAction.On;
		return target;
	}

	[Fact]
	public void AGuardWalkingIntoAnEnterTriggerShowsItsTargets()
	{
		BootIntoExecution();
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		GameBoot.CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.AI, CreateVisibilityTarget(hidden));
		AINPC ai = GameBoot.SpawnCivilian(Vector3.zero);
		GameBoot.RunFrames(3);
		Assert.False(hidden.activeSelf);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);
		Assert.True(hidden.activeSelf);
	}

	[Fact]
	public void APlayerPressingInteractInAPressTriggerFiresItOnce()
	{
		BootIntoExecution(1);
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		VisibilityTriggerTarget target = CreateVisibilityTarget(hidden);
		target.m_toggleType = VisibilityTriggerTarget.ToggleType.ToggleOnTrigger;
		GameBoot.CreateTrigger(Vector3.zero, TriggerCondition.TriggerType.ButtonPress, TriggerCondition.TriggerBy.Player, target);
		GameBoot.RunFrames(3);
		Assert.False(hidden.activeSelf);
		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(5);
		Assert.True(hidden.activeSelf);
		EngineLoop.FeedInput("up E");
		GameBoot.RunFrames(2);
		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(2);
		Assert.False(hidden.activeSelf);
	}

	[Fact]
	public void APressMovesAOneWayTransformTargetOnceAndASecondPressLeavesItThere()
	{
		BootIntoExecution(1);
		GameObject gate = new GameObject("Gate");
		gate.transform.position = new Vector3(3f, 0f, 0f);
		GameObject go = new GameObject("Lift");
		go.SetActive(false);
		go.AddComponent<NetView>();
		TransformTriggerTarget target = go.AddComponent<TransformTriggerTarget>();
		target.m_targets = new[] { gate };
		target.m_transformAmount = new Vector3(0f, 2f, 0f);
		target.m_PressTravelTime = 0.2f;
		go.SetActive(true);
		GameBoot.CreateTrigger(Vector3.zero, TriggerCondition.TriggerType.ButtonPress, TriggerCondition.TriggerBy.Player, target);
		GameBoot.RunFrames(3);

		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(2);
		EngineLoop.FeedInput("up E");
		Assert.True(GameBoot.RunUntil(() => gate.transform.position.y > 1.9f, 60), "the press did not move the gate");
		GameBoot.RunFrames(10);
		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(2);
		EngineLoop.FeedInput("up E");
		GameBoot.RunFrames(30);
		Assert.True(gate.transform.position.y > 1.9f, "a second press moved the one-way gate back");
	}

	[Fact]
	public void AHoldCutShortByAStunStartsOverOnceThePlayerRecovers()
	{
		UserManager.Player player = BootIntoExecution(1)[0];
		GameBoot.CreateFloor();
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		VisibilityTriggerTarget target = CreateVisibilityTarget(hidden);
		target.m_toggleType = VisibilityTriggerTarget.ToggleType.ToggleOnTrigger;
		GameBoot.CreateTrigger(Vector3.zero, TriggerCondition.TriggerType.ButtonHold, TriggerCondition.TriggerBy.Player, target);
		GameBoot.RunFrames(3);

		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(60);
		player.Health.SetHealth(player.Health.m_initialHealth, 3f, null, false);
		Assert.True(player.Health.Stunned());
		Assert.True(GameBoot.RunUntil(() => !player.Health.Stunned(), 600));
		GameBoot.RunFrames(10);
		Assert.False(hidden.activeSelf);
		Assert.True(GameBoot.RunUntil(() => hidden.activeSelf, 400));
		EngineLoop.FeedInput("up E");
	}

	[Fact]
	public void APlayerReachingAnObjectiveTriggerCompletesTheObjectiveForThem()
	{
		BootIntoExecution(1);
		GameObject go = new GameObject("Objective");
		go.AddComponent<NetView>();
		ObjectiveTriggerTarget target = go.AddComponent<ObjectiveTriggerTarget>();
		target.m_objective = new Objective { m_objectiveType = PlayerScoreTracking.ObjectiveType.Primary, m_objectiveIndex = 0 };
		GameBoot.CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.Player, target);
		GameBoot.RunFrames(3);
		PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
		Assert.False(tracking.GetObjectiveComplete(PlayerScoreTracking.ObjectiveType.Primary, 0));

		UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1).PlayerGO.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);
		Assert.True(target.m_objective.completed);
		Assert.True(tracking.GetScoreDataForPlayer(UserManager.PlayerNumber.P1).HasCompletedObjective(PlayerScoreTracking.ObjectiveType.Primary, 0, false));
		Assert.True(tracking.GetAllObjectivesCompleted(false, false));
	}

	[Fact]
	public void AnObjectiveWhoseLocationListHasAnEmptySlotStillKnowsItsTargetItem()
	{
		BootIntoExecution();
		Item pistol = NetHelpers.Instantiate(NetManager.AllocateSceneViewID(), ItemKing.GetItemPrefab(ItemKing.Item.Pistol), Vector3.zero, Quaternion.identity).GetComponent<Item>();
		GameObject go = new GameObject("Objective");
		go.AddComponent<NetView>();
		ObjectiveTriggerTarget target = go.AddComponent<ObjectiveTriggerTarget>();
		target.m_objective = new Objective { m_objectiveType = PlayerScoreTracking.ObjectiveType.Secondary, m_objectiveIndex = 0 };
		target.m_objectiveLocations = new GameObject[] { null, pistol.gameObject };
		GameBoot.RunFrames(3);
		Assert.True(target.m_objective.ItemIsObjectiveTarget(pistol));
	}

	static Alarm CreateAlarm(string name, GameObject light)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<NetView>();
		Alarm alarm = go.AddComponent<Alarm>();
		alarm.m_ObjectsToActivate = new[] { light };
		alarm.m_ObjectsToDeactivate = new GameObject[0];
		return alarm;
	}

	[Fact]
	public void AGuardSettingOffTheGlobalAlarmRaisesEveryAlarmInTheLevel()
	{
		BootIntoExecution();
		GameObject light1 = new GameObject("Light1");
		GameObject light2 = new GameObject("Light2");
		light1.SetActive(false);
		light2.SetActive(false);
		Alarm first = CreateAlarm("Alarm1", light1);
		Alarm second = CreateAlarm("Alarm2", light2);
		GameObject go = new GameObject("GlobalAlarm");
		go.AddComponent<NetView>();
		GameBoot.CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.AI, go.AddComponent<GlobalAlarmActivateTriggerTarget>());
		AINPC ai = GameBoot.SpawnCivilian(Vector3.zero);
		GameBoot.RunFrames(3);
		Assert.False(Alarm.m_anyAlarmCurrentlyActivated);

		ai.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);
		Assert.True(Alarm.m_anyAlarmCurrentlyActivated);
		Assert.True(first.AlarmBeenTriggered && second.AlarmBeenTriggered);
		Assert.True(light1.activeSelf && light2.activeSelf);
	}

	/// <summary>
	/// A laser beam along +z at knee height from z = -5 to a wall at z = 8, wired to a trigger
	/// (without conditions, as the lasers require) that shows the given object.
	/// </summary>
	static SecurityLasers CreateLasers(GameObject shown)
	{
		GameObject wall = new GameObject("Wall");
		wall.transform.position = new Vector3(0f, 0f, 8f);
		wall.AddComponent<BoxCollider>().size = new Vector3(10f, 4f, 0.2f);
		GameBoot.CreateFloor();
		GameObject triggerGO = new GameObject("LaserTrigger");
		triggerGO.transform.position = new Vector3(50f, 0f, 0f);
		triggerGO.AddComponent<NetView>();
		triggerGO.AddComponent<BoxCollider>().isTrigger = true;
		TriggerCollider trigger = triggerGO.AddComponent<TriggerCollider>();
		trigger.m_triggerLogic.m_triggerTargets = new TriggerTarget[] { CreateVisibilityTarget(shown) };
		GameObject emitterGO = new GameObject("Emitter");
		emitterGO.transform.position = new Vector3(0f, 0.5f, -5f);
		emitterGO.AddComponent<LineRenderer>();
		GameObject go = new GameObject("Lasers");
		go.SetActive(false);
		go.AddComponent<NetView>();
		go.AddComponent<Health>();
		SecurityLasers lasers = go.AddComponent<SecurityLasers>();
		lasers.m_maxLaserDistance = 20f;
		lasers.m_emitters = new[] { emitterGO.AddComponent<SecurityLaserEmitter>() };
		lasers.m_trigger = trigger;
		go.SetActive(true);
		return lasers;
	}

	[Fact]
	public void APlayerCrossingALaserBeamFiresItsTrigger()
	{
		GameObject player = BootIntoExecution(1)[0].PlayerGO;
		player.transform.position = new Vector3(5f, 0f, 0f);
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		CreateLasers(hidden);
		GameBoot.RunFrames(3);
		Assert.False(hidden.activeSelf);

		player.transform.position = Vector3.zero;
		GameBoot.RunFrames(2);
		Assert.True(hidden.activeSelf);
	}

	[Fact]
	public void ATriggerSpawnsItsObjectOnceAtItsPlace()
	{
		BootIntoExecution();
		GameObject prefab = new GameObject("Crate");
		GameObject go = new GameObject("Spawn");
		go.AddComponent<NetView>();
		go.transform.position = new Vector3(0f, 0f, 5f);
		SpawnObjectTriggerTarget target = go.AddComponent<SpawnObjectTriggerTarget>();
		target.m_objectToSpawn = prefab;
		GameBoot.CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.AI, target);
		AINPC ai = GameBoot.SpawnCivilian(Vector3.zero);
		GameBoot.RunFrames(3);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);
		ai.transform.position = Vector3.zero;
		GameBoot.RunFrames(3);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);

		GameObject[] crates = System.Array.FindAll(Object.FindObjectsOfType<GameObject>(), g => g.name.StartsWith("Crate") && g != prefab);
		Assert.Single(crates);
		Assert.True(crates[0].activeSelf);
		Assert.Equal(new Vector3(0f, 0f, 5f), crates[0].transform.position);
		Assert.Same(go.transform, crates[0].transform.parent);
	}

	[Fact]
	public void DestroyingTheTargetCompletesAKillObjective()
	{
		BootIntoExecution(1);
		GameObject target = new GameObject("Generator");
		target.AddComponent<Health>();
		KillObjective kill = new GameObject("Kill").AddComponent<KillObjective>();
		kill.m_objective = new Objective { m_objectiveType = PlayerScoreTracking.ObjectiveType.Secondary, m_objectiveIndex = 0 };
		kill.m_targetObjectWithHealth = target;
		GameBoot.RunFrames(3);
		Health health = target.GetComponent<Health>();
		health.SetHealth(health.m_initialHealth * 0.5f, 0f, null, false);
		Assert.False(kill.m_objective.completed);

		health.SetHealth(0f, 0f, null, false);
		Assert.True(health.Dead());
		Assert.True(kill.m_objective.completed);
		PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
		Assert.True(tracking.GetScoreDataForPlayer(UserManager.PlayerNumber.P1).HasCompletedObjective(PlayerScoreTracking.ObjectiveType.Secondary, 0, false));
	}

	[Fact]
	public void AStunnedLaserLetsAPlayerThroughUntilItPowersBackOn()
	{
		GameObject player = BootIntoExecution(1)[0].PlayerGO;
		player.transform.position = new Vector3(5f, 0f, 0f);
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		SecurityLasers lasers = CreateLasers(hidden);
		GameBoot.RunFrames(3);
		Health health = lasers.GetComponent<Health>();
		health.SetHealth(health.m_initialHealth, 0.5f, null, false);
		GameBoot.RunFrames(2);
		player.transform.position = Vector3.zero;
		GameBoot.RunFrames(10);
		Assert.False(hidden.activeSelf);
		Assert.False(lasers.m_emitters[0].gameObject.activeSelf);

		GameBoot.RunFrames(30);
		Assert.True(lasers.m_emitters[0].gameObject.activeSelf);
		Assert.True(hidden.activeSelf);
	}

	[Fact]
	public void ATimedVisibilityTriggerHidesItsTargetsAgainAndWaitsMeanwhile()
	{
		BootIntoExecution();
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		VisibilityTriggerTarget target = CreateVisibilityTarget(hidden);
		target.m_toggleType = VisibilityTriggerTarget.ToggleType.ToggleOnTimer;
		target.m_toggleTime = 0.5f;
		GameBoot.CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.AI, target);
		AINPC ai = GameBoot.SpawnCivilian(Vector3.zero);
		GameBoot.RunFrames(3);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);
		Assert.True(hidden.activeSelf);
		Assert.False(target.SpecificShouldTrigger(null));

		GameBoot.RunFrames(30);
		Assert.False(hidden.activeSelf);
		Assert.True(target.SpecificShouldTrigger(null));
	}

	[Fact]
	public void AFireOnceConditionFiresOnlyForTheFirstEntry()
	{
		BootIntoExecution();
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		VisibilityTriggerTarget target = CreateVisibilityTarget(hidden);
		target.m_toggleType = VisibilityTriggerTarget.ToggleType.ToggleOnTrigger;
		TriggerCondition condition = GameBoot.CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.EnterAndExit, TriggerCondition.TriggerBy.AI, target).m_triggerLogic.m_conditions[0].m_triggerCondition;
		condition.m_onlyFireOnce = true;
		AINPC ai = GameBoot.SpawnCivilian(Vector3.zero);
		GameBoot.RunFrames(3);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);
		Assert.True(hidden.activeSelf);
		ai.transform.position = Vector3.zero;
		GameBoot.RunFrames(3);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);
		Assert.True(hidden.activeSelf);
		Assert.True(condition.m_preventFurtherActivations);
	}

	/// <summary>
	/// A one-leaf door at z = 5 (or <paramref name="at"/>), as the door prefab builds it: the frame, the leaf, the
	/// door's health and the distraction it sets off when broken; with <paramref name="playerTrigger"/>, the trigger
	/// that takes players' presses, three metres deep across the doorway.
	/// </summary>
	static Door CreateDoor(Door.DoorType type = Door.DoorType.Green, DoorKeypad keypad = null, bool playerTrigger = false, Vector3? at = null)
	{
		GameObject go = new GameObject("Door");
		go.SetActive(false);
		go.transform.position = at ?? new Vector3(0f, 0f, 5f);
		go.AddComponent<NetView>();
		GameObject health = new GameObject("DoorHealth");
		health.transform.SetParent(go.transform, false);
		health.AddComponent<Health>();
		GameObject leaf = new GameObject("Leaf");
		leaf.transform.SetParent(go.transform, false);
		leaf.AddComponent<MeshRenderer>();
		leaf.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 0.1f);
		leaf.AddComponent<Rigidbody>().isKinematic = true;
		GameObject frame = new GameObject("Frame");
		frame.transform.SetParent(go.transform, false);
		GameObject distraction = new GameObject("Distraction");
		distraction.transform.SetParent(go.transform, false);
		distraction.SetActive(false);
		Door door = go.AddComponent<Door>();
		door.m_DoorObjects = new[] { leaf };
		door.m_DoorFrame = frame;
		door.m_Distraction = distraction;
		door.m_doorOutlineRenderObjects = new[] { leaf };
		door.m_blackDoorBars = new GameObject[0];
		door.m_disableDoorObjects = new GameObject[0];
		door.m_physicsDoors = new GameObject[0];
		door.m_doorRagdollColliders = new BoxCollider[0];
		door.m_additionalTargets = new GameObject[0];
		door.m_doorType = type;
		door.m_redCondition.m_doorKeypad = keypad;
		door.m_redCondition.m_additionalDoorKeypads = new DoorKeypad[0];
		if (playerTrigger)
		{
			GameObject trigger = new GameObject("Player_Trigger");
			trigger.transform.SetParent(go.transform, false);
			trigger.AddComponent<NetView>();
			BoxCollider box = trigger.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(2f, 2f, 3f);
			DoorVisibilityTriggerTarget target = trigger.AddComponent<DoorVisibilityTriggerTarget>();
			target.m_door = door;
			target.m_targets = new GameObject[0];
			trigger.AddComponent<TriggerCollider>().m_triggerLogic.m_triggerTargets = new TriggerTarget[] { target };
		}
		go.SetActive(true);
		return door;
	}

	[Fact]
	public void HoldingThePromptedButtonsPicksAYellowDoorAndKicksAnother()
	{
		Door picked = null;
		Door kicked = null;
		GameBoot.BootLevel(logic =>
		{
			GameBoot.CreateFloor();
			picked = CreateDoor(Door.DoorType.Yellow, null, true, new Vector3(0f, 0f, 1f));
			kicked = CreateDoor(Door.DoorType.Yellow, null, true, new Vector3(10f, 0f, 1f));
		});
		UserManager.Player player = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true);
		HUDPrompt prompt = player.Hud.HUDPrompt;
		GameBoot.RunFrames(3);

		// In the doorway the prompt offers the lock pick (interact, E) and the kick (square, Q), each held (the level's
		// radial lengths: half a second).
		Assert.True(prompt.m_crossPromptDisplay.m_inUse);
		Assert.True(prompt.m_squarePromptDisplay.m_inUse);
		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(10);
		Assert.Equal(Door.DoorType.Yellow, picked.m_doorType);
		Assert.True(GameBoot.RunUntil(() => picked.m_doorType == Door.DoorType.Green, 60));
		EngineLoop.FeedInput("up E");
		Assert.False(picked.GetComponentInChildren<Health>().Dead());

		player.PlayerGO.transform.position = new Vector3(10f, 0f, 0f);
		GameBoot.RunFrames(3);
		Assert.True(prompt.m_squarePromptDisplay.m_inUse);
		EngineLoop.FeedInput("down Q");
		GameBoot.RunFrames(10);
		Assert.False(kicked.GetComponentInChildren<Health>().Dead());
		Assert.True(GameBoot.RunUntil(() => kicked.GetComponentInChildren<Health>().Dead(), 60));
		EngineLoop.FeedInput("up Q");
	}

	[Fact]
	public void AGuardWalkingUpToADoorSwingsItOpenAndItClosesOnceHeLeaves()
	{
		BootIntoExecution();
		GameBoot.CreateFloor();
		Door door = CreateDoor();
		GameObject go = new GameObject("DoorTarget");
		go.AddComponent<NetView>();
		DoorVisibilityTriggerTarget target = go.AddComponent<DoorVisibilityTriggerTarget>();
		target.m_door = door;
		target.m_targets = new GameObject[0];
		GameBoot.CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Stay, TriggerCondition.TriggerBy.AI, target);
		AINPC ai = GameBoot.SpawnCivilian(Vector3.zero);
		GameBoot.RunFrames(3);
		Quaternion closed = door.m_DoorObjects[0].transform.localRotation;
		Assert.False(door.DoorIsOpen);

		// Beside the leaf's swing, so the swinging leaf does not push him out again.
		ai.transform.position = new Vector3(0.9f, 0f, 4.2f);
		GameBoot.RunFrames(60);
		Assert.True(door.DoorIsOpen);
		Assert.True(Quaternion.Angle(closed, door.m_DoorObjects[0].transform.localRotation) > 45f);

		ai.transform.position = Vector3.zero;
		GameBoot.RunFrames(120);
		Assert.False(door.DoorIsOpen);
		Assert.True(Quaternion.Angle(closed, door.m_DoorObjects[0].transform.localRotation) < 1f);
	}

	[Fact]
	public void APlayerUsingTheKeypadUnlocksARedDoorAndSwitchesTheKeypadOff()
	{
		BootIntoExecution(1);
		GameObject keypadGO = new GameObject("Keypad");
		DoorKeypad keypad = keypadGO.AddComponent<DoorKeypad>();
		GameObject targetGO = new GameObject("KeypadTarget");
		targetGO.AddComponent<NetView>();
		DoorKeypadTriggerTarget target = targetGO.AddComponent<DoorKeypadTriggerTarget>();
		target.m_doorKeypad = keypad;
		GameBoot.CreateTrigger(Vector3.zero, TriggerCondition.TriggerType.ButtonPress, TriggerCondition.TriggerBy.Player, target);
		keypad.m_Trigger = Object.FindObjectOfType<TriggerCollider>().gameObject;
		Door door = CreateDoor(Door.DoorType.Red, keypad);
		GameBoot.RunFrames(3);
		Assert.Equal(Door.DoorType.Red, door.m_doorType);

		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(3);
		Assert.Equal(Door.DoorType.Green, door.m_doorType);
		Assert.False(keypad.m_Trigger.activeSelf);
	}

	[Fact]
	public void AGuardWalkingIntoADeathVolumeIsKilledAndAPlayerIsLeftAloneWhenOnlyGuardsAreAffected()
	{
		UserManager.Player player = BootIntoExecution(1)[0];
		GameObject go = new GameObject("Pit");
		go.transform.position = new Vector3(0f, 0f, 5f);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(4f, 2f, 2f);
		DeathVolume volume = go.AddComponent<DeathVolume>();
		volume.m_affectAI = true;
		AINPC ai = GameBoot.SpawnCivilian(new Vector3(1f, 0f, 0f));
		GameBoot.RunFrames(3);
		ai.transform.position = new Vector3(1f, 0f, 5f);
		player.PlayerGO.transform.position = new Vector3(-1f, 0f, 5f);
		GameBoot.RunFrames(3);
		Assert.True(ai.GetComponent<Health>().Dead());
		Assert.True(player.Health.Alive());
	}

	[Fact]
	public void APlayerStandingInAShadowIsInTheShadowVolume()
	{
		UserManager.Player player = BootIntoExecution(1)[0];
		GameObject go = new GameObject("Alcove");
		go.transform.position = new Vector3(0f, 0f, 5f);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(2f, 3f, 2f);
		ShadowVolume shadow = go.AddComponent<ShadowVolume>();
		shadow.m_useProjector = false;
		GameBoot.RunFrames(3);
		Assert.False(ShadowVolume.TrackableInAnyVolume(player.PlayerControl));

		player.PlayerGO.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(3);
		Assert.True(ShadowVolume.TrackableInAnyVolume(player.PlayerControl));
		Assert.True(shadow.TrackableInThisVolume(player.PlayerControl));

		player.PlayerGO.transform.position = Vector3.zero;
		GameBoot.RunFrames(3);
		Assert.False(ShadowVolume.TrackableInAnyVolume(player.PlayerControl));
	}

	[Fact]
	public void APlayerSteppingIntoATeleportVolumeArrivesAtItsDestination()
	{
		UserManager.Player player = BootIntoExecution(1)[0];
		GameObject destination = new GameObject("Destination");
		destination.transform.position = new Vector3(30f, 0f, 0f);
		destination.AddComponent<TeleportDestinationVolume>();
		GameObject go = new GameObject("Teleport");
		go.SetActive(false);
		go.transform.position = new Vector3(0f, 0f, 5f);
		go.AddComponent<BoxCollider>().isTrigger = true;
		TeleportVolume volume = go.AddComponent<TeleportVolume>();
		volume.m_player = true;
		volume.m_destination = destination;
		go.SetActive(true);
		GameBoot.RunFrames(3);
		player.PlayerGO.transform.position = new Vector3(0f, 0f, 5f);
		GameBoot.RunFrames(2);
		Assert.Equal(30f, player.PlayerGO.transform.position.x, 3);
	}

	[Fact]
	public void APlayerPressingATerminalHacksTheCameraWhichThenSwitchesOff()
	{
		BootIntoExecution(1);
		new GameObject("CameraColours").AddComponent<SecurityCameraColours>();
		GameObject cameraGO = new GameObject("SecurityCamera");
		cameraGO.transform.position = new Vector3(10f, 3f, 10f);
		cameraGO.AddComponent<NetView>();
		cameraGO.AddComponent<Health>();
		SecurityCameraBehaviour securityCamera = cameraGO.AddComponent<SecurityCameraBehaviour>();
		securityCamera.m_hackTimeBeforeDisabled = 0.5f;
		securityCamera.m_turretToActivate = new Turret[0];
		GameObject terminal = new GameObject("Terminal");
		terminal.AddComponent<NetView>();
		TurretActivationTriggerTarget target = terminal.AddComponent<TurretActivationTriggerTarget>();
		target.m_securityCameraBehaviours = new[] { securityCamera };
		GameBoot.CreateTrigger(Vector3.zero, TriggerCondition.TriggerType.ButtonPress, TriggerCondition.TriggerBy.Player, target);
		GameBoot.RunFrames(3);
		System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		System.Reflection.FieldInfo hacked = typeof(SecurityCameraBehaviour).GetField("m_cameraHacked", flags);
		System.Reflection.FieldInfo disabled = typeof(SecurityCameraBehaviour).GetField("m_cameraDisabled", flags);
		Assert.False((bool)hacked.GetValue(securityCamera));

		EngineLoop.FeedInput("down E");
		GameBoot.RunFrames(3);
		Assert.True((bool)hacked.GetValue(securityCamera));
		Assert.False((bool)disabled.GetValue(securityCamera));
		GameBoot.RunFrames((int)(securityCamera.m_hackTimeBeforeDisabled * 60f) + 5);
		Assert.True((bool)disabled.GetValue(securityCamera));
	}

	/// <summary>
	/// A level's fog of war over an unreachable area, a region of three points under it, projects its fog.
	/// </summary>
	[Fact]
	public void AnUnreachableFogOfWarRegionCreatesItsProjector()
	{
		FogOfWarRegion region = null;
		GameBoot.BootLevel(logic =>
		{
			GameObject go = new GameObject("Region");
			go.SetActive(false);
			go.transform.SetParent(new GameObject("FogOfWar", typeof(FogOfWar)).transform);
			foreach (Vector3 at in new[] { new Vector3(0f, 0f, 0f), new Vector3(4f, 0f, 0f), new Vector3(0f, 0f, 4f) })
			{
				GameObject point = new GameObject("Point", typeof(FogOfWarPoint));
				point.transform.SetParent(go.transform);
				point.transform.position = at;
			}
			region = go.AddComponent<FogOfWarRegion>();
			region.m_unreachable = true;
			go.SetActive(true);
		});
		Projector projector = region.GetComponentInChildren<Projector>();
		Assert.NotNull(projector);
		Assert.True(projector.enabled);
	}
}
