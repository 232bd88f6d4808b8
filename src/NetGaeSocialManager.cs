/*
 * Front end for social login and player lists that hands login and friends lookups to a
 * NetGaeISocialImpl created in Awake. Results flow out in two ways: the static OnSocialLogin
 * event, raised by implementations through LogInAttemptComplete, and callbacks passed to
 * GetLoginList. GetLoginList runs a coroutine that sends a GET to the login URL with the auth type
 * as a query parameter. It turns the returned player list into Friend objects, applying Base64
 * encoding and decoding when the config enables it.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using MiniJSON;
using Pathfinding.Serialization.JsonFx;

public class NetGaeSocialManager : MonoBehaviour
{
    public class Friend
    {
        public string Name;
        public string Id;
        public string Platform;
    }

    public class LoginArgs : EventArgs
    {
        public LoginArgs(bool success, string userName)
        {
            this.Success = success;
            this.UserName = userName;
        }

        public bool Success;
        public string UserName;
    }

    public delegate void GotLoginListCallback(List<Friend> friends);
    public delegate void OnSocialLoginEventHandler(object sender, LoginArgs args);

    public static event OnSocialLoginEventHandler OnSocialLogin;

    NetGaeISocialImpl m_impl;

    public  static NetGaeSocialManager m_instance = null;

    public static NetGaeSocialManager Instance
    {
        get { return m_instance; }
    }

    void Awake()
    {
        // Keeps the first manager and destroys the whole GameObject of any later one, so only the
        // first creates an implementation.
        if (m_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        m_instance = this;

        // Login and Friends call m_impl directly, so they rely on Awake having run first.
        CreateImpl();
    }

    void Start()
    {
    }


    public void Login()
    {

        m_impl.Login();
        
    }

    /// <summary>
    /// Static so implementations can report without holding a manager reference; with no
    /// subscribers the result is dropped.
    /// </summary>
    public static void LogInAttemptComplete(object sender, LoginArgs args)
    {
        if( OnSocialLogin != null )
        {
            OnSocialLogin(sender, args);
        }
    }

    void CreateImpl()
    {
        // Both branches create the same default implementation.
        if( Application.isEditor )
        {
            m_impl = new NetGaeSocialDefaultImpl();
        }
        else
        {
            m_impl = new NetGaeSocialDefaultImpl();
        }

        m_impl.Init();
    }


    public List<Friend> Friends()
    {
        return m_impl.GetFriendsList();
    }
    
    public void GetLoginList( string authType, GotLoginListCallback callback )
    {
        StartCoroutine(StartGetLoginList(authType,callback));
    }
    
    IEnumerator StartGetLoginList(string authType, GotLoginListCallback callback)
    {
        string encAuthType = authType;
        // With Base64 on, the auth type is turned into ASCII bytes and then Base64, so "ab"
        // becomes "YWI=". The value goes into the URL without further escaping.
        if (NetGaeConfig.Base64Encoding)
        {
            encAuthType = Convert.ToBase64String(System.Text.ASCIIEncoding.ASCII.GetBytes(encAuthType));
        }
        string urlRequest = NetGaeConfig.GetServerAddress + NetGaeConfig.LoginURL;
        string fullUrlRequest = urlRequest + @"?" + NetGaeConfig.LoginAuthTypeKey + @"=" + encAuthType;
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "NetGaeSocialManager : GET : StartGetLoginList : URI = {0}", fullUrlRequest);

        HTTP.Request httpRequest = new HTTP.Request("GET", fullUrlRequest);

        yield return httpRequest.Send();
        // Failures at each stage are only logged and the callback is never invoked, so callers get
        // no signal that the request failed.
        if (httpRequest.exception != null)
        {
            Debug.Log(httpRequest.exception);
        }
        else
        {
            int status = httpRequest.response.status;
            if (status != 200)
            {
                Debug.LogError("NetGaeSocialManager: StartGetLoginList: !ERROR Got status: " + status);
            }
            else
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "NetGaeSocialManager : StartGetLoginList : Response = {0}", httpRequest.response.Text);

                IDictionary response = (IDictionary)Json.Deserialize(httpRequest.response.Text);

                // A null parse result is skipped without a callback.
                if( response != null )
                {
                    IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];
                    IList playerList = (IList)dataSection[NetGaeConfig.RPlayerListKey];
                    
                    if (playerList != null)
                    {
                        var len = playerList.Count;
                        List<Friend> domainList = new List<Friend>();
                        for (int i = 0; i < len; i++)
                        {
                            Friend playerEntry = new Friend();
                            IDictionary player = (IDictionary)playerList[i];
                            playerEntry.Name = (string)player[NetGaeConfig.RPlayerNameKey];
                            playerEntry.Id = (string)player[NetGaeConfig.RPlayerIdKey];
                            playerEntry.Platform = (string)player[NetGaeConfig.RPlayerAuthKey];
                            // Each field is decoded from Base64 back to ASCII, which reverses the
                            // encoding applied to the auth type.
                            if (NetGaeConfig.Base64Encoding)
                            {
                                playerEntry.Name = System.Text.ASCIIEncoding.ASCII.GetString(Convert.FromBase64String(playerEntry.Name));
                                playerEntry.Id = System.Text.ASCIIEncoding.ASCII.GetString(Convert.FromBase64String(playerEntry.Id));
                                playerEntry.Platform = System.Text.ASCIIEncoding.ASCII.GetString(Convert.FromBase64String(playerEntry.Platform)); 
                            }
                            domainList.Add(playerEntry);
                        }
                        
                        // The callback gets a newly built list each time; a player list with no
                        // entries still invokes it, with an empty list.
                        if (callback != null)
                        { 
                            callback.Invoke (domainList);
                        }
                    }
                }
            }
        }
    }



}
