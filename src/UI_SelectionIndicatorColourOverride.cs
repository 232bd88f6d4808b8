/*
 * Holds an alternate colour block that UI_SelectionIndicator uses when the player's device
 * category equals m_OverrideIfType.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SelectionIndicatorColourOverride : MonoBehaviour
{
	public PlayerControls.DeviceCategory m_OverrideIfType;
	public ColorBlock m_colours;
}
