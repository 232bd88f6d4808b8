/*
 * Inventory-held item that records its uses in player stats and, when dropped, turns its collider
 * and gravity back on and deactivates itself if destroy-on-drop is requested. DropAndDestroy
 * routes the drop through the owner's Inventory with the destroy flag set. Subclasses can override
 * CanTrackItemUse to stop use tracking, and ShouldSerializeItem always returns true. The Awake,
 * Start, OnEnable and Pickup overrides only call the base versions.
 */
using UnityEngine;

public class InventoryItem : Item 
{
	public const int MaxDurability = 5;
    public bool OriginallyAPlayerItem
    {
        get;
        set;
    }
	public float item_Weight;
	public bool multi_Shot_Item;

    public bool remain_In_World = false; // Should not be destroyed, even after dropping.
    
	protected override void Awake()
    {
        base.Awake();
    }

	protected override void Start()
    {
		base.Start();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	public override void Pickup()
    {

        base.Pickup();
    }

    public override void Use()
    {
        base.Use();
        // A use is counted only when player stats exist and CanTrackItemUse allows it.
        if(m_playerStats != null && CanTrackItemUse())
        {
            m_playerStats.ItemUsed(m_itemType);
        }
    }

    public override void Drop(bool destroyOnDrop)
    {
        // Physics is restored before the base drop runs.
        SetColliderState(true);
        rigidBody.useGravity = true;

        base.Drop(destroyOnDrop);

        if ( destroyOnDrop )
        {
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, "InventoryItem.Drop : [{0}], DestroyonDrop ={1}", gameObject.name, destroyOnDrop);
			// The destroy case only deactivates the object; it is not destroyed here.
			this.gameObject.SetActive(false);
        }
    }

    protected void DropAndDestroy()
    {
		bool destroyOnDrop = true;

        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, "InventoryItem.DropAndDestroy : [{0}], destroyonDrop={1}", gameObject.name, destroyOnDrop);
        // Needs a current or last owner, since that reference is used with no null check.
        Inventory characterInventory = m_currentOrLastOwnerMovingEntity.GetComponent<Inventory>();

        if (characterInventory != null)
        {
            characterInventory.DropItem(this, m_CurrentStoredList, true, destroyOnDrop);
        }
    }

    protected virtual bool CanTrackItemUse()
    {
        return true;
    }

	protected override bool ShouldSerializeItem()
	{
		return true;
	}
}
