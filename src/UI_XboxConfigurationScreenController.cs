/*
 * Runs a ten-second prompt for one player to confirm an Xbox controller configuration, with a
 * countdown label. OnEnable records the open time and raises SafeHouseGameLogic's
 * ShowingXboxConfigBox flag. Each Update refreshes the countdown and closes the window as soon as
 * UI_PCOptionsControlsController.XboxConfigurationControl reports true for the player. At timeout,
 * the local lead player is switched to keyboard and mouse if one is available, while any other
 * player is sent through PlayerLeave. Closing clears the flag and destroys the whole GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class UI_XboxConfigurationScreenController : UI_MenuAction, UI_IPlayerNumberDependent
{
    private UserManager.Player m_player = null;
	private PlayerControls     m_playerControls = null;
	private PlayerProfile      m_playerProfile = null;

    public Text m_countText;

    DateTime m_openXboxConfigurationPromptTime;
    SafeHouseGameLogic m_safehouseGameLogic;
    UserManager.Player m_localLeadPlayer;


    /// <summary>
    /// Must run before Update, which dereferences m_player; the lead player cached here only
    /// chooses the P1/P2 label.
    /// </summary>
    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
    {
        UserManager userManager = UserManager.Instance;
        m_player = userManager.GetPlayer(playerNumber, true);
		m_playerControls = m_player.PlayerControls;
        
        ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
		m_playerProfile = profilePersistence.GetProfile(playerNumber);         
        m_localLeadPlayer = UserManager.Instance.GetLocalLeadPlayer(false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        m_openXboxConfigurationPromptTime = System.DateTime.Now;
        m_safehouseGameLogic = SafeHouseGameLogic.Instance;
        if (m_safehouseGameLogic != null)
        {
            m_safehouseGameLogic.ShowingXboxConfigBox = true;
        }
    }

    void Update()
    {
        XboxConfigurationPromptTimerControl();

        if (UI_PCOptionsControlsController.XboxConfigurationControl(m_player))
        {
            CloseXboxConfigurationWindow();
        }

    }

    private void XboxConfigurationPromptTimerControl()
    {
        DateTime closeDateTime = m_openXboxConfigurationPromptTime.AddSeconds(10.0);
        if (System.DateTime.Now < closeDateTime)
        {
            TimeSpan timeSpan = closeDateTime - System.DateTime.Now;

            // TimeSpan.Seconds truncates, so adding 1 rounds the display up: 9.4 seconds left
            // shows "10" and 0.3 seconds shows "01", with D2 padding to two digits.
            int seconds = timeSpan.Seconds + 1;
            string playerText = "P1: ";
            if ( m_player != m_localLeadPlayer )
            {
                playerText = "P2: ";
            }
            m_countText.text = playerText + seconds.ToString("D2");
        }
        else
        {
            // The lead player is looked up again here rather than read from m_localLeadPlayer.
            if (UserManager.Instance.GetLocalLeadPlayer(false) == m_player)
            {
                if ( TryAndSetKeyboardLayout())
                {
                    CloseXboxConfigurationWindow();
                }
                else
                {
                    // With no keyboard the window stays open with the label hidden, and every
                    // later frame retries the switch, since the deadline has already passed.
                    m_countText.enabled = false;
                }
            }
            else
            {
                if (m_safehouseGameLogic != null)
                {
                    m_safehouseGameLogic.PlayerLeave(m_player.PlayerNumber);
                }
                CloseXboxConfigurationWindow();
            }
        }
    }

    private bool TryAndSetKeyboardLayout()
    {
        bool setKeyboardLayout = false; 
        // Set the peripherial
		if(PlayerControls.GetKeyboardAvailable(m_player))
		{
			setKeyboardLayout = true;
            m_playerControls.SetDeviceCategory(PlayerControls.DeviceCategory.KeyboardMouse, -1);

			// Retrieve the stored keyboard layout
			int layout = m_playerProfile.GameOptions.GetIntProfileValue("PreferredKeyboardLayout", 0);
			m_playerControls.keyboardMapping = layout;

            UserManager.Instance.UpdateNetIDMappingDeviceType( m_player.PlayerNumber, PlayerControls.DeviceType.KeyboardMouse );
		}

        return setKeyboardLayout;
    }

    private void CloseXboxConfigurationWindow()
    {
        if (m_safehouseGameLogic != null)
        {
            m_safehouseGameLogic.CloseXboxConfigurationScreen();
            m_safehouseGameLogic.ShowingXboxConfigBox = false;
        }

        // Destroys the whole prompt object, not just this component.
        Destroy(gameObject);
    }

	/**
	 *  Implemented from UI_MenuAction
	 */
	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
	{		
	}

	public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        // Do nothing currently
	}

	public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        // Do nothing currently
	}
}
