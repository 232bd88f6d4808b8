/*
 * Hands an item to whoever activates this target. GetResolvedItemToPickup turns m_itemToPickup
 * into a concrete Item: the ProxyItem's final spawned item, the first non-null item from an
 * ItemSpawner, the latest item of an InfiniteItemSpawner, or an Item on the object itself.
 * Activate plays a pickup sound and puts that item into the activator's inventory, and it may
 * point the player's left hand IK at the nearest HandIKPoint. SpecificShouldTrigger only passes
 * for the closest member of an assigned group, and only while the inventory can take the item. For
 * any source other than an infinite spawner, m_itemToPickup is cleared after one pickup, so the
 * target stops triggering.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Mission/Pickup Item Trigger Target")]
public class PickupItemTriggerTarget : TriggerTarget
{
	public GameObject			m_itemToPickup;

	public string				m_itemPickupSound;

	private AudioManager		m_audioManager;

	private PickupItemTriggerTargetGroup m_pickupItemTriggerTargetGroup;
	private Item 				m_resolvedItemToPickup;
	private InfiniteItemSpawner m_infiniteItemSpawner;
	private Item 				m_lastPickedUpItem;

	private HandIKPoint		m_HandIKPoint;

	public bool m_SwapCarryableTrigger;

	public PickupItemTriggerTarget()
	{
	}

	public	PickupItemTriggerTargetGroup		PickupItemTriggerTargetGroup		{ set { m_pickupItemTriggerTargetGroup   = value; } }
	
	protected override void Awake()
	{
		base.Awake();

		m_HandIKPoint = GetComponent<HandIKPoint>();
	}

	/// <summary>
	/// The result is cached. Once an infinite spawner has been found, every access resolves again,
	/// because that spawner's latest item changes after each pickup.
	/// </summary>
	Item ItemToPickup
	{
		get
		{
			if (m_resolvedItemToPickup == null || m_infiniteItemSpawner != null)
			{
				m_resolvedItemToPickup = GetResolvedItemToPickup();
			}
			return m_resolvedItemToPickup;
		}
	}

	public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
        base.Activate(activator, reason, conditionMet);
		
		// just in case the object was spawned in since the last check, resolve the item again
		GetResolvedItemToPickup();

		if(!conditionMet.m_onlyFireOnce && m_infiniteItemSpawner == null)
		{
			Debug.LogError("Pickup Item trigger target can only be fired once as after that the item will be picked up. Please tick the 'OnlyFireOnce' paramater of the trigger condition.", this);
		}
		
		// hardcoded attempt to pickup the item
		Inventory activatorsInventory = activator.m_inventory;
		
		if(activatorsInventory != null && m_itemToPickup != null)
		{
			Item pickupItem = ItemToPickup;

			if(pickupItem != null)
			{
				// Items from a spawner marked m_startDisabled are activated before they are added
				// to the inventory.
				if (m_infiniteItemSpawner != null && m_infiniteItemSpawner.m_startDisabled)
				{
					pickupItem.gameObject.SetActive(true);
				}

				if (m_audioManager == null)
				{
					m_audioManager = (AudioManager)PersistentScripts.AudioManager;
				}
				// A non-empty m_itemPickupSound overrides the item's own pickup sound.
				m_audioManager.Play(
							(string.IsNullOrEmpty(m_itemPickupSound))
							? pickupItem.GetPickupSound()
							: m_itemPickupSound, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));
				activatorsInventory.PickupItem(pickupItem);
				// Remembered so that an infinite spawner resolves to null until it spawns an item
				// different from this one.
				m_lastPickedUpItem = pickupItem;

				// spawners will give us a new item next time
				m_resolvedItemToPickup = null;

				if (m_infiniteItemSpawner == null)
				{
					// clear the reference so the item isn't picked up again
					m_itemToPickup = null;
				}
			}
			else
			{
				Debug.LogError("No valid spawn item found", gameObject);
			}
		}

		PlayerControl player = activator.m_playerControl;
		if(player != null && m_HandIKPoint != null)
		{
			// The IK grab only happens when slot 0 has no carryable, unless this is a swap
			// trigger.
			if(!player.PlayerInventory.HasCarryableInSlot(0) || m_SwapCarryableTrigger)
			{
				player.AnimatedObjComponent.SetAnimationFloat(AnimationID.IKGrabAnimationType, 0.0f);
				player.m_LeftHandIKTarget = m_HandIKPoint.GetClosestIKPoint();
			}
		}
	}

	public override void OnStayTriggerNonEmpty()
	{
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		Inventory inventory = triggerColliderState.m_inventory;
		// only trigger for the closest pickup in the group
		if(ClosesPickupItemInGroup(triggerColliderState) == true)
		{
			if(inventory != null && m_itemToPickup != null && ItemToPickup != null)
			{	
				// Swap triggers skip the CanPickupItem capacity check.
				if(m_SwapCarryableTrigger)
					return true;
				
				return inventory.CanPickupItem(ItemToPickup);
			}
		}
		
		return false;
	}

	/// <summary>
	/// Compares squared distances in the XZ plane only, and only against members whose item is not
	/// yet taken. This target counts as its own member, but its equal distance never beats myDist.
	/// Ties keep this target as closest. Example: with the entity at the origin, this target at
	/// (0,0,3) scores 9 and another at (0,5,2) scores 4, so this one returns false.
	/// </summary>
	private bool ClosesPickupItemInGroup(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		// if we are in a group of pickup item trigger targets
		if(m_pickupItemTriggerTargetGroup != null)
		{
			bool isClosest = true;

			// ignore y (should probably be a projection on a triggerTargets transform.y
			Vector3 myPos	= transform.position;		myPos.y = 0.0f;
			Vector3 cvPos	= triggerColliderState.m_movingEntity.transform.position;	cvPos.y = 0.0f;
			float myDist	= (myPos - cvPos).sqrMagnitude;

			foreach(PickupItemTriggerTarget puitt in m_pickupItemTriggerTargetGroup.m_pickupItemTriggerTargets)
			{
				// if this item hasn't already been picked up
				if(puitt.ItemToPickup != null)
				{
					// ignore y (should probably be a projection on a triggerTargets transform.y
					Vector3 theirPos	= puitt.transform.position;	theirPos.y = 0.0f;
					float theirDist		= (theirPos - cvPos).sqrMagnitude;
				
					// and if it's closer
					if(theirDist < myDist)
					{
						isClosest = false;
						break;
					}
				}
			}

			return isClosest;
		}

		return true;
	}

	/// <summary>
	/// Checks the object in this order: infinite spawner already known, ProxyItem, ItemSpawner,
	/// InfiniteItemSpawner, then a plain Item. A proxy with no final item, or a spawner whose items
	/// are all null, falls through to null.
	/// </summary>
	private Item GetResolvedItemToPickup()
	{
		if(m_itemToPickup != null)
		{
			if(m_infiniteItemSpawner != null)
			{
				Item currentItemSpawned = m_infiniteItemSpawner.GetLastItemSpawned();
				if ( currentItemSpawned != m_lastPickedUpItem )
					return currentItemSpawned;	
				return null;
			}
			ProxyItem proxyItem	= m_itemToPickup.GetComponent<ProxyItem>();

			if(proxyItem != null)
			{
				if(proxyItem.m_FinalSpawnedItem != null)
				{
					return proxyItem.m_FinalSpawnedItem;
				}
				else
				{
					Debug.LogError("This proxy spawner has no final item to spawn", gameObject);
				}
			}
			else
			{
				ItemSpawner spawner	= m_itemToPickup.GetComponent<ItemSpawner>();

				if(spawner != null)
				{
					foreach(Item item in spawner.ItemsSpawned())
					{
						// first valid item will do
						if(item != null)
						{
							return item;
						}
					}
				}
				else
				{
					m_infiniteItemSpawner	= m_itemToPickup.GetComponent<InfiniteItemSpawner>();
					if ( m_infiniteItemSpawner!=null )
					{
						return m_infiniteItemSpawner.GetLastItemSpawned();
					}
					else
					{
						return m_itemToPickup.GetComponent<Item>();
					}
				}		
			}
		}

		return null;
	}
}
