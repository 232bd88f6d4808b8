/*
 * Turns a trigger activation into a threat report for the AI director: on activation it stamps the
 * configured AIThreatEvent with the current time and a threat value looked up from the director,
 * then reports it with this GameObject. Enabled instances are kept in a static map from GameObject
 * to component so other code can find the target for an object; an entry exists only between
 * OnEnable and OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Mission/AIThreatEvent Trigger Target")]
public class AIThreatEventTriggerTarget : TriggerTarget
{
	const int AllAIThreatEventTriggerTargetReserveCapacity = 64;

    static Dictionary<GameObject, AIThreatEventTriggerTarget> m_gameObjectAIThreatEventTriggerTarget = new Dictionary<GameObject, AIThreatEventTriggerTarget>(AllAIThreatEventTriggerTargetReserveCapacity);

    /// <summary>
    /// For a null object this logs an error and returns null; for an object with no enabled target
    /// it returns null and logs only when nullOK is false.
    /// </summary>
    public static AIThreatEventTriggerTarget GetAIThreatEventTriggerTarget(GameObject go, bool nullOK = false)
    {
        AIThreatEventTriggerTarget ret = null;
        if (go != null)
        {
            if (m_gameObjectAIThreatEventTriggerTarget.TryGetValue(go, out ret))
            {
                return ret;
            }
            else
            {
                if (!nullOK)
                {
                    Debug.LogError("Unknown AIThreatEventTriggerTarget " + go.ToString(), go);
                }
                return ret;
            }
        }
        else
        {
            Debug.LogError("AIThreatEventTriggerTarget.GetAIThreatEventTriggerTarget - passed in null go");
        }

        return ret;
    }

    public AIThreatEvent m_aiThreatEvent;

    AIDirector m_aiDirector;

    protected override void Awake()
    {
        base.Awake();
        // An event with no location set is placed at this target's own GameObject.
        if (m_aiThreatEvent != null && m_aiThreatEvent.m_eventLocation == null)
        {
            m_aiThreatEvent.m_eventLocation = gameObject;
        }
        m_aiThreatEvent.m_threatId = new SimpleAIThreatId();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Dictionary.Add throws if the GameObject is already a key, so only one enabled instance
        // per GameObject can register.
        m_gameObjectAIThreatEventTriggerTarget.Add(gameObject, this);
    }

    protected override void OnDisable()
    {
        m_gameObjectAIThreatEventTriggerTarget.Remove(gameObject);
        base.OnDisable();
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        {
            if (m_aiDirector == null)
            {
                // The director is fetched once and cached; while it is unavailable, activations
                // report nothing.
                m_aiDirector = (AIDirector)GameLogic.AIDirector;
            }
            if (m_aiDirector != null)
            {
                m_aiThreatEvent.m_eventTime = Time.time;
                m_aiThreatEvent.m_threatPoints = m_aiDirector.GetThreatEventValue(m_aiThreatEvent.m_threatEvent);
                m_aiDirector.ReportAIThreatEvent(m_aiThreatEvent,gameObject);
            }
        }
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        return true;
    }
}
