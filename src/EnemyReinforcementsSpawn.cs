/*
 * Picks a spawn point for each enemy this spawner produces, keeps those enemies dormant, then
 * activates them together over the network. Spawning runs through the base class, whose
 * SetupCharacter call this class overrides to record each new instance; the enemy is then given no
 * disposition and its AI is asked to stay disabled. EnableReinforcements, which acts only offline
 * or on the master client, moves every recorded enemy to a chosen transform and sends the floors
 * to all clients in one RPC. RPC_EnableReinforcements re-enables the enemies and clears the list.
 * Spawn points are chosen near the most recently sighted player but beyond a minimum distance from
 * every player.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyReinforcementsSpawn : EnemySpawn
{
	public Transform[] m_spawnTransforms;
	public bool m_immediateEnable;

	/// <summary>
	/// Squared, so it can be compared with sqrMagnitude without a square root; it equals 17 units
	/// on the horizontal plane.
	/// </summary>
	private const float m_minHorizontalDistanceFromPlayerSqr = 17f * 17f;
	/// <summary>
	/// Seconds that must pass, measured in Time.timeSinceLevelLoad, before a used spawn transform
	/// can be chosen again.
	/// </summary>
	private const float m_minTimeToReuseSpawnTransform = 15f;

	/// <summary>
	/// Static, so every reinforcement spawner shares it: a transform used by one spawner is blocked
	/// for all of them. It maps each transform to the level time of its last use.
	/// </summary>
	private static Dictionary<Transform, float> m_usedTransformTimes = new Dictionary<Transform, float>();
	
	private UserManager m_userManager;
	private LastKnownPositionManager m_lastKnownPositionManager;
	private bool m_foundComponents;
	
	/// <summary>
	/// Enemies spawned but not yet enabled. SetupCharacter appends to it and
	/// RPC_EnableReinforcements empties it.
	/// </summary>
	private List<Spawned> m_spawned = new List<Spawned>();

	private class Spawned
	{
		public GameObject m_gameObject;
		public DispositionBehaviour m_dispositionBehaviour;
		public AI m_ai;
		public FloorFilter m_floorFilter;
		
		public Spawned(GameObject go)
		{
			m_gameObject = go;
		}
	}

	protected override void Start()
	{
		base.Start();

		if (m_spawnTransforms == null || m_spawnTransforms.Length == 0)
		{
			Debug.LogError("EnemyReinforcementsSpawn has no locations to spawn enemies at.", this);
		}

		FindComponents();
	
	}

	protected override void OnDestroy()
	{
		m_spawned = null;
		
		base.OnDestroy();
	}
	
	/// <summary>
	/// Looks up the two managers once and caches them. Both Start and the spawn-point search call
	/// it, so the search still works if it runs before Start.
	/// </summary>
	private void FindComponents()
	{
		if (m_foundComponents == false)
		{
			m_userManager = UserManager.Instance;
			m_lastKnownPositionManager = (LastKnownPositionManager)GameLogic.LastKnownPositionManager;

			m_foundComponents = true;
		}
	}
	
	protected override Transform GetSpawnTransform()
	{
		// The first listed transform is where enemies first appear. EnableReinforcements moves
		// them later.
		return m_spawnTransforms.Length > 0 ? m_spawnTransforms[0] : this.transform;
	}

	protected override void SetupCharacter(string modelPath, GameObject shellGO, int sceneViewID, int spawnNum)
	{
		base.SetupCharacter(modelPath, shellGO, sceneViewID, spawnNum);

		// current_Instance is the object that base.SetupCharacter just created.
		m_spawned.Add(new Spawned(base.current_Instance));
	}
	
	protected override void SpawnObjectWithSceneID(int sceneViewID, int spawnNum)
	{
		base.SpawnObjectWithSceneID(sceneViewID, spawnNum);

		// base.SpawnObjectWithSceneID reaches the SetupCharacter override above, so the entry
		// added during that call is the last one in the list.
		Spawned spawned = m_spawned[m_spawned.Count - 1];

		spawned.m_dispositionBehaviour = spawned.m_gameObject.GetComponent<BehaviourStack>().GetBehaviourOfType<DispositionBehaviour>();
		// With no disposition and the AI disable request, the enemy stays passive until
		// RPC_EnableReinforcements restores both.
		spawned.m_dispositionBehaviour.SetDisposition(DispositionOptions.Disposition.None);

		spawned.m_ai = spawned.m_gameObject.GetComponent<AI>();
		spawned.m_ai.RequestDisable();

		spawned.m_floorFilter = spawned.m_gameObject.GetComponentInChildren<FloorFilter>();
		
		if (m_immediateEnable)
		{
			EnableReinforcements(false);
		}
	}
	
	public void EnableReinforcements(bool doPIP)
	{
		// Only the authority picks positions and floors. Other clients get the floors from the
		// RPC.
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			if (m_netView != null)
			{
				int packedFloors = 0;
				
				for (int i = 0, count = m_spawned.Count; i < count; i++)
				{
					Spawned spawned = m_spawned[i];
					
					Transform spawnTransform;
					int spawnFloor;
					GetSpawnRepositionTransformAndFloor(out spawnTransform, out spawnFloor);
					
					spawned.m_gameObject.transform.position = spawnTransform.position;
					spawned.m_gameObject.transform.rotation = spawnTransform.rotation;
					
					// Each enemy's floor takes four bits at offset 4*i. For example, floors 2 and
					// 3 for enemies 0 and 1 give 2 | (3 << 4) = 50.
					packedFloors |= (spawnFloor << (4 * i));
				}
				
				m_netView.RPC("RPC_EnableReinforcements", NetTargets.All, doPIP, packedFloors);
			}
			else
			{
				Debug.LogErrorFormat(this, "EnableReinforcements : NetView component missing from {0}", gameObject.name);
			}
		}
	}
	
	[PunRPC]
	private void RPC_EnableReinforcements(bool doPIP, int packedFloors)
	{
		int count = m_spawned.Count;
		
		for (int i = 0; i < count; i++)
		{
			Spawned spawned = m_spawned[i];
			
			// Reverses the packing. With 50 and i = 1, (50 >> 4) & 0xf gives 3.
			int floor = (packedFloors >> (4 * i)) & 0xf;
			if (spawned.m_floorFilter != null)
			{
				spawned.m_floorFilter.SetFloor(floor, FloorFilter.SetFloorReason.Relocate, true);
			}
			else
			{
				// Without a FloorFilter, the floor's layer is applied to the whole hierarchy
				// directly.
				Helpers.ChangeLayersRecursively(spawned.m_gameObject.transform, MultiFloor.FloorNumberToLayer(floor), spawned.m_gameObject.layer);
			}

			spawned.m_dispositionBehaviour.RestoreOriginalDisposition();
			spawned.m_ai.CancelRequestDisable();
			spawned.m_gameObject.SetActive(true);
		}

		// Only one camera show is used for the Enemy KEM, even if there are multiple enemies
		if (doPIP && count > 0)
		{
			LocalisationID pipLocalisationID = LocalisationID.PIPREASON_ENEMY_SPAWNED;
			if (!string.IsNullOrEmpty(this.m_pipReasonLocalisationID))
			{
				try
				{
					// The string must match a LocalisationID member name. If it does not,
					// Enum.Parse throws ArgumentException and the default ID set above is kept.
					pipLocalisationID = (LocalisationID)System.Enum.Parse(typeof(LocalisationID), this.m_pipReasonLocalisationID);
				}
				catch (System.ArgumentException)
				{ 
					Debug.Log("Error: Spawner set with localisation ID for non existant localisation id [CLICK ME]", this.gameObject);
				}
			}
			
			// The camera show follows only the first enemy.
			CameraShow.Create(m_spawned[0].m_gameObject, new Collider[0], new float[1], 4f, 2f, CameraShow.CameraPullType.OnlyIfSingleLocalPlayer, pipLocalisationID);
		}
		
		// Clearing the list means a later enable call covers only enemies spawned after this one.
		m_spawned.Clear();
	}

	public void GetSpawnRepositionTransformAndFloor(out Transform transformOut, out int floorOut)
	{
		if (m_spawnTransforms == null || m_spawnTransforms.Length == 0)
		{
			Debug.LogError("EnemyReinforcementsSpawn doesn't have any transforms to spawn at.", this);
			transformOut = this.transform;
			floorOut = m_spawnFloorNumber;
			return;
		}

		FindComponents();

		int numPlayers = m_userManager.GetNumPlayers(UserManager.PlayerKind.Any);

		GameObject[] players = new GameObject[numPlayers];

		// Tracks the player with the smallest time since sighting. If no player has a last known
		// position, index 0 is used.
		float lastPosKnownTime = float.MaxValue;
		int lastPosKnownPlayer = 0;

		int playerIndex = 0;
		using (IEnumerator<UserManager.Player> iter = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
		{
			while (iter.MoveNext())
			{
				UserManager.Player player = iter.Current;

				players[playerIndex] = player.PlayerGO;
				LastKnownPosition lastKnownPos = m_lastKnownPositionManager.GetLastKnownPosition(null, player.PlayerGO);

				if (lastKnownPos != null)
				{
					float timeSinceSighting = lastKnownPos.GetTimeSinceSighting();
					if (timeSinceSighting < lastPosKnownTime)
					{
						lastPosKnownPlayer = playerIndex;
						lastPosKnownTime = timeSinceSighting;
					}
				}

				playerIndex++;
			}
		}

		// A transform last used at 100s becomes available again once the level time reaches 115s.
		// Its entry is then removed.
		List<Transform> availableTransforms = new List<Transform>();
		foreach (Transform trans in m_spawnTransforms)
		{
			float spawnTime = 0f;
			if (m_usedTransformTimes.TryGetValue(trans, out spawnTime))
			{
				if (spawnTime <= Time.timeSinceLevelLoad - m_minTimeToReuseSpawnTransform)
				{
					availableTransforms.Add(trans);
					m_usedTransformTimes.Remove(trans);
				}
			}
			else
			{
				availableTransforms.Add(trans);
			}
		}

		if (availableTransforms.Count == 0)
		{
			Debug.LogError("Reinforcement spawner couldn't find a transform which hadn't been spawned at recently. Please add more transforms.", this);
			// If every transform is blocked, the cooldown is ignored rather than returning
			// nothing.
			availableTransforms.AddRange(m_spawnTransforms);
		}

		Transform nearestSpawnTransform = null;
		Transform furthestSpawnTransformFromPlayers = null;

		// The chosen transform is stamped with the current time so it is blocked for the next 15
		// seconds.
		if (TryGetNearSpawnTransform(players, lastPosKnownPlayer, availableTransforms, ref nearestSpawnTransform, ref furthestSpawnTransformFromPlayers))
		{
			floorOut = MultiFloor.LayerToFloorNumber(nearestSpawnTransform.gameObject.layer);
			m_usedTransformTimes[nearestSpawnTransform] = Time.timeSinceLevelLoad;
			transformOut = nearestSpawnTransform;
		}
		else
		{
			// Second attempt uses all transforms, ignoring cooldowns. If that also fails, the best
			// "furthest" candidate is used.
			Debug.LogWarning("Reinforcement spawner couldn't find a transform outside of the minimum distance which hadn't been spawned at recently. Please consider adding more spawn points.", this);
			availableTransforms.Clear();
			availableTransforms.AddRange(m_spawnTransforms);

			if (TryGetNearSpawnTransform(players, lastPosKnownPlayer, availableTransforms, ref nearestSpawnTransform, ref furthestSpawnTransformFromPlayers))
			{
				floorOut = MultiFloor.LayerToFloorNumber(nearestSpawnTransform.gameObject.layer);
				m_usedTransformTimes[nearestSpawnTransform] = Time.timeSinceLevelLoad;
				transformOut = nearestSpawnTransform;
			}
			else
			{
				floorOut = MultiFloor.LayerToFloorNumber(furthestSpawnTransformFromPlayers.gameObject.layer);
				m_usedTransformTimes[furthestSpawnTransformFromPlayers] = Time.timeSinceLevelLoad;
				transformOut = furthestSpawnTransformFromPlayers;
			}
			
		}
	}

	/// <summary>
	/// Scans the candidates and returns true if one meets the distance rule. The transform's layer
	/// stands in for its floor, so the floor distance is the absolute layer difference from the
	/// target player. nearestSpawnTransform favours same-floor points closest to the target player
	/// that are more than 17 units from every player. A point whose layer is above every player's
	/// layer is accepted regardless of distance. furthestSpawnTransformFromPlayers is set on every
	/// call as the fallback.
	/// </summary>
	private bool TryGetNearSpawnTransform(GameObject[] players, int playerToSpawnNear, List<Transform> availableTransforms, ref Transform nearestSpawnTransform, ref Transform furthestSpawnTransformFromPlayers)
	{
		bool nearSpawnTransformFound = false;
		bool foundSameFloorSpawnTransform = false;
		bool foundSameFloorFurthestSpawnTransform = false;

		float closestDist = float.MaxValue;
		float maxDist = float.MinValue;
		int floorDist = int.MaxValue;

		foreach (Transform spawnTransform in availableTransforms)
		{
			// If we're on a higher floor than the closest player,
			// we don't want to spawn anywhere that the player can't get to
			if (foundSameFloorSpawnTransform && foundSameFloorFurthestSpawnTransform && 
				spawnTransform.gameObject.layer != players[playerToSpawnNear].layer)
			{
				continue;
			}

			float nearestPlayerDist = 0f;

			int myFloorDist = 0;
			if (spawnTransform.gameObject.layer > players[playerToSpawnNear].layer)
			{
				myFloorDist = spawnTransform.gameObject.layer - players[playerToSpawnNear].layer;
			}
			else
			{
				myFloorDist = players[playerToSpawnNear].layer - spawnTransform.gameObject.layer;
			}
			bool onNearestPlayerFloor = (myFloorDist == 0);

			bool furthestOnNearestPlayerFloor = true;
			// Despite its name, the loop leaves this as the smallest squared horizontal distance
			// to any player.
			float furthestPlayerDist = float.MaxValue;

			for (int i = 0; i < players.Length; i++)
			{
				Vector3 distFromPlayer = new Vector3(players[i].transform.position.x - spawnTransform.position.x, 0.0f, players[i].transform.position.z - spawnTransform.position.z);
				float dist = distFromPlayer.sqrMagnitude;

				if (i == playerToSpawnNear)
				{
					nearestPlayerDist = dist;
				}

				// Stays true only if the spawn layer is above every player's layer.
				if (spawnTransform.gameObject.layer <= players[i].layer)
				{
					furthestOnNearestPlayerFloor = false;
				}

				if (dist < furthestPlayerDist)
				{
					furthestPlayerDist = dist;
				}
			}

			// Have to be far enough away from ALL players, if it's possible
			if ((foundSameFloorSpawnTransform == false &&
				(onNearestPlayerFloor || myFloorDist < floorDist) ||
				nearestPlayerDist < closestDist &&
				(onNearestPlayerFloor || (foundSameFloorSpawnTransform == false && myFloorDist <= floorDist))) &&
				furthestPlayerDist > m_minHorizontalDistanceFromPlayerSqr ||
				furthestOnNearestPlayerFloor)
			{
				// Accepted when the point is beyond the minimum distance from all players and
				// improves on the current choice by reaching the target floor, a smaller floor
				// gap, or a shorter distance. Points above every player are also accepted. For
				// example, a point 10 units from a player gives 100, which is under 289, so it is
				// rejected unless it is on such a higher layer.
				nearestSpawnTransform = spawnTransform.transform;
				closestDist = nearestPlayerDist;
				nearSpawnTransformFound = true;
				foundSameFloorSpawnTransform = onNearestPlayerFloor;
				floorDist = myFloorDist;
			}

			// Until a same-floor candidate is found, every point replaces the fallback. After
			// that, only same-floor points whose nearest player is farther away replace it.
			if ((foundSameFloorFurthestSpawnTransform == false && onNearestPlayerFloor) ||
				(furthestPlayerDist > maxDist && onNearestPlayerFloor ||
				foundSameFloorFurthestSpawnTransform == false))
			{
				furthestSpawnTransformFromPlayers = spawnTransform.transform;
				maxDist = furthestPlayerDist;
				foundSameFloorFurthestSpawnTransform = onNearestPlayerFloor;
			}
		}

		return nearSpawnTransformFound;
	}
}
