/*
 * While the owner is calm and inside a suspicious volume, starts a long local search around a
 * point that the containing volume picks from the owner's position. Volumes are tried in order. A
 * search that fails to initialise is destroyed and the next containing volume is tried; the first
 * success is returned.
 */
using UnityEngine;

public class InSuspiciousVolumeSearch : DecisionBase
{
    public InSuspiciousVolumeSearch() : base() { }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {       
        if (Owner.stateOfMind == AIBehaviour.StateOfMind.Calm)
        {
            // Checked first so that the per-volume loop runs only when the owner is inside at
            // least one volume.
            if (TrackingVolume<SuspiciousVolumeT>.TrackableInAnyVolume(Owner, true))
            {
                foreach(SuspiciousVolume suspiciousVolume in SuspiciousVolume.SuspiciousVolumes())
                {
                    if (suspiciousVolume.TrackableInThisVolume(Owner))
                    {
                        Vector3 searchPoint = suspiciousVolume.GetSearchPoint(Owner.gameObject.transform.position);
                        var localSearch = ScriptableObject.CreateInstance<LocalSearch>();
                        if (localSearch.InitCheckReturnValue(new LocalSearch.InitialPositionPlan(new LocalSearch.GoToPointData(searchPoint), Owner, int.MaxValue), LocalSearch.DurationTime(LocalSearch.Duration.Long)))
                        {
                            OutputBehaviour = localSearch;
                            return true;
                        }
                        else
                        {
                            Destroy(localSearch);
                        }
                    }
                }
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
