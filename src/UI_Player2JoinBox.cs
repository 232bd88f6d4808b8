using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offline only: asks a second local player to join, or shows how to quit, with the icon matching
/// player 2's controller.
/// </summary>
public class UI_Player2JoinBox : MonoBehaviour {
	public Text m_boxText;
	public Image m_buttonImage;
	public Sprite m_joinButtonSprite;
	public Sprite m_quitButtonSprite;
	public Sprite m_keyboardQuitSprite;

	private Animator m_animator;
	private UserManager m_userManager;
	private int m_numPlayersLastFrame;
	private float m_displayTime;
	private float m_maxDisplayTime = 5f;

	public UI_ButtonIconSwitcher m_buttonIconSwitcher;
	private Sprite m_currentSprite;
	private bool m_forceRefresh;
	private PlayerControls.ActionMapType m_lastChoosenActionMapType = PlayerControls.ActionMapType.Default_PC_KeyboardMouse1;
	private UserManager.Player m_localLeadPlayer;
	private UserManager.Player m_player2;

	private void Awake() {
		m_animator = gameObject.GetComponent<Animator>();
	}

	private void Start() {
		m_userManager = UserManager.Instance;
	}

	private void Update() {
		if (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded) {
			// Haven't been able to test online yet and I doubt it would be good to show this box there
			if (NetConfig.NetOfflineMode) {
				// The Van Swapper is a special ambience thing that overlays the whole environment and I don't want
				// to worry about showing this box while it's active.
				if (SafeHouseVanSwapper.Instance == null || (SafeHouseVanSwapper.Instance.ReachedTop && !SafeHouseGameLogic.Instance.DoingTour && !SafeHouseGameLogic.Instance.ShowingXboxConfigBox)) {
					// If there's no player 2, then we show the box to ask them to join.  
					if (m_userManager.GetNumPlayers(UserManager.PlayerKind.Remote) == 0) {
						// 1) have 2 or more joysticks plugged so can actually join as player 2
						bool joysticksPlugged = (PlayerControls.NumberOfConnectedControllers() > 1);

						int numLocalPlayers = m_userManager.GetNumPlayers(UserManager.PlayerKind.Local);

						// See if we can reset the timer
						if (numLocalPlayers > 1) {
							m_displayTime += Time.deltaTime;
						} else {
							m_displayTime = 0.0f;
						}

						m_animator.SetBool("isVisible", joysticksPlugged && m_displayTime < m_maxDisplayTime);

						if (numLocalPlayers != m_numPlayersLastFrame) {
							if (numLocalPlayers > 1) {
								LocalisationSystem.SetUIText(m_boxText, LocalisationID.PROMPT_PLAYER2_QUIT); // LOCALISATION "Quit (Player 2)"
								m_buttonImage.sprite = m_quitButtonSprite;
								m_currentSprite = m_quitButtonSprite;

								m_player2 = PlayerControls.GetOtherLocalPlayer(m_localLeadPlayer);
							} else {
								LocalisationSystem.SetUIText(m_boxText, LocalisationID.PROMPT_PLAYER2_JOIN); // LOCALISATION "Join (Player 2)"
								m_buttonImage.sprite = m_joinButtonSprite;
								m_currentSprite = m_joinButtonSprite;
							}

							// Forces the icon switcher to redraw because the sprite changed even
							// if the action map did not.
							m_forceRefresh = true;
						}

						// We can't guarantee we've chosen a lead player on Awake - so just try again here if we haven't done it for a bit.
						if (m_localLeadPlayer == null) {
							m_localLeadPlayer = m_userManager.GetLocalLeadPlayer();
						}

						// Only consider choosing for Player 2 if there's been a lead player found
						if (m_localLeadPlayer != null) {
							// Choose a correct image based on the action map
							PlayerControls.ActionMapType actionMapType = PlayerControls.ActionMapType.Default_PC_KeyboardMouse1;
							// Before player 2 exists, the first free joystick picks the icon; once
							// player 2 exists, its own device is used instead.
							PlayerControls.DeviceType validPlayer2Device = PlayerControls.GetFirstAvailableJoystick(m_player2);

							// Override this using the joystick type for player 2
							if (m_player2 != null && m_player2.PlayerControls != null) {
								validPlayer2Device = m_player2.PlayerControls.deviceType;
							}

							if (validPlayer2Device != PlayerControls.DeviceType.Unset && validPlayer2Device != PlayerControls.DeviceType.KeyboardMouse) {
								int preferredJoystick = -1;

								if (m_player2 != null && m_player2.PlayerStats != null && m_player2.PlayerStats.Profile != null) {
									preferredJoystick = m_player2.PlayerStats.Profile.GameOptions.GetIntProfileValue("PreferredJoystickLayout");
								}

								// -1 means no saved layout, so the layout is detected from the
								// joystick name.
								if (preferredJoystick == -1) {
									actionMapType = PlayerControls.AutoDetectActionMapType(PlayerControls.GetJoystickNameForDeviceType(validPlayer2Device));
								} else {
									actionMapType = PlayerControls.GetActionMapTypeFromPreferredIndex(preferredJoystick);

									// Confirm we're right by actually querying the player 2 setup
									if (m_player2 != null) {
										actionMapType = m_player2.PlayerControls.actionMapType;
									}
								}
							}

							// With the type known, tell the Switcher script to actually use it.
							if (actionMapType != m_lastChoosenActionMapType || m_forceRefresh) {
								if (m_buttonIconSwitcher != null) {
									m_buttonIconSwitcher.SetIconForDeviceType(actionMapType, m_currentSprite);

									// KB_MOUSE P2 doesn't quit with S, so we need to draw Escape in the box in that case
									if (PlayerControls.GetDeviceCategoryFromActionMap(actionMapType) == PlayerControls.DeviceCategory.KeyboardMouse) {
										if (m_currentSprite == m_quitButtonSprite) {
											// Shown after the switcher runs so the keyboard quit
											// sprite replaces the icon it set.
											m_buttonImage.sprite = m_keyboardQuitSprite;
										}
									}

									m_lastChoosenActionMapType = actionMapType;
								}
							}
						}

						// The early return skips the hide at the end; any failed condition above
						// falls through and hides the box.
						m_numPlayersLastFrame = numLocalPlayers;
						return;
					}
				}
			}

			m_animator.SetBool("isVisible", false);
		}
	}
}
