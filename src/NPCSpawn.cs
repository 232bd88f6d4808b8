/*
 * Spawns a friendly NPC from the AINPC shell prefab and applies NPCOptions to it before handing on
 * to the base spawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NPCSpawn : CharacterSpawn
{
	public NPCSpawn()
	{
	}

	protected override void Start()
	{
		modelPath = "NPC";
		if (shellGO == null)
		{
			// Loaded once into a static field shared by every NPCSpawn.
			shellGO = Resources.Load<GameObject>("Prefabs/AI/Friendly/AINPC");
		}
		base.Start();
	}

	protected override void OnValidate()
	{
		base.OnValidate();
		// Passing no enemy options sends migration down the NPC branch, turning a non-Patrol
		// disposition into Wander once per version.
		dispositionOptions.MigrateLegacyEnemyOrNPCValues(null, npcOptions);
	}

	protected override void SpawnObjectWithSceneID(int sceneViewID, int spawnNum)
	{
		if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.Spawner))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Spawner, "NPCSpawn.SpawnObjectWithSceneID: {0} : sceneViewID={1} spawnNum={2}", new object[] { gameObject.name, sceneViewID, spawnNum });
		}
		model_To_Load = m_random.Range(0, 8);
		SetupCharacter(modelPath, shellGO, sceneViewID, spawnNum);
		AIInventory inventory = current_Instance.GetComponent<AIInventory>();
		// The instance used here is whatever current_Instance holds after SetupCharacter. Extra
		// pickups are moved and the source list emptied, so a later spawn from this spawner adds
		// none.
		inventory.StartingItems[2] = npcOptions.InventorySlot1;
		inventory.StartingItems[3] = npcOptions.InventorySlot2;
		inventory.ExtraPickupItems.AddRange(npcOptions.ExtraPickupItems);
		npcOptions.ExtraPickupItems.Clear();
		// The waypoint is moved onto the new NPC and parented to it, so it follows the character.
		if (npcOptions.m_wayPoint != null)
		{
			npcOptions.m_wayPoint.transform.position = current_Instance.transform.position;
			npcOptions.m_wayPoint.gameObject.transform.parent = current_Instance.transform;
		}
		AINPC npc = MovingEntity.GetAINPC(current_Instance, true);
		if (npc != null)
		{
			npc.npcType = npcOptions.npcType;
			npc.voType = npcOptions.npcVOType;
		}
		base.SpawnObjectWithSceneID(sceneViewID, spawnNum);
	}

	public NPCOptions npcOptions;

	private static GameObject shellGO;
}
