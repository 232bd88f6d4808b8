/*
 * Shows up to one fill timer per active timed effect, filling slots in order: the player's
 * invisibility gear first, then the global radio jam, with every remaining slot hidden. All slots
 * start hidden in Awake, and UpdateVisibleTimers is called each frame with the player's control;
 * the array needs a slot for each effect that can be active at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDItemTimers : MonoBehaviour
{
	[System.Serializable]
	public class ItemTimer
	{
		public Image m_fullTimerImage;
		public Image m_emptyTimerImage;
		public Image m_radioJammerIcon;
		public Image m_cloakIcon;
	}

	public ItemTimer[] m_itemTimers;

	private void Awake()
	{
		if (m_itemTimers != null)
		{
			for (int index = 0; index < m_itemTimers.Length; ++index)
			{
				HideTimer(index);
			}
		}
	}

	public void UpdateVisibleTimers(PlayerControl playerControl)
	{
		if (m_itemTimers == null)
		{
			return;
		}

		// Itemise the timers
		int timer = 0;

		if (playerControl.GearInvisibilityActive)
		{
			m_itemTimers[timer].m_fullTimerImage.enabled = true;
			m_itemTimers[timer].m_emptyTimerImage.enabled = true;
			m_itemTimers[timer].m_radioJammerIcon.enabled = false;
			m_itemTimers[timer].m_cloakIcon.enabled = true;
			// Fill is the remaining fraction, so 3 s left of 10 s fills 0.3 of the image.
			m_itemTimers[timer].m_fullTimerImage.fillAmount = playerControl.GearInvisibilityTimeRemaining / playerControl.GearInvisibilityTotalTime;
			++timer;
		}

		if (RadioJammer.RadiosJammed)
		{
			m_itemTimers[timer].m_fullTimerImage.enabled = true;
			m_itemTimers[timer].m_emptyTimerImage.enabled = true;
			m_itemTimers[timer].m_radioJammerIcon.enabled = true;
			m_itemTimers[timer].m_cloakIcon.enabled = false;
			m_itemTimers[timer].m_fullTimerImage.fillAmount = RadioJammer.JamTimeRemaining / RadioJammer.JamTotalTime;
			++timer;
		}

		// Hides every slot not used this frame, so a slot freed by an ended effect is cleared.
		for (; timer < m_itemTimers.Length; ++timer)
		{
			HideTimer(timer);
		}
	}

	private void HideTimer(int index)
	{
		m_itemTimers[index].m_fullTimerImage.enabled = false;
		m_itemTimers[index].m_emptyTimerImage.enabled = false;
		m_itemTimers[index].m_radioJammerIcon.enabled = false;
		m_itemTimers[index].m_cloakIcon.enabled = false;
	}
}
