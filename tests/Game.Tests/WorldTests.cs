using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;
using Xunit;

/// <summary>
/// The level's world, as a level runs it: the trigger chain, doors, objectives, security and spawning.
/// </summary>
public class WorldTests : System.IDisposable
{
	public WorldTests()
	{
		EngineLoop.Reset();
		NetManager.offlineMode = true;
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		NetManager.offlineMode = false;
	}

	/// <summary>
	/// Boots and enters the execution phase, with players made as the level's PlayerSpawner makes
	/// them (from the player prefab at the level's spawn point).
	/// </summary>
	static UserManager.Player[] BootIntoExecution(int players = 0)
	{
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();
		SpawnPoint spawn = new GameObject("Spawn").AddComponent<SpawnPoint>();
		spawn.m_defaultSpawn = true;
		spawn.m_player1SpawnLocation = new GameObject("P1Spawn");
		spawn.m_player2SpawnLocation = new GameObject("P2Spawn");
		GameObject logic = new GameObject("GameLogic");
		logic.AddComponent<NetView>();
		logic.AddComponent<AIDirector>();
		logic.AddComponent<LastKnownPositionManager>();
		logic.AddComponent<ObjectSpawner>();
		logic.AddComponent<GameLogic>();
		EngineLoop.RunFrame();
		GameLogic.GameplayPhase = GameLogic.Phase.Execution;
		UserManager.Player[] created = new UserManager.Player[players];
		for (int i = 0; i < players; i++)
		{
			created[i] = UserManager.Instance.CreatePlayer((UserManager.PlayerNumber)i, PlayerControls.DeviceType.KeyboardMouse, PhotonNetwork.player.ID, new byte[0], 2001 + i, 0);
		}
		if (players > 0)
		{
			PlayerControls controls = created[0].PlayerControls;
			controls.PushActiveMap(PlayerControls.ActionMap.Game, 20);
			EngineLoop.FeedInput("mouse 0 0");
			controls.deviceType = PlayerControls.DeviceType.KeyboardMouse;
			controls.keyboardMapping = 0;
			controls.CheckActionMap();
		}
		EngineLoop.RunFrame();
		return created;
	}

	static AINPC CreateAI(Vector3 at)
	{
		GameObject go = new GameObject("AI0");
		go.transform.position = at;
		go.AddComponent<NetView>();
		go.AddComponent<Health>();
		go.AddComponent<Rigidbody>();
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<CapsuleCollider>().isTrigger = true;
		go.AddComponent<RichAI>();
		go.AddComponent<RVOController>();
		go.AddComponent<AnimatedObject>();
		go.AddComponent<BehaviourStack>();
		go.AddComponent<DecisionNPC>();
		go.AddComponent<AINPCObserved>();
		AINPC ai = go.AddComponent<AINPC>();
		ai.BehaviourStack.AddToStackWithoutPreservation(ScriptableObject.CreateInstance<NullBehaviour>());
		return ai;
	}

	/// <summary>
	/// A trigger volume at the given place with one condition and the given targets.
	/// </summary>
	static TriggerCondition CreateTrigger(Vector3 at, TriggerCondition.TriggerType type, TriggerCondition.TriggerBy by, params TriggerTarget[] targets)
	{
		GameObject go = new GameObject("Trigger");
		go.transform.position = at;
		go.AddComponent<NetView>();
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(2f, 2f, 2f);
		TriggerConditionComponent condition = go.AddComponent<TriggerConditionComponent>();
		condition.m_triggerCondition.m_triggerType = type;
		condition.m_triggerCondition.m_triggerBy = by;
		TriggerCollider trigger = go.AddComponent<TriggerCollider>();
		trigger.m_triggerLogic.m_conditions.Add(condition);
		trigger.m_triggerLogic.m_triggerTargets = targets;
		return condition.m_triggerCondition;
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

	static void RunFrames(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.RunFrame();
		}
	}

	[Fact]
	public void AGuardWalkingIntoAnEnterTriggerShowsItsTargets()
	{
		BootIntoExecution();
		GameObject hidden = new GameObject("Hidden");
		hidden.SetActive(false);
		CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.AI, CreateVisibilityTarget(hidden));
		AINPC ai = CreateAI(Vector3.zero);
		RunFrames(3);
		Assert.False(hidden.activeSelf);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		RunFrames(3);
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
		CreateTrigger(Vector3.zero, TriggerCondition.TriggerType.ButtonPress, TriggerCondition.TriggerBy.Player, target);
		RunFrames(3);
		Assert.False(hidden.activeSelf);
		EngineLoop.FeedInput("down E");
		RunFrames(5);
		Assert.True(hidden.activeSelf);
		EngineLoop.FeedInput("up E");
		RunFrames(2);
		EngineLoop.FeedInput("down E");
		RunFrames(2);
		Assert.False(hidden.activeSelf);
	}

	[Fact]
	public void APlayerReachingAnObjectiveTriggerCompletesTheObjectiveForThem()
	{
		BootIntoExecution(1);
		GameObject go = new GameObject("Objective");
		go.AddComponent<NetView>();
		ObjectiveTriggerTarget target = go.AddComponent<ObjectiveTriggerTarget>();
		target.m_objective = new Objective { m_objectiveType = PlayerScoreTracking.ObjectiveType.Primary, m_objectiveIndex = 0 };
		CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.Player, target);
		RunFrames(3);
		PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
		Assert.False(tracking.GetObjectiveComplete(PlayerScoreTracking.ObjectiveType.Primary, 0));

		UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1).PlayerGO.transform.position = new Vector3(0f, 0f, 5f);
		RunFrames(3);
		Assert.True(target.m_objective.completed);
		Assert.True(tracking.GetScoreDataForPlayer(UserManager.PlayerNumber.P1).HasCompletedObjective(PlayerScoreTracking.ObjectiveType.Primary, 0, false));
		Assert.True(tracking.GetAllObjectivesCompleted(false, false));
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
		CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.AI, go.AddComponent<GlobalAlarmActivateTriggerTarget>());
		AINPC ai = CreateAI(Vector3.zero);
		RunFrames(3);
		Assert.False(Alarm.m_anyAlarmCurrentlyActivated);

		ai.transform.position = new Vector3(0f, 0f, 5f);
		RunFrames(3);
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
		RunFrames(3);
		Assert.False(hidden.activeSelf);

		player.transform.position = Vector3.zero;
		RunFrames(2);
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
		CreateTrigger(new Vector3(0f, 0f, 5f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.AI, target);
		AINPC ai = CreateAI(Vector3.zero);
		RunFrames(3);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		RunFrames(3);
		ai.transform.position = Vector3.zero;
		RunFrames(3);
		ai.transform.position = new Vector3(0f, 0f, 5f);
		RunFrames(3);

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
		RunFrames(3);
		Health health = target.GetComponent<Health>();
		health.SetHealth(health.m_initialHealth * 0.5f, 0f, null, false);
		Assert.False(kill.m_objective.completed);

		health.SetHealth(0f, 0f, null, false);
		Assert.True(health.Dead());
		Assert.True(kill.m_objective.completed);
		PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
		Assert.True(tracking.GetScoreDataForPlayer(UserManager.PlayerNumber.P1).HasCompletedObjective(PlayerScoreTracking.ObjectiveType.Secondary, 0, false));
	}
}
