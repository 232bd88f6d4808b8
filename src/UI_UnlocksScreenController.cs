/*
 * Builds the unlocks screen for one player: new tier items, newly available missions and collected
 * artifacts that have not yet been announced. Init caches the managers and the Text and Image
 * children of every row, and it runs only once, whether reached from Start or from
 * TryDisplayUnlocksScreen. PopulateForPlayer reads the player's profile flags, fills rows, hides
 * unused ones and marks what it showed as notified, so a later call shows only newer unlocks. The
 * returned flag tells the caller whether there was anything to show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class UI_UnlocksScreenController : MonoBehaviour, UI_IPlayerNumberDependent
{
	public Text m_playerNameText;
	public Text m_cashText;
	public GameObject m_unlockedMissionsHeading;
	public GameObject m_unlockedItemsHeading;
	public GameObject[] m_unlockedMissions;
	public GameObject[] m_unlockedItems;
	public GameObject m_collectedArtifactsNotification;

	private Image[] m_itemIcons;
	private Text[] m_itemNames;
	private Text[] m_missionNames;

	private UserManager m_userManager;
	private ProfilePersistence m_profilePersistence;
	private MissionDB m_missionDB;
	
	private bool m_initialized;

	private UserManager.PlayerNumber m_playerNumber;
	
	private class PlayerNPRecord
	{
		public int m_previousNP;
		public int m_newNP;
		
		public PlayerNPRecord( int previousNP, int newNP ) 
		{
			m_previousNP = previousNP;
			m_newNP = newNP;
		}
	}

	/// <summary>
	/// Indexed by the player index in SetPlayerNPDetails, so valid indexes are 0 to 3.
	/// </summary>
	private PlayerNPRecord[] m_playerNPRecords = new PlayerNPRecord[4];

	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		// Only stored here; the screen is filled later by TryDisplayUnlocksScreen, so this must be
		// called before it.
		m_playerNumber = playerNumber;	
	}

	void Start()
	{
		Init();
	}

	private void Init()
	{
		if (m_initialized)
		{
			return;
		}
		
		m_userManager = UserManager.Instance;
		m_profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
		m_missionDB = (Bootstrap.Instance != null) ? Bootstrap.Instance.missionDB : null;
		
		if (m_missionDB == null)
		{
			Debug.LogError("UI_UnlocksScreenController couldn't find MissionDB, won't be able to populate screen.", this);
		}

		// Set up arrays
		m_missionNames = new Text[m_unlockedMissions.Length];
		for (int i = 0; i < m_unlockedMissions.Length; ++i)
		{
			// GetComponentInChildren checks the row object itself before its children.
			m_missionNames[i] = m_unlockedMissions[i].GetComponentInChildren<Text>();
		}

		m_itemIcons = new Image[m_unlockedItems.Length];
		m_itemNames = new Text[m_unlockedItems.Length];
		for (int i = 0; i < m_unlockedItems.Length; ++i)
		{
			// The icon and name are looked up separately, and both searches start at the row
			// object itself.
			m_itemIcons[i] = m_unlockedItems[i].GetComponentInChildren<Image>();
			m_itemNames[i] = m_unlockedItems[i].GetComponentInChildren<Text>();
		}

		m_initialized = true;
	}
	
	public bool TryDisplayUnlocksScreen()
	{
		// Calling Init here lets this work even if it is invoked before Start has run.
		Init();
		return PopulateForPlayer(m_playerNumber);
	}
	
	public void SetPlayerNPDetails(int playerIndex, int oldNP, int newNP)
	{
		m_playerNPRecords[playerIndex] = new PlayerNPRecord(oldNP, newNP);
	}

	private bool PopulateForPlayer(UserManager.PlayerNumber playerNumber)
	{
		// Each lookup failure below is logged and returns false before any UI element or profile
		// flag is touched.
		if(playerNumber.IsValid() == false)
		{
			Debug.LogError("UI_UnlocksScreenController has an invalid player number " + playerNumber, this);
			return false;
		}
		
		UserManager.Player player = m_userManager.GetPlayer(playerNumber, false);
		if (player == null)
		{
			Debug.LogError("UI_UnlocksScreenController couldn't get player for player number " + playerNumber, this);
			return false;
		}

		PlayerStats playerStats = player.PlayerStats;
		if (playerStats == null)
		{
			Debug.LogError("UI_UnlocksScreenController couldn't get PlayerStats for player number " + playerNumber, this);
			return false;
		}
		
		// Get name
		string playerName = m_profilePersistence.GetPlayerName(playerNumber);

		// Get profile
		PlayerProfile playerProfile = player.PlayerStats.Profile;
		if (playerProfile == null)
		{
			Debug.LogError("UI_UnlocksScreenController couldn't get profile for player name " + playerName, this);
			return false;
		}
		
		// Set name
		m_playerNameText.text = playerName.ToUpper();

		// Set cash
		m_cashText.text = "0";

		bool populated = false;

		// Get tier and associated unlock values
		PlayerScoreTracking.Tier tier = playerStats.GetCurrentTier();
		HashSet<PlayerScoreTracking.Tier> tiersUnlocked = new HashSet<PlayerScoreTracking.Tier>();

		// Loop through tiers that should be unlocked and record notification has been dealt with
		for (int i = 0; i < (int)tier; ++i)
		{
			PlayerScoreTracking.Tier potentialTier = (PlayerScoreTracking.Tier)i;
			string key = ProfileKeys.BuildTierUnlocksNotifiedKey(potentialTier);
			bool unlocked = playerProfile.PlayerStats.GetBoolProfileValue(key, false);
			if (!unlocked)
			{
				// Record that this tier has not yet been seen
				tiersUnlocked.Add(potentialTier);
				
				// Mark tier unlock as having been notified
				playerProfile.PlayerStats.SetProfileValue(key, true);
			}
		}
		
		// Populate item names
		int itemIndex = 0;
		
		// Only items of the current tier are listed, and only when some lower tier was newly
		// notified. At Tier0 no items are shown.
		if (tiersUnlocked.Count > 0 && tier != PlayerScoreTracking.Tier.Tier0)
		{
			 // Scans the whole cached item list and keeps the items whose unlock tier equals the
			 // current tier, filling rows in enumeration order.
			 foreach (ItemKing.Item item in ItemKing.cachedItemEnum)
			 {
				PlayerScoreTracking.Tier itemTier = ItemKing.GetUnlockTier(item);
				if (itemTier == tier)
				{
					if (itemIndex < m_itemIcons.Length)
					{
						m_unlockedItems[itemIndex].SetActive(true);
						m_itemIcons[itemIndex].sprite = ItemKing.GetSprite(item, ItemKing.ItemSpriteType.Armoury);
						LocalisationSystem.SetUIText(m_itemNames[itemIndex], ItemKing.GetLocalisedName(item));
						itemIndex++;
					}
					else
					{
						// Items beyond the number of rows are logged and skipped, and itemIndex
						// stays at the row count.
						Debug.LogError("Not enough icons to show all unlocked items for tier.", this);
					}
				}
			}
			if (itemIndex > 0)
			{
				populated = true;
			}
		}
		
		m_unlockedItemsHeading.SetActive(populated);

		// Deactivate unpopulated item lines
		for(; itemIndex < m_itemIcons.Length; ++itemIndex)
		{
			m_unlockedItems[itemIndex].SetActive(false);
		}


		// Populate mission names
		int missionIndex = 0;
		// Starting missions are skipped; any other mission must be available to this player and
		// not yet notified.
		foreach(MissionDB.MissionData data in m_missionDB.Missions(onlyAvailableInBuild: false))
		{
			// Hide starting missions
			if (!data.m_initalUnlockedLevel)
			{
				// Get value of unlocked key
				string key = ProfileKeys.BuildMissionUnlockedNotifiedKey(data.m_missionName);

				// Run check on current player and whether it's not have been notified
				if (playerStats.MissionAvailable(data) && !playerProfile.PlayerStats.GetBoolProfileValue(key, false))
				{
					// The notified flag is set only when a row is free, so missions that do not
					// fit stay unannounced and can appear on a later call.
					if (missionIndex < m_missionNames.Length)
					{
						// Mark as seen
						playerProfile.PlayerStats.SetProfileValue(key, true);

						// Write out
						m_unlockedMissions[missionIndex].SetActive(true);
						LocalisationSystem.SetUIText(m_missionNames[missionIndex], data.m_missionTitle);
						missionIndex++;
					}
					else
					{
						Debug.LogError("Not enough text boxes to show all unlocked missions for tier.", this);
					}
				}
			}
		}
		populated |= missionIndex > 0;
		m_unlockedMissionsHeading.SetActive(missionIndex > 0);

		// Deactivate unpopulated mission lines
		for(; missionIndex < m_missionNames.Length; ++missionIndex)
		{
			m_unlockedMissions[missionIndex].SetActive(false);
		}
		
		// If there's nothing unlocked, deactivate all
		if (populated == false)
		{
			m_unlockedMissionsHeading.SetActive(false);
			m_unlockedItemsHeading.SetActive(false);
			
			for (int i = 0; i < m_missionNames.Length; ++i)
			{
				m_unlockedMissions[i].SetActive(false);
			}
			for (int i = 0; i < m_itemIcons.Length; ++i)
			{
				m_unlockedItems[i].SetActive(false);
			}			
		}
		
		// Check for collected artefacts
		bool collectedArtifacts = false;
		// Artifacts are checked after the list rows, so they can make the method return true while
		// every item and mission row stays hidden.
		foreach(SafeHouseArtifact artifact in SafeHouseArtifact.Artifacts())
		{
			if (artifact.Collected && !artifact.Notified)
			{
				artifact.Notified = true;
				collectedArtifacts = true;
				populated = true;
			}
		}
		m_collectedArtifactsNotification.SetActive(collectedArtifacts);
		
		return populated;
	}
}
