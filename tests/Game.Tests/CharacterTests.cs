using UnityEngine;
using Xunit;

public class CharacterTests : System.IDisposable
{
	class Requester : IPlayerActionRequester
	{
		public int declined, began, completed;
		public void RequestDeclined() { declined++; }
		public void ActionBeginning() { began++; }
		public void ActionComplete(TriggerParams.TriggerRequirement metRequirements) { completed++; }
		public void ActionCompleteCond(TriggerCondition conditionMet) { }
		public GameObject GetInteractionPosition(PlayerControl.PlayerAction playerAction) { return null; }
	}

	class Observed : CharacterObserved
	{
	}

	public CharacterTests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
	}

	/// <summary>
	/// Starts as the host does and lets the level's game logic load the level up to creating the
	/// players (which need prefabs), then enters the execution phase, the only phase in which
	/// MovingEntityManager updates the characters. Without players in UserManager, the phase ends
	/// the level after 0.7 s, so each test stays well inside that.
	/// </summary>
	static void BootIntoExecution()
	{
		GameBoot.BootLevelUntil(() => GameLogic.GameplayPhase == GameLogic.Phase.CreatePlayers);
		Assert.Equal(GameLogic.Phase.CreatePlayers, GameLogic.GameplayPhase);
		GameBoot.EnterExecution();
		Assert.Equal(GameLogic.Phase.Execution, GameLogic.GameplayPhase);
	}

	/// <summary>
	/// Boots into the test level, its scene holding what <paramref name="level"/> makes (by default the floor), and plays
	/// into it; gives the local player the level spawns at the origin.
	/// </summary>
	static PlayerControl BootWithPlayer(System.Action<GameObject> level = null)
	{
		GameBoot.BootLevel(level ?? (logic => GameBoot.CreateFloor()));
		return UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl;
	}

	static float StepForwards(PlayerControl player, int frames)
	{
		float z = player.transform.position.z;
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.RunFrame();
		}
		return player.transform.position.z - z;
	}

	[Fact]
	public void MovingEntityManagerUpdatesAnAIAndAPlayerEachFrame()
	{
		PlayerControl player = BootWithPlayer();
		AINPC ai = GameBoot.SpawnCivilian(Vector3.zero);
		EngineLoop.RunFrame();

		EngineLoop.FeedInput("down W");
		float speed = 0f;
		for (int frame = 0; frame < 5; frame++)
		{
			// The AI takes the speed its behaviour asks for at once, in the frame after it is asked.
			ai.EntityMaxSpeed = 1f + frame;
			// Held W speeds the player up every frame (it moves in the physics steps, which not every frame has).
			EngineLoop.RunFrame();
			Assert.True(player.rigidBody.velocity.z > speed);
			speed = player.rigidBody.velocity.z;
			Assert.Equal(1f + frame, ai.RVOControllerComponent.maxSpeed);
			Assert.Equal(1f + frame, ai.RichAIComponent.maxSpeed);
		}
	}

	[Fact]
	public void NothingMovesOutsideTheExecutionPhase()
	{
		PlayerControl player = BootWithPlayer();
		EngineLoop.RunFrame();
		GameLogic.GameplayPhase = GameLogic.Phase.Results;
		EngineLoop.RunFrame();
		EngineLoop.FeedInput("down W");
		Assert.Equal(0f, StepForwards(player, 10));
	}

	[Fact]
	public void ASecondActionIsDeclinedWhileOneRunsAndTheFirstEndsWithItsAnimation()
	{
		PlayerControl player = BootWithPlayer();
		EngineLoop.RunFrame();
		Requester door = new Requester();
		Requester lever = new Requester();
		player.RequestAction(PlayerControl.PlayerAction.Door, door);
		player.RequestAction(PlayerControl.PlayerAction.DoorKick, lever);
		Assert.Equal(1, door.began);
		Assert.Equal(1, lever.declined);
		Assert.Same(door, player.CurrentActionRequester);

		// The player stands still while acting.
		EngineLoop.FeedInput("down W");
		Assert.Equal(0f, StepForwards(player, 3));
		Assert.Equal(0, door.completed);

		// The door's animation ends the action.
		Assert.True(GameBoot.RunUntil(() => door.completed == 1, 120));
		Assert.False(player.PerformingAction);
		Assert.True(StepForwards(player, 3) > 0f);
	}

	[Fact]
	public void TheCloakShieldsThePlayerFromTheAIUntilItRunsOut()
	{
		PlayerControl player = BootWithPlayer();
		EngineLoop.RunFrame();
		Assert.Equal(PlayerControl.ExposedStatus.exposed, player.GetExposedStatus());
		player.SetInvisibilityItemUsed(0.2f);
		StepForwards(player, 5);
		Assert.Equal(PlayerControl.ExposedStatus.Shielded, player.GetExposedStatus());
		Assert.False(player.VisionSenseTarget.m_visibleToAI);
		Assert.True(player.GearInvisibilityTimeRemaining < 0.2f);
		StepForwards(player, 10);
		Assert.Equal(PlayerControl.ExposedStatus.exposed, player.GetExposedStatus());
		Assert.True(player.VisionSenseTarget.m_visibleToAI);

		player.SetInvisibilityItemUsed(10f);
		player.ForceEndInvisibility();
		Assert.False(player.GearInvisibilityActive);
		Assert.True(player.VisionSenseTarget.m_visibleToAI);
	}

	[Fact]
	public void PathFindingStaysOffUntilEveryDisablerHasGivenItsKeyBack()
	{
		BootIntoExecution();
		AINPC ai = GameBoot.SpawnCivilian(Vector3.zero);
		EngineLoop.RunFrame();
		int stunned = ai.DisablePathFinding("Stunned");
		int takedown = ai.DisablePathFinding("Takedown");
		Assert.NotEqual(stunned, takedown);
		ai.EnablePathFinding(stunned);
		Assert.False(ai.PathFindingEnabled());
		ai.EnablePathFinding(stunned);
		Assert.False(ai.PathFindingEnabled());
		ai.EnablePathFinding(takedown);
		Assert.True(ai.PathFindingEnabled());
	}

	[Fact]
	public void ACharacterIsOnTheFloorOfTheGroundBeneathIt()
	{
		GameObject ceiling = null, ground = null, below = null;
		PlayerControl player = BootWithPlayer(logic =>
		{
			ceiling = new GameObject("Ceiling");
			ceiling.transform.position = new Vector3(0f, 3f, 0f);
			ceiling.AddComponent<BoxCollider>().size = new Vector3(10f, 0.2f, 10f);
			ceiling.layer = MultiFloor.FloorNumberToLayer(3);
			ground = new GameObject("Ground");
			ground.transform.position = new Vector3(0f, -0.1f, 0f);
			ground.AddComponent<BoxCollider>().size = new Vector3(10f, 0.2f, 10f);
			ground.layer = MultiFloor.FloorNumberToLayer(2);
			below = new GameObject("Below");
			below.transform.position = new Vector3(0f, -3f, 0f);
			below.AddComponent<BoxCollider>().size = new Vector3(10f, 0.2f, 10f);
			below.layer = MultiFloor.FloorNumberToLayer(1);
		});
		IMultiFloorLayer layers = player;
		Assert.Equal(MultiFloor.FloorNumberToLayer(2), layers.GetFloorLayer());
		Assert.Equal(MultiFloor.FloorNumberToLayer(2), layers.GetCachedFloorLayer());
		Assert.Same(ceiling.GetComponent<Collider>(), player.roofInfo.collider);

		// Looking down from above the ground, with the ground left out, finds the floor below it.
		RaycastHit hit;
		Assert.True(MovingEntity.GroundDetection(new Vector3(0f, 1f, 0f), Vector3.down, out hit, ground.GetComponent<Collider>()));
		Assert.Same(below.GetComponent<Collider>(), hit.collider);
	}

	[Fact]
	public void AKilledPlayerIsDeadAndNoLongerMoves()
	{
		PlayerControl player = BootWithPlayer();
		EngineLoop.FeedInput("down W");
		Assert.True(StepForwards(player, 3) > 0f);
		Assert.Equal(PlayerControl.PlayerState.Playing, player.playerState);

		player.GetHealthComponent().SetHealth(0f, 0f, null, false);
		Assert.True(player.GetHealthComponent().Dead());
		Assert.Equal(PlayerControl.PlayerState.Dead, player.playerState);
		// The next physics step still carries the last walking speed.
		EngineLoop.RunFrame();
		Assert.Equal(0f, StepForwards(player, 3));
	}

	[Fact]
	public void AGuardStunnedAgainStaysStunnedUntilTheLaterStunEnds()
	{
		// The guard ten metres ahead of the player, facing away from it.
		EnemySpawn spawn = null;
		BootWithPlayer(logic => { GameBoot.CreateFloor(); spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 10f)); });
		Health health = GameBoot.Spawned<AINormal>(spawn).GetHealthComponent();

		health.SetHealth(health.m_initialHealth, 3f, null);
		GameBoot.RunFrames(60);
		Assert.True(health.Stunned());
		health.SetHealth(health.m_initialHealth, 3f, null);
		// Past the end of the first stun, inside the second.
		GameBoot.RunFrames(150);
		Assert.True(health.Stunned());
		Assert.True(GameBoot.RunUntil(() => !health.Stunned(), 120));
	}

	[Fact]
	public void ATeleportReachesTheOtherCopiesOnceAndCarriesTheReceiveTime()
	{
		Observed owner = new GameObject("Owner").AddComponent<Observed>();
		Observed copy = new GameObject("Copy").AddComponent<Observed>();
		owner.SetTeleportedByCode();

		PhotonStream write = new PhotonStream(true, null);
		owner.OnPhotonSerializeView(write, new PhotonMessageInfo(null, 12.5, null));
		PhotonStream second = new PhotonStream(true, null);
		owner.OnPhotonSerializeView(second, new PhotonMessageInfo(null, 13.0, null));

		copy.OnPhotonSerializeView(new PhotonStream(false, write.ToArray()), new PhotonMessageInfo(null, 12.5, null));
		copy.OnPhotonSerializeView(new PhotonStream(false, second.ToArray()), new PhotonMessageInfo(null, 13.0, null));
		Assert.Equal(13.0, copy.LastNetworkDataReceivedTime);
		// Kept until read, even though the later packet had none; read once.
		Assert.True(copy.GetTeleportedByCode(true));
		Assert.True(copy.GetTeleportedByCode(false));
		Assert.False(copy.GetTeleportedByCode(false));
	}
}
