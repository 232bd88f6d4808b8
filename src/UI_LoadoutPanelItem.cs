/*
 * Draws one loadout slot's icon, upgraded badge and overlay colour. Assault items get the assault
 * colour, and every other playstyle, None included, gets the tactical colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_LoadoutPanelItem : MonoBehaviour
{
	public Image m_itemIcon;
	public Image m_upgradedIcon;

	public Image m_itemDetailsBoxOverlays;

	public void DisplayItemDetails(ItemKing.Item item, int currentUpgradeTier, Color color)
	{
		m_itemIcon.sprite = ItemKing.GetSprite(item, ItemKing.ItemSpriteType.Armoury);
		m_upgradedIcon.gameObject.SetActive(currentUpgradeTier > 0);
		if (ItemKing.GetItemPlaystyle(item) == ItemKing.ItemPlaystyle.Assault)
		{
			m_itemDetailsBoxOverlays.color = HUDIndividual.m_assaultColor;
		}
		else
		{
			m_itemDetailsBoxOverlays.color = HUDIndividual.m_tacticalColor;
		}

		// The icon is tinted with the caller's colour; the loadout panel passes white.
		m_itemIcon.color = color;
	}
}
