/*
 * Base class for decisions that other code triggers by calling SetBehaviour with a ready-made
 * behaviour. The next ConditionsSatisfied outputs that behaviour only if the call happened within
 * the last second; otherwise the request is dropped. In both cases the flag is cleared, so each
 * stored behaviour is output at most once.
 */
using UnityEngine;


public abstract class ExternalActionRequested : DecisionBase
{
    const float kMaxTimeToRespondToRequest = 1.0f;

    #region data

    AIBehaviour m_behaviour;
    float m_setTime;
    bool m_hasBeenSet;

    #endregion

    protected ExternalActionRequested() { }

    /// <summary>
    /// Reading this property has a side effect: a request older than 1 second is cleared here.
    /// </summary>
    public bool ActionRequested {
        get 
        {
            if (m_hasBeenSet) {
                if (Time.timeSinceLevelLoad - m_setTime > kMaxTimeToRespondToRequest) {
                    m_hasBeenSet = false;
                }
            }

            return m_hasBeenSet;
        }
    }

    public void SetBehaviour(AIBehaviour behaviour) {
        m_behaviour = behaviour;
        m_setTime = Time.timeSinceLevelLoad;
        m_hasBeenSet = true;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime) {
        if (m_behaviour != null && m_hasBeenSet) {
            if (ActionRequested == true) {
                OutputBehaviour = m_behaviour;
                m_behaviour = null;
                m_hasBeenSet = false;
                return true;
            } else {
                m_hasBeenSet = false;
            }
        } else {
            // A set flag with no behaviour, which can happen after SetBehaviour(null), is
            // discarded.
            m_hasBeenSet = false;
        }

        return false;
    }

	public override AIDirector.ThreatLevel GetMinAllowedThreatLevel() {
		return AIDirector.ThreatLevel.Threat1;
	}

	public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel() {
		return AIDirector.ThreatLevel.Threat4;
	}
}
