/*
 * Draws one item cell of the selection grid from the flags it is given. It shares one Armoury
 * sprite across the item, purchasable and locked icons, so exactly one of them shows the item. An
 * unlocked, purchased item shows the item icon, a locked one shows the lock, and an unlocked,
 * unpurchased one shows the purchasable icon. The new badge appears only for unlocked items, and
 * the upgraded badge for any tier above 0. The item's playstyle picks which highlight is on and
 * the colour of the details overlay.
 */
using MathsHelpers;
using UnityEngine;
using UnityEngine.UI;

public class UI_ItemSelectPanelItem : MonoBehaviour
{
	public Image m_itemIcon;
	public Image m_lockedIcon;
	public Image m_newIcon;
	public Image m_PurchaseableIcon;
	public Image m_upgradedIcon;

	public Image m_itemDetailsBoxOverlay;
	public Image m_assaultItemHighlight;
	public Image m_tacticalItemHighlight;

	public Text m_itemName;
	public Text m_unlockRankText;
	public Text m_purchasePriceText;

	public GameObject m_Darken;

	public void DisplayItemDetails(ItemKing.Item item, bool unlocked, bool newItem, bool purchased, int currentUpgradeTier)
	{
		Image primaryImage = m_itemIcon;
		
		// primaryImage is m_itemIcon, so this chain gives the three icons the same sprite.
		m_itemIcon.sprite = m_PurchaseableIcon.sprite = m_lockedIcon.sprite
			= primaryImage.sprite
			= ItemKing.GetSprite(item,ItemKing.ItemSpriteType.Armoury);

		m_itemIcon.gameObject.SetActive(unlocked && purchased);
		m_lockedIcon.gameObject.SetActive(!unlocked);
		m_PurchaseableIcon.gameObject.SetActive(unlocked && !purchased);

		m_newIcon.gameObject.SetActive(unlocked && newItem);
		m_upgradedIcon.gameObject.SetActive(currentUpgradeTier>0);

		LocalisationSystem.SetUIText(m_itemName,ItemKing.GetLocalisedName(item));

		// Shows the tier's enum value plus one, so a tier whose value is 0 displays as "1".
		m_unlockRankText.text = ((int)ItemKing.GetUnlockTier(item) + 1).ToString();

		// For Empty the price text is not written, so whatever the cell showed before stays.
		if (item != ItemKing.Item.Empty)
		{
			// The price is the credits for the current upgrade tier, formatted "N0": group
			// separators and no decimal places.
			m_purchasePriceText.text = ItemKing.GetUnlockDataForItem(item).GetUpgradeTierDataForTier(currentUpgradeTier).GetCreditsRequired().ToString("N0");
		}

		ItemKing.ItemPlaystyle itemPlaystyle = ItemKing.GetItemPlaystyle(item);

		// Playstyles other than these three leave the highlights and overlay colour as they were.
		switch(itemPlaystyle)
		{
			case ItemKing.ItemPlaystyle.Assault:
				m_assaultItemHighlight.gameObject.SetActive(true);
				m_tacticalItemHighlight.gameObject.SetActive(false);
				m_itemDetailsBoxOverlay.color = HUDIndividual.m_assaultColor;
				break;
			case ItemKing.ItemPlaystyle.Tactical:
				m_assaultItemHighlight.gameObject.SetActive(false);
				m_tacticalItemHighlight.gameObject.SetActive(true);
				m_itemDetailsBoxOverlay.color = HUDIndividual.m_tacticalColor;
				break;
			case ItemKing.ItemPlaystyle.None:
				m_assaultItemHighlight.gameObject.SetActive(false);
				m_tacticalItemHighlight.gameObject.SetActive(false);
				m_itemDetailsBoxOverlay.color = Color.white;
				break;
		}

	}
}
