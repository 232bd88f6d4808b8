using UnityEngine;

/// <summary>
/// Networked player character: registers itself with the room manager on Start and, on destroy,
/// removes its user, net ID mapping, tokens and room entry, all keyed by its view ID.
/// </summary>
[RequireComponent(typeof(PhotonView))]
[DisallowMultipleComponent]
public class NetPlayerCharacter : NetPhotonSendMonoMessageTarget
{
    private PhotonView m_playerPhotonView;
    private UserManager m_userManager;
    private int m_masterClientIDOnJoin;

    public void Start()
    {
        m_playerPhotonView = GetComponent<PhotonView>();
        m_userManager = UserManager.Instance;

        if (NetConfig.NetPhotonTTY)
        {
            Debug.Log("NetPlayerCharacter: CREATE : view = " + m_playerPhotonView.name + " ViewID = " + m_playerPhotonView.viewID);
        }

        UserManager userManager = UserManager.Instance;
        if (userManager != null)
        {
            NetRoomManager.NetPhotonPlayer player = new NetRoomManager.NetPhotonPlayer(m_playerPhotonView.name, m_playerPhotonView.ownerId, m_playerPhotonView.viewID, m_playerPhotonView.isMine, false);
            NetRoomManager.Instance.AddNetPlayer(player);
        }

        // Remembered so a later disconnect of the master client present at join time is not
        // treated as an ordinary client leaving.
        m_masterClientIDOnJoin = NetManager.masterClientID;
    }

    public void OnDestroy()
    {
        // Fetched again because Start may not have run before destruction, leaving the cached view
        // null.
        m_playerPhotonView = GetComponent<PhotonView>();

        if (NetConfig.NetPhotonTTY)
        {
            Debug.Log("NetPlayerCharacter: DESTROY : view = " + m_playerPhotonView.name + " ViewID = " + m_playerPhotonView.viewID);
        }

        if (m_userManager != null)
        {
            // This gets called during OnLeftRoom but while all networked objects are still alive. Need to delete the player and their token
            // information now before those goes away, otherwise it will cause errors due to the token/photon information not existing

            m_userManager.NetworkDestroyPlayer(m_playerPhotonView.viewID);
            // Mapping and tokens are released after the player is destroyed, and controller
            // mappings are enforced last so they see the final set of players.
            m_userManager.ReleaseNetIDMapping(m_playerPhotonView.viewID);
            NetTokenManager.Instance.ClearAllTokensOwnedBy(m_playerPhotonView.viewID);
            m_userManager.EnforceNetworkControllerMappings();
        }

        // Runs even without a user manager so the room list never keeps a stale entry.
        NetRoomManager.Instance.RemoveNetPlayer(m_playerPhotonView.ownerId, m_playerPhotonView.viewID);

        m_playerPhotonView = null;
    }

    public void OnPhotonPlayerConnected(PhotonPlayer Player)
    {
        Debug.Log("OnPhotonPlayerConnected: " + Player.ToStringFull());
    }

    public void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        Debug.Log("OnPhotonPlayerDisconnected: " + player.ToStringFull());

        // Only the master client reacts, and not when the leaver is the master at join time or
        // now, since that case is a host migration.
        if (NetManager.isMasterClient && m_masterClientIDOnJoin != player.ID && NetManager.masterClientID != player.ID)
        {
            NetManager.Instance.OnClientDisconnectEvent();
        }

        if (m_userManager != null)
        {
            m_userManager.OnClientDisconnected(player.ID);
        }

        // Check if everyone has loaded the next level or is back in the lobby. This will be called primarily when coming back to the lobby because loading levels is usually very slow and any network communication sent between levels would be deleted
        NetRoomManager.Instance.SendPlayerLevelLoadedComplete();
    }
}
