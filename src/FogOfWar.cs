/*
 * Keeps fog-of-war surfaces as edge polygons in a lazily created LevelEdgeData and maps each
 * surface ID back to its FogOfWarRegion. Regions call AddSurface once to get an ID, then
 * UpdateSurfacePoints with that ID. TryGetFloorHeightForLayer maps a physics layer to a fog height
 * through m_fogOfWarLevels. The component also runs in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FogOfWar : GenericDeterministicUpdateObject
{
    private LevelEdgeData m_levelEdgeData;
    /// <summary>
    /// Creates the edge data on first access, so any call through this property brings it into
    /// existence.
    /// </summary>
    private LevelEdgeData levelEdgeData
    {
        get
        {
            if(m_levelEdgeData == null)
            {
                m_levelEdgeData = new LevelEdgeData();
            }

            return m_levelEdgeData;
        }
    }

    private Dictionary<int, FogOfWarRegion> m_regions = new Dictionary<int, FogOfWarRegion>();

    public FogOfWarFloorLevel[] m_fogOfWarLevels;

    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return false; }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // Reads the field directly, so the debug draw never creates edge data.
        if(m_levelEdgeData != null) { m_levelEdgeData.DebugRender(false, true, false, -1, float.MaxValue, Color.blue, Color.red, false, float.MaxValue, 0f); }
    }

    /// <summary>
    /// Only positions are copied into the edge points, and other point fields keep their defaults.
    /// The returned ID keys m_regions, so a repeated ID overwrites the earlier region.
    /// </summary>
    public int AddSurface(FogOfWarRegion fowRegion, Vector3[] points)
    {
        LevelEdgeData.EdgePointList pointList;
        pointList.m_points = new LevelEdgeData.EdgePoint[points.Length];
        for(int i = 0; i < points.Length; i++)
        {
            pointList.m_points[i].m_position = points[i];
        }
        int surfaceID = levelEdgeData.AddEdgeSurface(ref pointList);

        m_regions[surfaceID] = fowRegion;

        return surfaceID;
    }

    public void UpdateSurfacePoints(int surfaceID, Vector3[] points)
    {
        // Ignored while no surface exists, and the ID is passed on unchecked.
        if(levelEdgeData.HasEdgeSurfaces())
        {
            LevelEdgeData.EdgePointList pointList;
            pointList.m_points = new LevelEdgeData.EdgePoint[points.Length];
            for(int i = 0; i < points.Length; i++)
            {
                pointList.m_points[i].m_position = points[i];
            }
            levelEdgeData.UpdateEdgeSurface(surfaceID, ref pointList);
        }
    }

    /// <summary>
    /// The first matching level in array order wins; with no array or no match it returns false and
    /// a height of 0. A level whose mask is still the default matches every layer, which hides any
    /// level after it.
    /// </summary>
    public bool TryGetFloorHeightForLayer(int layer, out float fogOfWarHeight)
    {
        if(m_fogOfWarLevels != null)
        {
            for(int i = 0; i < m_fogOfWarLevels.Length; i++)
            {
                // floorLayer holds a mask, so the layer index is turned into a single bit. For
                // example, layer 9 matches any mask that includes the bit 512, including a mask
                // covering several layers.
                int floorLayer = 1 << layer;
                if(((int)m_fogOfWarLevels[i].floorLayer & floorLayer) != 0)
                {
                    fogOfWarHeight = m_fogOfWarLevels[i].fogOfWarHeight;
                    return true;
                }
            }
        }

        fogOfWarHeight = 0f;
        return false;
    }

    [System.Serializable]
    public class FogOfWarFloorLevel
    {
        public float fogOfWarHeight;
        /// <summary>
        /// The default -1 is all layers, so it matches every layer until it is set.
        /// </summary>
        public LayerMask floorLayer = -1;
    }
}
