/*
 * Keeps a static set of GameObjects whose component is currently enabled, so Test can check any
 * object in constant time. Enabling adds the object and disabling removes it, and the set holds
 * each object at most once.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShowPlayerBehindThis : MonoBehaviour
{
    static HashSet<GameObject> m_activeShowPlayerBehindThisGOs = new HashSet<GameObject>();

    public static bool Test(GameObject go)
    {
        return m_activeShowPlayerBehindThisGOs.Contains(go);
    }

    void OnEnable()
    {
        m_activeShowPlayerBehindThisGOs.Add(gameObject);
    }

    void OnDisable()
    {
        m_activeShowPlayerBehindThisGOs.Remove(gameObject);
    }
}
