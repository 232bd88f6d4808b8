/*
 * A scroll bar that shows and edits the user volume of one AudioManager category. Start seeds the
 * bar from the manager's current volume, or 0 when there is no manager. Each change sets that
 * volume on the manager and copies it into the current player's profile.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_SFXVolumeController : UI_ScrollBarController
{
	// Exposed
	public AudioManager.Category m_audioCategory;

	// Internals
	private AudioManager m_audioManager;

	// Functions.

	protected override void Start()
	{
		m_audioManager = (AudioManager)PersistentScripts.AudioManager;

		m_scrollBarValue = (m_audioManager != null) ? m_audioManager.GetUserVolume(m_audioCategory) : 0.0f;

		// This must follow the seeding line, because the base Start copies m_scrollBarValue into
		// the bar's value.
		base.Start();
	}

	// Live updating.
	protected override void ScrollBarValueChanged()
	{
		m_audioManager.SetUserVolume(m_audioCategory, m_scrollBarValue);

		// Update profile.
		ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;

		if (profilePersistence != null)
		{
			string[] tidArray = null;

			switch(m_audioCategory)
			{
				case AudioManager.Category.SFX:
				{
					// SFX writes one volume to both the SFX and VO keys; any other category
					// besides Music updates no profile key.
					tidArray = new string[] { "Audio/SFXVolume", "Audio/VOVolume" };
				}
				break;

				case AudioManager.Category.Music:
				{
					tidArray = new string[] { "Audio/MusicVolume" };
				}
				break;
			}

			if (tidArray != null && tidArray.Length > 0)
			{
				UserManager.Player currentPlayer = UserManager.Instance.GetPlayer(m_playerNum, true);

				if (currentPlayer != null)
				{
					PlayerProfile profile = currentPlayer.PlayerStats.Profile;

					if (profile != null)
					{
						foreach(string tid in tidArray)
						{
							// The value is read back from the manager rather than taken from
							// m_scrollBarValue, so the profile stores what the manager holds.
							profile.GameOptions.SetProfileValue(tid, m_audioManager.GetUserVolume(m_audioCategory), false);
						}
					}
				}
			}
		}
	}
}
