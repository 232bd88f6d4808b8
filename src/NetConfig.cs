/*
 * Holds process-wide network settings as static state: reserved Photon view IDs, fixed layout
 * numbers for the network GUI panels, the platform string and game version used to match rooms,
 * patching switches, debug fault-injection flags, per-area trace (TTY) switches, and the
 * online/offline mode. Most members are plain static properties over private fields.
 * SetNetOfflineMode and SetNetOnlineMode are the calls that change several settings together.
 * NetOfflineMode has no field of its own and reads and writes PhotonNetwork.offlineMode directly.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using Photon;
using Pathfinding;

public class NetConfig
{

    /// <summary>
    /// Each value is an offset counted back from the top of Photon's view ID range. PlayerStart (4)
    /// through PlayerEnd (8) leave room for player IDs between them.
    /// </summary>
    public enum ReservedNetID
    {
        GlobalRoomView = 1,
        PersistentScripts = 2,
        HudGlobal = 3,
        PlayerStart = 4,
        PlayerEnd = 8,
        HealthRecharger = 9,
    };

    /// <summary>
    /// Subtracts the offset from PhotonNetwork.MAX_VIEW_IDS, so GlobalRoomView gives MAX_VIEW_IDS -
    /// 1 and HealthRecharger gives MAX_VIEW_IDS - 9. Every result stays below the maximum and does
    /// not clash with the other reserved entries.
    /// </summary>
    public static int GetReservedNetID(ReservedNetID reservedNetID)
    {
        return (PhotonNetwork.MAX_VIEW_IDS - (int)reservedNetID);
    }

    public static int GetPlayerMaxViewIds()
    {
        return PhotonNetwork.MAX_VIEW_IDS;
    }


    /// <summary>
    /// Consumers read this through NetLevelLoadMethod. SetLevelLoadingMethod only ever selects
    /// Asynchronous.
    /// </summary>
    public enum LevelLoadingMode {
        Asynchronous,
        Synchronous
    }

    //PS4 GUI Hack

    private static float m_netGui_Height = 150.0f;
    public static float NetGuiWindowHeight           { get { return m_netGui_Height; } }

    private static float m_netGui_YOffset = 0.0f;
    public static float NetGuiWindowYOffset { get { return m_netGui_YOffset;} }

    private static float m_netGui_ConnectPanelOffset = 0;
    public static float NetGuiConnectPanelOffset { get { return m_netGui_ConnectPanelOffset;} }

    private static float m_netGui_ConnectPanelWidth = 200;
    public static float NetGuiConnectPanelWidth {get { return m_netGui_ConnectPanelWidth;} }

    /// <summary>
    /// Static fields are initialised in the order they are written, so this reads the two fields
    /// above and gets 0 + 200 = 200. If it is moved above them, it would read 0 for both.
    /// </summary>
    private static float m_netGui_RoomPanelOffset = m_netGui_ConnectPanelOffset + m_netGui_ConnectPanelWidth;
    public static float NetGuiRoomPanelOffset {get { return m_netGui_RoomPanelOffset; } }

    private static float m_netGui_RoomPanelWidth = 200.0f * 2.0f;
    public static float NetGuiRoomPanelWidth {get { return m_netGui_RoomPanelWidth; } }

    /// <summary>
    /// 200 + 400 gives 600. The player panel and the room list panel both start here, so they share
    /// one column.
    /// </summary>
    private static float m_netGui_ThirdPanelOffset = m_netGui_RoomPanelOffset + m_netGui_RoomPanelWidth;

    private static float m_netGui_PhotonPlayerPanelOffset = m_netGui_ThirdPanelOffset;
    public static float NetGuiPhotonPlayerPanelOffset {get { return m_netGui_PhotonPlayerPanelOffset; } }

    private static float m_netGui_PhotonPlayerPanelWidth = 300;
    public static float NetGuiPhotonPlayerPanelWidth {get { return m_netGui_PhotonPlayerPanelWidth; } }

    private static float m_netGui_RoomListPanelOffset = m_netGui_ThirdPanelOffset;
    public static float NetGuiRoomListPanelOffset {get { return m_netGui_RoomListPanelOffset; } }

    private static float m_netGui_RoomListPanelWidth = 300;
    public static float NetGuiRoomListPanelWidth {get { return m_netGui_RoomListPanelWidth; } }

    private static float m_netGui_DebugPanelOffset = 900;
    public static float NetGuiDebugPanelOffset {get { return m_netGui_DebugPanelOffset; } }
    private static float m_netGui_DebugPanelWidth = 450;
    public static float NetGuiDebugPanelWidth {get { return m_netGui_DebugPanelWidth; } }
    private static float m_netGui_DebugPanelHeight = 300;
    public static float NetGuiDebugPanelHeight {get { return m_netGui_DebugPanelHeight; } }

    //NETWORK GAME NAMES & CONFIG

    private const string m_platformPS4 = "ps4";
    private const string m_platformPS4Neo = "ps4neo";
    private const string m_platformSteam = "steam";
    private const string m_platformWindows = "windows";
    private const string m_platformDefault = "undefined";

    private const int m_sceeGameVersion = 100;
    private const int m_sceaGameVersion = 200;
    private const int m_scejGameVersion = 300;

    /// <summary>
    /// Returns "steam" whatever platform the game runs on. This string is stored in created rooms
    /// and is also used as a filter when joining a random room, so only rooms with the same value
    /// match.
    /// </summary>
    public static string NetGetPlatformType()
    {
        return m_platformSteam;
    }

    /// <summary>
    /// Returns 200. Like the platform string, it is written into room properties and used in the
    /// matchmaking filter.
    /// </summary>
    public static int NetGetGameVersion()
    {
return m_sceaGameVersion;
}

    /// <summary>
    /// SetNetOfflineMode and SetNetOnlineMode both set this to true.
    /// </summary>
    public static bool MadeOnlineOrOfflineChoice
    {
        get { return m_sChosenOnlineOrOffline; }
        set { m_sChosenOnlineOrOffline = value; }
    }

    private static bool m_sChosenOnlineOrOffline = false;
    private static bool m_networkModeEnable = false;
    private static bool m_networkDebugGuiPanel = false;

    private static bool m_serverPatchingControlOverride = false;
    private static bool m_serverPatchingEnabled = false;

    /// <summary>
    /// Calling this marks the server override as set. Until it is called, ServerPatchingMode stays
    /// false whatever patching value is stored.
    /// </summary>
    public static void SetServerPatchingControl(bool patching)
    {
        m_serverPatchingControlOverride = true;
        m_serverPatchingEnabled = patching;
        Debug.LogFormat("SetServerPatchingControl: SERVER - Patching Control = {0}", m_serverPatchingEnabled);
    }

    public static bool ServerPatchingMode
    {
        // This is true only when the setter has run and was passed true. Passing false later turns
        // it back off.
        get { if ((m_serverPatchingControlOverride == true) && (m_serverPatchingEnabled == true)) { return(true); } return(false); }
    }

    private static bool m_localPatchingControlOverride = false;
    private static bool m_localPatchingEnabled = false;
    public static void SetLocalPatchingControl(bool patching)
    {
        m_localPatchingControlOverride        = true;
        m_localPatchingEnabled                = patching;
        Debug.LogFormat("SetLocalPatchingControl: LOCAL - Patching Control = {0}", m_localPatchingEnabled);

    }
    public static bool LocalPatchingMode
    {
        get { if ((m_localPatchingControlOverride == true) && (m_localPatchingEnabled == true)) { return(true); } return(false); }
    }

    /// <summary>
    /// This is true if either the local switch or the server switch is on.
    /// </summary>
    public static bool PatchingMode
    {
         get { if (LocalPatchingMode || ServerPatchingMode) { return(true);} return(false); }
    }

    public static bool PressedOnlineMenuButton
    {
        get { return m_pressedOnlineMenuButton; }
        set { m_pressedOnlineMenuButton = value; }
    }

    private static bool m_pressedOnlineMenuButton = false;

    public static string DefaultOnlineHubLevel { get { return(Helpers.SafeHouseLevelName); } }

    public static string DefaultMainMenu { get { return(Helpers.BootFlowLevelName); } }

    /// <summary>
    /// This and the other NetForce flags are debug switches for forcing errors. CreateAndJoinRoom
    /// reads this one to treat a successful room creation as a failure.
    /// </summary>
    public static bool NetForceCreateJoinError
    {
        get { return m_netForce_JoinRoom_Error; }
        set { m_netForce_JoinRoom_Error = value; }
    }

    public static bool NetForceCoRoutineVisibiltyError
    {
        get { return m_netForce_CoRoutineVisibility_Error; }
        set { m_netForce_CoRoutineVisibility_Error = value; }
    }

    public static bool NetForceClientLoadingRPCError
    {
        get { return m_netForce_clientDropLoadingRPC_Error; }
        set { m_netForce_clientDropLoadingRPC_Error = value; }
    }

    public static bool NetForcePlayerPacketError
    {
        get { return m_netForce_Player_PacketOrder_Error; }
        set { m_netForce_Player_PacketOrder_Error = value; }
    }

    public static bool NetForceAiPacketError
    {
        get { return m_netForce_AI_PacketOrder_Error; }
        set { m_netForce_AI_PacketOrder_Error = value; }
    }

    public static bool NetLoginTTY
    {
        get { return m_netLoginTTY; }
        set { m_netLoginTTY = value; }
    }
    public static bool NetFriendsTTY
    {
        get { return m_netFriendsTTY; }
        set { m_netFriendsTTY = value; }
    }
    public static bool NetLeaderBoardTTY
    {
        get { return m_netLeaderBoardTTY; }
        set { m_netLeaderBoardTTY = value; }
    }
    public static bool NetPlayerLevelTTY
    {
        get { return m_netPlayerLevelTTY; }
        set { m_netPlayerLevelTTY = value; }
    }
    public static bool NetPhotonRpcTTY
    {
        get { return m_netPhotonRpcTTY; }
        // Besides storing the value locally, this also forwards it to PhotonNetwork.PhotonRpcTTY
        // so that Photon's own RPC trace follows this switch.
        set { m_netPhotonRpcTTY = value; PhotonNetwork.PhotonRpcTTY = value; }
    }
    public static bool NetPhotonTTY
    {
        get { return m_netPhotonTTY; }
        set { m_netPhotonTTY = value; }
    }

    public static bool NetViewIdTTY
    {
        get { return m_netNetViewIdTTY; }
        set { m_netNetViewIdTTY = value; }
    }

    private static bool m_netForce_JoinRoom_Error = false;
    private static bool m_netForce_CoRoutineVisibility_Error = false;
    private static bool m_netForce_clientDropLoadingRPC_Error =  false;
    private static bool m_netForce_AI_PacketOrder_Error = false;
    private static bool m_netForce_Player_PacketOrder_Error = false;

    private static bool m_netLoginTTY = false;
    private static bool m_netLeaderBoardTTY = false;
    private static bool m_netFriendsTTY = false;
    private static bool m_netPlayerLevelTTY = false;
    private static bool m_netPhotonRpcTTY = false;
    private static bool m_netPhotonTTY = false;
    private static bool m_netNetViewIdTTY =  false;

    private static LevelLoadingMode m_levelLoadingMode = LevelLoadingMode.Asynchronous;
    public static LevelLoadingMode NetLevelLoadMethod {
        get { return m_levelLoadingMode; }
        set { m_levelLoadingMode = value; }
    }
    /// <summary>
    /// There is no local field behind this property. Reading and writing go straight to Photon's
    /// offlineMode.
    /// </summary>
    public static bool NetOfflineMode {
        get { return PhotonNetwork.offlineMode; }
        set { PhotonNetwork.offlineMode = value; }
    }

    /// <summary>
    /// This is a local flag only. It is separate from NetOfflineMode, and only the two Set methods
    /// below keep the two flags opposite to each other.
    /// </summary>
    public static bool NetOnlineMode {
        get { return m_networkModeEnable;}
        set { m_networkModeEnable = value; }
    }

    public static bool NetDebugGuiPanel {
        get { return m_networkDebugGuiPanel;}
        set { m_networkDebugGuiPanel = value; }
    }

    /// <summary>
    /// This always selects Asynchronous, whatever the current value is.
    /// </summary>
    public static void SetLevelLoadingMethod()
    {
        NetLevelLoadMethod = LevelLoadingMode.Asynchronous;
        Debug.Log("NetConfig : ASYNC level loading ENABLED");
    }

    /// <summary>
    /// Marks the choice as made, puts Photon into offline mode and clears the online flag, then
    /// resets level loading.
    /// </summary>
    public static void SetNetOfflineMode()
    {
        m_sChosenOnlineOrOffline = true;
        Debug.Log("NetConfig : OFFLINE ENABLED");
        NetOfflineMode = true;
        NetOnlineMode = false;
        SetLevelLoadingMethod();

        // Tells the Steam invite handler that the lobby was left, but only when Steam has
        // initialised, because SteamMain is not touched otherwise.
        if(SteamManager.Initialized)
		{
			SteamMain.Instance.m_SteamInvites.LobbyExited();
		}
    }
    /// <summary>
    /// Mirrors SetNetOfflineMode but does not notify Steam.
    /// </summary>
    public static void SetNetOnlineMode()
    {
        m_sChosenOnlineOrOffline = true;
        Debug.Log("NetConfig : ONLINE ENABLED");
        NetOfflineMode = false;
        NetOnlineMode = true;

        SetLevelLoadingMethod();
    }

}
