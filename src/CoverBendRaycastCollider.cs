/*
 * Tracks enabled cover-bend objects in a static GameObject list and maps the object's MeshCollider
 * to this component in ColliderRegistry. It registers on enable and unregisters on disable.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoverBendRaycastCollider : MonoBehaviour
{
    public Collider m_targetCollider;
    private Collider m_collider;
    public static List<GameObject> m_allCoverBendRaycastColliders = new List<GameObject>();

    // Initalisation.
    void OnEnable()
    {
        // The MeshCollider is looked up once and then reused across enable cycles.
        if( m_collider == null ) { m_collider = GetComponent<MeshCollider>(); }
        m_allCoverBendRaycastColliders.Add( gameObject );
        ColliderRegistry<CoverBendRaycastCollider>.RegisterCollider( m_collider, this );
    }

    void OnDisable()
    {
        m_allCoverBendRaycastColliders.Remove( gameObject );
        ColliderRegistry<CoverBendRaycastCollider>.UnregisterCollider( m_collider );
    }
}
