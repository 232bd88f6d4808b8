/*
 * Photon observer on a NetView whose serialize callback, gated by a static switch, sends and reads
 * no data.
 */
using UnityEngine;

[RequireComponent(typeof(NetView))]
public class NetSceneCameraSync : MonoBehaviour, IPunObservable
{
    public static bool SyncEnabled = true;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (SyncEnabled)
        {
        }
    }
}
