/*
 * Controls the vault's first-entry door animation and the per-mission artifact lights and
 * highlights. Awake registers a static instance and hides the painting and artifact highlights.
 * Update polls for the local lead player, and Setup runs once, after the profile has loaded, to
 * decide whether the door animation plays: only offline and only if the player has not yet seen
 * it. When it is skipped, the animator is run with skipToEnd and the painting highlights are
 * shown. LateUpdate in the same frame then disables the animator and, offline, lights every
 * collected artifact. TurnOnProbeForMission switches a single location's lights and highlight.
 */
using UnityEngine;

// this script overrides the default behaviour of showing only the vault lights associated to the currently active mission (green light and light beam)
public class SafeHouseVaultLights : MonoBehaviour
{
    public Animator m_firstTimeEnterAnimator;
    public GameObject m_firstTimeLightsTriggerObject;

    UserManager m_userManager;
    bool m_hasSetup = false;
    bool m_shouldDoAnimation = true;
    bool m_setupAnimations = false;
    UserManager.Player m_localLeadPlayer;

    public GameObject m_junkyardArtifactLightOn;
    public GameObject m_junkyardArtifactLightOff;
    public GameObject m_denArtifactLightOn;
    public GameObject m_denArtifactLightOff;
    public GameObject m_towerArtifactLightOn;
    public GameObject m_towerArtifactLightOff;
    public GameObject m_mansionArtifactLightOn;
    public GameObject m_mansionArtifactLightOff;
    public GameObject m_bankArtifactLightOn;
    public GameObject m_bankArtifactLightOff;

    public UI_Decorator[] m_vaultDecorators;
    public UI_Decorator m_junkyardDecorator;
    public UI_Decorator m_denDecorator;
    public UI_Decorator m_towerDecorator;
    public UI_Decorator m_mansionDecorator;
    public UI_Decorator m_bankDecorator;

    /// <summary>
    /// Assigned in Awake; if several instances wake, the last one is returned.
    /// </summary>
    static SafeHouseVaultLights m_instance;

    public static SafeHouseVaultLights Instance
    {
        get
        {
            return m_instance;
        }
    }

    void Awake()
    {
        m_instance = this;

        TurnOnPainitingDecorators(false);
        TurnOffArtifactDecorators();
    }

    void Update()
    {
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        // Re-read every frame, so a change of lead player is picked up.
        m_localLeadPlayer = m_userManager != null ? m_userManager.GetLocalLeadPlayer() : null;

        if (m_localLeadPlayer != null)
        {
            Setup();
        }
    }

    void Setup()
    {
        // If the profile is not loaded yet, Setup tries again on the next frame.
        if (!m_hasSetup && m_localLeadPlayer.PlayerStats.Profile != null)
        {
            // Example: online this is always false; offline it is true only while the door has not
            // been seen.
            m_shouldDoAnimation = !m_localLeadPlayer.PlayerStats.GetSeenVaultDoorOpen() && (NetManager.offlineMode);

            if (m_shouldDoAnimation == false)
            {
                // Runs the animator with skipToEnd so it reaches its end state; LateUpdate turns
                // it off again.
                m_firstTimeEnterAnimator.enabled = true;
                m_firstTimeEnterAnimator.SetBool("skipToEnd", true);
                TurnOnPainitingDecorators(true);
            }

            if (m_firstTimeLightsTriggerObject != null)
            {
                // The first-time trigger object is active only when the animation is to play.
                m_firstTimeLightsTriggerObject.SetActive(m_shouldDoAnimation);
            }

            m_hasSetup = true;

            // Hands off to LateUpdate, which runs after the animator has evaluated in this frame.
            m_setupAnimations = true;
        }
    }

    void LateUpdate()
    {
        if (m_setupAnimations)
        {
            if (m_shouldDoAnimation == false)
            {
                m_firstTimeEnterAnimator.enabled = false;
                if (NetManager.offlineMode)
                {
                    TurnOnArtifactLights();
                }
            }
            // One-shot: cleared whether or not anything was done.
            m_setupAnimations = false;
        }
    }

    /// <summary>
    /// Passing true shows the on-light and the highlight and hides the off-light, and false does
    /// the reverse. Each null field is skipped on its own, and locations not listed are ignored.
    /// </summary>
    public void TurnOnProbeForMission(LocalisationID missionLocation, bool on)
    {
        switch(missionLocation)
        {
            case LocalisationID.LOCATION_JUNKYARD:
            {
                if (m_junkyardArtifactLightOn != null)
                {
                    m_junkyardArtifactLightOn.SetActive(on);
                }

                if (m_junkyardArtifactLightOff != null)
                {
                    m_junkyardArtifactLightOff.SetActive(!on);
                }

                if (m_junkyardDecorator != null)
                {
                    m_junkyardDecorator.HideHighlight(!on);
                }
            }
            break;

            case LocalisationID.LOCATION_MANSION:
            {
                if (m_mansionArtifactLightOn != null)
                {
                    m_mansionArtifactLightOn.SetActive(on);
                }

                if (m_mansionArtifactLightOff != null)
                {
                    m_mansionArtifactLightOff.SetActive(!on);
                }

                if (m_mansionDecorator != null)
                {
                    m_mansionDecorator.HideHighlight(!on);
                }
            }
            break;

            case LocalisationID.LOCATION_DEN:
            {
                if (m_denArtifactLightOn != null)
                {
                    m_denArtifactLightOn.SetActive(on);
                }

                if (m_denArtifactLightOff != null)
                {
                    m_denArtifactLightOff.SetActive(!on);
                }

                if (m_denDecorator != null)
                {
                    m_denDecorator.HideHighlight(!on);
                }
            }
            break;

            case LocalisationID.LOCATION_TOWER:
            {
                if (m_towerArtifactLightOn != null)
                {
                    m_towerArtifactLightOn.SetActive(on);
                }

                if (m_towerArtifactLightOff != null)
                {
                    m_towerArtifactLightOff.SetActive(!on);
                }

                if (m_towerDecorator != null)
                {
                    m_towerDecorator.HideHighlight(!on);
                }
            }
            break;

            case LocalisationID.LOCATION_BANK:
            {
                if (m_bankArtifactLightOn != null)
                {
                    m_bankArtifactLightOn.SetActive(on);
                }

                if (m_bankArtifactLightOff != null)
                {
                    m_bankArtifactLightOff.SetActive(!on);
                }

                if (m_bankDecorator != null)
                {
                    m_bankDecorator.HideHighlight(!on);
                }
            }
            break;
        }
    }

    public void TurnOnArtifactLights()
    {
        MissionDB missionDB = null;
        Bootstrap bootstrap = Bootstrap.Instance;
        if (bootstrap != null)
        {
            missionDB = bootstrap.missionDB;
        }
        // Only collected artifacts are switched on; uncollected ones keep their current state.
        foreach (MissionDB.MissionData missionData in missionDB.Missions())
        {
            bool collected = m_localLeadPlayer.PlayerStats.GetArtifactCollectedForMission(missionData.m_missionName);
            if (collected)
            {
                TurnOnProbeForMission(missionData.m_missionLocation, collected);
            }
        }

        TurnOnPainitingDecorators(true);
    }

    public void TurnOnPainitingDecorators(bool on)
    {
        // Every entry of m_vaultDecorators is used without a null check.
        foreach (UI_Decorator d in m_vaultDecorators)
        {
            d.HideHighlight(!on);
        }
    }

    /// <summary>
    /// Hides only the five per-location highlights and leaves the light objects as they are.
    /// </summary>
    public void TurnOffArtifactDecorators()
    {
        if (m_junkyardDecorator != null)
        {
            m_junkyardDecorator.HideHighlight(true);
        }

        if (m_denDecorator != null)
        {
            m_denDecorator.HideHighlight(true);
        }

        if (m_towerDecorator != null)
        {
            m_towerDecorator.HideHighlight(true);
        }

        if (m_mansionDecorator != null)
        {
            m_mansionDecorator.HideHighlight(true);
        }

        if (m_bankDecorator != null)
        {
            m_bankDecorator.HideHighlight(true);
        }
    }
}
