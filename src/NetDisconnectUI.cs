/*
 * Shows a network-error prompt that pauses the game. Once the player dismisses it, the game leaves
 * the online session by one of three routes: to the main menu, to the online hub with room
 * settings restored, or through a forced room exit to the hub. The prompt handle and pause token
 * are static, so every instance shares one prompt at a time, and each Show method does nothing
 * while a valid prompt exists. Each Show method pairs with its own callback, which acts only when
 * handed the stored handle and then hands back the pause token.
 */
using System.Collections;
using System.Collections.Generic;
using Player;
using UnityEngine;
using GameDataEditor;
using InControl;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;


//----------------------------------------
// NetDisconnectUI
//----------------------------------------

[DisallowMultipleComponent]
public class NetDisconnectUI : GenericDeterministicUpdateObject
{
	/// <summary>
	/// Filled by ref inside UI_NotificationSystem.ShowNotification; IsValid on it gates every new
	/// prompt and DisconnectNotificationShowing.
	/// </summary>
	static PromptHandle m_notificationPromptHandle = null;
	/// <summary>
	/// Show methods pause only while this is null, so a second pause is never stacked on top of an
	/// existing one.
	/// </summary>
	static PauseManager.PauseToken m_pauseToken = null;

	public NetDisconnectUI()
	{
	}

	//----------------------------------------
	// DUO
	override public bool DoFixedUpdate  { get { return false; } }
	/// <summary>
	/// Only DoUpdate returns true, so of the three flags only the update pass is requested.
	/// </summary>
	override public bool DoLateUpdate   { get { return false; } }
	override public bool DoUpdate       { get { return true; } }

	// =============================================
	public static bool DisconnectNotificationShowing
	{
		get { return PromptHandle.IsValid( m_notificationPromptHandle ); }
	}

	// =============================================
	public override void DUOUpdate ()
	{
		base.DUOUpdate();
		if (UserManager.Instance != null)
		{
			// Polls every local player each frame. The first press opens the prompt, and any later
			// player in the same loop is then blocked by the handle check in UIControl.
			using (IEnumerator<UserManager.Player> ie = UserManager.Instance.GetPlayerEnumerator( UserManager.PlayerKind.Local ))
			{
				while (ie.MoveNext( ))
				{
					UserManager.Player menuPlayer = ie.Current;
					if (menuPlayer != null)
					{
						UIControl( menuPlayer );
					}
				}
			}
		}
	}

	// =============================================
	void UIControl (UserManager.Player menuPlayer)
	{
		if (!PromptHandle.IsValid( m_notificationPromptHandle ))
		{
			// Reads the NetworkPull action as Pressed in the Detect context; any value above zero
			// counts as a press and raises the generic network error.
			if (menuPlayer.PlayerControls.GetValue( PlayerControls.ActionMapEntry.NetworkPull, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect ) > 0)
			{
				ShowNotification( LocalisationSystem.GetText( LocalisationID.NETWORK_GENERICERROR ) );
			}
		}
	}

	// =============================================
	public void ShowNotification(string message)
	{
		if (!PromptHandle.IsValid( m_notificationPromptHandle ))
		{
			if (m_pauseToken == null)
			{
				m_pauseToken = PauseManager.PauseGame( true );
			}
			// The last argument is the dismissal callback, and the handle written back here is
			// what notificationCallback compares against.
			UI_NotificationSystem.ShowNotification( UI_NotificationSystem.NotificationPriorityType.NetworkInfo, message, true, ref m_notificationPromptHandle, notificationCallback );
		}
	}

	// =============================================
	void notificationCallback(PromptHandle prompt)
	{
		if (prompt == m_notificationPromptHandle)
		{
			// Tells the join logic it was disconnected, starts the fade to the main menu, then
			// unpauses without waiting for the fade.
			NetConnectAndJoinRoom.Instance.OnDisconnectedFromPhoton( );
			FadeinOut.GetFader().FadeOut( NetConfig.DefaultMainMenu, null, null );
			PauseManager.UnPauseGame( ref m_pauseToken );
		}
	}

	// =============================================
	public void ShowNotificationReturnSafeHouse(string message)
	{
		if (!PromptHandle.IsValid( m_notificationPromptHandle ))
		{
			if (m_pauseToken == null)
			{
				m_pauseToken = PauseManager.PauseGame( true );
			}
			UI_NotificationSystem.ShowNotification( UI_NotificationSystem.NotificationPriorityType.NetworkInfo, message, true, ref m_notificationPromptHandle, notificationSafeHouseCallback );
		}
	}

	// =============================================
	void notificationSafeHouseCallback(PromptHandle prompt)
	{
		if (prompt == m_notificationPromptHandle)
		{
			// Only the master client resets every player's level-loaded flags and turns scene sync
			// off before forcibly leaving the room. Other clients go straight to the fade.
			if (NetManager.isMasterClient)
			{
				NetRoomManager.Instance.ResetAllPlayersLevelLoaded( );
				NetManager.automaticallySyncScene = false;
				NetConnectAndJoinRoom.Instance.ForceLeaveRoom( );
				if (!Helpers.IsInSafeHouse( ))
				{
					NetManager.automaticallySyncScene = false;
				}
			}

			string sceneName = NetConfig.DefaultOnlineHubLevel;

			// The lambda is handed to the fader with the level. It notifies the van swapper if one
			// exists, unlocks the room, makes it open and visible, and clears the forced
			// offline-safehouse flag.
			FadeinOut.GetFader().FadeOut( sceneName, level => {
				if (SafeHouseVanSwapper.Instance != null)
				{
					SafeHouseVanSwapper.Instance.OnUDCHostMigrationNewMasterClient( );
				}
				NetRoomGameView.Instance.RoomLockedMode = false;
				NetManager.RoomOpenAndVisible( );
				if (SafeHouseVanSwapper.Instance != null)
				{
					SafeHouseVanSwapper.Instance.ForcedExitToOfflineSafehouse = false;
				}
			}
			, null
			);

			PauseManager.UnPauseGame( ref m_pauseToken );
		}
	}

	// =============================================
	public void ShowNotificationAndDisconnect(string message)
	{
		if (!PromptHandle.IsValid( m_notificationPromptHandle ))
		{
			if (m_pauseToken == null)
			{
				m_pauseToken = PauseManager.PauseGame( true );
			}
			UI_NotificationSystem.ShowNotification( UI_NotificationSystem.NotificationPriorityType.NetworkInfo, message, true, ref m_notificationPromptHandle, notificationDisconnectCallback );
		}
	}

	// =============================================
	void notificationDisconnectCallback(PromptHandle prompt)
	{
		if (prompt == m_notificationPromptHandle)
		{
			// Unlike the safe-house path, every client leaves the room here, and the level-loaded
			// flags are reset after unpausing, whatever the master status.
			NetConnectAndJoinRoom.Instance.ForceLeaveRoom( );
			string sceneName = NetConfig.DefaultOnlineHubLevel;

			FadeinOut.GetFader().FadeOut( sceneName, level => { 
				if (SafeHouseVanSwapper.Instance != null)
				{
					SafeHouseVanSwapper.Instance.OnUDCHostMigrationNewMasterClient( );
				}
				NetRoomGameView.Instance.RoomLockedMode = false;
				NetManager.RoomOpenAndVisible( );
			}
			, null
			);

			PauseManager.UnPauseGame( ref m_pauseToken );
			NetRoomManager.Instance.ResetAllPlayersLevelLoaded( );
		}
	}
}
