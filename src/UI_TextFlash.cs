/*
 * Flashes a Text component between a flash colour and its starting colour for a set length of
 * scaled game time after Flash is called. Update adds delta time to both the toggle interval and
 * the total length, and the colour flips each time the interval passes. Once the total length has
 * passed, the next interval end stops flashing and restores the start colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TextFlash : MonoBehaviour {

    Text m_textComponent;
    Color m_textStartColor;

    public Color m_flashColor = new Color(201.0f/255.0f, 22.0f/255.0f, 22.0f/255.0f, 255.0f);
    bool m_isFlashing = false;
    bool m_textIsFlashColor = true;
    public float m_flashFrequency = 0.2f;
    public float m_flashingLength = 3.0f;
    float m_flashTime = 0.0f;
    float m_totalFlashingTime = 0.0f;
    
    void Start ()
    {
        m_textComponent = GetComponent<Text>();
        if( m_textComponent != null)
        {
            m_textStartColor = m_textComponent.color;
        } else
        {
            Debug.LogError("Error: UI_TextFlash with no text component assigned [CLICK ME]", this);
        }
        
    }
    
    void Update()
    {
        if( m_isFlashing)
        {
            bool hasFinished = false;
            if( m_totalFlashingTime < m_flashingLength)
            {
                m_totalFlashingTime += Time.deltaTime;
            } else
            {
                hasFinished = true;
            }

            if( m_flashTime < m_flashFrequency)
            {
                m_flashTime += Time.deltaTime;
            }  else if( !hasFinished)
            {
                m_textIsFlashColor = !m_textIsFlashColor;
                // The overshoot past the interval is kept so later flips stay on schedule, e.g.
                // 0.23 with a frequency of 0.2 leaves 0.03.
                m_flashTime = m_flashTime % m_flashFrequency;
            } else   // time to end the flashing
            { 
                m_isFlashing = false;
                ResetFlash();
            }

            m_textComponent.color = m_textIsFlashColor ? m_flashColor : m_textStartColor;
        }
    }

    public void Flash()
    {
        // Calling Flash while already flashing restarts only the total length; the current phase
        // and colour carry on.
        ResetFlash();
        m_isFlashing = true;
    }

    void ResetFlash()
    {
        m_totalFlashingTime = 0.0f;
        if( !m_isFlashing)
        {
            m_flashTime = 0.0f;
            m_textIsFlashColor = false;
        }
    }
}
