public class AICombatThreatReporter
{
    /// <summary>
    /// States cycle Ready, ReportDelay, Reporting, Cooldown, then Ready; with the default timings a
    /// full cycle takes 1.5 + 1 + 60 = 62.5 s, plus frame overshoot.
    /// </summary>
    private enum State { Ready, ReportDelay, Reporting, Cooldown };

    private AINormal m_owner;
    private float m_combatThreatReportCooldownTime = 60;	// 1 minute
    private float m_combatThreatReportDelayTime = 1.5f;
    private float m_combatThreatReportCallDurationTime = 1f;
    private float m_timeInCurrentState;
    private State m_currentState;

    public void Init(AINormal owner, LevelData levelData)
    {
        m_owner = owner;
        float value;
        if (levelData.TryGetValue("AICombatThreatReporting/CombatThreatReportCooldownTime", out value)) m_combatThreatReportCooldownTime = value;
        if (levelData.TryGetValue("AICombatThreatReporting/CombatThreatReportDelayTime", out value)) m_combatThreatReportDelayTime = value;
        if (levelData.TryGetValue("AICombatThreatReporting/CombatThreatCallDurationTime", out value)) m_combatThreatReportCallDurationTime = value;
    }

    public void CleanUp()
    {
        m_owner = null;
    }

    public bool CanReportNow { get { return m_currentState == State.Ready; } }

    public bool ReportInProgress { get { return m_currentState == State.ReportDelay || m_currentState == State.Reporting; } }

    public void MakeReportIfPossible()
    {
        // Requests made outside Ready are dropped, not queued.
        if (CanReportNow)
            SetState(State.ReportDelay);
    }

    public void CancelReportIfInProgress()
    {
        // Cancelling skips Cooldown, even during Reporting after the radio call has already gone
        // out.
        if (ReportInProgress)
            SetState(State.Ready);
    }

    public void Update()
    {
        // Timer stuff
        m_timeInCurrentState += UnityEngine.Time.deltaTime;

        switch (m_currentState)
        {
            case State.Ready:
                break;

            case State.ReportDelay:
                // Don't really like this kind of structure, but it's quick to prototype
                if (m_timeInCurrentState >= m_combatThreatReportDelayTime)
                {
                    // This needs m_owner, so a pending report must not be updated after CleanUp.
                    m_owner.MakeRadioReport();
                    SetState(State.Reporting);
                }
                break;

            case State.Reporting:
                if (m_timeInCurrentState >= m_combatThreatReportCallDurationTime)
                    SetState(State.Cooldown);
                break;

            case State.Cooldown:
                if (m_timeInCurrentState >= m_combatThreatReportCooldownTime)
                    SetState(State.Ready);
                break;
        }
    }

    private void SetState(State newState)
    {
        m_currentState = newState;
        // Overshoot past a threshold is discarded, so each state's timer starts from zero.
        m_timeInCurrentState = 0;
    }
}
