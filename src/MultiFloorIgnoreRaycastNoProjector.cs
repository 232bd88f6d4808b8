/*
 * While enabled, moves this GameObject, but not its children, to Ignore Raycast, and restores its
 * previous layer when disabled. Through IMultiFloorLayer it reports that saved layer as both its
 * object and floor layer. Awake gathers renderers and hands them to MultiFloorNoProjector.Create,
 * using m_mesh or else the static NextMesh.
 */
using UnityEngine;

public class MultiFloorIgnoreRaycastNoProjector : MonoBehaviour, IMultiFloorLayer
{
    public Mesh m_mesh;
    int m_originalLayer;
    Renderer[] m_allRenderersIncludingInactive;

    public static Mesh NextMesh { get; set; }

    int IMultiFloorLayer.GetObjectLayer()
    {
        return m_originalLayer;
    }

    int IMultiFloorLayer.GetFloorLayer()
    {
        return m_originalLayer;
    }

    int IMultiFloorLayer.GetCachedObjectLayer()
    {
        return m_originalLayer;
    }

    int IMultiFloorLayer.GetCachedFloorLayer()
    {
        return m_originalLayer;
    }

    void Awake()
    {
        Helpers.GetComponentsInChildrenUsingStopLayer(ref m_allRenderersIncludingInactive, this.transform, true);

        MultiFloorNoProjector.Create(this, m_allRenderersIncludingInactive, this.transform, m_mesh ?? NextMesh);

        // Each Awake clears NextMesh, so a value set there applies to only the next instance that
        // wakes.
        NextMesh = null;
    }

    void OnEnable()
    {
        // Saved before the layer changes, so the getters and OnDisable see the real layer.
        m_originalLayer = gameObject.layer;
        gameObject.layer = MultiFloor.ignoreRaycastLayer;
    }

    void OnDisable()
    {
        gameObject.layer = m_originalLayer;
    }
}
