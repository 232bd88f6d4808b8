/*
 * Shows an item's outline on a camera only for that camera's player with a moving entity. That
 * entity must either be the item's current entity or belong to an inventory that can pick the item
 * up. Child outlines are allowed.
 */
using UnityEngine;

public class ItemRenderOutline : ItemOutline
{
    public override bool CameraSpecificCheck(GameCamera camera)
    {
        if(m_item != null)
        {
            // Only active for local players who can pickup the item
            UserManager.Player player = UserManager.Instance.GetPlayer(camera.GetPlayerNumber(), true);
            if (player != null && player.MovingEntity != null)
            {
                if (m_item.m_currentMovingEntity == player.MovingEntity)
                {
                    return true;
                }
                else if(player.Inventory.CanPickup(m_item))
                {
                    return true;
                }
            }
        }

        return false;
    }

    protected override bool AllowChildOutline()
    {
        return true;
    }
}
