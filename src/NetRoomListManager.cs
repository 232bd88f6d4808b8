/*
 * Draws two debug IMGUI panels for the network layer, keeps a capped on-screen log, and converts
 * lobby rooms into plain objects. DoSomeGUI draws a Photon room list while the peer is between
 * connecting and joining the lobby. It also draws a log panel whenever LogScreenActive is set, and
 * DUOUpdate sets that flag each update from whether the static log buffer holds any lines.
 * LogOnScreen forwards to DebugHelpers when the group is active, then appends a timestamped
 * single-line entry to the buffer, which every instance shares and which keeps only the newest
 * _maxLines entries. GetLobbyRoomList wraps each RoomInfo in a NetPhotonRoom, taking extra fields
 * from the room's custom properties.
 */
using UnityEngine;
using Photon;

public class NetRoomListManager : PhotonGenericDeterministicUpdateObject, IOnGUIUnderling
{
    // Singleton instance.
    private static NetRoomListManager _instance = null;
    /// <summary>
    /// Counts every message ever logged, not the current buffer size, so once it passes _maxLines
    /// every further message evicts the oldest entry.
    /// </summary>
    private static int _msgCount = 0;
    /// <summary>
    /// Static, so the log survives between instances and is drained by no shown method; entries are
    /// kept oldest first.
    /// </summary>
    private static System.Collections.Generic.List<string> _logBuffer = new System.Collections.Generic.List<string>();
    private static int _maxLines = 20;
    private bool m_logScreenLogActive = false;
    public GUISkin Skin;
    private UserManager m_userManager;
    /// <summary>
    /// Recomputed on every DoSomeGUI call from the peer state, so any value set elsewhere lasts
    /// only until the next GUI pass.
    /// </summary>
    private bool m_displayRoomsListGui = true;

    /// <summary>
    /// Gets a value indicating whether this instance should do FixedUpdate calls.
    /// </summary>
    public override bool DoFixedUpdate { get { return false; } }

    /// <summary>
    /// Gets a value indicating whether this instance should do LateUpdate calls.
    /// </summary>
    public override bool DoLateUpdate { get { return false; } }

    public override bool DoUpdate { get { return true; } }

    //--[ Properties ]-----------------------------------------------
    /// <summary>
    /// Gets the instance of this manager.
    /// This instance is set when the manager awakes.
    /// </summary>
    public static NetRoomListManager Instance { get { return _instance; } }

    //--[ Unity Init ] -----------------------------------------
    /// <summary>
    /// Awake this instance, the creation of the instance is
    /// done here to deal with first chance timing issues.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // A second manager's Awake throws after base.Awake has already run, leaving the first
        // instance in place.
        if (_instance != null)
        {
            throw new System.Exception("You cannot have multiple managers");
        }
        _instance = this;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Registration while enabled and removal in OnDisable keep the overlord's list in step
        // with the enabled state.
        OnGUIOverlord.RegisterOnGUIUnderling(this);
    }

    protected override void OnDisable()
    {
        OnGUIOverlord.UnRegisterOnGUIUnderling(this);

        base.OnDisable();
    }
    
    /// <summary>
    /// Any value set here is overwritten by the next DUOUpdate, which derives it from the buffer.
    /// </summary>
    public bool LogScreenActive
    {
        get
        {
            return m_logScreenLogActive;
        }
        set
        {
            m_logScreenLogActive = value;
        }
    }

    public void DoSomeGUI()
    {
        // With the debug panel switched off, neither panel is drawn and the skin is left
        // untouched.
        if (!NetConfig.NetDebugGuiPanel)
        {
            return;
        }

        //-------------------------------------------------------------------
        // Displaying the current selected skin.
        //-------------------------------------------------------------------
        if (Skin != null)
        {
            GUI.skin = Skin;
        }

        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        NetPeerState peerState = NetManager.ConnectionDetailed;
        // Relies on the enum order: states from Connecting up to, but not including, JoinedLobby
        // show the list, so the panel disappears once the lobby is joined.
        if (peerState >= NetPeerState.Connecting && peerState < NetPeerState.JoinedLobby)
        {
            m_displayRoomsListGui = true;
        } 
        else
        { 
            m_displayRoomsListGui = false;
        }

        if (m_displayRoomsListGui)
        {
            float w = NetConfig.NetGuiRoomListPanelWidth;
            float h = NetConfig.NetGuiWindowHeight;

            var area = new Rect(NetConfig.NetGuiRoomListPanelOffset, NetConfig.NetGuiWindowYOffset, w, h);
            GUILayout.BeginArea(area, GUI.skin.box);

            RoomInfo[] roomList = PhotonNetwork.GetRoomList();
            // MS-P and GS-P show the two player counts from NetManager, e.g. "Rooms: 2 MS-P:5
            // GS-P=3".
            string info = string.Format("Rooms: {0} MS-P:{1} GS-P={2}", roomList.Length, NetManager.CountOfPlayersOnMaster, NetManager.CountOfPlayers);
            GUILayout.Label(info);

            for (int i = 0; i < roomList.Length; i++)
            {
                var v = roomList[i].visible ? "True" : "False";
                var o = roomList[i].open ? "Open" : "Closed";
                // One line per room, e.g. "[0] [Arena] P[3/8] V[True] O[Open]", using Photon's own
                // player count rather than the custom property that NetPhotonRoom prefers.
                info = string.Format("[{0}] [{1}] P[{2}/{3}] V[{4}] O[{5}]", i, roomList[i].name, roomList[i].playerCount, roomList[i].maxPlayers, v, o);
                GUILayout.Label(info);
            }
            GUILayout.EndArea();
        }

        if (LogScreenActive)
        {
            // Font size, alignment and wrapping are set on the skin's Label style before the text
            // height is measured with its lineHeight.
            GUIStyle labelStyle = GUI.skin.GetStyle("Label");

            // Debug output is the complicated stuff
            labelStyle.fontSize = 12;
            labelStyle.alignment = TextAnchor.UpperLeft;
            labelStyle.wordWrap = false;

            float w = NetConfig.NetGuiDebugPanelWidth;
            float h = NetConfig.NetGuiDebugPanelHeight;
            var debugArea = new Rect(NetConfig.NetGuiDebugPanelOffset, NetConfig.NetGuiWindowYOffset, w, h);
            GUILayout.BeginArea(debugArea, GUI.skin.box);


            // The label height grows by one lineHeight per entry; with 20 entries and a lineHeight
            // of 15 it becomes 300, then 306 after padding.
            float heightOfText = 0;
            string whatToWrite = string.Empty;
            foreach (var cm in _logBuffer)
            {
                whatToWrite = whatToWrite + " " + cm;
                whatToWrite += "\n";
                heightOfText += labelStyle.lineHeight;
            }

            heightOfText += 6.0f; // createing some padding
            // Drawn with GUI.Label at area-local coordinates, so lines beyond the area height are
            // clipped by the area.
            GUI.Label(new Rect(0, 0, w, heightOfText), whatToWrite, labelStyle);

            GUILayout.EndArea();
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // Once any line is logged the panel stays on, because the buffer is never emptied in the
        // code shown.
        if (_logBuffer.Count > 0)
        {
            LogScreenActive = true;
        }
        else
        {
            LogScreenActive = false;
        }
    }

    public void LogOnScreen(DebugHelpers.LogGroup logGroup, string format, params object[] args)
    {
	if (DebugHelpers.LogGroupActive(logGroup))
        {
            DebugHelpers.LogFormat(logGroup, format, args);
        }

        // The formatted message is passed as an argument rather than spliced into the format, so
        // braces inside it are not interpreted a second time; a bad format or too few args throws
        // FormatException here, after DebugHelpers has already run.
        string log = string.Format("TS[{0}] : {1}", NetTimeManager.Instance.GetLocalTimeBriefStamp(), string.Format(format, args)); 

        // Remove the line breaks so each entry stays on a single line
        string singleLine = log.Replace("\r", " ");
        singleLine = singleLine.Replace("\n", " ");

        _logBuffer.Add(singleLine);
        _msgCount++;

        // Trace with _maxLines 20: on the 21st message _msgCount is 21 and the add brings the
        // buffer to 21, then the oldest is removed, leaving 20; every later message does the same.
        if (_msgCount > _maxLines)
        {
            _logBuffer.RemoveAt(0);
        }
    }

    /// <summary>
    /// Snapshot of a RoomInfo taken at construction; later changes to the room do not update it.
    /// </summary>
    public class NetPhotonRoom
    {
        public NetPhotonRoom(RoomInfo roomInfo)
        {
            GameName = roomInfo.name;
            NumPlayers = roomInfo.playerCount;
            MaxPlayers = roomInfo.maxPlayers;
            Visible = roomInfo.visible;
            Open = roomInfo.open;
            
            // do some special stuff for the custom properties
            string playersProperty = NetRoomGameView.CustomProperty.RoomPlayerCount.ToString();
            // When present, the custom player-count property replaces Photon's playerCount, so
            // IsFull is judged on the custom value.
            if (roomInfo.customProperties.ContainsKey(playersProperty))
            {
                // These direct casts throw InvalidCastException if a property was stored with a
                // different type than expected; missing keys leave the default of 0 or null.
                NumPlayers = (int)roomInfo.customProperties[playersProperty];
            }

            string levelProperty = NetRoomGameView.CustomProperty.RoomLevelName.ToString();
            if (roomInfo.customProperties.ContainsKey(levelProperty))
            {
                LevelName = (string)roomInfo.customProperties[levelProperty];
            }

            string levelTier = NetRoomGameView.CustomProperty.RoomTierLevel.ToString();
            if (roomInfo.customProperties.ContainsKey(levelTier))
            {
                TierLevel = (int)roomInfo.customProperties[levelTier];
            }

            string roomMode = NetRoomGameView.CustomProperty.RoomModeType.ToString();
            if (roomInfo.customProperties.ContainsKey(roomMode))
            {
                RoomMode = (int)roomInfo.customProperties[roomMode];
            }

            string platformSku = NetRoomGameView.CustomProperty.RoomPlatformType.ToString();
            if (roomInfo.customProperties.ContainsKey(platformSku))
            {
                PlatformSku = (string)roomInfo.customProperties[platformSku];
            }

            string gameVersion = NetRoomGameView.CustomProperty.RoomGameVersion.ToString();
            if (roomInfo.customProperties.ContainsKey(gameVersion))
            {
                GameVersion = (int)roomInfo.customProperties[gameVersion];
            }
        }

        public string GameName { get; set; }
        public int NumPlayers { get; set; }
        public int MaxPlayers { get; set; }
        public bool Visible { get; set; }
        public bool Open { get; set; }
        public int RoomMode { get; set; }
        public string LevelName { get; set; }
        public int TierLevel { get; set; }
        public string PlatformSku { get; set; }
        public int GameVersion { get; set; }

        public bool IsFull
        {
            get
            {
                // A room with MaxPlayers of zero has no limit and is never full.
                return MaxPlayers > 0 && NumPlayers >= MaxPlayers;
            }
        }
    }

    public System.Collections.Generic.List<NetPhotonRoom> GetLobbyRoomList()
    {
        System.Collections.Generic.List<NetPhotonRoom> results = new System.Collections.Generic.List<NetPhotonRoom>();
        results.Clear();

        // Outside the JoinedLobby state the method returns an empty new list, never null.
        if (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby)
        {
            RoomInfo[] roomList = PhotonNetwork.GetRoomList();
            for (int i = 0; i < roomList.Length; i++)
            {
                results.Add(new NetPhotonRoom(roomList[i]));
            }
        }

        // if we are not in the lobby, do not return anything. Honestly this should fall out of scope and be cleaned
        // up by the GC.
        return results;
    }		
	public void OnReceivedRoomList()
	{
	}

	public void OnReceivedRoomListUpdate()
	{
	}
}
