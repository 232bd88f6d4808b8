/*
 * Enables idle decisions in the common decision list for type1 agents.
 */
using UnityEngine;

public class DecisionClass1 : DecisionClassCommon
{
    protected override bool ShouldAddIdleDecisions()
    {
        return true;
    }
}
