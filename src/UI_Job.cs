/*
 * Shows one undertaking's state in a job panel, either as description text with a radial fill and
 * arrow for partial progress or as a complete or fail marker. Setting AssignedJob or disabling the
 * object clears m_DataAssigned, and the next Update redraws the panel from the job once, so the
 * panel is not rebuilt every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Job : MonoBehaviour {
	private Undertaking m_AssignedJob;
	public Text m_descriptionText;
	public Image m_progressionImage;
	public GameObject m_arrowImage;
	public GameObject m_completeImage;
	public GameObject m_failImage;

	private bool m_DataAssigned;

	public Undertaking AssignedJob {
		get { return m_AssignedJob; }
		set {
			m_AssignedJob = value;
			m_DataAssigned = false;
		}
	}

	// Use this for initialization
	private void Start() {
		InitBlank();
	}

	private void InitBlank() {
		if (m_descriptionText != null) {
			m_descriptionText.text = string.Empty;
		}

		m_progressionImage.fillAmount = 0f;
		m_arrowImage.transform.rotation = Quaternion.identity;
		m_completeImage.SetActive(false);
		m_failImage.SetActive(false);
	}

	// Update is called once per frame
	private void Update() {
		if (!m_DataAssigned) {
			AssignJobInfo();

			m_DataAssigned = true;
		}
	}

	private void OnDisable() {
		m_DataAssigned = false;
	}

	private void AssignJobInfo() {
		if (m_AssignedJob != null) {
			if (m_descriptionText != null) {
				m_descriptionText.text = m_AssignedJob.m_UndertakingDescription;
			}

			// A completed job, whether finished now or before, shows a full fill and the complete
			// marker, and this check comes before the fail check.
			if (m_AssignedJob.Completed || m_AssignedJob.PreviouslyCompleted) {
				m_progressionImage.fillAmount = 1f;
				m_arrowImage.transform.rotation = Quaternion.identity;
				m_completeImage.SetActive(true);
				m_failImage.SetActive(false);
			} else if (m_AssignedJob.Failed) {
				m_completeImage.SetActive(false);
				m_failImage.SetActive(true);
			} else {
				float timesHappened = UI_HUD_Job.GetTimesHappenedForUndertaking(m_AssignedJob);
				float timesRequired = UI_HUD_Job.GetTimesRequiredForUndertaking(m_AssignedJob);
				// For example, 3 of 4 happenings gives 0.75, which is a three-quarter fill and an
				// arrow turned 270 degrees about Vector3.back.
				float progressionValue = timesHappened / timesRequired;

				m_progressionImage.fillAmount = progressionValue;
				m_arrowImage.transform.rotation = Quaternion.AngleAxis(progressionValue * 360f, Vector3.back);
				m_completeImage.SetActive(false);
				m_failImage.SetActive(false);
			}
		} else {
			InitBlank();
		}
	}
}
