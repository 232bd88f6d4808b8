/*
 * Holds an item's unlock rules, which are fixed at construction: the score tier, a prerequisite
 * item and an array of per-upgrade-tier data indexed by tier number.
 */
using UnityEngine;


public class ItemUnlockData {

	//the tier to unlock this item at
	private PlayerScoreTracking.Tier m_unlockTier;

	private ItemKing.Item m_requiredUnlockedItem;
	
	private UpgradeTierData[] m_upgradeTierData;
	
	public ItemUnlockData(PlayerScoreTracking.Tier unlockTier, ItemKing.Item requiredUnlockedItem, UpgradeTierData[] upgradeTierData)
	{
		m_unlockTier = unlockTier;
		m_requiredUnlockedItem = requiredUnlockedItem;
		m_upgradeTierData = upgradeTierData;
	}

	public PlayerScoreTracking.Tier UnlockTier
	{
		get { return m_unlockTier; }
	}

	public ItemKing.Item RequiredUnlockedItem
	{
		get { return m_requiredUnlockedItem; }
	}

	public UpgradeTierData GetUpgradeTierDataForTier(int tier)
	{
		// An out-of-range tier logs an error and returns a default struct, whose GetValid is false
		// and whose counts are zero.
		if (tier < m_upgradeTierData.Length)
		{
			return m_upgradeTierData[tier];
		}

		Debug.LogError("Trying to access non existent tier data in ItemUnlockData");
		return new UpgradeTierData();
	}

	/// <summary>
	/// Only tiers 0 and 1 can report true; any higher tier returns false without reading the array.
	/// </summary>
	public bool CanBeUpgradedToTier(int tier){

		if(tier <= 1)
		return m_upgradeTierData[tier].GetValid();

		else
		return false;

	}

	/// <summary>
	/// Credits, spawn amount, three upgrade categories and a validity flag for one upgrade tier.
	/// The constructor marks a tier valid unless told otherwise, but default(UpgradeTierData) is
	/// invalid.
	/// </summary>
	public struct UpgradeTierData
	{
	
		private int creditsRequired;
		private int spawnAmount;
		private bool isValid;
		private ItemKing.UpgradeCategory upgradeCategory;
		private ItemKing.UpgradeCategory upgradeCategory1;
		private ItemKing.UpgradeCategory upgradeCategory2;

		public UpgradeTierData(int creditsRequired, int spawnNumber, ItemKing.UpgradeCategory upgradeCategory, ItemKing.UpgradeCategory upgradeCategory1, ItemKing.UpgradeCategory upgradeCategory2, bool valid = true) 
		{
			this.creditsRequired = creditsRequired;
			spawnAmount = spawnNumber;
			isValid = valid;

			this.upgradeCategory = upgradeCategory;
			this.upgradeCategory1 = upgradeCategory1;
			this.upgradeCategory2 = upgradeCategory2;
		
		}
		
		public int GetCreditsRequired()
		{
			return creditsRequired;
		}
		public int GetSpawnAmount()
		{
			return spawnAmount;
		}

		public bool GetValid()
		{
			return isValid;
		}

		public ItemKing.UpgradeCategory GetUpgradeCategory()
		{
			return upgradeCategory;
		}
		public ItemKing.UpgradeCategory GetUpgradeCategory1()
		{
			return upgradeCategory1;
		}
		public ItemKing.UpgradeCategory GetUpgradeCategory2()
		{
			return upgradeCategory2;
		}
	}

}
