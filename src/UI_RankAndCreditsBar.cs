/*
 * Shows a player's total credits and tier, rewriting the texts only when either value differs from
 * what was last displayed. SetPlayerNumber resolves the player through UserManager, caches its
 * stats and, unless IgnoreStatFireCheck is set, fires the rank-up stat event. Until a player has
 * been found, Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_RankAndCreditsBar : MonoBehaviour, UI_IPlayerNumberDependent
{
	//2nd top bar controller
    public Text m_upToThreeDigitsCreditsText;
    public Text m_overThreeDigitsCreditsText;
    public Text m_tierText;

    /// <summary>
    /// Starting at -1 means the first Update after stats arrive refreshes the texts for any
    /// non-negative total.
    /// </summary>
    private int m_displayedTotalCredits = -1;
    private PlayerScoreTracking.Tier m_displayedTier;

    private PlayerStats m_playerStats;

    public bool IgnoreStatFireCheck = false;

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
    {
        UserManager.Player player;
        UserManager userManager = UserManager.Instance;
        if (userManager != null)
        {
            player = userManager.GetPlayer(playerNumber, true);
        }
        else
        {
            player = null;
        }

        if (player != null)
        {
            m_playerStats = player.PlayerStats;

            if (!IgnoreStatFireCheck)
            {
                UI_MissionSummaryHelper missionSummaryHelper = new UI_MissionSummaryHelper();
                missionSummaryHelper.FireRankUpStatEvent(player);
            }
        }
    }

	void Update ()
    {
        if (m_playerStats != null)
        {
            if (m_displayedTotalCredits != m_playerStats.GetTotalCredits() || m_displayedTier != m_playerStats.GetCurrentTier())
            {
                m_displayedTotalCredits = m_playerStats.GetTotalCredits();
                m_displayedTier = m_playerStats.GetCurrentTier();

                // Values under 1000 show in one text and values of 1000 or more in the other. Both
                // texts get the same "N0" string, which adds group separators for the current
                // culture, for example 12345 becomes "12,345" in en-US.
                m_upToThreeDigitsCreditsText.gameObject.SetActive(m_displayedTotalCredits < 1000);
                m_overThreeDigitsCreditsText.gameObject.SetActive(m_displayedTotalCredits >= 1000);
                string creditsAmount = m_displayedTotalCredits.ToString("N0");
                m_overThreeDigitsCreditsText.text = creditsAmount;
                m_upToThreeDigitsCreditsText.text = creditsAmount;

                // Displays the tier's enum value plus one.
                int tier = (int)m_displayedTier + 1;
                m_tierText.text = tier.ToString();
            }
        }
	}
}
