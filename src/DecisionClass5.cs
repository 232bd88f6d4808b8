/*
 * Gives type5 agents their own short decision list, built directly on the base manager without the
 * common idle and active sets.
 */
using UnityEngine;

public class DecisionClass5 : DecisionManagerBase
{
    protected override void PopulateDecisionData()
    {
        int priority = 0;
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<FarFromPlayerSeekPlayer>().SetPriority(priority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenDownPlayerInterrogate>().SetPriority(priority++));     
        // No increment here, so GuardVentRequested and SeenPlayerShoot share priority 2, and the
        // next two take 3 and 4.
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<GuardVentRequested>().SetPriority(priority));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<SeenPlayerShoot>().SetPriority(priority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<EvadeGrenadeRequested>().SetPriority(priority++));
        Helpers.AddToArray(ref m_PossibleDecisions, ScriptableObject.CreateInstance<ExpectedBodyNotReportedReport>().SetPriority(priority++));
     
        // Called last so the base wires up all six entries already in the array.
        base.PopulateDecisionData();
    }
}
