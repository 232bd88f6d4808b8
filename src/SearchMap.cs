/*
 * Coordinates a team of AIs that search a zone through its door. A search overlord gives each AI
 * an objective door; the AIs walk to it and then settle who enters first, who waits for a gesture,
 * and when each one goes in and starts a local search. While m_needNewSearchZone is set,
 * ExecuteBehaviour asks the overlord for a door. Each tick it then reads the state and leader flag
 * of every other SearchMap assigned to the same zone and advances its own state. A team leader
 * also writes teammates' states and entry delays directly. Entering pushes a LocalSearch whose
 * stack ID is kept so it can be killed when the door changes or the behaviour returns to the top.
 */
using System.Collections.Generic;
using HighlightingSystem;
using UnityEngine;

public class SearchMap : AIBehaviour
{
	/// <summary>
	/// Returned as the stopping distance used when approaching the door.
	/// </summary>
	private const float m_distanceFromTargetPointToWait = 3.0f;
	/// <summary>
	/// Squared value: a teammate 2 or more units away can make this AI slow to walking speed.
	/// </summary>
	private const float m_maxSquareDistToTeamMembers = 4.0f;

	/// <summary>
	/// At zero, an AI in ReachedTargetFirst enters on its next tick at the door.
	/// </summary>
	private const float m_timeToWaitOnEntry = 0.0f;
	/// <summary>
	/// Step between staggered entries. Each further teammate waiting at the same door waits one
	/// more multiple of this.
	/// </summary>
	private const float m_timeToWaitBetweenEntries = 0.25f;

	bool m_needNewSearchZone = false;
	bool m_waitForTeam = false;
	bool m_isTeamLeader = false;
	
	/// <summary>
	/// Door-approach stages. Teammates read and set this field on each other directly.
	/// </summary>
	enum ReachedTargetState
	{
		OnWayToTarget,
		ReachedTargetFirst,
		WaitForInstructions,
		WaitingToEnter,
		Entered
	};
	
	ReachedTargetState m_reachedTargetState = ReachedTargetState.OnWayToTarget;
	
	/// <summary>
	/// Reset to zero by SetReachedTargetState on every real state change.
	/// </summary>
	float m_timeInState = 0;
	float m_timeToWaitBeforeEntering = 0;
	
	ZoneDoor m_objectiveZoneDoor;
	
	SimpleNode m_targetSimpleNode;

	/// <summary>
	/// Stack ID of the pushed LocalSearch, or -1 when none is running; while set, the door state
	/// machine is paused.
	/// </summary>
	int m_localSearchID = -1;
	
	/// <summary>
	/// Key returned by DisablePathFinding, or -1 when this behaviour holds no disable.
	/// </summary>
	int m_pathFindingDisabledKey = -1;
	
	float m_SpawnRunTimer = 0;

	float m_SpawnRunTime = 5f;

	/// <summary>
	/// While true and before the 5 second timer runs out, GetMovementSpeed reports Stationary
	/// unless waiting for the team.
	/// </summary>
	public bool m_SpawnRun { get; set; }
	
	public SearchMap()
		: base(Type.SearchMap)
	{}
	
	//NOTE: This is currently the only way to set the objective door
	public bool SetObjectiveZoneDoorCheckReturnValue(ZoneDoor startDoor)
	{
		// The door is kept even if placing the node fails. The next ExecuteBehaviour tick retries
		// the position and kills the behaviour if it fails again.
		m_objectiveZoneDoor = startDoor;
		m_targetSimpleNode = new SimpleNode();
		if(m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_objectiveZoneDoor.GetZoneDoorPosition(), true))
		{
			PopulateTargetNodeList(m_targetSimpleNode, true);
			m_needNewSearchZone = false;
			SetReachedTargetState (ReachedTargetState.OnWayToTarget);
			m_isTeamLeader = false;

			// Any local search from the previous door is ended, so the AI starts over at the new
			// one.
			KillLocalSearchResetID();

			return true;
		}
		return false;
	}
	
	public void SetNeedNewObjectiveZoneDoor()
	{
		m_objectiveZoneDoor = null;
		m_targetSimpleNode = null;
		// Clearing the door makes the next tick ask the overlord again.
		PopulateTargetNodeList(null, false);
		m_needNewSearchZone = true;
		SetReachedTargetState(ReachedTargetState.OnWayToTarget);

		KillLocalSearchResetID();
		m_isTeamLeader = false;
	}
	
	private void KillLocalSearchResetID()
	{
		// The ID is cleared even when there is no stack parent to kill it through.
		if(m_localSearchID != -1)
		{
			if(StackParent!=null)
			{
				StackParent.Kill(m_localSearchID);
			}else
			{
				Debug.LogError("SearchMap doesn't have a stack parent, but does have a local search ID. How the hell did that happen?");
			}
			m_localSearchID = -1;
		}
	}

	public bool IsTeamLeader { get { return m_isTeamLeader; } }

	public int LocalSearchID { get { return m_localSearchID; } }
	
	public override AI.VisionConeType GetVisionConeType(){ return AI.VisionConeType.Interested; }
	
	public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
	{
		get { return AIBehaviour.eBehaviourIndicator.Search; }
	}
	
	public override bool ShouldHeadLookAround()
	{
		if(HeadLookOverrideAnimationActive())
			return false;
		return true;
	}
	
	protected override float StoppingDistance(){ return m_distanceFromTargetPointToWait; }
	
	public override void Start()
	{
		base.Start();
		// Forces a door request on the first tick.
		m_needNewSearchZone = true;
	}	
	
	public override void Destroying()
	{
		m_aiDirector.SearchBehaviourEnded(AIObj);
		// Only an AI that holds a door is removed from the overlord's search. Any path-finding
		// disable this behaviour took is released.
		if (m_objectiveZoneDoor != null)
		{
			m_searchOverlord.RemoveAIFromSearch(AIObj);
			m_objectiveZoneDoor = null;
		}
		if (m_pathFindingDisabledKey != -1)
		{
			AIObj.EnablePathFinding(m_pathFindingDisabledKey);
			m_pathFindingDisabledKey = -1;
		}
		base.Destroying();
	}
	
	public override bool CanBeAddedToStack()
	{
		// Refused while guarding a person, escorting, acting as reinforcement, or held by other
		// responsibilities.
		return !StackParent.BehaviourTypeInStack<GuardPersonBehaviour>() && !StackParent.BehaviourTypeInStack<EscortBehaviour>() && !StackParent.BehaviourTypeInStack<ReinforcementGuardBehaviour>() && !AIObj.HasResponsibilitiesThatPreventMapSearches() && base.CanBeAddedToStack();
	}
	
	public override void TopOfStack()
	{
		m_aiDirector.SearchBehaviourStarted(AIObj);
		
		base.TopOfStack();
		AIObj.AIThreatEventCache.ShouldSearchAfterReporting = false;

		// Returning to the top ends the pushed local search. Because the state stays Entered, the
		// next tick at the door pushes a fresh one.
		if(m_localSearchID != -1)
		{
			StackParent.Kill(m_localSearchID);
			m_localSearchID = -1;
		}
	}
	
	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TacticalGesture, 0);
	}
	
	protected override VOManager.VO GetBehaviourStartedVO()
	{
		return VOManager.VO.SearchStartSuspicious;
	}
	
	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Suspicious;
	}
	
	public override void ExecuteBehaviour(UpdateTime updateTime){
		
		base.ExecuteBehaviour(updateTime);

		if(m_SpawnRun)
		{
			if(m_SpawnRunTimer < m_SpawnRunTime)
			{
				m_SpawnRunTimer += updateTime.deltaTime;
			}
			else
			{
				m_SpawnRun = false;
			}
		}
		
		if (m_needNewSearchZone) 
		{
			if(m_searchOverlord != null)
			{
				// After this call the AI should hold a door or have a behaviour change pending;
				// otherwise an error is logged.
				m_searchOverlord.AddAIToSearch(AIObj);
				if (m_objectiveZoneDoor == null && !StackParent.PendingBehaviourChange)
				{
					Debug.LogError("Search Overlord didn't give us an objective or push a new behaviour.", AIObj);
				}
			}
			else
			{
				Debug.LogError("No SearchOverlord found, can't search.", AIObj);
				KillSelf();
			}
			if (m_objectiveZoneDoor != null)
			{
				// The request repeats every tick until a door is held.
				m_needNewSearchZone = false;
			}
		}

		if (m_objectiveZoneDoor != null)
		{
			// The door position is placed again every tick, and a failure ends the behaviour.
			if (!m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_objectiveZoneDoor.GetZoneDoorPosition(), true))
			{
				KillSelf();
				return;
			}
			
			// Squared distance to this AI's target, compared below with each teammate's squared
			// distance to its own target.
			float distToTarget = (targetPos - AIObj.transform.position).sqrMagnitude;
			
			bool waitForTeam = false;
			// Stays true only if no teammate is nearer its target than this AI is to its own.
			bool waitForPendingInstructions = true;
			
			List<AI> ais = m_searchOverlord.GetAIAssignedToZone(m_objectiveZoneDoor.GetZoneIndex());
			List<SearchMap> teamMemberSearches = new List<SearchMap>();
			
			bool someoneReachedTarget = false;
			bool someoneEntered = false;
			bool someoneWaitingForInstructions = false;
			bool teamHasTeamLeader = false;
			bool shouldBeTeamLeader = false;
			if (ais != null)
			{
				foreach (AI ai in ais) 
				{
					if (ai != AIObj)
					{
						SearchMap sm = ai.BehaviourStack.GetBehaviourOfType<SearchMap>();
						if (sm == null)
						{
							Debug.LogError("Couldn't get search behaviour for AI assigned to our search team.", AIObj);
						}
						else
						{
							teamMemberSearches.Add(sm);
							
							if ((ai.transform.position - AIObj.transform.position).sqrMagnitude >= m_maxSquareDistToTeamMembers)
							{
								waitForTeam = true;
							}
							
							if ((sm.targetPos - ai.transform.position).sqrMagnitude < distToTarget)
							{
								waitForPendingInstructions = false;
							}
							
							if (sm.m_reachedTargetState == ReachedTargetState.ReachedTargetFirst)
							{
								someoneReachedTarget = true;
							}
							else if (sm.m_reachedTargetState == ReachedTargetState.Entered)
							{
								someoneEntered = true;
							}
							else if (sm.m_reachedTargetState == ReachedTargetState.WaitingToEnter)
							{
								someoneWaitingForInstructions = true;
							}
							
							if (sm.m_isTeamLeader)
							{
								teamHasTeamLeader = true;
							}
							// Marks that another member has starting type type4, which stops this
							// AI from claiming leadership in the no-leader branch.
							if (sm.AIObj.ClassType.StartingType == ClassType.type.type4)
							{
								shouldBeTeamLeader = true;
							}
						}
					}
				}
			}
			
			// Walk only when this AI is ahead and a teammate lags behind. Example: this AI is 1
			// unit from its target (squared 1), and a teammate 3 units away is 4 from its own
			// (squared 16), so it walks.
			m_waitForTeam = waitForTeam && waitForPendingInstructions;
			
			
			
			m_timeInState += updateTime.deltaTime;
			
			// Door logic runs once the AI is close to the door or already inside the objective
			// zone.
			if (IsAlmostAtStoppingDistance(targetPos) || AIObj.lastZone == m_objectiveZoneDoor.GetZoneIndex())
			{
				if (m_localSearchID == -1)
				{
					// Counts teammates already Entered against the overlord's cap for this zone.
					bool spaceToEnter = SpaceToEnterZone(m_objectiveZoneDoor.GetZoneIndex(), teamMemberSearches);
					
					switch (m_reachedTargetState)
					{
					// The arrival state is chosen here on the first tick at the door.
					case ReachedTargetState.OnWayToTarget:
						if (m_isTeamLeader)
						{
							//we're already the team leader, just reached target first
							SetReachedTargetState(ReachedTargetState.ReachedTargetFirst);
						}
						else if (!teamHasTeamLeader && AIObj.ClassType.StartingType == ClassType.type.type4)
						{
							//No team leader and with have a leader type person, make them the leader
							m_isTeamLeader = true;
							SetReachedTargetState(ReachedTargetState.ReachedTargetFirst);
						}
						else if (teamHasTeamLeader || shouldBeTeamLeader)
						{
							//Wait to be go by team leader if someone else should be the team leader
							SetReachedTargetState(someoneWaitingForInstructions ? ReachedTargetState.WaitingToEnter : 
							                      (someoneEntered && spaceToEnter) ? ReachedTargetState.Entered : 
							                      ReachedTargetState.WaitForInstructions);
						}
						else
						{
							//no one is the team leader, so see if we should be
							SetReachedTargetState(someoneWaitingForInstructions ? ReachedTargetState.WaitingToEnter : 
							                      (someoneEntered && spaceToEnter) ? ReachedTargetState.Entered : 
							                      (someoneEntered && !spaceToEnter) ? ReachedTargetState.WaitForInstructions : 
							                      someoneReachedTarget ? ReachedTargetState.WaitForInstructions : 
							                      ReachedTargetState.ReachedTargetFirst);
						}
						break;
					case ReachedTargetState.ReachedTargetFirst:
						// With a zero wait this branch fires on the first tick. The arriving AI
						// enters, and teammates waiting for instructions are released or
						// staggered.
						if (m_timeInState >= m_timeToWaitOnEntry)
						{
							//Time to move on and enter the room
							AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TacticalGesture, 0);
							SetReachedTargetState(ReachedTargetState.Entered);

							//This code will work out team member entry time offset
							//This will mean that two guards won't start moving to the room phasings at the same time,
							//this was causing some issues with them tripping over each other and colliding
							Dictionary<ZoneDoor, int> doorNumDict = new Dictionary<ZoneDoor, int>();
							// This AI's own door already counts as one entrant.
							doorNumDict.Add(m_objectiveZoneDoor, 1);
							
							foreach (SearchMap sm in teamMemberSearches) 
							{
								if (sm.m_reachedTargetState == ReachedTargetState.WaitForInstructions)
								{
									int id;
									if (doorNumDict.TryGetValue(sm.m_objectiveZoneDoor, out id))
									{
										// Example: two teammates waiting at this AI's door get
										// delays of 0.25 and 0.5 seconds. The first one waiting at
										// another door enters at once, and the next one there gets
										// 0.25.
										sm.SetWaitBeforeEnterTime(m_timeToWaitBetweenEntries * id);
										doorNumDict[sm.m_objectiveZoneDoor] = ++id;
										sm.SetReachedTargetState(ReachedTargetState.WaitingToEnter);
									}
									else
									{
										doorNumDict.Add(sm.m_objectiveZoneDoor, 1);
										sm.SetReachedTargetState(ReachedTargetState.Entered);
									}
								}
								else
								{
									// Teammates that are not waiting have any pending delay
									// cleared.
									sm.SetWaitBeforeEnterTime(0);
								}
							}
						}
						else if (m_isTeamLeader)
						{
							foreach (SearchMap sm in teamMemberSearches) 
							{
								if (sm.m_reachedTargetState == ReachedTargetState.WaitForInstructions ||
								    sm.m_reachedTargetState == ReachedTargetState.WaitingToEnter)
								{
									AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TacticalGesture, 1);
									break;
								}
							}
						}
						break;
					case ReachedTargetState.WaitForInstructions:
						// Keep waiting while any teammate is in ReachedTargetFirst, or is still on
						// the way and is either a leader or of type4.
						bool someoneDoesntHaveInstructions = false;
						foreach (SearchMap sm in teamMemberSearches) 
						{
							if (sm.m_reachedTargetState == ReachedTargetState.ReachedTargetFirst)
							{
								someoneDoesntHaveInstructions = true;
							}
							else if (sm.m_reachedTargetState == ReachedTargetState.OnWayToTarget)
							{
								if (sm.m_isTeamLeader || sm.AIObj.ClassType.StartingType == ClassType.type.type4)
								{
									someoneDoesntHaveInstructions = true;
								}
							}
						}

						//No-one left who we're waiting for
						AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TacticalGesture, 2);
						// Entry also needs room under the zone's searcher cap.
						if (!someoneDoesntHaveInstructions && spaceToEnter)
						{
							SetReachedTargetState(ReachedTargetState.Entered);
						}
						break;
					case ReachedTargetState.WaitingToEnter:

						AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TacticalGesture, 2);
						
						// A zero delay lets the AI enter on its next tick, because m_timeInState
						// has already been advanced by then.
						if (m_timeInState > m_timeToWaitBeforeEntering && spaceToEnter)
						{
							SetReachedTargetState(ReachedTargetState.Entered);
						}
						break;
					case ReachedTargetState.Entered:
						// Search points are divided across the team only when none of the three
						// leader flags is set.
						EnterRoom(ais, m_isTeamLeader || teamHasTeamLeader || shouldBeTeamLeader);
						break;
					}
				}
				else
				{
					// Gestures are cleared while the local search runs.
					AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TacticalGesture, 0);
				}
			}
			else
			{
				AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TacticalGesture, 0);
			}
		}
	}
	
	bool SpaceToEnterZone(int zoneID, List<SearchMap> teamMemberSearches)
	{
		// Returns false once the count of Entered teammates reaches the cap. Example: with a cap
		// of 2, two Entered teammates give false and one gives true. With no one Entered, the
		// result is true whatever the cap.
		int maxS = m_searchOverlord.GetMaxNumSearchersToEnterZone(zoneID);
		int numEntered = 0;
		foreach (SearchMap sm in teamMemberSearches) 
		{
			if (sm.m_reachedTargetState == ReachedTargetState.Entered)
			{
				if (++numEntered >= maxS)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	public override AIManager.MovementSpeed GetMovementSpeed(){
		// Walking for the team takes priority over the spawn run's Stationary; otherwise the speed
		// is GroupSearchSpeed.
		return m_waitForTeam ? AIManager.MovementSpeed.WalkingSpeed : (m_SpawnRun ? AIManager.MovementSpeed.Stationary : AIManager.MovementSpeed.GroupSearchSpeed);
	}

	protected override bool GetCanSpeedUpWithThreatLevel()
	{
		// Threat level may not raise the speed while the AI is waiting for the team.
		return !m_waitForTeam;
	}

	void EnterRoom(List<AI> teamMembers, bool teamHasLeader)
	{
		LocalSearch localSearch = ScriptableObject.CreateInstance<LocalSearch>();
		
		//this next part will make the sure they don't clash but will be effective if they enter at the same time *and* are destined for the same zone, unless someone is assigned to it.
		//it will work out hwere they should search, its not perfect though
		int searchID = 0;

		int zoneIndex = m_objectiveZoneDoor.GetZoneIndex();

		if (!teamHasLeader)
		{
			int indexInTeam = teamMembers.IndexOf(AIObj);
			Zone zone = m_zoneManager.GetZone(zoneIndex);
			// Integer division spreads the start points across the team. Example: 10 zone points,
			// 3 members, and this AI at index 2 give (10/3)*2 = 6.
			searchID = (zone.GetNumZonePoints() / teamMembers.Count) * indexInTeam;
		}

		if (m_searchOverlord.IsZonePointChecked(zoneIndex, searchID))
		{
			// An already-checked start point is swapped for the overlord's first unchecked point.
			searchID = m_searchOverlord.GetFirstUncheckedPoint(zoneIndex);
		}

		if (localSearch.InitCheckReturnValue (new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(AIObj, AIObj.transform.position, AIObj.transform.forward, m_objectiveZoneDoor.GetZoneIndex(), searchID), int.MaxValue), float.MaxValue, m_isTeamLeader))
		{
			localSearch.ZonePointCheckedCallbacks += m_searchOverlord.ZonePointCheckedCallback;
			// Storing the ID pauses the door logic while the local search is on the stack.
			m_localSearchID = AIObj.BehaviourStack.AddToStackWithoutPreservation(localSearch);
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.SearchOverlord, this, "SearchMap Assigned: {0} to a local search on reaching target zone.", AIObj.name);
		}
		else
		{
			// On a failed init m_localSearchID stays -1, so the Entered case tries again on the
			// next tick.
			Destroy(localSearch);
		}

		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.TacticalGesture, 0);
	}
	
	void SetWaitBeforeEnterTime(float time)
	{
		m_timeToWaitBeforeEntering = time;
	}
	
	void SetReachedTargetState(ReachedTargetState state)
	{
		// Acts only on a real change. It resets m_timeInState, takes one path-finding disable on
		// entering either waiting state, and releases it on moving to any other state.
		if (m_reachedTargetState != state)
		{
			m_reachedTargetState = state;
			m_timeInState = 0;
			if (state == ReachedTargetState.WaitForInstructions || state == ReachedTargetState.WaitingToEnter)
			{
				if (m_pathFindingDisabledKey == -1)
				{
					m_pathFindingDisabledKey = AIObj.DisablePathFinding("Search Map Disable Path Finder");
				}
			}
			else if (m_pathFindingDisabledKey != -1)
			{
				AIObj.EnablePathFinding(m_pathFindingDisabledKey);
				m_pathFindingDisabledKey = -1;
			}
		}
	}
}
