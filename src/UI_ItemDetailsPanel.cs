/*
 * Fills an item detail panel with the item's icon, name, description, playstyle highlight, upgrade
 * and price state, and a packed list of stat rows. Init supplies the PlayerStats and allows
 * drawing, while SetItemToDisplay stores the item and redraws only once Init has run, so the two
 * calls may come in either order. Each redraw first wipes the panel in ClearDisplay and then
 * rebuilds it in ShowCurrentItemDetails from PlayerStats and ItemKing data. The locked and
 * upgrade-prompt state left by the last redraw is read back through ShowUpgradePrompt and
 * HideUpgradeIconsIfItemLocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ItemDetailsPanel : MonoBehaviour {

	public Text m_itemName;
	public Text m_itemDescription;
	public Image m_itemIcon;
	public Image m_itemDetailsBoxOverlay;
	public GameObject m_assaultItemHighlight;
	public GameObject m_tacticalItemHighlight;
	public Text m_itemPlayStyleText;

	public GameObject[] m_upgradePromptObjects;
	public Image m_upgradePromptLocked;
	public Image m_upgradedStatIcon;
	public Sprite[] m_upgradeIconSprites;

	public UI_ItemStatDisplay[] m_itemStatDisplays;

	public GameObject m_upgradePromptText;
	public Text m_priceText;

	/// <summary>
	/// Guards every redraw, because m_playerStats is dereferenced in ShowCurrentItemDetails and is
	/// only assigned by Init.
	/// </summary>
	private bool m_initialised;
	private ItemKing.Item m_currentItemType;
	private PlayerStats m_playerStats;

	public bool ShowUpgradePrompt
	{
		get {
			return m_wantToShowUpgradePrompt;
		}
	}

	public GameObject[] m_disableObjects;
	public GameObject m_hackEffect;
	/// <summary>
	/// Rewritten on each redraw; HideUpgradeIconsIfItemLocked reads whatever the last redraw left
	/// here.
	/// </summary>
	private bool m_currentItemLocked;
	/// <summary>
	/// ClearDisplay resets this to false, and ShowCurrentItemDetails sets it to true only when an
	/// upgrade is available.
	/// </summary>
	private bool m_wantToShowUpgradePrompt;
	
	public void Init(PlayerStats playerStats)
	{
		m_playerStats = playerStats;
		m_initialised = true;
		// This relies on the default enum value being Empty; an item set before Init is drawn only
		// if it is not Empty.
		if (m_currentItemType != ItemKing.Item.Empty)
		{
			ShowCurrentItemDetails();
		}
	}

	/// <summary>
	/// Before Init the item is only stored, and Init draws it later if it is not Empty.
	/// </summary>
	public void SetItemToDisplay(ItemKing.Item itemType)
	{
		m_currentItemType = itemType;
		if (m_initialised)
		{
			ShowCurrentItemDetails();
		}
	}

	private void ShowCurrentItemDetails()
	{
		ClearDisplay();

		if (m_itemIcon != null)
		{
			m_itemIcon.sprite = ItemKing.GetSprite(m_currentItemType, ItemKing.ItemSpriteType.Armoury);
		}

		// The item ends up in exactly one of four states: locked; unlocked with an upgrade
		// available; unlocked, already upgraded and with no upgrade available; or unlocked with
		// neither. UpgradeAvailable is checked first, so an upgraded item that can still be
		// upgraded counts as upgradeable and itemIsUpgraded stays false.
		m_currentItemLocked = false;
		bool canUpgradeItem = false;
		bool itemIsUpgraded = false;
		if (m_playerStats.IsItemUnlocked(m_currentItemType))
		{
			if (m_playerStats.UpgradeAvailable(m_currentItemType))
			{
				canUpgradeItem = true;
			}
			else if (m_playerStats.IsItemUpgraded(m_currentItemType))
			{
				itemIsUpgraded = true;
			}
		}
		else
		{
			m_currentItemLocked = true;
		}

		LocalisationSystem.SetUIText(m_itemName, ItemKing.GetLocalisedName(m_currentItemType));

		foreach (GameObject upgradePromptObject in m_upgradePromptObjects)
		{
			upgradePromptObject.SetActive(canUpgradeItem);
		}

		// The locked prompt shows for every item that is neither upgradeable nor upgraded, which
		// includes locked items and unlocked items with no upgrades.
		m_upgradePromptLocked.gameObject.SetActive(canUpgradeItem == false && itemIsUpgraded == false);

		ItemUnlockData unlockData = ItemKing.GetUnlockDataForItem(m_currentItemType);
		// Default-constructed tier data is kept when neither branch below picks a tier, and the
		// price text is then taken from it.
		ItemUnlockData.UpgradeTierData upgradeTierData = new ItemUnlockData.UpgradeTierData();

		// The price is visible only for purchased items, whatever tier data is chosen.
		m_priceText.gameObject.SetActive(m_playerStats.IsItemPurchased(m_currentItemType));

		if (canUpgradeItem && itemIsUpgraded == false)
		{
			m_wantToShowUpgradePrompt = true;
			m_upgradePromptText.SetActive(true);

			// The price shown is for the next tier, so an item at tier 1 shows the credits for
			// tier 2.
			upgradeTierData = unlockData.GetUpgradeTierDataForTier(m_playerStats.GetCurrentUpgradeTierForItem(m_currentItemType) + 1);
		}
		if (canUpgradeItem == false && itemIsUpgraded)
		{
			// A fully upgraded item reads its current tier only to find which upgrade category
			// icon to show.
			upgradeTierData = unlockData.GetUpgradeTierDataForTier(m_playerStats.GetCurrentUpgradeTierForItem(m_currentItemType));

			ItemKing.UpgradeCategory upgradeCategory = upgradeTierData.GetUpgradeCategory();
			SetUpgradeIcon(upgradeCategory);
		}

		// "N0" formats with group separators and no decimals, so 12500 shows as "12,500" under an
		// English culture.
		m_priceText.text = upgradeTierData.GetCreditsRequired().ToString("N0");

		// ClearDisplay does not touch these objects or the hack effect, so they are set here on
		// every redraw.
		foreach(GameObject disableObject in m_disableObjects) {
			disableObject.SetActive(!m_currentItemLocked);
		}
		m_hackEffect.SetActive(m_currentItemLocked);

		// A playstyle other than Assault or Tactical leaves both highlights off, the playstyle
		// text empty and the overlay colour unchanged.
		ItemKing.ItemPlaystyle playstyle = ItemKing.GetItemPlaystyle(m_currentItemType);
		if (playstyle == ItemKing.ItemPlaystyle.Assault)
		{
			m_assaultItemHighlight.SetActive(true);
			m_tacticalItemHighlight.SetActive(false);
			if (m_itemDetailsBoxOverlay != null)
			{
				m_itemDetailsBoxOverlay.color = HUDIndividual.m_assaultColor;
			}			
			LocalisationSystem.SetUIText(m_itemPlayStyleText, LocalisationID.ITEMTYPE_ASSAULT);
		}
		else if (playstyle == ItemKing.ItemPlaystyle.Tactical)
		{
			m_tacticalItemHighlight.SetActive(true);
			m_assaultItemHighlight.SetActive(false);
			if (m_itemDetailsBoxOverlay != null)
			{
				m_itemDetailsBoxOverlay.color = HUDIndividual.m_tacticalColor;
			}			
			LocalisationSystem.SetUIText(m_itemPlayStyleText, LocalisationID.ITEMTYPE_TACTICAL);
		}

		// A locked item shows the tier needed to unlock it in place of its description.
		if (m_currentItemLocked) {
			PlayerScoreTracking.Tier unlockTier = ItemKing.GetUnlockTier(m_currentItemType);
			LocalisationSystem.SetUIText(m_itemDescription, PlayerScoreTracking.GetTierUnlockString(unlockTier));
		} else {
			LocalisationSystem.SetUIText(m_itemDescription, ItemKing.GetDescription(m_currentItemType));
		}

		TuneableItemValues baseItemValues = ItemKing.GetBaseTuneableItemValues(m_currentItemType);
		TuneableItemValues upgradeItemValues = ItemKing.GetUpgradeTuneableItemValues(m_currentItemType);

		// currentStat advances only when DisplayStat filled a row, so missing stats leave no gaps.
		// For example, if only Damage and RateOfFire have values, they fill rows 0 and 1. Radius
		// comes last, so its result is not needed.
		int currentStat = 0;		
		if (DisplayStat(currentStat, m_currentItemLocked, itemIsUpgraded, baseItemValues.m_itemUIStatsData.Damage, upgradeItemValues.m_itemUIStatsData.Damage, LocalisationID.UPGRADENAME_DAMAGE))
		{
			currentStat++;
		}
		if (DisplayStat(currentStat, m_currentItemLocked, itemIsUpgraded, baseItemValues.m_itemUIStatsData.StunTime, upgradeItemValues.m_itemUIStatsData.StunTime, LocalisationID.STATNAME_STUNTIME))
		{
			currentStat++;
		}
		if (DisplayStat(currentStat, m_currentItemLocked, itemIsUpgraded, baseItemValues.m_itemUIStatsData.RateOfFire, upgradeItemValues.m_itemUIStatsData.RateOfFire, LocalisationID.STATNAME_RATEOFFIRE))
		{
			currentStat++;
		}
		if (DisplayStat(currentStat, m_currentItemLocked, itemIsUpgraded, baseItemValues.m_itemUIStatsData.Range, upgradeItemValues.m_itemUIStatsData.Range, LocalisationID.UPGRADENAME_RANGE))
		{
			currentStat++;
		}
		if (DisplayStat(currentStat, m_currentItemLocked, itemIsUpgraded, baseItemValues.m_itemUIStatsData.Accuracy, upgradeItemValues.m_itemUIStatsData.Accuracy, LocalisationID.STATNAME_ACCURACY))
		{
			currentStat++;
		}
		if (DisplayStat(currentStat, m_currentItemLocked, itemIsUpgraded, baseItemValues.m_itemUIStatsData.MagazineSize, upgradeItemValues.m_itemUIStatsData.MagazineSize, LocalisationID.STATNAME_MAGAZINESIZE))
		{
			currentStat++;
		}
		if (DisplayStat(currentStat, m_currentItemLocked, itemIsUpgraded, baseItemValues.m_itemUIStatsData.Ammo, upgradeItemValues.m_itemUIStatsData.Ammo, LocalisationID.UPGRADENAME_AMMO))
		{
			currentStat++;
		}
		DisplayStat(currentStat, m_currentItemLocked, itemIsUpgraded, baseItemValues.m_itemUIStatsData.Radius, upgradeItemValues.m_itemUIStatsData.Radius, LocalisationID.UPGRADENAME_RADIUS);
	}

	/// <summary>
	/// For unlocked items the icons are left exactly as they are, not re-shown.
	/// </summary>
	public void HideUpgradeIconsIfItemLocked(Image[] icons)
	{
		if (m_currentItemLocked == true)
		{
			foreach (Image image in icons)
			{
				image.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// The sprite is found by comparing sprite names with the path string from ItemKing. If none
	/// match, the icon keeps its previous sprite but is still enabled.
	/// </summary>
	private void SetUpgradeIcon(ItemKing.UpgradeCategory upgradeCategory)
	{
		string imagePath = ItemKing.GetUpgradeImage(upgradeCategory);

		foreach (Sprite s in m_upgradeIconSprites)
		{
			if (s.name.Equals(imagePath))
			{			
				if (m_upgradedStatIcon != null)
				{
					m_upgradedStatIcon.sprite = s;
				}
				break;
			}
		}

		if (m_upgradedStatIcon != null)
		{
			m_upgradedStatIcon.enabled = true;
		}
	}
	
	/// <summary>
	/// An upgraded item whose upgrade value is present shows the base and upgraded pair. Otherwise
	/// the base value is used, and it shows as 0 while the item is locked. The method returns false
	/// when there is no value or no free row, and the caller then keeps the same row index.
	/// </summary>
	private bool DisplayStat(int statIndex, bool locked, bool upgraded, int? baseValue, int? upgradeValue, LocalisationID statName)
	{
		if (upgraded && upgradeValue.HasValue)
		{
			// More stats than configured rows are logged and dropped, not written past the array.
			if (statIndex >= m_itemStatDisplays.Length)
			{
				Debug.LogError("Too many stats to display for item. Skipping later stats", this);
				return false;
			}
			m_itemStatDisplays[statIndex].SetStatValue(statName, baseValue.Value, upgradeValue.Value);
			return true;
		}
		else if (baseValue.HasValue)
		{
			if (statIndex >= m_itemStatDisplays.Length)
			{
				Debug.LogError("Too many stats to display for item. Skipping later stats", this);
				return false;
			}

			m_itemStatDisplays[statIndex].SetStatValue(statName, locked ? 0 : baseValue.Value);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Wipes everything that ShowCurrentItemDetails may only set conditionally, so no state from
	/// the previously shown item survives.
	/// </summary>
	private void ClearDisplay()
	{
		m_itemName.text = string.Empty;
		m_itemDescription.text = string.Empty;
		m_wantToShowUpgradePrompt = false;

		if (m_upgradedStatIcon != null)
		{
			m_upgradedStatIcon.enabled = false;
		}

		foreach (GameObject upgradePromptObject in m_upgradePromptObjects)
		{
			upgradePromptObject.SetActive(false);
		}
		m_upgradePromptLocked.gameObject.SetActive(false);
		m_priceText.gameObject.SetActive(false);
		m_upgradePromptText.SetActive(false);
		m_assaultItemHighlight.SetActive(false);
		m_tacticalItemHighlight.SetActive(false);
		m_itemPlayStyleText.text = string.Empty;
		
		for (int i = 0; i < m_itemStatDisplays.Length; ++i)
		{
			m_itemStatDisplays[i].Clear();
		}
	}
}
