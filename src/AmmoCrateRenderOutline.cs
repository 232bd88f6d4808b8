using UnityEngine;

// Extension of RenderOutline to handle the unique outline behaviour of a player's ammo crate
public class AmmoCrateRenderOutline : RenderOutline
{
    public AmmoCrate m_ammoCrate = null;
    public override bool CameraSpecificCheck(GameCamera camera)
    {
        // The outline shows to a camera's player only if that player may use the crate and has not
        // used it yet. Cameras with no player get no outline.
        UserManager.Player player = UserManager.Instance.GetPlayer(camera.GetPlayerNumber(), true);
        if (player != null)
        {
            return !m_ammoCrate.GetPlayerHasUsedCrate(player) && m_ammoCrate.GetPlayerCanUseCrate(player);
        }

        return false;
    }

}
