/*
 * Unlocks Steam achievements for undertakings. When Steam is initialized, Start records the app
 * ID, creates the stats callbacks and, if the user is logged on, requests the current stats.
 * Awarding is enabled only once OnUserStatsReceived reports an OK result for this app. Award then
 * unlocks the achievement named after the undertaking for the local lead player and asks Steam to
 * store the stats.
 */
using UnityEngine;

public class SteamAchievementSystem : MonoBehaviour, IAchievementsImplementer
{
    bool IAchievementsImplementer.Award(Undertaking undertaking, UserManager.Player player)
    {
        if(!m_initialized)
        {
            Debug.LogError("SteamAchievementSystem couldn't award achievement, failed to initialize", this);
            return false;
        }

        // Only the local lead player's unlocks reach Steam; any other player returns false without
        // touching stats.
        if (player.IsLocal && UserManager.Instance.GetLocalLeadPlayer( false ) == player)
        {
            // SetAchievement takes the achievement's API name, so m_UndertakingName must match the
            // name set up for the app.
            Steamworks.SteamUserStats.SetAchievement(undertaking.m_UndertakingName);
            // StoreStats only sends the request, so true means it was sent; the result comes back
            // later through the UserStatsStored_t callback.
            return Steamworks.SteamUserStats.StoreStats();
        }

        return false;
    }
    #region MonoBehaviour Functions (Alphabetical)

    private void Start()
    {
        if (SteamManager.Initialized)
        {
            m_appID = Steamworks.SteamUtils.GetAppID();
            RegisterCallbacks();
            RequestStats();
        }
        else
        {
            Debug.LogWarning("Steam not initialised so achievements will not work");
        }
    }

    #endregion

    private void RegisterCallbacks()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("Couldn't RegisterCallbacks for SteamAchievementSystem as SteamManager isn't initialized", this);
            return;
        }

        // The Callback objects are kept in fields so they stay registered for the component's
        // lifetime.
        m_onUserStatsReceived = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_onUserStatsStored = Steamworks.Callback<Steamworks.UserStatsStored_t>.Create(OnUserStatsStored);
        m_onAchievementStored = Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create(OnAchievementStored);
    }

    private void RequestStats()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("Couldn't RequestStats for SteamAchievementSystem as SteamManager isn't initialized", this);
            return;
        }

        // If the user is not logged on, no stats are requested, m_initialized stays false and
        // every Award call fails.
        if (Steamworks.SteamUser.BLoggedOn())
        {
            Steamworks.SteamUserStats.RequestCurrentStats();
        }
    }

    private void OnUserStatsReceived(Steamworks.UserStatsReceived_t callback)
    {
        // The game ID is checked so that only stats for this app enable awarding.
        if ((ulong)m_appID == callback.m_nGameID)
        {
            if (callback.m_eResult == Steamworks.EResult.k_EResultOK)
            {
                m_initialized = true;
            } 
            else
            {
                Debug.LogFormat(this, "SteamAchievementSystem.RequestStats failed {0}", callback.m_eResult.ToString());
            }
        }
    }

    private void OnUserStatsStored(Steamworks.UserStatsStored_t callback)
    {

    }

    private void OnAchievementStored(Steamworks.UserAchievementStored_t callback)
    {

    }

    protected Steamworks.Callback<Steamworks.UserStatsReceived_t> m_onUserStatsReceived;
    protected Steamworks.Callback<Steamworks.UserStatsStored_t> m_onUserStatsStored;
    protected Steamworks.Callback<Steamworks.UserAchievementStored_t> m_onAchievementStored;

    private Steamworks.AppId_t m_appID;
    /// <summary>
    /// Set only by a successful UserStatsReceived callback for this app; Award checks it before
    /// doing anything else.
    /// </summary>
    private bool m_initialized = false;
}
