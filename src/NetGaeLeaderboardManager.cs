/*
 * Keeps every leaderboard as a pair of row lists per table name, hardcore flag and mode. One list
 * holds the rows last downloaded over HTTP. The other is a cache that callers read and that local
 * score posts edit in place. Start builds the lookup dictionary, and a login event fires the first
 * downloads. Each GetCachedLeaderBoard call compares flags and timestamps to decide whether to
 * copy the downloaded rows into the cache and whether to schedule a new fetch after a random
 * delay. A score post edits the cached rows and sends a POST only if a row changed; the write is
 * remembered so that a later download which disagrees with it is fetched again. All network work
 * runs in coroutines on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using MiniJSON;

/// <summary>
/// Singleton component: the first instance to reach Awake becomes Instance and any later one
/// destroys its own GameObject.
/// </summary>
public class NetGaeLeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// Assigned only in Awake; nothing in this class sets it back to null.
    /// </summary>
    public static NetGaeLeaderboardManager m_instance = null;

    /// <summary>
    /// Returns null until an Awake has run, so callers that run earlier get nothing.
    /// </summary>
    public static NetGaeLeaderboardManager Instance
    {
        get { return m_instance; }
    }

    /// <summary>
    /// Step size for the random extra wait in GetCachedLeaderBoard, which adds 1 to 49 of these
    /// steps to the base delay.
    /// </summary>
    public const uint ServerLBDelaySteptTimeInMS = 10u;        // 10 ms per step
    /// <summary>
    /// Base wait before a scheduled fetch fires. With the random steps added, the total lands
    /// between 510 ms (500 + 1 * 10) and 990 ms (500 + 49 * 10).
    /// </summary>
    public const uint ServerLBDelayRequestTimeInMS = 500u;     // 500 ms from the original request
    /// <summary>
    /// Added to ServerTimeInMsTime after the first direct fill of an empty cache. This keeps the
    /// server copy ahead of the cache, so the next GetCachedLeaderBoard call copies the rows once
    /// more even if the flush flag has been cleared.
    /// </summary>
    public const uint CachedLBForceUIUpdadateTimeInMS = 100u;  // 100 ms to initially load because of potential loss of update message

    // ----------------------------------------------------
    public enum LBMode 
    {
        /// <summary>
        /// Declaration order matters: UpdateAllCachedLeaderboardView walks from PlayerRanked up to,
        /// but not including, UndefinedMode. The ToString of each value is the suffix of every
        /// dictionary key built by GenerateFullTableName.
        /// </summary>
        PlayerRanked,
        PlayerPivot,
        FriendsRanked,
        FriendsPivot,
        /// <summary>
        /// Marks the end of the mode loop; a view created with this mode gets LbMaxRows as its row
        /// limit.
        /// </summary>
        UndefinedMode
    }

    /// <summary>
    /// Mutable row, used both for downloaded and for cached entries. Copies between lists always
    /// build a new instance, so editing a cached row never changes a server row.
    /// </summary>
    public class LeaderboardRow : IComparable<LeaderboardRow>
    {
        private string m_name;
        private string m_playerId;
        private int m_score;
        private int m_time;
        private int m_rank;

        /// <summary>
        /// Argument order is rank, name, score, time, player id, which differs from the order of
        /// the properties; every copy in this file keeps that order.
        /// </summary>
        public LeaderboardRow( int rank, string name, int score, int time, string playerid)
        {
            m_name = name;
            m_score = score;
            m_time = time;
            m_playerId = playerid;
            m_rank = rank;
        }
        public string Name 
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string PlayerId 
        {
            get { return m_playerId; }
            set { m_playerId = value; }
        }

        public int Score 
        {
            get { return m_score; }
            set { m_score = value; }
        }

        public int Time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        public int Rank
        {
            get { return m_rank; }
            set { m_rank = value; }
        }

        /// <summary>
        /// Orders by Score ascending and ignores Time, so rows with equal scores compare as 0. The
        /// sort in UpdateCachedLeaderboardEntry uses its own descending comparison instead.
        /// </summary>
        public int CompareTo( LeaderboardRow b )
        {
            return Score.CompareTo(b.Score);
        }
    }

    // ----------------------------------------------------
    public class LeaderboardView
    {
        /// <summary>
        /// LeaderboardView holds one table and mode: the downloaded rows, the cached rows, and the
        /// flags and two kinds of timestamp that drive refresh in GetCachedLeaderBoard.
        /// </summary>
        private string m_lbName;                    // Leaderboard name for leaderboard
        /// <summary>
        /// Set to the same value as m_lbName in the constructor and has no setter, so
        /// ServerTableName always equals TableName.
        /// </summary>
        private string m_lbServerName;              // For Login and Global requests, the Leaderboard name we have to change to ...
        private int m_startOffset;                  // List request starting offset
        private int m_maxRows;                      // List max Rows, for Login spec. only
        private LBMode m_lbMode;                    // type of leaderboard (e.x player or friends)
        private bool m_lbServerReady;               // server leaderboard loaded
        private List<LeaderboardRow> m_lbServer;    // server response list
        /// <summary>
        /// The server side keeps both a DateTime and a NetTimeManager millisecond value; the stale
        /// checks compare each pair separately.
        /// </summary>
        private DateTime m_lbServerTime;            // Time Stamp when server fire off the web request
        private uint m_lbServerTimeinMs;
        private DateTime m_lbServerRequestTime;     // GAE fire off webrequest timestamp 
        private bool m_lbServerRequestFlag;         // GAE sent off webrequest 
        /// <summary>
        /// Together with m_lbDelayServerRequestTimeout this forms a pending, randomly delayed fetch
        /// that only a later GetCachedLeaderBoard call can fire.
        /// </summary>
        private bool m_lbDelayServerRequest;        // GAE request is delayed : random delay : help out the server
        private bool m_lbServerToCacheFlush;        // GAE cause a forced cache flush : leaderboard Table was just refresh from the server
        /// <summary>
        /// Absolute deadline in NetTimeManager local milliseconds, not a duration; 0 means none is
        /// set.
        /// </summary>
        private uint m_lbDelayServerRequestTimeout; // GAE requested timedout for server requests

        /// <summary>
        /// Set by a local score edit or by an empty download; it makes StaleCacheLeaderBoard ask
        /// for a fetch.
        /// </summary>
        private bool m_lbCacheDirty;                // indicate cached leaderboard is out-of-date : will request from server
        private List<LeaderboardRow> m_lbCache;     // cached list leader board
        private DateTime m_lbCacheTime;             // Cached Updated Timestamp
        private uint m_lbCacheTimeInMs;             // Cache Updated time stamp in ms

        /// <summary>
        /// The given name serves as both the public and the server table name, and
        /// AddLeaderboardTables passes the name with the hardcore suffix already added. Both
        /// DateTimes start at Now and both millisecond times at 0, so neither stale property is
        /// true until a download or an edit changes them.
        /// </summary>
        public LeaderboardView(string tableName, LBMode tableMode)
        {
            m_lbName = tableName;                   // public lb name
            m_lbServerName = tableName;             // internal sever name
            m_lbMode = tableMode;                   // lb mode, e.x : player, friends, viewpivot, etc.

            m_lbServer = new List<LeaderboardRow>(); // leaderboard records
            m_lbServer.Clear();                     // clear out the list
            m_lbServerReady = false;                // indicate the leaderboard has been loaded
            m_lbServerTime = DateTime.Now;
            m_lbServerRequestTime = DateTime.Now;
            m_lbServerRequestFlag = false;          // indicate the request has not been fire off
            m_lbServerToCacheFlush = false;         // forced flush flag, indicates we just received server update
            m_lbDelayServerRequest = false;         // delayed server request flag
            m_lbDelayServerRequestTimeout = 0;      // delayed server request timeout

            m_lbCache = new List<LeaderboardRow>(); // our local cache leaderboard
            m_lbCache.Clear();                      // clear out the list : will be rebuilt
            m_lbCacheDirty = false;                 // latest fetch from the server; no need for update
            m_lbCacheTime = DateTime.Now;           // no update require

            // Every mode starts from the configured offset; StartGetLeaderboard sends -1 instead
            // for the two pivot modes.
            m_startOffset = NetGaeConfig.LbStartRowOffset;

            // The row limit depends on the mode. HandleOnLoginSuccess later overwrites it for the
            // LoginID ranked view.
            if (tableMode == LBMode.PlayerRanked)
            {
                m_maxRows = NetGaeConfig.LbMaxPlayerRanked;
            }
            else if (tableMode == LBMode.PlayerPivot)
            {
                m_maxRows = NetGaeConfig.LbMaxPlayerPivot;
            }
            else if (tableMode == LBMode.FriendsRanked)
            {
                m_maxRows = NetGaeConfig.LbMaxFriendsRanked;
            }
            else if (tableMode == LBMode.FriendsPivot)
            {
                m_maxRows = NetGaeConfig.LbMaxFriendsPivot;
            }
            else
            {
                m_maxRows = NetGaeConfig.LbMaxRows;
            }
        }

        public string TableName { get { return m_lbName; } }
        public string ServerTableName { get { return m_lbServerName; } }
        public LBMode TableMode { get { return m_lbMode; } set { m_lbMode = value; } }
        public int StartOffset { get { return m_startOffset; } set { m_startOffset = value;} }
        public int MaxRows { get { return m_maxRows; } set { m_maxRows = value; } }

        // Server Info/Status
        public List<LeaderboardRow> ServerLB { get { return m_lbServer; } }
        /// <summary>
        /// Set false while a request is pending or rows are being replaced, and set true by
        /// OnLeaderboardDownLoadComplete once a non-empty list is stored.
        /// </summary>
        public bool ServerLBReady { get { return m_lbServerReady; } set { m_lbServerReady = value;} }
        public DateTime ServerTimeStamp { get { return m_lbServerTime; } set { m_lbServerTime = value; } }
        public uint ServerTimeInMsTime { get { return m_lbServerTimeinMs; } set { m_lbServerTimeinMs = value; } }
        public DateTime ServerRequestTimeStamp { get { return m_lbServerRequestTime; } set { m_lbServerRequestTime = value; } }
        public bool ServerLBRequestFlag { get { return m_lbServerRequestFlag; } set { m_lbServerRequestFlag = value; } }
        /// <summary>
        /// Raised after each stored download and cleared by GetCachedLeaderBoard. It makes
        /// StaleLeaderBoard true no matter what the timestamps say.
        /// </summary>
        public bool ServerLBCacheFlushFlag { get { return m_lbServerToCacheFlush; } set { m_lbServerToCacheFlush = value; } }
        public bool ServerLBDelayRequestFlag { get { return m_lbDelayServerRequest; } set { m_lbDelayServerRequest = value; } }
        public uint ServerLBDelayRequestTimeout { get { return m_lbDelayServerRequestTimeout; } set { m_lbDelayServerRequestTimeout = value; } }

        // Cached Leaderboard
        public List<LeaderboardRow> CachedLB { get { return m_lbCache; } }
        /// <summary>
        /// StaleCacheLeaderBoard, below, is true when the cache is dirty and its DateTime is newer
        /// than the server copy's, or whenever the cache's millisecond time is ahead. For example,
        /// a local edit at 5000 ms against a download at 3000 ms counts as stale.
        /// </summary>
        public bool CacheLBDirtyFlag { get { return m_lbCacheDirty; } set { m_lbCacheDirty = value; } }
        public DateTime CachedTimeStamp { get { return m_lbCacheTime; } set { m_lbCacheTime = value; } }
        public uint CachedTimeInMsTime { get { return m_lbCacheTimeInMs; } set { m_lbCacheTimeInMs = value; } }

        // Update Status
        public bool StaleCacheLeaderBoard { get { return (((CacheLBDirtyFlag && (CachedTimeStamp > ServerTimeStamp)) || (CachedTimeInMsTime > ServerTimeInMsTime)) ? true : false); } }
        /// <summary>
        /// True on a pending flush, or when a ready server copy is newer by DateTime, or whenever
        /// the server millisecond time is ahead. For example, a download stamped 3000 against a
        /// cache stamped 2000 is true, and UpdateCachedLeaderBoard then copies 3000 into the cache,
        /// which makes it false.
        /// </summary>
        public bool StaleLeaderBoard { get { return ((ServerLBCacheFlushFlag || ((ServerLBReady && (ServerTimeStamp > CachedTimeStamp)) || (ServerTimeInMsTime > CachedTimeInMsTime))) ? true : false); } }
    }

    // ----------------------------------------------------
    private Dictionary<string, LeaderboardView> m_lbAllGameTables = new Dictionary<string, LeaderboardView>(StringComparer.Ordinal);
    /// <summary>
    /// The leaderboard name, hardcore flag and row of the last score POST that was not to GlobalID
    /// or LoginID. OnLeaderboardDownLoadComplete checks incoming downloads against them.
    /// </summary>
    private string m_lastWriteLB = string.Empty;
    private bool m_lastWriteHardcore = false;
    /// <summary>
    /// Only PlayerId, Score, Time and Rank are ever written to this row; Name keeps its initial
    /// value.
    /// </summary>
    private LeaderboardRow m_lastWriteRow = new LeaderboardRow( 0, string.Empty, 0, 0, string.Empty );

    // Awake is called when the GAEwork object created
	void Awake() 
    {
        /*
         * We create a singleton for our GAEManager
         */

        if (m_instance != null) 
        {
            // Keeps the first instance and removes the duplicate's GameObject.
            GameObject.Destroy(gameObject);
        } 
        else
        {
            m_instance = this;
        }
    }

    // Starting is called when game
	void Start()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeLeaderBoard))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "NetGaeLeaderboardManager:Start - need to create Leaderboard Tables !!!! ");
        }

        // Without a Bootstrap instance no tables are created, and every later lookup fails and
        // logs.
        Bootstrap game = Bootstrap.Instance;
        if (game != null)
        {
            // Each mission name becomes eight views: four modes, with and without the hardcore
            // suffix.
            List<string> missionList = game.missionDB.GetMissionNames();

            // -----------------------
            // Add Required Tables   
            // -----------------------
            // globalranked/pivot
            string lbServerName = GenerateFullTableName(NetGaeConfig.LoginID, false, LBMode.PlayerRanked);
            // LoginID gets only the two player views, while GlobalID gets all four modes. With a
            // table name x, the key here is x + "_PlayerRanked".
            m_lbAllGameTables.Add(lbServerName, new LeaderboardView(NetGaeConfig.LoginID, LBMode.PlayerRanked));

            lbServerName = GenerateFullTableName(NetGaeConfig.LoginID, false, LBMode.PlayerPivot);
            m_lbAllGameTables.Add(lbServerName, new LeaderboardView(NetGaeConfig.LoginID, LBMode.PlayerPivot));

            lbServerName = GenerateFullTableName(NetGaeConfig.GlobalID, false, LBMode.PlayerRanked);
            m_lbAllGameTables.Add(lbServerName, new LeaderboardView(NetGaeConfig.GlobalID, LBMode.PlayerRanked));

            lbServerName = GenerateFullTableName(NetGaeConfig.GlobalID, false, LBMode.PlayerPivot);
            m_lbAllGameTables.Add(lbServerName, new LeaderboardView(NetGaeConfig.GlobalID, LBMode.PlayerPivot));

            lbServerName = GenerateFullTableName(NetGaeConfig.GlobalID, false, LBMode.FriendsRanked);
            m_lbAllGameTables.Add(lbServerName, new LeaderboardView(NetGaeConfig.GlobalID, LBMode.FriendsRanked));

            lbServerName = GenerateFullTableName(NetGaeConfig.GlobalID, false, LBMode.FriendsPivot);
            m_lbAllGameTables.Add(lbServerName, new LeaderboardView(NetGaeConfig.GlobalID, LBMode.FriendsPivot));

            // The total is 6 + 8 per mission; three missions give 30 dictionary entries.
            for (int i = 0; i < missionList.Count; i++)
            {
                string lbRootName = missionList[i];

                // non-hardcore
                AddLeaderboardTables(lbRootName, false);

                // add hardcore LB
                AddLeaderboardTables(lbRootName, true);
            }
        }
       
    }

    // creates the get/set leaderboard tables
    private void AddLeaderboardTables(string leaderboardName, bool hardcoreMode)
    {
        /*
        * LeaderboardManager
        *  We need to create the combination LB tables : player ranked/pivot and friends ranked/pivot leaderboard tables
        */
        string encServerTableName = GenerateServerTableName(leaderboardName, hardcoreMode);

        // player ranked
        string lbServerName = GenerateFullTableName(leaderboardName, hardcoreMode, LBMode.PlayerRanked);
        // All four views of one mission share one server table name (e.g. "m1_hc" in hardcore) and
        // differ only in mode and key (e.g. "m1_hc_FriendsPivot").
        m_lbAllGameTables.Add(lbServerName, new LeaderboardView(encServerTableName, LBMode.PlayerRanked));

        // player pivot
        lbServerName = GenerateFullTableName(leaderboardName, hardcoreMode, LBMode.PlayerPivot);
        m_lbAllGameTables.Add(lbServerName, new LeaderboardView(encServerTableName, LBMode.PlayerPivot));

        // friends ranked
        lbServerName = GenerateFullTableName(leaderboardName, hardcoreMode, LBMode.FriendsRanked);
        m_lbAllGameTables.Add(lbServerName, new LeaderboardView(encServerTableName, LBMode.FriendsRanked));

        // friends pivot
        lbServerName = GenerateFullTableName(leaderboardName, hardcoreMode, LBMode.FriendsPivot);
        m_lbAllGameTables.Add(lbServerName, new LeaderboardView(encServerTableName, LBMode.FriendsPivot));

    }

    /// <summary>
    /// Subscribing here lets a successful login start the first downloads; OnDisable removes the
    /// handler so it does not fire on a disabled component.
    /// </summary>
    void OnEnable()
    {
        // Subscribe to events from Login Manager
        NetGaeLoginManager.OnLoginSuccess += HandleOnLoginSuccess;
    }

    void OnDisable()
    {
        // Unsubscribe from events from Login Manager
        NetGaeLoginManager.OnLoginSuccess -= HandleOnLoginSuccess;
    }

    /*
     * Utility functions : Format Time
     */
    public string TimeInMsToString(Int32 millsecs)
    {
        // Integer division builds the string. For example, 125042 ms gives 125 s, so minutes 2,
        // seconds 5 and ms 42, which becomes "02:05:042". Minutes have no cap, so 6000000 gives
        // "100:00:000".
        int minutes = ((millsecs / 1000) / 60);
        int seconds = ((millsecs / 1000) % 60);
        int milliseconds = (millsecs % 1000);
        return string.Format("{0}:{1}:{2}", minutes.ToString("D2"), seconds.ToString("D2"), milliseconds.ToString("D3"));
    }

    /*
     * Given a leaderboard name the Network Access Layer (LoginManager) will call into Analytic and GAE Network Access Layer (LeaderboardManager) to request the leaderboard information.
     * If the leaderboard cache is dirty, the cache is flushed, new records key-fetched from server and new cache table is updated.
     */
    public void UpdateCachedLeaderBoard( string lbName, bool hardcoreMode, LBMode lbMode )
    {
        // Replaces the cache with fresh copies of the server rows and then copies both server
        // timestamps. Local edits made to the cache since the last copy are overwritten, and
        // neither stale property holds on time alone afterwards. A missing table only logs.
        LeaderboardView lbTableList = GetLeaderBoardTable( lbName, hardcoreMode, lbMode );
        if ( lbTableList == null )
        {
            Debug.LogErrorFormat( "UpdateCachedLeaderBoard: Failed to find leaderboard = {0}:{1}", lbName, lbMode.ToString() );
            return;
        }

        List<LeaderboardRow> cachedLb = lbTableList.CachedLB;
        // Clearing in place keeps the same list object, so a list already returned by
        // GetCachedLeaderBoard shows the new rows.
        cachedLb.Clear();

        List<LeaderboardRow> serverLb = lbTableList.ServerLB;
        int SerLbCount = serverLb.Count;

        for ( int i = 0; i < SerLbCount; i++ )
        {
            LeaderboardRow row = serverLb[ i ];

            // A new row per entry, so later score edits on the cache cannot change the server
            // list.
            LeaderboardRow toCachedRow = new LeaderboardRow( row.Rank, row.Name, row.Score, row.Time, row.PlayerId );
            cachedLb.Add( toCachedRow );
        }

        // Clearing dirty and matching the timestamps ends StaleCacheLeaderBoard until the next
        // local edit.
        lbTableList.CacheLBDirtyFlag = false;
        lbTableList.CachedTimeStamp = lbTableList.ServerTimeStamp;
        lbTableList.CachedTimeInMsTime = lbTableList.ServerTimeInMsTime;
    }

    /// <summary>
    /// Works in three steps. A stale cache schedules or fires a fetch. A newer server copy is
    /// copied into the cache. A cache that is still empty starts a fetch at once. Returns null for
    /// an unknown table. The delayed fetch only fires when this method is called again after its
    /// deadline, so it has to be polled.
    /// </summary>
    public List<LeaderboardRow> GetCachedLeaderBoard( string lbName, bool hardcoreMode, LBMode lbMode )
    {
        LeaderboardView lbTableList = GetLeaderBoardTable( lbName, hardcoreMode, lbMode );
        if ( lbTableList == null )
        {
            DebugHelpers.LogWarningFormatOnceOnly( "GetCachedLeaderBoard: Failed to find leaderboard = {0}:{1}", lbName, lbMode.ToString() );
            return null;
        }

        // The flush flag is cleared before the copy check below. After that, the copy relies on
        // the timestamp tests in StaleLeaderBoard, which is why a first download pushes the server
        // millisecond time ahead.
        if ( lbTableList.StaleCacheLeaderBoard )
        {
            /* Check if leaderboard has already been flush, or need to be flush and request a request
             */
            lbTableList.ServerLBCacheFlushFlag = false;

            // While a request is outstanding no new one is scheduled; the flag is cleared in
            // OnLeaderboardDownLoadComplete or on a failed request, so a row-less request leaves it set.
            if ( !lbTableList.ServerLBRequestFlag )
            {
                /* Kick off a request, if GAE has not already fire off a request */
                if ( (lbTableList.ServerLBDelayRequestFlag) && ( NetTimeManager.Instance.GetLocalTimeInMS() > lbTableList.ServerLBDelayRequestTimeout) )
                {
                    // The deadline has passed, so the schedule is cleared and the fetch is sent.
                    // Clearing dirty stops the DateTime part of StaleCacheLeaderBoard, and
                    // ServerLBRequestFlag then blocks new schedules until the reply.
                    lbTableList.ServerLBDelayRequestFlag = false;       // reset the delayed request flag
                    lbTableList.ServerLBDelayRequestTimeout = 0;        // reset timeout

                    if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                    {
                        DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "GetCachedLeaderBoardTable: DirtyCacheFlag - Fire Server Request: LbName={0} lbMode={1}", lbTableList.TableName, lbTableList.TableMode.ToString() );
                    }

                    // Calls the same singleton; the request goes through the existence check and
                    // the login check.
                    Instance.GetLeaderboardTableFromServer( lbName, hardcoreMode, lbTableList.TableMode );
                    lbTableList.CacheLBDirtyFlag = false;
                }
                else if ( ( ! lbTableList.ServerLBDelayRequestFlag ) )
                {
                    /* create a random schedule the server update
                     */
                    uint rndDelaySteps = ( uint )UnityEngine.Random.Range( 1, 50 );
                    // Random.Range with int arguments excludes its upper bound, so steps run from
                    // 1 to 49. For example, 7 steps give 500 + 7 * 10 = 570 ms. The spread keeps
                    // many tables from requesting in the same frame.
                    uint delayTimeout = ServerLBDelayRequestTimeInMS + ( rndDelaySteps * ServerLBDelaySteptTimeInMS );

                    if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                    {
                        DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "GetCachedLeaderBoardTable: DirtyCacheFlag - Delayed Server Request: totalDelayTime={0} LbName={1} lbMode={2}", delayTimeout, lbTableList.TableName, lbTableList.TableMode.ToString() );
                    }

                    lbTableList.ServerLBDelayRequestFlag = true;       // set the delayed request flag
                    // The deadline is the current local millisecond time plus the delay, so 570 ms
                    // scheduled at 12000 fires on the first call after 12570.
                    lbTableList.ServerLBDelayRequestTimeout = ( NetTimeManager.Instance.GetLocalTimeInMS() + delayTimeout );        // schedule timeout
                }
            }
        }

        // Server rows that are newer than the cache, or a pending flush, cause a full copy into
        // the cache.
        if ( lbTableList.StaleLeaderBoard )
        {
            if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
            {
                DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "GetCachedLeaderBoardTable: ServerReadyFlag - lbName={0} LbMode={1} --New Update from Server", lbTableList.TableName, lbTableList.TableMode.ToString() );
            }

            UpdateCachedLeaderBoard( lbName, hardcoreMode, lbMode );

            // The flag is cleared only after the copy, so the next call copies again only if the
            // timestamps differ.
            if ( lbTableList.ServerLBCacheFlushFlag )
            {
                if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                {
                    DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "GetCachedLeaderBoardTable: ServerReadyFlag - CLEAR - lbName={0} LbMode={1} - ServerLBCacheFlushFlag", lbTableList.TableName, lbTableList.TableMode.ToString() );
                }
                lbTableList.ServerLBCacheFlushFlag = false;
            }
        }

        // An empty cache skips the random delay, and this path does not look at
        // ServerLBRequestFlag, so each call made while the cache is empty starts another fetch.
        if ( lbTableList.CachedLB.Count == 0 )
        {
            if( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
            {
                DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "GetCachedLeaderBoardTable: Cache is Empty : HardwareList Race Condition" );
            }

            // Leaderboard Cache is empty : Race Condition
            Instance.GetLeaderboardTableFromServer( lbName, hardcoreMode, lbTableList.TableMode );
        }
        // Returns the view's own list, not a snapshot; later copies and score edits change it in
        // place.
        return lbTableList.CachedLB;
    }

    /*
     * Utility function : manage the generation of the full table name for server and for lookup
     */
    public string GenerateServerTableName( string lbName, bool hardcoreMode )
    {
        // Appends "_hc" for hardcore tables, so "m1" becomes "m1_hc"; otherwise the name is
        // returned unchanged.
        if ( hardcoreMode )
        {
            return lbName + "_hc";
        }

        return lbName;
    }

    public string GenerateFullTableName( string lbName, bool hardcoreMode, LBMode lbMode )
    {
        // Adds the mode name after an underscore, e.g. ("m1", true, FriendsPivot) gives
        // "m1_hc_FriendsPivot", which is the dictionary key.
        string fullLbName = ( GenerateServerTableName( lbName, hardcoreMode ) + "_" + lbMode.ToString() );
        return fullLbName;
    }

    // public interface to get the view
    public LeaderboardView GetLeaderBoardView( string lbName, bool hardcoreMode, LBMode lbMode = LBMode.PlayerRanked )
    {
        // Public twin of GetLeaderBoardTable: the same lookup, but every miss is logged as an
        // error, not once only.
        LeaderboardView lbTableList = null;

        string lbKeyName = GenerateFullTableName( lbName, hardcoreMode, lbMode );
        m_lbAllGameTables.TryGetValue( lbKeyName, out lbTableList );
        if( lbTableList == null )
        {
            Debug.LogErrorFormat( "GetLeaderBoardTable: Failed to find leaderboard = {0}", lbKeyName );
            return null;
        }

        return lbTableList;
    }

    /*
     * Utility function : search the leaderboardtable
     */
    internal LeaderboardView GetLeaderBoardTable(string lbName, bool hardcoreMode, LBMode lbMode = LBMode.PlayerRanked)
    {
        // Used by all internal paths; a miss logs only once per message through the DebugHelpers
        // helper and returns null.
        LeaderboardView lbTableList = null;

        string lbKeyName = GenerateFullTableName( lbName, hardcoreMode, lbMode );
        m_lbAllGameTables.TryGetValue(lbKeyName, out lbTableList);
        if (lbTableList == null)
        {
            DebugHelpers.LogErrorFormatOnceOnly("GetLeaderBoardTable: Failed to find leaderboard = {0}", lbKeyName );
            return null;
        }

        return lbTableList;
    }

    public bool CheckLeaderBoardExist(string lbName, bool hardcoreMode, LBMode lbMode = LBMode.PlayerRanked)
    {
        // A silent lookup. UpdateAllCachedLeaderboardView uses it to skip modes that a name lacks;
        // for example, LoginID has no friends views.
        LeaderboardView lbTableList = null;

        string lbKeyName = GenerateFullTableName(lbName, hardcoreMode, lbMode);
        m_lbAllGameTables.TryGetValue(lbKeyName, out lbTableList);
        if (lbTableList == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The row limit of the LoginID ranked view is changed before its request, because
    /// GetLeaderboardFromServerRequest reads MaxRows when it starts the coroutine. The four
    /// GlobalID views are requested too, but not the LoginID pivot view.
    /// </summary>
    private void HandleOnLoginSuccess(object sender, EventArgs args)
    {
        /* Builds the Login ID and Global LB.  These tables are not limited by age range or mode */

        // request Login ID
        LeaderboardView lbTableList = Instance.GetLeaderBoardView( NetGaeConfig.LoginID, false, LBMode.PlayerRanked );
        lbTableList.MaxRows = NetGaeConfig.LbMaxRowsLogin; // 1 rows from Login
        GetLeaderboardFromServerRequest( NetGaeConfig.LoginID, false, LBMode.PlayerRanked, OnLeaderboardDownLoadComplete );

        // request Global
        GetLeaderboardFromServerRequest( NetGaeConfig.GlobalID, false, LBMode.PlayerRanked, OnLeaderboardDownLoadComplete );
        GetLeaderboardFromServerRequest( NetGaeConfig.GlobalID, false, LBMode.PlayerPivot, OnLeaderboardDownLoadComplete );
        GetLeaderboardFromServerRequest( NetGaeConfig.GlobalID, false, LBMode.FriendsRanked, OnLeaderboardDownLoadComplete );
        GetLeaderboardFromServerRequest( NetGaeConfig.GlobalID, false, LBMode.FriendsPivot, OnLeaderboardDownLoadComplete );
    }

    /// <summary>
    /// Applies the single row returned by a POST to the server list. The row with the same PlayerId
    /// gets its score, time and rank; its name is kept. A player who is not in the list is not
    /// added. ServerLBReady is set false and no timestamp changes, so this patch alone does not
    /// make StaleLeaderBoard true.
    /// </summary>
    private void OnLeaderboardUpdateComplete( string lbName, bool hardcoreMode, LBMode lbMode, LeaderboardRow lbDownloadRow )
    {
        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "OnLeaderboardUpdateComplete: LbName:{0} lbMode:{1}", lbName, lbMode );
        }

        /* locate the leaderboardtable store in the GAE Manager
         */
        LeaderboardView lbTableList = GetLeaderBoardTable( lbName, hardcoreMode, lbMode );
        if ( lbTableList == null )
        {
            Debug.LogErrorFormat( "OnLeaderboardUpdateComplete: Failed to find leaderboard = {0}:{1}", lbName, lbMode.ToString() );
            return;
        }

        if ( ( lbDownloadRow != null ) && ( lbTableList != null ) )
        {
            lbTableList.ServerLBReady = false;

            List<LeaderboardRow> serverLB = lbTableList.ServerLB;
            int serverLBCount = serverLB.Count;

            for ( int i = 0; i < serverLBCount; i++ )
            {
                LeaderboardRow serverLBRow = serverLB[ i ];

                // String equality by value; only the first matching row is changed.
                if( lbDownloadRow.PlayerId == serverLBRow.PlayerId )
                {
                    if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                    {
                        DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "OnLeaderboardUpdateComplete: UPDATE: LbName:{0} lbMode:{1} Player:{2} PlayerId:{3} Score:{4} Time:{5}", lbName, lbMode.ToString(), lbDownloadRow.Name, lbDownloadRow.PlayerId, lbDownloadRow.Score, lbDownloadRow.Time );
                    }
                    serverLBRow.Score = lbDownloadRow.Score;
                    serverLBRow.Time = lbDownloadRow.Time;
                    serverLBRow.Rank = lbDownloadRow.Rank;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true, and stores nothing, when a download for the last posted leaderboard and
    /// hardcore flag holds the posting player with a different score or time; StartGetLeaderboard
    /// then fetches again. Otherwise it stores non-empty rows or marks the cache dirty when none
    /// came, clears ServerLBRequestFlag, and returns false.
    /// </summary>
    public bool OnLeaderboardDownLoadComplete( string lbName, bool hardcoreMode, LBMode lbMode, List<LeaderboardRow> lbDownloadRows )
    {
        /* We are only downloading global and login leaderboard which only has a single row
         */

        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "OnLeaderboardDownLoadComplete: {0} {1} Rows:{2}", lbName, lbMode, lbDownloadRows.Count );
        }

        /* locate the leaderboardtable store in the GAE Manager
         */
        LeaderboardView lbTableList = GetLeaderBoardTable( lbName, hardcoreMode, lbMode );
        if ( lbTableList == null )
        {
            Debug.LogErrorFormat( "OnLeaderboardDownLoadComplete: Failed to find leaderboard = {0}:{1}", lbName, lbMode.ToString() );
            return false;
        }

        // The mode is not compared, so this check covers every view of the posted name. For
        // example, a post of 900 followed by a FriendsRanked download showing that player at 850
        // gives result 1.
        if ( ( m_lastWriteLB.Equals ( lbName ) ) && ( m_lastWriteHardcore == hardcoreMode ) && ( lbDownloadRows.Count > 0 ) )
        {
            int result = -1;

            for( int i = 0, n = lbDownloadRows.Count; i < n; i++ )
            {
                LeaderboardRow row = lbDownloadRows[ i ];

                if ( m_lastWriteRow.PlayerId.Equals( row.PlayerId ) )
                {
                    if ( ( m_lastWriteRow.Score == row.Score ) && ( m_lastWriteRow.Time == row.Time ) )
                    {
                        result = 0;
                    }
                    else if ( ( m_lastWriteRow.Score != row.Score ) || ( m_lastWriteRow.Time != row.Time ) )
                    {
                        result = 1;
                    }
                    break;
                }
            }

            // "ERROR|" covers both a different row (1) and the player being absent (-1); only
            // result 1 stops the store.
            string matchStatus = ( result == 0 ) ? "MATCHED" : "ERROR|";
            if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
            {
                DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "OnLeaderboardDownLoadComplete: {0} : m_lastWriteRow={1}:{2}", matchStatus, m_lastWriteRow.Score, m_lastWriteRow.Time );
            }

            // This early return leaves both lists untouched and ServerLBRequestFlag still set; the
            // retry that follows sets it again anyway.
            if ( result == 1 )
            {
                return true;
            }
        }

        // load the server records
        if ( lbDownloadRows.Count > 0 )
        {
            // A non-empty download replaces all server rows with fresh copies.
            int lbDownloadRowCount = lbDownloadRows.Count;

            // Not ready while the list is rebuilt; it is set true again once the copy is complete.
            lbTableList.ServerLBReady = false;
            List<LeaderboardRow> serverLB = lbTableList.ServerLB;
            serverLB.Clear();

            for ( int i = 0; i < lbDownloadRowCount; i++ )
            {
                LeaderboardRow row = lbDownloadRows[ i ];

                if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                {
                    DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "{0}:[{1}/{2}] Rank:[{3}] name:[{4}] Id:[{5}] score:[{6}] time:[{7}]", lbName, i, lbDownloadRowCount, row.Rank, row.Name, row.PlayerId, row.Score, row.Time );
                }

                LeaderboardRow newRow = new LeaderboardRow( row.Rank, row.Name, row.Score, row.Time, row.PlayerId );
                serverLB.Add( newRow );
            }

            // Both stamps are taken after the copy, which makes StaleLeaderBoard true against any
            // older cache.
            lbTableList.ServerTimeStamp = DateTime.Now;
            lbTableList.ServerTimeInMsTime = NetTimeManager.Instance.GetLocalTimeInMS();

            // hard transfer for pure leaderboards : no pending updates to current cached view!!!
            List<LeaderboardRow> cachedLB = lbTableList.CachedLB;
            // An empty cache is filled at once, so the first read has rows without waiting for a
            // copy. At local time 20000 the cache gets 20000 and the server 20100, so the next
            // GetCachedLeaderBoard still sees the server ahead and copies once more.
            if ( cachedLB.Count == 0 )
            {
                for ( int i = 0; i < lbDownloadRowCount; i++ )
                {
                    LeaderboardRow row = lbDownloadRows[ i ];

                    LeaderboardRow newRow = new LeaderboardRow( row.Rank, row.Name, row.Score, row.Time, row.PlayerId );
                    cachedLB.Add( newRow );
                }

                lbTableList.CachedTimeStamp = lbTableList.ServerTimeStamp;
                lbTableList.CacheLBDirtyFlag = false;
                lbTableList.CachedTimeInMsTime = NetTimeManager.Instance.GetLocalTimeInMS();
                lbTableList.ServerTimeInMsTime = lbTableList.CachedTimeInMsTime + NetGaeLeaderboardManager.CachedLBForceUIUpdadateTimeInMS;
            }

            // Ready and the flush flag on the next line are what StaleLeaderBoard reports as a new
            // table.
            lbTableList.ServerLBReady = true; // now signal a new table

            // set the flag to remove previous Leaderboard
            lbTableList.ServerLBCacheFlushFlag = true;
        }
        else
        {
            // ERROR: empty list
            lbTableList.CachedTimeStamp = DateTime.Now;
            // With dirty set and the cache stamped after the last download, StaleCacheLeaderBoard
            // becomes true, so GetCachedLeaderBoard schedules another delayed fetch.
            lbTableList.CacheLBDirtyFlag = true;
            lbTableList.CachedTimeInMsTime = NetTimeManager.Instance.GetLocalTimeInMS();
        }

        // Reached on both store paths but not on the early mismatch return.
        lbTableList.ServerLBRequestFlag = false; // this status indicates to NA Layer we can kick off another request
        return false;
    }

    /// <summary>
    /// Sends the request again at once, with no random delay, through the same login check. In this
    /// file it is called only when a download disagrees with the last write. It logs under the
    /// login group, not the leaderboard group.
    /// </summary>
    internal void ErrorHandler_GetLeaderboardTableFromServer( string leaderboardName, bool hardcoreMode, LBMode lbMode )
    {
        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLogin ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLogin, "ErrorHandler_GetLeaderboardTableFromServer : RESCHEDULE -- lbName={0} lbMode={1}", leaderboardName, lbMode.ToString() );
        }

        GetLeaderboardFromServerRequest( leaderboardName, hardcoreMode, lbMode, OnLeaderboardDownLoadComplete );
    }

    /* Just a wrapper function to verify the leaderboard exist
	 * 
	 */
    public void GetLeaderboardTableFromServer( string leaderboardName, bool hardcoreMode, LBMode lbMode )
    {
        // This path does not look at ServerLBRequestFlag, so it can start a request while another
        // is pending for the same view.
        LeaderboardView lbTableList = GetLeaderBoardTable( leaderboardName, hardcoreMode, lbMode );
        if ( lbTableList == null )
        {
            Debug.LogWarningFormat( "GetLeaderboardTableFromServer: Failed to find leaderboard = {0}:{1}", leaderboardName, lbMode.ToString() );
        }
        else
        {
            GetLeaderboardFromServerRequest( leaderboardName, hardcoreMode, lbMode, OnLeaderboardDownLoadComplete );
        }
    }

    // delegate facilitators to queue the leaderboard request
    private void GetLeaderboardFromServerRequest( string leaderboardName, bool hardcoreMode, LBMode lbMode, GotLeaderboardCallback callback )
    {
        // When not logged in, nothing on the view changes and only a warning is logged, so no
        // request flag is left set.
        if ( NetGaeLoginManager.Instance.GetGAELoginStatus )
        {
            LeaderboardView lbTableList = GetLeaderBoardTable( leaderboardName, hardcoreMode, lbMode );
            if ( lbTableList == null )
            {
                Debug.LogWarningFormat( "GetLeaderboardFromServerRequest: Failed to find leaderboard = {0}:{1}", leaderboardName, lbMode.ToString() );
                return;
            }

            lbTableList.ServerLBReady = false;  // cache out-of-date : indicates the server has not yet been loaded
            lbTableList.ServerRequestTimeStamp = DateTime.Now; // fire off time to indicate
            lbTableList.ServerLBRequestFlag = true; //request to server has been fire off : can't make another request until this is cleared to false

            // StartOffset and MaxRows are read now; changing them after this call does not affect
            // this request.
            StartCoroutine( StartGetLeaderboard( leaderboardName, hardcoreMode, lbMode, lbTableList.StartOffset, lbTableList.MaxRows, callback ) );
        }
        else
        {
            Debug.LogWarningFormat( "GetLeaderboardFromServerRequest: Login Failure to GAE... Needs Investigation" );
        }
    }

    /// <summary>
    /// Builds one of three GET URLs by mode, waits for the reply, turns the JSON rows into
    /// LeaderboardRow objects and passes them to the callback. When the callback reports a mismatch
    /// with the last write, it fetches again.
    /// </summary>
    private IEnumerator StartGetLeaderboard( string leaderboardName, bool hardcoreMode, LBMode lbMode, int startOffset, int maxRows, GotLeaderboardCallback callback )
    {
        LeaderboardView lbTableList = GetLeaderBoardTable( leaderboardName, hardcoreMode, lbMode );
        string encServerTableName = lbTableList.ServerTableName;
        string encPlayerId = NetGaeLoginManager.Instance.GetLoginID;
        string encPlatformSku = string.Empty;
        // The platform value is always the configured Steam value; the empty string above is
        // overwritten.
        encPlatformSku = NetGaeConfig.PlatformSteam; // hack up the network layers

        // Values are sent as Base64 of their ASCII bytes, e.g. "ab" becomes "YWI="; characters
        // outside ASCII turn into '?' before encoding.
        if ( NetGaeConfig.Base64Encoding )
        {
            encServerTableName = System.Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( encServerTableName ) );
            encPlayerId = System.Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( encPlayerId ) );
            encPlatformSku = System.Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( encPlatformSku ) );
        }

        string urlRequest = NetGaeConfig.GetServerAddress + NetGaeConfig.LeaderBoardURL;
        string fullUrlRequest = string.Empty;

        // PlayerPivot adds the player id to the path, and both friends modes add the id and
        // "/friends". All other modes use the bare URL. The requested mode and the view's
        // TableMode must agree; views found by mode match unless TableMode has been set.
        if ( ( lbMode == NetGaeLeaderboardManager.LBMode.PlayerPivot ) && ( lbTableList.TableMode == NetGaeLeaderboardManager.LBMode.PlayerPivot ) )
        {
            if ( lbMode == NetGaeLeaderboardManager.LBMode.PlayerPivot )
            {
                //Override the startOffset and maxRows for PlayerPivot configuration if 
                startOffset = -1;
            }
            // Pivot requests send -1 as the start row; the row count still comes from the view.
            fullUrlRequest = urlRequest + "/" + encPlayerId + "?" + NetGaeConfig.LbTableNameKey + "=" + encServerTableName + "&" + NetGaeConfig.LbPlatformKey + "=" + encPlatformSku + "&" + NetGaeConfig.LbStartRowKey + "=" + startOffset.ToString() + "&" + NetGaeConfig.LbMaxRowsKey + "=" + maxRows.ToString();
        }
        else if ( ((( lbMode == NetGaeLeaderboardManager.LBMode.FriendsRanked ) && ( lbTableList.TableMode == NetGaeLeaderboardManager.LBMode.FriendsRanked ) )) ||
                 ( ( lbMode == NetGaeLeaderboardManager.LBMode.FriendsPivot ) && (lbTableList.TableMode == NetGaeLeaderboardManager.LBMode.FriendsPivot) ))
        {
            if ( lbMode == NetGaeLeaderboardManager.LBMode.FriendsPivot )
            {
                //Override the startOffset and maxRows for FriendsPivot configuration if 
                startOffset = -1;
            }
            fullUrlRequest = urlRequest + "/" + encPlayerId + "/friends?" + NetGaeConfig.LbTableNameKey + "=" + encServerTableName + "&" + NetGaeConfig.LbPlatformKey + "=" + encPlatformSku + "&" + NetGaeConfig.LbStartRowKey + "=" + startOffset.ToString() + "&" + NetGaeConfig.LbMaxRowsKey + "=" + maxRows.ToString();

        }
        else
        {
            // PlayerRanked, and any combination that did not match above, send only the table,
            // platform, start row and row count, with no player id.
            fullUrlRequest = urlRequest + "?" + NetGaeConfig.LbTableNameKey + "=" + encServerTableName + "&" + NetGaeConfig.LbPlatformKey + "=" + encPlatformSku + "&" + NetGaeConfig.LbStartRowKey + "=" + startOffset.ToString() + "&" + NetGaeConfig.LbMaxRowsKey + "=" + maxRows.ToString();
        }
        
        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartGetLeaderboard: URL:{0}", fullUrlRequest );
        }

        HTTP.Request httpRequest = new HTTP.Request( "GET", fullUrlRequest );
        // The coroutine resumes here once the request has finished or failed.
        yield return httpRequest.Send();
        List<LeaderboardRow> results = new List<LeaderboardRow>();

        // On a transport error or non-200 status the coroutine ends without calling back, after
        // clearing ServerLBRequestFlag for this table.
        if ( httpRequest.exception != null )
        {
            // Nothing is retried here; a later GetCachedLeaderBoard call schedules the next
            // attempt.
            Debug.LogWarning( httpRequest.exception );
            lbTableList.ServerLBRequestFlag = false;
            // don't update the ServerRequestTimeStamp
            yield break;
        }
        else
        {
            // Any status other than 200, redirects included, counts as a failure.
            int httpStatusCode = httpRequest.response.status;
            if ( httpStatusCode != 200 )
            {
                UnityEngine.Debug.LogErrorFormat( "StartGetLeaderboard: Error {0}- URL:{1} - LB={2} MODE={3}", httpStatusCode, fullUrlRequest, lbTableList.ServerTableName, lbMode.ToString() );
                lbTableList.ServerLBRequestFlag = false;

                // don't update the ServerRequestTimeStamp
                yield break;
            }
            else
            {
                if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                {
                    DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartGetLeaderboard: Leaderboard:{0} !Got Response: {1}", leaderboardName, httpRequest.response.Text );
                }

                // Expects a JSON object whose DataTypeKey entry holds RLbRowsKey. If the body has
                // another shape, a cast or lookup throws, which ends the coroutine with no
                // callback and leaves ServerLBRequestFlag set.
                IDictionary response = (IDictionary)Json.Deserialize( httpRequest.response.Text );

                // Get the data dictionary
                IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];

                // Get the collection of rows.
                IList rows = (IList)dataSection[NetGaeConfig.RLbRowsKey];

                // An empty array still reaches the callback, which then marks the cache dirty, not
                // stored.
                if ( rows != null )
                {
                    for ( int i = 0; i < rows.Count; i++ )
                    {
                        IDictionary row = ( IDictionary )rows[ i ];
                        string name = ( string )row[ NetGaeConfig.RLbRowNameKey ];
                        // MiniJSON returns whole numbers as long, so these casts need integer
                        // values. The int casts below run unchecked, so 2147483648 would become
                        // -2147483648.
                        long score = ( long )row[ NetGaeConfig.RLbRowScoreKey ];
                        long time = ( long )row[ NetGaeConfig.RLbRowTimeKey ];
                        string playerid = ( string )row[ NetGaeConfig.RLbRowUserIdKey ];
                        long rank = ( long )row[ NetGaeConfig.RLbRowRankKey ];

                        if ( NetGaeConfig.Base64Encoding )
                        {
                            // Names and ids come back in Base64 and are decoded as ASCII.
                            name = System.Text.Encoding.ASCII.GetString( System.Convert.FromBase64String( name ) );
                            playerid = System.Text.Encoding.ASCII.GetString( System.Convert.FromBase64String( playerid ) );
                        }
                        results.Add( new LeaderboardRow( (int)rank, name, (int)score, (int)time, playerid ) );
                    }

                    // Every request in this file passes OnLeaderboardDownLoadComplete as the
                    // callback, so true here means a download contradicted the last POST.
                    bool lbMismatchLastWrite = callback( leaderboardName, hardcoreMode, lbMode, results );
                    if ( lbMismatchLastWrite )
                    {
                        Debug.LogErrorFormat( "StartGetLeaderboard: Forcing Reload !!!" );
                        ErrorHandler_GetLeaderboardTableFromServer( leaderboardName, hardcoreMode, lbMode );
                    }
                }
            }
        }
    }

    // Update the player's entry in every cached view of the leaderboard
    public bool UpdateAllCachedLeaderboardView( string leaderboardName, bool hardcoreMode, string playerid, int score, int timeinms )
    {
        // Visits every mode that exists for the name and returns true if any call returns true,
        // including a view whose cache is still empty.
        bool lbUpdated = false;

        for ( LBMode i = LBMode.PlayerRanked; i < LBMode.UndefinedMode; i++ )
        {
            if ( CheckLeaderBoardExist( leaderboardName, hardcoreMode, i ) )
            {
                bool hasUpdated = UpdateCachedLeaderboardEntry( leaderboardName, hardcoreMode, i, playerid, score, timeinms );
                // Every existing mode is visited, whatever earlier modes returned.
                lbUpdated = ( hasUpdated | lbUpdated );
            }
        }

        return lbUpdated;
    }

    /// <summary>
    /// Returns true for a missing table, an empty cache, or a changed row. Returns false when the
    /// player is not in a non-empty cache or nothing changed. The score only rises, while the time
    /// is replaced whenever it differs. For example, a row at 800/60000 with a post of 750/58000
    /// keeps 800, takes 58000, and returns true.
    /// </summary>
    public bool UpdateCachedLeaderboardEntry( string leaderboardName, bool hardcoreMode, LBMode lbMode, string playerid, int score, int timeinms )
    {
        LeaderboardView lbTableList = GetLeaderBoardTable( leaderboardName, hardcoreMode, lbMode );
        if ( lbTableList == null )
        {
            Debug.LogWarningFormat( "UpdateCachedLeaderboardEntry: Failed to find LB Table - {0}:{1}", leaderboardName, lbMode.ToString() );
            return true; // don't spin
        }

        List<LeaderboardRow> cachedLB = lbTableList.CachedLB;

        if ( cachedLB.Count == 0 )
        {
            return true; // don't spin : no entry - create brand new leaderboard
        }

        bool updated = false;
        for ( int i = 0; i < cachedLB.Count; i++ )
        {
            LeaderboardRow row = cachedLB[ i ];
            if ( row.PlayerId.Equals( playerid ) )
            {
                // A post without a time sends 0, so a cached row with a nonzero time counts as
                // changed even when the score is lower.
                if ( ( score > row.Score ) || ( timeinms != row.Time ) )
                {
                    if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                    {
                        DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "UpdateCachedLeaderboardEntry: UPDATED : LbName:{0} lbMode:{1} playerId:{2}", leaderboardName, lbMode.ToString(), playerid );
                    }
                    if ( score > row.Score )
                    {
                        row.Score = score;
                    }
                    if ( timeinms != row.Time )
                    {
                        row.Time = timeinms;
                    }
                    // Dirty plus the fresh timestamps make StaleCacheLeaderBoard true, so the next
                    // GetCachedLeaderBoard schedules a fetch that brings back server ranks.
                    row.Rank = -1; // flag as invalid : the rank container will rebuild as nessary
                    lbTableList.CacheLBDirtyFlag = true;
                    lbTableList.CachedTimeStamp = DateTime.Now;
                    lbTableList.CachedTimeInMsTime = NetTimeManager.Instance.GetLocalTimeInMS();
                    updated = true;
                }
                break;
            }
        }

        if ( updated )
        {
            // Descending by score. List.Sort is not stable, so rows with equal scores may swap,
            // and rank values are not rebuilt here.
            cachedLB.Sort( (LeaderboardRow p1, LeaderboardRow p2) => p2.Score.CompareTo(p1.Score) );
        }

        return updated;
    }

    public bool CheckCachedLeaderboardEntryScore( string leaderboardName, bool hardcoreMode, int score, int timeinms )
    {
        // Only the logged-in player's row in the PlayerPivot view decides the answer.
        LBMode lbMode = LBMode.PlayerPivot;
        string playerid = NetGaeLoginManager.Instance.GetLoginID;
        
        LeaderboardView lbTableList = GetLeaderBoardTable( leaderboardName, hardcoreMode, lbMode );
        if ( lbTableList == null )
        {
            Debug.LogWarningFormat( "GetCachedLeaderboardEntryScore: Failed to find LB Table - {0}:{1}", leaderboardName, lbMode.ToString() );
            return false;
        }

        List<LeaderboardRow> cachedLB = lbTableList.CachedLB;

        if ( cachedLB.Count == 0 )
        {
            return true; // no entry : a first score is posted
        }

        for ( int i = 0; i < cachedLB.Count; i++ )
        {
            LeaderboardRow row = cachedLB[ i ];
            // Only the logged-in player's row in the pivot view is checked; true means the new
            // score beats the cached one, a missing table gives false and a missing row true.
            if ( row.PlayerId.Equals( playerid ) )
            {
                if ( score > row.Score )
                {
                    if( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                    {
                        DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "GetCachedLeaderboardEntryScore: UPDATED : Leaderboard:{0} playerId: {1}", leaderboardName, playerid );
                    }
                    return true; // player current score is greater than previous
                }
                return false; // player recent score is less than previous : don't update
            }
        }

        return true; // no row for this player : a first score is posted
    }

    // Post request to Gamedefs for the game
    public void PostLeaderboardScore( string leaderboardName, bool hardcoreMode, string playerId, int score )
    {
        // Overload with an explicit player id and time 0. It logs analytics first, then edits the
        // cached views, and posts only if an edit happened.
        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "PostLeaderboardScore: lbname:{0} playerId:{1}  score:{2}", leaderboardName, playerId, score );
        }

        /* Generate Analytic Record for post leaderboard event
         */
        string analyticEvent = ( "GAE_LB_" + leaderboardName.ToUpper() );
        // The event name is "GAE_LB_" plus the leaderboard name in upper case, e.g. "m1" gives
        // "GAE_LB_M1".
        Dictionary<string, object> eventFields = new Dictionary<string, object>( StringComparer.Ordinal );
        eventFields["playerId"] = playerId;
        eventFields["timeinms"] = 0;
        NetAnalytics.Instance.LogCustomEvent( NetAnalytics.EventCategory.LEADERBOARD, NetAnalytics.EventAction.POST, analyticEvent, score, eventFields );

        // Passing 0 as the time means any cached row with a nonzero time counts as changed.
        bool lbUpdated = UpdateAllCachedLeaderboardView( leaderboardName, hardcoreMode, playerId, score, 0 );

        // When no cached view changes, for example a lower score with the same time, nothing is
        // sent to the server.
        if ( lbUpdated ) // local cache has been updated : ok to post the same score
        {
            StartCoroutine( StartPostLeaderboardScore( leaderboardName, hardcoreMode, playerId, score, 0, OnLeaderboardUpdateComplete ) );
        }
    }

    /// <summary>
    /// Uses the logged-in player id; the cache is edited before the analytics call, which does not
    /// change the result.
    /// </summary>
    public void PostLeaderboardScore( string leaderboardName, bool hardcoreMode, int score )
    {
        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "PostLeaderboardScore: lbname:{0} score:{1}", leaderboardName, score );
        }

        string playerId = NetGaeLoginManager.Instance.GetLoginID;
        bool lbUpdated = UpdateAllCachedLeaderboardView( leaderboardName, hardcoreMode, playerId, score, 0 );

        /* Generate Analytic Record for post leaderboard event
         */
        string analyticEvent = ( "GAE_LB_" + leaderboardName.ToUpper() );
        Dictionary<string, object> eventFields = new Dictionary<string, object>( StringComparer.Ordinal );
        eventFields["playerId"] = playerId;
        eventFields["timeinms"] = 0;
        NetAnalytics.Instance.LogCustomEvent( NetAnalytics.EventCategory.LEADERBOARD, NetAnalytics.EventAction.POST, analyticEvent, score, eventFields );

        if ( lbUpdated ) // local cache has been updated : ok to post the same score
        {
            StartCoroutine( StartPostLeaderboardScore( leaderboardName, hardcoreMode, playerId, score, 0, OnLeaderboardUpdateComplete ) );
        }
    }

    /// <summary>
    /// Timed variant: the analytics value is the time, not the score, and the event name ends in
    /// "_TIMEMS".
    /// </summary>
    public void PostLeaderboardScoreWithTime( string leaderboardName, bool hardcoreMode, int score, int timeinms )
    {
        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "PostLeaderboardScore: lbname:{0} playerid:{1} score:{2} time={3}", leaderboardName, NetGaeLoginManager.Instance.GetLoginID, score, timeinms );
        }

        string playerId = NetGaeLoginManager.Instance.GetLoginID;
        bool lbUpdated = UpdateAllCachedLeaderboardView( leaderboardName, hardcoreMode, playerId, score, timeinms );

        /* Generate Analytic Record for post leaderboard event
         */
        string analyticEvent = ( "GAE_LB_" + leaderboardName.ToUpper() + "_TIMEMS" );
        Dictionary<string, object> eventFields = new Dictionary<string, object>( StringComparer.Ordinal );
        eventFields["playerId"] = playerId;
        eventFields["timeinms"] = timeinms;
        NetAnalytics.Instance.LogCustomEvent( NetAnalytics.EventCategory.LEADERBOARD, NetAnalytics.EventAction.POST, analyticEvent, timeinms, eventFields );

        if ( lbUpdated ) // local cache has been updated : ok to post the same score
        {
            StartCoroutine( StartPostLeaderboardScore( leaderboardName, hardcoreMode, playerId, score, timeinms, OnLeaderboardUpdateComplete ) );
        }
    }

    /// <summary>
    /// Posts the table name, player, score and time as a form. It records the last write, except
    /// for GlobalID and LoginID, and passes the returned row to the callback for the PlayerRanked
    /// and PlayerPivot views.
    /// </summary>
    private IEnumerator StartPostLeaderboardScore( string leaderboardName, bool hardcoreMode, string playerid, int score, int time, GotLeaderboardRowCallback callback )
    {
        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartPostLeaderboardScore: lbname:{0} playerid:{1} score:{2} time={3}", leaderboardName, playerid, score, time );
        }

        // All modes of one name share one server table name, so the ranked view is enough to get
        // it.
        LeaderboardView lbTable = GetLeaderBoardTable( leaderboardName, hardcoreMode, LBMode.PlayerRanked ); // use get table ranked mode version
        string serverTableName = lbTable.ServerTableName;
        string uriAction = NetGaeConfig.GetServerAddress + NetGaeConfig.LeaderBoardURL;

        WWWForm postLBForm = new WWWForm();

        if ( NetGaeConfig.Base64Encoding )
        {
            // Only the table name and player id are Base64-encoded; score and time are always sent
            // as plain integers.
            postLBForm.AddField( NetGaeConfig.LbTableNameKey, System.Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( serverTableName ) ) );
            postLBForm.AddField( NetGaeConfig.LbRowPlayerIdKey, System.Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( playerid ) ) );
        }
        else
        {
            postLBForm.AddField( NetGaeConfig.LbTableNameKey, serverTableName );
            postLBForm.AddField( NetGaeConfig.LbRowPlayerIdKey, playerid );
        }
        postLBForm.AddField( NetGaeConfig.LbRowScoreKey, score );
        postLBForm.AddField( NetGaeConfig.LbRowTimeKey, time );

        // For GlobalID and LoginID only the last-write record is skipped; the POST below is still
        // sent.
        if ( leaderboardName.Equals( NetGaeConfig.GlobalID ) || leaderboardName.Equals( NetGaeConfig.LoginID ) )
        {
            if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
            {
                DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartPostLeaderboardScore: SKIPPING : {0} Skipping this Score Write!!!", leaderboardName );
            }
        }
        else
        {
            if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
            {
                DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartPostLeaderboardScore: PROCESSING : {0} this Score Write!!!", leaderboardName );
            }
            // this is used to check if the leaderboard update is less then as a result of race condition
            m_lastWriteRow.PlayerId = playerid;
            // The write is recorded before the request goes out, so a download that arrives while
            // the POST is pending is already checked against it.
            m_lastWriteRow.Score = score;
            m_lastWriteRow.Time = time;
            m_lastWriteRow.Rank = -1; // we don't support retrieve player-based rank
            m_lastWriteLB = leaderboardName;
            m_lastWriteHardcore = hardcoreMode;
        }

        HTTP.Request httpRequest = new HTTP.Request( "POST", uriAction, postLBForm );

        if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
        {
            DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartPostLeaderboardScore: URL:{0}", httpRequest.uri );
        }

        yield return httpRequest.Send();

        // A failed POST is only logged: the cache keeps its local edit and nothing is retried.
        if ( httpRequest.exception != null )
        {
            Debug.LogWarning( httpRequest.exception );
        }
        else
        {
            int httpStatusCode = httpRequest.response.status;
            if ( httpStatusCode != 200 )
            {
                if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                {
                    DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartPostLeaderboardScore: Got status Error: {0}", httpStatusCode );
                }
                Debug.LogError( ( "StartPostLeaderboardScore: Got status Error: " + httpStatusCode ) );
            }
            else
            {
                // The reply's DataTypeKey entry must hold a single row under RLbRowKey; a
                // different shape throws and ends the coroutine.
                IDictionary response = ( IDictionary )MiniJSON.Json.Deserialize( httpRequest.response.Text );

                if ( response != null )
                {
                    if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                    {
                        DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartPostLeaderboardScore: Code:{0} Code:{1}", response[NetGaeConfig.HttpStatusCodeKey], ( string )response[NetGaeConfig.HttpStatusMsgKey] );
                    }
                }

                // Get the data dictionary
                IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];

                // Get the top-level row dictionary
                IDictionary updateRow = (IDictionary)dataSection[NetGaeConfig.RLbRowKey];

                if ( updateRow != null )
                {
                    string updateName        = ( string) updateRow[ NetGaeConfig.RLbRowNameKey ];
                    long   updateScore       = ( long )  updateRow[ NetGaeConfig.RLbRowScoreKey ];
                    long   updateTime        = ( long )  updateRow[ NetGaeConfig.RLbRowTimeKey ];
                    string updatePlayerid    = ( string) updateRow[ NetGaeConfig.RLbRowUserIdKey ];
                    long   updateRank        = ( long )  updateRow[ NetGaeConfig.RLbRowRankKey ];

                    if ( NetGaeConfig.Base64Encoding )
                    {
                        updateName        = System.Text.Encoding.ASCII.GetString( System.Convert.FromBase64String( updateName ) );
                        updatePlayerid    = System.Text.Encoding.ASCII.GetString( System.Convert.FromBase64String( updatePlayerid ) );
                    }

                    // The same long-to-int casts as in StartGetLeaderboard.
                    LeaderboardRow results = new LeaderboardRow((int)updateRank, updateName, (int)updateScore, (int)updateTime, updatePlayerid);

                    if( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                    {
                        DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartPostLeaderboardScore : UPDATE : {0} : Rank:[{1}] name:[{2}] Id:[{3}] score:[{4}] time:[{5}]", leaderboardName, updateRank, updateName, updatePlayerid, updateScore, updateTime );
                    }

                    // Logs the remembered last write next to the reply, so the two can be
                    // compared.
                    if( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeLeaderBoard ) )
                    {
                        DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeLeaderBoard, "StartPostLeaderboardScore : UPDATE : {0} : Rank:[{1}] name:[{2}] Id:[{3}] score:[{4}] time:[{5}]", m_lastWriteLB, m_lastWriteRow.Rank, m_lastWriteRow.Name, m_lastWriteRow.PlayerId, m_lastWriteRow.Score, m_lastWriteRow.Time );
                    }

                    // process single result
                    callback( leaderboardName, hardcoreMode, LBMode.PlayerRanked, results );
                    // Only the ranked and pivot server lists are patched; the friends views wait
                    // for their next download.
                    callback( leaderboardName, hardcoreMode, LBMode.PlayerPivot, results );
                }
            }
        }
    }

    /*
     *  NetGaeLeaderboardManager : delegate facilitators to handle leaderboard
     *  
     */
    // delegate to facilitate leaderboard callbacks
    public delegate bool GotLeaderboardCallback( string lbName, bool hardcoreMode, LBMode lbMode, List<LeaderboardRow> rows );
    /// <summary>
    /// GotLeaderboardRowCallback receives the single row returned by a POST.
    /// GotLeaderboardCallback, declared above, returns true to ask for the table to be fetched
    /// again.
    /// </summary>
    public delegate void GotLeaderboardRowCallback( string lbName, bool hardcoreMode, LBMode lbMode, LeaderboardRow rows );
}
