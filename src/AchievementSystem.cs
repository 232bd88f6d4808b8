/*
 * Tracks each local player's achievement progress and hands newly completed achievements to the
 * platform award systems. Start caches UserManager, registers for stats events and loads the
 * "Achievements" tuneable undertakings. When the level reaches the Loaded state, each local player
 * gets its own copies of those undertakings, stored by player number. Every stats event is then
 * passed to every copy. A copy that turns Completed for the first time goes to every
 * IAchievementsImplementer and is then marked PreviouslyCompleted. Events that arrive before the
 * first Loaded state are ignored, because the per-player array is still null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implemented by each platform back end; AchievementSystem does not read the bool that Award
/// returns.
/// </summary>
public interface IAchievementsImplementer
{
    bool Award(Undertaking undertaking, UserManager.Player player);
}

public class AchievementSystem : MonoBehaviour, ILevelState, IStatsEventListener
{
    /// <summary>
    /// Indexed first by (int)UserManager.PlayerNumber and then by position in m_allAchievements;
    /// slots for player numbers with no local player stay null.
    /// </summary>
    private Undertaking[][] m_playerAchievements = null;

    private UserManager m_userManager;
    /// <summary>
    /// LoadTuneables replaces this dictionary with the one Undertaking returns, so this ordinal
    /// comparer applies only until Start runs.
    /// </summary>
    private Dictionary<string, Undertaking> m_allAchievements = new Dictionary<string, Undertaking>(StringComparer.Ordinal);

    void IStatsEventListener.StatsEventHappened(StatsEvent eventType, PlayerControl player, StatEventMetaData metaData)
    {
        if (m_playerAchievements == null)
            return;

        // Run through the achievements for every possible player
        for (int i = 0; i < 4; ++i)
        {
            // The four slots match the array size made in CreatePlayerAchivements, and i is also
            // the player number passed to GetPlayer.
            Undertaking[] playerAchievements = m_playerAchievements[i];
            if (playerAchievements != null)
            {
                for (int j = 0; j < playerAchievements.Length; ++j)
                {
                    Undertaking undertaking = playerAchievements[j];
                    if (undertaking != null)
                    {
                        undertaking.StatsEventHappened(eventType, player, metaData);

                        // Completed is read straight after feeding the event, so an undertaking
                        // finished by this event is awarded now; PreviouslyCompleted blocks repeat
                        // awards on later events.
                        if (undertaking.Completed && !undertaking.PreviouslyCompleted)
                        {
                            foreach (IAchievementsImplementer implementer in Helpers.ImplementorsOf<IAchievementsImplementer>(onlyActive: false))
                            {
                                implementer.Award(undertaking, m_userManager.GetPlayer((UserManager.PlayerNumber)i, false));
                            }

                            // update this so we don't keep achieving the same achievement
                            undertaking.PreviouslyCompleted = true;
                        }
                    }
                }
            }
        }
    }

    #region ILevelState Members

    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        switch (state)
        {
            case LevelData.LevelLoadState.Loaded:
                // Rebuilding on each Loaded state gives every level fresh copies, so progress held
                // in the previous copies is dropped.
                CreatePlayerAchivements();
                break;
        }
    }

    #endregion

    #region MonoBehaviour Functions (Alphabetical)

    private void Start()
    {
        m_userManager = UserManager.Instance;

        StatEventSystem.RegisterStatsEventListener(this);

        LoadTuneables();
    }

    public void OnEnable()
    {
        // A later tuneables reload replaces only the definitions; the player copies stay as they
        // are until the next Loaded state rebuilds them.
        LevelData.OnTuneablesLoaded += LevelData_OnTuneablesLoaded;
    }

    private void OnDestroy()
    {
        LevelData.OnTuneablesLoaded -= LevelData_OnTuneablesLoaded;

        StatEventSystem.UnregisterStatsEventListener(this);
    }

    #endregion

    #region Other Functions

    private void LoadTuneables()
    {
        m_allAchievements = Undertaking.LoadTuneableUndertakingData("Achievements");
    }

    private void LevelData_OnTuneablesLoaded(LevelData levelData)
    {
        LoadTuneables();
    }

    private void CreatePlayerAchivements()
    {
        // A new array each time, so a player missing from this load has no slot.
        m_playerAchievements = new Undertaking[4][];

        using (var players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
            while (players.MoveNext())
            {
                var player = players.Current;
                var achievements = new Undertaking[m_allAchievements.Count];

                var i = 0;
                foreach (var achievement in m_allAchievements)
                {
                    // The copy constructor gives each player separate progress; the dictionary's
                    // enumeration order decides each undertaking's index.
                    achievements[i] = new Undertaking(achievement.Value);
                    achievements[i].Player = player.PlayerControl;

                    i++;
                }

                // Invalid cannot index the array, so that player's copies are discarded with an
                // error.
                if (player.PlayerNumber != UserManager.PlayerNumber.Invalid)
                {
                    m_playerAchievements[(int)player.PlayerNumber] = achievements;
                }
                else
                {
                    Debug.LogError("This should not happen");
                }
            }
        }
    }

    #endregion
}
