/*
 * Groups ticker texts so they shrink together. Awake registers the group with each listed ticker,
 * and OtherGroupMembersAreResized reports whether any member other than the caller is already at
 * its reduced font size.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TickerTextResizeGroup : MonoBehaviour
{
    public UI_TickerText[] m_tickerTexts;

    private void Awake()
    {
        for (int i = 0; i < m_tickerTexts.Length; i++)
        {
            m_tickerTexts[i].SetResizeGroup(this);
        }
    }

    public bool OtherGroupMembersAreResized(UI_TickerText queryingMember)
    {
        for (int i = 0; i < m_tickerTexts.Length; i++)
        {
            if (m_tickerTexts[i] != queryingMember && m_tickerTexts[i].HasScaledDownText)
            {
                return true;
            }
        }

        return false;
    }
}
