/*
 * Shows the stash screen for one player and closes it when that player presses the GUI back
 * action. It holds the shared exclusive overlay flag raised from Awake until OnDestroy. Once the
 * player number has been set, it polls that player's controls every frame.
 */
using UnityEngine;

public class UI_StashScreenController : MonoBehaviour, UI_IPlayerNumberDependent
{
	private bool m_playerNumberSet = false;
	private UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;
	
	/////////////////////////////////////////////////////////////////////////
	// Interface Callbacks (UI_IPlayerNumberDependent)
	
	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		if(m_playerNumberSet){
			Debug.LogError("UI_StashScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
		}
		
		m_playerNumber = playerNumber;
		m_playerNumberSet = true;
	}


	void Awake()
	{
		UI_Helpers.ExclusiveOverlayEnabled =  true;
	}

	void OnDestroy()
	{
		UI_Helpers.ExclusiveOverlayEnabled =  false;
	}


	void Update ()
	{
		if (m_playerNumberSet)
		{
			PlayerControls controls = UI_Controls_Helper.GetControlsForPlayer(m_playerNumber);
			if (controls != null) // HUD is in the process of being destroyed, abort
			{
				if(controls.GetValue(PlayerControls.ActionMapEntry.GUIBack, PlayerControls.ActionType.Pressed) > 0.0f)
				{
					CloseStashScreen();
				}
			}
		}
	}

	void CloseStashScreen()
	{
		// Closing deactivates the safe house's selected decorator with the Back sound, the same
		// way the perk screen closes.
		SafeHouseGameLogic safeHouseGameLogic = SafeHouseGameLogic.Instance;
		if (safeHouseGameLogic != null)
		{
			safeHouseGameLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);
		}
	}
}
