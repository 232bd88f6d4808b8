/*
 * Fallback social backend with no real sign-in. Login reports a failed attempt at once, then asks
 * NetGaeSocialManager for the PlatformWin login list and starts a PlatformWin login-list download.
 * The list arrives later through GotLoginList, so GetFriendsList returns the empty starting list
 * until then.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine;

public class NetGaeSocialDefaultImpl : NetGaeISocialImpl
{
    private List<NetGaeSocialManager.Friend> m_FriendsList = new List<NetGaeSocialManager.Friend>();

    public void Init()
    {
    }

    public void Login()
    {
        // Raised before any request, so OnSocialLogin subscribers always see success false with a
        // null user name from this implementation.
        NetGaeSocialManager.LogInAttemptComplete(this,new NetGaeSocialManager.LoginArgs(false, null));
        NetGaeSocialManager.Instance.GetLoginList( NetGaeConfig.PlatformWin, new NetGaeSocialManager.GotLoginListCallback(GotLoginList) );
        // Sync PlatformWin - Accounts
        NetGaeLoginManager.Instance.DownloadLoginList(NetGaeConfig.PlatformWin);
        
    }

    private void GotLoginList( List<NetGaeSocialManager.Friend> friends )
    {
        m_FriendsList = friends;
    }

    public List<NetGaeSocialManager.Friend> GetFriendsList()
    {
        return m_FriendsList;
    }
}
