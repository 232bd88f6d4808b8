/*
 * Shows a timed name box for the remote player, with a verified tick placed beside it when the
 * player is verified. While a remote player exists and the gamer server is connected, Update takes
 * the first non-local player that has an owner name, once, and fills in the text. A verification
 * query then decides whether the box may draw, or the box draws at once when there is no
 * SonyNpMain, and only after that does the timer count toward 15 seconds. When no remote players
 * remain, every flag resets so the next arrival is looked up again.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class UI_Player2ID : MonoBehaviour {
	private Animator m_animator;
	private UserManager m_userManager;
	private float m_displayTime;
	private float m_maxDisplayTime = 15f; // Under the spec to be shown for 15s
	private bool m_needRefresh = true;

	/// <summary>
	/// This is the reference canvas width, used to turn rect widths into screen pixels through the
	/// camera's pixelWidth.
	/// </summary>
	private float m_canvasWidth = 1920;

	public Text m_boxText;
	public Image m_verifiedTick;

	private UserManager.Player m_player;
	private bool m_canDraw;
	private bool m_needsToPopulatePanel;
	private bool m_isVerified;

	private void Awake() {
		m_animator = gameObject.GetComponent<Animator>();
	}

	private void Start() {
		m_userManager = UserManager.Instance;
	}

	private void Update() {
		if (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded) {
			if (m_userManager.GetNumPlayers(UserManager.PlayerKind.Remote) > 0) {
				if (m_needRefresh && NetManager.isConnectedToGamerServer) {
					using (System.Collections.Generic.IEnumerator<UserManager.Player> enumerator = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any)) {
						while (enumerator.MoveNext()) {
							UserManager.Player tempPlayer = enumerator.Current;

							if (tempPlayer != null && !tempPlayer.IsLocal && !string.IsNullOrEmpty(tempPlayer.ownerName)) {
								m_boxText.text = SteamHelpers.GetDisplayNameFromID(tempPlayer.ownerName);

								m_needRefresh = false;
								m_player = tempPlayer;

								m_needsToPopulatePanel = true;
								break;
							}
						}
					}
				} else {
					if (m_canDraw && m_displayTime < m_maxDisplayTime) {
						m_displayTime += Time.deltaTime;
					}
				}
			} else {
				m_animator.SetBool("isVisible", false);
				m_needRefresh = true;
				m_displayTime = 0f;
				m_canDraw = false;
				m_needsToPopulatePanel = false;
				m_isVerified = false;
			}
		}

		// Runs on every frame until drawing is allowed, so a verification query that does not
		// return true yet is simply tried again.
		if (m_needsToPopulatePanel) {
			if (SonyNpMain.Instance != null) {
				if (!string.IsNullOrEmpty(m_player.ownerName)) {
					m_canDraw = SonyNpMain.Instance.TryGetIsOfficiallyVerified(m_player.ownerName, out m_isVerified);
				}
			} else {
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.RankUpStateChange, "PC OFF");
				m_canDraw = true;
			}

			if (m_canDraw) {
				m_needsToPopulatePanel = false;
			}
		}

		if (!m_needRefresh) {
			if (m_canDraw) {
				m_animator.SetBool("isVisible", m_displayTime < m_maxDisplayTime);

				if (m_player != null) {
					Camera tempLeadplayerCam = m_player.Camera;
					m_verifiedTick.enabled = m_isVerified;

					if (m_isVerified && tempLeadplayerCam != null) {
						// Draw the tick to the side of the box - this is tied to the canvas width so it's resolution independent
						RectTransform tempRect = m_boxText.rectTransform;
						Vector3 tempPosition = tempRect.position;

						float boxWidth = m_verifiedTick.rectTransform.rect.width * m_verifiedTick.rectTransform.localScale.x; //image vs text issue they dont line up exactly for pivot

						// The offset is half the text width plus 0.75 of the tick width, scaled by
						// pixelWidth / 1920. For example, text 400 and tick 40 give 200 + 20 + 10
						// = 230, which becomes 460 on a camera 3840 pixels wide.
						tempPosition.x += (tempRect.rect.width / 2.0f + boxWidth / 2.0f + boxWidth * 0.25f) * (tempLeadplayerCam.pixelWidth / m_canvasWidth);
						m_verifiedTick.transform.position = tempPosition;
					} else {
						m_verifiedTick.enabled = false;
					}
				}
			} else {
				m_animator.SetBool("isVisible", false);
			}
		}
	}
}
