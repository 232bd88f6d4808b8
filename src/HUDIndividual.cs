/*
 * Drives one player's on-screen HUD each frame: the score counter, weapon and gear panels with
 * ammo and stack counts, selection highlights, low-ammo flashing, aim dot, downed and spectating
 * indicators, jobs and item timers. The layout (one player, or left or right half of a two-player
 * split) picks which of three HUDElements sets is active, and every update writes into that
 * current set. Updates run only between the level's Loaded and Unloading states, and only for a
 * local player with control and inventory. All enabled instances sit in a shared static list so
 * they can share one score tick-up sound and stop it only when none of them is still counting.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

/** Class that manages the HUD for a particular player, and is responsible for positioning, data, updates etc. The default HUD broken up
 * into two parts: HUD (which contains everything that can be copied per player) and HUDElements (which holds all unique HUD setups, such as
 * different screen layouts for various number of players, etc).
 */
public class HUDIndividual : GenericDeterministicUpdateObject, ILevelState, IStatsEventListener
{
	/// <summary>
	/// Seconds a selection highlight stays visible after the weapon or gear selection timer is
	/// reset to zero.
	/// </summary>
	private const float osd_Time_Amount = 0.3f;
	/// <summary>
	/// Seconds between colour toggles of the low-ammo weapon icon flash.
	/// </summary>
	private const float m_flashLength = 0.2f;

	#region Inspector

	/// <summary>
	/// Three prefab element sets, one per layout; ApplyLayout activates exactly one of them and
	/// deactivates the other two.
	/// </summary>
	[Header("HUD Element Set Ups")]
	public HUDElements m_HUDElements_1p;
	public HUDElements m_HUDElements_2p_1;
	public HUDElements m_HUDElements_2p_2;

	/// <summary>
	/// The active element set chosen by ApplyLayout; most per-frame writes go through this
	/// reference.
	/// </summary>
	private HUDElements m_currentHUDElements;
	/// <summary>
	/// Seconds since the last up, down, left or right selection change; each is reset to zero by
	/// WeaponSelectionChanged or GearSelectionChanged and advanced in UpdateHUD.
	/// </summary>
	private float m_weaponChangeTimer;
	private float m_weaponChangeTimerDown;
	private float m_gearChangeTimer;
	private float m_gearChangeTimerRight;
	/// <summary>
	/// Score currently shown, eased toward the real pending credits in UpdateScore; kept as a float
	/// so the easing can move in fractions.
	/// </summary>
	private float m_displayedScore;
	/// <summary>
	/// Loot credits collected since the last UpdateScore, added by the stats event and flushed into
	/// one notification.
	/// </summary>
	private int m_newLootCredits;
	/// <summary>
	/// Last total objective XP seen, used to show a notification only for the increase.
	/// </summary>
	private int m_previousXP;

	[SerializeField]
	private UserManager.PlayerNumber m_playerNumber;

	[SerializeField]
	private UserManager m_userManager;
	private HUDIndividualLayout m_layout;
	private PlayerScoreTracking m_playerScoreTracking;
	private JobsSystem m_jobSystem;
	/// <summary>
	/// Gates all per-frame HUD work; set when the level reports Loaded and cleared on Unloading.
	/// </summary>
	private bool m_loadedStartUpdates;

	[SerializeField]
	public Color[] m_themeColours = new Color[UserManager.PlayerNumbers.Count];

	/// <summary>
	/// True while this HUD's score is still counting; the other instances read it before stopping
	/// the shared tick-up sound.
	/// </summary>
	private bool m_requestingAudioTickup = false;
	private AudioManager m_audioManager;
	/// <summary>
	/// The shared static clip instance handed to every Play call, so all HUDs drive one sound
	/// rather than one each.
	/// </summary>
	private static AudioClipInstance m_scoreTickUpAudioClip = new AudioClipInstance();
	/// <summary>
	/// Every enabled instance, maintained by OnEnable and OnDisable.
	/// </summary>
	private static List<HUDIndividual> m_all = new List<HUDIndividual>();

	private bool m_hudEnabled = true;
	public static Color m_assaultColor = new Color(0.6431373f, 0.05882353f, 0f, 1f);
	public static Color m_tacticalColor = new Color(0.18039216f, 0.24313726f, 0.5137255f, 1f);
	public Color m_JobColor;

	private static Color m_visibleColor = Color.white;
	private static Color m_invisibleColor = new Color(0f, 0f, 0f, 0f);

	private bool m_isAmmoFlashing = false;
	private float m_flashTime = 0.0f;
	private Color m_flashColor = new Color(0.7882353f, 0.08627451f, 0.08627451f, 255f);
	private bool m_iconIsRed = true;

	public HUDPlayerID[] m_HUDPlayerIDs;

	#endregion

	#region Public Methods

	public enum HUDIndividualLayout
	{
		Layout_1Player_1,
		Layout_2Player_1,
		Layout_2Player_2,
	}

	#endregion

	#region Implementation

	/// <summary>
	/// Caches the jobs system once the level is loaded and turns per-frame updates on, then off
	/// again when unloading starts.
	/// </summary>
	void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
	{
		if (state == LevelData.LevelLoadState.Loaded)
		{
			m_jobSystem = (JobsSystem)GameLogic.JobsSystem;
			m_loadedStartUpdates = true;
		}
		else if (state == LevelData.LevelLoadState.Unloading)
		{
			m_loadedStartUpdates = false;
		}
	}

	/// <summary>
	/// Counts only loot-credit events for this HUD's player; the metadata is cast to the integer
	/// type and its value accumulated until UpdateScore shows it.
	/// </summary>
	void IStatsEventListener.StatsEventHappened(StatsEvent eventType, PlayerControl player, StatEventMetaData metaData)
	{
		if (eventType == StatsEvent.LootCreditsCollected && player != null && player.PlayerNumber == m_playerNumber)
		{
			var intData = (IntegerStatEventMetaData)metaData;
			m_newLootCredits += intData.m_integer;
		}
	}

	#endregion

	/// <summary>
	/// Of the three update hooks, only the per-frame Update is requested, so DUOUpdate is the
	/// single entry point for HUD work.
	/// </summary>
	public override bool DoFixedUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoLateUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	public HUDElements CurrentHUDElements
	{
		get
		{
			return m_currentHUDElements;
		}
	}

	public bool ShowingJob
	{
		get
		{
			// Reports false when no element set has been applied yet.
			return m_currentHUDElements != null ? m_currentHUDElements.m_jobs.Showing : false;
		}
	}

	public UserManager.PlayerNumber PlayerNumber
	{
		get
		{
			return m_playerNumber;
		}
		// Values that fail IsValid are logged and ignored, keeping the previous player number.
		set
		{
			if (m_playerNumber != value)
			{
				if (value.IsValid())
				{
					m_playerNumber = value;
				}
				else
				{
					Debug.LogError(string.Format("HUD_Individual.PlayerNumber: Attempting to set to {0}, value should range from {1} to {2}", value, UserManager.PlayerNumbers[0].ToString(), UserManager.PlayerNumbers[UserManager.PlayerNumbers.Count - 1].ToString()));
				}
			}
		}
	}

	public HUDPrompt HUDPrompt
	{
		get
		{
			return m_currentHUDElements != null ? m_currentHUDElements.m_hudPrompt : null;
		}
	}

	public bool HUDEnabled
	{
		get
		{
			return m_hudEnabled;
		}
		// The flag is stored as well as applied, so ApplyLayout can reapply it when it switches to
		// a different element set.
		set
		{
			m_hudEnabled = value;
			if (m_currentHUDElements != null)
			{
				m_currentHUDElements.gameObject.SetActive(value);
			}
		}
	}

	public HUDIndividualLayout Layout
	{
		get
		{
			return m_layout;
		}
		// Setting the same layout again does nothing; only a change reruns ApplyLayout.
		set
		{
			if (m_layout != value)
			{
				m_layout = value;
				ApplyLayout();
			}
		}
	}

	public Color FlashColor
	{
		get
		{
			return m_flashColor;
		}
	}

	#region Unity Functions

	/// <summary>
	/// ApplyLayout runs here so an element set is active even if no layout is ever assigned, using
	/// the default first layout.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		m_playerScoreTracking = PersistentScripts.PlayerScoreTracking;
		m_audioManager = PersistentScripts.AudioManager;

		m_userManager = UserManager.Instance;

		ApplyLayout();
	}

	/// <summary>
	/// Joining the shared list and the stats listeners here, and leaving both in OnDisable, keeps
	/// disabled HUDs out of the audio check and event handling.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		m_all.Add(this);
		StatEventSystem.RegisterStatsEventListener(this);
	}

	protected override void OnDisable()
	{
		m_all.Remove(this);
		StatEventSystem.UnregisterStatsEventListener(this);
		base.OnDisable();
	}

	#endregion

	/// <summary>
	/// Order within a frame: the score and the ammo flash colour first, then UpdateHUD, which may
	/// start or stop the flash for the next frame.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();
		if (m_loadedStartUpdates)
		{
			UpdateScore();
			UpdateHUDAmmoFlash();
			UpdateHUD();
		}
	}

	/// <summary>
	/// Pending credits from the previous frame, compared against the current value to decide
	/// whether the credits pulse animation runs.
	/// </summary>
	private int lastScore;
	
	/// <summary>
	/// Eases the displayed score toward the player's pending credits, switches between the short
	/// and long score text, coordinates the shared tick-up sound, and raises credit and XP
	/// notifications.
	/// </summary>
	private void UpdateScore()
	{
		if (m_playerScoreTracking)
		{
			int currentScore = m_playerScoreTracking.GetPendingCredits(PlayerNumber);

			// The pulse plays only on frames where the pending credits changed since the previous
			// frame, then stops once they stay the same.
			if (currentScore != lastScore)
			{
				if (m_currentHUDElements.m_creditsPulseAnimation.isInitialized)
				{
					m_currentHUDElements.m_creditsPulseAnimation.SetBool("isPulsing", true);
				}
			}
			else
			{
				if (m_currentHUDElements.m_creditsPulseAnimation.isInitialized)
				{
					m_currentHUDElements.m_creditsPulseAnimation.SetBool("isPulsing", false);
				}
			}

			lastScore = currentScore;

			// Frame-rate-independent easing: with 0 shown, 100 pending and a 0.016 s frame, t =
			// 0.064 and the display moves to 6.4, shown as "6".
			float newScore = Mathf.Lerp(m_displayedScore, currentScore, 4.0f * Time.unscaledDeltaTime);
			// Once within one credit of the target it snaps to the exact value; a score that drops
			// also gives a negative difference and snaps at once.
			if ((currentScore - newScore) < 1.0f)
				newScore = currentScore;

			// Handle tick up audio

			if (newScore != m_displayedScore)
			{
				// Handle text switch

				var finalText = m_currentHUDElements.m_scoreTextUpToThreeDigits;
				// "N0" formats with no decimals and the culture's group separator, so 1234 becomes
				// "1,234" in an English culture.
				string newText = newScore.ToString("N0");

				m_currentHUDElements.m_scoreTextOverThreeDigits.text = newText;
				finalText.text = newText;

				// The short text is shown below 1000 and the long text from 1000 up; both always
				// carry the same string.
				m_currentHUDElements.m_scoreTextUpToThreeDigits.gameObject.SetActive(newScore < 1000);
				m_currentHUDElements.m_scoreTextOverThreeDigits.gameObject.SetActive(newScore >= 1000);

				m_displayedScore = newScore;

				// Start audio
				m_requestingAudioTickup = true;

				// A new play request is made only when the shared clip is not already valid, so
				// several counting HUDs do not start overlapping sounds.
				if (m_scoreTickUpAudioClip == null || !m_scoreTickUpAudioClip.Valid)
				{
					// Null checking audio
					if (m_audioManager == null)
					{
						m_audioManager = PersistentScripts.AudioManager;
					}
					m_audioManager.Play("UI_PointsScore", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, m_scoreTickUpAudioClip);
				}
			}
			else
			{
				m_requestingAudioTickup = false;
				// Stop audio if we have one and we can stop (ie, no other bar is trying to play it
				if (m_scoreTickUpAudioClip != null)
				{
					// The sound is stopped only when no enabled HUD still has its tick-up request
					// set, so one player's finished count does not cut off another's.
					bool anyoneElseSame = false;
					for (int i = 0; i < m_all.Count; i++)
					{
						if (m_all[i].m_requestingAudioTickup)
						{
							anyoneElseSame = true;
							break;
						}
					}
					if (!anyoneElseSame)
					{
						UI_AudioPlayer.Instance.StopUISound(m_scoreTickUpAudioClip);
					}
				}
			}

			// Credits gathered by stats events since the last frame are shown as one combined
			// notification, then cleared.
			if (m_newLootCredits != 0)
			{
				m_currentHUDElements.m_scoreNotification.Show(PlayerNumber, m_newLootCredits, ScoreNotification.ScoreNotificationType.Credits);
				m_newLootCredits = 0;
			}

			// Total XP is the sum of completed primary and secondary objective XP for this player.
			int newXP = (m_playerScoreTracking.NumOfXPForCompletedObjectivesOfType(PlayerScoreTracking.ObjectiveType.Primary, m_playerNumber) + m_playerScoreTracking.NumOfXPForCompletedObjectivesOfType(PlayerScoreTracking.ObjectiveType.Secondary, m_playerNumber));
			if (newXP != m_previousXP)
			{
				var diffXP = (int)(newXP - m_previousXP);
				// Only a gain raises a notification; a lower total just becomes the new baseline.
				if (diffXP > 0)
				{
					m_currentHUDElements.m_scoreNotification.Show(PlayerNumber, (newXP - m_previousXP), ScoreNotification.ScoreNotificationType.XP);
				}

				m_previousXP = newXP;
			}
		}
	}

	public void ShowNotification(int value)
	{
		if (m_currentHUDElements != null)
		{
			m_currentHUDElements.m_scoreNotification.Show(PlayerNumber, value, ScoreNotification.ScoreNotificationType.Credits);
		}
	}

	public void ResetCreditFlash()
	{
		// Stops the credits pulse immediately; it starts again on the next frame whose pending
		// credits differ from the previous frame.
		m_currentHUDElements.m_creditsPulseAnimation.SetBool("isPulsing", false);
	}

	/// <summary>
	/// Advances the flash timer while flashing and flips the icon colour each time a full flash
	/// length has built up, then applies the colour every frame whether or not it is flashing.
	/// </summary>
	private void UpdateHUDAmmoFlash()
	{
		if (m_isAmmoFlashing)
		{
			if (m_flashTime < m_flashLength)
			{
				m_flashTime += Time.deltaTime;
			}
			else
			{
				m_iconIsRed = !m_iconIsRed;
				// Keeps the overshoot: a timer at 0.21 s flips the colour and restarts at 0.01 s.
				m_flashTime = m_flashTime % m_flashLength;
			}
		}

		if (m_iconIsRed)
		{
			m_currentHUDElements.m_selectedWeapon.color = m_flashColor;
		}
		else
		{
			m_currentHUDElements.m_selectedWeapon.color = Color.white;
		}
	}

	/// <summary>
	/// Restarting only from a non-flashing state means repeated calls on every low-ammo frame do
	/// not reset the phase.
	/// </summary>
	private void StartHUDAmmoFlash()
	{
		if (!m_isAmmoFlashing)
		{
			m_isAmmoFlashing = true;
			m_iconIsRed = true;
			m_flashTime = 0.0f;
		}
	}

	/// <summary>
	/// A positive D-pad Y resets the up highlight timer; zero or negative resets the down one.
	/// </summary>
	public void WeaponSelectionChanged(float dPADyValue)
	{
		if (dPADyValue > 0)
		{
			m_weaponChangeTimer = 0f;
		}
		else
		{
			m_weaponChangeTimerDown = 0f;
		}
	}

	/// <summary>
	/// A negative D-pad X resets the left highlight timer; zero or positive resets the right one.
	/// </summary>
	public void GearSelectionChanged(float dPADxValue)
	{
		if (dPADxValue < 0)
		{
			m_gearChangeTimer = 0f;
		}
		else
		{
			m_gearChangeTimerRight = 0f;
		}
	}

	/// <summary>
	/// Lazily built, shared cache of the strings "0" to "99", so per-frame ammo updates reuse
	/// strings instead of formatting new ones.
	/// </summary>
	static private string[] m_numberBuff = null;
	static void SetNumber(Text t, int totalStacked)
	{
		if (m_numberBuff == null)
		{
			m_numberBuff = new string[100];
			for (int i = 0; i < 100; i++)
			{
				m_numberBuff[i] = string.Format("{0}", i);
			}
		}
		// Values are clamped into the cache range: 150 shows "99" and -3 shows "0".
		t.text = m_numberBuff[Mathf.Clamp(totalStacked, 0, 99)];
	}

	/// <summary>
	/// Refreshes the weapon and gear panels, highlights, job list, item timers, downed text,
	/// spectating markers, prompt position and hardcore icon for this player.
	/// </summary>
	private void UpdateHUD()
	{
		if (m_currentHUDElements == null)
		{
			return;
		}

		UserManager.Player player = UserManager.Instance.GetPlayer(m_playerNumber, false);

		if (player == null || !player.IsLocal || player.PlayerControl == null || player.Inventory == null)
		{
			return;
		}

		// All four highlight timers advance every frame; a highlight shows while its timer is
		// below osd_Time_Amount.
		m_weaponChangeTimer += Time.deltaTime;
		m_gearChangeTimer += Time.deltaTime;
		m_weaponChangeTimerDown += Time.deltaTime;
		m_gearChangeTimerRight += Time.deltaTime;

		var selectedWeaponSlot = player.Inventory.m_WeaponSelectState;
		// The selected weapon is looked up through the stored-weapon slot chosen by the
		// inventory's weapon select state.
		InventoryItem selectedWeapon = player.Inventory.GetItem(0, player.Inventory.StoredWeapons[selectedWeaponSlot]) as InventoryItem;

		if (selectedWeapon != null)
		{
			Sprite selectedWeaponSprite = selectedWeapon.GetSprite(true);

			if (m_currentHUDElements.m_selectedWeapon.sprite != selectedWeaponSprite)
			{
				m_currentHUDElements.m_selectedWeapon.sprite = selectedWeaponSprite;
			}

			m_currentHUDElements.m_selectedWeaponUpgradedIcon.gameObject.SetActive(selectedWeapon.Upgraded);

			Gun selectedGun = selectedWeapon as Gun;

			// Non-gun weapons keep the previous playstyle boxes and ammo text; only the sprite and
			// upgraded icon update.
			if (selectedGun != null)
			{
				if (ItemKing.GetItemPlaystyle(selectedWeapon.m_itemType) == ItemKing.ItemPlaystyle.Assault)
				{
					m_currentHUDElements.m_weaponAssaultBox.color = m_visibleColor;
					m_currentHUDElements.m_weaponTacticalBox.color = m_invisibleColor;
					m_currentHUDElements.m_selectedWeaponHighlight.color = m_assaultColor;
				}
				else
				{
					m_currentHUDElements.m_weaponAssaultBox.color = m_invisibleColor;
					m_currentHUDElements.m_weaponTacticalBox.color = m_visibleColor;
					m_currentHUDElements.m_selectedWeaponHighlight.color = m_tacticalColor;
				}

				SetNumber(m_currentHUDElements.m_weaponAmmoRemainingText, selectedGun.m_AmmoCount);
				SetNumber(m_currentHUDElements.m_weaponAmmoFullText, selectedGun.m_BulletPool);

				// Empty magazine gives a steady red icon, a count at or below the gun's flash
				// threshold starts flashing, and anything higher gives a steady white icon.
				if (selectedGun.m_AmmoCount != 0)
				{
					if (selectedGun.m_AmmoCount <= selectedGun.m_HUDFlashAmmoAmount)
					{
						StartHUDAmmoFlash();
					}
					else
					{
						m_iconIsRed = false;
						m_isAmmoFlashing = false;
					}
				}
				else
				{
					m_isAmmoFlashing = false;
					m_iconIsRed = true;
				}

				// The aim dot is hidden by default and shown only for a living player aiming with
				// an enabled laser sight that allows the dot, placed at the aim hit point
				// converted to screen space.
				m_currentHUDElements.m_aimTargetIcon.color = m_invisibleColor;

				if (player.PlayerControl.player.Health.Alive())
				{
					// Check we have a laser sight on our aim
					if (selectedGun.aiming && selectedGun.laser_Sight != null && selectedGun.laser_Sight.enabled && selectedGun.CanShowAimDot())
					{
						m_currentHUDElements.m_aimTargetIcon.color = m_visibleColor;
						m_currentHUDElements.m_aimTargetIcon.transform.position = player.PlayerControl.player.Camera.WorldToScreenPoint(selectedGun.AimHitPosition);
					}
				}
			}
		}
		else
		{
			m_currentHUDElements.m_selectedWeapon.sprite = ItemKing.GetSprite(ItemKing.Item.Empty, ItemKing.ItemSpriteType.HUD);
			m_currentHUDElements.m_selectedWeaponUpgradedIcon.gameObject.SetActive(false);
			m_currentHUDElements.m_weaponAmmoRemainingText.text = "0";
			m_currentHUDElements.m_weaponAmmoFullText.text = "0";
			m_currentHUDElements.m_aimTargetIcon.color = m_invisibleColor;
		}

		var selectedGearSlot = player.Inventory.m_GearSelectState;
		var selectedGear = player.Inventory.GetItem(0, player.Inventory.StoredGear[selectedGearSlot]) as InventoryItem;

		if (selectedGear != null)
		{
			UpdateGearHUD(player.Inventory, selectedGear.m_itemType, selectedGear.GetSprite(true));
			m_currentHUDElements.m_selectedGearUpgradedIcon.gameObject.SetActive(selectedGear.Upgraded);
		}
		else
		{
			// With nothing in the selected gear slot, the last item type stored there still
			// supplies the sprite and playstyle, and the upgraded icon comes from the player's
			// upgrade tier for that type.
			var lastItemType = player.Inventory.LastStoredGearItem[selectedGearSlot];
			UpdateGearHUD(player.Inventory, lastItemType, ItemKing.GetSprite(lastItemType, ItemKing.ItemSpriteType.HUD));
			m_currentHUDElements.m_selectedGearUpgradedIcon.gameObject.SetActive((UserManager.Instance.GetPlayer(m_playerNumber, false).PlayerStats.GetCurrentUpgradeTierForItem(lastItemType)) > 0);
		}

		if (m_currentHUDElements.m_unselectedWeapon != null)
		{
			// Two slots: the other slot is the next one wrapping to 0, so 0 maps to 1 and 1 maps
			// to 0.
			int otherWeaponSlot = selectedWeaponSlot + 1;

			if (otherWeaponSlot >= 2)
			{
				otherWeaponSlot = 0;
			}

			InventoryItem otherWeapon = player.Inventory.GetItem(0, player.Inventory.StoredWeapons[otherWeaponSlot]) as InventoryItem;

			if (otherWeapon != null)
			{
				m_currentHUDElements.m_unselectedWeapon.sprite = otherWeapon.GetSprite(false);
			}
			else
			{
				m_currentHUDElements.m_unselectedWeapon.sprite = ItemKing.GetSprite(ItemKing.Item.Empty, ItemKing.ItemSpriteType.HUD);
			}
		}

		if (m_currentHUDElements.m_unselectedGear != null)
		{
			int otherGearSlot = selectedGearSlot + 1;

			if (otherGearSlot >= 2)
			{
				otherGearSlot = 0;
			}
			var otherGear = player.Inventory.GetItem(0, player.Inventory.StoredGear[otherGearSlot]) as InventoryItem;

			if (otherGear != null)
			{
				m_currentHUDElements.m_unselectedGear.sprite = otherGear.GetSprite(false);
			}
			else
			{
				m_currentHUDElements.m_unselectedGear.sprite = ItemKing.GetSprite(ItemKing.Item.Empty, ItemKing.ItemSpriteType.HUD);
			}
		}

		bool showSelectedWeaponHighlight = m_weaponChangeTimer < osd_Time_Amount;
		bool showSelectedWeaponDownHighlight = m_weaponChangeTimerDown < osd_Time_Amount;
		bool showSelectedGearHighlight = m_gearChangeTimer < osd_Time_Amount;
		bool showSelectedGearRightHighlight = m_gearChangeTimerRight < osd_Time_Amount;

		m_currentHUDElements.m_selectedWeaponHighlight.gameObject.SetActive(showSelectedWeaponHighlight);
		// Each direction shows either its highlight arrows or its dehighlight arrows, never both.
		SetImagesActive(m_currentHUDElements.m_selectedWeaponHighlightArrows, showSelectedWeaponHighlight);
		SetImagesActive(m_currentHUDElements.m_selectedWeaponDehighlightArrows, !showSelectedWeaponHighlight);
		SetImagesActive(m_currentHUDElements.m_selectedWeaponDownHighlightArrows, showSelectedWeaponDownHighlight);
		SetImagesActive(m_currentHUDElements.m_selectedWeaponDownDehighlightArrows, !showSelectedWeaponDownHighlight);

		m_currentHUDElements.m_selectedGearHighlight.gameObject.SetActive(showSelectedGearHighlight);
		SetImagesActive(m_currentHUDElements.m_selectedGearHighlightArrows, showSelectedGearHighlight);
		SetImagesActive(m_currentHUDElements.m_selectedGearDehighlightArrows, !showSelectedGearHighlight);
		SetImagesActive(m_currentHUDElements.m_selectedGearRightHighlightArrows, showSelectedGearRightHighlight);
		SetImagesActive(m_currentHUDElements.m_selectedGearRightDehighlightArrows, !showSelectedGearRightHighlight);

		// Falls back to -1 when the control has no player; only a number passing IsValid drives
		// the jobs list and item timers.
		UserManager.PlayerNumber playerNumber = player.PlayerControl.player == null ? (UserManager.PlayerNumber)(-1) : player.PlayerControl.player.PlayerNumber;
		if (playerNumber.IsValid())
		{
			if (m_jobSystem != null && m_jobSystem.m_allPlayerJobs != null)
			{
				m_currentHUDElements.m_jobs.PlayerNumber = playerNumber;
				m_currentHUDElements.m_jobs.AssignedJobs = m_jobSystem.m_allPlayerJobs[(int)playerNumber];
			}

			if (m_currentHUDElements.m_hudItemTimers != null)
			{
				m_currentHUDElements.m_hudItemTimers.UpdateVisibleTimers(player.PlayerControl);
			}
		}

		if (m_currentHUDElements.m_playerDownedText != null)
		{
			// In spectator mode the text is shown with whatever it last held; otherwise it appears
			// when this player or any other player is downed.
			bool showText = player.PlayerControl.SpectactorModeEnabled;

			if (!showText)
			{
				if (player.PlayerControl.GetHealthComponent().Downed)
				{
					showText = true;
					m_currentHUDElements.m_playerDownedText.text = LocalisationSystem.GetText(LocalisationID.HUD_SELF_DOWNED);
				}

				// The loop runs after the self check, so if another player is also downed their
				// message replaces this player's own.
				foreach (var remotePlayer in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
				{
					if (remotePlayer != player)
					{
						var remoteHealth = remotePlayer.MovingEntity.GetHealthComponent();
						if (remoteHealth != null && remoteHealth.Downed)
						{
							showText = true;
							m_currentHUDElements.m_playerDownedText.text = LocalisationSystem.GetText(LocalisationID.HUD_OTHER_DOWNED);
						}
					}
				}
			}

			m_currentHUDElements.m_playerDownedText.gameObject.SetActive(showText);
		}

		// Setup spectating objective marker
		if (m_currentHUDElements.m_spectatingObjectiveMarkerControl != null)
		{
			if (player.PlayerControl.SpectactorModeEnabled)
			{
				m_currentHUDElements.m_spectatingObjectiveMarkerControl.PlayerNumber = player.PlayerControl.SpectatingPlayer.PlayerNumber;
				m_currentHUDElements.m_spectatingObjectiveMarkerControl.ShowRemotePlayerObjectives = true;
				m_currentHUDElements.m_spectatingObjectiveMarkerControl.gameObject.SetActive(true);
			}
			else
			{
				m_currentHUDElements.m_spectatingObjectiveMarkerControl.gameObject.SetActive(false);
			}
		}

		m_currentHUDElements.m_hudPrompt.UpdatePosition(player);

		// The icon is toggled only when its active state differs from the hardcore setting,
		// avoiding a SetActive call every frame.
		if (m_currentHUDElements.m_hardcoreModeIcon != null && m_currentHUDElements.m_hardcoreModeIcon.gameObject.activeInHierarchy != GameLogic.Instance.HardcoreMode)
		{
			m_currentHUDElements.m_hardcoreModeIcon.gameObject.SetActive(GameLogic.Instance.HardcoreMode);
		}
	}

	/// <summary>
	/// Lazily built, shared cache of "X0" to "X99" for gear stack counts, clamped the same way as
	/// SetNumber.
	/// </summary>
	static private string[] m_stackedBuff = null;
	static void SetStacked(Text t, int totalStacked)
	{
		if (m_stackedBuff == null)
		{
			m_stackedBuff = new string[100];
			for (int i = 0; i < 100; i++)
			{
				m_stackedBuff[i] = string.Format("X{0}", i);
			}
		}
		t.text = m_stackedBuff[Mathf.Clamp(totalStacked, 0, 99)];
	}

	/// <summary>
	/// Sets the gear playstyle boxes and highlight colour from the item type, swaps the sprite only
	/// when it changes, and shows how many items the selected gear slot holds.
	/// </summary>
	private void UpdateGearHUD(Inventory inventory, ItemKing.Item itemType, Sprite sprite)
	{
		if (ItemKing.GetItemPlaystyle(itemType) == ItemKing.ItemPlaystyle.Assault)
		{
			m_currentHUDElements.m_gearAssaultBox.color = m_visibleColor;
			m_currentHUDElements.m_gearTacticalBox.color = m_invisibleColor;
			m_currentHUDElements.m_selectedGearHighlight.color = m_assaultColor;
		}
		else
		{
			m_currentHUDElements.m_gearAssaultBox.color = m_invisibleColor;
			m_currentHUDElements.m_gearTacticalBox.color = m_visibleColor;
			m_currentHUDElements.m_selectedGearHighlight.color = m_tacticalColor;
		}			

		Sprite currentSprite = sprite;

		if (m_currentHUDElements.m_selectedGear.sprite != currentSprite)
		{
			m_currentHUDElements.m_selectedGear.sprite = currentSprite;
		}

		int countForCurrentStance = 0;
		// Counts non-null entries in the selected gear slot's array, using the inventory's own
		// gear select state.
		for (int i = 0; i < inventory.StoredGear[inventory.m_GearSelectState].Length; i++)
		{
			if (inventory.StoredGear[inventory.m_GearSelectState][i] != null)
			{
				countForCurrentStance++;
			}
		}

		SetStacked(m_currentHUDElements.m_gearAmmoText, countForCurrentStance);

		// An empty slot tints the gear icon with the flash colour; otherwise it is white.
		if (countForCurrentStance == 0)
		{
			m_currentHUDElements.m_selectedGear.color = m_flashColor;
		}
		else
		{
			m_currentHUDElements.m_selectedGear.color = Color.white;
		}
	}

	/// <summary>
	/// A null array is skipped, so element sets without some arrow groups still work.
	/// </summary>
	private void SetImagesActive(Image[] images, bool active)
	{
		if (images != null)
		{
			foreach (var image in images)
			{
				image.gameObject.SetActive(active);
			}
		}
	}

	/// <summary>
	/// localPlayerNumber is 1-based and must be within totalLocalPlayers: (1, 1) gives the
	/// single-player layout, (2, 2) the second two-player layout, and three or more players is
	/// logged as unhandled.
	/// </summary>
	public void ConfigureLayout(UserManager.PlayerNumber playerNumber, int localPlayerNumber, int totalLocalPlayers)
	{
		// The player number is set first so that, when the layout changes, ApplyLayout passes the
		// new number to the markers and prompt.
		PlayerNumber = playerNumber;

		if (localPlayerNumber > 0 && localPlayerNumber <= totalLocalPlayers)
		{
			switch (totalLocalPlayers)
			{
				case 1:
					Layout = HUDIndividualLayout.Layout_1Player_1;
					break;
				case 2:
					Layout = (localPlayerNumber == 1) ? HUDIndividualLayout.Layout_2Player_1 : HUDIndividualLayout.Layout_2Player_2;
					break;
				default:
					Debug.LogError("HUD_Individual.SetPlayer: Unhandled totalPlayers (" + totalLocalPlayers + ")");
					break;
			}
		}
		else
		{
			Debug.LogError(string.Format("HUD_Individual.SetPlayer: Invalid parameters. playerNumber = {0}, localPlayerNumber = {1}, totalLocalPlayers = {2}", playerNumber, localPlayerNumber, totalLocalPlayers));
		}
	}

	/// <summary>
	/// Activates the element set for the current layout, deactivates the other two, resets its
	/// score display and hands the player number to its objective marker, key indicator and prompt.
	/// </summary>
	private void ApplyLayout()
	{
		switch (m_layout)
		{
			case HUDIndividualLayout.Layout_1Player_1:
				m_currentHUDElements = m_HUDElements_1p;
				m_HUDElements_1p.gameObject.SetActive(true);
				m_HUDElements_2p_1.gameObject.SetActive(false);
				m_HUDElements_2p_2.gameObject.SetActive(false);
				break;
			case HUDIndividualLayout.Layout_2Player_1:
				m_currentHUDElements = m_HUDElements_2p_1;
				m_HUDElements_1p.gameObject.SetActive(false);
				m_HUDElements_2p_1.gameObject.SetActive(true);
				m_HUDElements_2p_2.gameObject.SetActive(false);
				break;
			case HUDIndividualLayout.Layout_2Player_2:
				m_currentHUDElements = m_HUDElements_2p_2;
				m_HUDElements_1p.gameObject.SetActive(false);
				m_HUDElements_2p_1.gameObject.SetActive(false);
				m_HUDElements_2p_2.gameObject.SetActive(true);
				break;
		}

		// Resets the score display to 0 for the new element set; m_displayedScore is reset too, so
		// the next update ticks both texts back up to the current score.
		m_displayedScore = 0f;
		m_currentHUDElements.m_scoreTextUpToThreeDigits.text = m_currentHUDElements.m_scoreTextOverThreeDigits.text = "0";
		m_currentHUDElements.m_scoreTextUpToThreeDigits.gameObject.SetActive(true);
		m_currentHUDElements.m_scoreTextOverThreeDigits.gameObject.SetActive(false);

		m_currentHUDElements.m_objectiveMarkerControl.PlayerNumber = PlayerNumber;
		m_currentHUDElements.m_keyIndicator.PlayerNumber = PlayerNumber;

		if (m_currentHUDElements.m_hudPrompt != null)
		{
			m_currentHUDElements.m_hudPrompt.PlayerNumber = PlayerNumber;
		}

		// Reapplies the stored enabled flag so a hidden HUD stays hidden after a layout switch.
		m_currentHUDElements.gameObject.SetActive(m_hudEnabled);
	}
}
