/*
 * Keeps a cache of per-level player data and syncs it with the server over HTTP, keyed by the
 * logged-in player's ID. Each public entry point starts a coroutine that builds a
 * /player/<id>/level URL and sends the request. The coroutine checks the transport exception, the
 * HTTP status and the JSON body, then passes the body's data section to a completion handler.
 * Downloads and uploads first get or create a PlayerLevelSession so the handler can find it by
 * name and fill in its level text, checksum and modified time. The list request instead rebuilds
 * m_plSessionsList from the server's summary entries.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using MiniJSON;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.UI;


using System.Security.Cryptography;








/// <summary>
/// Only one instance may exist: Awake stores it in _instance and throws if another has already
/// registered.
/// </summary>
public class NetGaePlayerLevelManager : MonoBehaviour
{
    // ********************************************
    // NetGaePlayerLevel Server path - GaeServices/PlayerLevel
    // ********************************************
    //
    // Get User Level List  - Request Player LevelList {GET} /player/<pid>/level        							level_list
    // Get Player Level     - Request Player-Level {GET}    /player/<pid>/level?plname=<levelname>					level
    //
    // Update Player Level  - Request Player-Level {POST}   /player/<pid>/level  ParamName = PlayerLevelNameKey && PlayerLevelDataKey   update_level




    // *******************
    // NetGaePlayerLevel Local Data
    // *******************

    public class PlayerLevelSessionList
    {
        /// <summary>
        /// Summary of one level stored on the server, filled only from the level list response; it
        /// holds no level data.
        /// </summary>
        string m_levelName;
        string m_md5Hash;
        string m_modified;

        public string LevelName
        {
            get
            { return m_levelName; }
            set
            { m_levelName = value; }
        }

        public string Md5Hash
        {
            get
            { return m_md5Hash; }
            set
            { m_md5Hash = value; }
        }

        public string ModifiedTime
        {
            get
            { return m_modified; }
            set
            { m_modified = value; }
        }

        public PlayerLevelSessionList()
        {
        }
    }

    /// <summary>
    /// Cached state for one level, holding the level text, checksum and modified time from the last
    /// successful download or upload, plus timestamps this manager sets.
    /// </summary>
    public class PlayerLevelSession
    {
        string m_levelName;
        string m_md5Hash;
        string m_modified;
        string m_level;
        DateTime m_responseTime;
        DateTime m_requestTime;

        public string LevelName
        {
            get
            { return m_levelName; }
            set
            { m_levelName = value; }
        }

        public string Md5Hash
        {
            get
            { return m_md5Hash; }
            set
            { m_md5Hash = value; }
        }

        public string ModifiedTime
        {
            get
            { return m_modified; }
            set
            { m_modified = value; }
        }

        public string Level
        {
            get
            { return m_level; }
            set
            { m_level = value; }
        }

        /// <summary>
        /// Set to now when a download or upload is started for this level.
        /// </summary>
        public DateTime RequestTime
        {
            get
            { return m_requestTime; }
            set
            { m_requestTime = value; }
        }

        /// <summary>
        /// Set to now when a request starts, and set again when a response with data is applied.
        /// </summary>
        public DateTime ResponseTime
        {
            get
            { return m_responseTime; }
            set
            { m_responseTime = value; }
        }

        public PlayerLevelSession()
        {
        }
    }

    // List of PlayerLevel sessions - Active Level Sessions.

    List<PlayerLevelSession> m_playerLevelSessions = new List<PlayerLevelSession>();
    /// <summary>
    /// Replaced as a whole each time OnPlayerLevelSessionListComplete receives a non-null list.
    /// </summary>
    List<PlayerLevelSessionList> m_plSessionsList = new List<PlayerLevelSessionList>(); // Player level files on user setting


    // Direct access pointer
    static NetGaePlayerLevelManager _instance = null;
    /// <summary>
    /// Null until Awake has run on the manager.
    /// </summary>
    public static NetGaePlayerLevelManager Instance
    {
        get { return _instance; }
    }


    // _____ SINGLETON _____ //

    void Awake()
    {
        // A second manager throws instead of replacing the first, so Instance keeps pointing at
        // the first one that woke.
        if (_instance != null)
            throw new System.Exception("You cannot have multiple managers");
        _instance = this;
    }

    private void OnEnable()
    {
        // Subscribing here and removing in OnDisable keeps the static event from calling a
        // disabled manager; the two must stay paired, or re-enabling would add a second handler.
        NetGaeLoginManager.OnLoginSuccess += HandleOnLoginSuccess;
    }

    private void OnDisable()
    {
        NetGaeLoginManager.OnLoginSuccess -= HandleOnLoginSuccess;
    }

    void HandleOnLoginSuccess(object sender, EventArgs args)
    {

    }

    // Returns a md5checksum for a given string
    public static string LocalMd5Sum(string strToEncrypt)
    {
        // Hashes the UTF-8 bytes of the string, so the server must hash the same byte encoding for
        // the checksums to match.
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hashed bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Each byte becomes two lowercase hex digits: 10 gives "a", padded to "0a", and 255
            // gives "ff". Without the pad, bytes below 16 would shift the digits that follow.
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        // MD5 yields 16 bytes, so the string is already 32 characters and this pad leaves it
        // unchanged. The completion handlers compare it case-sensitively, so a server hash in
        // uppercase would be reported as a mismatch.
        return hashString.PadLeft(32, '0');
    }


    // this method for the requesting user

    public PlayerLevelSession AddPlayerLevelSession(string levelname)
    {
        // Looking up before creating keeps at most one session per level name.
        PlayerLevelSession pSession = CheckPlayerLevelSessionExist(levelname);
        if (pSession == null)
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "AddPlayerLevelSession : CREATE Level: {0}", levelname);
            PlayerLevelSession entry = new PlayerLevelSession();
            entry.LevelName = levelname;
            m_playerLevelSessions.Add(entry);
            // The entry just appended is the last one, so this returns the new session itself.
            return m_playerLevelSessions[m_playerLevelSessions.Count - 1];
        }
        return pSession;
    }

    // __________________________LOCAL DATA METHODS ________________________________
    public PlayerLevelSession CheckPlayerLevelSessionExist(string levelname)
    {
        // A linear scan that returns the first session whose name matches exactly (ordinal,
        // case-sensitive). It returns null when none matches, which callers treat as no local
        // session.
        for (int i = 0; i < m_playerLevelSessions.Count; ++i)
        {
            if (m_playerLevelSessions[i].LevelName.Equals(levelname))
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "CheckPlayerLevelSessionExist : index[{0}] Level: [{1}]", i,levelname);
                return m_playerLevelSessions[i];
            }
        }

        return null;
    }



    // ___________________________ NetGae Get Player Level Methods __________________________
    // Get the progress data
    public void GetPlayerLevelSessionList()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "GetPlayerLevelSessionList : ");
        // Nothing is returned here: the request runs over later frames and its result goes to
        // OnPlayerLevelSessionListComplete.
        StartCoroutine(StartGetPlayerLevelSessionListData(new PlayerLevelSessionListCallback(OnPlayerLevelSessionListComplete)));
    }

    IEnumerator StartGetPlayerLevelSessionListData(PlayerLevelSessionListCallback callback)
    {
        //Path - GaeServices/PlayerLevel
        // Get User Level List  - Request Player LevelList {GET} /player/<pid>/level        		
        string loginId = NetGaeLoginManager.Instance.GetLoginID;
        // The login ID is read when the coroutine starts, so the list belongs to whichever player
        // is logged in at that moment.
        string getPlayerLevelRequest = NetGaeConfig.GetServerAddress + @"/player/" + loginId + @"/level";

        HTTP.Request httpRequest = new HTTP.Request("GET", getPlayerLevelRequest);
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "StartGetPlayerLevelSessionListData : URI = {0}", httpRequest.uri);

        // Suspends the coroutine until the send completes; the exception and response are read
        // only after this.
        yield return httpRequest.Send();
        // A transport failure is only logged and the callback is not called, so the cached list
        // stays as it was.
        if (httpRequest.exception != null)
        {
            Debug.LogWarning(httpRequest.exception);
        }
        else
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "StartGetPlayerLevelSessionListData : response = {0}", httpRequest.response.Text);
            if (httpRequest.exception != null)
            {
                Debug.LogWarning(httpRequest.exception);                
            }
            else
            {
                int status = httpRequest.response.status;
                // Non-200 statuses are logged and likewise leave the cached list unchanged.
                if (status != 200)
                {
                    Debug.LogError("StartGetPlayerLevelSessionListData: !ERROR Got status: " + status);
                }
                else
                {
                    // Expects a JSON object whose data section holds the level list; the callback
                    // fires only when that list is present.
                    IDictionary response = (IDictionary)Json.Deserialize(httpRequest.response.Text);
                    IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];
                    IList levelsList = (IList)dataSection[NetGaeConfig.RLevelsListKey];
                    if (callback != null && levelsList != null)
                    {
                        callback(levelsList);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Receives the raw level list array, whose entries are cast to JSON objects by the handler.
    /// </summary>
    public delegate void PlayerLevelSessionListCallback(IList levelData);

    // PLAYER Level return response here
    public void OnPlayerLevelSessionListComplete(IList levellist)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "OnPlayerLevelSessionListComplete : Levels: [{0}]",levellist.Count);
        
        if (levellist != null)
        {
            // level_list - data
            //    "level_list" : [
            //       {
            //          "modifed" : "Sat, 20 Feb 2016 02:17:59 GMT",
            //          "name" : "LevelCMUPath",          
            //          "md5_check" : "7582adfdf97300073f71fa66d9afee27"
            //       },

            m_plSessionsList.Clear();
            // Each entry's checksum, modified string and name are copied as they are; the modified
            // time stays a string and is never parsed.
            for (int i = 0; i < levellist.Count; i++)
            {
                IDictionary levelEntry = (IDictionary)levellist[i];
                PlayerLevelSessionList sessionlist = new PlayerLevelSessionList();
                sessionlist.Md5Hash = (string)levelEntry[NetGaeConfig.RLevelMd5Key];
                sessionlist.ModifiedTime = (string)levelEntry[NetGaeConfig.RLevelDateTimeKey];
                sessionlist.LevelName = (string)levelEntry[NetGaeConfig.RLevelNameKey];
                m_plSessionsList.Add(sessionlist);
            }
        }
    }


    // This method for the requesting user. {/playerid/level?plname=levelname}
    public void GetPlayerLevelSession(string levelname)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "GetPlayerLevelSession : level = {0}",levelname);
        // Creating the session before the request lets OnDownloadPlayerLevelComplete find it by
        // name. Both timestamps start at now, and ResponseTime moves only when a non-empty
        // response arrives.
        PlayerLevelSession pSession = AddPlayerLevelSession(levelname);
        pSession.RequestTime = DateTime.Now;
        pSession.ResponseTime = DateTime.Now;
        StartCoroutine(GetPlayerLevelSessionData(levelname,new PullPlayerLevelSessionCallback(OnDownloadPlayerLevelComplete)));
    }


    // GET PlayerLevel for specific user on the server
    // Matches result
    //    {
    //        "status_code" : 1,
    //        "session_id" : "XTGZLJ8H927L",
    //        "message" : "Transaction SUCCESS",
    //        "data":
    //        {
    //           "level" : "{
    //                       JSON-data                        <<--- Level here
    //                   }",
    //           "modifed" : "Sat, 20 Feb 2016 02:17:59 GMT",  <<--- Modified here
    //           "md5_checksum" : "7582adfdf97300073f71fa66d9afee27"<<--- Checksum here

    IEnumerator GetPlayerLevelSessionData(string levelname, PullPlayerLevelSessionCallback callback)
    {
        string loginId = NetGaeLoginManager.Instance.GetLoginID;
        // The level name is appended to the query string unchanged.
        string getPlayerLevelRequest = NetGaeConfig.GetServerAddress + @"/player/" + loginId + @"/level?plname=" + levelname;

        HTTP.Request httpRequest = new HTTP.Request("GET", getPlayerLevelRequest);
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel,"GetPlayerLevelSessionData : URI = {0}",httpRequest.uri);

        yield return httpRequest.Send();
        if (httpRequest.exception != null)
        {
            Debug.LogWarning(httpRequest.exception);
        }
        else
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel,"GetPlayerLevelSessionData : response = {0}", httpRequest.response.Text);
            int status = httpRequest.response.status;
            if (status != 200)
            {
                Debug.LogError("GetPlayerLevelSessionData: Level : " + levelname + " !ERROR Got status: " + status);
            }
            else
            {
                if (httpRequest.exception != null)
                {
                    Debug.LogWarning(httpRequest.exception);
                }
                else
                {
                    IDictionary response = (IDictionary)Json.Deserialize(httpRequest.response.Text);
                    Debug.Log("GetPlayerLevelData: Code :" + response[NetGaeConfig.HttpStatusCodeKey]);
                    // MiniJSON returns JSON integers as long, so the value is unboxed as long
                    // before narrowing to int.
                    long statuscode = (long)response[NetGaeConfig.HttpStatusCodeKey];
                    // A body status_code of 101 means the server has no such level. It is logged
                    // and the callback is skipped, so the session keeps its previous data, which
                    // is empty for a new one.
                    if ((int)statuscode == 101)
                    {
                        Debug.LogWarning("GetPlayerLevelSessionData: Failed to find level on Server !!! levelname =" + levelname);
                        // ERROR CODE : 101
                    }
                    else
                    {
                        IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];
                        if (callback != null && dataSection != null)
                        {
                            callback(levelname,dataSection);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Passes the level name along with the data section, so one handler can serve requests for
    /// many levels.
    /// </summary>
    public delegate void PullPlayerLevelSessionCallback(string levelName,IDictionary levelData);
    
    public void OnDownloadPlayerLevelComplete(string levelName, IDictionary levelDownload)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "OnDownloadPlayerLevelComplete : level = {0} - levelDownload={1}",levelName,levelDownload.Count);

        // Updates only a session created beforehand by GetPlayerLevelSession or
        // UploadPlayerLevelSessionData, and only when the data section has entries.
        PlayerLevelSession pSession = CheckPlayerLevelSessionExist(levelName);
        if (pSession != null)
        {
            if (levelDownload.Count > 0)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "OnUploadPlayerLevelComplete : UPDATE: levelname = {0}", levelName);
                string md5Hash, modified, levelData;
                md5Hash = (string)levelDownload[NetGaeConfig.RLevelMd5Key];
                modified = (string)levelDownload[NetGaeConfig.RLevelDateTimeKey];
                levelData = (string)levelDownload[NetGaeConfig.RLevelDataKey];
                // Update the local data
                pSession.Level = levelData;
                pSession.Md5Hash = md5Hash;
                pSession.ModifiedTime = modified;
                pSession.ResponseTime = DateTime.Now;

                // The checksum is recomputed from the received level text. A mismatch is only
                // logged, and the downloaded data stays stored.
                string checkMd5 = LocalMd5Sum(levelData);
                if (!checkMd5.Equals(md5Hash))
                    Debug.LogErrorFormat("OnDownloadPlayerLevelComplete: MD5 ERROR serverMD5= {0} -- Local = {1}",md5Hash,checkMd5);
            }
        }

    }




    // ___________________________ GaeServices Push/Save PlayerLevel Session Data  __________________________

    // UPLOAD Data

    // Send level {playerid/level}

    public void UploadPlayerLevelSessionData(string levelname, string dataSection)
    {
        // Same get-or-create step as the download, so OnUploadPlayerLevelComplete can find this
        // session by name.
        PlayerLevelSession pSession = AddPlayerLevelSession(levelname);
        pSession.RequestTime = DateTime.Now;
        pSession.ResponseTime = DateTime.Now;
        // Send request
        StartCoroutine(StartUploadPlayerLevelSessionData(levelname,dataSection,new PushPlayerLevelSessionCallback(OnUploadPlayerLevelComplete)));        
    }

    IEnumerator StartUploadPlayerLevelSessionData(string levelname, string dataLevelSession, PushPlayerLevelSessionCallback callback)
    {
        string loginId = NetGaeLoginManager.Instance.GetLoginID;
        string uploadPlayerLevelRequest = NetGaeConfig.GetServerAddress + @"/player/" + loginId + @"/level";

        // The level name and level data go as two form fields under the configured keys, posted to
        // the same path the list request reads.
        WWWForm uploadPlayerLevelForm = new WWWForm();
        string paramJson = dataLevelSession;
        uploadPlayerLevelForm.AddField(NetGaeConfig.PlayerLevelNameKey, levelname);           // PlayerLevelNameKey
        uploadPlayerLevelForm.AddField(NetGaeConfig.PlayerLevelDataKey, paramJson);           // PlayerLevelDataKey

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "StartUploadPlayerLevelSessionData : levelname={0} datasize={1}", levelname, dataLevelSession.Length);

        HTTP.Request httpRequest = new HTTP.Request(@"POST", uploadPlayerLevelRequest, uploadPlayerLevelForm);
        // This URI log is gated by NetConfig.NetPlayerLevelTTY rather than the log-group check
        // used elsewhere.
        if (NetConfig.NetPlayerLevelTTY)
            Debug.Log("StartUploadPlayerLevelSessionData: Request " + httpRequest.uri);
        yield return httpRequest.Send();

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "StartUploadPlayerLevelSessionData : response = {0}", httpRequest.response.Text);
        if (httpRequest.exception != null)
        {
            Debug.Log(httpRequest.exception);
        }
        else
        {
            int status = httpRequest.response.status;
            if (status != 200)
            {
                Debug.LogError("StartUploadPlayerLevelSessionData: : Level : " + levelname + " !ERROR Got status: " + status);
            }
            else
            {
                IDictionary response = (IDictionary)Json.Deserialize(httpRequest.response.Text);
                if (NetConfig.NetPlayerLevelTTY)
                    Debug.Log("GetPlayerLevelData: Code :" + response[NetGaeConfig.HttpStatusCodeKey]);
                long statuscode = (long)response[NetGaeConfig.HttpStatusCodeKey];

                // Same status_code 101 handling as the download: it is logged and the session is
                // not updated.
                if ((int)statuscode == 101)
                {
                    Debug.LogWarning("StartUploadPlayerLevelSessionData: Failed to find level on Server !!! levelname =" + levelname);
                    // ERROR CODE : 101
                }
                else
                {
                    IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];
                    if (callback != null && dataSection != null)
                    {
                        callback(levelname,dataSection);
                    }
                }
            }
        }
    }
    public delegate void PushPlayerLevelSessionCallback(string levelName, IDictionary levelData);

    /// <summary>
    /// Mirrors OnDownloadPlayerLevelComplete: the server's response data replaces the local session
    /// values, so the cache holds what the server returned rather than the string that was sent.
    /// </summary>
    public void OnUploadPlayerLevelComplete(string levelName, IDictionary levelData)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "OnUploadPlayerLevelComplete : level={0} Data={1}",levelName,levelData.Count);

        PlayerLevelSession pSession = CheckPlayerLevelSessionExist(levelName);
        if (pSession != null)
        {
            if (levelData.Count > 0)
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaePlayerLevel))
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaePlayerLevel, "OnUploadPlayerLevelComplete : UPDATE: levelname = {0}", levelName);
                string md5Hash, modified, levelData_;
                md5Hash = (string)levelData[NetGaeConfig.RLevelMd5Key];
                modified = (string)levelData[NetGaeConfig.RLevelDateTimeKey];
                levelData_ = (string)levelData[NetGaeConfig.RLevelDataKey];
                // Update the local data
                pSession.Level = levelData_;
                pSession.Md5Hash = md5Hash;
                pSession.ModifiedTime = modified;
                pSession.ResponseTime = DateTime.Now;

                // Both outcomes are logged as warnings; only the message text tells a match from a
                // mismatch.
                string checkMd5 = LocalMd5Sum(levelData_);
                if (!checkMd5.Equals(md5Hash))
                    Debug.LogWarning("OnUploadPlayerLevelComplete: MD5 ERROR serverMD5=" + md5Hash + " Local =" + checkMd5);
                else
                    Debug.LogWarning("OnUploadPlayerLevelComplete: MD5 MATCH serverMD5=" + md5Hash + " Local =" + checkMd5);
            }
        }
    }
}
