using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu action for the open, private and offline choice; the enum order doubles as the index into
/// every per-choice array below.
/// </summary>
public class UI_ConnectionChoices : UI_MenuAction {
	public enum ConnectionChoice {
		Open,
		Private,
		Offline
	}

	/// <summary>
	/// Static, so the choice survives reloads of the menu; Awake still re-reads it from the live
	/// network state.
	/// </summary>
	private static ConnectionChoice m_currentConnectionChoice = ConnectionChoice.Offline;

	public UI_Menu m_menu;

	private Animator m_animator;

	// This is only used if there's no animator
	public GameObject[] m_connectionChoicePanelObjects;

	/// <summary>
	/// Sized from the enum so the inspector shows one slot per choice;
	/// UpdateCurrentConnectionChoiceIndicator indexes this up to the enum count, so a shorter array
	/// throws.
	/// </summary>
	public GameObject[] m_selectedChoiceIndicators = new GameObject[System.Enum.GetValues(typeof(ConnectionChoice)).Length]; // This is just used to update the visualisation of which is the master connection indicator, so we can make this not reference the right size of all of them
	/// <summary>
	/// Read at the same index as m_selectedChoiceIndicators, so a slot must be filled whenever the
	/// matching indicator slot is filled.
	/// </summary>
	public GameObject[] m_selectedChoiceIcons = new GameObject[System.Enum.GetValues(typeof(ConnectionChoice)).Length];

	public UI_SelectionIndicator[] m_selectedChoiceButtonPressIndicators = new UI_SelectionIndicator[System.Enum.GetValues(typeof(ConnectionChoice)).Length]; // This is just used to update the visualisation of which is the master connection indicator, so we can make this not reference the right size of all of them

	private UI_CustomEventSystem m_customEventSystem;

	private UI_MultiplayerScreenController m_parentScreenController;

	private UI_AudioPlayer m_audioPlayer;

	public Text m_circlePromptText;

	protected override void Awake() {
		base.Awake();

		m_animator = gameObject.GetComponent<Animator>();
		m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
		m_parentScreenController = GetComponentInParent<UI_MultiplayerScreenController>();

		// Sync with the real connection state before drawing indicators, otherwise the static
		// could show a stale choice.
		m_currentConnectionChoice = UI_OnlineStatusIcon.GetCurrentConnectionChoice();

		m_audioPlayer = UI_AudioPlayer.Instance;

		ResetButtonPressIndicators();
		UpdateCurrentConnectionChoiceIndicator();
	}

	public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData) {
		m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);

		ApplyCurrentConnectionChoice();
	}

	public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData) {
		// Cancel hands focus back to the parent menu before hiding the panels, so input is not
		// left on hidden objects.
		m_customEventSystem.SetSelectedGameObject(m_parentScreenController.m_menu.gameObject);
		m_parentScreenController.DisableDarken();

		foreach (GameObject go in m_connectionChoicePanelObjects) {
			go.SetActive(false);
		}

		LocalisationSystem.SetUIText(m_circlePromptText, LocalisationID.PROMPT_EXIT); // LOCALISATION
	}

	/// <summary>
	/// Selection only records the choice; nothing is applied until MenuAction confirms it.
	/// </summary>
	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx) {
		if (actioningMenu != m_menu) {
			return;
		}

		try {
			// Option values must spell an enum name exactly; an unknown value is logged and the
			// previous choice is kept.
			m_currentConnectionChoice = (ConnectionChoice)System.Enum.Parse(typeof(ConnectionChoice), value);
		} catch (System.ArgumentException) {
			Debug.LogError("UI_ConnectionChoices given a MenuAction whose value is " + value + " which is not in the ConnectionChoice enum.", this);
		}
	}

	public void ApplyCurrentConnectionChoice() {
		// The length and null checks let the press indicator array be shorter or partly unset in
		// the editor.
		if (m_selectedChoiceButtonPressIndicators.Length > (int)m_currentConnectionChoice && m_selectedChoiceButtonPressIndicators[(int)m_currentConnectionChoice] != null) {
			m_selectedChoiceButtonPressIndicators[(int)m_currentConnectionChoice].SetPressedState();
			StartCoroutine(WaitTurnOffButtonPressIndicators());
		}

		// Indicators are refreshed before the transition because Open and Offline start a fade and
		// level load.
		UpdateCurrentConnectionChoiceIndicator();

		switch (m_currentConnectionChoice) {
			case ConnectionChoice.Open:
				SetConnectionOpen();
				break;

			case ConnectionChoice.Private:
				SetConnectionPrivate();
				break;

			case ConnectionChoice.Offline:
				SetConnectionOffline();
				break;
		}
	}

	/// <summary>
	/// Keeps the pressed look visible for half a second before returning all indicators to normal.
	/// </summary>
	private System.Collections.IEnumerator WaitTurnOffButtonPressIndicators() {
		yield return new WaitForSeconds(0.5f);
		ResetButtonPressIndicators();
	}

	private void ResetButtonPressIndicators() {
		// Reset all button press indicators
		foreach (UI_SelectionIndicator indicator in m_selectedChoiceButtonPressIndicators) {
			// In case we don't setup one of these indicators correctly in the editor
			if (indicator != null) {
				indicator.SetNormalState();
			}
		}
	}

	private void UpdateCurrentConnectionChoiceIndicator() {
		// Go through all icons and update them
		for (int i = 0; i < System.Enum.GetValues(typeof(ConnectionChoice)).Length; i++) {
			// In case we don't setup one of these indicators correctly in the editor
			if (m_selectedChoiceIndicators[i] != null) {
				m_selectedChoiceIndicators[i].SetActive(i == (int)m_currentConnectionChoice);
				m_selectedChoiceIcons[i].SetActive(i == (int)m_currentConnectionChoice);
			}
		}

		// Disable the Offline option while offline is the current choice
		foreach (UI_MenuOption option in m_menu.menuOptions) {
			// Don't worry about case
			if (string.Compare(option.m_value, "Offline", true) == 0) {
				// Offline cannot be re-chosen while already offline, as SetConnectionOffline would
				// do nothing there.
				if (m_currentConnectionChoice == ConnectionChoice.Offline) {
					option.m_disabled = true;
				} else {
					option.m_disabled = false;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Moves the menu cursor to the option matching the current choice; options with non-enum
	/// values are logged and skipped.
	/// </summary>
	private void TrySelectCurrentConnectionChoice() {
		for (int i = 0; i < m_menu.menuOptions.Length; i++) {
			try {
				ConnectionChoice connection = (ConnectionChoice)System.Enum.Parse(typeof(ConnectionChoice), m_menu.menuOptions[i].m_value);

				if (connection == m_currentConnectionChoice) {
					m_menu.selectedIndex = i;
					break;
				}
			} catch (System.ArgumentException) {
				Debug.LogError("UI_ConnectionChoices given a MenuAction whose value is " + m_menu.menuOptions[i].m_value + " which is not in the ConnectionChoice enum.", this);
			}
		}
	}

	public void OpenConnectionChoices() {
		SetOpen(true);
	}

	public void CloseConnectionChoices() {
		SetOpen(false);
	}

	/// <summary>
	/// The animator takes priority; the panel objects are toggled directly only when no Animator is
	/// present.
	/// </summary>
	private void SetOpen(bool open) {
		if (m_animator != null) {
			m_animator.SetBool("isVisible", open);
		} else if (m_connectionChoicePanelObjects != null) {
			foreach (GameObject panelObject in m_connectionChoicePanelObjects) {
				panelObject.SetActive(open);
			}
		}
	}

	/// <summary>
	/// Going from offline to online leaves the room and reloads the online hub; already online,
	/// only the room mode is changed in place.
	/// </summary>
	public static void TransitionToOnlineConnection(NetRoomGameView.RoomModeProperty privateMode, string roomName = null) {
		if (NetManager.NetOfflineAndOnlineModeEnabled()) {
			if (NetConfig.NetOfflineMode) {
				// join (or host) a public game online
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState)) {
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "TransitionToOnlineConnection:Activate: ONLINE - privateMode = {0}", privateMode);
				}

				// With no server connection this step is silently skipped, yet the Steam lobby
				// below is still created.
				if (NetManager.isConnectedToGamerServer || NetManager.isConnectedToLobbyServer) {
					Debug.Log("UI_MasterClientSafeHouseDecorator : ONLINE ENABLED");

					// set this so we don't pop up the (2) or 3 player start game menu after spawning
					NetConfig.PressedOnlineMenuButton = true;
					// set the network config off to online
					NetConfig.SetNetOnlineMode(); // netOnlineMode = true

					string levelToLoad = NetConfig.DefaultOnlineHubLevel;

					// regardless of what the state is now, leave the lobby so I can start ONLINE
					NetConnectAndJoinRoom.Instance.ForceLeaveRoomFromSafeHouse();

					NetRoomGameView.Instance.BeenInOnlineSafeHouse = false;
					// Cleared before the fade and set again only once the room has been created in
					// the safe house.
					NetConfig.MadeOnlineOrOfflineChoice = false;
					FadeinOut.GetFader().FadeOut(levelToLoad, delegate (string level) {
						// let's hope our network state has calmed down now
						if (NetManager.isMasterClient && Helpers.IsInSafeHouse()) {
							NetRoomManager.Instance.InitialLoadLevel = levelToLoad;
							if (!string.IsNullOrEmpty(roomName)) {
								NetConnectAndJoinRoom.Instance.CreateAndJoinRoom(roomName);
							} else {
								NetConnectAndJoinRoom.Instance.CreateAndJoinRoom();
							}

							NetConfig.MadeOnlineOrOfflineChoice = true;
							NetRoomGameView.Instance.LobbyRoomMode = privateMode;

							if (SafeHouseVanSwapper.Instance != null) {
								SafeHouseVanSwapper.Instance.EnsureVanDoorsAreClosed = true;
							}
						}
					});
				}
			} else {
				// Just switch connection state mode - no need to restart the game
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLobbyRoomState)) {
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLobbyRoomState, "TransitionToOnlineConnection: SWITCH: Mode = {0}", privateMode.ToString());
				}

				NetRoomGameView.Instance.LobbyRoomMode = privateMode;
			}

			// Runs on both the offline-to-online and the mode-switch paths, asking for a public
			// lobby of at most two members.
			Steamworks.SteamMatchmaking.CreateLobby(Steamworks.ELobbyType.k_ELobbyTypePublic, 2);
		}
	}

	private void SetConnectionOpen() {
		TransitionToOnlineConnection(NetRoomGameView.RoomModeProperty.Public);
	}

	private void SetConnectionPrivate() {
		TransitionToOnlineConnection(NetRoomGameView.RoomModeProperty.Private);
	}

	/// <summary>
	/// Acts only when online and joined or connected to master; otherwise the Offline choice has no
	/// effect.
	/// </summary>
	private void SetConnectionOffline() {
		if (NetManager.NetOfflineAndOnlineModeEnabled() && NetConfig.NetOnlineMode) {
			if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState)) {
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "TransitionToOnlineConnection:Activate: Switching to OFFLINE");
			}

			if (NetManager.ConnectionDetailed == NetPeerState.Joined || NetManager.ConnectionDetailed == NetPeerState.ConnectedToMaster) {
				Debug.Log("UI_MasterClientSafeHouseDecorator : OFFLINE ENABLED");

				NetConfig.PressedOnlineMenuButton = false;
				// set the NetConfig to offline mode
				NetConfig.SetNetOfflineMode(); // netOnlineMode = false

				string levelToLoad = NetConfig.DefaultOnlineHubLevel;

				// Room properties are cleared before leaving, so the room mode is not carried into
				// offline play.
				NetRoomGameView.Instance.ClearCustomProperties();
				NetConnectAndJoinRoom.Instance.ForceLeaveRoomFromSafeHouse();

				NetRoomGameView.Instance.BeenInOnlineSafeHouse = false;
				NetConfig.MadeOnlineOrOfflineChoice = false;
				FadeinOut.GetFader().FadeOut(levelToLoad, delegate (string level) {
					// let's hope our network state has calmed down now
					if (Helpers.IsInSafeHouse()) {
						NetRoomManager.Instance.InitialLoadLevel = levelToLoad;
						NetConfig.MadeOnlineOrOfflineChoice = true;
					}
				});
			}
		}
	}
}
