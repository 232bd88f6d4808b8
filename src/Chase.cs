/*
 * Runs the AI at full speed after a vision target, moving through Invalid, Init and Running
 * states. SetTargetCheckReturnValue must come first, since Start and every update read the target.
 * A static list of Chase instances at top of stack lets each one count how many chase the same
 * target and drop out when there are too many. While running it may hand over to a TriggerAlarm
 * behaviour, follow the target or a point beyond it, or give up through Kill, which asks for a
 * LocalSearch. On reaching top of stack it starts a coroutine that reports being seen after a
 * delay.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using System.Collections;

public class Chase : AIBehaviour
{
	// Enums
	private enum State
	{
		Invalid,
		Init,
		Running,
	}

    // Const Members
    private const float kStartChasingWrongWayRotationMultiplier = 1.2f;

    /// <summary>
    /// Shared by all Chase behaviours; holds each one between TopOfStack and LeavingTopOfStack, and
    /// this instance is in it while it runs.
    /// </summary>
    private static List<Chase> m_all = new List<Chase>();

	// Public
	public Chase() : base(AIBehaviour.Type.Chase){state = State.Invalid;}
    /// <summary>
    /// Returning true lets the AI sense objects at once while chasing.
    /// </summary>
    public override bool InstantVisionSense()
    {
        return true;
    }

    public override eBehaviourIndicator BehaviourIndicator
    {
        get
        {
            // Shows the radio indicator while this AI's combat threat report is in progress,
            // otherwise the aggro indicator; non-AINormal AI always show aggro.
            if (aiNorm != null && aiNorm.m_aiCombatThreatReporter.ReportInProgress)
            {
                return eBehaviourIndicator.Radio;
            }
            else
            {
                return eBehaviourIndicator.Agro;
            }
        }
    }

	public override void Start()
    {
        base.Start();
        // Reads m_target, so it fails if SetTargetCheckReturnValue has not been called.
        m_TargetMovingEntity = MovingEntity.GetMovingEntity(m_target.gameObject);

        LevelData sceneData = AIObj.levelData;
        if (sceneData != null)
        {
            // A missing tunable is logged and the cap falls back to one chaser per target.
            if (!sceneData.TryGetValue("MaxChasingAI", out m_maxChasers))
            {
                Debug.LogError("Missing MaxChasingAI from global tunables");
                m_maxChasers = 1;
            }
            // The seen delay is a static on CombatBehaviour, read once for all AI; after a
            // successful read, later Starts skip it, and after a failed one the delay keeps its
            // current value.
            if (!CombatBehaviour.m_delayBeforeSeenSet)
                if (sceneData != null && sceneData.TryGetValue("SeenDelays/CombatSeenDelay", out CombatBehaviour.m_delayBeforeSeen))
                {
                    CombatBehaviour.m_delayBeforeSeenSet = true;
                }
                else
                {
                    Debug.LogError("Failed to get delay before seen times, AI will fire player seen stat immediately when entering combat");
                }
        }
        // Stays null for AI that are not AINormal; BehaviourIndicator checks for that.
        aiNorm = AIObj as AINormal;
    }

	/// <summary>
	/// Moves to Init only when the target position is accepted; on false the state stays as it was,
	/// and an Invalid state makes the first update log an error and end the behaviour.
	/// </summary>
	public bool SetTargetCheckReturnValue(VisionSenseTarget target, bool shouldWaitForPathResultBeforeMoving = false)
	{
		m_target = target;
		
		m_targetSimpleNode = new SimpleNode();
		if( m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_target.transform.position))
        {
            PopulateTargetNodeList(m_targetSimpleNode, shouldWaitForPathResultBeforeMoving);
            state = State.Init;
            return true;
        }
        
        return false;
	}
    public VisionSenseTarget GetTarget() { return m_target; }
    public override StateOfMind GetStateOfMind() { return StateOfMind.Agro; }
	
    public override AI.VisionConeType GetVisionConeType() { return AI.VisionConeType.Attack; }
    public override RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
    {
        return RaiseGunType.RaiseGunLow;
    }
	
	public override void TopOfStack()
	{
		base.TopOfStack();
        // Starting at zero makes the target count as recently seen when the chase begins.
        m_timeSinceSeenTarget = 0;
        m_all.Add(this);
        // Runs on the AI object, so it keeps running after this behaviour leaves the stack.
        AIObj.StartCoroutine(SeePlayerAfterDelay());
	}

    IEnumerator SeePlayerAfterDelay()
    {
        // Time when the wait began; stuns and neutralisations after this time cancel the report.
        float beganTimeStep = Time.realtimeSinceStartup;
        yield return new WaitForSeconds(CombatBehaviour.m_delayBeforeSeen);

        // Reports only if the AI wasn't neutralised or stunned during the delay and is not dead,
        // and only when the target is a PlayerControl.
        if (AIObj.LastTimeNuralised < beganTimeStep && AIObj.GetHealthComponent().BecameStunnedTime < beganTimeStep && !AIObj.GetHealthComponent().Dead())
        {
            PlayerControl pc = m_TargetMovingEntity as PlayerControl;
            if (pc != null)
            {
                StatEventSystem.ReportStat(StatsEvent.SeenByEnemy, pc);
            }
        }
    }

	public override AIManager.MovementSpeed GetMovementSpeed() { return AIManager.MovementSpeed.RunningSpeed;}
	
	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();
        m_all.Remove(this);
		// Going back from Running to Init makes a later return to top of stack redo the facing
		// check and speed boost.
		if(state >= State.Running)
        {
			state = State.Init;
        }
        // The value is the handle from PushRVOControllerRotationSpeedMultiplier; -1 means no boost
        // is pushed.
        if (m_increasedRotationSpeedApplied != -1)
        {
            AIObj.PopRVOControllerRotationSpeedMultiplier(m_increasedRotationSpeedApplied);
            m_increasedRotationSpeedApplied = -1;
        }
		KillSelf();
	}
	
	public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        bool objectInVisionCone = false;
        // The target counts as recently seen if it was in the vision cone within the last 3
        // seconds.
        bool recentlySeenObject = m_timeSinceSeenTarget < 3.0f;
		if(state == State.Invalid)
        {
			// Reached when the target was never set; the behaviour logs and ends.
			Debug.LogError("Target not set for chase behaviour", AIObj);
			KillSelf();
        }
		
		if(state == State.Init)
        {
            state = State.Running;

            // A negative dot means the target is more than 90 degrees from the AI's facing, so the
            // turn speed is raised by 1.2 times until the AI faces it.
            if (Vector3.Dot((m_target.ThreadSafePosition() - AIObj.transform.position).normalized, AIObj.transform.forward) < 0.0f)
            {
                m_increasedRotationSpeedApplied = AIObj.PushRVOControllerRotationSpeedMultiplier(kStartChasingWrongWayRotationMultiplier);
            }
        }
		if(state == State.Running)
        {
            // Removes the turn boost as soon as the target is in front again.
            if (m_increasedRotationSpeedApplied != -1 && Vector3.Dot((m_target.ThreadSafePosition() - AIObj.transform.position).normalized, AIObj.transform.forward) > 0.0f)
            {
                AIObj.PopRVOControllerRotationSpeedMultiplier(m_increasedRotationSpeedApplied);
                m_increasedRotationSpeedApplied = -1;
            }

            // Decide if this AI should kill itself, based on other chasing AI (entity pressure).
            AINormal aiNormal = AIObj as AINormal;

            // Of all chasers on this target, the lowest StartingType class wins; among those with
            // that class, closestAIChase ends up as the one farthest from the target.
            int targetCount = 0;
            float closestDistSqr = 0;
            Chase closestAIChase = null;
            int maxAIClassWeAreAttacking = int.MaxValue;
            
            foreach (Chase aiBeh in m_all)
            {
                if (aiBeh.m_target == m_target)
                {
                    targetCount++;
                    // The class value is compared as an int, so smaller numbers rank first.
                    int behAIClass = (int)aiBeh.AIObj.ClassType.StartingType;

                    if (behAIClass <= maxAIClassWeAreAttacking)
                    {
                        if (behAIClass < maxAIClassWeAreAttacking)
                        {
                            // A lower class resets the search, so only chasers of that class
                            // compete on distance.
                            maxAIClassWeAreAttacking = behAIClass;
                            closestDistSqr = 0;
                            closestAIChase = null;
                        }
                        float distSqr = (aiBeh.AIObj.transform.position - m_target.transform.position).sqrMagnitude;
                        // Keeps the larger distance; for example, chasers at 3, 5 and 8 units give
                        // 9, 25 and 64, and the one at 8 units is picked.
                        if (distSqr > closestDistSqr)
                        {
                            closestDistSqr = distSqr;
                            closestAIChase = aiBeh;
                        }
                    }
                }
            }

            // Only the picked chaser drops out, and only when the count, including itself, is
            // above the cap; for example, with a cap of 2 and three chasers, the farthest one
            // ends.
            if (targetCount > m_maxChasers && closestAIChase == this)
            {
                KillSelf();
            }
            else
            {
                // If there is an alarm nearby, and we can see it, and we aren't able to see the player, and we aren't outnumbered,
                // sound the alarm
                    if (aiNormal != null && !Alarm.m_anyAlarmCurrentlyActivated && aiNormal.NearAlarm != null && !aiNormal.NearAlarm.AlarmBeenTriggered && !aiNormal.NearAlarm.AlarmBeingTargeted && aiNormal.NearAlarm.enabled && aiNormal.NearAlarm.gameObject.activeInHierarchy &&
                        (!recentlySeenObject || ((aiNormal.NearAlarm.transform.position - AIObj.transform.position).sqrMagnitude < (m_target.transform.position - AIObj.transform.position).sqrMagnitude
                        && Vector3.Dot((aiNormal.NearAlarm.transform.position - AIObj.transform.position).normalized, (m_target.transform.position - AIObj.transform.position).normalized) > 0.0f
                        && Vector3.Dot((aiNormal.NearAlarm.transform.position - AIObj.transform.position).normalized, (m_target.transform.position - AIObj.transform.position).normalized) <= 0.707f))
                        && AIDirector.GetNumberOfAIInCombatSession(aiNorm) > 1)
                    {
                        // Reached only if no alarm is active anywhere, the nearby alarm is usable
                        // and not triggered or targeted, more than one AI is in the combat
                        // session, and either the target was not seen in the last 3 seconds or the
                        // alarm is nearer than the target and 45 to 90 degrees off the line to it
                        // (dot above 0 and at most 0.707).
                        TriggerAlarm triggerAlarmBehaviour = ScriptableObject.CreateInstance<TriggerAlarm>();
                        triggerAlarmBehaviour.Init(aiNormal.NearAlarm, m_target, true);

                        // Without a TriggerAlarmRequested decision the new behaviour is destroyed,
                        // and the chase ends either way.
                        TriggerAlarmRequested triggerAlarmDecision = AIObj.DecisionManager.GetDecisionOfType<TriggerAlarmRequested>();
                        if (triggerAlarmDecision != null)
                        {
                            triggerAlarmDecision.SetBehaviour(triggerAlarmBehaviour);
                        }
                        else
                        {
                            Destroy(triggerAlarmBehaviour);
                        }

                        KillSelf();
                    }
                    else if (m_target != null)
                    {
                        // Filled in only on this path; on other frames it stays false, so the time
                        // since seen keeps growing.
                        objectInVisionCone = AIObj.Senses.HasObject(m_target.gameObject);

                        // The chase goes on only while the target is a living moving entity seen
                        // within the last 3 seconds; otherwise Kill starts a search.
                        if(m_TargetMovingEntity != null && recentlySeenObject && m_TargetMovingEntity.GetHealthComponent().Alive())
                        {
                            PlayerControl pc = m_target.GetPlayer();

                            bool playerIsEscaped = pc != null && pc.playerState == PlayerControl.PlayerState.Escaped;
                            // Despite its name, this is true when the player's exposed status
                            // toward this AI is exposed.
                            bool playerIsCarryingBody = pc != null && pc.GetExposedStatus(AIObj) == PlayerControl.ExposedStatus.exposed;

                            // If we haven't got to the target, and we can't see them for 3 seconds, give up
                            if ((!objectInVisionCone && !playerIsCarryingBody || playerIsEscaped)      //Could never see player if they are carrying a body
                                && m_chasingToExtrapolatedTargetPos && this.IsAlmostAtStoppingDistance(targetPos, 1.0f))
                            {
                                // Gives up when it is already heading to a point past the target,
                                // is within 1 unit of it, and the target is either out of sight
                                // and not exposed, or has escaped.
                                Kill();
                            }
                            else if (playerIsCarryingBody && !playerIsEscaped)
                            {
                                // An exposed target is followed at its actual position each frame,
                                // not a point past it.
                                if (!m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_target.transform.position))
                                    Kill();
                            }
                            else if (!m_chasingToExtrapolatedTargetPos || this.IsAlmostAtStoppingDistance(targetPos, 3.0f))
                            {
                                // The move point is 5 units past the target along the line from
                                // the AI; for example, with the AI at (0,0,0) and the target at
                                // (10,0,0) it is (15,0,0), then snapped to the nearest graph node.
                                Vector3 fromToPlayer = (targetPos - AIObj.transform.position).normalized;
                                Vector3 moveToPos = targetPos + fromToPlayer * 5.0f;
                                NNInfo nearestInfo = AstarPath.active.GetNearest(moveToPos, m_astarPathConstraint);
                                if (nearestInfo.node != null)
                                {

                                    // A rejected position starts a search, but the flag below is
                                    // still set.
                                    if (!m_targetSimpleNode.SetTargetPositionCheckReturnValue(nearestInfo.clampedPosition, false))
                                        Kill();

                                    // Once set it is never cleared here, so new points are picked
                                    // only within 3 units of the current one.
                                    m_chasingToExtrapolatedTargetPos = true;
                                }
                            }
                        }
                        else
                        {
                            Kill();
                        }
                    }
                    else
                    {
                        Kill();
                    }
            }
        }

		// Zero marks a frame where the target was in the cone; StoppingDistance checks for exactly
		// that value.
		if(objectInVisionCone)
        {
            m_timeSinceSeenTarget = 0;
        }
        else
        {
            m_timeSinceSeenTarget += updateTime.deltaTime;
        }
		
		base.ExecuteBehaviour(updateTime);
	}

    // Overridden
    protected override float StoppingDistance()
    {
        // Uses the close stopping distance only on frames where the target was seen, or just after
        // TopOfStack reset the timer.
        if (m_timeSinceSeenTarget == 0.0f)
        {
            return StoppingDistClose;
        }
        return base.StoppingDistance();
    }

    // Private
    private bool AlarmIsAhead(Alarm alarm)
    {
        // A null alarm counts as not ahead.
        if (alarm == null)
            return false;

        Vector3 toAlarm = (alarm.transform.position - AIObj.transform.position).normalized;
        // A positive dot means the alarm lies in the half of space in front of the AI.
        return Vector3.Dot(toAlarm, AIObj.transform.forward) > 0.0f;
    }

    /// <summary>
    /// Ends the chase by asking for a local search before KillSelf; without a LocalSearchRequested
    /// decision it only logs and ends.
    /// </summary>
    private void Kill()
    {
        LocalSearchRequested localSearchDecision = AIObj.DecisionManager.GetDecisionOfType<LocalSearchRequested>();
        if (localSearchDecision != null)
        {
            LocalSearch.Plan localSearchPlan = null;
            if (m_target != null && m_target.IsMovingEntity())
            {
                MovingEntity entity = m_target.GetMovingEntity();
                // A moving target gives a search that starts from where the target is now; any
                // other target gives an unguided search of the AI's room.
                localSearchPlan = new LocalSearch.InitialPositionPlan(new LocalSearch.GoToPointData(entity.transform.position), entity, int.MaxValue);
            }
            else
            {
                localSearchPlan = new LocalSearch.UnguidedPlan(new LocalSearch.SearchRoomData(AIObj), int.MaxValue);
            }

            LocalSearch localSearch = ScriptableObject.CreateInstance<LocalSearch>();
            // The LocalSearch is destroyed if its init fails, so no unused instance is left
            // behind.
            if (localSearch.InitCheckReturnValue(localSearchPlan, LocalSearch.DurationTime(LocalSearch.Duration.Normal), false))
            {
                localSearchDecision.SetBehaviour(localSearch);
            }
            else
            {
                Destroy(localSearch);
            }
        }
        else
        {
            Debug.LogError("Chase unable to push local search at end as AI doesn't have a LocalSearchRequested decision.", AIObj);
        }
        KillSelf();
    }
		
	// Member Variables
	private VisionSenseTarget m_target;
	private Chase.State state;
	private SimpleNode m_targetSimpleNode;
	
    /// <summary>
    /// Max chasers per target, read from level data in Start; it is 1 if the tunable is missing and
    /// stays 0 when there is no level data.
    /// </summary>
    private int m_maxChasers = 0;
    private bool m_chasingToExtrapolatedTargetPos = false;
    private MovingEntity m_TargetMovingEntity = null;
    private AINormal aiNorm = null;

    private float m_timeSinceSeenTarget = 0.0f;
    /// <summary>
    /// Handle of the pushed turn-speed multiplier, or -1 when none is pushed.
    /// </summary>
    int m_increasedRotationSpeedApplied = -1;

    NNConstraint m_astarPathConstraint = NNConstraint.Default;
}
