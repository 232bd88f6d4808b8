/*
 * Safe-house decorator that launches the mission chosen in PlanDetails and shows that mission's
 * localised title. Start caches PlanDetails, the mission database, the van swapper and the audio
 * player. Update refreshes the title whenever the selected level name changes. ExecuteMission
 * either lowers the van and loads the level after a one-second coroutine, or loads at once when no
 * van swapper exists. LoadLevel fades out to the level; in online play this happens only on the
 * master client, after it sets the room's next level and closes the room.
 */
using System.Collections;
using UnityEngine;

public class UI_ExecuteMissionSafeHouseDecorator : UI_SafeHouseDecorator
{
    private PlanDetails m_planDetails;
    private SafeHouseVanSwapper m_safeHouseVanSwapper;

    private CoroutineHoster m_coroutineHoster;

    private string m_currentDisplayedLevel;
    public MissionDB m_missionDB { get; set; }

    protected override void Start()
    {
        base.Start();

        m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
        if (m_planDetails == null)
        {
            Debug.LogError("UI_ExecuteMissionSafeHouseDecorator couldn't find PlanDetails to get level selection from.");
        }

        var bootstrap = Bootstrap.Instance;
        if (bootstrap != null)
        {
            m_missionDB = bootstrap.missionDB;
        }
        m_safeHouseVanSwapper = SafeHouseVanSwapper.Instance;
        m_audioPlayer = UI_AudioPlayer.Instance;
    }

    protected override void Update2DDecorator(out bool isActivated, out bool isHighlighted, out bool isInteractive, out int cost)
    {
        base.Update2DDecorator(out isActivated, out isHighlighted, out isInteractive, out cost);
    }

    /// <summary>
    /// Always false for any controls, unlike the base version, which checks CanHighlight and
    /// pending activation requests.
    /// </summary>
    internal override bool CanActivate(PlayerControls playerControls)
    {
        return false;
    }

    public void ActivateDecorator()
    {
    }

    public void ExecuteMission()
    {
        if (NetAnalytics.Instance != null)
        {
            NetAnalytics.Instance.LogScreen("ExecuteMission");
        }

        string levelToLoad = m_planDetails.m_currentLevelName;
        bool hardcoreMode = m_planDetails.m_hardcoreMode;
        // An empty level name means no mission is selected, so nothing happens.
        if(!string.IsNullOrEmpty(levelToLoad))
        {
            if (m_safeHouseVanSwapper != null)
            {
                m_safeHouseVanSwapper.LowerVan();
                // The hoster is kept in a field so that WaitLoadLevel can stop it once the load
                // decision is made.
                m_coroutineHoster = CoroutineHoster.Create("UI_ExecuteMissionSafeHouseDecorator", true, true);
                if (m_coroutineHoster != null)
                {
                    m_coroutineHoster.Run(WaitLoadLevel(levelToLoad, hardcoreMode));
                }
            }
            else
            {
                LoadLevel(levelToLoad, hardcoreMode);
            }
        }

    }

    protected override void Update()
    {
        base.Update();

        string levelToLoad = m_planDetails.m_currentLevelName;
        // Comparing against the cached name limits the mission lookup and localisation to once per
        // change of selection, rather than every frame.
        if (!string.IsNullOrEmpty(levelToLoad) && levelToLoad != m_currentDisplayedLevel)
        {
            MissionDB.MissionData missionData = m_missionDB.GetMissionData(levelToLoad);
            m_decoratorDescriptionLocalisationID = missionData.m_missionTitle.ToString();
            m_decoratorDescriptionText = LocalisationSystem.GetText(missionData.m_missionTitle);
            m_currentDisplayedLevel = levelToLoad;
        }
    }

    private IEnumerator WaitLoadLevel(string levelToLoad, bool hardcoreMode)
    {
        yield return new WaitForSeconds(1.0f);

        // After the one-second wait, the load is skipped if the van swapper has forced an exit to
        // the offline safe house; the hoster is stopped either way.
        if (!SafeHouseVanSwapper.Instance.ForcedExitToOfflineSafehouse)
        {
            LoadLevel(levelToLoad, hardcoreMode);
        }

        if (m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
        }
    }

    public static void LoadLevel(string levelToLoad, bool hardcoreMode)
    {
        if (NetManager.NetOnlineMode)
        {
            // Non-master clients do nothing here. The master locks, closes and hides the room and
            // pauses network messages before the fade-out to the level.
            if (NetManager.isMasterClient && !string.IsNullOrEmpty(levelToLoad))
            {
                NetRoomGameView.Instance.MasterSetNextLoadLevel(levelToLoad, hardcoreMode);
                NetRoomGameView.Instance.RoomLockedMode = true;
                NetManager.RoomClosedAndInvisible();
                NetManager.StopNetworkMessageWhileLoading(levelToLoad);
                FadeinOut.GetFader().FadeOut(levelToLoad);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(levelToLoad))
            {
                FadeinOut.GetFader().FadeOut(levelToLoad);
            }
        }
    }
}
