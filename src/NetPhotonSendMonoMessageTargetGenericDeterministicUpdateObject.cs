using System.Collections.Generic;
using UnityEngine;
using Photon;

/// <summary>
/// Same registration as NetPhotonSendMonoMessageTarget, for classes that also need the
/// deterministic update hooks.
/// </summary>
public abstract class NetPhotonSendMonoMessageTargetGenericDeterministicUpdateObject : PhotonGenericDeterministicUpdateObject
{
    // Instead of referencing monoBehaviours directly, we use this class to add. PhotonNetwork will look for ANY object which is activated and needs sendMonoMessages:
    //          PhotonNetwork.SendMonoMessageTargets.Add(go);

    // By orverriding the next OnEnables / OnDisable and adding the following method onto a gameObject, Scripts of that object will receive callbacks by Photon.
    //ie: void OnJoinedLobby(){}. 
    // Scripts that are on the same GameObject get the callbacks, too.

    protected override void OnEnable()
    {
        // The base runs first on enable and last on disable, so registration always sits inside
        // the base's enabled span.
        base.OnEnable();

        if (PhotonNetwork.SendMonoMessageTargets == null)
        {
            PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
        }

        // Add me to the MessageTarget so that I can relay messages from PhotonEngine
        PhotonNetwork.SendMonoMessageTargets.Add(gameObject);
    }

    protected override void OnDisable()
    {
        // The set is null if no target was ever enabled. Removal drops the whole GameObject from
        // Photon's callbacks.
        if (PhotonNetwork.SendMonoMessageTargets != null)
        {
            PhotonNetwork.SendMonoMessageTargets.Remove(gameObject);
        }

        base.OnDisable();
    }
}
