/*
 * Shows a static overlay image at full opacity for a given number of seconds, then hides it by
 * dropping its alpha to zero. Start keeps the image's object active but transparent, so showing
 * and hiding only change alpha. Show records the start time and length, and Update compares
 * elapsed real time against them, so Time.timeScale does not affect the duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_CameraStaticControl : MonoBehaviour
{
    public Image m_staticImage;
    Color m_workColor = new Color();

    bool m_isShowing;
    float m_beganShowTimeStep;
    float m_showLength;

    void Start()
    {
        if (m_staticImage != null)
        {
            m_staticImage.gameObject.SetActive(true);
            SetAlpha(0.0f);
        }
        else
        {
            Debug.LogError("ERROR: UI_CameraStaticControl has no image assigned on script [CLICK ME]", gameObject);
        }
    }

    void Update ()
    {
        if( m_isShowing)
        {
            float tDifference = Time.realtimeSinceStartup - m_beganShowTimeStep;
            if( tDifference > m_showLength)
            {
                SetAlpha(0.0f);
            }
        }
    }

    public void Show( float showLength)
    {
        m_isShowing = true;
        m_beganShowTimeStep = Time.realtimeSinceStartup;
        m_showLength = showLength;
        SetAlpha(1.0f);
    }

    void SetAlpha ( float newVal)
    {
        // Only the alpha channel changes; the image's existing RGB is read back first and kept.
        m_workColor = m_staticImage.color;
        m_workColor.a = newVal;
        m_staticImage.color = m_workColor;
    }
}
