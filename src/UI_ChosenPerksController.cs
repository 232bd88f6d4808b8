/*
 * Drives the central two-slot perk grid, whose entries show the traits stored in PlanDetails for
 * one player. ConfigureInterface reshapes the prefab's central menu into a one-by-two grid and
 * hides the surplus icons and indicators. ConfigureFromInstantiatedInterface then keeps the menu
 * and its first two icons. SetIconsFromPlan binds the player, fetches PlanDetails and registers
 * PopulateGridMenu, while SetTrait writes a slot and refreshes so the menu reads the plan again.
 */
using UnityEngine;
using UnityEngine.UI;


public class UI_ChosenPerksController : MonoBehaviour, UI_IPrefabInterfaceConfigured
{
    UI_GridActionMenu m_chosenPerksMenu;
    Image[] m_slotIcons;
	public Sprite m_emptySlotImage;

    PlanDetails m_planDetails;
    UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;
    bool m_delegateSet = false;

	void UI_IPrefabInterfaceConfigured.ConfigureInterface(UI_IPrefabInterface prefabInterface)
	{
		// Edits the prefab interface in place: only the first two menu options survive, and icons
		// and indicators from index 2 upward are deactivated. The source menu needs at least two
		// options.
		UI_GridMenuScreenPrefabInterface menuPrefabInterface = prefabInterface as UI_GridMenuScreenPrefabInterface;
		if(menuPrefabInterface == null)
		{
			Debug.LogError("Wrong UI Interface, UI_ChosenPerksController, expects a UI_GridMenuScreenPrefabInterface", this);
			return;
		}
		// trim to two
		{
			UI_MenuOption[] trimmedMenuOptions = new UI_MenuOption[2];
			for (int i = 0; i < 2; ++i)
			{
				trimmedMenuOptions[i] = menuPrefabInterface.m_centralPanelMenu.menuOptions[i];
			}
			menuPrefabInterface.m_centralPanelMenu.menuOptions = trimmedMenuOptions;
		}
		menuPrefabInterface.m_centralPanelMenu.m_gridXSize = 1;  
		menuPrefabInterface.m_centralPanelMenu.m_gridYSize = 2;

		// clear out the extra icons
		for (int i = 2; i < menuPrefabInterface.m_centralPanelMenuSlotIcons.Length; ++i)
		{
			menuPrefabInterface.m_centralPanelMenuSlotIcons[i].gameObject.SetActive(false);
		}
		// clear out the extra indicatorss
		for (int i = 2; i < menuPrefabInterface.m_centralPanelMenuSelectionIndicators.Length; ++i)
		{
			menuPrefabInterface.m_centralPanelMenuSelectionIndicators[i].SetActive(false);
		}
    }
	
	void UI_IPrefabInterfaceConfigured.ConfigureFromInstantiatedInterface(UI_IPrefabInterface prefabInterface)
	{
		UI_GridMenuScreenPrefabInterface menuPrefabInterface = prefabInterface as UI_GridMenuScreenPrefabInterface;
		if(menuPrefabInterface == null)
		{
			Debug.LogError("Wrong UI Interface, UI_ChosenPerksController, expects a UI_GridMenuScreenPrefabInterface", this);
			return;
		}
		m_chosenPerksMenu = menuPrefabInterface.m_centralPanelMenu;
		// Only the first two icons are kept, matching the two options left by ConfigureInterface.
		m_slotIcons = new Image[2];
		for (int i = 0; i < 2; ++i)
		{
			m_slotIcons[i] = menuPrefabInterface.m_centralPanelMenuSlotIcons[i];
		}
	}

	public UI_GridActionMenu ChosenPerksMenu
	{ get { return m_chosenPerksMenu; } }

    public void SetIconsFromPlan(UserManager.PlayerNumber playerNumber)
    {
        // The player number is replaced on every call. PlanDetails is fetched only on the first
        // call, and SetTrait and GetSlotTrait rely on that having run.
        m_playerNumber = playerNumber;
        if (m_planDetails == null)
        {
            m_planDetails = (PlanDetails) PersistentScripts.PlanDetails;
        }
        if( !m_delegateSet )
        {
            m_chosenPerksMenu.SetPopulateDelegate(PopulateGridMenu);
            m_delegateSet = true;
        }
		m_chosenPerksMenu.ForceRefresh();
	}

	// this is a NoGarbage method, it assumes that all the input is created in advance.
	// This object will modify just the menu entries
	public void PopulateGridMenu(UI_GridActionMenu menu, UI_MenuOption[] menuOptions, int selectedIndex)
	{
		int numMenuOptions = menuOptions.Length;
		if(m_slotIcons.Length != numMenuOptions )
		{
			Debug.LogError("UI_ChosenPerksController doesn't have the same number of image slots as menu options.", this);
		}
        if (numMenuOptions != 2)
        {
            Debug.LogError("UI_ChosenPerksController doesn't have the same number of menu options as PlayerClassStats.NumTraitSlots.", this);
        }

		// Sets OptionCount to the option count, then writes each slot's trait name from
		// PlanDetails for the bound player, slot 0 first and then slot 1.
		menu.OptionCount = numMenuOptions;

        // fill perk slots with available perks
        for (int i = 0; i < 2; ++i)
        {            
            var trait = m_planDetails.GetSlotTrait(m_playerNumber, i);
			menuOptions[i].m_value = trait.ToString();

        }        
	}

    public void SetTrait(UserManager.PlayerNumber playerNumber, int slotIndex, PlayerClassStats.Traits slotTrait)
    {
        // Writes to the given player's plan, which may differ from the bound player. The refresh
        // then shows the bound player's slots.
        m_planDetails.SetSlotTrait(playerNumber, slotIndex, slotTrait);

        // will call populate that will pull from the plan details
		m_chosenPerksMenu.ForceRefresh();
	}

	public PlayerClassStats.Traits GetSlotTrait(UserManager.PlayerNumber playerNumber, int slotIndex)
	{
        return m_planDetails.GetSlotTrait(playerNumber, slotIndex);
	}

    /// <summary>
    /// Returns false for every player and trait.
    /// </summary>
    public bool CanSelectTrait(UserManager.PlayerNumber playerNumber, PlayerClassStats.Traits trait)
    {
        // perks are no longer selectable by the player, and instead are automatically applied
        // to the right slot.
        return false;
     }
}
