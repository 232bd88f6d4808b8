/*
 * Spawner that turns spawnAmount into a queue of pending spawns and releases them through the
 * network spawn path at a throttled rate. During the Execution or CreatePlayers phase, each
 * DUOUpdate adds any outstanding count to the queue and spends from a per-frame allowance. That
 * allowance is static, so all GameobjectSpawners share it. The component disables itself once the
 * queue is empty. Each instance owns a Rand, created in Awake and disposed in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(GuidComponent))]
public class GameobjectSpawner : Spawner, IRandContainer
{
	void IRandContainer.InitialiseRand()
	{
		if (m_random == null)
		{
			m_random = new Rand();
			m_random.Init(this);
		}
	}

	void IRandContainer.DestroyRand()
	{
		if (m_random != null)
		{
			m_random.Dispose();
			m_random = null;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Before the first Spawning call this returns spawnAmount minus zero. Afterwards total_Spawned
	/// equals spawnAmount, so it reports only the pending count.
	/// </summary>
	public override int GetNumInProgressSpawns()
	{
		if (m_spawnsPending > 0)
		{
			return m_spawnsPending;
		}
		if (spawnAmount >= 1)
		{
			return spawnAmount - total_Spawned;
		}
		return 0;
	}

	public static GameObject spawnedObjects
	{
		get
		{
			if (m_spawnedObjects == null)
			{
				m_spawnedObjects = new GameObject("Spawned Objects");
			}
			return m_spawnedObjects;
		}
	}

	internal static void ResetSpawnCounter()
	{
		Spawner.m_spawnNum = 0;
	}

	protected override void Awake()
	{
		base.Awake();
		((IRandContainer)this).InitialiseRand();
	}

	protected override void OnDestroy()
	{
		((IRandContainer)this).DestroyRand();
		base.OnDestroy();
	}

	protected virtual bool AllowedToSpawn()
	{
		return true;
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		if (GameLogic.GameplayPhase == GameLogic.Phase.Execution || GameLogic.GameplayPhase == GameLogic.Phase.CreatePlayers)
		{
			// In the combined offline/online mode nothing is spawned until this peer has fully
			// joined.
			if (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.ConnectionDetailed != NetPeerState.Joined)
			{
				return;
			}
			if (!AllowedToSpawn())
			{
				return;
			}
			Spawning();
		}
	}

	private void Spawning()
	{
		// The first spawner to run in a new frame refills the shared allowance to one, so at most
		// one spawn per frame happens across all of them.
		if (m_allowedToSpawnFrame != Time.frameCount)
		{
			m_allowedToSpawnAllocation = allowedToSpawnPerFrame;
			m_allowedToSpawnFrame = Time.frameCount;
		}
		// Moves all outstanding spawns into the queue at once. With spawnAmount 3 and none
		// spawned, this gives 3 pending and total_Spawned 3, then one spawn per frame over three
		// frames.
		if (total_Spawned < spawnAmount)
		{
			int remaining = spawnAmount - total_Spawned;
			m_spawnsPending += remaining;
			total_Spawned = spawnAmount;
		}
		if (m_spawnsPending > 0 && m_allowedToSpawnAllocation > 0)
		{
			SpawnObject();
			m_spawnsPending--;
			m_allowedToSpawnAllocation--;
		}
		// Turns the component off once the queue is empty, including in the same call as the final
		// spawn.
		if (m_spawnsPending == 0)
		{
			enabled = false;
		}
	}

	protected override void SpawnObjectWithSceneID(int sceneViewID, int spawnNum)
	{
		if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.Spawner))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Spawner, "GameobjectSpawner.SpawnObjectWithSceneID: {0} : sceneViewID={1} spawnNum={2}", new object[] { gameObject.name, sceneViewID, spawnNum });
		}
		// An instance left in current_Instance by an override is placed on m_spawnFloorNumber
		// before the base call. It goes through its FloorFilter if it has one, otherwise its whole
		// hierarchy is relayered, and the field is then cleared.
		if (current_Instance != null)
		{
			FloorFilter floorFilter = current_Instance.GetComponentInChildren<FloorFilter>();
			if (floorFilter)
			{
				floorFilter.SetFloor(m_spawnFloorNumber, FloorFilter.SetFloorReason.Relocate, false);
			}
			else
			{
				Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(current_Instance.transform, MultiFloor.FloorNumberToLayer(m_spawnFloorNumber), true);
			}
			current_Instance = null;
		}
		base.SpawnObjectWithSceneID(sceneViewID, spawnNum);
	}

	public int spawnAmount = 1;

	public int m_spawnFloorNumber = 4;

	protected int total_Spawned;

	private int m_spawnsPending;

	protected GameObject current_Instance;

	protected Rand m_random;

	private const int allowedToSpawnPerFrame = 1;

	private static int m_allowedToSpawnAllocation;

	private static int m_allowedToSpawnFrame;

	private static GameObject m_spawnedObjects = null;
}
