/*
 * Results phase. On entry it pushes the UI map and turns off spectator mode for each local player
 * by swapping back to their death camera. It then instantiates the results canvas, choosing the
 * co-op prefab when more than one local player is present, and hides the HUD. Exit pops the map
 * and destroys the canvas; Update does nothing.
 */
using UnityEngine;

/// Shows the results.
public class GameLogicResultsPhase : GameLogicPhase
{
    GameObject m_resultsScreen;

	public GameLogicResultsPhase(GameLogic logic)
	: base(logic)
	{
	}

	public override void EnterPhase()
	{
		base.EnterPhase();

        foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
            PlayerControl localPlayerControl = player.PlayerControl;
            if (localPlayerControl.SpectactorModeEnabled)
            {
                if (localPlayerControl.m_DisabledDeathCamera != null && localPlayerControl.m_EnabledSpectatorCamera != null)
                {
                    // The listener is removed before the spectator camera is deactivated and added
                    // after the death camera is activated, so one listener moves between the
                    // cameras.
                    localPlayerControl.m_EnabledSpectatorCamera.m_playerAudioListener.RemoveListener();
                    localPlayerControl.m_EnabledSpectatorCamera.m_gameObject.SetActive(false);
                    localPlayerControl.m_DisabledDeathCamera.m_gameObject.SetActive(true);
                    localPlayerControl.m_DisabledDeathCamera.m_playerAudioListener.AddListener();
                    localPlayerControl.SpectactorModeEnabled = false;
                    // Both references are cleared, so this swap runs only once per spectating
                    // player.
                    localPlayerControl.m_DisabledDeathCamera = null;
                    localPlayerControl.m_EnabledSpectatorCamera = null;
                }
            }
        }

        // Show the results screen:
        if (UserManager.Instance.GetNumPlayers(UserManager.PlayerKind.Local) > 1)
        {
            if (GameLogic.m_ResultsScreenCOOPPrefab != null)
            {
                DeterministicUpdateObjectData.SetNextName("ResultsCanvas");
                m_resultsScreen = Object.Instantiate(GameLogic.m_ResultsScreenCOOPPrefab);
                DeterministicUpdateObjectData.ValidateNameUsed();
            }
        }
        else
        {
            if (GameLogic.m_ResultsScreenPrefab != null)
            {
                DeterministicUpdateObjectData.SetNextName("ResultsCanvas");
                m_resultsScreen = Object.Instantiate(GameLogic.m_ResultsScreenPrefab);
                DeterministicUpdateObjectData.ValidateNameUsed();
            }
        }

		if(userManager != null)
		{
			userManager.EnableHud(false);
		}
    }

	public override void Update()
	{
	}

    protected override void PushActionMap()
	{
		// UI map at priority 20, pushed by EnterPhase through the base class.
		PushActionMap(PlayerControls.ActionMap.UI, 20);
	}

    public override void ExitPhase()
    {
        base.ExitPhase();
        // Uses Unity's object check, so a canvas that was already destroyed is skipped.
        if (m_resultsScreen)
        {
            Object.Destroy(m_resultsScreen);
        }
        
    }

    
}
