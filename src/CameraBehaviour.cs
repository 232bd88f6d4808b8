/*
 * Drives a per-player GameCamera each update. It picks the object to follow, eases a look-ahead
 * offset from the player's movement input, and keeps an optional light probe proxy volume ahead of
 * the target on a snapped grid. Every enabled instance is held in a shared static array, so static
 * queries can find, for a world position, the instance whose camera sees it and whose target is
 * nearest, and then point a renderer at that instance's volume. Camera state is copied into a
 * two-slot cache each update, so those queries read a whole snapshot. Start relies on the player,
 * camera and GameCamera found or added in Awake.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CameraBehaviour : GenericDeterministicUpdateObject {
    /// <summary>
    /// Its static constructor subscribes to LevelData.OnTuneablesLoaded so that loaded tuneables
    /// overwrite the shared m_offsetMoveSpeed. Creating the static m_tuneablesUpdater instance is
    /// what runs that constructor.
    /// </summary>
    private class TuneablesUpdater {
        static TuneablesUpdater() {
            LevelData.OnTuneablesLoaded += delegate(LevelData levelData) {
                if (levelData != null) {
                    float value = 0f;
                    // If the key is absent, the speed keeps whatever value it already had.
                    if (levelData.TryGetValue("GameCamera/AimingOffsetMoveSpeed", out value)) {
                        m_offsetMoveSpeed = value;
                    }
                }
            };
        }
    }

    /// <summary>
    /// Snapshot of the camera's transform axes and projection settings, filled by Set, so
    /// GetBestLightProbeProxyVolume can test frustum containment from stored values instead of the
    /// live Camera.
    /// </summary>
    private class CachedCameraValues {
        public Vector3 m_cameraPos;
        public Vector3 m_cameraForwards;
        public Vector3 m_cameraRight;
        public Vector3 m_cameraUp;
        public bool m_orthographic;
        public float m_orthographicSize;
        public float m_aspect;
        public float m_fieldOfView;
        public float m_nearClipPlane;
        public float m_farClipPlane;
        public void Set(Camera cam) {
            Transform transform = cam.transform;
            m_cameraPos = transform.position;
            m_cameraForwards = transform.forward;
            m_cameraRight = transform.right;
            m_cameraUp = transform.up;
            m_orthographic = cam.orthographic;
            m_orthographicSize = cam.orthographicSize;
            m_aspect = cam.aspect;
            m_fieldOfView = cam.fieldOfView;
            m_nearClipPlane = cam.nearClipPlane;
            m_farClipPlane = cam.farClipPlane;
        }
    }

    private const int kGridXZResolution = 16;

    private const int kGridYResolution = 2;

    private const float kGridSizeXZ = 25f;

    private const float kGridSizeY = 2f;

    private const float kForwardDelta = 5f;

    private const float kUpDelta = 1.5f;

    /// <summary>
    /// A grid 25 units wide with 16 probes at cell corners has 15 intervals, and 25 / 15 = 5/3. The
    /// half stride is added before truncating so that projections round to the nearest grid line.
    /// </summary>
    private const float kGridXZStride = 5f / 3f;

    private const float kGridXZHalfStride = 5f / 6f;

    private UserManager m_userManager;

    private GameObject m_fakePlayer;

    private GameObject m_target;

    private PlayerControls m_controls;

    private UserManager.Player m_Player;

    private GameObject m_cameraGO;

    private Camera m_camera;

    private LightProbeProxyVolume m_lightProbeProxyVolume;

    /// <summary>
    /// Slot most recently written by DUOUpdate; static readers use this slot while the next update
    /// writes the other one.
    /// </summary>
    private int m_cachedCameraValuesReadIndex;

    public GameCamera.CameraZoomParams m_cameraZoomParams = new GameCamera.CameraZoomParams();

    public GameCamera.CameraFramingParams m_cameraFramingParams = new GameCamera.CameraFramingParams();

    /// <summary>
    /// Smoothed look-ahead offset, moved toward the raw input offset each update and passed to the
    /// GameCamera as its target offset.
    /// </summary>
    private Vector3 m_currentOffset = Vector3.zero;

    private static TuneablesUpdater m_tuneablesUpdater = new TuneablesUpdater();

    public float lookAheadDistance = 3.5f;

    /// <summary>
    /// Units per second the offset may travel for non-keyboard devices. It is static, so it is
    /// shared by all instances and replaced by the tuneable when one is loaded.
    /// </summary>
    public static float m_offsetMoveSpeed = 10f;

    /// <summary>
    /// Enabled instances, added in OnEnable and removed in OnDisable; it is scanned by
    /// GetBestLightProbeProxyVolume.
    /// </summary>
    private static CameraBehaviour[] m_all = new CameraBehaviour[0];

    private CachedCameraValues[] m_cachedCameraValues = new CachedCameraValues[2]
    {
        new CachedCameraValues(),
        new CachedCameraValues()
    };

    /// <summary>
    /// Only DoUpdate returns true, and DUOUpdate below does the per-frame work.
    /// </summary>
    public override bool DoFixedUpdate {
        get {
            return false;
        }
    }

    public override bool DoLateUpdate {
        get {
            return false;
        }
    }

    public override bool DoUpdate {
        get {
            return true;
        }
    }

    public GameCamera m_gameCamera { get; private set; }

    /// <summary>
    /// True only while no fake player is set; it is passed as the constrain flag on every SetTarget
    /// call.
    /// </summary>
    public bool ConstrainCamera() {
        return m_fakePlayer == null;
    }

    protected override void Awake() {
        base.Awake();
        m_userManager = UserManager.Instance;
        m_gameCamera = base.gameObject.AddComponent<GameCamera>();
        if (m_userManager != null) {
            m_Player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, base.gameObject);
            if (m_Player != null) {
                m_cameraGO = m_Player.CameraGO;
                m_camera = m_Player.Camera;
                if (m_camera != null) {
                    // The player's camera starts disabled; DUOUpdate calls SetEnabled on the
                    // GameCamera whenever it finds this camera disabled.
                    m_camera.enabled = false;
                }
            }
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        Helpers.AddToArray(ref m_all, this);
    }

    protected override void OnDisable() {
        Helpers.RemoveFromArrayQuick(ref m_all, this);
        base.OnDisable();
    }

    /// <summary>
    /// A fake player always wins; otherwise the target is the player that owns the GameCamera's
    /// camera object. The target and controls are only reassigned when the object changes, so
    /// GetComponent is not repeated each frame, and if no player is found the previous target
    /// stays.
    /// </summary>
    private GameObject GetTarget() {
        if (m_fakePlayer != null) {
            GameObject fakePlayer = m_fakePlayer;
            if (fakePlayer != m_target) {
                m_target = fakePlayer;
                m_controls = m_target.GetComponent<PlayerControls>();
            }
        } else if (m_userManager != null && m_gameCamera != null) {
            Camera camera = m_gameCamera.GetCamera();
            if (camera != null) {
                UserManager.Player playerFromGameObject = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, camera.gameObject);
                if (playerFromGameObject != null && playerFromGameObject.PlayerGO != m_target) {
                    m_target = playerFromGameObject.PlayerGO;
                    m_controls = playerFromGameObject.PlayerControls;
                }
            }
        }
        return m_target;
    }

    protected override void Start() {
        base.Start();
        // Both parameter sets are initialised before they are handed to GameCamera.Init.
        m_cameraZoomParams.Init();
        m_cameraFramingParams.Init();
        UserManager.Player playerFromGameObject = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, base.gameObject);
        // The player number falls back to -1 when this object does not belong to any player.
        UserManager.PlayerNumber playerNum = (UserManager.PlayerNumber)((playerFromGameObject == null) ? (-1) : ((int)playerFromGameObject.PlayerNumber));
        m_gameCamera.Init(m_camera, m_cameraGO.transform, playerNum, m_cameraZoomParams, m_cameraFramingParams, allowOverrideFramingParams: true);
        m_gameCamera.SetTarget(GetTarget(), ConstrainCamera(), false);
    }

    public override void DUOUpdate() {
        base.DUOUpdate();
        // Double buffering: write the slot that is not being read, then publish its index. For
        // example, with read index 0, slot 1 is filled and the read index becomes 1.
        int num = (m_cachedCameraValuesReadIndex + 1) % 2;
        m_cachedCameraValues[num].Set(m_camera);
        m_cachedCameraValuesReadIndex = num;
        if (!m_camera.enabled) {
            m_gameCamera.SetEnabled(enabled: true);
        }
        m_gameCamera.SetTarget(GetTarget(), ConstrainCamera(), false);
        UpdateLightProbeProxyVolume(m_gameCamera.GetTarget());
        Vector3 vector = Vector3.zero;
        // Look-ahead applies only with controls and a player, no point of interest, outside the
        // safe house, with no van transition and not escaped. Otherwise the wanted offset stays
        // zero, so the current offset eases back to the target.
        if (m_controls != null && m_Player != null && !m_gameCamera.HasPointOfInterest() && !Helpers.IsInSafeHouse() && m_Player.PlayerControl.m_CurrentVanTransitionController == null && m_Player.PlayerControl.playerState != PlayerControl.PlayerState.Escaped) {
            PlayerControl.GetControllerInputs(m_controls, m_camera, null, out var _, out var normalizedWorldMove, out var _, out var _, out var _, m_controls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse);
            // The move vector is scaled by lookAheadDistance, so a move of length 1 gives an
            // offset of 3.5 units by default.
            vector += normalizedWorldMove * lookAheadDistance;
        }
        bool num2 = m_controls != null && m_controls.deviceCategory != PlayerControls.DeviceCategory.KeyboardMouse;
        // Keyboard and mouse, or no controls at all, get an unlimited step, so the offset jumps
        // straight to its goal. Other devices move at m_offsetMoveSpeed per second, for example 10
        // × 0.016 = 0.16 units in a 16 ms frame.
        m_currentOffset = Vector3.MoveTowards(m_currentOffset, vector, (!num2) ? float.MaxValue : (m_offsetMoveSpeed * Time.deltaTime));
        m_gameCamera.SetTargetPositionOffset(m_currentOffset);
    }

    /// <summary>
    /// Passing null returns to following the real player and lets ConstrainCamera report true
    /// again. Omitting the overrides clears any earlier ones.
    /// </summary>
    public void SetFakePlayer(GameObject o, GameCamera.CameraSmoothnessParams paramOverrides = null) {
        m_fakePlayer = o;
        m_gameCamera.CameraSmoothnessParamsOverrides = paramOverrides;
    }

    /// <summary>
    /// Configures a custom 25×2×25 box sampled by 16×2×16 corner probes, then positions it at once
    /// rather than waiting for the next update.
    /// </summary>
    public void SetLightProbeProxyVolume(LightProbeProxyVolume lightProbeProxyVolume) {
        m_lightProbeProxyVolume = lightProbeProxyVolume;
        if (m_lightProbeProxyVolume != null) {
            m_lightProbeProxyVolume.boundingBoxMode = LightProbeProxyVolume.BoundingBoxMode.Custom;
            m_lightProbeProxyVolume.probePositionMode = LightProbeProxyVolume.ProbePositionMode.CellCorner;
            m_lightProbeProxyVolume.resolutionMode = LightProbeProxyVolume.ResolutionMode.Custom;
            m_lightProbeProxyVolume.gridResolutionX = kGridXZResolution;
            m_lightProbeProxyVolume.gridResolutionY = kGridYResolution;
            m_lightProbeProxyVolume.gridResolutionZ = kGridXZResolution;
            m_lightProbeProxyVolume.sizeCustom = new Vector3(kGridSizeXZ, kGridSizeY, kGridSizeXZ);
            m_lightProbeProxyVolume.originCustom = Vector3.zero;
            UpdateLightProbeProxyVolume(GetTarget());
        }
    }

    /// <summary>
    /// Places the volume 5 units ahead along this object's forward vector flattened onto the ground
    /// plane, and 1.5 units up, facing that direction. It then snaps the horizontal position to
    /// multiples of 5/3 along the volume's own right and forward axes, keeping the height. If
    /// forward cannot be flattened, the volume stays where it was.
    /// </summary>
    private void UpdateLightProbeProxyVolume(GameObject target) {
        if (!(m_lightProbeProxyVolume != null) || !(target != null)) {
            return;
        }
        Vector3 normalised = base.transform.forward;
        if (CameraHelpers.FlattenNormaliseVectorInY(ref normalised)) {
            m_lightProbeProxyVolume.transform.position = target.transform.position + normalised * kForwardDelta + Vector3.up * kUpDelta;
            m_lightProbeProxyVolume.transform.rotation = Quaternion.LookRotation(normalised, Vector3.up);
            Vector3 position = m_lightProbeProxyVolume.transform.position;
            Vector3 position2 = new Vector3(0f, position.y, 0f);
            // Example: a projection of 4 gives (4 + 0.833) / 1.667 = 2.9, truncated to 2, so the
            // position becomes 3.33. Small target movements therefore leave the volume in place
            // until a grid line is crossed.
            position2 += m_lightProbeProxyVolume.transform.right * ((int)((Vector3.Dot(position, m_lightProbeProxyVolume.transform.right) + kGridXZHalfStride) / kGridXZStride) * kGridXZStride);
            position2 += m_lightProbeProxyVolume.transform.forward * ((int)((Vector3.Dot(position, m_lightProbeProxyVolume.transform.forward) + kGridXZHalfStride) / kGridXZStride) * kGridXZStride);
            m_lightProbeProxyVolume.transform.position = position2;
        }
    }

    /// <summary>
    /// Skips instances without a volume or without a target position, and keeps those whose cached
    /// frustum contains the position. It returns the one whose target is nearest by squared
    /// distance; on a tie the earlier one is kept, and it returns null if none qualify.
    /// </summary>
    public static CameraBehaviour GetBestLightProbeProxyVolume(Vector3 position, Plane[] frustumPlanes) {
        CameraBehaviour result = null;
        float num = float.MaxValue;
        int num2 = m_all.Length;
        for (int i = 0; i < num2; i++) {
            CameraBehaviour cameraBehaviour = m_all[i];
            if (!(cameraBehaviour.m_lightProbeProxyVolume != null) || !cameraBehaviour.m_gameCamera.GetTargetPosition(out var targetPos)) {
                continue;
            }
            CachedCameraValues cachedCameraValues = cameraBehaviour.m_cachedCameraValues[cameraBehaviour.m_cachedCameraValuesReadIndex];
            if (CameraHelpers.PointInFrustum(cachedCameraValues.m_cameraPos, cachedCameraValues.m_cameraForwards, cachedCameraValues.m_cameraRight, cachedCameraValues.m_cameraUp, cachedCameraValues.m_orthographic, cachedCameraValues.m_orthographicSize, cachedCameraValues.m_aspect, cachedCameraValues.m_fieldOfView, cachedCameraValues.m_nearClipPlane, cachedCameraValues.m_farClipPlane, position, frustumPlanes)) {
                float sqrMagnitude = (targetPos - position).sqrMagnitude;
                if (sqrMagnitude < num) {
                    num = sqrMagnitude;
                    result = cameraBehaviour;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// A null renderer is left untouched. Without a usable best volume, the renderer falls back to
    /// blending ordinary light probes.
    /// </summary>
    public static void ApplyLightProbeUsage(Renderer renderer, CameraBehaviour bestLPPV) {
        if (renderer != null) {
            if (bestLPPV != null && bestLPPV.m_lightProbeProxyVolume != null) {
                renderer.lightProbeUsage = LightProbeUsage.UseProxyVolume;
                renderer.lightProbeProxyVolumeOverride = bestLPPV.m_lightProbeProxyVolume.gameObject;
            } else {
                renderer.lightProbeUsage = LightProbeUsage.BlendProbes;
            }
        }
    }
}
