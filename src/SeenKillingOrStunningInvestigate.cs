/*
 * Produces an InvestigateKillingOrStunning when the body chosen by the shared AISeenBodies was
 * knocked out rather than killed and a last damage dealer is known for it. Nothing happens while
 * Chase, CombatBehaviour or TriggerAlarm is anywhere in the owner's stack. Killed bodies, or
 * bodies with no known dealer, give false. m_seenBodies is fetched in Start, so Start must run
 * before ConditionsSatisfied.
 */
using UnityEngine;

public class SeenKillingOrStunningInvestigate : DecisionBase
{
    AISeenBodies        m_seenBodies    = null;

    public override void Start()
    {
        base.Start();
        // This is the same AISeenBodies instance the owner's other decisions read, so they all
        // agree on which body to react to.
        m_seenBodies = OwnerDecisionManager.m_seenBodies;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        // don't react if we're already responding to the knocked out workers - e.g. chasing intruder or processing the body or part of an alarm control
        if (!Owner.BehaviourStack.BehaviourTypeInStack<Chase>() && !Owner.BehaviourStack.BehaviourTypeInStack<CombatBehaviour>() && !Owner.BehaviourStack.BehaviourTypeInStack<TriggerAlarm>())
        {
            // These defaults are overwritten by the out parameters of GetBodyToInvestigate.
            VisionSenseTarget target = null;
            bool knockedOutNotKilled = false;
            float timeTimeFirstSeen = 0;

            // use AISeenBodies to track a consistent target body for all AI in the current update loop
            m_seenBodies.GetBodyToInvestigate(out target, out knockedOutNotKilled, out timeTimeFirstSeen);

            if (target != null)
            {
                if (knockedOutNotKilled)
                {
                    // The dealer is the second input to the new behaviour. Without one, no
                    // investigation is started.
                    VisionSenseTarget damageDealer = m_seenBodies.GetLastDamageDealerVisionSenseTarget(target);
                    if (damageDealer != null)
                    {
                        InvestigateKillingOrStunning investigate = ScriptableObject.CreateInstance<InvestigateKillingOrStunning>();
                        // On failure the instance is destroyed and a warning is logged, so no
                        // half-initialised behaviour is left behind.
                        if (investigate.InitCheckReturnValue(target, damageDealer))
                        {
                            OutputBehaviour = investigate;
                            return true;
                        }
                        else
                        {
                            Destroy(investigate);
                            Debug.LogWarning("Failed to initialise InvestigateKillingOrStunning behaviour so will not investigate", Owner);
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// It may push over any current behaviour type.
    /// </summary>
    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        return true;
    }

    /// <summary>
    /// This decision is allowed from Threat1 through Threat4.
    /// </summary>
    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }
    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }
}
