/*
 * Enables or disables the chosen component depending on whether the player bound to the UI event
 * system uses the configured device category, checking again on start and on every enable.
 */
using UnityEngine;

public class DisableUIElement : MonoBehaviour
{
	public UI_CustomEventSystem m_UICustomEventSystem;
	public PlayerControls.DeviceCategory m_DisableIfType;

	public Behaviour m_DisableComponent;

	// Use this for initialization
	void Start () 
	{
		UpdateEnableStatus ();
	}

	private void OnEnable()
	{
		UpdateEnableStatus ();
	}

	public void UpdateEnableStatus()
	{
		UserManager.Player player = UserManager.Instance.GetPlayer (m_UICustomEventSystem.m_playerNum, true);
		// With no player or no controls, the component keeps whatever enabled state it already
		// had.
		if (player != null && player.PlayerControls != null)
		{
			if (UserManager.Instance.GetPlayer (m_UICustomEventSystem.m_playerNum, false).PlayerControls.deviceCategory == m_DisableIfType)
			{
				m_DisableComponent.enabled = false;
			} 
			else
			{
				m_DisableComponent.enabled = true;
			}
		}
	}
}
