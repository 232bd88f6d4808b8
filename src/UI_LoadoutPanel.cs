/*
 * Shows and edits one player's four loadout slots stored in PlanDetails, through a grid menu. Init
 * registers PopulateGridMenu as the populate delegate, fetches PlanDetails and marks the player as
 * having a custom inventory. Option indices map to plan slots by parity: even options are weapons
 * and odd ones are gear, with options 0 and 1 using plan slot 0 and options 2 and 3 using plan
 * slot 1. Populating writes each slot item's name into its option value and draws it, and SetItem
 * writes a slot back to the plan and refreshes.
 */
using UnityEngine;

using UnityEngine.UI;

public class UI_LoadoutPanel : MonoBehaviour
{
	public UI_GridActionMenu m_menu;

	public UI_LoadoutPanelItem[] m_items;

	private UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;

	private PlanDetails m_planDetails;

	private UI_CustomEventSystem m_customEventSystem;

	private PlayerStats m_playerStats;

	private bool m_initialised;

	void Awake()
	{
		m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
	}

	public void Init(UserManager.PlayerNumber playerNumber, PlayerStats playerStats)
	{
		m_playerNumber = playerNumber;
		m_playerStats = playerStats;

		m_menu.SetPopulateDelegate(PopulateGridMenu);

		// The plan details come from PersistentScripts. If that is null, the custom-inventory flag
		// is not set.
		m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
		if (m_planDetails != null)
		{
			m_planDetails.SetHasCustomInventory(m_playerNumber, true);
		}

		m_initialised = true;
    }
	
	public void SetPanelActive(bool active)
	{
		if (active)
		{
			m_customEventSystem.SetSelectedGameObject(m_menu.gameObject);
		}
	}

	public void RefreshPanel()
	{
		if (!m_initialised)
		{
			Debug.LogError("Can't refresh LoadoutPanel yet, it hasn't been initialised.", this);
			return;
		}

		m_menu.ForceRefresh();

	}

	private void PopulateGridMenu(UI_GridActionMenu menu, UI_MenuOption[] menuOptions, int selectedIndex)
	{
		if (!m_initialised)
		{
			Debug.LogError("Can't refresh LoadoutPanel yet, it hasn't been initialised.", this);
			return;
		}

		int numMenuOptions = menuOptions.Length;

		if (m_items.Length != numMenuOptions)
		{
			Debug.LogError("UI_LoadoutPanel doesn't have the same number of items as menu options.", this);
		}

		int numSlots = GetNumSlots();
		if (numMenuOptions != numSlots)
		{
			Debug.LogError("UI_LoadoutPanel doesn't have the correct number of menu options.", this);
		}

		if (m_planDetails == null)
		{
			Debug.LogError("UI_LoadoutPanel can't populate menu as it doesn't have a PlanDetails.", this);
		}

		// Make sure the menu has the right number of options and the slot values reflect the real slots in case anything's changed.
		menu.OptionCount = numMenuOptions;

		for (int idx = 0; idx < numSlots; ++idx)
		{
			ItemKing.Item item = m_planDetails.GetSlotItem(m_playerNumber, GetPlanInventorySlotForOptionIndex(idx), GetInventorySlotTypeForOptionIndex(idx));
			// The option value holds the item's name, kept in step with the plan on every
			// populate.
			menuOptions[idx].m_value = ItemKing.GetName(item);

			m_items[idx].DisplayItemDetails(item, m_playerStats.GetCurrentUpgradeTierForItem(item), Color.white);
		}
	}

	private int GetNumSlots()
	{
		// Fixed at two weapon and two gear slots; the index mappings below assume exactly 4.
		return 4;
	}

	/// <summary>
	/// Option 0 maps to weapon slot 0, option 1 to gear slot 0, option 2 to weapon slot 1 and
	/// option 3 to gear slot 1. Any other index logs an error and returns -1.
	/// </summary>
	private int GetPlanInventorySlotForOptionIndex(int optionIndex)
	{
		if ((optionIndex % 2) == 0)
		{
			// Weapon slots - 0, 2
			if (optionIndex == 0)
			{
				return optionIndex;
			}
			else if (optionIndex == 2)
			{
				return 1;
			}
		}
		else
		{
			// Gear slots - 1, 3
			if (optionIndex == 1)
			{
				return 0;
			}
			else if (optionIndex == 3)
			{
				return 1;
			}
		}

		Debug.LogError("Unexpected optionIndex on LoadoutScreen, don't know what plan slot it should be.");
		return -1;
	}

	public ItemKing.ItemInventorySlotType GetInventorySlotTypeForOptionIndex(int optionIndex)
	{
		// Parity decides the type for options 0–3. Higher indices log an error and return None.
		if (optionIndex < 4)
		{
			if ((optionIndex % 2) == 0)
			{
				return ItemKing.ItemInventorySlotType.Weapon;
			}
			else
			{
				return ItemKing.ItemInventorySlotType.Gear;
			}
		}
		else
		{
			Debug.LogError("Unexpected optionIndex on LoadoutScreen, don't know what gear type it is.");
			return ItemKing.ItemInventorySlotType.None;
		}
	}

	public ItemKing.Item GetSlotItemForMenuIndex(int slotIndex)
	{
		return m_planDetails.GetSlotItem(m_playerNumber, GetPlanInventorySlotForOptionIndex(slotIndex), GetInventorySlotTypeForOptionIndex(slotIndex));
	}

	public void SetItem(int slotIndex, ItemKing.Item slotItem)
	{
		m_planDetails.SetSlotItem(m_playerNumber, GetPlanInventorySlotForOptionIndex(slotIndex), slotItem, GetInventorySlotTypeForOptionIndex(slotIndex), false, true);

		// Refreshing after the write makes the grid show the new slot item.
		RefreshPanel();
	}

	/// <summary>
	/// Empty can always be placed. Otherwise the item is rejected if any other slot already holds
	/// it, or holds an item whose required unlocked item is it. The asked-about slot is skipped, so
	/// re-choosing its current item is allowed.
	/// </summary>
	public bool CanSelectItem(ItemKing.Item slotItem, int slotIndex)
	{
		if (slotItem == ItemKing.Item.Empty)
		{
			return true;
		}

		int numSlots = GetNumSlots();

		// For every inventory slot except the one we're asking about, see if the current item in the slot matches the one in question.
		for (int idx = 0; idx < numSlots; ++idx)
		{
			if (idx != slotIndex)
			{
				ItemKing.Item currentItemInSlot = m_planDetails.GetSlotItem(m_playerNumber, GetPlanInventorySlotForOptionIndex(idx), GetInventorySlotTypeForOptionIndex(idx));
				if (currentItemInSlot == slotItem)
				{
					return false;
				}

				if (ItemKing.GetRequiredUnlockedItem(currentItemInSlot) == slotItem)
				{
					return false;
				}
			}
		}

		return true;
	}
}
