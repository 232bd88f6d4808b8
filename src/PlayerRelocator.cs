/*
 * Moves each player to the spawn transform for their slot, but only when that transform differs
 * from the one last applied to the slot. Repeated calls therefore leave players alone until the
 * spawn points change.
 */
using UnityEngine;

public class PlayerRelocator
{
    /// <summary>
    /// Indexed by slot and static, so the memory of the last applied transform lasts across every
    /// call.
    /// </summary>
    private static Transform[] m_previousSpawnTransforms = new Transform[4];

    public static void UpdatePlayerPositions()
    {
        UserManager userManager = UserManager.Instance;

        int playerIndex = 0;
        foreach (UserManager.Player player in userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
        {
            if (player != null)
            {
                Transform currentSpawnTransform = SpawnPoint.GetSpawnTransform(playerIndex);
                
                if (currentSpawnTransform != null && currentSpawnTransform != m_previousSpawnTransforms[playerIndex])
                {
                    player.PlayerGO.transform.position = currentSpawnTransform.position;
                    player.PlayerGO.transform.rotation = currentSpawnTransform.rotation;
                    m_previousSpawnTransforms[playerIndex] = currentSpawnTransform;
                }
            }

            // Advances for null entries too, so a player's slot is its position in the
            // enumeration.
            ++playerIndex;
        }
    }
}
