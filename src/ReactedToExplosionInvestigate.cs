/*
 * Other code registers an explosion position, and the next check turns it into an investigation of
 * that spot that ends in a big search. If the Investigate fails to initialise, the flag stays set
 * and the attempt repeats on later checks.
 */
using UnityEngine;

public class ReactedToExplosionInvestigate : DecisionBase
{
    #region data

    bool m_reactedToExplosionSinceLastChecked;
    Vector3 m_explosionLocation;

    #endregion

    public ReactedToExplosionInvestigate() : base() { }

    public void RegisterStartedExplosionReaction(Vector3 explosionLocation)
    {
        // A second registration before the check runs overwrites the earlier location.
        m_explosionLocation = explosionLocation;
        m_reactedToExplosionSinceLastChecked = true;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if(m_reactedToExplosionSinceLastChecked)
        {
            var investigate = ScriptableObject.CreateInstance<Investigate>();
            if (investigate.InitCheckReturnValue(m_explosionLocation, Investigate.SearchType.MoveToTarget, Investigate.EndBehaviour.BigSearch, 1.0f, Investigate.Reason.Sound))
            {
                m_reactedToExplosionSinceLastChecked = false;
                OutputBehaviour = investigate;
                return true;
            }
        }
        return false;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }

    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }
}
