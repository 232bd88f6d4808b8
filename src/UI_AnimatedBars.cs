/*
 * Animates a row of bar images so that each bar's fill amount eases toward random targets on its
 * own schedule, while a highlight walks along the row lighting one bar at a time. Awake wraps
 * every image in a BarInfo and copies the first image's colour as the base colour, so the array
 * needs at least one element. Each Update first advances the pulsing highlight alpha and then
 * steps the highlighted index every 0.1 seconds of unscaled time. It then ticks every BarInfo with
 * the real time since startup and paints each bar with either the base colour or the highlight
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AnimatedBars : MonoBehaviour
{
    //Top bar controller
    public Image[] m_barImages;

    private BarInfo[] m_barInfos;

    private Color m_startColor;
    private Color m_highlightColor;

    /// <summary>
    /// Stored as a float but compared against integer loop indices; it counts from 0 up to the bar
    /// count inclusive before wrapping.
    /// </summary>
    private float m_highlightedIndex;
    private float m_changeTime;
    private float m_highlightStartTime;

    private float m_timeOnEachIndex = 0.1f;

    private bool m_highlighLerpDirection = true;

    private float m_lerpTime = 3;

    private float m_minAlpha;
    private float m_maxAlpha;

    /// <summary>
    /// Animates one bar's fill: each segment runs from the fill at the moment ChooseNextPos is
    /// called to a random target in 0..1, over a random duration of 0.1 to 1 seconds.
    /// </summary>
    private class BarInfo
    {
        private float m_targetValue;
        /// <summary>
        /// True when the target is at or above the starting fill, so the bar grows; false when it
        /// shrinks.
        /// </summary>
        private bool m_targetValueLess;
        public Image m_image;

        private float m_lerpTime;
        private float m_beginLerpValue;
        private float m_beginTime;

        public BarInfo(Image image)
        {
            m_image = image;
            m_image.fillAmount = UnityEngine.Random.Range(0f, 1f);
            // The begin time here is 0, while Update passes the real time since startup, so the
            // first segment's lerp factor is already at or past 1 and the bar jumps straight to
            // its first target.
            ChooseNextPos(0);
        }

        public void ChooseNextPos(float time)
        {
            m_targetValue = UnityEngine.Random.Range(0f, 1f);

            if (m_targetValue < m_image.fillAmount)
            {
                m_targetValueLess = false;
            }
            else
            {
                m_targetValueLess = true;
            }

            m_lerpTime = UnityEngine.Random.Range(0.1f, 1f);

            m_beginLerpValue = m_image.fillAmount;
            m_beginTime = time;
        }

        public void Update(float time)
        {
            float currentFillAmount = m_image.fillAmount;

            float timePassed = time - m_beginTime;

            float lerpValue = m_image.fillAmount;

            // Mathf.Lerp clamps its factor to 1, so once the duration has passed the fill lands
            // exactly on the target. On the next call the comparison fails and a new segment
            // starts, and the fill stays unchanged for that frame.
            if(m_targetValueLess)
            {
                if(currentFillAmount < m_targetValue)
                {
                    lerpValue = Mathf.Lerp(m_beginLerpValue, m_targetValue, timePassed/m_lerpTime);
                }
                else
                {
                    ChooseNextPos(time);
                }
            }
            else
            {
                if (currentFillAmount > m_targetValue)
                {
                    lerpValue = Mathf.Lerp(m_beginLerpValue, m_targetValue, timePassed / m_lerpTime);
                }
                else
                {
                    ChooseNextPos(time);
                }
            }

            m_image.fillAmount = lerpValue;
        }
    }

    void Awake ()
    {
        m_barInfos = new BarInfo[m_barImages.Length];

        for (int i = 0; i < m_barImages.Length; i++)
        {
            m_barInfos[i] = new BarInfo(m_barImages[i]);
        }

        m_startColor = new Color(m_barImages[0].color.r, m_barImages[0].color.g, m_barImages[0].color.b, m_barImages[0].color.a);
        m_highlightColor = new Color(m_startColor.r, m_startColor.g, m_startColor.b, m_startColor.a + 100);
        m_minAlpha = m_startColor.a;//from the normal bar alpha
        m_maxAlpha = 0.470588243f;
    }
	
	void Update ()
    {
        float timeInThisSequence = Time.realtimeSinceStartup - m_highlightStartTime;
        float newA = m_highlightColor.a;

        if (m_highlighLerpDirection)
        {
            // The alpha eases between m_minAlpha and m_maxAlpha over m_lerpTime (3 seconds) in
            // each direction; when a bound is reached, the direction flips and the sequence timer
            // restarts from now.
            if (m_highlightColor.a < m_maxAlpha)
            {
                newA = Mathf.Lerp(m_minAlpha, m_maxAlpha, timeInThisSequence / m_lerpTime);
            }
            else
            {
                m_highlighLerpDirection = !m_highlighLerpDirection;
                m_highlightStartTime = Time.realtimeSinceStartup;
            }
        }
        else
        {
            if (m_highlightColor.a > m_minAlpha)
            {
                newA = Mathf.Lerp(m_maxAlpha, m_minAlpha, timeInThisSequence / m_lerpTime);
            }
            else
            {
                m_highlighLerpDirection = !m_highlighLerpDirection;
                m_highlightStartTime = Time.realtimeSinceStartup;
            }
        }

        m_highlightColor = new Color(m_highlightColor.r, m_highlightColor.g, m_highlightColor.b, newA);

        // The index advances once the accumulated unscaled time reaches 0.1, and the modulo
        // carries the overshoot forward: for example, 0.13 accumulated leaves 0.03 toward the next
        // step.
        if (m_changeTime < m_timeOnEachIndex)
        {
            m_changeTime += Time.unscaledDeltaTime;
        }
        else
        {
            // With 4 bars the index goes 0, 1, 2, 3, 4 and then back to 0; at 4 no bar matches it,
            // so the whole row shows the base colour for that step.
            if (m_highlightedIndex < m_barInfos.Length)
            {
                m_highlightedIndex++;
            }
            else
            {
                m_highlightedIndex = 0;
            }
            m_changeTime = m_changeTime % m_timeOnEachIndex;
        }

        for (int i = 0; i < m_barInfos.Length; i++)
        {
            BarInfo info = m_barInfos[i];
            info.Update(Time.realtimeSinceStartup);
            if (i != m_highlightedIndex)
            {
                info.m_image.color = m_startColor;
            }
            else
            {
                info.m_image.color = m_highlightColor;
            }
        }
	}
}
