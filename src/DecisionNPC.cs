/*
 * Builds the fixed list of decisions an NPC owner can make. Each decision is created as a
 * ScriptableObject, given a priority and added to m_PossibleDecisions before the base setup runs.
 */
using UnityEngine;

public class DecisionNPC : DecisionManagerBase
{
	protected override void PopulateDecisionData()
    {
        // Not every line increments the counter, so some decisions share a rank: 0 to 3 for the
        // first four, 4 for both HeardThreatFlee and GlobalAlarmTriggeredFlee, 5 to 7 for the next
        // three, 8 for SeenPlayerGunFreeze, DamagedByPlayerFlee and EvadeGrenadeRequested, and 9
        // for ExpectedBodyNotReportedReport.
        int priorityMultiplier = 0;

        HeardThreatInvestigate heardThreatInvestigate = ScriptableObject.CreateInstance<HeardThreatInvestigate>();
        // Narrows this instance to threat levels from 0.5 up to but not including 1, so a sound
        // rated exactly 1 is left to other decisions such as HeardThreatFlee.
        heardThreatInvestigate.Init(0.5f, 1f);

        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<CheckResponsibilities>().SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, heardThreatInvestigate.SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenDistractionInvestigate>().SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<StuckWithStickyDeviceReactionRequested>().SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<HeardThreatFlee>().SetPriority(priorityMultiplier));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<GlobalAlarmTriggeredFlee>().SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenBodyFlee>().SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenPlayerFlee>().SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<WitnessedViolenceFlee>().SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenPlayerGunFreeze>().SetPriority(priorityMultiplier));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<DamagedByPlayerFlee>().SetPriority(priorityMultiplier));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<EvadeGrenadeRequested>().SetPriority(priorityMultiplier++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<ExpectedBodyNotReportedReport>().SetPriority(priorityMultiplier++));

        // Called last, after every decision above has been added.
        base.PopulateDecisionData();
    }
}
