/*
 * Runs the general page of the PC options menu, which holds on/off controllers for crouch,
 * vibration, vsync, music and SFX. Awake hooks each controller's status-change delegate so that a
 * new state is written to the player's profile under that controller's key. MenuAction maps the
 * chosen option's value string to the matching controller's Toggle. MenuCancel hides the panel,
 * hands selection back to the parent options menu and resets the bottom prompt to exit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UI_PCOptionsGeneralController : UI_MenuAction, UI_IPlayerNumberDependent
{
	// Variables

	// Public
	public UI_OptionsMenuPC m_optionsMenuPC;

	public UI_Menu m_generalMenu;
	public GameObject[] m_generalPanelObjects;

	public UI_OnOffController m_toggleCrouchController;
	public UI_OnOffController m_toggleVibrationController;
	public UI_OnOffController m_toggleVsyncController;
	public UI_OnOffController m_toggleMusicController;
	public UI_OnOffController m_toggleSFXController;

	// Private
	private UI_CustomEventSystem m_customEventSystem;
	private UI_OptionsMenuPC m_parentScreenController;
	private UI_AudioPlayer m_audioPlayer;

	UserManager.Player m_player;

	// Text prompt for bottom of screen, from circle button
	public Text m_CircleTextPrompt;

	// Override IPlayerDependent functions
	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		UserManager userMan = UserManager.Instance;
		m_player = userMan.GetPlayer(playerNumber, true);
	}

	protected override void Awake()
	{
		// Call base
		base.Awake();

		// Get custom event system for this screen.
		m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
		// Both lookups search this object and its ancestors, and MenuCancel uses both results, so
		// this screen must sit under a UI_CustomEventSystem and a UI_OptionsMenuPC.
		m_parentScreenController = GetComponentInParent<UI_OptionsMenuPC>();
		m_audioPlayer = UI_AudioPlayer.Instance;

		// Register callback
		this.m_toggleCrouchController.RegisterStatusChangeDelegate(

			delegate (bool newStatus)
			{
				// The delegate reads m_player when it fires rather than when it is registered, so
				// SetPlayerNumber may run after Awake.
				UI_OptionsMenuHelpers.CrouchOptionToggled(m_player, this.m_toggleCrouchController.m_profileKey, newStatus);
			}

		);

		// Register callback
		this.m_toggleSFXController.RegisterStatusChangeDelegate(

			delegate (bool newStatus)
			{
				UI_OptionsMenuHelpers.SFXOptionToggled(m_player, this.m_toggleSFXController.m_profileKey, newStatus);
			}

		);
		// Register callback
		this.m_toggleMusicController.RegisterStatusChangeDelegate(

			delegate (bool newStatus)
			{
				UI_OptionsMenuHelpers.MusicOptionToggled(m_player, this.m_toggleMusicController.m_profileKey, newStatus);
			}

		);

		// Register callback
		this.m_toggleVibrationController.RegisterStatusChangeDelegate(

			delegate (bool newStatus)
			{
				UI_OptionsMenuHelpers.VibrateOptionToggled(m_player, this.m_toggleVibrationController.m_profileKey, newStatus);
			}

		);

		this.m_toggleVsyncController.RegisterStatusChangeDelegate(

			delegate (bool newStatus)
			{
				// Vsync is stored as an int, 1 for on and 0 for off. The same int goes to
				// VSync.VSyncTypeFromInt, so the saved profile and the live setting agree.
				int value = 0;

				if( newStatus )
				{
					value = 1;
				}

				// Write to profile.
				UI_OptionsMenuHelpers.UpdateProfileValue(m_player, this.m_toggleVsyncController.m_profileKey, value );

				// Change vsync value.
				VSync.SetVSyncType(VSync.VSyncTypeFromInt(value));
			}

		);
	}

	/// <summary>
	/// The select sound plays for every action, even when value matches none of the five strings
	/// and nothing changes. The matches are exact and case-sensitive, and value must not be null.
	/// </summary>
	public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		// Placeholder sound for testing
		m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);

		// MAGIC VALUES WOO

		// Crouch controls
		if(value.Equals("Crouch"))
		{
			this.m_toggleCrouchController.Toggle();
		}
		else if (value.Equals("Vibration"))
		{
			this.m_toggleVibrationController.Toggle();
		}
		else if (value.Equals("Vsync"))
		{
			this.m_toggleVsyncController.Toggle();
		}
		else if (value.Equals("Music"))
		{
			this.m_toggleMusicController.Toggle();
		}
		else if (value.Equals("SFX"))
		{
			this.m_toggleSFXController.Toggle();
		}

	}

	public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		// disable darken
		this.m_optionsMenuPC.DisableDarken();

		// Set selected track to parent options menu generals button
		m_customEventSystem.SetSelectedGameObject(m_parentScreenController.m_optionsMenu.gameObject);

		// This loop assumes m_generalPanelObjects is assigned; SetOpen checks it for null first.
		foreach(var obj in m_generalPanelObjects)
		{
			obj.SetActive(false);
		}

		LocalisationSystem.SetUIText(m_CircleTextPrompt, LocalisationID.PROMPT_EXIT);
	}

	/// <summary>
	/// The method does nothing either way; the early return only filters out other menus.
	/// </summary>
	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
	{
		// If not relevant to this controller, ignore.
		if(actioningMenu != m_generalMenu)
		{
			return;
		}
	}

	// Internals
	public void OpenGeneralSubMenu()
	{
		// Opening and closing only switch the panel objects on or off; selection and the prompt
		// text are left as they are.
		SetOpen(true);
	}

	// Internals
	public void CloseGeneralSubMenu()
	{
		SetOpen(false);
	}

	// Internal
	private void SetOpen(bool open)
	{
		if(m_generalPanelObjects != null)
		{
			foreach(var obj in m_generalPanelObjects)
			{
				obj.SetActive(open);
			}
		}
	}

}
