using System.Collections.Generic;
using UnityEngine;
using Photon;

public abstract class NetPhotonSendMonoMessageTarget : Photon.MonoBehaviour
{
    // Instead of referencing monoBehaviours directly, we use this class to add. PhotonNetwork will look for ANY object which is activated and needs sendMonoMessages:
    //          PhotonNetwork.SendMonoMessageTargets.Add(go);

    // By orverriding the next OnEnables / OnDisable and adding the following method onto a gameObject, Scripts of that object will receive callbacks by Photon.
    //ie: void OnJoinedLobby(){}. 
    // Scripts that are on the same GameObject get the callbacks, too.

    public virtual void OnEnable()
    {
        // The set is created on first use, and PhotonNetwork sends its callbacks only to
        // GameObjects in it. Because it is a set, several target components on one GameObject add
        // it only once.
        if (PhotonNetwork.SendMonoMessageTargets == null)
        {
            PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
        }

        // Add me to the MessageTarget so that I can relay messages from PhotonEngine
        PhotonNetwork.SendMonoMessageTargets.Add(gameObject);
    }

    public virtual void OnDisable()
    {
        // The set is null if no target was ever enabled. Removal takes the whole GameObject out of
        // Photon's callbacks.
        if (PhotonNetwork.SendMonoMessageTargets != null)
        {
            PhotonNetwork.SendMonoMessageTargets.Remove(gameObject);
        }
    }

}
