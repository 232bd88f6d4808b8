/*
 * Fills the pause menu's mission details from a mission record: title and description, the primary
 * objective with its icon and checkbox, as many secondary objectives as there are widgets, the
 * player's job list, whether an artifact was found, a location picture, and date and time.
 * Objective and job checkboxes are cleared first, so marks from an earlier call do not carry over.
 */
using UnityEngine.UI;
using UnityEngine;

public class UI_PauseMenuMissionDetailsPanel : MonoBehaviour
{
	public void DisplayMissionDetails(MissionDB.MissionData missionData, PlayerScoreTracking playerScoreTracking, UserManager.Player player)
	{
		if (m_levelTitleText != null)
		{
			LocalisationSystem.SetUIText(m_levelTitleText, missionData.m_missionTitle, 0, false);
		}
		if (m_descriptionTitle != null)
		{
			LocalisationSystem.SetUIText(m_descriptionTitle, missionData.m_missionTitle, 0, false);
		}
		if (m_descriptionText != null)
		{
			LocalisationSystem.SetUIText(m_descriptionText, missionData.m_missionDescription, 0, false);
		}
		int num = 0;
		int num2 = 0;
		if (missionData.m_objectives != null)
		{
			// The first row holds the primary objectives and the second row the secondary ones;
			// a missing row counts as none.
			if (missionData.m_objectives.Length > 0)
			{
				num = missionData.m_objectives[0].Count;
			}
			if (missionData.m_objectives.Length > 1)
			{
				num2 = missionData.m_objectives[1].Count;
			}
		}
		m_hvtCheckBox.Clear();
		for (int i = 0; i < m_mvtCheckBoxes.Length; i++)
		{
			m_mvtCheckBoxes[i].Clear();
		}
		// The primary icon stays hidden unless a valid sprite is found below.
		m_hvtIcon.transform.parent.gameObject.SetActive(false);
		// Every primary objective writes to the same single text and icon, so with several of them
		// the last one's text remains. The checkbox is never unchecked inside the loop, so it ends
		// checked if any of them is complete.
		for (int j = 0; j < num; j++)
		{
			LocalisationSystem.SetUIText(m_hvtText, missionData.m_objectives[0][j], 0, false);
			// An objective complete in this run, counting pending progress, is checked with 1f;
			// one the player's stats record as completed earlier is checked with 0.1f instead.
			bool objectiveComplete = playerScoreTracking.GetObjectiveComplete(PlayerScoreTracking.ObjectiveType.Primary, j, false, true);
			if (objectiveComplete)
			{
				m_hvtCheckBox.SetChecked(true, 1f);
			}
			else if (player.PlayerStats.HasCompletedObjective(missionData.m_missionName, PlayerScoreTracking.ObjectiveType.Primary, j))
			{
				m_hvtCheckBox.SetChecked(true, 0.1f);
			}
			if (j < missionData.m_objectiveIcons[0].Count)
			{
				Sprite sprite = MissionDB.TryGetObjectiveIcon(missionData.m_objectiveIcons[0][j]);
				if (sprite != null)
				{
					m_hvtIcon.sprite = sprite;
					m_hvtIcon.transform.parent.gameObject.SetActive(true);
				}
			}
		}
		// This call must come before the loop, because it hides every icon and the loop then shows
		// again only the icons that resolve to a sprite.
		SetMVTBoxesActive(num2);
		// Each widget array is bounds-checked on its own, so objectives beyond the available
		// widgets are skipped.
		for (int k = 0; k < num2; k++)
		{
			if (k < m_mvtTexts.Length)
			{
				LocalisationSystem.SetUIText(m_mvtTexts[k], missionData.m_objectives[1][k], 0, false);
			}
			if (k < m_mvtCheckBoxes.Length)
			{
				bool objectiveComplete2 = playerScoreTracking.GetObjectiveComplete(PlayerScoreTracking.ObjectiveType.Secondary, k, false, true);
				if (objectiveComplete2)
				{
					m_mvtCheckBoxes[k].SetChecked(true, 1f);
				}
				else if (player.PlayerStats.HasCompletedObjective(missionData.m_missionName, PlayerScoreTracking.ObjectiveType.Secondary, k))
				{
					m_mvtCheckBoxes[k].SetChecked(true, 0.1f);
				}
			}
			if (k < m_mvtIcons.Length)
			{
				// The icon list may be shorter than the objective list; an objective without an
				// entry keeps its icon hidden.
				if (k < missionData.m_objectiveIcons[1].Count)
				{
					Sprite sprite2 = MissionDB.TryGetObjectiveIcon(missionData.m_objectiveIcons[1][k]);
					if (sprite2 != null)
					{
						m_mvtIcons[k].sprite = sprite2;
						m_mvtIcons[k].transform.parent.gameObject.SetActive(true);
					}
				}
			}
		}
		// After clearing, a completed or previously completed job is checked, a failed job is set
		// to false, and any other job stays cleared.
		for (int l = 0; l < m_jobsCheckBoxes.Length; l++)
		{
			m_jobsCheckBoxes[l].Clear();
		}
		JobsSystem jobsSystem = (JobsSystem)GameLogic.JobsSystem;
		if (jobsSystem != null && jobsSystem.m_allPlayerJobs != null)
		{
			if (player.PlayerNumber != UserManager.PlayerNumber.Invalid)
			{
				// The player number is used directly as the index into the per-player job sets.
				JobSet jobSet = jobsSystem.m_allPlayerJobs[(int)player.PlayerNumber];
				if (jobSet != null)
				{
					for (int m = 0; m < jobSet.m_jobs.Length; m++)
					{
						if (m < m_jobsText.Length)
						{
							m_jobsText[m].text = jobSet.m_jobs[m].m_UndertakingDescription;
						}
						if (m < m_jobsCheckBoxes.Length)
						{
							if (jobSet.m_jobs[m].Completed || jobSet.m_jobs[m].PreviouslyCompleted)
							{
								m_jobsCheckBoxes[m].SetChecked(true);
							}
							else if (jobSet.m_jobs[m].Failed)
							{
								m_jobsCheckBoxes[m].SetChecked(false);
							}
						}
					}
				}
			}
			else
			{
				Debug.LogError("This should not be possible");
			}
		}
		// An artifact counts as found if the stats record one for this mission, the player is
		// carrying one, or any stashed item is one; each later check runs only if the earlier ones
		// fail.
		bool flag = player.PlayerStats.GetArtifactCollectedForMission(missionData.m_missionName);
		if (!flag)
		{
			foreach (Carryable carryable in player.Inventory.GetCarryables())
			{
				if (carryable is Artifact)
				{
					flag = true;
					break;
				}
			}
		}
		if (!flag)
		{
			foreach (Item item in Carryable.StashedItems)
			{
				if (item is Artifact)
				{
					flag = true;
					break;
				}
			}
		}
		if (flag)
		{
			m_artifactFoundCheckbox.SetChecked(true);
		}
		else
		{
			m_artifactFoundCheckbox.Clear();
		}
		if (m_locationImage != null)
		{
			// Only five locations have pictures; any other location leaves the previous sprite in
			// place.
			if (missionData.m_missionLocation == LocalisationID.LOCATION_BANK)
			{
				m_locationImage.sprite = m_bankLocationImage;
			}
			else if (missionData.m_missionLocation == LocalisationID.LOCATION_DEN)
			{
				m_locationImage.sprite = m_denLocationImage;
			}
			else if (missionData.m_missionLocation == LocalisationID.LOCATION_JUNKYARD)
			{
				m_locationImage.sprite = m_junkyardLocationImage;
			}
			else if (missionData.m_missionLocation == LocalisationID.LOCATION_MANSION)
			{
				m_locationImage.sprite = m_mansionLocationImage;
			}
			else if (missionData.m_missionLocation == LocalisationID.LOCATION_TOWER)
			{
				m_locationImage.sprite = m_towerLocationImage;
			}
		}
		if (m_dateText != null)
		{
			m_dateText.text = missionData.m_date;
		}
		if (m_timeText != null)
		{
			m_timeText.text = missionData.m_time;
		}
	}
	/// <summary>
	/// Shows the first mvtCount secondary text and checkbox widgets and hides the rest. Example:
	/// with three widgets and mvtCount 2, indices 0 and 1 are shown and 2 is hidden. All icons are
	/// hidden here, so an icon reappears only when its sprite resolves.
	/// </summary>
	private void SetMVTBoxesActive(int mvtCount)
	{
		for (int i = 0; i < m_mvtTexts.Length; i++)
		{
			if (i < mvtCount)
			{
				m_mvtTexts[i].gameObject.SetActive(true);
			}
			else
			{
				m_mvtTexts[i].gameObject.SetActive(false);
			}
		}
		for (int j = 0; j < m_mvtCheckBoxes.Length; j++)
		{
			if (j < mvtCount)
			{
				m_mvtCheckBoxes[j].gameObject.SetActive(true);
			}
			else
			{
				m_mvtCheckBoxes[j].gameObject.SetActive(false);
			}
		}
		for (int k = 0; k < m_mvtIcons.Length; k++)
		{
			m_mvtIcons[k].transform.parent.gameObject.SetActive(false);
		}
	}

	public Text m_levelTitleText;
	public Text m_hvtText;
	public Text m_descriptionTitle;
	public Text m_descriptionText;
	public Text[] m_mvtTexts;
	public Text[] m_jobsText;
	public UI_CheckBox m_hvtCheckBox;
	public UI_CheckBox[] m_mvtCheckBoxes;
	public UI_CheckBox[] m_jobsCheckBoxes;
	public Image m_hvtIcon;
	public Image[] m_mvtIcons;
	public UI_CheckBox m_artifactFoundCheckbox;
	public Image m_locationImage;
	public Sprite m_bankLocationImage;
	public Sprite m_denLocationImage;
	public Sprite m_junkyardLocationImage;
	public Sprite m_mansionLocationImage;
	public Sprite m_towerLocationImage;
	public Text m_dateText;
	public Text m_timeText;
}
