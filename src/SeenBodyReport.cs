using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Flag for report work, flee or investigate when the player kills or knocks out a worker
/// </summary>
public class SeenBodyReport : DecisionBase
{
    AIWaveManager                   m_aiWaveManager     = null;

    /// <summary>
    /// Each body is handled only once and the list is never cleared; the entry is kept even when
    /// the instruct set-up fails.
    /// </summary>
    List<VisionSenseTarget>         m_acknowledgedObjects = new List<VisionSenseTarget>(); 

    public override void Start()
    {
        base.Start();
        m_aiWaveManager = (AIWaveManager) GameLogic.AIWaveManager;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        for(int i = 0; i < numSensedObjects; i++)
        {
            SensedObject senseObj = sensedObjects[i];
            VisionSenseTarget target = senseObj == null ? null : senseObj.visionSenseTarget;

            if(target != null && !m_acknowledgedObjects.Contains(target))
            {
                AI associatedAI = target.GetAI();
                if (associatedAI != null)
                {
                    // we are only interested if this target is an unconscious AI - if conscious AI are registered neither body states have been changed to report or investigate yet - so we need to flee
                    if(!associatedAI.IsConsciousNotStunned())
                    {
                        m_acknowledgedObjects.Add(target);
                        Flee flee = ScriptableObject.CreateInstance<Flee>();

                        // always signal we've seen the body, but alarms won't ring if the body's death has already been reported
                        if (m_aiWaveManager.ObjectSeen(target.gameObject))
                        {
                            OutputBehaviour = flee;
                            return true;
                        }
                        else
                        {
                            // try to fetch help about body we've just seen knocked out
                            Investigate investigate = ScriptableObject.CreateInstance<Investigate>();
                            // The investigation is centred on our own position, which is where the
                            // helper is sent.
                            if (investigate.InitCheckReturnValue(Owner.transform.position, Investigate.SearchType.MoveToTarget, Investigate.EndBehaviour.LocalSearch, 0.999f, Investigate.Reason.Instructed, null, null))
                            {
                                Instruct instruct = ScriptableObject.CreateInstance<Instruct>();
                                instruct.Init(investigate, Instruct.EndBehaviour.Flee);
                                OutputBehaviour = instruct;
                                return true;
                            }
                            else
                            {
                                // The flee created above is not destroyed on this path.
                                Destroy(investigate);
                                Debug.LogWarning("Not fetching help for body as we failed to initialise an investigate behaviour", Owner);
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        // don't trigger instruct if we're already at the top of the stack
        return behaviourType != AIBehaviour.Type.Instruct;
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
