/*
 * Keeps static registries of enabled guard points and picks one for an AI to guard. OnEnable files
 * each point into the general list (no threat-level gate and no guarding object) or the specific
 * list, and OnDisable removes it again. GetBestAvailableGuardPoint searches specific points first.
 * A point stops being offered once it has a registered guard, once its threat level is above the
 * director's current level, or once its guarded object has been reported through
 * ReportGuardingObjectNotOK.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ReinforcementGuardPoint : MonoBehaviour
{
	#pragma warning disable 649
    public bool m_enabledForSpecificThreatLevel;
    public AIDirector.ThreatLevel m_enabledAtThreatLevel;
    public UnityEngine.GameObject m_guardingObject;
	#pragma warning restore 649
    private GameObject m_resolvedGuardingObject;
    /// <summary>
    /// This field is private and nothing in this class clears it, so once it is set the point stays
    /// invalid.
    /// </summary>
    private bool m_guardingObjectReportedNotOk;
    private AIDirector m_aiDirector;
    private AI m_currentGuard;

    private static List<ReinforcementGuardPoint> m_allSpecific = new List<ReinforcementGuardPoint>();
    private static List<ReinforcementGuardPoint> m_allGeneral = new List<ReinforcementGuardPoint>();

    /// <summary>
    /// Only specific points are notified, because general points have no guarding object to match.
    /// </summary>
    public static void ReportGuardingObjectNotOK(GameObject obj)
    {
        foreach(ReinforcementGuardPoint guardpoint in m_allSpecific)
        {
            guardpoint.ReportGuardingObjectNotOk(obj);
        }
    }

    public static ReinforcementGuardPoint GetBestAvailableGuardPoint(Vector3 pos, ReinforcementGuardPoint currentPoint = null)
    {
        ReinforcementGuardPoint choice = GetBestAvailableGuardPoint(pos, currentPoint, m_allSpecific);
        // A non-null currentPoint makes the first search return at least that point. The general
        // list is therefore searched only when no current point was given and no specific point
        // was chosen.
        if (choice == null)
            choice = GetBestAvailableGuardPoint(pos, currentPoint, m_allGeneral);

        return choice;
    }

    /// <summary>
    /// Ranking: a threat-level point beats one without, a higher threat level beats a lower one,
    /// and only among equals does approximate zone distance decide. The current point is kept
    /// unless something strictly better or nearer is found; its own distance is the starting
    /// baseline for that comparison.
    /// </summary>
    private static ReinforcementGuardPoint GetBestAvailableGuardPoint(Vector3 referencePos, ReinforcementGuardPoint currentPoint, List<ReinforcementGuardPoint> guardPoints)
    {
        ZoneManager zoneManager = ZoneManager.Instance;
        ReinforcementGuardPoint bestPoint = currentPoint;
        float bestDistance = currentPoint != null ? zoneManager.GetApproximateDistance(referencePos, currentPoint.transform.position) : float.MaxValue;

        foreach (ReinforcementGuardPoint guardPoint in guardPoints)
        {
            // Unavailable candidates are skipped, but the current point stays the starting choice
            // even when it is no longer available.
            if (guardPoint.Available)
            {
                // Set when the threat-level rules pick the winner; distance then only resets the
                // baseline. A plain candidate against a threat-level best is skipped outright.
                bool useDistance = false;
                if(bestPoint != null)
                {
                    if(!bestPoint.m_enabledForSpecificThreatLevel && guardPoint.m_enabledForSpecificThreatLevel)
                    {
                        bestPoint = guardPoint;
                        useDistance = true;
                    }
                    else if(bestPoint.m_enabledForSpecificThreatLevel && guardPoint.m_enabledForSpecificThreatLevel)
                    {
                        if (bestPoint.m_enabledAtThreatLevel != guardPoint.m_enabledAtThreatLevel)
                        {
                            // Between two threat-level points the higher level wins whatever the
                            // distance. Equal levels fall through to the distance test.
                            bestPoint = bestPoint.m_enabledAtThreatLevel > guardPoint.m_enabledAtThreatLevel ? bestPoint : guardPoint;
                            useDistance = true;
                        }
                    }
                    else if (bestPoint.m_enabledForSpecificThreatLevel && !guardPoint.m_enabledForSpecificThreatLevel)
                        continue;
                    
                }

                // Within the same tier the nearer point wins; for example, a baseline of 12 and a
                // candidate at 8 switch to the candidate. With no current point the baseline
                // starts at float.MaxValue, so the first available point is taken.
                float d = zoneManager.GetApproximateDistance(referencePos, guardPoint.transform.position);

                if (useDistance)
                {
                    bestDistance = d;
                }
                else if(d < bestDistance)
                {
                    bestDistance = d;
                    bestPoint = guardPoint;
                }
            }
        }

        return bestPoint;
    }
    
    public bool IsGeneralPoint { get; private set; }

    public bool Available
    {
        get { return m_currentGuard == null && CurrentlyValid; }
    }

    public bool CurrentlyValid
    {
        get
        {
            // The threat-level term reads m_aiDirector, which Start assigns, so it needs Start to
            // have run whenever m_enabledForSpecificThreatLevel is true. A point with no guarding
            // object ignores the report flag.
            return isActiveAndEnabled &&
                (!m_enabledForSpecificThreatLevel || m_enabledAtThreatLevel <= m_aiDirector.CurrentThreatLevel) &&
                (m_guardingObject == null || !m_guardingObjectReportedNotOk);
        }
    }

    void Start()
    {
        m_aiDirector = (AIDirector)GameLogic.AIDirector;
    }

    void OnEnable()
    {
        // Cached so that OnDisable removes the point from the list it was added to, even if the
        // fields change while it is enabled.
        IsGeneralPoint = !m_enabledForSpecificThreatLevel && m_guardingObject == null;
        if (IsGeneralPoint)
            m_allGeneral.Add(this);
        else
            m_allSpecific.Add(this);
    }

    void OnDisable()
    {
        if (IsGeneralPoint)
            m_allGeneral.Remove(this);
        else
            m_allSpecific.Remove(this);
    }

    public void RegisterGuardingAI(AI guard)
    {
        m_currentGuard = guard;
    }

    public void RemoveGuardingAI(AI guard)
    {
        
    }

    public void ReportGuardingObjectNotOk(GameObject obj)
    {
        // Resolves the object once; if the result is null, the next report tries again.
        if(m_resolvedGuardingObject == null && m_guardingObject != null)
        {
            m_resolvedGuardingObject = AIResponsibility.ResolveActualResponsibilityObject(m_guardingObject);
        }

        // Compares against the resolved object, not against m_guardingObject itself.
        if(m_resolvedGuardingObject != null && m_resolvedGuardingObject == obj)
        {
            m_guardingObjectReportedNotOk = true;
        }
    }
}
