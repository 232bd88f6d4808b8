/*
 * Leaves idle decisions out of the common decision list for type4 agents.
 */
using UnityEngine;

public class DecisionClass4 : DecisionClassCommon
{
    protected override bool ShouldAddIdleDecisions()
    {
        return false;
    }
}
