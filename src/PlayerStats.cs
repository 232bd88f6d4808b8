/*
 * Per-player component that reads and writes that player's saved profile: money, XP and tier,
 * capped credits, item purchases and upgrades, loadout and character choices, per-mission
 * attempts, objectives, artifacts and tokens, and one-off first-time flags. Start must run first.
 * It finds the player that owns this GameObject, fetches their profile, opens the table for the
 * loaded scene and saves start-of-mission values. Most methods check m_profile or
 * m_currentMissionStats for null and fall back to a default, so the component runs without writing
 * anything when no profile exists.
 */
using UnityEngine;

[AddComponentMenu("Player/Player Stats")]
public class PlayerStats : MonoBehaviour, IPhaseState
{
	/// <summary>
	/// Upper bound that AddCredits clamps the stored Credits total to.
	/// </summary>
	public const int CreditsCap = 999999;
	private ProfilePersistence m_profilePersistence;
	private PlayerProfile m_profile;
	/// <summary>
	/// Table for the scene loaded at Start; null before Start or when no profile was found.
	/// </summary>
	private ProfileTable m_currentMissionStats = null;
	private UserManager m_userManager;
	/// <summary>
	/// Cached name and use count of the most used item. Start loads them and ItemUsed keeps them
	/// current, so no scan of every item table is needed.
	/// </summary>
	private string m_mostUsedItem;
	private int m_mostUsedItemUseCount;
	/// <summary>
	/// Holds the XPAtStart value saved by the previous start of this mission; Start reads it before
	/// overwriting the table entry.
	/// </summary>
	private int m_npTheLastTimeWeStartedThisMission;
    private MissionDB m_missionDB;
	/// <summary>
	/// Built on a null table; Start replaces both once a valid player is found, using the profile's
	/// safehouse tables when a profile exists.
	/// </summary>
	public SeenInSafeHouse SeenInSafeHouse = new SeenInSafeHouse(null);
	public SeenInSafeHouse NotifiedInSafeHouse = new SeenInSafeHouse(null);

#region IPhaseInterface
	void IPhaseState.PhaseChanged(GameLogic.Phase oldPhase, GameLogic.Phase newPhase)
	{
	}

	void IPhaseState.PostPhaseChanged(GameLogic.Phase oldPhase, GameLogic.Phase newPhase)
	{
	}
	#endregion

	public PlayerProfile Profile { get { return m_profile; } }

    /// <summary>
    /// Fetched from Bootstrap on first use and cached; while no Bootstrap instance exists it stays
    /// null and is looked up again on the next access.
    /// </summary>
    private MissionDB MissionDatabase
    {
        get
        {
            if(m_missionDB == null)
            {
                Bootstrap l_bootstrap = Bootstrap.Instance;
                if(l_bootstrap != null)
                {
                    m_missionDB = l_bootstrap.missionDB;
                }
            }
            return m_missionDB;
        }
    }

	public void Start()
	{
		m_profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
		m_userManager = UserManager.Instance;
		m_npTheLastTimeWeStartedThisMission = 0;

		if (m_profilePersistence != null)
		{
            // The profile is keyed by the number of whichever player owns this GameObject, so a
            // non-player object or an invalid number leaves m_profile null.
            UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject);
			if (player != null && player.PlayerNumber.IsValid())
			{
				    ProfileTable safeHouseStats = null;
                    ProfileTable safeHouseNotifiedStats = null;
				    m_profile = m_profilePersistence.GetProfile(player.PlayerNumber);
				    if (m_profile != null)
				    {
					    safeHouseStats = m_profile.SafeHouseStats;
                        safeHouseNotifiedStats = m_profile.SafeHouseNotifiedStats;
					    // Opens the stats table for the scene now loaded, creating it if needed;
					    // every current-mission method uses this table.
					    m_currentMissionStats = m_profile.GetStatsForMission(Helpers.GetLoadedSceneName());

                        m_mostUsedItem = m_profile.PlayerStats.GetStringProfileValue("MostUsedItem", string.Empty);
                        // An empty stored name makes GetStatsForItem return null, which gives a
                        // count of 0.
                        ProfileTable mostUsedItemStats = m_profile.GetStatsForItem(m_mostUsedItem);
                        m_mostUsedItemUseCount = mostUsedItemStats != null ? mostUsedItemStats.GetIntProfileValue("UseCount", 0) : 0;

					    // The old XPAtStart is read before it is replaced with the current XP. For
					    // example, 1200 from the last run and 1500 now leaves 1200 in the field
					    // and 1500 in the table.
					    m_npTheLastTimeWeStartedThisMission = m_currentMissionStats.GetIntProfileValue("XPAtStart", 0);
					    m_currentMissionStats.SetProfileValue("XPAtStart", GetCurrentXP());
					    // Saves whether the artifact was already collected, so a pickup in this
					    // run can be told apart from an earlier one.
					    m_currentMissionStats.SetProfileValue("ArtifactCollectedAtStart", m_currentMissionStats.GetBoolProfileValue("ArtifactCollected"));

				}
				SeenInSafeHouse = new SeenInSafeHouse(safeHouseStats);
                NotifiedInSafeHouse = new SeenInSafeHouse(safeHouseNotifiedStats);
    		}
		}
		else
		{
			Debug.LogWarning("PlayerStats script couldn't find profile persistence instance. Player profile won't be written to.", this);
		}

		// Runs on every Start and counts this scene load as an attempt; it does nothing when no
		// mission table was opened.
		IncrementCurrentMissionAttemptCount();
	}

	/// <summary>
	/// Reads the same TotalMoney value as GetPlayerTotalMoney.
	/// </summary>
	public int GetCurrentMoney()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetIntProfileValue("TotalMoney", 0);
		}

		return 0;
	}

	public int GetCurrentXP()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetIntProfileValue("XP", 0);
		}

		return 0;
	}

	/// <summary>
	/// Tier comes only from stored XP, so XP added by RecordCurrentMoney can change the results of
	/// the unlock and mission checks.
	/// </summary>
	public PlayerScoreTracking.Tier GetCurrentTier()
	{
		int currentXP = GetCurrentXP();

		return PlayerScoreTracking.GetTierForXP(currentXP);
	}

	/// <summary>
	/// Returns the XP stored by Start for this run, while GetNPTheLastTimeWeStartedThisMission
	/// returns the previous run's value.
	/// </summary>
	public int GetXPAtMissionStart()
	{
		if (m_currentMissionStats != null)
		{
			return m_currentMissionStats.GetIntProfileValue("XPAtStart", 0);
		}

		return 0;
	}

	public int GetNPTheLastTimeWeStartedThisMission()
	{
		return m_npTheLastTimeWeStartedThisMission;
	}

	public void IncrementCurrentMissionAttemptCount()
	{
		if (m_currentMissionStats != null)
		{
			m_currentMissionStats.IncrementProfileValue("Attempts");
		}
	}

	public void IncrementCurrentMissionSuccessCount()
	{
		if (m_currentMissionStats != null)
		{
			m_currentMissionStats.IncrementProfileValue("Successes");
		}
	}

	public void IncrementCurrentMissionFailureCount()
	{
		if (m_currentMissionStats != null)
		{
			m_currentMissionStats.IncrementProfileValue("Fails");
		}
	}

	public void AddGearTokens(int tokens)
	{
		if (m_profile != null)
		{
			m_profile.PlayerStats.AdjustProfileValue("TotalGearTokens", tokens);
		}
	}

	public void AddWeaponTokens(int tokens)
	{
		if (m_profile != null)
		{
			m_profile.PlayerStats.AdjustProfileValue("TotalWeaponTokens", tokens);
		}
	}

	/// <summary>
	/// Positive amounts are ignored once the total has reached CreditsCap, and otherwise cut so the
	/// total lands exactly on the cap; negative amounts always pass the gate. For example, 999000
	/// held plus 2000 earned would exceed 999999, so only 999 is added.
	/// </summary>
	public void AddCredits(int credits)
	{
		if (m_profile != null)
		{
			if (GetTotalCredits() < CreditsCap || credits < 0)
			{
				int creditsDifference = credits;

				if ((GetTotalCredits() + credits) > CreditsCap)
				{
					creditsDifference = CreditsCap - GetTotalCredits();
				}

				m_profile.PlayerStats.AdjustProfileValue("Credits", creditsDifference);
			}
		}
	}

	public int GetPlayerTotalMoney()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetIntProfileValue("TotalMoney", 0);
		}
		return 0;
	}

	public int GetTotalGearTokens()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetIntProfileValue("TotalGearTokens", 0);
		}

		return 0;
	}

	public int GetTotalWeaponTokens()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetIntProfileValue("TotalWeaponTokens", 0);
		}

		return 0;
	}

	public int GetTotalCredits()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetIntProfileValue("Credits", 0);
		}

		return 0;
	}

	/// <summary>
	/// Checks the individual completion flag, not the shared one, in the current mission's table.
	/// </summary>
	public bool HasCompletedObjective(PlayerScoreTracking.ObjectiveType objectiveType, int objectiveIndex)
	{
		if (m_currentMissionStats != null)
		{
			return m_currentMissionStats.GetBoolProfileValue(ProfileKeys.BuildIndividualObjectiveCompleteKey(objectiveType, objectiveIndex));
		}

		return false;
	}
	/// <summary>
	/// An empty mission name counts as completed, which lets a mission with no required predecessor
	/// pass MissionAvailable; without a profile the result is false.
	/// </summary>
	public bool HasCompletedObjective(string mission, PlayerScoreTracking.ObjectiveType objectiveType, int objectiveIndex)
	{
		if (m_profile != null)
		{
			if (mission != string.Empty)
			{
				ProfileTable missionTable = m_profile.GetStatsForMission(mission);

				if (missionTable != null)
					return missionTable.GetBoolProfileValue(ProfileKeys.BuildIndividualObjectiveCompleteKey(objectiveType, objectiveIndex));
			}
			else
				return true;
		}

		return false;
	}

	/// <summary>
	/// XP and money totals add up across runs, while the best values keep the maximum. Per-category
	/// money and objective counts are overwritten only when this run's money beats BestScore, so
	/// they always describe the same best run.
	/// </summary>
	public void RecordCurrentMoney(PlayerScoreTracking playerScoreTracking, PlayerScoreTracking.PlayerScoreData playerScore, PlayerScoreTracking.PlayerScoreData sharedScore)
	{
		// This total comes from the tracker, not from playerScore, and feeds both BestScore and
		// the profile-wide TotalMoney.
		int totalMoney = playerScoreTracking.GetTotalMoney(playerScore.PlayerNumber);

		if (m_currentMissionStats != null)
		{
			int totalXP = playerScore.TotalXP;

			m_currentMissionStats.AdjustProfileValue("TotalXP", totalXP);
			m_currentMissionStats.SetProfileValueIfGreater("BestXP", totalXP);
			m_currentMissionStats.AdjustProfileValue("TotalSharedMoney", sharedScore.TotalMoney);
			m_currentMissionStats.AdjustProfileValue("TotalIndividualMoney", playerScore.TotalMoney);

			if (m_currentMissionStats.SetProfileValueIfGreater("BestScore", totalMoney))
			{
				for (int i = 0; i < (int)PlayerScoreTracking.ScoreCategory.NumCategories; ++i)
				{
					PlayerScoreTracking.ScoreCategory scoreCategory = (PlayerScoreTracking.ScoreCategory)i;
					m_currentMissionStats.SetProfileValue(ProfileKeys.BuildBestSharedMoneyForMissionKey(scoreCategory), sharedScore.GetTotalMoneyForCategory(scoreCategory));
					m_currentMissionStats.SetProfileValue(ProfileKeys.BuildBestIndividualMoneyForMissionKey(scoreCategory), playerScore.GetTotalMoneyForCategory(scoreCategory));
				}

				for (int i = 0; i < (int)PlayerScoreTracking.ObjectiveType.NumObjectiveTypes; ++i)
				{
					PlayerScoreTracking.ObjectiveType objectiveType = (PlayerScoreTracking.ObjectiveType)i;
					m_currentMissionStats.SetProfileValue(ProfileKeys.BuildBestSharedObjectivesCompleteForMissionKey(objectiveType), sharedScore.GetObjectiveCompleteCount(objectiveType, false));
					m_currentMissionStats.SetProfileValue(ProfileKeys.BuildBestIndividualObjectivesCompleteForMissionKey(objectiveType), playerScore.GetObjectiveCompleteCount(objectiveType, false));
				}
			}

			// Completion flags are only ever set to true here and never cleared, so an objective
			// done in any run stays recorded.
			for (int i = 0; i < (int)PlayerScoreTracking.ObjectiveType.NumObjectiveTypes; ++i)
			{
				PlayerScoreTracking.ObjectiveType objectiveType = (PlayerScoreTracking.ObjectiveType)i;
				int numberOfObjectivesOfThisType = playerScoreTracking.GetNumberOfObjectives(objectiveType);

				for (int j = 0; j < numberOfObjectivesOfThisType; ++j)
				{
					if (sharedScore.HasCompletedObjective(objectiveType, j, false))
					{
						m_currentMissionStats.SetProfileValue(ProfileKeys.BuildSharedObjectiveCompleteKey(objectiveType, j), true);
					}

					if (playerScore.HasCompletedObjective(objectiveType, j, false))
					{
						m_currentMissionStats.SetProfileValue(ProfileKeys.BuildIndividualObjectiveCompleteKey(objectiveType, j), true);
					}
				}
			}
		}

		// Profile-wide XP and TotalMoney are updated even when no mission table exists.
		if (m_profile != null)
		{
			m_profile.PlayerStats.AdjustProfileValue("XP", playerScore.TotalXP);
			m_profile.PlayerStats.AdjustProfileValue("TotalMoney", totalMoney);
		}
	}

	public void ItemUsed(ItemKing.Item item)
	{
		if (m_profile != null)
		{
			string itemName = ItemKing.GetName(item);
			ProfileTable itemTable = m_profile.GetStatsForItem(itemName);
			int useCount = itemTable.GetIntProfileValue("UseCount", 0);
			++useCount;

			itemTable.SetProfileValue("UseCount", useCount);

			UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject);
			StatEventSystem.ReportStat(StatsEvent.ItemUsed, player.PlayerControl, new IntegerAndItemMetaData(useCount, item));

			// The cached count must be strictly exceeded. For example, with A held at 5, B
			// reaching 6 becomes MostUsedItem, while B reaching 5 changes nothing.
			if (useCount > m_mostUsedItemUseCount)
			{
				if (itemName != m_mostUsedItem)
				{
					// Only the name is saved, and only when it changes; Start reloads the count
					// from the item's own table.
					m_profile.PlayerStats.SetProfileValue("MostUsedItem", itemName);
					m_mostUsedItem = itemName;
					m_mostUsedItemUseCount = useCount;
				}
				else
				{
					m_mostUsedItemUseCount = useCount;
				}
			}
		}
	}

    private void CheckUseItemTophyCompleted(ItemKing.Item item, float useCount)
    {
    }

	/// <summary>
	/// The debug safehouse unlock skips the tier check; otherwise a trait unlocks once the current
	/// tier reaches its unlock tier in enum order.
	/// </summary>
	public bool IsTraitUnlocked(PlayerClassStats.Traits trait)
	{
		return (DebugManager.UnlockSafehouseEnabled == true) || PlayerClassStats.GetUnlockTier(trait) <= GetCurrentTier();
	}

	public bool IsItemUnlocked(ItemKing.Item item)
	{
		return (DebugManager.UnlockSafehouseEnabled == true) || ItemKing.GetUnlockTier(item) <= GetCurrentTier();
	}

	public bool CanPurchaseItem(ItemKing.Item item)
	{
		if (m_profile != null)
		{
			int creditsRequired = ItemKing.GetCreditsRequired(item);

			if (GetTotalCredits() >= creditsRequired)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Marks the item Purchased before charging; analytics are logged only for a valid player
	/// number, but the purchase goes ahead either way.
	/// </summary>
	public bool PurchaseItem(ItemKing.Item item)
	{
		if (m_profile != null)
		{
			int creditsRequired = ItemKing.GetCreditsRequired(item);

			if (GetTotalCredits() >= creditsRequired)
			{
				m_profile.GetStatsForItem(ItemKing.GetName(item)).SetProfileValue("Purchased", true);

				UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject);
				if (player != null && player.PlayerNumber.IsValid())
                {
                    NetAnalytics.Instance.LogGameAnalytics(new GameAnalytics.ItemPurchase(player, item));
                }

				// A negative amount always passes AddCredits' gate, so the cap never blocks a
				// charge.
				AddCredits(-creditsRequired);

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Upgrades one tier at a time: the next tier is the current tier plus one, and ItemKing must
	/// allow it and the player must afford it. After the tier is raised and credits are charged,
	/// CheckForAllItemsUpgraded may report the all-upgrades stat.
	/// </summary>
	public bool UpgradeItem(ItemKing.Item item)
	{
		if (m_profile != null)
		{
			int currentUpgradeTier = GetCurrentUpgradeTierForItem(item);
			int nextUpgradeTier = currentUpgradeTier + 1;
			if (ItemKing.CanBeUpgradedToTier(item, nextUpgradeTier))
			{
				int creditsRequired = ItemKing.GetCreditsRequired(item, nextUpgradeTier);
				if (GetTotalCredits() >= creditsRequired)
				{
					UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject);
					if (player != null && player.PlayerNumber.IsValid())
                    {
                        NetAnalytics.Instance.LogGameAnalytics(new GameAnalytics.ItemUpgrade(player, item, nextUpgradeTier));
                    }
                    m_profile.GetStatsForItem(ItemKing.GetName(item)).IncrementProfileValue("UpgradeTier");
                    AddCredits(-creditsRequired);

					CheckForAllItemsUpgraded();

					return true;
				}
			}
		}

		return false;
	}

	public int GetCurrentUpgradeTierForItem(ItemKing.Item item)
	{
		if (m_profile != null)
		{
            // Creates the item's table if missing, so an item never upgraded reads as tier 0.
            return m_profile.GetStatsForItem(ItemKing.GetName(item)).GetIntProfileValue("UpgradeTier", 0);
		}

		return 0;
	}

	public bool IsItemUpgraded(ItemKing.Item item)
	{
		int upgradeTier = GetCurrentUpgradeTierForItem(item);

		if (upgradeTier > 0)
		{
			return true;
		}

		return false;
	}

	public bool IsItemPurchased(ItemKing.Item item)
	{
		// A free item not yet marked purchased is bought on the spot through PurchaseItem, so this
		// check can write to the profile and log analytics.
		bool itemPurchased = (DebugManager.UnlockSafehouseEnabled == true) || (m_profile != null && m_profile.GetStatsForItem(ItemKing.GetName(item)).GetBoolProfileValue("Purchased"));

		if (!itemPurchased)
		{
			int creditsRequired = ItemKing.GetCreditsRequired(item);
			if (creditsRequired == 0)
			{
				itemPurchased = PurchaseItem(item);
			}
		}
    
        return itemPurchased;
	}

	/// <summary>
	/// Reports AllUpgrades when every weapon and gear item is unlocked, purchased and at tier 1 or
	/// higher; once that holds, each later successful upgrade reports it again.
	/// </summary>
	private void CheckForAllItemsUpgraded()
	{
		if (AllItemsUpgraded(ItemKing.ItemInventorySlotType.Weapon) && AllItemsUpgraded(ItemKing.ItemInventorySlotType.Gear))
		{
			StatEventSystem.ReportStat(StatsEvent.AllUpgrades, null, null);
		}
	}

	/// <summary>
	/// Stops at the first item that fails a check; because IsItemPurchased is one of the checks,
	/// free unlocked items reached along the way get bought.
	/// </summary>
	private bool AllItemsUpgraded(ItemKing.ItemInventorySlotType slotType)
	{
		foreach (ItemKing.Item item in ItemKing.AllItems(slotType))
		{
			if (!IsItemUnlocked(item) || !IsItemPurchased(item) || !IsItemUpgraded(item))
			{
				return false;
			}
		}

		return true;
	}

	public bool UpgradeAvailable(ItemKing.Item item)
	{
		// If the item hasn't been unlocked or purchased
		// then the Upgrade doesn't show up in the SafeHouseMenuItemShopScreen
		if (IsItemUnlocked(item) && IsItemPurchased(item))
		{
			int currentUpgradeTier = GetCurrentUpgradeTierForItem(item);
			int nextUpgradeTier = currentUpgradeTier + 1;
			return ItemKing.CanBeUpgradedToTier(item, nextUpgradeTier);
		}

		return false;
	}

	/// <summary>
	/// Prices the next tier the same way UpgradeItem does, but also requires the item to be
	/// unlocked and purchased, as UpgradeAvailable checks.
	/// </summary>
	public bool CanAffordToUpgradeItem(ItemKing.Item item)
	{
		if (UpgradeAvailable(item))
		{
			int currentUpgradeTier = GetCurrentUpgradeTierForItem(item);
			int nextUpgradeTier = currentUpgradeTier + 1;

			int creditsRequired = ItemKing.GetCreditsRequired(item, nextUpgradeTier);

			if (GetTotalCredits() >= creditsRequired)
			{
				return true;
			}
		}

		return false;
	}

	public void SetChosenLoadoutItem(ItemKing.ItemInventorySlotType inventorySlotType, int itemSlot, ItemKing.Item item)
	{
		if (m_profile != null)
		{
			// The item is stored as its integer enum value under a key built from slot type and
			// index; GetChosenLoadoutItem casts it back, so an unset slot reads as the item whose
			// value is 0.
			m_profile.PlayerStats.SetProfileValue(ProfileKeys.BuildLoadoutKey(inventorySlotType, itemSlot), (int)item);
		}
	}

	public ItemKing.Item GetChosenLoadoutItem(ItemKing.ItemInventorySlotType inventorySlotType, int itemSlot)
	{
		if (m_profile != null)
		{
			int storedItemValue = m_profile.PlayerStats.GetIntProfileValue(ProfileKeys.BuildLoadoutKey(inventorySlotType, itemSlot), 0);

			return (ItemKing.Item)storedItemValue;
		}

		return ItemKing.Item.Empty;
	}

	public void SetChosenCharacter(PlayerControl.CharacterMeshKing model, int skin)
	{
		if (m_profile != null)
		{
			m_profile.PlayerStats.SetProfileValue("ChosenModel", (int)model);
			m_profile.PlayerStats.SetProfileValue("ChosenSkin", skin);
		}
	}

	/// <summary>
	/// A missing profile gives PlayerMale1 and skin 0, while a profile with no stored choice gives
	/// the model cast from 0.
	/// </summary>
	public void GetChosenCharacter(out PlayerControl.CharacterMeshKing model, out int skin)
	{
		if (m_profile != null)
		{
			model = (PlayerControl.CharacterMeshKing) m_profile.PlayerStats.GetIntProfileValue("ChosenModel", 0);
			skin = m_profile.PlayerStats.GetIntProfileValue("ChosenSkin", 0);
		}
		else
		{
			model = PlayerControl.CharacterMeshKing.PlayerMale1;
			skin = 0;
		}
	}

	public bool MissionAvailable(MissionDB.MissionData missionData, bool lockedAreAvailable = false)
	{
		if (missionData != null)
		{
			// The mission must be in the build. Then either locked missions are allowed, or the
			// tier reaches the required rank and primary objective 0 of the required mission is
			// complete; an empty required mission passes.
			return missionData.m_availableInBuild && (lockedAreAvailable || 
			                                          ((int)GetCurrentTier() >= missionData.m_requiredRank &&
			                                           HasCompletedObjective(missionData.m_requiredMissionCompleted, PlayerScoreTracking.ObjectiveType.Primary, 0)));
		}

		return false;
	}

	public void RecordArtifactCollectedForMission(string mission)
	{
		if (m_profile != null && mission != string.Empty)
		{
			ProfileTable profile = m_profile.GetStatsForMission(mission);

			profile.SetProfileValue("ArtifactCollected", true);
		}
	}

	public bool GetArtifactCollectedAtMissionStart()
	{
		if (m_currentMissionStats != null)
			return m_currentMissionStats.GetBoolProfileValue("ArtifactCollectedAtStart");

		return false;
	}

	public bool GetArtifactCollected()
	{
		if (m_currentMissionStats != null)
			return m_currentMissionStats.GetBoolProfileValue("ArtifactCollected");

		return false;
	}

	public bool GetArtifactCollectedForMission(string mission)
	{
		if (m_profile != null && mission != string.Empty)
		{
			ProfileTable table = m_profile.GetStatsForMission(mission);

			return table.GetBoolProfileValue("ArtifactCollected");
		}

		return false;
	}

	public void IncreaseTokensCollectedForMission(string mission, ItemKing.Item itemType)
	{
		string val = string.Empty;

		// Any item other than WeaponToken counts as a gear token.
		if (itemType == ItemKing.Item.WeaponToken)
		{
			val = "TotalWeaponTokens";
		}
		else // ItemKing.Item.GearToken
		{
			val = "TotalGearTokens";
		}

		if (m_profile != null && mission != string.Empty)
		{
			ProfileTable profile = m_profile.GetStatsForMission(mission);

			profile.IncrementProfileValue(val);
		}
	}

	public void IncreaseJobsCompletedForMission(string mission)
	{
		if (m_profile != null && mission != string.Empty)
		{
			ProfileTable profile = m_profile.GetStatsForMission(mission);

			profile.IncrementProfileValue("JobsCompleted");
		}
	}

	public int GetWeaponTokensCollectForMission(string mission)
	{
		if (m_profile != null && mission != string.Empty)
		{
			ProfileTable table = m_profile.GetStatsForMission(mission);

			return table.GetIntProfileValue("TotalWeaponTokens", 0);
		}

		return 0;
	}

	public int GetJobsCompletedForMission(string mission)
	{
		if (m_profile != null && mission != string.Empty)
		{
			ProfileTable table = m_profile.GetStatsForMission(mission);

			return table.GetIntProfileValue("JobsCompleted", 0);
		}

		return 0;
	}


	public int GetGearTokensCollectForMission(string mission)
	{
		if (m_profile != null && mission != string.Empty)
		{
			ProfileTable table = m_profile.GetStatsForMission(mission);

			return table.GetIntProfileValue("TotalGearTokens", 0);
		}

		return 0;
	}

	/// <summary>
	/// Counts individual completion flags for indexes from 0 up to the mission database's objective
	/// count; flags past that count are ignored.
	/// </summary>
	public int GetNumberOfObjectivesCompleted(string mission, PlayerScoreTracking.ObjectiveType objectiveType)
	{
		int numObjectives = 0;
		if (m_profile != null)
		{
            ProfileTable profile = m_profile.GetStatsForMission(mission);
            int numObjectivesForMission = MissionDatabase.GetNumberOfObjectives(mission, objectiveType);
			for (int i = 0; i < numObjectivesForMission; ++i)
			{
				bool objectiveComplete = profile.GetBoolProfileValue(ProfileKeys.BuildIndividualObjectiveCompleteKey(objectiveType, i));
				if (objectiveComplete)
					++numObjectives;
			}
		}

		return numObjectives;
	}

	/// <summary>
	/// Calls GetStatsForMission for every mission in the database, which adds an empty table to the
	/// profile for each mission not seen before.
	/// </summary>
	public bool GetAnyMissionAttempted()
	{
		if (m_profile != null)
		{
			foreach (MissionDB.MissionData md in MissionDatabase.Missions())
			{
				ProfileTable profile = m_profile.GetStatsForMission(md.m_missionName);

				if (profile.GetIntProfileValue("Attempts", 0) > 0)
				{
					return true;
				}
			}
		}

		return false;
	}

	public void SetHeardFirstArtifactVO(string location)
	{
		if (m_profile != null)
		{
			// The key is built per location, so each location keeps its own flag.
			m_profile.PlayerStats.SetProfileValue(ProfileKeys.BuildHeardFirstArtifactVO(location), true);
		}
	}

	public bool GetHeardFirstArtifactVO(string location)
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetBoolProfileValue(ProfileKeys.BuildHeardFirstArtifactVO(location));
		}

		return false;
	}

	public void SetSeenVaultDoorOpen()
	{
		if (m_profile != null)
		{
			m_profile.PlayerStats.SetProfileValue("SeenVaultDoorOpen", true);
		}
	}

	public bool GetSeenVaultDoorOpen()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetBoolProfileValue("SeenVaultDoorOpen");
		}

		return false;
	}

	/// <summary>
	/// Stores false, so GetFirstTimeInSafeHouse returns true only until this is called; without a
	/// profile it always reads as the first time.
	/// </summary>
	public void SetFirstTimeInSafeHouse()
	{
		if (m_profile != null)
		{
			m_profile.PlayerStats.SetProfileValue("FirstTimeInSafeHouse", false);
		}
	}

	public bool GetFirstTimeInSafeHouse()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetBoolProfileValue("FirstTimeInSafeHouse", true);
		}

		return true;
	}

	/// <summary>
	/// Same pattern as the safehouse flag, under its own key.
	/// </summary>
	public void SetFirstTimeMissionSelect()
	{
		if (m_profile != null)
		{
			m_profile.PlayerStats.SetProfileValue("FirstTimeMissionSelected", false);
		}
	}

	public bool GetFirstTimeMissionSelect()
	{
		if (m_profile != null)
		{
			return m_profile.PlayerStats.GetBoolProfileValue("FirstTimeMissionSelected", true);
		}

		return true;
	}
}
