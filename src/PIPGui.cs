/*
 * Relays PIP blend-in and blend-out events to the assigned HUDGlobal, and does nothing when none
 * is set.
 */
using UnityEngine;

public class PIPGui : MonoBehaviour
{
	public HUDGlobal m_HUDGlobal;

	private void BlendedIn()
	{
		// Unity's bool conversion is also false for a destroyed object.
		if ((bool)m_HUDGlobal)
		{
			m_HUDGlobal.PIPBlendedIn();
		}
	}

	private void BlendedOut()
	{
		if ((bool)m_HUDGlobal)
		{
			m_HUDGlobal.PIPBlendedOut();
		}
	}
}
