/*
 * Drives the PC controls options panel, where a player picks one of three keyboard layouts or a
 * gamepad layout. Picking a different layout applies it at once, saves it to the profile and opens
 * a ten-second confirmation prompt. Letting that prompt expire or cancelling it restores the
 * mapping stored just before the change. For Xbox-family pads, confirming leads to a second timed
 * prompt where an axis input chooses between the Xbox and Xbox One layouts. After each apply or
 * close, accept and cancel are blocked until their buttons are released, and button icons are
 * refreshed two frames later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class UI_PCOptionsControlsController : UI_MenuAction, UI_IPlayerNumberDependent {

	public UI_Menu m_controlsMenu;

    /// <summary>
    /// Panel objects contains all of the objects that make up the controls panel
    /// This also includes the confirm changes subpanel as well as the xbox or xbone
    /// specific choice panels
    /// </summary>
    public GameObject[] m_controlsPanelObjects;

    /// <summary>
    /// References for splitscreen to link this up 
    /// </summary>
    public GameObject m_optionsMenuItemsObject;

    private UI_CustomEventSystem m_customEventSystem;
    private UI_OptionsMenuPC m_parentScreenController;
    private UI_AudioPlayer m_audioPlayer;

    
    // Image sets that define the available controller layouts
    public GameObject m_keyboardKeysLayout0;
    public GameObject m_keyboardKeysLayout1;
    public GameObject m_keyboardKeysLayout2;
    public GameObject m_DS4Layout;
    public GameObject m_xboxLayout;
    public GameObject m_xboneLayout;

    public UI_MenuOption[] m_keyboardMenuOptions;
    public UI_MenuOption[] m_gamepadMenuOptions;

    public UI_Menu m_confirmChangesPrompt;
    public Text m_confirmPromptText;  
    /// <summary>
    /// Fetched once in Awake and put in front of the countdown on every update.
    /// </summary>
    private string m_confirmPromptLocalisedText;

    public UI_Menu m_xboxConfigurationPrompt;
    public Text m_xboxConfigurationPromptText;

    // Previous control settings, so we know which values to revert back too if necessary
    private PlayerControls.DeviceCategory m_previousDeviceCategory;
    /// <summary>
    /// Holds the keyboard or pad mapping index, whichever one matches m_previousDeviceCategory.
    /// </summary>
    private int m_previousMapping;

    // Button references for disabling 
    public DisableUIElement[] m_refreshDisableUIElements;
    public UI_ButtonIconSwitcher[] m_refreshButtonIconSwitchers;
    private UI_PauseMenuController m_pauseMenuController;

	// Referened by notes and splitscreen manager
    private UserManager.Player m_player;
    private PlayerControls m_playerControls;
    private PlayerProfile m_playerProfile;    
    private UserManager m_userManager;
    
    // The indicator of what layout is used
    public GameObject[] m_currentLayoutIndicator;

    // Text prompt reference (middle of bottom of screen)
    public Text m_CircleTextPrompt;
    
    // Event system to reset selection
    private GameObject m_previousEventSystemObject;

    // Time window values for xbox configuration and general confirmation prompts
    private System.DateTime m_openConfirmationPromptTime;
    /// <summary>
    /// These are the start times for the ten-second countdowns, taken from local clock time.
    /// </summary>
    private System.DateTime m_openXboxConfigurationPromptTime;


    // Make sure it can't Accept or Cancel input until the button is
    // released after initial press. This fixes there being funkiness
    // immediately after the openning of submenu panels
    private bool m_canAccept = true;
    private bool m_canCancel = true;

	/// <summary>
	/// Must run before the panel is used, because it fills m_player, m_playerControls and
	/// m_playerProfile, which most other methods read without null checks. The profile comes from
	/// ProfilePersistence, not from the player's stats as in XboxConfigurationControl. Option
	/// availability and the layout indicator are refreshed here, so they reflect the devices
	/// present when the player number is set.
	/// </summary>
	void UI_IPlayerNumberDependent.SetPlayerNumber(global::UserManager.PlayerNumber playerNumber)
	{
		UserManager userManager = UserManager.Instance;
		m_player = userManager.GetPlayer(playerNumber);
		m_playerControls = m_player.PlayerControls;

		ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
		m_playerProfile = profilePersistence.GetProfile(playerNumber);

		UpdateMenuOptionsWithAvailableInputs();
		RefreshCurrentLayoutIndicator();
	}	

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// USED FOR FAST REPEAT INPUT CONTROL
    /// </summary>
    private PlayerControls.DeviceType m_lastInputDevice = PlayerControls.DeviceType.Unset; 

    protected override void Awake()
    {
        base.Awake();



        m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
        m_parentScreenController = GetComponentInParent<UI_OptionsMenuPC>();

        m_pauseMenuController = FindObjectOfType<UI_PauseMenuController>();

        m_userManager = UserManager.Instance;

        m_audioPlayer = UI_AudioPlayer.Instance;

        m_confirmPromptLocalisedText = LocalisationSystem.GetText( LocalisationID.PROMPT_CONFIRM );

        // Starts with no layout preview visible until an option is highlighted.
        TurnOffAllLayouts();



    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();   

        // Both prompts are polled here rather than through menu events. The confirmation prompt
        // needs its countdown and the any-device accept check; the Xbox prompt needs its countdown
        // and raw axis polling.
        if(m_confirmChangesPrompt.gameObject.activeInHierarchy)
        {
            ListenToAllInputsAndRespond();
            ConfirmationPromptTimerControl();
        }

        if(m_xboxConfigurationPromptText.gameObject.activeInHierarchy)
        {
            XboxConfigurationPromptTimerControl();

            if(XboxConfigurationControl(m_player))
            {
                CloseXboxConfigurationWindow();
            }
        }

        // Runs on every update, so the blocked accept and cancel flags clear as soon as their
        // buttons read zero.
        CanUseInputControls();
    }

    public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        // The sound plays even when accept is still blocked.
        m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.SelectGlobal, null, AudioManager.Category.UI);

        if(m_canAccept)
        {
            if(!ConfirmationPromptIsShowing())
            {
                ControllerMenuActionControl(value);
            }
            else
            {
                ConfirmPrompMenuActionControl(value);
            }
        }
    }

    private bool ConfirmationPromptIsShowing()
    {
        return m_confirmChangesPrompt.gameObject.activeInHierarchy;
    }

    private bool ConfigurationPromptIsShowing()
    {
        return m_xboxConfigurationPrompt.gameObject.activeInHierarchy;
    }

    

    /// <summary>
    /// CONTROLLER MENU CONTROLS
    /// </summary>
    /// <param name="value"></param>
    private void ControllerMenuActionControl(string value)
    {
        // Skipped while the Xbox prompt is up, so the snapshot stays the one from before the whole
        // change and a cancel there can restore it.
        if(!ConfigurationPromptIsShowing())
        {
            StorePreviousControlsMapping();
        }

        bool changed = false;
        switch(value)
        {
            case "Keyboard0":
                changed = SetKeyboardControls(0);
                break;
            case "Keyboard1":
                changed = SetKeyboardControls(1);
                break;
            case "Keyboard2":
                changed = SetKeyboardControls(2);
                break;

            case "ds4":
                changed = SetGamePadControls(2);
                break;

            // This option always counts as a change, even when the pad is already on layout 1, so
            // choosing it always opens the prompt and the Xbox/Xbox One choice that follows.
            case "xbox":
                SetGamePadControls(1);
                changed = true;
                break;
        }

        if(changed)
        {
            BlockCurrentInput(); // Fix for submenu that gets confused by the for the maintained input in for to open/close loops
            RefreshDisableUIElements();
            RefreshCurrentLayoutIndicator();
            OpenConfirmationPrompt();
        }
    }

    /// <summary>
    /// Handles accept while the confirmation prompt is showing. When the current category is
    /// joystick, the press counts unless it came from keyboard and mouse, and the device that
    /// pressed becomes the player's joystick; Xbox-family layouts then move on to the Xbox prompt
    /// instead of closing. When the category is keyboard and mouse, only presses through the
    /// ordinary menu route count, and the option value decides between keeping the change and
    /// reverting it.
    /// </summary>
    private void ConfirmPrompMenuActionControl(string value)
    {
        // Watch for special Xbox selection so we can open the Xbox/One Selection Menu        
        PlayerControls.DeviceType lastInputDevice = m_lastInputDevice;

        bool joyStickSelected = (m_playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)? true : false;
        bool validConfirmationInput = true;

        if(joyStickSelected)
        {
            if(m_lastInputDevice == PlayerControls.DeviceType.KeyboardMouse)
            {
                validConfirmationInput = false;
            }
        }
        else
        {
            if(m_lastInputDevice != PlayerControls.DeviceType.Unset)
            {
                validConfirmationInput = false;
            }
        }

        if(validConfirmationInput)
        {
            if(joyStickSelected)
            {
                SetJoyStickDevice((int)lastInputDevice);

                if(!CurrentPadLayoutIsXboxOrXboxOne())
                {
                    CloseConfirmationPrompt();
                }
                else
                {
                    // Only the confirmation prompt is hidden and selection is not restored here.
                    // The saved m_previousEventSystemObject waits until the Xbox prompt closes.
                    m_confirmChangesPrompt.gameObject.SetActive(false);
                    OpenXboxConfigurationPrompt();
                }

            }
            else
            {
                if(value.Equals("Confirm"))
                {
                    CloseConfirmationPrompt();
                }
                else
                {
                    ConfirmationCancelled();
                }
            }
        }

        // Cleared on every call, valid or not, so a stale device cannot affect the next
        // confirmation.
        m_lastInputDevice = PlayerControls.DeviceType.Unset;

    }

    private bool CurrentPadLayoutIsXboxOrXboxOne()
    {
        // Maps the stored pad index to its action map type; both Xbox variants lead to the extra
        // prompt.
        return PlayerControls.GetActionMapTypeFromPreferredIndex(m_playerControls.padMapping) == PlayerControls.ActionMapType.Default_PC_XBox || 
            PlayerControls.GetActionMapTypeFromPreferredIndex(m_playerControls.padMapping) == PlayerControls.ActionMapType.Default_PC_XBoxOne;
    }

    /// <summary>
    /// Returns true only when both the category and that category's layout index match the live
    /// controls. The setters use it to skip re-applying a layout and to report no change.
    /// </summary>
    private bool IsSelectionCurrentMapping(PlayerControls.DeviceCategory deviceCategory, int layout)
    {
        if(deviceCategory != m_playerControls.deviceCategory)
            return false;

        if(deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            if(layout != m_playerControls.keyboardMapping)
            {
                return false;
            }
        }
        else
        {
            if(layout != m_playerControls.padMapping)
            {
                return false;
            }
        }

        return true;
    }

    private void StorePreviousControlsMapping()
    {
        m_previousDeviceCategory = m_playerControls.deviceCategory;

        // Stores only the index for the current category; the other category's index is not kept.
        if(m_playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
        {
            m_previousMapping = m_playerControls.padMapping;
        }
        else
        {
            m_previousMapping = m_playerControls.keyboardMapping;
        }
    }

    private void RestorePreviousControlsMapping()
    {
        if(m_previousDeviceCategory == PlayerControls.DeviceCategory.Joystick)
        {
            SetGamePadControls(m_previousMapping);
        }
        else
        {
            SetKeyboardControls(m_previousMapping);
        }
    }

    /// <summary>
    /// Returns false with no side effects when this keyboard layout is already active. Otherwise it
    /// saves the category and layout to the profile, applies the layout, switches the category with
    /// device -1, updates the network device mapping and shows the UI cursor.
    /// </summary>
    private bool SetKeyboardControls(int layout)
    {
        if(!IsSelectionCurrentMapping(PlayerControls.DeviceCategory.KeyboardMouse, layout))
        {
            m_playerProfile.GameOptions.SetProfileValue("PreferredInputDeviceType", PlayerControls.DeviceCategory.KeyboardMouse.ToString(), false );
            m_playerProfile.GameOptions.SetProfileValue("PreferredKeyboardLayout", layout, false);

            m_playerControls.keyboardMapping = layout;
            // Reset
            m_playerControls.SetDeviceCategory( PlayerControls.DeviceCategory.KeyboardMouse, -1 );
            UserManager.Instance.UpdateNetIDMappingDeviceType( m_player.PlayerNumber, PlayerControls.DeviceType.KeyboardMouse );

            PlayerControls.SetCursor( PlayerControls.CursorType.UICursor );

            return true;
        }

        return false;
    }

    /// <summary>
    /// Keeps the current pad when the player is already on a joystick, and otherwise takes the
    /// first joystick available to this player. It then saves the category and layout, applies the
    /// layout and hides the cursor. Returns false with no changes when that pad layout is already
    /// active.
    /// </summary>
    private bool SetGamePadControls(int layout)
    {
        if(!IsSelectionCurrentMapping(PlayerControls.DeviceCategory.Joystick, layout))
        {
            int preferredJoystick = 0;
            if(m_playerControls.deviceCategory == PlayerControls.DeviceCategory.Joystick)
            {
                preferredJoystick = (int)m_playerControls.deviceType;
            }   
            else
            {
                preferredJoystick = (int)PlayerControls.GetFirstAvailableJoystick( m_player );
            }



            m_playerProfile.GameOptions.SetProfileValue("PreferredInputDeviceType", PlayerControls.DeviceCategory.Joystick.ToString(), false );
            m_playerProfile.GameOptions.SetProfileValue("PreferredJoystickLayout", layout, false);
            m_playerControls.padMapping = layout;
            SetJoyStickDevice( preferredJoystick);
            
            

            PlayerControls.SetCursor( PlayerControls.CursorType.None );
            return true;
        }

        return false;
    }

    /// <summary>
    /// The device number is cast back to DeviceType for the network mapping, so it must hold a
    /// DeviceType value.
    /// </summary>
    private void SetJoyStickDevice( int device )
    {
        m_playerControls.SetDeviceCategory( PlayerControls.DeviceCategory.Joystick, device );   
        UserManager.Instance.UpdateNetIDMappingDeviceType( m_player.PlayerNumber, (PlayerControls.DeviceType)device );     
    }

    public override void MenuCancel (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        if(m_canCancel)
        {
            // With either prompt up, cancel reverts to the stored mapping instead of leaving the
            // panel.
            if(!ConfirmationPromptIsShowing() && !ConfigurationPromptIsShowing() )
            {
                ControllerMenuCancelControl();            
            }
            else
            {
                ConfirmationCancelled();
            }
        }
    }

    private void ControllerMenuCancelControl()
    {
        // Leaving the panel sends selection back to the options menu, hides the panel objects and
        // previews, brings back the main option items and sets the bottom prompt to the exit text
        // again.
        m_customEventSystem.SetSelectedGameObject(m_parentScreenController.m_optionsMenu.gameObject);

        foreach(GameObject controlsPanelObject in m_controlsPanelObjects)
        {
            controlsPanelObject.SetActive(false);
        }

        TurnOffAllLayouts();

        // Turn on main option menu items
        m_optionsMenuItemsObject.SetActive(true);

        LocalisationSystem.SetUIText( m_CircleTextPrompt, LocalisationID.PROMPT_EXIT);
    }

    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
    {
        // Ignores highlights from other menus, such as the prompts.
        if(actioningMenu != m_controlsMenu)
        {
            return;
        }

        // Clearing first leaves at most one preview visible; an unknown value leaves none.
        TurnOffAllLayouts();

        switch(value)
        {
            case "Keyboard0":
                m_keyboardKeysLayout0.SetActive(true);
                break;
            case "Keyboard1":
                m_keyboardKeysLayout1.SetActive(true);
                break;
            case "Keyboard2":
                m_keyboardKeysLayout2.SetActive(true);
                break;
            case "ds4":
                m_DS4Layout.SetActive(true);
                break;
            case "xbox":
                m_xboxLayout.SetActive(true);
                break;
            case "xbone":
                m_xboneLayout.SetActive(true);
                break;
        }
    }

    public void OpenControlsSubMenu()
    {
        SetOpen(true);
    }

    public void CloseControlsSubMenu()
    {
        SetOpen(false);
    }

    private void SetOpen(bool open)
    {
        // A missing array makes both open and close do nothing.
        if(m_controlsPanelObjects != null)
        {
            foreach(GameObject controlsPanelObject in m_controlsPanelObjects)
            {
                controlsPanelObject.SetActive(open);
            }
        }
    }

    /// <summary>
    /// LAYOUT ACTIONS
    /// </summary>
    private void TurnOffAllLayouts()
    {
        m_DS4Layout.SetActive(false);
        m_xboxLayout.SetActive(false);
        m_xboneLayout.SetActive(false);

        m_keyboardKeysLayout0.SetActive(false);
        m_keyboardKeysLayout1.SetActive(false);
        m_keyboardKeysLayout2.SetActive(false);
    }


    /// <summary>
    /// OPTION ENABLE/DISABLE CONTROL
    /// </summary>
    private void UpdateMenuOptionsWithAvailableInputs()
    {
        // Gamepad options are disabled when no joystick is available to this player. Keyboard
        // options are disabled when the other local player is already on keyboard and mouse.
        if (m_player != null)
        {
            PlayerControls.DeviceType availablePad = PlayerControls.DeviceType.Unset;
            availablePad = PlayerControls.GetFirstAvailableJoystick( m_player );

            bool padAvailable = false;
            if(availablePad != PlayerControls.DeviceType.Unset)
            {            
                padAvailable = true;
            }

            for(int i = 0; i < m_gamepadMenuOptions.Length; ++i)
            {
                m_gamepadMenuOptions[i].m_disabled = !padAvailable; 
            }

            UserManager.Player otherPlayer = PlayerControls.GetOtherLocalPlayer(m_player);

            bool kbmAvailable = true;
            if(otherPlayer != null)
            {
                if(otherPlayer.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
                    kbmAvailable = false;
            }

            for(int i = 0; i < m_keyboardMenuOptions.Length; ++i)
            {
                m_keyboardMenuOptions[i].m_disabled = !kbmAvailable;
            }

            // Redraws the indicators so the disabled flags just set become visible.
            m_controlsMenu.RefreshSelectionIndicators();
        }
    }


    /// <summary>
    /// Confirmation Prompt Control
    /// </summary>
    private void OpenConfirmationPrompt()
    {
        m_openConfirmationPromptTime = System.DateTime.Now;
        m_confirmChangesPrompt.gameObject.SetActive(true);
        // Saves the current selection before moving it to the prompt, so CloseConfirmationPrompt
        // can put it back.
        m_previousEventSystemObject = m_customEventSystem.GetSelectedGameObject();
        m_customEventSystem.SetSelectedGameObject(m_confirmChangesPrompt.gameObject);
    }

    private void OpenXboxConfigurationPrompt()
    {
        m_openXboxConfigurationPromptTime = System.DateTime.Now;
        m_xboxConfigurationPrompt.gameObject.SetActive(true);
        m_customEventSystem.SetSelectedGameObject(m_xboxConfigurationPrompt.gameObject);
    }

    private void CloseConfirmationPrompt()
    {
        BlockCurrentInput(); // Fix for submenu that gets confused by the for the maintained input in for to open/close loops
        m_confirmChangesPrompt.gameObject.SetActive(false);
        m_customEventSystem.SetSelectedGameObject(m_previousEventSystemObject);

        // Also hides the Xbox prompt, so one close call ends either stage.
        m_xboxConfigurationPrompt.gameObject.SetActive(false);
    }

    private void ConfirmationPromptTimerControl()
    {
       // TimeSpan.Seconds is the whole-second part, so adding one rounds the count up: with 9.4 s
       // left it shows "10", and with 0.3 s left it shows "01". D2 pads the number to two digits.
       // Expiry counts as a cancel.
       System.DateTime timeOut = m_openConfirmationPromptTime.AddSeconds(10);

       if(System.DateTime.Now < timeOut)
       {

          int secondsRemaining = ( timeOut - System.DateTime.Now).Seconds + 1;
          
          m_confirmPromptText.text = m_confirmPromptLocalisedText + " " + secondsRemaining.ToString("D2");
       }
       else
       {
            ConfirmationCancelled();
       }

    }

    /// <summary>
    /// Same countdown as the confirmation prompt but without the text prefix. Expiry hides this
    /// prompt and reverts the mapping.
    /// </summary>
    private void XboxConfigurationPromptTimerControl()
    {
        System.DateTime timeOut = m_openXboxConfigurationPromptTime.AddSeconds(10);
        
        if(System.DateTime.Now < timeOut)
        {
            int secondsRemaining = ( timeOut - System.DateTime.Now).Seconds + 1;
            m_xboxConfigurationPromptText.text = secondsRemaining.ToString("D2");
        }
        else
        {
            m_xboxConfigurationPrompt.gameObject.SetActive(false);
            ConfirmationCancelled();
        }
    }

    /// <summary>
    /// Polls raw input axes named with the player's one-based joystick number; for example,
    /// joystick index 0 reads "Axis7_1" and "Axis8_1". A nonzero Axis7 switches an Xbox One layout
    /// to Xbox, and a nonzero Axis8 switches Xbox to Xbox One. Either axis counts as a choice even
    /// when the layout already matched, so the caller closes the prompt and the current pad index
    /// is saved to the profile.
    /// </summary>
    public static bool XboxConfigurationControl(UserManager.Player player)
    {        
        bool changedMapping = false;

        PlayerControls playerControls = player.PlayerControls;
        int jsIndex = PlayerControls.JoystickIndexForDeviceType(player.PlayerControls.deviceType)+1;

        if(Input.GetAxisRaw(("Axis7_"+jsIndex)) != 0.0f)
        {
            if(player.PlayerControls.actionMapType == PlayerControls.ActionMapType.Default_PC_XBoxOne)
            {
                playerControls.padMapping = PlayerControls.GetPadPreferredIndexFromActionMapType(PlayerControls.ActionMapType.Default_PC_XBox);
            }

            changedMapping = true;
        }

        if(Input.GetAxisRaw(("Axis8_"+jsIndex)) != 0.0f)
        {
             if(player.PlayerControls.actionMapType == PlayerControls.ActionMapType.Default_PC_XBox)
            {
                playerControls.padMapping = PlayerControls.GetPadPreferredIndexFromActionMapType(PlayerControls.ActionMapType.Default_PC_XBoxOne);
            }
        
            changedMapping = true;
        }

        if(changedMapping)
        {
            PlayerProfile profile = player.PlayerStats.Profile;
            if(profile != null)
            {
                profile.GameOptions.SetProfileValue("PreferredJoystickLayout", playerControls.padMapping, false );
            }           
        }

        return changedMapping;
    }

    private void CloseXboxConfigurationWindow()
    {
        m_xboxConfigurationPrompt.gameObject.SetActive(false);
        CloseConfirmationPrompt();
    }

    /// <summary>
    /// Paired with CanUseInputControls: each flag stays false until the held value of its button
    /// reads zero. This way a button still down from opening or closing a prompt is not read again.
    /// </summary>
    private void BlockCurrentInput()
    {
        m_canAccept = false;

        m_canCancel = false;
    }

    private void CanUseInputControls()
    {
        if(!m_canAccept)
        {
            if(m_player.PlayerControls.GetValue(PlayerControls.ActionMapEntry.GUIAccept, PlayerControls.ActionType.Held) == 0)
            {
                m_canAccept = true;
            }

        }

        if(!m_canCancel)
        {
            if(m_player.PlayerControls.GetValue(PlayerControls.ActionMapEntry.GUIBack, PlayerControls.ActionType.Held) == 0)
            {
                m_canCancel = true;
            }

        }
    }

    /// <summary>
    /// Reverts to the snapshot, refreshes the dependent UI, then closes. It is used by cancel, by
    /// both timeouts and by keyboard-category rejections.
    /// </summary>
    private void ConfirmationCancelled()
    {
        RestorePreviousControlsMapping();
        RefreshDisableUIElements();
        RefreshCurrentLayoutIndicator();
        CloseConfirmationPrompt();
    }

    /// <summary>
    /// REFRESH ELEMENTS CONTROL
    /// </summary>
    private void RefreshDisableUIElements()
    {


        // Updates this panel's elements and then the pause menu's elements, so both follow the
        // newly applied device.
        for(int i = 0; i < m_refreshDisableUIElements.Length; ++i)
        {
            m_refreshDisableUIElements[i].UpdateEnableStatus();
        }

        for(int i = 0; i < m_pauseMenuController.m_disableUIElements.Length; ++i)
        {
            m_pauseMenuController.m_disableUIElements[i].UpdateEnableStatus();
        }

        StartCoroutine(RefreshButtonIconSwitchersNextFrame());
    }

    /// <summary>
    /// Yields at two end-of-frame points before refreshing the icons in this panel and in the pause
    /// menu.
    /// </summary>
    private IEnumerator RefreshButtonIconSwitchersNextFrame()
    {
        int frames = 0;
        while(frames < 2)
        {
            frames++;
            yield return new WaitForEndOfFrame();
        }


        // This must wait for previous controls to have completed otherwise the wrong control images will show up
        for(int i = 0; i < m_refreshButtonIconSwitchers.Length; ++i)
        {
            m_refreshButtonIconSwitchers[i].RefreshIcons();
        }

        for(int i = 0; i < m_pauseMenuController.m_buttonImageSwitchers.Length; ++i)
        {
            m_pauseMenuController.m_buttonImageSwitchers[i].RefreshIcons();
        }

        yield break;
    }

    /// <summary>
    /// Indicator slots 0 to 2 are the keyboard layouts and pad layouts start at slot 3, so pad
    /// layout 2 lights slot 5.
    /// </summary>
    private void RefreshCurrentLayoutIndicator()
    {
        for(int i = 0; i < m_currentLayoutIndicator.Length; ++i)
        {
            m_currentLayoutIndicator[i].SetActive(false);
        }

        if(m_playerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            m_currentLayoutIndicator[m_playerControls.keyboardMapping].SetActive(true); 
        }
        else
        {
            m_currentLayoutIndicator[3+m_playerControls.padMapping].SetActive(true); // Offset for kbm mappings
        }
    }

    /// <summary>
    /// Catches an accept press from any device while the prompt shows, so a newly chosen device can
    /// confirm itself. Presses from the device the other local player uses are ignored; otherwise
    /// the device is recorded and a submit is sent to the prompt in this player's name.
    /// </summary>
    private void ListenToAllInputsAndRespond()
    {
        PlayerControls.DeviceType activeDevice = PlayerControls.ButtonPressed( PlayerControls.Buttons.Accept ); 
        if(activeDevice != PlayerControls.DeviceType.Unset)
        {
            UserManager.Player otherPlayer = PlayerControls.GetOtherLocalPlayer(m_player);                
            if(otherPlayer == null || (otherPlayer != null && otherPlayer.PlayerControls.deviceType != activeDevice) )
            {
                m_lastInputDevice = activeDevice;
                ExecuteEvents.Execute<ISubmitHandler>( m_confirmChangesPrompt.gameObject, new UI_CustomEventData(EventSystem.current, m_player.PlayerNumber), ExecuteEvents.submitHandler );      
            }                       
        }
    }
}
