/// <summary>
/// Base for objectives that are polled every update and checked once more, more strictly, at level
/// end.
/// </summary>
public abstract class EndOfLevelObjective : GenericDeterministicUpdateObject {

    public Objective m_objective;
    protected UserManager m_userManager;

    public override bool DoFixedUpdate   { get { return false; } }
    public override bool DoLateUpdate    { get { return false; } }
    public override bool DoUpdate        { get { return true; } }

    protected override void Start() {
        base.Start();

        m_userManager = UserManager.Instance;

        PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
        if (tracking != null) {
            tracking.RegisterObjective(m_objective);
        }
    }

    public override void DUOUpdate() {
        base.DUOUpdate();

        // Only update the criteria if the objective still hasn't been fired yet.
        // Scenario was - DUO triggers the completed objective - and then in following frame (before EndLevel is called)
        // the criteria is removed - e.g. by thowing carry-away body back into the world. 
        if (!m_objective.completed) {
            m_objective.criteriaMet = CheckObjectiveConditions(false);
        }
    }

    /// <summary>
    /// The level-end check runs with levelEnded true, which ignores downed players and stashed
    /// carryables.
    /// </summary>
    public void LevelEnded() {
        if (CheckObjectiveConditions(true)) {
            m_objective.CompleteObjective(UserManager.PlayerKind.Any);
        }
    }

    protected abstract bool CheckObjectiveConditions(bool levelEnded);
}
