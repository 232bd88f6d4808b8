/*
 * Drives door and vehicle sounds by activating assigned GameObjects. The engine idle object is on
 * from Start only outside the safe house. Closing the doors turns it off and, after a successful
 * mission outside the safe house, activates the drive-away object.
 */
using UnityEngine;

public class DoorAnimation : MonoBehaviour 
{
    public GameObject m_OpenDoorsAudio;
    public GameObject m_CloseDoorsAudio; 
    public GameObject m_DriveAwayAudio;
    public GameObject m_EngineIdleAudio;

    UI_MissionSummaryHelper m_misisonSummaryHelper = new UI_MissionSummaryHelper();

    private void Start()
    {
        if(m_EngineIdleAudio != null)
        {
            m_EngineIdleAudio.SetActive(!Helpers.IsInSafeHouse());
        }
    }

    /// <summary>
    /// The object is only switched on here; nothing in this class switches it off again.
    /// </summary>
    public void PlayOpenAudio()
    {
        m_OpenDoorsAudio.SetActive(true);
    }

    public void PlayCloseAudio()
    {
        m_CloseDoorsAudio.SetActive(true);

        // Only play the drive away audio when this is not the safe house and the mission was successful
        if (!Helpers.IsInSafeHouse() && m_misisonSummaryHelper.GetMissionSuccessful(UserManager.Instance))
        {
            m_DriveAwayAudio.SetActive(true);
            
        }

        if (m_EngineIdleAudio != null)
        {
            m_EngineIdleAudio.SetActive(false);
        }
    }
}
