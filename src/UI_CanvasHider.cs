/*
 * On enable, hides the parent canvas, disables the parent UI_Blur and stops button processing in
 * the parent UI_CustomEventSystem. On the third Update after that, it turns all three back on and
 * reports the canvas as shown. Each component is looked up once and cached, and a missing one is
 * logged as an error.
 */
using UnityEngine;

public class UI_CanvasHider : MonoBehaviour
{
    /// <summary>
    /// This is the Update count at which the canvas is revealed. The counter restarts on each
    /// enable, so the delay repeats every time.
    /// </summary>
    private const int kUpdatesBeforeEnabled = 3;
    private Canvas m_canvas;
    private UI_Blur m_blur;
    private int m_updateCount;
    private bool m_isShowingCanvas;
    private UI_CustomEventSystem m_customEventSystem;

    private void OnEnable()
    {
        if (this.m_canvas == null)
        {
            this.m_canvas = base.gameObject.GetComponentInParent<Canvas>();
        }
        if (this.m_canvas != null)
        {
            this.m_canvas.enabled = false;
            // The counter is reset only when a canvas was found.
            this.m_updateCount = 0;
        }
        else
        {
            Debug.LogError("UI_CanvasHider couldn't find a canvas on it's own or a parent GameObject.", this);
        }
        if (this.m_blur == null)
        {
            this.m_blur = base.gameObject.GetComponentInParent<UI_Blur>();
        }
        if (this.m_blur != null)
        {
            this.m_blur.enabled = false;
        }
        else
        {
            Debug.LogError("UI_CanvasHider couldn't find a UI_Blur on it's own or a parent GameObject.", this);
        }
        if (this.m_customEventSystem == null)
        {
            this.m_customEventSystem = base.gameObject.GetComponentInParent<UI_CustomEventSystem>();
        }
        if (this.m_customEventSystem != null)
        {
            this.m_customEventSystem.ProcessButtons(false);
        }
        else
        {
            Debug.LogError("UI_CanvasHider couldn't find a UI_CustomEventSystem on it's own or a parent GameObject.", this);
        }
    }

    private void Update()
    {
        this.m_updateCount++;
        // Because this is an equality check, the reveal runs once per enable: the first Update
        // makes the count 1, and the third makes it 3 and triggers it. After that, the count keeps
        // rising without effect.
        if ((this.m_updateCount == kUpdatesBeforeEnabled) && (this.m_canvas != null))
        {
            this.m_canvas.enabled = true;
            this.m_blur.enabled = true;
            this.m_customEventSystem.ProcessButtons(true);
            // Nothing shown clears this on re-enable.
            this.m_isShowingCanvas = true;
        }
    }

    public bool IsShowingCanvas =>
        this.m_isShowingCanvas;
}
