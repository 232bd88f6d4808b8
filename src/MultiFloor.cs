/*
 * Maps floor numbers 1 to 8 to layers named Floor1 to Floor8 and back. It also rebuilds camera
 * culling masks by keeping every non-floor bit and replacing the floor bits. The non-floor mask is
 * computed on first use (0 marks it as not yet computed), the first floor layer is resolved
 * lazily, and the floor mask for the last visible floors request is memoised.
 */
using UnityEngine;

public class MultiFloor
{
    public const int InvalidFloorNumber = -1000;
    public const int m_floorCount = 8;

    public static int FirstFloorLayer
    {
        get
        {
            if (m_firstFloorLayer == -1)
            {
                m_firstFloorLayer = LayerMask.NameToLayer(m_floors[0]);
            }
            return m_firstFloorLayer;
        }
    }

    static string[] m_floors =
    {
        "Floor1",
        "Floor2",
        "Floor3",
        "Floor4",
        "Floor5",
        "Floor6",
        "Floor7",
        "Floor8"
    };

    public static int FloorNumberToLayer(int floorNumber)
    {
        try
        {
            // A floor number outside 1 to 8, such as 0 or 9, indexes past m_floors. The catch then
            // logs an error and falls back to the Floor1 layer.
            return LayerMask.NameToLayer(m_floors[floorNumber - 1]);
        }
        catch (System.IndexOutOfRangeException e)
        {
            Debug.LogError("Asked for a layer for invalid floor number " + floorNumber + " " + e.Message);
            return LayerMask.NameToLayer(m_floors[0]);
        }
    }

    public static int LayerToFloorNumber(int layer)
    {
        string layerName = LayerMask.LayerToName(layer);
        if (!string.IsNullOrEmpty(layerName))
        {
            for (int i = 0; i < m_floorCount; ++i)
            {
                if (string.Compare(layerName, m_floors[i]) == 0)
                {
                    return i + 1;
                }
            }
        }

        // Returned for unnamed layers and for every layer that is not a floor.
        return InvalidFloorNumber;
    }
    
    public static int GetCullingMask(int originalMask, bool[] visibleFloors)
    {
        if (m_nonFloorLayersMask == 0) // Init nonFloorLayersMask on first use, now that the lists in LayerManager will have been initialised.
        {
            InitNonFloorLayersMask();
        }
        int floorsMask = GetFloorMask(visibleFloors);
        // Clears all floor bits but keeps the others, then ORs in only the visible floors.
        originalMask &= m_nonFloorLayersMask;
        originalMask |= floorsMask;
        return originalMask;
    }
    
    public static int GetAllFloorsVisibleCullingMask(int originalMask)
    {
        if (m_nonFloorLayersMask == 0) // Init nonFloorLayersMask on first use, now that the lists in LayerManager will have been initialised.
        {
            InitNonFloorLayersMask();
        }
        originalMask &= m_nonFloorLayersMask;
        originalMask |= LayerMask.GetMask(m_floors);
        return originalMask;
    }
    
    public static int GetNoFloorsVisibleCullingMask(int originalMask)
    {
        if (m_nonFloorLayersMask == 0) // Init nonFloorLayersMask on first use, now that the lists in LayerManager will have been initialised.
        {
            InitNonFloorLayersMask();
        }
        originalMask &= m_nonFloorLayersMask;
        return originalMask;
    }

    public static int InvertVisibleFloors(int originalMask)
    {
        if (m_nonFloorLayersMask == 0) // Init nonFloorLayersMask on first use, now that the lists in LayerManager will have been initialised.
        {
            InitNonFloorLayersMask();
        }
      
        int invertedMask          = ~originalMask; 
        // Flips only the floor bits. Example: with Floor1 shown and Floor2 hidden, the result
        // hides Floor1 and shows Floor2, and leaves all other layers unchanged.
        int notOriginalWithoutFloors = invertedMask & ~m_nonFloorLayersMask;
        int originalWithoutFloors = originalMask & m_nonFloorLayersMask; 
        int invertedVisibleMask = notOriginalWithoutFloors | originalWithoutFloors;
        return invertedVisibleMask;
    }

    public static bool IsLayerFloor(int layer)
    {
        if (m_nonFloorLayersMask == 0) // Init nonFloorLayersMask on first use, now that the lists in LayerManager will have been initialised.
        {
            InitNonFloorLayersMask();
        }

        // A layer is a floor when its bit is missing from the non-floor mask.
        return ((1 << layer) & m_nonFloorLayersMask) == 0;
    }

    static int m_nonFloorLayersMask = 0;
    static int m_firstFloorLayer = -1;
    
    static bool[] m_lastVisibleFloorsRequest = new bool[m_floorCount];
    static int m_lastVisibleFloorsMask = 0;
    static string[] m_layersNamesScratchPad = new string[m_floorCount];

    static int GetFloorMask(bool[] visibleFloors)
    {
        // Starts from the memoised mask. The initial all-false request matches the initial mask of
        // 0.
        int result = m_lastVisibleFloorsMask;

        if (visibleFloors.Length != MultiFloor.m_floorCount)
        {
            Debug.LogError("Incorrect sized visible floors array passed to MultiFloor.");
        }
        bool same = true;
        for (int i=0; same && i<m_floorCount; i++)
        {
            same &= m_lastVisibleFloorsRequest[i] == visibleFloors[i];
        }

        if (!same)
        {
            for (int i=0; i<m_floorCount; i++)
            {
                // Hidden floors get null entries, and the built names match the m_floors entries.
                m_layersNamesScratchPad[i] = visibleFloors[i] ? ("Floor" + (i+1)) : null;
                m_lastVisibleFloorsRequest[i] = visibleFloors[i];
            }
            result = m_lastVisibleFloorsMask = LayerMask.GetMask(m_layersNamesScratchPad);
        }
        return result;
    }

    private static void InitNonFloorLayersMask()
    {
        string[] floorLayerNames = m_floors;
        m_nonFloorLayersMask = ~LayerMask.GetMask(floorLayerNames);
    }

    /// <summary>
    /// Resolved once, when the type is first initialised.
    /// </summary>
    public static readonly int defaultLayer = LayerMask.NameToLayer("Default");
    public static readonly int ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
    public static readonly int stopChangeLayerRecursion = LayerMask.NameToLayer("StopChangeLayerRecursion");
}
