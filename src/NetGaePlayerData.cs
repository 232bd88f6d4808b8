using System.Collections;
using System.Text;
using MiniJSON;

/// <summary>
/// NetGae player data object.
/// </summary>
public class NetGaePlayerData
{
    // Player Data
    public static string pdDisplayNameKey { get{ return "displayName"; } }
    /// <summary>
    /// Keys Init reads from the player dictionary. All of them must be present.
    /// </summary>
    public static string pdPlayerIdKey { get{ return "playerId"; } }
    public static string pdSessionIdKey { get{ return "sessionId"; } }

    public static string pdPatchableKey { get{ return "patchable"; } }
    public static string pdAnalyticsTrackerKey { get{ return "atracker"; } }
    public static string pdAnalyticsEventsKey { get{ return "aevents"; } }
    public static string pdDebugHelperKey { get{ return "debughelper"; } }
    public static string pdNetDebugHelperKey { get{ return "netdebughelper"; } }

    public delegate void PlayerDataUpdatedCallback();

    private bool m_patchable;
    private string m_playerId = string.Empty;
    private string m_playerName = string.Empty;
    private string m_sessionId = string.Empty;
    private string m_debugHelper = string.Empty;
    private string m_netDebugHelper = string.Empty;
    private string m_analyticsTracker = string.Empty;
    private string m_analyticsEvents = string.Empty;

    private string m_b64PlayerId = string.Empty;
    private string m_b64PlayerName = string.Empty;

    /// <summary>
    /// Init player data from the given dictionary.
    /// </summary>
    /// <param name='playerDict'>
    /// Player data dictionary.
    /// </param>
    public void Init(IDictionary playerDict)
    {
        m_playerName = (string)playerDict[pdDisplayNameKey];
        m_playerId = (string)playerDict[pdPlayerIdKey];
        m_sessionId = (string)playerDict[pdSessionIdKey];
        m_patchable = (bool)playerDict[pdPatchableKey];
        m_debugHelper = (string)playerDict[pdDebugHelperKey];
        m_netDebugHelper = (string)playerDict[pdNetDebugHelperKey];
        m_analyticsTracker = (string)playerDict[pdAnalyticsTrackerKey];
        m_analyticsEvents = (string)playerDict[pdAnalyticsEventsKey];
        // The raw name and id are stored twice, once as given and once Base64 encoded through the
        // B64 setters.
        B64PlayerName = (string)playerDict[pdDisplayNameKey];
        B64PlayerId = (string)playerDict[pdPlayerIdKey];
    }

    /// <summary>
    /// The ID for this player.
    /// </summary>
    public string PlayerId
    {
        get { return m_playerId; }
        set { m_playerId = value; }
    }

    /// <summary>
    /// The display name for this player.
    /// </summary>
    public string PlayerName
    {
        get { return m_playerName; }
        set { m_playerName = value; }
    }

    /// <summary>
    /// The session identifier for this player.
    /// </summary>
    public string SessionId
    {
        get { return m_sessionId; }
        set { m_sessionId = value; }
    }

    /// <summary>
    /// The flag to allow patching for this player.
    /// </summary>
    public bool Patchable
    {
        get { return m_patchable; }
        set { m_patchable = value; }
    }

    /// <summary>
    /// The analytics tracking for this player
    /// </summary>
    public string AnalyticsTracker
    {
        get { return m_analyticsTracker; }
        set { m_analyticsTracker = value; }
    }

    /// <summary>
    /// The analytics event for this player
    /// </summary>
    public string AnalyticsEvents
    {
        get { return m_analyticsEvents; }
        set { m_analyticsEvents = value; }
    }

    /// <summary>
    /// The debug helpers for this player
    /// </summary>
    public string DebugHelpers
    {
        get { return m_debugHelper; }
        set { m_debugHelper = value; }
    }

    /// <summary>
    /// The net debug helpers for this player
    /// </summary>
    public string NetDebugHelpers
    {
        get { return m_netDebugHelper; }
        set { m_netDebugHelper = value; }
    }


    /// <summary>
    /// The B64 version of player id
    /// </summary>
    public string B64PlayerId
    {
        get { return m_b64PlayerId; }
        set { 
            string result = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(value));
            m_b64PlayerId = result; }
    }

    /// <summary>
    /// The B64 version of player name
    /// </summary>
    public string B64PlayerName
    {
        get { return m_b64PlayerName; }
        set { 
            string result = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(value));
            m_b64PlayerName = result; }
    }
}
