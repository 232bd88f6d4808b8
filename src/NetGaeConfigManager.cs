using System;
using System.Collections;
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;

/// <summary>
/// Singleton that fetches the game asset configuration from the server after log-in and keeps one
/// NetGAConfig per version, keyed by that version.
/// </summary>
public class NetGaeConfigManager : GenericDeterministicUpdateObject
{
    //========================= SINGLETON =========================//
    private static NetGaeConfigManager _instance = null;

    /// <summary>
    /// Gets the current manager instance.
    /// </summary>
    public static NetGaeConfigManager Instance
    {
        // Null until Awake has run on the single instance.
        get { return _instance; }
    }

    //========================= DUO IMPLEMENTATIONS =========================//

    public override bool DoFixedUpdate
    {
        // Only the per-frame update is used, to drive the retry and poll timers.
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        // Needed so DUOUpdate runs every frame and can check the retry and poll deadlines.
        get { return true; }
    }

    //========================= VARIABLES =========================//

    // Request new version check interval time.
    private const uint m_serverBuildErrorRetryTime = 5000;             // Retry delay if Server Time Error
    /// <summary>
    /// Both times are in milliseconds: 5000 is a 5 second retry delay and 300000 is 5 minutes.
    /// </summary>
    private const uint m_serverBuildPollTime = 300000;                 // 5 minutes
    /// <summary>
    /// Set from the last entry in the last config response; zero means nothing has been received
    /// yet.
    /// </summary>
    private long m_serverConfigBuildVersion = 0;                       // Version of the config provided by the server.
    private int m_serverNumConfigGameAssets = 0;                       // Number of assets required by the server.
    private bool m_requestBuildErrorRetryActive = false;               // Request build retry request.
    /// <summary>
    /// Deadline in local ms after which the failed request is sent again.
    /// </summary>
    private uint m_nextRequestBuildErrorRetryTime = 0;                 // Version of the config provided by the server.
    private bool m_requestBuildVersionActive = false;                  // Has the server repeat time been initialised.
    private uint m_nextRequestToServer = 0;                            // Next Configuration request to server.
    /// <summary>
    /// Entries are only ever added, never removed, so older versions stay available.
    /// </summary>
    private Dictionary<int, NetGAConfig> m_dlGameAssetConfigs =        // Contains a list of all downloaded Game Asset configs
        new Dictionary<int, NetGAConfig>();

    // Recent Server build version check - used by upgrader failure for notification
    private long m_recentVersion = 0;                                  // Last Recent Version grabbed
    /// <summary>
    /// Measured on Time.realtimeSinceStartup, so it is in seconds, not ms like the timers above.
    /// </summary>
    private float m_recentVersionGrabbedTime = 0;                      // Last time Version was retrieved

    /// <summary>
    /// We should only have a latest need to know about the latest server version.
    /// </summary>
    /// <value>The latest server config version.</value>
    public long LatestServerConfigVersion
    {
        // Reports only the version number; use GetGameAssetConfiguration for the data itself.
        get { return m_serverConfigBuildVersion; }
    }

    /// <summary>
    /// The configuration information for a particular game assets build.
    /// </summary>
    public class NetGAInfo 
    { 
        /// <summary>
        /// One downloadable asset. The string fields hold decoded text once the response has been
        /// parsed.
        /// </summary>
        private string m_fileName;
        private string m_dirName;
        private string m_md5Hash;
        private string m_assetId;
        private long m_version;

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the directory.
        /// </summary>
        /// <value>The name of the directory.</value>
        public string DirectoryName
        {
            get { return m_dirName; }
            set { m_dirName = value; }
        }

        /// <summary>
        /// Gets or sets the asset I.
        /// </summary>
        /// <value>The asset I.</value>
        public string AssetID
        {
            get { return m_assetId; }
            set { m_assetId = value; }
        }

        /// <summary>
        /// Gets or sets the md5 hash.
        /// </summary>
        /// <value>The md5 hash.</value>
        public string Md5Hash
        {
            get { return m_md5Hash; }
            set { m_md5Hash = value; }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public long Version
        {
            get { return m_version; }
            set { m_version = value; }
        }
    }

    /// <summary>
    /// Contains the list of assets to download from the server for this build's game assets.
    /// </summary>
    public class NetGAConfig 
    {
        /// <summary>
        /// A single configuration version and the assets it lists.
        /// </summary>
        private string m_configName;                        // Version name - used for debug
        private long m_version;                             // Config version number
        private string m_configId;                          // PSN ID suffix - dev_123456_X03

        // Creation time of configuration.
        private string m_creationTime;
        private DateTime m_responseTime;                    // Response time for request
        private DateTime m_requestTime;                     // Response time for request

        // Is downloaded check list valid or are there errors.
        private bool m_validDownload;
        private List<NetGAInfo> m_assetList;                // Complete list of Game assets required

        public NetGAConfig()
        {
            // The list is created here so the parser can add to GameAssets right away on a new
            // entry.
            m_assetList = new List<NetGAInfo>();
        }

        /// <summary>
        /// Gets or sets the name of the config.
        /// </summary>
        /// <value>The name of the config.</value>
        public string ConfigName
        {
            get { return m_configName; }
            set { m_configName = value; }
        }

        /// <summary>
        /// Gets or sets the config I.
        /// </summary>
        /// <value>The config I.</value>
        public string ConfigID
        {
            get { return m_configId; }
            set { m_configId = value; }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public long Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        /// <summary>
        /// Gets or sets the created time.
        /// </summary>
        /// <value>The created time.</value>
        public string CreatedTime
        {
            get { return m_creationTime; }
            set { m_creationTime = value; }
        }

        /// <summary>
        /// Gets or sets the request time.
        /// </summary>
        /// <value>The request time.</value>
        public System.DateTime RequestTime
        {
            get { return m_requestTime; }
            set { m_requestTime =  value; }
        }

        /// <summary>
        /// Gets or sets the response time.
        /// </summary>
        /// <value>The response time.</value>
        public System.DateTime ResponseTime
        {
            get { return m_responseTime; }
            set { m_responseTime = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="NetGaeConfigManager+NetGAConfig"/> is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool Valid
        {
            get { return m_validDownload; }
            set { m_validDownload = value; }
        }

        /// <summary>
        /// Gets or sets the game assets.
        /// </summary>
        /// <value>The game assets.</value>
        public List<NetGAInfo> GameAssets
        {
            get { return m_assetList; }
            set { m_assetList = value; }
        }
    }

    //========================= UNITY FUNCTIONS =========================//
    protected override void Awake()
    {
        // Base setup runs before the duplicate check.
        base.Awake();

        // A second instance throws instead of replacing the first, so a stale reference can never
        // be left in place.
        if (_instance != null)
        {
            throw (new Exception("You cannot have multiple managers"));
        }

        // current instance
        _instance = this;
    }

    protected override void Start()
    {
        base.Start();

        // add the callback handler, it can register at any time using this technique.
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "Start: Adding Callback handler !!!!");
        }
     }

    public override void DUOUpdate()
    {
        // Two independent timers: a one-shot retry after an error, and a repeating poll deadline.
        base.DUOUpdate();

        // Current build request build error
        if (m_requestBuildErrorRetryActive &&
            NetTimeManager.Instance.GetLocalTimeInMS() > m_nextRequestBuildErrorRetryTime)
        {
            // Fires once: the flag is cleared after the request is sent, and a failed request sets
            // it again.
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "Update: Request Build due to ERROR Server !!!!");
            }
            // Requests the latest version (-1) even when the request that failed was for a
            // specific version.
            GetLatestGameAssetsConfig();
            m_requestBuildErrorRetryActive = false;
        }

        // Repeat check for a new config version
        if (m_requestBuildVersionActive &&
            NetTimeManager.Instance.GetLocalTimeInMS() > m_nextRequestToServer)
        {
            // Ask the server for the latest config.
            GetLatestGameAssetsConfig();

            // Increment next request time.
            m_nextRequestToServer = NetTimeManager.Instance.GetLocalTimeInMS() + m_serverBuildPollTime;
        }
    }

    /// <summary>
    /// The log-in handler is subscribed here, so a log-in while the manager is disabled does not
    /// start a fetch.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        // add the callback handler, it can register at any time using this technique.
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "OnEnable: Adding Callback handler !!!!");
        }
        // Paired with the unsubscribe in OnDisable, so each enable adds the handler exactly once.
        NetGaeLoginManager.OnLoginSuccess += HandleOnLoginSuccess;
     }

    protected override void OnDisable()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "OnDisable: Removing Callback Handler !!!!");
        }
        NetGaeLoginManager.OnLoginSuccess -= HandleOnLoginSuccess;
        // Both timers are stopped so no request fires while disabled; they are restarted only by
        // the next log-in success or error.
        m_requestBuildVersionActive = false;
        m_requestBuildErrorRetryActive = false;
        base.OnDisable();
    }

    /// <summary>
    /// Start requesting server version, this is the point for the
    /// external dependencies to be resolved i.e. timer can take 
    /// a time to initialise.
    /// </summary>
    private void HandleOnLoginSuccess(object sender, EventArgs args)
    {
        // Get the latest config from the server
        GetLatestGameAssetsConfig();

        // Set up a request for a new server version every 5 mins (high frequency poll).
        m_requestBuildVersionActive = true;

        // Initial time for next request server to be checked.
        m_nextRequestToServer = NetTimeManager.Instance.GetLocalTimeInMS() + m_serverBuildPollTime;
    }

    //=============================================================//

    /// <summary>
    /// Returns the latest config without requesting another one, please as long as it isn't null.
    /// Please request a new config update periodically.
    /// </summary>
    /// <returns>Returns a valid list if a single config has been downloaded</returns>
    public NetGAConfig GetGameAssetConfiguration()
    {
        // Always return the latest version normal users will request the latest config.
        if ((m_dlGameAssetConfigs.Count > 0) && (m_serverConfigBuildVersion > 0)
            && (m_serverNumConfigGameAssets> 0) )
        {
            // The version is cast from long to int for the dictionary key, so versions above
            // int.MaxValue would wrap. An entry is created if none exists, so this does not return
            // null for a new version.
            return GetGAConfigEntry((int)m_serverConfigBuildVersion);
        }
        // Null until a response has set a positive version with at least one asset.
        return null; 
    }

    /// <summary>
    /// If an entry is missing for a particular version, returning a valid instance
    /// this would only be called by the request from the server.
    /// </summary>
    /// <param name="configVersion">Configuration version.</param>
    internal NetGAConfig GetGAConfigEntry(int configVersion)
    {
        NetGAConfig matchedConfig = null;

        // Does this entry exist, add it if not.
        m_dlGameAssetConfigs.TryGetValue(configVersion, out matchedConfig);
        // A missing version is never reported; a new empty entry is created instead.
        if(matchedConfig == null)
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "GetGAConfigEntry: Adding GameAssetsConfig = {0}", configVersion);
            }
            // Goes through AddGAConfigEntry, which calls back into this method; that second lookup
            // finds the new entry, so the recursion ends after one round.
            return AddGAConfigEntry(configVersion);
        }

        return matchedConfig;
    }

    /// <summary>
    /// Add a config entry with this version number.
    /// </summary>
    /// <param name="configVersion">Config version.</param>
    internal NetGAConfig AddGAConfigEntry(int configVersion)
    {
        // Safe to call on an existing version: it returns that entry and does not replace it.
        NetGAConfig matchedConfig = null;

        // Does this entry exist, add it if not.
        m_dlGameAssetConfigs.TryGetValue(configVersion, out matchedConfig);
        if (matchedConfig == null)
        {
            // Add new build config entry.
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "AddGAConfigEntry : Adding : m_dlGameAssetConfigs = {0}", m_dlGameAssetConfigs.Count);
            }

            // Add a new entry to the Config.
            m_dlGameAssetConfigs.Add(configVersion, new NetGAConfig());
            
            // get the entry just added.
            return GetGAConfigEntry(configVersion);
        }

        return matchedConfig;
    }

    /// <summary>
    /// Determins whether a cfg download entry exists or not for this particular version of build. 
    /// This is effectively an add only system and copy the version number to a secondary variable.
    /// If a configuration write is already in progress the a check is performed for complete status.
    /// The incomplete config entry should be removed and re-downloaded.
    /// </summary>
    /// <returns><c>true</c>, if ga config entry exist was checked, <c>false</c> otherwise.</returns>
    /// <param name="configVersion">Config version.</param>
    internal bool CheckGAConfigEntryExist(int configVersion)
    {
        // Read-only lookup that never creates an entry, unlike GetGAConfigEntry.
        NetGAConfig matchedConfig = null;

        // Does this entry exist.
        m_dlGameAssetConfigs.TryGetValue(configVersion, out matchedConfig);
        if (matchedConfig == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Call back handler for the Get version list from server: cfgList object is closed by the server callback
    /// on return of this function and its data needs to be copied over.
    /// </summary>
    /// <param name="configist">Configuration data.</param>
    internal void OnGAConfigCallbackHandler(IList configist)
    {
        // The entries in the list must be read during this call; they are copied into NetGAConfig
        // objects here.
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "OnGAConfigCallbackHandler : Number of Configurations = {0}", configist.Count);
        }

        // Number of configurations is expected, minimum of one but here just in case There may be more in the future
        for (int i = 0; i < configist.Count; ++i)
        {
            // Extract Config Data File list data
            var cfgEntry = (IDictionary)configist[i];

            // Extract the config information.
            var m_configName = (string)cfgEntry[NetGaeConfig.RConfigNameKey];
            // MiniJSON gives whole numbers as long, so this cast needs the version to be an
            // integer in the JSON; a non-integer value throws.
            var m_version = (long)cfgEntry[NetGaeConfig.RConfigVersionKey];
            var m_configId = (string)cfgEntry[NetGaeConfig.RConfigIDKey];

            // Decode from base64
            if (NetGaeConfig.Base64Encoding)
            {
                // Base64 that does not decode throws FormatException. Only the name and id strings
                // are decoded, never the numeric version.
                m_configName = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(m_configName));
                m_configId = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(m_configId));
            }

            // copy temporary data
            m_serverConfigBuildVersion = m_version;
            // Restarts the 5 second window during which RecentVersion reads as zero.
            RecentVersion = m_version;

            // get or create 
            NetGAConfig newConfig = GetGAConfigEntry((int)m_version);
            // GetGAConfigEntry creates missing entries, so this branch runs only if that creation
            // fails.
            if (newConfig == null)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "OnGAConfigCallbackHandler : Failed to configuration = [{0}]", m_version);
                }
                Debug.LogErrorFormat("OnGAConfigCallbackHandler : Failed to configuration = [{0}]", m_version);
                continue;
            }

            // Copy values
            newConfig.ConfigName = m_configName;
            // If the response repeats a version, the same entry is reused and its name and id are
            // overwritten.
            newConfig.ConfigID = m_configId;
            newConfig.Version = m_version;

            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "OnGAConfigCallbackHandler : Version={0} ConfigName={1}", newConfig.Version, newConfig.ConfigName);
            }

            // store and process as many files as the server needs us to download.
            IList cfgAssetFileList = (IList)cfgEntry[NetGaeConfig.RConfigAssetKey];
            // The asset list is rebuilt, so a version received again replaces its earlier assets.
            newConfig.GameAssets = new List<NetGAInfo>();
            for (int j = 0; j < cfgAssetFileList.Count; ++j)
            {
                var newInfo = new NetGAInfo();

                // Extract Config Data File list data
                var cfgFilesEntry = (IDictionary)cfgAssetFileList[j];

                // Extract the asset information.
                newInfo.FileName = (string)cfgFilesEntry[NetGaeConfig.RAssetNameKey];
                newInfo.DirectoryName = (string)cfgFilesEntry[NetGaeConfig.RAssetDirNameKey];
                // Read as long like the config version; the asset version is never base64 decoded.
                newInfo.Version = (long)cfgFilesEntry[NetGaeConfig.RAssetVersionKey];
                newInfo.AssetID = (string)cfgFilesEntry[NetGaeConfig.RAssetIDKey];
                newInfo.Md5Hash = (string)cfgFilesEntry[NetGaeConfig.RAssetMd5Key];

                // Decode from base64
                if (NetGaeConfig.Base64Encoding)
                {
                    // Each string field is decoded as ASCII, so bytes above 127 are not kept as
                    // they were.
                    newInfo.FileName = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(newInfo.FileName));
                    newInfo.DirectoryName = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(newInfo.DirectoryName));
                    newInfo.AssetID = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(newInfo.AssetID));
                    newInfo.Md5Hash = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(newInfo.Md5Hash));
                }

                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "OnGAConfigCallbackHandler : [{0}] : [{1}]:[{2}] Ver = [{3}] md5=[{4}] id=[{5}]",
						j, newInfo.DirectoryName, newInfo.FileName, newInfo.Version, newInfo.Md5Hash, newInfo.AssetID);
                }
                // Added only after every field is decoded, so an exception leaves this asset out,
                // while assets already added stay in the list.
                newConfig.GameAssets.Add(newInfo);
            }
            
            // With several configs, this ends up as the count for the last one, just like the
            // build version.
            m_serverNumConfigGameAssets = cfgAssetFileList.Count;

        }
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "OnGAConfigCallbackHandler : Finished : m_serverConfigBuildVersion={0} m_serverNumConfigGameAssets = {1} " ,
                m_serverConfigBuildVersion, m_serverNumConfigGameAssets);
        }
    }

    /// <summary>
    /// Delegate for the Game Asset callback, on a successful file list retrieval it will provide a file
    /// list for the particular version requested. 
    /// </summary>
    public delegate void GameAssetsConfigCallback(IList gaConfigData);

    /// <summary>
    /// This will only transfer the latest game assets available. If the server build is
    /// newer than the current version then the version will be replaced by a newer
    /// version.
    /// </summary>
    public void GetLatestGameAssetsConfig()
    {
        // Always asks for the newest config; the retry timer calls this again after a failure.
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "GetLatestGameAssetsConfig :");
        }

        // Get the latest build
        int version = -1;

        // Start processing.
        StartCoroutine(StartGetConfigVersionList(version, new GameAssetsConfigCallback(OnGAConfigCallbackHandler)));
    }

    /// <summary>
    /// Activate retry tactic on failure for normal build check but
    /// normal build check failed and needs to repeat.
    /// </summary>
    /// <param name="version">Version.</param>
    internal void ErrorHandler_GetGameAssetsConfig(int version)
    {
        // Records only a deadline; DUOUpdate sends the next request once the deadline passes.
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "ErrorHandler_GetGameAssetsConfig : Version = {0}", version);
        }

        m_requestBuildErrorRetryActive = true;
        // Uses uint ms arithmetic, so the sum can wrap if local time is near uint.MaxValue.
        m_nextRequestBuildErrorRetryTime = NetTimeManager.Instance.GetLocalTimeInMS() + m_serverBuildErrorRetryTime;
    }

    /// <summary>
    /// Gets specific asset configuration version, this is called once we know there is
    /// no existing configuration of this version on this device. The callback will then store
    /// a new version into the list of available versions that the user can switch between.
    /// </summary>
    /// <param name="version">Version.</param>
    internal void GetGameAssetsConfig(int version)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "GetGameAssetsConfig : Version = {0}", version);
        }

        // Fetches one given version; the parsing is the same handler used for the latest config.
        StartCoroutine(StartGetConfigVersionList(version, new GameAssetsConfigCallback(OnGAConfigCallbackHandler)));
    }

    /// <summary>
    /// Gets the asset list - combined data request.
    /// </summary>
    /// <returns>The asset list.</returns>
    private IEnumerator StartGetConfigVersionList(int version, GameAssetsConfigCallback callback)
    {
        // The version is appended as a plain query value, for example ".../configsb64?ver=-1".
        HTTP.Request httpRequest = new HTTP.Request("GET", NetGaeConfig.GetServerAddress + 
            NetGaeConfig.GAConfigsURL + "?" + NetGaeConfig.ConfigVersionKey + "=" + version);

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "StartGetConfigVersionList : URL = {0}", httpRequest.uri);
        }

        // Waits for the request to finish without blocking the frame.
        yield return httpRequest.Send();

        // Network failures end here and arm the retry; the response is never read.
        if (httpRequest.exception != null)
        {
            Debug.LogWarningFormat("StartGetConfigVersionList: ERROR - exception {0}", httpRequest.exception.ToString());
            ErrorHandler_GetGameAssetsConfig(version);                  //  Set up error handling code for retries.
            yield break;
        }
            
        var status = httpRequest.response.status;

        // Any status other than OK also arms the retry, so a temporary server error is tried again
        // 5 s later.
        if (status != (int)NetGaeHttpManager.HttpStatus.HTTP_OK)
        {
            Debug.LogWarningFormat("StartGetConfigVersionList: ERROR -- status {0}", status.ToString());
            ErrorHandler_GetGameAssetsConfig(version);                  //  Set up error handling code for retries.
        }
        else
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGaConfig))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGaConfig, "StartGetConfigVersionList : response = {0}", httpRequest.response.Text);
            }

            // A body that is not valid JSON, or lacks the data section, causes a cast or lookup
            // failure that stops the coroutine, and no retry is armed.
            IDictionary response = (IDictionary)Json.Deserialize(httpRequest.response.Text);
            IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];
            IList configList = (IList)dataSection[NetGaeConfig.RConfigListKey];

            // A missing config list skips the callback with no retry.
            if (callback != null && configList != null)
                callback(configList);
        }
    }

    /// <summary>
    /// Gets or sets the recent version for the failure notification, this is only required until
    /// the failure is acknowledged or similar protocol i.e. 10 seconds.
    /// </summary>
    /// <value>The recent version.</value>
    public long RecentVersion
    {
        // Returns 0 for the first 5 seconds after a new version is stored, then the stored
        // version.
        get 
        {
            var elapsedTime = (Time.realtimeSinceStartup - m_recentVersionGrabbedTime);
            long ret = 0;
            const float maxElaspedTime = 5.0f;
            // Example: a value set at 10.0 s reads as 0 until just after 15.0 s.
            if (elapsedTime > maxElaspedTime)
            {
                ret = m_recentVersion;
            }

            return ret; 
        }
         
        set 
        {
            m_recentVersion = value;
            // Real time is used so the window is not affected by Time.timeScale.
            m_recentVersionGrabbedTime = Time.realtimeSinceStartup;
        }
    }

    //=============================================================//

    /// <summary>
    /// Return the logged in status from the server.
    /// </summary>
    /// <value><c>true</c> if GAE connected; otherwise, <c>false</c>.</value>
    public bool GAEConnected
    {
        // Uses NetGaeLoginManager.Instance, so it must not be read before that manager exists.
        get { return NetGaeLoginManager.Instance.GetGAELoginStatus; }
    }
}
