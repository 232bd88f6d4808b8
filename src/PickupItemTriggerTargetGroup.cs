using UnityEngine;

public class PickupItemTriggerTargetGroup : MonoBehaviour
{
    public PickupItemTriggerTarget[] m_pickupItemTriggerTargets;

    /// <summary>
    /// Done in Awake so every target has its group set before any Start runs.
    /// </summary>
    void Awake()
    {
        // We need to connect the triggers back to this object
        foreach (PickupItemTriggerTarget pickupItemTriggerTarget in m_pickupItemTriggerTargets)
        {
            pickupItemTriggerTarget.PickupItemTriggerTargetGroup = this;
        }
    }
}
