/*
 * Runs the mission briefing overlay for the local lead player. On enable it hides the HUD, fills
 * the mission details, loadout and progress bar, and starts a background sound. About one second
 * after opening, Update pauses the game and fires the open callback, then waits for a press to
 * fade out. Close restores the overlay flag, HUD and pause state, fires the close callback, calls
 * VanExit for every local player and stops the sound.
 */
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;
public class UI_BriefingScreenController : MonoBehaviour
{

    public UI_NPBarAnimation m_NPBarAnimation;

    public UI_PauseMenuMissionDetailsPanel m_missionDetailsPanel;

    public UI_PauseMenuLoadoutPanel m_loadoutPanel;

    private PauseManager.PauseToken m_pauseToken;

    public delegate void BriefingScreenCallback();

    public BriefingScreenCallback m_openCallback;

    public BriefingScreenCallback m_closeCallback;

    public UI_ScreenFadeTransition m_screenFadeTransition;


    private AudioManager m_audioManager;

    private PlayerControls m_PlayerControls;

    public UI_ButtonIconSwitcher m_XPromptSwitcher;
    private AudioClipInstance m_uiBackgroundSoundClipInstance = new AudioClipInstance();

    private bool m_ClosingScreen;
    /// <summary>
    /// Seconds to wait before pausing, counted down in Update; it is not reset when the screen is
    /// enabled again.
    /// </summary>
    private float m_pauseDelay = 1;

    void OnEnable()
    {
        UI_Helpers.ExclusiveOverlayEnabled = true;

        UserManager userManager = UserManager.Instance;

        UserManager.Player leadPlayer = userManager.GetLocalLeadPlayer();
        if (leadPlayer != null)
        {
            // Current XP is both the start and the end value, so the bar shows the current XP
            // almost at once and with no gain.
            m_NPBarAnimation.StartBarAnimation(0.001f, leadPlayer.PlayerStats.GetCurrentXP(), leadPlayer.PlayerStats.GetCurrentXP());

            userManager.EnableHud(false);

            Bootstrap bs = Bootstrap.Instance;
            if (bs != null && bs.missionDB != null)
            {
                string sceneName = Helpers.GetLoadedSceneName();
                MissionDB.MissionData missionData = bs.missionDB.GetMissionData(sceneName);

                PlayerScoreTracking playerScore = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
                m_missionDetailsPanel.DisplayMissionDetails(missionData, playerScore, leadPlayer);
            }

            m_loadoutPanel.DisplayLoadout(leadPlayer, true);
            // Each child that implements UI_IPlayerNumberDependent is bound to the lead player's
            // number.
            var playerDependentObjects = gameObject.GetInterfacesInChildren<UI_IPlayerNumberDependent>();
            foreach (var playerDependentObject in playerDependentObjects)
            {
                playerDependentObject.SetPlayerNumber(leadPlayer.PlayerNumber);
            }
        }
        else
        {
            Debug.Log("LocalLeadPlayer is null", gameObject);
        }
        
        //Play sound
        if (m_audioManager == null)
        {
            m_audioManager = (AudioManager)PersistentScripts.AudioManager;
        }

        if (m_audioManager != null)
        {
            // The clip instance is kept so that OnDisable and Close can stop this sound later.
            m_audioManager.Play("UI_Screens", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), true, m_uiBackgroundSoundClipInstance);
        }
        if (leadPlayer != null)
        {
            m_PlayerControls = userManager.GetPlayer(leadPlayer.PlayerNumber).PlayerControls;
        }
    }

    void Start()
    {
        // Make sure we don't display the mouse on the pc immediately when the briefing screen is opened
        if (m_PlayerControls != null && m_PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            PlayerControls.SetCursor(PlayerControls.CursorType.None);
        }
    }

    void OnDisable()
    {
        if (m_audioManager != null && m_uiBackgroundSoundClipInstance != null && m_uiBackgroundSoundClipInstance.Valid)
        {
            m_audioManager.Stop(m_uiBackgroundSoundClipInstance);
        }
    }

    public void OnDestroy()
    {
        if (m_pauseToken != null)
        {
            // Releases the pause if the object is destroyed while still holding it.
            PauseManager.UnPauseGame(ref m_pauseToken);
        }
    }

    void Update()
    {
        m_XPromptSwitcher.SetIconForCurrentDeviceType();

        // A null token means the game is not paused yet, so the open callback fires once, on the
        // frame the pause begins.
        if (m_pauseToken == null)
        {
            m_pauseDelay -= Time.deltaTime;
            if (m_pauseDelay < 0)
            {
                m_pauseToken = PauseManager.PauseGame(false);

                if (m_openCallback != null)
                {
                    m_openCallback();
                }
            }
        }


        if (m_PlayerControls != null)
        {
            if (!m_ClosingScreen)
            {
                // Gamepad users close with accept on any pad; keyboard and mouse users close with
                // any key.
                if (m_PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
                {
                    if (UI_Controls_Helper.GetButtonAnyPad(PlayerControls.ActionMapEntry.GUIAccept, PlayerControls.ActionType.Pressed, false))
                    {
                        CloseScreen();
                        // Keeps the fade transition from being started more than once.
                        m_ClosingScreen = true;
                    }
                }
                else
                {
                    if (Input.anyKeyDown)
                    {
                        CloseScreen();
                        m_ClosingScreen = true;
                    }
                }
            }
        }
    }

    private void CloseScreen()
    {
        // The fade transition calls Close when it finishes.
        m_screenFadeTransition.StartTransition(Close);
    }

    public void Close()
    {
        UI_Helpers.ExclusiveOverlayEnabled = false;

        if (!PersistentScripts.IsApplicationQuitting)
        {
            UserManager.Instance.EnableHud(true);
        }

        // Deactivating runs OnDisable, which stops the background sound, so the stop at the end
        // acts only if the instance is still valid.
        gameObject.SetActive(false);
        PauseManager.UnPauseGame(ref m_pauseToken);

        if (m_closeCallback != null)
        {
            m_closeCallback();
        }

        // The using block disposes the enumerator.
        using (IEnumerator<UserManager.Player> players = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
            while (players.MoveNext())
            {
                UserManager.Player player = players.Current;
                if (player != null)
                {
                    player.PlayerControl.VanExit(false);
                }
            }
        }

      	if (m_audioManager != null && m_uiBackgroundSoundClipInstance != null && m_uiBackgroundSoundClipInstance.Valid)
        {
            m_audioManager.Stop(m_uiBackgroundSoundClipInstance);
        }
    }
}
