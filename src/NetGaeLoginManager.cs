/*
 * Logs the player into a backend game service over HTTP once a primary user profile exists, then
 * stores the player data the server returns and passes it on to patching, analytics and
 * leaderboard code. Each frame, DUOUpdate polls until the social manager's Login can be called,
 * which happens once. The social login event then starts the Login coroutine, using either the
 * social user name or, as a fallback, the Steam ID. A failed request retries with a delay that
 * doubles up to 60 seconds, and a successful one resets the retry state and raises OnLoginSuccess.
 * A separate GET path downloads a capped list of players and replaces the stored list through a
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using Steamworks;
using MiniJSON;

/// <summary>
/// Single scene manager that is driven through the deterministic update base class rather than
/// Unity's own Update.
/// </summary>
public class NetGaeLoginManager : GenericDeterministicUpdateObject
{
    public delegate void OnSuccessfulLoginEventHandler(object sender, System.EventArgs args);
    /// <summary>
    /// Static event, raised only at the very end of a successful login response, after player data,
    /// patching, analytics and the leaderboard post have all been applied.
    /// </summary>
    public static event OnSuccessfulLoginEventHandler OnLoginSuccess;

    /// <summary>
    /// Static flag that is set as soon as the social login is requested and is never cleared in
    /// this class, so the social login is requested at most once per process.
    /// </summary>
    private static bool m_gaeLoginStarted = false;
    /// <summary>
    /// Singleton reference assigned in Awake; the Instance getter returns it as is and can be null
    /// before any manager has woken.
    /// </summary>
    private static NetGaeLoginManager _instance = null;
    // Player data
    NetGaePlayerData m_PlayerData = new NetGaePlayerData();

    // Login List
    List<NetGaePlayer> m_gaePlayerLoginDetails = new List<NetGaePlayer>();
    
    // Error handlers
    private int m_lastLogInErrorStatus = -1;
    /// <summary>
    /// Retry wait in seconds: RetryLogin waits the current value and then doubles it, giving waits
    /// of 1, 2, 4, 8, 16, 32 and then 60 seconds (64 is capped to 60). A successful login resets it
    /// to 1.
    /// </summary>
    private float m_loginRetryDelay = 1f;

    public override bool DoFixedUpdate{ get{ return false; }}
    public override bool DoLateUpdate{ get{ return false; }}
    /// <summary>
    /// Only the per-frame update is enabled, because DUOUpdate has to keep polling until login can
    /// start.
    /// </summary>
    public override bool DoUpdate{ get{ return true; }}

    /// <summary>
    /// Returns the live list reference. OnGaePlayerListServerCallback clears that object and then
    /// swaps in a new one, so a caller holding an older reference ends up with an emptied list.
    /// </summary>
    public List<NetGaePlayer> GaeLoginPlayerList { get { return m_gaePlayerLoginDetails; }}

    
    public static NetGaeLoginManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Enforces a single manager: a second instance throws during Awake, before it can overwrite
    /// _instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (_instance != null)
        {
            throw new Exception("You cannot have multiple managers");
        }
        _instance = this;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Paired with the unsubscribe in OnDisable, so a disabled manager does not react to social
        // login results.
        NetGaeSocialManager.OnSocialLogin += this.HandleOnSocialLogin;
    }

    protected override void OnDisable()
    {
        NetGaeSocialManager.OnSocialLogin -= this.HandleOnSocialLogin;

        base.OnDisable();
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // Runs every frame; once the static flag is set, StartGAELogin does nothing but the flag
        // check.
        StartGAELogin();
    }

    private void StartGAELogin()
    {
        ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;

        // Login waits until profile persistence exists and has a primary user profile. The flag
        // then stops any repeat request on later frames.
        if (!m_gaeLoginStarted && profilePersistence != null && profilePersistence.GetPrimaryUserProfile() != null)
        {
            NetGaeSocialManager.Instance.Login();
            m_gaeLoginStarted = true;	
        }
    }

    private void HandleOnSocialLogin(object sender, NetGaeSocialManager.LoginArgs args)
    {
        if (args.Success)
        {
            // A successful social login posts the Windows platform type, with the social user name
            // passed as both the user name and the password.
            StartCoroutine(Login(NetGaeConfig.PlatformWin, args.UserName, args.UserName));
        }
        else if (SteamManager.Initialized)
        {
            // On a failed social login the client falls back to Steam, where the 64-bit Steam ID
            // in decimal string form serves as both user name and password.
            CSteamID steamId = SteamUser.GetSteamID();
            string username = steamId.ToString();

            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "NetGaeLoginManager : UNITY_STEAM username = {0}", username);
            }

            StartCoroutine(Login(NetGaeConfig.PlatformSteam, username, username));
        }
        else
        {
            // No login is attempted on this path, and because m_gaeLoginStarted is already true,
            // StartGAELogin will not request another social login.
            Debug.LogWarning("Steam not initialised so will not log in to GAE");
        }
    }

    /// <summary>
    /// Reports logged in when either the id or the name is non-empty. Both start empty in
    /// NetGaePlayerData, and a successful Login fills them; the GetLoginName setter can also make
    /// this true.
    /// </summary>
    public bool GetGAELoginStatus
    {
        get
        {
            if ((m_PlayerData.PlayerId != string.Empty) ||
                (m_PlayerData.PlayerName != string.Empty))
            {
                return true;
            }
            return false;
        }
    }

    public string GetLoginID
    {
        get { return m_PlayerData.PlayerId; }
    }

    public string GetLoginName
    {
        get { return m_PlayerData.PlayerName; }
        set { m_PlayerData.PlayerName = value; }
    }

    /// <summary>
    /// Holds the value decoded during login. Setting it here only changes the stored flag and does
    /// not call NetConfig.SetServerPatchingControl.
    /// </summary>
    public bool GetGamePatchable
    {
        get { return m_PlayerData.Patchable; }
        set { m_PlayerData.Patchable = value; }
    }

    public string LoginAnalyticsTracker
    {
        get { return m_PlayerData.AnalyticsTracker; }
        set { m_PlayerData.AnalyticsTracker = value; }
    }

    public string LoginAnalyticsEvents
    {
        get { return m_PlayerData.AnalyticsEvents; }
        set { m_PlayerData.AnalyticsEvents = value; }
    }

    public string LoginDebugHelper
    {
        get { return m_PlayerData.DebugHelpers; }
        set { m_PlayerData.DebugHelpers = value; }
    }
    
    public string LoginNetDebugHelper
    {
        get { return m_PlayerData.NetDebugHelpers; }
        set { m_PlayerData.NetDebugHelpers = value; }
    }
    
    /// <summary>
    /// Returns the shared data object itself, so callers see the fields that later logins
    /// overwrite.
    /// </summary>
    public NetGaePlayerData Player
    {
        get { return m_PlayerData; }
    }
    
    /// <summary>
    /// ErrorHandler_LoginAction
    /// </summary>
    internal void ErrorHandler_LoginAction(string authType, string userName, string password)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "ErrorHandler_LoginAction : RESCHEDULE -- authType={0} userName={1}", authType, userName);
        }

        // Each failure starts its own RetryLogin coroutine. Because a failed Login calls back
        // here, the retries chain one after another with a growing delay.
        StartCoroutine(RetryLogin(authType, userName, password));
    }

    /// <summary>
    /// Waits the current delay, doubles it for the next failure, then runs a full Login and waits
    /// for it to finish.
    /// </summary>
    private IEnumerator RetryLogin(string authType, string userName, string password)
    {
        yield return new WaitForSeconds(m_loginRetryDelay);
        m_loginRetryDelay = Mathf.Min(m_loginRetryDelay * 2f, 60f);
        yield return StartCoroutine(Login(authType, userName, password));
    }

    /// <summary>
    /// IEnumerator Login
    /// </summary>
    IEnumerator Login(string authType, string userName, string password)
    {
        // Builds a POST form with three fields: auth type, user name and password. Whether the
        // values are Base64 encoded depends on NetGaeConfig.Base64Encoding.
        WWWForm loginForm = new WWWForm();

        if (NetGaeConfig.Base64Encoding)
        {
            // Update the parameters to encode the fields in Base64Encoding.
            string encAuthType = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(authType));
            // Values are turned into ASCII bytes before Base64 encoding, so any non-ASCII
            // character becomes '?'. For example, "abc" is sent as "YWJj".
            string encUsername = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(userName));
            string encPassword = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(password));

            loginForm.AddField(NetGaeConfig.LoginAuthTypeKey, encAuthType);
            loginForm.AddField(NetGaeConfig.LoginUserNameKey, encUsername);
            loginForm.AddField(NetGaeConfig.LoginPasswordKey, encPassword);

            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "Login : authType={0} username={1}", authType, userName);
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "Login : encAuthType={0} encUsername={1}", encAuthType, encUsername);
            }
        }
        else
        {
            loginForm.AddField(NetGaeConfig.LoginAuthTypeKey, authType);
            loginForm.AddField(NetGaeConfig.LoginUserNameKey, userName);
            loginForm.AddField(NetGaeConfig.LoginPasswordKey, password);

            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "Login : authType={0} username={1}", authType, userName);
            }
        }

        // The login endpoint is the server address followed by the login path; the GET list
        // request builds its URL from the same parts.
        string urlRequest = NetGaeConfig.GetServerAddress + NetGaeConfig.LoginURL;
        HTTP.Request httpRequest = new HTTP.Request("POST", urlRequest, loginForm);
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "Login : POST - url = {0}", urlRequest);
        
        // Suspends the coroutine until the HTTP request completes or fails.
        yield return httpRequest.Send();
        
        // A transport failure, such as no connection, is logged every time and then retried.
        if (httpRequest.exception != null)
        {
            Debug.LogErrorFormat("NetGaeLoginManager.Login: !ERROR Failed to Login to GAE services - exception ={0}", httpRequest.exception);

            // Schedule again
            ErrorHandler_LoginAction(authType, userName, password);
        }
        else
        {
            int status = httpRequest.response.status;

            if (status != 200)
            {
                // A non-200 status is logged only when it differs from the previous one. For
                // example, the sequence 500, 500, 503 logs 500 once and 503 once, while every
                // failure is still retried.
                if (status != m_lastLogInErrorStatus)
                {
                     Debug.LogErrorFormat("NetGaeLoginManager.Login: !ERROR Failed to Login to GAE services - status: {0}", status);
                     m_lastLogInErrorStatus = status;      
                }
            
                // Schedule again
                ErrorHandler_LoginAction(authType, userName, password);
            }
            else
            {
                // Success clears the remembered error status and the backoff, so a later failure
                // starts again at a 1 second wait.
                m_lastLogInErrorStatus = -1;
                m_loginRetryDelay = 1f;

                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "Login : POST - response = {0}", httpRequest.response.Text);

                // The response must be a JSON object with a data section. Each field is cast to
                // string, so the server has to send every value, including patchable, as a string.
                var response = Json.Deserialize(httpRequest.response.Text) as IDictionary;
                var data = response[NetGaeConfig.DataTypeKey] as IDictionary;

                m_PlayerData.PlayerId = (string)data[NetGaeConfig.RLoginPlayerIdKey];
                m_PlayerData.PlayerName = (string)data[NetGaeConfig.RLoginUserNameKey];

                m_PlayerData.SessionId = (string)data[NetGaeConfig.RLoginSessionIdKey];
                string szPatchable = (string)data[NetGaeConfig.RLoginPatchableKey];
                m_PlayerData.AnalyticsTracker = (string)data[NetGaeConfig.RLoginATrackersKey];
                m_PlayerData.AnalyticsEvents = (string)data[NetGaeConfig.RLoginAEventsKey];
                m_PlayerData.DebugHelpers = (string)data[NetGaeConfig.RLoginDebugKey];
                m_PlayerData.NetDebugHelpers = (string)data[NetGaeConfig.RLoginNetDebugKey];
                
                // Decode the base64 into the appropriate format
                if (NetGaeConfig.Base64Encoding) 
                {
                    // With Base64 enabled, each stored field is decoded back from Base64 and read
                    // as ASCII text before it is used below.
                    m_PlayerData.PlayerName = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(m_PlayerData.PlayerName));
                    m_PlayerData.PlayerId = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(m_PlayerData.PlayerId));
                    
                    m_PlayerData.SessionId = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(m_PlayerData.SessionId));
                    szPatchable = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(szPatchable));
                    m_PlayerData.AnalyticsTracker = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(m_PlayerData.AnalyticsTracker));
                    m_PlayerData.AnalyticsEvents = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(m_PlayerData.AnalyticsEvents));
                    m_PlayerData.DebugHelpers = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(m_PlayerData.DebugHelpers));
                    m_PlayerData.NetDebugHelpers = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(m_PlayerData.NetDebugHelpers));
                }
                
                // Apply the patching information to this client
                if((szPatchable.Equals("True") == true) || (szPatchable.Equals("true") == true)) 
                {
                    // Patching is enabled only for exactly "True" or "true". Any other text, such
                    // as "TRUE" or "1", leaves Patchable false.
                    m_PlayerData.Patchable = true;
                }
                else if((szPatchable.Equals("False") == true) || (szPatchable.Equals("false") == true)) 
                {
                    m_PlayerData.Patchable = false;
                }
                else 
                {
                    m_PlayerData.Patchable = false;
                }

                // The patching flag is applied first. Analytics are then set up with the server's
                // trackers and events before the session starts, so the login event is logged
                // under that configuration.
                NetConfig.SetServerPatchingControl(m_PlayerData.Patchable);

                // Apply the analytics that will be tracked and sent
                NetAnalytics.UpdateAnalyticsTrackersAndEvents(m_PlayerData.AnalyticsTracker, m_PlayerData.AnalyticsEvents);

                // Track the login of the player
                NetAnalytics.Instance.StartSession();
                NetAnalytics.Instance.LogEvent(NetAnalytics.EventCategory.NETWORK, NetAnalytics.EventAction.LOGIN, "GAE_LOGIN_CALLBACK", 1L);

                // After logging, a leaderboard score of 1 is posted under NetGaeConfig.LoginID for
                // this player id. Then OnLoginSuccess is raised, so subscribers see fully
                // populated data.
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "Login : POST - NetGaeConfig.LoginID");

                // Update : posting a leaderboard score
                NetGaeLeaderboardManager.Instance.PostLeaderboardScore(NetGaeConfig.LoginID, false, m_PlayerData.PlayerId, 1);

                // Inform successful login
                if (OnLoginSuccess != null)
                    OnLoginSuccess(this, new System.EventArgs());
            } 
        }
    }

    /// <summary>
    /// OnGaePlayerListServerCallback
    /// </summary>
    public void OnGaePlayerListServerCallback(string platform, List<NetGaePlayer> dlGaePlayerList)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "OnGaePlayerListServerCallback : platform: {0} dlGaePlayerList: {1}", platform, dlGaePlayerList.Count);

        //if a list has been sent to us, apply it to the variable, otherwise just use what has already been loaded
        if (dlGaePlayerList != null && dlGaePlayerList.Count >= 0)
        {
            // The number of copied rows is capped at LbMaxRowsLogin. For example, with 30 entries
            // and a cap of 25, only the first 25 are kept.
            int iRowCount = dlGaePlayerList.Count;
            if (iRowCount > NetGaeConfig.LbMaxRowsLogin)
            {
                iRowCount = NetGaeConfig.LbMaxRowsLogin;
            }

            List<NetGaePlayer> playersDetailList = new List<NetGaePlayer>();

            playersDetailList.Clear();
            // Clears the old list object in place, which empties it for anyone holding the
            // reference. The new list is assigned once the copy loop finishes.
            m_gaePlayerLoginDetails.Clear();

            for (int i = 0; i < iRowCount; i++)
            {
                NetGaePlayer dlPlayersDetail = dlGaePlayerList[i];

                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "GaePlayer [{0}/{1}] name:[{2}] key:[{3}] sku:[{4}]", i, iRowCount, dlPlayersDetail.PlayerName, dlPlayersDetail.PlayerId, dlPlayersDetail.PlayerPlatform);

                // Each entry is copied into a new NetGaePlayer, so later changes to the downloaded
                // objects through their setters do not alter the stored list.
                NetGaePlayer playersDetail = new NetGaePlayer(dlPlayersDetail.PlayerName, dlPlayersDetail.PlayerId, dlPlayersDetail.PlayerPlatform);

                playersDetailList.Add(playersDetail);
            }
            
            m_gaePlayerLoginDetails = playersDetailList;
        }
    }

    public void DownloadLoginList(string platform)
    {
        // Starts the download without waiting for it; the result arrives later through
        // OnGaePlayerListServerCallback.
        StartCoroutine(GetGaeLoginPlayersList(platform, OnGaePlayerListServerCallback));
    }

    public delegate void OnGetLoginListCallback(string platform, List<NetGaePlayer> gaePlayersList);

    /// <summary>
    /// Sends a GET with the platform as the auth type query parameter. Failures are only logged and
    /// are not retried, unlike Login.
    /// </summary>
    IEnumerator GetGaeLoginPlayersList(string platform, OnGetLoginListCallback callback)
    {
        // With Base64 enabled, the platform is encoded in the same way as the login fields before
        // it is placed in the query string.
        string encAuthType = platform;
        if (NetGaeConfig.Base64Encoding)
        {
            // Update the parameters to encode the fields in Base64Encoding.
            encAuthType = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encAuthType));
        }

        // Construct the query request
        string urlRequest =  NetGaeConfig.GetServerAddress + NetGaeConfig.LoginURL + "?" + NetGaeConfig.LoginAuthTypeKey + "=" + encAuthType;
        
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin)) 
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "NetGaeLoginManager : GetGaeLoginPlayersList : URI = {0}", urlRequest);
        
        HTTP.Request httpRequest = new HTTP.Request("GET", urlRequest);
        
        // Get the response
        yield return httpRequest.Send();
        
        if (httpRequest.exception != null)
        {
            Debug.LogWarning(httpRequest.exception);
        }
        else
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLogin))
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLogin, "GetGaeLoginPlayersList : response:{0}", httpRequest.response.Text);
            
            if (httpRequest.exception != null) 
            {
                Debug.LogWarning(httpRequest.exception);
            } 
            else 
            {
                // Update the player list
                List<NetGaePlayer> results = new List<NetGaePlayer>();
                // If the response text is not a JSON object, response is null and the else branch
                // logs the raw text.
                var response = Json.Deserialize(httpRequest.response.Text) as IDictionary;
                
                if (response != null)
                {
                    var dataSection = response[NetGaeConfig.DataTypeKey] as IDictionary;
                    var playersList = dataSection[NetGaeConfig.RPlayerListKey] as IList;

                    // The number of rows to read stays 0 when the data section has no player list,
                    // and is capped at LbMaxRowsLogin otherwise.
                    int gaePlayerListSize = 0;
                    if (playersList != null)
                    {
                        if (playersList.Count > NetGaeConfig.LbMaxRowsLogin)
                        {
                            gaePlayerListSize = NetGaeConfig.LbMaxRowsLogin;
                        }
                        else
                        {
                            gaePlayerListSize = playersList.Count;
                        }
                    }

                    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
                        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "GetGaeLoginPlayersList : platform:{0} gaePlayerListSize={1}", platform, gaePlayerListSize);
                    
                    if (playersList != null)
                    {
                        for (int i = 0; i < gaePlayerListSize; ++i)
                        {
                            // Get the player information
                            var gaePlayer = playersList[i] as IDictionary;
                            // Each list entry is read as a dictionary holding a name, an id and a
                            // platform key, all as strings.
                            string playername = (string)gaePlayer[NetGaeConfig.RPlayerNameKey];
                            string playerkey = (string)gaePlayer[NetGaeConfig.RPlayerIdKey];
                            string playersku = (string)gaePlayer[NetGaeConfig.RPlayerAuthKey];
                            
                            // Decode the base64 into the appropriate format
                            if (NetGaeConfig.Base64Encoding) 
                            {
                                // Decodes the three values in the same way as the login fields
                                // when Base64 is enabled.
                                playername = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(playername));
                                playerkey = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(playerkey));
                                playersku = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(playersku));
                            }
                            
                            // Build the player list
                            results.Add(new NetGaeLoginManager.NetGaePlayer(playername, playerkey, playersku));
                        }
                    }

                    // The callback runs only when a player list was present. A response with no
                    // list leaves the stored list untouched, while an empty list clears it.
                    if (callback != null && playersList != null)
                        callback(platform, results);
                }
                else
                {
                    Debug.LogErrorFormat("Unexpected response: {0}", httpRequest.response.Text);
                }
            }
        }
    }

    /// <summary>
    /// Mutable record of one player: name, id and platform. The platform is stored in m_playerSku
    /// and exposed as PlayerPlatform.
    /// </summary>
    public class NetGaePlayer
    {
        private string m_playerName;
        private string m_playerId;
        private string m_playerSku;

        /// <summary>
        /// Arguments go in the order name, id, platform; both the copy in the callback and the
        /// parser follow that order.
        /// </summary>
        public NetGaePlayer(string playername, string playerIdKey, string platform)
        {
            m_playerName = playername;
            m_playerId = playerIdKey;
            m_playerSku = platform;
        }
        
        public string PlayerName { get{ return m_playerName; } set { m_playerName = value; } }
        public string PlayerId { get{ return m_playerId; } set { m_playerId = value; } }
        public string PlayerPlatform { get{ return m_playerSku; } set { m_playerSku = value; } }
    }
}
