/*
 * Marks player spawn locations. Each SpawnPoint holds up to four per-player location objects and
 * sits in a static set while enabled. GetSpawnTransform returns the location of the first point
 * whose location for that player is active. Failing that, it returns the first point flagged as
 * default. SetActiveForPlayer toggles those location objects to steer the choice. The first
 * SpawnPoint to wake becomes the static Instance. GetVanSpawn returns the player's position inside
 * the van instead when van spawning is on and a van controller exists.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// Only one player spawn point assumed at this stage of development
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    public GameObject m_player1SpawnLocation;
    public GameObject m_player2SpawnLocation;
    public GameObject m_player3SpawnLocation;
    public GameObject m_player4SpawnLocation;

    public bool m_defaultSpawn = false;
    public bool m_VanSpawn = false;

    [Range(1, 8)]
    public int m_floorNumber = 1;
    public bool[] m_visibleFloors = new bool[8];

    private static SpawnPoint m_instance = null;

    // All enabled spawn points
    private static HashSet<SpawnPoint> m_spawnPoints = new HashSet<SpawnPoint>();

    private VanTransitionController m_VanSpawnController;
    
    public static SpawnPoint Instance
    {
        get { return m_instance; }
    }

    /// <summary>
    /// A second SpawnPoint only logs an error and is not stored as Instance. It still joins the
    /// enabled set, so GetSpawnTransform can still pick it.
    /// </summary>
    public void Awake()
    {
        if (m_instance != null)
        {
            Debug.LogError("More than one SpawnPoint instance has been created, it expects to be a singleton.", this);
        }
        else
        {
            m_instance = this;
        }
    }

    public static float SpawnPointClearanceRequirement
    {
        get
        {
            return 1.0f;
        }
    }


    public void Start()
    {
        m_VanSpawnController = VanTransitionController.Instance;

        //Default to safehouse if we're online, since the player can't be spawned after the door sensor
        if (Helpers.IsInSafeHouse() && NetConfig.NetOnlineMode == true)
        {
            // Online in the safe house, van spawning is switched off and the default flag is set,
            // so this point also qualifies for the default fallback.
            m_VanSpawn = false;
            m_defaultSpawn = true;
        }
    }
    protected void OnEnable()
    {
        // Membership follows the enabled state, so a disabled spawn point is never considered.
        m_spawnPoints.Add(this);
    }

    protected void OnDisable()
    {
        m_spawnPoints.Remove(this);
    }

    private void OnDestroy()
    {
        m_VanSpawnController = null;

        // Only the registered instance clears the static slot, so destroying a rejected duplicate
        // leaves Instance in place.
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    public static Transform GetSpawnTransform(int playerIdx)
    {
        // HashSet order is unspecified, so when several points match, which one wins is not fixed.
        foreach(SpawnPoint spawnPoint in m_spawnPoints)
        {
            if (spawnPoint.IsActiveForPlayer(playerIdx))
            {
                return spawnPoint.GetSpawnTransformForPlayer(playerIdx);
            }
        }

        // if active player spawnpoint not found, use default spawn
        foreach(SpawnPoint spawnPoint in m_spawnPoints)
        {
            if (spawnPoint.m_defaultSpawn)
            {
                // Even the default point returns that player's own location, which is null with a
                // warning if it is unassigned.
                return spawnPoint.GetSpawnTransformForPlayer(playerIdx);
            }
        }

        Debug.LogWarning("SpawnPoint.GetSpawnTransform: No valid spawn point to use");
        return null;
    }

    /// <summary>
    /// Get the player's inside position in the van when spawning from the van, otherwise the regular spawn transform
    /// </summary>
    public Transform GetVanSpawn(int playerIdx)
    {
        if (m_VanSpawn && m_VanSpawnController != null)
        {
           // playerIdx indexes the van's transition points directly, so it must lie within that
           // collection.
           return m_VanSpawnController.m_MultiPlayerTransitionPoints[playerIdx].insidePosition;
        }
        
        return GetSpawnTransform(playerIdx);
    }


    public void SetActiveForPlayer(int playerIdx, bool active)
    {
        // Indices 0 to 3 map to the first to fourth player locations; an unassigned location is
        // skipped, and any other index only logs a warning.
        switch (playerIdx)
        {
            case 0:
                if (m_player1SpawnLocation != null)
                {
                    m_player1SpawnLocation.SetActive(active);
                }
                break;
            case 1:
                if (m_player2SpawnLocation != null)
                {
                    m_player2SpawnLocation.SetActive(active);
                }
                break;
            case 2:
                if (m_player3SpawnLocation != null)
                {
                    m_player3SpawnLocation.SetActive(active);
                }
                break;
            case 3:
                if (m_player4SpawnLocation != null)
                {
                    m_player4SpawnLocation.SetActive(active);
                }
                break;
            default:
                Debug.LogWarning("Spawnpoint asked to set active for unexpected player number: " + playerIdx, this);
                break;
        }
    }

    private bool IsActiveForPlayer(int playerIdx)
    {
        switch (playerIdx)
        {
            case 0:
                // activeInHierarchy is false when a parent is inactive, so deactivating either the
                // location or the spawn point hides it from the first pass.
                return m_player1SpawnLocation != null && m_player1SpawnLocation.activeInHierarchy;

            case 1:
                return m_player2SpawnLocation != null && m_player2SpawnLocation.activeInHierarchy;

            case 2:
                return m_player3SpawnLocation != null && m_player3SpawnLocation.activeInHierarchy;

            case 3:
                return m_player4SpawnLocation != null && m_player4SpawnLocation.activeInHierarchy;

            default:
                Debug.LogWarning("Spawnpoint asked whether active for unexpected player number: " + playerIdx, this);
                return false;
        }
    }

    private Transform GetSpawnTransformForPlayer(int playerIdx)
    {
        Transform result = null;
        switch (playerIdx)
        {
            case 0:
                result = m_player1SpawnLocation != null ? m_player1SpawnLocation.transform : null;
                break;

            case 1:
                result = m_player2SpawnLocation != null ? m_player2SpawnLocation.transform : null;
                break;

            case 2:
                result = m_player3SpawnLocation != null ? m_player3SpawnLocation.transform : null;
                break;

            case 3:
                result = m_player4SpawnLocation != null ? m_player4SpawnLocation.transform : null;
                break;
        }

        // result stays null for indices outside 0-3 or when that player's location is unassigned.
        if (result == null)
        {
            Debug.LogWarning("Spawnpoint asked for transform for unexpected player number: " + playerIdx, this);
        }

        return result;
    }
}
