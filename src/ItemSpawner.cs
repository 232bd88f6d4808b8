/*
 * Spawn point that picks and networks item spawns. ChooseRandomItem makes a weighted pick within a
 * category and a value range. SpawnItem, run on the master or offline, calls the master RPC. That
 * RPC broadcasts RPC_ItemSpawnerSpawnItem with a unique name and a scene view ID. Every peer then
 * instantiates the prefab, records the item, seeds a relocating item from this spawner's Rand,
 * sets the pickup group and layer, and may start the item disabled. NoItemDisableScripts likewise
 * broadcasts the disabling of the listed scripts and objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(NetView))]
[RequireComponent(typeof(GuidComponent))]
public class ItemSpawner : MonoBehaviour, IRandContainer
{
	[Tooltip("Used for the rare case where an item must be spawned here")]
	public bool m_alwaysSpawn;

	[Range(0f, 1f)]
	public float m_weaponProbability;

	[Range(0f, 1f)]
	public float m_itemProbability;

	[Range(0f, 1f)]
	public float m_lootProbability;

	public float m_lootMinValue;

	public float m_lootMaxValue = 1000000f;

	public CollectableItem.PickupGroups m_pickupGroup;

	public bool m_startDisabled;

	public MonoBehaviour[] m_DisableScripts;

	public GameObject[] m_DisableObjects;

	private Rand m_random;

	/// <summary>
	/// Static, so the counter is shared across all spawners and makes each spawned name unique on
	/// the sending side.
	/// </summary>
	private static int m_spawnNum;

	private List<Item> m_itemsSpawned = new List<Item>();

	private NetView m_netView;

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

	public List<Item> SpawnedItems
	{
		get
		{
			return m_itemsSpawned;
		}
	}

	/// <summary>
	/// Skips entries that Unity reports as null, such as items destroyed after they were spawned.
	/// </summary>
	public IEnumerable<Item> ItemsSpawned()
	{
		foreach (Item item in m_itemsSpawned)
		{
			if (item != null)
			{
				yield return item;
			}
		}
	}

	public void NoItemDisableScripts()
	{
		// Only the master or an offline game sends the RPC, so each peer runs the disable once.
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			if ((bool)m_netView)
			{
				m_netView.RPC("RPC_NoItemDisableScripts", NetTargets.All);
			}
			else
			{
				Debug.LogErrorFormat(base.gameObject, "ItemSpawner.NoItemDisableScripts - NetView component missing from {0}", base.gameObject.name);
			}
		}
	}

	[PunRPC]
	public void RPC_NoItemDisableScripts()
	{
		if (m_DisableScripts != null)
		{
			MonoBehaviour[] disableScripts = m_DisableScripts;
			foreach (MonoBehaviour monoBehaviour in disableScripts)
			{
				if (monoBehaviour != null)
				{
					monoBehaviour.enabled = false;
				}
				else
				{
					Debug.LogError("DisableScripts has null item [click me]", this);
				}
			}
		}
		if (m_DisableObjects != null)
		{
			GameObject[] disableObjects = m_DisableObjects;
			foreach (GameObject gameObject in disableObjects)
			{
				if (gameObject != null)
				{
					gameObject.SetActive(false);
				}
				else
				{
					Debug.LogError("DisableObjects has null item [click me]", this);
				}
			}
		}
	}

	private void Awake()
	{
		((IRandContainer)this).InitialiseRand();
		// Spawners left on layer 0 log an error here, and ChooseRandomItem refuses to pick for
		// them.
		if (base.gameObject.layer == 0)
		{
			Debug.LogError("Spawn point needs to be set to the correct layer", this);
		}
		m_netView = GetComponent<NetView>();
	}

	private void OnDestroy()
	{
		((IRandContainer)this).DestroyRand();
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawIcon(base.transform.position, "coinicon.png");
	}

	public float GetProbability(ItemKing.ItemCategory category, float minValue, float maxValue)
	{
		switch (category)
		{
		case ItemKing.ItemCategory.Weapon:
			return m_weaponProbability;
		case ItemKing.ItemCategory.Item:
			return m_itemProbability;
		case ItemKing.ItemCategory.Loot:
			// Loot needs the requested range to overlap the spawner's loot range. With a loot
			// range of 100 to 500, a request for 600 to 900 gets 0.
			if (maxValue < m_lootMinValue || minValue > m_lootMaxValue)
			{
				return 0f;
			}
			return m_lootProbability;
		default:
			Debug.LogWarning("Unsupported category " + category, this);
			return 0f;
		}
	}

	public ItemKing.Item ChooseRandomItem(ItemKing.ItemCategory category, float minValue, float maxValue, bool silentFail = false)
	{
		if (GetProbability(category, minValue, maxValue) > 0f)
		{
			int layer = base.gameObject.layer;
			if (layer != 0)
			{
				ItemKing.Item[] array = ItemKing.AllItems(category).Where(delegate(ItemKing.Item item)
				{
					// Only items with a positive spawn probability that are not sub-categorised as
					// Unused can be picked.
					return ItemKing.GetItemSpawnProbability(item) > 0f && !(ItemKing.GetItemSubCategory(item) == ItemKing.ItemSubCategory.Unused);
				}).ToArray();
				int num = array.Length;
				if (num > 0)
				{
					float num2 = 0f;
					ItemKing.Item[] array2 = array;
					foreach (ItemKing.Item item2 in array2)
					{
						num2 += ItemKing.GetItemSpawnProbability(item2);
					}
					// Weighted pick. With weights 1 and 3 the total is 4; a roll of 2.5 passes the
					// first item (running sum 1) and lands on the second (running sum 4, which
					// exceeds 2.5).
					float num3 = m_random.Range(0f, num2);
					float num4 = 0f;
					for (int j = 0; j < num; j++)
					{
						ItemKing.Item item3 = array[j];
						num4 += ItemKing.GetItemSpawnProbability(item3);
						if (num4 > num3)
						{
							// Starting at the weighted pick and wrapping around, this returns the
							// first item whose shared money lies within minValue to maxValue, and
							// also within the loot range for Loot. With num = 4 and j = 2, it
							// checks indices 2, 3, 0 and 1.
							for (int k = 0; k < num; k++)
							{
								ItemKing.Item item4 = array[(j + k) % num];
								PlayerScoreTracking.ScoreEvent itemScoreEvent = ItemKing.GetItemScoreEvent(item4);
								int sharedMoney = PlayerScoreTracking.GetSharedMoney(itemScoreEvent);
								if ((float)sharedMoney >= minValue && (float)sharedMoney <= maxValue && (category != ItemKing.ItemCategory.Loot || ((float)sharedMoney >= m_lootMinValue && (float)sharedMoney <= m_lootMaxValue)))
								{
									return item4;
								}
							}
							if (!silentFail)
							{
								Debug.LogError("If we have hit this we are trying to spawn items at a value that we cannot spawn. Min: " + minValue + " Max: " + maxValue);
							}
							return ItemKing.Item.Empty;
						}
					}
				}
				else
				{
					Debug.LogWarning("Not spawning as there is nothing to spawn of type " + category, this);
				}
			}
			else
			{
				Debug.LogWarning("Not spawning as the spawner is not on the correct layer", this);
			}
		}
		return ItemKing.Item.Empty;
	}

	public void SpawnItem(ItemKing.Item item)
	{
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			RPC_ItemSpawnerSpawnItemMaster((byte)item);
		}
	}

	[PunRPC]
	public void RPC_ItemSpawnerSpawnItemMaster(byte itemAsByte)
	{
		// The receiving side repeats the master check, so only the master or an offline game
		// allocates IDs and broadcasts.
		if (!NetManager.offlineMode && !NetManager.isMasterClient)
		{
			return;
		}
		ItemKing.Item item = (ItemKing.Item)itemAsByte;
		string name = ItemKing.GetName(item);
		if (string.IsNullOrEmpty(name) || item == ItemKing.Item.Empty)
		{
			return;
		}
		if ((bool)m_netView)
		{
			// For an item name N and a counter value of 7, this sends "N7(ItemSpawner)" and the
			// counter becomes 8. A fresh scene view ID is allocated for each spawn.
			m_netView.RPC("RPC_ItemSpawnerSpawnItem", NetTargets.All, itemAsByte, name + m_spawnNum++ + "(ItemSpawner)", (short)NetManager.AllocateSceneViewID());
			return;
		}
		Debug.LogErrorFormat(base.gameObject, "ItemSpawner.RPC_ItemSpawnerSpawnItemMaster - NetView component missing from {0}", base.gameObject.name);
	}

	[PunRPC]
	public void RPC_ItemSpawnerSpawnItem(byte itemAsByte, string name, short sceneViewID)
	{
		ItemKing.Item item = (ItemKing.Item)itemAsByte;
		// The name must be queued before Instantiate and checked right after it, so the new object
		// takes the name broadcast by the master.
		DeterministicUpdateObjectData.SetNextName(name);
		GameObject gameObject = NetHelpers.Instantiate(sceneViewID, ItemKing.GetItemPrefab(item), base.transform.position, Quaternion.identity);
		DeterministicUpdateObjectData.ValidateNameUsed();
		gameObject.transform.parent = GameobjectSpawner.spawnedObjects.transform;
		Item component;
		if ((component = gameObject.GetComponent<Item>()) != null)
		{
			m_itemsSpawned.Add(component);
			RelocatingItem relocatingItem = component as RelocatingItem;
			if ((bool)relocatingItem)
			{
				BasicRand basicRand = new BasicRand();
				// The relocation seed comes from this spawner's Rand.
				basicRand.Init(m_random.Range(0, int.MaxValue));
				relocatingItem.SetBasicRand(basicRand);
			}
			CollectableItem collectableItem = component as CollectableItem;
			if ((bool)collectableItem)
			{
				collectableItem.PickupGroup = m_pickupGroup;
			}
		}
		// The spawned hierarchy is moved onto this spawner's layer, so it shares the spawner's
		// floor.
		Helpers.ChangeLayersRecursively(gameObject.transform, base.gameObject.layer, gameObject.layer);
		if (m_startDisabled)
		{
			gameObject.SetActive(false);
		}
	}

	public void SetSpawnedItemsActive(bool active)
	{
		// Stored so that items spawned later start in the same state as the ones toggled now.
		m_startDisabled = !active;
		foreach (Item item in ItemsSpawned())
		{
			item.gameObject.SetActive(active);
		}
	}
}
