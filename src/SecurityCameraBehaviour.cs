/*
 * Drives a security camera, or the sensor of one or more linked turrets, by sweeping it back and
 * forth, watching with a vision sensor whose work runs on a worker thread, and reacting to what it
 * sees. Each update first collects the previous thread result and then hands the thread fresh pose
 * and timing data, so those two calls must stay in that order. Sensed objects are reported to the
 * nearest available guard, the last-known-position manager and the AI director, while linked
 * turrets are activated or deactivated. Only the master client, or an offline game, rotates the
 * camera and stamps report times; other clients receive angle, timers and speed through
 * OnPhotonSerializeView and ease toward the received angle. A 0 to 1 alert value blends the cone
 * and projector colours and keeps vision collection running every frame while above zero. Hacking
 * and disabling arrive as RPCs addressed by a hash of the object name.
 */
using System.Collections;
using System.Collections.Generic;
using Photon;
using UnityEngine;

/// <summary>
/// Start still adds a Health component itself if one is missing, logging an error first, because
/// stuns delivered through Health are what pause this camera.
/// </summary>
[RequireComponent(typeof(Health))]
public class SecurityCameraBehaviour : GenericDeterministicUpdateObject, IPunObservable, IHealthListener, ILevelState,
    AlvoVo.IThreadJob
{
    /// <summary>
    /// This enum represents the state of the camera's sound with an int corresponding to the
    /// value of the Audio.SecurityCamera.StartState audio parameter, which is used to select
    /// which audio tracks are playing
    /// - if Stopped, audio tracks are looking the same as Moving but with velocity 0 resulting in
    ///    no audio being played
    /// - if Cooldown, audio tracks are the same as the Alerted level but because the audio
    ///   parameter is below 1, cooldown audio is played instead where Alerted audio is played
    ///   and Cooldown audio is queued if the state changes before Alerted audio has finished.
    /// </summary>
    private enum AudioState
    {
        /// <summary>
        /// The declared order fixes the ints 0 to 3 that SetAudioState writes into the audio
        /// parameter, so reordering these members changes which tracks play.
        /// </summary>
        Moving,
        Stopped,
        Alert,
        Cooldown
    }

    /// <summary>
    /// Used only by AlertGuard; if it is null, no guard is ever alerted.
    /// </summary>
    AIManager m_AiManager;

    /// <summary>
    /// Besides the sensor range, this is the fallback length for both halves of the vision cone,
    /// the projector range and the line renderer ray length.
    /// </summary>
    [Range(1f, 50f)]
    [Tooltip("How far the camera can see")]
    public float m_visionDistance = 10f;
    /// <summary>
    /// Degrees per second: each rotating frame turns by Time.deltaTime * speed around the chosen up
    /// axis, and remote clients use the same value as their per-second RotateTowards limit.
    /// </summary>
    [Tooltip("The speed the camera will rotate at")]
    public float speed;
    /// <summary>
    /// Start overwrites this with speed when useTrackingTarget is false, so the tracking rate then
    /// equals the sweep rate.
    /// </summary>
    [Tooltip("The speed the camera will rotate at while following a target")]
    public float trackingTargetSpeed;
    [Tooltip("Does the camera use the tracking speed")]
    public bool useTrackingTarget;
    /// <summary>
    /// Only values above zero are used; zero or negative falls back to m_visionDistance.
    /// </summary>
    [Tooltip("If not negative, sets the length of the front triangles of the vision cone")]
    public float m_visionConeFrontDistance = -1f;
    [Tooltip("If not negative, sets the length of the back triangles of the vision cone")]
    public float m_visionConeBackDistance = -1f;
    [Tooltip("The horizontal field of view of the camera")]
    [Range(1f, 179f)]
    public float m_visionHorizontalFOVDeg = 70;
    [Tooltip("The vertical field of view of the camera")]
    [Range(1f, 179f)]
    public float m_visionVerticalFOVDeg = 50;
    /// <summary>
    /// Limit on either side of the starting forward, so the full sweep is twice this; with 60 the
    /// camera turns between -60 and +60 degrees before reversing.
    /// </summary>
    [Tooltip("The angle the camera will rotate to")]
    [Range(0f, 160f)]
    public float m_rotationDegrees;
    [Tooltip("Whether the camera should rotate around local or world Y")]
    public bool m_rotateAroundWorldY;
    /// <summary>
    /// m_timeWaiting is reset to 0 at each reversal and the camera holds still until it reaches
    /// this value again.
    /// </summary>
    [Range(0f, 10f)]
    [Tooltip("The time the camera will wait before reversing direction")]
    public float m_waitTime;
    /// <summary>
    /// ReportedObjects applies this timeout only to players; other objects stay reported until
    /// ForgetReportedObject removes them.
    /// </summary>
    [Tooltip("After reporting an object, how long to wait before we report it again")]
    public float m_repeatReportTimeout = 10f;
    [Tooltip("Can the camera rotate freely to track a target")]
    public bool m_rotationFreedomOnSensing;
    [Tooltip("Should the camera track the sensed object")]
    public bool m_trackSensedObject = true;
    /// <summary>
    /// AlertGuard compares this value with the sqrMagnitude between the guard's current investigate
    /// target and the newly sensed object.
    /// </summary>
    [Tooltip("If new target is at least this far from previous investigate target push new investigate")]
    public float m_alertDistanceCurrentTargetVsNewTarget = 25.0f;
    [Tooltip("Used to flip the initial rotation direction of the camera")]
    public bool m_FlipStartDirection;
    [Tooltip("DEBUG draw sensor state")]
    public bool m_drawSensorState;

    /// <summary>
    /// m_lerpVal rises or falls by Time.deltaTime divided by this value each frame, so 0.75 seconds
    /// of steady sighting takes the alert blend from 0 to 1.
    /// </summary>
    public const float m_alertLerpDuration = 0.75f;
    /// <summary>
    /// The turret power-up sound is started this many seconds before a stun ends.
    /// </summary>
    private const float m_turretPowerUpSoundLength = 2f;
    /// <summary>
    /// With seven slots, a camera that is not alerted reads vision results on only one frame in
    /// seven.
    /// </summary>
    private const int m_visionRoundRobinRate = 7;

    PlayerScoreTracking m_playerScoreTracking;

    SensorManager m_senses = new SensorManager();
    SecurityCameraVisionCone m_visionCone = new SecurityCameraVisionCone();

    /// <summary>
    /// Objects already reported, keyed to the network time of their last report; see
    /// ReportedObjects for the expiry rules.
    /// </summary>
    ReportedObjects reportedObjs = new ReportedObjects();
    /// <summary>
    /// Objects whose gaze-tracking window ran out while they were still in view; when such an
    /// object is seen again without being re-reported, it is dropped as the tracking target so the
    /// sweep resumes.
    /// </summary>
    List<GameObject> reactedObjs = new List<GameObject>();

    /// <summary>
    /// The reference vectors are captured from the placement pose in Start; every sweep angle and
    /// reversal test is measured against them.
    /// </summary>
    Vector3 m_referenceForwards;
    Vector3 m_referenceForwardsWS;
    Vector3 m_referenceRight;
    Vector3 m_referenceUp;
    /// <summary>
    /// Either +1 or -1; multiplies the per-frame rotation step.
    /// </summary>
    float m_rotationDirection;
    /// <summary>
    /// Signed angle from the reference forward, sent to remote clients in place of the transform.
    /// </summary>
    float m_rotationAngle;

    /// <summary>
    /// Accumulates only on frames where sensing is enabled; the sweep resumes once it reaches
    /// m_waitTime.
    /// </summary>
    float m_timeWaiting;

    /// <summary>
    /// Length of the gaze-tracking window after a report, and also how long an unseen tracking
    /// object is kept before being dropped.
    /// </summary>
    public float m_alertDuration = 5f;
    /// <summary>
    /// Network time of the last report; Start sets it to minus m_alertDuration so no tracking
    /// window is open at the start once network time is positive.
    /// </summary>
    float m_timeReported;
    /// <summary>
    /// Alert blend clamped to 0..1; also forces vision collection every frame while above zero.
    /// </summary>
    float m_lerpVal = 0f;
    /// <summary>
    /// Last rotation speed applied; a positive value selects the Moving audio state and zero
    /// selects Stopped.
    /// </summary>
    float m_currentSpeed;

    VisionSensor m_visionSensor;
    SecurityCameraColours m_securityCameraColours;

    /// <summary>
    /// For setup in DecoyAreaAvoid.PopulateGuards() (used for global awareness of enemy cameras).
    /// </summary>
    public SecurityCameraProjector m_projection;
    /// <summary>
    /// For when we open the map and want to see the zones
    /// </summary>
    public AlertZone ZoneOverlord { get; set; }

    [Tooltip("Should the line renderer be rendered")]
    public bool m_useLineRender;
    [Tooltip("Line Renderer to be used")]
    public LineRenderer m_LineRender;

    bool m_seenAPlayer;
    UserManager m_userManager;
    Health m_health;
    AIDirector m_aiDirector;
    LastKnownPositionManager m_lastKnownPositionManager;
    /// <summary>
    /// Filled in OnEnable and emptied in OnDisable, so it holds only enabled cameras.
    /// </summary>
    static HashSet<SecurityCameraBehaviour> m_all = new HashSet<SecurityCameraBehaviour>();
    public static HashSet<GameObject> AllSecurityCameraGOs = new HashSet<GameObject>();
    /// <summary>
    /// The sensed object the camera turns toward; replaced only by a stronger sensor reading.
    /// </summary>
    GameObject m_trackingObject;
    float m_trackingObjectSensorValue;
    /// <summary>
    /// Starts high so an uninitialised tracker counts as long unseen.
    /// </summary>
    float m_trackingObjectTimeSinceSeen = 100f;
    /// <summary>
    /// Set by OnDisable and DisabledCamera; nothing in this class clears it again.
    /// </summary>
    bool m_cameraDisabled;
    /// <summary>
    /// While true, turrets target living non-players, no reporting or tracking happens, and AI
    /// targets weigh 0.8 in ShouldTrackWithEyes.
    /// </summary>
    bool m_cameraHacked;
    Rigidbody m_rigidBody;
    NetView m_netView;
    AudioManager m_audioManager;

    [Tooltip("Should the vision cone be rendered")]
    public bool m_useVisionCone = true;
    [Tooltip("Should the vision extents be projected")]
    public bool m_useProjection = true;

    [Tooltip("Array of turrets to activate on sensing (can be empty)")]
    public Turret[] m_turretToActivate;
    public float m_hackTimeBeforeDisabled = 20f;
    /// <summary>
    /// One clip instance is reused for the whole looping sound; SetAudioState restarts it when it
    /// is no longer Valid.
    /// </summary>
    AudioClipInstance m_audioClipInstance = new AudioClipInstance();
    AIRequirement m_aiRequirement = new AIRequirement(true, 0, 0, null, null);

    /// <summary>
    /// Only DUOUpdate runs; fixed and late updates are switched off.
    /// </summary>
    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }
    public override bool DoUpdate { get { return true; } }

    /// <summary>
    /// Shared counter handing each camera a distinct round-robin slot in Start.
    /// </summary>
    private static int m_roundRobinCount = 0;
    /// <summary>
    /// Stays true across stunned frames, since those frames return before the end of DUOUpdate
    /// clears it; this lets the first unstunned frame refresh audio even when the speed has not
    /// changed.
    /// </summary>
    bool m_stunnedLastFrame = false;
    /// <summary>
    /// Set once the line renderer's material has been read, which gives the renderer its own
    /// material instance; OnDestroy destroys that copy only when this is set.
    /// </summary>
    bool m_destroyLineRendererMaterial = false;
    /// <summary>
    /// Advanced only on collection frames and passed to the buffer flip; on other frames null is
    /// passed.
    /// </summary>
    UpdateTime m_securityCameraUpdateTime;
    AudioState m_currentAudioState = AudioState.Moving;
    int m_roundRobinNumber = 0;
    AudioLocation m_audioLocation;
    /// <summary>
    /// True when at least one turret is linked; this switches the sound, the audio parameter name,
    /// the tracking weights and whether guards are alerted.
    /// </summary>
    bool IsTurret { get { return m_turretToActivate != null && m_turretToActivate.Length > 0; } }
    string SoundEffectName { get { return IsTurret ? "Wpn_AITurretScanning" : "Env_SecurityCam"; } }
    string AudioParamName { get { return IsTurret ? "Turret" : "Active"; } }
    /// <summary>
    /// Built lazily on first use from the object pool and cached for the life of the component,
    /// with different offsets for turrets and plain cameras.
    /// </summary>
    AudioLocation AudioLocation
    {
        get
        {
            if (m_audioLocation == null)
            {
                if (IsTurret)
                {
                    //Z-positional update of 2 because we'll use turret height rather than the main part of the turret
                    //(the gameObject might not be in the same place as the sensors so this is safest solution)
                    m_audioLocation = PooledObject<AudioLocation>.GetInstance().Construct(gameObject, -1f, 2f, true, transform.position, false, false);
                }
                else
                {
                    m_audioLocation = PooledObject<AudioLocation>.GetInstance().Construct(gameObject, -2.5f, 0f, true, transform.position, false, false);
                }
            }
            return m_audioLocation;
        }
    }
    /// <summary>
    /// One static array shared by every camera, refilled just before each Play call.
    /// </summary>
    static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

    /// <summary>
    /// Static, so the "No guard found" warning is logged once in total for all cameras, not once
    /// per camera.
    /// </summary>
    static bool alertGaurdWarning = false;

    /// <summary>
    /// Blocks until the worker finishes the job signalled last update, then flips the sensor
    /// manager buffers so its results become readable on the main thread; nothing happens once the
    /// thread job has been stopped.
    /// </summary>
    void CollectSensorData(bool collectVisionSenseThisFrame)
    {
        if (m_threadJob != null)
        {
            m_threadJob.WaitOnResults();

            UpdateTime visionSenseUpdateTime = null;

            if (collectVisionSenseThisFrame)
            {
                m_securityCameraUpdateTime.Update();
                visionSenseUpdateTime = m_securityCameraUpdateTime;
            }

            m_sensorManagerWorkerThreadData.m_sensorManager.FlipBuffers_MAIN(visionSenseUpdateTime, null);
        }
    }

    /// <summary>
    /// Copies the current pose, the frame delta and the active flag into data the worker reads,
    /// then signals the job; it must run after CollectSensorData has waited, or the worker could
    /// still be reading this data.
    /// </summary>
    void StartSensorCompute(bool sensorsActive)
    {
        if (m_threadJob != null)
        {
            UpdateSensorUpdateData();
            m_sensorManagerWorkerThreadData.m_dt = Time.deltaTime;
            m_sensorManagerWorkerThreadData.m_sensorsActive = sensorsActive;

            if (m_threadJob != null)
            {
                m_threadJob.SignalReady(false);
            }
        }
    }

    /// <summary>
    /// Weight callback handed to the VisionSensor: zero means the target is ignored, and a higher
    /// value means more interest. Checks run in order and the first match wins, so an exposed,
    /// non-downed player always scores 1. Turrets return 0 for dead players and for every target
    /// that is not a player. A player who is not exposed falls through to the later checks.
    /// </summary>
    float ShouldTrackWithEyes(VisionSenseTarget target, VisionSenseTarget.VisibleState targetVisibleState, VisionSensor.FrustumType frustumType)
    {
        PlayerControl player = target.GetPlayer();
        if (player != null)
        {
            if (IsTurret)
            {
                if (player.GetHealthComponent().Dead())
                {
                    return 0f;
                }
            }
            if (player.GetExposedStatus() == PlayerControl.ExposedStatus.exposed && !player.GetHealthComponent().Downed)
            {
                return 1f;
            }
        }
        // Turrets care only about players, so every other target is ignored here.
        if (IsTurret)
        {
            return 0f;
        }
        AI ai = target.GetAI();
        if (ai != null)
        {
            // Unconscious or stunned AI counts as a suspicious body.
            if (!ai.IsConsciousNotStunned())
            {
                return 0.8f;
            }

            // A hacked camera also watches conscious AI, since hacked turrets fire on AI.
            if (m_cameraHacked)
            {
                return 0.8f;
            }
        }
        Distraction distraction = target.GetDistraction();
        if ((distraction != null) && distraction.distractionActive)
        {
            return 0.9f;
        }
        // Any target carrying a threat event other than NoThreat weighs the same as an active
        // distraction.
        if (target.m_threatEventOptions != null)
        {
            if (target.m_threatEventOptions.m_threatEvent != AIDirector.ThreatEvent.NoThreat)
            {
                return 0.9f;
            }
        }
        PlacedRemoteDevice placedRemoteDevice = target.GetPlacedRemoteDevice();
        if (placedRemoteDevice != null)
        {
            return 0.7f;
        }
        Item item = target.GetItem();
        if (item != null)
        {
            ThrowableItem throwableItem = item as ThrowableItem;
            Carryable throwableCarriedItem = item as Carryable;
            // Counts a thrown throwable other than an EMP grenade, or a carryable that a player
            // held last but does not hold now.
            if ((throwableItem != null && throwableItem.thrown && throwableItem.m_itemType != ItemKing.Item.EMPGrenade)
                || (throwableCarriedItem != null && throwableCarriedItem.CurrentOrLastOwnerIsPlayer && !throwableCarriedItem.currentOwnerIsPlayer))
            {
                return 0.7f;
            }
        }
        return 0f;
    }

    string AlvoVo.IThreadJob.jobName
    {
        get { return m_threadingName; }
    }
    /// <summary>
    /// Runs on the worker thread with the shared data object that Start registered; it must only
    /// touch that snapshot.
    /// </summary>
    void AlvoVo.IThreadJob.ThreadFunc(object _threadInfo)
    {
        //WARNING - we're on a thread here no Unity API or creating reference objects.
        SensorManagerWorkerThreadData threadData = (SensorManagerWorkerThreadData)_threadInfo;
        threadData.m_sensorManager.Update_THREAD(threadData.m_dt, threadData.m_sensorsActive);
    }

    /// <summary>
    /// Removes the sensor job from the threading system as soon as the level starts unloading.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Unloading)
        {
            StopThread();
        }
    }

    /// <summary>
    /// A stun on a turret schedules the power-up sound so that it ends together with the stun.
    /// </summary>
    void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
    {
        if (stunTime > 0f && IsTurret)
        {
            StartCoroutine(WaitPlayPowerUpSound(stunTime));
        }
    }

    /// <summary>
    /// The UpdateTime is created only once but re-initialised on every enable, and the camera
    /// rejoins both static registries.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        if (m_securityCameraUpdateTime == null)
        {
            m_securityCameraUpdateTime = new UpdateTime();
        }
        m_securityCameraUpdateTime.Init();
        m_all.Add(this);
        AllSecurityCameraGOs.Add(this.gameObject);
    }

    /// <summary>
    /// Leaves the camera marked disabled, hides its cone and projection and stops its loop before
    /// leaving the registries.
    /// </summary>
    protected override void OnDisable()
    {
        m_all.Remove(this);
        AllSecurityCameraGOs.Remove(this.gameObject);
        m_cameraDisabled = true;
        if (m_visionCone != null)
        {
            m_visionCone.SetActive(false);
        }
        if (m_projection != null)
        {
            m_projection.SetActive(false);
        }
        if (m_audioManager != null && m_audioClipInstance != null)
        {
            m_audioManager.Stop(m_audioClipInstance);
        }
        base.OnDisable();
    }

    /// <summary>
    /// Main-thread copy of the pose that the worker uses for the next vision pass.
    /// </summary>
    void UpdateSensorUpdateData()
    {
        if (m_visionSensor != null)
        {
            m_visionSensor.updateData.Set(transform.position, transform.rotation);
        }
    }

    /// <summary>
    /// The vision sensor must exist before UpdateSensorUpdateData and before the thread job is
    /// registered, since the job updates m_senses, which now holds that sensor. The reference frame
    /// is captured last, from the placement pose.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // Slots are handed out in Start order, so cameras spread their vision collection over
        // different frames.
        m_roundRobinNumber = m_roundRobinCount++;
        m_threadingName = name;

        // Null entries are only logged here; every later turret loop skips them.
        foreach (Turret turret in m_turretToActivate)
        {
            if (turret == null)
            {
                Debug.LogError("TurretToActivate list has null entries [click me]", this);
            }
        }

        m_timeReported = -m_alertDuration;
        m_seenAPlayer = false;
        m_userManager = UserManager.Instance;
        m_AiManager = (AIManager)PersistentScripts.AIManager;
        m_aiDirector = (AIDirector)GameLogic.AIDirector;
        m_lastKnownPositionManager = (LastKnownPositionManager)GameLogic.LastKnownPositionManager;
        m_playerScoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
        m_securityCameraColours = FindObjectOfType<SecurityCameraColours>();
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;

        if (!useTrackingTarget)
        {
            trackingTargetSpeed = speed;
        }
        m_rigidBody = GetComponent<Rigidbody>();

        m_netView = GetComponent<NetView>();

        m_health = gameObject.GetComponent<Health>();
        if (m_health == null)
        {
            Debug.LogErrorFormat(this, "SecurityCameraBehaviour.Start - missing Health component on {0}.", gameObject.name);
            m_health = gameObject.AddComponent<Health>();
        }
        // Marked Indestructable and registered as a listener so that stuns reach HealthChanged.
        m_health.Indestructable = true;
        m_health.AddHealthChangeListener(this);

        // ShouldTrackWithEyes is the per-target weight callback; the other arguments are passed
        // unchanged to the sensor.
        m_visionSensor = new VisionSensor(16, m_visionDistance, m_visionHorizontalFOVDeg, m_visionVerticalFOVDeg, ShouldTrackWithEyes, delegate () { return false; }, (VisionSenseTarget VisionSenseTarget) => { return -1.0f; }, null);
        // A single threshold named Seen at 1.0; EstimateTimeUntilSensed reports zero delay for
        // both timers.
        m_senses.AddSensor(m_visionSensor, 1.0f, new SensorThreshold[] { new SensorThreshold("Seen", 1.0f) }, EstimateTimeUntilSensed);

        UpdateSensorUpdateData();

        // From here on, DUOUpdate feeds this job through StartSensorCompute and reads it back
        // through CollectSensorData.
        m_sensorManagerWorkerThreadData = new SensorManagerWorkerThreadData(m_senses);
        m_threadJob = new AlvoVo.ThreadJobInstance(this, m_sensorManagerWorkerThreadData);
        ThreadingSystem.instance.AddJob(m_threadJob);

        // Front and back cone lengths each fall back to the vision distance unless configured
        // above zero.
        float m_visionConeFrontDist = m_visionConeFrontDistance > 0 ? m_visionConeFrontDistance : m_visionDistance;
        float m_visionConeBackDist = m_visionConeBackDistance > 0 ? m_visionConeBackDistance : m_visionDistance;
        m_visionCone.Init(new Vector2(m_visionHorizontalFOVDeg, m_visionVerticalFOVDeg),
            m_visionConeFrontDist, m_visionConeBackDist, m_securityCameraColours.m_normalColourSide_RGBA, m_securityCameraColours.m_normalColourLine_RGBA,
            gameObject);
        if (m_projection != null)
        {
            m_projection.Init(new Vector2(m_visionHorizontalFOVDeg, m_visionVerticalFOVDeg), m_visionDistance);
        }

        m_referenceForwards = transform.forward;
        m_referenceForwardsWS = m_referenceForwards;
        // Flattened copy used when the camera rotates around world Y, so angles are measured in
        // the horizontal plane.
        CameraHelpers.FlattenNormaliseVectorInY(ref m_referenceForwardsWS);
        m_referenceRight = transform.right;
        m_referenceUp = transform.up;
        if (!m_FlipStartDirection)
            m_rotationDirection = 1f;
        else
            m_rotationDirection = -1f;

        // Starting equal to m_waitTime lets the sweep begin on the first frame with no initial
        // pause.
        m_timeWaiting = m_waitTime;
    }

    /// <summary>
    /// Draws four rays to the cone corners; the front distance is used for the positive vertical
    /// corners and the back distance for the negative ones.
    /// </summary>
    private void OnDrawGizmosSelected() {
        Vector3 pos = transform.position;
        Gizmos.color = Color.white;

        float m_visionConeFrontDist = m_visionConeFrontDistance > 0 ? m_visionConeFrontDistance : m_visionDistance;
        float m_visionConeBackDist = m_visionConeBackDistance > 0 ? m_visionConeBackDistance : m_visionDistance;

        Gizmos.DrawLine(pos, pos + RotateVertex(transform.rotation, m_visionHorizontalFOVDeg, m_visionVerticalFOVDeg, m_visionConeFrontDist));
        Gizmos.DrawLine(pos, pos + RotateVertex(transform.rotation, -m_visionHorizontalFOVDeg, m_visionVerticalFOVDeg, m_visionConeFrontDist));
        Gizmos.DrawLine(pos, pos + RotateVertex(transform.rotation, m_visionHorizontalFOVDeg, -m_visionVerticalFOVDeg, m_visionConeBackDist));
        Gizmos.DrawLine(pos, pos + RotateVertex(transform.rotation, -m_visionHorizontalFOVDeg, -m_visionVerticalFOVDeg, m_visionConeBackDist));
    }

    /// <summary>
    /// The full angles are halved, and the tangent of each half-angle times dist gives the sideways
    /// offset at depth dist; with hoiz 90 and dist 10, tan(45°) is 1 so x is 10.
    /// </summary>
    public static Vector3 RotateVertex(Quaternion rot, float hoiz, float vert, float dist)
    {
        // create a vertex in cone space (origin at cone origin, +Z out from cone origin) and apply rotation
        Vector3 vertex = new Vector3(
            Mathf.Tan(hoiz * 0.5f * Mathf.Deg2Rad) * dist,
            Mathf.Tan(vert * 0.5f * Mathf.Deg2Rad) * dist,
            dist);

        return rot * vertex;
    }

    /// <summary>
    /// Safe to call more than once; nulling the job turns CollectSensorData and StartSensorCompute
    /// into no-ops.
    /// </summary>
    void StopThread()
    {
        if (m_threadJob != null)
        {
            if (ThreadingSystem.instance != null)
                ThreadingSystem.instance.RemoveJob(m_threadJob);
            m_threadJob = null;
            m_sensorManagerWorkerThreadData = null;
        }
    }

    protected override void OnDestroy()
    {
        // The job is removed before m_senses is disposed, because the worker data holds that
        // sensor manager.
        StopThread();
        if (m_senses != null)
        {
            m_senses.Dispose();
            m_senses = null;
        }
        if (m_visionSensor != null)
        {
            m_visionSensor.Dispose();
            m_visionSensor = null;
        }
        if (m_visionCone != null)
        {
            m_visionCone.Dispose();
            m_visionCone = null;
        }
        // NOTE: When duplicating in editor we need to destroy unique material, OnDestroy is called not only in game
        //but also on editor scene exit. This may or may not be the best place for this operation
        if (m_destroyLineRendererMaterial && m_LineRender != null)
        {
            Destroy(m_LineRender.material);
        }

        if (m_health != null)
        {
            m_health.RemoveHealthChangeListener(this);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Runs every frame in this order: gate checks, stun and visual state, sensor handoff, handling
    /// of sensed objects, alert blend and audio, colours, then rotation (authority) or network
    /// easing (others).
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // A zero delta time skips everything, including the sensor handoff.
        if (Time.deltaTime == 0f)
            return;

        if (GameLogic.GameplayPhase != GameLogic.Phase.Execution)
            return;

        bool disableSensing = false;

        // Disable when not in a valid game.
        if (m_userManager.GetNumPlayers(UserManager.PlayerKind.Any) == 0)
        {
            disableSensing = true;
        }

        if (m_cameraDisabled)
        {
            disableSensing = true;
        }

        // A stun hides every visual and sets audio to Stopped, and it also skips the handling of
        // sensed objects and the rotation below.
        if (m_health.Stunned())
        {
            m_visionCone.SetActive(false);
            if (m_projection != null)
            {
                m_projection.SetActive(false);
            }
            if (m_LineRender != null)
            {
                m_LineRender.enabled = false;
            }
            
            //Stop the turret from rotating when disabled due to stun
            if (m_audioClipInstance != null)
            {
                SetAudioState(AudioState.Stopped);
            }

            m_stunnedLastFrame = true;
            disableSensing = true;
        }
        else if (!m_cameraDisabled)
        {
            // Visuals come back only when the camera is neither stunned nor disabled; a disabled
            // camera keeps the hidden state DisabledCamera gave it.
            m_visionCone.SetActive(m_useVisionCone);
            if (m_projection != null)
            {
                m_projection.SetActive(m_useProjection);
            }
            if (m_LineRender != null)
            {
                m_LineRender.enabled = m_useLineRender;
            }
            if (m_useLineRender && m_LineRender != null)
            {
                m_LineRender.SetVertexCount(2);
                m_LineRender.SetPosition(0, m_LineRender.transform.position);
                RaycastHit hit = new RaycastHit();

                // The beam ends at the first hit within vision distance, or at full length if
                // nothing is hit.
                if (Physics.Raycast(m_LineRender.transform.position, m_LineRender.transform.forward * m_visionDistance, out hit, m_visionDistance))
                {
                    m_LineRender.SetPosition(1, hit.point);
                }
                else
                {
                    m_LineRender.SetPosition(1, m_LineRender.transform.position + m_LineRender.transform.forward * m_visionDistance);
                }
            }
        }

        // Every frame while the alert blend is above zero; otherwise only when the frame count and
        // the slot agree modulo 7, so slot 10 collects on frames 3, 10, 17 and so on.
        bool collectSensorDataThisFrame = m_lerpVal > 0f || Time.frameCount % m_visionRoundRobinRate == m_roundRobinNumber % m_visionRoundRobinRate;
        CollectSensorData(collectSensorDataThisFrame);
        StartSensorCompute(!disableSensing);        //this is a redundant bool but keep as the bool may take on extra parameters as sim'ish type things are done

        // Returns only after the thread has been signalled, so a disabled camera still completes
        // the collect-and-signal cycle with sensors inactive.
        if (disableSensing)
        {
            return;
        }

        m_timeWaiting += Time.deltaTime;

        m_senses.DrawSensorState(m_drawSensorState);

        bool isAuthoritative = NetManager.offlineMode || NetManager.isMasterClient;
        bool foundNewEntity = false;
        SensedObject[] sensedObjects = null;
        // Non-collection frames read nothing, so with the blend at zero they leave foundNewEntity
        // false and the blend stays at zero.
        int sensedObjectCount = collectSensorDataThisFrame ? m_senses.GetSensedObjects(out sensedObjects) : 0;
        for (int index = 0; index < sensedObjectCount; ++index)
        {
            SensedObject sensedObject = sensedObjects[index];
            if (sensedObject != null)
            {
                GameObject sensedGameObject = sensedObject.GetGameObject();
                VisionSenseTarget vst = sensedObject.visionSenseTarget;

                if (sensedGameObject != null)
                {
                    MovingEntity movingEntity = MovingEntity.GetMovingEntity(sensedGameObject);
                    PlayerControl controller = movingEntity != null ? movingEntity as PlayerControl : null;
                    PlayerClassStats classStats = controller != null ? controller.PlayerClassStats : null;
                    Health targetHealth = movingEntity ? movingEntity.GetHealthComponent() : null;
                    bool isTargetAlive = targetHealth != null && targetHealth.Alive();
                    bool isPlayer = controller != null;

                    AI targetAI = movingEntity != null ? movingEntity as AI : null;
                    bool targetIsAI = targetAI != null;

                    // A turret's camera ignores every AI target.
                    bool isTurretAI = false;
                    if (targetIsAI && IsTurret)
                    {
                        isTurretAI = true;
                    }

                    if (!isTurretAI)
                    {

                        // A hacked camera only turns turrets on living non-players; it neither
                        // reports nor tracks.
                        if (m_cameraHacked)
                        {
                            if (!isPlayer && isTargetAlive)
                            {
                                //hacked camera enables turret for AI
                                foreach (Turret turret in m_turretToActivate)
                                {
                                    if (turret != null)
                                    {
                                        turret.ActivateTurret(sensedGameObject);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Living players switch on turrets on every collection frame in which
                            // they are sensed, whether or not they were already reported.
                            if (isPlayer && isTargetAlive)
                            {
                                foreach (Turret turret in m_turretToActivate)
                                {
                                    if (turret != null)
                                    {
                                        turret.ActivateTurret(sensedGameObject);
                                    }
                                }
                            }

                            //Only track with the camera if one of the requirements are true
                            bool shouldTrack = true;


                            // Seeing the current target again refreshes its timer; another object
                            // takes over only when there is no target or its sensor value is
                            // higher than the value stored when the target was chosen.
                            if (sensedGameObject == m_trackingObject)
                            {
                                m_trackingObjectTimeSinceSeen = 0f;
                            }
                            else if (m_trackingObject == null || sensedObject.GetSensorValue() > m_trackingObjectSensorValue)
                            {
                                m_trackingObjectTimeSinceSeen = 0f;
                                m_trackingObject = sensedGameObject;
                                m_trackingObjectSensorValue = sensedObject.GetSensorValue();
                            }

                            // An object is reported once, then again only after it expires from
                            // ReportedObjects.
                            if (!reportedObjs.Contains(sensedGameObject, m_repeatReportTimeout))
                            {
                                // A fresh report clears the reacted mark, so the object can be
                                // gaze-tracked again.
                                reactedObjs.Remove(sensedGameObject);
                                bool shouldReport = true;

                                if (isPlayer)
                                {
                                    if (classStats.HasTrait(PlayerClassStats.Traits.InvisibleToCameras))
                                    {
                                        // Skips this player completely: no report, no tracking
                                        // counted, and no entry in reportedObjs, so the trait is
                                        // checked again on every pass.
                                        continue;
                                    }
                                    // Turrets never alert guards; the turret score is added only
                                    // when the blend is at zero, so it counts one trigger per
                                    // alert rather than one per frame.
                                    if (IsTurret)
                                    {
                                        shouldReport = false;
                                        if (m_lerpVal == 0f)
                                        {
                                            m_playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.TurretsTriggered, controller.NetView.netViewID);
                                        }
                                    }
                                    else
                                    {
                                        m_playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.PlayerSeenByCamera, controller.NetView.netViewID);
                                    }
                                    StatEventSystem.ReportStat(StatsEvent.SeenByCamera, controller);
                                }
                                if (shouldReport)
                                {
                                    AlertGuard(sensedGameObject, isPlayer, isTargetAlive);
                                }

                                if (shouldTrack)
                                {
                                    if (isAuthoritative)
                                    {
                                        // Only the authority stamps the report time; remote
                                        // clients receive it through serialization.
                                        m_timeReported = (float)NetManager.NetworkTime;
                                    }
                                }

                                reportedObjs.Add(sensedGameObject);

                                bool globalThreatEventRaised = false;
                                // Without a vision target there is no sighting report and no
                                // global threat check, so the fallback threat event below is
                                // always raised.
                                if (vst != null)
                                {
                                    m_lastKnownPositionManager.ReportSighting(this.gameObject, sensedObject.GetGameObject(), sensedObject.GetCurrentPosition(), sensedObject.GetGameObject().layer);
                                    m_lastKnownPositionManager.MakeLocalKnowledgeGlobal(this.gameObject);
                                    globalThreatEventRaised = GlobalThreatEventsHelper.CheckSeenGlobalThreatEvent(sensedObject, m_aiDirector, null, this.gameObject);
                                }

                                if (!globalThreatEventRaised)
                        {
                            // Remote devices and items are reported as suspicious activity;
                            // everything else counts as seen on camera.
                            AIDirector.ThreatEvent threatEvent = AIDirector.ThreatEvent.SeenOnCamera;
                            if (vst != null)
                            {
                                if (vst.GetPlacedRemoteDevice() != null || vst.IsItem())
                                {
                                    threatEvent = AIDirector.ThreatEvent.SuspiciousActivity;
                                }
                            }
                            m_aiDirector.ReportAIThreatEvent(new AIThreatEvent(new ObjectAIThreatId(sensedGameObject), sensedGameObject, threatEvent, VOManager.VO.None, sensedGameObject, m_aiDirector), this.gameObject);
                        }
                            }
                            else
                            {
                                // The object is still within its report window and its tracking
                                // window has already run out, so it stops being the gaze target.
                                if (reactedObjs.Contains(sensedGameObject))
                                {
                                    if (m_trackingObject == sensedGameObject)
                                    {
                                        m_trackingObject = null;
                                    }
                                }
                            }
                            // shouldTrack is true at this point, so every object that gets here,
                            // already-reported ones included, keeps the alert up while it stays in
                            // view.
                            foundNewEntity |= shouldTrack;
                        }
                    }
                }
            }
        }

        // Also added on non-collection frames; once unseen for more than m_alertDuration, the
        // target is dropped.
        m_trackingObjectTimeSinceSeen += Time.deltaTime;
        if (m_trackingObject != null && m_trackingObjectTimeSinceSeen > m_alertDuration)
        {
            m_trackingObject = null;
        }

        if (foundNewEntity)
        {
            // At 60 frames per second each step is about 0.022, so roughly 45 frames of sighting
            // take the blend from 0 to 1.
            m_lerpVal += Time.deltaTime / m_alertLerpDuration;
            SetAudioState(AudioState.Alert);
        }
        else
        {
            m_lerpVal -= Time.deltaTime / m_alertLerpDuration;
            // Leaving Alert sends turrets to Cooldown and plain cameras straight back to Moving or
            // Stopped; Cooldown itself ends only once its clip has stopped being Valid.
            if (m_currentAudioState == AudioState.Alert)
            {
                if (IsTurret)
                {
                    SetAudioState(AudioState.Cooldown);
                }
                else
                {
                    SetAudioState(m_currentSpeed > 0f ? AudioState.Moving : AudioState.Stopped);
                }
            }
            else if (m_currentAudioState == AudioState.Cooldown && !m_audioClipInstance.Valid)
            {
                SetAudioState(m_currentSpeed > 0f ? AudioState.Moving : AudioState.Stopped);
            }

        }
        //End of Enemy detection based code

        m_lerpVal = Mathf.Clamp(m_lerpVal, 0f, 1f);

        // Network time since the last report, whether stamped locally or received from the
        // authority.
        float timeSinceReported = (float)(NetManager.NetworkTime - m_timeReported);


        bool trackWithGaze = false;
        // The camera keeps its gaze on the target only within m_alertDuration of the last report.
        if (m_trackSensedObject && m_trackingObject != null && timeSinceReported <= m_alertDuration)
        {
            trackWithGaze = true;
        }
        else
        {
            // When the window has closed but things are still being seen, the current target is
            // marked as reacted so the report branch drops it next time.
            if (m_trackingObject != null && foundNewEntity && timeSinceReported > m_alertDuration)
            {
                reactedObjs.Add(m_trackingObject);
            }
        }

        // A blend of 0 gives the normal colours and 1 gives the full sensed colours.
        Color32 colorSide = Color32.Lerp(m_securityCameraColours.m_normalColourSide_RGBA, m_securityCameraColours.m_sensedColourSide_RGBA, m_lerpVal);
        Color32 colorLine = Color32.Lerp(m_securityCameraColours.m_normalColourLine_RGBA, m_securityCameraColours.m_sensedColourLine_RGBA, m_lerpVal);
        Color32 colorProject = Color32.Lerp(m_securityCameraColours.m_normalColourProjector_RGBA, m_securityCameraColours.m_sensedColourProjector_RGBA, m_lerpVal);

        // update vision cone colours
        if (m_visionCone != null)
        {
            m_visionCone.SetColour(colorSide, colorLine);
        }

        // update projector
        if (m_projection != null)
        {
            // The flash interval passed is the flash time divided by the flash count, so 1 second
            // with 4 flashes gives 0.25.
            m_projection.UpdateProjector(colorProject, timeSinceReported,
                    m_securityCameraColours.m_timeToFlash, m_securityCameraColours.m_timeToFlash / m_securityCameraColours.m_numFlashes, m_lerpVal);
        }
        if (m_useLineRender && m_LineRender != null)
        {
            Color color1 = (Color)colorSide;
            // Reading material here gives this renderer its own material, which is why the destroy
            // flag is set next.
            m_LineRender.material.SetColor("_TintColor", new Color(color1.r, color1.g, color1.b, 0.1f));
            m_destroyLineRendererMaterial = true;
        }

        if (isAuthoritative)
        {
            float trackingSpeed = 0f;
            trackingSpeed = speed;

            if (trackWithGaze)
            {
                // The direction to the target is projected onto the plane perpendicular to the up
                // axis; its angle from forward gets its sign from the right axis. Clamp01 turns a
                // negative dot into 0, so a target behind reads as 90 degrees.
                Vector3 toEnemy = (m_trackingObject.transform.position - transform.position).normalized;

                Vector3 upAxis = m_rotateAroundWorldY ? Vector3.up : transform.up;
                Vector3 rightAxis = transform.right;
                Vector3 fwdAxis = transform.forward;
                if (m_rotateAroundWorldY)
                {
                    CameraHelpers.FlattenNormaliseVectorInY(ref rightAxis);
                    CameraHelpers.FlattenNormaliseVectorInY(ref fwdAxis);
                }

                Vector3 targetInPlane = (toEnemy - Vector3.Dot(upAxis, toEnemy) * upAxis).normalized;
                float rotationDegrees = Mathf.Acos(Mathf.Clamp01(Vector3.Dot(targetInPlane, fwdAxis))) * Mathf.Sign(Vector3.Dot(targetInPlane, rightAxis)) * Mathf.Rad2Deg;

                // Within one degree the camera holds still; otherwise it uses the tracking speed
                // and turns toward the side the target is on.
                if (Mathf.Abs(rotationDegrees) <= 1) //1 degree of movement per frame to stop constant jitter from forward/back movement around the target. Not FLOAT as its too sensitive.
                {
                    trackingSpeed = 0;
                }
                else
                {
                    trackingSpeed = trackingTargetSpeed;
                    if (rotationDegrees * m_rotationDirection < 0)
                    {
                        m_rotationDirection *= -1;
                    }
                }
            }
            else
            {
                // Turrets are told to deactivate on every authoritative frame in which the camera
                // is not gaze-tracking.
                foreach (Turret turret in m_turretToActivate)
                {
                    if (turret != null)
                    {
                        turret.DeactivateTurret();
                    }
                }
            }

            // The camera rotates once the end pause is over, or at any time while tracking.
            if (((m_timeWaiting >= m_waitTime) || trackWithGaze)) 
            {
                Quaternion startRotation = transform.rotation;
                float newRotationDegrees = 0;
                if (m_rotateAroundWorldY)
                {
                    // Multiplying on the left turns around world up; with speed 30 at 60 frames
                    // per second the step is 0.5 degrees.
                    SetAngle(Quaternion.AngleAxis(Time.deltaTime * trackingSpeed * m_rotationDirection, Vector3.up) * transform.rotation);

                    Vector3 currentFwd = transform.forward;
                    CameraHelpers.FlattenNormaliseVectorInY(ref currentFwd);
                    // The dot is clamped to -1 to 1, so the measured angle runs from 0 to 180
                    // degrees.
                    newRotationDegrees = Mathf.Acos(Mathf.Clamp(Vector3.Dot(currentFwd, m_referenceForwardsWS), -1f, 1f)) * Mathf.Rad2Deg;
                }
                else
                {
                    // Multiplying on the right turns around the camera's own up axis.
                    SetAngle(transform.rotation * Quaternion.AngleAxis(Time.deltaTime * trackingSpeed * m_rotationDirection, Vector3.up));
                    newRotationDegrees = Mathf.Acos(Mathf.Clamp(Vector3.Dot(transform.forward, m_referenceForwards), -1f, 1f)) * Mathf.Rad2Deg;
                }

                bool updateRotationVector = true;
                // At the limit the camera reverses only if it is still moving outward, undoing
                // this frame's step and starting the pause; free tracking may carry past the
                // limit.
                if (newRotationDegrees >= m_rotationDegrees)
                {
                    if (!m_rotationFreedomOnSensing || !trackWithGaze)
                    {
                        // Forward on the right side of the reference gives a positive dot, so the
                        // desired direction is -1, back toward centre.
                        float desiredDirection = -Mathf.Sign(Vector3.Dot(transform.forward, m_referenceRight));
                        if (desiredDirection * m_rotationDirection < 0)
                        {
                            trackingSpeed = 0;
                            SetAngle(startRotation);
                            updateRotationVector = false;

                            m_rotationDirection = desiredDirection;
                            m_timeWaiting = 0f;
                        }
                    }
                }

                if (updateRotationVector)
                {
                    // The unsigned angle gets its sign from the right side, giving the value sent
                    // to remote clients.
                    m_rotationAngle = newRotationDegrees * Mathf.Sign(Vector3.Dot(transform.forward, m_referenceRight));
                }
            }
            else
            {
                // Holding still during the pause reports speed zero, which selects Stopped audio.
                trackingSpeed = 0f;
            }

            UpdateCurrentSpeedAndAudio(trackingSpeed);
        }
        else
        {
            //For anything that isn't where the authority resides, it needs to be rotating and playing audio even when velocity is 0
            UpdateCurrentSpeedAndAudio(m_currentSpeed);
            UpdateNetworkAngleTransform();
        }
        m_stunnedLastFrame = false;
    }

    private void SetAngle(Quaternion rot)
    {
        transform.rotation = rot;
    }

    /// <summary>
    /// Acts only when the speed changes or on the first unstunned frame after a stun, and switches
    /// only between Moving and Stopped, leaving Alert and Cooldown alone.
    /// </summary>
    private void UpdateCurrentSpeedAndAudio(float newSpeed)
    {
        if(m_currentSpeed != newSpeed || (m_stunnedLastFrame && !m_health.Stunned()))
        {
            m_currentSpeed = newSpeed;
            if(m_currentAudioState == AudioState.Stopped || m_currentAudioState == AudioState.Moving)
            {
                SetAudioState(m_currentSpeed > 0f ? AudioState.Moving : AudioState.Stopped);
            }
        }
    }

    /// <summary>
    /// Sets the audio state parameter and plays or stops a turret/camera audio if required
    /// </summary>
    /// <param name="newState">The new state of the camera</param>
    private void SetAudioState(AudioState newState)
    {
        // With no valid clip, the loop is started with the new state as its default parameter. A
        // change away from Stopped or Cooldown restarts the clip, while other changes only update
        // the parameter on the running clip. The new state is recorded in every case.
        if (m_audioClipInstance == null || !m_audioClipInstance.Valid)
        {
            m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(AudioParamName, new AudioParameterValue().SetInt((int)newState));
            m_audioManager.Play(SoundEffectName, AudioManager.Category.SFX, true, AudioLocation, false, m_audioClipInstance,
                defaultParams: m_audioParams);
        }
        else if (m_currentAudioState != newState)
        {
            if(m_currentAudioState == AudioState.Stopped || m_currentAudioState == AudioState.Cooldown)
            {
                //Stop the non-alert sounds so that there's no overlap when switching between them
                m_audioManager.Stop(m_audioClipInstance);
                m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(AudioParamName, new AudioParameterValue().SetInt((int)newState));
                m_audioManager.Play(SoundEffectName, AudioManager.Category.SFX, true, AudioLocation, false, m_audioClipInstance,
                    defaultParams: m_audioParams);
            }
            else
            {
                m_audioManager.SetAudioParameter(m_audioClipInstance, AudioParamName, new AudioParameterValue().SetInt((int)newState));
            }
        }
        m_currentAudioState = newState;
    }

    private IEnumerator WaitPlayPowerUpSound(float stunTime)
    {
        // Waits for the stun length minus the two-second sound, then plays only if the component
        // is still active and enabled.
        yield return new WaitForSeconds(stunTime - m_turretPowerUpSoundLength);
        if (isActiveAndEnabled)
        {
            m_audioManager.Play("Wpn_AITurretPowerUp", AudioManager.Category.SFX, true, AudioLocation, false, null,
                defaultParams: null);
        }
    }

    float m_LastNetworkAngle;
    /// <summary>
    /// Rebuilds the target rotation from the reference frame and the received signed angle, then
    /// turns at most speed times delta time degrees toward it each frame.
    /// </summary>
    private void UpdateNetworkAngleTransform()
    {
        //If we're not authoritative, we're just using the last network position to apply lookrotation though angle axis ignoring shortest angle, so this should fix that.
        Quaternion rotFromStart = Quaternion.AngleAxis(m_LastNetworkAngle, m_rotateAroundWorldY ? Vector3.up : m_referenceUp) * Quaternion.LookRotation(m_referenceForwards, m_referenceUp);
        SetAngle(Quaternion.RotateTowards(transform.rotation, rotFromStart, speed * Time.deltaTime));
    }

    /// <summary>
    /// Latches m_seenAPlayer for any recognised player; it is serialized to remote clients and
    /// never cleared here. It then asks the AI manager for the closest AI by path length that
    /// passes AICanBeSummoned, and runs the delegate for it.
    /// </summary>
    public void AlertGuard(GameObject sensedObject, bool isPlayer, bool alive)
    {
        if (m_seenAPlayer == false)
        {
            if (isPlayer)
            {
                UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, sensedObject);
                if (player != null)
                {
                    m_seenAPlayer = true;
                }
            }
        }

        if (m_AiManager != null)
        {
            // as this is a continuous state machine its difficult to specify when the echo location should start/stop
            // interrupting the camera. we know what the camera sees so just interrupt the guard closest to
            // the sensed object.
            m_AiManager.ProcessClosestAIByPathLength(sensedObject, m_aiRequirement, delegate (Helpers.ProcessObject<AI> o)
            {
                bool isTargetValidAi = false;

                if (o.m_object != null)
                {
                    AINormal closest = o.m_object as AINormal;
                    if (closest != null)
                    {
                        bool investigate = true;

                        // A guard already investigating is redirected only if the new position is
                        // far enough from its current target.
                        if (closest.BehaviourStack.CurrentBehaviourIsType<Investigate>())
                        {
                            float dist = (closest.BehaviourStack.CurrentBehaviour().targetPos - sensedObject.transform.position).sqrMagnitude;
                            investigate = dist > m_alertDistanceCurrentTargetVsNewTarget;
                        }

                        if (investigate)
                        {
                            InvestigateSecurityCameraRequested iscr = closest.DecisionManager.GetDecisionOfType<InvestigateSecurityCameraRequested>();
                            if (iscr != null)
                            {
                                Investigate i = ScriptableObject.CreateInstance<Investigate>();

                                // The fourth argument is 1.5 for a living player, 0.4 for a living
                                // non-player and 0.999 for anything dead.
                                if (i.InitCheckReturnValue(sensedObject.transform.position,
                                    Investigate.SearchType.MoveToTarget,
                                    Investigate.EndBehaviour.LocalSearch,
                                    alive ? (isPlayer ? 1.5f : 0.4f) : 0.999f,
                                    Investigate.Reason.Camera,
                                    null,
                                    null))
                                {
                                    iscr.SetBehaviour(i);
                                }
                                else
                                {
                                    // A failed initialisation destroys the created instance so it
                                    // is not left behind.
                                    Destroy(i);
                                    Debug.LogWarning("Guard not being alerted as we failed to initialise an investigate behaviour", this);
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Guard not being alerted as we failed to find an an InvestigateSecurityCameraRequested decision", this);
                            }
                        }

                        // Any AINormal counts as found, even when it was not redirected.
                        isTargetValidAi = true;
                    }
                }

                if (!isTargetValidAi && !alertGaurdWarning)
                {
                    Debug.LogWarning("No guard found [click me]", this);
                    alertGaurdWarning = true;
                }
            }// end process delegate
            , AICanBeSummoned);
        }
    }

    /// <summary>
    /// Only living, unstunned AI whose current behaviour can be replaced with a summoned
    /// investigate is considered.
    /// </summary>
    private bool AICanBeSummoned(AI ai)
    {
        return ai.GetHealthComponent().Alive() && !ai.GetHealthComponent().Stunned() && Investigate.CurrentBehaviourCanBeReplacedWithSummonedInvestigate(ai, false);
    }

    /// <summary>
    /// Lets the object be reported again the next time it is sensed.
    /// </summary>
    public void ForgetReportedObject(GameObject reported)
    {
        reportedObjs.Remove(reported);
    }

    /// <summary>
    /// Returns the static set itself, so callers see later enables and disables.
    /// </summary>
    public static HashSet<SecurityCameraBehaviour> GetSecurityCameraBehaviours()
    {
        return m_all;
    }

    /// <summary>
    /// A sneaking player disables the camera outright; otherwise it is hacked, which disables it
    /// later.
    /// </summary>
    public void OnActivationTriggerTargetActivate(bool playerIsSneaking)
    {
        if (playerIsSneaking)
            DisableCameraRPC();
        else
            CameraHackedRPC();
    }

    /// <summary>
    /// Hacks every linked turret, then fully disables the camera after m_hackTimeBeforeDisabled
    /// seconds.
    /// </summary>
    void HackedCamera()
    {
        m_cameraHacked = true;
        foreach (Turret turret in m_turretToActivate)
        {
            if (turret != null)
            {
                turret.SetTurretHacked();
            }
        }

        StartCoroutine(WaitToDeactivateCamera());
    }

    IEnumerator WaitToDeactivateCamera()
    {
        yield return new WaitForSeconds(m_hackTimeBeforeDisabled);
        DisabledCamera();
    }

    /// <summary>
    /// Sent to all clients with a hash of the object name; a receiving camera acts only if its own
    /// name matches the hash.
    /// </summary>
    void CameraHackedRPC()
    {
        if (m_netView != null)
        {
            m_netView.RPC("RPC_CameraHacked", NetTargets.All, NetHelpers.GetNameHash(gameObject.name));
        }
        else
        {
            Debug.LogErrorFormat(this, "SecurityCameraBehaviour : NetView component missing from {0}", gameObject.name);
        }
    }

    [PunRPC]
    public void RPC_CameraHacked(int goTargetNameHash)
    {
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            HackedCamera();
        }
    }

    void DisableCameraRPC()
    {
        if (m_netView != null)
        {
            m_netView.RPC("RPC_CameraDisabled", NetTargets.All, NetHelpers.GetNameHash(gameObject.name));
        }
        else
        {
            Debug.LogErrorFormat(this, "SecurityCameraBehaviour : NetView component missing from {0}", gameObject.name);
        }
    }

    [PunRPC]
    public void RPC_CameraDisabled(int goTargetNameHash)
    {
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            DisabledCamera();
        }
    }

    /// <summary>
    /// Hides the projection and cone and disables every linked turret; m_cameraDisabled stops
    /// sensing from the next update on.
    /// </summary>
    void DisabledCamera()
    {
        m_cameraDisabled = true;
        if (m_projection != null)
        {
            m_projection.SetActive(false);
        }
        m_visionCone.SetActive(false);

        //Disable all associated turrets
        foreach (Turret turret in m_turretToActivate)
        {
            if (turret != null)
            {
                turret.DisableTurret();
            }
        }
    }

    /// <summary>
    /// The six values must be read back in the same order they are written.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(m_timeWaiting);
            stream.SendNext(m_timeReported);
            stream.SendNext(m_rotationDirection);
            stream.SendNext(m_seenAPlayer);
            stream.SendNext(m_currentSpeed);
            // Now we send the angle rather than the transform. This prevents rotational lag.
            stream.SendNext(m_rotationAngle);
        }
        else
        {
            float estTimePing = 0.0f;

            // The estimated latency shifts both received timers forward, so waits and report
            // windows line up with the sender's clock.
            estTimePing = (float)(NetManager.PingInSeconds + NetManager.NetworkTime - info.timestamp); //Seconds from me to sender + Seconds from sender to oldest matching tick in their stream

            m_timeWaiting = (float)stream.ReceiveNext() + estTimePing;
            m_timeReported = (float)stream.ReceiveNext() + estTimePing;
            m_rotationDirection = (float)stream.ReceiveNext();
            m_seenAPlayer = (bool)stream.ReceiveNext();
            // The received speed goes through UpdateCurrentSpeedAndAudio, so remote audio follows
            // speed changes.
            UpdateCurrentSpeedAndAudio((float)stream.ReceiveNext());

            // Changed networking to not transmit the transform data, but the angle to rotate to, to save on data and prevent rotational lag at high speeds.
            m_LastNetworkAngle = (float)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Shared between threads: the main thread writes the fields before SignalReady, and ThreadFunc
    /// reads them on the worker.
    /// </summary>
    class SensorManagerWorkerThreadData
    {
        public SensorManagerWorkerThreadData(SensorManager sensorManager)
        {
            m_sensorManager = sensorManager;
        }

        public SensorManager m_sensorManager;
        public float m_dt;
        public bool m_sensorsActive;
    }
    AlvoVo.ThreadJobInstance m_threadJob;
    SensorManagerWorkerThreadData m_sensorManagerWorkerThreadData;
    string m_threadingName;


    /// <summary>
    /// Passed to the sensor manager; zero on both outputs makes sensing immediate.
    /// </summary>
    static void EstimateTimeUntilSensed(SensedObject sensedObject, out float timeUntilNoticed, out float timeUntilSensed)
    {
        //The camera isn't a guard, so instant reaction.
        timeUntilNoticed = 0.0f;
        timeUntilSensed = 0.0f;
    }

    /// <summary>
    /// Maps each reported object to the network time of its latest report.
    /// </summary>
    internal class ReportedObjects
    {
        Dictionary<GameObject, float> m_reportedObjects = new Dictionary<GameObject, float>();

        internal void Add(GameObject o)
        {
            // Re-adding overwrites the time and restarts the object's expiry window.
            m_reportedObjects[o] = (float)NetManager.NetworkTime;
        }

        /// <summary>
        /// Players expire after reportTimeOut seconds while other objects never do; with a timeout
        /// of 10 and a report at time 100, a player is still contained at 105 and not at 111, so it
        /// is reported again.
        /// </summary>
        internal bool Contains(GameObject o, float reportTimeOut)
        {
            bool contained = false;
            float timeReported;
            if (m_reportedObjects.TryGetValue(o, out timeReported))
            {
                PlayerControl isPlayer = MovingEntity.GetPlayer(o);
                if (isPlayer != null)
                {
                    contained = NetManager.NetworkTime - timeReported < reportTimeOut;
                }
                else
                {
                    contained = true;
                }
            }
            return contained;
        }

        internal void Remove(GameObject o)
        {
            m_reportedObjects.Remove(o);
        }
    }
}
