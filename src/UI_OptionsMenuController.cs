/*
 * Runs an options screen made of a top-level menu, whose selected index decides which one of
 * several sub-menu panels is shown, plus four on/off toggles that pass their changes to
 * UI_OptionsMenuHelpers with the bound player. SetPlayerNumber binds the player and fills the XP
 * bar. Start wires the toggles, the sub-menu close callbacks and the gamma overlay. DUOUpdate then
 * keeps the visible panel, the back prompt and the pause-menu canvas in step on each update.
 * Choosing option 0 makes the first sub-menu interactive and locks the top menu until a sub-menu
 * reports that it closed, and while enabled the screen holds the exclusive overlay flag and blocks
 * profile saving.
 */
using UnityEngine;
using UnityEngine.UI;


public class UI_OptionsMenuController : UI_MenuAction, IOnGUIUnderling, UI_IPlayerNumberDependent
{
    public UI_NPBarAnimation m_NPBarAnimation;
    public UI_Menu m_optionsMenu;
    public UI_OptionsSubMenuController[] m_subMenus;
    public Text m_backPromptText;

    public UI_OnOffController m_toggleCrouchController;
    public UI_OnOffController m_toggleSFXController;
    public UI_OnOffController m_toggleMusicController;
    public UI_OnOffController m_toggleVibrationController;

    public Image m_gammaImage;
    public UI_CanvasHider m_canvasHider;

    private UI_CustomEventSystem m_eventSystem;
    /// <summary>
    /// Assigned only when option 0 is chosen, so it is either null or the first sub-menu;
    /// MenuCancel uses it to make that panel non-interactive again.
    /// </summary>
    private UI_OptionsSubMenuController m_lastActiveSubMenu;

    private UI_PauseMenuController m_pauseMenu;

    /// <summary>
    /// Stays Invalid until SetPlayerNumber runs; the flag below only exists so that a second call
    /// can be logged.
    /// </summary>
    private UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;
	private bool m_playerNumberSet = false;
    private UserManager.Player m_player;

    /// <summary>
    /// Levels on a 0-255 scale that Start divides by 255, so 10 and 70 give RGB of about 0.039 and
    /// alpha of about 0.275, a faint dark tint.
    /// </summary>
    private float m_gammaImageBlackLevel = 10.0f;
    private float m_gammaImageAlphaLevel = 70.0f;

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
    {
        // A repeated call is logged as an error but still goes ahead and rebinds the player.
        if (m_playerNumberSet)
        {
            Debug.LogError("UI_OptionsMenuController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
        }
        m_playerNumber = playerNumber;
        m_playerNumberSet = true;

        UserManager userManager = UserManager.Instance;
        if(userManager != null)
        { 
            m_player = userManager.GetPlayer(m_playerNumber, true);
            // PlayerStats reads m_player, so the player must be assigned on the line above before
            // the XP bar is filled.
            m_NPBarAnimation.StartBarAnimation(0.001f, PlayerStats.GetCurrentXP(), PlayerStats.GetCurrentXP());
        }
        else
        {
            // With no UserManager the player is cleared, so PlayerStats returns null and the
            // toggles pass a null player.
            m_player = null;
        }
    }

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Null whenever no player is bound, either before SetPlayerNumber or when no UserManager
    /// existed.
    /// </summary>
    private PlayerStats PlayerStats
    {
        get
        {
            return m_player != null ? m_player.PlayerStats : null;
        }
    }

    protected override void Start()
    {
        base.Start();
        // Searched among the children; UpdateBackPromptText and MenuCancel compare its selected
        // object with the top menu to tell whether focus is on the top level or in a sub-menu.
        m_eventSystem = transform.GetComponentInChildren<UI_CustomEventSystem>();

        // Tells any pause menu in the scene that options are open; OnDisable reports them closed
        // again, and both calls are skipped when none exists.
        m_pauseMenu = FindObjectOfType<UI_PauseMenuController>();
        if (m_pauseMenu != null)
        {
            m_pauseMenu.SetOptionsMenuOpen(true);
        }

        for (int i = 0; i < m_subMenus.Length; i++)
        {
            // The cast throws InvalidCastException if the assigned menu is not a UI_ActionMenu.
            m_subMenus[i].ParentMenu = (UI_ActionMenu)m_optionsMenu;
        }

        // Each delegate reads m_player only when the toggle fires, so a player bound after Start
        // is still the one passed along with the toggle's profile key.
        m_toggleCrouchController.RegisterStatusChangeDelegate(
            (newStatus) =>
            {
               
                UI_OptionsMenuHelpers.CrouchOptionToggled(m_player, m_toggleCrouchController.m_profileKey, newStatus);
            });
        m_toggleSFXController.RegisterStatusChangeDelegate(
            (newStatus) =>
            {
               
                UI_OptionsMenuHelpers.SFXOptionToggled(m_player, m_toggleSFXController.m_profileKey, newStatus);
            });
        m_toggleMusicController.RegisterStatusChangeDelegate(
            (newStatus) =>
            {
                UI_OptionsMenuHelpers.MusicOptionToggled(m_player, m_toggleMusicController.m_profileKey, newStatus);
            });
        m_toggleVibrationController.RegisterStatusChangeDelegate(
            (newStatus) =>
            {
                UI_OptionsMenuHelpers.VibrateOptionToggled(m_player, m_toggleVibrationController.m_profileKey, newStatus);
            });

        // When a sub-menu closes it calls SubMenuClosedControl, which hands control back to the
        // top menu.
        foreach (UI_OptionsSubMenuController subMenu in m_subMenus)
        {
            subMenu.RegisterSubMenuClosed(SubMenuClosedControl);
        }

        m_gammaImage.color = new Color(m_gammaImageBlackLevel/255, m_gammaImageBlackLevel/255, m_gammaImageBlackLevel/255, m_gammaImageAlphaLevel/255);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Set on every enable and cleared in OnDisable, so the overlay flag and the saving block
        // last exactly as long as the screen is active.
        UI_Helpers.ExclusiveOverlayEnabled = true;

        ProfilePersistence.AllowSaving = false;
    }

    protected override void OnDisable()
    {
        if (m_pauseMenu != null)
        {
            m_pauseMenu.SetOptionsMenuOpen(false);
        }
        UI_Helpers.ExclusiveOverlayEnabled = false;

        ProfilePersistence.AllowSaving = true;

        // Only in the safe house is the menu music parameter switched off on close.
        if (Helpers.IsInSafeHouse())
        {
            LevelData ld = (LevelData)PersistentScripts.LevelData;
            ld.MusicSetMenuParameter(false);
        }

        foreach (UI_OptionsSubMenuController subMenu in m_subMenus)
        {
            subMenu.RegisterSubMenuClosed(SubMenuClosedControl);
        }

        base.OnDisable();
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // Panel visibility is updated before the prompt, and the pause-menu canvas is shown only
        // while the canvas hider is not showing its own canvas.
        UpdateActiveFrames();
        UpdateBackPromptText();
        if (m_pauseMenu != null)
        {
            m_pauseMenu.SetCanvasEnabled(!m_canvasHider.IsShowingCanvas);
        }
    }

    public void DoSomeGUI()
    {

    }

    private void UpdateActiveFrames()
    {
        // Only the panel at the menu's selected index stays active; with three sub-menus and
        // selectedIndex 2, panels 0 and 1 are hidden and panel 2 is shown, and an index outside
        // the array hides every panel.
        for (int i = 0; i < m_subMenus.Length; i++)
        {
            if (i != m_optionsMenu.selectedIndex)
            {
                m_subMenus[i].gameObject.SetActive(false);
            }
            else
            {
                m_subMenus[i].gameObject.SetActive(true);
            }
        }
    }

    private void UpdateBackPromptText()
    {
        // The prompt reads Exit while focus is on the top menu and Back while it is inside a
        // sub-menu, matching what MenuCancel will do.
        if (m_eventSystem.GetSelectedGameObject() == m_optionsMenu.gameObject)
        {
            LocalisationSystem.SetUIText(m_backPromptText, LocalisationID.PROMPT_EXIT);
        }
        else
        {
             LocalisationSystem.SetUIText(m_backPromptText, LocalisationID.PROMPT_BACK);
        }
    }

    public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        // Only option 0 opens a sub-menu for input, and the top menu is locked until
        // SubMenuClosedControl unlocks it; any other option just redraws the selection indicators.
        if (optionIdx == 0)
        {
            m_lastActiveSubMenu = m_subMenus[0];
            m_subMenus[0].SetInteractable(true);
            m_optionsMenu.interactable = false;

        }
        else
        {
            m_optionsMenu.RefreshSelectionIndicators();
        }
    }

    public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        

        // Cancel at the top level leaves the screen: it is destroyed when opened from the pause
        // menu, and otherwise it is closed through the safe house logic.
        if (m_eventSystem.GetSelectedGameObject() == m_optionsMenu.gameObject)
        {
            if (UI_PauseMenuController.PauseMenuActive)
            {
                Destroy(gameObject);
            }
            else
            {
                CloseOptionsMenu();
            }
           
        }
        else
        {
            // Cancel inside a sub-menu locks the remembered panel and returns focus to the top
            // menu.
            if (m_lastActiveSubMenu != null)
            {
                m_lastActiveSubMenu.SetInteractable(false);
            }
            m_eventSystem.SetSelectedGameObject(m_optionsMenu.gameObject);
        }
    }

    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
    {
    }

    private void CloseOptionsMenu()
    {
        // With no SafeHouseGameLogic instance this does nothing, and the screen stays open.
        SafeHouseGameLogic safeHouseGameLogic = SafeHouseGameLogic.Instance;
        if (safeHouseGameLogic != null)
        {
            safeHouseGameLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);
        }
    }

    private void SubMenuClosedControl()
    {
        // Reverses the lock that MenuAction applied for option 0 and redraws the indicators for
        // the current selection.
        m_optionsMenu.interactable = true;
        m_optionsMenu.RefreshSelectionIndicators();
    }
   
}
