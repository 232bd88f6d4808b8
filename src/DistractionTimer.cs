/*
 * Floating countdown placed over a world object. One static pool of timer prefabs, loaded from
 * Resources, is built by CreateDistractionTimerPool. ShowTimer pops a timer from it, starts its
 * countdown and binds a camera, and PutTimer pushes the timer back. Each frame, LateUpdate moves
 * the timer to the target's screen position and fades it from opaque at the screen centre to
 * transparent at the edge, and it hides the timer while the target is off-screen. Any phase change
 * into a phase other than Execution returns the timer to the pool through IPhaseState.
 */
using UnityEngine;

public class DistractionTimer : MonoBehaviour, IPhaseState
{
    /// <summary>
    /// Shared by every timer. It stays null until CreateDistractionTimerPool finds the prefab;
    /// while it is null, GetTimer returns null and PutTimer does nothing.
    /// </summary>
    static private Helpers.PrefabPool m_timerNotificationPool = null;

    private RectTransform m_rectTransform = null;
    private Camera m_camera;
    private CanvasGroup m_canvasGroup = null;
    private UI_DigitTextLerp m_timerText = null;
    private GameObject m_target;

    void IPhaseState.PhaseChanged(GameLogic.Phase oldPhase, GameLogic.Phase newPhase)
    {
        if (newPhase != GameLogic.Phase.Execution)
        {
            PutTimer(this);
        }
    }

    void IPhaseState.PostPhaseChanged(GameLogic.Phase oldPhase, GameLogic.Phase newPhase)
    {
    }

    static public void CreateDistractionTimerPool()
    {
        string path = "Prefabs/UI/Timer";
        GameObject timerGameObject = Resources.Load<GameObject>(path);
        if (timerGameObject)
        {
            GameObject poolRoot = new GameObject("TimerPool");
            // We need to add a canvas to the pool so that the canvases on the timers are disabled at the same time.
            // Without the parent canvas, some of the timers can be shown even when the timer pool is disabled.
            Canvas poolCanvas = poolRoot.AddComponent<Canvas>();
            if (poolCanvas != null)
            {
                poolCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            }

            m_timerNotificationPool = new Helpers.PrefabPool(poolRoot, timerGameObject, 4);
        }
        else
        {
            Debug.LogError(string.Format("Failed to locate '{0}'", path));
        }
    }

    static public void PutTimer(DistractionTimer distractionTimer)
    {
        if (m_timerNotificationPool != null && distractionTimer != null)
        {
            m_timerNotificationPool.Push(distractionTimer.gameObject);
        }
    }

    static protected DistractionTimer GetTimer()
    {
        DistractionTimer distractionTimer = null;

        if (m_timerNotificationPool != null)
        {
            // If the popped object lacks a DistractionTimer component, the result is null and
            // ShowTimer returns null without starting anything.
            distractionTimer = m_timerNotificationPool.Pop().GetComponent<DistractionTimer>();
        }

        return distractionTimer;
    }

    static public DistractionTimer ShowTimer(Camera camera, GameObject target, float time)
    {
        DistractionTimer distractionTimer = GetTimer();
        if (distractionTimer != null)
        {
            // The target and the camera are both set within this call, so they are in place before
            // the next LateUpdate reads them.
            distractionTimer.StartTimer(target, time);
            distractionTimer.SetCamera(camera);
        }
        return distractionTimer;
    }

    void Awake()
    {
        m_canvasGroup = GetComponent<CanvasGroup>();
        m_rectTransform = GetComponent<RectTransform>();
        m_timerText = GetComponentInChildren<UI_DigitTextLerp>();

        // The timer starts invisible and stays that way until LateUpdate finds its target on
        // screen.
        m_canvasGroup.alpha = 0.0f;
    }

    void StartTimer(GameObject target, float time)
    {
        m_target = target;
        if (m_timerText != null)
        {
            m_timerText.SetLerpFromValue(time);
            m_timerText.UseScaledTime = true;
            m_timerText.SetTime(time, 0.0f, string.Empty, string.Empty );
        }
    }

    void SetCamera(Camera camera)
    {
        m_camera = camera;
    }

    void LateUpdate()
    {
        // Before ShowTimer assigns a target the method returns here, leaving alpha at whatever it
        // last was: zero after Awake.
        if (m_rectTransform == null || m_target == null) { return; }

        Vector3 targetScreenPosition = m_camera.WorldToScreenPoint(m_target.transform.position);

        Rect screenRect = m_camera.pixelRect;
        // Rect.Contains with a Vector3 tests only x and y against the camera's pixel rect.
        bool targetOnScreen = screenRect.Contains(targetScreenPosition);

        if(targetOnScreen)
        {
            m_rectTransform.position = targetScreenPosition;

            // distance to edge on screen space
            float distanceToPowerOf2 = 0f;
            Vector3 edgeIntersection = OffScreenIndicator.CalculateIntersection(targetScreenPosition, screenRect, ref distanceToPowerOf2);

            // distance from edge on viewspace
            float halfWidth = screenRect.width * 0.5f;
            float halfHeight = screenRect.height * 0.5f;
            // Both distances are measured from the centre of the camera's pixel rect: one to the
            // target, and one to the edge point returned above.
            float viewSpaceDistance = new Vector2(targetScreenPosition.x - halfWidth - screenRect.xMin, 
                                                  targetScreenPosition.y - halfHeight - screenRect.yMin).magnitude;
            float viewSpaceDistanceToEdge = new Vector2(edgeIntersection.x - halfWidth - screenRect.xMin,
                                                        edgeIntersection.y - halfHeight - screenRect.yMin).magnitude;

            // Show the timer if the target is within the screen rect
            if(viewSpaceDistanceToEdge > float.Epsilon)
            {
                // The alpha is 1 at the centre and 0 at the edge. For example, a target 200 px
                // from the centre with the edge point 400 px away gives 1 - 0.5 = 0.5. When the
                // edge distance is effectively zero, alpha keeps its previous value.
                m_canvasGroup.alpha = 1f - Mathf.Clamp01(viewSpaceDistance / viewSpaceDistanceToEdge);
            }
            
            return;
        }

        // Off screen the timer is only made transparent; it stays active and keeps its target, so
        // it reappears when the target comes back into view.
        m_canvasGroup.alpha = 0.0f;
    }
}
