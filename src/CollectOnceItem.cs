/*
 * Decides whether a one-time pickup appears in a level and records its collection in every
 * player's profile. SetShownOrHidden hides the item when every profile present already has its
 * collected flag set; otherwise, and always for artifacts, a random roll against the percentage
 * field decides. CollectItem sets that flag for all players or for one. Gear and weapon tokens
 * keep the flag in the profile's token store under a token key, and other items keep it in player
 * stats under an artifact key. The all-players CollectItem uses the user manager cached by
 * SetShownOrHidden, so that call must come first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class CollectOnceItem
{
	/// <summary>
	/// A roll from random.Range(0,101) above this value hides the item, so with the default 0 only
	/// a roll of exactly 0 keeps it shown.
	/// </summary>
	public int m_percentageChanceOfAppearingInLevel = 0;
    /// <summary>
    /// Assigned only in SetShownOrHidden.
    /// </summary>
    private UserManager m_userManager;

    public void SetShownOrHidden(Item item, BasicRand random)
    {
        m_userManager = UserManager.Instance;
        // Starts true, so when there are no players, or every profile is null, the item counts as
        // collected by all and is hidden.
        bool collectedByAll = true;

        //artifacts should always appear so they can be collected by others when your own has been collected, and so they can be added back
        if(item is Artifact)
        {
            collectedByAll = false;
        }
        else
        {
            using (IEnumerator<UserManager.Player> playerEnum = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
                while(playerEnum.MoveNext())
                {
                    UserManager.Player playerSlot = playerEnum.Current;
					PlayerProfile profile = playerSlot.PlayerStats.Profile;
					// Players without a profile are skipped and cannot keep the item visible.
					if (null != profile)
					{
						if (!GetValueForItem(item, profile))
						{
							collectedByAll = false;
							// One profile that lacks the flag is enough to fall through to the
							// odds.
							break;
						}
					}
                }
            }
        }

        //if allready collected by all, hide it...
        if(collectedByAll)
        {
            item.gameObject.SetActive(false);
        }
        else
        {
            //...else use the odds
            if(random.Range(0,101) > m_percentageChanceOfAppearingInLevel)
            {
                item.gameObject.SetActive(false);
            }
        }
    }
    public void CollectItem(Item item)
    {
        using (IEnumerator<UserManager.Player> playerEnum = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
        {
            while (playerEnum.MoveNext())
            {
                UserManager.Player playerSlot = playerEnum.Current;
				PlayerProfile profile = playerSlot.PlayerStats.Profile;
				if(null != profile)
				{
					SetValueForItem(item, profile);
				}
            }
        }  
    }

    public void CollectItem(Item item, UserManager.Player player)
    {
		PlayerProfile profile = player.PlayerStats.Profile;
		if (null != profile)
		{
			SetValueForItem(item, profile);
		}
    }

    /// <summary>
    /// A key missing from the profile reads as false, i.e. not yet collected.
    /// </summary>
    private bool GetValueForItem(Item item, PlayerProfile profile)
    {
        if (item.m_itemType == ItemKing.Item.GearToken || item.m_itemType == ItemKing.Item.WeaponToken)
        {
            return profile.Tokens.GetBoolProfileValue(BuildKey(item), false);
        }
        else
        {
            return profile.PlayerStats.GetBoolProfileValue(BuildKey(item), false);
        }
    }

    private void SetValueForItem(Item item, PlayerProfile profile)
    {
        if (item.m_itemType == ItemKing.Item.GearToken || item.m_itemType == ItemKing.Item.WeaponToken)
        {
            profile.Tokens.SetProfileValue(BuildKey(item), true, false);
        }
        else
        {
            profile.PlayerStats.SetProfileValue(BuildKey(item), true, false);
        }
    }

    /// <summary>
    /// The artifact key is built for every item and replaced for the two token types, matching the
    /// store chosen in the get and set helpers.
    /// </summary>
    private string BuildKey(Item item)
    {
		string key = ProfileKeys.BuildArtifactCollectedKey(item.gameObject);

        if (item.m_itemType == ItemKing.Item.GearToken || item.m_itemType == ItemKing.Item.WeaponToken)
        {
            key = ProfileKeys.BuildTokenCollectedKey(item.gameObject);
        }

        return key;
    }
}
