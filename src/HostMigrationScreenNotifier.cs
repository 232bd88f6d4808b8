/*
 * Fades a notification text in, holds it, and fades it out on real time, driven by DUOUpdate from
 * the deterministic update system. For a showLength of 5, alpha rises from 0 to 1 over the first
 * 0.5 s, fade-out starts at 4.5 s and reaches 0 at 5 s, and then the text object is deactivated.
 * On enable it picks up a no-interrupt notification that UI_NotificationSystem is already showing,
 * and displays it at full alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class HostMigrationScreenNotifier : GenericDeterministicUpdateObject
{
    public enum FadeState
    {
        FadeIn,
        On,
        FadeOut
    }

    public UnityEngine.UI.Text m_notificationText = null;
    private Color m_workColor;
    private bool m_showing = false;
    private float m_startTimeStamp = 0.0f;
    private float m_fadeTime = 0.5f;
    private float m_timeToShowFor;
    private const float m_showTime = 5f;
    private FadeState m_currentFadeState;
   
    /// <summary>
    /// Only the per-frame update is used. Fixed and late updates are turned off.
    /// </summary>
    public override bool DoUpdate { get { return true; } }
    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }

	protected override void OnEnable () 
    {
        base.OnEnable();
        m_notificationText.gameObject.SetActive(false);
        // Copies the text's colour so that later frames change only its alpha and keep the RGB.
        m_workColor = m_notificationText.color;
        
        if(UI_NotificationSystem.IsNoInterruptNotificationShowing())
        {
            UI_NotificationSystem.NotificationParams currentParams = UI_NotificationSystem.GetCurrentNoInterrupParameters();
            if(currentParams != null)
            {
                // Restarts the timeline from now with the stored timeout as its length, then jumps
                // straight to full alpha.
                Show(currentParams.m_message,currentParams.m_timeOut);
                m_workColor.a = 1.0f;
                m_notificationText.color = m_workColor;
                m_currentFadeState = FadeState.On;
            }

        }
	}

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        if(m_showing == true)
        {
            float timePassed = Time.realtimeSinceStartup - m_startTimeStamp;
            switch (m_currentFadeState)
            {
                case FadeState.FadeIn:

                    m_workColor.a = Mathf.Lerp(0.0f, 1.0f, timePassed / m_fadeTime);
                    // Lerp clamps its factor, so alpha lands on exactly 1.0 once 0.5 s have
                    // passed, and the equality test succeeds.
                    if(m_workColor.a == 1.0f)
                    {
                        m_currentFadeState = FadeState.On;
                    }
                    break;
            }

            // Checked in every state, so a showLength shorter than two fade times switches to
            // fade-out before fade-in has finished.
            if(timePassed + m_fadeTime >= m_timeToShowFor)
            {
                if(m_currentFadeState != FadeState.FadeOut)
                {
                    m_currentFadeState = FadeState.FadeOut;
                }
            }

            if (m_currentFadeState == FadeState.FadeOut)
            {
                // The factor counts from the moment fade-out begins, so alpha reaches exactly 0 at
                // m_timeToShowFor, because Lerp clamps the factor at 1.
                m_workColor.a = Mathf.Lerp(1.0f, 0.0f, (timePassed - (m_timeToShowFor - m_fadeTime)) / m_fadeTime);
                if (m_workColor.a == 0.0f)
                {
                    m_showing = false;
                    m_notificationText.gameObject.SetActive(false);
                }
            }
            m_notificationText.color = m_workColor;
        }
    }

    public void Show(string message, float showLength = m_showTime)
    {
        m_notificationText.gameObject.SetActive(true);
        m_workColor.a = 0.0f;
        m_notificationText.color = m_workColor;
        m_notificationText.text = message;
        m_showing = true;
        // Uses realtimeSinceStartup, so the fade timing does not change with Time.timeScale.
        m_startTimeStamp = Time.realtimeSinceStartup;
        m_currentFadeState = FadeState.FadeIn;
        m_timeToShowFor   = showLength;
    }
}
