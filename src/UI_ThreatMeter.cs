/*
 * Drives the threat meter HUD in the deterministic update loop, using only its per-frame update.
 * Each frame it animates the threat value from StartMeterAnimation, sets the level sprite and
 * outline fill, and pulses the muted alert image while a flash runs. It also shows the AI wave
 * countdown during the execution phase outside the safe house. ShowThreatEventIcon and
 * HideThreatEventIcon swap between the event icon and the level image. While ShowHitSquadIcon is
 * set, a pulsing hit-squad icon replaces both of them, and the event calls change nothing.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ThreatEventAssets
{
	public Sprite m_threatEventArrowSprite;

	public Sprite m_threatEventSprite; 
}

public class UI_ThreatMeter : GenericDeterministicUpdateObject
{
	/// <summary>
	/// One asset set per AIDirector.ThreatCategory, indexed by the category's integer value in
	/// ShowThreatEventIcon.
	/// </summary>
	public ThreatEventAssets[] m_threatEventAssets = new ThreatEventAssets[Enum.GetValues(typeof(AIDirector.ThreatCategory)).Length];

	public Sprite[] m_threatLevelSprites;
	
	public Image 		m_threatLevelImage;
	public Image	 	m_outlineFillImage;

	public Image 		m_threatEventIconImage;

	public GameObject 	m_timerObject;
	public Text			m_timerText;
	public Image		m_timerBar;

	public Image        m_threatAlertMutedImage;
	public Image        m_hitSquadIcon;

	private float m_curLerpTime;
	private float m_maxLerpTime;

	private int m_oldValue;
	private int m_newValue;

    private float m_currentPulseAlpha;
    private float m_currentPulseAlphaDir = 1;
    private float m_alphaPulseRate = 1;
    
    private float m_currentThreatPulseAlpha;
    private float m_currentThreatPulseAlphaDir = 1;
    private float m_threatAlphaPulseRate = 1;

    /// <summary>
    /// Seconds a flash has run; the flash ends once this reaches m_threatFlashLength (3 seconds of
    /// scaled time).
    /// </summary>
    private float m_threatFlashTime = 0;
    private float m_threatFlashLength = 3;
    
    private bool m_threatFlash;

    private AIWaveManager m_aiWaveManager;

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

    public bool ShowHitSquadIcon { get; set; }
    
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Same interpolation as the threat bar, but it advances with scaled Time.deltaTime, so it
        // slows or stops with the time scale.
        float perc = Mathf.Min(m_curLerpTime/m_maxLerpTime, 1.0f);

        int value = (int)Mathf.Lerp(m_oldValue, m_newValue, perc);

        AIDirector.ThreatLevel newThreatLevel = AIDirector.GetThreatLevel(value);
        int lowerBound = AIDirector.GetThreatLevelLowerBound(newThreatLevel);
        int upperBound = AIDirector.GetThreatLevelUpperBound(newThreatLevel);

        m_threatLevelImage.sprite = m_threatLevelSprites[(int)newThreatLevel];

        if (value > upperBound)
        {
            m_outlineFillImage.fillAmount = 1.0f;
        }
        else
        {
            int threatLevelValue = (value - lowerBound);
            int threatLevelTotal = (upperBound - lowerBound);

            float ratio = (float)threatLevelValue/(float)(threatLevelTotal);

            m_outlineFillImage.fillAmount = ratio;
        }

        m_curLerpTime += Time.deltaTime;

        if (m_threatAlertMutedImage != null)
        {
            UpdateThreatAlertMutedAlpha(m_threatFlash);
        }

        if (m_aiWaveManager == null)
        {
            // Looked up every frame until a wave manager is found, then cached.
            m_aiWaveManager = GameLogic.AIWaveManager.value(true);
        }

        if (m_aiWaveManager != null && m_aiWaveManager.m_TimeLeft > 0 && GameLogic.GameplayPhase == GameLogic.Phase.Execution && !Helpers.IsInSafeHouse())
        {
            m_timerObject.SetActive(true);
            m_timerText.text = UI_Helpers.TimerFormatString(m_aiWaveManager.m_TimeLeft);
            // Fills as time runs out. For example, 30 seconds left of 120 gives 1 - 0.25 = 0.75.
            m_timerBar.fillAmount = 1.0f - (m_aiWaveManager.m_TimeLeft/m_aiWaveManager.m_InitialTimerLength);
        }
        else
        {
            m_timerObject.SetActive(false);
            m_timerText.text = string.Empty;
            m_timerBar.fillAmount = 0.0f;
        }

        if (m_hitSquadIcon != null)
        {
            m_hitSquadIcon.enabled = ShowHitSquadIcon;

            if(ShowHitSquadIcon)
            {
                // Hidden again every frame while the hit-squad icon is shown, so an event icon or
                // level image enabled elsewhere cannot show through.
                m_threatLevelImage.enabled = false;                
                m_threatEventIconImage.enabled = false;
                UpdateHitSquadIconPulseAlpha();                
            }
        }
    }

    void UpdateHitSquadIconPulseAlpha()
    {
        m_hitSquadIcon.color = UI_Helpers.UpdatePulseAlpha(false, m_alphaPulseRate, ref m_currentPulseAlphaDir, ref m_currentPulseAlpha);
    }

    void UpdateThreatAlertMutedAlpha(bool shouldFlash)
    {
        // Runs the flash timer. When the flash expires, the call that clears it still pulses with
        // the value passed in, so the flash stops on the following frame.
        if (m_threatFlash)
        {
            if (m_threatFlashTime < m_threatFlashLength)
            {
                m_threatFlashTime += Time.deltaTime;
            }
            else
            {
                m_threatFlash = false;
                m_threatFlashTime = 0;
            }
        }

        m_threatAlertMutedImage.color = UI_Helpers.UpdatePulseAlpha(!shouldFlash, m_threatAlphaPulseRate, ref m_currentThreatPulseAlphaDir, ref m_currentThreatPulseAlpha);
    }

    public void StartMeterAnimation(float lerpTime, int oldThreat, int newThreat)
    {
        m_maxLerpTime = lerpTime;

        m_curLerpTime = 0;

        m_oldValue = oldThreat;
        m_newValue = newThreat;

        // Resets the hit-squad pulse direction for each new animation.
        m_currentPulseAlphaDir = 1;
    }

    public void ShowThreatEventIcon(AIDirector.ThreatEvent threatEvent)
    {
        if (!ShowHitSquadIcon)
        {
            AIDirector.ThreatCategory threatCat;
            // An event with no category mapping leaves the icons as they are but still starts the
            // alert flash.
            if (AIDirector.ThreatEventCategories.TryGetValue(threatEvent, out threatCat))
            {
                m_threatEventIconImage.enabled = true;
                m_threatEventIconImage.sprite = m_threatEventAssets[(int) threatCat].m_threatEventSprite;

                m_threatLevelImage.enabled = false;
            }
            
            m_threatFlash = true;
        }
    }

    public void ShowThreatFlash()
    {
        m_threatFlash = true;
    }

    public void HideThreatEventIcon()
    {
        if (!ShowHitSquadIcon)
        {
            m_threatEventIconImage.enabled = false;
            m_threatLevelImage.enabled = true;
        }
    }
}
