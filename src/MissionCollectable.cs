using UnityEngine;

public class MissionCollectable : CollectableItem
{
    protected override void Start()
    {
        base.Start();
        // Set after base.Start so it takes precedence over whatever the base sets.
        m_consumable = true;
    }

    public override void Use()
    {
        m_consumed = true;       // so the AI knows not to go for collectibles that have been consumed but not yet deleted
        base.Use();
    }

    private HUDIndividual GetOwnerHUD()
    {
        if (m_currentOrLastOwnerMovingEntity is PlayerControl)
        {
            UserManager.Player foundPlayer = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, owner);
            if (foundPlayer != null)
            {
                return foundPlayer.Hud;
            }
        }

        return null;
    }

    public override void Drop(bool destroyOnDrop)
    {
        // Reactivates the object before the base drop so a hidden item reappears in the world.
        gameObject.SetActive(true);       // legacy code had UsableItemSpotManager::DropItem, now this is the only place it happens here
        base.Drop(destroyOnDrop);
    }

    protected override bool ShouldSerializeItem()
    {
        // Always serialized so its collected state can be restored.
        return true;     // can't pickup more than once, so may as well serialize it, so we can toggle it back off again
    }
}
