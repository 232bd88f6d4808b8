/*
 * Once a gameplay level finishes loading, asks the leaderboard manager for that level's cached
 * global leaderboard and then its friends leaderboard, until both come back non-empty.
 * LevelLoadStateChanged records the scene name and hardcore flag and arms polling. DUOUpdate runs
 * on Update only and polls one board per frame, but only while the level is loaded, the manager
 * exists and login is reported.
 */
using System.Collections.Generic;

public class LeaderboardCacheEnsurer : GenericDeterministicUpdateObject, ILevelState
{
    // Use cached name instead of GetLevelName
    // because we might not be in the gameplay scene
    private string m_leaderboardName = null;
    private bool m_hardcoreMode;
    private List<NetGaeLeaderboardManager.LeaderboardRow> m_currentMissionGlobalLeaderBoard = null;
    private List<NetGaeLeaderboardManager.LeaderboardRow> m_currentMissionFriendsLeaderBoard = null;
    private bool m_ensureLeaderboard = false;

    /// <summary>
    /// Both lists are reset on each gameplay load, so boards from the previous level can't stop the
    /// new level's fetch.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Loaded && Helpers.IsInGameplayScene())
        {
            m_leaderboardName = Helpers.GetLoadedSceneName();
            m_hardcoreMode = GameLogic.Instance.HardcoreMode;
            m_currentMissionGlobalLeaderBoard = null;
            m_currentMissionFriendsLeaderBoard = null;
            m_ensureLeaderboard = true;
        }
    }

    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return true; }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded 
            && NetGaeLeaderboardManager.Instance != null 
            && m_ensureLeaderboard
            && NetGaeLoginManager.Instance.GetGAELoginStatus)
        {
            // The global board is requested first; the friends board is only requested once the
            // global one is non-empty.
            if (m_currentMissionGlobalLeaderBoard == null || m_currentMissionGlobalLeaderBoard.Count == 0)
            {
                m_currentMissionGlobalLeaderBoard = NetGaeLeaderboardManager.Instance.
                    GetCachedLeaderBoard(m_leaderboardName, m_hardcoreMode, NetGaeLeaderboardManager.LBMode.PlayerPivot);
            }
            else if (m_currentMissionFriendsLeaderBoard == null || m_currentMissionFriendsLeaderBoard.Count == 0)
            {
                m_currentMissionFriendsLeaderBoard = NetGaeLeaderboardManager.Instance.
                    GetCachedLeaderBoard(m_leaderboardName, m_hardcoreMode, NetGaeLeaderboardManager.LBMode.FriendsPivot);
            }
            else
            {
                // Both boards are non-empty, so polling stops until the next level load re-arms
                // it.
                m_ensureLeaderboard = false;
            }
        }
    }
}
