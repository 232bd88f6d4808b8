// Stand-in for Photon PUN: PhotonView (view ids, ownership, RPCs run on this client), Photon.MonoBehaviour, PunRPC, PhotonStream, PhotonMessageInfo.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        PhotonView m_view;
        public PhotonView photonView { get { if (m_view == null) m_view = GetComponent<PhotonView>(); return m_view; } }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, double time, PhotonView view) { sender = player; timestamp = time; photonView = view; }
}

public class PhotonStream
{
    readonly List<object> m_data;
    int m_read;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        m_data = incomingData != null ? new List<object>(incomingData) : new List<object>();
    }

    public bool isWriting { get; private set; }

    public void SendNext(object obj) { if (isWriting) m_data.Add(obj); else Debug.LogError("Error: you cannot write/send to a stream that is in read mode"); }

    public object ReceiveNext() { return isWriting ? null : m_data[m_read++]; }

    public void Serialize<T>(ref T value)
    {
        if (isWriting) m_data.Add(value);
        else if (m_read < m_data.Count) value = (T)m_data[m_read++];
    }

    public object[] ToArray() { return m_data.ToArray(); }
}

public class PhotonView : Photon.MonoBehaviour
{
    int m_viewID;
    int m_ownerId;
    public ViewSynchronization synchronization;
    public List<Component> ObservedComponents;

    public int viewID
    {
        get { return m_viewID; }
        set
        {
            PhotonNetwork.UnregisterView(this, m_viewID);
            m_viewID = value;
            m_ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
            if (value != 0) PhotonNetwork.RegisterView(this);
        }
    }

    public int ownerId { get { return m_ownerId; } set { m_ownerId = value; } }
    public int OwnerActorNr { get { return m_ownerId; } }
    public int CreatorActorNr { get { return m_viewID / PhotonNetwork.MAX_VIEW_IDS; } }
    public bool isSceneView { get { return CreatorActorNr == 0; } }
    public PhotonPlayer owner { get { return PhotonPlayer.Find(m_ownerId); } }
    public bool isOwnerActive { get { return m_ownerId != 0 && owner != null; } }

    public bool isMine
    {
        get { return m_ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); }
    }

    public static PhotonView Find(int viewID) { return PhotonNetwork.FindView(viewID); }

    public void EnsureRegistered() { if (m_viewID != 0) PhotonNetwork.RegisterView(this); }

    public void EnsureUnregistered() { PhotonNetwork.UnregisterView(this, m_viewID); }

    protected virtual void OnDestroy() { EnsureUnregistered(); }

    // No other client exists to refuse, so the request is granted at once.
    public void RequestOwnership() { m_ownerId = PhotonNetwork.player.ID; }

    /// <summary>
    /// Only this client learns the new owner, unlike PUN, which also tells the other clients.
    /// </summary>
    public void TransferOwnership(int newOwnerId) { m_ownerId = newOwnerId; }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!CanSend(methodName)) return;
        switch (target)
        {
            // Only this client runs the RPC here; PUN also sends it to every other client in the
            // room.
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                Execute(methodName, parameters);
                break;
            // Skipped unless this client is the master; PUN sends it to the master client.
            case PhotonTargets.MasterClient:
                if (PhotonNetwork.isMasterClient) Execute(methodName, parameters);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                PhotonNetwork.Dispatch(() => { if (this != null) Execute(methodName, parameters); });
                break;
        }
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (CanSend(methodName) && targetPlayer != null && targetPlayer.isLocal) Execute(methodName, parameters);
    }

    bool CanSend(string methodName)
    {
        if (PhotonNetwork.inRoom || PhotonNetwork.offlineMode) return true;
        Debug.LogWarning("RPC method '" + methodName + "' not sent: the client is not in a room.");
        return false;
    }

    // Runs the [PunRPC] method of that name on each component of this object, adding the PhotonMessageInfo when the method takes one.
    void Execute(string methodName, object[] parameters)
    {
        parameters = parameters ?? new object[0];
        if (PhotonNetwork.PhotonRpcTTY)
            gameObject.SendMessage("OnExecuteRPC", new object[] { m_viewID, methodName, parameters }, SendMessageOptions.DontRequireReceiver);
        bool found = false;
        foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
        {
            for (Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
                    object[] args = Arguments(m.GetParameters(), parameters);
                    if (args == null) continue;
                    found = true;
                    m.Invoke(mb, args);
                }
            }
        }
        if (!found)
            Debug.LogError(string.Format("PhotonView with ID {0} has no method \"{1}\" marked with the [PunRPC] attribute that takes {2} argument(s).", m_viewID, methodName, parameters.Length));
    }

    object[] Arguments(ParameterInfo[] ps, object[] parameters)
    {
        bool withInfo = ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != parameters.Length && !withInfo) return null;
        for (int i = 0; i < parameters.Length; i++)
            if (parameters[i] != null ? !ps[i].ParameterType.IsInstanceOfType(parameters[i]) : ps[i].ParameterType.IsValueType) return null;
        if (!withInfo) return parameters;
        object[] args = new object[ps.Length];
        parameters.CopyTo(args, 0);
        args[parameters.Length] = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
        return args;
    }
}
