/*
 * Keeps a static map from each enabled GameObject carrying this component to its serialized door
 * references. The entry is added in OnEnable and removed in OnDisable, so lookups in
 * AllCorrespondingDoors only find objects that are currently enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CorrespondingDoors : MonoBehaviour
{
    public static Dictionary<GameObject, DoorInformation> AllCorrespondingDoors = new Dictionary<GameObject, DoorInformation>();

    [Serializable]
    public class DoorInformation
    {
        public GameObject m_Door;
        public GameObject m_PhysicsDoor;
        public Door m_DoorComponent;
    }

    public DoorInformation m_CorrespondingDoors = new DoorInformation();
    /// <summary>
    /// Tracks whether this component's entry is in the map, so each add is paired with exactly one
    /// remove.
    /// </summary>
    private bool m_Added = false;

    private void OnEnable()
    {
        if (!m_Added)
        {
            AllCorrespondingDoors.Add(this.gameObject, m_CorrespondingDoors);
            m_Added = true;
        }
    }

    private void OnDisable()
    {
        if (m_Added)
        {
            AllCorrespondingDoors.Remove(this.gameObject);
            m_Added = false;
        }
    }
}
