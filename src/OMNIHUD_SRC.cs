/*
 * Chooses and shows HUD objective markers, and draws screen-edge indicators through an
 * immediate-mode GUI pass. ObjectiveMarkerControl rebuilds four marker slots on each update: the
 * current objective, a placeholder slot, and the two nearest uncompleted objectives not already
 * shown. It keeps them in a cache and feeds that cache to its UI_ObjectiveHUDMarker components.
 * OffScreenIndicator and Perkulator register with OnGUIOverlord while enabled, and its OnGUI calls
 * their DoSomeGUI once for each GUI event. The static DrawOffScreenIndicator projects a world
 * point, clamps off-screen points to the camera edge, sizes and fades the icon by distance using
 * tuneables that LevelData can overwrite, and draws an optional arrow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs once per update through DUOUpdate. Markers are refreshed from the cached last-frame data,
/// which is only replaced when the set of shown objectives or their locations changes.
/// </summary>
public class ObjectiveMarkerControl : GenericDeterministicUpdateObject
{
    /// <summary>
    /// Slot 0 holds the current objective, slot 1 never carries an objective, and slots 2 and 3
    /// hold the nearest unassigned objectives. Slot 1 is flagged only when there is no current
    /// objective. m_allHUDMarkers is indexed up to this count, so it needs at least four entries.
    /// </summary>
    private const int m_numberOfMarkers = 4;

    public UI_ObjectiveHUDMarker[] m_allHUDMarkers;

    /// <summary>
    /// While this stays Invalid, DUOUpdate returns before doing any work.
    /// </summary>
    public UserManager.PlayerNumber PlayerNumber = UserManager.PlayerNumber.Invalid;

    private UserManager m_userManager;
    private WaypointManager m_waypointManager;
    private PlayerScoreTracking m_playerScoreTracking;

    private MissionDB m_missionDB;
    private MissionDB.MissionData m_missionData;

    /// <summary>
    /// This is the cache that is actually shown. It is overwritten with CopyFrom from the
    /// this-frame data only when DUOUpdate decides something changed.
    /// </summary>
    private UI_ObjectiveHUDMarker.ObjectiveMarkerData[] m_markerDataLastFrame;
    /// <summary>
    /// Scratch data rebuilt on every update. Both arrays hold the same four instances from Awake
    /// for the component's lifetime, and those instances are refilled in place rather than
    /// replaced.
    /// </summary>
    private UI_ObjectiveHUDMarker.ObjectiveMarkerData[] m_markerDataThisFrame;
    /// <summary>
    /// Lets DUOUpdate notice the frame on which the current objective becomes null.
    /// </summary>
    private Objective m_currentObjectiveLastFrame;

    public override bool DoFixedUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoLateUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoUpdate
    {
        get
        {
            // Only the per-frame DUOUpdate is wanted. The fixed and late passes are switched off
            // above.
            return true;
        }
    }

    /// <summary>
    /// Selects which HUDGlobal getter supplies the slot-0 objective: the remote player's current
    /// objective or the local one.
    /// </summary>
    public bool ShowRemotePlayerObjectives
    {
        get;
        set;
    }

    /// <summary>
    /// The managers are cast from GameLogic and PersistentScripts here. DUOUpdate does nothing
    /// while any of them is null.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_userManager = UserManager.Instance;
        m_waypointManager = (WaypointManager)GameLogic.WaypointManager;
        m_playerScoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;

        m_markerDataLastFrame = new UI_ObjectiveHUDMarker.ObjectiveMarkerData[m_numberOfMarkers];
        m_markerDataThisFrame = new UI_ObjectiveHUDMarker.ObjectiveMarkerData[m_numberOfMarkers];
        for (int i = 0; i < m_numberOfMarkers; i++)
        {
            m_markerDataLastFrame[i] = new UI_ObjectiveHUDMarker.ObjectiveMarkerData();
            m_markerDataThisFrame[i] = new UI_ObjectiveHUDMarker.ObjectiveMarkerData();
        }
    }

    /// <summary>
    /// Mission data is looked up by the loaded scene's name. It stays null when there is no
    /// Bootstrap, no mission DB, or no entry for the scene, and GetObjectiveIcon then returns null
    /// for every objective.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        var bootstrap = Bootstrap.Instance;
        if (bootstrap != null)
            m_missionDB = bootstrap.missionDB;

        if (m_missionDB != null)
        {
            var curSceneName = Helpers.GetLoadedSceneName();
            m_missionData = m_missionDB.GetMissionData(curSceneName);
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // An early return leaves every marker's active state and cached data as the last completed
        // update left them.
        if (m_userManager == null || m_waypointManager == null || m_playerScoreTracking == null ||
            PlayerNumber == UserManager.PlayerNumber.Invalid)
            return;

        // If the player is missing, has no GameObject or is dead, nothing is updated and the
        // markers stay as they were.
        var player = m_userManager.GetPlayer(PlayerNumber, true);

        if (player == null || player.PlayerGO == null || player.Health.Dead())
            return;

        PlayerScoreTracking.ObjectiveType objectiveType;
        int objectiveIndex;
        Objective objective;

        if (ShowRemotePlayerObjectives)
        {
            m_userManager.HUDGlobal.GetRemotePlayerCurrentObjective(out objectiveType, out objectiveIndex, out objective);
        }
        else
        {
            m_userManager.HUDGlobal.GetCurrentObjective(out objectiveType, out objectiveIndex, out objective, true);
        }

        // Every locker slot is told the current objective, including when it is null.
        foreach (var lockerSlot in InventoryDropsBag.m_all)
            lockerSlot.UpdateMostImportantObjective(objective);

        if (objective != null)
        {
            m_markerDataThisFrame[0].Set(
                objective,
                objectiveIndex,
                objectiveType,
                player,
                true,
                GetObjectiveIcon(objective),
                0,
                objective.GetClosestLocation(player.PlayerGO));
        }
        else
        {
            m_markerDataThisFrame[0].SetInvalid();
        }

        // We want to skip one slot if no objective selected locally
        m_markerDataThisFrame[1].Set(
            null,
            0,
            PlayerScoreTracking.ObjectiveType.Primary,
            player,
            objective == null,
            null,
            0,
            null);

        // Fills slots 2 and 3. ObjectiveAlreadyTracked checks slots 0 to 2, so once slot 2 holds
        // an objective, the second pass picks a different one. If no candidate remains, the slot
        // is made invalid.
        for (int i = 0; i < 2; i++)
        {
            Objective closestUnassignedObjective = FindClosesUnassignedObjective(player);

            if (closestUnassignedObjective != null)
            {
                m_markerDataThisFrame[i + 2].Set(
                    closestUnassignedObjective,
                    closestUnassignedObjective.m_objectiveIndex,
                    closestUnassignedObjective.m_objectiveType,
                    player,
                    false,
                    GetObjectiveIcon(closestUnassignedObjective),
                    0,
                    closestUnassignedObjective.GetClosestLocation(player.PlayerGO));
            }
            else
            {
                m_markerDataThisFrame[i + 2].SetInvalid();
            }
        }

        // The cache is refreshed if any of these hold: a valid objective appears in one frame's
        // list but not the other, slot 0 differs, the current objective has just become null, or a
        // kept objective's closest location object changed.
        bool cleanCacheIndexes = false;
        // Membership is checked in both directions, so both added and dropped objectives are
        // caught. Order within the slots is ignored here.
        for (int i = 0; i < m_markerDataThisFrame.Length; i++)
        {
            if (m_markerDataThisFrame[i].m_valid && !HUDObjectiveListContainsObjective(m_markerDataLastFrame, m_markerDataThisFrame[i].m_objective))
            {
                cleanCacheIndexes = true;
                break;
            }
        }

        for (int i = 0; i < m_markerDataLastFrame.Length; i++)
        {
            if (m_markerDataLastFrame[i].m_valid && !HUDObjectiveListContainsObjective(m_markerDataThisFrame, m_markerDataLastFrame[i].m_objective))
            {
                cleanCacheIndexes = true;
                break;
            }
        }

        if (objective != null)
        {
            // Slot 0 is also compared by its player-selected flag, which the membership checks
            // above do not look at.
            if (!CheckObjectiveMarkersAreEqual(m_markerDataLastFrame[0], m_markerDataThisFrame[0]))
            {
                cleanCacheIndexes = true;
            }
        }
        else
        {
            // The current objective disappeared this frame.
            if (m_currentObjectiveLastFrame != null)
                cleanCacheIndexes = true;
        }
        // Closes Objective Location changed
        for (int i = 0; i < m_markerDataThisFrame.Length; i++)
        {
            // The same objective in the same slot now resolves to a different closest location
            // object. That marker's position history is cleared so it does not carry over from the
            // old target.
            if (m_markerDataLastFrame[i] != null && m_markerDataThisFrame[i] != null &&
                m_markerDataThisFrame[i].m_objective != null && m_markerDataLastFrame[i].m_objective != null &&
                m_markerDataLastFrame[i].m_objective == m_markerDataThisFrame[i].m_objective &&
                m_markerDataLastFrame[i].m_closesObjectiveLocation != null &&
                m_markerDataThisFrame[i].m_closesObjectiveLocation != null &&
                m_markerDataLastFrame[i].m_closesObjectiveLocation != m_markerDataThisFrame[i].m_closesObjectiveLocation)
            {
                m_allHUDMarkers[i].ResetPastPositions();
                cleanCacheIndexes = true;
            }
        }

        // When nothing changed, the last-frame cache and the markers keep their previous data
        // untouched.
        if (cleanCacheIndexes)
        {
            for (int i = 0; i < m_markerDataThisFrame.Length; i++)
            {
                // This compares the two slot instances themselves. Each marker's past positions
                // are reset before the new data is copied into the cache.
                if (m_markerDataLastFrame[i] != m_markerDataThisFrame[i])
                    m_allHUDMarkers[i].ResetPastPositions();

                m_markerDataLastFrame[i].CopyFrom(m_markerDataThisFrame[i]);
            }
        }

        // Offsets are assigned in slot order. Example: when only slots 2 and 3 are valid and
        // neither is player-selected, they get offsets 3 and 4. When slot 0 is valid with
        // m_playerSelectedObjective set, it gets offset 0 and slots 2 and 3 get offsets 2 and 3.
        bool foundPlayerObjective = false;
        for (int i = 0; i < m_markerDataLastFrame.Length; i++)
        {
            if (m_markerDataLastFrame[i].m_valid)
            {
                if (m_markerDataLastFrame[i].m_playerSelectedObjective)
                {
                    m_markerDataLastFrame[i].m_radiusOffset = 0;
                    foundPlayerObjective = true;
                }
                else if (!foundPlayerObjective)
                {
                    // Here we want to keep the other markers apart of screen if there is no playeradded marker
                    m_markerDataLastFrame[i].m_radiusOffset = i + 1;
                }
                else
                {
                    // When there is marker in position 0 we will move all off center by 1 less because of it.
                    m_markerDataLastFrame[i].m_radiusOffset = i;
                }

                // Invalid slots are skipped here. UpdateActiveMarkers below deactivates them.
                m_allHUDMarkers[i].SetObjectiveMarker(m_markerDataLastFrame[i]);
            }
        }

        // Stored after the comparisons above, so the next update compares against this frame.
        m_currentObjectiveLastFrame = objective;

        UpdateActiveMarkers();
    }

    /// <summary>
    /// Returns true when a valid entry holds targetObjective. A null target matches a valid entry
    /// whose objective is also null, such as a valid slot 1.
    /// </summary>
    private bool HUDObjectiveListContainsObjective(UI_ObjectiveHUDMarker.ObjectiveMarkerData[] objectiveList,
        Objective targetObjective)
    {
        bool result = false;

        for (int i = 0; i < objectiveList.Length; i++)
        {
            if (objectiveList[i].m_valid)
            {
                if (targetObjective != null)
                {
                    var markerObjective = objectiveList[i].m_objective;
                    if (markerObjective != null && markerObjective == targetObjective)
                    {
                        result = true;
                        break;
                    }
                }
                else if (objectiveList[i].m_objective == null)
                {
                    result = true;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Two markers are equal when both are non-null and either both hold no objective, or both hold
    /// the same objective with the same player-selected flag. When the first marker has no
    /// objective, the flag is not compared.
    /// </summary>
    private bool CheckObjectiveMarkersAreEqual(UI_ObjectiveHUDMarker.ObjectiveMarkerData marker,
        UI_ObjectiveHUDMarker.ObjectiveMarkerData marker1)
    {
        bool result = false;

        if (marker != null && marker1 != null)
        {
            var objective = marker.m_objective;

            if (objective != null)
            {
                var objective1 = marker1.m_objective;
                if (objective1 != null && objective == objective1 &&
                    marker.m_playerSelectedObjective == marker1.m_playerSelectedObjective)
                {
                    result = true;
                }
            }
            else if (marker1.m_objective == null)
            {
                result = true;
            }
        }

        return result;
    }

    private Sprite GetObjectiveIcon(Objective objective)
    {
        // Both the type and the index are range-checked first, so objectives without a configured
        // icon get a null sprite rather than an index error, as do all objectives when Start found
        // no mission data.
        if (m_missionData != null &&
            (int)objective.m_objectiveType < m_missionData.m_objectiveIcons.Length &&
            objective.m_objectiveIndex < m_missionData.m_objectiveIcons[(int)objective.m_objectiveType].Count)
        {
            return MissionDB.TryGetObjectiveIcon(m_missionData.m_objectiveIcons[(int)objective.m_objectiveType][objective.m_objectiveIndex]);
        }

        return null;
    }

    /// <summary>
    /// A marker's GameObject is active exactly when its cached slot is valid. This runs on every
    /// update that gets past the early returns in DUOUpdate.
    /// </summary>
    private void UpdateActiveMarkers()
    {
        for (int i = 0; i < m_numberOfMarkers; i++)
        {
            m_allHUDMarkers[i].gameObject.SetActive((m_markerDataLastFrame[i].m_valid));
        }
    }

    /// <summary>
    /// Searches primary objectives and then secondary ones, skipping completed objectives,
    /// objectives already in slots 0 to 2, and objectives with no closest location. Squared
    /// distances are compared, which gives the same ordering as real distances. Because the test is
    /// a strict less-than, a tie keeps the objective found first.
    /// </summary>
    private Objective FindClosesUnassignedObjective(UserManager.Player player)
    {
        Objective closesObjective = null;
        float lowestDistance = float.MaxValue;

        for (int i = 0; i < 2; i++)
        {
            PlayerScoreTracking.ObjectiveType objectiveType = PlayerScoreTracking.ObjectiveType.Primary;
            if (i == 1)
                objectiveType = PlayerScoreTracking.ObjectiveType.Secondary;

            int numberOfPossibleObjectives = m_playerScoreTracking.GetNumberOfObjectives(objectiveType);

            for (int j = 0; j < numberOfPossibleObjectives; j++)
            {
                Objective anotherObjective = m_playerScoreTracking.GetObjective(objectiveType, j);
                if (anotherObjective != null && !anotherObjective.completed && !ObjectiveAlreadyTracked(anotherObjective))
                {
                    var closestObjectiveGO = anotherObjective.GetClosestLocation(player.PlayerGO);
                    if (closestObjectiveGO != null)
                    {
                        float distanceToClosesLocation = (closestObjectiveGO.transform.position - player.PlayerGO.transform.position).sqrMagnitude;

                        if (distanceToClosesLocation < lowestDistance)
                        {
                            closesObjective = anotherObjective;
                            lowestDistance = distanceToClosesLocation;
                        }
                    }
                }
            }
        }

        return closesObjective;
    }

    /// <summary>
    /// Only slots 0 to 2 are checked, because slot 3 is the last slot FindClosesUnassignedObjective
    /// fills.
    /// </summary>
    private bool ObjectiveAlreadyTracked(Objective objective)
    {
        for (int i = 0; i < 3; i++)
        {
            if (m_markerDataThisFrame[i].m_valid && m_markerDataThisFrame[i].m_objective == objective)
                return true;
        }

        return false;
    }
}

/// <summary>
/// Draws its m_texture at this object's position for each local player's camera, either clamped to
/// the screen edge with an arrow or, for OnScreenIndicator, at the projected point.
/// </summary>
public class OffScreenIndicator : MonoBehaviour, IOnGUIUnderling
{
    public Texture m_texture;

    /// <summary>
    /// Fixed at construction. OnScreenIndicator passes true to switch this instance to drawing only
    /// while its target is inside the camera rect.
    /// </summary>
    protected readonly bool m_onScreenIndicator;

    private UserManager m_userManager;

    /// <summary>
    /// Initialising this static field creates a TuneablesUpdater and so runs its static
    /// constructor. That subscribes ReadTuneablesConfig to LevelData.OnTuneablesLoaded once for all
    /// indicators.
    /// </summary>
    private static TuneablesUpdater m_tuneablesUpdater = new TuneablesUpdater();

    protected Texture m_offscreenIndicatorArrowTex = null;

    public bool m_showArrows = true;

    /// <summary>
    /// m_draw and m_indicatorVisibility must both be true for DoSomeGUI to draw. Callers of the
    /// public DrawOffScreenIndicator overloads bypass both.
    /// </summary>
    private bool m_draw = true;

    public bool Draw
    {
        get { return m_draw; }
        set { m_draw = value; }
    }

    private bool m_indicatorVisibility = true;

    public bool ShowIndicator
    {
        get { return m_indicatorVisibility; }
        set { m_indicatorVisibility = value; }
    }

    static bool m_screenIndicatorDrawEnabled = true;
    /// <summary>
    /// A static switch: while it is false, the static DrawOffScreenIndicator draws nothing for any
    /// indicator.
    /// </summary>
    public static bool ScreenIndicatorDrawEnabled { set { m_screenIndicatorDrawEnabled = value; } }

    /// <summary>
    /// Sizes are in pixels and distances in world units. Size shrinks from m_maxSize at
    /// m_maxSizeDist to m_minSize at m_minSizeDist, and alpha falls from 1 at m_maxAlphaDist to 0
    /// at m_minAlphaDist.
    /// </summary>
    public static int m_maxSize = 64;
    public static int m_minSize = 16;
    public static int m_onScreenSize = 32;
    public static float m_maxSizeDist = 5.0f;
    public static float m_minSizeDist = 15.0f;
    public static float m_maxAlphaDist = 7.5f;
    public static float m_minAlphaDist = 15.0f;

    static void ReadTuneablesConfig(LevelData levelData)
    {
        if (levelData)
        {
            // A field is set only when its key is present, so missing entries keep the earlier
            // value or the static default.
            float f;
            int i;
            if (levelData.TryGetValue("offscreen_indicators/max_size_dist", out f)) m_maxSizeDist = f;
            if (levelData.TryGetValue("offscreen_indicators/min_size_dist", out f)) m_minSizeDist = f;
            if (levelData.TryGetValue("offscreen_indicators/max_alpha_dist", out f)) m_maxAlphaDist = f;
            if (levelData.TryGetValue("offscreen_indicators/min_alpha_dist", out f)) m_minAlphaDist = f;
            if (levelData.TryGetValue("offscreen_indicators/max_size", out i)) m_maxSize = i;
            if (levelData.TryGetValue("offscreen_indicators/min_size", out i)) m_minSize = i;
            if (levelData.TryGetValue("offscreen_indicators/on_screen_size", out i)) m_onScreenSize = i;
        }
    }

    public OffScreenIndicator(bool onScreenIndicator = false)
    {
        m_onScreenIndicator = onScreenIndicator;
    }

    private void Start()
    {
        m_userManager = UserManager.Instance;

        // The arrow is loaded as a Sprite and only its texture is kept. If the resource is absent,
        // no arrow is passed and only the icon is drawn.
        var offscreenIndTex = Resources.Load<Sprite>("OffscreenIndicator/Arrow_White");
        if (offscreenIndTex != null)
        {
            m_offscreenIndicatorArrowTex = offscreenIndTex.texture;
        }
    }

    /// <summary>
    /// Registration follows the enabled state, so disabling this component (as Perkulator does)
    /// stops OnGUIOverlord from calling DoSomeGUI on it.
    /// </summary>
    private void OnEnable()
    {
        OnGUIOverlord.RegisterOnGUIUnderling(this);
    }

    private void OnDisable()
    {
        OnGUIOverlord.UnRegisterOnGUIUnderling(this);
    }

    public void DoSomeGUI()
    {
        if (m_draw && m_indicatorVisibility && m_userManager != null && m_texture != null)
        {
            int drawLayer = 0;
            bool firstPlayer = false;

            // A spectating player's view is taken from the player being spectated, including its
            // camera and layer.
            foreach (var player in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                var observedPlayer = player.PlayerControl.SpectactorModeEnabled ? player.PlayerControl.SpectatingPlayer : player;

                // firstPlayer is not set anywhere in this loop, so drawLayer is taken from each
                // observed player in turn.
                if (!firstPlayer)
                    drawLayer = observedPlayer.PlayerGO.layer;

                // Only cameras whose observed player's GameObject shares this object's layer get
                // the indicator.
                if (gameObject.layer != drawLayer)
                    continue;

                Camera camera = observedPlayer.Camera;

                if (camera)
                    DrawOffScreenIndicator(camera);
            }
        }
    }

    // Call this function from overloads in child classes to modify the implementation
    public static void DrawOffScreenIndicator(Camera camera, Vector3 worldPos, Vector3 screenSpaceOffset, Texture texture, Color color, Texture rotateTexture = null, bool onScreenIndicator = false, bool overrideFadeOut = false, int overrideSize = -1)
    {
        if (m_screenIndicatorDrawEnabled)
        {
            try
            {
                // Nothing is drawn outside the Execution phase.
                if (GameLogic.GameplayPhase == GameLogic.Phase.Execution)
                {
                    Vector3 screenPos = camera.WorldToScreenPoint(worldPos) + screenSpaceOffset;
                    // A point behind the camera has negative z. Negating the whole vector makes
                    // the depth positive and mirrors x and y.
                    if (screenPos.z < 0.0f)
                        screenPos = -screenPos;

                    // Draws only when the point's on-screen state matches the indicator kind:
                    // off-screen indicators need the point outside pixelRect, and on-screen ones
                    // need it inside.
                    if (camera.pixelRect.Contains(screenPos) == onScreenIndicator) // XNOR
                    {
                        float rotAngle = 0.0f;
                        Vector3 screenAlignedPos;
                        if (onScreenIndicator)
                        {
                            screenAlignedPos = screenPos;
                        }
                        else
                        {
                            // This first edge projection is only used to measure distance.
                            // rotAngle is set again later.
                            screenAlignedPos = CalculateIntersection(screenPos, camera.pixelRect, ref rotAngle);
                        }

                        // The screen point is turned back into world space at the target's screen
                        // depth, so distance is measured between the target and the point under
                        // the screen edge.
                        Vector3 alignedPointWorldSpace = camera.ScreenToWorldPoint(screenAlignedPos);

                        float distance = (alignedPointWorldSpace - worldPos).magnitude;

                        // An overrideSize other than -1 wins. Otherwise on-screen indicators use
                        // m_onScreenSize and off-screen ones start at m_maxSize.
                        int size = (overrideSize != -1) ? overrideSize : (onScreenIndicator ? m_onScreenSize : m_maxSize);

                        // Distance based sizing
                        if (!onScreenIndicator && overrideSize == -1 && distance > m_maxSizeDist)
                        {
                            if (distance < m_minSizeDist)
                            {
                                // Example with the defaults: a distance of 10 gives t = (10 - 5) /
                                // (15 - 5) = 0.5, and Lerp(64, 16, 0.5) = 40 pixels.
                                float sizeLerpT = (distance - m_maxSizeDist) / (m_minSizeDist - m_maxSizeDist);
                                size = Mathf.FloorToInt(Mathf.Lerp(m_maxSize, m_minSize, sizeLerpT));
                            }
                            else
                            {
                                size = m_minSize;
                            }
                        }

                        // Distance / offset based alpha fade out
                        float alpha = overrideFadeOut ? color.a : 1.0f;
                        bool overrideColorAlpha = overrideFadeOut;
                        // The colour's own alpha is used only with overrideFadeOut. Otherwise
                        // off-screen alpha is 1, or is faded by distance.
                        if (!onScreenIndicator && !overrideFadeOut && distance > m_maxAlphaDist)
                        {
                            if (distance < m_minAlphaDist)
                            {
                                // Example with the defaults: a distance of 11.25 gives t = (11.25
                                // - 7.5) / 7.5 = 0.5, so the alpha is 0.5.
                                float alphaLerpT = (distance - m_maxAlphaDist) / (m_minAlphaDist - m_maxAlphaDist);
                                alpha = Mathf.Lerp(1.0f, 0.0f, alphaLerpT);
                                overrideColorAlpha = true;
                            }
                            else
                            {
                                // At or beyond m_minAlphaDist the indicator is fully faded, and
                                // the draw below is skipped.
                                alpha = 0.0f;
                            }
                        }

                        if (alpha > 0.0f)
                        {
                            Color prevColor = GUI.color;
                            // The colour's alpha is replaced only when overrideColorAlpha is set.
                            // The earlier GUI.color is restored only in that same case.
                            GUI.color = new Color(color.r, color.g, color.b, overrideColorAlpha ? alpha : 1.0f);

                            // Align the indicator to pixelRect, and set rotation for the arrow
                            if (rotateTexture != null)
                            {
                                rotAngle = 0.0f;
                            }

                            // The edge point is recomputed against pixelRect shrunk by half the
                            // icon size on every side. Example: for a size of 64, the rect is
                            // inset 32 pixels, so an icon centred there stays inside the view.
                            if (!onScreenIndicator)
                            {
                                // Adjust position because of the orientation of the arrows.
                                screenAlignedPos = CalculateIntersection(screenPos, new Rect(camera.pixelRect.xMin + (size >> 1), camera.pixelRect.yMin + (size >> 1), camera.pixelRect.width - size, camera.pixelRect.height - size), ref rotAngle);
                                Vector2 midOffset = new Vector2(screenAlignedPos.x - camera.pixelRect.xMin, screenAlignedPos.y - camera.pixelRect.yMin);

                                // Screen y grows upwards, so yOnOtherHalf means the upper half and
                                // xOnOtherHalf the right half. The two min values are distances to
                                // the nearest horizontal and vertical screen edges.
                                bool yOnOtherHalf = midOffset.y > (camera.pixelHeight >> 1);
                                bool xOnOtherHalf = midOffset.x > (camera.pixelWidth >> 1);

                                float minToVert = yOnOtherHalf ? camera.pixelHeight - midOffset.y : midOffset.y;
                                float minToHoriz = xOnOtherHalf ? camera.pixelWidth - midOffset.x : midOffset.x;

                                // The point is nearer the top or bottom than the sides, so the
                                // icon is offset vertically from the arrow.
                                if (minToHoriz > minToVert)
                                {
                                    if (yOnOtherHalf)
                                    {
                                        // GUI rects use y pointing down, hence Screen.height minus
                                        // the screen y. Near the top, the icon sits one half-size
                                        // below the arrow's centre and the arrow angle is 0
                                        // degrees.
                                        Rect uiRect = new Rect(screenAlignedPos.x - (size >> 1), Screen.height - screenAlignedPos.y + (size >> 1), size, size);
                                        GUI.DrawTexture(uiRect, texture);
                                        rotAngle = 0.0f;
                                    }
                                    else
                                    {
                                        // Near the bottom, the icon is placed above the arrow and
                                        // the arrow is turned 180 degrees.
                                        Rect uiRect = new Rect(screenAlignedPos.x - (size >> 1), Screen.height - screenAlignedPos.y - (size >> 1) - size, size, size);
                                        GUI.DrawTexture(uiRect, texture);
                                        rotAngle = 180.0f;
                                    }
                                }
                                else if (xOnOtherHalf)
                                {
                                    // Near the right edge, the icon is placed left of the arrow
                                    // with a 90 degree turn. Near the left edge, it goes right of
                                    // the arrow with 270 degrees.
                                    Rect uiRect = new Rect(screenAlignedPos.x - (size >> 1) - size, Screen.height - screenAlignedPos.y - (size >> 1), size, size);
                                    GUI.DrawTexture(uiRect, texture);
                                    rotAngle = 90.0f;
                                }
                                else
                                {
                                    Rect uiRect = new Rect(screenAlignedPos.x + (size >> 1), Screen.height - screenAlignedPos.y - (size >> 1), size, size);
                                    GUI.DrawTexture(uiRect, texture);
                                    rotAngle = 270.0f;
                                }

                                // The arrow is drawn centred on the edge point, rotated about its
                                // own centre. GUI.matrix is restored so later GUI calls are not
                                // rotated.
                                if (rotateTexture != null)
                                {
                                    Matrix4x4 oldMatrix = GUI.matrix;
                                    Rect uiRect = new Rect(screenAlignedPos.x - (size >> 1), Screen.height - screenAlignedPos.y - (size >> 1), size, size);
                                    GUIUtility.RotateAroundPivot(rotAngle, uiRect.center);

                                    GUI.DrawTexture(uiRect, rotateTexture);

                                    GUI.matrix = oldMatrix;
                                }
                            }
                            else
                            {
                                Rect uiRect = new Rect(screenPos.x - (size >> 1), Screen.height - screenPos.y - (size >> 1), size, size);
                                GUI.DrawTexture(uiRect, texture);
                            }

                            if (overrideColorAlpha)
                                GUI.color = prevColor;
                        }
                    }
                }
            }
            catch(System.Exception e)
            {
                // Exceptions are logged, not thrown, so an error in one indicator does not stop
                // the rest of OnGUIOverlord's pass.
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Projects screenPos from the rect's centre onto the rect border along the line joining them,
    /// and returns the border point with the original z. rotAngle gets Atan2(x, y) of the centred
    /// hit point in radians. Example: rect (0, 0, 1920, 1080) and screenPos (2880, 540) give ratio
    /// (1920, 0); the top-plane x is infinite, so it is clamped to the right side and the result is
    /// (1920, 540) with rotAngle π/2.
    /// </summary>
    public static Vector3 CalculateIntersection(Vector3 screenPos, Rect pixelRect, ref float rotAngle)
    {
        float halfWidth = pixelRect.width * 0.5f;
        float halfHeight = pixelRect.height * 0.5f;

        // The offset from the rect's centre. The two slopes below may be infinite when a component
        // is zero.
        Vector2 ratio = new Vector2(screenPos.x - halfWidth - pixelRect.xMin, screenPos.y - halfHeight - pixelRect.yMin);
        float yOverXRatio = ratio.y / ratio.x;
        float xOverYRatio = ratio.x / ratio.y;

        Vector2 pointOnPlaneHit;
        // First the point is intersected with the bottom or top edge, depending on the sign of the
        // vertical offset. If that hit lies beyond a side, it is moved onto the side instead.
        if (ratio.y < 0.0f)
        {
            // Intersect with bottom plane
            pointOnPlaneHit = new Vector2(-halfHeight * xOverYRatio, -halfHeight);
        }
        else
        {
            // Otherwise try the top plane
            pointOnPlaneHit = new Vector2(halfHeight * xOverYRatio, halfHeight);
        }

        if (pointOnPlaneHit.x < -halfWidth)
        {
            // Correct to intersect with left plane and recalculate point
            pointOnPlaneHit.x = -halfWidth;
            pointOnPlaneHit.y = yOverXRatio * -halfWidth;
        }
        else if (pointOnPlaneHit.x > halfWidth)
        {
            // Correct to intersect with right plane and recalculate point
            pointOnPlaneHit.x = halfWidth;
            pointOnPlaneHit.y = yOverXRatio * halfWidth;
        }

        // A little trig - determine angle portion for pointing points on screen edge towards object
        rotAngle = Mathf.Atan2(pointOnPlaneHit.x, pointOnPlaneHit.y);

        // The hit point is moved from centre-relative back to pixel coordinates.
        pointOnPlaneHit.x += (halfWidth + pixelRect.xMin);
        pointOnPlaneHit.y += (halfHeight + pixelRect.yMin);

        return new Vector3(pointOnPlaneHit.x, pointOnPlaneHit.y, screenPos.z);
    }

    /// <summary>
    /// This per-instance draw is what DoSomeGUI calls. Subclasses can override it to change the
    /// parameters passed to the static drawer.
    /// </summary>
    protected virtual void DrawOffScreenIndicator(Camera camera)
    {
        // Default implementation
        DrawOffScreenIndicator(camera, transform.position, Vector3.zero, m_texture, Color.white, m_showArrows ? m_offscreenIndicatorArrowTex : null, m_onScreenIndicator, overrideSize: -1);
    }

    /// <summary>
    /// Used by Perkulator to draw this indicator with a different texture, without going through
    /// the Draw or ShowIndicator checks.
    /// </summary>
    public void DrawOffScreenIndicator(Texture textureOverride, Camera camera)
    {
        DrawOffScreenIndicator(camera, transform.position, Vector3.zero, textureOverride, Color.white, m_showArrows ? m_offscreenIndicatorArrowTex : null, m_onScreenIndicator, overrideSize: -1);
    }

    private class TuneablesUpdater
    {
        public TuneablesUpdater()
        {
        }

        /// <summary>
        /// Runs once, when OffScreenIndicator's static field first creates an instance. Each later
        /// tuneables load then rewrites the static sizing and fade values.
        /// </summary>
        static TuneablesUpdater()
        {
            LevelData.OnTuneablesLoaded += LevelData_OnTuneablesLoaded;
        }

        private static void LevelData_OnTuneablesLoaded(LevelData levelData)
        {
            ReadTuneablesConfig(levelData);
        }
    }
}

public class OnGUIOverlord : MonoBehaviour
{
    /// <summary>
    /// Arrays are replaced through ref helpers on register and unregister. OnGUI draws the
    /// underlings from a copy, as drawing may unregister some (Perkulator disables its indicators);
    /// the overlay pass caches the length first, so removing overlay entries during a pass could
    /// leave an index beyond the new array.
    /// </summary>
    private static IOnGUIUnderling[] m_underlings = new IOnGUIUnderling[0];
    private static IFinalOverlayGUIUnderling[] m_overlayUnderlings = new IFinalOverlayGUIUnderling[0];

    /// <summary>
    /// Called from the underlings' OnEnable and OnDisable, so the array reflects which underlings
    /// are enabled.
    /// </summary>
    public static void RegisterOnGUIUnderling(IOnGUIUnderling underling)
    {
        Helpers.AddToArray<IOnGUIUnderling>(ref m_underlings, underling);
    }

    public static void UnRegisterOnGUIUnderling(IOnGUIUnderling underling)
    {
        Helpers.RemoveFromArrayQuick<IOnGUIUnderling>(ref m_underlings, underling);
    }

    public static void RegisterOnGUIOverlayUnderling(IFinalOverlayGUIUnderling underling)
    {
        Helpers.AddToArray<IFinalOverlayGUIUnderling>(ref m_overlayUnderlings, underling);
    }

    public static void UnRegisterOnGUIOverlayUnderling(IFinalOverlayGUIUnderling underling)
    {
        Helpers.RemoveFromArrayQuick<IFinalOverlayGUIUnderling>(ref m_overlayUnderlings, underling);
    }

    private void OnGUI()
    {
        IOnGUIUnderling[] underlings = (IOnGUIUnderling[])m_underlings.Clone();
        int len = underlings.Length;
        for (int i = 0; i < len; ++i)
        {
            underlings[i].DoSomeGUI();
        }

        // Overlay underlings draw after all regular ones. Immediate-mode GUI paints in call order,
        // so the overlays appear on top of the regular pass.
        len = m_overlayUnderlings.Length;
        for (int i = 0; i < len; ++i)
        {
            m_overlayUnderlings[i].DoSomeOverlayGUI();
        }

        // Boxing is drawn after both passes, so it covers anything drawn into those areas.
        AspectRatioHelpers.DrawBoxing();
    }
}

public class OnScreenIndicator : OffScreenIndicator
{
    /// <summary>
    /// Passes true so the shared drawer shows the icon only while the target is on screen, at its
    /// projected position with m_onScreenSize.
    /// </summary>
    public OnScreenIndicator() : base(true)
    {

    }
}

/// <summary>
/// Draws a group of OffScreenIndicators itself. On each local camera, it uses m_perkTexture when
/// the observed player's collider currently passes the trigger's logic, and m_fallbackTexture
/// otherwise.
/// </summary>
public class Perkulator : MonoBehaviour, IOnGUIUnderling
{
    /// <summary>
    /// Enumerated in DoSomeGUI without a null check, so it has to be assigned.
    /// </summary>
    public List<OffScreenIndicator> m_indicators;
    public Texture m_perkTexture;
    public Texture m_fallbackTexture;

    UserManager m_userManager;
    /// <summary>
    /// Set once the indicators have been disabled, so they are switched off only on the first GUI
    /// call.
    /// </summary>
    bool m_bTookControlOfIndicators;

    public TriggerCollider m_triggerCollider;

    // Use this for initialization
    void Start()
    {
        m_userManager = UserManager.Instance;
        m_bTookControlOfIndicators = false;
    }

    void OnEnable()
    {
        OnGUIOverlord.RegisterOnGUIUnderling(this);
    }

    void OnDisable()
    {
        OnGUIOverlord.UnRegisterOnGUIUnderling(this);
    }

    public void DoSomeGUI()
    {
        if (m_userManager != null)
        {
            if (!m_bTookControlOfIndicators)
            {
                // Disabling each indicator unregisters it from OnGUIOverlord, so from then on it
                // is drawn only by this loop, with the texture chosen here.
                foreach (OffScreenIndicator indicator in m_indicators)
                    indicator.enabled = false;

                m_bTookControlOfIndicators = true;
            }

            int drawLayer = 0;
            bool firstPlayer = false;
            foreach (var player in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                var observedPlayer = player.PlayerControl.SpectactorModeEnabled ? player.PlayerControl.SpectatingPlayer : player;

                if (!firstPlayer)
                    drawLayer = observedPlayer.PlayerGO.layer;

                if (gameObject.layer != drawLayer)
                    continue;

                Camera camera = observedPlayer.Camera;

                if (camera)
                {
                    // If a player can currently perk (i.e. holding one), use that texture instead
                    bool InPerkRange = false;
                    // The test is rebuilt for each camera from the observed player's collider. If
                    // the trigger, its logic or the collider is missing, the fallback texture is
                    // used. The rejection reason is not used.
                    if (m_triggerCollider != null && m_triggerCollider.m_triggerLogic != null)
                    {
                        Collider selfCollider = observedPlayer.Collider;
                        if (selfCollider != null)
                        {
                            TriggerCondition rejection;
                            TriggerCollider.TriggerColliderState state = new TriggerCollider.TriggerColliderState(selfCollider, m_userManager, false);
                            InPerkRange = m_triggerCollider.m_triggerLogic.CanTrigger(state, null, out rejection);
                        }
                    }
                    // Each indicator draws once per matching camera through its own position,
                    // arrow setting and on-screen flag.
                    foreach (OffScreenIndicator indicator in m_indicators)
                    {
                        indicator.DrawOffScreenIndicator(InPerkRange ? m_perkTexture : m_fallbackTexture, camera);
                    }
                }
            }            
        }
    }
}
