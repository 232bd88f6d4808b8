/*
 * Rolls a chance to play a positive or negative voice line when CheckPlayVO runs, based on two
 * static result flags. Both chances default to 40 percent and are replaced by level data values
 * once loading reaches Loaded. The random source is created in Start and disposed in OnDestroy.
 */
using UnityEngine;

public class ReturnToSafehouseVO : MonoBehaviour, ILevelState
{
    /// <summary>
    /// Static, so these flags are shared by every instance and any code can set them before
    /// CheckPlayVO runs.
    /// </summary>
    public static bool MissionFailed = false;
    public static bool MissionComplete = false;

    private float m_missionCompleteVOPercentageChance = 40;
    private float m_missionFailedVOPercentageChance = 40;
    private BasicRand m_random = null;
    private LevelData m_levelData;
    private AudioManager m_audioManager;

    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Loaded)
        {
            // Reads through the level data fetched in Start, so it depends on Start having run
            // first.
            m_levelData.TryGetValue<float>("VOChances/MissionCompleteVOPercentageChance", out m_missionCompleteVOPercentageChance);
            m_levelData.TryGetValue<float>("VOChances/MissionFailedVOPercentageChance", out m_missionFailedVOPercentageChance);
        }
    }

	private void Start()
	{
        m_levelData = (LevelData)PersistentScripts.LevelData;
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;

        // Init is called before any Range call in CheckPlayVO.
        m_random = new BasicRand();
        m_random.Init();
    }

    private void OnDestroy()
    {
        if (m_random != null)
        {
            m_random.Dispose();
            m_random = null;
        }
    }

    public void CheckPlayVO()
    {
        if (MissionComplete)
        {
            // A roll in 0 to 100 compared with <= gives roughly the set percentage: with a chance
            // of 40, a roll of 39.5 plays the line and 40.2 does not.
            float randChance = m_random.Range(0.0f, 100.0f);

            // Hit a random chance to play positive VO
            if (randChance <= m_missionCompleteVOPercentageChance)
            {
                m_audioManager.Play("VO_RonniePositive", AudioManager.Category.SFX, false, AudioLocation.GetInstance().Construct(true));
            }
        }

        else if (MissionFailed)
        {
            float randChance = m_random.Range(0.0f, 100.0f);

            // Hit a random chance to play negative VO
            if (randChance <= m_missionFailedVOPercentageChance)
            {
                m_audioManager.Play("VO_RonnieNegative", AudioManager.Category.SFX, false, AudioLocation.GetInstance().Construct(true));
            }
        }

        // Both flags are cleared whether or not a line played, so each result gets at most one
        // roll.
        MissionComplete = false;
        MissionFailed = false;
    }

    public void ClearVOFlags()
    {
        MissionComplete = false;
        MissionFailed = false;
    }
}
