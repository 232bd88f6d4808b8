/*
 * Shows a score popup that tracks a player's head on screen for two real-time seconds, smoothing
 * its position over the last five samples. Show sets the amount, the icon and the in sound and
 * starts the ScaleUp animation; once the deadline passes, DUOUpdate clears ScaleUp and plays an
 * out sound once. A score arriving mid-display waits in one pending slot until AnimationCallBack,
 * called by the animation, ends the display and shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreNotification : GenericDeterministicUpdateObject
{
    /// <summary>
    /// Measured against Time.realtimeSinceStartup, so the duration ignores time scale.
    /// </summary>
    private const float m_displayScoreTime = 2f;
    private const float m_offsetAboveHeadDistance = 1.0f;
    private const int m_numPositionsToAverageOver = 5;

    public Animator m_effectAnimator;
    public Sprite m_creditsIcon;
    public Sprite m_xpIcons;
    public Image m_iconImage;

    /// <summary>
    /// Ring buffer of screen positions; the popup sits at their mean, which smooths frame-to-frame
    /// jitter.
    /// </summary>
    private Vector3[] m_previousPositions = new Vector3[m_numPositionsToAverageOver];

    private Text m_scoreText;
    private Image m_scoreIcon;
    private RectTransform m_rectTransform;
    private UserManager m_userManager;
    private AudioManager m_audioManager;

    private UserManager.PlayerNumber m_currentPlayerNumber;
    private float m_displayEndTime;
    /// <summary>
    /// Next slot to write in m_previousPositions, wrapping from 4 back to 0.
    /// </summary>
    private int m_positionIndex;

    /// <summary>
    /// Only one pending score is kept; a further Show while showing overwrites it.
    /// </summary>
    private UserManager.PlayerNumber m_newScorePlayer;
    private int m_newScoreAmount;
    private bool m_hasWaitingScore;
    /// <summary>
    /// Keeps the out sound to once per display, since the expired branch runs every update until
    /// the animation callback clears Showing.
    /// </summary>
    private bool m_hasPlayedOutSound;
    private ScoreNotificationType m_scoreType;

    private bool m_showing;

    public enum ScoreNotificationType
    {
        Credits,
        XP
    }

    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return true; }
    }

    private bool Showing
    {
        get
        {
            return m_showing;
        }

        set
        {
            m_showing = value;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        m_scoreText = GetComponentInChildren<Text>();
        m_scoreText.enabled = true;

        m_scoreIcon = GetComponentInChildren<Image>();
        m_scoreIcon.enabled = true;

        m_rectTransform = GetComponent<RectTransform>();
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        m_audioManager = ((AudioManager)PersistentScripts.AudioManager);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        m_showing = false;
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Constantly update the position to match the object above head
        if (Showing)
        {
            if (Time.realtimeSinceStartup > m_displayEndTime)
            {
                Hide();
                // With a score pending, the out sound is skipped because the pending Show will
                // play its in sound.
                if (!m_hasWaitingScore && !m_hasPlayedOutSound)
                {
                    m_hasPlayedOutSound = true;
                    if (m_audioManager == null)
                    {
                        m_audioManager = ((AudioManager)PersistentScripts.AudioManager);
                    }
                    m_audioManager.Play("UI_PointsScoreOut", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1, 1, null, 0);
                }
            }
            else
            {
                // Past the deadline the popup stops following the head while it scales down.
                UpdatePosition();
            }
        }
    }

    public void Show(UserManager.PlayerNumber playerNumber, int scoreAmount, ScoreNotificationType type)
    {
        if (!m_showing)
        {
            m_currentPlayerNumber = playerNumber;
            // Example: shown at real time 10.0, it expires once real time passes 12.0.
            m_displayEndTime = Time.realtimeSinceStartup + m_displayScoreTime;

            Showing = true;

            // Set score
            if(m_scoreText != null)
            {
                // N0 adds the current culture's group separators with no decimals, so 12345
                // becomes 12,345 in English.
                m_scoreText.text = scoreAmount.ToString("N0");
            }
            Vector3 screenPos = GetCurrentPlayerOffsetScreenPos();

            // Seeding every slot with the start position makes the first average equal it instead
            // of mixing in stale positions.
            for (int i = 0; i < m_numPositionsToAverageOver; i++)
            {
                m_previousPositions[i] = screenPos;
            }

            UpdatePosition();

            m_effectAnimator.SetBool("ScaleUp", true);

            if (m_audioManager == null)
            {
                m_audioManager = ((AudioManager)PersistentScripts.AudioManager);
            }
            m_audioManager.Play("UI_PointsScoreIn", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1, 1, null, 0);
            m_hasPlayedOutSound = false;

            if (type == ScoreNotificationType.Credits)
            {
                m_iconImage.sprite = m_creditsIcon;
            }
            else
            {
                m_iconImage.sprite = m_xpIcons;
            }
        }
        else
        {
            // Starting the scale-down now lets AnimationCallBack show the pending score when the
            // animation calls it with ScaleUp off.
            m_effectAnimator.SetBool("ScaleUp", false);

            m_hasWaitingScore = true;
            m_newScorePlayer = playerNumber;
            m_newScoreAmount = scoreAmount;
            m_scoreType = type;
        }
    }

    private void Hide()
    {
        m_effectAnimator.SetBool("ScaleUp", false);
    }

    /// <summary>
    /// Called by the animation
    /// </summary>
    public void AnimationCallBack()
    {
        // With ScaleUp off the display is finished, so Showing clears before any pending Show runs
        // and that Show takes its fresh-display path; the pending flag is cleared only after that
        // call.
        if(!m_effectAnimator.GetBool("ScaleUp"))
        {
            Showing = false;
            m_positionIndex = 0;
        }

        if(m_hasWaitingScore)
        {
            Show(m_newScorePlayer, m_newScoreAmount, m_scoreType);
            m_hasWaitingScore = false;
        }
    }

    private Vector3 GetCurrentPlayerOffsetScreenPos()
    {
        UserManager.Player player = m_userManager.GetPlayer(m_currentPlayerNumber, false);
        Camera localCamera = player != null ? player.Camera : null;
        // A missing player or camera hides the popup and yields the zero vector.
        if (player == null || localCamera == null)
        {
            Hide();
            return Vector3.zero;
        }

        Vector3 headPosition = player.MovingEntity.GetHead().GetHeadPosition();
        // The point 1 unit above the head is converted to pixel coordinates, with z holding the
        // depth from the camera.
        Vector3 headPosOffset = new Vector3(headPosition.x, headPosition.y + m_offsetAboveHeadDistance, headPosition.z);

        return (player != null && localCamera != null) ? localCamera.WorldToScreenPoint(headPosOffset) : Vector3.zero;
    }

    private void UpdatePosition()
    {
        if (m_rectTransform != null)
        {
            // Make sure we still have the player
            UserManager.Player player = m_userManager.GetPlayer(m_currentPlayerNumber, false);
            Camera localCamera = player != null ? player.Camera : null;
            // Hide only starts the scale-down and the code carries on, so the zero position enters
            // the average; for example, four slots at (100,200) and one at zero average to
            // (80,160).
            if (player == null || localCamera == null)
            {
                Hide();
            }

            m_previousPositions[m_positionIndex] = GetCurrentPlayerOffsetScreenPos();
            m_positionIndex += 1;
            if(m_positionIndex == m_numPositionsToAverageOver)
            {
                m_positionIndex = 0;
            }

            Vector3 averagePosition = Vector3.zero;
            for (int i = 0; i < m_numPositionsToAverageOver; i++)
            {
                averagePosition += m_previousPositions[i];
            }

            m_rectTransform.position = averagePosition / m_numPositionsToAverageOver;
        }
    }
}
