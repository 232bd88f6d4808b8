using System.Linq;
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

	/// <summary>
	/// The test level (a flat 40 m square of navmesh around the origin, loaded by the game's navmesh loader), its scene
	/// holding the ground and what <paramref name="level"/> adds, with its player at <paramref name="playerAt"/>; runs
	/// into play.
	/// </summary>
	static PlayerControl BootIntoLevel(Vector3 playerAt, System.Action level = null)
	{
		GameBoot.BootLevel(logic =>
		{
			Object.FindObjectOfType<SpawnPoint>().m_player1SpawnLocation.transform.position = playerAt;
			GameBoot.CreateFloor();
			level?.Invoke();
		});
		return UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl;
	}

	/// <summary>
	/// The test level with a standing guard spawned at the origin, facing along +z, and its player at <paramref name="playerAt"/>.
	/// </summary>
	static AINormal BootWithAGuard(Vector3 playerAt)
	{
		EnemySpawn spawn = null;
		BootIntoLevel(playerAt, () => spawn = GameBoot.Spawner<EnemySpawn>(Vector3.zero));
		return GameBoot.Spawned<AINormal>(spawn);
	}

	static AIDirector Director { get { return (AIDirector)GameLogic.AIDirector; } }

	[Fact]
	public void TwoCalmGuardsFacingEachOtherGreet()
	{
		// The player stands well off to the guards' side, unseen.
		AINormal first = BootWithAGuard(new Vector3(18f, 0f, 1f));
		GameBoot.RunFrames(30);
		Assert.False(first.AIVO.IsPlayingVO(VOManager.VO.Greeting));

		// A second guard, spawned 2.75 m in front of the first, facing him; each looks for the other along the
		// floor, from root to root, every tenth frame. Within the 3 m at which guards greet, beyond the 2.5 m at which
		// they stop to chat (SeenAIInteract), which would otherwise take whichever round-robin tick comes first.
		EnemySpawn spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 2.75f));
		spawn.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		Assert.True(GameBoot.RunUntil(() => spawn.ObjectsSpawned().Any(), 5));
		AINormal[] guards = { first, GameBoot.Spawned<AINormal>(spawn) };
		Assert.All(guards, guard => Assert.Equal(AIBehaviour.StateOfMind.Calm, guard.stateOfMind));
		Assert.True(GameBoot.RunUntil(() => System.Array.Exists(guards, guard => guard.AIVO.IsPlayingVO(VOManager.VO.Greeting)), 30));
	}

	[Fact]
	public void APlayerBehindTheGuardOrBeyondItsConeIsNotSeen()
	{
		AINormal guard = BootWithAGuard(new Vector3(0f, 0f, -5f));
		PlayerControl player = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl;
		GameBoot.RunFrames(140);
		Assert.Equal(0f, guard.TimeSensedFor(player));
		// Straight ahead, past the cone's 16 m.
		player.transform.position = new Vector3(0f, 0f, 18f);
		GameBoot.RunFrames(140);
		Assert.Equal(0f, guard.TimeSensedFor(player));
		Assert.True(guard.BehaviourStack.CurrentBehaviourIsType<StillLookAround>());
	}

	[Fact]
	public void AGuardThatSpotsThePlayerHoldsFireForItsShootDelay()
	{
		// Six metres in front of the guard, in its sight.
		AINormal guard = BootWithAGuard(new Vector3(0f, 0f, 6f));
		AIInventory inventory = guard.GetComponent<AIInventory>();
		Gun gun = inventory.GetGun(inventory.m_WeaponSelectState);
		Assert.True(GameBoot.RunUntil(() => guard.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>(), 600));
		int ammo = gun.m_AmmoCount;
		Assert.True(GameBoot.RunUntil(() => gun.m_AmmoCount < ammo, 600));
		// The first shot comes only once the guard has been out of calm for its 2 s delay.
		Assert.True(guard.TimeSinceCalm > 1.5f);
	}

	[Fact]
	public void AGuardOfAClassTheLevelsWeaponTableLacksStillSpotsThePlayer()
	{
		// A level whose class table (AIInfo) lists no classes; a guard spawned six metres behind the player, facing him.
		BootIntoLevel(new Vector3(0f, 0f, 6f));
		((AIManager)PersistentScripts.AIManager).AIClassInfo.Clear();
		EnemySpawn spawn = GameBoot.Spawner<EnemySpawn>(Vector3.zero);
		Assert.True(GameBoot.RunUntil(() => spawn.ObjectsSpawned().Any(), 5));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		Assert.True(GameBoot.RunUntil(() => guard.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>(), 600));
	}

	[Fact]
	public void AThreatEventRaisesTheThreatLevelAndReachesTheGuards()
	{
		// The player out of the guard's sight.
		AINormal guard = BootWithAGuard(new Vector3(-15f, 0f, -15f));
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
		BootIntoLevel(Vector3.zero);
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

	[Fact]
	public void AGuardWalksItsPatrolRoute()
	{
		// A square, so each turn is one the guard makes while walking (a turn-around needs the turn animation); the
		// player out of the guard's sight.
		Vector3[] corners = { new Vector3(0f, 0f, 4f), new Vector3(4f, 0f, 4f), new Vector3(4f, 0f, 8f), new Vector3(0f, 0f, 8f) };
		EnemySpawn spawn = null;
		BootIntoLevel(new Vector3(-15f, 0f, -15f), () => spawn = GameBoot.Spawner<EnemySpawn>(Vector3.zero, DispositionOptions.Disposition.Patrol, GameBoot.Route(corners)));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);
		System.Collections.Generic.List<Vector3> reached = new System.Collections.Generic.List<Vector3>();
		for (int frame = 0; frame < 1200 && reached.Count < 5; frame++)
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

	[Fact]
	public void AGuardJoinsAFightingGuardItSeesThoughItSawAnIdleGuardFirst()
	{
		// Three guards facing along +z: the watcher, an idle one ahead to its left and, ahead to its right, one turned
		// to face where the player will stand, out of the watcher's sight.
		EnemySpawn watching = null, fighting = null;
		BootIntoLevel(new Vector3(-18f, 0f, -18f), () =>
		{
			watching = GameBoot.Spawner<EnemySpawn>(Vector3.zero);
			GameBoot.Spawner<EnemySpawn>(new Vector3(-3f, 0f, 5f));
			fighting = GameBoot.Spawner<EnemySpawn>(new Vector3(4f, 0f, 10f));
			fighting.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		});
		AINormal watcher = GameBoot.Spawned<AINormal>(watching);
		GameBoot.RunFrames(60);
		UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControl.transform.position = new Vector3(12f, 0f, 14f);

		// The watcher decides only on its own behaviour ticks, every 15 frames while calm, so its sighting of the fight
		// must hold from one tick to the next.
		GameBoot.RunUntil(() => !watcher.BehaviourStack.CurrentBehaviourIsType<StillLookAround>(), 150);
		Assert.True(GameBoot.Spawned<AINormal>(fighting).BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>());
		Assert.True(watcher.BehaviourStack.CurrentBehaviourIsType<Chase>() || watcher.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>(), watcher.BehaviourStack.CurrentBehaviour().ToString());
	}
}
