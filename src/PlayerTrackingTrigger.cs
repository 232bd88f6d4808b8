/*
 * Tracks which local players are inside this object's trigger collider and exposes only whether
 * any are. Enter and exit callbacks turn a Player-tagged collider into a local player and add it
 * to a set or remove it. Because it is a set, a repeated enter does not count a player twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerTrackingTrigger : MonoBehaviour
{
    protected UserManager m_userManager;
    protected HashSet<UserManager.Player> m_playersInTrigger = new HashSet<UserManager.Player>();

    public bool PlayersInTrigger
    {
        get
        {
            return m_playersInTrigger.Count > 0;
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            // The user manager is looked up the first time it is needed, not at startup.
            if (m_userManager == null)
            {
                m_userManager = UserManager.Instance;
            }
            var player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
            // A collider that resolves to no local player is ignored.
            if (player != null)
            {
                m_playersInTrigger.Add(player);
            }
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            if (m_userManager == null)
            {
                m_userManager = UserManager.Instance;
            }
            var player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
            if (player != null)
            {
                // Removing a player that was never added does nothing.
                m_playersInTrigger.Remove(player);
            }
        }
    }
}
