/*
 * Turns an IMultiFloorLayer's layer indices into bitmasks with one bit per layer, from either the
 * live or the cached getters. The ThisAndUnder variant also adds the layer one below the floor
 * layer when the floor layer is above FirstFloorLayer. Example: object layer 12 and floor layer 10
 * give bits 12, 10 and 9.
 */
using UnityEngine;

public class IMultiFloorLayerHelpers
{
    public static int GetObjectLayerMask(IMultiFloorLayer o)
    {
        return 1 << o.GetObjectLayer();
    }

    public static int GetFloorLayerMask(IMultiFloorLayer o)
    {
        return 1 << o.GetFloorLayer();
    }

    public static int GetObjectAndFloorLayerMask(IMultiFloorLayer o)
    {
        return (1 << o.GetObjectLayer() | 1 << o.GetFloorLayer());
    }

    public static int GetObjectAndFloorThisAndUnderLayerMask(IMultiFloorLayer o)
    {
        int layerIndex = o.GetFloorLayer();
        return layerIndex > MultiFloor.FirstFloorLayer ? (1 << o.GetObjectLayer() | 1 << layerIndex | 1 << (layerIndex - 1)) : GetObjectAndFloorLayerMask(o);
    }

    public static int GetCachedObjectLayerMask(IMultiFloorLayer o)
    {
        return (1 << o.GetCachedObjectLayer());
    }

    public static int GetCachedFloorLayerMask(IMultiFloorLayer o)
    {
        return (1 << o.GetCachedFloorLayer());
    }

    public static int GetCachedObjectAndFloorLayerMask(IMultiFloorLayer o)
    {
        return (1 << o.GetCachedObjectLayer() | 1 << o.GetCachedFloorLayer());;
    }
}
