/*
 * Drives the objective banner on the HUD, which shows a primary or secondary objective as a single
 * line with one checkbox, as a multi-part line with a "done/total" counter and a row of tick
 * boxes, or as an escape message. ShowObjective or ShowEscape chooses the layout and records what
 * is shown. Show then plays the visibility animation and picks a sound from that record, so the
 * content call must come first. PlayerScoreTracking must be assigned before either call, because
 * both read objectives through it.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDObjectiveBar : MonoBehaviour
{
	public UnityEngine.UI.Image m_singleObjectiveBG = null;
	public UnityEngine.UI.Image m_multiObjectiveBG = null;
	public UnityEngine.UI.Image m_escapeBG = null;

	public UnityEngine.UI.Text m_singleDescText = null;
	public UnityEngine.UI.Text m_multiDescText = null;
	public UnityEngine.UI.Text m_escapeDescText = null;
	public UnityEngine.UI.Text m_progressText = null;

	public UI_CheckBox m_checkbox = null;
	public Animator m_animator = null;

	public UI_CheckBox[] m_multiPartCheckBoxes = null;
	/// <summary>
	/// Holds whether each tick box was active and enabled at the end of the last
	/// TurnOnMultiPartTickBoxes. It is sized lazily, and its indexes line up with
	/// m_multiPartCheckBoxes.
	/// </summary>
	public bool[] m_multiPartCheckBoxesLastFrameRecord = null;

	public HUDGlobal m_hudGlobal = null;

	private Objective m_currentlyShowingObjective = null;
	private bool m_showingInProgressObjective = false;	// Exists so we can say "Diriving on highway" insead of "1 Driven on highway"
    private bool m_currentlyShowingEscape = false;	
    
	private bool m_showing = false;
	public bool Showing { get { return m_showing; } }

	/// <summary>
	/// Starts at -1 so the first multi-part objective with non-negative counts always writes the
	/// progress text.
	/// </summary>
	private int m_currentProgressTextComplete = -1;
	private int m_currentProgressTextTotal = -1;

	private PlayerScoreTracking m_playerScoreTracking = null;
	public PlayerScoreTracking PlayerScoreTracking { set { m_playerScoreTracking = value; } }

	//
	// When the gameobject we are attached to is turned on, redo the show animation if we are
	// supposed to be showing the panel.
	// This is necessary to enforce the show animation being played after a cutscene, where we hid the
	// panel via script (because active and enabled is not the same downwards).
	// In this case the active and enabled flags are reversed to get it visible
	//
	public void OnEnable()
	{
		if (m_showing && m_animator != null)
		{
			m_animator.SetBool("isVisible", true);
		}
	}

	/// <summary>
	/// Fetched from PersistentScripts the first time Show has a sound to play, and then reused.
	/// </summary>
	private AudioManager m_audioManager = null;

	public void Show()
	{
		if (m_showing == false)
		{
			m_animator.SetBool("isVisible", true);
			m_showing = true;
            string objectiveSound = null;

            // Content comes from the last ShowObjective or ShowEscape. If neither has run, no
            // sound plays.
            if ( m_currentlyShowingObjective != null )
            {
                PlayerScoreTracking.ObjectiveType type = m_currentlyShowingObjective.m_objectiveType;
                int objectiveId = m_currentlyShowingObjective.m_objectiveIndex;

                // A completed primary objective plays its own sound, while every other completed
                // type shares one. An incomplete objective plays the partial sound only when
                // ShowObjective was told it is in progress.
                if (m_playerScoreTracking.GetObjectiveComplete(type, objectiveId))
                {
                    objectiveSound = type == PlayerScoreTracking.ObjectiveType.Primary ? "UI_PrimaryObjectiveComplete" : "UI_SecondaryOrChallengeComplete";
                }
                else
                {
                    if ( m_showingInProgressObjective )
                        objectiveSound = "UI_ObjectivePartiallyComplete";
                    else
                        objectiveSound = "UI_ObjectiveIn";
                }
            }
            else if ( m_currentlyShowingEscape )
            {
                // Escape plays its own sound once the reinforcement exit callout is up or all
                // objectives are complete. Otherwise it plays the plain objective-in sound.
                if (m_hudGlobal.ReinforcementExitCallout || m_playerScoreTracking.GetAllObjectivesCompleted(false, false))
                {
                    objectiveSound = "UI_Escape";
                }
                else
                {
                    objectiveSound = "UI_ObjectiveIn";
                }
            }

            if (objectiveSound != null)
            {
                if( m_audioManager == null)
                    m_audioManager = (AudioManager)PersistentScripts.AudioManager;

                m_audioManager.Play(objectiveSound, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false);
            }

			ClearMultiPartTickBoxes();
		}
	}

	public void Hide()
	{
		if (m_showing)
		{
			m_animator.SetBool("isVisible", false);
			m_showing = false;
		}
	}

	public void ShowObjective(PlayerScoreTracking.ObjectiveType objectiveType, int objectiveId, bool showCompletedState, int? previousProgress = null, bool showingInProgress = false)
	{
        m_escapeDescText.enabled = false;

        m_currentlyShowingObjective = m_playerScoreTracking.GetObjective(objectiveType, objectiveId);
		m_showingInProgressObjective = showingInProgress;	
        m_currentlyShowingEscape = false;
       
        int completeProgress = 0, totalProgress = 0;

		m_currentlyShowingObjective.GetProgressCount (out completeProgress, out totalProgress);
		// Only objectives with more than one part get the counter layout. A total of 0 or 1 uses
		// the single checkbox.
		if( totalProgress > 1 )
		{
			m_checkbox.gameObject.SetActive(false); // Multi part ticks are handled by TurnOnMultiPartTickBoxes so that they are on
            
			m_multiDescText.text = m_playerScoreTracking.GetObjectiveDescriptionFromId(objectiveType, objectiveId);
			m_multiDescText.enabled = true;
			m_singleDescText.enabled = false;

			if( previousProgress != null)
			{
				// The caller can show an older completed count than the objective holds. For
				// example, with the objective at 3/4 and previousProgress 2, the text reads "2/4"
				// and two ticks are checked, which leaves room for a later update to animate the
				// third.
				completeProgress = (int)previousProgress;
			}
			// The progress counters are cached here, and m_progressText is only rewritten when
			// they change.
			if (m_currentProgressTextComplete != completeProgress ||
			    m_currentProgressTextTotal != totalProgress) 
			{
				m_currentProgressTextComplete = completeProgress;
				m_currentProgressTextTotal = totalProgress;
				m_progressText.text = completeProgress + "/" + totalProgress;
			}
			m_progressText.enabled = true;

			m_singleObjectiveBG.enabled = false;
			m_multiObjectiveBG.enabled = true;
			m_escapeBG.enabled = false;
		}
		else
		{
			m_checkbox.gameObject.SetActive(true);

			m_singleDescText.text = m_playerScoreTracking.GetObjectiveDescriptionFromId(objectiveType, objectiveId);
			m_singleDescText.enabled = true;
			m_multiDescText.enabled = false;
			m_progressText.enabled = false;

			m_singleObjectiveBG.enabled = true;
			m_multiObjectiveBG.enabled = false;
			m_escapeBG.enabled = false;
		}

		// Runs for both layouts. With a total of 1 or less, no box qualifies, so boxes shown for
		// an earlier multi-part objective are hidden.
		TurnOnMultiPartTickBoxes(totalProgress, completeProgress);

		// Types other than Primary and Secondary keep whatever colour the backgrounds had before.
		if (objectiveType == PlayerScoreTracking.ObjectiveType.Primary) {
			m_singleObjectiveBG.color = m_hudGlobal.m_HVTBoxColor;
			m_multiObjectiveBG.color = m_hudGlobal.m_HVTBoxColor;
		} else if (objectiveType == PlayerScoreTracking.ObjectiveType.Secondary) {
			m_singleObjectiveBG.color = m_hudGlobal.m_MVTBoxColor;
			m_multiObjectiveBG.color = m_hudGlobal.m_MVTBoxColor;
		}

		// Cleared first, so with showCompletedState false the box always shows unchecked.
		m_checkbox.Clear();
		if( showCompletedState )
		{
			m_checkbox.SetChecked (m_playerScoreTracking.GetObjectiveComplete (objectiveType, objectiveId));
		}
	}

	private void TurnOffMultiPartTickBoxes()
	{
		// Deactivates only the boxes the record marks as active, and it leaves the record itself
		// unchanged.
		SetupMultiPartObjectiveRecord ();

		int i = 0;
		foreach (UI_CheckBox tickBox in m_multiPartCheckBoxes) {
			if (m_multiPartCheckBoxesLastFrameRecord[i]) {
				tickBox.gameObject.SetActive (false);
			}

			i++;
		}
	}

	private void SetupMultiPartObjectiveRecord()
	{
		// Allocates only when the serialized record is empty. A non-empty record is kept as it is,
		// so it must be at least as long as m_multiPartCheckBoxes.
		if (m_multiPartCheckBoxesLastFrameRecord.Length == 0) {
			m_multiPartCheckBoxesLastFrameRecord = new bool[m_multiPartCheckBoxes.Length];

			for (int i = 0; i < m_multiPartCheckBoxesLastFrameRecord.Length; i++) {
				m_multiPartCheckBoxesLastFrameRecord [i] = false;
			}
		}
	}

	private void TurnOnMultiPartTickBoxes(int total, int complete)
	{
		SetupMultiPartObjectiveRecord ();

		for (int i = 0; i < m_multiPartCheckBoxes.Length; i++) {
			UI_CheckBox tickBox = m_multiPartCheckBoxes [i];

			// For example, with 5 boxes, a total of 3 and 1 complete, boxes 0 to 2 are shown, box
			// 0 is checked, boxes 1 and 2 are cleared, and boxes 3 and 4 are hidden if the record
			// had them active.
			if (i < total && total > 1) {
				if (m_multiPartCheckBoxesLastFrameRecord[i] == false) {
					tickBox.gameObject.SetActive (true);
				}

				if (i < complete) {
					tickBox.SetChecked (true);
				} else {
					tickBox.Clear ();
				}
			} else {
				if (m_multiPartCheckBoxesLastFrameRecord [i]) {
					if (tickBox.gameObject.activeInHierarchy)
					{
						tickBox.gameObject.SetActive (false);
						tickBox.Clear ();
					}
				}
			}
		}

		for (int i = 0; i < m_multiPartCheckBoxes.Length; i++) {
			// Records isActiveAndEnabled, not the box's own active flag. A box whose parent is
			// inactive is therefore recorded as off and will be activated again on the next call.
			m_multiPartCheckBoxesLastFrameRecord [i] = m_multiPartCheckBoxes [i].isActiveAndEnabled;
		}
	}

	private void ClearMultiPartTickBoxes()
	{
		foreach (UI_CheckBox tickBox in m_multiPartCheckBoxes) {
			tickBox.Clear ();
		}
	}

	public void ShowEscape()
	{
        m_singleDescText.enabled = false;
		m_multiDescText.enabled = false;
        m_escapeDescText.enabled = true;
		m_progressText.enabled = false;

		m_singleObjectiveBG.enabled = false;
		m_multiObjectiveBG.enabled = false;
		m_escapeBG.enabled = true;

		m_escapeBG.color = m_hudGlobal.m_EscapeBoxColor;

		m_checkbox.gameObject.SetActive(false);
		m_checkbox.Clear();
		// Clearing the objective and setting the escape flag makes the next Show pick escape
		// sounds.
		m_currentlyShowingObjective = null;
		m_showingInProgressObjective = false;	
		m_currentlyShowingEscape = true;

		TurnOffMultiPartTickBoxes ();
	}
}
