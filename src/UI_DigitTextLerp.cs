/*
 * Animates a number shown in a Text component from a start value to a target over a set time. The
 * number is formatted as a plain integer, a currency amount, an hours:minutes:seconds time or an
 * x/y ratio. A Set call stores the target, duration, format and affixes and restarts the timer;
 * Update then redraws the text every frame from a lerp between the previous and target values.
 * When the duration elapses the targets become the new previous values, so the next Set call
 * animates on from where this one ended, and the SetLerpFrom methods override that start point. An
 * optional visible range hides the text outside given bounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_DigitTextLerp : MonoBehaviour
{
    Text m_textItem;

    public Text TextItem { get { return m_textItem; } }

    float m_maxLerpTime    = 0;
    float m_curLerpTime    = 0;
    string m_prepend       = "";
    string m_append        = "";
    
    float m_floatVal       = 0;
    int m_intVal1          = 0;
    int m_intVal2          = 0;

    float m_previousFloatVal = 0;
    int m_previousIntVal1    = 0;
    int m_previousIntVal2    = 0;

    float m_visibleRangeMinValue = 0.0f;
    float m_visibleRangeMaxValue = float.MaxValue;
    bool m_visibleRangeSet = false;

    /// <summary>
    /// Set by every Set call and cleared once the previous values catch up, so the copy happens
    /// once per animation.
    /// </summary>
    bool m_updatePreviousValuesWhenFinished = false;

    private bool m_useScaledTime = false;

    // Create an enum for the different display types
    enum Mode
    {
        Integer,
        Time,
        Currency,
        Ratio
    };

    Mode m_mode;

    public bool UseScaledTime 
    {
        get { return m_useScaledTime; }
        set { m_useScaledTime = value; }
    }
    
    void Awake()
    {
        m_textItem = GetComponent<Text>();
    }

    void Update()
    {
        //Note: The first *is* the last as this was the value before it changed fully.
        float percentageComplete = (m_maxLerpTime == 0) ? 1.0f : (m_curLerpTime) / m_maxLerpTime;

        string showString;
        float currentLerpValue = 0;
        switch( m_mode )
        {
            case Mode.Integer:
            {
                currentLerpValue = Mathf.Lerp( m_previousFloatVal, m_floatVal, percentageComplete );
                // Casting truncates before formatting; N0 adds culture group separators, so 1234.9
                // shows as 1,234 in an English culture.
                showString = ((int)(currentLerpValue)).ToString("N0");
                m_textItem.text = showString;
                break;
            }
            case Mode.Currency:
            {
                currentLerpValue = Mathf.Lerp( m_previousFloatVal, m_floatVal, percentageComplete );
                // Unlike Integer mode the float is not truncated first, so N0 rounds it.
                showString = m_prepend + (currentLerpValue).ToString ("N0") + m_append;
                m_textItem.text = showString;
                break;
            }
            case Mode.Time:
            {
                currentLerpValue = Mathf.Lerp( m_previousFloatVal, m_floatVal, percentageComplete );
                showString = m_prepend + TimeToString( currentLerpValue ) + m_append;
                m_textItem.text = showString;
                break;
            }
            case Mode.Ratio:
            {
                // The two integer pairs are lerped separately with the same fraction; only the
                // first feeds currentLerpValue and so the visible-range check.
                currentLerpValue = Mathf.Lerp( m_previousIntVal1, m_intVal1, percentageComplete );
                showString = m_prepend + ((int)(currentLerpValue)).ToString("N0")
                    + "/" + ((int)(Mathf.Lerp( m_previousIntVal2, m_intVal2, percentageComplete ))).ToString("N0") + m_append;
                m_textItem.text = showString;
                break;
            }
        }
        
        m_curLerpTime += m_useScaledTime ? Time.deltaTime : Time.unscaledDeltaTime;

        if ( m_updatePreviousValuesWhenFinished && m_curLerpTime >= m_maxLerpTime )
        {
            m_previousFloatVal = m_floatVal;
            m_previousIntVal1 = m_intVal1;
            m_previousIntVal2 = m_intVal2;
            m_updatePreviousValuesWhenFinished = false;
        }


		if( m_visibleRangeSet )
		{
			// Re-evaluated every frame, so the text can appear or disappear partway through an
			// animation as the value crosses a bound.
			m_textItem.enabled = currentLerpValue >= m_visibleRangeMinValue && currentLerpValue <= m_visibleRangeMaxValue;
		}
    }

	public Color color
	{
		get { return m_textItem.color; }
		set { m_textItem.color = value; }
	}

    /// <summary>
    /// Returns the target of the last Set call, not the value currently displayed.
    /// </summary>
    public float GetCurrentLerpFloatVal()
    {
        return m_floatVal;
    }

    public int GetCurrentLerpIntVal()
    {
        return m_intVal1;
    }

    /// <summary>
    /// Copies the current target into the start values; Ratio mode uses the int overload, which
    /// also updates the float start, and leaves the second ratio value's start as it is.
    /// </summary>
    public void SetLerpFromCurrentValue()
    {
        switch( m_mode )
        {
        case Mode.Integer:
            {
                SetLerpFromValue(m_floatVal);
                break;
            }
        case Mode.Currency:
            {
                SetLerpFromValue(m_floatVal);
                break;
            }
        case Mode.Time:
            {
                SetLerpFromValue( m_floatVal );
                break;
            }
        case Mode.Ratio:
            {
                SetLerpFromValue( m_intVal1 );
                break;
            }
        }
    }

    public void SetLerpFromValue( float value )
    {
        m_previousFloatVal = value;
    }

    /// <summary>
    /// Writes both start fields, so it serves the integer-based and float-based modes alike.
    /// </summary>
    public void SetLerpFromValue( int value )
    {
        m_previousIntVal1 = value;
        m_previousFloatVal = value;
    }

    public void SetLerpFromRatioValue( int value )
    {
        m_previousIntVal2 = value;
    }

	public void SetVisibleRange( float min, float max )
	{
		m_visibleRangeMinValue = min;
		m_visibleRangeMaxValue = max;
		m_visibleRangeSet = true;
	}

	public void SetVisibleRange( int min, int max )
	{
		m_visibleRangeMinValue = min;
		m_visibleRangeMaxValue = max;
		m_visibleRangeSet = true;
	}

	public void ClearVisibleRangeLimit()
	{
		m_visibleRangeSet = false;
	}

    public void SetInteger( float lerpTime, int val )
    {
        m_maxLerpTime = lerpTime;
        m_curLerpTime = 0;
        m_mode = Mode.Integer;
        m_floatVal = val;
        m_updatePreviousValuesWhenFinished = true;
    }

    public void SetTime( float lerpTime, float val, string prepend = "" , string append = "")
    {
        m_maxLerpTime = lerpTime;
        m_curLerpTime = 0;
        m_mode = Mode.Time;
        m_prepend = prepend;
        m_append = append;
        m_floatVal = val;
        m_updatePreviousValuesWhenFinished = true;
    }

    public void SetCurrency( float lerpTime, float val, string prepend = "" , string append = "")
    {
        m_maxLerpTime = lerpTime;
        m_curLerpTime = 0;
        m_mode = Mode.Currency;
        m_prepend = prepend;
        m_append = append;
        m_floatVal = val;
        m_updatePreviousValuesWhenFinished = true;
    }

    public void SetRatio (float lerpTime, int x, int y, string prepend = "", string append = "")
    {
        m_maxLerpTime = lerpTime;
        m_curLerpTime = 0;
        m_mode = Mode.Ratio;
        m_prepend = prepend;
        m_append = append;
        m_intVal1 = x;
        m_intVal2 = y;
        m_updatePreviousValuesWhenFinished = true;
    }

    /// <summary>
    /// Example: 3725 seconds gives 3725/3600 = 1 hour, (3725/60)%60 = 2 minutes and 3725%60 = 5
    /// seconds, shown as 01:02:05; hours are not wrapped at 24.
    /// </summary>
    private string TimeToString( float seconds )
    {
        int hours = (int)( seconds / 3600);
        int minutes = (int)( seconds / 60) % 60;
        int secs = (int)( seconds % 60 );

        return string.Format("{0}:{1}:{2}", hours.ToString("D2"),minutes.ToString("D2"),secs.ToString("D2"));
    }
}
