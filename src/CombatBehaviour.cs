using Pathfinding;
using PowerTools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class CombatBehaviour : AIBehaviour
{
    public CombatBehaviour() : base(Type.CombatBehaviour) { }

    private VisionSenseTarget m_target = null;
    private MovingEntity m_targetMovingEntity = null;
    private Health m_targetHealth = null;
    private PlayerControl m_targetPlayerControl = null;
    private Gun m_CurrentHeldGun = null;

    // states
    private CombatBase[] m_states;
    private CombatBase m_currentState = null;

    // ai type
    private struct AIData
    {
        public bool m_canTakeCover;
        public float m_preferredAttackRangeMin;
        public float m_preferredAttackRangeTarget;
        public float m_preferredAttackRangeMax;
    }
    private AIData m_aiData;

    public AINormal aiNorm = null;

    // state machines
    private CombatMoveToTacticalPosition m_combatMoveToTaticalPosition = null;
    private CombatRetreat m_combatRetreat = null;
    private CombatInCover m_combatInCover = null;
    private CombatHoldInCover m_combatHoldInCover = null;

    // internal values
    private float m_timeSinceLastSawTarget = 0; //time since we last saw the target (0 == this frame)

    // details about targeting e.g. walked away, can't see player etc
    private Vector3 m_targetStartPosition;
    private INode m_targetNode = null;

    // allows us to delay shooting at the player after detecting them so it should give the impression of the AI being suprised
    static bool m_shootDelayTimesSet = false;
    static float m_shootDelayTime = 1f;

    static float m_shootDelayTimeFromCalm = 2f;

    float m_timeToWaitForShootDelay = 10f;

    float m_countDelayTime = 0.0f;

    bool m_canShoot = false;

    AIBehaviour.RaiseGunType m_raiseGunType = AIBehaviour.RaiseGunType.None;

    // allows us to delay the player seen stat after a short time to simulate reaction time on detecting the player
    public static bool m_delayBeforeSeenSet = false;
    public static float m_delayBeforeSeen = 1.0f;

    // value for buffers
    private const int m_actualTrajectArraySize = 60;
    public Vector3[] TrajectPositionsBuffer = new Vector3[m_actualTrajectArraySize];

    // repeated sounds because being in combat
    private float m_timeSincePlayedInCombatSound = 0.0f;

    /**
    * Called on creation so we can pass information to the behaviour.
    */
    public void Init(VisionSenseTarget target, Gun gun)
    {
        m_target = target;
        m_targetMovingEntity = m_target.GetMovingEntity();
        m_targetPlayerControl = m_targetMovingEntity as PlayerControl;
        m_targetHealth = m_targetMovingEntity.GetHealthComponent();
        m_CurrentHeldGun = gun;
    }

    // initialise states
    public override void Start()
    {
        base.Start();

        // initialize AI specific data
        InitialiseAISpecificData();

        LevelData levelData = PersistentScripts.LevelData.value();
        // The delay times are static and shared by every CombatBehaviour, so level data is read
        // only until one read succeeds. On failure the defaults stay and each later Start tries
        // again.
        if (!m_shootDelayTimesSet)
        {
            // TryGetValue writes its out value even when the lookup fails, so a failed read can
            // overwrite the static defaults of 1 and 2 seconds. The log message relies on this.
            if (levelData == null ||
                !levelData.TryGetValue("ShootDelayTimes/ShootDelayTime", out m_shootDelayTime) ||
                !levelData.TryGetValue("ShootDelayTimes/ShootDelayTimeFromCalm", out m_shootDelayTimeFromCalm))
            {
                Debug.LogError("Failed to get shoot delay times, AI will be shooting immediatly as a result");
            }
            else
            {
                m_shootDelayTimesSet = true;
            }
        }

        // Read separately from the shoot delays, so one of the two groups can be set while the
        // other keeps retrying.
        if (!m_delayBeforeSeenSet)
        {
            if (levelData == null ||
                !levelData.TryGetValue("SeenDelays/CombatSeenDelay", out m_delayBeforeSeen))
            {
                Debug.LogError("Failed to get delay before seen times, AI will fire player seen stat immediately when entering combat");
            }
            else
            {
                m_delayBeforeSeenSet = true;
            }
        }

        // constructive states
        m_combatMoveToTaticalPosition = new CombatMoveToTacticalPosition(this);
        m_combatRetreat = new CombatRetreat(this);
        m_combatInCover = new CombatInCover(this);
        m_combatHoldInCover = new CombatHoldInCover(this);

        // SetCombatState finds states by type with Array.Find, so each CombatBase.Type should
        // appear only once here. For a type not in this list, the current state becomes null.
        m_states = new CombatBase[]{
            new CombatMoveToAttack(this),
            m_combatMoveToTaticalPosition,
            new CombatAttack(this),
            m_combatRetreat,
            m_combatInCover,
            new CombatRetreatToCover(this),
            m_combatHoldInCover,
            new CombatEvade(this),
            new CombatThrowGrenade(this)
        };

        // The engaged sound and spotted voice line play only when SetInCombat returns true. The
        // threat event below is cached either way.
        if (m_aiDirector.SetInCombat(m_targetPlayerControl, AIObj, true))
        {
            audio_Manager.Play("Spec_CombatEngaged", AudioManager.Category.SFX, false,
                PooledObject<AudioLocation>.GetInstance().Construct(true), false);
            AIObj.AIVO.RequestPlayVO(VOManager.VO.PlayerSpotted, 0, true);
        }

        AIObj.AIThreatEventCache.CacheEventReport(new AIThreatEvent(new CombatAIThreatId(m_targetPlayerControl, m_aiDirector), AIObj.gameObject,
            global::AIDirector.ThreatEvent.CombatEngaged, VOManager.VO.None, null, AIObj.m_aiDirector));

        // Null when the AI is not an AINormal. The threat reporting in BehaviourIndicator and
        // KillCheck is then skipped.
        aiNorm = AIObj as AINormal;
    }

    /// <summary>
    /// States are disposed only once because m_states is cleared afterwards, so a second call does
    /// nothing.
    /// </summary>
    public void OnDestroy()
    {
        if (m_states != null)
        {
            foreach (CombatBase combatBase in m_states)
            {
                combatBase.Dispose();
            }
            m_states = null;
        }
    }

    // set up some state data
    public override void TopOfStack()
    {
        base.TopOfStack();

        m_timeSinceLastSawTarget = 0.0f;
        // Starting at -1 means the first "InCombat" sound plays about 2 seconds after this
        // behaviour reaches the top, not 1 second.
        m_timeSincePlayedInCombatSound = -1.0f;
        m_countDelayTime = 0.0f;

        // Records where the target stood on entering combat. KillCheck compares against this to
        // decide the target has walked away, more than 4 units.
        if (m_target != null)
        {
            m_targetStartPosition = m_target.transform.position;
        }

        // set initial state
        SetInitialState();

        if (AIObj != null)
        {
            AIObj.StartCoroutine(SeePlayerAfterDelay());
        }

        // Runs even when AIObj is null, so a null AIObj throws here despite the check above.
        AIObj.RVOControllerComponent.disableAvoidance = true;
    }

    /// <summary>
    /// Reports the seen stat only after the reaction delay. It is skipped if the AI was neutralised
    /// or stunned after the delay began, or is dead.
    /// </summary>
    private IEnumerator SeePlayerAfterDelay()
    {
        // capture current time
        float beganTimeStep = Time.realtimeSinceStartup;

        // wait for the delay
        yield return new WaitForSeconds(m_delayBeforeSeen);

        // beganTimeStep uses realtime while the wait uses scaled game time. The comparison assumes
        // LastTimeNuralised and BecameStunnedTime are on the same realtime clock.
        if ((AIObj.LastTimeNuralised < beganTimeStep)
            && (AIObj.GetHealthComponent().BecameStunnedTime < beganTimeStep)
            && !AIObj.GetHealthComponent().Dead())
        {
            StatEventSystem.ReportStat(StatsEvent.SeenByEnemy, m_targetPlayerControl, null);
        }
    }

    /// <summary>
    /// Passing Invalid calls LeavingState on the active state and leaves m_currentState null.
    /// Accessors that call m_currentState would then throw.
    /// </summary>
    public override void LeavingTopOfStack()
    {
        // leaving combat
        SetCombatState(CombatBase.Type.Invalid);

        AIObj.RVOControllerComponent.disableAvoidance = false;

        base.LeavingTopOfStack();
    }

    public Vector3 LastCheckedGrenadePos { get; set; }
    public bool LastPositionSet { get; set; }
    public float GrenadePositionTimer { get; set; }

    public override void UpdateBehaviour(UpdateTime updateTime)
    {
        base.UpdateBehaviour(updateTime);


        // Removes this behaviour once something else is on top of the stack, unless that is a
        // grenade evade or an explosion reaction. It waits while the stack is locked for
        // animating.
        if (!AIObj.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>() && !AIObj.BehaviourStack.CurrentBehaviourIsType<EvadeGrenade>() && !AIObj.BehaviourStack.CurrentBehaviourIsType<ExplosionReactionAnimationBehaviour>())
        {
            if (!AIObj.BehaviourStack.allowBehaviourChange &&
                AIObj.BehaviourStack.CurrentBlockReason == BehaviourStack.BehaviourStackChangeBlockReason.Animating)
            {
                return;
            }

            KillSelf();
        }
    }

    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        base.ExecuteBehaviour(updateTime);

        // Target switching is held back for the first 1.5 seconds on top of the stack, so two
        // players at similar range do not cause switching every frame.
        if (TopOfStackTime > 1.5f)
        {
            Vector3 delta = m_target.transform.position - AIObj.transform.position;
            float closestMagSq = delta.sqrMagnitude;
            VisionSenseTarget closestTarget = null;

            //check for different potential players to target
            SensedObject[] sensedObjectsArray;
            int count = AIObj.Senses.GetSensedObjects(out sensedObjectsArray);
            for (int i = 0; i < count; i++)
            {
                var sensedObject = sensedObjectsArray[i];
                if (sensedObject != null)
                {
                    VisionSenseTarget visionSenseTarget = sensedObject.visionSenseTarget;
                    // Only other players strictly closer than the current target count, so ties
                    // keep the current target.
                    if (visionSenseTarget != null && visionSenseTarget != m_target && visionSenseTarget.IsPlayer())
                    {
                        Vector3 toNewTarget = visionSenseTarget.transform.position - AIObj.transform.position;
                        float currentMagSq = toNewTarget.sqrMagnitude;
                        if (currentMagSq < closestMagSq)
                        {
                            closestMagSq = currentMagSq;
                            //if the target is the same, we don't need to do a state change
                            //if it's a different target, then we need to replace the current state with a new one with the different player as the target,
                            //and we want it to allow the state we're currently leaving to be able to come out of stack with a call to 'KillSelf'
                            closestTarget = visionSenseTarget;
                        }
                    }
                }
            }

            if (closestTarget != null)
            {
                // Switching target replaces this behaviour with a fresh one aimed at the new
                // target. Preservation keeps this one on the stack so KillSelf can take it out
                // properly.
                var newCombatBehaviour = ScriptableObject.CreateInstance<CombatBehaviour>();
                newCombatBehaviour.Init(closestTarget, m_CurrentHeldGun);

                AIObj.BehaviourStack.AddToStackWithPreservation(this, newCombatBehaviour);
                KillSelf();
                return;
            }
        }

        // Plays the looping combat sound at most once per second of behaviour time.
        m_timeSincePlayedInCombatSound += updateTime.deltaTime;
        if (m_timeSincePlayedInCombatSound >= 1.0f && audio_Manager != null)
        {
            audio_Manager.Play("InCombat", AudioManager.Category.SFX, false,
                PooledObject<AudioLocation>.GetInstance().Construct(AIObj.gameObject, false, -1.0f, 2.0f, false), false);
            m_timeSincePlayedInCombatSound = 0.0f;
        }

        // Order matters here. Visibility must update first, because shoot delay, shooting and the
        // range check all read m_timeSinceLastSawTarget for this frame.
        CheckTargetSeeable(updateTime);
        CalculateShootDelay(updateTime);
        ShootingUpdate();

        CombatBase.RangeState targetInRangeAndVisible = TargetInRangeAndVisible();

        // work out if we are at the desired spot
        bool almostAtStoppingDistance =
            m_targetNode != null ? IsAlmostAtStoppingDistance(m_targetNode.GetTargetPosition(), 1.0f) : true;

        CombatBase.UpdateData updateData = new CombatBase.UpdateData();
        {
            updateData.m_behaviourUpdateTime = updateTime;
            updateData.m_target = m_target;
            updateData.m_targetPosition = GetTargetPosition();
            updateData.m_gun = m_CurrentHeldGun;
            updateData.m_targetInRangeAndVisible = targetInRangeAndVisible;
            updateData.m_timeSinceLastSawTarget = m_timeSinceLastSawTarget;
            updateData.m_okToTakeCover = m_aiData.m_canTakeCover;
            updateData.m_minAttackDistance = m_aiData.m_preferredAttackRangeMin;
            updateData.m_targetAttackDistance = m_aiData.m_preferredAttackRangeTarget;
            updateData.m_almostAtStoppingDistance = almostAtStoppingDistance;
        }

        if (m_currentState != null)
        {
            CombatBase.UpdateReturnData updateReturnData = new CombatBase.UpdateReturnData();

            m_currentState.Update(ref updateData, ref updateReturnData);
            // A state change takes priority. The target position the state returned is ignored on
            // the frame it asks to change.
            if (updateReturnData.m_newState != CombatBase.Type.Invalid)
            {
                // new state
                SetCombatState(updateReturnData.m_newState);
            }
            else
            {
                // target
                if (!SetObjectivePositionCheckReturnValue(updateReturnData.m_targetPosition, updateReturnData.m_waitForPath))
                {
                    // failed to get target, go to a new state
                    CombatBase.Type newStateFromTargetFailure = m_currentState.FailedToSetTargetPosition(ref updateData);
                    if (newStateFromTargetFailure != CombatBase.Type.Invalid)
                    {
                        SetCombatState(newStateFromTargetFailure);
                    }
                }
            }
        }

        // kill if target is no longer valid
        KillCheck(almostAtStoppingDistance);
    }

    /**
    */
    public override AIBehaviour.RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
    {
        // While a state wants to shoot, this behaviour supplies the target and aim point.
        // Otherwise the base behaviour decides.
        if (m_raiseGunType != AIBehaviour.RaiseGunType.None)
        {
            targetMovingEntity = m_targetMovingEntity;
            aimPos = GetAimPosition();
            return m_raiseGunType;
        }
        return base.RaiseGun(ref targetMovingEntity, ref aimPos);
    }

    public override AI.VisionConeType GetVisionConeType()
    {
        return AI.VisionConeType.Attack;
    }

    /// <summary>
    /// These three accessors assume a current state exists, which is not true after
    /// LeavingTopOfStack or when no gun type matched.
    /// </summary>
    public CombatBase.Type GetCurrentCombatType()
    {
        return m_currentState.GetCombatType();
    }

    public string GetDebugString()
    {
        return m_currentState.GetDebugString();
    }

    public override AIManager.MovementSpeed GetMovementSpeed()
    {
        return m_currentState.GetMovementSpeed(m_raiseGunType);
    }

    public void SetInCoverData(RaycastHit rayHitCover, int coverAnimType)
    {
        m_combatInCover.Init(rayHitCover, coverAnimType);
        m_combatHoldInCover.Init(rayHitCover, coverAnimType);
    }

    /// <summary>
    /// Damage from a different player switches target to the attacker, the same way as the
    /// proximity switch. Other damage is passed on to the state.
    /// </summary>
    public void HasTakenDamage(DamageDealer doneBy)
    {
        if (doneBy.IsPlayer && (doneBy.Player.MovingEntity.VisionSenseTarget != m_target))
        {
            // Found new player to target while in combat, shoot them instead 

            var newCombatBehaviour = ScriptableObject.CreateInstance<CombatBehaviour>();
            newCombatBehaviour.Init(doneBy.Player.MovingEntity.VisionSenseTarget, m_CurrentHeldGun);

            AIObj.BehaviourStack.AddToStackWithPreservation(this, newCombatBehaviour);
            KillSelf();

            return;
        }
        else if (m_currentState != null)
        {
            m_currentState.OnEvent(CombatBase.CombatEvent.TakenDamage);
        }
    }

    public void GrenadeThrown()
    {
        if (m_currentState != null)
        {
            m_currentState.OnEvent(CombatBase.CombatEvent.GrenadeThrown);
        }
    }

    public override eBehaviourIndicator BehaviourIndicator
    {
        get
        {
            // Shows the radio indicator while a combat threat report is being made, and otherwise
            // shows aggression.
            return aiNorm != null && aiNorm.m_aiCombatThreatReporter.ReportInProgress ? eBehaviourIndicator.Radio : eBehaviourIndicator.Agro;
        }
    }

    public override bool InstantVisionSense()
    {
        return true;
    }

    public override bool ShouldHeadLookAround()
    {
        return false;
    }

    public override float GetMaxSpeedSlowdownRate()
    {
        return float.MaxValue;
    }

    public override AIBehaviour.StateOfMind GetStateOfMind()
    {
        return StateOfMind.Agro;
    }

    public Vector3 GetTargetPosition()
    {
        return m_targetNode != null ? m_targetNode.GetTargetPosition() : AIObj.transform.position;
    }

    public VisionSenseTarget Target { get { return m_target; } }
    public PlayerControl TargetPlayer { get { return m_targetPlayerControl; } }
    public CombatBase CurrentState { get { return m_currentState; } }

    /// <summary>
    /// Use this to work out an attack distance for each variant, limited by the maximum range of the gun they are holding
    /// </summary>
    /// <param name="gun">The gun</param>
    /// <param name="variant">The variant of the enemy</param>
    /// <param name="min">The min attack range</param>
    /// <param name="max">The max attack range</param>
    public static void GetMinMaxAttackDistance(Gun gun, EnemyVariants.EnemyVariantsKing variant, out float min, out float max)
    {
        // With no gun, the range is limited only by the variant. For example, a gun range of 15
        // with a variant range of 5 to 25 gives a min of 5 and a max of 15.
        float gunMax = gun != null ? gun.m_maxRange : float.MaxValue;

        float aiMin = EnemyVariants.GetAttackRangeMin(variant);
        float aiMax = EnemyVariants.GetAttackRangeMax(variant);

        // If the gun range is below the variant minimum, min and max both become the gun range, so
        // the preferred band has zero width.
        min = Mathf.Min(gunMax, aiMin);
        max = Mathf.Min(gunMax, aiMax);
    }

    // -------------------------------------------------------------------------

    /**
    * Set a new combat state. If the state type is the same as the current one then the current one will be reused.
    * Will leave one state and enter a new one.
    * If passed in state is invalid then we won't enter a new one.
    */
    private void SetCombatState(CombatBase.Type type)
    {
        // Asking for the current type again does nothing, so that state is not restarted. Invalid
        // always leaves the current state.
        if (m_currentState == null || type == CombatBase.Type.Invalid || type != m_currentState.GetCombatType())
        {
            if (m_currentState != null)
            {
                m_currentState.LeavingState();
            }

            m_currentState = type != CombatBase.Type.Invalid ?
                Array.Find(m_states, s => s.GetCombatType() == type) : null;

            if (m_currentState != null)
            {
                m_currentState.EnteringState();
            }
        }
    }

    private void InitialiseAISpecificData()
    {
        float minAttackDistance;
        float maxAttackDistance;
        GetMinMaxAttackDistance(m_CurrentHeldGun, AIObj.ClassType.m_VariantType, out minAttackDistance, out maxAttackDistance);

        m_aiData = new AIData
        {
            m_canTakeCover = EnemyVariants.GetVariantUseCover(AIObj.ClassType.m_VariantType),
            m_preferredAttackRangeMin = minAttackDistance,
            m_preferredAttackRangeTarget = (minAttackDistance + maxAttackDistance) * 0.5f,
            m_preferredAttackRangeMax = maxAttackDistance
        };
    }

    /**
    * Based on the AI type we will use a different set of activities.
    */
    private void SetInitialState()
    {
        if (AIObj != null)
        {
            if (AIObj.ClassType != null)
            {
                if (m_CurrentHeldGun != null)
                {
                    switch (AIObj.ClassType.StartingType)
                    {
                        case ClassType.type.type1:
                            // Type1 and type2 use the same rule: retreat first when the variant
                            // may use cover.
                            SetCombatState(m_aiData.m_canTakeCover ? CombatBase.Type.Retreat : CombatBase.Type.MoveToTacticalPosition);
                            break;
                        case ClassType.type.type2:
                            SetCombatState(m_aiData.m_canTakeCover ? CombatBase.Type.Retreat : CombatBase.Type.MoveToTacticalPosition);
                            break;
                        case ClassType.type.type3:
                            SetCombatState(CombatBase.Type.MoveToTacticalPosition);
                            break;
                        case ClassType.type.type4:
                            SetCombatState((AIObj.ClassType.m_VariantType == EnemyVariants.EnemyVariantsKing.Class4Variant2)
                                ? CombatBase.Type.MoveToAttack : CombatBase.Type.MoveToTacticalPosition);
                            break;
                        case ClassType.type.type5:
                            SetCombatState(CombatBase.Type.MoveToAttack);
                            break;
                        default:
                            Debug.LogError("New class type, this code will be broken");
                            SetCombatState(CombatBase.Type.MoveToTacticalPosition);
                            break;
                    }
                }
                else
                {
                    // An AI with no gun still gets a state so the update loop keeps running, but
                    // the range data assumes an unlimited gun range.
                    Debug.LogError("AI in combat is holding no gun [click me]", AIObj);

                    // just set to something
                    SetCombatState(CombatBase.Type.MoveToTacticalPosition);
                }
            }
            else
            {
                Debug.Log("AIObj.ClassType is null");
            }
        }
        else
        {
            Debug.Log("AIObj is null");
        }
    }

    /**
    * Checking if state can shoot the target
    */
    private CombatBase.ShootType CanShoot()
    {
        return m_currentState.CanShoot();
    }

    /**
    * Function for checking whether target is visible.
    */
    private bool CanSeeTarget()
    {
        // if we have saw the target this frame
        return m_timeSinceLastSawTarget == 0.0f;
    }

    /**
    * Checking if target is in range
    */
    private CombatBase.RangeState TargetInRangeAndVisible()
    {
        // if we can actually see the target then check if we want to fire
        if (CanSeeTarget())
        {
            // Check direct line of sight
            Vector3 posStart = AIObj.GetHead().GetEyePosition();
            // Aims the line of sight one unit above the target's root, not at its feet.
            Vector3 posEnd = m_target.transform.position + Vector3.up;
            Vector3 deltaPos = posEnd - posStart;
            float toTarget = deltaPos.magnitude;
            // The direction is normalised by dividing by the distance. A target exactly at eye
            // position would give a zero length.
            if (!PhysicsHelper.RaycastVision(posStart, deltaPos / toTarget, toTarget, AIObj.gameObject, m_target.colliders))
            {
                // view is blocked
                return CombatBase.RangeState.InSightButBlocked;
            }

            // Check for range
            float distSq = (m_target.transform.position - AIObj.transform.position).sqrMagnitude;
            // Squared distances avoid square roots. With min 5, target 10 and max 15, a distance
            // of 12 gives MinimalDamage.
            if (distSq < (m_aiData.m_preferredAttackRangeMin * m_aiData.m_preferredAttackRangeMin))
            {
                // too close to target, often we want to go back to range
                return CombatBase.RangeState.TooClose;
            }
            else if (distSq <= (m_aiData.m_preferredAttackRangeTarget * m_aiData.m_preferredAttackRangeTarget))
            {
                // target is in the range we prefer it to attack at
                return CombatBase.RangeState.TargetDistance;
            }
            else if (distSq <= (m_aiData.m_preferredAttackRangeMax * m_aiData.m_preferredAttackRangeMax))
            {
                // final value of max range we will allow an AI to attack the target at, but we would prefer it to be closer
                return CombatBase.RangeState.MinimalDamage;
            }
        }
        // Targets that are out of sight, and visible targets beyond max range, both count as
        // TooFar.
        return CombatBase.RangeState.TooFar;
    }

    /**
    * Set a new target position if it differs enough from the current one.
    * Returns false if the new position could not be set.
    */
    private bool SetObjectivePositionCheckReturnValue(Vector3 position, bool shouldWaitForPathResultBeforeMoving)
    {
        // kind of new target
        if ((m_targetNode == null || (m_targetNode.GetTargetPosition() - position).sqrMagnitude > StoppingDistClose))
        {
            SimpleNode newNode = new SimpleNode();
            if (newNode.SetTargetPositionCheckReturnValue(position))
            {
                m_targetNode = newNode;
                // first step will be target pos
                PopulateTargetNodeList(m_targetNode, shouldWaitForPathResultBeforeMoving);

                return true;
            }

            // On failure the old node is kept, so GetTargetPosition still returns the last good
            // target.
            return false;
        }
        return true;
    }

    /**
     * every so often check if we can still see target, 
     * do everything in easier to access floats or bools
     * logic gun needs to be able to access target (this is used for when they fire to check if they can see the target)
     */
    private void CheckTargetSeeable(UpdateTime updateTime)
    {
        bool canSeeTarget = false;
        bool forceCheck = false;
        AIObj.Senses.ForEachPotentiallySensedObjectForSensor(Sensor.SensorType.Eyes, forceCheck,
            delegate (Sensor sensor, SensedObject sensed, SensorData.RealSensorData realSensorData)
            {
                // Returning false stops the iteration once the target is found.
                if (sensed.GetGameObject() == m_target.gameObject)
                {
                    canSeeTarget = true;
                    return false;
                }
                return true;
            }
        );

        if (canSeeTarget)
        {
            m_timeSinceLastSawTarget = 0;
        }
        else
        {
            m_timeSinceLastSawTarget += updateTime.deltaTime;
        }
    }

    private void CalculateShootDelay(UpdateTime updateTime)
    {
        if (!m_canShoot)
        {
            // if greater than 10 seconds
            if (AIObj.TimeSinceLastInChase > m_timeToWaitForShootDelay || !AIObj.HasBeenInChaseBeahaviourAtleastOnce)
            {
                m_countDelayTime += updateTime.deltaTime;
                if (AIObj.TimeSinceCalm > m_shootDelayTimeFromCalm && m_countDelayTime >= m_shootDelayTime)
                {
                    // Once set, m_canShoot is never cleared in this behaviour. Re-entering the top
                    // of the stack resets the counter but not this flag.
                    m_canShoot = true;
                }
            }
            else if (AIObj.TimeSinceCalm > m_shootDelayTimeFromCalm)
            {
                m_canShoot = true;
            }
        }
    }

    private Vector3 GetAimPosition()
    {
        // adjust the target height, but don't do the for miss ones
        float targetY = m_target.IsMovingEntity()
            ? m_target.transform.position.y + ((m_target.GetMovingEntity().GetHead().GetHeadPosition().y - m_target.transform.position.y) * 0.8f)
            : 0.0f;

        LastKnownPosition lastKnownPosition = AIObj.GetLastKnownPosition(m_target.gameObject, true);

        Vector3 unadjustedTargetPos = lastKnownPosition != null ? lastKnownPosition.GetPosition() : m_targetMovingEntity.transform.position;

        // keep the horizontal position and use the adjusted height
        return new Vector3(unadjustedTargetPos.x, targetY, unadjustedTargetPos.z);
    }

    private void ShootingUpdate()
    {
        CombatBase.ShootType shootType = CanShoot();

        if (shootType != CombatBase.ShootType.CantShoot)
        {
            LastKnownPosition lastKnownPosition = AIObj.GetLastKnownPosition(m_target.gameObject, true);
            Vector3 unadjustedTargetPos = lastKnownPosition != null ? lastKnownPosition.GetPosition() : m_targetMovingEntity.transform.position;
            // Aims without needing sight when the target was seen within the last 2 seconds and
            // the last known position is within 1 unit of the real one.
            bool constantAim = m_timeSinceLastSawTarget < 2.0f
                && (unadjustedTargetPos - m_targetMovingEntity.transform.position).sqrMagnitude < 1.0f * 1.0f;

            m_raiseGunType = (shootType == CombatBase.ShootType.CanShoot_ConstantAim || constantAim) ? AIBehaviour.RaiseGunType.AtTargetFire : AIBehaviour.RaiseGunType.AtTargetFireRequireSight;
            if (!m_canShoot)
            {
                m_raiseGunType = AIBehaviour.RaiseGunType.AtTarget;
            }

            if (m_canShoot
                && !AIObj.AnimatorComponent.GetBool(AnimationID.Throw)
                && CanSeeTarget())
            {
                // Inside max range with the target visible and shooting allowed, the AI is made to
                // require sight. This overrides the constant aim chosen above.
                if ((m_targetMovingEntity.transform.position - AIObj.transform.position).sqrMagnitude < m_aiData.m_preferredAttackRangeMax * m_aiData.m_preferredAttackRangeMax)
                {
                    m_raiseGunType = RaiseGunType.AtTargetFireRequireSight;
                }
            }
        }
        else
        {
            m_raiseGunType = AIBehaviour.RaiseGunType.None;
        }
    }

    /**
    * Ends combat when the target is dead, downed, no longer in a normal state or lost for too long.
    * When the target has moved away, hands over to chasing or moving to the player.
    */
    private void KillCheck(bool almostAtStoppingDistance)
    {
        bool targetDowned = m_targetHealth.Downed;

        // Combat ends if the target is dead, downed or not in the normal player state, or has been
        // unseen for over 20 seconds.
        if (m_targetHealth.Dead() || targetDowned || (m_targetPlayerControl != null && m_targetPlayerControl.playerState != PlayerControl.PlayerState.Playing) || m_timeSinceLastSawTarget > 20.0f)
        {
            // A downed player who is not yet being interrogated gets an interrogation request
            // before combat ends. This only happens if the decision exists.
            if (targetDowned && m_targetPlayerControl != null && m_targetPlayerControl.BeingInterrogated == false)
            {
                var interrogate = AIObj.DecisionManager.GetDecisionOfType<InterrogateRequested>();
                if (interrogate != null)
                {
                    Interrogate newBehaviour = ScriptableObject.CreateInstance<Interrogate>();
                    newBehaviour.m_InterrogateTarget = m_targetPlayerControl;
                    interrogate.SetBehaviour(newBehaviour);
                }
            }
            KillSelf();
        }
        else
        {
            // This requires the target to be visible by the vision test while the eyes did not
            // sense it this frame.
            bool canSeeTarget = (m_target.IsVisible(AIObj) != VisionSenseTarget.VisibleState.Invisible) && m_timeSinceLastSawTarget > 0.0f;

            // The second case is when the target has moved over 4 units (16 squared) from where
            // combat began, and is at or beyond max attack range.
            if ((canSeeTarget && almostAtStoppingDistance) ||
                ((m_targetStartPosition - m_target.transform.position).sqrMagnitude > 16.0f
                && (m_target.transform.position - AIObj.transform.position).sqrMagnitude >= m_aiData.m_preferredAttackRangeMax * m_aiData.m_preferredAttackRangeMax))
            {
                // While retreating, the AI hands over only if it can see the target, so a retreat
                // is not cut short to start a chase.
                if (canSeeTarget || GetCurrentCombatType() != CombatBase.Type.Retreat)
                {
                    // Type5 moves to the player instead of chasing. In either case a behaviour
                    // that rejects its target is destroyed, but this behaviour still ends.
                    if (AIObj.ClassType.StartingType != ClassType.type.type5)
                    {
                        Chase chaseBehaviour = ScriptableObject.CreateInstance<Chase>();
                        if (chaseBehaviour.SetTargetCheckReturnValue(m_target, false))
                        {
                            AIObj.BehaviourStack.AddToStackWithPreservation(this, chaseBehaviour);
                            if (aiNorm != null && AIObj.AIThreatEventCache.HasUnreportedEvents() && !RadioJammer.RadiosJammed)
                            {
                                aiNorm.m_aiCombatThreatReporter.MakeReportIfPossible();
                            }
                        }
                        else
                        {
                            Destroy(chaseBehaviour);
                        }
                    }
                    else
                    {
                        MoveToPlayer moveToPlayerBehaviour = ScriptableObject.CreateInstance<MoveToPlayer>();
                        if (moveToPlayerBehaviour.SetTargetCheckReturnValue(m_target.GetPlayer(), true))
                        {
                            AIObj.BehaviourStack.AddToStackWithPreservation(this, moveToPlayerBehaviour);
                        }
                        else
                        {
                            Destroy(moveToPlayerBehaviour);
                        }
                    }

                    KillSelf();
                }
            }
        }
    }
}
