/*
 * Static helpers that read local players' input through UserManager, whose instance is cached in a
 * static field the first time it is needed. GetControlsForPlayer returns one local player's
 * controls. The other helpers query every local player's controls for one action and combine the
 * results as a maximum, a minimum or "any pressed". missingOK suppresses the error logged when
 * there is no manager or no local player.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_Controls_Helper
{
    /// <summary>
    /// This cache is shared by every method and fetched again while it is still null.
    /// </summary>
    private static UserManager m_userManager;
    public static PlayerControls GetControlsForPlayer(UserManager.PlayerNumber playerNumber, bool missingOK = false)
    {
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }
        if ((m_userManager != null) && (m_userManager.GetNumPlayers(UserManager.PlayerKind.Local) > 0))
        {
            UserManager.Player player = m_userManager.GetPlayer(playerNumber, true);
            // A remote or missing player gives null, and no error is logged for it.
            if ((player != null) && player.IsLocal)
            {
                return player.PlayerControls;
            }
        }
        else if (!missingOK)
        {
            // This is logged only when there is no manager or no local player, and missingOK is
            // false.
            Debug.LogError("Used to use direct controls here. That is no longer a thing");
        }
        return null;
    }

    public static float GetMaxAxisValueAnyPad(PlayerControls.ActionMapEntry action, PlayerControls.ActionType actionType)
    {
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }
        // Starting at 0 means the result is never negative. For example, values of -0.8 and 0.3
        // give 0.3, and only negative values give 0.
        float num = 0f;
        using (IEnumerator<UserManager.Player> enumerator = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
            while (enumerator.MoveNext())
            {
                UserManager.Player current = enumerator.Current;
                PlayerControls playerControls = current.PlayerControls;
                if (playerControls != null)
                {
                    // Players with null controls are skipped.
                    float num2 = playerControls.GetValue(action, actionType, PlayerControls.CallingContext.Detect);
                    if (num2 > num)
                    {
                        num = num2;
                    }
                }
            }
        }
        return num;
    }

    public static float GetMinAxisValueAnyPad(PlayerControls.ActionMapEntry action, PlayerControls.ActionType actionType)
    {
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }
        // Starting at 0 means the result is never positive. For example, values of 0.5 and -0.2
        // give -0.2, and only positive values give 0.
        float num = 0f;
        using (IEnumerator<UserManager.Player> enumerator = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
            while (enumerator.MoveNext())
            {
                UserManager.Player current = enumerator.Current;
                PlayerControls playerControls = current.PlayerControls;
                if (playerControls != null)
                {
                    float num2 = playerControls.GetValue(action, actionType, PlayerControls.CallingContext.Detect);
                    if (num2 < num)
                    {
                        num = num2;
                    }
                }
            }
        }
        return num;
    }

    public static bool GetButtonAnyPad(PlayerControls.ActionMapEntry action, PlayerControls.ActionType actionType, bool missingOK = false)
    {
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }
        if ((m_userManager != null) && (m_userManager.GetNumPlayers(UserManager.PlayerKind.Local) > 0))
        {
            using (IEnumerator<UserManager.Player> enumerator = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                while (enumerator.MoveNext())
                {
                    UserManager.Player current = enumerator.Current;
                    PlayerControls playerControls = current.PlayerControls;
                    // It returns true at the first player whose value is above 0, so a zero or
                    // negative axis value doesn't count as pressed.
                    if ((playerControls != null) && (playerControls.GetValue(action, actionType, PlayerControls.CallingContext.Detect) > 0f))
                    {
                        return true;
                    }
                }
            }
        }
        else if (!missingOK)
        {
            Debug.LogError("Used to use direct controls here. That is no longer a thing");
        }
        return false;
    }
}
