/*
 * Gives an AI character its starting gear and keeps its weapon models and carried collectables in
 * step with the inventory. Awake finds the owning AI. Start fills the inventory, on the master
 * client or offline only, and then sets the shot-reaction animation from the selected gun, so
 * population comes before that lookup. Each inventory update shows only the selected weapon's
 * model, and collectable pickup or drop moves the indicator object and adjusts the counter behind
 * CarryingCollectablesWithIndicators.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIInventory : Inventory {

	/// <summary>
	/// Count of carried collectables that have an indicator object; it goes up on pickup and down
	/// on drop, so the property is true while at least one is held.
	/// </summary>
	private int m_numCarriedCollectablesWithIndicators;
    private AI m_ai;
    private ItemKing.Item[] m_startingItems = new ItemKing.Item[4];
    public List<Item> ExtraPickupItems = new List<Item>();  // Extra items can't be it another array, or it won't show up in the design tool.
    public ItemKing.Item[] StartingItems { get { return m_startingItems; } }         

    public bool CarryingCollectablesWithIndicators {
		get { return m_numCarriedCollectablesWithIndicators > 0; }
	}

	protected override void Awake() {
		base.Awake();
        m_ai = MovingEntity.GetAI(gameObject);
	}

	void Start() {
        PopulateInventory();

        // Shot reaction type is 1 for a two-handed gun and 0 otherwise, including when no gun is
        // selected.
        Gun gun = GetGun(m_WeaponSelectState);
        float type = 0;
        if( gun != null && gun.holdType == ItemKing.WeaponHoldType.BothHands ) {
            type = 1;
        }
        m_ai.AnimatedObjComponent.SetAnimationFloat(AnimationID.ShotReactionType, type);
	}

	public override void InventoryUpdate() {
		base.InventoryUpdate();
        OSDBehaviour();
    }

    void PopulateInventory()
    {
        // Starting and extra items are created only on the master client or in an offline game;
        // other clients skip this step.
        if (NetManager.offlineMode || NetManager.isMasterClient)    // actually don't need offline check, as but put it in for performance.
        {
            for (int i = 0; i < StartingItems.Length; ++i)
            {
                if (ItemKing.ItemCategory.Loot == ItemKing.GetItemCategory(StartingItems[i]))
                {
                    Debug.LogErrorFormat(gameObject, "AIInventory.PopulateInventory - {0} is spawning a loot item {1}. Dear designer, please run \"Spawner inventory slots test\" in the SceneValidationTool", gameObject.name, StartingItems[i].ToString());
                }
                // Item.Empty slots are skipped; a loot item is logged as an error but is still
                // created.
                if (ItemKing.Item.Empty != StartingItems[i])
                    CreateAndPickupItem(StartingItems[i]);
            }

            foreach (Item i in ExtraPickupItems)
            {
                PickupItem(i);
            }
        }
    }

    protected override void ThrowItemAnimationListener()
    {
        // The grenade in the selected gear slot starts its timer before the base throw runs, and
        // the combat behaviour, if any, is told afterwards.
        Grenade g = StoredGear[m_GearSelectState][0] as Grenade;
        if (g != null)
            g.m_BeginTimer = true;

        base.ThrowItemAnimationListener();

        CombatBehaviour combat = m_ai.BehaviourStack.GetBehaviourOfType<CombatBehaviour>();
        if (combat != null)
        {
            combat.GrenadeThrown();
        }
    }

	public override void PickupItem(Item item) {
		base.PickupItem(item);
	}

	public override void DropItem(int item_Slot, StorageList listType, bool dontDropStack, bool destroyOnDrop) {
		base.DropItem(item_Slot, listType, dontDropStack, destroyOnDrop);
	}

	protected override void _UseItem(int item_Slot) {
		base._UseItem(item_Slot);
	}

	protected override void SpecificPickup(Item item) {

	}

	protected override void SpecificDrop(Item item) {

	}

	protected override void SpecificUse(Item item) {

	}

	protected override void SpecificPickupCollectable(CollectableItem collectable) {
		// The indicator is parented to the carrier without keeping its world position, so it
		// follows the AI; the AI also takes on an item responsibility for every collectable, with
		// or without indicators.
		if (collectable.IndicatorsGameObject != null) { // relic table
			collectable.IndicatorsGameObject.transform.SetParent(gameObject.transform, false);
			collectable.SetIndicatorsVisible(true);
			m_numCarriedCollectablesWithIndicators++;
		}
		m_ai.AddResponsibility(new AIItemResponsibility(m_ai, collectable));
	}

	public override void SpecificDropCollectable(CollectableItem collectable) {
		if(collectable.IndicatorsGameObject != null) {
			// On drop the indicator goes back under the collectable's own object and stays
			// visible.
			collectable.IndicatorsGameObject.transform.SetParent(collectable.gameObject.transform, false); // relic table
			collectable.SetIndicatorsVisible(true);
			m_numCarriedCollectablesWithIndicators--;
		}
	}

	private void OSDBehaviour() {
		// Enables only the selected slot's weapon model and hides the others; empty slots are left
		// as they are.
		for(int i = 0; i < m_StoredWeapons.Length; i++) {
			if(m_StoredWeapons[i][0] != null) {
				if(i == m_WeaponSelectState) {
					m_StoredWeapons[i][0].gameObject.SetActive(true);
				}
				else {
					m_StoredWeapons[i][0].gameObject.SetActive(false);
				}
			}
		}
	}
}
