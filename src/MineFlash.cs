/*
 * Blinks the renderer of the assigned flash object on and off at a fixed interval while flashing
 * is on. Placed items start the blinking with Flash and end it with StopFlash, which leaves the
 * object visible.
 */
using UnityEngine;

public class MineFlash : MonoBehaviour
{
    public GameObject m_flashObject;
    public float m_flashDelay = 0.1f;
    public bool m_flashOnStart;

    Renderer m_renderer;
    bool m_doFlash;
    float m_flashTime;

    void Start()
    {
        m_renderer = m_flashObject.GetComponent<Renderer>();

        if (m_flashOnStart)
        {
            m_renderer.enabled = true;
            m_doFlash = true;
        }
        else
        {
            m_renderer.enabled = false;
            m_doFlash = false;
        }
    }

    void Update()
    {
        if (m_doFlash)
        {
            if (m_flashTime < m_flashDelay)
            {
                m_flashTime += Time.deltaTime;
            }
            else
            {
                m_renderer.enabled = !m_renderer.enabled;
                // The modulo keeps the overshoot. With a delay of 0.1 and an accumulated 0.12, the
                // renderer toggles and the timer restarts at 0.02. Time is not added on the frame
                // that toggles.
                m_flashTime %= m_flashDelay;
            }
        }
    }

    public void Flash()
    {
        m_flashTime = 0.0f;
        m_doFlash = true;

        if (m_renderer)
        {
            m_renderer.enabled = true;
        }
    }

    public void StopFlash()
    {
        m_doFlash = false;
        m_renderer.enabled = true; // turn on the mesh render on this so the mine becomes visible after flash enabled
    }
}
