/*
 * While enabled, counts seconds without an Accept press; once the count reaches m_timeoutLength,
 * it switches the screen manager to the attract video screen.
 */
using UnityEngine;

public class UI_AttractVideoTimeout : MonoBehaviour
{
	private void OnEnable()
	{
		this.m_timeSinceInput = 0f;
	}

	private void Update()
	{
		this.m_timeSinceInput += Time.deltaTime;
		if (PlayerControls.ButtonPressed(PlayerControls.Buttons.Accept) != PlayerControls.DeviceType.Unset)
		{
			this.m_timeSinceInput = 0f;
		}
		else if (this.m_timeSinceInput >= this.m_timeoutLength && this.m_screenManager != null)
		{
			// The counter is not reset here, so every later frame past the timeout sets the screen
			// again.
			this.m_screenManager.CurrentActiveScreen = this.m_attractVideoScreen;
		}
	}

	public UI_ScreenManager m_screenManager;
	public GameObject m_attractVideoScreen;
	private float m_timeSinceInput;
	public float m_timeoutLength = 30f;
}
