/*
 * Keeps one of three network objects active. The open object shows for Public lobby mode while
 * online, the private object for Private while online, and the offline object in every other case.
 * Update redraws only when LobbyRoomMode differs from the value stored at the last redraw.
 */
using UnityEngine;

public class UI_TelevisionIndicator : MonoBehaviour {
	public GameObject m_networkOffline;
	public GameObject m_networkOpen;
	public GameObject m_networkPrivate;

	private NetRoomGameView.RoomModeProperty m_previousState;

	private void Start() {
		TurnAllOff();
		UpdateIndicator();
		m_previousState = NetRoomGameView.Instance.LobbyRoomMode;
	}

	private void Update() {
		if (m_previousState != NetRoomGameView.Instance.LobbyRoomMode) {
			TurnAllOff();
			UpdateIndicator();
			m_previousState = NetRoomGameView.Instance.LobbyRoomMode;
		}
	}

	private void TurnAllOff() {
		m_networkOffline.SetActive(false);
		m_networkOpen.SetActive(false);
		m_networkPrivate.SetActive(false);
	}

	private void UpdateIndicator() {
		if (NetRoomGameView.Instance.LobbyRoomMode == NetRoomGameView.RoomModeProperty.Public && NetManager.NetOnlineMode) {
			m_networkOpen.SetActive(true);
		} else if (NetRoomGameView.Instance.LobbyRoomMode == NetRoomGameView.RoomModeProperty.Private && NetManager.NetOnlineMode) {
			m_networkPrivate.SetActive(true);
		} else {
			m_networkOffline.SetActive(true);
		}
	}
}
