/*
 * Enables idle decisions in the common decision list for type2 agents.
 */
using UnityEngine;

public class DecisionClass2 : DecisionClassCommon
{
    protected override bool ShouldAddIdleDecisions()
    {
        return true;
    }
}
