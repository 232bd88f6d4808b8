/*
 * Drives a Projector over level time: after a delay it switches the projector on and fades its
 * alpha in, fades it out and switches it off when disabled, and can pulse its orthographic size.
 * All timing counts from m_lastEnableChangeTime, which the EnableProjector setter resets on each
 * real change, so toggling restarts these clocks.
 */
using UnityEngine;

public class ProjectorController : GenericDeterministicUpdateObject
{
    public Projector m_projector;
    /// <summary>
    /// A negative value means the projector is never switched on automatically; otherwise it is the
    /// seconds after the last enable change before DUOUpdate switches it on.
    /// </summary>
    public float m_projectorEnableTime = -1.0f;
    public float m_projectorFadeInTime = -1.0f;

    public float m_pulseStartTime = -1.0f;
    public float m_pulseRate = 2.0f;
    public float m_pulseGrowth = 1.1f;
    public bool m_pulseSmoothing;

    Color m_defaultColour;
    Color m_customColour;
    bool m_customColourSet;

    float m_defaultOrthagraphicSize;
    GameTime m_gameTime;
    float m_lastEnableChangeTime = 0.0f;

    bool m_overrideDisableProjector;

    LocalisedProjectorTextures m_localisedProjectorTextures;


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

    protected override void Awake()
    {
        base.Awake();

        m_localisedProjectorTextures = GetComponent<LocalisedProjectorTextures>();
        // Captured before any update changes them; DUOUpdate restores this size on enable and
        // scales from it when pulsing.
        m_defaultColour = m_projector.material.color;
        m_defaultOrthagraphicSize = m_projector.orthographicSize;
    }

    public bool EnableProjector
    {
        get { return !m_overrideDisableProjector; }
        // Acts only when the requested state differs from the current one, which is the inverse of
        // the override flag, so repeating the same value leaves the timer untouched.
        set
        {
            if (m_overrideDisableProjector == value)
            {
                m_overrideDisableProjector = !value;
                // count the starting now to disabling
                if (m_gameTime != null)
                    m_lastEnableChangeTime = m_gameTime.LevelTimeInSeconds;
            }
        }
    }

    public Color ProjectorColour
    {
        get { return m_customColourSet ? m_customColour : m_defaultColour; }
        // The new colour reaches the material only when DUOUpdate next writes a fade colour.
        set
        {
            m_customColour = value;
            m_customColourSet = true;
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Waits until the localised textures component has instanced its material before writing
        // any colour or size.
        if (m_localisedProjectorTextures != null && !m_localisedProjectorTextures.materialInstanced)
            return;

        if (m_gameTime == null)
            m_gameTime = GameLogic.GameTime.value(true);

        float deltaTime = m_gameTime != null ? m_gameTime.LevelTimeInSeconds - m_lastEnableChangeTime : 0.0f;

        // check to enable
        if (m_projectorEnableTime >= 0.0f && m_projector.enabled == false && m_overrideDisableProjector == false && deltaTime >= m_projectorEnableTime)
        {
            m_projector.orthographicSize = m_defaultOrthagraphicSize;
            m_projector.enabled = true;

            // init fade
            if (m_projectorFadeInTime > 0.0f)
            {
                m_projector.material.color = new Color(ProjectorColour.r, ProjectorColour.g, ProjectorColour.b, 0.0f);
            }
        }

        if (m_projectorFadeInTime > 0.0f && m_projector.enabled == true)
        {
            float alpha = m_projector.material.color.a;
            if (alpha < 1.0f)
            {
                // Fade-in counts from the moment of enabling: enable time 2, fade time 1 and 2.5 s
                // since the last change give alpha 0.5.
                float t = deltaTime;
                if (m_projectorEnableTime > 0.0f)
                    t -= m_projectorEnableTime;
                float n_t = Mathf.Clamp01(t / m_projectorFadeInTime);
                m_projector.material.color = new Color(ProjectorColour.r, ProjectorColour.g, ProjectorColour.b, n_t);
            }
        }

        if (m_overrideDisableProjector && m_projector.enabled)
        {
            float t = deltaTime;
            // Alpha falls from 1 over the fade time since disabling, or is 0 at once when there is
            // no fade; below 0.01 the projector switches off.
            float n_t = m_projectorFadeInTime > 0.0f ? 1.0f - Mathf.Clamp01(t / m_projectorFadeInTime) : 0.0f;
            m_projector.material.color = new Color(ProjectorColour.r, ProjectorColour.g, ProjectorColour.b, n_t);

            if (n_t <= 0.01f)
                m_projector.enabled = false;
        }

        if (m_pulseStartTime > 0.0f && deltaTime >= m_pulseStartTime)
        {
            float t = deltaTime - m_pulseStartTime;
            float pt = 0.0f;

            // Builds a triangle wave: even periods ramp 0 to 1 and odd ones 1 to 0, so with rate 2
            // both t of 1 and t of 3 give 0.5.
            if ((int)(t / m_pulseRate) % 2 == 0)
            {
                pt = (t % m_pulseRate) / m_pulseRate;
            }
            else
            {
                pt = 1.0f - ((t % m_pulseRate) / m_pulseRate);
            }

            if (m_pulseSmoothing)
                pt = LanranixMath.CosBlend(pt);

            m_projector.orthographicSize = Mathf.Lerp(m_defaultOrthagraphicSize, m_defaultOrthagraphicSize * m_pulseGrowth, pt);
        }
    }
}
