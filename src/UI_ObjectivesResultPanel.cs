/*
 * Fills objective labels and highlight objects for one objective. The objective counts as complete
 * if the score tracker says so, optionally counting pending progress, or if the local lead
 * player's stats record it as completed before.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ObjectivesResultPanel : MonoBehaviour
{
	public void PopulateObjectivesResultPanel(PlayerScoreTracking playerScoreTracking, PlayerScoreTracking.ObjectiveType objectiveType, int objectiveId, bool includePending)
	{
		string objectiveDescriptionFromId = playerScoreTracking.GetObjectiveDescriptionFromId(objectiveType, objectiveId);
		bool objectiveComplete = playerScoreTracking.GetObjectiveComplete(objectiveType, objectiveId, false, includePending);
		if (!objectiveComplete)
		{
			UserManager instance = UserManager.Instance;
			UserManager.Player localLeadPlayer = instance.GetLocalLeadPlayer(false);
			objectiveComplete = localLeadPlayer.PlayerStats.HasCompletedObjective(objectiveType, objectiveId);
		}
		foreach (Text text in this.m_objectiveTexts)
		{
			text.text = objectiveDescriptionFromId;
			if (objectiveComplete)
			{
				text.color = Color.yellow;
			}
			else if (objectiveType == PlayerScoreTracking.ObjectiveType.Primary)
			{
				// Complete objectives are yellow whatever their type; incomplete primary
				// objectives get one colour and every other type gets another.
				text.color = new Color(0.627451f, 0.98039216f, 0f, 255f);
			}
			else
			{
				text.color = new Color(0.0627451f, 0.49411765f, 0.76862746f, 255f);
			}
		}
		// The failed box is hidden on every call, and each highlight object follows the completion
		// flag.
		this.m_failedBox.SetActive(false);
		foreach (GameObject gameObject in this.m_completedHighlights)
		{
			gameObject.SetActive(objectiveComplete);
		}
	}

	public GameObject m_failedBox;
	public GameObject[] m_completedHighlights;
	public Text[] m_objectiveTexts;
}
