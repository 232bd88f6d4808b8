using UnityEngine;
using UnityEngine.UI;

// This class provides functionality for masking out Images in our UI using fill amount, it allows you to call a TransitionOn()
// & TransitionOff() with differing fill orientations (up/down, left/right) and works for differing image shapes (square, round etc.)
// There are also booleans for just instantly transitioning (i.e. no animation)
public class UI_WipeMask : MonoBehaviour {
    /// <summary>
    /// Overwritten in Awake with this object's own Image, so any assigned reference is replaced.
    /// </summary>
    public Image m_maskImage;           // An Image component used as the mask
    private float m_transitionTime;     // the length of the transition
    private float m_timeInState;        // how long we have currently been in the transition
    /// <summary>
    /// False makes TransitionOn snap straight to full instead of animating.
    /// </summary>
    public bool m_doTransitionOn = true;   // switch between actualy enabling the image, or just turning it on (or off when animating off)

    public WipeDir       m_transitionOnDir;     // The direction to wipe on
    public WipeDir      m_transitionOffDir;    // The direction to wipe off
    /// <summary>
    /// A wipe off shrinks the fill, so the fill origin is the opposite side of the direction the
    /// image should disappear toward.
    /// </summary>
    private WipeDir     m_actualTransitionOffDir;    // The actual direction for the TransitionOff, it's logically inverted from the desired TransitionOffDirection [m_transitionOffDir]

    WipeState currentWipeState = WipeState.Done;
    /// <summary>
    /// False makes TransitionOff snap straight to empty instead of animating.
    /// </summary>
    public bool m_doTransitionOff = true;

    // Use this for initialization
	void Awake ()
    {
        m_maskImage = gameObject.GetComponent<Image>();
	}

    // Sets the fillAmount to 0 or 1 depending, for the initial state on Enabling
    void OnEnable()
    {
        // Starts empty when it will animate on, otherwise full.
        m_maskImage.fillAmount = m_doTransitionOn ? 0.0f : 1.0f;
    }

    // sets the direction of the transition off, which is logically inverted (i.e. if we want to transition to the right, we actually
    // transition from left)
    void WorkOutActualTransitionOffDir()
    {
        switch( m_transitionOffDir)
        {
            case WipeDir.LeftToRight:
                m_actualTransitionOffDir = WipeDir.RightToLeft;
                break;
            case WipeDir.RightToLeft:
                m_actualTransitionOffDir = WipeDir.LeftToRight;
                break;
            case WipeDir.TopToBottom:
                m_actualTransitionOffDir = WipeDir.BottomToTop;
                break;
            case WipeDir.BottomToTop:
                m_actualTransitionOffDir = WipeDir.TopToBottom;
                break;
            default:
                break;
        }
    }
    
    public enum WipeDir
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop
    }

    private enum WipeState
    {
        On,
        Off,
        Done
    }

    // Call to begin the mask on movement, sets the enum state, the transition time 
    // and initial m_timeInState 'fillAmount' depending on whether we're on the initial state or moving
    public void TransitionOn( float time)
    {
        if( currentWipeState != WipeState.On)
        {
            // Skipped when already finished and fully shown, so repeat calls don't restart a
            // completed wipe.
            if( currentWipeState != WipeState.Done || m_maskImage.fillAmount != 1.0f)
            {
                ApplyWipeDir(m_transitionOnDir);
                currentWipeState = WipeState.On;
                m_transitionTime = time;
                if (m_doTransitionOn)
                {
                    m_timeInState = 0.0f;
                }
                else
                {
                    // Starting at the end time makes the next Update finish immediately, which
                    // gives the snap.
                    m_timeInState = time;
                }
            }
        }
    }

    // call to begin the mask off movement, sets the enum state, the transition time, actual transition off direction and 
    // initial fillAmount, depending on whether we're on the initial state or moving
    public void TransitionOff(float time)
    {
        if (currentWipeState != WipeState.Off)
        {
            // Skipped when already finished and fully hidden.
            if( currentWipeState != WipeState.Done || m_maskImage.fillAmount != 0.0f)
            {
                currentWipeState = WipeState.Off;
                m_transitionTime = time;
                WorkOutActualTransitionOffDir(); // sets the new actual transition off dir according to the differing mask dir and the logical wipeDir chosen
                ApplyWipeDir(m_actualTransitionOffDir);
                if (m_doTransitionOff)
                {
                    m_timeInState = 0.0f;
                }
                else
                {
                    m_timeInState = time;
                }
            }
        }
    }

    // Sets the parameters of the image mask for the desired direction (build up or wipe off)
    void ApplyWipeDir( WipeDir direction)
    {
        switch (direction)
        {
            case WipeDir.LeftToRight:
                m_maskImage.fillMethod = Image.FillMethod.Horizontal;
                m_maskImage.fillOrigin = 0;
                break;
            case WipeDir.RightToLeft:
                m_maskImage.fillMethod = Image.FillMethod.Horizontal;
                m_maskImage.fillOrigin = 1;
                break;
            case WipeDir.TopToBottom:
                m_maskImage.fillMethod = Image.FillMethod.Vertical;
                m_maskImage.fillOrigin = 1;
                break;
            case WipeDir.BottomToTop:
                m_maskImage.fillMethod = Image.FillMethod.Vertical;
                m_maskImage.fillOrigin = 0;
                break;
            default:
                break;
        }
    }
    
    void Update ()
    {
        // Unscaled time, so wipes keep playing while the game is paused or slowed.
        m_timeInState += Time.unscaledDeltaTime; 
        // A zero transition time always lands here, so it completes in one frame with no division
        // by zero.
        if (m_timeInState >= m_transitionTime)
        {
            // if we've gone past the finish time, clamp the value and make us stop
            m_timeInState = m_transitionTime;
            switch (currentWipeState)
            {
                case WipeState.On:
                    m_maskImage.fillAmount = 1.0f;
                    currentWipeState = WipeState.Done;
                    break;
                case WipeState.Off:
                    m_maskImage.fillAmount = 0.0f;
                    currentWipeState = WipeState.Done;
                    break;
                default:
                    break;
            }
        }
        else
        {
            // direct the fill amount from 0 to 1 (if on) or 1 to 0 (if off)
            switch (currentWipeState)
            {
                case WipeState.On:
                    // E.g. 0.25s into a 1s wipe on gives fill 0.25; wiping off gives 0.75.
                    m_maskImage.fillAmount = m_timeInState / m_transitionTime;
                    break;
                case WipeState.Off:
                    m_maskImage.fillAmount = 1.0f - (m_timeInState / m_transitionTime);
                    break;
                default:
                    break;
            }
        }
    }
}
