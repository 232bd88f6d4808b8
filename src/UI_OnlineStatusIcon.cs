using UnityEngine;

/// <summary>
/// Shows the current connection icon for 5 seconds after any change, or while a player stands in
/// the decorator trigger.
/// </summary>
public class UI_OnlineStatusIcon : MonoBehaviour {
	public GameObject[] m_onlineStatusIcons = new GameObject[System.Enum.GetValues(typeof(UI_ConnectionChoices.ConnectionChoice)).Length];
	public UI_SafeHouseDecorator m_safeHouseDecorator;

	/// <summary>
	/// Static so other menus, such as UI_ConnectionChoices in Awake, can read the last known
	/// choice.
	/// </summary>
	private static UI_ConnectionChoices.ConnectionChoice m_activeCurrentConnectionChoice = UI_ConnectionChoices.ConnectionChoice.Offline;

	private const float m_timeToDisplayFor = 5.0f;
	private Animator m_animator;
	private float m_displayedTime;

	public static UI_ConnectionChoices.ConnectionChoice CurrentConnectionChoice {
		get { return m_activeCurrentConnectionChoice; }
	}

	private void Awake() {
		m_animator = gameObject.GetComponent<Animator>();

		SetNewConnectionStatusIcon(GetCurrentConnectionChoice());
	}

	private void Update() {
		if (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded) {
			// Can't properly test what the current play state is in the Awake or Start functions because that means we can't gurantee
			// that the network has entered the appropriate state yet - these might be done later in level load.  Instead, just
			// any time we're going though the update loop in one of the safehouse scenes, check to see if the connect status has
			// changed since last time - that's the lightest way to do this.
			UI_ConnectionChoices.ConnectionChoice currentConnectionChoice = GetCurrentConnectionChoice();

			if (currentConnectionChoice != m_activeCurrentConnectionChoice) {
				SetNewConnectionStatusIcon(currentConnectionChoice);
			} else {
				// Time only builds up while the state is unchanged; a change resets it to zero
				// inside SetNewConnectionStatusIcon.
				m_displayedTime += Time.deltaTime;
			}

			m_animator.SetBool("isVisible", m_displayedTime <= m_timeToDisplayFor || (m_safeHouseDecorator != null && m_safeHouseDecorator.PlayerInTrigger));
		}
	}

	public static UI_ConnectionChoices.ConnectionChoice GetCurrentConnectionChoice() {
		// Online is assumed unless offline mode is on; any room mode other than 3 counts as Open.
		if (NetConfig.NetOnlineMode || !NetConfig.NetOfflineMode) {
			if (NetRoomGameView.Instance != null) {
				object roomMode = NetRoomGameView.Instance[NetRoomGameView.CustomProperty.RoomModeType];

				if (roomMode != null && (int)roomMode == 3) {
					return UI_ConnectionChoices.ConnectionChoice.Private;
				}
			}

			return UI_ConnectionChoices.ConnectionChoice.Open;
		}

		return UI_ConnectionChoices.ConnectionChoice.Offline;
	}

	private void SetNewConnectionStatusIcon(UI_ConnectionChoices.ConnectionChoice currentConnectionChoice) {
		m_activeCurrentConnectionChoice = currentConnectionChoice;
		m_displayedTime = 0f;

		// When the current connect state has changed, update the displayed icon
		for (int i = 0; i < System.Enum.GetValues(typeof(UI_ConnectionChoices.ConnectionChoice)).Length; i++) {
			// In case we don't setup one of these indicators correctly in the editor
			if (m_onlineStatusIcons[i] != null) {
				m_onlineStatusIcons[i].SetActive(i == (int)currentConnectionChoice);
			}
		}
	}
}
