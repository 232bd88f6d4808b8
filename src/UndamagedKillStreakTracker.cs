/*
 * Tracks how many enemies each player has killed since they were last damaged and reports that
 * running count as an UndamagedKillStreak stat after every kill. It registers itself with the stat
 * system when constructed, and CleanUp must be called to unregister it. For example, three kills
 * report 1, 2 and 3; a PlayerDamaged event then resets the count, so the next kill reports 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class UndamagedKillStreakTracker : IStatsEventListener
{
    private Dictionary<PlayerControl, int> m_playerKillCount = new Dictionary<PlayerControl, int>();

    public UndamagedKillStreakTracker()
    {
        StatEventSystem.RegisterStatsEventListener(this);
    }

    #region IStatsEventListener
    void IStatsEventListener.StatsEventHappened(StatsEvent eventType, PlayerControl player, StatEventMetaData metaData)
    {
        if (eventType == StatsEvent.EnemyKilled && player != null)
        {
            int currentKillCount = 0;
            // A player not yet in the dictionary leaves the count at 0, so their first kill
            // reports 1.
            m_playerKillCount.TryGetValue(player, out currentKillCount);
            m_playerKillCount[player] = ++currentKillCount;
            // The streak event is reported from inside this listener, so the stat system receives
            // it while it is still dispatching EnemyKilled.
            StatEventSystem.ReportStat(StatsEvent.UndamagedKillStreak, player, new IntegerStatEventMetaData(currentKillCount));
        }
        else if(eventType == StatsEvent.PlayerDamaged)
        {
            m_playerKillCount[player] = 0;
        }
    }
    #endregion
    public void CleanUp()
    {
        StatEventSystem.UnregisterStatsEventListener(this);
    }
}
