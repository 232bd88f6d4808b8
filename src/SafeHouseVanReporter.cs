/*
 * Forwards the van-reached-top notification to the swapper singleton cached at Start, and does
 * nothing if there was none then.
 */
using UnityEngine;

public class SafeHouseVanReporter : Photon.MonoBehaviour
{
    SafeHouseVanSwapper m_safeHouseVanSwapper;

    void Start()
    {
        m_safeHouseVanSwapper = SafeHouseVanSwapper.Instance;
    }

    public void OnVanReachedTop()
    {
        if (m_safeHouseVanSwapper != null)
        {
            m_safeHouseVanSwapper.OnVanReachedTop();
        }
    }
}
