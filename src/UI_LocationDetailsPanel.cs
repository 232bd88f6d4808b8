using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The location page of level select: name, description, how much of each of its missions the
/// player has completed and whether its artifact was found, and the date and time.
/// </summary>
public class UI_LocationDetailsPanel : MonoBehaviour
{
	public Text m_locationTitleText;
	public Text m_descriptionText;
	/// <summary>
	/// One slot per mission of the location, in menu order; slots without a mission are hidden.
	/// </summary>
	public Text[] m_missionCompletionTexts = new Text[0];
	public Image[] m_missionCompletionBars = new Image[0];
	public Image[] m_artifactIcons = new Image[0];
	public Text m_dateText;
	public Text m_timeText;

	public void DisplayLocationDetails(LocalisationID location, LocalisationID description, MissionCompletion.MissionCompletionData[] missions, string date, string time)
	{
		if (m_locationTitleText != null)
		{
			LocalisationSystem.SetUIText(m_locationTitleText, location);
		}
		if (m_descriptionText != null)
		{
			LocalisationSystem.SetUIText(m_descriptionText, description);
		}
		int count = missions != null ? missions.Length : 0;
		for (int i = 0; i < m_missionCompletionTexts.Length; i++)
		{
			m_missionCompletionTexts[i].gameObject.SetActive(i < count);
			if (i < count)
			{
				// Rounded down, so a mission shows 100% only once it is fully complete.
				m_missionCompletionTexts[i].text = Mathf.FloorToInt(Completion01(missions[i]) * 100.0f) + "%";
			}
		}
		for (int i = 0; i < m_missionCompletionBars.Length; i++)
		{
			m_missionCompletionBars[i].gameObject.SetActive(i < count);
			if (i < count)
			{
				m_missionCompletionBars[i].fillAmount = Completion01(missions[i]);
			}
		}
		for (int i = 0; i < m_artifactIcons.Length; i++)
		{
			m_artifactIcons[i].enabled = i < count && missions[i].collectedArtifacts > 0;
		}
		if (m_dateText != null)
		{
			m_dateText.text = date;
		}
		if (m_timeText != null)
		{
			m_timeText.text = time;
		}
	}

	static float Completion01(MissionCompletion.MissionCompletionData data)
	{
		return data.totalValue > 0 ? Mathf.Clamp01((float)data.completedValue / data.totalValue) : 0.0f;
	}
}
