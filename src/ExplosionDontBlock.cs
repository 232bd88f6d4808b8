/*
 * Keeps a static set of the GameObjects whose component is enabled, for a membership query on
 * explosions. Because the set holds GameObjects, disabling any one such component on an object
 * removes that object.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExplosionDontBlock : MonoBehaviour
{
    static HashSet<GameObject> m_ExplosionDontBlockGameObjects = new HashSet<GameObject>();

    public static bool IsExplosionDontBlocker(GameObject go)
    {
        return m_ExplosionDontBlockGameObjects.Contains(go);
    }

    void OnEnable()
    {
        m_ExplosionDontBlockGameObjects.Add(this.gameObject);
    }

    void OnDisable()
    {
        m_ExplosionDontBlockGameObjects.Remove(this.gameObject);
    }
}
