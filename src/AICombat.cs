/*
 * Drives an AI enemy's gun and melee combat every frame. CombatUpdate loads weapon tuning once,
 * advances the gun cooldown, turns the aiming arms and then runs the melee check. Behaviours call
 * AimingGun to submit an aim request; within a frame the highest priority wins. ApplyAimGunRequest
 * must run in that same frame to use it: it rolls hit chance, may push the aim point off target,
 * turns the body and arms, and fires through FireGun. FireGun only fires after a randomized
 * cooldown, with line of sight if asked for, and only offline or on the master client.
 */
using System.Collections.Generic;
using UnityEngine;

public class AICombat : Combat
{
	// this cache enables us to be smart and iterate the player list only once per CombatUpdate across all AICombat instances
	static MovingEntity[] m_possibleMeleePlayers = new MovingEntity[ 4 ];

	//============================
	AI m_AIComponent;
	ClassType m_ClassType;
	BasicRand m_Random;
	/// <summary>
	/// Percent hit chance when the target is at the gun's full range. SetWeaponDetails overwrites
	/// it from the tuning data.
	/// </summary>
	float m_accuracyAtMaxDamageRange = 25.0f;
	/// <summary>
	/// Begin and end, in seconds, of the target's stationary time over which the distance penalty
	/// on accuracy fades out.
	/// </summary>
	float m_stationaryTimeIncreaseAccuracyTimeBegin = 2.0f;
	float m_stationaryTimeIncreaseAccuracyTimeEnd = 4.0f;
	/// <summary>
	/// Seconds since the last round ended. FireGun compares it against m_RandomGunFireTime.
	/// </summary>
	float m_gunFireCooldownTimer = 0.0f;
	float m_GunFireTimeLength = 1.0f;	//Time to bust a cap. 
	/// <summary>
	/// Seconds spent firing in the current round. Any frame where firing is denied resets it to
	/// zero.
	/// </summary>
	float m_gunFiringTime = 0.0f;
	float m_MaxGunFireCooldown = 2.0f;	//time between rounds MAX
	float m_MinGunFireCooldown = 1.0f;	//time between rounds MIN
	float m_RandomGunFireTime;			//Randomized Time between Rounds
	/// <summary>
	/// Turn rate limit passed to CalculateBodyRotation when the body turns toward the aim target.
	/// </summary>
	float m_maxRotationDegreesPerSecond = 10.0f;

	float m_ShoveTime = 1.0f;			//Time it takes to Shove
	/// <summary>
	/// Grows only in frames where every melee condition passes. It is zeroed only while this AI's
	/// MeleeReaction is non-zero, so a failed check pauses the wind-up rather than restarting it.
	/// </summary>
	public float m_ShoveTimer { get; set; }	//Time Since last Shove
	/// <summary>
	/// Level time of the last AssignMeleeAttack. It enforces the 2-second gap between melee
	/// attacks.
	/// </summary>
	float m_timeOfLastMeleeAttack = 0.0f;
	/// <summary>
	/// Stays false until SetWeaponDetails finds a class, a gun and a manager, so CombatUpdate
	/// retries every frame until then.
	/// </summary>
	bool m_CompletedSetWeaponDetails = false;
	float ArmRotDegrees { get; set; }	// visual only, not authoritative
	/// <summary>
	/// Set from the weapon tuning in SetWeaponDetails.
	/// </summary>
	public int AmmoDrop { get; set; }
	public int BulletPoolDrop { get; set; }

	/// <summary>
	/// Result of ApplyAimGunRequest for the current frame.
	/// </summary>
	public enum AimGunType
	{
		NotAiming,
		AimAtTarget,
		AimForwards
	}

	/// <summary>
	/// Enum order is the priority order: within one frame a request needs a strictly higher value
	/// to replace the stored one.
	/// </summary>
	public enum AimGunPriority
	{
		None,
		Default,
		Behaviour
	}

	/// <summary>
	/// No skips firing, Yes fires without a sight check, and RequireSight makes FireGun call
	/// HasLineOfSight first.
	/// </summary>
	public enum FireGunState
	{
		No,
		Yes,
		RequireSight
	}

	/// <summary>
	/// Last winning aim request. m_aimGunRequestFrame marks the single frame in which it is still
	/// valid.
	/// </summary>
	struct AimGunRequest
	{
		public int m_aimGunRequestFrame;
		public AimGunPriority m_aimGunPriority;
		public Gun m_gun;
		public MovingEntity m_targetMovingEntity;
		public Vector3 m_targetObjPos;
		public bool m_aimAtTarget;
		public FireGunState m_fireGun;
	}

	/// <summary>
	/// Held by value, so AimingGun writes its fields in place.
	/// </summary>
	AimGunRequest m_currentAimGunRequest = new AimGunRequest();
	//============================
	
	protected override void Awake()
	{
		base.Awake();
		// Disposed in OnDestroy.
		m_Random = new BasicRand();
		m_Random.Init();
		m_AIComponent = MovingEntity.GetAI( gameObject, false );
		m_ClassType = GetComponent<ClassType>();
	}

	protected override void Start()
	{
		base.Start();
	}
	
	public override void CombatUpdate()
	{
		base.CombatUpdate();
		if( !m_CompletedSetWeaponDetails )
		{
			// Tuning is applied once, before the cooldown and aiming below use it.
			SetWeaponDetails();
		}

		// The cooldown advances every frame, aiming or not, so an AI that has been idle for long
		// enough can fire as soon as it aims.
		m_gunFireCooldownTimer += Time.deltaTime;
		AimableInventoryItem gun = m_Inventory.GetGun( m_Inventory.m_WeaponSelectState, true );
		if (gun != null && gun.aiming)
		{	
			AimRotation(gun);	
		}

		MeleeAttackCheckUpdate();
	}

	protected override void MeleeAttackCheckUpdate()
	{
		base.MeleeAttackCheckUpdate();

		// Players are counted into the shared static array and passed to CheckValidTarget together
		// with this count.
		int meleePlayersCount = 0;
		using (IEnumerator<UserManager.Player> players = m_UserManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
		{
			while (players.MoveNext())
			{
				UserManager.Player player = players.Current;
				m_possibleMeleePlayers[meleePlayersCount++] = player.MovingEntity;
			}
		}

		// The as-cast gives null for a target that is not a PlayerControl, and a null target
		// blocks the attack below.
		PlayerControl targetPlayer = CheckValidTarget(m_possibleMeleePlayers, meleePlayersCount, transform.position, m_MeleeAttackMaxDistance) as PlayerControl;
		// A zero MeleeReaction means this AI is not reacting to a melee; otherwise the else branch
		// zeroes the shove wind-up.
		if ( m_AIComponent.AnimatorComponent.GetInteger( AnimationID.MeleeReaction ) == 0 ) 
		{
			// Needs a target, 2 seconds since this AI's last melee, a target that is neither in a
			// melee interaction nor already attacked by an enemy, line of sight, and a Chase or
			// CombatBehaviour on the behaviour stack.
			if ( targetPlayer != null &&
				 Time.timeSinceLevelLoad - m_timeOfLastMeleeAttack >= 2.0f &&
				 targetPlayer.AnimatorComponent.GetInteger( AnimationID.MeleeInteraction ) == 0 &&
				 targetPlayer.CurrentEnemyMeleeAttackingUs == null &&
				 HasLineOfSight( transform.position, targetPlayer ) &&
				 CheckBehaviour() )
			{
				m_CombatAttackType = ChooseAttackType();
				if (m_CombatAttackType == Combat.AttackType.MeleeNoWeapon
					|| m_CombatAttackType == Combat.AttackType.MeleeWeapon
					|| m_CombatAttackType == Combat.AttackType.Shove)
				{
					// Wind-up: with m_ShoveTime 1.0, about one second of qualifying frames must
					// pass before the attack is assigned.
					if (m_ShoveTimer < m_ShoveTime)
					{
						m_ShoveTimer += Time.deltaTime;
					}
					else
					{
						AssignMeleeAttack( targetPlayer, m_CombatAttackType );
					}
				}

			}
		}
		else
		{
			m_ShoveTimer = 0;
		}
	}

	#region AIMeleeAttack

	/// <summary>
	/// Translates the attack type into animator parameters and position offsets, starts the melee
	/// through _MeleeAttackBegin, then records the time.
	/// </summary>
	public override void AssignMeleeAttack( MovingEntity PlayerToAttack, Combat.AttackType CombatAttackType)
	{
		base.AssignMeleeAttack( PlayerToAttack, CombatAttackType );

		// Any attack type not handled below passes these zero defaults.
		int     primaryAnimIntActionableParam   = 0;
		short   secondaryAnimIntBehaviourParam  = 0;
		int     primaryAnimIntReactionParam     = 0;
		byte	meleeStateOnStart				= 0;
		bool	addToAllPlayersMesh				= false;
		bool	shouldLunge						= false;
		bool	shouldStumble					= false;

		DamageDealer.DamageType damageType = DamageDealer.DamageType.Normal;
		float playerPositionOffset = 0.0f;
		float attackerPositionOffset = 0.0f;

		if( CombatAttackType == Combat.AttackType.MeleeNoWeapon )
		{
			primaryAnimIntActionableParam = AnimationID.MeleeInteraction;
			primaryAnimIntReactionParam   = AnimationID.MeleeReaction;
			secondaryAnimIntBehaviourParam =  1;
			meleeStateOnStart = 1;
		}
		else if( CombatAttackType == Combat.AttackType.MeleeWeapon )
		{
			primaryAnimIntActionableParam = AnimationID.MeleeInteraction;
			primaryAnimIntReactionParam   = AnimationID.MeleeReaction;			
			secondaryAnimIntBehaviourParam =  2;
			meleeStateOnStart = 1;
		}
		else if ( CombatAttackType == Combat.AttackType.Shove )
		{
			primaryAnimIntActionableParam = AnimationID.MeleeInteraction;
			primaryAnimIntReactionParam   = AnimationID.MeleeReaction;

			// Places the player 0.7 behind the attack point while the attacker stays put.
			playerPositionOffset = -0.7f;
			attackerPositionOffset = 0.0f;
			addToAllPlayersMesh = true;

			Gun gun = m_Inventory.GetGun( m_Inventory.m_WeaponSelectState, false);

			// Chooses the shove animation from the gun's hold type: single-hand or no gun gives 4,
			// both hands gives 3, and any other hold type keeps 0.
			if ( gun != null )
			{
				if ( gun.holdType == ItemKing.WeaponHoldType.SingleHand )
				{
					secondaryAnimIntBehaviourParam = 4;
				}
				else if ( gun.holdType == ItemKing.WeaponHoldType.BothHands )
				{
					secondaryAnimIntBehaviourParam = 3;
				}
			}
			else
			{
				// if no gun then use shove[1]
				secondaryAnimIntBehaviourParam = 4;
			}

			meleeStateOnStart = 2;
		}
		else if ( CombatAttackType == Combat.AttackType.Interrogate )
		{
			primaryAnimIntActionableParam = AnimationID.MeleeInteraction;
			primaryAnimIntReactionParam   = AnimationID.MeleeReaction;			
			secondaryAnimIntBehaviourParam =  5;
			meleeStateOnStart = 3;

			playerPositionOffset = -0.75f;
			addToAllPlayersMesh = true;
		}

		_MeleeAttackBegin(PlayerToAttack, damageType, playerPositionOffset, attackerPositionOffset, primaryAnimIntActionableParam, secondaryAnimIntBehaviourParam, primaryAnimIntReactionParam, meleeStateOnStart, 
			shouldLunge, addToAllPlayersMesh, shouldStumble);

		// Starts the 2-second lockout checked in MeleeAttackCheckUpdate.
		m_timeOfLastMeleeAttack = Time.timeSinceLevelLoad;
	}

	/// <summary>
	/// Always returns Shove, so the melee check only ever starts shoves.
	/// </summary>
	Combat.AttackType ChooseAttackType()
	{
		return Combat.AttackType.Shove;
	}
	
	/// <summary>
	/// True only while a Chase or a CombatBehaviour is on the AI's behaviour stack.
	/// </summary>
	bool CheckBehaviour()
	{
		if( m_AIComponent.BehaviourStack.BehaviourTypeInStack<Chase>() || m_AIComponent.BehaviourStack.BehaviourTypeInStack<CombatBehaviour>() )
		{
			return true;
		}
		return false;
	}
	#endregion


	/// <summary>
	/// Looks up tuning by a class key ("Class1" to "Class5" from StartingType) and by the weapon's
	/// item type name, copies it into the fields, and draws the first randomized cooldown.
	/// </summary>
	public void SetWeaponDetails()
	{
		//If I have a gun to base the details off of.
		Gun gun = m_Inventory.GetGun( m_Inventory.m_WeaponSelectState, true );
		if( m_ClassType != null && gun != null && m_AIManager != null)
		{
			string skillLevel = string.Empty;

			if( m_ClassType.StartingType == ClassType.type.type1 )
				skillLevel = "Class1";
			else if( m_ClassType.StartingType == ClassType.type.type2 )
				skillLevel = "Class2";
			else if( m_ClassType.StartingType == ClassType.type.type3 )
				skillLevel = "Class3";
			else if( m_ClassType.StartingType == ClassType.type.type4 )
				skillLevel = "Class4";
			else if( m_ClassType.StartingType == ClassType.type.type5 )
				skillLevel = "Class5";
			

			string weaponType = gun.m_itemType.ToString();

			AIManager.ClassInfo classInfo = null;
			AIManager.WeaponInfomation weaponInfo = default(AIManager.WeaponInfomation);

			// A missing class or weapon key leaves weaponInfo all zeros.
			if( m_AIManager.AIClassInfo.TryGetValue(skillLevel, out classInfo) )
				classInfo.WeaponInfomation.TryGetValue(weaponType, out weaponInfo);

			m_accuracyAtMaxDamageRange = weaponInfo.AccuracyAtMaxDamageRange;
			m_stationaryTimeIncreaseAccuracyTimeBegin = weaponInfo.StationaryTimeIncreaseAccuracyTimeBegin;
			m_stationaryTimeIncreaseAccuracyTimeEnd = weaponInfo.StationaryTimeIncreaseAccuracyTimeEnd;
			m_GunFireTimeLength = weaponInfo.FireTime;
			m_MaxGunFireCooldown = weaponInfo.MaxFireCooldown;
			m_MinGunFireCooldown = weaponInfo.MinFireCooldown;
			// Randomized wait before the first round, between the minimum and maximum cooldown.
			m_RandomGunFireTime = m_Random.Range(m_MinGunFireCooldown, m_MaxGunFireCooldown);

			m_gunFireCooldownTimer = m_MaxGunFireCooldown; //We want the AI to shoot instantly as soon as they aim. 
			m_gunFiringTime = 0.0f;

			AmmoDrop = weaponInfo.AmmoDrop;
			BulletPoolDrop = weaponInfo.BulletPoolDrop;
			m_CompletedSetWeaponDetails = true;	
		}
	}

	/// <summary>
	/// A request from an earlier frame never blocks. Within the same frame, Default then Behaviour
	/// lets Behaviour win, while Behaviour then Default rejects Default, and a tie keeps the first
	/// request.
	/// </summary>
	bool AimGunRequestWinsPriority(AimGunPriority requestPriority)
	{
		if (m_currentAimGunRequest.m_aimGunRequestFrame == Time.frameCount)
		{
			return requestPriority > m_currentAimGunRequest.m_aimGunPriority;
		}
		
		return true;
	}
	
	/// <summary>
	/// Only records the request, and ignores it while stunned. Nothing moves until
	/// ApplyAimGunRequest runs in the same frame.
	/// </summary>
	public void AimingGun(Gun gun, MovingEntity targetMovingEntity, Vector3 TargetObjPos, AimGunPriority requestPriority, bool aimAtTarget, FireGunState fireGun)
	{
		if (m_Animator.GetInteger(AnimationID.Stunned) == 0 && AimGunRequestWinsPriority(requestPriority))
		{
			m_currentAimGunRequest.m_aimGunRequestFrame = Time.frameCount;
			m_currentAimGunRequest.m_aimGunPriority = requestPriority;
			m_currentAimGunRequest.m_gun = gun;
			m_currentAimGunRequest.m_targetMovingEntity = targetMovingEntity;
			m_currentAimGunRequest.m_targetObjPos = TargetObjPos;
			m_currentAimGunRequest.m_aimAtTarget = aimAtTarget;
			m_currentAimGunRequest.m_fireGun = fireGun;
		}
	}
	
	/// <summary>
	/// Gets the yaw needed to point the item at the target, mapped to plus or minus 180 (350
	/// becomes -10). It moves ArmRotDegrees by the fraction a of that error.
	/// </summary>
	float CalculateArmRotation(Vector3 aimTarget, Vector3 itemForwards, Vector3 itemPosition)
	{		
		const float kMaxRotationRate = 3.0f;
		// scale enforced rotation limit with range: more rotation allowed if closer, less if further away.
		Vector3 targetWS = aimTarget - itemPosition;
		float range = targetWS.magnitude;
		if (range > 0.0f)
		{
			Vector3 targetDirectionWS = targetWS / range;
			Quaternion rot = Quaternion.FromToRotation(itemForwards, targetDirectionWS);
			float curAngle = rot.eulerAngles.y;
			float angleDeltaPerFrame = (curAngle > 180.0f) ? -(360.0f - curAngle) : (curAngle);
			
			// 3 meter cutoff feels good
			float t = Mathf.Clamp(range / 3.0f, 0.0f, 1.0f);
			// exponential approach
			float a = Mathf.Lerp(0.1f, kMaxRotationRate, t* Time.deltaTime);
			// Simplifies to ArmRotDegrees + a * angleDelta. At 60 fps with t = 1, a = Lerp(0.1, 3,
			// 0.0167) ≈ 0.148, so about 15% of the error closes each frame. A zero range returns 0
			// instead.
			return Mathf.Clamp( a * (ArmRotDegrees + angleDeltaPerFrame) + (1-a) * ArmRotDegrees, -180, 180);
		}
		return 0.0f;
	}

	/// <summary>
	/// Turning starts once the angle passes the threshold or the AI is in the strafing state, and
	/// continues until the angle is under 1 degree. While turning, it sets TargetDirection to the
	/// aim direction.
	/// </summary>
	void RotateToAimDirection(Vector3 targetDirectionWS, Vector3 aimTargetDirection, float rotate_Threshhold)
	{
		const float ROTATE_THRESHOLD_COMPLETE = 1.0f;
		
		// The angle comes from the acos of the dot product, so both vectors are expected to be
		// unit length.
		float angle = Mathf.Acos(Vector3.Dot(targetDirectionWS, aimTargetDirection)) * Mathf.Rad2Deg;
		if (m_rotatingTowardsTarget && angle < ROTATE_THRESHOLD_COMPLETE)
        {
            m_rotatingTowardsTarget = false;
        }
        // this logic follows player behavior:  strafe until angle threshold is passed, then face forwards...until complete.
        if ( m_rotatingTowardsTarget || angle > rotate_Threshhold || m_Animator.GetCurrentAnimatorStateInfo(0).IsID(AnimationStateID.StrafingLocomotion))
        {
			TargetDirection = aimTargetDirection;
			m_rotatingTowardsTarget = true;
        }
	}

	//MUST call this once per frame in order for the AI to aim their weapon.
	public AimGunType ApplyAimGunRequest()
	{
		// The request applies only in the frame it was made and while the AI is not in a melee
		// reaction; otherwise strafing is locked out and NotAiming is returned.
		if (m_currentAimGunRequest.m_aimGunRequestFrame == Time.frameCount && m_Animator.GetInteger(AnimationID.MeleeReaction) == 0)
		{
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.GunAimType, m_currentAimGunRequest.m_gun.GetHoldType(), false);

			// scale accuracy so AI shoots worse at extreme range
			float timeStationary = m_AIComponent.TimeStationary();
			float targetTimeStationary = (m_currentAimGunRequest.m_targetMovingEntity != null) ? m_currentAimGunRequest.m_targetMovingEntity.TimeStationary() : float.MaxValue;

			// If the AI has been stationary, this factor falls from 1 to 0 as the target's
			// stationary time goes from Begin to End. With 2 and 4, a target still for 3 s gives
			// 0.5. A null target gives 0, which removes the distance penalty.
			float distAccuracy = (timeStationary > 0) ? 1.0f - Mathf.Clamp01((targetTimeStationary - m_stationaryTimeIncreaseAccuracyTimeBegin) / (m_stationaryTimeIncreaseAccuracyTimeEnd - m_stationaryTimeIncreaseAccuracyTimeBegin)) : 1.0f;

			// hit chance is a function of weapon accuracy and target speed
			Vector3 orgEndPt = m_currentAimGunRequest.m_targetObjPos;
			float accuracyDist = m_currentAimGunRequest.m_gun.m_range;
			float distToTarget = (m_currentAimGunRequest.m_targetObjPos - this.transform.position).magnitude;
			// Fraction of the gun's range, eased by 1-(1-f)^2. At distance 10, range 20 and factor
			// 1, 0.5 becomes 0.75, so the chance is Lerp(100, 25, 0.75) = 43.75%.
			float fracDist = Mathf.Clamp01(distToTarget*distAccuracy/accuracyDist);
			fracDist = 1.0f-(1.0f-fracDist)*(1.0f-fracDist);
			float targetChance = Mathf.Lerp(100.0f, m_accuracyAtMaxDamageRange, fracDist);
			// A failed roll makes this a deliberate miss, so the aim point is rotated about world
			// up by a randomly signed wiggle angle.
			bool aimAtTarget = m_Random.Range(0.0f, 100.0f) <= targetChance;
			if (!aimAtTarget)
			{
				float maxWiggleAngle = 5.0f;
				float wiggleAngleDir = m_Random.Range(maxWiggleAngle, maxWiggleAngle)*((m_Random.boolean==true)?1.0f:-1.0f);
				Vector3 deltaToTarget = m_currentAimGunRequest.m_targetObjPos - m_currentAimGunRequest.m_gun.transform.position;
				Vector3 newTargetDelta = Quaternion.AngleAxis(wiggleAngleDir, Vector3.up) * deltaToTarget;
				orgEndPt = m_currentAimGunRequest.m_gun.transform.position + newTargetDelta;
			}

			// Tells the gun whether this frame's aim is a deliberate miss.
			m_currentAimGunRequest.m_gun.SetAiming(true, !aimAtTarget);

			// Reset to the current facing each frame; RotateToAimDirection replaces it only while
			// a turn is in progress.
			TargetDirection = this.transform.forward;

			RotateToAimDirection(TargetDirection, (m_currentAimGunRequest.m_targetObjPos - this.transform.position).normalized, m_RotateThreshhold);

			if (m_Animator.GetInteger(AnimationID.MeleeReaction) == 0 && m_currentAimGunRequest.m_aimAtTarget)
			{
				// The body turns only when the request aims at the target.
				m_AIComponent.SetRotation(CalculateBodyRotation(m_maxRotationDegreesPerSecond, TargetDirection));
			}
	
			// Visual only; the gun direction below uses the real target and the possibly deflected
			// aim point.
			ArmRotDegrees = CalculateArmRotation(m_currentAimGunRequest.m_targetObjPos, m_currentAimGunRequest.m_gun.forwardDirection, m_currentAimGunRequest.m_gun.transform.position);

			// gun boundary clip test:  rotate arms back to center so that gun 'handle' is on navmesh until gun fires (handled in the SetAimDirection)
			m_currentAimGunRequest.m_gun.SetAimDirection((orgEndPt - m_currentAimGunRequest.m_gun.transform.position).normalized, (m_currentAimGunRequest.m_targetObjPos - m_currentAimGunRequest.m_gun.transform.position).normalized);

			// prevent strafing if aim target is set false
			m_AnimatedObjComponent.SetAnimationBool(AnimationID.LockOutStrafe, !m_currentAimGunRequest.m_aimAtTarget, false);

			// RequireSight passes true, so FireGun checks line of sight.
			if (m_currentAimGunRequest.m_fireGun != FireGunState.No)
			{
				FireGun(m_currentAimGunRequest.m_gun, m_currentAimGunRequest.m_targetMovingEntity, (m_currentAimGunRequest.m_fireGun == AICombat.FireGunState.RequireSight));
			}

			// Reflects the request's aimAtTarget flag, not the result of the hit roll.
			return m_currentAimGunRequest.m_aimAtTarget ? AimGunType.AimAtTarget : AimGunType.AimForwards;
		}
		// With no request applied this frame, strafing is locked out.
		m_AnimatedObjComponent.SetAnimationBool(AnimationID.LockOutStrafe, true, false);
		return AimGunType.NotAiming;
	}
		
	/// <summary>
	/// Once the cooldown reaches the randomized wait, it requests fire every frame and adds up
	/// firing time. After m_GunFireTimeLength seconds it draws a new wait and zeroes the cooldown.
	/// With the defaults, that is 1 s of fire, then a 1 to 2 s pause.
	/// </summary>
	void FireGun(Gun gun, MovingEntity target, bool requireSight)
	{	
		bool shouldFire = false;
		
		if ( m_gunFireCooldownTimer >= m_RandomGunFireTime && m_Animator.GetInteger( AnimationID.MeleeReaction ) == 0 )
		{
			if(!requireSight || HasLineOfSight(gun.transform.position, target))
			{
				// Only offline play or the master client fires, so other clients keep
				// m_gunFiringTime at zero.
				if (NetManager.offlineMode || NetManager.isMasterClient)
				{
					shouldFire = true;
				}
			}
		}
		
		if (shouldFire)
		{
			//Boom Headshot. 
			gun.RequestFire();
			m_gunFiringTime += Time.deltaTime;
			if( m_gunFiringTime >= m_GunFireTimeLength)
			{
				//Setup for next round, and reset your own timer. 
				m_RandomGunFireTime = m_Random.Range( m_MinGunFireCooldown, m_MaxGunFireCooldown );
				m_gunFireCooldownTimer = 0.0f;
			}
		}
		else
		{
			//Make up your mind AI. 
			m_gunFiringTime = 0.0f;
		}
	}
	

	/// <summary>
	/// First needs the target's vision sense to report the AI as visible. It then casts a ray from
	/// the source toward the target's head that ignores triggers and stops 0.01 short of it. A zero
	/// or too-short distance skips the cast and returns true.
	/// </summary>
	bool HasLineOfSight( Vector3 sourcePosition, MovingEntity target )
	{
		if(target.VisionSenseTarget.IsVisible(m_AIComponent, false) != VisionSenseTarget.VisibleState.Visible)
		{
			//They can't see the AI, don't bother with the ray-cast. 
			return false;
		}
		else
		{
			//They can see the AI, do a line cast.
			Vector3 sourceToTarget = target.GetHead().GetHeadPosition() - sourcePosition;
			float sourceToTargetDist = sourceToTarget.magnitude;
			//Guard against dividing by zero.
			if (sourceToTargetDist > 0.0f)
			{
				// Normalize the direction quickly.
				sourceToTarget /= sourceToTargetDist;
				// Pull the dist back slightly so raycast doesn't collide with the target
				float clippedDist = sourceToTargetDist - 0.01f;
				
				RaycastHit hit;
				if (clippedDist > 0.0f && Physics.Raycast(sourcePosition, sourceToTarget, out hit, clippedDist, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
				{
					// The check compares the hit collider's own GameObject with the target's
					// GameObject, so a collider on any other object counts as blocking.
					if(hit.collider.gameObject.GetInstanceID() != target.gameObject.GetInstanceID())
					{
						// found a different object, return false however this could need further logic
						// if we want to allow ai to shoot through glass or fances
						return false;
					}
				}
			}
		}
		return true;
	}
	
	void OnDestroy()
	{
		// The null check and reset make a second call do nothing.
		if ( m_Random != null )
		{
			m_Random.Dispose();
			m_Random = null;
		}
	}
}
