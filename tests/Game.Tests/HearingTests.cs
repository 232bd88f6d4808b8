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

	// A bag dropped the given distance in front of a standing guard, played as Carryable.OnCollisionEnter plays it.
	static AINormal DropBagInFrontOfAGuard(float distance)
	{
		// The level holds the search and investigate overlords; its navmesh loader makes the AI edges and zones.
		EnemySpawn spawn = null;
		GameBoot.BootLevel(logic => spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(0f, 0f, 8f)));
		AINormal guard = GameBoot.Spawned<AINormal>(spawn);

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
