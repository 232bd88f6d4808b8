/*
 * Wraps a TriggerCondition as a component, and on Awake gives it a name of the form "cond" plus
 * the instance ID when it has none.
 */
using System;
using UnityEngine;

[AddComponentMenu("New Triggers/Trigger Condition Component")]
public class TriggerConditionComponent : MonoBehaviour
{
    public TriggerCondition m_triggerCondition = new TriggerCondition();

    public void Awake()
    {
        // Make sure there is a default name for legacy objects
        if (string.IsNullOrEmpty(m_triggerCondition.m_conditionName))
        {
            ConstructDefaultConditionName();
        }
    }

    public void ConstructDefaultConditionName()
    {
        // For an instance ID of -1234 this gives "cond -1234".
        m_triggerCondition.m_conditionName = String.Format("cond {0}", GetInstanceID());
    }

    public void CheckMigrateCustomPrompt()
    {
    }
}
