/*
 * Drives a suspicious AI through the zone points of one zone after another, following routes that
 * a Plan hands out, until the plan runs out or the search time expires. ExecuteBehaviour advances
 * along the queued target nodes. When the queue empties, it asks GetPath for the next route, which
 * consults the plan and records each routed zone in m_searchedZones so later calls move on to
 * neighbouring zones. A team leader can hand its current zone point to a nearby teammate running
 * the same search, through flags set on the teammate's instance and cleared in ReachedTargetNode.
 * InitCheckReturnValue must run before the behaviour executes, since GetPath reads m_plan.
 */
using UnityEngine;
using System.Collections.Generic;
using static AI;
using TheSearchBlackboard;
using TheSearchNodeVariables;

public class LocalSearch : AIBehaviour
{
    /// <summary>
    /// Signature for the listeners in ZonePointCheckedCallbacks, which are told about each zone
    /// point the AI reaches.
    /// </summary>
    public delegate void ZonePointCheckedDelegate(ZonePoint zonePoint);

    /// <summary>
    /// DurationTime maps these by ordinal to 5, 10 and 15 seconds, so the member order must match
    /// that table.
    /// </summary>
    public enum Duration
    {
        Short,
        Normal,
        Long
    };

    /// <summary>
    /// Tells GetPath what to do next: route through a zone, walk to a fixed point, or return null
    /// so the search ends.
    /// </summary>
    public enum PlanType
    {
        SearchRoom,
        GoToPoint,
        Kill
    }

    /// <summary>
    /// Start conditions for routing through a zone: the position the route is measured from, the
    /// direction the AI is assumed to face, and optionally the zone and zone point to begin at,
    /// where -1 means not chosen.
    /// </summary>
    public class SearchRoomData
    {
        public SearchRoomData(MovingEntity entity)
        {
            Entity = entity;
            SetToEntityPositionAndOrientation();
        }

        public SearchRoomData(MovingEntity entity, Vector3 referencePosition, Vector3 referenceForwards, int startingZone = -1, int startingZonePoint = -1)
        {
            Entity = entity;
            ReferencePosition = referencePosition;
            ReferenceForwards = referenceForwards;
            // -1 falls back to the zone the entity was last in, which may itself be -1, in which
            // case GetPath picks the closest zone.
            StartingZone = (startingZone != -1) ? startingZone : entity.lastZone;
            StartingZonePoint = startingZonePoint;
        }

        /// <summary>
        /// Re-bases the search on the entity's current position and facing, and clears the chosen
        /// zone point so the route may start anywhere.
        /// </summary>
        public void SetToEntityPositionAndOrientation()
        {
            ReferencePosition = Entity.transform.position;
            ReferenceForwards = Entity.transform.forward;
            StartingZone = Entity.lastZone;
            StartingZonePoint = -1;
        }

        public MovingEntity Entity { get; private set; }

        public Vector3 ReferencePosition { get; set; }
        public Vector3 ReferenceForwards { get; set; }
        public int StartingZone { get; set; }
        public int StartingZonePoint { get; set; }
    }

    public class GoToPointData
    {
        public GoToPointData(Vector3 position)
        {
            Position = position;
        }

        public Vector3 Position { get; set; }
    }

    /// <summary>
    /// GetPath calls GetPlanType first and then the matching data getter, and a getter may change
    /// plan state, so each call pair consumes one step.
    /// </summary>
    public abstract class Plan
    {
        public abstract PlanType GetPlanType();

        public abstract SearchRoomData GetSearchRoomData();
        public abstract GoToPointData GetGoToPointData();
    }

    /// <summary>
    /// Searches rooms one after another with no fixed target and reports Kill once the room limit
    /// is reached. The count rises in GetSearchRoomData, not in GetPlanType, so with a limit of 2
    /// the types read SearchRoom, SearchRoom, Kill, given one data fetch after each SearchRoom.
    /// </summary>
    public class UnguidedPlan : Plan
    {
        SearchRoomData m_data;
        int m_maxNumberOfRooms;

        int m_roomCount;

        public UnguidedPlan(SearchRoomData data, int maxNumberOfRooms = int.MaxValue)
        {
            m_data = data;
            m_maxNumberOfRooms = maxNumberOfRooms;

            m_roomCount = 0;
        }

        public override PlanType GetPlanType()
        {
            return (m_roomCount < m_maxNumberOfRooms) ? PlanType.SearchRoom : PlanType.Kill;
        }

        public override SearchRoomData GetSearchRoomData()
        {
            // The first fetch returns the data as given, and every later fetch re-bases it on the
            // entity's current pose, so each new room starts from where the previous one ended.
            if (m_roomCount++ > 0)
            {
                m_data.SetToEntityPositionAndOrientation();
            }

            return m_data;
        }

        public override GoToPointData GetGoToPointData()
        {
            return null;
        }
    }

    /// <summary>
    /// Walks to a given point first, then continues as an UnguidedPlan seeded at that point.
    /// GetPlanType reports GoToPoint once and delegates to the inner plan after that.
    /// </summary>
    public class InitialPositionPlan : Plan
    {
        GoToPointData m_data;
        UnguidedPlan m_unguidedPlan;

        bool m_first;

        public InitialPositionPlan(GoToPointData data, MovingEntity entity, int maxNumberOfRooms = int.MaxValue)
        {
            m_data = data;

            // Work out which zone and zone point we need to be currently in relative
            // to guarantee that the first step is at least visible
            int startingZone = -1;
            int startingZonePoint = -1;
            Vector3 referenceForwards = entity.transform.forward;
            {
                ZoneManager zoneManager = ZoneManager.Instance;

                // First work out which zone we're probably in
                startingZone = zoneManager.GetZoneForPosition(m_data.Position);
                if (startingZone == -1)
                {
                    // If the position we've been given is not in a zone, we should
                    // pick the closest zone to it (as it will be close by, considering
                    // the stopping distance
                    startingZone = zoneManager.GetClosestZone(m_data.Position, 2.0f, 10.0f);

                    // The closest zone is the one the AI already occupies. If the point lies
                    // within 1 unit of that zone's nearest door, the first zone behind the door
                    // with a different index is taken instead.
                    if (startingZone == entity.lastZone && entity is AI)
                    {
                        Zone zone = zoneManager.GetZone(startingZone);

                        int closestZoneDoor = zone.GetClosestZoneDoorAsCrowFlies(m_data.Position);
                        ZoneDoor zoneDoor = zone.GetZoneDoor(closestZoneDoor);
                        if ((zoneDoor.GetZoneDoorPosition() - m_data.Position).sqrMagnitude <= kCloseToDoorSqrDist) // If closest zone door is current zone door
                        {
                            // The doors are distance sorted, so the break keeps the nearest other
                            // zone.
                            for (int door = 0, numGlobalDoors = zoneDoor.GetNumGlobalDoors(); door < numGlobalDoors; ++door)
                            {
                                ZoneDoor.OtherDoor otherDoor = zoneDoor.GetDistanceSortedGlobalDoor(door);
                                if (otherDoor.m_zoneIndex != startingZone)
                                {
                                    startingZone = otherDoor.m_zoneIndex;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Now work out which zone point we will likely come from and generate a
                // suitable forwards vector from that
                if (startingZone != -1)
                {
                    Zone zone = zoneManager.GetZone(startingZone);
                    startingZonePoint = zone.GetClosestZonePointAsCrowFlies(m_data.Position);
                    if (startingZonePoint != -1)
                    {
                        ZonePoint zonePoint = zone.GetZonePoint(startingZonePoint);
                        // Faces from the target point toward its nearest zone point, so the first
                        // zone point of the later room search lies ahead of the AI when it
                        // arrives.
                        referenceForwards = (zonePoint.GetZonePointPosition() - m_data.Position).normalized;
                    }
                }
            }

            // The room search is seeded at the target point, not at the entity's current pose.
            m_unguidedPlan = new UnguidedPlan(new SearchRoomData(entity, m_data.Position, referenceForwards, startingZone, startingZonePoint), maxNumberOfRooms);
            m_first = true;
        }

        public override PlanType GetPlanType()
        {
            if (m_first)
            {
                m_first = false;
                return PlanType.GoToPoint;
            }
            
            return m_unguidedPlan.GetPlanType();
        }

        public override SearchRoomData GetSearchRoomData()
        {
            return m_unguidedPlan.GetSearchRoomData();
        }

        public override GoToPointData GetGoToPointData()
        {
            return m_data;
        }
    }

    /// <summary>
    /// A teammate within 3 units (compared squared) can take over the leader's current zone point.
    /// </summary>
    private const float kMinSqrDistToDelegate = 3.0f * 3.0f;
    /// <summary>
    /// 1 unit, squared, for treating a point as standing at a zone door.
    /// </summary>
    private const float kCloseToDoorSqrDist = 1.0f * 1.0f;
    /// <summary>
    /// Serves both as the stopping distance and as the widest look-ahead passed to
    /// IsAlmostAtStoppingDistance.
    /// </summary>
    private const float kMaxLookAheadDistance = 1.5f;

    /// <summary>
    /// Seconds accumulated in ExecuteBehaviour, and the total at which the search gives up;
    /// UpdateDuration sets the total relative to the elapsed time.
    /// </summary>
    float m_timeSearching = 0.0f;
    float m_timeToSearch = 0.0f;

    Plan m_plan;

    /// <summary>
    /// The leader flag enables CheckDelegateCurrentSearchTarget. m_alreadyDelegatedSearchPoint
    /// blocks a second hand-off until the next node is reached, and m_skipToNextNodeAfterDelegation
    /// asks ExecuteBehaviour to drop the current node. m_delegatedToForCurrentNode is set on a
    /// teammate's instance when it takes the point, and it turns into
    /// m_skipToNextNodeIfAlreadyChecked when that teammate reaches the point.
    /// </summary>
    bool m_teamSearchLeader = false;
    bool m_alreadyDelegatedSearchPoint = false;
    bool m_skipToNextNodeAfterDelegation = false;
    bool m_skipToNextNodeIfAlreadyChecked = false;
    bool m_delegatedToForCurrentNode = false;

    public ZonePointCheckedDelegate ZonePointCheckedCallbacks;

    /// <summary>
    /// Zones already routed through; GetPath passes over them when it chooses a zone.
    /// </summary>
    HashSet<int> m_searchedZones = new HashSet<int>();

    /// <summary>
    /// A path fetched from GetPath but not yet started because the AI was still too far from its
    /// current node. It is kept for reuse on the next frame, since each GetPath call advances the
    /// plan and marks a zone searched.
    /// </summary>
    INode m_pendingPath = null;

    public LocalSearch() : base(Type.LocalSearch)
    { }

    protected override float StoppingDistance()
    {
        return kMaxLookAheadDistance;
    }

    public override bool ShouldHeadLookAround()
    {
        return !m_SetDistractedAnim && !HeadLookOverrideAnimationActive();
    }

    public override VisionConeType GetVisionConeType()
    {
        return VisionConeType.Interested;
    }

    public override eBehaviourIndicator BehaviourIndicator
    {
        get
        {
            return eBehaviourIndicator.Search;
        }
    }

    public override void Start()
    {
        base.Start();

        m_timeSearching = 0.0f;
    }

    public static float DurationTime(Duration duration)
    {
        float[] kDurationTime = { 5.0f, 10.0f, 15.0f };
        return kDurationTime[(int)duration];
    }

    /// <summary>
    /// Sets the plan, duration and leader role, then loads the first route. Returns false when the
    /// plan yields no path. Elapsed time is not reset here, because Start does that.
    /// </summary>
    public bool InitCheckReturnValue(Plan plan, float duration, bool teamSearchLeader = false)
    {
        m_plan = plan;
        m_timeToSearch = duration;
        m_teamSearchLeader = teamSearchLeader;

        INode path = GetPath();
        if (path != null)
        {
            PopulateTargetNodeList(path, true, int.MaxValue);
        }
        else
        {
            return false;
        }

        return true;
    }

    public void UpdateDuration(float duration)
    {
        // The deadline becomes duration seconds from now: after 8 seconds of searching, a duration
        // of 10 sets the total to 18.
        m_timeToSearch = duration + m_timeSearching;
    }

    public override StateOfMind GetStateOfMind()
    {
        return StateOfMind.Suspicious;
    }

    public override bool CanBeAddedToStack()
    {
        // Refused while a guard or reinforcement behaviour sits in the same stack.
        if (StackParent.BehaviourTypeInStack<GuardPersonBehaviour>() || StackParent.BehaviourTypeInStack<ReinforcementGuardBehaviour>())
        {
            return false;
        }

        return base.CanBeAddedToStack();
    }

    public override void TopOfStack()
    {
        // Paired with SearchBehaviourEnded in Destroying.
        m_aiDirector.SearchBehaviourStarted(AIObj);

        base.TopOfStack();

        AIObj.AIThreatEventCache.ShouldSearchAfterReporting = false;
    }

    protected override VOManager.VO GetBehaviourStartedVO()
    {
        return VOManager.VO.SearchStartSuspicious;
    }

    public override AIManager.MovementSpeed GetMovementSpeed()
    {
        return AIManager.MovementSpeed.InvestigatingSpeed;
    }

    public override RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
    {
        // The gun is held low unless m_SetDistractedAnim is set, in which case it is not raised at
        // all.
        if (!m_SetDistractedAnim)
        {
            return RaiseGunType.RaiseGunLow;
        }
        else
        {
            return RaiseGunType.None;
        }
    }

    public override void LeavingTopOfStack()
    {
        base.LeavingTopOfStack();

        // The search survives being covered only by ReportThreats or InteractingWithAI; any other
        // behaviour on top ends it.
        if (!OKConcurrentBehaviour())
        {
            KillSelf();
        }
    }

    bool OKConcurrentBehaviour()
    {
        return StackParent.CurrentBehaviourIsType<ReportThreats>() || StackParent.CurrentBehaviourIsType<InteractingWithAI>();
    }    

    public override void UpdateBehaviour(UpdateTime updateTime)
    {
        base.UpdateBehaviour(updateTime);

        // Applies the same rule as LeavingTopOfStack on every update while this search is not on
        // top.
        if (ReferenceEquals(StackParent.CurrentBehaviour(), this) == false && !OKConcurrentBehaviour())
        {
            KillSelf();
        }
    }

    float CalculateLookAheadDistance(INode nextNode)
    {
        // This function ensures that the look ahead distance is approximately large enough to
        // see around corners.
        // E.g.
        //
        // ############
        // ############
        //     / ^
        //    /     
        //   / ^    
        // ##########
        // ############
        //
        // This is required to ensure the ai looks around doors etc.
        // If we look direcly behind us (think u-turn), we set the look ahead distance to 0
        // as there will be no corner we need to look around.        

        Vector3 currentTargetPosition = targetNode.GetTargetPosition();
        Vector3 nextTargetPosition = nextNode.GetTargetPosition();
        Vector3 normalisedForward = (nextTargetPosition - currentTargetPosition).normalized;

        Vector3 normalisedVectorToTarget = (currentTargetPosition - AIObj.transform.position).normalized;

        // A dot product at or below -0.5 means the turn at the current node is at least 120
        // degrees. For an AI heading east to the node whose next node lies back west, forward is
        // (-1,0,0), to-target is (1,0,0) and the dot is -1, so 0 is returned.
        bool directlyBehind = Vector3.Dot(normalisedForward, normalisedVectorToTarget) <= -0.5f;
        if (directlyBehind)
        {
            return 0.0f;
        }

        return kMaxLookAheadDistance;
    }
    
    /// <summary>
    /// Each frame, unless it is waiting on the give-up animation, this advances along or refills
    /// the route, handles hand-offs, extends or ends the search time, and queues threat reporting.
    /// Once the give-up animation has finished, the search removes itself.
    /// </summary>
    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        base.ExecuteBehaviour(updateTime);

        if (!m_WaitingForAnimationKill)
        {
            bool aborting = false;
            // This is the widest look-ahead check. The tighter per-corner look-ahead below must
            // also pass before the node counts as reached.
            if (IsAlmostAtStoppingDistance(targetPos, kMaxLookAheadDistance))
            {
                if (HasQueuedTargetNode())
                {
                    // Check if we need to even go to this node, lookahead kind of thing
                    // Use a minimum lookahead distance as we can be clever with the path positions

                    PathDirection nextPathDir = PathDirection.Forwards;
                    // The look-ahead depends on the turn from this node to the one after it.
                    INode nextNode = targetNode.GetNextNode(PathDirection.Forwards, out nextPathDir);
                    float lookAheadDistance = CalculateLookAheadDistance(nextNode);

                    if (IsAlmostAtStoppingDistance(targetPos, lookAheadDistance))
                    {
                        ReachedTargetNode();
                        if (!SelectNextTargetNode())
                        {
                            Debug.LogError("This should not be possible as we have been told that there is a queued node");
                            aborting = true;
                        }
                    }
                }
                else
                {
                    // A path held back from an earlier frame is reused, because calling GetPath
                    // again would consume another plan step.
                    INode path = m_pendingPath != null ? m_pendingPath : GetPath();
                    m_pendingPath = null;
                    if (path != null)
                    {
                        float lookAheadDistance = CalculateLookAheadDistance(path);
                        if (IsAlmostAtStoppingDistance(targetPos, lookAheadDistance))
                        {
                            ReachedTargetNode();
                            PopulateTargetNodeList(path, false, int.MaxValue);
                        }
                        else
                        {
                            // The AI is still too far from the new route's first node for the
                            // look-ahead, so the path is kept for the next frame.
                            m_pendingPath = path;
                        }
                    }
                    else
                    {
                        // The plan is exhausted or no route could be built, so the last node is
                        // finished and the search ends.
                        ReachedTargetNode();
                        aborting = true;
                    }
                }
            }
            else
            {
                // While the AI is still away from its node, a leader may hand this zone point to a
                // teammate.
                CheckDelegateCurrentSearchTarget();
                // This AI was handed its last point by a leader. If the overlord already marks the
                // current target checked, that target is skipped as well.
                if (m_skipToNextNodeIfAlreadyChecked)
                {
                    m_skipToNextNodeIfAlreadyChecked = false;

                    ZonePointNode zonePointNode = targetNode as ZonePointNode;
                    if (zonePointNode != null)
                    {
                        ZonePoint zonePoint = zonePointNode.GetZonePoint();
                        if (zonePoint != null && m_searchOverlord.IsZonePointChecked(zonePoint.GetZoneIndex(), zonePoint.GetZonePointIndex()))
                        {
                            m_skipToNextNodeAfterDelegation = true;
                        }
                    }
                }

                // Drops the current node. Setting m_alreadyDelegatedSearchPoint then blocks
                // further hand-offs until ReachedTargetNode clears it.
                if (m_skipToNextNodeAfterDelegation)
                {
                    if (!SelectNextTargetNode())
                    {
                        Debug.LogError("This should not be possible as we have been told that there is a queued node");
                        aborting = true;
                    }

                    m_alreadyDelegatedSearchPoint = true;
                    m_skipToNextNodeAfterDelegation = false;
                }
            }

            m_timeSearching += updateTime.deltaTime;

            // With under 5 seconds left while the AI is inside a suspicious tracking volume, the
            // deadline is pushed to 10 seconds from now. This also happens after the deadline has
            // passed, so the time limit keeps being extended while the AI stays in such a volume.
            if (((m_timeToSearch - m_timeSearching) < DurationTime(Duration.Short)) && TrackingVolume<SuspiciousVolumeT>.TrackableInAnyVolume(AIObj) )
            {
                UpdateDuration(DurationTime(Duration.Normal));
            }
            else if (m_timeSearching >= m_timeToSearch && !AIObj.CheckingAlcove)
            {
                // The time is up. The search still continues if a SearchMap in the stack owns it
                // through a LocalSearchID equal to this UniqueId.
                SearchMap searchMap = StackParent.GetBehaviourOfType<SearchMap>();
                if (searchMap == null || searchMap.LocalSearchID != UniqueId)
                {
                    aborting = true;
                }
            }

            if (aborting)
            {
                // Under a SearchMap the search ends at once. Without one, it plays the give-up
                // animation first, and the final branch removes it once m_GiveUpAnimationFinished
                // is set.
                if (StackParent.BehaviourTypeInStack<SearchMap>())
                {
                    KillSelf();
                }
                else
                {
                    PlayGiveUpInvestigateAnimation(false);
                }
            }
            else
            {
                // check for threats to report before resuming a search activity if the history of
                // reported threats indicates that it should be reported
                if (AIObj.AIThreatEventCache.HasThreatsCanReportNow())
                {
                    // ReportThreats is one of the two behaviours this search tolerates above it,
                    // so the search is not killed while the report runs.
                    ReportThreats reportThreats = ScriptableObject.CreateInstance<ReportThreats>();
                    AIObj.BehaviourStack.AddToStackWithoutPreservation(reportThreats);
                }
            }
        }
        else if (m_GiveUpAnimationFinished)
        {
            KillSelf();
        }
    }

    public override void Destroying()
    {
        m_aiDirector.SearchBehaviourEnded(AIObj);

        // The end line plays only when the elapsed time reached the limit, not when the search
        // stopped earlier because the plan produced no path.
        if (m_timeSearching >= m_timeToSearch && AIObj.AIVO != null)
        {
            AIObj.AIVO.RequestPlayVO(VOManager.VO.SearchEndSuspicious);
        }

        base.Destroying();
    }

    /// <summary>
    /// Turns the plan's next step into the head node of a route, or null on Kill or when no route
    /// can be built. GoToPoint yields one node at the target. If that position cannot be set, it
    /// falls back to a room search using the plan's room data.
    /// </summary>
    INode GetPath()
    {
        // Returns null if we have finished our plan
        switch (m_plan.GetPlanType())
        {
            case PlanType.SearchRoom:
                {
                    SearchRoomData data = m_plan.GetSearchRoomData();
                    return GetPath(data.ReferencePosition, data.ReferenceForwards, data.StartingZone, data.StartingZonePoint);
                }
            case PlanType.GoToPoint:
                {
                    SimpleNode targetNode = new SimpleNode();
                    {
                        if (targetNode.SetTargetPositionCheckReturnValue(m_plan.GetGoToPointData().Position, true))
                        {
                            return targetNode;
                        }
                        else
                        {
                            // We failed, just go get the path as if we are a search without a target point
                            SearchRoomData data = m_plan.GetSearchRoomData();
                            if (data != null)
                            {
                                return GetPath(data.ReferencePosition, data.ReferenceForwards, data.StartingZone, data.StartingZonePoint);
                            }
                        }
                    }
                    break;
                }
            case PlanType.Kill:
                break;
        }

        return null;
    }

    /// <summary>
    /// Runs as each node is reached. It re-enables hand-offs, arms the already-checked skip on an
    /// AI that was handed this point, and notifies listeners when the node is a zone point.
    /// </summary>
    void ReachedTargetNode()
    {
        m_alreadyDelegatedSearchPoint = false;

        if (m_delegatedToForCurrentNode)
        {
            m_skipToNextNodeIfAlreadyChecked = true;
            m_delegatedToForCurrentNode = false;
        }

        if (ZonePointCheckedCallbacks != null)
        {
            ZonePointNode zonePointNode = targetNode as ZonePointNode;
            if (zonePointNode != null)
            {
                ZonePointCheckedCallbacks(zonePointNode.GetZonePoint());
            }
        }
    }

    /// <summary>
    /// Builds a linked route of ZonePointNodes through one zone. If the starting zone is inactive,
    /// empty or already searched, the nearest door from it leads to the first usable zone behind
    /// it. Returns null when no zone or door is found or the route is empty. A non-empty route
    /// marks its zone searched.
    /// </summary>
    INode GetPath(Vector3 referencePosition, Vector3 referenceForwards, int startingZone, int startingZonePoint)
    {
        ZoneManager zoneManager = ZoneManager.Instance;

        if (startingZone == -1)
        {
            startingZone = zoneManager.GetClosestZone(referencePosition, 2.0f, 10.0f);
        }
        
        if (startingZone == -1)
        {
            Debug.LogWarning("Stopping local search as we do not have a zone to search in");

            return null;
        }

        Zone zone = zoneManager.GetZone(startingZone);
        if (!zone.active || zone.GetNumZonePoints() == 0 || m_searchedZones.Contains(startingZone))
        {
            // The nearest door of this zone is preferred; if the zone has none, the nearest door
            // anywhere is used.
            ZoneDoor zoneDoor = null;
            int index = zone.GetClosestZoneDoorAsCrowFlies(referencePosition);
            if (index != -1)
            {
                zoneDoor = zone.GetZoneDoor(index);
            }
            else
            {
                zoneDoor = zoneManager.GetClosestZoneDoor(referencePosition);
            }

            if (zoneDoor == null)
            {
                Debug.LogWarning("Stopping local search as our zone has no doors");

                return null;
            }

            foreach (ZoneDoor.OtherDoor otherDoor in zoneDoor.DistanceSortedGlobalDoors())
            {
                Zone otherZone = zoneManager.GetZone(otherDoor.m_zoneIndex);
                if (otherZone.active && otherZone.GetNumZonePoints() > 0 && !m_searchedZones.Contains(otherDoor.m_zoneIndex))
                {
                    startingZone = otherDoor.m_zoneIndex;
                    zone = otherZone;
                    // The given zone point belongs to the old zone, so the route may start
                    // anywhere in the new one.
                    startingZonePoint = -1;
                    break;
                }
            }
        }

        int[] route = zone.GetRouteThroughZonePoints_MinimiseTurning(referencePosition, referenceForwards, startingZonePoint);

        int numRoutePoints = route.Length;
        if (numRoutePoints > 0)
        {
            INode path = null;

            if (numRoutePoints == 1)
            {
                ZonePoint zonePoint = zone.GetZonePoint(route[0]);
                ZonePointNode zonePointNode = new ZonePointNode();
                // A single point gets no facing and no successor.
                zonePointNode.Init(zonePoint, Quaternion.identity, null);
                path = zonePointNode;
            }
            else
            {
                // Needs to go backwards so that forwards vectors can be automagically set
                for (int i = numRoutePoints - 1; i >= 0; --i)
                {
                    ZonePoint zonePoint = zone.GetZonePoint(route[i]);
                    Vector3 position = zonePoint.GetZonePointPosition();

                    ZonePointNode zonePointNode = new ZonePointNode();
                    // Each node faces its successor, which was built in the previous iteration.
                    // The final point is built first, has no successor, and faces onward from the
                    // point before it, so route[i - 1] is read only at the last index, which is at
                    // least 1 here. For route [a, b, c]: c faces along b to c, b faces c, a faces
                    // b, and a is returned.
                    Quaternion rotation = path != null ? Quaternion.LookRotation(path.GetTargetPosition() - position) : Quaternion.LookRotation(position - zone.GetZonePoint(route[i - 1]).GetZonePointPosition());
                    zonePointNode.Init(zonePoint, rotation, path);
                    path = zonePointNode;                    
                }
            }

            // The zone is recorded only when a route exists, so a zone that produced an empty
            // route can be tried again.
            m_searchedZones.Add(startingZone);
            return path;
        }

        return null;
    }
    
    /// <summary>
    /// True if any node after index 0 in m_targetNodes is a zone point that the search overlord has
    /// not marked checked. Nodes of other types are ignored.
    /// </summary>
    bool HasUncheckedQueuedTargetNode()
    {
        for (int i = 1, numTargetNodes = m_targetNodes.Count; i < numTargetNodes; ++i)
        {
            ZonePointNode zonePointNode = m_targetNodes[i] as ZonePointNode;
            if (zonePointNode != null)
            {
                ZonePoint zonePoint = zonePointNode.GetZonePoint();
                if (!m_searchOverlord.IsZonePointChecked(zonePoint.GetZoneIndex(), zonePoint.GetZonePointIndex()))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Acts only for the leader, once per node, and only when an unchecked point is left to move on
    /// to. Candidates are the other AI assigned to this zone within 3 units whose current behaviour
    /// is a LocalSearch aimed at the same ZonePoint instance. The first candidate takes over the
    /// point and the leader skips ahead. Each further candidate skips ahead itself if it has a
    /// queued node, leaving one AI to check the point.
    /// </summary>
    void CheckDelegateCurrentSearchTarget()
    {
        bool currentZoneDelegated = false;

        if (m_teamSearchLeader && !m_alreadyDelegatedSearchPoint && HasUncheckedQueuedTargetNode())
        {
            ZonePointNode zonePointNode = targetNode as ZonePointNode;
            if (zonePointNode != null)
            {
                ZonePoint zonePoint = zonePointNode.GetZonePoint();
                if (zonePoint != null)
                {
                    List<AI> searchTeam = m_searchOverlord.GetAIAssignedToZone(zonePoint.GetZoneIndex());
                    if (searchTeam != null)
                    {
                        foreach (AI searchMate in searchTeam)
                        {
                            if (ReferenceEquals(searchMate, AIObj))
                            {
                                continue;
                            }

                            if ((searchMate.transform.position - AIObj.transform.position).sqrMagnitude <= kMinSqrDistToDelegate)
                            {
                                if (searchMate.BehaviourStack.CurrentBehaviourIsType<LocalSearch>())
                                {
                                    LocalSearch searchMateLocalSearch = (LocalSearch)searchMate.BehaviourStack.CurrentBehaviour();

                                    ZonePointNode otherZonePointNode = searchMateLocalSearch.targetNode as ZonePointNode;
                                    if (otherZonePointNode != null && ReferenceEquals(otherZonePointNode.GetZonePoint(), zonePoint))
                                    {
                                        if (!currentZoneDelegated)
                                        {
                                            currentZoneDelegated = true;
                                            searchMateLocalSearch.m_delegatedToForCurrentNode = true;
                                            m_skipToNextNodeAfterDelegation = true;
                                        }
                                        else if (searchMateLocalSearch.HasQueuedTargetNode())
                                        {
                                            searchMateLocalSearch.m_skipToNextNodeAfterDelegation = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("AI is team leader on Local Search, but isn't assigned to a zone in Search Overlord", AIObj);
                    }                    
                }
            }
        }
    }
}
