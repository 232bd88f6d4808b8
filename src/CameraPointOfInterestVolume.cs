using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Camera Point Of Interest Volume
/// </summary>
public class CameraPointOfInterestVolume : MonoBehaviour
{
    /// <summary>
    /// The target GameObject, this is the GameObject that designers should set in Unity when creating the point of interest volume
    /// </summary>
    public GameObject m_targetPointOfInterest = null;
    /// <summary>
    /// The length of time that the point of interest should stay alive for after its associated player has left this volume 
    /// </summary>
    public float m_pointOfInterestDisableDelay = 1.0f;

    /// <summary>
    /// Maps a player to an active GameObject
    /// </summary>
    private Dictionary<UserManager.PlayerNumber, GameObject> m_pointsOfInterestForPlayersInVolume = new Dictionary<UserManager.PlayerNumber, GameObject>(UserManager.PlayerNumberEqualityComparer.Default);

    /// <summary>
    /// A player has entered this volume
    /// </summary>
    /// <param name="collider">collider attached to this Game Object</param>
    private void OnTriggerEnter(Collider collider)
    {
        if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider) == true)
        {
            PlayerControl pc = MovingEntity.GetPlayer(collider.gameObject, true);
            // The ContainsKey check keeps a second collider of the same player from adding another
            // point of interest.
            if (pc != null && m_pointsOfInterestForPlayersInVolume.ContainsKey(pc.PlayerNumber) == false)
            {
                GameObject go = GameCamera.AddPointOfInterest(m_targetPointOfInterest, pc.PlayerNumber);
                // A null result is not stored, so the exit has nothing to remove for that player.
                if(go != null)
                {
                    m_pointsOfInterestForPlayersInVolume.Add(pc.PlayerNumber, go);
                }
            }
        }
    }

    /// <summary>
    /// A player has exited this volume
    /// </summary>
    /// <param name="collider">collider attached to this Game Object</param>
    private void OnTriggerExit(Collider collider)
    {
        if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider) == true)
        {
            PlayerControl pc = MovingEntity.GetPlayer(collider.gameObject, true);
            if (pc != null)
            {
                GameObject go = null;
                if (m_pointsOfInterestForPlayersInVolume.TryGetValue(pc.PlayerNumber, out go) == true)
                {
                    GameCamera.RemovePointOfInterest(go, pc.PlayerNumber, m_pointOfInterestDisableDelay);
                    // The entry is removed after the delayed removal is requested, so re-entering
                    // adds a fresh point of interest.
                    m_pointsOfInterestForPlayersInVolume.Remove(pc.PlayerNumber);
                }
            }
        }
    }

    /// <summary>
    /// Removes Points Of Interest before object disabled
    /// </summary>
    private void OnDisable()
    {
        // Removal goes through GameCamera only; the dictionary is cleared afterward, not during
        // the loop.
        Dictionary<UserManager.PlayerNumber, GameObject>.Enumerator Iter = m_pointsOfInterestForPlayersInVolume.GetEnumerator();
        while (Iter.MoveNext())
        {
            GameCamera.RemovePointOfInterest(Iter.Current.Value, Iter.Current.Key, m_pointOfInterestDisableDelay);
        }
        m_pointsOfInterestForPlayersInVolume.Clear();
    }
}
