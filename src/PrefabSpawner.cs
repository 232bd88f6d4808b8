/*
 * On Awake, creates a copy of the assigned prefab as a child of this object with the prefab's name
 * and this object's layer, or logs an error when no prefab is set.
 */
using UnityEngine;

public class PrefabSpawner : MonoBehaviour
{
    public GameObject m_prefab;

    void Awake()
    {
        if (m_prefab == null)
        {
            Debug.LogError("PrefabSpawner doesn't have a prefab to spawn.", this);
            return;
        }

        GameObject spawnedPrefab = Instantiate(m_prefab);
        spawnedPrefab.name = m_prefab.name;

        // Passing false keeps the prefab's local position, rotation and scale relative to the new
        // parent instead of its world values.
        spawnedPrefab.transform.SetParent(transform, false);
        spawnedPrefab.layer = gameObject.layer;
    }
}
