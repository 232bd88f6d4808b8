/*
 * Fills child stat boxes in order with one player's tier, points, next-tier threshold, total money
 * and most used item. The player number must be set through the interface before Start. Start runs
 * once, reads the stats and hands each label and value to the next unused box.
 */
using UnityEngine;

public class UI_StatsController : MonoBehaviour, UI_IPlayerNumberDependent
{
	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		m_playerNumber = playerNumber;
		m_playerNumberSet = true;
	}

	private void Start()
	{
		// Inactive children are included, since each stat box hides itself in Awake.
		m_statBoxes = base.GetComponentsInChildren<UI_StatBox>(true);
		if (m_statBoxes == null)
		{
			Debug.LogError("UI_StatsController couldn't find any UI_StatBox components in children, unable to display stats.");
			return;
		}

		UserManager instance = UserManager.Instance;
		if (instance != null)
		{
			if (!m_playerNumberSet)
			{
				// This only logs and then continues, reading the player for the default player
				// number.
				Debug.LogError("UI_StatsController.Start - using m_playerIndex before it has been set. Not currently supported.");
			}

			UserManager.Player player = instance.GetPlayer(m_playerNumber, true);
			if (player != null)
			{
				PlayerStats playerStats = player.PlayerStats;
				if (playerStats)
				{
					PlayerScoreTracking.Tier currentTier = playerStats.GetCurrentTier();
					DisplayStat("Current Tier", PlayerScoreTracking.GetTierName(currentTier));
					DisplayStat("Current NP", playerStats.GetCurrentXP().ToString());
					// Example: with 4 tiers, tier 3 gives 4, so the threshold row is left out and
					// the later stats each move up one box.
					int num = (int)(currentTier + 1);
					if (num < PlayerScoreTracking.GetNumTiers())
					{
						DisplayStat("NP For Next Tier", PlayerScoreTracking.GetTierLowerBound((PlayerScoreTracking.Tier)num).ToString());
					}
					DisplayStat("Total Money", "£" + playerStats.GetPlayerTotalMoney().ToString());
	                PlayerProfile playerProfile = playerStats.Profile;
	                if (playerProfile != null)
	                {
	                    DisplayStat("Most Used Item", playerProfile.PlayerStats.GetStringProfileValue("MostUsedItem", string.Empty));
	                }
				}
			}
		}
	}

	private void DisplayStat(string name, string value)
	{
		// Stats beyond the number of boxes are dropped; the index advances only when a box is
		// used.
		if (this.m_nextStatBoxIdx < this.m_statBoxes.Length)
		{
			UI_StatBox[] statBoxes = this.m_statBoxes;
			int nextStatBoxIdx = this.m_nextStatBoxIdx;
			this.m_nextStatBoxIdx = nextStatBoxIdx + 1;
			statBoxes[nextStatBoxIdx].SetStat(name, value);
		}
	}

	private bool m_playerNumberSet;
	private UserManager.PlayerNumber m_playerNumber;
	private UI_StatBox[] m_statBoxes;
	private int m_nextStatBoxIdx;
}
