/*
 * Pops up objective notices for one player's jobs on the HUD. Each update compares every job's
 * Completed and Failed flags with the snapshot from the previous update, queues jobs whose flags
 * changed, then takes a new snapshot. Queued jobs are shown one at a time for four seconds with a
 * sound, and the check box is filled after one and a half seconds. Nothing shows while the global
 * HUD shows an objective, or while the local lead player, if it is another player, shows a job.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class UI_HUD_Job : GenericDeterministicUpdateObject 
{
    public JobSet AssignedJobs
    {
        get { return m_jobSet; }
        // Taking a snapshot on assignment means the jobs' existing states are not treated as new
        // changes on the next update.
        set
        {
            if(m_jobSet != value)
            {
                m_jobSet = value;
                if(m_jobSet != null)
                {
                    StoreCurrentValues();
                }
            }
        }
    }

    public UserManager.PlayerNumber PlayerNumber
    {
        set { m_playerNumber = value; }
    }

    private JobSet m_jobSet;
    private UserManager.PlayerNumber m_playerNumber;

    /// <summary>
    /// Seconds a notice stays up, and the next constant is the seconds before its check box shows
    /// the outcome.
    /// </summary>
    private const float m_timeToDisplay = 4f;
    private const float m_timeToShowObjectiveCompleteCheck = 1.5f;
    private const bool m_showJobProgress = false;
    private bool m_showing = false;

	public override bool DoUpdate { get { return true; } }
	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return false; } } 

    public bool Showing { get { return m_showing; } }

    public UI_HUD_Job.JobProgressRecord[] m_jobProgressRecords;

    protected override void Start()
    {
        base.Start();

        // InitBlank calls Hide, which needs m_jobAnimation to be assigned.
        InitBlank();

        m_hudGlobal = UserManager.Instance.HUDGlobal;
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
    }

 	public Text m_descriptionText;
	public UI_CheckBox m_checkBox;
    public Animator m_jobAnimation;

    private HUDGlobal m_hudGlobal;
	AudioManager m_audioManager;
    private Undertaking m_currentlyDisplayedJob;
    private bool m_newJobDisplay;
    private float m_timeDisplayed;
    /// <summary>
    /// Because this is a set, a job queued several times before it is shown appears only once.
    /// </summary>
    HashSet<Undertaking> m_jobsToShowProgress = new HashSet<Undertaking>();
	public Image m_boxImage;
	public HUDIndividual m_hudIndividual;

    /***Generic Start Stuff***/
    public class JobProgressRecord
    {
        public bool m_failed;
        public bool m_completed;
        public float m_progressValue;
    }

    private void InitBlank()
    {
        Hide();
        if(m_descriptionText != null)
        {
            m_descriptionText.text = string.Empty;
        }
        if(m_checkBox != null)
        {
            m_checkBox.Clear();
        }
    }

    private void Hide()
    {
        m_currentlyDisplayedJob = null;
        m_timeDisplayed = 0f;
        m_jobAnimation.SetBool("isVisible", false);
        m_showing = false;
    }
    /***Generic End Stuff***/

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if(m_jobSet != null)
        {
            // Order matters: changes are checked against the old snapshot before it is
            // overwritten, or no flag change would ever be seen.
            CheckForChanges();
            StoreCurrentValues();
            UpdateDisplay();
        }
    }

    private void CheckForChanges()
    {
        // A change to the job currently on screen is not queued, and StoreCurrentValues then
        // records it, so it is not picked up later either.
        for(int i = 0; i < m_jobSet.m_jobs.Length; ++i)
        {
            // The Undertaking won't ever be shown in one frame.
            if (m_currentlyDisplayedJob != m_jobSet.m_jobs[i]) 
            {
                if( (m_jobProgressRecords[i].m_completed != m_jobSet.m_jobs[i].Completed
                     || m_jobProgressRecords[i].m_failed != m_jobSet.m_jobs[i].Failed)
                   )
                {
                    m_jobsToShowProgress.Add(m_jobSet.m_jobs[i]);
                }
                else 
                {
                    // progress updates are not shown, because they are too noisy for players
                    GetTimesHappenedForUndertaking(m_jobSet.m_jobs[i]);
                }
            }
        }
    }

    private void StoreCurrentValues()
    {
        // Records are rebuilt whenever the job count differs, for example when three jobs replace
        // two. New records start with both flags false.
        if(m_jobProgressRecords == null || m_jobProgressRecords.Length != m_jobSet.m_jobs.Length)
        {
            m_jobProgressRecords = new UI_HUD_Job.JobProgressRecord[m_jobSet.m_jobs.Length];
            for(int i = 0; i < m_jobSet.m_jobs.Length; ++i)
            {
                m_jobProgressRecords[i] = new UI_HUD_Job.JobProgressRecord();
            }
        }
        for(int i = 0; i < m_jobSet.m_jobs.Length; ++i)
        {
            m_jobProgressRecords[i].m_completed = m_jobSet.m_jobs[i].Completed;
            m_jobProgressRecords[i].m_failed = m_jobSet.m_jobs[i].Failed;
            m_jobProgressRecords[i].m_progressValue = GetTimesHappenedForUndertaking(m_jobSet.m_jobs[i]);
        }
    }

    /**
     * Because custom stat tracking is so wily, I'm wrapping the requirement trackers up here.
     */
    public static int GetTimesHappenedForUndertaking(Undertaking undertaking)
    {
        // A custom progress tracker, when present, replaces the requirement's own timesHappened
        // count.
        if (undertaking.m_UITrackedRequirement.customProgressTracker == null)
        {
            return undertaking.m_UITrackedRequirement.timesHappened;
        }
        else
        {
            return undertaking.m_UITrackedRequirement.customProgressTracker.Value;
        }
    }

    public static int GetTimesRequiredForUndertaking(Undertaking undertaking)
    {
        // With a custom tracker, the required count comes from contextSensitiveStatValue instead
        // of timesRequired.
        if (undertaking.m_UITrackedRequirement.customProgressTracker == null)
        {
            return undertaking.m_UITrackedRequirement.timesRequired;
        }
        else
        {
            return undertaking.m_UITrackedRequirement.contextSensitiveStatValue;
        }
    }

    private void UpdateDisplay()
    {
        // Hide clears the current job, so a notice interrupted here is dropped, while queued jobs
        // wait until the display is free.
        if(m_hudGlobal.ShowingObjective || HigherPriorityJobsDisplayActive())
        {
            Hide();
        }
        else if(m_currentlyDisplayedJob != null)
        {
            m_timeDisplayed += Time.deltaTime;

			if (m_audioManager == null)
			{
				m_audioManager = (AudioManager)PersistentScripts.AudioManager;
			}

            // For example, at 1.2 s the notice is up without a check, after 1.5 s the check box
            // shows the outcome, and from 4 s it hides with the out sound so the next queued job
            // can start on the following update.
            if (m_timeDisplayed >= m_timeToDisplay)
            {
                Hide();
				m_audioManager.Play("UI_ObjectiveOut", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, Random.Range(1.0f, 1.0f), Random.Range(1.0f, 1.0f));
            }
            else 
            {
                if(m_newJobDisplay)
                {
					// Completed takes precedence over Failed, and otherwise the partial-completion
					// sound plays. The sound plays only once, on the first displayed frame.
					m_audioManager.Play(m_currentlyDisplayedJob.Completed ? "UI_ChallengeComplete" : m_currentlyDisplayedJob.Failed ? "UI_ObjectiveFailed" : "UI_ObjectivePartiallyComplete",
										AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 
                                        Random.Range(1.0f, 1.0f), Random.Range(1.0f, 1.0f));
                    m_newJobDisplay = false;
                }

                DisplayJobInfo(m_currentlyDisplayedJob, m_timeDisplayed > m_timeToShowObjectiveCompleteCheck);
            }
        }
        else if(m_jobsToShowProgress.Count > 0)
        {
            // HashSet order is not defined, so several queued jobs may be shown in any order.
            m_currentlyDisplayedJob = m_jobsToShowProgress.First();
            m_newJobDisplay = true;
            m_jobsToShowProgress.Remove(m_currentlyDisplayedJob);
        }
    }

    /***
     * Returns true if the local lead player is another player and is currently displaying a job.
     */
    bool HigherPriorityJobsDisplayActive()
    {
        var userManager = UserManager.Instance;
        var localLeadPlayer = userManager.GetLocalLeadPlayer(true);
        if(localLeadPlayer != null
           && localLeadPlayer.PlayerNumber != m_playerNumber
           && localLeadPlayer.Hud.ShowingJob)
        {
            return true;
        }

        return false;
    }

    private void DisplayJobInfo(Undertaking job, bool showCompletion)
    {
        if(job != null)
        {
            m_jobAnimation.SetBool("isVisible", true);
            m_showing = true;

            // Can be passed a null in some cases where it doesn't need to be filled out
            if (m_descriptionText != null)
            {
                m_descriptionText.text = job.m_UndertakingDescription;
            }

			if (m_boxImage != null && m_hudIndividual != null) 
			{
				m_boxImage.color = m_hudIndividual.m_JobColor;
			}

            // Can be passed a null in the squad UI
            if (m_checkBox != null)
            {
                // The box is cleared and set again every frame, so it stays empty before the 1.5 s
                // mark. PreviouslyCompleted also counts as checked, and a job neither completed
                // nor failed leaves the box empty.
                m_checkBox.Clear();
                if(showCompletion)
                {
                    if(job.Completed || job.PreviouslyCompleted)
                    {
                        m_checkBox.SetChecked(true);
                    }
                    else if (job.Failed)
                    {
                        m_checkBox.SetChecked(false);
                    }
                }
            }
        }
        else
        {
            Hide();
        }
    }
}
