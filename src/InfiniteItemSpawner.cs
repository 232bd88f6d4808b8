/*
 * Spawns a networked copy of a configured item at its own position each time it is enabled, and
 * keeps a list of what it spawned. Only the master client, or offline mode, starts a spawn: it
 * checks the item has a name, builds a unique object name from a static counter, allocates a scene
 * view ID and sends an RPC to all targets, so each client instantiates the prefab under that name
 * and ID. Each spawned relocating item gets its own BasicRand seeded from the spawner's Rand,
 * which is created in Awake and disposed in OnDestroy. The start-disabled flag keeps new spawns
 * inactive and limits respawning on enable.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

/// <summary>
/// Any item that spawns back into the map
/// </summary>
[RequireComponent(typeof(NetView))]
[RequireComponent(typeof(GuidComponent))]
public class InfiniteItemSpawner : MonoBehaviour, IRandContainer
{
    private NetView m_netView;
    public bool m_startDisabled = false;
    public ItemKing.Item m_itemToSpawn = ItemKing.Item.Empty;
    private Rand m_random = null;
    private List<Item> m_itemsSpawned = new List<Item>();

    /// <summary>
    /// Static, so the suffix counter is shared by all spawners; two spawns anywhere get different
    /// numbers, e.g. 0 then 1.
    /// </summary>
    static private int m_spawnNum = 0;

    /// <summary>
    /// Creates the Rand only once; DestroyRand clears it so a later call can create a fresh one.
    /// </summary>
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
        if(m_random != null)
        {
            m_random.Dispose();
            m_random = null;
        }
    }

	public List<Item> SpawnedItems
	{
		get { return m_itemsSpawned; }
	}

	/// <summary>
	/// Destroyed items stay in the list, and Unity's null comparison lets this enumerator skip
	/// them.
	/// </summary>
	public IEnumerable<Item> ItemsSpawned()
    {
        foreach(Item item in m_itemsSpawned)
        {
            if(item != null)
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Unlike ItemsSpawned this does not filter, so callers compare the result with null
    /// themselves.
    /// </summary>
    public Item GetLastItemSpawned()
    {
        if(m_itemsSpawned.Count > 0)
        {
            return m_itemsSpawned[m_itemsSpawned.Count-1];
        }

        return null;
    }

    private void Awake()
    {
        // The spawner's own renderer is removed at runtime.
        Destroy(GetComponent<Renderer>());
	    ((IRandContainer)this).InitialiseRand();

        // The spawner's layer is handed to each spawned object, so the default layer 0 is
        // reported.
        if(gameObject.layer == 0)
        {
            Debug.LogError("Spawn point needs to be set to the correct layer", this);
        }

        m_netView = GetComponent< NetView >();
    }

    private void OnDestroy()
    {
        ((IRandContainer)this).DestroyRand();
    }

    private void OnEnable()
    {
        // With m_startDisabled set, re-enabling does not spawn while the last item still exists
        // and has never had an owner; e.g. an untouched item blocks a respawn, while one picked up
        // earlier does not.
        bool doSpawnItem = true;

        if(m_startDisabled)
        {
            Item itemSpawned = GetLastItemSpawned();

            if (itemSpawned != null
                && itemSpawned.m_currentOrLastOwnerMovingEntity == null)
            {
                doSpawnItem = false;
            }
        }

        if (doSpawnItem)
            SpawnItem();
    }

    public void SpawnItem()
    {
		// Other clients do nothing here and only receive the spawn broadcast.
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{	
			RPC_InfiniteItemSpawnerSpawnItemMaster((byte)m_itemToSpawn);
		}
	}

	[PunRPC]
	public void RPC_InfiniteItemSpawnerSpawnItemMaster(byte itemAsByte)
	{
		// The check is repeated because this method is also an RPC entry point.
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			ItemKing.Item item = (ItemKing.Item)itemAsByte;

			// Basic name
			string name = ItemKing.GetName(item);

			// Items without a name, or Empty, are never spawned.
			if (string.IsNullOrEmpty(name) || item == ItemKing.Item.Empty)
			{
				return;
			}

			// Register name of composite item
			if (m_netView != null)
			{
				// The counter is read and then incremented, so the suffix is the value before this
				// spawn.
				m_netView.RPC("RPC_InfiniteItemSpawnerSpawnItem", NetTargets.All, itemAsByte, name + m_spawnNum++ + "(InfiniteItemSpawner)",	// Any suffix to make name unique
					(short)NetManager.AllocateSceneViewID());

			}
			else
			{
				Debug.LogErrorFormat(gameObject, "InfiniteItemSpawner.RPC_InfiniteItemSpawnerSpawnItem - NetView component missing from {0}", gameObject.name);
			}
		}
	}

	[PunRPC]
	public void RPC_InfiniteItemSpawnerSpawnItem(byte itemAsByte, string name, short sceneViewID)
	{
		ItemKing.Item item = (ItemKing.Item)itemAsByte;

		// The name must be set right before instantiation and validated right after, so the new
		// object takes exactly this name.
		DeterministicUpdateObjectData.SetNextName(name);

		GameObject go = NetHelpers.Instantiate(sceneViewID, ItemKing.GetItemPrefab(item), transform.position, Quaternion.identity);

		DeterministicUpdateObjectData.ValidateNameUsed();

		go.transform.parent = GameobjectSpawner.spawnedObjects.transform;

		Item itemComponent = go.GetComponent<Item>();


        if (itemComponent != null)
        {
            m_itemsSpawned.Add(itemComponent);

            RelocatingItem relocatingItem = itemComponent as RelocatingItem;

            if (relocatingItem)
            {
                BasicRand randGen = new BasicRand();
                // Seeds come from the spawner's Rand in spawn order, so Awake must have created it
                // first.
                randGen.Init(m_random.Range(0, int.MaxValue));
                relocatingItem.SetBasicRand(randGen);
            }

        }

		Helpers.ChangeLayersRecursively(go.transform, gameObject.layer, go.layer, true);

		// Deactivated only after registration and setup, so the item is still tracked while
		// inactive.
		if (m_startDisabled)
			go.SetActive(false);
	}

    /// <summary>
    /// Updates the flag as well, so later spawns and OnEnable follow the new state.
    /// </summary>
    public void SetSpawnedItemsActive(bool active)
    {
        m_startDisabled = !active;

        foreach(Item item in ItemsSpawned())
        {
            item.gameObject.SetActive(active);
        }
    }
}
