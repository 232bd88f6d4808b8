/*
 * Spins a saving icon 45 degrees per second clockwise and pulses its alpha between 1 and 0.3 at
 * one unit per second, about 0.7 seconds each way. The image's own RGB is kept. Unscaled delta
 * time keeps it animating while time is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SaveIcon : MonoBehaviour
{
	public Image m_savingIcon;

    private float m_rotateSpeed = 45;

	private bool m_fadeOut = true;
    private float m_minAlpha = 0.3f;
    private float m_alpha = 1f;

	void Update ()
    {        
        m_savingIcon.transform.Rotate(new Vector3(0f, 0f, -m_rotateSpeed * Time.unscaledDeltaTime));
        if (m_fadeOut)
        {
            //fade to 30% alpha
            if (m_alpha > m_minAlpha)
            {
                m_alpha -= 1f * Time.unscaledDeltaTime;
            }
            else
            {
                // Clamps the overshoot before reversing, so the alpha never rests below the
                // minimum.
                m_alpha = m_minAlpha;
                m_fadeOut = false;
            }
        }
        else
        {
            //time to fade back to 100%
            if (m_alpha < 1f)
            {
                // Symmetric to the fade out: the alpha climbs until it reaches 1, then clamps and
                // reverses.
                m_alpha += 1f * Time.unscaledDeltaTime;
            }
            else
            {
                m_alpha = 1f;
                m_fadeOut = true;
            }
        }

        m_savingIcon.color = new Color(m_savingIcon.color.r, m_savingIcon.color.g, m_savingIcon.color.b, m_alpha);
	}
}
