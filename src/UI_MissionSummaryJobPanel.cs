/*
 * Shows one job's description and a completion checkbox on the mission summary. The first populate
 * call fills the text and fixes the completion flag, and later calls are ignored.
 * ShowCompleteStatus then reveals the panel, drives its animators and sets the checkbox.
 * SetPlayerCompleted appends player tags to the players text.
 */
using UnityEngine.UI;
using UnityEngine;

public class UI_MissionSummaryJobPanel : MonoBehaviour
{
	public bool Completed
	{
		get
		{
			return m_complete;
		}
	}

	public void PopulateJobResultPanel(Undertaking job)
	{
		if (!m_hasBeenSet)
		{
			m_complete = (job.Completed || job.PreviouslyCompleted);
			Setup(job);
		}
	}

	public void PopulateJobResultPanel(Undertaking job1, Undertaking job2)
	{
		if (!m_hasBeenSet)
		{
			// With two jobs, the panel counts as complete if either one was done now or before,
			// but only job1's description is shown.
			m_complete = (job1.Completed || job1.PreviouslyCompleted || job2.Completed || job2.PreviouslyCompleted);
			Setup(job1);
		}
	}

	private void Setup(Undertaking job)
	{
		m_jobText.text = job.m_UndertakingDescription;
		m_completeCheckbox.Clear();
		m_hasBeenSet = true;
		if (m_playersCompletedText != null)
		{
			m_playersCompletedText.text = string.Empty;
		}
	}

	public void ShowCompleteStatus(bool animate, bool instantShow = false)
	{
		base.gameObject.SetActive(true);
		if (animate && m_animators != null)
		{
			foreach (Animator animator in m_animators)
			{
				if (instantShow && animator.gameObject.activeInHierarchy)
				{
					// For an instant show, an animator already active in the hierarchy jumps to
					// its end state; any other animator is enabled only for a normal, non-instant
					// show.
					animator.SetBool("SkipToEnd", true);
				}
				else
				{
					animator.enabled = !instantShow;
				}
			}
		}
		m_completeCheckbox.SetChecked(m_complete);
	}

	public void SetPlayerCompleted(bool localLeadPlayer)
	{
		if (m_playersCompletedText != null)
		{
			string str = string.Empty;
			// Example: empty text gives "P1"; a second call for the other player then gives "P1 &
			// P2".
			if (m_playersCompletedText.text.Length != 0)
			{
				str = " & ";
			}
			if (localLeadPlayer)
			{
				str += "P1";
			}
			else
			{
				str += "P2";
			}
			this.m_playersCompletedText.text += str;
		}
	}

	public UI_CheckBox m_completeCheckbox;
	public Text m_jobText;
	public Animator[] m_animators;
	public Text m_playersCompletedText;
	private bool m_complete;
	private bool m_hasBeenSet;
}
