using System.Collections.Generic;

public class UI_TickerTextSync
{
    public static HashSet<UI_TickerText> m_allActive = new HashSet<UI_TickerText>();

    /// <summary>
    /// One flag is shared by all tickers; it is set when any bounce ticker starts a pause.
    /// </summary>
    static bool m_startedWaiting;

    public static void StartedWaiting()
    {
        m_startedWaiting = true;
    }

    public static bool ReadyToMove(UI_TickerText.TickerType syncedTickerType)
    {
        if (syncedTickerType == UI_TickerText.TickerType.HorizontalScroll || syncedTickerType == UI_TickerText.TickerType.VerticalScroll)
        {
            return true;
        }

        // Fix to start as soon as we get a new string, instead of some arbitrary time after the objects enable
        if (!m_startedWaiting)
        {
            return true;
        }

        foreach (UI_TickerText currentTicker in m_allActive)
        {
            // Only same-type tickers that actually move are waited on; tickers that fit never
            // block the others.
            if (currentTicker.Type == syncedTickerType && currentTicker.NeedsToScroll && !currentTicker.AtEndOfWait)
            {
                return false;
            }
        }

        // Needed to reset this so we don't get this issue if we flip from horizontal to vertical:
        // 1) Start scrolling one text
        // 2) Get a new string from a new horizontal -> the new one starts right away since m_startedWaiting was already true
        // 3) See a flip in unity editor for some reason as the vertical one tries to start left
        m_startedWaiting = false;

        return true;
    }
}
