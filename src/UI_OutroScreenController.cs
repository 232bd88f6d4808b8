/*
 * Finishes the outro: when the credits screen reports it is done, Advance records in the primary
 * profile that the outro was watched, then changes to the safe house scene through a mission
 * summary helper, using the fader and audio player cached in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_OutroScreenController : MonoBehaviour 
{
    public UI_CreditsScreenController m_creditsScreenController;

    private UI_MissionSummaryHelper m_missionSummaryHelper;
    private UI_AudioPlayer m_audioPlayer;
    private FadeinOut m_fader;

	void Start () 
    {
        if (m_creditsScreenController != null)
        {
            m_creditsScreenController.AddCreditsFinishedCallback(Advance);
        }
        m_missionSummaryHelper = new UI_MissionSummaryHelper();
        m_audioPlayer = UI_AudioPlayer.Instance;
        m_fader = FadeinOut.GetFader();
    }

    /// <summary>
    /// Depends on Start having created the helper; the profile flag is skipped when no persistence
    /// or primary profile exists, but the scene change still runs.
    /// </summary>
    public void Advance()
    {
        ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
        if (profilePersistence != null)
        {
            PlayerProfile profile = profilePersistence.GetPrimaryUserProfile();
            if (profile != null)
            {
                profile.PlayerStats.SetProfileValue("OutroVideoWatched", true, false);
            }
        }

        m_missionSummaryHelper.ChangeScene(m_fader, m_audioPlayer, Helpers.SafeHouseLevelName);
    }
}
