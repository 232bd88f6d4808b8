/*
 * A trigger volume that gives entering objects its floor number and visible floors, through an
 * OnTriggerEnterExitFilter that only handles enter. A static list remembers which players have
 * already received a first floor. A player's first entry uses Relocate so the floor is applied
 * immediately, and later entries use the FloorVolume reason. The static SetFloor either sends an
 * RPC from the owning NetView, applies the floor to a FloorFilter, or for objects without a
 * FloorFilter relayers the hierarchy unless the root is on Ignore Raycast.
 */
using UnityEngine;

public class FloorVolume : MonoBehaviour {
    [Range(1, MultiFloor.m_floorCount)]
    public int m_floorNumber = 1;
    public bool[] m_visibleFloors = new bool[MultiFloor.m_floorCount];
    

    static int? m_ignoreRaycastLayer = null;
    /// <summary>
    /// Shared by every FloorVolume, so a player counts as set up once for all volumes.
    /// </summary>
    static GameObject[] m_InitalPlayerFloorSetComplete = new GameObject[0];

    void Awake()
    {
        Collider[] cs = GetComponents<Collider>();
        OnTriggerEnterExitFilter filter = gameObject.AddComponent<OnTriggerEnterExitFilter>();
        filter.Init("FloorVolume", cs, FilteredOnTriggerEnter, null);
    }

    private void OnDestroy()
    {
        // Empties the shared list, so after any volume is destroyed each player's next entry uses
        // Relocate again.
        if (m_InitalPlayerFloorSetComplete.Length > 0)
        {
            for (int i=m_InitalPlayerFloorSetComplete.Length-1; i>=0; i--)
            {
                Helpers.RemoveFromArrayQuick(ref m_InitalPlayerFloorSetComplete, m_InitalPlayerFloorSetComplete[i]);
            }
        }
    }

    void FilteredOnTriggerEnter(Collider collider)
    {
        //The first time players enter we should tell the floor filter
        FloorFilter.SetFloorReason reason = FloorFilter.SetFloorReason.FloorVolume;
        if (collider.gameObject.CompareTag("Player"))
        {
            bool needsInitialSetFloor = true;
            for (int i=0; i<m_InitalPlayerFloorSetComplete.Length; i++)
            {
                if (m_InitalPlayerFloorSetComplete[i] == collider.gameObject)
                {
                    needsInitialSetFloor = false;
                    break;
                }
            }

            if (needsInitialSetFloor)
            {
                reason = FloorFilter.SetFloorReason.Relocate;
                Helpers.AddToArray(ref m_InitalPlayerFloorSetComplete, collider.gameObject);
            }
        }

        // Called with sendRPC false, so each client applies the floor locally from its own trigger
        // events.
        SetFloor(collider.gameObject, m_floorNumber, reason, m_visibleFloors, false);
    }

    public static void SetFloor(GameObject go, int floorNumber, FloorFilter.SetFloorReason reason, bool[] visibleFloors, bool sendRPC)
    {
        if (go != null)
        {
            if (sendRPC)
            {
                NetView view = go.GetComponent<NetView>();

                if (view != null)
                {
                    // Only the owner sends the RPC. NetTargets.All includes the sender, which then
                    // applies the floor through RPC_FloorFilterSetFloor. On non-owners this call
                    // does nothing.
                    if (view.isMine)
                    {
                        int floorBits = 0;
                        for (int i = 0; i < MultiFloor.m_floorCount; ++i)
                        {
                            if (visibleFloors[i])
                            {
                                // Packs floor i + 1 into bit i, matching the decoding in
                                // FloorFilter.RPC_FloorFilterSetFloor.
                                floorBits |= (1 << (i & 31));
                            }
                        }

                        view.RPC("RPC_FloorFilterSetFloor", NetTargets.All, floorNumber, (byte)reason, floorBits);
                    }
                }
                else
                {
                    Debug.LogErrorFormat(go, "FloorVolume.SetFloor - failed to locate NetView on {0}", go.name);
                }
            }
            else
            {
                FloorFilter floorFilter = go.GetComponent<FloorFilter>();
                if (floorFilter != null)
                {
                    floorFilter.SetFloor(floorNumber, reason, visibleFloors, true);
                }
                else
                {
                    // Resolved on first use and cached for all volumes.
                    if (!m_ignoreRaycastLayer.HasValue)
                    {
                        m_ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
                    }

                    if (go.layer != m_ignoreRaycastLayer.Value)
                    {
                        Helpers.ChangeLayersRecursively(go.transform, MultiFloor.FloorNumberToLayer(floorNumber), go.layer, true);
                    }
                }
            }
        }
    }
}
