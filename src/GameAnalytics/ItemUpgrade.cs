/*
 * Records an item upgrade to a given tier for analytics. The base class gets the ITEM and UPGRADE
 * names and the player, and credits and player tier are captured when stats exist. If the ITEM
 * category is active, three events go out.
 */
using UnityEngine;

namespace GameAnalytics
{
    public class ItemUpgrade : GameAnalyticsBase
    {
        public ItemUpgrade(UserManager.Player player, ItemKing.Item item, int tier)
            : base(NetAnalytics.EventCategory.ITEM.ToString(), NetAnalytics.EventAction.UPGRADE.ToString(), player)
        {
            this.item       = item.ToString();
            this.tier       = tier;

            // With no player or stats, totalCredits and playerTierLevel remain 0.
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
        public int      tier                { get; set; }

        public int      totalCredits        { get; set; }
        public int      playerTierLevel     { get; set; }

        void PostSimpleStats()
        {
            // The tier is folded into the label, so upgrading item X to tier 2 counts 1 under
            // "X.tier2".
            NetAnalytics.Instance.LogEvent(NetAnalytics.EventCategory.ITEM, NetAnalytics.EventAction.UPGRADE, string.Format("{0}.tier{1}", item, tier), 1);
            NetAnalytics.Instance.LogEvent(NetAnalytics.EventCategory.ITEM, NetAnalytics.EventAction.UPGRADE, string.Format("{0}.totalCredits", item), totalCredits );
            NetAnalytics.Instance.LogEvent(NetAnalytics.EventCategory.ITEM, NetAnalytics.EventAction.UPGRADE, string.Format("{0}.playerTierLevel", item), playerTierLevel );
        }
    }
}
