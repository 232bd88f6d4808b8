/*
 * Lets a player leave the appearance screen: in DUOUpdate it reads that player's controls and,
 * when the GUI back action is pressed, asks the safe house game logic to deactivate the selected
 * decorator with the back sound. The player number has to arrive through SetPlayerNumber before
 * Start, and the menu and prefab-interface callbacks do nothing.
 */
using UnityEngine;

public class UI_AppearanceScreenController : UI_MenuAction, UI_IPlayerNumberDependent, UI_IPrefabInterfaceConfigured
{
	public UI_ScreenSelectMenu m_screenSelectMenu;

	private bool m_playerNumberSet = false;
	public UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;

	#region UI_IPlayerIndexDependent implementation
	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		// A second call only logs an error; the new number still overwrites the old one below.
		if (m_playerNumberSet)
		{
			Debug.LogError("UI_LoadoutScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
		}
		m_playerNumber = playerNumber;
		m_playerNumberSet = true;
	}
	#endregion

	#region UI_IPrefabInterfaceConfigured implementation
	void UI_IPrefabInterfaceConfigured.ConfigureInterface(UI_IPrefabInterface prefabInterface)
	{
	}
	void UI_IPrefabInterfaceConfigured.ConfigureFromInstantiatedInterface(UI_IPrefabInterface prefabInterface)
	{
	}
	#endregion

	/// <summary>
	/// Always true, so anything the base class gates on DoUpdate stays enabled for this controller.
	/// </summary>
	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}
	
	protected override void Start()
	{
		base.Start();

		// Start only reports the problem here; m_playerNumber keeps its Invalid default until
		// SetPlayerNumber runs.
		if (!m_playerNumberSet)
		{
			Debug.LogError("UI_AppearanceScreenController.Start - using playerIndex before it been set.");
		}

	}
	
	public override void DUOUpdate()
	{
		base.DUOUpdate();
		
		PlayerControls playerControls = UI_Controls_Helper.GetControlsForPlayer(m_playerNumber);
		
		// Any positive value for the Pressed action counts as a back press.
		if (playerControls.GetValue(PlayerControls.ActionMapEntry.GUIBack, PlayerControls.ActionType.Pressed) > 0)
		{
			// Get outta here
			CloseAppearanceScreen();
		}
	}
	
	#region UI_MenuAction implementation
	public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
	}

	public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
	}

	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
	{
	}

	#endregion
	
	// Helper functions
	private void CloseAppearanceScreen()
	{
		SafeHouseGameLogic gameLogic = SafeHouseGameLogic.Instance;
		
		// With no SafeHouseGameLogic instance, a back press does nothing.
		if (gameLogic != null)
		{
			gameLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);
		}
	}
}
