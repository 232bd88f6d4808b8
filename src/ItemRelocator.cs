/*
 * Moves an item to one of its alternative locations chosen at random, or leaves it where it is. If
 * the chosen object is an EnemySpawn or NPCSpawn, the item is added to that spawn's extra pickups.
 * Otherwise the item is placed at the chosen object's position and moved onto its floor or layer.
 */
using UnityEngine;

[System.Serializable]
public class ItemRelocator
{
	public GameObject[] m_alternativeLocations;

	public bool alwaysMoveToAlternative;

	public void Relocate(Item item, BasicRand random)
	{
		// When alwaysMoveToAlternative is false, the range is one wider, and a result equal to
		// Length means the item stays put.
		int num = random.Range(0, alwaysMoveToAlternative ? m_alternativeLocations.Length : (m_alternativeLocations.Length + 1));
		if (num != m_alternativeLocations.Length)
		{
			GameObject obj = m_alternativeLocations[num];
			if (obj != null)
			{
				EnemySpawn component;
				if ((component = obj.GetComponent<EnemySpawn>()) != null)
				{
					component.enemyOptions.ExtraPickupItems.Add(item);
					return;
				}
				NPCSpawn component2;
				if ((component2 = obj.GetComponent<NPCSpawn>()) != null)
				{
					component2.npcOptions.ExtraPickupItems.Add(item);
					return;
				}
				item.gameObject.transform.position = obj.transform.position;
				FloorFilter componentInChildren = item.GetComponentInChildren<FloorFilter>();
				if (componentInChildren != null)
				{
					// A FloorFilter gets the floor number derived from the target's layer; without
					// one, the item's layers are changed directly.
					componentInChildren.SetFloor(MultiFloor.LayerToFloorNumber(obj.layer), FloorFilter.SetFloorReason.Relocate);
				}
				else
				{
					Helpers.ChangeLayersRecursively(item.transform, obj.layer, item.gameObject.layer);
				}
			}
		}
	}
}
