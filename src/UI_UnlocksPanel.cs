/*
 * Shows newly unlocked items two at a time, each with an image, a name and a playstyle tint. Show
 * stores the list and flags a refresh; Update then resets the slots and starts AnimatePanel, which
 * reveals each slot with short waits and a sound. With more than two items, Update switches
 * between pages every m_lengthDisplayed seconds. Stop halts further refreshes and the swipe sounds
 * of a running reveal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_UnlocksPanel : MonoBehaviour
{
	public void Show(List<ItemKing.Item> unlockedItems, bool instant = false)
	{
		m_instant = instant;
		if (m_audioPlayer == null)
		{
			m_audioPlayer = UI_AudioPlayer.Instance;
		}
		m_unlockedItems = unlockedItems;
		m_show = true;
		m_update = true;
		// m_maxIndex caps how many slots are used, at most two. Example: five items give 2 with
		// scrolling on, and one item gives 1.
		m_maxIndex = (float)m_unlockedItems.Count;
		m_scroll = false;
		m_startIndex = 0;
		if (unlockedItems.Count > 2)
		{
			m_scroll = true;
			m_maxIndex = 2f;
		}
	}

	public void Stop()
	{
		m_show = false;
	}

	public void Update()
	{
		if (!m_show)
		{
			return;
		}
		if (m_update)
		{
			ResetPanel();
			base.StartCoroutine(AnimatePanel());
			m_update = false;
		}
		if (m_scroll)
		{
			// The timer restarts at each WaitForTime call, so the page period counts from the last
			// reveal wait, not from when the page first appeared.
			float num = Time.realtimeSinceStartup - m_startedWaitingTime;
			if (num > m_lengthDisplayed)
			{
				// Example: with three items, the pages show items 0 and 1, then item 2 alone,
				// because the slot loop skips indices past the end of the list.
				if (m_startIndex == 0)
				{
					m_startIndex = 2;
				}
				else
				{
					m_startIndex = 0;
				}
				m_update = true;
			}
		}
	}

	private void ResetPanel()
	{
		for (int i = 0; i < m_rankUpImagesAnimators.Length; i++)
		{
			// Both the slot container and the animator object are hidden, so a reused slot starts
			// blank before the reveal.
			m_rankUpImagesAnimators[i].transform.parent.gameObject.SetActive(false);
			m_rankUpImagesAnimators[i].gameObject.SetActive(false);
		}
	}

	private IEnumerator AnimatePanel()
	{
		for (int i = 0; i < m_rankUpImagesAnimators.Length; i++)
		{
			if ((float)i < m_maxIndex)
			{
				m_rankUpImagesAnimators[i].transform.parent.gameObject.SetActive(true);
				if (!m_instant)
				{
					m_rankUpImagesAnimators[i].enabled = true;
				}
				else
				{
					DisableAnimator(m_rankUpImagesAnimators[i]);
				}
			}
		}
		for (int i = 0; i < m_rankUpImages.Length; i++)
		{
			if ((float)i < m_maxIndex && i + m_startIndex < m_unlockedItems.Count)
			{
				m_rankUpImages[i].sprite = ItemKing.GetSprite(m_unlockedItems[i + m_startIndex], ItemKing.ItemSpriteType.Armoury);
				m_rankUpImagesAnimators[i].gameObject.SetActive(true);
				if (m_rankUpNames.Length > 0)
				{
					m_rankUpNames[i].text = LocalisationSystem.GetText(ItemKing.GetLocalisedName(m_unlockedItems[i + m_startIndex]));
				}
				ItemKing.ItemPlaystyle itemPlaystyle = ItemKing.GetItemPlaystyle(m_unlockedItems[i + m_startIndex]);
				if (itemPlaystyle == ItemKing.ItemPlaystyle.Assault)
				{
					m_rankUpOverlayImages[i].color = HUDIndividual.m_assaultColor;
				}
				else
				{
					m_rankUpOverlayImages[i].color = HUDIndividual.m_tacticalColor;
				}
				// After Stop, the wait before the sound and the sound itself are skipped, but the
				// slot is still filled.
				if (m_show)
				{
					yield return base.StartCoroutine(WaitForTime(0.2f));
					m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.ResAvailSoonSwipeIn, null, AudioManager.Category.UI);
				}
				yield return base.StartCoroutine(WaitForTime(0.175f));
			}
		}
		m_instant = false;
		yield return null;
	}

	private IEnumerator WaitForTime(float time)
	{
		// Real time is used, so the waits and the page timer ignore Time.timeScale.
		m_startedWaitingTime = Time.realtimeSinceStartup;
		// Instant mode ends every wait at once; AnimatePanel clears the flag at its end, so only
		// the first reveal after an instant Show is instant.
		while (!m_instant && Time.realtimeSinceStartup < m_startedWaitingTime + time)
		{
			yield return new WaitForEndOfFrame();
		}
		yield break;
	}

	/// <summary>
	/// An animator that is disabled or sits in an inactive object is simply turned off; a running
	/// one is told to skip to its end state.
	/// </summary>
	private void DisableAnimator(Animator anim)
	{
		if (!anim.enabled || !anim.gameObject.activeInHierarchy)
		{
			anim.enabled = false;
		}
		else if (anim.enabled && anim.gameObject.activeInHierarchy)
		{
			anim.SetBool("SkipToEnd", true);
		}
	}

	private const int NUM_SHOWN_AT_ONE = 2;
	public Image[] m_rankUpImages;
	public Image[] m_rankUpOverlayImages;
	public Text[] m_rankUpNames;
	public Animator[] m_rankUpImagesAnimators;
	private bool m_show;
	private bool m_scroll;
	private bool m_update;
	private List<ItemKing.Item> m_unlockedItems = new List<ItemKing.Item>();
	private float m_lengthDisplayed = 5f;
	private float m_startedWaitingTime;
	private int m_startIndex;
	private float m_maxIndex;
	private UI_AudioPlayer m_audioPlayer;
	private bool m_instant;
}
