/*
 * Fills four loadout slots for a player: two weapons, then two gear items. In the safe house, or
 * on the briefing screen while online, items come from the plan's slot assignments with the
 * player's upgrade tier; otherwise they come from the live inventory.
 */
using UnityEngine;

public class UI_PauseMenuLoadoutPanel : MonoBehaviour
{
	public void DisplayLoadout(UserManager.Player player, bool onBriefingScreen)
	{
		// The slot indices below are fixed, so any other number of display items stops with an
		// error.
		if (m_items.Length != 4)
		{
			Debug.LogError("Unexpected number of items, can't display loadout.", this);
			return;
		}
		if (Helpers.IsInSafeHouse () || (onBriefingScreen && NetManager.NetOnlineMode))
		{
			ItemKing.Item item;
			PlanDetails planDetails = (PlanDetails) PersistentScripts.PlanDetails;
			
			item = planDetails.GetSlotItem(player.PlayerNumber, 0, ItemKing.ItemInventorySlotType.Weapon);
			m_items[0].DisplayItemDetails(item, player.PlayerStats.GetCurrentUpgradeTierForItem(item), Color.white);
			
			item = planDetails.GetSlotItem(player.PlayerNumber, 1, ItemKing.ItemInventorySlotType.Weapon);
			m_items[1].DisplayItemDetails(item, player.PlayerStats.GetCurrentUpgradeTierForItem(item), Color.white);
			
			item = planDetails.GetSlotItem(player.PlayerNumber, 0, ItemKing.ItemInventorySlotType.Gear);
			m_items[2].DisplayItemDetails(item, player.PlayerStats.GetCurrentUpgradeTierForItem(item), Color.white);
			
			item = planDetails.GetSlotItem(player.PlayerNumber, 1, ItemKing.ItemInventorySlotType.Gear);
			m_items[3].DisplayItemDetails(item, player.PlayerStats.GetCurrentUpgradeTierForItem(item), Color.white);
		}
		else
		{
			// Gear is shown in reverse order: display slot 2 shows stored gear 1 and slot 3 shows
			// stored gear 0.
			Item item1 = player.Inventory.GetItem(0, player.Inventory.StoredWeapons[0]);
			Item item2 = player.Inventory.GetItem(0, player.Inventory.StoredWeapons[1]);
			Item item3 = player.Inventory.GetItem(0, player.Inventory.StoredGear[1]);
			Item item4 = player.Inventory.GetItem(0, player.Inventory.StoredGear[0]);
			// A missing weapon shows item type 0 at tier 0; an upgraded item shows tier 1,
			// otherwise tier 0.
			m_items[0].DisplayItemDetails((item1 != null) ? item1.m_itemType : 0, (item1 != null) ? (item1.Upgraded ? 1 : 0) : 0, Color.white);
			m_items[1].DisplayItemDetails((item2 != null) ? item2.m_itemType : 0, (item2 != null) ? (item2.Upgraded ? 1 : 0) : 0, Color.white);
			// An empty gear slot falls back to the last item stored in it, tinted with the HUD
			// flash colour instead of white.
			m_items[2].DisplayItemDetails((item3 != null) ? item3.m_itemType : player.Inventory.LastStoredGearItem[1], (item3 != null) ? (item3.Upgraded ? 1 : 0) : 0, (item3 != null) ? Color.white : player.Hud.FlashColor);
			m_items[3].DisplayItemDetails((item4 != null) ? item4.m_itemType : player.Inventory.LastStoredGearItem[0], (item4 != null) ? (item4.Upgraded ? 1 : 0) : 0, (item4 != null) ? Color.white : player.Hud.FlashColor);
		}
	}

	public UI_LoadoutPanelItem[] m_items;
}
