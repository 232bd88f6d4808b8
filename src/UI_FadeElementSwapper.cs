/*
 * Changes the text, sprite or check box state of a UI element by fading it out, applying the new
 * value, waiting, and fading it back in. Swap calls record the new value and start the sequence.
 * Update then steps a FadeOut, FadeInDelay, FadeIn, Done state machine on real time, so
 * Time.timeScale does not affect it. A new value that is empty, null or DontShow means the element
 * fades out and stays hidden. OnEnable and OnDisable keep an interrupted sequence consistent, and
 * a swap requested while the element waits to fade in does not restart the fade out.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_FadeElementSwapper : MonoBehaviour
{
    public enum CheckBoxState
    {
        Checked,
        UnChecked,
        Empty,
        DontShow
    };

    enum FadeState
    {
        FadeIn,
        FadeInDelay,
        FadeOut,
        Done
    };

    Text m_text;
    string m_newTextValue;

    Image m_image;
    Sprite m_newSpriteValue;

    UI_CheckBox m_checkBox;
    Image[] m_checkBoxTickedImages;
    CheckBoxState m_newCheckBoxState = CheckBoxState.Empty;

    float m_fadeInTime = 1.5f;
    float m_fadeOutTime = 0.2f;
    
    float m_stateTransitionDuration = 0.0f;
    float m_startFadeTime = 0.0f;
    
    float m_startAlphaValue = 0.0f;
    FadeState m_fadeState = FadeState.Done;

    float m_baseDelayLength = -1.0f;
    float m_customDelayLength = 0.0f;

    bool m_hasSetup = false;

    Sprite m_initalSprite;


    /// <summary>
    /// Reused for colour edits; UpdateElementAlpha also copies its last value onto the check box
    /// images.
    /// </summary>
    Color m_workColor = new Color();
    void Awake()
    {
        Setup();
    }

    void OnEnable()
    {
        // A sequence interrupted by disabling restarts hidden in the delay state; the delay is
        // still measured from the old m_startFadeTime.
        if (m_fadeState != FadeState.Done)
        {
            UpdateElementAlpha( 0.0f );
            m_fadeState = FadeState.FadeInDelay;
        }
    }

    private void Setup()
    {
        if (!m_hasSetup)
        {
            m_hasSetup = true;

            m_text = GetComponent<Text>();
            m_image = GetComponent<Image>();
            
            if( m_image != null )
            {
                m_initalSprite = m_image.sprite;
                // Seeding the pending sprite with the current one keeps ElementHasNewValue true
                // for a plain image until a swap changes it.
                m_newSpriteValue = m_image.sprite;
            }

            m_checkBox = GetComponent<UI_CheckBox>();
            if (m_checkBox != null)
            {
                if (m_image == null)
                {
                    Debug.LogError("Error: UI_FadeCheckBoxSwapper attached to a script that doesn't have an image component at the same level [CLICK ME]", gameObject);
                }

                // includeInactive true also collects images on disabled children, so hidden tick
                // marks follow alpha changes too.
                m_checkBoxTickedImages = m_checkBox.GetComponentsInChildren<Image>(true);
            }

            if (m_text == null && m_image == null && m_checkBox == null)
            {
                Debug.LogError("Error: UI_FadeTextSwapper attached to a game object without a text componenet [CLICK ME]", gameObject);
            }
        }
    }
        

    void OnDisable()
    {
        if (m_fadeState != FadeState.Done)
        {
            // Disabling mid-sequence applies the pending value at once and leaves the element
            // hidden; it fades in after re-enabling only if that value is non-empty.
            UpdateElementValue();
            UpdateElementAlpha( 0.0f );
            m_fadeState = ElementHasNewValue() ? FadeState.FadeInDelay : FadeState.Done;
        }
    }


    void Update()
    {
        if (m_fadeState != FadeState.Done)
        {
            // Both fades and the delay measure time from m_startFadeTime, which is reset when a
            // swap starts a fade out and when the fade in begins.
            m_stateTransitionDuration = Time.realtimeSinceStartup - m_startFadeTime;

            if (m_fadeState == FadeState.FadeOut)
            {
                // Mathf.Lerp clamps its fraction, so alpha reaches exactly zero once 0.2 seconds
                // have passed, and the equality test below can then succeed.
                float currentAlpha = Mathf.Lerp(m_startAlphaValue, 0.0f, m_stateTransitionDuration / m_fadeOutTime);
                UpdateElementAlpha( currentAlpha );

                if (GetElementAlpha() == 0.0f)
                {
                    if ( ElementHasNewValue() )
                    {
                        UpdateElementValue();
                        m_fadeState = FadeState.FadeInDelay;
                    }
                    else
                    {
                        m_fadeState = FadeState.Done;
                    }
                }
            }
            else if (m_fadeState == FadeState.FadeInDelay)
            {
                // The timer was not reset on leaving FadeOut, so after a fade out this is measured
                // from its start. With the defaults the threshold is 1.5 - 1.0 + 0 = 0.5 seconds,
                // which leaves the element hidden for about 0.3 seconds after its 0.2-second fade
                // out.
                if (m_stateTransitionDuration > m_fadeInTime + m_baseDelayLength + m_customDelayLength )
                {
                    // A swap arriving during the delay keeps this state but replaces the pending
                    // value, so it is applied here.
                    if (ElementHasNewValue())
                    {
                        UpdateElementValue();
                    }

                    // Restarting the timer lets the fade in run its full 1.5 seconds from alpha
                    // zero.
                    m_startFadeTime = Time.realtimeSinceStartup;
                    m_fadeState = FadeState.FadeIn;
                }
            }
            else if (m_fadeState == FadeState.FadeIn)
            {
                float currentAlpha = Mathf.Lerp(0.0f, 1.0f, m_stateTransitionDuration / m_fadeInTime);
                UpdateElementAlpha( currentAlpha );

                if (GetElementAlpha() == 1.0f)
                {
                    m_fadeState = FadeState.Done;
                }
            }
        }
    }

    public void SwapText(string newText, float fadeInDelay = 0.0f, bool instantSetFade = false)
    {
        StartSwap(newText, null, CheckBoxState.Empty, fadeInDelay, instantSetFade);
    }

    public void SwapSprite(Sprite newSprite, float fadeInDelay = 0.0f, bool instantSetFade = false)
    {
        StartSwap(null, newSprite, CheckBoxState.Empty, fadeInDelay, instantSetFade);
    }

    public void SwapCheckBoxState(CheckBoxState newCheckBoxState, float fadeInDelay = 0.0f, bool instantSetFade = false)
    {
        // Passes the current sprite so UpdateElementValue leaves the image's sprite unchanged and
        // only the check box changes.
        StartSwap(null, CurrentSprite(), newCheckBoxState, fadeInDelay, instantSetFade);
    }

    private void StartSwap(string newText, Sprite newSprite, CheckBoxState newCheckBoxState, float fadeInDelay = 0.0f, bool instantSetFade = false)
    {
        m_newTextValue = newText;
        m_newSpriteValue = newSprite;
        m_newCheckBoxState = newCheckBoxState;
        
        if (!instantSetFade)
        {
            // Taking the current alpha lets a fade out begin from a partly faded element without a
            // jump.
            SetupSpecificElement();
            
            // We always want the timer to be from the start of the fadeOut step.
            // If we already have some of the fade out happenning at the moment we don't want to reset it from here.
            if( m_fadeState != FadeState.FadeOut )
            {
                m_startFadeTime = Time.realtimeSinceStartup;
            }

            // Don't want to stop a fade in a delayed state as you probably want to view what's currently there.
            if (m_fadeState != FadeState.FadeInDelay)
            {
                m_fadeState = FadeState.FadeOut;
            }

            // A request with no value always fades out, even from the delay state, so the element
            // ends hidden.
            if (!ElementHasNewValue())
            {
                m_fadeState = FadeState.FadeOut;
            }
            
            m_customDelayLength = fadeInDelay;
        }
        else
        {
            // Instant mode skips the state machine: a value is applied at full alpha, and an empty
            // one hides the element at once.
            if( ElementHasNewValue() )
            {
                UpdateElementValue();
                UpdateElementAlpha( 1.0f );
            }
            else
            {
                UpdateElementAlpha( 0.0f );
            }
            
            m_fadeState = FadeState.Done;
        }
    }

    /// <summary>
    /// When both Text and Image exist, the Image's alpha wins because it is read last.
    /// </summary>
    private void SetupSpecificElement()
    {
        if (m_text != null)
        {
            m_startAlphaValue = m_text.color.a;
        }
        if (m_image != null)
        {
            m_startAlphaValue = m_image.color.a;
        }
    }

    /// <summary>
    /// Text is checked first, so with both components the text's alpha drives the state
    /// transitions.
    /// </summary>
    private float GetElementAlpha()
    {
        if (m_text != null)
        {
            return m_text.color.a;
        }
        if (m_image != null)
        {
            return m_image.color.a;
        }
        
        Debug.LogError("Error: Getting Alpha for UI_FadeElementSwapper that doesn't have a fadeable component attached [CLICK ME]", gameObject);
        return 0.0f;
    }

    private void UpdateElementAlpha(float alpha)
    {
        if (m_text != null)
        {
            m_workColor = m_text.color;
            m_workColor.a = alpha;
            m_text.color = m_workColor;
        }
        if (m_image != null)
        {
            m_workColor = m_image.color;
            m_workColor.a = alpha;
            m_image.color = m_workColor;            
        }


        if( m_checkBox != null )
        {
            for (int i = 0; i < m_checkBoxTickedImages.Length; i++)
            {
                m_checkBoxTickedImages[i].color = m_workColor;
            }
        }   
    }

    private void UpdateElementValue()
    {
        if ( m_text != null && m_text.text != m_newTextValue)
        {
            m_text.text = m_newTextValue;
        }
        if ( m_image != null && m_image.sprite != m_newSpriteValue)
        {
            m_image.sprite = m_newSpriteValue;
        }
        if ( m_checkBox != null )
        {
            switch (m_newCheckBoxState)
            {
                case CheckBoxState.Checked:
                    m_checkBox.SetChecked(true);
                    break;
                case CheckBoxState.UnChecked:
                    m_checkBox.SetChecked(false);
                    break;
                case CheckBoxState.Empty:
                    m_checkBox.Clear();
                    break;
            }
        }
    }

    /// <summary>
    /// Checked in priority order: a text element needs a non-empty string, a plain image a non-null
    /// sprite, and a check box any state but DontShow.
    /// </summary>
    private bool ElementHasNewValue()
    {
        if (m_text != null)
        {
            return !string.IsNullOrEmpty(m_newTextValue);
        }
        if (m_image != null && m_checkBox == null)
        {
            return m_newSpriteValue != null;
        }
        if ( m_checkBox != null )
        {
            return m_newCheckBoxState != CheckBoxState.DontShow;
        }

        Debug.LogError("Error: Getting Alpha for UI_FadeElementSwapper that doesn't have a fadeable component attached [CLICK ME]", gameObject);
        return false;
    }

    public string CurrentText()
    {
        return m_text.text;
    }

    public Sprite CurrentSprite()
    {
        return m_image.sprite;
    }

    public Sprite InitalSprite()
    {
        return m_initalSprite;
    }

    public bool IsFading()
    {
        return m_fadeState != FadeState.Done;
    }
}
