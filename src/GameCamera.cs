/*
 * Makes a camera follow a target GameObject and frame it for one player. Each DUOLateUpdate finds
 * the target's position, which may be held inside camera bounds, and its velocity. It then places
 * the camera at an offset, pitch and yaw around that point, lifts it while the target moves fast,
 * and shifts, tilts and zooms it to keep the player's points of interest in view. The result is
 * blended from last frame's pose, and a damped spring stepped in DUOFixedUpdate adds shake on top.
 * Static arrays hold every enabled camera and four per-player point-of-interest lists that all
 * cameras share.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using ExtensionMethods;
using System;

public class GameCamera : CameraBase
{
	/// <summary>
	/// Tuning for the speed pull-out in CameraPositioning. Once target speed reaches the threshold,
	/// the camera waits TimeToMove seconds, then rises by Amount over TimeToTop seconds. When speed
	/// drops, it holds for TimeAtTop seconds, then descends over TimeToBottom seconds.
	/// </summary>
	[Serializable]
	public class CameraZoomParams
	{
		public bool m_allowSpeedPullOut;
		public float m_speedPullOutThreshold;
		public float m_speedPullOutAmount;
		public float m_speedPullOutTimeToMove;
		public float m_speedPullOutTimeToTop;
		public float m_speedPullOutTimeAtTop;
		public float m_speedPullOutTimeToBottom;

		/// <summary>
		/// With these defaults, a target moving at 3 units/s or more starts lifting the camera
		/// after 1.25 s and reaches the full 1.25 units of lift at 3.0 s.
		/// </summary>
		public void Init()
		{
			m_allowSpeedPullOut = true;
			m_speedPullOutThreshold = 3.0f;
			m_speedPullOutAmount = 1.25f;
			m_speedPullOutTimeToMove = 1.25f;
			m_speedPullOutTimeToTop = 1.75f;
			m_speedPullOutTimeAtTop = 0.25f;
			m_speedPullOutTimeToBottom = 1.5f;
		}
	}

	/// <summary>
	/// Switches and limits read by AutoFramePointsOfInterest. Rotation limits are in degrees and
	/// clamp the framing pitch. Zoom limits clamp the local Z move. Each smoothing value is a rate
	/// that is multiplied by Time.smoothDeltaTime and clamped to 0..1 to give the blend fraction
	/// per frame.
	/// </summary>
	[Serializable]
	public class CameraFramingParams
	{
		public bool m_allowXTranslation;
		public bool m_allowXRotation;
		public bool m_allowZTranslation;
		public bool m_allowZoom;
		public bool m_allowSmooth;
		public bool m_allowZoomOnSinglePoint;
		public float m_minXRotation;
		public float m_maxXRotation;
		public float m_extraZoomWidth;
		public float m_minZoom;
		public float m_maxZoom;
		public float m_translationSmoothingLocalXZ;
		public float m_translationSmoothingLocalY;
		public float m_rotationSmoothing;

		public void Init()	
		{
			m_allowXTranslation	= true;
			m_allowXRotation 	= true;
			m_allowZTranslation	= true;
			m_allowZoom			= true;
			m_allowSmooth		= true;
			m_allowZoomOnSinglePoint = false;
			m_minXRotation		= -20.0f;
			m_maxXRotation		=  20.0f;
			m_extraZoomWidth	= 4.0f;
			m_minZoom			= -50.0f;
			m_maxZoom			= 5.0f;
			m_translationSmoothingLocalXZ = 4.0f;
			m_translationSmoothingLocalY = 4.0f;
			m_rotationSmoothing	= 1.5f;
		}

		/// <summary>
		/// DUOLateUpdate copies the live parameters into a scratch pad through this method every
		/// frame. A field left out here would keep whatever the scratch pad last held, so new
		/// fields must be added here too.
		/// </summary>
		public void CopyFrom(CameraFramingParams other)
		{
			m_allowXTranslation = other.m_allowXTranslation;
			m_allowXRotation = other.m_allowXRotation;
			m_allowZTranslation = other.m_allowZTranslation;
			m_allowZoom = other.m_allowZoom;
			m_allowSmooth = other.m_allowSmooth;
			m_allowZoomOnSinglePoint = other.m_allowZoomOnSinglePoint;
			m_minXRotation = other.m_minXRotation;
			m_maxXRotation = other.m_maxXRotation;
			m_extraZoomWidth = other.m_extraZoomWidth;
			m_minZoom = other.m_minZoom;
			m_maxZoom = other.m_maxZoom;
			m_translationSmoothingLocalXZ = other.m_translationSmoothingLocalXZ;
			m_translationSmoothingLocalY = other.m_translationSmoothingLocalY;
			m_rotationSmoothing = other.m_rotationSmoothing;
		}
	}

	/// <summary>
	/// Optional override, set through CameraSmoothnessParamsOverrides, that replaces only the XZ
	/// translation smoothing rate in each frame's scratch-pad copy.
	/// </summary>
	public class CameraSmoothnessParams
	{
		public float m_translationSmoothingLocalXZ;
		public CameraSmoothnessParams(float translationSmoothingLocalXZ)
		{
			m_translationSmoothingLocalXZ = translationSmoothingLocalXZ;
		}
	}

	// Datas inside
	private bool m_initialUpdate = false;
	/// <summary>
	/// Set by SetEnabled(true); the Camera component is only switched on at the start of the next
	/// DUOLateUpdate.
	/// </summary>
	private bool m_enableNextUpdate = false;
	/// <summary>
	/// Yaw around the target, set only from the level tunables in InitParams.
	/// </summary>
	private float m_yRotationDegrees;
	/// <summary>
	/// Added to the target position before the yaw is applied. Top-down mode replaces its y with
	/// 16.
	/// </summary>
	public Vector3 m_positionOffset = new Vector3(0, 14.5f, 0);
	public float m_xRotationDegrees = 45.0f;

	private Transform m_transform;
	/// <summary>
	/// The framed and smoothed pose before spring offsets are added. The next frame blends from
	/// this, so shake never enters the smoothing baseline.
	/// </summary>
	private Vector3 m_localPositionBeforePostEffects;
	private Quaternion m_localRotationBeforePostEffects;
	private GameObject m_target;
	private Vector3 m_targetPosition;
	/// <summary>
	/// Passed to CameraBounds together with the target's position when the followed point is worked
	/// out.
	/// </summary>
	private Vector3 m_targetPositionOffset = Vector3.zero;
	/// <summary>
	/// Difference between the constrained follow point and the target's actual position. Except on
	/// initial updates, it is eased toward its new value at 10 units per second.
	/// </summary>
	private Vector3 m_targetPositionContrainDelta;
	/// <summary>
	/// Frame-to-frame change of m_targetPosition divided by deltaTime; it drives the speed
	/// pull-out.
	/// </summary>
	private Vector3 m_targetVelocity;
	private bool m_constrain;
	private bool m_topDown = false;
	/// <summary>
	/// Keeps the last known layer while the target is null.
	/// </summary>
	private int m_cachedTargetLayer;
	/// <summary>
	/// Player index. Invalid means only the target is framed and no vibration is sent.
	/// </summary>
	private UserManager.PlayerNumber m_gameCameraIndex;
	private CameraZoomParams m_cameraZoomParams;
	private CameraFramingParams m_cameraFramingParams;
	/// <summary>
	/// Per-frame copy of m_cameraFramingParams, so top-down and smoothness overrides never change
	/// the shared parameter object.
	/// </summary>
	private CameraFramingParams m_cameraFramingParamsScratchPad = new CameraFramingParams();

	//Speed Pull Out timer used for the speed pull out in CameraMovement method
	private float m_speedPullOutThresholdTimer;


	//------------------------------------------------------------------
	// Damped Sprung Transform stuff

	private PhysicsHelpers.DampedSprungTransform m_dampedSprungTransform;

		//--------
		// Sprung settings

		float m_translationSpringConstant	= 200.0f;
		/// <summary>
		/// The spring settings are read only once, when Awake builds the DampedSprungTransform.
		/// Changing them later has no effect on the spring.
		/// </summary>
		float m_translationDampingCoefficient	= 10.0f;

		float m_rotationSpringConstant	= 200.0f;
		float m_rotationDampingCoefficient	= 5.0f;

		float m_mass = 1.0f;

		float m_maxTranslationAcceleration = 5000.0f;
		float m_maxTranslationDisplacement = 1.0f;
		float m_maxRotationAcceleration = 5000.0f;
		float m_maxRotationDisplacement = 5.0f;

	//End of the Damped Sprung Transform
	//------------------------------------------------------------------
	private CameraSmoothnessParams m_cameraSmoothnessParamsOverrides;



	//------
	// Accessors

	public static GameCamera[] m_all = new GameCamera[0];
	//------

	public override bool DoFixedUpdate
	{
		// Always true; DUOFixedUpdate is where the shake spring is advanced.
		get { return true; }
	}

	/// <summary>
	/// Stores the parameter objects by reference, so InitParams and later changes write into the
	/// caller's instances. The transform's current local pose becomes the first pose to blend from.
	/// Level tunables, including rotation, are applied only when level data exists.
	/// </summary>
	public void Init(
		Camera camera, Transform transform,
		UserManager.PlayerNumber playerNumber,
		CameraZoomParams cameraZoomParams,
		CameraFramingParams cameraFramingParams,
		bool allowOverrideFramingParams)
	{
		//------
		// Set up inspector initialised vars
		SetCamera(camera);
		m_transform = transform;
		m_localPositionBeforePostEffects = m_transform.localPosition;
		m_localRotationBeforePostEffects = m_transform.localRotation;
		m_gameCameraIndex = playerNumber;
		m_cameraZoomParams = cameraZoomParams;
		m_cameraFramingParams = cameraFramingParams;
		m_targetPositionOffset = Vector3.zero;
		m_topDown = false;

		LevelData levelData = (LevelData)PersistentScripts.LevelData;

		if (levelData != null)
		{
			InitParams(levelData.LevelTunables, allowOverrideFramingParams, true);
		}
	}

	/// <summary>
	/// Applies each tunable only when its key is present. A null dictionary changes nothing. The X
	/// rotation and all Framing keys also need allowOverrideFramingParams, and both rotations need
	/// applyRotation. AllowSpeedPullOut is applied unconditionally, into the shared zoom object.
	/// </summary>
	public void InitParams(Dictionary<string, object> tunables, bool allowOverrideFramingParams, bool applyRotation)
	{
		if (tunables != null)
		{
			float yRotation, xRotation;
			if (TunableHelpers.TryGetValue<float>(tunables, "GameCamera/XRotation", out xRotation) && applyRotation)
			{
				if(allowOverrideFramingParams)
				{
					m_xRotationDegrees = xRotation;
				}
			}
			if (TunableHelpers.TryGetValue<float>(tunables, "GameCamera/YRotation", out yRotation) && applyRotation)
			{
				m_yRotationDegrees = yRotation;
			}

			bool allowXRotation, allowZoomOnSinglePoint;
			float extraZoomWidth, maxZoom;
			bool allowSpeedPullOut;

			if (TunableHelpers.TryGetValue<bool>(tunables, "GameCamera/AllowSpeedPullOut", out allowSpeedPullOut))
			{
				m_cameraZoomParams.m_allowSpeedPullOut = allowSpeedPullOut;
			}
			if (TunableHelpers.TryGetValue<bool>(tunables, "GameCamera/Framing/AllowZoomOnSinglePoint", out allowZoomOnSinglePoint))
			{
				if(allowOverrideFramingParams)
				{
					m_cameraFramingParams.m_allowZoomOnSinglePoint = allowZoomOnSinglePoint;
				}
			}
			if (TunableHelpers.TryGetValue<bool>(tunables, "GameCamera/Framing/AllowXRotation", out allowXRotation))
			{
				if(allowOverrideFramingParams)
				{
					m_cameraFramingParams.m_allowXRotation = allowXRotation;
				}
			}
			if (TunableHelpers.TryGetValue<float>(tunables, "GameCamera/Framing/ExtraZoomWidth", out extraZoomWidth))
			{
				if(allowOverrideFramingParams)
				{
					m_cameraFramingParams.m_extraZoomWidth = extraZoomWidth;
				}
			}
			if (TunableHelpers.TryGetValue<float>(tunables, "GameCamera/Framing/MaxZoom", out maxZoom))
			{
				if(allowOverrideFramingParams)
				{
					m_cameraFramingParams.m_maxZoom = maxZoom;
				}
			}
		}
	}

	/// <summary>
	/// Does nothing unless the target changes or force is set. A null constrain keeps the previous
	/// setting. A new target's position is computed as an initial update, so the constraint delta
	/// snaps instead of easing. Setting the timer to Single.MinValue puts the pull-out in its
	/// fully-lowered state: the falling branch yields 0 lift, and going fast restarts the rise from
	/// zero.
	/// </summary>
	public void SetTarget(GameObject target, bool? constrain, bool force)
	{
		if(target != m_target || force)
		{
			m_target = target;
			if (constrain.HasValue)
			{
				m_constrain = constrain.Value;
			}
			// With a null target, the last position is kept, so the camera stays where it was.
			m_targetPosition = m_target!=null ? CalculateTargetPosition(ref m_targetPositionContrainDelta, m_constrain, true) : m_targetPosition;
			m_targetVelocity = Vector3.zero;
			m_speedPullOutThresholdTimer = Single.MinValue;
			m_cachedTargetLayer = m_target!=null ? m_target.layer : m_cachedTargetLayer;
		}
	}
	/// <summary>
	/// Needs a non-null m_target; both callers check for it. The result is the target's actual
	/// position plus the eased delta, so only the bounds correction lags, not the target itself.
	/// </summary>
	private Vector3 CalculateTargetPosition(ref Vector3 targetPositionContrainDelta, bool constrain, bool initialUpdate)
	{
		Vector3 unconstrained = CameraBounds.GetConstrainedPosition(m_target.layer, m_target.transform.position, m_targetPositionOffset, 5.0f);
		Vector3 constrainedTargetPosition = constrain ? CameraBounds.GetConstrainedPosition(m_target.layer, unconstrained, 5.0f) : unconstrained;
		if(constrain)
		{
			// This covers the case where the offset step moved the point by more than about 0.03
			// units (0.001 squared) and the constrained result ended more than 5 units (25
			// squared) from the target. The constraint is then taken from the raw position
			// instead.
			if((unconstrained - m_target.transform.position).sqrMagnitude > 0.001f) // This occurs if the target position changes...
			{
				if((constrainedTargetPosition - m_target.transform.position).sqrMagnitude > 25.0f) // and the target is fast...
				{
					constrainedTargetPosition = CameraBounds.GetConstrainedPosition(m_target.layer, m_target.transform.position, 5.0f); // then snap!
				}
			}
		}
		// For example, with a smoothDeltaTime of 0.02 the delta moves at most 0.2 units per frame.
		targetPositionContrainDelta = initialUpdate ? constrainedTargetPosition-m_target.transform.position : Vector3.MoveTowards(targetPositionContrainDelta, constrainedTargetPosition-m_target.transform.position, 10.0f*Time.smoothDeltaTime);
		return m_target.transform.position + targetPositionContrainDelta;
	}

	public void SetTargetPositionOffset(Vector3 offset)
	{
		m_targetPositionOffset = offset;
	}


	/// <summary>
	/// DUOLateUpdate reads this flag each frame to override the height, the pitch and X rotation
	/// framing.
	/// </summary>
	public void SetTopDownMode(bool set_)
	{
		m_topDown = set_;
	}
	public bool GetTopDownMode()
	{
		return m_topDown;
	}

	//-------------------------------------------------------------------------
	public void SetEnabled(bool enabled)
        {
            // Enabling is deferred to the next DUOLateUpdate; disabling switches the Camera off at
            // once.
            if (enabled)
            {
			m_enableNextUpdate = true;
	 }
            else m_camera.enabled = false;
        }

	/// <summary>
	/// The next late update snaps to the framed pose without smoothing or constraint easing.
	/// Registering in m_all lets WorldSpaceForce reach this camera.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		m_initialUpdate = true;
		Helpers.AddToArray(ref m_all, this);
	}

	/// <summary>
	/// Makes the next DUOLateUpdate snap instead of blend, as on enable.
	/// </summary>
	public void SnapPosition()
	{
		m_initialUpdate = true;
	}

	protected override void OnDisable()
	{
		Helpers.RemoveFromArrayQuick(ref m_all, this);
		base.OnDisable();
	}

	//-------------------------------------------------------------------------

	public void DisturbCamera_CameraSpace(Vector3 translational, Vector3 roationalEuler)
	{
		// Inputs are scaled by 600 (translation) and 2400 (rotation) before going to the spring.
		// The effect shows once DUOFixedUpdate steps the spring and DUOLateUpdate applies its
		// offsets.
		m_dampedSprungTransform.DisturbTranslational(translational*600.0f);
		m_dampedSprungTransform.DisturbRotational(roationalEuler*2400.0f);
	}

	public void DisturbCamera_WorldSpace(Vector3 translational)
	{
		// Converts a world direction into camera-local axes and adds no rotation.
		DisturbCamera_CameraSpace(m_transform.InverseTransformDirection(translational), new Vector3(0,0,0));
	}

	/// <summary>
	/// Broadcasts to every camera currently registered in m_all.
	/// </summary>
	public static void WorldSpaceForce(float normalisedForce, Vector3 worldPosition, float minDistanceMaxForce, float maxDistanceFelt, bool forceTargetRelative)
	{
		foreach(GameCamera gameCamera in m_all)
		{
			gameCamera.InternalWorldSpaceForce(normalisedForce, worldPosition, minDistanceMaxForce, maxDistanceFelt, forceTargetRelative);
		}
	}
	private void InternalWorldSpaceForce(float normalisedForce, Vector3 worldPosition, float minDistanceMaxForce, float maxDistanceFelt, bool forceTargetRelative)
	{
		Vector3 cameraPosition = GetPosition();
		Vector3 difference = cameraPosition-worldPosition;
		float distanceCameraToWorldPosition = difference.magnitude;

		float distance = distanceCameraToWorldPosition;
		// Optionally, determine distance from target to position
		if(forceTargetRelative && m_target!=null)
		{
			distance = (m_target.transform.position-worldPosition).magnitude;
		}

		// Falls linearly from full force at minDistanceMaxForce to zero at maxDistanceFelt. For
		// example, with min 5, max 25 and distance 15: (15-5)/20 = 0.5, so the magnitude is half
		// of normalisedForce.
		float magnitude = (1.0f-Mathf.Clamp01((distance-minDistanceMaxForce)/(maxDistanceFelt-minDistanceMaxForce))) * normalisedForce;

		Vector3 viewportSpacePosition = GetCamera().WorldToViewportPoint(worldPosition);
		// Rolls the camera one way or the other depending on which half of the viewport the source
		// is in.
		DisturbCamera_CameraSpace(Vector3.zero, new Vector3(0, 0, (viewportSpacePosition.x>0.5f ? 1 : -1) * magnitude));
		// Pushes the camera away from the source, along the unit direction from source to camera.
		DisturbCamera_WorldSpace(difference/distanceCameraToWorldPosition * magnitude);

		// Vibration goes only to player cameras whose target resolves to a PlayerControl.
		if(GetPlayerNumber()!=UserManager.PlayerNumber.Invalid)
		{
			PlayerControl playerControl = MovingEntity.GetPlayer(m_target, true);
			if(playerControl!=null)
			{
				playerControl.ActivateExplosionVibrator(magnitude);
			}
		}
	}
	//-------------------------------------------------------------------------

	public override void DUOLateUpdate ()
	{
		if (m_enableNextUpdate)
		{
			m_camera.enabled = true;
			m_enableNextUpdate = false;
		}

		if (m_camera != null && m_camera.enabled == true)
		{

			// When deltaTime is zero, for example while paused, this is skipped, so velocity is
			// never divided by zero and the position holds.
			if(Time.deltaTime>0.0f)
			{
				// A null target keeps the old position, so the velocity becomes zero and the
				// pull-out lowers.
				Vector3 newTargetPosition = m_target!=null ? CalculateTargetPosition(ref m_targetPositionContrainDelta, m_constrain, m_initialUpdate) : m_targetPosition;
				m_targetVelocity = (newTargetPosition-m_targetPosition) / Time.deltaTime;
				m_targetPosition = newTargetPosition;
			}

			Vector3 positionOffset = m_positionOffset;
			float xRotationDegrees = m_xRotationDegrees;

			m_cameraFramingParamsScratchPad.CopyFrom(m_cameraFramingParams);

			if(m_topDown)
			{
				// Top-down mode puts the camera 16 units above the target and looks almost
				// straight down.
				positionOffset.y = 16.0f;
				xRotationDegrees = 89.9f;

				// No pan or rotation in topdown mode.
				m_cameraFramingParamsScratchPad.m_allowXRotation = false;
			}

			if (m_cameraSmoothnessParamsOverrides != null)
			{
				m_cameraFramingParamsScratchPad.m_translationSmoothingLocalXZ = m_cameraSmoothnessParamsOverrides.m_translationSmoothingLocalXZ;
			}

			// Builds a fresh pose from the target each frame, then blends from last frame's
			// pre-shake pose.
			CameraMovement(m_camera, m_transform, m_localPositionBeforePostEffects, m_localRotationBeforePostEffects, m_targetPosition, m_targetVelocity,
					m_cameraZoomParams, m_cameraFramingParamsScratchPad, positionOffset, xRotationDegrees, m_yRotationDegrees, m_gameCameraIndex, m_initialUpdate,
					ref m_speedPullOutThresholdTimer);

			// Saved before the spring offsets are added, so shake does not build up through
			// smoothing.
			m_localPositionBeforePostEffects = m_transform.localPosition;
			m_localRotationBeforePostEffects = m_transform.localRotation;

			// Spring offsets are applied in local space on top of the framed pose.
			m_transform.Translate(m_dampedSprungTransform.position, Space.Self);
			m_transform.Rotate(m_dampedSprungTransform.rotation.eulerAngles, Space.Self);

			// Cleared only after a frame in which the camera actually ran. While the Camera is
			// disabled, a pending snap is kept.
			m_initialUpdate = false;
		}

		if(m_target!=null)
		{
			m_cachedTargetLayer = m_target.layer;
		}

		base.DUOLateUpdate();
	}

	public override void DUOFixedUpdate()
	{
		base.DUOFixedUpdate();
		// The shake spring advances on fixed steps, using smoothDeltaTime.
		m_dampedSprungTransform.Update(Time.smoothDeltaTime);
	}

	public override Vector3 GetPosition()
	{
		return m_transform.position;
	}

	public override Quaternion GetRotation()
	{
		return m_transform.rotation;
	}

	public override GameObject GetTarget()
	{
		return m_target;
	}

	/// <summary>
	/// Always outputs the last known position, but returns false when there is no target.
	/// </summary>
	public override bool GetTargetPosition(out Vector3 pos)
	{
		pos = m_targetPosition;
		return m_target!=null;
	}

	public int GetCachedTargetLayer()
	{
		return m_cachedTargetLayer;
	}

	public UserManager.PlayerNumber GetPlayerNumber()
	{
		return m_gameCameraIndex;
	}

	/// <summary>
	/// Counts registered entries for this player, null ones included; Invalid always gives false.
	/// </summary>
	public bool HasPointOfInterest()
	{
		return m_gameCameraIndex!=UserManager.PlayerNumber.Invalid ? (m_pointOfInterestGameObjects[(int)m_gameCameraIndex].Length>0) : false;
	}
	//-------------------------------------------------------------------------

	private static Vector3[] m_pointsOfInterestScratchPad = new Vector3[16];
	/// <summary>
	/// Scratch buffers shared by all cameras and passed to the framing helpers.
	/// </summary>
	private static Plane[] m_frustumPlanes = new Plane[6];
	/// <summary>
	/// Four lists indexed by the player number cast to int; P1 to P4 must map inside these four
	/// slots.
	/// </summary>
	private static GameObject[][] m_pointOfInterestGameObjects =
	{
		new GameObject[0], new GameObject[0], new GameObject[0], new GameObject[0],
	};

	/// <summary>
	/// The order matters. The camera is placed at target plus offset, pitched, then orbited by yaw
	/// around the target. RotateAround moves both position and orientation. After that, the
	/// pull-out lift and the point-of-interest framing are applied. All state comes in through
	/// parameters.
	/// </summary>
	private static void CameraMovement(Camera camera, Transform transformOut,
				Vector3 initialLocalPosition, Quaternion initialLocalRotation, Vector3 targetPosition, Vector3 targetVelocity, CameraZoomParams cameraZoomParams, CameraFramingParams cameraFramingParams, Vector3 positionOffset, float xRotationDegrees, float yRotationDegrees,
				UserManager.PlayerNumber playerNumber, bool initialUpdate, ref float speedPullOutThresholdTimer)
	{
		transformOut.position = targetPosition + positionOffset;

		transformOut.rotation = Quaternion.Euler(xRotationDegrees, 0.0f, 0.0f);
		transformOut.RotateAround(targetPosition, Vector3.up, yRotationDegrees);

		CameraPositioning(transformOut,cameraZoomParams,targetVelocity,ref speedPullOutThresholdTimer);

		AutoFramePointsOfInterest(initialLocalPosition, initialLocalRotation, targetPosition, camera, transformOut, cameraFramingParams, playerNumber, initialUpdate);
	}

	/// <summary>
	/// Fraction of the window from initial to initial+total that t has covered, clamped to 0..1.
	/// For example, LerpVal(2.0, 1.25, 1.75) = 0.75/1.75 ≈ 0.43.
	/// </summary>
	private static float LerpVal(float t, float initial, float total)
	{
		return Mathf.Clamp01((t - initial) / total);
	}

	/// <summary>
	/// The timer's sign encodes the phase: positive counts time since speed went high, and negative
	/// counts time since it dropped. On each switch, the timer is remapped so the lift continues
	/// without a jump. Example with defaults: a timer of 2.125 gives (2.125-1.25)/1.75 = 0.5. When
	/// speed drops, the timer becomes -((1-0.5)*1.5+0.25) = -1.0, and 1-LerpVal(1.0, 0.25, 1.5) is
	/// again 0.5.
	/// </summary>
	private static void CameraPositioning(Transform transformOut, CameraZoomParams cameraZoomParams, Vector3 targetVelocity, ref float speedPullOutThresholdTimer)
	{
		if (cameraZoomParams.m_allowSpeedPullOut)
		{
			float currentProportion = 0.0f;
			//We have hit a significant speed so positivise the timer
			if (targetVelocity.magnitude >= cameraZoomParams.m_speedPullOutThreshold)
			{
				//if the timer is negative we need to add up where we pulled off of the stage
				if(speedPullOutThresholdTimer < 0.0f)
				{
					// Falling to rising: the current lift p is turned into a rising timer
					// p*TimeToTop+TimeToMove, which maps back to p. If p is 0, the timer restarts
					// at 0, so the TimeToMove wait applies again.
					float currentAbsoluteValue = -speedPullOutThresholdTimer;
					float currentAfterSpeedPullOutThresholdTimer = currentProportion = 1.0f - LerpVal(currentAbsoluteValue, cameraZoomParams.m_speedPullOutTimeAtTop, cameraZoomParams.m_speedPullOutTimeToBottom);
					if (currentAfterSpeedPullOutThresholdTimer > 0.0f)
					{
						speedPullOutThresholdTimer = (currentAfterSpeedPullOutThresholdTimer * cameraZoomParams.m_speedPullOutTimeToTop) + cameraZoomParams.m_speedPullOutTimeToMove;
					}
					else
					{
						speedPullOutThresholdTimer = 0.0f;
					}
				}
				speedPullOutThresholdTimer += Time.deltaTime;
				float speedPullOutThresholdAbsoluteValue = speedPullOutThresholdTimer;
				currentProportion = LerpVal(speedPullOutThresholdAbsoluteValue, cameraZoomParams.m_speedPullOutTimeToMove, cameraZoomParams.m_speedPullOutTimeToTop);
			}
			else			//speed is low
			{
				// Rising to falling: lift p becomes -((1-p)*TimeToBottom+TimeAtTop). Below full
				// lift this skips the hold at the top. At full lift, the timer restarts at 0 and
				// the full hold applies.
				if(speedPullOutThresholdTimer > 0.0f)			
				{
					float currentAbsoluteValue = speedPullOutThresholdTimer;
					float currentAfterSpeedPullOutThresholdTimer = LerpVal(currentAbsoluteValue, cameraZoomParams.m_speedPullOutTimeToMove, cameraZoomParams.m_speedPullOutTimeToTop);
					if (currentAfterSpeedPullOutThresholdTimer < 1.0f)
					{
						speedPullOutThresholdTimer =  -((1.0f - currentAfterSpeedPullOutThresholdTimer) * cameraZoomParams.m_speedPullOutTimeToBottom  + cameraZoomParams.m_speedPullOutTimeAtTop);
					}
					else
					{
						speedPullOutThresholdTimer = 0.0f;
					}
				}
				speedPullOutThresholdTimer -= Time.deltaTime;
				float speedPullOutThresholdAbsoluteValue = -speedPullOutThresholdTimer;
				currentProportion = 1.0f - LerpVal(speedPullOutThresholdAbsoluteValue, cameraZoomParams.m_speedPullOutTimeAtTop, cameraZoomParams.m_speedPullOutTimeToBottom);
			}

			Vector3 initialPosition = transformOut.position;
			Vector3 topPosition = initialPosition + new Vector3(0.0f, cameraZoomParams.m_speedPullOutAmount, 0.0f);
			// Lifts along world Y by the current proportion of m_speedPullOutAmount.
			transformOut.position = Vector3.Lerp(initialPosition, topPosition, currentProportion );
		}
	}

	/// <summary>
	/// Invalid adds the object to all four players' lists. The object is returned when added and
	/// null on a duplicate, which is logged if errorOnDoubleAdd is set. The Invalid path returns go
	/// even if some per-player adds were duplicates.
	/// </summary>
	public static GameObject AddPointOfInterest(GameObject go, UserManager.PlayerNumber playerNumber, bool errorOnDoubleAdd = true)
	{
		if(playerNumber==UserManager.PlayerNumber.Invalid)
		{
			AddPointOfInterest(go, UserManager.PlayerNumber.P1, errorOnDoubleAdd);
			AddPointOfInterest(go, UserManager.PlayerNumber.P2, errorOnDoubleAdd);
			AddPointOfInterest(go, UserManager.PlayerNumber.P3, errorOnDoubleAdd);
			AddPointOfInterest(go, UserManager.PlayerNumber.P4, errorOnDoubleAdd);
		}
		else if(Array.Find(m_pointOfInterestGameObjects[(int)playerNumber], g=>(g==go))==null)
		{
			Helpers.AddToArray(ref m_pointOfInterestGameObjects[(int)playerNumber], go);
		}
		else
		{
			if(errorOnDoubleAdd)
			{
				Debug.LogError("Attempted double add");
			}
			return null;
		}
		return go;
	}

	/// <summary>
	/// With no delay, removal happens at once. For Invalid, true comes back only if all four lists
	/// held the object. With a delay, the removal runs later on a coroutine host, and true means
	/// only that it was scheduled.
	/// </summary>
	public static bool RemovePointOfInterest(GameObject go, UserManager.PlayerNumber playerNumber, float delay=0.0f)
	{
		if(delay<=0.0f)
		{
			if(playerNumber==UserManager.PlayerNumber.Invalid)
			{
				bool result = true;
				result &= RemovePointOfInterest(go, UserManager.PlayerNumber.P1, delay);
				result &= RemovePointOfInterest(go, UserManager.PlayerNumber.P2, delay);
				result &= RemovePointOfInterest(go, UserManager.PlayerNumber.P3, delay);
				result &= RemovePointOfInterest(go, UserManager.PlayerNumber.P4, delay);

				return result;
			}
			else
			{
				bool success = Helpers.RemoveFromArrayQuick(ref m_pointOfInterestGameObjects[(int)playerNumber], go);
				return success;
			}
		}
		CoroutineHoster coroutineHoster = CoroutineHoster.Create("FMODClip", true, true);
		if(coroutineHoster!=null)
		{
			coroutineHoster.Run(DeferredRemovePointOfInterest(go, playerNumber, delay, coroutineHoster));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes null entries from all four lists in place. After a removal, j is not advanced and
	/// count shrinks, because the next entry moves into slot j.
	/// </summary>
	public static void CleanUpNullPointsOfInterest()
	{
		for(int i=0; i<4; ++i)
		{
			int count = m_pointOfInterestGameObjects[i].Length;
			for(int j=0; j<count; )
			{
				if(m_pointOfInterestGameObjects[i][j] == null)
				{
					Helpers.RemoveFromArrayMaintainOrder(ref m_pointOfInterestGameObjects[i], j);
					count--;
				}
				else
				{
					j++;
				}
			}
		}
	}

	/// <summary>
	/// After the delay, removes the object unless it has been destroyed, then stops its host.
	/// </summary>
	static IEnumerator DeferredRemovePointOfInterest(GameObject go, UserManager.PlayerNumber playerNumber, float delay, CoroutineHoster coroutineHoster)
	{
		yield return new WaitForSeconds(delay);
		if(go!=null && coroutineHoster!=null)
		{
			RemovePointOfInterest(go, playerNumber, 0.0f);
			coroutineHoster.Stop();
		}
	}
	//-------------------------------------------------------------------------



	private static void AutoFramePointsOfInterest(Vector3 blendFromLocalPosition, Quaternion blendFromLocalRotation, Vector3 targetPosition, Camera camera, Transform transformOut, CameraFramingParams cameraFramingParams, UserManager.PlayerNumber playerNumber, bool initialUpdate)
	{
		int pointsOfInterestCount = 0;
		// The target is always the first point, so framing still works with no registered points.
		m_pointsOfInterestScratchPad[pointsOfInterestCount++] = targetPosition;		// Automatically add the target as a point of interest

		// Invalid player cameras frame only their target.
		int relevantPointsOfInterestCount = playerNumber!=UserManager.PlayerNumber.Invalid ? m_pointOfInterestGameObjects[(int)playerNumber].Length : 0;
		int sizeRequired = pointsOfInterestCount+relevantPointsOfInterestCount;
		// The scratch pad only ever grows, so it never shrinks back between frames.
		if(sizeRequired>m_pointsOfInterestScratchPad.Length)
		{
			Array.Resize(ref m_pointsOfInterestScratchPad, sizeRequired);
		}

		for(int i=0; i<relevantPointsOfInterestCount; i++)
		{
			if(m_pointOfInterestGameObjects[(int)playerNumber][i] != null)
			{
				m_pointsOfInterestScratchPad[pointsOfInterestCount++] = m_pointOfInterestGameObjects[(int)playerNumber][i].transform.position;
			}
			else
			{
				// Null entries are logged and skipped, so pointsOfInterestCount can end below
				// sizeRequired.
				Debug.LogError("Null point of interest object");
			}
		}

		// The sideways shift follows the camera's right axis flattened onto the horizontal plane,
		// and is applied only when the helper reports that flattening succeeded.
		if (cameraFramingParams.m_allowXTranslation)
		{
			float translation = CameraHelpers.CalculateCameraXTranslationToFramePoints(camera, transformOut, m_pointsOfInterestScratchPad, pointsOfInterestCount, m_frustumPlanes);
			Vector3 translationAxis = transformOut.right;
			if (CameraHelpers.FlattenNormaliseVectorInY(ref translationAxis))
			{
				transformOut.Translate(translationAxis * translation, Space.World);
			}
		}
		if(cameraFramingParams.m_allowXRotation)
		{
			float rotation = CameraHelpers.CalculateCameraXRotationToFramePoints(camera, transformOut, m_pointsOfInterestScratchPad, pointsOfInterestCount);
			// The framing pitch is clamped to the configured limits, which default to ±20 degrees.
			transformOut.Rotate(new Vector3(1.0f, 0.0f,0.0f), Mathf.Clamp(rotation, cameraFramingParams.m_minXRotation, cameraFramingParams.m_maxXRotation), Space.Self);
		}
		if (cameraFramingParams.m_allowZTranslation)
		{
			float translation = CameraHelpers.CalculateCameraZTranslationToFramePoints(camera, transformOut, m_pointsOfInterestScratchPad, pointsOfInterestCount, m_frustumPlanes);
			Vector3 translationAxis = transformOut.forward;
			if (CameraHelpers.FlattenNormaliseVectorInY(ref translationAxis))
			{
				transformOut.Translate(translationAxis * translation, Space.World);
			}
		}
		if (cameraFramingParams.m_allowZoom)		// We should either be using translation on Z or this same method of a shared modified translation axis. Can't do both!
		{
			float translationOnZAxis = CameraHelpers.CalculateCameraLocalZTranslationToFramePoints(camera, transformOut, m_pointsOfInterestScratchPad, pointsOfInterestCount, cameraFramingParams.m_extraZoomWidth, cameraFramingParams.m_allowZoomOnSinglePoint, m_frustumPlanes);
			// The zoom moves along the local forward axis, clamped to the zoom limits (defaults
			// -50 to 5).
			transformOut.Translate(new Vector3(0.0f, 0.0f, Mathf.Clamp(translationOnZAxis, cameraFramingParams.m_minZoom, cameraFramingParams.m_maxZoom)), Space.Self);
		}
		// The fully framed pose is the goal, and each component moves that fraction of the
		// remaining gap from the last pose. For example, a rate of 4 at smoothDeltaTime 0.016
		// covers 6.4% per frame. Without m_allowSmooth, the framed pose is used directly.
		if (cameraFramingParams.m_allowSmooth)
		{
			Vector3 targetLocalPosition = transformOut.localPosition;
			Quaternion targetLocalRotation = transformOut.localRotation;
			// On an initial update, the framed pose is kept unchanged, giving a snap.
			if(initialUpdate)
			{
				transformOut.localPosition = targetLocalPosition;
				transformOut.localRotation = targetLocalRotation;
			}
			else
			{
				transformOut.localPosition = new Vector3(
					blendFromLocalPosition.x + (targetLocalPosition.x-blendFromLocalPosition.x)*Mathf.Clamp01(cameraFramingParams.m_translationSmoothingLocalXZ*Time.smoothDeltaTime),
					blendFromLocalPosition.y + (targetLocalPosition.y-blendFromLocalPosition.y)*Mathf.Clamp01(cameraFramingParams.m_translationSmoothingLocalY*Time.smoothDeltaTime),
					blendFromLocalPosition.z + (targetLocalPosition.z-blendFromLocalPosition.z)*Mathf.Clamp01(cameraFramingParams.m_translationSmoothingLocalXZ*Time.smoothDeltaTime)
				);
				transformOut.localRotation = Quaternion.Slerp(blendFromLocalRotation, targetLocalRotation, Mathf.Clamp01(cameraFramingParams.m_rotationSmoothing*Time.smoothDeltaTime));
			}
		}
	}



	//------------------------------------------------------------------

	protected override void Awake()
	{
		base.Awake();
		// Builds the shake spring from the settings above, after the base Awake has run.
		m_dampedSprungTransform = new PhysicsHelpers.DampedSprungTransform( m_translationSpringConstant, m_translationDampingCoefficient, m_rotationSpringConstant, m_rotationDampingCoefficient, m_mass, m_maxTranslationAcceleration, m_maxTranslationDisplacement, m_maxRotationAcceleration, m_maxRotationDisplacement );
	}

	/// <summary>
	/// Write-only; assigning null removes the override from the next frame on.
	/// </summary>
	public CameraSmoothnessParams CameraSmoothnessParamsOverrides
	{
		set { m_cameraSmoothnessParamsOverrides = value; }
	}
}
