/*
 * Drives an AI's default activity from a disposition value. Each execution pushes onto the parent
 * stack one child behaviour that matches the current disposition, such as a look-around, wander,
 * patrol, map search, guard, escort, player chase or reinforcement guard, and keeps that child's
 * id. SetDisposition switches the disposition, kills the tracked child and flags that a new one is
 * needed; UpdateBehaviour removes a child still on the stack while that flag is set. A second
 * execution in the same frame with no pending change steps the disposition down through
 * DispositionFallbacks. The public Ensure methods let other behaviours force an acceptable
 * disposition and optionally queue a LocalSearch.
 */
using UnityEngine;
using System.Collections.Generic;

public class DispositionBehaviour : AIBehaviour
{
    public DispositionBehaviour() : base(Type.DispositionBehaviour)
    {
    }

    /// <summary>
    /// Maps each disposition to the simpler one tried when it cannot be carried out, forming chains
    /// that end at None, e.g. SearchMapSummonBackup to SearchMap to Patrol to Wander to Still to
    /// None.
    /// </summary>
    private static Dictionary<DispositionOptions.Disposition, DispositionOptions.Disposition> DispositionFallbacks = new Dictionary<DispositionOptions.Disposition, DispositionOptions.Disposition>(DispositionOptions.DispositionEqualityComparer.Default)
    {
        { DispositionOptions.Disposition.None, DispositionOptions.Disposition.None },
        { DispositionOptions.Disposition.Still, DispositionOptions.Disposition.None },
        { DispositionOptions.Disposition.Wander, DispositionOptions.Disposition.Still },
        { DispositionOptions.Disposition.Patrol, DispositionOptions.Disposition.Wander },
        { DispositionOptions.Disposition.SearchLocalFirst, DispositionOptions.Disposition.Patrol },
        { DispositionOptions.Disposition.SearchMap, DispositionOptions.Disposition.Patrol },
        { DispositionOptions.Disposition.Guard, DispositionOptions.Disposition.Patrol },
        { DispositionOptions.Disposition.SearchMapSummonBackup, DispositionOptions.Disposition.SearchMap },
        { DispositionOptions.Disposition.SearchAndDestroy, DispositionOptions.Disposition.SearchMap },
        { DispositionOptions.Disposition.SearchMapThenGuard, DispositionOptions.Disposition.SearchMap },
        { DispositionOptions.Disposition.ReinforcementGuard, DispositionOptions.Disposition.SearchMap }
    };


    /// <summary>
    /// Reads and writes the guard point held in the disposition options; the Guard case and
    /// CanCarryOutGuardDisposition both treat null as having no location to guard.
    /// </summary>
    public GuardPoint GuardLocation
    {
        get
        {
            return m_dispositionOptions.m_guardPoint;
        }

        set
        {
            m_dispositionOptions.m_guardPoint = value;
        }
    }

    /// <summary>
    /// False while the current disposition is any of the search, guard, reinforcement, chase or
    /// mannequin kinds listed; any other disposition, such as Still, Wander or Patrol, allows
    /// summoning.
    /// </summary>
    public bool CanBeSummonedFromDisposition
    {
        get
        {
            return m_currentDisposition != DispositionOptions.Disposition.SearchLocalFirst &&
                m_currentDisposition != DispositionOptions.Disposition.SearchMap &&
                m_currentDisposition != DispositionOptions.Disposition.Guard &&
                m_currentDisposition != DispositionOptions.Disposition.SearchMapSummonBackup &&
                m_currentDisposition != DispositionOptions.Disposition.Mannequin &&
                m_currentDisposition != DispositionOptions.Disposition.SearchAndDestroy &&
                m_currentDisposition != DispositionOptions.Disposition.SearchMapThenGuard &&
                m_currentDisposition != DispositionOptions.Disposition.ReinforcementGuard;
        }
    }

    /// <summary>
    /// Set by Init; its m_disposition is the original disposition that RestoreOriginalDisposition
    /// returns to, and several cases below rewrite it.
    /// </summary>
    private DispositionOptions m_dispositionOptions;
    private PatrolOptions m_patrolOptions;
    /// <summary>
    /// Starts equal to the original disposition and afterwards changes only through SetDisposition.
    /// </summary>
    private DispositionOptions.Disposition m_currentDisposition;

    /// <summary>
    /// Set by SetDisposition after it kills the tracked child; while set, it stops the same-frame
    /// fallback check from firing, and each ExecuteBehaviour clears it at its end.
    /// </summary>
    private bool m_newDispositionBehaviourNeeded;

    /// <summary>
    /// UniqueId of the child pushed last for the disposition, followed across replacements by
    /// DispositionBehaviourReplaced; -1 until the first push.
    /// </summary>
    private int m_currentDispositionBehaviourId = -1;
    /// <summary>
    /// Frame count of the previous ExecuteBehaviour, compared with the next call to spot a second
    /// run within one frame.
    /// </summary>
    private int m_lastExecuteFrameCount = -1;
    
    /// <summary>
    /// Starts the current disposition at the original one; the rest of the class reads these
    /// options, so this runs before the behaviour executes.
    /// </summary>
    public void Init(DispositionOptions dispositionOptions, PatrolOptions patrolOptions)
    {
        m_dispositionOptions = dispositionOptions;
        m_patrolOptions = patrolOptions;
        m_currentDisposition = dispositionOptions.m_disposition;
    }

    public override void UpdateBehaviour(UpdateTime updateTime)
    {
        base.UpdateBehaviour(updateTime);

        // A child still on the stack after a new disposition was requested is killed here, so the
        // old activity does not keep running across the switch.
        if (m_newDispositionBehaviourNeeded && StackParent.BehaviourInStack(m_currentDispositionBehaviourId))
        {
            StackParent.Kill(m_currentDispositionBehaviourId);
        }
    }

    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        // force fallback if executed again in the same frame without a new behaviour being needed
        if (m_lastExecuteFrameCount == updateTime.frameCount && !m_newDispositionBehaviourNeeded)
        {
            // Steps the disposition down one level before the switch below, so the repeat attempt
            // in this frame picks a simpler activity; e.g. Patrol becomes Wander.
            FallbackDisposition();
        }

        switch (m_currentDisposition)
        {
            case DispositionOptions.Disposition.None:
                // None is only expected for a dead AI or one being disabled; any other case logs
                // an error, and nothing is pushed either way.
                if (AIObj.GetHealthComponent().Dead() == false && AIObj.DisableRequested() == false)
                {
                    Debug.LogError("Executing Disposition Behaviour for a living AI without a current disposition.", AIObj);
                }
                break;
            case DispositionOptions.Disposition.Still:
                StillLookAround stillLookAround = CreateInstance<StillLookAround>();
                // Each case that subscribes DispositionBehaviourReplaced keeps
                // m_currentDispositionBehaviourId pointing at the child even if the stack replaces
                // it.
                stillLookAround.m_replacedBehaviourDelegate += DispositionBehaviourReplaced;
                m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(stillLookAround);
                break;
            case DispositionOptions.Disposition.Wander:
                Wander wanderBehaviour = CreateInstance<Wander>();
                wanderBehaviour.m_replacedBehaviourDelegate += DispositionBehaviourReplaced;
                m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(wanderBehaviour);
                break;
            case DispositionOptions.Disposition.Patrol:
                Patrol patrolBehaviour = CreateInstance<Patrol>();
                // Patrol needs a path from the AI's current position along pathObj; when that
                // fails the unused instance is destroyed and nothing is pushed in this run.
                if (patrolBehaviour.InitPathCheckReturnValue(AIObj.transform.position, m_patrolOptions.pathObj))
                {
                    patrolBehaviour.m_replacedBehaviourDelegate += DispositionBehaviourReplaced;
                    m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(patrolBehaviour);
                }
                else
                {
                    Destroy(patrolBehaviour);
                }
                break;
            case DispositionOptions.Disposition.SearchMapSummonBackup:
                // Registers this AI with the director as search backup, when a director exists.
                if (m_aiDirector != null)
                {
                    m_aiDirector.AddBackupToSearch(AIObj);
                }

                // The original is rewritten to plain SearchMap so that restoring it later does not
                // summon backup again; SetDisposition then marks the backup move done, so the next
                // run starts the map search directly. Nothing is pushed in this run.
                if (m_dispositionOptions.m_disposition == DispositionOptions.Disposition.SearchMapSummonBackup)
                {
                    m_dispositionOptions.m_disposition = DispositionOptions.Disposition.SearchMap;
                }
                SetDisposition(DispositionOptions.Disposition.SearchMap);

                break;
            case DispositionOptions.Disposition.SearchLocalFirst:
            case DispositionOptions.Disposition.SearchMap:
                // The first run of an original search disposition moves to a backup location and
                // records it; later runs, and any SearchMap set through SetDisposition or
                // OverrideOriginalDisposition, go straight to SearchMap. If MoveToBackupLocation
                // fails to initialise the flag stays false and the move is tried again on the next
                // run.
                if (!m_dispositionOptions.DoneMoveToBackupLocation)
                {
                    MoveToBackupLocation moveToBackupLocationBehaviour = CreateInstance<MoveToBackupLocation>();
                    if (moveToBackupLocationBehaviour.InitCheckReturnValue())
                    {
                        moveToBackupLocationBehaviour.m_replacedBehaviourDelegate += DispositionBehaviourReplaced;
                        m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(moveToBackupLocationBehaviour);
                        m_dispositionOptions.DoneMoveToBackupLocation = true;
                    }
                }
                else
                {
                    SearchMap searchMapBehaviour = CreateInstance<SearchMap>();
                    searchMapBehaviour.m_SpawnRun = m_dispositionOptions.m_StartRunning;
                    searchMapBehaviour.m_replacedBehaviourDelegate += DispositionBehaviourReplaced;
                    m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(searchMapBehaviour);
                }
                break;
            case DispositionOptions.Disposition.Guard:
                // A guard point takes priority; without one the AI escorts the people it is
                // responsible for, and with neither it only logs an error and pushes nothing.
                if (GuardLocation != null)
                {
                    GuardBehaviour guardBehaviour = CreateInstance<GuardBehaviour>();
                    if (guardBehaviour.InitGuardCheckReturnValue(GuardLocation.transform.position, GuardLocation.transform.forward, false))
                    {
                        guardBehaviour.m_replacedBehaviourDelegate += DispositionBehaviourReplaced;
                        m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(guardBehaviour);

                        // Membership is checked first so repeated executions do not list this AI
                        // at the guard point twice.
                        if (!GuardLocation.Guards.Contains(AIObj))
                        {
                            GuardLocation.Guards.Add(AIObj);
                        }
                    }
                    else
                    {
                        Destroy(guardBehaviour);
                    }
                }
                else if (m_dispositionOptions.m_peopleResponsibleFor != null && m_dispositionOptions.m_peopleResponsibleFor.Length > 0)
                {
                    EscortBehaviour escortBehaviour = CreateInstance<EscortBehaviour>();
                    // The escort is pushed unless the lookup reports every spawned escort target
                    // already dead.
                    if (escortBehaviour.InitEscortTargetsAvailable(AIObj))
                    {
                        m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(escortBehaviour);
                    }
                    else
                    {
                        Destroy(escortBehaviour);
                    }
                }
                else
                {
                    Debug.LogError("Can't place guard on a guard disposition as he doesn't have a location or person to guard.", AIObj);
                }
                break;
            case DispositionOptions.Disposition.Mannequin:
                // Nothing is pushed for Mannequin; path finding is switched off with the reason
                // "Mannequin".
                AIObj.DisablePathFinding("Mannequin");
                break;
            case DispositionOptions.Disposition.SearchAndDestroy:

                // One MoveToPlayer is pushed for each player in the Playing state whose target can
                // be set, and only the id of the last one pushed is kept; with no playing player
                // nothing is pushed.
                using (var e = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                {
                    while (e.MoveNext())
                    {
                        UserManager.Player player = e.Current;
                        if (player.PlayerControl != null && player.PlayerControl.playerState == PlayerControl.PlayerState.Playing)
                        {
                            MoveToPlayer destroyBehaviour = CreateInstance<MoveToPlayer>();
                            if (destroyBehaviour.SetTargetCheckReturnValue(player.PlayerControl, true))
                            {
                                m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(destroyBehaviour);
                            }
                            else
                            {
                                Destroy(destroyBehaviour);
                            }
                        }
                    }
                }
                break;
            case DispositionOptions.Disposition.SearchMapThenGuard:
                // Works like SearchMapSummonBackup, but the original becomes ReinforcementGuard,
                // so restoring the original after the search gives a reinforcement guard rather
                // than another search.
                if (m_aiDirector != null)
                {
                    m_aiDirector.AddBackupToSearch(AIObj);
                }

                if (m_dispositionOptions.m_disposition == DispositionOptions.Disposition.SearchMapThenGuard)
                {
                    m_dispositionOptions.m_disposition = DispositionOptions.Disposition.ReinforcementGuard;
                }
                SetDisposition(DispositionOptions.Disposition.SearchMap);
                break;
            case DispositionOptions.Disposition.ReinforcementGuard:
                ReinforcementGuardBehaviour reinforcementGuardBehaviour = CreateInstance<ReinforcementGuardBehaviour>();
                // Initialised from the AI's current position with null as the second argument; on
                // failure the instance is destroyed and nothing is pushed.
                if (reinforcementGuardBehaviour.InitReinforcementGuardCheckReturnValue(AIObj.transform.position, null))
                {
                    reinforcementGuardBehaviour.m_replacedBehaviourDelegate += DispositionBehaviourReplaced;
                    m_currentDispositionBehaviourId = StackParent.AddToStackWithoutPreservation(reinforcementGuardBehaviour);
                }
                else
                {
                    Destroy(reinforcementGuardBehaviour);
                }
                break;


        }
        // Recording the frame arms the same-frame check for the next call; this also clears a flag
        // that a SetDisposition call inside the switch has just set.
        m_newDispositionBehaviourNeeded = false;
        m_lastExecuteFrameCount = updateTime.frameCount;

        base.ExecuteBehaviour(updateTime);
    }

    public override bool ShouldHeadLookAround()
    {
        return false;
    }

    public override AIBehaviour.StateOfMind GetStateOfMind()
    {
        // Reported as Calm whatever the pushed child is doing.
        return StateOfMind.Calm;
    }

    public DispositionOptions.Disposition GetCurrentDisposition()
    {
        return m_currentDisposition;
    }

    public DispositionOptions.Disposition GetOriginalDisposition()
    {
        // Can differ from the value given to Init, since some cases and
        // OverrideOriginalDisposition rewrite it.
        return m_dispositionOptions.m_disposition;
    }

    private bool IsOKGenericFallbackDisposition(DispositionOptions.Disposition disposition)
    {
        // Accepts Patrol and all search, chase and reinforcement kinds; because && binds tighter
        // than ||, Guard counts only when CanCarryOutGuardDisposition holds. None, Still, Wander
        // and Mannequin never count.
        return disposition == DispositionOptions.Disposition.Patrol ||
                disposition == DispositionOptions.Disposition.SearchAndDestroy ||
                disposition == DispositionOptions.Disposition.SearchLocalFirst ||
                disposition == DispositionOptions.Disposition.SearchMap ||
                disposition == DispositionOptions.Disposition.SearchMapSummonBackup ||
                disposition == DispositionOptions.Disposition.SearchMapThenGuard ||
                disposition == DispositionOptions.Disposition.ReinforcementGuard ||
                disposition == DispositionOptions.Disposition.Guard && CanCarryOutGuardDisposition();
    }

    private bool CanCarryOutGuardDisposition()
    {
        // Guarding is possible with a guard point, or with escort targets not all dead; e.g. a
        // non-empty list whose spawned targets have all died gives false.
        if (GuardLocation != null)
        {
            return true;
        }
        else if (m_dispositionOptions.m_peopleResponsibleFor != null && m_dispositionOptions.m_peopleResponsibleFor.Length > 0)
        {
            bool allSpawnedEscortTargetsDead = false;
            AIObj.TryGetEscortTarget(ref allSpawnedEscortTargetsDead);
            return !allSpawnedEscortTargetsDead;
        }
        return false;
    }

    public void OverrideOriginalDisposition(DispositionOptions.Disposition disposition)
    {
        // Changes only the original; the current disposition stays until
        // RestoreOriginalDisposition or SetDisposition. Choosing SearchMap marks the backup move
        // done so that search begins at once.
        m_dispositionOptions.m_disposition = disposition;
        if (disposition == DispositionOptions.Disposition.SearchMap)
            m_dispositionOptions.DoneMoveToBackupLocation = true;
    }

    public void EnsureGoodGenericDisposition(DispositionOptions.Disposition fallback)
    {
        // First makes the original acceptable, then switches to it if the current one is not.
        // Example: original and current Wander, fallback SearchMap: the original becomes
        // SearchMap, Wander fails the check, so RestoreOriginalDisposition sets SearchMap. A
        // current disposition equal to the fallback is left alone.
        if (!IsOKGenericFallbackDisposition(m_dispositionOptions.m_disposition))
        {
            OverrideOriginalDisposition(fallback);
        }

        if (!IsOKGenericFallbackDisposition(m_currentDisposition) && m_currentDisposition != fallback)
        {
            RestoreOriginalDisposition();
        }
    }

    public void EnsureGoodGenericDispositionOrLocalSearch(DispositionOptions.Disposition fallbackDisposition, LocalSearch.Duration localSearchDuration = LocalSearch.Duration.Long, MovingEntity entityToSearchTowards = null)
    {
        // A created search is handed to the AI's LocalSearchRequested decision when it has one,
        // and pushed directly otherwise; nothing happens when no search was created.
        AIBehaviour searchBehaviour = EnsureGoodGenericDispositionOrLocalSearchReturnBehaviour(fallbackDisposition, localSearchDuration, entityToSearchTowards);

        if (searchBehaviour != null)
        {
            LocalSearchRequested localSearchRequest = AIObj.DecisionManager.GetDecisionOfType<LocalSearchRequested>();
            if (localSearchRequest != null)
            {
                localSearchRequest.SetBehaviour(searchBehaviour);
            }
            else
            {
                StackParent.AddToStackWithoutPreservation(searchBehaviour);
            }
        }
    }

    public AIBehaviour EnsureGoodGenericDispositionOrLocalSearchReturnBehaviour(DispositionOptions.Disposition fallbackDisposition, LocalSearch.Duration localSearchDuration, MovingEntity entityToSearchTowards = null)
    {
        // Calls go through StackParent.dispositionBehaviour rather than this instance. A local
        // search is built only when, after the fix-up, the current disposition differs from the
        // fallback; a LocalSearch already running just gets its duration refreshed, and null is
        // returned then and when initialisation fails.
        StackParent.dispositionBehaviour.EnsureGoodGenericDisposition(fallbackDisposition);
        if (StackParent.dispositionBehaviour.GetCurrentDisposition() != fallbackDisposition)
        {
            // we were already doing LocalSearch
            if (StackParent.CurrentBehaviourIsType<LocalSearch>())
            {
                ((LocalSearch)StackParent.CurrentBehaviour()).UpdateDuration(LocalSearch.DurationTime(localSearchDuration));
            }
            else
            {
                LocalSearch.Plan plan = null;

                // The plan heads for the entity's position only when an entity is given and is not
                // trackable in any alcove; otherwise the AI searches its room unguided.
                if (entityToSearchTowards != null && !ShadowVolume.TrackableInAnyAlcove(entityToSearchTowards))
                {
                    // if we see something in an alcove it's more important to search the alcove
                    // then to investigate the entity
                    plan = new LocalSearch.InitialPositionPlan(new LocalSearch.GoToPointData(entityToSearchTowards.transform.position), entityToSearchTowards);
                }
                else
                {
                    plan = new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(AIObj));
                }

                LocalSearch searchBehaviour = CreateInstance<LocalSearch>();
                if (searchBehaviour.InitCheckReturnValue(plan, LocalSearch.DurationTime(localSearchDuration), false))
                {
                    return searchBehaviour;
                }
                else
                {
                    Destroy(searchBehaviour);
                }
            }
        }
        return null;
    }

    private void DispositionBehaviourReplaced(AIBehaviour originalBehaviour, AIBehaviour replacementBehaviour)
    {
        // Replacements of other behaviours are ignored; for the tracked child the id moves to the
        // replacement and the handler subscribes again, so any number of successive replacements
        // stay tracked.
        if (originalBehaviour.UniqueId == m_currentDispositionBehaviourId)
        {
            m_currentDispositionBehaviourId = replacementBehaviour.UniqueId;
            replacementBehaviour.m_replacedBehaviourDelegate += DispositionBehaviourReplaced;
        }
    }

    public void RestoreOriginalDisposition()
    {
        // Has no effect when the original is already current, since SetDisposition ignores an
        // unchanged value.
        SetDisposition(m_dispositionOptions.m_disposition);
    }

    public void SetDisposition(DispositionOptions.Disposition disposition)
    {
        // An unchanged value does nothing, so the running child is not restarted; otherwise the
        // tracked child is killed and the flag set so a new child follows.
        if (m_currentDisposition != disposition)
        {
            m_currentDisposition = disposition;
            if (disposition == DispositionOptions.Disposition.SearchMap)
                m_dispositionOptions.DoneMoveToBackupLocation = true;
            StackParent.Kill(m_currentDispositionBehaviourId);
            m_newDispositionBehaviourNeeded = true;
        }
    }

    private void FallbackDisposition()
    {
        // Looks up the next step down, skipping Patrol when there is no patrol path; e.g.
        // SearchMap falls to Patrol, but without pathObj to Wander instead.
        DispositionOptions.Disposition fallback = DispositionFallbacks[m_currentDisposition];
        if (fallback == DispositionOptions.Disposition.Patrol && m_patrolOptions.pathObj == null)
        {
            fallback = DispositionFallbacks[DispositionOptions.Disposition.Patrol];
        }
        SetDisposition(fallback);
    }

    public override AIManager.MovementSpeed GetMovementSpeed()
    {
        return AIManager.MovementSpeed.WalkingSpeed;
    }
}
