/*
 * Lists, in a grid menu, the items of one inventory slot type that either are the current base
 * item or require it as their unlocked item, and handles new-item flags and purchases for them.
 * Init must run first: it stores the player stats and slot type, resets the base item to Empty and
 * registers PopulateGridMenu as the menu's populate delegate. Changing BaseItem or the slot type
 * calls RefreshPanel, which asks the menu to ForceRefresh. PopulateGridMenu rebuilds
 * m_availableInventoryItems, which the lookup, selection and purchase methods all index through
 * m_menu.OptionToIndexMapping. Purchase checks query PlayerStats and play a can or cannot sound.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;

using MathsHelpers;

using System.Collections.Generic;
using System.Linq;

public class UI_ItemSelectPanel : MonoBehaviour
{
	public UI_GridActionMenu m_menu;

	public UI_ItemSelectPanelItem[] m_items;

	/// <summary>
	/// None until Init or SetInventorySlotType supplies a type.
	/// </summary>
	private ItemKing.ItemInventorySlotType m_inventorySlotType = ItemKing.ItemInventorySlotType.None;

	/// <summary>
	/// Set only by Init. RefreshPanel and PopulateGridMenu log and do nothing while it is false.
	/// </summary>
	private bool m_initialised;

	private PlayerStats m_playerStats;

	private UI_CustomEventSystem m_customEventSystem;
	private UI_AudioPlayer m_audioPlayer;

	/// <summary>
	/// Key and value are the same item, ordered by MenuItemsListComparer, so Values[i] is the i-th
	/// item in menu order. It is null until the first populate.
	/// </summary>
	private SortedList<ItemKing.Item, ItemKing.Item> m_availableInventoryItems;

	/// <summary>
	/// Filter for the list: only this item and the items whose required unlocked item is this one
	/// are shown.
	/// </summary>
	private ItemKing.Item m_baseItem;

	/// <summary>
	/// The m_hasNew flags and items record the first unlocked, unseen weapon and gear found by
	/// UpdateHasNewItems.
	/// </summary>
	private bool m_hasNewWeapon;
	private ItemKing.Item m_newWeapon;

	private bool m_hasNewGear;
	private ItemKing.Item m_newGear;

	public ItemKing.ItemInventorySlotType CurrentInventorySlotType
	{
		get { return m_inventorySlotType; }
	}

	public int NumOfAvailableInventoryItems
	{
		// Reports 0 before the first populate, rather than failing on the null list.
		get { return m_availableInventoryItems != null ? m_availableInventoryItems.Count : 0; }
	}

	public ItemKing.Item BaseItem
	{
		get { return m_baseItem; }
		// The setter refreshes, so setting it before Init logs an error. Init writes the field
		// directly to avoid that.
		set 
		{
			m_baseItem = value;

			RefreshPanel();
		}
	}

	public bool HasNewWeapon
	{
		get { return m_hasNewWeapon; }
		set { m_hasNewWeapon = value; }
	}

	public ItemKing.Item NewWeapon
	{
		get { return m_newWeapon; }
	}

	public bool HasNewGear
	{
		get { return m_hasNewGear; }
		set { m_hasNewGear = value; }
	}

	public ItemKing.Item NewGear
	{
		get { return m_newGear; }
	}

	void Awake ()
	{
		m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
	}

	/// <summary>
	/// Must be called before any refresh. Every later refresh and populate depends on the delegate
	/// and flag set here.
	/// </summary>
	public void Init(ItemKing.ItemInventorySlotType inventorySlotType, PlayerStats playerStats)
	{
		m_playerStats = playerStats;

		m_inventorySlotType = inventorySlotType;

		m_baseItem = ItemKing.Item.Empty;
		
		m_menu.SetPopulateDelegate(PopulateGridMenu);

		m_audioPlayer = UI_AudioPlayer.Instance;

		m_initialised = true;
	}

	public void SetPanelActive(bool active)
	{
		// Deactivating does nothing here; only activation moves focus to the menu.
		if (active)
		{
			m_customEventSystem.SetSelectedGameObject(m_menu.gameObject);
		}
	}

	public void SetInventorySlotType(ItemKing.ItemInventorySlotType inventorySlotType)
	{
		// Refreshes only on an actual change, so repeating the same type costs nothing.
		if (m_inventorySlotType != inventorySlotType)
		{
			m_inventorySlotType = inventorySlotType;

			RefreshPanel();
		}
	}

	public void RefreshPanel()
	{
		if (!m_initialised)
		{
			Debug.LogError("Can't refresh ItemSelectPanel yet, it hasn't been initialised.", this);
			return;
		}

		m_menu.ForceRefresh();
	}

	public void AttemptSelectItem(ItemKing.Item item)
	{
		bool found = false;
		string valueToFind;

		// Handle the special case that we want to select the item we're displaying, not its upgrade required item.
		ItemKing.Item itemWithoutSpecialCaseCorrection = ItemKing.GetRequiredUnlockedItem(item);
		// If the base item is the item itself or the item it requires, the item appears in the
		// current list under its own name. Otherwise the entry to look for is the item it
		// requires.
		if (m_baseItem == itemWithoutSpecialCaseCorrection || m_baseItem == item)
		{
			valueToFind = ItemKing.GetName(item);
		}
		else
		{
			valueToFind = ItemKing.GetName(itemWithoutSpecialCaseCorrection);
		}

		// Matches option values by name string and stops at the first match. If nothing matches,
		// the selection falls back to option 0.
		for (int idx = 0; idx < m_menu.OptionCount; ++idx)
		{
			if (m_menu.menuOptions[idx].m_value == valueToFind)
			{
				m_menu.selectedIndex = idx;
				found = true;
				break;
			}
		}

		if (!found)
		{
			m_menu.selectedIndex = 0;
		}
	}

	public void PopulateGridMenu(UI_GridActionMenu menu, UI_MenuOption[] menuOptions, int selectedIndex)
	{
		if (!m_initialised)
		{
			Debug.LogError("Can't refresh ItemSelectPanel yet, it hasn't been initialised.", this);
			return;
		}

		int menuOptionCount = menuOptions.Length;
		if (m_items.Length != menuOptionCount)
		{
			Debug.LogError("UI_ItemSelectPanel doesn't have the same number of item slots as menu options.", this);
		}

		// Rebuilt from scratch on every populate. SortedList.Add throws if the comparer reports a
		// key as already present.
		m_availableInventoryItems = new SortedList<ItemKing.Item,ItemKing.Item>(new ItemKing.MenuItemsListComparer());
		if (!m_initialised)
		{
			Debug.LogError("UI_ItemSelectPanel.PopulateGridMenu - Being refreshed before it was initialised.");
		}

		// Update item name list.
		foreach (ItemKing.Item item in ItemKing.AllItems(m_inventorySlotType))
		{
			if (item == m_baseItem || ItemKing.GetRequiredUnlockedItem(item) == m_baseItem)
			{
				m_availableInventoryItems.Add(item, item);
			}
		}

		int inventoryItemCount = m_availableInventoryItems.Count;
		// The menu is told how many real items exist, but the loop below still fills every option,
		// showing Empty for positions past the item count.
		menu.OptionCount = inventoryItemCount;

		// Cleared here so that UpdateHasNewItems, which only ever sets these flags, recomputes
		// them from this population.
		m_hasNewGear = false;
		m_hasNewWeapon = false;

		// Now that we have our item name list, we can repopulate the actual interface.
		for (int idx = 0; idx < menuOptionCount; ++idx)
		{
			// An option's position maps to an index into the sorted list. Any index at or past the
			// item count gets the Empty display.
			int itemIndex = menu.OptionToIndexMapping[idx];
			if (itemIndex < inventoryItemCount)
			{
				ItemKing.Item item = m_availableInventoryItems.Values[itemIndex];
				bool unlocked = IsItemUnlocked(item);
				// Tier0 items are never flagged new, whatever their seen state.
				bool newItem = ItemKing.GetUnlockTier(item) != PlayerScoreTracking.Tier.Tier0 && !GetSeenInSafeHouse(item);
				bool purchased = IsItemPurchased(item);

				m_items[idx].DisplayItemDetails(item, unlocked, newItem, purchased, m_playerStats.GetCurrentUpgradeTierForItem(item));
			}
			else
			{
				//Empty item.
				m_items[idx].DisplayItemDetails(ItemKing.Item.Empty, true, false, false, 0);
			}
		}

		UpdateHasNewItems();
	}

	public void UpdateHasNewItems()
	{
		if (m_initialised && m_availableInventoryItems != null)
		{
			// Walks the options in menu order, so the first unlocked, new weapon and gear
			// encountered become m_newWeapon and m_newGear. Flags already set are not overwritten
			// or cleared here.
			int menuOptionCount = m_menu.menuOptions.Length;
			int inventoryItemCount = m_availableInventoryItems.Count;
			for (int idx = 0; idx < menuOptionCount; ++idx)
			{
				int itemIndex = m_menu.OptionToIndexMapping[idx];
				if (itemIndex < inventoryItemCount)
				{
					ItemKing.Item item = m_availableInventoryItems.Values[itemIndex];
					bool unlocked = IsItemUnlocked(item);
					bool newItem = ItemKing.GetUnlockTier(item) != PlayerScoreTracking.Tier.Tier0 && !GetSeenInSafeHouse(item);

					if (unlocked && newItem)
					{
						if (ItemKing.GetItemInventorySlotType(item) == ItemKing.ItemInventorySlotType.Weapon)
						{
							if (!m_hasNewWeapon)
							{
								m_hasNewWeapon = true;
								m_newWeapon = item;
							}
						}
						else
						{
							if (!m_hasNewGear)
							{
								m_hasNewGear = true;
								m_newGear = item;
							}
						}
					}
				}
			}
		}
	}

	public void SetCurrentSelectionSeenInSafeHouse(ItemKing.Item item)
	{
		// Does nothing for an item already seen. Otherwise it marks the item, updates the flags
		// and repopulates, which recomputes the flags from scratch.
		if (!GetSeenInSafeHouse( item))
		{
			SetSeenInSafeHouse(item, true);

			UpdateHasNewItems();
			RefreshPanel();
		}
	}

	private bool GetSeenInSafeHouse(ItemKing.Item item)
	{
		bool seen = false;

		// Without player stats every item reads as unseen, and likewise as locked and unpurchased
		// in the helpers below.
		if (m_playerStats != null)
		{
			seen = m_playerStats.SeenInSafeHouse[item];
		}

		return seen;
	}

	private void SetSeenInSafeHouse(ItemKing.Item item, bool value)
	{
		if (m_playerStats != null)
		{
			m_playerStats.SeenInSafeHouse[item] = value;

			// After the flag changes, the safe house logic, when present, refreshes its new-item
			// indicators.
			if (SafeHouseGameLogic.Instance != null)
			{
				SafeHouseGameLogic.Instance.RefreshNewIndicators();
			}
		}
	}

	public ItemKing.Item GetSlotItemForMenuIndex(int selectedIndex)
	{
		// An index in range that maps past the item list returns Empty silently. Only an
		// out-of-range index logs an error.
		if (selectedIndex >= 0 && selectedIndex < m_menu.OptionToIndexMapping.Length)
		{
			int itemIndex = m_menu.OptionToIndexMapping[selectedIndex];
			if (itemIndex >= 0 && itemIndex < m_availableInventoryItems.Count)
			{
				return m_availableInventoryItems.Values[itemIndex];
			}

			return ItemKing.Item.Empty;
		}
		else
		{
			Debug.LogError("UI_ItemSelectPanel asked for slot item at invalid selected index.", this);
			return ItemKing.Item.Empty;
		}
	}

    public bool CanSelectOption(int optionIdx)
    {
        int itemIndex = m_menu.OptionToIndexMapping[optionIdx];
        if (itemIndex >= 0 && itemIndex < m_availableInventoryItems.Count)
        {
			ItemKing.Item item = m_availableInventoryItems.Values[itemIndex];

            // An option is selectable only if its item is both unlocked and purchased; empty
            // positions return false.
            return IsItemUnlocked(item) && IsItemPurchased(item);
        }

        return false;
    }

	private bool IsItemUnlocked(ItemKing.Item item)
	{
		bool unlocked = false;

		if (m_playerStats != null)
		{
			unlocked = m_playerStats.IsItemUnlocked(item);
		}

		return unlocked;
	}

    /// <summary>
    /// The selected option must map to a real item even when an explicit item is passed, which then
    /// replaces the looked-up one. An unpurchased unlocked item checks CanPurchaseItem, a purchased
    /// one checks upgrade affordability, and a locked one returns false with the cannot sound. An
    /// empty selection returns false and plays nothing.
    /// </summary>
    public bool CanPurchaseCurrentItem(bool playSound=true, UI_AudioPlayer.UISound canSelectSound = UI_AudioPlayer.UISound.SelectGlobal, UI_AudioPlayer.UISound cantSelectSound = UI_AudioPlayer.UISound.CannotPurchase, ItemKing.Item item = ItemKing.Item.Empty)
    {
        int itemIndex = m_menu.OptionToIndexMapping[m_menu.selectedIndex];

		bool possiblePurchase = false;
		bool validPurchase = false;
	    if (itemIndex >= 0 && itemIndex < m_availableInventoryItems.Count)
	    {
            if (item == ItemKing.Item.Empty)
            {
			    item = m_availableInventoryItems.Values[itemIndex];
            }
			if (IsItemUnlocked(item))
			{
				if (!IsItemPurchased(item))
				{
					possiblePurchase = m_playerStats.CanPurchaseItem(item);
					validPurchase = true;
				}
				else
				{
					possiblePurchase = m_playerStats.CanAffordToUpgradeItem(item);
					validPurchase = true;
				}
			}
            else
            {
                validPurchase = true;
            }
		}

	    if (playSound && validPurchase && m_audioPlayer != null)
	    {
		    if (possiblePurchase)
		    {
			    m_audioPlayer.PlayUISound(canSelectSound);
		    }
		    else
		    {
			    m_audioPlayer.PlayUISound(cantSelectSound);
		    }
        }

		return possiblePurchase;
	}

    public bool TryPurchaseCurrentItem(bool playSound = true, UI_AudioPlayer.UISound canSelectSound = UI_AudioPlayer.UISound.SelectGlobal, UI_AudioPlayer.UISound cantSelectSound = UI_AudioPlayer.UISound.CannotPurchase)
    {
        // Resolves the currently selected option to its item, or Empty when the option has no
        // item, and defers to the item overload.
        ItemKing.Item item = ItemKing.Item.Empty;

        int itemIndex = m_menu.OptionToIndexMapping[m_menu.selectedIndex];
        if (itemIndex >= 0 && itemIndex < m_availableInventoryItems.Count)
        {
            item = m_availableInventoryItems.Values[itemIndex];
        }
        return TryPurchaseCurrentItem(item, playSound, canSelectSound, cantSelectSound);
    }

    /// <summary>
    /// Buys an unpurchased unlocked item, or upgrades one already owned. A locked item fails with
    /// the cannot sound. The panel is not refreshed here.
    /// </summary>
    public bool TryPurchaseCurrentItem(ItemKing.Item item, bool playSound = true, UI_AudioPlayer.UISound canSelectSound = UI_AudioPlayer.UISound.SelectGlobal, UI_AudioPlayer.UISound cantSelectSound = UI_AudioPlayer.UISound.CannotPurchase)
    {
		bool purchaseSuccess = false;
        bool validPurchase = false;
        if (IsItemUnlocked(item))
        {
            if (!IsItemPurchased(item))
            {
                purchaseSuccess = m_playerStats.PurchaseItem(item);
                validPurchase = true;
            }
            else
            {
                purchaseSuccess = m_playerStats.UpgradeItem(item);
                validPurchase = true;
            }
        }
        else
        {
            validPurchase = true;
        }

		if (playSound && validPurchase && m_audioPlayer != null)
		{
			if (purchaseSuccess)
			{
				m_audioPlayer.PlayUISound(canSelectSound);
			}
			else
			{
				m_audioPlayer.PlayUISound(cantSelectSound);
			}
        
		}

		return purchaseSuccess;

	}

	/// <summary>
	/// Without player stats an item always counts as not purchased.
	/// </summary>
	bool IsItemPurchased(ItemKing.Item item)
	{
		bool purchased = false;

		if (m_playerStats != null)
		{
			purchased = m_playerStats.IsItemPurchased(item);
		}

		return purchased;
	}
}
