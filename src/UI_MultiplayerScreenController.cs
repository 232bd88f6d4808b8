/*
 * Drives the multiplayer menu screen. Awake takes the exclusive overlay and disables the join and
 * offline options according to the current network mode. Start shows one of three indicator
 * groups, for public, private or offline play. Each DUOUpdate refreshes the connection label on
 * the first update, when the network state changes or after a team lobby is left, and sends square
 * and triangle pad presses to the join handlers. Menu actions are routed by option index, and
 * cancel closes the screen through SafeHouseGameLogic. OnDestroy releases the overlay taken in
 * Awake and restores the menu music parameter.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UI_MultiplayerScreenController : UI_MenuAction, UI_IPlayerNumberDependent
{
	/// <summary>
	/// MenuAction casts option indices to these values: 0 is Connection, 1 is Join and 2 is Invite,
	/// so this order must match the order of options in the menu.
	/// </summary>
	private enum MultiplayerMenuOption
	{
		Connection,
		Join,
		Invite
	}

	public UI_NPBarAnimation m_NPBarAnimation;
	public UI_ConnectionChoices m_connectionChoices;
	public UI_Menu m_menu;
	public UI_MenuOption m_inviteButton;
	public UI_MenuOption m_joinButton;
	public UI_MenuOption m_offlineButton;
	public GameObject m_OnlineGameListScreenPrefab;
	GameObject m_OnlineGameListScreenInstance = null;
    private bool m_playerNumberSet = false;
	private UI_CustomEventSystem m_customEventSystem;

	public GameObject[] m_openObject;
	public GameObject[] m_privateObject;
	public GameObject[] m_offlineObject;

	public Text m_connectionTypeText;
	bool m_hasForcedConnectionTypeUpper = false;

	public Image[] m_darkenImages;
	public Text[] m_darkenTexts;
	public Text m_circlePromptText;
	Color m_workColor = new Color();

	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
        // A second call only logs an error and does not return, so the XP bar is restarted for the
        // new player anyway.
        if (m_playerNumberSet)
        {
            Debug.LogError("UI_MultiplayerScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
        }
        m_playerNumberSet = true;
        UserManager userManager = UserManager.Instance;
		// Without a UserManager the flag is still set, but the XP bar is left untouched.
		if (userManager != null)
		{
			UserManager.Player player = userManager.GetPlayer(playerNumber);
			// The player's current XP is passed as both XP arguments, with 0.001 as the first
			// argument.
			m_NPBarAnimation.StartBarAnimation(0.001f, player.PlayerStats.GetCurrentXP(), player.PlayerStats.GetCurrentXP(), null);
		}
	}	

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();

		UI_Helpers.ExclusiveOverlayEnabled = true; //lock this section down for just MP menu mode

		//disable join button if I'm already in a network actvitiy
		bool bNotJoin = false;

		// Join is disabled only in online mode while this peer is joined or joining. In every
		// other case m_disabled is written false, overriding any value set on the button
		// beforehand.
		if( NetManager.NetOnlineMode && (NetManager.ConnectionDetailed == NetPeerState.Joined || NetManager.ConnectionDetailed == NetPeerState.Joining ) )
			bNotJoin = true;

		if( m_joinButton != null )
		{
			m_joinButton.m_disabled = bNotJoin;
		}

		// The offline option can only be switched off here. It is never re-enabled, so it keeps
		// whatever state it already had when not in offline mode.
		if (NetConfig.NetOfflineMode && m_offlineButton != null)
		{
			m_offlineButton.m_disabled = true;
		}
	}
	
	protected override void Start()
	{
		base.Start();

		NetworkState networkState = NetManager.GetNetworkState();

		// All three groups are cleared first so that exactly one ends up active: the open group
		// when online in public room mode, the private group when online in private mode, and the
		// offline group for every other combination.
		SetAllIndicatorsOff();
		if( NetRoomGameView.Instance.LobbyRoomMode == NetRoomGameView.RoomModeProperty.Public && NetManager.NetOnlineMode==true)
		{
			SetListObjectsActive( m_openObject, true );
		}else if( NetRoomGameView.Instance.LobbyRoomMode == NetRoomGameView.RoomModeProperty.Private && NetManager.NetOnlineMode==true )
		{
			SetListObjectsActive( m_privateObject, true );
		}else{
			SetListObjectsActive( m_offlineObject, true );
		}
	}

	private void SetAllIndicatorsOff()
	{
		SetListObjectsActive( m_openObject, false );
		SetListObjectsActive( m_privateObject, false );
		SetListObjectsActive( m_offlineObject, false );
	}

	/// <summary>
	/// The array and each of its elements must be non-null, or this throws.
	/// </summary>
	private void SetListObjectsActive(GameObject[] list, bool active)
	{
		foreach (GameObject go in list)
		{
			go.SetActive( active );
		}
	}

	protected override void OnDestroy()
	{
		UI_Helpers.ExclusiveOverlayEnabled = false;	//finished our multiplayer overlay so release it
		
		// Return to base music filter
		LevelData levelData = (LevelData)PersistentScripts.LevelData;
		// Assumes PersistentScripts.LevelData holds a LevelData, since the cast is unchecked.
		levelData.MusicSetMenuParameter(false);
		
		base.OnDestroy();
	}	

	public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		// Cancel is ignored while the connection-choices object is active anywhere in the
		// hierarchy.
		if(this.m_connectionChoices.gameObject.activeInHierarchy == false) //only when in the multiplayer menu close it
		{	
			CloseMultiplayerScreen();
		}
	}	

	public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		// An index outside 0 to 2 matches no case and does nothing.
		switch ((MultiplayerMenuOption)optionIdx)
		{
			case MultiplayerMenuOption.Connection: ConnectionButtonPressed(); break;
			case MultiplayerMenuOption.Join: JoinButtonPressed(); break;
			case MultiplayerMenuOption.Invite: InviteButtonPressed(); break;
		}
	}

	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
	{
	}
	
	private void CloseMultiplayerScreen()
	{
		// Nothing happens when no SafeHouseGameLogic instance exists.
		SafeHouseGameLogic safeHouseGameLogic = SafeHouseGameLogic.Instance;
		if (safeHouseGameLogic != null)
		{
			safeHouseGameLogic.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);
		}
	}
	
	private void ConnectionButtonPressed()
	{
	}
	
	private void JoinButtonPressed()
	{
	}
		
	private void JoinViaGameList()
	{
	}
	
	private void JoinViaMatchMaking()
	{
		JoinViaGameList();
	}
		
	public override void DUOUpdate()
	{
		NetworkState networkState;
		bool logChange;

		object logChangeObject = null;
		networkState = NetManager.GetNetworkState();
		// The forced flag starts false, so the first update always fills the label even without a
		// network change. After that, only a state change or a left team lobby refreshes it.
		if(networkState.HasChanged() || NetManager.hasLeftTeamLobby || !m_hasForcedConnectionTypeUpper)
		{
			m_hasForcedConnectionTypeUpper = true;

			logChange = networkState.HasChanged();

			logChangeObject = logChange;

				switch( networkState.connectionState )
				{
					case NetworkManagerState.ConnectionState.Offline:
					{	
						//text bar
						m_connectionTypeText.text = "";
						break;
					}
					case NetworkManagerState.ConnectionState.Lobby:
					{
						//text bar
						m_connectionTypeText.text = "";
						break;
					}
					case NetworkManagerState.ConnectionState.Room:
					{
						// Inside a room the dragons-peril check takes priority over room mode. A
						// room that is neither public nor private gets an empty label, the same as
						// offline and lobby.
						if(NetRoomGameView.Instance.IsCurrentRoomDragonsPerilMode() )
						{
							m_connectionTypeText.text = "(" + LocalizationManager.GetTranslation("UI_Multiplayer/InRoomIs") + ") " + LocalizationManager.GetTranslation("UI_Multiplayer/DragonsPerilGame");
						}
						else
						{
							if( NetRoomGameView.Instance.LobbyRoomMode == NetRoomGameView.RoomModeProperty.Public )
							{
								m_connectionTypeText.text = "(" + LocalizationManager.GetTranslation("UI_Multiplayer/InRoomIs") + ") " + LocalizationManager.GetTranslation("UI_LobbyRoom");
							}
							else if(NetRoomGameView.Instance.LobbyRoomMode == NetRoomGameView.RoomModeProperty.Private)
							{
								m_connectionTypeText.text = "(" + LocalizationManager.GetTranslation("UI_Multiplayer/InRoomIs") + ") " + LocalizationManager.GetTranslation("UI_PrivateRoom");
							}
							else
							{
								m_connectionTypeText.text = "";
							}
						}
						break;
					}
					default:
					{
						//nothing out of the ordinary to see
						m_connectionTypeText.text = "";
						break;
					}
				}
			
			NetManager.SetLobbyHasBeenLeft();	//stop the debug spam
		}
		
		// Square is tested first, so if both buttons are pressed in the same frame only the
		// matchmaking path runs. Both paths end in JoinViaGameList.
		if( UI_Controls_Helper.GetButtonAnyPad( PlayerControls.ActionMapEntry.GUISquare, PlayerControls.ActionType.Pressed) )
		{
			JoinViaMatchMaking();
		}
		else if ( UI_Controls_Helper.GetButtonAnyPad( PlayerControls.ActionMapEntry.GUITriangle, PlayerControls.ActionType.Pressed) )
		{
			JoinViaGameList();
		}
		
	}

	/// <summary>
	/// Dims the screen. The circle prompt becomes fully opaque, the images become black at 0.55
	/// alpha, and the listed texts keep their RGB but drop to 0.25 alpha.
	/// </summary>
	private void EnableDarken()
	{
		m_circlePromptText.color = new Color(m_circlePromptText.color.r, m_circlePromptText.color.g, m_circlePromptText.color.b, 1f);
		for(int i = 0; i < m_darkenImages.Length; ++i)
			m_darkenImages[i].color = new Color(0f, 0f, 0f, 0.55f);

		for(int i = 0; i < m_darkenTexts.Length; ++i)
            m_darkenTexts[i].color = new Color(m_darkenTexts[i].color.r, m_darkenTexts[i].color.g, m_darkenTexts[i].color.b, 0.25f);
	}

	/// <summary>
	/// Exact inverse of EnableDarken for the same objects. The overlay images become fully
	/// transparent, the texts return to alpha 1 and the prompt fades to 0.55.
	/// </summary>
	public void DisableDarken()
	{
        m_circlePromptText.color = new Color(m_circlePromptText.color.r, m_circlePromptText.color.g, m_circlePromptText.color.b, 0.55f);
        for (int i = 0; i < m_darkenImages.Length; ++i)
			m_darkenImages[i].color = new Color(0f, 0f, 0f, 0f);
		
		for(int i = 0; i < m_darkenTexts.Length; ++i)
            m_darkenTexts[i].color = new Color(m_darkenTexts[i].color.r, m_darkenTexts[i].color.g, m_darkenTexts[i].color.b, 1f);
    }

	private void InviteButtonPressed()
	{
	}
	
	private void CheckStillOnlineWhileActive()
	{
	}
}
