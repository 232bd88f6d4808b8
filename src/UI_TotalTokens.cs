/*
 * Shows a player's credit total and tier on UI text once SetPlayerNumber has resolved that
 * player's stats. Update rewrites the labels only when either value differs from the last one it
 * displayed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TotalTokens : MonoBehaviour, UI_IPlayerNumberDependent
{
    public Text m_totalWeaponTokensText;
    public Text m_totalGearTokensText;
    public Text m_tierText;

    /// <summary>
    /// The value -1 forces the first Update after stats are set to write the labels, unless the
    /// credit total is itself -1.
    /// </summary>
    private int m_oldTotalCredits = -1;
    private PlayerScoreTracking.Tier m_oldTier;
    private PlayerStats m_playerStats;

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
    {
        UserManager.Player player = null;
        UserManager userManager = UserManager.Instance;
        if (userManager != null)
        {
            player = userManager.GetPlayer(playerNumber, true);
        }
        
        // When no manager or player is found, m_playerStats keeps its previous value, so Update
        // stays idle if it was never set.
        if (player != null)
        {
            m_playerStats = player.PlayerStats;
        }    
    }

    void Update()
    {
        if (m_playerStats != null)
        {
            if ((m_oldTotalCredits != m_playerStats.GetTotalCredits()) || (m_oldTier != m_playerStats.GetCurrentTier()))
            {
                m_totalWeaponTokensText.text = m_playerStats.GetTotalCredits().ToString();
                m_totalGearTokensText.text = "X";
                // The displayed tier is one-based: an enum value of 0 shows "1".
                int tier = (int)m_playerStats.GetCurrentTier() + 1;
                m_tierText.text = tier.ToString();

                m_oldTotalCredits = m_playerStats.GetTotalCredits();
                m_oldTier = m_playerStats.GetCurrentTier();
            }
        }
    }
}
