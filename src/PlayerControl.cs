using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The player character. The local copy reads its PlayerControls each frame to move, sneak, aim,
/// fire, take cover, climb, revive and carry out actions that triggers request; remote copies
/// follow their PlayerObserved. MovingEntity then runs the inventory and combat updates.
/// </summary>
[RequireComponent(typeof(PlayerControls))]
public class PlayerControl : MovingEntity
{
	/// <summary>
	/// Saved in scenes (GenericPlayerActionTriggerTarget), so the order must not change.
	/// </summary>
	public enum PlayerAction
	{
		/// <summary>
		/// RequestAction sends 1 + this value to DoorInteraction, so Door is 1 and 0 means no
		/// interaction.
		/// </summary>
		Door,
		DoorKick,
		DoorPick,
		DoorPickMirrored
	}

	public enum CharacterMeshKing
	{
		/// <summary>
		/// The member name is the model name passed to SetUpCharacterModel, so renaming one changes
		/// which model loads.
		/// </summary>
		PlayerMale1
	}

	public enum MentalStateIconMode
	{
		Avator,
		Icon
	}

	public enum ExposedStatus
	{
		/// <summary>
		/// The default value; GetExposedStatus falls back to it.
		/// </summary>
		exposed,
		Shielded
	}

	public class PlayerRespawnEventArgs : EventArgs
	{
		public PlayerRespawnEventArgs(GameObject gameObject)
		{
			GameObject = gameObject;
		}

		public GameObject GameObject { get; private set; }
	}

	public delegate void PlayerRespawnHandler(object sender, PlayerRespawnEventArgs e);

	/// <summary>
	/// A camera switched for spectating, with its listener, so it can be switched back.
	/// </summary>
	public class SpectatorCamera
	{
		public GameObject m_gameObject;
		public PlayerAudioListener m_playerAudioListener;
	}

	private const float kSneakSpeedMultiplier = 0.5f;
	private const float kTurnSpeedDegrees = 720f;
	private const float kClimbSpeed = 1.5f;
	private const float kCoverReach = 1.5f;
	private const float kCoverExitTime = 0.5f;
	private const float kReviveReach = 1.5f;
	private const float kReviveHoldTime = 1.5f;
	private const float kMaxActionTime = 3f;
	private const float kAimDistance = 8f;
	/// <summary>
	/// Each unit of carried weight removes 5% of speed, with a floor of 50%. Weight 4 gives 0.8,
	/// and weight 10 or more gives 0.5.
	/// </summary>
	private const float kWeightSlowdown = 0.05f;
	private const float kSpectatorDelay = 2f;

	/// <summary>
	/// Van exit delays indexed by 2 + player number, so players leave the van one after another.
	/// </summary>
	public static float[] m_VanExitDelays = new float[] { 0f, 0f, 0f, 1f, 2f, 3f };

	public float m_MeleeCoolDown = 1f;
	public float m_MeleeDamage = 5f;
	public float m_leaverHoldTime;
	public bool m_LockMovement;
	public bool m_CanAnimate = true;
	public bool m_CanRevive;
	public bool m_InteractionPositionActive;
	public bool m_VanEntry;
	public GameObject m_LeftHandIKTarget;
	public CapsuleCollider m_regularCollider;
	public PlayerControls m_controls;
	public PlayerCombat m_PlayerCombat;
	public VentPlayerControl m_VentPlayerControl;
	public VanTransitionController m_CurrentVanTransitionController;
	public SpectatorCamera m_DisabledDeathCamera;
	public SpectatorCamera m_EnabledSpectatorCamera;
	public MentalStateIconMode mentalStateIconMode = MentalStateIconMode.Icon;

	private Collider m_hitCollider;
	private MeleeCollisionCheck m_meleeCollisionCheck;
	private IPlayerActionRequester m_actionRequester;
	private GameObject m_actionPosition;
	private float m_moveSpeed;
	private float m_actionTime;
	private bool m_sneakToggled;
	private float m_carryingWeight;
	private float m_coverTime;
	private float m_reviveHeldTime;
	private Health m_reviveTarget;
	private float m_invisibilityTimeRemaining;
	/// <summary>
	/// Restored when the cloak runs out.
	/// </summary>
	private bool m_visibleToAIBeforeInvisibility = true;
	private byte[] m_npID;

	public event PlayerRespawnHandler PlayerRespawn;

	public UserManager.Player player { get; set; }
	public UserManager.PlayerNumber PlayerNumber { get { return player != null ? player.PlayerNumber : UserManager.PlayerNumber.Invalid; } }
	public bool IsPlayerLocal { get; set; }
	public bool ClientDisconnected { get; set; }
	public PlayerState playerState { get; set; }
	public PlayerInventory PlayerInventory { get; private set; }
	public PlayerClassStats PlayerClassStats { get; private set; }
	public PlayerObserved PlayerObserved { get; private set; }
	public HUDIndividual m_HUD_Individual { get { return player != null ? player.Hud : null; } }
	public float StartingHitRadius { get; private set; }
	public bool SneakingEnabled { get; set; }
	public bool PreviousSneakValue { get; private set; }
	public bool ToggleCrouchEnabled { get; set; }
	public int AbilityInteraction { get; private set; }
	public int GeneralInteraction { get; private set; }
	public GameObject InteractionAnimPosition { get; set; }
	public bool PerformingAction { get { return m_actionRequester != null; } }
	public IPlayerActionRequester CurrentActionRequester { get { return m_actionRequester; } }
	/// <summary>
	/// How far ahead of the player the aim cursor sits.
	/// </summary>
	public float distanceAimFromPlayer { get { return kAimDistance; } }
	public AimableInventoryItem AimableInventoryItem { get; private set; }
	public CoverStatus CurrentCoverStatus { get; set; }
	public bool CanExitCover { get; set; }
	public GameObject CurrentCoverPosition { get; private set; }
	public CharacterMeshKing CharacterMeshType { get; private set; }
	public int PrimedSwapLayer { get; set; }
	public bool GearInvisibilityActive { get { return m_invisibilityTimeRemaining > 0f; } }
	/// <summary>
	/// Clamped because the remaining time can drop below zero when there is no VisionSenseTarget to
	/// restore.
	/// </summary>
	public float GearInvisibilityTimeRemaining { get { return Mathf.Max(0f, m_invisibilityTimeRemaining); } }
	public float GearInvisibilityTotalTime { get; private set; }
	public bool DebugInvisibility { get { return VisionSenseTarget != null && VisionSenseTarget.m_type == VisionSenseTarget.Type.AlwaysInvisible; } }
	public bool SpectactorModeEnabled { get; set; }
	public UserManager.Player SpectatingPlayer { get; private set; }
	public VanTransitionController FoundVanController { get; private set; }
	public SafeHouseVanSwapper SafehouseVanSwapper { get; private set; }
	public bool BeingInterrogated { get; set; }
	public bool ReadyForInterrogation { get; set; }

	#region Lifetime

	protected override void Awake()
	{
		// -1 means no swap layer is primed. VanTransitionCompleteAnimationListener sets it back to
		// -1.
		PrimedSwapLayer = -1;
		// The player prefab's tag, by which UserManager and the triggers know a player's object.
		gameObject.tag = "Player";
		// The player notices guards in front of it, in a wide cone, as far as the camera shows.
		m_visionConeFrustum = new VisionConeFrustum { m_maxDistance = 20f, m_horizontalFOVDegrees = 160f, m_verticalFOVDegrees = 90f };
		m_controls = GetComponent<PlayerControls>();
		PlayerInventory = GetComponent<PlayerInventory>();
		PlayerClassStats = GetComponent<PlayerClassStats>();
		PlayerObserved = GetComponent<PlayerObserved>();
		m_PlayerCombat = GetComponent<PlayerCombat>();
		m_VentPlayerControl = GetComponent<VentPlayerControl>();
		base.Awake();
		// The solid capsule is the collision collider; a trigger, if any, is what gets hit.
		foreach (Collider collider in GetComponents<Collider>())
		{
			// A solid collider that is not a capsule leaves the field null, so the next solid one
			// is tried. A collider assigned in the inspector is kept.
			if (!collider.isTrigger && m_regularCollider == null)
			{
				m_regularCollider = collider as CapsuleCollider;
			}
			else if (collider.isTrigger && m_hitCollider == null)
			{
				m_hitCollider = collider;
			}
		}
		if (m_regularCollider != null)
		{
			// Stays 0 when there is no capsule.
			StartingHitRadius = m_regularCollider.radius;
		}
		// Paired with the removals in OnDestroy.
		AddColliderToRegistry(m_regularCollider, true);
		AddColliderToRegistry(m_hitCollider, true);
	}

	protected override void Start_DiscoverComponents()
	{
		base.Start_DiscoverComponents();
		FoundVanController = VanTransitionController.Instance;
		SafehouseVanSwapper = FindObjectOfType<SafeHouseVanSwapper>();
		PlanDetails planDetails = PersistentScripts.PlanDetails.value(true);
		// Falls back to PlayerMale1 when there is no plan or no player number yet.
		CharacterMeshType = (planDetails != null && PlayerNumber != UserManager.PlayerNumber.Invalid) ? planDetails.GetPlayerModel(PlayerNumber) : CharacterMeshKing.PlayerMale1;
	}

	protected override void Start_Setup()
	{
		SetUpCharacter(CharacterMeshType, ModelChangeReason.CharacterAssign, false);
		base.Start_Setup();
		SetVisionConeColour(Color.white);
		AddInfoProjector();
		// Without character details or a right hand, no melee check is added, and the melee RPCs
		// and listener do nothing.
		if (m_CharacterDetails != null && m_CharacterDetails.RightHandPosition != null)
		{
			m_meleeCollisionCheck = m_CharacterDetails.RightHandPosition.AddComponent<MeleeCollisionCheck>();
			m_meleeCollisionCheck.m_Owner = this;
		}
	}

	protected override void OnDestroy()
	{
		// Cover is released before base.OnDestroy, while this object's NetView can still be passed
		// to the cover point.
		ReleaseCover();
		RemoveColliderFromRegistry(m_regularCollider, true);
		RemoveColliderFromRegistry(m_hitCollider, true);
		base.OnDestroy();
	}

	#endregion

	#region Update

	protected override void MovingEntityUpdate()
	{
		// Kept for the sensor thread, which may not ask the animator.
		if (m_Animator != null && Helpers.IsAnimatorInitialised(m_Animator))
		{
			AbilityInteraction = m_Animator.GetInteger(AnimationID.AbilityInteraction);
			GeneralInteraction = m_Animator.GetInteger(AnimationID.GeneralInteraction);
		}
		// The cloak counts down on every copy, local or remote.
		UpdateInvisibility(Time.deltaTime);
		// Remote copies follow the network and never read input.
		if (NetView != null && !NetView.isMine)
		{
			FollowNetwork(Time.deltaTime);
			return;
		}
		// A copy that is owned here but is not a local player does nothing further.
		if (!IsPlayerLocal || m_controls == null)
		{
			return;
		}
		Vector2 moveInput;
		Vector3 worldMove;
		Vector3 worldLook;
		bool moving;
		bool looking;
		Camera camera = player != null ? player.Camera : null;
		GetControllerInputs(m_controls, camera, transform, out moveInput, out worldMove, out worldLook, out moving, out looking, m_controls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse);

		if (InfoProjector != null && m_controls.GetValue(PlayerControls.ActionMapEntry.ShowHealth, PlayerControls.ActionType.Pressed) > 0f)
		{
			InfoProjector.RequestDisplayHealth();
		}
		UpdateSneak();
		UpdateAction(Time.deltaTime);
		UpdateCover(Time.deltaTime);
		UpdateRevive(Time.deltaTime);
		bool aiming = UpdateAiming();
		// On a ladder only the vertical stick is used, in place of walking.
		if (m_LadderClimbObject != null)
		{
			Climb(moveInput.y, Time.deltaTime);
		}
		else if (CanMove())
		{
			// While aiming the character faces the look direction and strafes; otherwise it faces
			// the way it moves.
			Move(worldMove, aiming ? worldLook : worldMove, aiming, Time.deltaTime);
		}
		else
		{
			// Still run with no movement, so speed and animation velocity drop to 0.
			Move(Vector3.zero, transform.forward, false, Time.deltaTime);
		}
	}

	/// <summary>
	/// Any one of these stops walking: downed, locked, acting, in cover, in a van move, spectating,
	/// being interrogated, meleeing, or in a vent.
	/// </summary>
	private bool CanMove()
	{
		return IsAliveNotDowned() && !m_LockMovement && !PerformingAction && CurrentCoverStatus == CoverStatus.None
			&& m_CurrentVanTransitionController == null && !SpectactorModeEnabled && !BeingInterrogated && CurrentEnemyBeingMeleeAttacked == null
			&& (m_VentPlayerControl == null || !m_VentPlayerControl.VentInteractionActive);
	}

	/// <summary>
	/// The stick or keys, turned into a move and a look relative to the camera's view of the ground.
	/// </summary>
	public static void GetControllerInputs(PlayerControls controls, Camera camera, Transform character, out Vector2 moveInput, out Vector3 normalizedWorldMove, out Vector3 worldLook, out bool moving, out bool looking, bool isKeyboardMouse)
	{
		moveInput = new Vector2(controls.GetValue(PlayerControls.ActionMapEntry.PlayerMovementXLocomotion, PlayerControls.ActionType.Held), controls.GetValue(PlayerControls.ActionMapEntry.PlayerMovementYLocomotion, PlayerControls.ActionType.Held));
		// Only long inputs are shortened, so (1, 1) becomes about (0.707, 0.707). Partial stick
		// values are kept for slow walking.
		if (moveInput.sqrMagnitude > 1f)
		{
			moveInput.Normalize();
		}
		Vector2 lookInput = new Vector2(controls.GetValue(PlayerControls.ActionMapEntry.PlayerLookXStrafing, PlayerControls.ActionType.Held), controls.GetValue(PlayerControls.ActionMapEntry.PlayerLookYStrafing, PlayerControls.ActionType.Held));
		Vector3 forward = camera != null ? camera.transform.forward : Vector3.forward;
		forward.y = 0f;
		// A camera looking straight down has no ground-plane forward, so its up vector is used
		// instead.
		if (forward.sqrMagnitude < 0.0001f)
		{
			forward = camera != null ? camera.transform.up : Vector3.forward;
			forward.y = 0f;
		}
		forward.Normalize();
		// The forward direction turned 90 degrees clockwise about Y. Forward (0, 0, 1) gives right
		// (1, 0, 0).
		Vector3 right = new Vector3(forward.z, 0f, -forward.x);
		// Not normalized despite the name; its length runs from 0 to 1.
		normalizedWorldMove = right * moveInput.x + forward * moveInput.y;
		moving = normalizedWorldMove.sqrMagnitude > 0.0001f;
		worldLook = right * lookInput.x + forward * lookInput.y;
		looking = worldLook.sqrMagnitude > 0.0001f;
		if (looking)
		{
			worldLook.Normalize();
		}
		else
		{
			// Without a look input the character keeps looking where it faces (or moves, with keys).
			worldLook = (isKeyboardMouse && moving) ? normalizedWorldMove.normalized : (character != null ? character.forward : Vector3.forward);
		}
	}

	private void Move(Vector3 worldMove, Vector3 facing, bool strafe, float dt)
	{
		// For example, a max speed of 4 while sneaking with weight 2 gives 4 × 0.5 × 0.9 = 1.8.
		float speed = m_PlayerMaxSpeed * (SneakingEnabled ? kSneakSpeedMultiplier : 1f) * Mathf.Clamp(1f - m_carryingWeight * kWeightSlowdown, 0.5f, 1f);
		Vector3 velocity = worldMove * speed;
		m_moveSpeed = velocity.magnitude;
		// A non-kinematic body keeps its vertical velocity, so gravity still acts. Otherwise the
		// position is moved directly, without physics.
		if (m_RigidBody != null && !m_RigidBody.isKinematic)
		{
			m_RigidBody.velocity = new Vector3(velocity.x, m_RigidBody.velocity.y, velocity.z);
		}
		else
		{
			transform.position += velocity * dt;
		}
		facing.y = 0f;
		// Turns only while moving or strafing, at up to 720 degrees a second (a half turn in 0.25
		// s). Standing still keeps the current facing.
		if (facing.sqrMagnitude > 0.0001f && (strafe || worldMove.sqrMagnitude > 0.0001f))
		{
			SetRotation(Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(facing, Vector3.up), kTurnSpeedDegrees * dt));
		}
		// The velocity is split along the character's axes after the turn, for the VelX/VelZ
		// animation parameters.
		SetAnimationVelocityValues(Vector3.Dot(velocity, transform.right), Vector3.Dot(velocity, transform.forward));
		if (m_AnimatedObjComponent != null)
		{
			m_AnimatedObjComponent.SetAnimationFloat(AnimationID.Speed, velocity.magnitude, false);
		}
	}

	private void Climb(float input, float dt)
	{
		// Full stick climbs 1.5 units a second, with no collision check.
		transform.position += Vector3.up * input * kClimbSpeed * dt;
		SetAnimationVelocityValues(0f, input);
	}

	/// <summary>
	/// Remote copies move towards the received state, snapping on a teleport or a large gap.
	/// </summary>
	private void FollowNetwork(float dt)
	{
		if (PlayerObserved == null)
		{
			return;
		}
		// A forced position and rotation overrides all smoothing.
		if (m_NetworkForcePositionRotation.Active)
		{
			transform.position = m_NetworkForcePositionRotation.Position;
			transform.rotation = m_NetworkForcePositionRotation.Rotation;
			return;
		}
		if (PlayerObserved.GetTeleportedByCode(false) || (PlayerObserved.TeleportEnabled && Vector3.Distance(transform.position, PlayerObserved.Position) > PlayerObserved.TeleportIfDistanceGreaterThan))
		{
			transform.position = PlayerObserved.Position;
			transform.rotation = PlayerObserved.Rotation;
		}
		else
		{
			// Moves a fixed fraction each frame, not scaled by dt.
			transform.position = Vector3.Lerp(transform.position, PlayerObserved.Position, PlayerObserved.PositionLerpSpeed);
			transform.rotation = Quaternion.Slerp(transform.rotation, PlayerObserved.Rotation, PlayerObserved.RotationSlerpSpeed);
		}
		SetAnimationVelocityValues(PlayerObserved.AnimationXValue, PlayerObserved.AnimationZValue);
	}

	public override float GetMovementSpeed01()
	{
		if (PlayerObserved != null && NetView != null && !NetView.isMine)
		{
			// Speed as a fraction of max speed. A zero max speed returns 0 instead of dividing by
			// zero.
			return m_PlayerMaxSpeed > 0f ? Mathf.Clamp01(PlayerObserved.Speed / m_PlayerMaxSpeed) : 0f;
		}
		return m_PlayerMaxSpeed > 0f ? Mathf.Clamp01(m_moveSpeed / m_PlayerMaxSpeed) : 0f;
	}

	public void SetAnimationVelocityValues(float right, float forward)
	{
		if (m_AnimatedObjComponent != null)
		{
			m_AnimatedObjComponent.SetAnimationFloat(AnimationID.VelX, right, false);
			m_AnimatedObjComponent.SetAnimationFloat(AnimationID.VelZ, forward, false);
		}
		// Only the owning copy writes these values; remote copies read them in FollowNetwork.
		if (PlayerObserved != null && (NetView == null || NetView.isMine))
		{
			PlayerObserved.AnimationXValue = right;
			PlayerObserved.AnimationZValue = forward;
		}
	}

	public int GetInteractStrafeValue()
	{
		// 2 while sneaking, 1 otherwise.
		return SneakingEnabled ? 2 : 1;
	}

	public void IncrementCarryingWeight(float weight)
	{
		// Floored at 0, so removing more weight than was added cannot raise speed above normal.
		m_carryingWeight = Mathf.Max(0f, m_carryingWeight + weight);
	}

	#endregion

	#region Sneak and aim

	/// <summary>
	/// With toggle crouch a press switches sneaking; otherwise sneaking lasts while held.
	/// </summary>
	private void UpdateSneak()
	{
		bool sneak;
		if (ToggleCrouchEnabled)
		{
			// Pressed is read once per press, so holding the button does not keep toggling.
			if (m_controls.GetValue(PlayerControls.ActionMapEntry.Sneak, PlayerControls.ActionType.Pressed) > 0f)
			{
				m_sneakToggled = !m_sneakToggled;
			}
			sneak = m_sneakToggled;
		}
		else
		{
			sneak = m_controls.GetValue(PlayerControls.ActionMapEntry.Sneak, PlayerControls.ActionType.Held) > 0f;
		}
		// A downed or dead player cannot sneak, but the toggle keeps its state for later.
		sneak &= IsAliveNotDowned();
		if (sneak != SneakingEnabled)
		{
			// The old value is recorded before SneakingEnabled changes.
			SetWasSneaking(SneakingEnabled);
			SneakingEnabled = sneak;
			if (m_AnimatedObjComponent != null)
			{
				m_AnimatedObjComponent.SetAnimationInt(AnimationID.SneakType, sneak ? 1 : 0, false);
			}
		}
	}

	public void SetWasSneaking(bool wasSneaking)
	{
		PreviousSneakValue = wasSneaking;
		if (m_AnimatedObjComponent != null)
		{
			m_AnimatedObjComponent.SetAnimationBool(AnimationID.PreviousSneakValue, wasSneaking, false);
		}
	}

	/// <summary>
	/// Aiming (or firing, which aims) holds the selected gun up facing the look direction; fire
	/// requests a shot each frame it is held.
	/// </summary>
	private bool UpdateAiming()
	{
		ForceUpdateAimableState();
		Gun gun = AimableInventoryItem as Gun;
		bool fireHeld = m_controls.GetValue(PlayerControls.ActionMapEntry.FireWeapon, PlayerControls.ActionType.Held) > 0f;
		bool aimHeld = m_controls.GetValue(PlayerControls.ActionMapEntry.Aiming, PlayerControls.ActionType.Held) > 0f;
		// Aiming while use is held readies the selected throwable: its arc is drawn and its release
		// is a long throw, played by the animator.
		ThrowableItem throwable = PlayerInventory != null ? PlayerInventory.StoredGear[PlayerInventory.m_GearSelectState][0] as ThrowableItem : null;
		// Uses the first item of the selected gear slot. A readied throwable returns before any
		// gun handling, so that frame the gun gets no fire release.
		if (throwable != null && aimHeld && m_controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Held) > 0f
			&& IsConsciousNotStunned() && PlayerInventory.AllowedToUseGear() && CanMove())
		{
			throwable.SetAiming(true, false);
			return true;
		}
		bool allowed = IsConsciousNotStunned() && (PlayerInventory == null || PlayerInventory.AllowedToUseGun()) && CanMove();
		// The release is passed on before the permission check, so it is not lost while aiming is
		// blocked.
		if (gun != null && m_controls.GetValue(PlayerControls.ActionMapEntry.FireWeapon, PlayerControls.ActionType.Released) > 0f)
		{
			gun.RequestFireRelease();
		}
		if (gun == null || !allowed || !(aimHeld || fireHeld))
		{
			return false;
		}
		gun.SetAiming(true, false);
		if (m_PlayerCombat != null)
		{
			m_PlayerCombat.AimRotation(gun);
		}
		if (fireHeld)
		{
			gun.RequestFire();
		}
		return true;
	}

	/// <summary>
	/// The aimed item is the gun in the selected weapon slot.
	/// </summary>
	public void ForceUpdateAimableState()
	{
		Gun gun = m_inventory != null ? m_inventory.GetGun(m_inventory.m_WeaponSelectState, false) : null;
		// Switching slots drops the previous item's aim.
		if (AimableInventoryItem != null && AimableInventoryItem != gun)
		{
			AimableInventoryItem.SetAiming(false, false);
		}
		AimableInventoryItem = gun;
	}

	#endregion

	#region Actions

	/// <summary>
	/// A trigger asks the player to act; one action at a time, any other request is declined.
	/// </summary>
	public void RequestAction(PlayerAction action, IPlayerActionRequester requester)
	{
		if (requester == null)
		{
			return;
		}
		// The same requester may ask again, which restarts the timer.
		if (m_actionRequester != null && m_actionRequester != requester)
		{
			requester.RequestDeclined();
			return;
		}
		m_actionRequester = requester;
		m_actionTime = 0f;
		TriggerActionAnimationEnded = false;
		m_actionPosition = requester.GetInteractionPosition(action);
		// With no interaction position, the action happens where the player stands.
		m_InteractionPositionActive = m_actionPosition != null;
		if (m_AnimatedObjComponent != null)
		{
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.DoorInteraction, 1 + (int)action, false);
		}
		requester.ActionBeginning();
	}

	public void CancelRequestAction(PlayerAction action, IPlayerActionRequester requester)
	{
		// A cancel from a different requester is ignored. The animation is not reset here.
		if (m_actionRequester == null || m_actionRequester == requester)
		{
			m_actionRequester = null;
			m_InteractionPositionActive = false;
		}
	}

	public void ResetAnimations()
	{
		if (m_AnimatedObjComponent != null)
		{
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.DoorInteraction, 0, false);
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0, false);
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.AbilityInteraction, 0, false);
		}
		GeneralInteraction = 0;
		AbilityInteraction = 0;
		m_InteractionPositionActive = false;
	}

	/// <summary>
	/// Walks to the interaction point, then completes when the animation reports its end (or, when
	/// no animation does, after kMaxActionTime or the lever's hold time if longer).
	/// </summary>
	private void UpdateAction(float dt)
	{
		if (m_actionRequester == null)
		{
			return;
		}
		m_actionTime += dt;
		if (m_actionPosition != null)
		{
			Transform target = m_actionPosition.transform;
			// Walks on the ground plane at max speed, keeping the player's own height.
			transform.position = Vector3.MoveTowards(transform.position, new Vector3(target.position.x, transform.position.y, target.position.z), m_PlayerMaxSpeed * dt);
			transform.rotation = Quaternion.RotateTowards(transform.rotation, target.rotation, kTurnSpeedDegrees * dt);
		}
		// For example, a lever hold of 5 s completes at 5 s; with no hold time it completes at 3
		// s.
		if (TriggerActionAnimationEnded || m_actionTime >= Mathf.Max(kMaxActionTime, m_leaverHoldTime))
		{
			// Cleared before ActionComplete, so the callback can request a new action.
			IPlayerActionRequester requester = m_actionRequester;
			m_actionRequester = null;
			TriggerActionAnimationEnded = false;
			m_actionPosition = null;
			ResetAnimations();
			requester.ActionComplete(default(TriggerParams.TriggerRequirement));
		}
	}

	public void MeleeColliderStateAnimationListener(int state)
	{
		if (m_meleeCollisionCheck != null)
		{
			// Any nonzero value from the animation event turns the melee collider on.
			m_meleeCollisionCheck.SetColliderActiveState(state != 0);
		}
	}

	#endregion

	#region Cover

	/// <summary>
	/// Cover near the player is asked for from the master; pressing again (once settled) leaves.
	/// </summary>
	private void UpdateCover(float dt)
	{
		bool coverPressed = m_controls.GetValue(PlayerControls.ActionMapEntry.Cover, PlayerControls.ActionType.Pressed) > 0f;
		if (CurrentCoverStatus == CoverStatus.Covering)
		{
			m_coverTime += dt;
			// Leaving is allowed at once if CanExitCover is set; otherwise only after 0.5 s in
			// cover.
			if (coverPressed && (CanExitCover || m_coverTime >= kCoverExitTime))
			{
				ReleaseCover();
			}
			return;
		}
		if (!coverPressed || !IsConsciousNotStunned() || PerformingAction)
		{
			return;
		}
		CoverPoint nearest = null;
		// Searched only on a press, within 1.5 units. The nearest point wins, and on a tie the one
		// found later wins.
		float nearestSqr = kCoverReach * kCoverReach;
		foreach (CoverPoint coverPoint in FindObjectsOfType<CoverPoint>())
		{
			float sqr = (coverPoint.transform.position - transform.position).sqrMagnitude;
			if (sqr <= nearestSqr)
			{
				nearestSqr = sqr;
				nearest = coverPoint;
			}
		}
		if (nearest != null)
		{
			// Cover is taken only once the request is accepted, through
			// ProcessAcceptedCoverOwnershipRequest.
			nearest.RequestOwnership(NetView);
		}
	}

	public void ProcessAcceptedCoverOwnershipRequest(CoverPoint coverPoint)
	{
		CurrentCoverPosition = coverPoint.gameObject;
		CurrentCoverStatus = CoverStatus.Covering;
		CanExitCover = false;
		m_coverTime = 0f;
		coverPoint.EnableCover(NetView);
		SetCoverColliderState(true);
		if (m_AnimatedObjComponent != null)
		{
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.CoverInteraction, (int)AnimationCoverInteraction.Enter, false);
		}
	}

	private void ReleaseCover()
	{
		// Does nothing when not in cover, so calling it twice is harmless.
		if (CurrentCoverPosition == null)
		{
			return;
		}
		CoverPoint coverPoint = CurrentCoverPosition.GetComponent<CoverPoint>();
		if (coverPoint != null)
		{
			// Cover is disabled before ownership is given back.
			coverPoint.DisableCover(NetView);
			coverPoint.ReleaseCoverOwnerShip(NetView);
		}
		CurrentCoverPosition = null;
		CurrentCoverStatus = CoverStatus.None;
		CanExitCover = false;
		SetCoverColliderState(false);
		if (m_AnimatedObjComponent != null)
		{
			m_AnimatedObjComponent.SetAnimationInt(AnimationID.CoverInteraction, (int)AnimationCoverInteraction.Exit, false);
		}
	}

	public override void SetCoverColliderState(bool active)
	{
		if (m_regularCollider != null)
		{
			float height;
			float centre;
			GetColliderHeightAndCenter(active, out height, out centre);
			m_regularCollider.height = height;
			m_regularCollider.center = new Vector3(m_regularCollider.center.x, centre, m_regularCollider.center.z);
		}
	}

	public override Collider GetCollider(ColliderType type = ColliderType.Collision)
	{
		// Falls back to the solid collider when there is no trigger collider.
		if (type == ColliderType.Hit && m_hitCollider != null)
		{
			return m_hitCollider;
		}
		return m_regularCollider;
	}

	#endregion

	#region Revive and health

	/// <summary>
	/// Holding revive next to a downed team mate for kReviveHoldTime brings them back.
	/// </summary>
	private void UpdateRevive(float dt)
	{
		Health target = null;
		if (IsAliveNotDowned() && m_userManager != null)
		{
			foreach (UserManager.Player other in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
			{
				// The first downed team mate in reach, in enumeration order, becomes the target.
				if (other != null && other.PlayerControl != null && other.PlayerControl != this && other.Health != null && other.Health.Downed && !other.Health.Dead()
					&& (other.PlayerGO.transform.position - transform.position).sqrMagnitude <= kReviveReach * kReviveReach)
				{
					target = other.Health;
					break;
				}
			}
		}
		m_CanRevive = target != null;
		// Progress resets when the target changes or is lost, or when the button is released. A
		// revive needs 1.5 s of unbroken holding.
		if (target == null || target != m_reviveTarget || m_controls.GetValue(PlayerControls.ActionMapEntry.Revive, PlayerControls.ActionType.Held) <= 0f)
		{
			m_reviveTarget = target;
			m_reviveHeldTime = 0f;
			return;
		}
		m_reviveHeldTime += dt;
		if (m_reviveHeldTime >= kReviveHoldTime)
		{
			m_reviveHeldTime = 0f;
			target.Revive();
		}
	}

	public override void HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
	{
		base.HealthChanged(health, oldHealth, newHealth, stunTime, doneBy, damageType, itemType, damagePoint);
		if (newHealth < oldHealth)
		{
			StatEventSystem.ReportStat(StatsEvent.PlayerDamaged, this, null);
		}
		// Out of health with a team mate still up, the player is downed and bleeds out; hit again
		// at none (or bled out, which Health reports as a hit to none) the player dies.
		if (newHealth <= 0f && oldHealth > 0f && !health.Downed && HasTeamMateStanding())
		{
			health.Downed = true;
			// Jumps straight to the downed waiting state on layer 0.
			m_Animator.Play(AnimationStateID.WaitingDowned, 0);
		}
		else if (newHealth <= 0f && oldHealth <= 0f && health.Downed)
		{
			health.Downed = false;
		}
		// Dead or downed, the player drops cover, aim, the current action and sneaking.
		if (health.Dead() || health.Downed)
		{
			ReleaseCover();
			if (AimableInventoryItem != null)
			{
				AimableInventoryItem.SetAiming(false, false);
			}
			// The requester is dropped without being told; it gets neither RequestDeclined nor
			// ActionComplete.
			m_actionRequester = null;
			SneakingEnabled = false;
		}
		if (health.Dead())
		{
			playerState = PlayerState.Dead;
		}
	}

	private bool HasTeamMateStanding()
	{
		if (m_userManager != null)
		{
			foreach (UserManager.Player other in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
			{
				// Only other players count, so a player alone dies at once instead of being
				// downed.
				if (other != null && other.PlayerControl != null && other.PlayerControl != this && other.PlayerControl.IsAliveNotDowned())
				{
					return true;
				}
			}
		}
		return false;
	}

	public void OnPlayerRespawn(PlayerRespawnEventArgs e)
	{
		BeingInterrogated = false;
		ReadyForInterrogation = false;
		if (PlayerRespawn != null)
		{
			PlayerRespawn(this, e);
		}
	}

	#endregion

	#region Model and visibility

	public void SetUpCharacter(CharacterMeshKing model, ModelChangeReason reason, bool forceReload)
	{
		CharacterMeshType = model;
		SetUpCharacterModel(model.ToString(), reason, forceReload);
	}

	/// <summary>
	/// Shows the character, loading its model if it has none yet.
	/// </summary>
	public void DisplayAvatar()
	{
		SetUpCharacter(CharacterMeshType, ModelChangeReason.CharacterAssign, false);
		SetCharacterMeshRendererEnabled(true);
	}

	public void SetNpID(byte[] npID)
	{
		m_npID = npID;
	}

	/// <summary>
	/// The cloak hides the player from the AI for the given time.
	/// </summary>
	public void SetInvisibilityItemUsed(float seconds)
	{
		// Only the first use saves the AI visibility flag. Using the cloak again while active
		// restarts the time and keeps the saved flag.
		if (!GearInvisibilityActive && VisionSenseTarget != null)
		{
			m_visibleToAIBeforeInvisibility = VisionSenseTarget.m_visibleToAI;
			VisionSenseTarget.m_visibleToAI = false;
		}
		GearInvisibilityTotalTime = seconds;
		m_invisibilityTimeRemaining = seconds;
	}

	public void ForceEndInvisibility()
	{
		if (GearInvisibilityActive)
		{
			// Spending all the remaining time ends the cloak through the same path as normal
			// expiry.
			UpdateInvisibility(m_invisibilityTimeRemaining);
		}
	}

	private void UpdateInvisibility(float dt)
	{
		if (!GearInvisibilityActive)
		{
			return;
		}
		m_invisibilityTimeRemaining -= dt;
		if (!GearInvisibilityActive && VisionSenseTarget != null)
		{
			m_invisibilityTimeRemaining = 0f;
			VisionSenseTarget.m_visibleToAI = m_visibleToAIBeforeInvisibility;
		}
	}

	/// <summary>
	/// Shielded while cloaked; with checkShadow, also while the observer would see only shadow.
	/// </summary>
	public ExposedStatus GetExposedStatus(MovingEntity observer = null, bool checkShadow = false)
	{
		if (GearInvisibilityActive || DebugInvisibility)
		{
			return ExposedStatus.Shielded;
		}
		// Any state other than Visible counts as shielded.
		if (checkShadow && observer != null && VisionSenseTarget != null && VisionSenseTarget.IsVisible(observer) != VisionSenseTarget.VisibleState.Visible)
		{
			return ExposedStatus.Shielded;
		}
		return ExposedStatus.exposed;
	}

	public void DoEarRing(float strength)
	{
		if (IsPlayerLocal && m_AudioManager != null)
		{
			m_AudioManager.Play("Spec_EarRing", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, Mathf.Clamp01(strength));
		}
	}

	public void ActivateExplosionVibrator(float magnitude)
	{
		if (IsPlayerLocal && m_controls != null)
		{
			// Magnitude 0..1 maps to 0..255, with the second motor at half. Magnitude 1 gives 255
			// and 127.
			int amount = (int)(Mathf.Clamp01(magnitude) * 255f);
			m_controls.ApplyControllerVibration(amount, amount / 2, false, false);
		}
	}

	public void ActivateDoorKickVibrator()
	{
		if (IsPlayerLocal && m_controls != null)
		{
			m_controls.ApplyControllerVibration(0, 160, false, false);
		}
	}

	#endregion

	#region Spectating and vans

	/// <summary>
	/// After a short wait this player watches through the other player's camera.
	/// </summary>
	public IEnumerator SpectatorCamEnable(UserManager.Player spectated)
	{
		// Checked after the wait, since either player may have gone in those 2 seconds.
		yield return new WaitForSeconds(kSpectatorDelay);
		if (spectated == null || player == null || spectated.CameraGO == null || player.CameraGO == null)
		{
			yield break;
		}
		m_DisabledDeathCamera = new SpectatorCamera { m_gameObject = player.CameraGO, m_playerAudioListener = player.CameraGO.GetComponentInChildren<PlayerAudioListener>(true) };
		m_EnabledSpectatorCamera = new SpectatorCamera { m_gameObject = spectated.CameraGO, m_playerAudioListener = spectated.CameraGO.GetComponentInChildren<PlayerAudioListener>(true) };
		if (m_DisabledDeathCamera.m_playerAudioListener != null)
		{
			// The old listener is removed before its camera goes off, and the new one is added
			// after its camera comes on. Only one listener is active at a time.
			m_DisabledDeathCamera.m_playerAudioListener.RemoveListener();
		}
		m_DisabledDeathCamera.m_gameObject.SetActive(false);
		m_EnabledSpectatorCamera.m_gameObject.SetActive(true);
		if (m_EnabledSpectatorCamera.m_playerAudioListener != null)
		{
			m_EnabledSpectatorCamera.m_playerAudioListener.AddListener();
		}
		SpectatingPlayer = spectated;
		SpectactorModeEnabled = true;
	}

	public void VanExit(bool calledFromRPC)
	{
		if (FoundVanController != null && m_VanEntry)
		{
			// Cleared first, so a second call does nothing.
			m_VanEntry = false;
			// Index 2 + PlayerNumber, so PlayerNumber values from -2 to 3 fit. A value of 1 reads
			// index 3, which is 1 s.
			FoundVanController.VanExitDelay(m_VanExitDelays[2 + (int)PlayerNumber], this, calledFromRPC);
		}
	}

	public void VanTransitionCompleteAnimationListener()
	{
		if (m_CurrentVanTransitionController != null)
		{
			m_CurrentVanTransitionController.EndTransitionEvent(this);
		}
		m_CurrentVanTransitionController = null;
		PrimedSwapLayer = -1;
		m_LockMovement = false;
	}

	#endregion

	#region RPCs

	/// <summary>
	/// Photon calls RPCs by method name, so renaming one stops calls from other clients reaching
	/// it.
	/// </summary>
	[PunRPC]
	public void RPC_PlayAIImpactAudio()
	{
		if (m_meleeCollisionCheck != null)
		{
			m_meleeCollisionCheck.PlayAIImpactAudio();
		}
	}

	[PunRPC]
	public void RPC_PlayStaticObjectImpactAudio()
	{
		if (m_meleeCollisionCheck != null)
		{
			m_meleeCollisionCheck.PlayStaticObjectImpactAudio();
		}
	}

	[PunRPC]
	public void RPC_PlayDoorImpactAudio(short doorNetViewId)
	{
		// The door is named by its net view id.
		if (m_meleeCollisionCheck != null)
		{
			m_meleeCollisionCheck.PlayDoorImpactAudio(doorNetViewId);
		}
	}

	#endregion
}
