using UnityEngine;
using System.Collections.Generic;

public class CoverPoint : MonoBehaviour
    {
    private NetView m_NetView = null;
    private Collider m_Collider = null;
    public GameObject m_ShadowVolume = null;
    /// <summary>
    /// Starts at -1. The ownership checks compare against NetView.kInvalidNetworkId, so the two
    /// values must match for the first request to ever succeed.
    /// </summary>
    private int m_CurrentOwnershipNetID = -1;

    const int AllCoverPointsReserveCapacity = 64;
    static readonly Dictionary<GameObject, CoverPoint> m_GameObjectToCoverPoint = new Dictionary<GameObject, CoverPoint>(AllCoverPointsReserveCapacity);

    public bool CoverPointActive
        {
        get; private set;
        }

    void OnEnable()
        {
        // Add throws if the same GameObject is already registered, so each GameObject must carry
        // only one enabled CoverPoint.
        m_GameObjectToCoverPoint.Add(gameObject, this);
        }

    void OnDisable()
        {
        m_GameObjectToCoverPoint.Remove(gameObject);
        }

    void Start()
        {
        m_NetView = GetComponent<NetView>();
        m_Collider = GetComponent<Collider>();
        }

    /// <summary>
    /// EnableCoverPoint, ensure that the server syncs this with players on the user end as well
    /// </summary>
    public void EnableCover(NetView RequestingPlayerNetView)
        {
        if (RequestingPlayerNetView != null && RequestingPlayerNetView.isMine)
            {
            m_NetView.RPC("RPC_EnableCover", NetTargets.All);
            }
        }

    /// <summary>
    /// DisableCoverPoint, ensure that the server syncs this with players on the user end as well
    /// </summary>
    public void DisableCover(NetView RequestingPlayerNetView)
        {
        if (RequestingPlayerNetView != null && RequestingPlayerNetView.isMine)
            {
            m_NetView.RPC("RPC_DisableCover", NetTargets.All);
            }
        }

    /// <summary>
    /// RequestTakedownCoverOwnerShip, call this to request ownership, the Master Client will send a response
    /// to each client.
    /// </summary>
    public void RequestOwnership(NetView RequestingPlayerNetView)
        {
        if (RequestingPlayerNetView != null && RequestingPlayerNetView.isMine)
            {
            m_NetView.RPC("RPC_RequestOwnership", NetTargets.MasterClient, (short)RequestingPlayerNetView.netViewID);
            }
        }

    /// <summary>
    /// ReleaseTakedownCoverOwnerShip, release our ownership of the Cover Takedown Entity.
    /// </summary>
    public void ReleaseCoverOwnerShip(NetView RequestingPlayerNetView)
        {
        if (RequestingPlayerNetView != null && RequestingPlayerNetView.isMine)
            {
            m_NetView.RPC("RPC_ReleaseOwnership", NetTargets.MasterClient);
            }
        }

    /// <summary>
    /// RPC_RequestOwnership, handled on the Master Client, grants ownership if nobody owns the cover point yet
    /// </summary>
    [PunRPC]
    void RPC_RequestOwnership(short RequestingPlayerNetID)
        {
        // Allow us to reqeust ownership and receive our owner ship reply
        if (m_CurrentOwnershipNetID == NetView.kInvalidNetworkId)
            {
            m_CurrentOwnershipNetID = RequestingPlayerNetID;
            m_NetView.RPC("RPC_RequestOwnershipReponse", NetTargets.All, RequestingPlayerNetID);
            }
        }

    [PunRPC]
    void RPC_RequestOwnershipReponse(short RequestingPlayerNetID)
        {
        foreach (UserManager.Player otherplayer in UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
            // Every peer gets the response, but only the player whose net view ID matches is told
            // it was accepted.
            if (otherplayer.NetView.netViewID == RequestingPlayerNetID)
                {
                otherplayer.PlayerControl.ProcessAcceptedCoverOwnershipRequest(this);
                }
            }
        }

    [PunRPC]
    void RPC_ReleaseOwnership()
        {
        if (m_CurrentOwnershipNetID != NetView.kInvalidNetworkId)
            {
            // Clears to -1 without checking who sent it, so any client's release frees the point.
            m_CurrentOwnershipNetID = -1;
            }
        }

    [PunRPC]
    void RPC_EnableCover()
        {
        m_Collider.enabled = true;
        m_ShadowVolume.SetActive(true);

        CoverPointActive = true;
        }

    [PunRPC]
    void RPC_DisableCover()
        {
        m_Collider.enabled = false;
        m_ShadowVolume.SetActive(false);

        CoverPointActive = false;
        }

    /// <summary>
    /// With nullOK true, a missing or null object returns null silently; otherwise the miss is
    /// logged as an error.
    /// </summary>
    public static CoverPoint GetCoverPoint(GameObject go, bool nullOK = false)
        {
        if (go != null)
            {
            CoverPoint cp;
            if (m_GameObjectToCoverPoint.TryGetValue(go, out cp))
                {
                return cp;
                }
            else if (!nullOK)
                {
                Debug.LogError("Unknown CoverPoint " + go.ToString(), go);
                }
            }
        else if (!nullOK)
            {
            Debug.LogError("CoverPoint.GetCoverPoint - passed in null go");
            }
        return null;
        }
    }
