/*
 * Lists the lobby's rooms in a fixed pool of ten rows built from named child objects, and starts
 * online play from that list. Start builds and fills the rows, then hides the multiplayer screen,
 * which OnDisable shows again. Each DUOUpdate polls the room list, rebuilds the rows only when a
 * count or displayed field differs, and keeps the selection on the same room name. Choosing a row
 * joins that room after a short random delay, or creates a new room if the join fails. Pad
 * shortcuts quick-match, create a public room or go back, and every start path first fades to the
 * default online hub level.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;

public class UI_OnlineGameListScreenController : UI_MenuAction
{
	/// <summary>
	/// Must equal the number of prebuilt row children, because Setup looks up suffixes 00 through
	/// 09.
	/// </summary>
	private const int m_maxGameListRows = 10;
    private UI_AudioPlayer m_audioPlayer;
    private UI_Menu m_gameListMenu;
	public GameObject m_parentScreen;
	private UI_MultiplayerScreenController m_multiplayerScreenController;

	private List<GLDisplayEntry> m_gamesDisplayList = new List<GLDisplayEntry>(m_maxGameListRows);
	/// <summary>
	/// Holds -1 until the first population, then the number of rows currently shown, capped at
	/// m_maxGameListRows.
	/// </summary>
	private int m_activeGameListRows = -1;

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

        m_audioPlayer = UI_AudioPlayer.Instance;
        m_gameListMenu = GetComponent<UI_Menu>();
		List<NetRoomListManager.NetPhotonRoom> lobbyGameRooms = NetRoomListManager.Instance.GetLobbyRoomList();

		// The rows must be set up first, because PopulateGameListPanel indexes m_gamesDisplayList
		// directly.
		SetupGameListPanel();
		PopulateGameListPanel(lobbyGameRooms);

		// Only the first multiplayer screen found is hidden. The reference is kept so OnDisable
		// can show it again.
		m_multiplayerScreenController = FindObjectOfType<UI_MultiplayerScreenController>();
		if (m_multiplayerScreenController != null)
		{
			// Freeing screen space
			m_multiplayerScreenController.gameObject.SetActive(false);
		}
	}

	protected override void OnDisable()
	{
		// Unity also calls OnDisable while destroying an object, so destroying this one re-shows
		// the multiplayer screen as well.
		if (m_multiplayerScreenController != null)
		{
			// Show again
			m_multiplayerScreenController.gameObject.SetActive(true);
		}

		base.OnDisable();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		if (NetAnalytics.Instance != null)
			NetAnalytics.Instance.LogScreen("UI_OnlineGameList");

		UI_CustomEventSystem customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
		if (customEventSystem != null)
		{
			customEventSystem.SetSelectedGameObject(gameObject);
		}

		Debug.Log("UI_OnlineGameListScreenController : ONLINE ENABLED");

		// Switches the network configuration into online mode each time the list is enabled, after
		// the selection is handed to this object.
		NetConfig.SetNetOnlineMode();
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();

		List<NetRoomListManager.NetPhotonRoom> lobbyGameRooms = NetRoomListManager.Instance.GetLobbyRoomList();
		// The panel is rebuilt only when LobbyRoomsListChanged reports a difference, so identical
		// polls leave the rows and selection untouched.
		if (LobbyRoomsListChanged(lobbyGameRooms))
		{
			PopulateGameListPanel(lobbyGameRooms);
		}

		// Only one shortcut runs per frame, in priority order: square for quick match, triangle
		// for a public room named after the login name, then back.
		if( UI_Controls_Helper.GetButtonAnyPad( PlayerControls.ActionMapEntry.GUISquare, PlayerControls.ActionType.Pressed, true) )
		{
			QuickMatch(m_audioPlayer);
		}
		else if( UI_Controls_Helper.GetButtonAnyPad( PlayerControls.ActionMapEntry.GUITriangle, PlayerControls.ActionType.Pressed, true) )
		{
			NetRoomGameView.Instance.LobbyRoomMode = NetRoomGameView.RoomModeProperty.Public;
			CreateNewGameRoom(m_audioPlayer, NetGaeLoginManager.Instance.GetLoginName);
		}
		else if( UI_Controls_Helper.GetButtonAnyPad( PlayerControls.ActionMapEntry.GUIBack, PlayerControls.ActionType.Pressed, true) )
		{
            GoBack();
		}
	}

    public static void QuickMatch(UI_AudioPlayer audioPlayer)
	{
		// Don't allow player to try to join game when not in a state to do so
		if (NetManager.ClientOnMasterServerConnectedAndReady() && NetManager.NetOfflineAndOnlineModeEnabled())
		{
            if (audioPlayer != null)
				audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);

			string levelToLoad = NetConfig.DefaultOnlineHubLevel;
			NetRoomGameView.Instance.BeenInOnlineSafeHouse = false;		// Just to be safe
			PlanDetails planDetails = (PlanDetails)PersistentScripts.PlanDetails;
			if (planDetails != null)
			{
				planDetails.ResetPlan();
			}

			// In the fade callback, InitialLoadLevel is set to the hub level before the filtered
			// random join starts, and the lobby mode is then marked public.
			FadeinOut.GetFader().FadeOut(levelToLoad, (level) => {
				NetRoomManager.Instance.InitialLoadLevel = levelToLoad;
				NetConnectAndJoinRoom.Instance.JoinRandomRoomUsingFilter();
				NetRoomGameView.Instance.LobbyRoomMode = NetRoomGameView.RoomModeProperty.Public;
				if (SafeHouseVanSwapper.Instance != null)
				{
					SafeHouseVanSwapper.Instance.EnsureVanDoorsAreClosed = true;
				}
			});
		}
	}

    /// <summary>
    /// Uses the same gate, sound, flag reset and plan reset as QuickMatch. The only difference is
    /// that it creates a Versus room under the given name instead of joining at random, and it
    /// leaves LobbyRoomMode to the caller.
    /// </summary>
    public static void CreateNewGameRoom(UI_AudioPlayer audioPlayer, string roomName)
	{
		// Don't allow player to try to join game when not in a state to do so
		if (NetManager.ClientOnMasterServerConnectedAndReady() && NetManager.NetOfflineAndOnlineModeEnabled())
		{
            if (audioPlayer != null)
				audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);

			string levelToLoad = NetConfig.DefaultOnlineHubLevel;
			NetRoomGameView.Instance.BeenInOnlineSafeHouse = false;		// Just to be safe
			PlanDetails planDetails = (PlanDetails)PersistentScripts.PlanDetails;
			if (planDetails != null)
			{
				planDetails.ResetPlan();
			}

			FadeinOut.GetFader().FadeOut(levelToLoad, (level) => {
				NetRoomManager.Instance.InitialLoadLevel = levelToLoad;
				NetConnectAndJoinRoom.Instance.CreateAndJoinRoom(roomName, (int)NetGameMode.Versus);
				if (SafeHouseVanSwapper.Instance != null)
				{
					SafeHouseVanSwapper.Instance.EnsureVanDoorsAreClosed = true;
				}
			});
		}
	}

	/// <summary>
	/// Example: with 3 rows shown, a poll of 4 rooms is reported as changed at once. A poll of 3
	/// rooms runs Changed on each row and stops at the first difference.
	/// </summary>
	private bool LobbyRoomsListChanged(List<NetRoomListManager.NetPhotonRoom> latestLobbyRooms)
	{
		int lobbyGameRoomsCount = latestLobbyRooms.Count;

		// State Changed?
		bool changed = (lobbyGameRoomsCount != m_activeGameListRows);

		// Contents Changed?
		for (int i = 0; !changed && i < lobbyGameRoomsCount; ++i)
		{
			changed |= m_gamesDisplayList[i].Changed(latestLobbyRooms[i]);
		}

		return changed;
	}

	private void SetupGameListPanel()
	{
		m_gamesDisplayList.Clear();

		for (int rowIndex = 0; rowIndex < m_maxGameListRows; rowIndex++)
		{
			// Create a local panel instance
			GLDisplayEntry display = new GLDisplayEntry();
			display.Setup(rowIndex, this.gameObject);
			m_gamesDisplayList.Add(display);
		}
	}

	private void PopulateGameListPanel(List<NetRoomListManager.NetPhotonRoom> lobbyGameRooms)
	{
		string selectedGameName = null;
		// Captures the selected room's name so the selection can follow that room if its position
		// shifts. While the row count is still -1, a non-negative index captures nothing.
		if (m_gameListMenu.selectedIndex < m_activeGameListRows)
		{
			selectedGameName = m_gamesDisplayList[m_gameListMenu.selectedIndex].MenuOption.m_value;
		}

		if (m_activeGameListRows > 0)
		{
			// Moves the index to 0 before the option array is replaced, so it does not keep
			// pointing past a shorter list.
			m_gameListMenu.selectedIndex = 0;
		}


		int lobbyGameRoomsCount = lobbyGameRooms.Count;

		if (lobbyGameRoomsCount > m_maxGameListRows)
			lobbyGameRoomsCount = m_maxGameListRows;	// Limit the number of rows

		// Resize the menu
		m_gameListMenu.menuOptions = new UI_MenuOption[lobbyGameRoomsCount];

		int rowIndex = 0;
		int newIndex = 0;
		for (; rowIndex < lobbyGameRoomsCount; ++rowIndex)
		{
			GLDisplayEntry gameDisplay = m_gamesDisplayList[rowIndex];
			gameDisplay.Populate(rowIndex, lobbyGameRooms[rowIndex]);
			m_gameListMenu.menuOptions[rowIndex] = gameDisplay.MenuOption;
			// Example: old rows A, B, C with B selected and new rooms B, C give newIndex 0, so the
			// selection stays on B. If the name has gone, newIndex stays 0.
			if (String.Compare(selectedGameName, gameDisplay.MenuOption.m_value) == 0)
			{
				newIndex = rowIndex;
			}
		}

		// Clear out the rest
		for (int count = m_maxGameListRows; rowIndex < count; ++rowIndex)
		{
			m_gamesDisplayList[rowIndex].Reset();
		}

		m_activeGameListRows = lobbyGameRoomsCount;

		// With no rooms, the index is left where it was, which is 0 if rows were shown before.
		if (m_activeGameListRows > 0)
		{
			m_gameListMenu.selectedIndex = newIndex;
		}
	}

	public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		// Invalid entry?
		if (optionIdx >= 0 && optionIdx < m_activeGameListRows)
		{
			GLDisplayEntry entry = m_gamesDisplayList[optionIdx];
			if (entry.IsFull && m_audioPlayer != null)
			{
				m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.LockedGlobal);
				return;
			}
		}

		if (m_audioPlayer != null)
			m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);

		// Apart from the select sound, nothing happens unless offline-and-online mode is enabled.
		if (NetManager.NetOfflineAndOnlineModeEnabled())
		{
			// Become a MASTER by creating a room
			string levelToLoad = NetConfig.DefaultOnlineHubLevel;
			NetRoomGameView.Instance.BeenInOnlineSafeHouse = false;

			// An empty value, which is what Reset writes into a row's option, creates a fresh
			// Versus room without a name argument. Any other value is taken as the name of a room
			// to join.
			if (value.Equals(string.Empty))
			{
				FadeinOut.GetFader().FadeOut(levelToLoad, (level) => {
					NetRoomManager.Instance.InitialLoadLevel = levelToLoad;
					NetConnectAndJoinRoom.Instance.CreateAndJoinRoom((int)NetGameMode.Versus);
					if (SafeHouseVanSwapper.Instance != null)
					{
						SafeHouseVanSwapper.Instance.EnsureVanDoorsAreClosed = true;
					}
				});
			}
			else	// Become a CLIENT by joining a room
			{
				StartCoroutine(AttemptToJoinAfterDelay(value));
			}
		}
	}	

	public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
        GoBack();
    }	

	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
	{
	}

	private void GoBack()
	{
		if (m_audioPlayer != null)
			m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.Back);
		// The parent screen is destroyed before the lobby is left. The room is left only while
		// connected to the lobby server.
		Destroy(m_parentScreen);
		if( NetManager.isConnectedToLobbyServer )
		{
			//exit the lobby server if we even connected to it
			NetConnectAndJoinRoom.Instance.ForceLeaveRoom();
		}
	}

	/// <summary>
	/// Reduce the number of concurrent Online Game Joins, and let some access occur; avoid Matchmaking busy signals.
	/// </summary>
	private IEnumerator AttemptToJoinAfterDelay(string roomName)
	{
		// Introduce a delay to reduce P2P link failures...
		// 	The random number gives a delay of 100 - 200 msec
		//	Don't want to block other UI activities ...
		int randomDelay = UnityEngine.Random.Range(1, 3);
		// Random.Range with int arguments excludes the upper bound, so randomDelay is 1 or 2,
		// giving a wait of 0.1 or 0.2 seconds.
		yield return new WaitForSeconds(randomDelay * 0.1f);

		// Try to join a room...
		string levelToLoad = NetConfig.DefaultOnlineHubLevel;
		// Load the appropriate level and continue (function will be called by FadeinOut after the level is loaded)
		FadeinOut.GetFader().FadeOut(levelToLoad, (level) => {
			// The join is attempted with false as the second argument. A false return falls back
			// to ForceReLoadIntoNewRoom, which fades to the hub again and creates a room.
			if (NetConnectAndJoinRoom.Instance.AttemptJoinRoom(roomName, false) == false)
			{
				// Create a room with a number, and join it...
				ForceReLoadIntoNewRoom();
			}
		});
	}

	/// <summary>
	/// This method should only called when client has failed to join...
	/// Force Reload the level, create a room using a new number, and join it.
	/// </summary>
	private void ForceReLoadIntoNewRoom()
	{
		Debug.LogWarning("ForceReLoadIntoNewRoom: Forced to reload to new room!!!");
		// The warning is always logged. The grouped log is written only when the connection-state
		// group is active.
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetConnectionState))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetConnectionState, "ForceReLoadIntoNewRoom: Forced to reload to new room!!!");
		}

		string levelToLoad = NetConfig.DefaultOnlineHubLevel;
		NetRoomGameView.Instance.BeenInOnlineSafeHouse = false;
		// Load the appropriate level and continue (function will be called by FadeinOut after the level is loaded)
		FadeinOut.GetFader().FadeOut(levelToLoad, (level) => {
			NetRoomManager.Instance.InitialLoadLevel = levelToLoad;
			NetConnectAndJoinRoom.Instance.CreateAndJoinRoom((int)NetGameMode.Versus);
		});
	}

	/// <summary>
	/// Scans all rows in order and returns the first whose displayed name begins with the prefix,
	/// or -1 if none does. Rows with a null or empty name are skipped.
	/// </summary>
	internal int GetDisplayEntryIndex(string prefix)
	{
		int maxIndex = m_gamesDisplayList.Count;
		for (int i = 0; i < maxIndex; ++i)
		{
			GLDisplayEntry item = m_gamesDisplayList[i];
			string gameName = item.gameName;
			if (!string.IsNullOrEmpty(gameName) && gameName.StartsWith(prefix))
				return i;
		}
		return -1;
	}

	/// <summary>
	/// One list row: ten Text components located by path, plus the menu option that sits on the
	/// name text.
	/// </summary>
	public class GLDisplayEntry
	{
		private Text m_index;
		private Text m_gameName;
		private Text m_numPlayers;
		private Text m_visibleState;
		private Text m_openState;
		private Text m_roomMode;
		private Text m_levelName;
		private Text m_tierLevel;
		private Text m_platformType;
		private Text m_gameVersion;
		private UI_MenuOption m_menuOption;

		public UI_MenuOption MenuOption
		{
			get
			{
				return m_menuOption;
			}
		}

		/// <summary>
		/// Written only by Populate, copied from the room.
		/// </summary>
		public bool IsFull
		{
			get;
			private set;
		}

		public string gameName
		{
			get
			{
				// Unity's bool conversion on the Text makes a missing or destroyed component
				// return null instead of throwing.
				return m_gameName? m_gameName.text: null;
			}
		}

		internal void Setup(int index, GameObject gameObject)
		{
			// The index is formatted D2, so row 3 looks up "gamelist_index_top/index03". Every
			// looked-up child must exist, or reading gameObject from the null transform throws.
			string controlPath = String.Format("gamelist_index_top/index{0}", index.ToString("D2"));
			GameObject controlText = gameObject.transform.Find(controlPath).gameObject;
			m_index = controlText.GetComponent<Text>();
			m_index.enabled = false;

			controlPath = String.Format("gamelist_names_top/tagname{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_gameName = controlText.GetComponent<Text>();
			m_gameName.enabled = false;
			// The menu option is taken from the name's object, so that option's value is the
			// room's game name.
			m_menuOption = controlText.GetComponent<UI_MenuOption>();

			controlPath = String.Format("gamelist_players_top/players{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_numPlayers = controlText.GetComponent<Text>();
			m_numPlayers.enabled = false;

			controlPath = String.Format("gamelist_visiable_top/visiable{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_visibleState = controlText.GetComponent<Text>();
			m_visibleState.enabled = false;

			controlPath = String.Format("gamelist_open_top/open{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_openState = controlText.GetComponent<Text>();
			m_openState.enabled = false;

			controlPath = String.Format("gamelist_mode_top/mode{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_roomMode = controlText.GetComponent<Text>();
			m_roomMode.enabled = false;

			controlPath = String.Format("gamelist_level_top/level{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_levelName = controlText.GetComponent<Text>();
			m_levelName.enabled = false;

			controlPath = String.Format("gamelist_tier_top/tier{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_tierLevel = controlText.GetComponent<Text>();
			m_tierLevel.enabled = false;
			
			controlPath = String.Format("gamelist_platform_top/platform{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_platformType = controlText.GetComponent<Text>();
			m_platformType.enabled = false;

			controlPath = String.Format("gamelist_version_top/version{0}", index.ToString("D2"));
			controlText = gameObject.transform.FindChild(controlPath).gameObject;
			m_gameVersion = controlText.GetComponent<Text>();
			m_gameVersion.enabled = false;
		}

		internal void Populate(int index, NetRoomListManager.NetPhotonRoom netPhotonRoom)
		{
            // Formats with N0. For example, 2 players of 4 shows "2/4", while values of 1000 or
            // more would gain culture group separators.
            m_index.text = index.ToString("N0");
			m_index.enabled = true;
			m_gameName.text = netPhotonRoom.GameName;
			m_gameName.enabled = true;
			m_numPlayers.text = netPhotonRoom.NumPlayers.ToString("N0") + "/" + netPhotonRoom.MaxPlayers.ToString("N0");
			m_numPlayers.enabled = true;
			m_visibleState.text = netPhotonRoom.Visible ? "True" : "False";
			m_visibleState.enabled = true;
			m_openState.text = netPhotonRoom.Open ? "True" : "False";
			m_openState.enabled = true;
			NetRoomGameView.RoomModeProperty mode = (NetRoomGameView.RoomModeProperty)(netPhotonRoom.RoomMode);
			m_roomMode.text = (mode).ToString();
			m_roomMode.enabled = true;
			m_levelName.text = netPhotonRoom.LevelName;
			m_levelName.enabled = true;
			// N00 and N000 are the standard N format with precision 0, so tier 5 shows "5" and
			// version 12 shows "12".
			m_tierLevel.text = netPhotonRoom.TierLevel.ToString("N00");
			m_tierLevel.enabled = true;
			m_platformType.text = netPhotonRoom.PlatformSku;
			m_platformType.enabled = true;
			m_gameVersion.text = netPhotonRoom.GameVersion.ToString("N000");
			m_gameVersion.enabled = true;

			// A full room makes its menu option disabled, and IsFull mirrors this for the check in
			// MenuAction.
			m_menuOption.m_value = netPhotonRoom.GameName;
			m_menuOption.m_disabled = netPhotonRoom.IsFull;
			IsFull = netPhotonRoom.IsFull;
		}

		internal void Reset()
		{
			m_index.enabled = false;
			m_gameName.enabled = false;
			m_numPlayers.enabled = false;
			m_visibleState.enabled = false;
			m_openState.enabled = false;
			m_roomMode.enabled = false;
			m_levelName.enabled = false;
			m_tierLevel.enabled = false;
			m_platformType.enabled = false;
			m_gameVersion.enabled = false;
			// Only the option value is cleared. The texts are hidden but keep their content, and
			// IsFull keeps its last value.
			m_menuOption.m_value = string.Empty;
		}

		internal bool Changed(NetRoomListManager.NetPhotonRoom netPhotonRoom)
		{
			// Each check rebuilds the exact string Populate writes, so the two methods must keep
			// the same formats. Index, platform and version are not compared, so a change in only
			// those does not trigger a refresh.
			if (String.Compare(m_gameName.text, netPhotonRoom.GameName) != 0)
				return true;
			if (String.Compare(m_numPlayers.text, netPhotonRoom.NumPlayers.ToString("N0") + "/" + netPhotonRoom.MaxPlayers.ToString("N0")) != 0)
				return true;
			if (String.Compare(m_visibleState.text, netPhotonRoom.Visible ? "True" : "False") != 0)
				return true;
			if (String.Compare(m_openState.text, netPhotonRoom.Open ? "True" : "False") != 0)
				return true;
			if (String.Compare(m_levelName.text, netPhotonRoom.LevelName) != 0)
				return true;
			if (String.Compare(m_tierLevel.text, netPhotonRoom.TierLevel.ToString("N00")) != 0)
				return true;
			NetRoomGameView.RoomModeProperty mode = (NetRoomGameView.RoomModeProperty)(netPhotonRoom.RoomMode);
			if (String.Compare(m_roomMode.text, mode.ToString()) != 0)
				return true;
			return false;
		}
	}
}
