/*
 * Records one item purchase for analytics. The base class gets the ITEM and PURCHASE names and the
 * player, and the item name, credit total and player tier are captured. If the ITEM category is
 * active, three events are sent at once.
 */
using UnityEngine;

namespace GameAnalytics
{
    public class ItemPurchase : GameAnalyticsBase
    {
        public ItemPurchase(UserManager.Player player, ItemKing.Item item)
            : base(NetAnalytics.EventCategory.ITEM.ToString(), NetAnalytics.EventAction.PURCHASE.ToString(), player)
        {
            this.item = item.ToString();

            // Without a player or stats, both numbers stay 0 and are still posted.
            PlayerStats playerStats = player == null ? null : player.PlayerStats;

            if (playerStats != null)
            {
                totalCredits    = playerStats.GetTotalCredits();
                playerTierLevel = (int)playerStats.GetCurrentTier();
            }

            if (GAHelpers.CategoryActive(NetAnalytics.EventCategory.ITEM))
                PostSimpleStats();
        }

        public string   item                { get; set; }
        public int      totalCredits        { get; set; }
        public int      playerTierLevel     { get; set; }

        void PostSimpleStats()
        {
            NetAnalytics.Instance.LogEvent(NetAnalytics.EventCategory.ITEM, NetAnalytics.EventAction.PURCHASE, item, 1);
            // Labels reuse the item name with a suffix, so item X gives "X.totalCredits", carrying
            // the figure as the event value.
            NetAnalytics.Instance.LogEvent(NetAnalytics.EventCategory.ITEM, NetAnalytics.EventAction.PURCHASE, string.Format("{0}.totalCredits", item), totalCredits );
            NetAnalytics.Instance.LogEvent(NetAnalytics.EventCategory.ITEM, NetAnalytics.EventAction.PURCHASE, string.Format("{0}.playerTierLevel", item), playerTierLevel );
        }
    }
}
