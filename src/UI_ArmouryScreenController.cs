/*
 * Runs an armoury screen where one player edits a four-slot loadout. The screen moves between a
 * loadout panel, a sideways-scrolling item-select panel, and prompts for purchase, upgrade,
 * equip-now and item options. A ScreenMode value records which of these is active, and a second
 * value remembers the mode before it. SetPlayerNumber must run first: it resolves the player,
 * takes a snapshot of the loadout, initialises the panels and enters loadout mode, and MenuAction
 * ignores input until it has run. Each DUOUpdate applies any pending refresh, handles the gamepad
 * upgrade shortcut, turns changes in the item menu's selected index into a target X position, and
 * slides the panel toward it. Gamepad input equips items directly, while keyboard/mouse input goes
 * through an options prompt and disables options that are scrolled out of view.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ArmouryScreenController : UI_MenuAction, UI_IPlayerNumberDependent
{
	public UI_NPBarAnimation	m_NPBarAnimation		  = null;
	public UI_LoadoutPanel		m_loadoutPanel          = null;
	public UI_ItemSelectPanel	m_itemSelectPanel       = null;
	public UI_ItemDetailsPanel	m_itemDetailsPanel      = null;
	/// <summary>
	/// Panel whose anchoredPosition.x is moved toward m_itemSelectPanelTargetX; while this is null,
	/// index tracking and scrolling do nothing.
	/// </summary>
	public RectTransform		m_itemSelectMovingPanel = null;
	public UI_Menu				m_confirmPurchasePrompt = null;
	public UI_Menu				m_equipNowPrompt        = null;
	public UI_Menu				m_ItemOptionsPrompt = null;
	public UI_MenuOption		m_ItemOptionEquip = null;
	public UI_MenuOption		m_ItemOptionUpgrade = null;
	/// <summary>
	/// Item-select option index stored when the options prompt opens; it is read back when that
	/// prompt's Equip is chosen and when a cancelled purchase prompt reopens the options prompt.
	/// </summary>
	int 						m_LastChosenItemIndex = 0;

	public Text					m_confirmPromptText				= null;
	public Text					m_exitPromptText				= null;
	public Image				m_confirmPromptImage			= null;
	public UI_ArmouryUpgradePanel m_armouryUpgradePanel			= null;
	public GameObject[]			m_upgradePromptObjects			= null;
	public Image				m_upgradePromptImage			= null;
	public Text					m_upgradePromptText				= null;
	public Text					m_confirmationPromptTitleText	= null;

	/// <summary>
	/// Each plain arrow shows that more items lie in that direction; each "On" image is the
	/// highlight lit by gamepad input. UpdateArrowVisibility turns both off together at the scroll
	/// limits.
	/// </summary>
	public Image				m_leftArrow						= null;
	public Image				m_leftArrowOn					= null;
	public Image				m_rightArrow					= null;
	public Image				m_rightArrowOn					= null;
	
	/// <summary>
	/// Checked before an arrow highlight is lit.
	/// </summary>
	private bool				m_leftArrowDisabled				= false;
	private bool				m_rightArrowDisabled			= false;

	/// <summary>
	/// realtimeSinceStartup when each highlight was last lit; a highlight stays on until 0.2 s
	/// after input stops.
	/// </summary>
	private float				m_leftArrowOnTimeStep			= 0.0f;
	private float 				m_rightArrowOnTimeStep			= 0.0f;

	/// <summary>
	/// Flashed when the player does not have enough credits for a purchase or upgrade.
	/// </summary>
	public UI_TextFlash[]		m_creditsHeaderTextFlash		= null;

	private bool				m_playerNumberSet			  = false;
	private UserManager.PlayerNumber m_playerNumber		  = UserManager.PlayerNumber.Invalid;

	/// <summary>
	/// Scroll speed in UI units per second. At 60 fps one step is about 26.7 units, so a one-item
	/// shift of 325 units takes about 0.2 s.
	/// </summary>
	private const float			PanelMoveRate			  = 1600.0f;
	private const float			OffsetPerItem			  = 325.0f;
	/// <summary>
	/// X position when option 0 is the leftmost visible item; each further item to the left edge
	/// subtracts OffsetPerItem. For example, left index 2 gives 2489 - 650 = 1839.
	/// </summary>
	private const float			ItemSelectPanelInitialXPos = 2489.0f;
	private const int			NumVisibleItems			  = 4;
	/// <summary>
	/// Written by ScrollLeft and ScrollRight, and read each frame by
	/// UpdateItemSelectPanelScrolling.
	/// </summary>
	private float				m_itemSelectPanelTargetX	  = ItemSelectPanelInitialXPos;
	
	/// <summary>
	/// Consumed by the next DUOUpdate, so several changes in one frame cause a single
	/// RefreshScreen.
	/// </summary>
	private bool				m_refreshNeeded				= false;

	private enum ScreenMode
	{
		Init,
		LoadoutPanelActive,
		ItemSelectPanelActive,
		PurchaseConfirmationActive,
		UpgradeConfirmationActive,
		EquipNowActive,
		ItemOptionsActive
	}
	/// <summary>
	/// Each Set*Active method copies the current mode into the previous mode before switching, so
	/// only one step back is remembered. Cancel handling and upgrade confirmation use it to return.
	/// </summary>
	private ScreenMode			m_currentScreenMode				= ScreenMode.Init;
	private ScreenMode 			m_previousScreenMode			= ScreenMode.Init;

	private UserManager.Player	m_player						= null;
	private UI_AudioPlayer		m_audioPlayer					= null;
	/// <summary>
	/// Loadout as it was right after the loadout panel was initialised, one entry per slot. It is
	/// compared by LoadoutIsDefaultLoadout and written back by RestoreUneditedLoadout.
	/// </summary>
	private ItemKing.Item[]		m_unEditedLoadout				= null;
	private UI_CustomEventSystem m_eventSystem					= null;
	private Image[]				m_lastImages					= null;

	private Vector3				m_itemPanelDefaultScale			= new Vector3(1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Resting scale of loadout slots; a slot at exactly this X scale is treated as idle and may
	/// start the grow animation.
	/// </summary>
	private Vector3				m_loadoutPanelDefaultScale		= new Vector3(0.9f, 0.9f, 0.9f);

	private PlanDetails			m_planDetails					= null;
	/// <summary>
	/// Focused object recorded when the upgrade confirmation or options prompt opens.
	/// RefocusArmouryScreen and MenuCancel use it to choose which panel to return to.
	/// </summary>
	private GameObject			m_previousEventSystemObject		= null;
	private UserManager			m_userManager					= null;
	/// <summary>
	/// Inclusive window of item-select options currently on screen. It normally spans four options,
	/// for example 0..3 or 2..5.
	/// </summary>
	private int					m_currentRightVisibleIndex		= NumVisibleItems - 1;
	private int					m_currentLeftVisibleIndex		= 0;
	/// <summary>
	/// Selected index seen on the previous frame; a difference from it tells the scroll code which
	/// direction the selection moved.
	/// </summary>
	private int					m_previousSelectedItemIndex		= 0;
	private UI_SizeGrowLerp		m_sizeGrowLerp					= null;
	/// <summary>
	/// Item highlighted in item-select mode at the last refresh; it is marked as seen once the
	/// cursor leaves it.
	/// </summary>
	private ItemKing.Item		m_previousSlotItem					= ItemKing.Item.Empty;
	//Gamepad Only
	public Animator[]			m_loadoutPanelSelectionAnimators		  = null;

	public UI_Menu				m_ArrowButtons						= null;
	public GameObject			m_WeaponsChosenGrid					= null;
	/// <summary>
	/// True while the panel moves outside loadout mode, so the selectable window is recomputed once
	/// when the panel arrives.
	/// </summary>
	private bool				m_ScrollTransitionActive			= false;

	/// <summary>
	/// Set when an arrow button is clicked, so the next "ScrollObject" hover does not pull focus
	/// back to the item panel.
	/// </summary>
	private bool				m_IgnoreSelectionSwapOnClick		= false;
	/// <summary>
	/// Set by SetItemPanelActive and handled at the end of the next DUOUpdate.
	/// </summary>
	private bool				m_needToUpdateSelectableItems		= false;
	/// <summary>
	/// When true, the next scroll step jumps straight to the target and clears the flag.
	/// </summary>
	private bool instantScroll = false;

	//MULTIPLAYER COMPATIBILITY
	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		// A second call only logs an error and then overwrites the player number and reinitialises
		// everything.
		if(m_playerNumberSet)
		{
			Debug.LogError("UI_ArmouryScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
		}
		
		m_playerNumber = playerNumber;
		m_playerNumberSet = true;
		
		m_userManager = UserManager.Instance;
		
		// With no UserManager, m_player stays null, and PlayerStats then returns null as well.
		if(m_userManager != null)
		{
			m_player = m_userManager.GetPlayer(m_playerNumber, true);
		}
		else
		{
			m_player = null;
		}
		
		m_planDetails = (PlanDetails) PersistentScripts.PlanDetails;

		//Bar Display
		m_NPBarAnimation.StartBarAnimation(0.001f, PlayerStats.GetCurrentXP(), PlayerStats.GetCurrentXP(), null);

		//Loadout Panel
		m_loadoutPanel.Init(m_playerNumber, PlayerStats);
		
		// Taken after the loadout panel Init so the snapshot holds the stored loadout. The slot
		// count here is tied to NumVisibleItems (4).
		m_unEditedLoadout = new ItemKing.Item[NumVisibleItems];
		for (int i = 0; i < m_unEditedLoadout.Length; i++)
		{
			m_unEditedLoadout[i] = m_loadoutPanel.GetSlotItemForMenuIndex(i);
		}

		//Item Select Panels
		m_itemSelectPanel.Init(ItemKing.ItemInventorySlotType.Weapon, PlayerStats);

		//Item Details Panel
		if(m_itemDetailsPanel != null)
		{
			m_itemDetailsPanel.Init(PlayerStats);
		}

		//Set Loadout as Active Panel
		SetLoadoutPanelActive(); 
	}

	public override bool DoUpdate
	{
		get { return true; }
	}
  	
  	/// <summary>
  	/// Null when no player was resolved.
  	/// </summary>
  	private PlayerStats PlayerStats
	{
		get { return (m_player != null) ? m_player.PlayerStats : null; }
	}

	/// <summary>
	/// Adds the grow-lerp component at runtime and flags a refresh so the first DUOUpdate fills the
	/// panels. The arrow buttons stay hidden until the item panel becomes active.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		m_audioPlayer = UI_AudioPlayer.Instance;
		m_eventSystem = gameObject.GetComponent<UI_CustomEventSystem>();
		m_sizeGrowLerp = gameObject.AddComponent<UI_SizeGrowLerp>();
		m_refreshNeeded = true;

		// Kept on for the whole life of this screen and cleared again in OnDestroy.
		UI_Helpers.ExclusiveOverlayEnabled = true;
		m_ArrowButtons.gameObject.SetActive(false);
		m_ArrowButtons.DeselectCurrentOption();
	}

	/// <summary>
	/// Reverses the global state set in Awake and switches the music menu parameter off.
	/// </summary>
	protected override void OnDestroy() 
	{
		UI_Helpers.ExclusiveOverlayEnabled = false;

		LevelData levelData = (LevelData)PersistentScripts.LevelData;
		levelData.MusicSetMenuParameter(false);

		base.OnDestroy();
	}

	/// <summary>
	/// Order matters: the pending refresh runs first so later steps see fresh panel state. Then the
	/// selection change sets a target, arrows update, the panel moves, and any deferred
	/// selectable-option update runs last.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();
		
		if(m_refreshNeeded)
		{
			RefreshScreen();
			m_refreshNeeded = false;
		}
		
		// Read before the shortcut check, which may force it to false.
		bool upgradePromptVisible = m_itemDetailsPanel.ShowUpgradePrompt;

		// May be null before the player number is set, or for a player without controls.
		PlayerControls playerControls = UI_Controls_Helper.GetControlsForPlayer(m_playerNumber, false);
		
		//Update Upgrade Prompt
		if(m_playerNumberSet && !m_confirmPurchasePrompt.gameObject.activeInHierarchy && !m_equipNowPrompt.gameObject.activeInHierarchy)
		{
			if(playerControls != null && playerControls.GetValue(PlayerControls.ActionMapEntry.GUITriangle, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0.0f && playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
			{
				// Uses the item under the item-select cursor by default, but the selected loadout
				// slot's item in loadout mode.
				ItemKing.Item slotItem = m_itemSelectPanel.GetSlotItemForMenuIndex(m_itemSelectPanel.m_menu.selectedIndex);
				if(m_currentScreenMode == ScreenMode.LoadoutPanelActive)
				{
					slotItem = GetItemToDisplay();
				}

				if(PlayerStats.UpgradeAvailable(slotItem))
				{
					// When affordable, opens the upgrade confirmation and restores full alpha on
					// the confirm prompt, which RefreshSelectedItemDetails may have greyed;
					// otherwise the credits header flashes.
					if(m_itemSelectPanel.CanPurchaseCurrentItem(true, UI_AudioPlayer.UISound.OpenUpgradeWindow, UI_AudioPlayer.UISound.CannotPurchase, slotItem))
					{
						SetItemUpgradeConfirmationActive();
						m_confirmPromptText.color = new Color(m_confirmPromptText.color.r, m_confirmPromptText.color.g, m_confirmPromptText.color.b, 1.0f);
						m_confirmPromptImage.color = new Color(m_confirmPromptImage.color.r, m_confirmPromptImage.color.g, m_confirmPromptImage.color.b, 1.0f);
					}
					else
					{
						FlashCreditsText();
					}
				}
			}
		}
		else
		{
			upgradePromptVisible = false;
		}	

		if(m_upgradePromptObjects != null)
		{
			for (int i = 0; i < m_upgradePromptObjects.Length; ++i)
			{
				m_upgradePromptObjects[i].SetActive(upgradePromptVisible);
			}
		}

		UpdatePanelSelectedSelectedIndex();
		UpdateArrowHighlights(playerControls);
		UpdateItemSelectPanelScrolling();

		if (m_needToUpdateSelectableItems)
		{
			UpdateSelectableOptions();
			m_needToUpdateSelectableItems = false;
		}
	}

	/// <summary>
	/// Lights an arrow when the D-pad is pressed that way or the left stick is held past 0.5, but
	/// only in item-select mode. Without input, the highlight turns off 0.2 s after it was last
	/// lit. Example: the stick is held at -0.6 until t=10.0, so the left highlight goes off on the
	/// first frame after t=10.2.
	/// </summary>
	private void UpdateArrowHighlights(PlayerControls controls)
	{
		// Arrow highlights are driven only by gamepad input. Controls are null before the player
		// number is set, or for a player with none.
		if (controls != null && controls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
		{
			if ((controls.GetValue(PlayerControls.ActionMapEntry.GUIDPadX, PlayerControls.ActionType.Pressed,  PlayerControls.CallingContext.Detect) < 0.0f ||
				controls.GetValue(PlayerControls.ActionMapEntry.GUILeftStickX, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) < -0.5f) &&
				!m_leftArrowDisabled)
			{
				if  (m_currentScreenMode == ScreenMode.ItemSelectPanelActive)
				{
					m_leftArrowOn.enabled = true;
					m_leftArrowOnTimeStep = Time.realtimeSinceStartup;
				}
			}
			else if (Time.realtimeSinceStartup - m_leftArrowOnTimeStep > 0.2f)
			{
				m_leftArrowOn.enabled = false;
			}

			if ((controls.GetValue(PlayerControls.ActionMapEntry.GUIDPadX, PlayerControls.ActionType.Pressed,  PlayerControls.CallingContext.Detect) > 0.0f ||
			    controls.GetValue(PlayerControls.ActionMapEntry.GUILeftStickX, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) > 0.5f) &&
			    !m_rightArrowDisabled)
			{
				if  (m_currentScreenMode == ScreenMode.ItemSelectPanelActive)
				{
					m_rightArrowOn.enabled = true;
					m_rightArrowOnTimeStep = Time.realtimeSinceStartup;
				}
			}
			else if (Time.realtimeSinceStartup - m_rightArrowOnTimeStep > 0.2f)
			{
				m_rightArrowOn.enabled = false;
			}
		}
	}

	/// <summary>
	/// On keyboard/mouse only options inside the visible window stay enabled. For example, with
	/// left 2, right 5 and ten options, options 0, 1 and 6..9 are disabled. Other devices, or no
	/// player, enable every option. Slots past OptionCount are always disabled.
	/// </summary>
	private void UpdateSelectableOptions()
	{
		if (m_player != null && m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
		{
			for (int i = 0; i < m_itemSelectPanel.m_menu.OptionCount; i++)
			{
				m_itemSelectPanel.m_menu.menuOptions[i].m_disabled = ((i > m_currentRightVisibleIndex) || (i < m_currentLeftVisibleIndex));
			}
		}
		else
		{
			for (int i = 0; i < m_itemSelectPanel.m_menu.OptionCount; i++)
			{
				m_itemSelectPanel.m_menu.menuOptions[i].m_disabled = false;
			}
		}
		for (int i = m_itemSelectPanel.m_menu.OptionCount; i < m_itemSelectPanel.m_menu.menuOptions.Length; i++)
		{
			m_itemSelectPanel.m_menu.menuOptions[i].m_disabled = true;
		}
	}

	/// <summary>
	/// Turns a change in the selected index into a scroll target by comparing it with last frame's
	/// index.
	/// </summary>
	private void UpdatePanelSelectedSelectedIndex()
	{
		if(m_itemSelectMovingPanel != null)
		{
			int currentSelectedItem = m_itemSelectPanel.m_menu.selectedIndex;

			if(currentSelectedItem != m_previousSelectedItemIndex)
			{
				// X position at which the last option is the rightmost visible one. With ten
				// options this is 2489 - 325*6 = 539.
				float maxOffsetXPos = ItemSelectPanelInitialXPos - (OffsetPerItem * (m_itemSelectPanel.m_menu.menuOptions.Length - NumVisibleItems));

				if (currentSelectedItem > m_previousSelectedItemIndex)
				{
					ScrollRight(currentSelectedItem, maxOffsetXPos);
				}
				else
				{
					ScrollLeft(currentSelectedItem, maxOffsetXPos);
				}

				m_previousSelectedItemIndex = currentSelectedItem;
			}
		}
	}

	/// <summary>
	/// In loadout mode the panel snaps to its target. Otherwise it moves at PanelMoveRate, and
	/// Max/Min stop it exactly on the target so the != test ends the movement. On the first frame
	/// after it arrives, the selectable window is recomputed once.
	/// </summary>
	private void UpdateItemSelectPanelScrolling()
	{
		if (m_itemSelectMovingPanel != null)
		{
			float itemSelectPanelCurrentXPos = m_itemSelectMovingPanel.anchoredPosition.x;
			if(itemSelectPanelCurrentXPos != m_itemSelectPanelTargetX)
			{
				//If loadoutpanel is active simply set to target pos
				if (m_currentScreenMode == ScreenMode.LoadoutPanelActive)
				{
					m_itemSelectMovingPanel.anchoredPosition = new Vector2(m_itemSelectPanelTargetX, m_itemSelectMovingPanel.anchoredPosition.y);
				}
				else
				{
					if (itemSelectPanelCurrentXPos > m_itemSelectPanelTargetX)
					{
						float movedXPos = Mathf.Max((itemSelectPanelCurrentXPos - (PanelMoveRate * Time.deltaTime)), m_itemSelectPanelTargetX);
						if (instantScroll)
						{
							movedXPos = m_itemSelectPanelTargetX;
							instantScroll = false;
						}

						m_itemSelectMovingPanel.anchoredPosition = new Vector2(movedXPos, m_itemSelectMovingPanel.anchoredPosition.y);
					}
					else if (itemSelectPanelCurrentXPos < m_itemSelectPanelTargetX)
					{
						float movedXPos = Mathf.Min((itemSelectPanelCurrentXPos + (PanelMoveRate * Time.deltaTime)), m_itemSelectPanelTargetX);
						if (instantScroll)
						{
							movedXPos = m_itemSelectPanelTargetX;
							instantScroll = false;
						}

						m_itemSelectMovingPanel.anchoredPosition = new Vector2(movedXPos, m_itemSelectMovingPanel.anchoredPosition.y);
					}

					m_ScrollTransitionActive = true;
				}
			}
			else if (m_ScrollTransitionActive)
			{
				UpdateSelectableOptions();
				m_ScrollTransitionActive = false;
			}
		}
	}

	/// <summary>
	/// Scrolls only when the selection passes the right edge. Example with ten available items:
	/// right 3, selection 4 gives target 2489 - 325*1 = 2164, then right 4 and left 1. Selection 9
	/// takes the clamp path: target 539 and right 9. The left index is always set to three below
	/// the right index in use.
	/// </summary>
	private void ScrollRight(int currentSelectedItem, float maxOffsetXPos)
	{
		int rightVisibleIndexToUse = m_currentRightVisibleIndex;
		if (currentSelectedItem > m_currentRightVisibleIndex)
		{
			rightVisibleIndexToUse = currentSelectedItem; // Lock right visible index to currently selected when scrolling right
			if (rightVisibleIndexToUse + NumVisibleItems - 1 > m_itemSelectPanel.NumOfAvailableInventoryItems - 1)
			{
				rightVisibleIndexToUse = Mathf.Min(currentSelectedItem, m_itemSelectPanel.NumOfAvailableInventoryItems - 1);
			}

			float tempItemSelectPanelXPos = ItemSelectPanelInitialXPos - (OffsetPerItem * (rightVisibleIndexToUse - (NumVisibleItems - 1)));
			if (tempItemSelectPanelXPos > maxOffsetXPos)
			{
				m_itemSelectPanelTargetX = tempItemSelectPanelXPos;
				m_currentRightVisibleIndex = currentSelectedItem; // Update right visible index so panel doesnt scroll too far
			}
			else
			{
				m_itemSelectPanelTargetX =  maxOffsetXPos;
				m_currentRightVisibleIndex = m_itemSelectPanel.NumOfAvailableInventoryItems - 1;
			}
		}

		m_currentLeftVisibleIndex = rightVisibleIndexToUse - (NumVisibleItems - 1);
		UpdateArrowVisibility();
	}

	/// <summary>
	/// Scrolls only when the selection reaches or passes the left edge, so that the selection
	/// becomes the leftmost item. Example: selection 1 gives target 2489 - 325 = 2164, left 1 and
	/// right 4. The clamp branch pins the target at maxOffsetXPos near the end of the list.
	/// </summary>
	private void ScrollLeft(int currentSelectedItem, float maxOffsetXPos)
	{
		if (currentSelectedItem <= m_currentLeftVisibleIndex)
		{
			float tempItemSelectPanelXPos = ItemSelectPanelInitialXPos - (OffsetPerItem * currentSelectedItem);

			if (tempItemSelectPanelXPos > maxOffsetXPos)
			{
				m_itemSelectPanelTargetX = tempItemSelectPanelXPos;
				m_currentRightVisibleIndex = currentSelectedItem + (NumVisibleItems - 1); // Update right visible index so that it doesn't flicker on screen
			}
			else
			{
				m_itemSelectPanelTargetX =  maxOffsetXPos;
				m_currentRightVisibleIndex = m_itemSelectPanel.NumOfAvailableInventoryItems - 1;
			}

			m_currentLeftVisibleIndex = currentSelectedItem;
			UpdateArrowVisibility();
		}
	}

	/// <summary>
	/// Returns from a prompt. The mode is rebuilt from the object that had focus when the prompt
	/// opened; if that object matches neither panel, the mode is left as it is. A gamepad gets that
	/// focus back, while keyboard/mouse focus goes to the item panel.
	/// </summary>
	public void RefocusArmouryScreen()
	{
		m_previousScreenMode = m_currentScreenMode;
		
		if (m_previousEventSystemObject == m_itemSelectPanel.gameObject || m_previousEventSystemObject == m_ItemOptionsPrompt.gameObject)
		{
			m_currentScreenMode = ScreenMode.ItemSelectPanelActive;
		}
		else if (m_previousEventSystemObject == m_loadoutPanel.gameObject)
		{
			m_currentScreenMode = ScreenMode.LoadoutPanelActive;
		}

		m_confirmPurchasePrompt.gameObject.SetActive(false);
		
		if (m_player != null)
		{
			if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
			{
				m_eventSystem.SetSelectedGameObject(m_previousEventSystemObject);
			}
			else if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
			{
				m_eventSystem.SetSelectedGameObject(m_itemSelectPanel.gameObject);
			}
		}
		
		m_armouryUpgradePanel.gameObject.SetActive(false);
		m_itemDetailsPanel.gameObject.SetActive(true);
		m_refreshNeeded = true;
	}

	/// <summary>
	/// Called after an upgrade is confirmed, and public for other callers. On success it updates
	/// the plan details and flags a refresh; on failure it returns false with nothing else changed
	/// here.
	/// </summary>
	public bool TryUpgradeItem(ItemKing.Item slotItem)
	{
		if(m_itemSelectPanel.TryPurchaseCurrentItem(slotItem,true, UI_AudioPlayer.UISound.PurchaseUpgrade, UI_AudioPlayer.UISound.CannotPurchase))
		{
			m_planDetails.UpdateUpgradeStatusOfItem(slotItem, m_playerNumber);
			m_refreshNeeded = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Panels refresh before the item details so the details read current data. In loadout mode the
	/// item cursor is then moved to the selected slot's item.
	/// </summary>
	private void RefreshScreen()
	{
		m_loadoutPanel.RefreshPanel();
		
		m_itemSelectPanel.RefreshPanel();
		
		RefreshSelectedItemDetails();
		
		if(m_currentScreenMode == ScreenMode.LoadoutPanelActive)
		{
			m_itemSelectPanel.AttemptSelectItem(GetItemToDisplay());
		}
 	}

	public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		if(!m_playerNumberSet)
		{
			return;
		}

		// Controls of the player who raised the event; the prompt branches below use these to tell
		// devices apart.
		PlayerControls playerControls = UserManager.Instance.GetPlayer(eventData.playerNumber).PlayerControls;

		// The arrow button moves the selection by one. The target option is enabled and the
		// opposite edge disabled just before SetSelectedIndexDirectly. Example: left 0, selected
		// 3: option 4 is enabled, 0 disabled, 4 selected, and the scroll sets left to 1. Because 4
		// > 1, option 4 is disabled again until the panel arrives and UpdateSelectableOptions
		// re-enables the window 1..4.
		if (string.Compare(value, "RightArrow", true) == 0)
		{
			int rightArrowSelectedIndex = m_itemSelectPanel.m_menu.selectedIndex + 1;
			if (rightArrowSelectedIndex < m_itemSelectPanel.NumOfAvailableInventoryItems)
			{
				m_IgnoreSelectionSwapOnClick = true;
				if (m_itemSelectPanel.m_menu.selectedIndex > m_currentLeftVisibleIndex)
				{
					m_itemSelectPanel.m_menu.menuOptions[rightArrowSelectedIndex].m_disabled = false;
					m_itemSelectPanel.m_menu.menuOptions[m_currentLeftVisibleIndex].m_disabled = true;
				}
				m_itemSelectPanel.m_menu.SetSelectedIndexDirectly(rightArrowSelectedIndex);
				UpdatePanelSelectedSelectedIndex();
				if (m_itemSelectPanel.m_menu.selectedIndex > m_currentLeftVisibleIndex)
				{
					m_itemSelectPanel.m_menu.menuOptions[rightArrowSelectedIndex].m_disabled = true;
				}
			}
		}
		else if (string.Compare(value, "LeftArrow", true) == 0)
		{
			// Mirror of the right-arrow case, toward index 0 and using the right visible edge.
			int leftArrowSelectedIndex = m_itemSelectPanel.m_menu.selectedIndex - 1;
			if (leftArrowSelectedIndex >= 0)
			{
				m_IgnoreSelectionSwapOnClick = true;
				if (m_itemSelectPanel.m_menu.selectedIndex < m_currentRightVisibleIndex)
				{
					m_itemSelectPanel.m_menu.menuOptions[leftArrowSelectedIndex].m_disabled = false;
					m_itemSelectPanel.m_menu.menuOptions[m_currentRightVisibleIndex].m_disabled = true;
				}
				m_itemSelectPanel.m_menu.SetSelectedIndexDirectly(leftArrowSelectedIndex);
				UpdatePanelSelectedSelectedIndex();
				if (m_itemSelectPanel.m_menu.selectedIndex < m_currentRightVisibleIndex)
				{
					m_itemSelectPanel.m_menu.menuOptions[leftArrowSelectedIndex].m_disabled = true;
				}
			}
		}

		// CanSelectOption splits the item menu into options that can be chosen now and options
		// that must be purchased first.
		if(actioningMenu == m_itemSelectPanel.m_menu)
		{
			ItemKing.Item slotItem = m_itemSelectPanel.GetSlotItemForMenuIndex(optionIdx);
			
			if(m_itemSelectPanel.CanSelectOption(optionIdx))
			{
				if(m_player != null)
				{
					if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
					{
						// A gamepad equips directly when the loadout panel accepts this item in
						// the selected slot.
						if (m_loadoutPanel.CanSelectItem(slotItem, m_loadoutPanel.m_menu.selectedIndex))
						{
							DoItemPanelSelect(slotItem);
						}
						else
						{
							m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.LockedGlobal);
						}
					}
					else if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
					{
						bool itemIsAlreadySelected = ItemIsAlreadySelected(slotItem);
						bool shouldPromptForUpgrade = m_itemDetailsPanel.ShowUpgradePrompt && CanAffordToUpgradeItem(slotItem);


						// These three cases together reject only one combination: the item is
						// already in the loadout and no affordable upgrade is offered. Every other
						// case opens the options prompt.
						if ((!itemIsAlreadySelected && !shouldPromptForUpgrade) ||
						    (itemIsAlreadySelected && shouldPromptForUpgrade) ||
						    (!itemIsAlreadySelected && shouldPromptForUpgrade))
						{
							bool isEquipActive = false;
							if (shouldPromptForUpgrade && CanAffordToUpgradeItem(slotItem))
							{
								isEquipActive = true;
							}
							// The arguments become the options' disabled flags. Equip is disabled
							// when the item is already equipped, and Upgrade is disabled unless an
							// affordable upgrade is offered.
							SetWeaponOptionsConfirmationActive(ItemIsAlreadySelected(slotItem), !isEquipActive, optionIdx);
						}
						else
						{
							m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.LockedGlobal);
						}
					}
				}
			}
			else
			{
				if(m_itemSelectPanel.CanPurchaseCurrentItem(true, UI_AudioPlayer.UISound.PurchaseItemWindow, UI_AudioPlayer.UISound.CannotPurchase))
				{
					SetItemPurchaseConfirmationActive();
				}
				else
				{
					// The credits header flashes only when credits fall short of the next tier's
					// cost.
					int requiredCredits = ItemKing.GetCreditsRequired(slotItem, m_player.PlayerStats.GetCurrentUpgradeTierForItem(slotItem) + 1);
					if(m_player.PlayerStats.GetTotalCredits() < requiredCredits)
					{
						FlashCreditsText();
					}
				}
			}
		}
		else if(actioningMenu == m_loadoutPanel.m_menu)
		{
			// Choosing a loadout slot moves the item cursor to that slot's item, dims the other
			// slots, and switches to the item panel.
			m_itemSelectPanel.AttemptSelectItem(GetItemToDisplay());

			UpdateSlotSelectedAlpha(optionIdx);
			
			SetItemPanelActive();
		}
		else if(actioningMenu == m_confirmPurchasePrompt)
		{
			// One prompt serves both purchase and upgrade, and the mode tells them apart. On
			// keyboard/mouse the Confirm or Cancel value decides; a gamepad action always
			// confirms.
			if(m_currentScreenMode == ScreenMode.PurchaseConfirmationActive)
			{
				bool doPurchase = false;
				if(playerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
				{
					if (string.Compare(value, "Confirm", true) == 0)
					{
						doPurchase = true;
					}
					else if (string.Compare(value, "Cancel", true) == 0)
					{
						MenuCancel(value, actioningMenu, optionIdx, eventData);
					}
				}
				else if (playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
				{
					doPurchase = true;
				}

				if(doPurchase && m_itemSelectPanel.TryPurchaseCurrentItem(true, UI_AudioPlayer.UISound.PurchaseWeapon, UI_AudioPlayer.UISound.CannotPurchase))
				{
					// A successful purchase goes straight to the equip-now prompt.
					SetEquipNowPanelActive();
				}
			}
			else if(m_currentScreenMode == ScreenMode.UpgradeConfirmationActive)
			{
				ItemKing.Item slotItem = m_itemSelectPanel.GetSlotItemForMenuIndex(m_itemSelectPanel.m_menu.selectedIndex);

				bool doPurchase = false;
				if(m_player != null)
				{
					if(m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
					{
						if (string.Compare(value, "Confirm", true) == 0)
						{
							doPurchase = true;
						}
						else if (string.Compare(value, "Cancel", true) == 0)
						{
							MenuCancel(value, actioningMenu, optionIdx, eventData);
						}
					}
					else if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
					{
						doPurchase = true;
					}
				}

				if(doPurchase)
				{
					// If the prompt was opened from loadout mode, the item comes from the selected
					// loadout slot rather than the item cursor.
					if (m_previousScreenMode == ScreenMode.LoadoutPanelActive)
					{
						slotItem = GetItemToDisplay();
					}

					if(TryUpgradeItem(slotItem))
					{
						// The mode is restored before RefocusArmouryScreen, which records it as
						// previous and then rebuilds the mode from the focused object.
						m_currentScreenMode = m_previousScreenMode;
						RefocusArmouryScreen();
						StatEventSystem.ReportStat(StatsEvent.ItemUpgrade, m_player.PlayerControl, null);
					}
				}
			}
		}
		else if(actioningMenu == m_equipNowPrompt)
		{
			bool doPurchase = false;
			if(playerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
			{
				if (string.Compare(value, "Confirm", true) == 0)
				{
					doPurchase = true;
				}
				else if (string.Compare(value, "Cancel", true) == 0)
				{
					MenuCancel(value, actioningMenu, optionIdx, eventData);
				}
			}
			else if (playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
			{
				doPurchase = true;
			}

			if(doPurchase)
			{
				ItemKing.Item slotItem = m_itemSelectPanel.GetSlotItemForMenuIndex(m_itemSelectPanel.m_menu.selectedIndex);
				DoItemPanelSelect(slotItem);
			}
		}
		else if (actioningMenu == m_ItemOptionsPrompt)
		{
			if (playerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
			{
				ItemKing.Item slotItem = m_itemSelectPanel.GetSlotItemForMenuIndex(m_LastChosenItemIndex);

				if (string.Compare(value, "Equip", true) == 0)
				{
					DoItemPanelSelect(slotItem);
				}
				else if (string.Compare(value, "Upgrade", true) == 0)
				{
					SetItemUpgradeConfirmationActive();
				}
			}
		}
	}

	/// <summary>
	/// On keyboard/mouse in item-select mode, hovering an arrow gives focus to the arrow buttons.
	/// Hovering the scroll object returns focus to the item panel, except once right after an arrow
	/// click, which clears the flag instead.
	/// </summary>
	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
	{
		if (m_player != null)
		{
			if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
			{
				if (m_currentScreenMode == ScreenMode.ItemSelectPanelActive)
				{
					if (string.Compare(value, "RightArrow", true) == 0 ||
						string.Compare(value, "LeftArrow", true) == 0)
					{
						m_eventSystem.SetSelectedGameObject(m_ArrowButtons.gameObject);
					}
					else if (string.Compare(value, "ScrollObject", true) == 0)
					{
						if (!m_IgnoreSelectionSwapOnClick)
						{
							m_eventSystem.SetSelectedGameObject(m_itemSelectPanel.gameObject);
						}
						else
						{
							m_IgnoreSelectionSwapOnClick = false;
						}
					}
				}
			}
		}

		if (m_playerNumberSet)
		{
			if(actioningMenu == m_loadoutPanel.m_menu)
			{
				RefreshSelectedItemDetails();
			}
			else if(m_currentScreenMode == ScreenMode.ItemSelectPanelActive)
			{
				RefreshSelectedItemDetails();
			}
		}
	}

	/// <summary>
	/// Each cancel steps back one level: loadout closes the screen; item panel leaves the base-item
	/// sub-list or returns to loadout; the prompts return to the item panel or the options prompt.
	/// </summary>
	public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		if(actioningMenu == m_loadoutPanel.m_menu)
		{
			CloseArmouryScreen();
		}
		else if(actioningMenu == m_itemSelectPanel.m_menu || actioningMenu == m_ArrowButtons)
		{
			// With no base item set, cancelling returns to the loadout and restores full alpha on
			// every slot. Otherwise the base item is cleared and re-selected, which goes up one
			// level.
			if(m_itemSelectPanel.BaseItem == ItemKing.Item.Empty)
			{
				UpdateSlotSelectedAlpha(-1);

				SetLoadoutPanelActive();
			}
			else
			{
				ItemKing.Item tempBase = m_itemSelectPanel.BaseItem;
				m_itemSelectPanel.BaseItem = ItemKing.Item.Empty;
				m_itemSelectPanel.AttemptSelectItem(tempBase);
				m_refreshNeeded = true;
			}

			ResetItemPanelMenuOptionScale();
		}
		else if(actioningMenu == m_confirmPurchasePrompt)
		{
			if (m_player != null)
			{
				if(m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
				{
					if (m_previousScreenMode == ScreenMode.LoadoutPanelActive)
					{
						SetLoadoutPanelActive();
					}
					else
					{
						SetItemPanelActive();
					}
				}
				else if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
				{
					// The upgrade prompt was opened from the options prompt's Equip option, so
					// that prompt is reopened with the same disabled flags.
					if(m_previousEventSystemObject == m_ItemOptionEquip.gameObject)
					{
						SetWeaponOptionsConfirmationActive(m_ItemOptionEquip.m_disabled, m_ItemOptionUpgrade.m_disabled, m_LastChosenItemIndex);
					}
					else
					{
						SetItemPanelActive();
					}
				}
			}
		}
		else if(actioningMenu == m_equipNowPrompt)
		{
			m_refreshNeeded = true;

			SetItemPanelActive();
		}
		else if (actioningMenu == m_ItemOptionsPrompt)
		{
			SetItemPanelActive();
		}
	}

	/// <summary>
	/// Flashes only the headers that are active and enabled.
	/// </summary>
	private void FlashCreditsText()
	{
		if(m_creditsHeaderTextFlash != null)
		{
			for(int i = 0; i < m_creditsHeaderTextFlash.Length; ++i)
			{
				if(m_creditsHeaderTextFlash[i].isActiveAndEnabled)
				{
					m_creditsHeaderTextFlash[i].Flash();
				}
			}
		}
	}

	/// <summary>
	/// Selection has two stages. A base-for-upgrades item chosen while no base is set becomes the
	/// base, and the cursor moves to the current slot's item. Any other item is equipped into the
	/// selected slot unless it is already in the loadout, and the screen then returns to the
	/// loadout.
	/// </summary>
	private void DoItemPanelSelect(ItemKing.Item slotItem)
	{
		if(m_itemSelectPanel.BaseItem == ItemKing.Item.Empty && ItemKing.IsBaseForUpgradesItem(slotItem))
		{
			m_itemSelectPanel.BaseItem = slotItem;
			m_itemSelectPanel.AttemptSelectItem(m_loadoutPanel.GetSlotItemForMenuIndex(m_loadoutPanel.m_menu.selectedIndex));
			m_refreshNeeded = true;
		}
		else
		{
			bool itemIsAlreadySelected = ItemIsAlreadySelected(slotItem);
			
			if(!itemIsAlreadySelected)
			{
				//Audio
				m_audioPlayer.PlayUISound((UI_AudioPlayer.GetItemSelectSound(slotItem)));
				
				//Set
				m_loadoutPanel.SetItem(m_loadoutPanel.m_menu.selectedIndex, slotItem);
				
				m_itemSelectPanel.BaseItem = ItemKing.Item.Empty;
				
				//Draw
				SetLoadoutPanelActive();

				UpdateSlotSelectedAlpha(-1);
			}
			else
			{
				m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.LockedGlobal);
			}
		}
	}

	/// <summary>
	/// Checks the four loadout slots; Item.Empty matches any empty slot.
	/// </summary>
	private bool ItemIsAlreadySelected(ItemKing.Item item)
	{
		bool itemIsAlreadySelected = false;
		for (int i = 0; i < NumVisibleItems; ++i)
		{
			if (m_loadoutPanel.GetSlotItemForMenuIndex(i) == item)
			{
				itemIsAlreadySelected = true;
				break;
			}
		}

		return itemIsAlreadySelected;
	}

	/// <summary>
	/// Compares slot by slot, so swapping two slots' items returns false even though the same items
	/// are equipped.
	/// </summary>
	private bool LoadoutIsDefaultLoadout()
	{
		for (int i = 0; i < m_unEditedLoadout.Length; ++i)
		{
			if (m_unEditedLoadout[i] != m_loadoutPanel.GetSlotItemForMenuIndex(i))
			{
				return false;
			}
		}
		return true;
	}

	private void ResetItemPanelMenuOptionScale()
	{
		for (int i = 0; i < m_itemSelectPanel.m_menu.menuOptions.Length; ++i)
		{
			m_itemSelectPanel.m_menu.menuOptions[i].gameObject.transform.localScale = m_itemPanelDefaultScale;
		}
	}

	private ItemKing.Item GetItemToDisplay()
	{
		ItemKing.Item itemToDisplay = m_loadoutPanel.GetSlotItemForMenuIndex(m_loadoutPanel.m_menu.selectedIndex);

		return itemToDisplay;
	}

	/// <summary>
	/// Prompt texts and alphas are first reset to their defaults, then relabelled or greyed for the
	/// current mode, so later SetUIText calls override earlier ones. Does nothing until the player
	/// number is set.
	/// </summary>
	private void RefreshSelectedItemDetails()
	{
		if (!m_playerNumberSet)
			return;
		
		ItemKing.Item curItem = ItemKing.Item.Empty;
		ItemKing.ItemInventorySlotType numSlotType = ItemKing.ItemInventorySlotType.None;

		LocalisationSystem.SetUIText(m_confirmPromptText, LocalisationID.PROMPT_EQUIP);
		LocalisationSystem.SetUIText(m_exitPromptText, LocalisationID.PROMPT_BACK);
		m_confirmPromptText.color = new Color(m_confirmPromptText.color.r, m_confirmPromptText.color.g, m_confirmPromptText.color.b, 1.0f);
		m_confirmPromptImage.color = new Color(m_confirmPromptImage.color.r, m_confirmPromptImage.color.g, m_confirmPromptImage.color.b, 1.0f);

		m_upgradePromptText.color = new Color(m_upgradePromptText.color.r, m_upgradePromptText.color.g, m_upgradePromptText.color.b, 1.0f);
		m_upgradePromptImage.color = new Color(m_upgradePromptImage.color.r, m_upgradePromptImage.color.g, m_upgradePromptImage.color.b, 1.0f);

		if(m_currentScreenMode == ScreenMode.LoadoutPanelActive)
		{
			curItem = m_loadoutPanel.GetSlotItemForMenuIndex(m_loadoutPanel.m_menu.selectedIndex);
			numSlotType = m_loadoutPanel.GetInventorySlotTypeForOptionIndex(m_loadoutPanel.m_menu.selectedIndex);

			// Keeps the item panel showing the inventory type of the selected loadout slot.
			if(numSlotType != m_itemSelectPanel.CurrentInventorySlotType)
			{
				m_itemSelectPanel.SetInventorySlotType(numSlotType);
			}

			if(!CanAffordToUpgradeItem(curItem))
			{
				GreyOutUpgradePrompt();
			}

			LocalisationSystem.SetUIText(m_confirmPromptText, LocalisationID.PROMPT_SELECT);
			LocalisationSystem.SetUIText(m_exitPromptText, LocalisationID.PROMPT_EXIT);

			m_sizeGrowLerp.EndLerp();

			// Starts the grow animation on the selected slot only if that slot is at its resting
			// scale, and snaps every other slot back to that scale.
			for (int i = 0; i < m_loadoutPanel.m_menu.menuOptions.Length; ++i)
			{
				if (i == m_loadoutPanel.m_menu.selectedIndex)
				{
					if(m_loadoutPanel.m_menu.menuOptions[i].gameObject.transform.localScale.x == m_loadoutPanelDefaultScale.x)
					{
						m_sizeGrowLerp.BeginSizeGrow(m_loadoutPanel.m_menu.menuOptions[i].gameObject, 1.05f, 0.95f, 0.9f, 0.1f, 0.08f);
					}
				}
				else
				{
					m_loadoutPanel.m_menu.menuOptions[i].gameObject.transform.localScale = m_loadoutPanelDefaultScale;
				}
			}
		}
		else if(m_currentScreenMode == ScreenMode.ItemSelectPanelActive)
		{
			curItem = m_itemSelectPanel.GetSlotItemForMenuIndex(m_itemSelectPanel.m_menu.selectedIndex);
			numSlotType = ItemKing.GetItemInventorySlotType(curItem);

			if(PlayerStats.IsItemUnlocked(curItem))
			{
				if(PlayerStats.IsItemPurchased(curItem))
				{
					if(ItemKing.IsBaseForUpgradesItem(curItem))
					{
						if(m_itemSelectPanel.BaseItem == ItemKing.Item.Empty && curItem != ItemKing.Item.Empty)
						{
							LocalisationSystem.SetUIText(m_confirmPromptText, LocalisationID.PROMPT_SELECT);
						}
					}
				}
				else
				{
					LocalisationSystem.SetUIText(m_confirmPromptText, LocalisationID.PROMPT_PURCHASE);

					if(!m_itemSelectPanel.CanPurchaseCurrentItem(false, UI_AudioPlayer.UISound.SelectGlobal, UI_AudioPlayer.UISound.CannotPurchase))
					{
						GreyOutConfirmPrompt();
					}
				}
			}
			else
			{
				GreyOutConfirmPrompt();
			}
			//If weapon already selected, dont show upgrade unless it still needs upgrade.
			if (ItemIsAlreadySelected(curItem) && !m_armouryUpgradePanel.gameObject.activeInHierarchy)
			{
				if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
				{
					GreyOutConfirmPrompt();
				}

				if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
				{
					if (CanAffordToUpgradeItem(curItem) == false || m_player.PlayerStats.IsItemUpgraded(curItem))
					{
						GreyOutConfirmPrompt();
					}
				}
			}

			// Keyboard/mouse labels for an owned item: Upgrade if it is equipped and an affordable
			// upgrade exists, Select (which opens the options prompt) if it is not equipped and is
			// upgradable, otherwise Equip.
			if (m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse && PlayerStats.IsItemUnlocked(curItem) && PlayerStats.IsItemPurchased(curItem))
			{
				if (ItemIsAlreadySelected(curItem))
				{
					if (m_player.PlayerStats.IsItemUpgraded(curItem) == false && CanAffordToUpgradeItem(curItem))
					{
						LocalisationSystem.SetUIText(m_confirmPromptText, LocalisationID.PROMPT_UPGRADE);
					}
				}
				else
				{
					if (m_player.PlayerStats.IsItemUpgraded(curItem) == false && CanAffordToUpgradeItem(curItem))
					{
						LocalisationSystem.SetUIText(m_confirmPromptText, LocalisationID.PROMPT_SELECT);
					}
					else
					{
						LocalisationSystem.SetUIText(m_confirmPromptText, LocalisationID.PROMPT_EQUIP);
					}
				}
			}

			// Marks the item the cursor just left as seen, provided that item is unlocked.
			if (PlayerStats.IsItemUnlocked(m_previousSlotItem) && curItem != m_previousSlotItem)
			{
				m_itemSelectPanel.SetCurrentSelectionSeenInSafeHouse(m_previousSlotItem);

				if (m_currentScreenMode != ScreenMode.ItemSelectPanelActive)
				{
					m_itemSelectPanel.AttemptSelectItem(GetItemToDisplay());
				}
			}

			if(!CanAffordToUpgradeItem(curItem))
			{
				GreyOutUpgradePrompt();
			}

			m_previousSlotItem = curItem;
			m_sizeGrowLerp.EndLerp();
		}
		else if (m_currentScreenMode == ScreenMode.ItemOptionsActive)
		{
			curItem = m_loadoutPanel.GetSlotItemForMenuIndex(m_loadoutPanel.m_menu.selectedIndex);
		}

		//	If ArmouryUpgradePanel is up, we can still be highlighting m_itemSelectPanel
		if(m_armouryUpgradePanel.gameObject.activeInHierarchy)
		{
			LocalisationSystem.SetUIText(m_confirmPromptText, LocalisationID.PROMPT_PURCHASE);

			if(!m_itemSelectPanel.CanPurchaseCurrentItem(false, UI_AudioPlayer.UISound.SelectGlobal, UI_AudioPlayer.UISound.CannotPurchase))
			{
				GreyOutConfirmPrompt();
			}
		}

		if(m_itemDetailsPanel != null)
		{
			m_itemDetailsPanel.SetItemToDisplay(curItem);
			
			if(m_armouryUpgradePanel != null)
			{
				UpdateUpgradePanel(curItem);
			}
			m_itemDetailsPanel.HideUpgradeIconsIfItemLocked(m_armouryUpgradePanel.m_itemDetailsPanelUpgradeIcons);
		}
	}

	/// <summary>
	/// Compares total credits with the cost of the next tier. Example: 500 credits, current tier 1,
	/// tier 2 costs 600, so the result is false. Requires a non-null m_player.
	/// </summary>
	private bool CanAffordToUpgradeItem(ItemKing.Item item)
	{
		int totalCredits = m_player.PlayerStats.GetTotalCredits();
		int tier = m_player.PlayerStats.GetCurrentUpgradeTierForItem(item);
		int creditsRequired = ItemKing.GetCreditsRequired(item, tier + 1);

		return totalCredits >= creditsRequired;
	}

	private void UpdateUpgradePanel(ItemKing.Item slotItem)
	{
		UserManager.Player player = m_userManager.GetPlayer(m_playerNumber,false);
		// The upgrade panel always shows the tier after the current one.
		int tier = PlayerStats.GetCurrentUpgradeTierForItem(slotItem) + 1;
		m_armouryUpgradePanel.Show(slotItem, tier, player);
	}

	/// <summary>
	/// Alpha 0.1 dims the prompt but keeps its colour; RefreshSelectedItemDetails sets the alpha
	/// back to 1.
	/// </summary>
	private void GreyOutConfirmPrompt()
	{
		m_confirmPromptText.color = new Color(m_confirmPromptText.color.r, m_confirmPromptText.color.g, m_confirmPromptText.color.b, 0.1f);
		m_confirmPromptImage.color = new Color(m_confirmPromptImage.color.r, m_confirmPromptImage.color.g, m_confirmPromptImage.color.b, 0.1f);
	}

	private void GreyOutUpgradePrompt()
	{
		m_upgradePromptText.color = new Color(m_upgradePromptText.color.r, m_upgradePromptText.color.g, m_upgradePromptText.color.b, 0.1f);
		m_upgradePromptImage.color = new Color(m_upgradePromptImage.color.r, m_upgradePromptImage.color.g, m_upgradePromptImage.color.b, 0.1f);
	}

	/// <summary>
	/// Option 0 is enabled before it is selected so the selection can't land on a disabled option.
	/// The window is reset to 0..3, and on the next frame ScrollLeft sets the target to the initial
	/// X, where loadout mode snaps the panel.
	/// </summary>
	private void SetLoadoutPanelActive()
	{
		m_itemSelectPanel.m_menu.m_showSelectedItemWhenNotHighlighted = false;
		m_itemSelectPanel.m_menu.menuOptions[0].m_disabled = false;
		m_itemSelectPanel.m_menu.SetSelectedIndexDirectly(0);

		m_currentRightVisibleIndex = NumVisibleItems - 1;
		m_currentLeftVisibleIndex = 0;
		UpdateSelectableOptions();

		StartAllLoadoutAnimators();
		
		m_previousScreenMode = m_currentScreenMode;
		m_currentScreenMode = ScreenMode.LoadoutPanelActive;
		m_loadoutPanel.SetPanelActive(true);
		m_itemSelectPanel.SetPanelActive(false);
		m_confirmPurchasePrompt.gameObject.SetActive(false);
		m_ItemOptionsPrompt.gameObject.SetActive(false);
		m_equipNowPrompt.gameObject.SetActive(false);
		
		m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);
		
		ResetItemPanelMenuOptionScale();

		if (PlayerStats.IsItemUnlocked(m_previousSlotItem))
		{
			m_itemSelectPanel.SetCurrentSelectionSeenInSafeHouse(m_previousSlotItem);
		}

		m_ArrowButtons.gameObject.SetActive(false);
		m_itemSelectPanel.m_menu.MouseStateChange(false);
		UpdateUIMenuBypassOptions(false);
		SetItemsPanelDarkenState(true);
	}

	private void SetItemPanelActive()
	{
		// The selectable window is recomputed at the end of the next DUOUpdate.
		m_needToUpdateSelectableItems = true;
		m_itemSelectPanel.m_menu.m_showSelectedItemWhenNotHighlighted = true;
		
		StopAllLoadoutAnimators();
		
		m_previousScreenMode = m_currentScreenMode;
		m_currentScreenMode = ScreenMode.ItemSelectPanelActive;
		m_loadoutPanel.SetPanelActive(false);
		m_itemSelectPanel.SetPanelActive(true);
		m_confirmPurchasePrompt.gameObject.SetActive(false);
		m_ItemOptionsPrompt.gameObject.SetActive(false);
		m_equipNowPrompt.gameObject.SetActive(false);
		
		m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);
		m_ArrowButtons.gameObject.SetActive(true);
		m_ArrowButtons.DeselectCurrentOption();
		m_loadoutPanel.m_menu.MouseStateChange(false);
		UpdateUIMenuBypassOptions(true);
		SetItemsPanelDarkenState(false);
		UpdateArrowVisibility();
	}

	private void SetItemPurchaseConfirmationActive()
	{
		LocalisationSystem.SetUIText(m_confirmationPromptTitleText, LocalisationID.HEADING_CONFIRM_PURCHASE);
		
		m_previousScreenMode = m_currentScreenMode;
		m_currentScreenMode = ScreenMode.PurchaseConfirmationActive;
		m_loadoutPanel.SetPanelActive(false);
		m_itemSelectPanel.SetPanelActive(false);
		m_confirmPurchasePrompt.gameObject.SetActive(true);
		m_eventSystem.SetSelectedGameObject(m_confirmPurchasePrompt.gameObject);
		m_itemSelectPanel.m_menu.MouseStateChange(false);
		UpdateUIMenuBypassOptions(false);
	}

	/// <summary>
	/// The focused object is recorded before focus moves to the prompt; RefocusArmouryScreen and
	/// MenuCancel use it later.
	/// </summary>
	public void SetItemUpgradeConfirmationActive()
	{
		LocalisationSystem.SetUIText(m_confirmationPromptTitleText, LocalisationID.HEADING_CONFIRM_UPGRADE);
		
		m_previousScreenMode = m_currentScreenMode;
		m_currentScreenMode = ScreenMode.UpgradeConfirmationActive;
		m_loadoutPanel.SetPanelActive(false);
		m_itemSelectPanel.SetPanelActive(false);
		m_confirmPurchasePrompt.gameObject.SetActive(true);
		m_ItemOptionsPrompt.gameObject.SetActive(false);

		m_previousEventSystemObject = m_eventSystem.GetSelectedGameObject();
		m_eventSystem.SetSelectedGameObject(m_confirmPurchasePrompt.gameObject);

		m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.PurchaseItemWindow);
		m_itemSelectPanel.m_menu.MouseStateChange(false);
		UpdateUIMenuBypassOptions(false);
	}

	/// <summary>
	/// The two flags are written into the options' m_disabled, so true disables. The default index
	/// is 1 when the first flag is false and the second is true, and 0 otherwise. When both are
	/// true, the selection isn't shown while the prompt is not highlighted.
	/// </summary>
	public void SetWeaponOptionsConfirmationActive(bool equipActive, bool upgradeActive, int optionIndex)
	{
		m_previousScreenMode = m_currentScreenMode;
		m_currentScreenMode = ScreenMode.ItemOptionsActive;
		m_loadoutPanel.SetPanelActive(false);
		m_itemSelectPanel.SetPanelActive(false);
		m_LastChosenItemIndex = optionIndex;

		m_ItemOptionsPrompt.MouseStateChange(false);
		m_ItemOptionEquip.m_disabled = equipActive;
		m_ItemOptionUpgrade.m_disabled = upgradeActive;

		if (equipActive && upgradeActive)
		{
			m_ItemOptionsPrompt.m_showSelectedItemWhenNotHighlighted = false;
		}
		else
		{
			m_ItemOptionsPrompt.m_showSelectedItemWhenNotHighlighted = true;
		}


		int defaultOption = 0;
		if (equipActive == false && upgradeActive)
		{
			defaultOption = 1;
		}

		m_ItemOptionsPrompt.SetSelectedIndexDirectly(defaultOption);

		m_ItemOptionsPrompt.gameObject.SetActive(true);
		m_confirmPurchasePrompt.gameObject.SetActive(false);

		m_previousEventSystemObject = m_eventSystem.GetSelectedGameObject();
		m_eventSystem.SetSelectedGameObject(m_ItemOptionsPrompt.gameObject);

		m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.PurchaseItemWindow);
		m_itemSelectPanel.m_menu.MouseStateChange(false);
		UpdateUIMenuBypassOptions(false);
	}

	/// <summary>
	/// Sets the bypass flag on every item and arrow option; only SetItemPanelActive passes true.
	/// </summary>
	void UpdateUIMenuBypassOptions(bool allow)
	{
		for (int i = 0; i < m_itemSelectPanel.m_menu.menuOptions.Length; ++i)
		{
			m_itemSelectPanel.m_menu.menuOptions[i].m_BypassAllowSelectionExecute = allow;
		}

		for (int i = 0; i < m_ArrowButtons.menuOptions.Length; ++i)
		{
			m_ArrowButtons.menuOptions[i].m_BypassAllowSelectionExecute = allow;
		}
	}

	public void SetEquipNowPanelActive()
	{
		m_previousScreenMode = m_currentScreenMode;
		m_currentScreenMode = ScreenMode.EquipNowActive;
		
		m_confirmPurchasePrompt.gameObject.SetActive(false);
		m_equipNowPrompt.gameObject.SetActive(true);
		
		m_eventSystem.SetSelectedGameObject(m_equipNowPrompt.gameObject);
	}

	/// <summary>
	/// Writes the snapshot from SetPlayerNumber back into each slot in order.
	/// </summary>
	private void RestoreUneditedLoadout()
	{
		for (int i = 0; i < m_unEditedLoadout.Length; ++i)
		{
			m_loadoutPanel.SetItem(i, m_unEditedLoadout[i]);
		}
	}

	/// <summary>
	/// An index of -1 or lower gives every slot full alpha. Otherwise only that slot is at 1 and
	/// the rest are at 0.1; for example, index 2 dims slots 0, 1 and 3.
	/// </summary>
	private void UpdateSlotSelectedAlpha(int selectedIndex)
	{
		for (int i = 0; i < m_loadoutPanel.m_menu.menuOptions.Length; ++i)
		{
			m_lastImages = m_loadoutPanel.m_menu.menuOptions[i].GetComponentsInChildren<Image>();
			float alpha = 0.1f;
			if (i == selectedIndex || selectedIndex < 0)
			{
				alpha = 1.0f;
			}
			foreach (Image image in m_lastImages)
			{
				image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
			}
		}
	}

	/// <summary>
	/// Has no effect when no safehouse logic instance exists.
	/// </summary>
	private void CloseArmouryScreen()
	{
		SafeHouseGameLogic safehouseGameLogic = SafeHouseGameLogic.Instance;
		if (safehouseGameLogic != null)
		{
			safehouseGameLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.CloseArmoury);
		}
	}

	//Gamepad
	private void StopAllLoadoutAnimators()
	{
		// Freezes each animator on its current frame and then disables it;
		// StartAllLoadoutAnimators only re-enables them.
		foreach (Animator anim in m_loadoutPanelSelectionAnimators)
		{
			anim.CrossFade(anim.GetCurrentAnimatorStateInfo(0).fullPathHash, 0.0f, 0, 0.0f);	// Freezes motion of current animation by transitioning to the current state with 0 duration
			anim.enabled = false;
		}
	}

	private void StartAllLoadoutAnimators()
	{
		foreach (Animator anim in m_loadoutPanelSelectionAnimators)
		{
			anim.enabled = true;
		}
	}

	/// <summary>
	/// Shows or hides the darken overlay on every item; it is shown in loadout mode and hidden in
	/// item-select mode.
	/// </summary>
	private void SetItemsPanelDarkenState(bool active)
	{
		for (int i = 0; i < m_itemSelectPanel.m_items.Length; ++i)
		{
			m_itemSelectPanel.m_items[i].m_Darken.SetActive(active);
		}
	}

	/// <summary>
	/// The left arrows hide when the right edge index is below 4, meaning option 0 is visible. The
	/// right arrows hide when the right edge is the last available item. Example: with four
	/// available items and right 3, both sides hide.
	/// </summary>
	private void UpdateArrowVisibility()
	{
		TurnOnAllArrows();
		if (m_currentRightVisibleIndex < NumVisibleItems)
		{
			m_leftArrow.enabled = false;
			m_leftArrowOn.enabled = false;
		}

		if (m_currentRightVisibleIndex == m_itemSelectPanel.NumOfAvailableInventoryItems - 1)
		{
			m_rightArrow.enabled = false;
			m_rightArrowOn.enabled = false;
		}
	}
	
	private void TurnOnAllArrows()
	{
		m_leftArrow.enabled = true;
		m_leftArrowOn.enabled = true;
		m_rightArrow.enabled = true;
		m_rightArrowOn.enabled = true;
	}
}
