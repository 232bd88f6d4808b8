using UnityEngine;

public class Combat : MonoBehaviour
    {
    // A reference to the UserManager
    protected UserManager               m_UserManager;

    // A reference to the AI manager
    protected AIManager                 m_AIManager;

    // A reference to the AudioManager
    protected AudioManager              m_AudioManager;

    // A reference to Inventory.
    protected Inventory                 m_Inventory;

    // A reference to this player's animator.
    protected Animator                  m_Animator;

    // A reference to the character's moving entity.
    protected MovingEntity              m_MovingEntity;

    // Reference to the player's net view component
    protected NetView                   m_NetView;

    // Reference to the locomotion/animation component for this combat controller
    protected AnimatedObject            m_AnimatedObjComponent;

    // Types of attacks available
    public enum AttackType
        {
        None,
        QuietTakedown,
        LoudTakeDown,
        MeleeNoWeapon,
        MeleeWeapon,
        Gun,
        Shove,
        Interrogate,
        GunMelee
        }

    protected AttackType                m_CombatAttackType = AttackType.None;

    protected bool m_rotatingTowardsTarget = false;
    private Vector3 m_TargetDirection = new Vector3(0f, 0f, 0f);

    // Arm angle offset constants by hold type and sneaking
    const float kAimRotationCenterOffsetSingleHanded         =  7f;
    const float kAimRotationCenterOffsetSingleHandedSneaking =  4f;
    const float kAimRotationCenterOffsetTwoHanded            = -1f;
    const float kAimRotationCenterOffsetTwoHandedSneaking    =  2f;

    const float kAimRotationUpMultiplierSingleHanded         = 0.5f;
    const float kAimRotationUpMultiplierSingleHandedSneaking = 0.5f;
    const float kAimRotationUpMultiplierTwoHanded            = 0.5f;
    const float kAimRotationUpMultiplierTwoHandedSneaking    = 0.5f;

    const float kAimRotationDownMultiplierSingleHanded         = 1.0f;
    const float kAimRotationDownMultiplierSingleHandedSneaking = 0.6f;
    const float kAimRotationDownMultiplierTwoHanded            = 1.0f;
    const float kAimRotationDownMultiplierTwoHandedSneaking    = 0.6f;

    // The threshold for acceptable angles from the forward facing vector of the character and the forward vector from the player to the target
    public float RotateThreshhold
        {
        get { return m_RotateThreshhold; }
        set { m_RotateThreshhold = value; }
        }

    public Vector3 TargetDirection
        {
        get { return m_TargetDirection; }
        set { m_TargetDirection = value; }
        }

    protected float m_RotateThreshhold = 90;

    private float m_ArmAngle = 0.0f;
    private float m_ArmAngleDampening = 0.3f;
    protected float m_MeleeAttackMaxDistance = 0.6f;
    protected float m_TakeDownMaxDistance = 1.4f;


    private int NetworkEnemyAttackAnimationReactionID
        {
        get;
        set;
        }

    private MovingEntity NetworkEnemyBeingMeleeAttacked
        {
        get
            {
            return m_NetworkEnemyBeingMeleeAttacked;
            }
        set
            {
            // Clears the reaction on the previously tracked enemy before switching. This stops its
            // reaction animation from staying stuck when a new target is set or the value is
            // cleared to null.
            if (m_NetworkEnemyBeingMeleeAttacked != value)
                {
                if (m_NetworkEnemyBeingMeleeAttacked != null)
                    {
                    // This uses the reaction ID stored for the old target, so
                    // NetworkEnemyAttackAnimationReactionID must still hold the old ID when this
                    // setter runs.
                    m_NetworkEnemyBeingMeleeAttacked.AnimatedObjComponent.SetAnimationInt(NetworkEnemyAttackAnimationReactionID, 0);

                    if (m_NetworkEnemyBeingMeleeAttacked.NetView != null && m_NetworkEnemyBeingMeleeAttacked.NetView.isMine == false)
                        {
                        SendMeleeEventRPC(m_NetworkEnemyBeingMeleeAttacked, NetworkEnemyAttackAnimationReactionID, 0);
                        }
                    }

                // Set value after killing off the value, there can be some complex net filtering going on, result in RPCs from Network causing re-assignment!!
                m_NetworkEnemyBeingMeleeAttacked = value;
                }
            }
        }

    private MovingEntity m_NetworkEnemyBeingMeleeAttacked;


    protected virtual void Awake()
        {
        m_UserManager = UserManager.Instance;
        m_AIManager = (AIManager)PersistentScripts.AIManager;
        m_Inventory = GetComponent<Inventory>();
        m_Animator = GetComponent<Animator>();
        m_MovingEntity = MovingEntity.GetMovingEntity(gameObject);
        m_AnimatedObjComponent = GetComponent<AnimatedObject>();
        m_NetView = GetComponent<NetView>();
        }

    protected virtual void Start()
        {
        m_AudioManager = (AudioManager)PersistentScripts.AudioManager;
        }

    public virtual void CombatUpdate()
        {
        MeleeAttackCheckUpdate();
        }

    /// <summary>
    /// This function checks how close we are to the nearest melee attackable target, if we are withint range we trigger the attack
    /// </summary>
    protected virtual void MeleeAttackCheckUpdate()
        {
        m_CombatAttackType = AttackType.None;
        }


    /// <summary>
    /// Calculates the body rotation towards the given target direction on the horizontal plane.
    /// </summary>
    public Quaternion CalculateBodyRotation(float m_maxRotationDegreesPerSecond, Vector3 TargetDirection)
        {
        Vector3 avgForwardAndTarget = new Vector3(TargetDirection.x, 0.0f, TargetDirection.z);

        if (avgForwardAndTarget.sqrMagnitude > 0)
            {
            return Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(avgForwardAndTarget, Vector3.up), m_maxRotationDegreesPerSecond * Time.deltaTime);
            }

        return transform.rotation;
        }

    virtual protected float ArmSneakOffset()
        {
        return 0.0f;
        }


    public void AimRotation(AimableInventoryItem aimable)
        {
        Vector3 groundNormal = (m_MovingEntity.groundInfo.collider != null) ? m_MovingEntity.groundInfo.normal : Vector3.up;

        // This is the Sin of a dot product (a value in [-1,1]), not of an angle. After Rad2Deg it
        // gives roughly -48 to +48 degrees of tilt relative to the ground slope.
        float armAngle = Mathf.Sin(Vector3.Dot(transform.forward, groundNormal));

        // Cancel out vertical component of forwardDirection if we're the player
        if (this is PlayerCombat)
            {
            // Projects the aim direction onto the ground plane by removing its component along the
            // normal. If the aim direction is parallel to the normal, the result has zero length.
            Vector3 newDirection = (aimable.forwardDirection - groundNormal * Vector3.Dot(groundNormal, aimable.forwardDirection)).normalized;

            aimable.SetAimDirection(newDirection, newDirection);
            }

        armAngle *= Mathf.Rad2Deg;

        if (aimable.UpdateArmAngle)
            {
            armAngle = aimable.ArmAngle;
            }

        Gun gun = aimable as Gun;

        if (gun != null)
            {
            PlayerControl playerControl = m_MovingEntity as PlayerControl;

            // Set arm angle offset bonuses by hold type and whether we are player aiming/sneaking/running
            bool sneaking = playerControl != null && playerControl.SneakingEnabled;
            // The sign is taken before the center offset is added, so the multiplier is picked
            // from the raw angle. A raw -3 single-handed becomes (-3+7)*0.5 = 2, not 4.
            bool aimingDown = armAngle < 0;

            switch (gun.holdType)
                {
                case ItemKing.WeaponHoldType.SingleHand:
                    if (sneaking)
                        {
                        armAngle += kAimRotationCenterOffsetSingleHandedSneaking;
                        // When aimingDown is true the "Up" multiplier is applied, and the "Down"
                        // multiplier is applied otherwise. Keep this pairing in mind when tuning
                        // the constants.
                        armAngle *= aimingDown ? kAimRotationUpMultiplierSingleHandedSneaking : kAimRotationDownMultiplierSingleHandedSneaking;
                        }
                    else
                        {
                        armAngle += kAimRotationCenterOffsetSingleHanded;
                        armAngle *= aimingDown ? kAimRotationUpMultiplierSingleHanded : kAimRotationDownMultiplierSingleHanded;
                        }
                    break;
                case ItemKing.WeaponHoldType.BothHands:
                    if (sneaking)
                        {
                        armAngle += kAimRotationCenterOffsetTwoHandedSneaking;
                        armAngle *= aimingDown ? kAimRotationUpMultiplierTwoHandedSneaking : kAimRotationDownMultiplierTwoHandedSneaking;
                        }
                    else
                        {
                        armAngle += kAimRotationCenterOffsetTwoHanded;
                        armAngle *= aimingDown ? kAimRotationUpMultiplierTwoHanded : kAimRotationDownMultiplierTwoHanded;
                        }
                    break;
                default:
                    break;
                }
            }


        // Exponential smoothing: each call moves the stored angle 30% of the way to the new
        // target. From 0 toward a target of 10 it reads 3, then 5.1, then 6.57, so sudden aim
        // changes ease in over several calls.
        m_ArmAngle = m_ArmAngleDampening * armAngle + (1 - m_ArmAngleDampening) * m_ArmAngle;

        // The Sin of a dot product of unit vectors is finite, so NaN can only come from the input
        // angle or the multipliers. Resetting to 0 stops one NaN from being carried forward
        // forever by the smoothing above.
        if (float.IsNaN(m_ArmAngle))
            {
            Debug.LogError("I think I have fixed this");
            m_ArmAngle = 0.0f;
            }

        // The sneak offset is blended separately from the arm angle and is frame-rate scaled. At
        // 60 fps it moves about 1/6 of the remaining gap each frame, so it settles faster than the
        // arm angle.
        m_ArmInterpolationValue = Mathf.Lerp(m_ArmInterpolationValue, ArmSneakOffset(), 10.0f * Time.deltaTime);
        m_AnimatedObjComponent.SetAnimationFloat(AnimationID.ArmAngle, m_ArmAngle + m_ArmInterpolationValue);
        }

    private float m_ArmInterpolationValue = 0.0f;


    protected static MovingEntity CheckValidTarget(MovingEntity[] meleeTargetBuffer, int numPossibleMeleeTargets, Vector3 ourPos, float distance)
        {
        // Returns the first alive, in-range entry in buffer order, not the closest one. Only the
        // first numPossibleMeleeTargets slots are read.
        for (int i = 0; i < numPossibleMeleeTargets; ++i)
            {
            if (CheckEntityAliveState(meleeTargetBuffer[i]) == true)
                {
                if (CheckEntityDistance(meleeTargetBuffer[i], ourPos, distance) == true)
                    {
                    return meleeTargetBuffer[i];
                    }
                }
            }

        return null;
        }

    static bool CheckEntityDistance(MovingEntity PossibleMeleeTarget, Vector3 ourPos, float Distance)
        {
        Vector3 DistanceApart = PossibleMeleeTarget.transform.position - ourPos;

        // This compares squared length to the raw distance, so the threshold passed in acts as a
        // squared value. A distance of 1.4 allows a range of about 1.18 units.
        if (DistanceApart.sqrMagnitude < Distance)
            {
            return true;
            }

        return false;
        }

    static bool CheckEntityAliveState(MovingEntity PossibleMeleeTarget)
        {
        if (PossibleMeleeTarget.GetHealthComponent().Alive())
            {
            return true;
            }

        return false;
        }

    public virtual void AssignMeleeAttack(MovingEntity AIToAttack, AttackType CombatAttackType)
        {
        }


    /// <summary>
    /// MeleeAttackBegin, sets up the timing for an animation and AI interaction, such timing event points can be used for
    /// playing sound effects, particle animations, etc., saves doing this from within the animation controller.
    /// </summary>
    protected virtual void _MeleeAttackBegin(MovingEntity MeleeTarget, DamageDealer.DamageType damageType, float forwardOffset, float rightOffset, int AttackAnimationID, short AttackAnimationValue, int AttackAnimationReactionID, byte AttackAnimationReationValue, bool createInterestCamera, bool flipTargetFaceDir, bool orientateYAxis)
        {
        // Only the owner broadcasts. Every client, including the owner, runs the RPC, so the
        // animation and positioning happen the same way everywhere.
        if (m_NetView != null && m_NetView.isMine)
            {
            m_NetView.RPC("RPC_MeleeAttackBegin", NetTargets.All, (short)MeleeTarget.NetView.netViewID, (byte)damageType, forwardOffset, rightOffset,  AttackAnimationID, AttackAnimationValue, AttackAnimationReactionID, AttackAnimationReationValue, createInterestCamera, flipTargetFaceDir, orientateYAxis);
            }
        }

    /// <summary>
    /// MeleeAttackBegin, sets up the timing for an animation and AI interaction, such timing event points can be used for
    /// playing sound effects, particle animations, etc., saves doing this from within the animation controller.
    /// </summary>
    [PunRPC]
    public virtual void RPC_MeleeAttackBegin(short targetNetViewID, byte damageType, float forwardOffset, float rightOffset, int AttackAnimationID, short AttackAnimationValue, int AttackAnimationReactionID, byte AttackAnimationReationValue, bool createInterestCamera, bool flipTargetFaceDir, bool orientateYAxis)
        {
        DamageDealer.DamageType combatDamageType = (DamageDealer.DamageType)damageType;

        MovingEntity MeleeTarget = null;

        // An invalid ID or an entity not found on this peer leaves MeleeTarget null, and the
        // RPC then returns before any attack state is set.
        if (targetNetViewID != NetView.kInvalidNetworkId)
            {
            MeleeTarget = NetView.Find<MovingEntity>(targetNetViewID);
            }
        if (MeleeTarget == null)
            {
            DebugHelpers.LogErrorFormatOnceOnly(this, "Combat (MeleeAttckBegin) - Found no Movingentity with netviewID - {0}", targetNetViewID);
            return;
            }

        // The attack animation is set on every peer that receives the RPC, while the sneak type is
        // forced to 0 so the sneak layer does not fight the attack.
        m_AnimatedObjComponent.SetAnimationInt(AttackAnimationID, AttackAnimationValue);
        m_AnimatedObjComponent.SetAnimationInt(AnimationID.SneakType, 0);

        PlayReactionAnimationsOnTarget(MeleeTarget, AttackAnimationReactionID, AttackAnimationReationValue);
        m_MovingEntity.CurrentEnemyBeingMeleeAttacked = MeleeTarget;

        if (MeleeTarget.CombatComponent != null)
            {
            MeleeTarget.CurrentEnemyMeleeAttackingUs = m_MovingEntity;
            }

        _SetupInteraction(forwardOffset, rightOffset, MeleeTarget, combatDamageType, flipTargetFaceDir, orientateYAxis);
        }


    protected void _SetupInteraction(float forwardPosOffset, float rightPosOffset, MovingEntity m_TargetObject, DamageDealer.DamageType damageType, bool flipTargetFaceDir, bool orientateYAxis)
        {
        if (m_NetView != null && m_NetView.isMine)
            {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkPlayerPos))
                {
                string host = NetManager.isMasterClient ? "MC" : "CL";
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkPlayerPos, "PlayerControl._SetupInteraction: {0}:{1} : m_TargetObject={2}:{3} m_MovingEntity={4}:{5}", host, gameObject.name, m_TargetObject.name, m_TargetObject.NetView.netViewID, m_MovingEntity.name, m_MovingEntity.NetView.netViewID);
                }

            // Param 1: m_forwarPosOffset and rightPosOffset, for custom anims where we have to be in exact position from other animations,
            //          all of these are coordinates within the designated Target transform with our instigating transform ok to be in any position in local space
            // Param 3: Forward offset point from the person we are attacking we are going to start the animation from
            // Param 4 Right offset point from the person we are attacking we are going to start the animation from
            m_NetView.RPC("RPC_SetupInteraction", NetTargets.All, forwardPosOffset, rightPosOffset, (short)m_TargetObject.NetView.netViewID, (byte)damageType, flipTargetFaceDir, orientateYAxis);
            }
        }

    [PunRPC]
    public void RPC_SetupInteraction(float forwardPosOffset, float rightPosOffset, short m_TargetObjectNetviewID, byte damageType, bool flipTargetFaceDir, bool orientateYAxis)
        {
        DamageDealer.DamageType combatDamageType = (DamageDealer.DamageType)damageType;

        MovingEntity m_TargetObject = null;

        if (m_TargetObjectNetviewID != NetView.kInvalidNetworkId)
            {
            m_TargetObject = NetView.Find<MovingEntity>(m_TargetObjectNetviewID);
            }
        if (m_TargetObject == null)
            {
            DebugHelpers.LogErrorFormatOnceOnly(this, "Combat (SetupInteraction) - Found no Moving Entity with netviewID - {0}", m_TargetObjectNetviewID);
            return;
            }

        AI ai = m_TargetObject as AI;

        if (ai != null)
            {
            // Disable animated component on the thing we are interacting with
            SetAIComponentsEnabled(ai, false);
            }

        Vector3 lookAtDirrection = new Vector3();

        // When the Y axis is not oriented, the target's height is flattened to ours, so the
        // attacker only turns horizontally.
        if (orientateYAxis)
            {
            lookAtDirrection = (m_TargetObject.transform.position - transform.position).normalized;
            }
        else
            {
            lookAtDirrection = (new Vector3(m_TargetObject.transform.position.x, transform.position.y, m_TargetObject.transform.position.z) - transform.position).normalized;
            }

        // The target is turned to the same direction, or to its reverse when flipped. The offsets
        // are then applied in the target's newly rotated frame, so the rotation must come before
        // the position is computed.
        transform.rotation = Quaternion.LookRotation(lookAtDirrection);

        Vector3 clonedPOS = new Vector3();

        if (flipTargetFaceDir == false)
            {
            m_TargetObject.transform.rotation = Quaternion.LookRotation(lookAtDirrection);
            clonedPOS = m_TargetObject.transform.position + (m_TargetObject.transform.forward * forwardPosOffset + m_TargetObject.transform.right * rightPosOffset);
            }
        else
            {
            m_TargetObject.transform.rotation = Quaternion.LookRotation(-lookAtDirrection);
            // With a flipped facing, the offsets are negated so the attacker ends up at the same
            // world-side spot relative to the pair.
            clonedPOS = m_TargetObject.transform.position + (m_TargetObject.transform.forward * -forwardPosOffset + m_TargetObject.transform.right * -rightPosOffset);
            }

        // The attacker is moved and the target stays where it is. The offsets describe where the
        // attacker starts relative to the target.
        transform.position = clonedPOS;

        // We have to reset the velocity to stop the animated position from conflicting with the velocity
        m_TargetObject.rigidBody.velocity = Vector3.zero;
        m_MovingEntity.rigidBody.velocity = Vector3.zero;

        m_MovingEntity.m_TakeDownActive = true;

        if (ai != null)
            {
            PlayTakeDownVO(ai, combatDamageType);
            }

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkPlayerPos))
            {
            string host = NetManager.isMasterClient ? "MC" : "CL";
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkPlayerPos, "PlayerControl.RPC_SetupInteraction: {0}:{1} : m_TargetObject={2} m_MovingEntity={3}", host, gameObject.name, m_TargetObject.name, m_MovingEntity.name);
            }


        // Forces the synced transforms to these exact poses (true) so network interpolation does
        // not pull either body away during the takedown. RPC_MeleeAttackEnd releases this with
        // false.
        m_TargetObject.m_NetworkForcePositionRotation.SetTransformData(m_TargetObject.transform.position, m_TargetObject.transform.rotation, true);
        m_MovingEntity.m_NetworkForcePositionRotation.SetTransformData(m_MovingEntity.transform.position, m_MovingEntity.transform.rotation, true);
        }


    void PlayTakeDownVO(AI ai, DamageDealer.DamageType DamageType)
        {
        // get the correct takedown VO
        if (ai != null && ai.AIVO != null)
            {
            switch (DamageType)
                {
                case DamageDealer.DamageType.QuietTakedown:
                    ai.AIVO.RequestPlayVO(VOManager.VO.DeathQuietTakedown);
                    break;
                case DamageDealer.DamageType.LoudTakedown:
                    ai.AIVO.RequestPlayVO(VOManager.VO.DeathLoudTakedown);
                    break;
                case DamageDealer.DamageType.QuietTakedownSeated:
                    ai.AIVO.RequestPlayVO(VOManager.VO.DeathQuietTakedownSeated);
                    break;
                case DamageDealer.DamageType.LoudTakedownSeated:
                    ai.AIVO.RequestPlayVO(VOManager.VO.DeathLoudTakedownSeated);
                    break;

                default:
                    break;
                }
            }

        // only play the SFX if it was us that performed the takedown
        bool weKilledThem = true;
        PlayerControl pc = m_MovingEntity as PlayerControl;

        // A remote player's takedown skips the SFX on this peer, but a non-player attacker still
        // plays it.
        if (pc != null && pc.IsPlayerLocal == false)
            {
            weKilledThem = false;
            }

        if (weKilledThem)
            {
            // Play the body Falling SFX for the enemy being taken down
            m_AudioManager.Play("Spec_AIKilled", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));
            }

        // body falls to floor and announces our presense
        UI_NoiseMeter.RegisterLoudNoise();
        }

    protected void SetAIComponentsEnabled(AI ai, bool enabled)
        {
        if (ai != null)
            {
            if (enabled)
                {
                ai.EnablePathFinding(ai.animationLogicPathFindingDisabledKey);
                }
            else
                {
                // Keeps the key returned by DisablePathFinding. The enabled branch passes the same
                // key back, so disable and enable must come in pairs.
                ai.animationLogicPathFindingDisabledKey = ai.DisablePathFinding("Combat: " + this.ToString());
                }

            ai.WaitTrigger = enabled;

            Collider[] colliders = ai.gameObject.GetComponents<Collider>();

            // Disables the colliders on the AI's root object only, so the attacker can overlap it
            // during the synced animation.
            foreach (Collider collider in colliders)
                {
                collider.enabled = enabled;
                }

            ai.AnimatorComponent.applyRootMotion = enabled;
            }
        }



    void PlayReactionAnimationsOnTarget(MovingEntity MeleeTarget, int AttackAnimationReactionID, int AttackAnimationReationValue)
        {
        if (MeleeTarget != null)
            {
            MeleeTarget.AnimatedObjComponent.SetAnimationInt(AttackAnimationReactionID, AttackAnimationReationValue);

            // we have to send an RPC to the other side of the network as we are telling their Animated Component what to do, Ai's stay on the host so its done locally on host
            if (MeleeTarget.NetView != null && MeleeTarget.NetView.isMine == false)
                {
                SendMeleeEventRPC(MeleeTarget, AttackAnimationReactionID, AttackAnimationReationValue);
                }

            // The target is assigned before its reaction ID is updated, so the setter resets the
            // previous target with the previous ID.
            NetworkEnemyBeingMeleeAttacked = MeleeTarget;
            NetworkEnemyAttackAnimationReactionID = AttackAnimationReactionID;
            }
        }

    #region Melee End
    public void _MeleeAttackEnd(MovingEntity MeleeTarget)
        {
        if (m_NetView != null && m_NetView.isMine)
            {
            m_NetView.RPC("RPC_MeleeAttackEnd", NetTargets.All, (short)MeleeTarget.NetView.netViewID);
            }
        }

    /// <summary>
    /// MeleeAttackEnd, clears the melee attack state on us and on the target and releases the forced network positions
    /// </summary>
    [PunRPC]
    public virtual void RPC_MeleeAttackEnd(short MeleeTargetNetViewID)
        {
        MovingEntity MeleeTarget = null;

        if (MeleeTargetNetViewID != NetView.kInvalidNetworkId)
            {
            MeleeTarget = NetView.Find<MovingEntity>(MeleeTargetNetViewID);
            }
        else
            {
            DebugHelpers.LogErrorFormatOnceOnly(this, "Combat - Found no Moving Entity with netviewID - {0}", MeleeTargetNetViewID);
            return;
            }

        // Setting this to null runs the setter, which zeroes the tracked reaction on the old
        // target and notifies its owner.
        NetworkEnemyBeingMeleeAttacked = null;
        m_MovingEntity.CurrentEnemyBeingMeleeAttacked = null;

        if (MeleeTarget != null)
            {
            if (MeleeTarget.CombatComponent != null)
                {
                MeleeTarget.CurrentEnemyMeleeAttackingUs = null;
                }

            // Normal movement has been re-established, we have to set this else drift will occur in the update of object
            MeleeTarget.m_NetworkForcePositionRotation.SetTransformData(MeleeTarget.transform.position, MeleeTarget.transform.rotation, false);
            }

        m_MovingEntity.m_NetworkForcePositionRotation.SetTransformData(m_MovingEntity.transform.position, m_MovingEntity.transform.rotation, false);
        }

    /// <summary>
    /// MeleeReset happens on the owner, so that overriding anim state machine can go back to idle when it can/should
    /// </summary>
    public void MeleeReset()
        {
        // we have to reset our player animations so that our new bits are in control
        m_AnimatedObjComponent.SetAnimationInt(AnimationID.MeleeInteraction, 0);
        m_AnimatedObjComponent.SetAnimationBool(AnimationID.MeleeAttack, false);
        }
    #endregion Melee End

    void SendMeleeEventRPC(MovingEntity MeleeTarget, int animationID, int animationValue)
        {
        // Offline, nothing is sent, because the local SetAnimationInt already applied the value.
        if (NetManager.NetOnlineMode && MeleeTarget != null)
            {
            if (MeleeTarget.NetView != null)
                {
                MeleeTarget.NetView.RPC("RPC_SendMeleeEvent", animationID, animationValue);
                }
            else
                {
                Debug.LogErrorFormat(this, "SendMeleeEventtRPC : NetView component missing from MeleeTarget {0}", MeleeTarget.ToString());
                }
            }
        }


    /// <summary>
    /// RPC_SendMeleeEvent, this is a method that can be called on derived classes for applying effects to the AI during a melee attack, you
    /// can use the animation frame to known when to apply things
    /// </summary>
    [PunRPC]
    public void RPC_SendMeleeEvent(int animationID, int animationValue)
        {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkMeleeEvent))
            {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkMeleeEvent, "RPC_SendMeleeEvent: recevied on {0}, animationID = {1}, animationValue = {2}", name, animationID, animationValue);
            }

        if (m_AnimatedObjComponent != null)
            {
            m_AnimatedObjComponent.SetAnimationInt(animationID, animationValue);
            }
        }
}
