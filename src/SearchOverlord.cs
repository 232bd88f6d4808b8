/*
 * Coordinates AI search teams over the zone graph held by ZoneManager. AddAIToSearch and
 * reassignments go through AssignAIToSearchZone, which picks a reachable unchecked zone near a
 * player's last known position, records the team in m_zoneAssignments and seeds
 * m_uncheckedSearchZonePoints with every point of that zone. ZonePointCheckedCallback strikes
 * points off. When a zone's set empties, SearchZoneChecked marks the zone checked and sends the
 * same team onward, while RemoveAIFromSearch drops AI and empty teams. All update flags return
 * false, so work happens only inside these calls, and m_zoneManager is set only once the level
 * reports Loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;  // used for the First() Extension Method
using Lockstep;
using UnityEngine;
using Dev.WithYourFriends.Utils;

public class SearchOverlord : GenericDeterministicUpdateObject, ILevelState
{
    /// <summary>
    /// Caps how many eligible zones GetZoneDoorsCouldSearch collects before the one nearest the
    /// player is picked.
    /// </summary>
    private const int m_numberOfPossibleSearchZonesToConsider = 3;
    /// <summary>
    /// Upper bound on AI per zone, used when choosing zones and in GetMaxNumSearchersToEnterZone.
    /// </summary>
    private const int m_maxTeamSize = 3;

    private const float m_zoneEdgeLengthPerSearcher = 10f; /// We want to have one AI for every 10 Meters of an edge of the zone we're going to search
    /// <summary>
    /// Added to a squared distance when the last known position's layer differs from the AI's
    /// layer.
    /// </summary>
    private const float m_differentFloorSearchWeighting = 100.0f;
    /// <summary>
    /// This is a squared value, so the minimum search radius around the player is 20 units.
    /// </summary>
    private const float m_maxSquareDistanceFromPlayerToSearch = 400f;

    /// <summary>
    /// Zones already fully searched; CouldChooseSearchZone rejects them until
    /// RemoveZonesFromChecked takes them out.
    /// </summary>
    private HashSet<int> m_checkedSearchZoneIDs = new HashSet<int>();
    private UserManager m_userManager;
    private LastKnownPositionManager m_lastKnownPositionManager;
    /// <summary>
    /// Maps a zone index to its zone point indices not yet checked. An entry is created when the
    /// zone first gets a team and is removed when its points run out or its team empties.
    /// </summary>
    private Dictionary<int, HashSet<int>> m_uncheckedSearchZonePoints = new Dictionary<int, HashSet<int>>();
    private DebugOverlays m_debugOverlays;
    private LevelEdges m_aiLevelEdges; // the Bounding Box of the level Based around the AI's NavMesh.

    /// <summary>
    /// Records which player each searching AI hunts; it is read back so that a reassigned team
    /// keeps the same target.
    /// </summary>
    private Dictionary<AI, UserManager.PlayerNumber> m_aiSearchingForPlayers = new Dictionary<AI, UserManager.PlayerNumber>();
    /// <summary>
    /// Maps a zone index to its team; the stored list is the group list given to
    /// AssignAIToSearchZone, not a copy.
    /// </summary>
    private Dictionary<int, List<AI>> m_zoneAssignments = new Dictionary<int, List<AI>>();
    private ZoneManager m_zoneManager;
    public bool m_drawSearchAssignments;

    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        // The zone manager is cached only on Loaded, and every assignment path depends on it.
        if (state == LevelData.LevelLoadState.Loaded)
        {
            m_aiLevelEdges = NavMeshLoader.AILevelEdges;
            if (m_aiLevelEdges == null)
            {
                Debug.LogError("Missing LevelEdges (AI)", this);
            }

            m_zoneManager = ZoneManager.Instance;
        }
    }

    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return false; }
    }

    public Dictionary<int, List<AI>> DebugZoneAssignments
    {
        // Returns the live dictionary, so callers see, and can alter, the current assignments.
        get { return m_zoneAssignments; }
    }

    public bool AnyAISearching { get { return m_aiSearchingForPlayers.Count > 0; } }

    protected override void Start()
    {
        base.Start();

        m_userManager = UserManager.Instance;

        m_lastKnownPositionManager = (LastKnownPositionManager)GameLogic.LastKnownPositionManager;
        m_debugOverlays = FindObjectOfType<DebugOverlays>();
    }

    public void AddAIToSearch(AI ai)
    {
        UserManager.PlayerNumber playerNumber = NearestLastKnownPlayerNumber(ai);
        // A single-AI group, so AssignAIToSearchZone may add it to an existing team that is below
        // m_maxTeamSize.
        AssignAIToSearchZone(new List<AI> { ai }, playerNumber);
    }

    public void RemoveAIFromSearch(AI ai)
    {
        int aiZoneAssignment = -1;
        // Only the first team found to contain the AI is changed.
        foreach (KeyValuePair<int, List<AI>> kvp in m_zoneAssignments)
        {
            if (kvp.Value.Contains(ai))
            {
                kvp.Value.Remove(ai);
                aiZoneAssignment = kvp.Key;
                break;
            }
        }

        // An emptied team frees its zone and its unchecked point set, but the zone is not marked
        // checked, so it can be chosen again.
        if (aiZoneAssignment != -1 && m_zoneAssignments[aiZoneAssignment].Count == 0)
        {
            m_zoneAssignments.Remove(aiZoneAssignment);
            m_uncheckedSearchZonePoints.Remove(aiZoneAssignment);
        }

        m_aiSearchingForPlayers.Remove(ai);
    }

    public void SearchZoneChecked(ZonePoint zonePoint)
    {
        int zoneID = zonePoint.GetZoneIndex();
        // Marking the zone checked first keeps it out of the reassignment below.
        m_checkedSearchZoneIDs.Add(zoneID);
        m_uncheckedSearchZonePoints.Remove(zoneID);

        List<AI> searchingAI;

        if (m_zoneAssignments.TryGetValue(zoneID, out searchingAI))
        {
            // The assignment is dropped before reassigning, and the same list becomes the new
            // group. The lead AI's recorded player keeps the team on its target, and the checked
            // zone point becomes the start position for the next choice.
            m_zoneAssignments.Remove(zoneID);
            if (searchingAI.Count > 0)
            {
                UserManager.PlayerNumber playerNumber = UserManager.PlayerNumber.Invalid;
                AI leadAI = GetLeadAI(searchingAI);
                leadAI.AIVO.RequestPlayVO(VOManager.VO.AreaClear);

                if (m_aiSearchingForPlayers.TryGetValue(leadAI, out playerNumber))
                {
                    AssignAIToSearchZone(searchingAI, playerNumber, zonePoint);
                }
                else
                {
                    Debug.LogError("Trying to reassign search team and leader doesn't have a recorded player to search for.");
                }
            }
            else
            {
                Debug.LogError("SearchOverlord retrieved Zone assignment with no AI assigned.");
            }
        }
        else
        {
            Debug.LogError("Search Overlord told about zone point being checked for unassigned Zone.");
        }
    }

    private Vector3 GetPlayerLastKnownPosition(UserManager.PlayerNumber playerNumber)
    {
        // Falls back to the player's live position when no last known position exists.
        GameObject playerGO = m_userManager.GetPlayer(playerNumber, false).PlayerGO;
        LastKnownPosition playerLastKnownPosition = m_lastKnownPositionManager.GetLastKnownPosition(null, playerGO);
        if (playerLastKnownPosition != null)
            return playerLastKnownPosition.GetPosition();
        else
            return playerGO.transform.position;
    }

    private UserManager.PlayerNumber NearestLastKnownPlayerNumber(AI ai)
    {
        // Keeps the smallest penalised squared distance from the AI to each player's last known
        // position. Players without one are ignored, and P1 is returned when no player has one.
        float nearestDistance = float.MaxValue;
        UserManager.PlayerNumber nearestLastKnownPlayerNumber = UserManager.PlayerNumber.P1;

        foreach (UserManager.Player player in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
        {
            LastKnownPosition lastKnownPlayerPosition = m_lastKnownPositionManager.GetLastKnownPosition(null, player.PlayerGO);

            if (lastKnownPlayerPosition != null)
            {
                float distance = (lastKnownPlayerPosition.GetPosition() - ai.transform.position).sqrMagnitude;
                // For example, a squared distance of 36 on another layer scores 136 and loses to
                // 100 on the AI's own layer.
                if (lastKnownPlayerPosition.GetLayer() != ai.gameObject.layer)
                {
                    distance += m_differentFloorSearchWeighting;
                }

                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestLastKnownPlayerNumber = player.PlayerNumber;
                }
            }
        }

        return nearestLastKnownPlayerNumber;
    }

    private AI GetLeadAI(List<AI> aiGroup)
    {
        // Defaults to the first member. A type4 member whose SearchMap reports IsTeamLeader wins
        // outright; otherwise the last type4 member seen wins. An empty group yields null.
        AI leadAI = null;

        if (aiGroup.Count > 0)
        {
            leadAI = aiGroup[0];

            AI nonGuardWithIncapacitatedGuardAI = null;
            AI nonGuardAI = null;

            foreach (AI member in aiGroup)
            {
                if (member.ClassType.StartingType == ClassType.type.type4)
                {
                    SearchMap searchMap = member.BehaviourStack.GetBehaviourOfType<SearchMap>();
                    if (searchMap != null && searchMap.IsTeamLeader)
                    {
                        nonGuardWithIncapacitatedGuardAI = member;
                        break;
                    }
                    else
                    {
                        nonGuardAI = member;
                    }
                }
            }

            if (nonGuardWithIncapacitatedGuardAI != null)
            {
                leadAI = nonGuardWithIncapacitatedGuardAI;
            }
            else if (nonGuardAI != null)
            {
                leadAI = nonGuardAI;
            }
        }

        return leadAI;
    }

    private void AssignAIToSearchZone(List<AI> aiGroup, UserManager.PlayerNumber playerNumber, ZonePoint lastCheckedZonePoint = null)
    {
        if (aiGroup.Count == 0)
            return;

        AI ai = GetLeadAI(aiGroup);
        // The set includes the zone of the lead's nearest door, so a count of 1 means no other
        // zone is in range.
        HashSet<int> reachableZonesInRange = GetReachableZonesInRangeForAI(ai, playerNumber);
        
        if (reachableZonesInRange.Count <= 1)
        {
            // There are NO unchecked near zones, but there might be near zones for a different player, or
            // there might be *NO* unchecked near zones.

            // Test every player incase the one we were given has all near zones checked,
            // but a different player has near zones available.
            // NOTE: I am using the same criteria as GetReachableZonesInRangeForAI to determine
            // if we have more near zones, but if that function changes be careful of that change.

            int bestZoneCount = reachableZonesInRange.Count;
            UserManager.PlayerNumber bestPlayerNumber = playerNumber;

            HashSet<int>[] possibleSearchZoneLists = new HashSet<int>[4];
            // Tries player numbers 0 to 3 and keeps the one that yields the most zones; only a
            // strictly larger count replaces the given player, so ties keep it.
            for (int i = 0; i < 4; ++i)
            {
                // the list we got is the same as this one.
                // skip it because we want to know if we have NO near checks, 
                // for a different player not just if we have less near checks
                // for the same player
                if (i == (int)playerNumber) 
                {
                    possibleSearchZoneLists[i] = reachableZonesInRange;
                    continue;
                }

                possibleSearchZoneLists[i] = GetReachableZonesInRangeForAI(ai, (UserManager.PlayerNumber)i);

                if (possibleSearchZoneLists[i].Count > bestZoneCount)
                {
                    bestZoneCount = possibleSearchZoneLists[i].Count;
                    bestPlayerNumber = (UserManager.PlayerNumber) i;
                }
            }
            playerNumber = bestPlayerNumber;
            reachableZonesInRange = possibleSearchZoneLists[(int)bestPlayerNumber];
        }

        // At most one zone, even after trying every player, leads to the fallback local search.
        if (reachableZonesInRange.Count > 1)
        {
            // A reassignment starts from the checked zone point. A first assignment starts from
            // the lead AI, using the closest zone when lastZone is -1.
            int zoneID = lastCheckedZonePoint == null ? ai.lastZone : lastCheckedZonePoint.GetZoneIndex();
            Vector3 position = lastCheckedZonePoint == null ? ai.transform.position : lastCheckedZonePoint.GetZonePointPosition();

            if (zoneID == -1)
            {
                zoneID = m_zoneManager.GetClosestZone(position, 2, m_zoneEdgeLengthPerSearcher);
            }

            Zone ourZone = m_zoneManager.GetZone(zoneID);

            int closestZoneDoorID = ourZone.GetClosestZoneDoorAsCrowFlies(position);

            // A door index out of range leaves the whole group unassigned.
            if (closestZoneDoorID < 0 || closestZoneDoorID >= ourZone.GetNumZoneDoors())
            {
                Debug.LogError("AI " + ai.name + " is in zone: " + ourZone.GetZoneIndex() + " with no doors, can't init search.", ai);
                return;
            }

            ZoneDoor closestZoneDoor = ourZone.GetZoneDoor(closestZoneDoorID);

            // Builds (zone, door) pairs: the start zone with its nearest door, then reachable
            // zones in the order their doors come from DistanceSortedGlobalDoors, keeping only the
            // first door seen for each zone.
            List<KeyValuePair<int, int>> orderedSearchZones = new List<KeyValuePair<int, int>>();
            HashSet<int> alreadyChecked = new HashSet<int>();

            orderedSearchZones.Add(new KeyValuePair<int, int>(zoneID, closestZoneDoor.GetZoneDoorIndex()));
            alreadyChecked.Add(zoneID);

            foreach (ZoneDoor.OtherDoor otherDoor in closestZoneDoor.DistanceSortedGlobalDoors())
            {
                if (!alreadyChecked.Contains(otherDoor.m_zoneIndex) && reachableZonesInRange.Contains(otherDoor.m_zoneIndex))
                {
                    alreadyChecked.Add(otherDoor.m_zoneIndex);
                    orderedSearchZones.Add(new KeyValuePair<int, int>(otherDoor.m_zoneIndex, otherDoor.m_zoneDoorIndex));
                }
            }

            // A group of several AI only takes zones with no team; a single AI may join a smaller
            // team.
            bool onlyEmptyZones = aiGroup.Count > 1;

            // Takes up to m_numberOfPossibleSearchZonesToConsider candidates in that order,
            // including the start zone if it is eligible.
            Dictionary<int, int> searchZones = GetZoneDoorsCouldSearch(orderedSearchZones, onlyEmptyZones);

            // With nothing eligible, the zones just considered become searchable again and the
            // group's SearchMap objectives are cleared. Every AI in this group and in any current
            // team then has its original disposition restored.
            if (searchZones.Count == 0)
            {
                // Making sure we search everywhere for the last player
                {
                    // If we didn't search them, but instead will now try to recheck them, I don't actually want them removed from being able to be checked again
                    RemoveZonesFromChecked(alreadyChecked);

                    foreach (AI member in aiGroup)
                    {
                        // clear all AI objectives
                        SetSearchMapObjective(member, null);
                    }

                    // Getting a list of the AI freed up
                    List<AI> freedAI = new List<AI>(aiGroup);

                    // Getting all the Zone assignments so we can get the AI in them, so that we can free them up
                    Dictionary<int, List<AI>>.Enumerator assignmentIterator = m_zoneAssignments.GetEnumerator();
                    while (assignmentIterator.MoveNext())
                    {
                        freedAI.AddRange(assignmentIterator.Current.Value);
                    }

                    foreach (AI member in freedAI)
                    {
                        member.BehaviourStack.dispositionBehaviour.RestoreOriginalDisposition();
                    }
                }
                return;
            }

            Vector3 playerPosition = GetPlayerLastKnownPosition(playerNumber);
            Zone chosenZone = null;
            ZoneDoor chosenZoneDoor = null;
            float chosenDistance = float.MaxValue;

            // Picks the candidate whose nearest door is closest to the player's last known
            // position. A zone whose distance comes back without a value is skipped, and on equal
            // distances the first one enumerated is kept.
            var it = searchZones.GetEnumerator();
            while (it.MoveNext())
            {
                float? zoneDemandedDist = 0.0f;

                Zone zoneToTest = m_zoneManager.GetZone(it.Current.Key);
                zoneToTest.GetClosestZoneDoorAsCrowFlies(playerPosition, ref zoneDemandedDist);

                if (zoneDemandedDist.HasValue && zoneDemandedDist.Value < chosenDistance)
                {
                    chosenDistance = zoneDemandedDist.Value;
                    chosenZone = zoneToTest;
                    chosenZoneDoor = zoneToTest.GetZoneDoor(it.Current.Value);
                }
            }

            if(chosenZone != null)
            {
                int chosenZoneIndex = chosenZone.GetZoneIndex();

                List<AI> aiGroupForZone;
                // Joining an existing team appends to its list. A new team stores this group list
                // and starts with point indices 0 to N-1 all unchecked.
                if (m_zoneAssignments.TryGetValue(chosenZoneIndex, out aiGroupForZone))
                {
                    aiGroupForZone.AddRange(aiGroup);
                }
                else
                {
                    m_zoneAssignments.Add(chosenZoneIndex, aiGroup);
                    HashSet<int> unchecked_points = new HashSet<int>();

                    int totalNumZonePoints = m_zoneManager.GetZone(chosenZoneIndex).GetNumZonePoints();
                    for (int p = 0; p < totalNumZonePoints; ++p)
                        unchecked_points.Add(p);
                    
                    m_uncheckedSearchZonePoints.Add(chosenZoneIndex, unchecked_points);
                }

                foreach (AI member in aiGroup)
                {
                    // Overwrites any earlier player, so the whole team follows this one.
                    m_aiSearchingForPlayers[member] = playerNumber;

                    SetSearchMapObjective(member, chosenZoneDoor);

                    DebugHelpers.LogFormat(DebugHelpers.LogGroup.SearchOverlord, this, "SearchOverlord Assigned: {0} to Zone {1}", member.name, chosenZoneIndex);
                }
            }
            else
            {
                // Reached when no candidate returned a distance.
                FallbackSearch(aiGroup);
            }
        }
        else
        {
            FallbackSearch(aiGroup);
        }
    }

    private void FallbackSearch(List<AI> aiGroup)
    {
        // Each member gets a long unguided LocalSearch around itself. If that search's init check
        // fails, the instance is destroyed and a normal-length StillSearch is pushed instead.
        foreach (AI member in aiGroup)
        {
            SetSearchMapObjective(member, null);

            LocalSearch localSearch = ScriptableObject.CreateInstance<LocalSearch>();
            if (localSearch.InitCheckReturnValue(new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(member), int.MaxValue), LocalSearch.DurationTime(LocalSearch.Duration.Long), false))
            {
                member.BehaviourStack.AddToStackWithoutPreservation(localSearch);
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.SearchOverlord, this, "SearchOverlord Assigned: {0} to a local search as no zones were available.", member.name);
            }
            else
            {
                Destroy(localSearch);
                StillSearch stillSearch = ScriptableObject.CreateInstance<StillSearch>();
                stillSearch.Init(StillSearch.Duration.Normal);
                member.BehaviourStack.AddToStackWithoutPreservation(stillSearch);
                DebugHelpers.LogFormat(DebugHelpers.LogGroup.SearchOverlord, this, "SearchOverlord Assigned: {0} to sit around with his thumb up his bum as there's nowt else to do.", member.name);
            }
        }
    }

    private HashSet<int> GetReachableZonesInRangeForAI(AI ai, UserManager.PlayerNumber playerNumber)
    {
        HashSet<int> reachableZones = new HashSet<int>();

        // When GetPlayer returns null, the set stays empty.
        UserManager.Player player = m_userManager.GetPlayer(playerNumber, true);

        if (player != null)
        {
            Vector3 playerPosition = player.PlayerGO.transform.position;

            // as far as ai should have to go, but always getting an extra few doors away or everything is too jerky, 
            // so if the ai is further away we clamp the search radius at evenmore
            float searchDistanceSqrd = (ai.transform.position - playerPosition).sqrMagnitude;
            // The radius is the larger of the AI's squared distance to the player and 400. For
            // example, an AI 30 units away gives 900, so doors within 30 units of the player
            // count, while an AI 5 units away still gets 20 units. It uses the player's live
            // position, not the last known one.
            float maxSquareDistance = Mathf.Max(searchDistanceSqrd, m_maxSquareDistanceFromPlayerToSearch);

            int nextZoneID = ai.lastZone;
            if (nextZoneID == -1)
            {
                nextZoneID = m_zoneManager.GetClosestZone(ai.transform.position, 2, m_zoneEdgeLengthPerSearcher);
            }
            if (nextZoneID != -1)
            {
                Zone nextZone = m_zoneManager.GetZone(nextZoneID);
                int nextZoneDoorID = nextZone.GetClosestZoneDoorAsCrowFlies(ai.transform.position);

                if (nextZoneDoorID >= 0 && nextZoneDoorID < nextZone.GetNumZoneDoors())
                {
                    ZoneDoor closestZoneDoor = nextZone.GetZoneDoor(nextZoneDoorID);

                    // The start zone is added without a range test.
                    reachableZones.Add(closestZoneDoor.GetZoneIndex());

                    var it = closestZoneDoor.DistanceSortedGlobalDoors();
                    foreach (ZoneDoor.OtherDoor otherDoor in it)
                    {
                        // Range is measured from the player to each door, so a zone counts when
                        // any one of its doors falls within the radius.
                        ZoneDoor globalDoor = m_zoneManager.GetZoneDoor(otherDoor);

                        float otherZoneSquareDist = (globalDoor.GetZoneDoorPosition() - playerPosition).sqrMagnitude;
                        if (otherZoneSquareDist <= maxSquareDistance)
                        {
                            reachableZones.Add(otherDoor.m_zoneIndex);
                        }
                    }
                }
                else
                {
                    Debug.LogError("AI " + ai.name + " is in zone: " + nextZone.GetZoneIndex() + " with no doors, can't init search.", ai);
                }
            }
            else
            {
               Debug.LogError("AI " + ai.name + " isn't in a zone and we can't find one near him. Position is: " + ai.transform.position.ToString(), ai);
            }
        }

        return reachableZones;
    }

    private void GetZoneDoorToSearch(List<KeyValuePair<int, int>> reachableZoneDoors, bool onlyEmpty, ref Zone chosenZone, ref ZoneDoor chosenZoneDoor)
    {
        var it = reachableZoneDoors.GetEnumerator();
        while (it.MoveNext())
        {
            if (CouldChooseSearchZone(it.Current.Key, onlyEmpty))
            {
                chosenZone = m_zoneManager.GetZone(it.Current.Key);
                chosenZoneDoor = chosenZone.GetZoneDoor(it.Current.Value);
                break;
            }
        }
    }

    private Dictionary<int, int> GetZoneDoorsCouldSearch(List<KeyValuePair<int, int>> reachableZoneDoors, bool onlyEmpty)
    {
        Dictionary<int, int> goodZones = new Dictionary<int, int>();

        var it = reachableZoneDoors.GetEnumerator();
        while (it.MoveNext())
        {
            if (CouldChooseSearchZone(it.Current.Key, onlyEmpty))
            {
                goodZones.Add(it.Current.Key, it.Current.Value);

                if (goodZones.Count == m_numberOfPossibleSearchZonesToConsider)
                    break;
            }
        }

        return goodZones;
    }

    /// <summary>
    /// Checked zones are never eligible and unassigned zones always are. An assigned zone is
    /// eligible only when onlyEmpty is false and its team has fewer than m_maxTeamSize members.
    /// </summary>
    private bool CouldChooseSearchZone(int zoneID, bool onlyEmpty)
    {
        if (!m_checkedSearchZoneIDs.Contains(zoneID))
        {
            List<AI> ourAssignedAI;

            if (m_zoneAssignments.TryGetValue(zoneID, out ourAssignedAI))
            {
                if ((ourAssignedAI.Count < m_maxTeamSize) && !onlyEmpty)
                {
                    return true;
                }
                return false;
            }
            return true;
        }
        return false;
    }

    private void SetSearchMapObjective(AI ai, ZoneDoor searchZoneDoor)
    {
        SearchMap searchMap = ai.BehaviourStack.GetBehaviourOfType<SearchMap>();

        // AI without a SearchMap are left unchanged. A null door asks for a new objective, and a
        // door the SearchMap rejects ends that behaviour.
        if (searchMap != null)
        {
            if (searchZoneDoor != null)
            {
                if (!searchMap.SetObjectiveZoneDoorCheckReturnValue(searchZoneDoor))
                {
                    Debug.LogError("Search Overlord failed to set search objective, killing search.", ai);
                    searchMap.KillSelf();
                }
            }
            else
            {
                searchMap.SetNeedNewObjectiveZoneDoor();
            }
        }
    }

    private void RemoveZonesFromChecked(HashSet<int> zones)
    {
        var it = zones.GetEnumerator();
        while (it.MoveNext())
        {
            m_checkedSearchZoneIDs.Remove(it.Current);
        }
    }

    public List<AI> GetAIAssignedToZone(int zoneIndex)
    {
        // Stays null when the zone has no team.
        List<AI> list = null;
        m_zoneAssignments.TryGetValue(zoneIndex, out list);
        return list;
    }

    public int GetMaxNumSearchersToEnterZone(int zoneID)
    {
        Zone z = m_zoneManager.GetZone(zoneID);
        // Divides the rounded edge length by 10 units per searcher, then caps it by point count
        // and team size. For example, edge 27 gives min(3, 5 points, 3) = 3, while edge 4 rounds
        // to 0, so no searcher may enter.
        int maxSearchers = Mathf.RoundToInt(z.GetEdgeLength() / m_zoneEdgeLengthPerSearcher);
        return Mathf.Min(new int[] { maxSearchers, z.GetNumZonePoints(), m_maxTeamSize });
    }

    public bool IsZonePointChecked(int zoneID, int zonePointID)
    {
        HashSet<int> zonePointSet;
        if (m_uncheckedSearchZonePoints.TryGetValue(zoneID, out zonePointSet))
        {
            // A zone without a set, whether never assigned or removed once its points ran out or
            // its team left, reports every point as unchecked.
            return !zonePointSet.Contains(zonePointID);
        }
        else
        {
            return false;
        }
    }

    public int GetFirstUncheckedPoint(int zoneID)
    {
        HashSet<int> zonePointSet;
        if (m_uncheckedSearchZonePoints.TryGetValue(zoneID, out zonePointSet))
        {
            // Returns whichever element the HashSet enumerates first, which is not guaranteed to
            // be the lowest index.
            return zonePointSet.First(); //First Linq Extension
        }
        else
        {
            Debug.LogError("Trying to get unchecked point for zone " + zoneID + " but none are available");
            return 0;
        }
    }

    public void ZonePointCheckedCallback(ZonePoint zonePoint)
    {
        HashSet<int> zonePointSet;
        if (m_uncheckedSearchZonePoints.TryGetValue(zonePoint.GetZoneIndex(), out zonePointSet))
        {
            // Removing the last point hands off to SearchZoneChecked, which marks the zone checked
            // and reassigns its team.
            zonePointSet.Remove(zonePoint.GetZonePointIndex());
            if (zonePointSet.Count == 0)
            {
                m_uncheckedSearchZonePoints.Remove(zonePoint.GetZoneIndex());
                SearchZoneChecked(zonePoint);
            }
        }
        else
        {
            Debug.LogError("Search Overlord receiving checked callback for zonepoint whose zone isn't in the unchecked list.");
        }
    }
}
