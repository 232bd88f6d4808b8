/*
 * Builds the decision list shared by type1 to type4 agents: optional idle decisions, then a fixed
 * ladder of active decisions with rising priority, before the base class wires each entry to the
 * agent. Subclasses only choose whether idle decisions are included. Entries are appended in
 * order, so array position and priority both grow from calm reactions to combat ones, and entries
 * given the same number tie on priority.
 */
using UnityEngine;

public abstract class DecisionClassCommon : DecisionManagerBase
{
    /// <summary>
    /// Answered by each subclass; type4 returns false, the other three true.
    /// </summary>
    protected abstract bool ShouldAddIdleDecisions();

    protected override void PopulateDecisionData()
    {
        int priority = 0;

        // Type4 skips this, so its list starts directly at CheckResponsibilities.
        if (ShouldAddIdleDecisions())
        {
            AddIdleDecisions(ref priority);
        }

        // Runs either way; since idle decisions do not advance the counter, CheckResponsibilities
        // gets priority 0 whether or not they were added.
        AddActiveDecisions(ref priority);

        // Must come last: the base sets Owner and OwnerClass and calls Start only on entries
        // already in the array.
        base.PopulateDecisionData();
    }

    private void AddIdleDecisions(ref int currentPriority)
    {
        // Both idle decisions take the current priority, 0 here, without advancing it, so they
        // share the lowest rung with CheckResponsibilities.
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenAIInteract>().SetPriority(currentPriority));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<InteractRequested>().SetPriority(currentPriority));
    }

    private void AddActiveDecisions(ref int currentPriority)
    {
        // Two instances of the same decision type with different Init arguments; they land at
        // priorities 8 and 12, and GetDecisionOfType<HeardThreatInvestigate> returns only the
        // first, the one at 8.
        HeardThreatInvestigate heardThreatInvestigate1 = ScriptableObject.CreateInstance<HeardThreatInvestigate>();
        heardThreatInvestigate1.Init(0.5f, 1.0f);

        HeardThreatInvestigate heardThreatInvestigate2 = ScriptableObject.CreateInstance<HeardThreatInvestigate>();
        heardThreatInvestigate2.Init(1.0f, 2.0f);

        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<CheckResponsibilities>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<PendingThreatEventsReport>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<LocalSearchRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<ThreatReactionRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<InSuspiciousVolumeSearch>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<PositionalActionRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<LightShinedOnInvestigate>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<GuardPersonRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, heardThreatInvestigate1.SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenDistractionInvestigate>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<StuckWithStickyDeviceReactionRequested>().SetPriority(currentPriority++));
        // Here the counter stops advancing: SensedPlayerInvestigate,
        // InvestigateSecurityCameraRequested and SeenBodyInvestigate all get 11, and the five
        // after them through SeenBulletInvestigate all get 12. Among equal priorities the base
        // picks whichever became satisfied most recently.
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SensedPlayerInvestigate>().SetPriority(currentPriority));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<InvestigateSecurityCameraRequested>().SetPriority(currentPriority));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenBodyInvestigate>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<ReactedToExplosionInvestigate>().SetPriority(currentPriority));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenKillingOrStunningInvestigate>().SetPriority(currentPriority));
        Helpers.AddToArray(ref m_PossibleDecisions, heardThreatInvestigate2.SetPriority(currentPriority));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<WitnessedViolenceInvestigate>().SetPriority(currentPriority));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenBulletInvestigate>().SetPriority(currentPriority++));
        // From here each entry gets its own number, rising from 13 for ReturnToChaseRequested to
        // 25 for ExpectedBodyNotReportedReport.
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<ReturnToChaseRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<HeardCombatJoinIn>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenBehaviourEntityCopyBehaviour>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenDownPlayerInterrogate>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<InterrogateRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenPlayerChase>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<DamagedByPlayerChase>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<TriggerAlarmRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<ReturnToCombatRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenPlayerShoot>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<GrenadeReactionRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<EvadeGrenadeRequested>().SetPriority(currentPriority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<ExpectedBodyNotReportedReport>().SetPriority(currentPriority++));
    }
}
