/*
 * Runs an options screen whose top-level General, Controls and Credits entries each open a
 * separate controller panel and pass that panel the bound player number. MenuAction ignores input
 * until SetPlayerNumber has run, so the number must be set before the menu can open anything.
 * Opening General or Credits fades the listed images and texts to a low alpha, while Controls
 * hides the top menu instead, and the public DisableDarken restores full alpha. While enabled the
 * screen holds the exclusive overlay flag and blocks profile saving, and cancel on the top menu
 * either destroys the screen under the pause menu or closes it through the safe house logic.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;


public class UI_OptionsMenuPC : UI_MenuAction, UI_IPlayerNumberDependent
{
    public UI_NPBarAnimation m_NPBarAnimation;
	public UI_Menu m_optionsMenu;
    public Image[] m_darkenImages;
    public Text[] m_darkenTexts;

	public UI_PCOptionsGeneralController m_generalController;
	public UI_PCOptionsControlsController m_controlsController;
	public UI_PCOptionsCreditsController m_creditsController;
	
	/// <summary>
	/// Set on the first SetPlayerNumber call even when no UserManager exists; MenuAction checks it
	/// before opening anything.
	/// </summary>
	private bool m_playerNumberSet = false;

	private UI_CustomEventSystem m_customEventSystem;

    private UI_PauseMenuController m_pauseMenu;
	
	/// <summary>
	/// Scratch colour shared by both darken methods; Color is a struct, so each colour is copied,
	/// changed and then written back.
	/// </summary>
	private Color m_workColor;

    public Text m_CircleTextPrompt;

    /// <summary>
    /// Keeps its default value unless SetPlayerNumber finds a UserManager, and is then forwarded to
    /// every panel that gets opened.
    /// </summary>
    private UserManager.PlayerNumber m_playerNumber;

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
    {
        if (m_playerNumberSet)
        {
            Debug.LogError("UI_MultiplayerScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
        }
        m_playerNumberSet = true;

        UserManager userManager = UserManager.Instance;
        if (userManager != null)
        {
            UserManager.Player player = userManager.GetPlayer(playerNumber, true);

            m_playerNumber = playerNumber;
            // The number is stored only on this branch; both XP arguments are read from the player
            // that was just fetched.
            m_NPBarAnimation.StartBarAnimation(0.001f, player.PlayerStats.GetCurrentXP(), player.PlayerStats.GetCurrentXP());
        }        
    }

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

	protected override void Awake()
	{
		base.Awake();
        // Looked up among the parents; MenuCancel and the Open methods use it to read and move
        // focus.
        m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();

        // The overlay flag is set here as well as in OnEnable, so it is already on before the
        // first enable.
        UI_Helpers.ExclusiveOverlayEnabled = true;


	}

    protected override void Start()
    {
        base.Start();
        m_pauseMenu = FindObjectOfType<UI_PauseMenuController>();
        if (m_pauseMenu != null)
        {
            m_pauseMenu.SetOptionsMenuOpen(true);
        }
    }

    protected override void OnDestroy()
    {
        UI_Helpers.ExclusiveOverlayEnabled = false;

        // Unlike OnDisable, this switches the menu music parameter off without checking whether
        // the game is in the safe house.
        LevelData ld = (LevelData)PersistentScripts.LevelData;
        ld.MusicSetMenuParameter(false);

        base.OnDestroy();
    }

    public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
        // Actions coming from any menu other than the top one, or arriving before a player number
        // is set, are ignored.
        if (!m_playerNumberSet || actioningMenu != m_optionsMenu)
        {
            return;
        }
		

		// The comparison is exact and case-sensitive, and a value matching none of the three names
		// does nothing.
		if (value.Equals("General"))
		{
			OpenGeneralSubMenu();
		}
		else if (value.Equals("Controls"))
		{
			OpenControlsSubMenu();
		}
		else if (value.Equals("Credits"))
		{
			OpenCreditsSubMenu();
		}
    }

    public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
        // Cancel is handled only while focus is on the top menu; otherwise this method does
        // nothing.
        if (m_customEventSystem.GetSelectedGameObject() == m_optionsMenu.gameObject)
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
    }

    private void CloseOptionsMenu()
    {
        SafeHouseGameLogic safeHouseGameLogic = SafeHouseGameLogic.Instance;
        if (safeHouseGameLogic != null)
        {
            safeHouseGameLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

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



        if (Helpers.IsInSafeHouse())
        {
            LevelData ld = (LevelData)PersistentScripts.LevelData;
            ld.MusicSetMenuParameter(false);
        }

        base.OnDisable();
    }

    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
    {
    }

	private void OpenGeneralSubMenu()
    {
		// General and Credits dim the top-level art behind them, whereas Controls below hides the
		// top menu instead.
		EnableDarken();

		m_generalController.OpenGeneralSubMenu();
		// The opened panel receives the same player number through its UI_IPlayerNumberDependent
		// component, found with the GetInterface extension.
		UI_IPlayerNumberDependent iPlayerNumberDependnt = m_generalController.gameObject.GetInterface<UI_IPlayerNumberDependent>();
		iPlayerNumberDependnt.SetPlayerNumber(m_playerNumber);
		// Focus moves to the panel's own menu, so later input and cancels go to it rather than to
		// the top menu.
		m_customEventSystem.SetSelectedGameObject(m_generalController.m_generalMenu.gameObject);
                
		m_generalController.m_generalMenu.selectedIndex = m_generalController.m_generalMenu.selectedIndex;
        LocalisationSystem.SetUIText(m_CircleTextPrompt, LocalisationID.PROMPT_BACK);
    }

	private void OpenControlsSubMenu()
    {
		m_controlsController.OpenControlsSubMenu();
		UI_IPlayerNumberDependent iPlayerNumberDependnt = m_controlsController.gameObject.GetInterface<UI_IPlayerNumberDependent>();
		iPlayerNumberDependnt.SetPlayerNumber(m_playerNumber);
		m_customEventSystem.SetSelectedGameObject(m_controlsController.m_controlsMenu.gameObject);

		m_controlsController.m_controlsMenu.selectedIndex = m_controlsController.m_controlsMenu.selectedIndex;

		// The top menu is deactivated only for Controls, so it is not darkened like the other two
		// panels.
		m_optionsMenu.gameObject.SetActive(false);
        LocalisationSystem.SetUIText(m_CircleTextPrompt, LocalisationID.PROMPT_BACK);
    }

	private void OpenCreditsSubMenu()
    {
		EnableDarken();

		m_creditsController.OpenCreditsSubMenu();
		UI_IPlayerNumberDependent iPlayerNumberDependnt = m_creditsController.gameObject.GetInterface<UI_IPlayerNumberDependent>();
		iPlayerNumberDependnt.SetPlayerNumber(m_playerNumber);
		m_customEventSystem.SetSelectedGameObject(m_creditsController.m_creditsMenu.gameObject);
        LocalisationSystem.SetUIText(m_CircleTextPrompt, LocalisationID.PROMPT_BACK);
    }
	
	/// <summary>
	/// Only alpha changes: 20/255 is about 0.078, so each listed image and text becomes nearly
	/// transparent while keeping its RGB.
	/// </summary>
	private void EnableDarken()
	{
		for (int i = 0; i < m_darkenImages.Length; i++)
		{
			Image image = m_darkenImages[i];
			m_workColor = image.color;
			m_workColor.a = 20.0f / 255.0f;
			image.color = m_workColor;	
		}
		
		for (int i = 0; i < m_darkenTexts.Length; i++)
		{
			Text text = m_darkenTexts[i];
			m_workColor = text.color;
			m_workColor.a = 20.0f / 255.0f;
			text.color = m_workColor;	
		}
	}
	
	/// <summary>
	/// Public so that code outside this class can undo EnableDarken; it sets alpha back to 1 and
	/// keeps RGB.
	/// </summary>
	public void DisableDarken()
	{
		for (int i = 0; i < m_darkenImages.Length; i++)
		{
			Image image = m_darkenImages[i];
			m_workColor = image.color;
			m_workColor.a = 1.0f;
			image.color = m_workColor;	
		}
		
		for (int i = 0; i < m_darkenTexts.Length; i++)
		{
			Text text = m_darkenTexts[i];
			m_workColor = text.color;
			m_workColor.a = 1.0f;
			text.color = m_workColor;	
		}
	}

   public override void DUOUpdate()
   {
       base.DUOUpdate();
   }

}
