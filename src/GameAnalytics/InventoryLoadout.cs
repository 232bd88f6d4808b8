/*
 * Turns a player's equipped loadout into four strings for analytics: the item types in the first
 * two weapon slots and the first two gear slots, each fetched through GetItem with a first
 * argument of 0.
 */
using GameAnalytics;
using static ItemKing;

namespace GameAnalytics
{
    public class InventoryLoadout
    {
        public InventoryLoadout( UserManager.Player player )
        {
            Item weapon1Item = null;
            Item weapon2Item = null;
            Item gear1Item = null;
            Item gear2Item = null;

            // With no player or no inventory, all four items stay null.
            PlayerInventory activeInventory = player == null ? null : player.Inventory;
            if (activeInventory != null)
            {
                weapon1Item = activeInventory.GetItem(0, activeInventory.StoredWeapons[0]);
                weapon2Item = activeInventory.GetItem(0, activeInventory.StoredWeapons[1]);
                gear1Item = activeInventory.GetItem(0, activeInventory.StoredGear[0]);
                gear2Item = activeInventory.GetItem(0, activeInventory.StoredGear[1]);
            }

            // A missing item is reported as the name of ItemKing.Item.Empty, so no property is
            // left null.
            weapon1 = weapon1Item == null ? ItemKing.Item.Empty.ToString() : weapon1Item.m_itemType.ToString();
            weapon2 = weapon2Item == null ? ItemKing.Item.Empty.ToString() : weapon2Item.m_itemType.ToString();
            gear1 = gear1Item == null ? ItemKing.Item.Empty.ToString() : gear1Item.m_itemType.ToString();
            gear2 = gear2Item == null ? ItemKing.Item.Empty.ToString() : gear2Item.m_itemType.ToString();
        }

        public string weapon1   { get; set; }
        public string weapon2   { get; set; }
        public string gear1     { get; set; }
        public string gear2     { get; set; }
    }
}
