/*
 * An AI behaviour that sends the AI toward a sensed live player, or toward a dead or stunned AI
 * nobody has reported yet, and then gives up after a time limit or on arrival.
 * SetTargetCheckReturnValue must be called before the behaviour runs; without it the state stays
 * Invalid and ExecuteBehaviour logs an error and kills the behaviour. If an initial animation is
 * requested, the AI first pauses, turns to face the target and plays an alarmed animation until an
 * animation trigger ends the pause. While walking, each update rescans the eyes sensor, retargets
 * onto valid sightings and counts repeated sightings to switch to running. A static list of live
 * instances lets Start skip the spotted sound when another instance already chases the same
 * target.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvestigatePlayer : AIBehaviour {
  public enum InvestigateTargetType {
    None = 0,
    AlivePlayer = 1,
    DeadOrStunnedAI = 2,
  }
  
  public enum MovementSpeed {
    Walk = 0,
    Investigate = 1,
    Run = 2,
  }
  
  /// <summary>
  /// The timed give-up after m_minNotSensedTargetKillTime only fires when the approximate remaining
  /// path distance is at or below this value.
  /// </summary>
  private const float kMinPathDistanceRemainingForTimedKill = 3.5f;
  /// <summary>
  /// Both limits are compared with m_timeSinceSensedTarget, which sums updateTime.deltaTime and is
  /// reset whenever a valid target is sensed.
  /// </summary>
  private readonly float m_minNotSensedTargetKillTime = 5f;
  private readonly float m_maxNotSensedTargetKillTime = 45f;
  /// <summary>
  /// Extra distance used in two places: in the kill-when-close decision made by Start, and as the
  /// margin passed to IsAlmostAtStoppingDistance.
  /// </summary>
  private readonly float m_KillWhenCloseAdditionalDistance = 1f;
  
  /// <summary>
  /// Minimum gap in Time.realtimeSinceStartup between two sightings that count toward
  /// m_numTimesPlayerSensed.
  /// </summary>
  private const float m_timeRequiredBetweenSenses = 1.5f;
  
  private VisionSenseTarget m_target = null;
  private SimpleNode m_targetSimpleNode = null;
  private float m_timeSinceSensedTarget;
  private int m_pathFindingDisabledKey;
  /// <summary>
  /// Reaching 3 makes IsHightenAlertInvestigate true, which forces running speed.
  /// </summary>
  private int m_numTimesPlayerSensed;
  private float m_sensedFrameTime;
  /// <summary>
  /// Latch cleared when a sighting is counted and set again on the first update with no valid
  /// sighting, so one continuous sighting counts once.
  /// </summary>
  private bool m_canSensePlayerAgain = true;
  private bool m_killWhenClose;
  private bool m_PauseAnimationCompleted = false;
  private float m_PauseAnimationTimer = 0f;
  private float m_PauseAnimationTime = 0.1f;
  private bool m_PauseAnimationSet = false;
  private InvestigatePlayer.MovementSpeed m_movementSpeed;
  private bool m_shouldRaiseGun;
  /// <summary>
  /// GeneralInteraction animation values; one entry is picked at random by weapon hold type.
  /// </summary>
  private int[] m_AnimationPistolValues = new int[]
  {
    14,
    21,
    30
  };
  private int[] m_AnimationRifleValues = new int[]
  {
    20,
    22,
    31
  };

  public InvestigatePlayer()
    : base(AIBehaviour.Type.InvestigatePlayer)
  {
    this.state = InvestigatePlayer.State.Invalid;
  }
  
  /// <summary>
  /// Registry of started instances, filled in Start and emptied in Destroying.
  /// </summary>
  private static List<InvestigatePlayer> m_all = new List<InvestigatePlayer>();
  
  private InvestigatePlayer.State state;

  /// <summary>
  /// Classifies a sensed object; null or non-moving targets give None. A dead or stunned AI wins
  /// over an alive player, but only while no one has accounted for the body yet.
  /// </summary>
  public static InvestigateTargetType ValidInvestigateTarget(VisionSenseTarget visionSenseTarget, AI us, AIWaveManager aiWaveManager)
  {
    if (visionSenseTarget != null)
    {
      if (visionSenseTarget.IsMovingEntity())
      {
        MovingEntity movingEntity = visionSenseTarget.GetMovingEntity();
        PlayerControl playerControl = movingEntity as PlayerControl;
        AI ai = movingEntity as AI;
        bool flag = playerControl != null && playerControl.GetHealthComponent().Alive();
        bool flag2 = ai != null && (ai.GetHealthComponent().Dead() || ai.GetHealthComponent().Stunned());
        // Any one of three checks clears the body: the wave manager has seen it, our threat cache
        // holds it, or our ExpectedBodyNotReportedReport already queued it.
        if (flag2)
        {
          if (aiWaveManager != null && aiWaveManager.ObjectSeen(visionSenseTarget.gameObject))
          {
            flag2 = false;
          }
          else if (us != null && us.AIThreatEventCache.BodyCached(visionSenseTarget.gameObject))
          {
            flag2 = false;
          }
          else if (us != null)
          {
            ExpectedBodyNotReportedReport decisionOfType = us.DecisionManager.GetDecisionOfType<ExpectedBodyNotReportedReport>();
            if (decisionOfType != null && decisionOfType.BodyQueuedForReport(visionSenseTarget))
            {
              flag2 = false;
            }
          }
        }

        if (flag2)
        {
          return InvestigateTargetType.DeadOrStunnedAI;
        }
        if (flag)
        {
          return InvestigateTargetType.AlivePlayer;
        }
      }
    }
    return InvestigateTargetType.None;
  }
  
  public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
  {
    get
    {
      return AIBehaviour.eBehaviourIndicator.Suspicious;
    }
  }
  
  public override void Start()
  {
    base.Start();
    m_timeSinceSensedTarget = 0f;
    // The spotted sound plays at most once per calm period. It is suppressed when another
    // registered instance has the same target or the director reports the target in combat, and it
    // plays only for a local player. The flag is set even when no sound played. m_target must
    // already be set here.
    if (!AIObj.PlayedPlayerSpottedSoundSinceLastCalm)
    {
      bool flag = false;
      foreach (var ip in m_all)
      {
        if (ip.m_target == m_target)
        {
          flag = true;
          break;
        }
      }
      if (!flag)
      {
        flag = m_aiDirector.InvolvedInCombat(m_target.GetMovingEntity(), 0f);
      }
      if (!flag && m_target.IsPlayer() && m_target.GetPlayer().IsPlayerLocal)
      {
        audio_Manager.Play("Spec_PlayerSpotted", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1f, 1f, null, 0);
      }
      AIObj.PlayedPlayerSpottedSoundSinceLastCalm = true;
    }
    // Example: stopping distance 2 gives 2 + 1 + 1 = 4, squared 16; a target 5 away (25 > 16) sets
    // m_killWhenClose, so arrival plays the give-up animation instead of ending silently.
    float num = StoppingDistance() + m_KillWhenCloseAdditionalDistance + 1f;
    num = num * num;
    float sqrMagnitude = (m_target.transform.position - AIObj.transform.position).sqrMagnitude;
    m_killWhenClose = sqrMagnitude > num;

    // Added after the loop so this instance never matches itself.
    m_all.Add(this);
  }  
  
  /// <summary>
  /// Returns false and leaves state unchanged when the target is null or the node rejects its
  /// position, though m_target is overwritten either way. ExecuteBehaviour also calls this every
  /// update to retarget, with no initial animation.
  /// </summary>
  public bool SetTargetCheckReturnValue(VisionSenseTarget target, bool shouldWaitForPathResultBeforeMoving, bool shouldPlayInitialAnim, InvestigatePlayer.MovementSpeed movementSpeed, bool shouldRaiseGun)
  {
    m_target = target;
    if (m_target != null)
    {
      m_targetSimpleNode = new SimpleNode();
      if (m_targetSimpleNode != null)
      {
        if (m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_target.transform.position, true))
        {
          PopulateTargetNodeList(m_targetSimpleNode, shouldWaitForPathResultBeforeMoving, -1);
          if (shouldPlayInitialAnim)
          {
            state = InvestigatePlayer.State.PauseLookAtSeenPosition;
          }
          else
          {
            state = InvestigatePlayer.State.WalkingToTarget;
          }
          
          m_movementSpeed = movementSpeed;
          m_shouldRaiseGun = shouldRaiseGun;
          return true;
        }
      }
    }
    return false;
  }

  public VisionSenseTarget GetTarget()
  {
    return m_target;
  }

  public override AIBehaviour.StateOfMind GetStateOfMind()
  {
    return AIBehaviour.StateOfMind.Suspicious;
  }
  
  public override bool AllowedToCheckSpecificAlcove(ShadowVolume shadowVolume)
  {
    if (shadowVolume != null)
    {
      return shadowVolume.TrackableInThisVolume(m_target.GetMovingEntity(), true);
    }
    return false;
  }
  
  protected override VOManager.VO GetBehaviourStartedVO()
  {
    return VOManager.VO.Distracted;
  }
  
  /// <summary>
  /// Run, or three or more counted sightings, gives running; otherwise Investigate maps to
  /// investigating speed and Walk to walking.
  /// </summary>
  public override AIManager.MovementSpeed GetMovementSpeed()
  {
    if ((m_movementSpeed == InvestigatePlayer.MovementSpeed.Run) ||
        (IsHightenAlertInvestigate()))
    {
      return AIManager.MovementSpeed.RunningSpeed;
    }
    return (m_movementSpeed != InvestigatePlayer.MovementSpeed.Investigate) ? AIManager.MovementSpeed.WalkingSpeed : AIManager.MovementSpeed.InvestigatingSpeed;
  }
  
  /// <summary>
  /// A low raise applies only while walking and not during the give-up animation; every other case
  /// defers to the base class.
  /// </summary>
  public override AIBehaviour.RaiseGunType RaiseGun(ref MovingEntity targetMovingEntity, ref Vector3 aimPos)
  {
      if (m_shouldRaiseGun)
      {
          if ((state == InvestigatePlayer.State.WalkingToTarget) &&
              !m_WaitingForAnimationKill)
          {
              return AIBehaviour.RaiseGunType.RaiseGunLow;
          }
      }

    return base.RaiseGun(ref targetMovingEntity, ref aimPos);
  }
  
  public override bool ShouldHeadLookAround()
  {
    return false;
  }
  
  public override void TopOfStack()
  {
    
    m_aiDirector.SearchBehaviourStarted(AIObj);
    
    base.TopOfStack();
  }
  
  /// <summary>
  /// Leaving the top of the stack is terminal: path finding and the animation are restored before
  /// the behaviour ends.
  /// </summary>
  public override void LeavingTopOfStack()
  {
    base.LeavingTopOfStack();
    
    if (m_pathFindingDisabledKey != 0)
    {
            AIObj.EnablePathFinding(m_pathFindingDisabledKey);
      m_pathFindingDisabledKey = 0;
    }
    AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0, false);
    KillSelf();
  }
  
  /// <summary>
  /// Either reaction trigger, or Invalid, ends the pause phase.
  /// </summary>
  public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
  {
    base.AnimationTrigger(behaviourAnimation);
    
    if ((behaviourAnimation == BehaviourAnimationEnum.SeenSomethingReaction) ||
        (behaviourAnimation == BehaviourAnimationEnum.HeardSomethingReaction) ||
        (behaviourAnimation == BehaviourAnimationEnum.Invalid))
    {
      m_PauseAnimationCompleted = true;
    }
  }
  
  public override void ExecuteBehaviour(UpdateTime updateTime)
  {
    if (state == InvestigatePlayer.State.Invalid)
    {
      Debug.LogError("Target not set for InvestigatePlayer behaviour", AIObj);
      KillSelf();
    }
    else if (state == InvestigatePlayer.State.PauseLookAtSeenPosition)
    {
      if (m_PauseAnimationCompleted == false)
      {
        // The timer runs until it passes m_PauseAnimationTime; after that, the setup below runs
        // once and the phase waits for AnimationTrigger.
        if (m_PauseAnimationTimer > m_PauseAnimationTime)
        {
          if (m_PauseAnimationSet == false)
          {
            // The key is kept so path finding can be re-enabled either when the pause ends or in
            // LeavingTopOfStack.
            m_pathFindingDisabledKey = AIObj.DisablePathFinding("Investigate Player");
            //show the alarmed animation here

              Gun gun = AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState, false);
            if (gun != null)
            {
              // With no gun or another hold type, no animation value is set, but the phase still
              // waits for a trigger.
              int index = 0;
              // use a pistol animation
              if (gun.holdType == ItemKing.WeaponHoldType.SingleHand)
              {
                index = Random.Range(0, m_AnimationPistolValues.Length);
                AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, m_AnimationPistolValues[index], false);
              }
              else if (gun.holdType == ItemKing.WeaponHoldType.BothHands)
              {
                index = Random.Range(0, m_AnimationRifleValues.Length);
                AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, m_AnimationRifleValues[index], false);
              }
            }

            // The target's height is replaced by the AI's own, so the rotation turns only around
            // the vertical axis.
            Vector3 to = (new Vector3(m_target.transform.position.x, AIObj.transform.position.y, m_target.transform.position.z) - AIObj.transform.position);
            to.Normalize();
            AIObj.transform.rotation = Quaternion.LookRotation(to);

            m_PauseAnimationSet = true;
          }
        }
        else
        {
          m_PauseAnimationTimer += updateTime.deltaTime;
        }
      }
      else
      {
        if (m_pathFindingDisabledKey != 0)
        {
                    AIObj.EnablePathFinding(m_pathFindingDisabledKey);
          m_pathFindingDisabledKey = 0;
        }
        AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0, false);
        state = State.WalkingToTarget;
      }
    }
    else if (state == InvestigatePlayer.State.WalkingToTarget)
    {
      m_timeSinceSensedTarget += updateTime.deltaTime;
      VisionSenseTarget bestSensed = null;
      bool detailed = false;
      // Among valid sightings the current target always replaces an earlier pick; otherwise the
      // first valid one is kept.
      AIObj.Senses.ForEachPotentiallySensedObjectForSensor(Sensor.SensorType.Eyes, detailed, delegate(Sensor sensor, SensedObject sensed, SensorData.RealSensorData realSensorData)
      {
        VisionSenseTarget visionSenseTarget = sensed.visionSenseTarget;
        if (ValidInvestigateTarget(visionSenseTarget, AIObj, m_aiWaveManager) != InvestigateTargetType.None)
        {
          if (bestSensed == null || visionSenseTarget == m_target)
          {
            bestSensed = visionSenseTarget;
          }
        }
        return true;
      });
      bool isInInvestigateSensing = false;
      if (bestSensed != null)
      {
        // Retargeting rebuilds the node, resets the unsensed timer and cancels a give-up animation
        // in progress.
        SetTargetCheckReturnValue(bestSensed, false, false, m_movementSpeed, m_shouldRaiseGun);
        m_timeSinceSensedTarget = 0f;
        if (m_WaitingForAnimationKill)
        {
          CancelGiveUpInvestigateAnimation();
        }
        // Example: a sighting at 10.0 counts. After a lost frame, a sighting at 11.0 does not
        // count (gap 1.0 ≤ 1.5), and the latch stays open. One at 12.0 counts.
        if (m_canSensePlayerAgain && (Time.realtimeSinceStartup - m_sensedFrameTime > m_timeRequiredBetweenSenses))
        {
          m_numTimesPlayerSensed += 1;
          m_sensedFrameTime = Time.realtimeSinceStartup;
          m_canSensePlayerAgain = false;
        }
        isInInvestigateSensing = true;
      }

      if (!m_canSensePlayerAgain && !isInInvestigateSensing)
      {
        m_canSensePlayerAgain = true;
      }

      if (!m_shouldRaiseGun)
      {
        // Once true it stays true for this behaviour.
        m_shouldRaiseGun |= AIObj.DecisionManager.m_seenBodies.HasBodyToHeadIKTo;
      }
      // Give-up checks pause while the give-up animation plays or an alcove is being checked.
      if (!m_WaitingForAnimationKill && !AIObj.CheckingAlcove)
      {
        // Example: 6 time units unsensed with 3.0 path left gives up; with 10 left it waits until
        // 45.
        if (m_timeSinceSensedTarget >= m_minNotSensedTargetKillTime && AIObj.RichAIComponent.ApproximatePathDistanceRemaining <= kMinPathDistanceRemainingForTimedKill
            || m_timeSinceSensedTarget >= m_maxNotSensedTargetKillTime)
        {
          PlayGiveUpInvestigateAnimation(true);
        }
        if (m_killWhenClose)
        {
          if (IsAlmostAtStoppingDistance(targetPos, m_KillWhenCloseAdditionalDistance))
          {
            PlayGiveUpInvestigateAnimation(true);
          }
        }
        else
        {
          // Without kill-when-close, reaching the exact stopping distance ends the behaviour with
          // no animation.
          if (IsAlmostAtStoppingDistance(targetPos, 0.0f))
          {
            KillSelf();
          }
        }
      }
      else if (m_GiveUpAnimationFinished)
      {
        KillSelf();
      }
    }
    // Runs on every update, including one where KillSelf was just called.
    base.ExecuteBehaviour(updateTime);
  }
  
  private bool IsHightenAlertInvestigate()
  {
    return (m_numTimesPlayerSensed >= 3);
  }
  
  /// <summary>
  /// Ends the director's search tracking and unregisters from m_all so Start's duplicate check
  /// ignores this instance.
  /// </summary>
  public override void Destroying()
  {
    m_aiDirector.SearchBehaviourEnded(AIObj);
    m_all.Remove(this);
    base.Destroying();
  }
  
  private enum State
  {
    Invalid,
    PauseLookAtSeenPosition,
    WalkingToTarget,
  }
}
