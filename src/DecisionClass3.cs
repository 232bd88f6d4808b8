/*
 * Enables idle decisions in the common decision list for type3 agents.
 */
using UnityEngine;

public class DecisionClass3 : DecisionClassCommon
{
    protected override bool ShouldAddIdleDecisions()
    {
        return true;
    }
}
