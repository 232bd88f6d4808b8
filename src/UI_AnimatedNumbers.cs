/*
 * Fills text fields with random digit strings and keeps them flickering: single characters are
 * swapped for random digits every few hundredths of a second, and each field occasionally flashes
 * by toggling its alpha rapidly. Start writes a string of digits into every Text first, and only
 * then wraps each one in a TextData, whose constructor reads the colour and text it will animate.
 * Update ticks every TextData once per frame, and all timing uses realtimeSinceStartup or unscaled
 * delta time.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AnimatedNumbers : MonoBehaviour
{
	//Top bar controller
    public Text[] m_texts;

    private TextData[] m_textData;

    /// <summary>
    /// Per-text state machine: it stays idle until a random wait elapses, then flashes for 0.25 to
    /// 0.4 seconds alternating between a low phase and a high phase, then returns to idle with a
    /// new wait.
    /// </summary>
    private class TextData
    {
        public Text m_text;

        //Animate Stuff
        private float m_lastChangeTime;
        private float delayBetweenChange = 0.1f;

        /// <summary>
        /// Reused for every character swap rather than allocated each time.
        /// </summary>
        private System.Text.StringBuilder m_stringBuilder;

        private Color m_startColor;
        private bool m_isFlashing;
        private float m_flashLength;
        private float m_timeToNextFlash;
        private float m_flashStartTime;
        private float m_lastFlashTime;

        private float m_flashTime;

        private float m_flashLowAlphaTime = 0.1f;
        private float m_flashHighAlphaTime = 0.1f;

        private bool m_flashingLow = true;

        private Color m_adjustedFlashColor;

        public TextData(Text text)
        {
            m_text = text;
            m_stringBuilder = new System.Text.StringBuilder();

            m_startColor = m_text.color;

            ResetText();
            // Runs after m_startColor is captured and replaces the text's alpha with a random
            // value from 0.01 to 0.2, so every text starts faint whatever its designed alpha.
            ChooseRandomTextAlpha();
            ChooseRandomNewHighAlphaTime();
            ChooseRandomNewLowAlphaTime();
        }

        private void ChangeString()
        {
            // The integer overload of Random.Range excludes the max, so the index is always a
            // valid position in the current text.
            int intToReplace = UnityEngine.Random.Range(0, m_text.text.Length);
            m_stringBuilder.Length = 0;
            m_stringBuilder.Capacity = 0; 
            m_stringBuilder.Append(m_text.text);
            // This Replace overload limits the search to one character at the chosen index, so
            // only that position changes even if the same character appears elsewhere in the
            // string.
            m_stringBuilder.Replace(m_text.text[intToReplace].ToString(), UnityEngine.Random.Range(0, 9).ToString(), intToReplace, 1);
            m_text.text = m_stringBuilder.ToString();
            m_lastChangeTime = Time.realtimeSinceStartup;

            // The next swap happens after a random 0.01 to 0.1 seconds.
            delayBetweenChange = UnityEngine.Random.Range(1f, 10f) / 100f;
        }

        public void Update()
        {
            if (Time.realtimeSinceStartup - m_lastChangeTime > delayBetweenChange)
            {
                ChangeString();
            }

            if (!m_isFlashing)
            {
                //see if we should begin a flash
                if (Time.realtimeSinceStartup - m_lastFlashTime > m_timeToNextFlash)
                {
                    m_isFlashing = true;
                    m_flashStartTime = Time.realtimeSinceStartup;
                    // Each flash picks a new base alpha, which ResetText later restores, so a
                    // text's resting alpha changes after every flash.
                    ChooseRandomTextAlpha();
                }
            }
            else
            {
                //flash for X seconds then reset back to normal
                if (Time.realtimeSinceStartup - m_flashStartTime < m_flashLength)
                {
                    // Phase timer; the modulo on each switch carries any overshoot into the next
                    // phase.
                    m_flashTime += Time.unscaledDeltaTime;

                    //we're lerping back and forwards from low -> high alpha
                    if (m_flashingLow)
                    {
                        if (m_flashTime > m_flashLowAlphaTime)
                        {
                            m_flashingLow = !m_flashingLow;
                            m_flashTime = m_flashTime % m_flashLowAlphaTime;
                            // m_adjustedFlashColor is written only on phase switches, so the
                            // colour applied below stays the same for a whole phase.
                            m_adjustedFlashColor = m_startColor;
                            ChooseRandomNewLowAlphaTime();                            
                        }
                    }
                    else
                    {
                        if (m_flashTime > m_flashHighAlphaTime)
                        {
                            m_flashingLow = !m_flashingLow;
                            m_flashTime = m_flashTime % m_flashHighAlphaTime;
                            m_adjustedFlashColor = new Color(m_startColor.r, m_startColor.g, m_startColor.b,
                                UnityEngine.Random.Range(1, m_text.color.a) / 100);
                            ChooseRandomNewHighAlphaTime();
                        }
                    }

                    m_text.color = m_adjustedFlashColor;
                }
                else
                {
                    //end of flash
                    m_isFlashing = false;
                    ResetText();
                }
            }
        }

        private void ResetText()
        {
            // Integer overload: a whole number of seconds from 0 to 29 before the next flash may
            // start.
            m_timeToNextFlash = UnityEngine.Random.Range(0, 30);
            m_lastFlashTime = Time.realtimeSinceStartup;
            m_flashLength = UnityEngine.Random.Range(25f, 40f) / 100f;
            m_text.color = m_startColor;
        }

        private void ChooseRandomTextAlpha()
        {
            m_startColor = new Color(m_startColor.r, m_startColor.g, m_startColor.b,
                UnityEngine.Random.Range(1f, 20f) / 100f);

            m_text.color = m_startColor;
        }

        private void ChooseRandomNewLowAlphaTime()
        {
            // Each phase lasts 0.01 to 0.02 seconds, so a 0.3 second flash allows about 15 to 30
            // switches; there are fewer at low frame rates because only one switch happens per
            // frame.
            m_flashLowAlphaTime = UnityEngine.Random.Range(1f, 2f) / 100f;
        }

        private void ChooseRandomNewHighAlphaTime()
        {
            m_flashHighAlphaTime = UnityEngine.Random.Range(1f, 2f) / 100f;
        }
    }

	void Start ()
    {
        foreach (Text text in m_texts)
        {
            // The integer overload excludes 15, so each string has 7 to 14 digits.
            int randomNumberOfPhoneNumber = UnityEngine.Random.Range(7, 15);
            string phoneNumberText = string.Empty;
            
            for (int i = 0; i < randomNumberOfPhoneNumber; i++)
            {
                phoneNumberText += UnityEngine.Random.Range(0, 9);
            }

            text.text = phoneNumberText;
        }

        m_textData = new TextData[m_texts.Length];

        for (int i = 0; i < m_texts.Length; i++)
        {
            m_textData[i] = new TextData(m_texts[i]);
        }
	}

    void Update()
    {
        foreach (TextData text in m_textData)
        {
            text.Update();
        }
    }
}
