/*
 * Keeps a static list of GameObjects with this component enabled, adding on enable and removing on
 * disable.
 */
using UnityEngine;
using System.Collections.Generic;

public class AimBendRaycastCollider : MonoBehaviour
{
    public static List<GameObject> m_allAimBendRaycastColliders = new List<GameObject>();

    // Initalisation.
    void OnEnable()
    {
        m_allAimBendRaycastColliders.Add( gameObject );
    }

    void OnDisable()
    {
        m_allAimBendRaycastColliders.Remove( gameObject );
    }
}
