/*
 * Shows one mission objective's description, completion and score on the mission summary.
 * PopulateObjectivesResultPanel reads these from PlayerScoreTracking only on its first call.
 * ShowCompleteStatus later reveals the panel, runs or skips its animators and sets the checkbox.
 */
using UnityEngine.UI;
using UnityEngine;

public class UI_MissionSummaryObjectivePanel : MonoBehaviour
{
	public bool Completed
	{
		get
		{
			return m_complete;
		}
	}

	public void PopulateObjectivesResultPanel(PlayerScoreTracking playerScoreTracking, PlayerScoreTracking.ObjectiveType objectiveType, int objectiveId)
	{
		if (!m_hasBeenSet)
		{
			m_objectiveText.text = playerScoreTracking.GetObjectiveDescriptionFromId(objectiveType, objectiveId);
			m_complete = playerScoreTracking.GetObjectiveComplete(objectiveType, objectiveId, false, false);
			if (m_scoreText != null)
			{
				// When the objective is complete, the score is the shared money for the score
				// event mapped to its objective type; otherwise the score is "0".
				m_scoreText.text = (m_complete ? PlayerScoreTracking.GetSharedMoney(PlayerScoreTracking.ObjectiveTypeToScoreEvent[objectiveType]).ToString() : "0");
			}
			// The checkbox starts cleared and is set only when ShowCompleteStatus runs.
			m_completeCheckbox.Clear();
			m_hasBeenSet = true;
		}
	}

	public void ShowCompleteStatus(bool animate, bool instant = false)
	{
		base.gameObject.SetActive(true);
		if (animate && m_animators != null)
		{
			foreach (Animator animator in m_animators)
			{
				if (instant && animator.gameObject.activeInHierarchy)
				{
					animator.SetBool("SkipToEnd", true);
				}
				else
				{
					animator.enabled = !instant;
				}
			}
		}
		m_completeCheckbox.SetChecked(m_complete);
	}

	public UI_CheckBox m_completeCheckbox;
	public Text m_objectiveText;
	public Text m_scoreText;
	public Animator[] m_animators;
	private bool m_complete;
	private bool m_hasBeenSet;
}
