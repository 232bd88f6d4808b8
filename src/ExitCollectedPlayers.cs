/*
 * Tracks the players currently inside this trigger volume, keyed by the entering collider's
 * GameObject. Only non-trigger colliders that resolve to a player are added; leaving removes the
 * entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExitCollectedPlayers : MonoBehaviour
{
    Dictionary<GameObject, PlayerControl> m_CollectedPlayers = new Dictionary<GameObject, PlayerControl>();
    public Dictionary<GameObject, PlayerControl> CollectedPlayers
    {
        get { return m_CollectedPlayers; }
        private set { m_CollectedPlayers = value; }
    }

	void OnTriggerEnter(Collider collider)
	{
        if (!collider.isTrigger)
        {
            PlayerControl collectedPlayer = MovingEntity.GetPlayer(collider.gameObject, true);
            if (collectedPlayer != null)
            {
                // Indexer assignment, so entering again overwrites the entry rather than throwing.
                CollectedPlayers[collider.gameObject] = collectedPlayer;
            }
        }
	}

	void OnTriggerExit(Collider collider)
	{
		if( CollectedPlayers.ContainsKey(collider.gameObject) )
		{
			CollectedPlayers.Remove(collider.gameObject);
		}
	}
}
