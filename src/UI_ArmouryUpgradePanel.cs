/*
 * Shows one upgrade tier of an armoury item and handles the buy prompt for it. Show takes the
 * item, the tier and the player, and reads the tier's three upgrade categories. From them it fills
 * the name, the joined description, the cost, the icons, the playstyle highlight and three stat
 * displays. A tier whose categories are all empty is shown as the previous tier, already bought
 * and dimmed. Show also stores the item and player that Update reads each frame for back and
 * accept input, so Show must run before the panel updates.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UI_ArmouryUpgradePanel : Selectable
{
    public Text m_upgradeCost;
    public Text m_upgradeName;
    public Text m_upgradeDescription;
    public Image m_itemIcon;
    public Image m_itemDetailsBoxOverlay;
    public GameObject m_assaultItemHighlight;
    public GameObject m_tacticalItemHighlight;
    /// <summary>
    /// Indexed by category slot in Show, so it needs at least three entries, one per upgrade
    /// category.
    /// </summary>
    public UI_ItemStatDisplay[] m_upgradeStatDisplays;
    /// <summary>
    /// Searched by exact sprite name in FindSpriteForIconImage, and must hold a sprite named
    /// Upgrade_None for empty slots.
    /// </summary>
    public Sprite[] m_iconSprites;
    public UI_ArmouryScreenController m_armouryScreenController;
    public UI_TextFlash[] m_creditsHeaderTextFlash;
    /// <summary>
    /// Matched by index to the three categories; if this array is empty the icon step is skipped,
    /// otherwise three icons and three frames are read.
    /// </summary>
    public Image[] m_upgradeIcons;
    public Image[] m_upgradeIconsFrames;
    public Image[] m_itemDetailsPanelUpgradeIcons;

    /// <summary>
    /// Set by Show and read every frame by Update for input and credits.
    /// </summary>
    UserManager.Player m_player;
    /// <summary>
    /// Item from the last Show call; Update prices its next tier from this.
    /// </summary>
    ItemKing.Item m_slotItem;

    public GameObject[] m_upgradedDisableObjects;
    /// <summary>
    /// These texts, and the images below, drop to 0.15 alpha for an upgraded tier and go back to 1
    /// otherwise; their RGB is kept.
    /// </summary>
    public Text[] m_upgradedAlphaTexts;
    public Image[] m_upgradedAlphaImages;

    public void Show(ItemKing.Item slotItem, int upgradeTier, UserManager.Player activatingPlayer)
    {
        m_slotItem = slotItem;

        ItemUnlockData unlockData = ItemKing.GetUnlockDataForItem(slotItem);
        ItemUnlockData.UpgradeTierData tierData = unlockData.GetUpgradeTierDataForTier(upgradeTier);

        ItemKing.UpgradeCategory[] upgradeCategories = new ItemKing.UpgradeCategory[] {
            tierData.GetUpgradeCategory(), 
            tierData.GetUpgradeCategory1(), 
            tierData.GetUpgradeCategory2()
        };

        // A tier counts as upgraded only when all three categories are empty, so {Damage, empty,
        // empty} is not upgraded and {empty, empty, empty} is.
        bool isUpgraded = true;
        for(int i = 0; i < upgradeCategories.Length; i++) { if(upgradeCategories[i] != ItemKing.UpgradeCategory.empty) { isUpgraded = false; } }

        // If the tier is already upgraded, use the tier data from the previous tier and override the description box upgraded states 
        if (isUpgraded)
        {
            tierData = unlockData.GetUpgradeTierDataForTier(upgradeTier - 1); // Get the previous upgrade because we're viewing an upgraded state of it
            // The categories are rebuilt so the name, icons and stats below describe the previous
            // tier, while isUpgraded stays true to dim them.
            upgradeCategories = new ItemKing.UpgradeCategory[] {
                tierData.GetUpgradeCategory(), 
                tierData.GetUpgradeCategory1(), 
                tierData.GetUpgradeCategory2()
            };
        }

        foreach(GameObject go in m_upgradedDisableObjects) { go.SetActive(!isUpgraded); }
        float upgradedAlpha = 0.15f;
        foreach(Text text in m_upgradedAlphaTexts) 
        { 
            // A new Color is built because Graphic.color is a struct property whose alpha can't be
            // set in place.
            Color c = new Color(text.color.r, text.color.g, text.color.b, isUpgraded ? upgradedAlpha : 1);
            text.color = c;
        }
        foreach (Image image in m_upgradedAlphaImages) 
        { 
            Color c = new Color(image.color.r, image.color.g, image.color.b, isUpgraded ? upgradedAlpha : 1);
            image.color = c;
        }

        // The name comes from the first category only.
        LocalisationSystem.SetUIText(m_upgradeName, ItemKing.GetUpgradeName(upgradeCategories[0]));
        // The first description is always used, and later ones are added after " - " only when
        // non-empty, so Damage plus Range gives "damage text - range text".
        string upgradeValuesDesc = LocalisationSystem.GetText(ItemKing.GetUpgradeDescription(upgradeCategories[0]));

        for (int i = 1; i < upgradeCategories.Length; i++)
        {
            if (upgradeCategories[i] != ItemKing.UpgradeCategory.empty)
            {
                upgradeValuesDesc += " - " + LocalisationSystem.GetText(ItemKing.GetUpgradeDescription(upgradeCategories[i]));
            }
        }

        // Only this Text is null-checked, so a panel can leave the description field unset.
        if (m_upgradeDescription != null) { m_upgradeDescription.text = upgradeValuesDesc; }

        // N0 adds group separators and drops decimals, so 12500 becomes 12,500 under an English
        // culture; for an upgraded view this is the previous tier's price.
        m_upgradeCost.text = tierData.GetCreditsRequired().ToString("N0");
        
        UpdateUpgradeIcons(m_upgradeIcons, m_upgradeIconsFrames, upgradeCategories, isUpgraded);
        
        m_itemIcon.sprite = ItemKing.GetSprite(slotItem, ItemKing.ItemSpriteType.Armoury);

        // Only Assault and Tactical change the highlights and overlay colour; any other playstyle
        // keeps whatever the last Show set.
        ItemKing.ItemPlaystyle weaponPlaystyle = ItemKing.GetItemPlaystyle(slotItem);
        if (weaponPlaystyle == ItemKing.ItemPlaystyle.Assault)
        {
            m_assaultItemHighlight.SetActive(true);
            m_tacticalItemHighlight.SetActive(false); 
            m_itemDetailsBoxOverlay.color = HUDIndividual.m_assaultColor;
        }
        else if(weaponPlaystyle == ItemKing.ItemPlaystyle.Tactical)
        {
            m_assaultItemHighlight.SetActive(false);
            m_tacticalItemHighlight.SetActive(true);
            m_itemDetailsBoxOverlay.color = HUDIndividual.m_tacticalColor;
        }
        
        m_player = activatingPlayer;

        // Assign the correct value to each stat
        for(int i = 0; i < upgradeCategories.Length; i++)
        {
            // Stat display i follows category slot i; empty slots clear their display in
            // setStatDisplay.
            setStatDisplay(upgradeCategories[i], m_upgradeStatDisplays[i], slotItem);
        }
    }

    /// <summary>
    /// Sets each slot's icon sprite and frame alpha, using the Upgrade_None sprite for empty
    /// categories. If no sprite is found, that slot's icon and frame stay unchanged. Icons are
    /// switched on but never off here, and frames go to 0.15 alpha when upgraded.
    /// </summary>
    private void UpdateUpgradeIcons(Image[] upgradeIcons, Image[] upgradeIconsFrames, ItemKing.UpgradeCategory[] upgradeCategories, bool upgraded = false)
    {
        if(upgradeIcons.Length > 0)
        {
            for (int i = 0; i < upgradeCategories.Length; i++)
            {
                string upgradeImage = ItemKing.GetUpgradeImage(upgradeCategories[i]);

                Sprite upgradeSprite = null;
                if (upgradeCategories[i] != ItemKing.UpgradeCategory.empty)
                {
                    upgradeSprite = FindSpriteForIconImage(upgradeImage);
                }
                else
                {
                    upgradeSprite = FindSpriteForIconImage("Upgrade_None");
                    upgradeImage = string.Empty;
                }

                if (upgradeSprite != null)
                {
                    if (upgradeIcons[i] != null)
                    {
                        upgradeIcons[i].gameObject.SetActive(true);
                        upgradeIcons[i].sprite = upgradeSprite;
                    }
                    if (upgradeIconsFrames[i] != null)
                    {
                        upgradeIconsFrames[i].color = new Color(upgradeIconsFrames[i].color.r, upgradeIconsFrames[i].color.g, upgradeIconsFrames[i].color.b, upgraded? 0.15f : 1);
                    } 
                } 
            } 
        } 
    }

    /// <summary>
    /// Fills one stat display with the item's base and upgraded values for the stat the category
    /// affects. If either tuning set lacks that stat, an error is logged and the display keeps its
    /// old contents. Categories with no case below leave it untouched, and an empty category clears
    /// it to an empty label and 0.
    /// </summary>
    private void setStatDisplay(ItemKing.UpgradeCategory category, UI_ItemStatDisplay upgradeStateDisplay, ItemKing.Item slotItem)
    {
        if (category != ItemKing.UpgradeCategory.empty)
        {
            TuneableItemValues baseStats = ItemKing.GetBaseTuneableItemValues(slotItem);
            TuneableItemValues upgradeStats = ItemKing.GetUpgradeTuneableItemValues(slotItem);

            switch (category)
            {
                case ItemKing.UpgradeCategory.Ammo:
                {
                    // Ammo uses the Ammo stat and falls back to magazine size, and each needs both
                    // the base and the upgrade value.
                    if (baseStats.m_itemUIStatsData.Ammo.HasValue && upgradeStats.m_itemUIStatsData.Ammo.HasValue)
                    {
                        upgradeStateDisplay.SetStatValue(LocalisationID.UPGRADENAME_AMMO, baseStats.m_itemUIStatsData.Ammo.Value, upgradeStats.m_itemUIStatsData.Ammo.Value);
                    }
                    else if (baseStats.m_itemUIStatsData.MagazineSize.HasValue && upgradeStats.m_itemUIStatsData.MagazineSize.HasValue)
                    {
                        upgradeStateDisplay.SetStatValue(LocalisationID.STATNAME_MAGAZINESIZE, baseStats.m_itemUIStatsData.MagazineSize.Value, upgradeStats.m_itemUIStatsData.MagazineSize.Value);
                    }
                    else
                    {
                        Debug.LogError("Item has an Ammo upgrade but doesn't have stats for Ammo or Magazine Size in it's base and upgrade tuning data: " + slotItem.ToString(), this);
                    }

                    break;
                }
                case ItemKing.UpgradeCategory.Damage:
                {
                    if (baseStats.m_itemUIStatsData.Damage.HasValue && upgradeStats.m_itemUIStatsData.Damage.HasValue)
                    {
                        upgradeStateDisplay.SetStatValue(LocalisationID.UPGRADENAME_DAMAGE, baseStats.m_itemUIStatsData.Damage.Value, upgradeStats.m_itemUIStatsData.Damage.Value);
                    }
                    else
                    {
                        Debug.LogError("Item has a Damage upgrade but doesn't have stats for Damage in it's base and upgrade tuning data: " + slotItem.ToString(), this);
                    }
                    break;
                }

                case ItemKing.UpgradeCategory.Radius:
                {
                    if (baseStats.m_itemUIStatsData.Radius.HasValue && upgradeStats.m_itemUIStatsData.Radius.HasValue)
                    {
                        upgradeStateDisplay.SetStatValue(LocalisationID.UPGRADENAME_RADIUS, baseStats.m_itemUIStatsData.Radius.Value, upgradeStats.m_itemUIStatsData.Radius.Value);
                    }
                    else
                    {
                        Debug.LogError("Item has a Radius upgrade but doesn't have stats for Radius in it's base and upgrade tuning data: " + slotItem.ToString(), this);
                    }
                    break;
                }
                case ItemKing.UpgradeCategory.Range:
                {
                    if (baseStats.m_itemUIStatsData.Range.HasValue && upgradeStats.m_itemUIStatsData.Range.HasValue)
                    {
                        upgradeStateDisplay.SetStatValue(LocalisationID.UPGRADENAME_RANGE, baseStats.m_itemUIStatsData.Range.Value, upgradeStats.m_itemUIStatsData.Range.Value);
                    }
                    else
                    {
                        Debug.LogError("Item has a Range upgrade but doesn't have stats for Range in it's base and upgrade tuning data: " + slotItem.ToString(), this);
                    }
                    break;
                }
                // Both categories are shown as a change in accuracy.
                case ItemKing.UpgradeCategory.BulletSpread:
                case ItemKing.UpgradeCategory.Stability:
                {
                    if (baseStats.m_itemUIStatsData.Accuracy.HasValue && upgradeStats.m_itemUIStatsData.Accuracy.HasValue)
                    {
                        upgradeStateDisplay.SetStatValue(LocalisationID.STATNAME_ACCURACY, baseStats.m_itemUIStatsData.Accuracy.Value, upgradeStats.m_itemUIStatsData.Accuracy.Value);
                    }
                    else
                    {
                        Debug.LogError("Item has an Accuracy upgrade but doesn't have stats for Accuracy in it's base and upgrade tuning data: " + slotItem.ToString(), this);
                    }
                    break;
                }
                case ItemKing.UpgradeCategory.StunTime:
                {
                    if (baseStats.m_itemUIStatsData.StunTime.HasValue && upgradeStats.m_itemUIStatsData.StunTime.HasValue)
                    {
                        upgradeStateDisplay.SetStatValue(LocalisationID.STATNAME_STUNTIME, baseStats.m_itemUIStatsData.StunTime.Value, upgradeStats.m_itemUIStatsData.StunTime.Value);
                    }
                    else
                    {
                        Debug.LogError("Item has an StunTime upgrade but doesn't have stats for StunTime in it's base and upgrade tuning data: " + slotItem.ToString(), this);
                    }
                    break;
                }
                case ItemKing.UpgradeCategory.RateOfFire:
                {
                    if (baseStats.m_itemUIStatsData.RateOfFire.HasValue && upgradeStats.m_itemUIStatsData.RateOfFire.HasValue)
                    {
                        upgradeStateDisplay.SetStatValue(LocalisationID.STATNAME_RATEOFFIRE, baseStats.m_itemUIStatsData.RateOfFire.Value, upgradeStats.m_itemUIStatsData.RateOfFire.Value);
                    }
                    else
                    {
                        Debug.LogError("Item has an RateOfFire upgrade but doesn't have stats for RateOfFire in it's base and upgrade tuning data: " + slotItem.ToString(), this);
                    }
                    break;
                }
            }
        }
        else
        {
            upgradeStateDisplay.SetStatValue(LocalisationID.EMPTY_STRING, 0);
        }
    }

    /// <summary>
    /// Returns the first sprite in m_iconSprites whose name matches exactly, with case counting. If
    /// none matches it logs an error and returns null, and UpdateUpgradeIcons then leaves that slot
    /// as it is.
    /// </summary>
    private Sprite FindSpriteForIconImage(string iconName)
    {
        foreach(Sprite s in m_iconSprites)
        {
            if(s.name.Equals(iconName))
            {
                return s;
            }
        }

        Debug.LogErrorFormat ("ERROR: Trying to find upgrade icon {0} that does not exist", iconName);
        return null;
    }

    /// <summary>
    /// Back and accept are checked separately, so both can act in the same frame.
    /// </summary>
    void Update()
    {
        if (m_player.PlayerControls.GetValue(PlayerControls.ActionMapEntry.GUIBack, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0)
        {
            m_armouryScreenController.RefocusArmouryScreen();
        }

        if (m_player.PlayerControls.GetValue(PlayerControls.ActionMapEntry.GUIAccept, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0)
        {
            // Prices the tier after the player's current one, taken from player stats rather than
            // from the tier given to Show, so a player at tier 2 is priced for tier 3.
            int totalCreditsRequired = ItemKing.GetCreditsRequired(m_slotItem, m_player.PlayerStats.GetCurrentUpgradeTierForItem(m_slotItem) + 1);
            // Having exactly the required credits is enough.
            if (m_player.PlayerStats.GetTotalCredits() >= totalCreditsRequired)
            {
                m_armouryScreenController.SetItemUpgradeConfirmationActive();
            }
            else
            {
                // Only active and enabled flashes are triggered.
                if (m_creditsHeaderTextFlash != null)
                {
                    for (int i = 0; i < m_creditsHeaderTextFlash.Length; i++)
                    {
                        if (m_creditsHeaderTextFlash[i].isActiveAndEnabled)
                        {
                            m_creditsHeaderTextFlash[i].Flash();
                        }
                    }
                }

                UI_AudioPlayer.Instance.PlayUISound(UI_AudioPlayer.UISound.CannotPurchase);
            }
        }
    }
}
