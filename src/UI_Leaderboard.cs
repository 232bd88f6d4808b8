/*
 * Drives a fixed set of entry panels from a named leaderboard that NetGaeLeaderboardManager
 * caches, shown as either a friends or a player-pivot view. InitLeaderboard clears the panels,
 * dims them behind a downloading icon and fetches the view and its cached rows. It fills the
 * panels at once only if the view is not stale; otherwise Update polls until it is. When
 * SonyNpMain exists, each row's verified flag is looked up first, and unknown flags hide all
 * panels while Update batches a profile request and repopulates. A coroutine then waits for every
 * panel's name before restoring full alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UI_Leaderboard : MonoBehaviour {
    public UI_LeaderboardEntryPanel[] m_leaderboardEntries;
    private NetGaeLeaderboardManager.LBMode m_leaderboardMode = NetGaeLeaderboardManager.LBMode.FriendsPivot;
    private NetGaeLeaderboardManager.LeaderboardView m_lbMissionLeaderBoard;
    private List<NetGaeLeaderboardManager.LeaderboardRow> m_lbTableRows;
    private string m_leaderboardName;
    private bool m_hardcoreMode;
    private bool m_initialized;

    public Text[] m_filterText;
    public Text m_leaderboardHeading;
    /// <summary>
    /// Set by PopulateLeaderBoardEntries when any displayed row's verified flag is still unknown;
    /// while true, Update sends queued requests and repopulates when results or errors arrive.
    /// </summary>
    private bool m_waitingOnIsOfficiallyVerified = false;
    public GameObject m_downloadingLeaderboardIcon;
    /// <summary>
    /// IDs found unknown in the current populate pass that have not been requested yet; this list
    /// is emptied once the request is sent.
    /// </summary>
    private List<string> m_remoteOnlineIDRequests = new List<string>();
    /// <summary>
    /// IDs already sent in a request. A further miss on one of these counts as not verified instead
    /// of waiting again, and a later successful lookup removes the ID.
    /// </summary>
    private List<string> m_unsuccessfulOnlineIDRequests = new List<string>();
    private ILeaderboardDisconnectionHandler m_disconnectionHandler;

    public bool Initialized
    {
        get { return m_initialized; }
    }

    public bool RunDisconnectionTest { get; set; }

    // make any relevent set up 
	public void InitLeaderboard(string levelName, bool hardCoreMode, ILeaderboardDisconnectionHandler disconnectionHandler)
    {
        // Panels are cleared even when not logged in, so no earlier leaderboard's text remains.
        for (int i = 0; i < m_leaderboardEntries.Length; i++)
        {
            m_leaderboardEntries[i].ClearLeaderboardEntry();
        }

        m_leaderboardName = levelName;
        m_hardcoreMode = hardCoreMode;

        // if we're logged in
        if (NetGaeLoginManager.Instance.GetGAELoginStatus)
        {
            m_downloadingLeaderboardIcon.SetActive(true);
            // Panels stay dimmed while loading until ShowLeaderboardsWhenAllRowsPopulated or
            // CancelLeaderboard sets alpha back to 1.
            SetPanelAlpha(0.1f);

            m_initialized = false;
            // get the leaderboard
            m_lbMissionLeaderBoard = NetGaeLeaderboardManager.Instance.GetLeaderBoardView(m_leaderboardName, m_hardcoreMode, m_leaderboardMode);
            if (m_lbMissionLeaderBoard != null)
            {
                // The view is limited to one row per panel.
                m_lbMissionLeaderBoard.MaxRows = m_leaderboardEntries.Length;
            }
            m_lbTableRows = NetGaeLeaderboardManager.Instance.GetCachedLeaderBoard(m_leaderboardName, m_hardcoreMode, m_leaderboardMode);
            UpdateFilterText();
            // Fresh data fills the panels now; stale data leaves them cleared and dimmed until
            // Update sees both flags clear.
            if (m_lbMissionLeaderBoard != null && !m_lbMissionLeaderBoard.StaleLeaderBoard && !m_lbMissionLeaderBoard.StaleCacheLeaderBoard)
            {
                PopulateLeaderBoardEntries();
            }

            m_initialized = true;
        } else
        {
            m_downloadingLeaderboardIcon.SetActive(false);
        }

        // Stored so the filter methods can pass the same handler back into InitLeaderboard.
        m_disconnectionHandler = disconnectionHandler;
    }

    private void UpdateFilterText()
    {
        if (m_filterText != null)
        {
            for (int i = 0; i < m_filterText.Length; i++)
            {
                // The prompt names the mode a toggle would switch to, and the heading names the
                // current one. In PlayerPivot, for example, the prompt reads friends and the
                // heading reads global.
                if (m_leaderboardMode == NetGaeLeaderboardManager.LBMode.PlayerPivot)
                {
                    LocalisationSystem.SetUIText(m_filterText[i], LocalisationID.PROMPT_FRIENDS);
                    if (m_leaderboardHeading != null)
                    {
                        m_leaderboardHeading.text = LocalisationSystem.GetText(LocalisationID.HEADING_GLOBAL) + " " + LocalisationSystem.GetText(LocalisationID.HEADING_LEADERBOARD);
                    }
                } else
                {
                    LocalisationSystem.SetUIText(m_filterText[i], LocalisationID.PROMPT_GLOBAL);
                    if (m_leaderboardHeading != null)
                    {
                        m_leaderboardHeading.text = LocalisationSystem.GetText(LocalisationID.HEADING_FRIENDS) + " " + LocalisationSystem.GetText(LocalisationID.HEADING_LEADERBOARD);
                    }
                }
            }
        }
    }

    private void PopulateLeaderBoardEntries(bool checkVerified = true)
    {
        if (m_lbTableRows != null)
        {
            // At most one row per panel is shown; e.g. 25 cached rows with 10 panels shows the
            // first 10.
            int numRowsToDisplay = m_lbTableRows.Count;
            if (numRowsToDisplay > m_leaderboardEntries.Length)
            {
                numRowsToDisplay = m_leaderboardEntries.Length;
            }

            // The waiting flag and the request queue are rebuilt from this pass's rows only.
            m_waitingOnIsOfficiallyVerified = false;
            m_remoteOnlineIDRequests.Clear();

            for (int i = 0; i < numRowsToDisplay; i++)
            {
                NetGaeLeaderboardManager.LeaderboardRow lbRow = m_lbTableRows[i];
                bool isOfficiallyVerified = false;
                // Verification is looked up only when SonyNpMain exists and checkVerified is true;
                // otherwise every row is shown as not verified.
                if (SonyNpMain.Instance != null && checkVerified)
                {
                    string onlineID = lbRow.Name;
                    if (!string.IsNullOrEmpty(onlineID))
                    {
                        // Can return false when we have not yet called the request OR we don't yet have the necessary info (and are waiting)
                        if (!SonyNpMain.Instance.TryGetIsOfficiallyVerified(onlineID, out isOfficiallyVerified))
                        {
                            // If we've already tried it and have no verified flag, just assume false and carry on
                            if (!m_unsuccessfulOnlineIDRequests.Contains(onlineID))
                            {
                                // An ID that has not been requested yet is queued, and this pass
                                // waits for it.
                                m_waitingOnIsOfficiallyVerified = true;
                                m_remoteOnlineIDRequests.Add(onlineID);
                            }
                            else
                            {
                                // A repeat miss after a request lets the row show as not verified
                                // instead of waiting forever.
                                isOfficiallyVerified = false;
                            }
                        }
                        else
                        {
                            // A successful lookup clears any earlier miss recorded for this ID.
                            m_unsuccessfulOnlineIDRequests.Remove(onlineID);
                        }
                    }
                }

                // Once any row is pending, this row and all later rows are skipped, and the hide
                // loop below then hides every panel, including rows already filled in this pass.
                if (!m_waitingOnIsOfficiallyVerified)
                {
                    m_leaderboardEntries[i].Show();
                    m_leaderboardEntries[i].PopulateLeaderboardEntry(m_lbTableRows[i], isOfficiallyVerified);
                    // The fade-in coroutine starts from the last row only, which means only when
                    // no row was pending, and runs on a separate CoroutineHoster.
                    if( i == numRowsToDisplay - 1)
                    {
                        CoroutineHoster host = CoroutineHoster.Create("EnableRows");
                        if (host != null)
                        {
                            host.Run(ShowLeaderboardsWhenAllRowsPopulated());
                        }
                    }
                }
            }

            // With no rows there is no last row to start the fade-in, so start it here.
            if (numRowsToDisplay == 0)
            {
                CoroutineHoster emptyHost = CoroutineHoster.Create("EnableRows");
                if (emptyHost != null)
                {
                    emptyHost.Run(ShowLeaderboardsWhenAllRowsPopulated());
                }
            }

            // With a pending row, every panel is hidden to wait for the retry; otherwise only
            // unused panels are hidden, e.g. 7 rows on 10 panels hides panels 7 to 9.
            for (int i = m_waitingOnIsOfficiallyVerified ? 0 : numRowsToDisplay; i < m_leaderboardEntries.Length; i++)
            {
                m_leaderboardEntries[i].Hide();
            }
        }
    }

    /// <summary>
    /// Checks once per frame end. A panel reports not ready only while its Steam name lookup is
    /// outstanding, hidden panels included.
    /// </summary>
    IEnumerator ShowLeaderboardsWhenAllRowsPopulated()
    {
        // wait for all the necessary requests to come in to update usernames
        while (!AllNamesReady())
        {
            yield return new WaitForEndOfFrame();
        }

        m_downloadingLeaderboardIcon.SetActive(false);
        SetPanelAlpha(1.0f);
    }

    /// <summary>
    /// Stops at the first panel whose name is still pending; an empty panel array counts as ready.
    /// </summary>
    private bool AllNamesReady()
    {
        bool ready = true;
        for (int i = 0; i < m_leaderboardEntries.Length; i++)
        {
            if (!m_leaderboardEntries[i].FullyPopulated)
            {
                ready = false;
                break;
            }
        }
        return ready;
    }

    private void Update()
    {
        if (m_initialized)
        {
            if (m_lbMissionLeaderBoard != null)
            {
                // While the view is stale, the cached rows are fetched again every frame, and
                // panels are refilled on a frame where both flags have cleared.
                if (m_lbMissionLeaderBoard.StaleLeaderBoard || m_lbMissionLeaderBoard.StaleCacheLeaderBoard)
                {
                    if (NetGaeLeaderboardManager.Instance != null)
                    {
                        m_lbTableRows = NetGaeLeaderboardManager.Instance.GetCachedLeaderBoard(m_leaderboardName, m_hardcoreMode, m_leaderboardMode);
                        // once the leaderboard is no longer stale, repopulate the entries
                        if (!m_lbMissionLeaderBoard.StaleLeaderBoard && !m_lbMissionLeaderBoard.StaleCacheLeaderBoard)
                        {
                            PopulateLeaderBoardEntries();
                        }
                    }
                }
            }
        }

        // Queued IDs are sent in one batch once SonyNpMain will accept a request, then moved to
        // the unsuccessful list so a second miss is not queued again.
        if (m_waitingOnIsOfficiallyVerified)
        {
            if (m_remoteOnlineIDRequests.Count > 0)
            {
                if (SonyNpMain.Instance.CanRequestRemoteUserProfileForOnlineIDs())
                {
                    SonyNpMain.Instance.RequestRemoteUserProfileForOnlineIDs(m_remoteOnlineIDRequests.ToArray());
                    m_unsuccessfulOnlineIDRequests.AddRange(m_remoteOnlineIDRequests);
                    m_remoteOnlineIDRequests.Clear();
                }
            }
            else if (SonyNpMain.Instance.GotRemoteUserProfiles)
            {
                // With nothing left to send, a finished profile fetch triggers a full repopulate
                // that reads every verified flag again.
                PopulateLeaderBoardEntries();
            }
            // Error - Populate regardless (we'll display as non-verifieds, but this is the worst case)
            else if (SonyNpMain.Instance.ErrorGettingRemoteUserProfiles)
            {
                // Passing false skips SonyNpMain entirely, so this pass cannot set the waiting
                // flag again.
                PopulateLeaderBoardEntries(false);
            }
        }

        if (RunDisconnectionTest)
        {
            CheckPSNStatus();
        }
    }

    /// <summary>
    /// Switches between PlayerPivot and FriendsPivot. The leaderboard is rebuilt only when an
    /// earlier InitLeaderboard has set its name.
    /// </summary>
    public void ChangeLeaderBoardFilter()
    {
        if(m_leaderboardMode == NetGaeLeaderboardManager.LBMode.PlayerPivot)
        {
            m_leaderboardMode = NetGaeLeaderboardManager.LBMode.FriendsPivot;
        } else
        {
            m_leaderboardMode = NetGaeLeaderboardManager.LBMode.PlayerPivot;
        }

        if (!string.IsNullOrEmpty(m_leaderboardName))
        {
            InitLeaderboard(m_leaderboardName, m_hardcoreMode, m_disconnectionHandler);
        }
    }

    public void SetLeaderBoardFilter(NetGaeLeaderboardManager.LBMode leaderbpardType)
    {
        m_leaderboardMode = leaderbpardType;

        if(!string.IsNullOrEmpty(m_leaderboardName))
        {
            InitLeaderboard(m_leaderboardName, m_hardcoreMode, m_disconnectionHandler);
        }
    }
    
    /// <summary>
    /// Hides the icon and restores alpha only; the rows, staleness polling and pending profile
    /// requests are left as they are.
    /// </summary>
    public void CancelLeaderboard()
    {
        m_downloadingLeaderboardIcon.SetActive(false);
        SetPanelAlpha(1.0f);
    }

    void SetPanelAlpha( float alpha)
    {
        foreach (UI_LeaderboardEntryPanel entry in m_leaderboardEntries)
        {
            entry.SetOutlineAlpha(alpha);
        }
    }

    private void CheckPSNStatus()
    {
    }
}
