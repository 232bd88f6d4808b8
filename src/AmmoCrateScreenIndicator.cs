/*
 * Draws an off-screen marker for an ammo crate on each game camera, choosing the texture from
 * whether that camera's player has used the crate or can still use it. The camera passed in is
 * matched to a GameCamera, which supplies the player number.
 */
using UnityEngine;

public class AmmoCrateScreenIndicator : OnScreenIndicator
{
	public Texture m_notFullAmmoTexture;
    public Texture m_fullAmmoTexture;
    public AmmoCrate m_ammoCrate;

    protected override void DrawOffScreenIndicator(Camera camera)
    {
        // If no GameCamera wraps the given camera, nothing is drawn.
        GameCamera gameCamera = null;
        foreach (GameCamera everyGameCamera in GameCamera.m_all)
        {
            if (everyGameCamera.GetCamera() == camera)
            {
                gameCamera = everyGameCamera;
                break;
            }
        }

        if (gameCamera != null)
        {
            UserManager.Player player = UserManager.Instance.GetPlayer(gameCamera.GetPlayerNumber());
            Texture texture = m_notFullAmmoTexture;
            bool drawCrate = true;
            // A player who has already used the crate gets no marker at all. One who cannot use it
            // gets m_fullAmmoTexture, and every other player gets m_notFullAmmoTexture.
            if (m_ammoCrate.GetPlayerHasUsedCrate(player))
            {
                drawCrate = false;
            }
            else if(!m_ammoCrate.GetPlayerCanUseCrate(player))
            {
                texture = m_fullAmmoTexture;
            }

            if(drawCrate)
            {
                OffScreenIndicator.DrawOffScreenIndicator( camera, transform.position, Vector3.zero, texture, UnityEngine.Color.white, m_showArrows ? m_offscreenIndicatorArrowTex : null, m_onScreenIndicator, false, -1);
            }
        }
    }
}
