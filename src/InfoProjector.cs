/*
 * Draws a ground decal for each entity through a Unity Projector. A compute shader rebuilds the
 * decal's cookie texture to show health, a pulsing aggro ring and up to four direction indicators
 * pointing at entities involved in sight checks. Every enabled instance joins the static m_all
 * array. The first InfoProjectorUpdate call in a frame clears every instance's seen list and
 * refills them all by walking each entity's eye sensor through
 * ForEachPotentiallySensedObjectDelegate. Each call then advances its own timers, writes the
 * shader inputs into a ProjectorData, and dispatches the shader only when that data reports a
 * change. Awake must run before OnEnable, because OnEnable instantiates the prefab and binds the
 * render texture that Awake sets up.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Nothing in this class calls InfoProjectorUpdate; some other code must call it every frame for
/// the decal and the shared sensing lists to stay current.
/// </summary>
public class InfoProjector : MonoBehaviour {
    /// <summary>
    /// Can be null. Health reads then fall back to 1 in OnEnable and to 0 in InfoProjectorUpdate,
    /// and the projector stays disabled.
    /// </summary>
    private MovingEntity m_movingEntity;

    private PlayerControl m_playerControl;
    private AI m_ai;
    /// <summary>
    /// Decided once by the cast in Awake, so it does not change while the component lives.
    /// </summary>
    private bool IsPlayer { get { return m_playerControl != null; } }

    private GameObject m_projectorGO;
    private Projector m_projector;

    /// <summary>
    /// Width and height of the cookie render texture. The same value feeds the static dimensions
    /// sent to the shader.
    /// </summary>
    private const int m_cookieTextureSize = 1024;
    private ComputeShader m_computeShader;
    private int m_computeShaderKernel;

    /// <summary>
    /// Shared by all instances and loaded only by the first Awake, which is detected by this prefab
    /// still being null.
    /// </summary>
    private static GameObject m_infoProjectorPrefab;
    private static Texture m_circleTexture;
    private static Texture m_indicatorShortTexture;
    private static Texture m_indicatorShortThickTexture;
    private static Texture m_shadowTexture;

    private RenderTexture m_cookieTexture;

    /// <summary>
    /// Decaying aggro values that drop below this are snapped to exactly 0, so ProjectorData sees
    /// an exact zero and marks itself dirty.
    /// </summary>
    public const float kAgroCutoffSmoothing = 0.05f;
    private float m_agroCutoff = 0f;
    private const int kMaxNumSeeingUs = 4;
    /// <summary>
    /// Holds each entity to point an indicator at, paired with its 0..1 awareness value. Only the
    /// first m_numSeeingUs entries are valid.
    /// </summary>
    private KeyValuePair<InfoProjector, float>[] m_seeingUs = new KeyValuePair<InfoProjector, float>[kMaxNumSeeingUs];
    private int m_numSeeingUs = 0;
    /// <summary>
    /// Squared distance, so entities within 10 units get an indicator even when their awareness
    /// value is 0.
    /// </summary>
    private const float kMaxSqrDistToNoneSeenIndicator = 100f;
    private const float kTimeToShowPrevHealth = 1f;
    private const float kPrevHealthPulseRate = 0.2f;
    private const float kProjectorFadeOutTime = 5f;
    private float m_prevHealth01 = 0f;
    private float m_timeShowingPrevHealth = 0f;
    private float m_timeSincePrevHealthPulseChange = 0f;
    /// <summary>
    /// Starts at the full fade-out time, so the health display begins fully transparent until
    /// health changes or RequestDisplayHealth is called.
    /// </summary>
    private float m_timeSinceHealthChangeOrDisplayRequest = kProjectorFadeOutTime;
    private bool m_prevHealthOn = false;
    private ProjectorData m_projectorData = new ProjectorData();

    //colours for indicator lerping
    private static Vector3 IndicatorColourBegin = new Vector3(255f, 187f, 56f);
    private static Vector3 IndicatorColourEnd = new Vector3(252f, 33f, 0f);
    private static Vector3 IndicatorColourUnseen = new Vector3(227f, 194f, 147f);

    //colours for circle stuff
    private static Color CircleColourHidden = new Color(120f / 255f, 120f / 255f, 120f / 255f);
    private static Color HealthColourFullNormal = new Color(43f / 255f, 152f / 255f, 83f / 255f, 215f / 255f);
    private static Color HealthColourFlashNormal = new Color(228f / 255f, 109f / 255f, 144f / 255f, 1f);
    private static Color HealthColourLostNormal = new Color(62f / 255f, 19f / 255f, 28f / 255f, 140f / 255f);
    private static Color HealthColourFullHidden = new Color(41f / 255f, 102f / 255f, 50f / 255f, 1f);
    private static Color HealthColourFlashHidden = new Color(150f / 255f, 61f / 255f, 82f / 255f, 1f);
    private static Color HealthColourLostHidden = new Color(41f / 255f, 11f / 255f, 4f / 255f, 1f);
    private static Color HealthColourFullAI = new Color(152f / 255f, 26f / 255f, 84f / 255f, (85f / 255f));
    private static Color HealthColourFlashAI = new Color(1f, (79f / 255f), (131f / 255f), (110f / 255f));
    private static Color HealthColourLostAI = new Color(53f / 255f, 30f / 255f, 38f / 255f, (60f / 255f));

    //shadow stuff
    private Color m_shadowColour = new Color(0f, 0f, 0f, 100f / 255f);

    /// <summary>
    /// Resolves the owning entity, loads the shared assets once, and creates this instance's cookie
    /// texture and compute kernel handle.
    /// </summary>
    private void Awake() {
        m_movingEntity = MovingEntity.GetMovingEntity(this.gameObject, false);
        m_ai = m_movingEntity as AI;
        m_playerControl = m_movingEntity as PlayerControl;

        if (m_infoProjectorPrefab == null) {
            m_infoProjectorPrefab = Resources.Load<GameObject>("Prefabs/InfoProjector");
            m_circleTexture = Resources.Load<Texture>("Materials/Textures/InfoProjectorCircle");
            m_indicatorShortTexture = Resources.Load<Texture>("Materials/Textures/InfoProjectorIndicator_Short");
            m_indicatorShortThickTexture = Resources.Load<Texture>("Materials/Textures/InfoProjectorIndicator_Short_Thick");
            m_shadowTexture = Resources.Load<Texture>("Materials/Textures/InfoProjectorShadow");
        }

        // The texture lives from Awake to OnDestroy, so it survives disable and enable cycles.
        // enableRandomWrite is set so the compute kernel can write into it.
        m_cookieTexture = new RenderTexture(m_cookieTextureSize, m_cookieTextureSize, 0);
        m_cookieTexture.isPowerOfTwo = true;
        m_cookieTexture.filterMode = FilterMode.Bilinear;
        m_cookieTexture.generateMips = false;
        m_cookieTexture.enableRandomWrite = true;
        m_cookieTexture.anisoLevel = 16;
        m_cookieTexture.hideFlags = HideFlags.DontSave;
        m_cookieTexture.wrapMode = TextureWrapMode.Clamp;
        m_cookieTexture.Create();

        // Static, and overwritten by every Awake with the same 1024 values.
        m_outputTextureDimensions[0] = m_cookieTexture.width;
        m_outputTextureDimensions[1] = m_cookieTexture.height;

        m_computeShader = Resources.Load<ComputeShader>("ComputeShaders/InfoProjectorCookieCompute");
        m_computeShaderKernel = m_computeShader.FindKernel("InfoProjectorCookieCompute");
    }

    private void OnEnable() {
        // A fresh projector object is created on every enable and destroyed on every disable. It
        // sits 0.5 units above the entity and is pitched 90 degrees so it points down.
        m_projectorGO = GameObject.Instantiate<GameObject>(m_infoProjectorPrefab);
        m_projectorGO.name = "InfoProjector";
        m_projectorGO.transform.parent = this.gameObject.transform;
        m_projectorGO.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        m_projectorGO.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        m_projectorGO.transform.localScale = Vector3.one;

        m_projector = m_projectorGO.GetComponent<Projector>();
        // A mask of -1 ignores every layer, so nothing is drawn until the first dirty update sets
        // the real mask.
        m_projector.ignoreLayers = -1;

        // Gives this projector its own material copy, so binding this instance's cookie does not
        // change other projectors. OnDisable destroys the copy.
        m_projector.material = GameObject.Instantiate<Material>(m_projector.material);
        m_projector.material.SetTexture("_ShadowTex", m_cookieTexture);

        Helpers.AddToArray<InfoProjector>(ref m_all, this);

        // Seeds previous health to the current value, so enabling does not start a health-loss
        // flash.
        m_prevHealth01 = m_movingEntity != null ? m_movingEntity.GetHealthComponent().GetHealth01() : 1f;
    }
    /// <summary>
    /// Only clears the lockout. The projector comes back on the next InfoProjectorUpdate, when
    /// data.enabled turning true marks the data dirty.
    /// </summary>
    public void EnableProjector() {
        m_lockout = false;
    }

    /// <summary>
    /// Hides the projector at once. Setting data.enabled to false also ensures that a later
    /// re-enable registers as a change.
    /// </summary>
    public void DisableProjector() {
        m_lockout = true;
        if (m_projector != null) {
            m_projector.enabled = false;
        }

        if (m_projectorData != null) {
            m_projectorData.enabled = false;
        }
    }

    /// <summary>
    /// Leaves m_all first so the shared sensing pass stops touching this instance, then clears
    /// references to other projectors so none are kept.
    /// </summary>
    private void OnDisable() {
        Helpers.RemoveFromArrayQuick<InfoProjector>(ref m_all, this);

        Object.Destroy(m_projector.material);

        if (m_projectorGO != null) {
            Object.Destroy(m_projectorGO);
            m_projectorGO = null;
        }

        for (int i = 0; i < kMaxNumSeeingUs; ++i) {
            m_seeingUs[i] = new KeyValuePair<InfoProjector,float>(null, 0f);
        }
        m_numSeeingUs = 0;
    }

    private void OnDestroy() {
        if (m_cookieTexture != null) {
            Object.Destroy(m_cookieTexture);
            m_cookieTexture = null;
        }
    }

    /// <summary>
    /// Only resets the count. Old entries are overwritten before they are read again.
    /// </summary>
    private void ClearBeingSeen() {
        m_numSeeingUs = 0;
    }

    /// <summary>
    /// Records another projector to show an indicator for. The awareness value is the clamped mean
    /// of the two lerp values. When all four slots are full, the first slot whose occupant is
    /// farther away is replaced. With prioritiseOnLerpVal, that occupant is replaced only if its
    /// value is not higher.
    /// </summary>
    public void AddBeingSeen(InfoProjector seeingUs, float noticedLerpVal, float sensedLerpVal, bool prioritiseOnLerpVal = false) {
        Vector3 myPos = this.transform.position;

        Vector3 toOtherPos = (seeingUs.transform.position - myPos);
        float sqrDist = toOtherPos.sqrMagnitude;

        // Example: noticed 0.6 and sensed 0.2 give 0.4. Entities with 0 are kept only inside the
        // 10 unit radius.
        float val = Mathf.Clamp01((noticedLerpVal + sensedLerpVal) / 2f);
        if (val > 0f || sqrDist < kMaxSqrDistToNoneSeenIndicator) {
            if (m_numSeeingUs < kMaxNumSeeingUs) {
                m_seeingUs[m_numSeeingUs++] = new KeyValuePair<InfoProjector, float>(seeingUs, val);
            } else {
                //prioritise
                for (int i = 0; i < kMaxNumSeeingUs; ++i) {
                    // Safe to dereference here, because this branch runs only when all four slots
                    // hold entries written this frame.
                    float otherSqrDist = (m_seeingUs[i].Key.transform.position - myPos).sqrMagnitude;
                    if (sqrDist < otherSqrDist) {
                        if (!prioritiseOnLerpVal || val >= m_seeingUs[i].Value) {
                            m_seeingUs[i] = new KeyValuePair<InfoProjector, float>(seeingUs, val);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Restarts the fade timer, so the health display shows at full alpha and then fades over
    /// kProjectorFadeOutTime.
    /// </summary>
    public void RequestDisplayHealth() {
        m_timeSinceHealthChangeOrDisplayRequest = 0f;
    }

    private static int[] m_outputTextureDimensions = new int[2];
    /// <summary>
    /// Frame number of the last shared sensing pass. It makes the pass run once per frame, however
    /// many instances update.
    /// </summary>
    private static int lastFrameUpdate = -1;
    private static InfoProjector[] m_all = new InfoProjector[0];

    /// <summary>
    /// Built once, so every sensor walk reuses the same delegate instance instead of creating one
    /// per call.
    /// </summary>
    private static SensorManager.ForEachPotentiallySensedObjectDelegate m_forEachPotentiallySensedObjectDelegate = new SensorManager.ForEachPotentiallySensedObjectDelegate(ForEachPotentiallySensedObjectDelegate);
    /// <summary>
    /// Called for each object a vision sensor might see. The sensor's IgnoreObject gives the seeing
    /// side and the sensed object's target gives the seen side. It returns true for every object.
    /// </summary>
    private static bool ForEachPotentiallySensedObjectDelegate(Sensor sensor, SensedObject sensed, SensorData.RealSensorData realSensorData) {
        VisionSenseTarget seeingUs = ((VisionSensor)sensor).IgnoreObject;
        VisionSenseTarget beingSeen = sensed.visionSenseTarget;

        if (seeingUs != null && beingSeen != null) {
            MovingEntity seeingUsME = seeingUs.GetMovingEntity();
            MovingEntity beingSeenME = beingSeen.GetMovingEntity();

            if (seeingUsME != null && beingSeenME != null) {
                float noticedLerpVal = realSensorData.noticedLerpVal;
                float sensedLerpVal = realSensorData.sensedLerpVal;

                // The variable named seeingUsInfoProjector holds the sensed entity's projector,
                // and beingSeenInfoProjector holds the sensor owner's projector. The check and
                // both adds below use them in that order.
                InfoProjector seeingUsInfoProjector = beingSeenME.InfoProjector;
                InfoProjector beingSeenInfoProjector = seeingUsME.InfoProjector;

                // Passes only when the sensed side is a player and the sensor side is not. Both
                // projectors then record each other with the same lerp values.
                if (InfoProjector.ShouldShowSensing(seeingUsInfoProjector, beingSeenInfoProjector)) {
                    beingSeenInfoProjector.AddBeingSeen(seeingUsInfoProjector, noticedLerpVal, sensedLerpVal);
                    seeingUsInfoProjector.AddBeingSeen(beingSeenInfoProjector, noticedLerpVal, sensedLerpVal);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Set by DisableProjector, cleared by EnableProjector. It keeps the decal hidden whatever the
    /// entity's state.
    /// </summary>
    private bool m_lockout = false;

    /// <summary>
    /// True only for a player sensed by a non-player. It returns false if the player is dead, and
    /// also if an AINPC sensor finds the player Shielded.
    /// </summary>
    private static bool ShouldShowSensing(InfoProjector sensedInfoProjector, InfoProjector sensorInfoProjector) {
        if (sensedInfoProjector.IsPlayer && !sensorInfoProjector.IsPlayer) {
            // A sensor with no entity counts as showable.
            if (sensorInfoProjector.m_movingEntity == null) {
                return true;
            }

            AINPC sensorAINPC = sensorInfoProjector.m_movingEntity as AINPC;
            PlayerControl sensedPlayer = sensedInfoProjector.m_movingEntity as PlayerControl;
            if (sensorAINPC != null) {
                if (sensedPlayer != null) {
                    if (sensedPlayer.GetExposedStatus(sensorInfoProjector.m_movingEntity, false) == PlayerControl.ExposedStatus.Shielded || sensedPlayer.GetHealthComponent().Dead()) {
                        return false;
                    }
                }
                return true;
            } else {
                // For a non-AINPC sensor only death hides the pairing. Shielded status is checked
                // only against AINPC sensors.
                if(sensedPlayer != null && sensedPlayer.GetHealthComponent().Dead()) {
                    return false;
                }
                
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Speed of the aggro pulse in units per second. Its sign flips at 0 and 1, so at 2 a rise from
    /// 0 to 1 takes 0.5 s and a full cycle takes 1 s.
    /// </summary>
    public float m_agroCutOffPulseRate = 2f;
    /// <summary>
    /// Runs the shared sensing pass if this is the first call this frame. It then updates aggro,
    /// health-flash and fade timers, fills ProjectorData, and redraws the cookie only if any input
    /// moved past its threshold.
    /// </summary>
    public void InfoProjectorUpdate() {
        // A paused frame returns before the sensing pass, so seen lists and timers stay frozen.
        if (Time.deltaTime == 0) {
            return;
        }

        int frameCount = Time.frameCount;
        // Every instance's list is cleared before any sensor walk, so pairs added for later
        // instances in the loop are not wiped.
        if (frameCount != lastFrameUpdate) {
            for (int i = 0, len = m_all.Length; i < len; ++i) {
                m_all[i].ClearBeingSeen();

                if (m_all[i].m_movingEntity != null) {
                    const bool forceGetAll = true;
                    m_all[i].m_movingEntity.Senses.ForEachPotentiallySensedObjectForSensor(Sensor.SensorType.Eyes, forceGetAll, m_forEachPotentiallySensedObjectDelegate);
                }
            }

            lastFrameUpdate = frameCount;
        }

        float dt = Time.deltaTime;
        // A non-player with no indicators updates on one frame in three, chosen by its round-robin
        // number. Its dt is tripled so fades keep the same speed.
        if (!IsPlayer && m_numSeeingUs == 0) {
            //save CPU by not updating every frame, but still make sure it gets faded out
            if (frameCount % 3 == ((m_ai != null ? m_ai.AIRoundRobinNumber : 0) % 3)) {
                dt *= 3f;
            } else {
                return;
            }
        }

        // Players never show the aggro ring. Instead they gain zero-value indicators for living AI
        // on their own layer.
        if (IsPlayer) {
            m_agroCutoff = 0f;

            // AddBeingSeen checks capacity itself. It keeps only AI within 10 units, since their
            // value is 0, and once the slots are full they displace only other zero-value entries.
            if (m_numSeeingUs < kMaxNumSeeingUs) {
                for (int i = 0, len = m_all.Length; i < len; ++i) {
                    if (m_all[i].gameObject.layer == this.gameObject.layer && m_all[i].m_ai != null && m_all[i].m_ai.GetHealthComponent().Alive()) {
                        bool found = false;
                        for (int j = 0; j < m_numSeeingUs; ++j) {
                            if (m_seeingUs[j].Key == m_all[i]) {
                                found = true;
                                break;
                            }
                        }
                        if (!found) {
                            AddBeingSeen(m_all[i], 0f, 0f, true);
                        }
                    }
                }
            }
        } else {
            // While aggro, the cutoff swings between 0 and 1 and is clamped at each end as the
            // direction flips.
            if (m_ai != null && m_ai.stateOfMind == AIBehaviour.StateOfMind.Agro) {
                m_agroCutoff += m_agroCutOffPulseRate * dt;
                if (m_agroCutOffPulseRate > 0f && m_agroCutoff >= 1f) {
                    m_agroCutOffPulseRate = -m_agroCutOffPulseRate;
                    m_agroCutoff = 1f;
                } else if (m_agroCutOffPulseRate < 0f && m_agroCutoff <= 0f) {
                    m_agroCutOffPulseRate = -m_agroCutOffPulseRate;
                    m_agroCutoff = 0f;
                }
            } else {
                // Decays by a fixed factor per update, not scaled by dt. From 1 it takes about 59
                // updates to fall under 0.05 and snap to 0.
                m_agroCutoff = 0.95f * m_agroCutoff;
                if (m_agroCutoff < kAgroCutoffSmoothing) {
                    m_agroCutoff = 0.0f;
                }
            }
        }
        
        Vector3 projectorPos = this.transform.position;
        Vector3 projectorForward = this.transform.forward;
        Vector3 projectorRight = this.transform.right;
        Vector3 flatForward = projectorForward;
        Vector3 flatRight = projectorRight;
        // If either axis cannot be flattened, no indicators are drawn this update.
        bool canCalcIndicatorAngles = CameraHelpers.FlattenNormaliseVectorInY(ref flatForward) && CameraHelpers.FlattenNormaliseVectorInY(ref flatRight);
        int numIndicators = canCalcIndicatorAngles ? m_numSeeingUs : 0;

        float health01 = m_movingEntity != null ? m_movingEntity.GetHealthComponent().GetHealth01() : 0f;
        // While health is steady the flash timers reset and the fade timer runs. While it differs
        // from m_prevHealth01, the old value blinks every 0.2 s for up to 1 s and then catches up.
        if (health01 == m_prevHealth01) {
            m_timeShowingPrevHealth = 0f;
            m_timeSincePrevHealthPulseChange = 0f;
            m_timeSinceHealthChangeOrDisplayRequest += dt;
            m_prevHealthOn = true;
        } else {
            // These timers reset only once health matches m_prevHealth01 again, so continuous
            // damage still ends the blink after 1 s.
            m_timeShowingPrevHealth += dt;
            m_timeSincePrevHealthPulseChange += dt;

            if (m_timeShowingPrevHealth >= kTimeToShowPrevHealth) {
                m_prevHealth01 = health01;
            } else if (m_timeSincePrevHealthPulseChange >= kPrevHealthPulseRate) {
                m_timeSincePrevHealthPulseChange = 0f;
                m_prevHealthOn = !m_prevHealthOn;
            }
            m_timeSinceHealthChangeOrDisplayRequest = 0f;
        }

        // Shows only if not locked out and the entity exists, is enabled and alive. Players inside
        // a vent interaction are hidden too.
        if (!m_lockout && m_movingEntity != null && m_movingEntity.enabled && m_movingEntity.GetHealthComponent().Alive()) {
            if (!IsPlayer || (m_playerControl.m_VentPlayerControl.VentInteractionActive == false)) {
                m_projectorData.enabled = true;

                // Starts from ignoring every layer and clears the bits of the returned mask, so
                // only those layers receive the decal.
                int ignoreLayers = -1;
                ignoreLayers &= ~IMultiFloorLayerHelpers.GetObjectAndFloorThisAndUnderLayerMask(m_movingEntity);
                m_projectorData.ignoreLayers = ignoreLayers;
                m_projectorData.agroCutoff = m_agroCutoff;
                m_projectorData.currHealthCutoff = health01;
                // When the blink is off, previous equals current health, so the lost-health band
                // disappears for that phase.
                m_projectorData.prevHealthCutoff = m_prevHealthOn ? m_prevHealth01 : health01;
                m_projectorData.numIndicators = numIndicators;

                // Each indicator gets an angle around the entity and four colour floats.
                for (int i = 0; i < numIndicators; ++i) {
                    Vector3 seeingPos = m_seeingUs[i].Key.transform.position;

                    Vector3 toSeeingPos = (seeingPos - projectorPos).normalized;
                    if (CameraHelpers.FlattenNormaliseVectorInY(ref toSeeingPos)) {
                        // acos of the dot product gives the unsigned angle from flat forward,
                        // 0..PI.
                        float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(toSeeingPos, flatForward), -1f, 1f));
                        if (Vector3.Dot(toSeeingPos, flatRight) > 0) {
                            // This equals 2PI minus the angle, mapping the right half to PI..2PI.
                            // Example: a target straight right gives PI/2 from acos, then 3PI/2. A
                            // target straight left stays PI/2.
                            angle = Mathf.PI + (Mathf.PI - angle);
                        }
                        m_projectorData.SetIndicatorAngle(i, angle);
                    } else {
                        m_projectorData.SetIndicatorAngle(i, 0f);
                    }

                    // Four floats per indicator, so indices 0..15 cover the four slots.
                    int col = (i * 4);
                    // Zero-value entries use the fixed unseen colour. Their alpha below is also 0.
                    if (m_seeingUs[i].Value == 0f) {
                        m_projectorData.SetIndicatorColour(col + 0, IndicatorColourUnseen.x / 255f);
                        m_projectorData.SetIndicatorColour(col + 1, IndicatorColourUnseen.y / 255f);
                        m_projectorData.SetIndicatorColour(col + 2, IndicatorColourUnseen.z / 255f);
                    } else {
                        // Example: a value of 0.5 gives (253.5, 110, 28) before dividing by 255.
                        Vector3 indicatorColVec = Vector3.Lerp(IndicatorColourBegin, IndicatorColourEnd, m_seeingUs[i].Value);
                        m_projectorData.SetIndicatorColour(col + 0, indicatorColVec.x / 255f);
                        m_projectorData.SetIndicatorColour(col + 1, indicatorColVec.y / 255f);
                        m_projectorData.SetIndicatorColour(col + 2, indicatorColVec.z / 255f);
                    }

                    // The alpha channel carries the raw awareness value.
                    m_projectorData.SetIndicatorColour(col + 3, m_seeingUs[i].Value);
                }

                // Linear fade over 5 s. Example: 2 s after the last change or request gives 1 -
                // 2/5 = 0.6.
                float projectorAliveLerpVal = Mathf.Clamp01(1f - (m_timeSinceHealthChangeOrDisplayRequest / kProjectorFadeOutTime));

                if (IsPlayer) {
                    bool isHidden = !m_movingEntity.IsVisible();
                    // A hidden player gets the grey circle. Otherwise the entity's vision cone
                    // colour is used, with alpha forced to 1 before the fade scales it.
                    Color visionConeColour = isHidden ? CircleColourHidden : m_movingEntity.GetVisionConeColour();
                    visionConeColour.a = 1f;
                    m_projectorData.SetCircleColour((int)ECol.R, visionConeColour.r);
                    m_projectorData.SetCircleColour((int)ECol.G, visionConeColour.g);
                    m_projectorData.SetCircleColour((int)ECol.B, visionConeColour.b);
                    m_projectorData.SetCircleColour((int)ECol.A, visionConeColour.a * projectorAliveLerpVal);

                    // Each health colour index combines a colour slot (Full, Flash or Lost) with a
                    // channel by bitwise OR, within the 12-float array.
                    if (isHidden) {
                        m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.R, HealthColourFullHidden.r);
                        m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.G, HealthColourFullHidden.g);
                        m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.B, HealthColourFullHidden.b);
                        m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.A, HealthColourFullHidden.a * projectorAliveLerpVal);

                        m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.R, HealthColourFlashHidden.r);
                        m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.G, HealthColourFlashHidden.g);
                        m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.B, HealthColourFlashHidden.b);
                        m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.A, HealthColourFlashHidden.a * projectorAliveLerpVal);

                        m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.R, HealthColourLostHidden.r);
                        m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.G, HealthColourLostHidden.g);
                        m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.B, HealthColourLostHidden.b);
                        m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.A, HealthColourLostHidden.a * projectorAliveLerpVal);
                    } else {
                        m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.R, HealthColourFullNormal.r);
                        m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.G, HealthColourFullNormal.g);
                        m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.B, HealthColourFullNormal.b);
                        m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.A, HealthColourFullNormal.a * projectorAliveLerpVal);

                        m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.R, HealthColourFlashNormal.r);
                        m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.G, HealthColourFlashNormal.g);
                        m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.B, HealthColourFlashNormal.b);
                        m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.A, HealthColourFlashNormal.a * projectorAliveLerpVal);

                        m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.R, HealthColourLostNormal.r);
                        m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.G, HealthColourLostNormal.g);
                        m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.B, HealthColourLostNormal.b);
                        m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.A, HealthColourLostNormal.a * projectorAliveLerpVal);
                    }
                } else {
                    // AI never shows the circle, so all four channels are zeroed.
                    m_projectorData.SetCircleColour((int)ECol.R, 0f);
                    m_projectorData.SetCircleColour((int)ECol.G, 0f);
                    m_projectorData.SetCircleColour((int)ECol.B, 0f);
                    m_projectorData.SetCircleColour((int)ECol.A, 0f);

                    m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.R, HealthColourFullAI.r);
                    m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.G, HealthColourFullAI.g);
                    m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.B, HealthColourFullAI.b);
                    m_projectorData.SetHealthColour((int)EColour.Full | (int)ECol.A, HealthColourFullAI.a * projectorAliveLerpVal);

                    m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.R, HealthColourFlashAI.r);
                    m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.G, HealthColourFlashAI.g);
                    m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.B, HealthColourFlashAI.b);
                    m_projectorData.SetHealthColour((int)EColour.Flash | (int)ECol.A, HealthColourFlashAI.a * projectorAliveLerpVal);

                    m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.R, HealthColourLostAI.r);
                    m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.G, HealthColourLostAI.g);
                    m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.B, HealthColourLostAI.b);
                    m_projectorData.SetHealthColour((int)EColour.Lost | (int)ECol.A, HealthColourLostAI.a * projectorAliveLerpVal);
                }

                Color agroColour = new Color(1f, 0f, 0f, kPrevHealthPulseRate);
                m_projectorData.SetAgroColour((int)ECol.R, agroColour.r);
                m_projectorData.SetAgroColour((int)ECol.G, agroColour.g);
                m_projectorData.SetAgroColour((int)ECol.B, agroColour.b);
                m_projectorData.SetAgroColour((int)ECol.A, agroColour.a);

                // Both colours are constant, so after the first write these setters mark nothing
                // dirty.
                m_projectorData.SetShadowColour((int)ECol.R, m_shadowColour.r);
                m_projectorData.SetShadowColour((int)ECol.G, m_shadowColour.g);
                m_projectorData.SetShadowColour((int)ECol.B, m_shadowColour.b);
                m_projectorData.SetShadowColour((int)ECol.A, m_shadowColour.a);
            } else {
                m_projectorData.enabled = false;
            }
        } else {
            m_projectorData.enabled = false;
        }

        // The shader runs and the projector toggles only when some input changed past its
        // threshold. Otherwise the existing cookie texture is reused.
        if (m_projectorData.dirty) {
            m_projector.enabled = m_projectorData.enabled;

            if (m_projectorData.enabled) {
                // The layer mask is copied only while enabled, so a hidden projector keeps its
                // last mask.
                m_projector.ignoreLayers = m_projectorData.ignoreLayers;

                m_computeShader.SetTexture(m_computeShaderKernel, "circleTexture", m_circleTexture);
                m_computeShader.SetTexture(m_computeShaderKernel, "indicatorShortTexture", m_indicatorShortTexture);
                m_computeShader.SetTexture(m_computeShaderKernel, "indicatorShortThickTexture", m_indicatorShortThickTexture);
                m_computeShader.SetTexture(m_computeShaderKernel, "outputTexture", m_cookieTexture);
                m_computeShader.SetInts("outputTextureDimensions", m_outputTextureDimensions);
                m_computeShader.SetTexture(m_computeShaderKernel, "shadowTexture", m_shadowTexture);

                // The shader receives the inverted value, 1 minus the cutoff.
                m_computeShader.SetFloat("agroCutoff", 1f - m_projectorData.agroCutoff);
                m_computeShader.SetFloat("currHealthCutoff", m_projectorData.currHealthCutoff);
                m_computeShader.SetFloat("prevHealthCutoff", m_projectorData.prevHealthCutoff);
                m_computeShader.SetInt("numIndicators", m_projectorData.numIndicators);

                m_computeShader.SetFloats("indicatorAngles", m_projectorData.indicatorAngles);
                m_computeShader.SetFloats("circleColour", m_projectorData.circleColour);
                m_computeShader.SetFloats("healthColours", m_projectorData.healthColours);
                m_computeShader.SetFloats("indicatorColours", m_projectorData.indicatorColours);
                m_computeShader.SetFloats("agroColour", m_projectorData.agroColour);
                m_computeShader.SetFloats("shadowColour", m_projectorData.shadowColour);

                // The group count is fixed at 128 by 128 and is not derived from the output
                // dimensions.
                m_computeShader.Dispatch(m_computeShaderKernel, 128, 128, 1);
            }

            // Cleared after the dispatch, so changes made during the next update are detected
            // afresh.
            m_projectorData.UnsetDirtyFlag();
        }
    }

    /// <summary>
    /// Holds the last values sent to the shader and sets a dirty flag only when a new value differs
    /// enough, so redraws are skipped when nothing visible changed.
    /// </summary>
    private class ProjectorData {
        private bool m_dirty = false;
        public bool dirty { get { return m_dirty; } }
        public void UnsetDirtyFlag() {
            m_dirty = false;
        }
        private void SetDirty() {
            m_dirty = true;
        }

        /// <summary>
        /// Integer and bool properties mark dirty on any change. Float properties use a 0.01
        /// threshold.
        /// </summary>
        private bool m_enabled = false;
        public bool enabled {
            get { return m_enabled; }
            set {
                if (value != m_enabled) {
                    m_enabled = value;
                    SetDirty();
                }
            }
        }

        private int m_ignoreLayers = 0;
        public int ignoreLayers {
            get { return m_ignoreLayers; }
            set {
                if (value != m_ignoreLayers) {
                    m_ignoreLayers = value;
                    SetDirty();
                }
            }
        }

        private float m_agroCutoff = 0f;
        public float agroCutoff {
            get { return m_agroCutoff; }
            set {
                // Small moves are ignored unless they land exactly on 0 or 1. Example: 0.995 to
                // 1.0 differs by only 0.005 but is still written and marks dirty.
                if (Mathf.Abs(value - m_agroCutoff) > 0.01f) {
                    m_agroCutoff = value;
                    SetDirty();
                } else {
                    if (value == 0f && m_agroCutoff != 0f) {
                        m_agroCutoff = value;
                        SetDirty();
                    } else if (value == 1f && m_agroCutoff != 1f) {
                        m_agroCutoff = value;
                        SetDirty();
                    }
                }
            }
        }

        private float m_currHealthCutoff = 0f;
        public float currHealthCutoff {
            get { return m_currHealthCutoff; }
            set {
                if (Mathf.Abs(value - m_currHealthCutoff) > 0.01f) {
                    m_currHealthCutoff = value;
                    SetDirty();
                } else {
                    if (value == 0f && m_currHealthCutoff != 0f) {
                        m_currHealthCutoff = value;
                        SetDirty();
                    } else if (value == 1f && m_currHealthCutoff != 1f) {
                        m_currHealthCutoff = value;
                        SetDirty();
                    }
                }
            }
        }

        private float m_prevHealthCutoff = 0f;
        public float prevHealthCutoff {
            get { return m_prevHealthCutoff; }
            set {
                if (Mathf.Abs(value - m_prevHealthCutoff) > 0.01f) {
                    m_prevHealthCutoff = value;
                    SetDirty();
                } else {
                    if (value == 0f && m_prevHealthCutoff != 0f) {
                        m_prevHealthCutoff = value;
                        SetDirty();
                    } else if (value == 1f && m_prevHealthCutoff != 1f) {
                        m_prevHealthCutoff = value;
                        SetDirty();
                    }
                }
            }
        }

        private int m_numIndicators = 0;
        public int numIndicators {
            get { return m_numIndicators; }
            set {
                if (value != m_numIndicators) {
                    m_numIndicators = value;
                    SetDirty();
                }
            }
        }

        private float[] m_indicatorAngles = new float[4];
        public float[] indicatorAngles { get { return m_indicatorAngles; } }
        /// <summary>
        /// Angles outside the 0.01 threshold update. Other small changes are dropped, even onto
        /// exact endpoints.
        /// </summary>
        public void SetIndicatorAngle(int i, float value) {
            if (Mathf.Abs(value - m_indicatorAngles[i]) > 0.01f) {
                m_indicatorAngles[i] = value;
                SetDirty();
            }
        }

        private float[] m_circleColour = new float[4];
        public float[] circleColour { get { return m_circleColour; } }
        /// <summary>
        /// The colour setters below snap only to an exact 0, not to 1, so fading out to zero alpha
        /// is always sent.
        /// </summary>
        public void SetCircleColour(int i, float value) {
            if (Mathf.Abs(value - m_circleColour[i]) > 0.01f) {
                m_circleColour[i] = value;
                SetDirty();
            } else {
                if (value == 0f && m_circleColour[i] != 0f) {
                    m_circleColour[i] = value;
                    SetDirty();
                }
            }
        }

        private float[] m_healthColours = new float[12];
        public float[] healthColours { get { return m_healthColours; } }
        public void SetHealthColour(int i, float value) {
            if (Mathf.Abs(value - m_healthColours[i]) > 0.01f) {
                m_healthColours[i] = value;
                SetDirty();
            } else {
                if (value == 0f && m_healthColours[i] != 0f) {
                    m_healthColours[i] = value;
                    SetDirty();
                }
            }
        }

        private float[] m_indicatorColours = new float[16];
        public float[] indicatorColours { get { return m_indicatorColours; } }
        public void SetIndicatorColour(int i, float value) {
            if (Mathf.Abs(value - m_indicatorColours[i]) > 0.01f) {
                m_indicatorColours[i] = value;
                SetDirty();
            } else {
                if (value == 0f && m_indicatorColours[i] != 0f) {
                    m_indicatorColours[i] = value;
                    SetDirty();
                }
            }
        }

        private float[] m_agroColour = new float[4];
        public float[] agroColour { get { return m_agroColour; } }
        public void SetAgroColour(int i, float value) {
            if (Mathf.Abs(value - m_agroColour[i]) > 0.01f) {
                m_agroColour[i] = value;
                SetDirty();
            } else {
                if (value == 0f && m_agroColour[i] != 0f) {
                    m_agroColour[i] = value;
                    SetDirty();
                }
            }
        }

        private float[] m_shadowColour = new float[4];
        public float[] shadowColour { get { return m_shadowColour; } }
        public void SetShadowColour(int i, float value) {
            if (Mathf.Abs(value - m_shadowColour[i]) > 0.01f) {
                m_shadowColour[i] = value;
                SetDirty();
            } else {
                if (value == 0f && m_shadowColour[i] != 0f) {
                    m_shadowColour[i] = value;
                    SetDirty();
                }
            }
        }
    }
}
