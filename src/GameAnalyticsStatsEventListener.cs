/*
 * Tallies AI kills per player and enemy class during a level. It is registered with
 * StatEventSystem from Start to OnDestroy. Whenever a level reaches Loaded it rebuilds a zeroed
 * players-by-class grid, it bumps one cell per EnemyKilled event, and it serves counts through
 * GetNumAIKills.
 */
using GameAnalytics;
using UnityEngine;

public class GameAnalyticsStatsEventListener : MonoBehaviour, ILevelState, IStatsEventListener
{
    //players x enemy classes
    int[,]  m_aiKills; 

    void IStatsEventListener.StatsEventHappened(StatsEvent eventType, PlayerControl player, StatEventMetaData metaData )
    {
        switch( eventType )
        {
        case StatsEvent.EnemyKilled:
            {
                EnemyKilledStatEventMetaData killMetaData = (EnemyKilledStatEventMetaData)metaData;
                // A level must have reached Loaded first; until then m_aiKills is null.
                m_aiKills[ (int)player.PlayerNumber, (int)killMetaData.m_enemyClassType ]++;
            }
            break;
        }
    }

    void ILevelState.LevelLoadStateChanged( LevelData.LevelLoadState state )
    {
        if( state == LevelData.LevelLoadState.Loaded )
        {
            // One row per player number, one column per ClassType.type value.
            m_aiKills   = new int[ UserManager.PlayerNumbers.Count, System.Enum.GetValues( typeof( ClassType.type ) ).Length ];
        }
    }

    void Start()
    {
        StatEventSystem.RegisterStatsEventListener( this );
    }

    void OnDestroy()
    {
        StatEventSystem.UnregisterStatsEventListener( this );
    }

    internal int GetNumAIKills( UserManager.Player player, ClassType.type classType )
    {
        return m_aiKills[ (int)player.PlayerNumber, (int)classType ];
    }
}
