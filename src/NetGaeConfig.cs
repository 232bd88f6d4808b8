using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static settings shared by every network manager: the server base address, endpoint paths, JSON
/// field keys for requests and responses, and leaderboard row limits.
/// </summary>
public class NetGaeConfig
{
    //================== SERVER CONFIGURATIONS ====================//

    // Default address of Server
    private static string g_serverAddress = "https://game-server.example";

    /// <summary>
    /// Gets the server address.
    /// </summary>
    /// <value>The server address.</value>
    public static string GetServerAddress
    {
        // Endpoint paths below start with "/", so they are appended to this address with no
        // separator, and the address must not end with "/".
        get { return string.IsNullOrEmpty(Bootstrap.CmdLineOptions?.ServerAddress) ? g_serverAddress : Bootstrap.CmdLineOptions.ServerAddress; }
    }
    
    // Encoding
    private static bool m_base64DataEncoding = true;

    public static bool Base64Encoding
    {
        // When true, string fields in config responses are base64 text and are decoded to ASCII
        // before use; numeric fields such as version are read as they come.
        get { return m_base64DataEncoding; }
    }

    //================== LOG IN CONFIGURATIONS ====================//

    // Server URL for login - post to server.
    public static string LoginURL { get { return "/loginb64"; } }

    // Server URL for Friends List - post to server
    public static string FriendsURL { get { return "/friendsb64"; } }

    // Server URL for leader boards
    public static string LeaderBoardURL { get { return "/leaderboardb64"; } }

    // Server URL for game assets config
    public static string GameAssetsURL { get { return "/assetsb64"; } }

    /// <summary>
    /// Requested with the query key from ConfigVersionKey; the config manager sends -1 as the
    /// version when it wants the latest config.
    /// </summary>
    public static string GAConfigsURL { get { return "/configsb64"; } }

    //================== LEADERBOARD CONFIGURATIONS ====================//

    // Sub URL for friends leaderboards.
    public static string LbSubFriendsURL { get { return "/friends"; } }

    // Table Name: "tbn = GlobalID" if all player lb.
    // PlayerID: "pid = 42" if local player lb.
    // Platform: "ath = LoginPSNKey" or "ath = LoginWindowsKey" if friends list is required.
    // Start Row: "str = 1".
    private const int g_lbStartRow = 0;
    /// <summary>
    /// Zero means rows are counted from the first row of the table.
    /// </summary>
    public static int LbStartRowOffset { get { return g_lbStartRow; } }

    // Maximum number of rows required.
    private const int g_lbMaxRows = 25;
    /// <summary>
    /// Row limit for ordinary leaderboard requests, half the limit used at log-in.
    /// </summary>
    public static int LbMaxRows { get { return g_lbMaxRows; } }

    // Maximum number of rows required during log-in.
    private const int g_lbMaxRowsLogin = 50;
    /// <summary>
    /// Larger row limit used only for the leaderboard request made during log-in.
    /// </summary>
    public static int LbMaxRowsLogin { get { return g_lbMaxRowsLogin; } }

    // Maximum number of rows in the display array
    private const int g_numLbRowViewSize = 6;

    // Maximum number of ranked rows returned - must be the same size as the display array
    private const int g_lbMaxPlayerRanked = 6;
    /// <summary>
    /// Kept equal to the display array size (6), so every returned ranked row has a slot on screen.
    /// </summary>
    public static int LbMaxPlayerRanked
    {
        get { return NetGaeConfig.g_lbMaxPlayerRanked; }
    }

    // Maximum number of pivot rows returned - must be the same size as the display array.
    private const int g_lbMaxPlayerPivot = 6;
    /// <summary>
    /// Kept equal to the display array size (6) for the same reason as the ranked limit.
    /// </summary>
    public static int LbMaxPlayerPivot
    {
        get { return NetGaeConfig.g_lbMaxPlayerPivot; }
    }

    // Maximum number of ranked friend rows returned - must be the same size as the display array
    private const int g_lbMaxFriendsPivot = 6;
    /// <summary>
    /// Returns the constant named as the pivot limit; both friend constants are 6, so the result is
    /// the same either way.
    /// </summary>
    public static int LbMaxFriendsRanked
    {
        get { return NetGaeConfig.g_lbMaxFriendsPivot; }
    }

    // Maximum number of pivot friens rows returned - must be the same size as the display array.
    private const int g_lbMaxFriendsRanked = 6;
    /// <summary>
    /// Returns the constant named as the ranked limit; both friend constants are 6.
    /// </summary>
    public static int LbMaxFriendsPivot
    {
        get { return NetGaeConfig.g_lbMaxFriendsRanked; }
    }

    //================== ASSET MANAGER CONFIGURATIONS ====================//

    // Game Asset directory name for tuneable game files
    public static string GATuneablesFiles { get { return "TuneableFiles"; } }

    // Game Asset directory name for Localisation strings.
    public static string GALocalisation { get { return "Localisation"; } }

    // Game Asset directory name for testing
    public static string GATestScripts { get { return "TestScripts"; } }

    //================== KeyId for Leader boards ====================//

    // Key for the Login leader board
    public static string LoginID { get { return "Login"; } }

    // Key for the global leader board.
    public static string GlobalID { get { return "Global"; } }

    // Key for "Bank" leader board
    public static string BankID { get { return "Bank"; } }

    // Key for "Junk Yard" leader board
    public static string JunkyardID { get { return "Junkyard"; } }

    // Key for the "Mansion" leader board.
    public static string MansionID { get { return "Mansion"; } }

    // Key for "The Den" leader board
    public static string TheDenID { get { return "The_Den"; } }

    // Key for "Tower" leader board
    public static string TowerID { get { return "Tower"; } }

    //================== Metadata RESPONSE IDENTIFIERS ====================// 

    // General status, checks validity of the requests and version of the requests.
    public static string HttpStatusCodeKey { get { return "status_code"; } }

    // General error message, describes the error as a string.
    public static string HttpStatusMsgKey { get { return "status_message"; } }

    //================== DATA HEADER RESPONSE IDENTIFIERS ====================//

    // Platform/Auth type
    public static string PlatformKey { get { return "platform"; } }
    /// <summary>
    /// Values that may appear under PlatformKey in response headers.
    /// </summary>
    public static string PlatformPS4 { get { return "ps4"; } }
    public static string PlatformWin { get { return "windows"; } }
    public static string PlatformSteam { get { return "steam"; } }

    // Top level data id
    public static string DataTypeKey { get { return "data"; } }

    //================== Login REQUEST IDENTITIES ====================//

    // Platform key for requests
    public static string LoginAuthTypeKey { get { return "ath"; } }

    // Username will be appended to the metadata description
    public static string LoginUserNameKey { get { return "unm"; } }

    // Password will be appended to the metadata description
    public static string LoginPasswordKey { get { return "pwd"; } }

    //================== LOG IN RESPONSE IDENTIFIERS ====================// 

    // Username returned by the login service.
    public static string RLoginUserNameKey { get { return "username"; } }

    // Player id key returned by the login service
    public static string RLoginPlayerIdKey { get { return "playerid"; } }

    // Authentication type returned by the login service
    public static string RLoginPlatformKey { get { return "platform"; } } 

    // Unique session Id returned by the login service
    public static string RLoginSessionIdKey { get { return "sessionid"; } }

    // Analytics tracker names used for the login account.
    public static string RLoginATrackersKey { get { return "atrackers"; } }

    // Analytics tracker events to log to the selected tracker accounts.
    public static string RLoginAEventsKey { get { return "aevents"; } }

    // Is the application possible to apply firmware patches
    public static string RLoginPatchableKey { get { return "patchable"; } }

    // Debug helpers for servers API level logging
    public static string RLoginDebugKey { get { return "dbghelper"; } }

    // Debug helpers for networking, time, callback logic etc
    public static string RLoginNetDebugKey { get { return "nethelper"; } }

    //================== Cloud PLAYER DATA IDENTIFIERS ====================//  

    // Player List
    public static string RPlayerListKey { get { return "playerlist"; } }

    // Player Name key, used to bundle all level data
    public static string PlayerLevelNameKey { get { return "lnm"; } }

    // Player Data, contains serialised data which can be anything, json, jason etc.
    public static string PlayerLevelDataKey { get { return "dat"; } }

    // Level Data is sent as a complete package 
    public static string RLevelDataKey { get { return "leveldata"; } }

    // If there is no level data and the callback returns null then it is assumed
    // that all the player level data is required.
    public static string RLevelsListKey { get { return "levellist"; } }

    // If there is level data and the callback returns with a player level hash
    public static string RLevelMd5Key { get { return "md5hash"; } }

    // Server Date & Time Stamp
    public static string RLevelDateTimeKey { get { return "datetime"; } }

    // Player Level Name
    public static string RLevelNameKey { get { return "levelname"; } }

    // Player name used for search criteria on server
    public static string RPlayerNameKey { get { return "username"; } }

    // Player id key returned by the login service
    public static string RPlayerIdKey { get { return "playerid"; } }

    // Authentication type returned by the login service
    public static string RPlayerAuthKey { get { return "platform"; } }

    //================== Friends REQUEST IDENTITY KEYS ====================//

    // Friend Authentication type
    public static string FriendsAuthTypeKey { get { return "ath"; } }

    // Friends username
    public static string FriendsUserNameKey { get { return "unm"; } }

    // Friends password
    public static string FriendsPasswordKey { get { return "pwd"; } }

    //================== Friends RESPONSE IDENTITY keys ====================//

    // Friends authentication type
    public static string RFriendAuthKey { get { return "platform"; } }

    // Friends username returned by the server
    public static string RFriendUserNameKey { get { return "username"; } }

    // List of accepted friends
    public static string RFriendsListKey { get { return "friendslist"; } }

    // Friends user name
    public static string RFriendsNameKey { get { return "username"; } }

    // Friends Id
    public static string RFriendsIdKey { get { return "friendkey"; } }

    // Friends authentication type returned by the login service
    public static string RFriendsAuthKey { get { return "platform"; } }

    //================== CONFIGURATIONS REQUEST IDENTITY KEYS ====================//

    // Configuration version identifier
    public static string ConfigIDKey { get { return "cid"; } }

    // Configuration version number
    public static string ConfigVersionKey { get { return "ver"; } }        // Client enum ID

    //================== CONFIGURATIONS RESPONSE IDENTITY KEYS ====================//

    // Configuration list key
    public static string RConfigListKey { get { return "config"; } }

    // Configuration name
    public static string RConfigNameKey { get { return "name"; } }

    // Configuration keyid, used to group all configuration assets
    public static string RConfigIDKey { get { return "keyid"; } }

    // Configuration version number
    public static string RConfigVersionKey { get { return "version"; } }

    // Configuration list of assets to download
    public static string RConfigAssetKey { get { return "assets"; } }

    //================== ASSET REQUEST IDENTITY KEYS ====================//

    // Used as the directory name for the asset
    public static string AssetDirectoryKey { get { return "dir"; } }

    // Name of asset to be downloaded.
    public static string AssetNameKey { get { return "anm"; } }

    // Directory ID used to locate asset
    public static string AssetIDKey { get { return "aid"; } }

    // Client enum ID
    public static string AssetVersionKey { get { return "ver"; } }        // Client enum ID

    //================== ASSET RESPONSE IDENTITY KEYS ====================//

    // Section name for a list of assets, currently the asset list is 
    // a Const so in a single key section.
    public static string RAssetSectionKey { get { return "assetlist"; } }

    // List of assets returned by server
    public static string RAssetListKey { get { return "assetlist"; } }

    // Name of asset to be downloaded.
    public static string RAssetNameKey { get { return "name"; } }

    // Directory ID used for Request & Response 
    public static string RAssetDirNameKey { get { return "dir"; } }

    // Directory md5 hash key, calculated with filename and version
    public static string RAssetMd5Key { get { return "md5"; } }

    // Server version number for the asset, primarily for fonts 
    public static string RAssetVersionKey { get { return "version"; } }    // Client enum ID

    // Directory ID used for Request & Response
    public static string RAssetIDKey { get { return "keyid"; } }

    // Asset creation time
    public static string RAssetDateTimeKey { get { return "datetime"; } }

    // Text only, base64 encoded text
    public static string RAssetTextKey { get { return "text"; } }

    /// <summary>
    /// Field key for base64 text, kept separate from the plain text key above.
    /// </summary>
    public static string RAssetB64TextKey { get { return "b64text"; } }

    //================== LEADERBOARD REQUEST IDENTITIES ====================//

    // String used for table identification
    public static string LbTableNameKey { get { return "lbn"; } }

    // Platform identifier string - login, identifies the table type also.
    public static string LbPlatformKey { get { return "ath"; } }

    // Player Id of requesting player
    public static string LbRowPlayerIdKey { get { return "pid"; } }

    // Player name of requesting player { can be null }
    public static string LbRowPlayerNameKey { get { return "pnm"; } }

    // Player Score - Login, and first request - 0
    public static string LbRowScoreKey { get { return "sco"; } }

    // Completion Time - Login, and first request - 0
    public static string LbRowTimeKey { get { return "tms"; } }

    // Starting record row - between 0 and 48 - player ranked row will be near the middle and has priority
    public static string LbStartRowKey { get { return "str"; } }

    // Maximum records returned, between 0 and 6 obviously or 0 and play ranked row
    public static string LbMaxRowsKey { get { return "mxr"; } }

    //================== LEADERBOARD RESPONSE IDENTITIES ====================//

    // Sub-Section key "rows' refers to the collection of row data returned
    // "0" when login request
    public static string RLbRowsKey { get { return "rows"; } }

    // Row data collection
    public static string RLbRowKey { get { return "row"; } }

    // Row Username
    public static string RLbRowNameKey { get { return "name"; } }

    // Row Player Position
    public static string RLbRowRankKey { get { return "rank"; } }

    // Row Player Id Number
    public static string RLbRowUserIdKey { get { return "id"; } }

    // Row Player Score
    public static string RLbRowScoreKey { get { return "score"; } }

    // Row Player Time Taken
    public static string RLbRowTimeKey { get { return "time"; } }
}
