using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The mission page of level select: title, description, objectives ticked when the player's
/// profile has them completed, the artifact, jobs and tokens collected so far, date and time.
/// </summary>
public class UI_MissionDetailsPanel : MonoBehaviour
{
	public Text m_missionTitleText;
	public Text m_descriptionText;
	/// <summary>
	/// Filled with the primary objectives, then the secondary ones; unused slots are hidden.
	/// </summary>
	public Text[] m_objectiveTexts = new Text[0];
	public UI_CheckBox[] m_objectiveCheckBoxes = new UI_CheckBox[0];
	public UI_CheckBox m_artifactFoundCheckbox;
	public Text m_jobsText;
	public Text m_weaponTokensText;
	public Text m_gearTokensText;
	public Text m_dateText;
	public Text m_timeText;

	public void DisplayMissionDetails(MissionDB.MissionData mission, PlayerStats stats)
	{
		// Level select still calls here when the mission is not in the MissionDB (it has logged a
		// warning); the panel then keeps what it showed.
		if (mission == null)
		{
			return;
		}
		if (m_missionTitleText != null)
		{
			LocalisationSystem.SetUIText(m_missionTitleText, mission.m_missionTitle);
		}
		if (m_descriptionText != null)
		{
			LocalisationSystem.SetUIText(m_descriptionText, mission.m_missionDescription);
		}

		int slot = 0;
		for (int type = (int)PlayerScoreTracking.ObjectiveType.Primary; type <= (int)PlayerScoreTracking.ObjectiveType.Secondary; type++)
		{
			for (int i = 0; i < mission.m_objectives[type].Count && slot < m_objectiveTexts.Length; i++, slot++)
			{
				m_objectiveTexts[slot].gameObject.SetActive(true);
				LocalisationSystem.SetUIText(m_objectiveTexts[slot], mission.m_objectives[type][i]);
				if (slot < m_objectiveCheckBoxes.Length)
				{
					m_objectiveCheckBoxes[slot].gameObject.SetActive(true);
					m_objectiveCheckBoxes[slot].SetChecked(stats.HasCompletedObjective(mission.m_missionName, (PlayerScoreTracking.ObjectiveType)type, i));
				}
			}
		}
		for (int i = slot; i < m_objectiveTexts.Length; i++)
		{
			m_objectiveTexts[i].gameObject.SetActive(false);
		}
		for (int i = slot; i < m_objectiveCheckBoxes.Length; i++)
		{
			m_objectiveCheckBoxes[i].gameObject.SetActive(false);
		}

		if (m_artifactFoundCheckbox != null)
		{
			m_artifactFoundCheckbox.SetChecked(stats.GetArtifactCollectedForMission(mission.m_missionName));
		}
		SetCount(m_jobsText, stats.GetJobsCompletedForMission(mission.m_missionName), mission.m_jobs.Count);
		SetCount(m_weaponTokensText, stats.GetWeaponTokensCollectForMission(mission.m_missionName), mission.m_numOfWeaponTokens);
		SetCount(m_gearTokensText, stats.GetGearTokensCollectForMission(mission.m_missionName), mission.m_numOfGearTokens);
		if (m_dateText != null)
		{
			m_dateText.text = mission.m_date;
		}
		if (m_timeText != null)
		{
			m_timeText.text = mission.m_time;
		}
	}

	static void SetCount(Text text, int collected, int total)
	{
		if (text != null)
		{
			text.text = collected + " / " + total;
		}
	}
}
