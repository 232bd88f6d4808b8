/*
 * Drives a per-player perk loadout screen with two panels: the chosen-perks menu lists the
 * player's slotted perks, and the available-perks menu offers replacements. Highlighting a slot in
 * the chosen menu records it as the target slot, and confirming there moves focus to the available
 * panel. Confirming an allowed perk there writes it into that slot and returns focus to the chosen
 * panel. Highlighting any entry shows its name and description in the right-panel texts. The
 * player number must be set through the interface before Start, because Start uses it to find the
 * player's event system and fill the icons.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_PerkScreenController : UI_MenuAction, UI_IPlayerNumberDependent, UI_IPrefabInterfaceConfigured
{
	// the created widget which shows the slotted perks
	public UI_ChosenPerksController m_chosenPerksController;

	public UI_AvailablePerksController m_availablePerksController;

	// the parent screen's menu
	public UI_ScreenSelectMenu m_screenSelectMenu;

	// the scene's class screen controller
	public UI_ClassScreenController m_classScreenController;

	private Text m_perkTitle = null;					//< The text for the title
	private Text m_perkDescription = null;				//< The text for the description

	/// <summary>
	/// Slot index in the chosen-perks menu that a confirmed perk replaces. SelectedOption updates
	/// it whenever a chosen-menu option is highlighted, and it is 0 until then.
	/// </summary>
	private int m_selectedSlot = 0;

	private UI_CustomEventSystem m_customEventSystem;
	private UI_AudioPlayer m_audioPlayer;

	private bool m_playerNumberSet = false;

	public UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;

	/////////////////////////////////////////////////////////////////////////
	// Interface Callbacks (UI_IPlayerNumberDependent, UI_IPrefabInterfaceConfigured)

	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		// A second call still overwrites the number; the error is only logged.
		if(m_playerNumberSet){
			Debug.LogError("UI_PerkScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
		}

		m_playerNumber = playerNumber;
		m_playerNumberSet = true;
	}
	
	void UI_IPrefabInterfaceConfigured.ConfigureInterface(UI_IPrefabInterface prefabInterface)
	{
		UI_GridMenuScreenPrefabInterface prefabInterfaceCast = prefabInterface as UI_GridMenuScreenPrefabInterface;
		if (prefabInterfaceCast == null)
		{
			Debug.LogError("Wrong UI Interface, UI_PerkScreenController, expects a UI_GridMenuScreenPrefabInterface", this);
			return;
		}

		// Points each option of both the central and the right panel menus at this object as its
		// context game object.
		foreach (UI_MenuOption menuOption in prefabInterfaceCast.m_centralPanelMenu.menuOptions)
		{
			menuOption.m_contextGameObject = gameObject;
		}

		foreach (UI_MenuOption menuOption in prefabInterfaceCast.m_rightPanelMenu.menuOptions)
		{
			menuOption.m_contextGameObject = gameObject;
		}
	}
	
	void UI_IPrefabInterfaceConfigured.ConfigureFromInstantiatedInterface(UI_IPrefabInterface prefabInterface)
	{
		UI_GridMenuScreenPrefabInterface prefabInterfaceCast = prefabInterface as UI_GridMenuScreenPrefabInterface;
		if (prefabInterfaceCast == null)
		{
			Debug.LogError("Wrong UI Interface, UI_PerkScreenController, expects a UI_GridMenuScreenPrefabInterface", this);
			return;
		}

		// These texts stay null if this method is never called, and SetPerkNameAndDescription then
		// leaves them untouched.
		m_perkTitle = prefabInterfaceCast.m_rightPanelTitle;
		m_perkDescription = prefabInterfaceCast.m_rightPanelDescription;
	}

	
	protected override void Start()
	{
		base.Start();

		if(!m_playerNumberSet){
			Debug.LogError("UI_PerkScreenController.Start - using playerIndex before it been set.");
		}

		// Takes the first event system in the scene whose player number matches; if none matches,
		// the field stays null.
		UI_CustomEventSystem[] customEventSystems = GameObject.FindObjectsOfType<UI_CustomEventSystem>();
		foreach(UI_CustomEventSystem e in customEventSystems){
			if(e.m_playerNum == m_playerNumber){
				m_customEventSystem = e;
				break;
			}
		}

		m_audioPlayer = UI_AudioPlayer.Instance;

		// Icons are filled before focus is set, so the screen always opens on the chosen-perks
		// slot list.
		SetIconsFromPlan();

		SetChosenPerksPanelActive();

		// Raised while this screen exists and lowered in OnDestroy; the stash screen sets the same
		// static flag the same way.
		UI_Helpers.ExclusiveOverlayEnabled =  true;
	}

	protected override void OnDestroy()
	{
		UI_Helpers.ExclusiveOverlayEnabled =  false;

		base.OnDestroy();
	}

	public void SetIconsFromPlan ()
	{
		if (m_chosenPerksController ) 
		{
            m_chosenPerksController.SetIconsFromPlan(m_playerNumber);
		}

		if (m_availablePerksController)
		{
            m_availablePerksController.SetIconsFromProfile(m_playerNumber);
		}
	}
	
	public override void MenuAction (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		if(actioningMenu == m_chosenPerksController.ChosenPerksMenu)
		{
            SetAvailablePerksPanelActive();
			
			
			if(m_audioPlayer != null)
				m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.SelectGlobal ) ;			
		}
		else if(actioningMenu == m_availablePerksController.AvailablePerksMenu)
		{
			// Worked flow: highlighting chosen slot 2 sets m_selectedSlot to 2, and confirming
			// there opens this panel. Confirming option 4 here reads the trait for index 4 and, if
			// allowed, writes it into slot 2.
			PlayerClassStats.Traits selectedTraitType = m_availablePerksController.GetSlotTraitForMenuIndex(optionIdx);
			
			// Both the available panel and the chosen perks must accept the choice; otherwise the
			// locked sound plays and focus stays on the available panel.
			if (m_availablePerksController.CanSelectOption(optionIdx) && m_chosenPerksController.CanSelectTrait(m_playerNumber, selectedTraitType))
			{
				m_chosenPerksController.SetTrait(m_playerNumber, m_selectedSlot, selectedTraitType);

				if(m_audioPlayer != null)
					m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.SelectGlobal ) ;	

                SetChosenPerksPanelActive();
			}
			else
			{
				if(m_audioPlayer != null)
					m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.LockedGlobal ) ;	
			}
		}
	}

	public override void MenuCancel (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		// Backing out of the slot list closes the whole screen, while backing out of the available
		// list only returns to the slot list.
		if(actioningMenu == m_chosenPerksController.ChosenPerksMenu)
		{
			ClosePerkScreen();
		}
		if(actioningMenu == m_availablePerksController.AvailablePerksMenu)
		{
			SetChosenPerksPanelActive();
			
			
			if(m_audioPlayer != null)
				m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.Back );	
		}
	}

	public override void SelectedOption (string value, UI_Menu actioningMenu, int optionIdx)
	{
		// Stays Null when the highlighted menu is neither panel, and that value is still passed on
		// for display.
		PlayerClassStats.Traits selectionTraitType = PlayerClassStats.Traits.Null;


		if(actioningMenu == m_chosenPerksController.ChosenPerksMenu) // selected a perk to replace
		{
			m_selectedSlot = optionIdx;
			selectionTraitType = m_chosenPerksController.GetSlotTrait(m_playerNumber, optionIdx);
		}
		else if (actioningMenu == m_availablePerksController.AvailablePerksMenu)
		{
			m_availablePerksController.AvailablePerksMenu.ForceRefresh();
			selectionTraitType = m_availablePerksController.GetSlotTraitForMenuIndex(optionIdx);
		}

		SetPerkNameAndDescription(selectionTraitType);
	}

	void SetPerkNameAndDescription(PlayerClassStats.Traits trait)
	{
		if(m_perkTitle != null)
		{
			m_perkTitle.text = PlayerClassStats.GetName(trait);
		}

		if(m_perkDescription != null)
		{
			m_perkDescription.text = PlayerClassStats.GetDescription(trait);
		}
	}

     /// <summary>
     /// Focuses the slot list and unlocks the surrounding UI: class change is allowed, the screen
     /// select menu takes input even when not selected, and the available panel is marked inactive.
     /// SetAvailablePerksPanelActive does the reverse.
     /// </summary>
     void SetChosenPerksPanelActive()
     {
		m_customEventSystem.SetSelectedGameObject(m_chosenPerksController.ChosenPerksMenu.gameObject);

		if(m_classScreenController != null)
		{
			m_classScreenController.AllowClassChange = true;
		}

		if (m_screenSelectMenu) // screen select panel should be active
		{
			m_screenSelectMenu.ReceiveInputWhenNotSelected = true;
		}

		if(m_availablePerksController) // left panel should be inactive
		{
			m_availablePerksController.PanelActive = false;
		}	
	
	}

	void SetAvailablePerksPanelActive()
	{
		// With no available-perks controller assigned, nothing changes, so focus and locks stay as
		// they were.
		if(m_availablePerksController) // left panel should be active
		{
			m_customEventSystem.SetSelectedGameObject(m_availablePerksController.AvailablePerksMenu.gameObject);
			
			if(m_classScreenController != null)
			{
				m_classScreenController.AllowClassChange = false;
			}
			
			if (m_screenSelectMenu) // screen select panel should be inactive
			{
				m_screenSelectMenu.ReceiveInputWhenNotSelected = false;
			}
			
			m_availablePerksController.PanelActive = true;
		}
	}

	void ClosePerkScreen ()
	{
		// Without a SafeHouseGameLogic instance nothing happens; otherwise the selected decorator
		// is deactivated with the Back sound.
		SafeHouseGameLogic safeHouseGameLogic = SafeHouseGameLogic.Instance;
		if (safeHouseGameLogic != null)
		{
			safeHouseGameLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);
		}
	}
	

}
