/*
 * Maps each player number to the Unity layer named after it, and limits a camera's culling mask to
 * one player's layer. CreatePlayerLayerMappings must run first, since the other methods read the
 * array and the combined mask it fills.
 */
using UnityEngine;

internal class LayerMaskHelpers
{
    private static int[] m_sPlayerLayerMappings = new int[UserManager.PlayerNumbers.Count];
    private static int m_sAllPlayersLayerMask = 0;

    public static void CreatePlayerLayerMappings()
    {
        m_sAllPlayersLayerMask = 0;
        foreach (UserManager.PlayerNumber playerNumber in UserManager.PlayerNumbers)
        {
            int index = (int)playerNumber;
            m_sPlayerLayerMappings[index] = LayerMask.NameToLayer(playerNumber.ToString());
            // The & 31 keeps the shift inside an int's 32 bits; NameToLayer returns -1 for an
            // unknown name, and -1 & 31 sets bit 31.
            m_sAllPlayersLayerMask |= 1 << (m_sPlayerLayerMappings[index] & 31);
        }
    }

    public static int GetPlayerLayer(UserManager.PlayerNumber playerNumber)
    {
        if (playerNumber.IsValid())
        {
            return m_sPlayerLayerMappings[(int)playerNumber];
        }
        // -1 marks an invalid player number, which has no layer.
        return -1;
    }

    public static void SetCameraCullingMaskToPlayerLayer(Camera camera, UserManager.PlayerNumber playerNumber)
    {
        if (camera != null && playerNumber >= 0 && playerNumber.IsValid())
        {
            // Every player layer bit is cleared before one is set, so only the chosen player's
            // layer stays visible among player layers; non-player layers are left as they were.
            camera.cullingMask &= ~m_sAllPlayersLayerMask;
            camera.cullingMask |= 1 << (GetPlayerLayer(playerNumber) & 31);
        }
    }
}
