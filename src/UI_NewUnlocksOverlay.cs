/*
 * Slides in a banner about new missions or items and then runs a short camera pan that reveals the
 * matching decorators' new indicators. Show stores the flags, the decorators, the player camera
 * and the end callback, hides both indicators and arms the pan. StartCameraPan does nothing unless
 * Show has armed it. When armed, it points the camera at m_panPointOfInterest and starts a
 * coroutine that slides the banner out, turns the relevant indicators back on after 1 second,
 * hands the camera back 1.5 seconds later and then calls the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_NewUnlocksOverlay : MonoBehaviour {

	/// <summary>
	/// Remembers the last text that was set, so a repeat Show with the same flags skips setting the
	/// UI text again.
	/// </summary>
	private LocalisationID m_currentID = LocalisationID.EMPTY_STRING;
	public Text m_unlockText;

	private Animator m_animator;
	private bool m_newMissions;
	private bool m_newItems;
	private bool m_doAnimationPan;

	private SafeHouseCameraPanTour.EndTourCallBack m_tourEndCallBack;
	private UI_SafeHouseDecorator m_missionSelectDecorator;
	private UI_SafeHouseDecorator m_armouryDecorator;

	private CameraBehaviour m_playerCamera;
	public GameObject m_panPointOfInterest;

	// Use this for initialization
	private void Start() {
		m_animator = GetComponent<Animator>();
		if (m_animator == null || m_unlockText == null) {
			Debug.LogError("NewUnlocksOVerlay missing component [CLICK ME]", gameObject);
		}
		m_animator.SetBool("SlideIn", false);
	}

	public void Show(bool newMissions, bool newItems, UI_SafeHouseDecorator missionDecorator, UI_SafeHouseDecorator armouryDecorator, SafeHouseCameraPanTour.EndTourCallBack cameraTourEndCallBack, UserManager.Player player) {
		if (newMissions || newItems) {
			m_newMissions = newMissions;
			m_newItems = newItems;
			m_tourEndCallBack = cameraTourEndCallBack;
			m_missionSelectDecorator = missionDecorator;
			m_armouryDecorator = armouryDecorator;
			m_playerCamera = player.cameraBehaviour;

			// Switch show off at start of pan - will be switched back on at end
			if (m_missionSelectDecorator != null) {
				m_missionSelectDecorator.ShowNewIndicator = false;
			}
			if (m_armouryDecorator != null) {
				m_armouryDecorator.ShowNewIndicator = false;
			}

			m_animator.SetBool("SlideIn", true);
			// The combined case has to be tested first, because the single-flag branches would
			// otherwise catch it.
			if (newItems && newMissions) {
				if (m_currentID != LocalisationID.UNLOCK_POPUP_NEW_ALL) {
					LocalisationSystem.SetUIText(m_unlockText, LocalisationID.UNLOCK_POPUP_NEW_ALL); // LOCALISATION "New Items and Missions added"
					m_currentID = LocalisationID.UNLOCK_POPUP_NEW_ALL;
				}
			} else if (newItems) {
				if (m_currentID != LocalisationID.UNLOCK_POPUP_NEW_ITEM) {
					LocalisationSystem.SetUIText(m_unlockText, LocalisationID.UNLOCK_POPUP_NEW_ITEM); // LOCALISATION "New items added"
					m_currentID = LocalisationID.UNLOCK_POPUP_NEW_ITEM;
				}
			} else if (newMissions && m_currentID != LocalisationID.UNLOCK_POPUP_NEW_MISSION) {
				LocalisationSystem.SetUIText(m_unlockText, LocalisationID.UNLOCK_POPUP_NEW_MISSION); // LOCALISATION "New missions added"
				m_currentID = LocalisationID.UNLOCK_POPUP_NEW_MISSION;
			}

			m_doAnimationPan = true;
		} else {
			m_animator.SetBool("SlideIn", false);
			m_doAnimationPan = false;
		}
	}

	public void StartCameraPan() {
		if (m_doAnimationPan) {
			// Cleared before panning so that each Show allows only one pan.
			m_doAnimationPan = false;
			m_playerCamera.SetFakePlayer(m_panPointOfInterest, new GameCamera.CameraSmoothnessParams(1f)); //100% to zoom pos 
			StartCoroutine(ShowHighlightsAfterDelay());
		}
	}

	private System.Collections.IEnumerator ShowHighlightsAfterDelay() {
		m_animator.SetBool("SlideIn", false);
		yield return new WaitForSeconds(1f);

		if (m_newItems && m_armouryDecorator != null) {
			m_armouryDecorator.ShowNewIndicator = true;
		}
		if (m_newMissions && m_missionSelectDecorator != null) {
			m_missionSelectDecorator.ShowNewIndicator = true;
		}
		yield return new WaitForSeconds(1.5f);
		m_playerCamera.SetFakePlayer(null, new GameCamera.CameraSmoothnessParams(0.7f)); // Hand back to lead player
		m_tourEndCallBack();
	}
}
