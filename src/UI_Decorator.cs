/*
 * Shows a pooled screen-space label over a world object and keeps it placed and faded each frame.
 * Each enabled instance joins a static registry. In LateUpdate it projects its world position
 * through the lead local player's camera. While that point lies inside the padded camera rect, it
 * borrows a UI_Decorator2DBindings from a static per-type prefab pool and fills it from the
 * virtual Update2DDecorator. It returns the object when off screen, disabled or destroyed. The
 * static pools, planning pivot and price-animation pool must be built by CreateDecorator2DPool
 * first; until then GetDecorator2D yields null and nothing is drawn.
 */
using System;
using System.Collections;
using System.ComponentModel;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class UI_Decorator : MonoBehaviour, ILevelState
{
    /// <summary>
    /// Hides the shared planning pivot on unload. The safe-house flag is refreshed on every
    /// load-state change, because it drives both the layout choice in SelectDecoratorType and the
    /// edge-distance fade in UpdateDecorator2D.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Unloading)
        {
            EnablePlanningPivot(false);
        }
        m_inSafeHouse = Helpers.IsInSafeHouse();
    }
    /// <summary>
    /// Attached to each Decorator2D value to give the Resources path of its prefab and how many
    /// instances its pool preallocates; read back through EnumHelpers.GetAttribute when pools are
    /// built.
    /// </summary>
    public class Decorator2DAttribute : Attribute
    {
        public Decorator2DAttribute(string prefabPath, int preAlloc)
        {
            PrefabPath = prefabPath;
            PreAlloc = preAlloc;
        }

        // We don't allow default initialisers
        private Decorator2DAttribute()
        {
        }
        public string PrefabPath { get; set; }
        public int PreAlloc { get; set; }
    }
    /// <summary>
    /// Values are cast to int and used as indices into m_Decorator2DPool, sized by the number of
    /// values, so they must stay contiguous from zero with no explicit numbers.
    /// </summary>
    public enum Decorator2D
    {
        [Decorator2DAttribute("Prefabs/Planning/DecoratorOpenSimple", 16)]
        Open,

        [Decorator2DAttribute("Prefabs/Planning/DecoratorOpenSimpleMirror", 16)]
        OpenMirror,

        [Decorator2DAttribute("Prefabs/Planning/DecoratorOpenSimple_Medium", 16)]
        OpenMedium,

        [Decorator2DAttribute("Prefabs/Planning/DecoratorOpenSimpleMirror_Medium", 16)]
        OpenMediumMirror,
    }

    /// <summary>
    /// Only consulted while in the safe house or highlighted. Switch picks by which half of the
    /// screen the object is on; the other two values fix the variant.
    /// </summary>
    public enum DecoratorMirrorType
    {
        Switch,
        AlwaysNormal,
        AlwaysMirror,
    }

    /// <summary>
    /// Read each frame by UpdateDecorator2D to enable or disable m_newUnlocksRenderOutlines, except
    /// while m_firstTimeInSafehouse is set.
    /// </summary>
    public bool ShowNewIndicator
    {
        get { return m_showNewIndicator; }
        set { m_showNewIndicator = value; }
    }

    public bool FirstTimeInSafeHouse
    {
        set { m_firstTimeInSafehouse = value; }
    }

    /// <summary>
    /// Registry of enabled instances, added in OnEnable and removed in OnDisable, so
    /// ShowOnScreenIndicator can reach every live decorator.
    /// </summary>
    private static UI_Decorator[] m_all = new UI_Decorator[0];

    //--------------------------------------------------------------------------
    // Static
    //--------------------------------------------------------------------------

    static private Helpers.PrefabPool[] m_Decorator2DPool = null;
    /// <summary>
    /// Pool of price animation objects, created with 4 preallocated by CreatePriceAnimationPool;
    /// null until CreateDecorator2DPool has run.
    /// </summary>
    static private Helpers.PrefabPool m_priceAnimationPool = null;

    /// <summary>
    /// Single pivot object shared by all instances, created under the pool root;
    /// m_planningPivotActive mirrors its active state so EnablePlanningPivot only toggles on an
    /// actual change.
    /// </summary>
    private static GameObject m_planningPivot = null;
    private static bool m_planningPivotActive = false;

    /// <summary>
    /// Maps an int index back to its Decorator2D value so the attribute on that value can be looked
    /// up.
    /// </summary>
    public static EnumCacheContiguous<Decorator2D> Decorator2DCache = new EnumCacheContiguous<Decorator2D>();
    /// <summary>
    /// Global switch for the always-on indicator; applied to every instance by
    /// ShowOnScreenIndicator and reapplied each frame to whichever pooled object an instance holds.
    /// </summary>
    private static bool m_currentlyShowingOnScreenIndicators = true;

    public UI_Decorator.DecoratorMirrorType m_mirrorType;
    public string m_decoratorLabelLocalisationID;
    public string m_decoratorDescriptionLocalisationID;
    public RenderOutline[] m_newUnlocksRenderOutlines;

    protected string m_decoratorLabelText;
    protected string m_decoratorDescriptionText;
    protected string m_decoratorCollectedText;
    protected bool m_decoratorActive;
    protected bool m_useLargerDecorators;
    protected UserManager m_userManager;

    GameObject m_gameCamera;
    Camera m_gameCameraCamera;
    bool m_delayedNeedToSelectDecorator;

    /// <summary>
    /// Built in Start as 60 pixels left and right and 40 in total height, so a point slightly
    /// outside the camera rect still counts as on screen.
    /// </summary>
    RectOffset m_decorator2DScreenBorder;
    protected RectTransform m_decorator2DRT;
    protected UI_Decorator2DBindings m_decorator2D;
    
    protected bool m_bIsHighlighted;
    protected bool m_bIsActivated;

    /// <summary>
    /// The type SelectDecoratorType wants; m_currentDecorateType below is the type of the object
    /// actually held. The two differ during a fade switch, and the held type is what decides which
    /// pool the object is returned to.
    /// </summary>
    Decorator2D m_decorator2DType;

    bool m_showNewIndicator;
    protected bool m_showHighlight;

    bool m_firstTimeInSafehouse;
    bool m_inSafeHouse = false;

    // Fade Handling
    private const float m_safeHouseAlphaMaxDist = 54000.0f;
    /// <summary>
    /// Alpha change per second for the fade switch; at 4.0 a full fade from 1 to 0 takes a quarter
    /// of a second of accumulated frame time.
    /// </summary>
    private float m_fadeSpeed = 4.0f; //Speed of fade out of the text
    /// <summary>
    /// Fade-switch state: m_fadeSwitch marks a switch in progress, a false direction means fading
    /// out, true means fading back in, and m_fadeAlpha is the current level.
    /// </summary>
    bool m_fadeSwitch;
    bool m_fadeSwitchDirection;
    float m_fadeAlpha;
    Decorator2D m_currentDecorateType;

    /// <summary>
    /// Only the fade-in coroutine is kept, so FadeDecoratorOut can stop it; the fade-out coroutine
    /// is not stored and ends itself once m_inTrigger turns true again.
    /// </summary>
    IEnumerator m_fadeInCoroutine;

    /// <summary>
    /// Set by FadeDecoratorIn and FadeDecoratorOut. m_hasLeftTrigger stops the fade-switch from
    /// fading back in after the trigger was left.
    /// </summary>
    bool m_hasLeftTrigger;
    bool m_inTrigger;

    /// <summary>
    /// Set through HideHighlight; keeps the always-on indicator off even when not highlighted.
    /// </summary>
    protected bool m_alwaysOnDecoratorHidden;

    protected UI_AudioPlayer m_audioPlayer;

    //--------------------------------------------------------------------------
    // UI_Decorator Equation and Properties -------------------------------------
    //--------------------------------------------------------------------------

    protected virtual void Start()
    {
        // A subclass may have set the user manager already; only fall back to the singleton when
        // it has not.
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        // RectOffset(left, right, top, bottom) padding used to widen the on-screen test in
        // UpdateDecorator2D.
        m_decorator2DScreenBorder = new RectOffset(60, 60, 0, 40);
        m_audioPlayer = UI_AudioPlayer.Instance;

        m_decoratorActive = false;
        // Enum.Parse throws an ArgumentException, or its subclass ArgumentNullException, for an
        // unknown, empty or null name. Both are caught here and logged, leaving the label text
        // null, so UpdateDecorator2D keeps whatever label the prefab shows.
        try
        {
            LocalisationID labelID = (LocalisationID)Enum.Parse(typeof(LocalisationID), m_decoratorLabelLocalisationID);
            m_decoratorLabelText = LocalisationSystem.GetText(labelID);
        }
        catch (ArgumentException)
        {
            Debug.LogErrorFormat(this,
                "UI_Decorator on component '{0}' has a label '{1}' that doesn't match any enum value. You have a typo, or need to re-export localisations.",
                    this.GetComponentPath('|', false), m_decoratorLabelLocalisationID);
        }

        // Same handling as the label: a bad description ID is logged and leaves
        // m_decoratorDescriptionText null, so the long description is not overwritten.
        try
        {
            LocalisationID descriptionID = (LocalisationID)Enum.Parse(typeof(LocalisationID), m_decoratorDescriptionLocalisationID);
            m_decoratorDescriptionText = LocalisationSystem.GetText(descriptionID);
        }
        catch (ArgumentException)
        {
            Debug.LogErrorFormat(this,
                "UI_Decorator on component '{0}' has a description '{1}' that doesn't match any enum value. You have a typo, or need to re-export localisations.",
                    this.GetComponentPath('|', false), m_decoratorDescriptionLocalisationID);
        }
    }

    protected virtual void OnEnable()
    {
        // Registers this instance so global indicator changes from ShowOnScreenIndicator reach it.
        Helpers.AddToArray(ref m_all, this);
    }

    protected virtual void OnDisable()
    {
        // Hands any borrowed pooled object back before leaving the registry, so a disabled
        // decorator does not keep its label on screen.
        if (m_decorator2D != null)
        {
            Decorator2DForceInactive();
        }
        Helpers.RemoveFromArrayQuick(ref m_all, this);
    }

    protected virtual void OnDestroy()
    {
        // Returns the borrowed pooled object to its pool, since the pool object lives under a root
        // that is kept across scene loads.
        if (m_decorator2D != null)
        {
            Decorator2DForceInactive();
        }
    }

    protected virtual void Update()
    {
        // The camera is looked up lazily and retried every frame until a local lead player with a
        // camera exists.
        if (m_gameCamera == null)
        {
            GetGameCamera();
        }
    }

    void GetGameCamera()
    {
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        // Takes the camera of the local lead player only when at least one local player exists; if
        // that player has no camera yet, both fields stay null and the next Update tries again.
        if (m_userManager != null && m_userManager.GetNumPlayers(UserManager.PlayerKind.Local) > 0)
        {            
            UserManager.Player player = m_userManager.GetLocalLeadPlayer(false);
            if (player != null && player.Camera)
            {
                m_gameCamera = player.CameraGO;
                m_gameCameraCamera = player.Camera;
            }
        }
    }

    protected virtual void SetDecoratorActive(bool active)
    {
        m_decoratorActive = active;
    }

    public void LateUpdate()
    {
        UpdateDecorator2D();
    }

    /// <summary>
    /// Per-frame driver: places the borrowed decorator at the projected screen point, fills it, and
    /// releases it whenever the object is not drawable or falls outside the padded camera rect.
    /// </summary>
    void UpdateDecorator2D()
    {
        // Turns the shared planning pivot off each frame; with m_planningPivotActive false, the
        // pivot positioning below then has no effect.
        HideShowPlanningPivot();

        bool onScreen = false;
        // Subclasses can suppress drawing through DrawDecorator; when that returns false or there
        // is no camera, the decorator is released at the end of this method.
        if (m_gameCameraCamera != null && DrawDecorator())
        {
            // Runs a type selection that FadeDecoratorIn had to defer because no camera was
            // available at the time.
            if (m_delayedNeedToSelectDecorator)
            {
                SelectDecoratorType();
            }

            Vector3 decoratorPosition = m_gameCameraCamera.WorldToScreenPoint(gameObject.transform.position);
            Rect cameraPixelRect = m_gameCameraCamera.pixelRect;
            Rect decoratorScreenRect = m_decorator2DScreenBorder.Add(cameraPixelRect);
            // Only the x and y of the projected point are tested. Example: with a 1920-wide camera
            // rect at x 0, the padded range is −60 to 1980, so a point at x 1950 still counts as
            // on screen.
            if (decoratorScreenRect.Contains(decoratorPosition))
            {
                onScreen = true;
                bool isActivated;
                bool isHighlighted;
                bool isRelevant;
                int cost;
                // Subclasses report through these outputs whether the object is activated,
                // highlighted or relevant, and its cost; the defaults are all false and zero.
                Update2DDecorator(out isActivated, out isHighlighted, out isRelevant, out cost);

                // The previous highlight state is passed so the pivot can be recentred on the
                // frame highlighting is lost.
                UpdatePlanningPivotScreenPos(decoratorPosition, isHighlighted, m_bIsHighlighted);
                m_bIsHighlighted = isHighlighted;
                m_bIsActivated = isActivated;
                
                // First visible frame: borrow an object of the wanted type. Alpha is set
                // explicitly so it appears at once inside the trigger and stays invisible outside
                // it until a fade runs.
                if (m_decorator2D == null)
                {
                    m_decorator2D = GetDecorator2D(m_decorator2DType);

                    UpdatePrompts();

                    m_currentDecorateType = m_decorator2DType;
                    // Unity's implicit bool on Object treats a missing or destroyed component as
                    // false, leaving the transform null.
                    m_decorator2DRT = (m_decorator2D) ? m_decorator2D.m_positioningTransform : null;
                    if (m_inTrigger)
                    {
                        Decorator2DSetAlpha(m_decorator2D, 1.0f);
                    }
                    else
                    {
                        Decorator2DSetAlpha(m_decorator2D, 0.0f);
                    }

                }

                if (m_decorator2D != null)
                {
                    // Reapplies the global always-on indicator setting so a freshly borrowed
                    // pooled object matches the current state.
                    Hide(m_currentlyShowingOnScreenIndicators);

                    // Update prompts with relevant information
                    if (m_decorator2D.m_textDescription != null && !(string.IsNullOrEmpty(m_decoratorLabelText)))
                    {
                        m_decorator2D.m_textDescription.text = m_decoratorLabelText;
                    }

                    if (m_decorator2D.m_textLongDescription != null && !(string.IsNullOrEmpty(m_decoratorDescriptionText)))
                    {
                        m_decorator2D.m_textLongDescription.text = m_decoratorDescriptionText;
                    }

                    // Copied without a null check on the string, so a null or empty collected text
                    // clears the field.
                    if (m_decorator2D.m_collectedCountText != null)
                    {
                        m_decorator2D.m_collectedCountText.text = m_decoratorCollectedText;
                    }

                    // Shows the cost as pounds only when relevant, e.g. cost 250 gives "£250" in
                    // red.
                    if (m_decorator2D.m_price != null)
                    {
                        m_decorator2D.m_price.text = string.Format("£{0}", cost);
                        m_decorator2D.m_price.enabled = isRelevant;
                        m_decorator2D.m_price.color = Color.red;
                    }

                    // Need to override base 2d decorator settings.
                    if (m_decorator2D.m_interactiveIndicator != null)
                    {
                        // Shown when activated, or when relevant and highlighted. Activated gets a
                        // yellow-green tint; otherwise it is white.
                        m_decorator2D.m_interactiveIndicator.SetActive(isActivated || (isRelevant && isHighlighted));

                        if (m_decorator2D.InteractiveIndicatorImage != null)
                        {
                            if (isActivated)
                            {
                                m_decorator2D.InteractiveIndicatorImage.color = new Color(0.784f, 0.992f, 0.0f, 1.0f);
                            }
                            else
                            {
                                m_decorator2D.InteractiveIndicatorImage.color = Color.white;
                            }
                        }
                    }

                    if (m_decorator2D.m_highlightedButton != null)
                    {
                        m_decorator2D.m_highlightedButton.SetActive((isHighlighted && isRelevant));
                    }

                    // The pooled object's own new-indicator is switched off every frame; new
                    // unlocks are shown only through the render outlines below.
                    if (m_decorator2D != null && (m_decorator2D.m_newIndicator != null))
                    {
                        m_decorator2D.m_newIndicator.SetActive(false);
                    }

                    // While m_firstTimeInSafehouse is set, the outlines are left as they are
                    // rather than driven by ShowNewIndicator.
                    if(!m_firstTimeInSafehouse && m_newUnlocksRenderOutlines != null)
                    {
                        bool enabled = ShowNewIndicator;
                        foreach( RenderOutline op in m_newUnlocksRenderOutlines )
                        {
                            op.enabled = enabled;
                        }
                    }

                    if (m_decorator2D.m_highlightIcon != null)
                    {
                        m_decorator2D.m_highlightIcon.enabled = m_showHighlight;
                    }

                    // The always-on indicator is only updated when a highlight indicator exists.
                    // It shows when not highlighted and not hidden through HideHighlight.
                    if (m_decorator2D.m_highlightOnScreenIndicator != null)
                    {
                        m_decorator2D.m_highlightOnScreenIndicator.enabled = m_showHighlight;

                        // Needs to be showing without highlight, not alwaysOnDecoratorHidden
                        m_decorator2D.m_alwaysOnScreenIndicator.enabled = !m_showHighlight && !m_alwaysOnDecoratorHidden;
                    }

                }

                if (m_decorator2DRT != null)
                {
                    // Ensure we're on screen
                    m_decorator2DRT.position = decoratorPosition;

                    // Outside the safe house, alpha falls with distance from the camera rect
                    // centre, relative to the distance of the point
                    // OffScreenIndicator.CalculateIntersection returns. Example: 300 pixels out
                    // against 600 gives alpha 1 − 0.5 = 0.5, and a point at the centre gives 1.
                    // This overrides any trigger fade each frame; the epsilon check avoids
                    // dividing by zero.
                    if (!m_inSafeHouse)
                    {
                        float size = 0.0f;
                        Vector3 intersection = OffScreenIndicator.CalculateIntersection(decoratorPosition, cameraPixelRect, ref size);
                        float cameraHalfWidth = cameraPixelRect.width * 0.5f;
                        float cameraHalfHeight = cameraPixelRect.height * 0.5f;
                        float distFromScreen = new Vector2(decoratorPosition.x - cameraHalfWidth - cameraPixelRect.xMin, decoratorPosition.y - cameraHalfHeight - cameraPixelRect.yMin).magnitude;
                        float distFromCentre = new Vector2(intersection.x - cameraHalfWidth - cameraPixelRect.xMin, intersection.y - cameraHalfHeight - cameraPixelRect.yMin).magnitude;
                        if (distFromCentre > float.Epsilon)
                        {
                            float alpha = 1.0f - Mathf.Clamp01(distFromScreen / distFromCentre);
                            Decorator2DSetAlpha(m_decorator2D, alpha);
                        }
                    }
                }
            }
        }

        // Covers every path where the object was not on screen, including no camera or
        // DrawDecorator returning false.
        if (!onScreen && m_decorator2D != null)
        {
            Decorator2DForceInactive();
        }    
    }

    /// <summary>
    /// Two-phase swap: fade the held object out at m_fadeSpeed, swap to m_decorator2DType at zero,
    /// then fade in until alpha reaches 1 or the trigger has been left. It advances only when
    /// SelectDecoratorType calls it, by m_fadeSpeed × deltaTime per call; at 60 fps that is about
    /// 0.067 per call.
    /// </summary>
    void FadeDecoratorSwitchControl()
    {
        if (m_fadeSwitch)
        {
            if (!m_fadeSwitchDirection)
            {
                if (m_fadeAlpha > 0.0f)
                {
                    // Decrease alpha val
                    m_fadeAlpha -= m_fadeSpeed * Time.deltaTime;

                    Decorator2DSetAlpha(m_decorator2D, m_fadeAlpha);
                }
                else
                {
                    // Set to zero and increment 
                    m_fadeAlpha = 0.0f;
                    Decorator2DSetAlpha(m_decorator2D, m_fadeAlpha);

                    // Change the direction so we fade back in
                    m_fadeSwitchDirection = true;

                    // Change the Decorator
                    SwapDecorator(m_decorator2DType);
                }
            }
            else
            {
                if ((m_fadeAlpha < 1.0f) && !m_hasLeftTrigger)
                {
                    // Increase alpha val
                    m_fadeAlpha += m_fadeSpeed * Time.deltaTime;
                    
                    Decorator2DSetAlpha(m_decorator2D, m_fadeAlpha);
                }
                else
                {
                    m_fadeSwitch = false;
                }
            }
        }
    }

    /// <summary>
    /// Picks the layout variant and either swaps at once or starts a fade switch. Without a camera
    /// it sets a flag so UpdateDecorator2D retries.
    /// </summary>
    void SelectDecoratorType()
    {
        if (m_gameCamera == null)
        {
            GetGameCamera();
        }

        if (m_gameCameraCamera != null)
        {
            Decorator2D type = m_decorator2DType;
            // The type only changes in the safe house or while highlighted; otherwise the current
            // type is kept.
            if (m_inSafeHouse || m_bIsHighlighted)
            {
                switch(m_mirrorType)
                {
                    case DecoratorMirrorType.AlwaysNormal:
                        type = (m_useLargerDecorators) ? Decorator2D.OpenMedium : Decorator2D.Open;
                    break;
                    case DecoratorMirrorType.AlwaysMirror:
                        type = (m_useLargerDecorators) ? Decorator2D.OpenMediumMirror : Decorator2D.OpenMirror;
                    break;
                    case DecoratorMirrorType.Switch:
                        {
                            Vector3 decoratorScreenPosition = m_gameCameraCamera.WorldToScreenPoint(gameObject.transform.position);
                            Rect cameraPixelRect = m_gameCameraCamera.pixelRect;
                            // In Switch mode, a point in the left half of the camera width gets
                            // the Mirror variant and the right half gets the normal one. For
                            // example, x 500 on a 1920-wide view picks OpenMirror, or
                            // OpenMediumMirror with larger decorators.
                            bool useNormal = decoratorScreenPosition.x < cameraPixelRect.width * 0.5f;
                            if (m_useLargerDecorators)
                            {
                                type = (useNormal) ? Decorator2D.OpenMediumMirror : Decorator2D.OpenMedium;
                            }
                            else
                            {
                                type = (useNormal) ? Decorator2D.OpenMirror : Decorator2D.Open;
                            }
                        }
                        break;
                }
            }

            // Swaps only an object already held. Inside the trigger, a fade switch starts from the
            // current alpha unless one is already running. Outside it, the swap is immediate; if
            // the new object is visible, it is zeroed and the fade direction is flipped.
            if (m_decorator2D != null && m_decorator2DType != type)
            {
                if (m_inTrigger)
                {
                    if (!m_fadeSwitch)
                    {
                        m_fadeSwitch = true;
                        m_fadeSwitchDirection = false;
                        m_fadeAlpha = GetDecoratorAlpha();
                    }
                }
                else
                {
                    SwapDecorator(type);
                    if (GetDecoratorAlpha() > 0.0f)
                    {
                        Decorator2DSetAlpha(m_decorator2D, 0.0f);
                        m_fadeSwitchDirection = !m_fadeSwitchDirection;
                    }
                }
            }
            m_decorator2DType = type;

            FadeDecoratorSwitchControl();

            m_delayedNeedToSelectDecorator = false;
        }
        else
        {
            m_delayedNeedToSelectDecorator = true;
        }
    }

    /// <summary>
    /// The held object goes back to the pool of m_currentDecorateType, not the new type, so each
    /// pool only receives its own prefab.
    /// </summary>
    private void SwapDecorator(Decorator2D type)
    {
        Put2DDecorator(m_currentDecorateType, m_decorator2D);
        m_decorator2D = GetDecorator2D(type);
        m_currentDecorateType = type;
        m_decorator2DRT = (m_decorator2D) ? m_decorator2D.m_positioningTransform : null;
    }

    /// <summary>
    /// SelectDecoratorType runs before m_inTrigger is set, so a type change on entering is swapped
    /// immediately rather than through a fade switch.
    /// </summary>
    protected void FadeDecoratorIn()
    {
        // Determine the mirror type
        SelectDecoratorType();

        m_inTrigger = true;
        m_hasLeftTrigger = false;
        m_fadeInCoroutine = FadeInRoutine(1.5f);
        StartCoroutine(m_fadeInCoroutine);
    }

    /// <summary>
    /// The pop sound plays only when starting fully transparent. t rises by fadeSpeed per second,
    /// so from 0 at 1.5 it reaches 1 in about 0.67 s, and the last step is forced to exactly 1.
    /// </summary>
    private IEnumerator FadeInRoutine(float fadeSpeed)
    {
        float alpha = GetDecoratorAlpha();
        if (alpha == 0.0f)
        {
            m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.TextPopUp, null, AudioManager.Category.SFX);
        }

        for (float t = alpha; t < 1.0f; t += fadeSpeed * Time.deltaTime)
        {
            Decorator2DSetAlpha(m_decorator2D, t);
            yield return null;
        }
        Decorator2DSetAlpha(m_decorator2D, 1.0f);
    }

    /// <summary>
    /// Stops a running fade-in first, so the two coroutines don't fight over alpha, then fades out
    /// at 1.5 alpha per second.
    /// </summary>
    protected void FadeDecoratorOut()
    {
        m_inTrigger = false;
        m_hasLeftTrigger = true;
        StopFadeCoroutines();
        StartCoroutine(FadeOutRoutine(1.5f));
    }

    /// <summary>
    /// Abandons the fade as soon as the trigger is re-entered, leaving the final zeroing undone so
    /// the fade-in can take over.
    /// </summary>
    private IEnumerator FadeOutRoutine(float fadeSpeed)
    {
        float alpha = GetDecoratorAlpha();
        for (float t = alpha; t > 0.0f; t -= fadeSpeed * Time.deltaTime)
        {
            if (m_inTrigger)
            {
                break;
            }
            Decorator2DSetAlpha(m_decorator2D, t);
            yield return null;
        }

        if (!m_inTrigger)
        {
            Decorator2DSetAlpha(m_decorator2D, 0.0f);
        }
    }
    
    private void StopFadeCoroutines()
    {
        if (m_fadeInCoroutine != null)
        {
            StopCoroutine(m_fadeInCoroutine);
        }
    }

    /// <summary>
    /// Reads the alpha of the first cached text component as representative; returns 0 when nothing
    /// is held or there is no text.
    /// </summary>
    private float GetDecoratorAlpha()
    {
        // The assumption here is all of the textComponents will have a constant alpha so just use 1.
        float alpha = 0.0f;
        if (m_decorator2D != null)
        {
            if (m_decorator2D.TextComponents.Count > 0)
            {
                alpha = m_decorator2D.TextComponents[0].color.a;
            }
        }
        else
        {
            alpha = 0.0f;
        }
        return alpha;
    }

    /// <summary>
    /// Subclass hook; the base always draws.
    /// </summary>
    protected virtual bool DrawDecorator()
    {
        return true;
    }

    protected virtual void Update2DDecorator(out bool isActivated, out bool isHighlighted, out bool isInteractive, out int cost)
    {
        isActivated = false;
        isHighlighted = false;
        cost = 0;
        isInteractive = false;
    }

    protected virtual void OnForceInactive() { }

    /// <summary>
    /// Returns the held object to the pool of the type it was taken from and clears the references
    /// before notifying the subclass. The pivot reset must read m_bIsHighlighted before it is
    /// cleared, so it can take the lost-highlight branch.
    /// </summary>
    void Decorator2DForceInactive()
    {
        // Just in case we're destroyed
        Put2DDecorator(m_currentDecorateType, m_decorator2D);

        m_decorator2D = null;
        m_decorator2DRT = null;
        OnForceInactive();

        // Ensure pivot is reset to original position etc.
        UpdatePlanningPivotScreenPos(Vector3.zero, false, m_bIsHighlighted);

        m_bIsHighlighted = m_bIsActivated = false;
    }

    /// <summary>
    /// Acts only when highlighted now or on the previous frame, and only while the pivot is active.
    /// Highlighted: the pivot follows the screen point at full scale. Highlight lost: it moves to
    /// the camera rect centre at 0.66 scale.
    /// </summary>
    void UpdatePlanningPivotScreenPos(Vector3 screenPos, bool isHighlighted, bool wasHighlighted)
    {
        if (isHighlighted || wasHighlighted)
        {
            if (m_planningPivotActive)
            {
                RectTransform planningPivotRT = m_planningPivot.GetComponent<RectTransform>();
                if (planningPivotRT != null)
                {
                    if (isHighlighted)
                    {
                        planningPivotRT.position = new Vector3(screenPos.x, screenPos.y, 0.0f);
                        planningPivotRT.localScale = Vector3.one;
                    }
                    else
                    {
                        if (m_gameCameraCamera != null)
                        {
                            planningPivotRT.position = m_gameCameraCamera.pixelRect.center;
                        }
                        planningPivotRT.localScale = new Vector3(0.66f, 0.66f, 1.0f);
                    }
                }
            }
        }
    }

    void HideShowPlanningPivot()
    {
        if (m_planningPivot != null)
        {
            EnablePlanningPivot(false);
        }
    }

    /// <summary>
    /// Changes only alpha, keeping each colour's RGB, on the bindings' cached lists, which exclude
    /// the three indicator images. A null bindings object is ignored.
    /// </summary>
    private void Decorator2DSetAlpha(UI_Decorator2DBindings decorator2D, float alpha)
    {
        if (decorator2D != null)
        {
            foreach (Text textComponent in decorator2D.TextComponents)
            {
                textComponent.color = new Color(textComponent.color.r, textComponent.color.g, textComponent.color.b, alpha);
            }

            foreach (Image imageComponent in decorator2D.ImageComponents)
            {
                imageComponent.color = new Color(imageComponent.color.r, imageComponent.color.g, imageComponent.color.b, alpha);
            }
        }
    }

    /// <summary>
    /// No-op when the pivot is missing or already in the requested state; enabling recentres it on
    /// the camera rect.
    /// </summary>
    private void EnablePlanningPivot(bool bEnabled)
    {
        if(m_planningPivot && m_planningPivotActive != bEnabled)
        {
            if (bEnabled)
            {
                RectTransform planningPivotRT = m_planningPivot.GetComponent<RectTransform>();
                if (planningPivotRT != null)
                {
                    planningPivotRT.position = m_gameCameraCamera.pixelRect.center;
                }
            }
            m_planningPivotActive = bEnabled;
            m_planningPivot.SetActive(m_planningPivotActive);
        }
    }

    //--------------------------------------------------------------------------
    // Decorator2D Public
    //--------------------------------------------------------------------------

    public static void PrePopulateDecorator2DCache()
    {
        // Walks indices 0 to count − 1, relying on Decorator2D being contiguous from zero, through
        // the cache and the attribute lookup.
        int numDecorator2D = Enum.GetValues(typeof(Decorator2D)).Length;
        for (int decType = 0; decType < numDecorator2D; decType++)
        {
            Enum enumType = Decorator2DCache.Get(decType);
            string prefabPath = EnumHelpers.GetAttribute<Decorator2DAttribute>(ref enumType).PrefabPath;
            int preAlloc = EnumHelpers.GetAttribute<Decorator2DAttribute>(ref enumType).PreAlloc;
        }
    }

    public static void CreateDecorator2DPool()
    {
        // The null check makes repeated calls harmless. The root is kept across scene loads, so
        // pools and the pivot outlive level changes.
        if (m_Decorator2DPool == null)
        {
            GameObject decoratorPoolRoot = new GameObject("DecoratorPool");
            GameObject.DontDestroyOnLoad(decoratorPoolRoot);

            // Instantiate PlanningPivot
            // NOTE: it's best to instantiate this here, in order to make PlanningPivot a child of DecoratorPool
            // Otherwise, the scene is dirtied with the addition of this object
            m_planningPivot = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Planning/PlanningPivot"));
            if (m_planningPivot)
            {
                m_planningPivot.transform.SetParent(decoratorPoolRoot.transform);
                m_planningPivot.SetActive(false);
                m_planningPivotActive = false;
            }

            Array enumValues = Enum.GetValues(typeof(Decorator2D));
            // One slot per enum value. A slot whose prefab fails to load stays null, and
            // GetDecorator2D then returns null for that type.
            m_Decorator2DPool = new Helpers.PrefabPool[enumValues.Length];

            foreach (Decorator2D decType in enumValues)
            {
                CreateDecorator2DPool(decoratorPoolRoot, decType);
            }

            CreatePriceAnimationPool(decoratorPoolRoot);
        }
    }

    /// <summary>
    /// Makes a child GameObject named after the enum value under the pool root and preallocates the
    /// count from the value's attribute, 16 for each current type.
    /// </summary>
    static private void CreateDecorator2DPool(GameObject decoratorPoolRoot, Decorator2D decType)
    {
        Enum enumType = Decorator2DCache.Get((int)decType);
        string prefabPath = EnumHelpers.GetAttribute<Decorator2DAttribute>(ref enumType).PrefabPath;

        GameObject decorator2DPrefab = Resources.Load<GameObject>(prefabPath);
        if (decorator2DPrefab)
        {
            GameObject poolGO = new GameObject(Enum.GetName(typeof(Decorator2D), decType));
            poolGO.transform.parent = decoratorPoolRoot.transform;
            m_Decorator2DPool[(int)decType] = new Helpers.PrefabPool(poolGO, decorator2DPrefab, EnumHelpers.GetAttribute<Decorator2DAttribute>(ref enumType).PreAlloc);
        }
        else
        {
            Debug.LogError(string.Format("Failed to locate '{0}'", prefabPath));
        }
    }

    static private void CreatePriceAnimationPool(GameObject decoratorPoolRoot)
    {
        string prefabPath = "Prefabs/Planning/DecoratorPriceAnimation";

        GameObject priceAnimationPrefab = Resources.Load<GameObject>(prefabPath);
        if (priceAnimationPrefab)
        {
            GameObject poolGO = new GameObject("PriceAnimationPool");
            poolGO.transform.parent = decoratorPoolRoot.transform;
            m_priceAnimationPool = new Helpers.PrefabPool(poolGO, priceAnimationPrefab, 4);
        }
        else
        {
            Debug.LogError(string.Format("Failed to locate '{0}'", prefabPath));
        }
    }

    /// <summary>
    /// Ignores a null object, or pools that were never built or failed to load. The type must be
    /// the one the object was borrowed as.
    /// </summary>
    static private void Put2DDecorator(Decorator2D type, UI_Decorator2DBindings decorator2D)
    {
        if (m_Decorator2DPool != null && decorator2D != null)
        {
            Helpers.PrefabPool decoratorPool = m_Decorator2DPool[(int)type];
            if (decoratorPool != null)
            {
                decoratorPool.Push(decorator2D.gameObject);
            }
        }
    }

    /// <summary>
    /// Returns null when pools were not created or the type's prefab failed to load; callers treat
    /// that as nothing to draw.
    /// </summary>
    static private UI_Decorator2DBindings GetDecorator2D(Decorator2D type)
    {
        UI_Decorator2DBindings decorator2D = null;

        if (m_Decorator2DPool != null)
        {
            Helpers.PrefabPool delPool = m_Decorator2DPool[(int)type];
            if (delPool != null)
            {
                decorator2D = delPool.Pop().GetComponent<UI_Decorator2DBindings>();
            }
        }

        return decorator2D;
    }

    protected virtual void UpdatePrompts() { }

    static public void PutPriceAnimation(UI_Decorator2DPriceAnimation priceAnimation)
    {
        if (m_priceAnimationPool != null && priceAnimation != null)
        {
            m_priceAnimationPool.Push(priceAnimation.gameObject);
        }
    }

    static protected UI_Decorator2DPriceAnimation GetPriceAnimation()
    {
        UI_Decorator2DPriceAnimation priceAnimation = null;

        if (m_priceAnimationPool != null)
        {
            priceAnimation = m_priceAnimationPool.Pop().GetComponent<UI_Decorator2DPriceAnimation>();
        }

        return priceAnimation;
    }

    /// <summary>
    /// Stores the flag for objects borrowed later and applies it now to every registered instance's
    /// held object.
    /// </summary>
    static public void ShowOnScreenIndicator(bool show)
    {
        m_currentlyShowingOnScreenIndicators = show;
        int count = m_all.Length;
        for (int i = 0; i < count; ++i)
        {
            m_all[i].Hide(m_currentlyShowingOnScreenIndicators);
        }
    }

    /// <summary>
    /// Despite the name, true shows and false hides the parent GameObject of the always-on
    /// indicator.
    /// </summary>
    void Hide(bool show)
    {
        if (m_decorator2D != null)
        {
            var gameObject = m_decorator2D.m_alwaysOnScreenIndicator.gameObject.transform.parent.gameObject;
            gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Takes effect on the next UpdateDecorator2D, and only on bindings that have a highlight
    /// indicator.
    /// </summary>
    public void HideHighlight(bool show)
    {
        m_alwaysOnDecoratorHidden = show;
    }
}
