/*
 * Drives the right-hand perk grid of a grid menu screen by tinting one slot image and one
 * indicator image per trait. Configuring from the instantiated prefab interface supplies the menu
 * and both image arrays. SetIconsFromProfile then binds a player once, registers PopulateGridMenu
 * as the menu's populate delegate and forces a refresh. Each refresh rebuilds the trait list from
 * PlayerClassStats.cachedTraitsEnum and maps grid slots onto it, so GetSlotTraitForMenuIndex
 * answers from the latest refresh. PanelActive gates the selected highlight and triggers a refresh
 * when it changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using ExtensionMethods;

public class UI_AvailablePerksController : MonoBehaviour, UI_IPrefabInterfaceConfigured
{
	UI_GridActionMenu m_availablePerksMenu;
	/// <summary>
	/// Both image arrays are indexed by menu option, so they are expected to match the menu option
	/// count; PopulateGridMenu logs an error when they do not.
	/// </summary>
	Image[] m_slotIcons;
    Image[] m_indicatorIcons;
	public Sprite m_emptySlotImage;
    public Sprite m_padlockIndicator;
    public Sprite m_newnessIndicator;

    /// <summary>
    /// Fixed by the first SetIconsFromProfile call, and m_playerNumberSet records that it has been
    /// assigned.
    /// </summary>
    UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;
    bool m_playerNumberSet = false;
    UserManager.Player m_player;
    bool m_panelActive;
    bool m_delegateSet = false;
    /// <summary>
    /// Rebuilt on every populate; its order defines the row numbers that OptionToIndexMapping
    /// points into.
    /// </summary>
    List<PlayerClassStats.Traits> m_availableTraits = new List<PlayerClassStats.Traits>();


	void UI_IPrefabInterfaceConfigured.ConfigureInterface(UI_IPrefabInterface prefabInterface)
	{
	}
	
	/// <summary>
	/// Must run before SetIconsFromProfile, which calls into m_availablePerksMenu; a wrong
	/// interface type only logs an error and leaves the fields unset.
	/// </summary>
	void UI_IPrefabInterfaceConfigured.ConfigureFromInstantiatedInterface(UI_IPrefabInterface prefabInterface)
	{
		UI_GridMenuScreenPrefabInterface menuPrefabInterface = prefabInterface as UI_GridMenuScreenPrefabInterface;
		if(menuPrefabInterface == null)
		{
			Debug.LogError("Wrong UI Interface, UI_AvailablePerksController, expects a UI_GridMenuScreenPrefabInterface", this);
			return;
		}
		m_availablePerksMenu = menuPrefabInterface.m_rightPanelMenu;
		m_slotIcons = menuPrefabInterface.m_rightPanelMenuSlotIcons;
        m_indicatorIcons = menuPrefabInterface.m_rightPanelMenuIndicatorIcons;
	}

    public UI_GridActionMenu AvailablePerksMenu
    { get { return m_availablePerksMenu; } }

    private PlayerStats PlayerStats
    {
        get
        {
            return m_player != null ? m_player.PlayerStats : null;
        }
    }

    public bool PanelActive
    {
        get
        {
            return m_panelActive;
        }
        // Refreshes only on an actual change, so setting the same value again costs nothing. The
        // refresh reruns PopulateGridMenu, so the highlight follows the new state.
        set
        {
            if (m_panelActive != value)
            {
                m_panelActive = value;
                if (m_availablePerksMenu != null)
                {
                    m_availablePerksMenu.ForceRefresh();
                }
            }
        }
    }
    
    /// <summary>
    /// The first call binds the player number and looks up the player. A later call with a
    /// different number only logs an error and keeps the first binding. The delegate is registered
    /// once, and the final ForceRefresh repopulates through PopulateGridMenu.
    /// </summary>
    public void SetIconsFromProfile(UserManager.PlayerNumber playerNumber)
    {
        // set up once
        if (!m_playerNumberSet)
        {
            m_playerNumber = playerNumber;
            m_playerNumberSet = true;
            var userManager = UserManager.Instance;
            if (userManager != null)
            {
                m_player = userManager.GetPlayer(m_playerNumber, true);
            }
            else
            {
                m_player = null;
            }
        }
        // otherwise validate
        if (m_playerNumber != playerNumber)
        {
            Debug.LogError(string.Format("UI_AvailablePerksController.SetIconsFromProfile - m_playerNumber != playerNumber ({0} != {1})", m_playerNumber, playerNumber));
        }
        if (!m_delegateSet)
        {
            m_availablePerksMenu.SetPopulateDelegate(PopulateGridMenu);
            m_delegateSet = true;
        }

		m_availablePerksMenu.ForceRefresh();
	}

    public void Awake()
    {
        m_panelActive = false;
    }

	public void PopulateGridMenu(UI_GridActionMenu menu, UI_MenuOption[] menuOptions, int selectedIndex)
	{
		// Called by the grid menu on refresh. It sets OptionCount to the trait count, then looks
		// up which trait each slot shows. For example, with six slots and four traits, a slot
		// mapped to row 4 gets an empty value and fully transparent icons.
		int numMenuOptions = menuOptions.Length;
		if(m_slotIcons.Length != numMenuOptions )
		{
			Debug.LogError("UI_AvailablePerksController doesn't have the same number of image slots as menu options.", this);
		}
        if (m_indicatorIcons.Length != numMenuOptions)
        {
            Debug.LogError("UI_AvailablePerksController doesn't have the same number of indicator slots as menu options.", this);
        }

        m_availableTraits.Clear();
		// This only logs an error; populating still continues.
		if(!m_playerNumberSet )
		{
			Debug.LogError("UI_AvailablePerksController.PopulateGridMenu - using m_playerIndex before it has been set. Not currently supported.");
		}
        foreach (var trait in PlayerClassStats.cachedTraitsEnum)
        {
            m_availableTraits.Add(trait);
        }
        int availiableTraitCount = m_availableTraits.Count;
		menu.OptionCount = availiableTraitCount;
        // configure each grid menu slot
		for(int i = 0; i < numMenuOptions; ++i)
		{
            // availableIndex is the row of the trait inside m_availableTraits that this GridActionMenu slot would show
            // it can be out of bounds if there are insufficient traits to fill all slots of the grid menu
            int availableIndex = menu.OptionToIndexMapping[i];
            if (availableIndex < availiableTraitCount) 
			{
                var trait = m_availableTraits[availableIndex];
                bool selected = (i == selectedIndex);
                menuOptions[i].m_value = trait.ToString();
                // The highlight applies only while the panel is active, so an inactive panel draws
                // even the slot at selectedIndex as unselected.
                selected &= PanelActive;
                if (CanSelectTrait(trait))
                {
                    m_slotIcons[i].color = m_slotIcons[i].color.ModifiedAlpha(selected ? 1f : 0.1f);
                    if (PlayerClassStats.IsUnlockable(trait)
                        && PlayerClassStats.GetUnlockTier(trait) != 0
                        && GetSeenInSafeHouse(trait) == false)
                    {
                        // hide the new indicator if it's selected, but only update the trait history if the panel is visible
                        if (selected)
                        {
                            SetSeenInSafeHouse(trait, true);
                            m_indicatorIcons[i].color = m_slotIcons[i].color.ModifiedAlpha(0.0f);
                        }
                        else
                        {
                            m_indicatorIcons[i].sprite = m_newnessIndicator;
                            m_indicatorIcons[i].color = selected ? Color.white : Color.grey;
                        }
                    }
                    else // no indicator
                    {
                        m_indicatorIcons[i].color = m_slotIcons[i].color.ModifiedAlpha(0.0f);
                    }
                }
                else // locked
                {
                    // Locked traits stay faint, with alpha 0.1 when highlighted and 0.05
                    // otherwise. Their padlock is white when highlighted and grey when not.
                    m_slotIcons[i].color = m_slotIcons[i].color.ModifiedAlpha(selected ? 0.1f : 0.05f);
                    m_indicatorIcons[i].sprite = m_padlockIndicator;
                    m_indicatorIcons[i].color = selected ? Color.white : Color.grey;
                }
            }
            else // no trait, show blank
            {
                menuOptions[i].m_value = string.Empty;
                m_slotIcons[i].color = m_slotIcons[i].color.ModifiedAlpha(0.0f);
                m_indicatorIcons[i].color = m_indicatorIcons[i].color.ModifiedAlpha(0.0f);
            }
		}
	}

    /// <summary>
    /// Returns false when no player stats are available, which counts the trait as not yet seen.
    /// </summary>
    private bool GetSeenInSafeHouse(PlayerClassStats.Traits trait)
    {
        bool ret = false;
        if (this.PlayerStats != null)
        {
            ret = this.PlayerStats.SeenInSafeHouse[trait];
        }
        return ret;
    }

    /// <summary>
    /// Writes nothing without player stats. After a write, the safehouse, if present, refreshes its
    /// new-item indicators.
    /// </summary>
    private void SetSeenInSafeHouse(PlayerClassStats.Traits trait, bool value)
    {
        if (this.PlayerStats != null)
        {
            this.PlayerStats.SeenInSafeHouse[trait] = value;
            var safehouse = SafeHouseGameLogic.Instance;
            if (safehouse != null)
            {
                safehouse.RefreshNewIndicators();
            }
        }
    }

    private bool CanShowTraitType(PlayerClassStats.TraitType traitType)
    {
        bool ret = false;
        switch (traitType)
        {
            case PlayerClassStats.TraitType.CommonBase:
                ret = true;
                break;
            case PlayerClassStats.TraitType.CommonUnlocked:
                ret = true;
                break;
            default:
                break;
        }
        return ret;
    }

    /// <summary>
    /// Turns a menu option index into the trait shown there, using the list from the last populate.
    /// An index outside the mapping logs an error. An index whose mapped row holds no trait,
    /// including before any populate, returns Traits.Null without logging.
    /// </summary>
    public PlayerClassStats.Traits GetSlotTraitForMenuIndex(int selectedIndex)
    {
        if (selectedIndex >= 0 && selectedIndex < m_availablePerksMenu.OptionToIndexMapping.Length)
        {
            int availableIndex = m_availablePerksMenu.OptionToIndexMapping[selectedIndex];
            if (availableIndex >= 0 && availableIndex < m_availableTraits.Count)
            {
                return m_availableTraits[availableIndex];
            }
            return PlayerClassStats.Traits.Null;
        }
        Debug.LogError("UI_AvailablePerksController asked for slot trait at index greater than available trait count.", this);
        return PlayerClassStats.Traits.Null;
    }

    /// <summary>
    /// Reports every option as not selectable.
    /// </summary>
    public bool CanSelectOption(int optionIdx)
    {
        return false;
    }

    /// <summary>
    /// Because this returns false, PopulateGridMenu draws every trait slot with the padlock
    /// indicator.
    /// </summary>
    private bool CanSelectTrait(PlayerClassStats.Traits trait)
    {
        // perks are no longer selectable, therefore should not be tracked as newly seen
        return false;
    }
}
