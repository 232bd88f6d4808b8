/*
 * Runs as a scene singleton that starts the Sony NP plugin in Start, hooks handlers to its system,
 * user, messaging and dialog events, and each frame pumps the plugin and then the SonyNpUser,
 * SonyNpMessaging and SonyNpFriends helpers. Most public methods forward to those helpers, which
 * Start creates, so they work only after Start has run. When a connection comes up or a user signs
 * in, UpdateUserProfile checks the last sign-in error before it requests the profile and the
 * friends list. In online mode it follows level loading through ILevelState. Once a level has
 * loaded since going online and the system is connected, it sends a multiplayer Plus feature
 * notice at most once per half second. Avatar images are downloaded once per URL by a coroutine
 * and cached as AvatarSprite objects.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Sony.NP;
using System.IO;

[RequireComponent(typeof(OnScreenLog))]
public class SonyNpMain : MonoBehaviour, ILevelState
{
    public const int maxControllers = 4;
    /// <summary>
    /// Seconds between NotifyPlusFeature calls. The interval is measured with
    /// Time.realtimeSinceStartup, so Time.timeScale does not stretch it.
    /// </summary>
    const float NotifyPlusFeatureSendRate = 0.5f;

    /// <summary>
    /// The helpers are assigned only at the end of Start and are null until then. Apart from
    /// GotFriendsList, the accessors and forwarders use them without a null check.
    /// </summary>
    SonyNpTrophy trophy;
    SonyNpUser user;
    SonyNpFriends friends;
    SonyNpMessaging messaging;

    /// <summary>
    /// Cache of avatar downloads keyed by URL. Keys are compared ordinally, so they are
    /// case-sensitive, and a null URL is stored under the empty-string key. Nothing here removes an
    /// entry, so each distinct URL is fetched at most once per instance.
    /// </summary>
    Dictionary<string, AvatarSprite> m_avatarSprites = new Dictionary<string, AvatarSprite>(StringComparer.Ordinal);

    private static SonyNpMain m_instance = null;

    /// <summary>
    /// Real-time timestamp that SendNotifyPlusFeature must pass before it sends again. It starts at
    /// zero, so the first eligible frame sends at once.
    /// </summary>
    float m_nextSendNotifyPlusFeature = 0.0f;

    #region ILevelState
    bool m_begunLoadingSinceWentOnline = false;
    bool m_completedLoadingSinceWentOnline = false;
    /// <summary>
    /// While online, Loaded counts only after a LoadingScene has been seen, so a level that was
    /// already loaded when the game went online does not enable the Plus notice. The flags reset
    /// only when a load-state change arrives while offline, not at the moment online mode switches
    /// off.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (NetConfig.NetOnlineMode)
        {
            switch (state)
            {
            case LevelData.LevelLoadState.LoadingScene:
                m_begunLoadingSinceWentOnline = true;
                break;
            case LevelData.LevelLoadState.Loaded:
                if (m_begunLoadingSinceWentOnline)
                {
                    m_completedLoadingSinceWentOnline = true;
                }
                break;
            }
        }
        else
        {
            m_begunLoadingSinceWentOnline = false;
            m_completedLoadingSinceWentOnline = false;
        }
    }
    #endregion //ILevelState

    #region accessors

    public bool GotRemoteUserProfile
    {
        get
        {
            return this.user.GotRemoteUserProfile;
        }
    }

    public bool GotRemoteUserProfiles
    {
        get
        {
            return this.user.GotRemoteUserProfiles;
        }
    }

    public bool ErrorGettingRemoteUserProfiles
    {
        get
        {
            return this.user.ErrorGettingRemoteUserProfiles;
        }
    }

    public bool GotFriendsList
    {
        get
        {
            // Checks for null, so this can be read before Start has created the friends helper.
            return (this.friends == null) ? false : this.friends.GotFriendsList;
        }
    }

    #endregion // accessors

    /// <summary>
    /// Null until the first Awake runs and again after that instance is destroyed.
    /// </summary>
    public static SonyNpMain Instance
    {
        get { return m_instance; }
    }

    public void Awake()
    {
        // A second instance only logs. The first one stays registered, and this duplicate is not
        // destroyed.
        if (m_instance != null)
        {
            Debug.LogError("More than one SonyNpMain instance has been created, it expects to be a singleton.", this);
            return;
        }

        m_instance = this;
    }

    public void OnDestroy()
    {
        // Only the registered instance clears the field, so destroying a rejected duplicate leaves
        // the singleton in place.
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    void Start()
    {
        // These are delegates to deal with messages back from the plugin
        Sony.NP.Main.OnNPInitialized += new Sony.NP.Messages.EventHandler(this.OnNPInitialized);
        OnScreenLog.Add("Initializing NP");
        Sony.NP.Main.enableInternalLogging = true;
        Sony.NP.Main.OnLog += new Sony.NP.Messages.EventHandler(this.OnLog);
        Sony.NP.Main.OnLogWarning += new Sony.NP.Messages.EventHandler(this.OnLogWarning);
        Sony.NP.Main.OnLogError += new Sony.NP.Messages.EventHandler(this.OnLogError);
        int kNpToolkitCreateFlag = (Sony.NP.Main.kNpToolkitCreate_CacheTrophyIcons);
        Sony.NP.Main.Initialize(kNpToolkitCreateFlag);

        Sony.NP.System.OnConnectionUp += this.OnConnectionUp;
        Sony.NP.System.OnConnectionDown += this.OnConnectionDown;

        Sony.NP.System.OnSysResume += this.OnSomeEvent;
        Sony.NP.System.OnSysNpMessageArrived += this.OnSomeEvent;
        Sony.NP.System.OnSysStorePurchase += this.OnSomeEvent;
        Sony.NP.System.OnSysStoreRedemption += this.OnSomeEvent;
        Sony.NP.System.OnSysEvent += this.OnSomeEvent;

        Sony.NP.Messaging.OnSessionInviteMessageRetrieved += this.OnMessagingSessionInviteRetrieved;
        Sony.NP.Messaging.OnMessageSessionInviteReceived += this.OnMessagingSessionInviteReceived;
        Sony.NP.Messaging.OnMessageSessionInviteAccepted += this.OnMessagingSessionInviteAccepted;

        Sony.NP.User.OnSignedIn += this.OnSignedIn;
        Sony.NP.User.OnSignedOut += this.OnSomeEvent;
        Sony.NP.User.OnSignInError += this.OnSignInError;

        Sony.NP.Dialogs.OnDlgCommerceClosed += OnCommerceDialogClosed;

        // The helpers are built after Initialize. The SonyNpMessaging constructor subscribes its
        // own messaging events.
        user = new SonyNpUser();
        friends = new SonyNpFriends();
        trophy = new SonyNpTrophy();
        messaging = new SonyNpMessaging();
    }

    void OnCommerceDialogClosed(Sony.NP.Messages.PluginMessage msg)
    {
        Sony.NP.Dialogs.NpDialogReturn commerceDialogResult = Dialogs.GetDialogResult();
        OnScreenLog.Add("Commerce dialog closed with result: " + commerceDialogResult.result + " PlusAllowed:" + commerceDialogResult.plusAllowed);
    }

    void Update()
    {
        // Pumps the plugin before the helpers update, keeping that order within each frame.
        Sony.NP.Main.Update();

        user.Update();
        messaging.Update();
        friends.Update();

        if (NetConfig.NetOnlineMode)
        {
            // Send notify plus feature if we've successfully loaded a map
            if (m_completedLoadingSinceWentOnline && Sony.NP.System.IsConnected)
            {
                SendNotifyPlusFeature();
            }

            CheckPSNStatus();
        }

        CheckPadDisconnect();
        CheckSystemLanguageChange();
    }

    void CheckSystemLanguageChange()
    {
    }

    void CheckPadDisconnect()
    {
    }

    void SendNotifyPlusFeature()
    {
        // Example: with the next send at 10.0 and the time at 10.2, a notice is sent and the next
        // send becomes 10.7, so a call at 10.5 sends nothing.
        if (Time.realtimeSinceStartup > m_nextSendNotifyPlusFeature)
        {
            m_nextSendNotifyPlusFeature = Time.realtimeSinceStartup + NotifyPlusFeatureSendRate;

            // A failed call is only logged. The timer has already moved on, so the next attempt
            // comes half a second later.
            Sony.NP.ErrorCode err = Sony.NP.Requests.NotifyPlusFeature(Sony.NP.Requests.PlusFeature.Multiplayer);
            if (err != Sony.NP.ErrorCode.SCE_NP_COMMON_ERROR_OK)
            {
                OnScreenLog.Add("NotifyPlusFeature - Error: " + err);
            }
        }
    }

    private void CheckPSNStatus()
    {
    }

    void OnNPInitialized(Sony.NP.Messages.PluginMessage msg)
    {
    }

    void OnLog(Sony.NP.Messages.PluginMessage msg)
    {
        // If the message has no text, the string NO_TEXT is logged.
        OnScreenLog.Add(msg.Text ?? "NO_TEXT");
    }

    void OnLogWarning(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add("WARNING: " + msg.Text);
    }

    void OnLogError(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add("ERROR?: " + msg.Text);
    }

    void OnSomeEvent(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add("SonyNpMain Event: " + msg.type);
    }

    void OnConnectionDown(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add("Connection Down");
        Sony.NP.ResultCode SystemConnectionError = new Sony.NP.ResultCode();
        Sony.NP.System.GetLastConnectionError(ref SystemConnectionError);
        // X8 prints the SCE code as eight hex digits, so 255 becomes 000000FF.
        OnScreenLog.Add("Reason: " + SystemConnectionError.lastError + ", sce error 0x" + SystemConnectionError.lastErrorSCE.ToString("X8"));
    }

    void OnConnectionUp(Sony.NP.Messages.PluginMessage msg)
    {
        // When the connection comes back, it runs the same profile and friends-list flow as a
        // sign-in.
        UpdateUserProfile();
    }

    void OnMessagingSessionInviteRetrieved(Sony.NP.Messages.PluginMessage msg)
    {
        Debug.LogError("DoJoinSessionFromInvite");
    }

    void OnMessagingSessionInviteReceived(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add(" OnMessagingSessionInviteReceived ");
    }

    void OnMessagingSessionInviteAccepted(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add(" OnMessagingSessionInviteAccepted ");
    }

    void OnSignedIn(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add("Signed In");
        OnScreenLog.Add(msg.ToString());
        UpdateUserProfile();
    }

    void OnSignInError(Sony.NP.Messages.PluginMessage msg)
    {
        Sony.NP.ResultCode SignInError = new Sony.NP.ResultCode();
        Sony.NP.User.GetLastSignInError(ref SignInError);

        OnScreenLog.Add(SignInError.className + ": " + SignInError.lastError + ", sce error 0x" + SignInError.lastErrorSCE.ToString("X8"));
    }

    public ErrorCode RequestRemoteUserProfileForNpID(byte[] remoteNpID)
    {
        return user.RequestRemoteUserProfileForNpID(remoteNpID);
    }

    public ErrorCode RequestRemoteUserProfileForOnlineIDs(string[] onlineIDs)
    {
        return user.RequestRemoteUserProfileForOnlineIDs(onlineIDs);
    }

    internal bool CanRequestRemoteUserProfileForOnlineIDs()
    {
        // Callers can check this before RequestRemoteUserProfileForOnlineIDs. It is true only
        // while the plugin's user-profile request is idle.
        return !Sony.NP.User.IsUserProfileBusy;
    }

    public bool TryGetIsOfficiallyVerified(string onlineID, out bool isOfficiallyVerified)
    {
        return user.TryGetIsOfficiallyVerified(onlineID, out isOfficiallyVerified);
    }

    #region user

    /// <summary>
    /// Flight mode and any other sign-in error are only logged. Only when the last error is OK are
    /// the profile and friends list requested. The friends list is requested even if the profile
    /// request fails.
    /// </summary>
    void UpdateUserProfile()
    {
        ResultCode signInErrorResult = new ResultCode();
        Sony.NP.User.GetLastSignInError(ref signInErrorResult);
        if (signInErrorResult.lastError == ErrorCode.SCE_NP_SIGNIN_ERROR_FLIGHT_MODE)
        {
            OnScreenLog.Add("INFO: Signed in but flight mode is on");
        }
        else if (signInErrorResult.lastError != ErrorCode.SCE_NP_COMMON_ERROR_OK)
        {
            OnScreenLog.Add("Error: " + signInErrorResult.className + ": " + signInErrorResult.lastError + ", sce error 0x" + signInErrorResult.lastErrorSCE.ToString("X8"));
        }
        else
        {
            ErrorCode cur_err = Sony.NP.User.RequestUserProfile();
            if (cur_err != ErrorCode.SCE_NP_COMMON_ERROR_OK)
            {
                // Reuses the sign-in result object to hold the profile-request error.
                Sony.NP.User.GetLastUserProfileError(ref signInErrorResult);
                OnScreenLog.Add("OnSignedIn.RequestUserProfile - " + signInErrorResult.className + ": " + signInErrorResult.lastError + ", sce error 0x" + signInErrorResult.lastErrorSCE.ToString("X8"));
            }

            RequestFriendsList();
        }
    }

    public bool GetNPID(int controllerIndex, out byte[] npID)
    {
        bool result = false;
        npID = new byte[1];
        return result;
    }

    public bool GetCachedUserProfile(int controllerIndex, out SonyNpUser.CachedUserProfile userProfile)
    {
        return user.GetCachedUserProfile(controllerIndex, out userProfile);
    }
    #endregion //user

    #region friends

    public ErrorCode RequestFriendsList()
    {
        return friends.RequestFriendsList();
    }

    public ErrorCode SetOnlinePresence(string text)
    {
        return friends.SetOnlinePresence(text);
    }
    
    public ErrorCode ClearPresence()
    {
        return friends.ClearPresence();
    }


    #endregion //friends

    #region avatar

    /// <summary>
    /// A new URL creates an entry, starts its coroutine and caches it. A known URL only attaches
    /// the handler, which runs at once if that download has already finished.
    /// </summary>
    public void DownloadAvatar(string url, AvatarSprite.DownloadAvatarEventHandler OnDownloadComplete = null)
    {
        url = url ?? string.Empty;
        AvatarSprite avatarSprite;
        if (m_avatarSprites.TryGetValue(url, out avatarSprite))
        {
            // if the avatar sprite already exists it must be in the process of being downloaded
            // so if it is set, wait until it is downloaded to return it
            if (avatarSprite != null)
            {
                avatarSprite.AddEventHandler(OnDownloadComplete);
            }

            // avatar is either complete or in the process of downloading, just return
            return;
        }
        else
        {
            // StartCoroutine runs the coroutine up to its first yield. With an empty URL that path
            // completes and calls the handler before Add stores the entry.
            avatarSprite = new AvatarSprite(url, OnDownloadComplete);

            StartCoroutine(avatarSprite.DownloadAvatarSprite());

            m_avatarSprites.Add(url, avatarSprite);
        }
    }

 

    #endregion //avatar

    #region AvatarSprite

    /// <summary>
    /// Holds one download's result and its waiting handlers. The lock covers the sprite, the
    /// finished flag and the handler list together, so a handler added around completion time
    /// either runs immediately or is queued, and is not lost.
    /// </summary>
    public class AvatarSprite
    {
        /// <summary>
        /// Width and height in pixels passed to TextureScale.Bilinear for each downloaded texture.
        /// </summary>
        public const int AVATAR_SIZE = 128;

        public class DownloadAvatarEventArgs : EventArgs
        {
            public DownloadAvatarEventArgs(Sprite sprite)
            {
                Sprite = sprite;
            }

            public Sprite Sprite { get; set; }
        }

        public delegate void DownloadAvatarEventHandler(object sender, DownloadAvatarEventArgs e);

        event DownloadAvatarEventHandler OnDownloadComplete;

        string m_url;
        Sprite m_sprite = null;
        /// <summary>
        /// Tells apart a finished download whose sprite is null, after a failure or an empty URL,
        /// from one still in progress.
        /// </summary>
        bool m_spriteSet = false;
        object m_spriteMutex = new object();

        public Sprite Sprite
        {
            get
            {
                lock (m_spriteMutex)
                {
                    return m_sprite;
                }
            }
        }

        public AvatarSprite(string url, DownloadAvatarEventHandler OnDownloadComplete)
        {
            m_url = url;
            this.OnDownloadComplete += OnDownloadComplete;
        }

        /// <summary>
        /// Handlers run while the lock is held and are then cleared, so each registered handler
        /// fires exactly once.
        /// </summary>
        void DownloadComplete(Sprite sprite)
        {
            lock (m_spriteMutex)
            {
                m_sprite = sprite;
                m_spriteSet = true;

                if (OnDownloadComplete != null)
                {
                    OnDownloadComplete(this, new DownloadAvatarEventArgs(m_sprite));
                    OnDownloadComplete = null;
                }
            }
        }

        /// <summary>
        /// A null handler is ignored. If the download has finished, the handler runs at once on the
        /// calling thread with the stored sprite.
        /// </summary>
        internal void AddEventHandler(DownloadAvatarEventHandler eventHandler)
        {
            if (eventHandler != null)
            {
                lock (m_spriteMutex)
                {
                    if (m_spriteSet)
                    {
                        eventHandler(this, new DownloadAvatarEventArgs(m_sprite));
                    }
                    else
                    {
                        OnDownloadComplete += eventHandler;
                    }
                }
            }
        }

        /// <summary>
        /// An empty URL skips the request and finishes with a null sprite. Zero bytes received also
        /// counts as failure and gives a null sprite. Either way DownloadComplete is called, so
        /// waiting handlers always get a callback.
        /// </summary>
        internal IEnumerator DownloadAvatarSprite()
        {
            bool success = true;

            Sprite sprite = null;

            OnScreenLog.Add(" Downloading avatar image");
            if (!string.IsNullOrEmpty(m_url))
            {
                WWW www = new WWW(m_url);
                yield return www;
                if (www.bytesDownloaded == 0)
                {
                    OnScreenLog.Add(" Error: " + www.error);
                    success = false;
                }
                else
                {
                    Texture2D newTex = www.texture;
                    // The Rect takes newTex's width and height after the Bilinear call, and the
                    // pivot is centred.
                    TextureScale.Bilinear(newTex, AVATAR_SIZE, AVATAR_SIZE);
                    sprite = Sprite.Create(newTex, new Rect(0.0f, 0.0f, newTex.width, newTex.height), new Vector2(0.5f, 0.5f));
                }
            }

            DownloadComplete(sprite);

            OnScreenLog.Add(" Done");
            // The success flag is only the enumerator's final yielded value. Callers learn the
            // result through the handlers, where a failure appears as a null sprite.
            yield return success;
        }
    }

    #endregion // AvatarSprite

    internal void AwardTrophy(TrophySystem.Trophy trophy, UserManager.Player player)
    {
        this.trophy.AwardTrophy(trophy, player);
    }

    internal void SendInvite(string roomName)
    {
        messaging.SendInviteViaCustomData(roomName);
    }

    internal void PurchasePlusDialog()
    {
        // Opens nothing unless the user is signed in to PSN and no dialog is open. The result is
        // reported later by OnCommerceDialogClosed.
        if (Sony.NP.User.IsSignedInPSN && !Dialogs.IsDialogOpen)
        {
            Sony.NP.Dialogs.Commerce(Sony.NP.Dialogs.CommerceDialogMode.PlusBenefitDetail, Sony.NP.Requests.PlusFeature.Multiplayer);
        }
    }

}
