/*
 * Keeps one networked object per scene that carries lobby and level-flow state between the Photon
 * master client and the other clients in a room. Shared values go into Photon room custom
 * properties keyed by CustomProperty names. OnPhotonCustomRoomPropertiesChanged parses these back,
 * caches them and passes them to plan, player-state, room-mode and safe-house handlers. One-off
 * flags and commands travel as RPCs on the attached NetView, and each RPC_ method stores the value
 * on the receiving peer. A level change runs MasterSetNextLoadLevel, which stores the level on
 * every peer and then makes each client fade to it while leaderboards are requested. Awake sets
 * the static Instance, and Start must run before any NetView-based send can happen.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

[RequireComponent(typeof(PhotonView))]
public class NetRoomGameView : PhotonGenericDeterministicUpdateObject
{
	/// <summary>
	/// Only DoUpdate returns true, so DUOUpdate below is the only one of the three hooks that does
	/// work here.
	/// </summary>
	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return false; } }
	public override bool DoUpdate { get { return true; } }

	// custom properties store their values in this hashtable - could be per instance or static but at the moment it is per instance.
	private Hashtable m_properties = new Hashtable ();

	// this doesn't actually store the data, it just lets us modify properties with an array like syntax
	public object this [CustomProperty property] {
		get {
			// Looks up the last value received for the property and yields null if no value has
			// arrived yet or the cache was cleared.
			object result = null;
			if (!m_properties.TryGetValue (property, out result)) {
				result = null;
			}
			return result;
		}
	}

	/// <summary>
	/// SetCustomProperty sends the member name from ToString as the room-property key, and the
	/// receiver parses that name back case-insensitively. Renaming a member therefore changes the
	/// key on the wire, while the numeric values play no part in the keys.
	/// </summary>
	public enum CustomProperty
	{
		NetIDMapping = 0,
		PlanDetails,
		NetPlayerState,
		PlayerStatusModifiers,

		RoomPlayerCount,
		RoomLevelName,
		RoomTierLevel,
		RoomModeType,
		RoomPlatformType,
		RoomGameVersion,

		SafeHouseCustomisations,
		SafeHouseVanFlags,
        UniqueGameID,
    }

	public delegate void OnSafeHouseCustomisationsPropertyChangedEventHandler(string value);
	public event OnSafeHouseCustomisationsPropertyChangedEventHandler OnSafeHouseCustomisationsPropertyChanged;

	public delegate void OnSafeHouseVanFlagsPropertyChangedEventHandler(int value);
	public event OnSafeHouseVanFlagsPropertyChangedEventHandler OnSafeHouseVanFlagsPropertyChanged;

	/// <summary>
	/// Set true by RPC_TransmitNewMasterClient. The public setter is the only way shown to clear it
	/// again.
	/// </summary>
	private bool m_masterClientHasChanged = false;

	public bool MasterClientHasChanged {
		set {
			m_masterClientHasChanged = value;
		}
		get {
			return m_masterClientHasChanged;
		}
	}

	/// <summary>
	/// Holds -1 until Start copies the current master client's ID. The check there means it is
	/// captured only once.
	/// </summary>
	private int m_masterClientID = -1;
	/// <summary>
	/// Holds -1 until RPC_TransmitNewMasterClient delivers the ID that the new master announced.
	/// </summary>
	private int m_newMasterClientID = -1;

	public int NewMasterClientID {
		set {
			m_newMasterClientID = value;
		}
		get {
			return m_newMasterClientID;
		}
	}

	/// <summary>
	/// Fetched from this GameObject in Start, and every RPC send checks it for null. Before Start,
	/// or without the component, sends are skipped or logged as errors.
	/// </summary>
	private NetView			m_netView 			= null;
	private UserManager		m_usermanager 		= null;
	private PlanDetails		m_planDetails 		= null;

	private bool m_roomLockMode = false;

	private NetRoomGameView.RoomModeProperty			m_lobbyRoomMode           = NetRoomGameView.RoomModeProperty.Undefined;
	/// <summary>
	/// Marks a LobbyRoomMode that was set while not joined. DelayedRoomModeSetup then publishes it
	/// once this peer is master.
	/// </summary>
	private bool 										m_bufferedLobbyRoomMode   = false;

	// Safe house customisation is online...
	private bool m_beenInOnlineSafeHouse = false;

	private string		   m_masterloadLevel 		   = string.Empty;
	private bool		   m_masterHardcoreMode 	   = false;

	/// <summary>
	/// Tracks one player slot's net identity plus its ready and level-loaded flags, with -1 meaning
	/// no player or view has been assigned yet.
	/// </summary>
	public class NetPlayerStatus
	{
		private int m_playerId       = -1;
		private int m_playerNetView  = -1;
		private bool m_readyState    = false;
		private bool m_LevelLoaded   = false;

		public NetPlayerStatus ( int id, int netView, bool ready, bool loaded ) {
			m_playerId = id;
			m_playerNetView  = netView;
			m_readyState = ready;
			m_LevelLoaded = loaded;
		}

		public NetPlayerStatus () : this ( -1, -1, false, false ) {}


		public int PlayerId {
			get { return m_playerId; }
			set { m_playerId = value; }
		}

		public int PlayerNetView {
			get { return m_playerNetView; }
			set { m_playerNetView = value; }
		}

		public bool IsReady { 
			get { return m_readyState; } 
			set { m_readyState = value; } 
		}

		public bool IsLevelLoaded { 
			get { return m_LevelLoaded; } 
			set { m_LevelLoaded = value; } 
		}
	}

	/// <summary>
	/// Created in Start with four slots. Only the first UserManager.NumMaxPlayers entries get
	/// objects, and any other slots stay null.
	/// </summary>
	private NetRoomGameView.NetPlayerStatus[] 	m_playerStatus			   = null;

	private bool 	m_clientHasKeyRankUp         = false;
	private bool 	m_clientReady                = false;
	private bool 	m_resultsFlowHasTimedOut     = false;


	private static NetRoomGameView m_instance = null;
	public static NetRoomGameView Instance {
		get { return m_instance; }
	}

	protected override void Awake()
	{
		// The base Awake runs first, so a duplicate throws only after its base setup has already
		// happened.
		base.Awake();

		if ( m_instance != null )
		{
			// Throwing here stops the duplicate's Awake before it can replace the existing
			// Instance.
			throw new System.Exception ( "You cannot have multiple managers" );
		}

		m_instance = this;

	}

	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();

		if ( m_usermanager == null ) {
			m_usermanager = UserManager.Instance;
		}

		// Start needs UserManager.Instance and PhotonNetwork.masterClient to exist already,
		// because both are dereferenced without a null check.
		m_playerStatus = new NetRoomGameView.NetPlayerStatus[ 4 ];

		// Why dont we do it in one line :S
		// because m_playerStatus is expecting each of the entries is an object
		// and its not being initialised with an object by default.
		for ( int i = 0; i < m_usermanager.NumMaxPlayers; i++ ) {
			m_playerStatus[ i ] = new NetRoomGameView.NetPlayerStatus();
		}


		if ( m_netView == null ) {
			m_netView = GetComponent<NetView>();
			if ( m_netView != null ) {
				if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetViewID ) ) {
					DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetViewID, 
						                    "NetRoomGameView: Activate: Set ViewID " + m_netView.netViewID );
				}
			}
		}

		if ( m_masterClientID == -1 ) {
			m_masterClientID = PhotonNetwork.masterClient.ID;

			if ( NetConfig.NetPhotonTTY ) {
				Debug.Log ( "NetRoomGameView: m_masterClientID " + m_masterClientID );
			}
		}

	}

	public override void DUOUpdate()
	{
		base.DUOUpdate ();

		// Pumps the Photon peer once per update so incoming and outgoing network traffic is
		// processed at the game's update rate.
		if ( PhotonNetwork.networkingPeer != null ) {
			PhotonNetwork.networkingPeer.Service();
		}
	}

	public bool RoomLockedMode  {
		get { return m_roomLockMode; }
		set { 
			// A set is ignored entirely unless this peer is connected and joined to a room.
			if ( NetManager.ConnectionState == NetConnectionState.Connected  &&
           		 NetManager.ConnectionDetailed == NetPeerState.Joined ) {
				// Only the master broadcasts the lock and updates its own copy. A non-master set
				// never changes m_roomLockMode and reaches the error log instead.
				if ( m_netView != null && NetManager.isMasterClient ) {
                    m_netView.RPC( "RPC_SetRoomLockedMode", NetTargets.Others, value );
                    m_roomLockMode = value;
				}
				else {
					Debug.LogErrorFormat ( this, "RoomLockedMode : NetView component missing from {0}", this.name );
				}
			}
		} 
	}

	public RoomModeProperty LobbyRoomMode {
		get { return m_lobbyRoomMode; }
		set {
			// The field is written first, so a later published RoomModeType carries the new value.
			m_lobbyRoomMode = value;
			if ( NetManager.ConnectionState == NetConnectionState.Connected  &&
           		 NetManager.ConnectionDetailed == NetPeerState.Joined ) {
				if (m_netView != null) {
					// Only the master publishes the mode as a room property. Non-masters reach
					// this setter from OnRoomModeTypeChange and just keep the received value
					// locally.
					if (NetManager.isMasterClient) {

						if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLobbyRoomState)) {
							DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLobbyRoomState,
								                "LobbyRoomMode: UPDATE: m_lobbyRoomMode: {0} >>>>> {1}",
												 m_lobbyRoomMode.ToString(), value.ToString() );
						}
						// The enum is sent as an int. For example, Public goes out as 1 and
						// receivers cast it back.
						Instance.SetCustomProperty(CustomProperty.RoomModeType, (int)m_lobbyRoomMode);
					}
				} else if (NetManager.isMasterClient) {
					Debug.LogErrorFormat(this, "LobbyRoomMode : NetView component missing from {0}", this.name);
				}
			}
			else {
				  if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLobbyRoomState ) ) {
					 DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetLobbyRoomState,
						                "LobbyRoomMode: QUEUED : m_lobbyRoomMode: {0} >>>>> {1}", 
											m_lobbyRoomMode.ToString(), value.ToString() );
				  }

				m_lobbyRoomMode           = value;
				// Without this flag the value chosen before joining would stay local, because
				// DelayedRoomModeSetup publishes only when the flag is set.
				m_bufferedLobbyRoomMode   = true;
			}
		}
	}

	public bool BeenInOnlineSafeHouse {
		get { return m_beenInOnlineSafeHouse; }

		set {
			// Only a real change is logged, but the value is stored either way.
			if ( m_beenInOnlineSafeHouse != value )
			{
				if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLobbyRoomState ) ) {
					DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetLobbyRoomState,
											"NetRoomGameView : m_beenInOnlineSafeHouse : {0} [>>>>>] {1}", 
											m_beenInOnlineSafeHouse, value );
				}
			}

			m_beenInOnlineSafeHouse = value;
		}
	}


// Scene Load from shared
	public void MasterSetNextLoadLevel(string levelToLoad, bool hardcoreMode) {
		if ( NetManager.ConnectionState == NetConnectionState.Connected  &&
           	 NetManager.ConnectionDetailed == NetPeerState.Joined ) {
			// Does nothing unless this peer is the master and is joined. A NetView missing on the
			// master, or a call on a non-master, produces the error log.
			if (m_netView != null && NetManager.isMasterClient) { //done in the loading view

					// The level is sent to the other peers first and stored locally next, so every
					// peer holds the same level and hardcore flag before the force RPC below goes
					// out.
					m_netView.RPC("RPC_SetMasterLoadLevel", NetTargets.Others, levelToLoad, hardcoreMode );
					m_masterloadLevel     = levelToLoad;
					m_masterHardcoreMode  = hardcoreMode;

					BeenInOnlineSafeHouse = true;

					// Loaded flags are reset before clients are told to load, so the next level's
					// load tracking starts from a clean state.
					NetRoomManager.Instance.ResetAllPlayersLevelLoaded();

					// Rather than rely on the room state transition we did it manually.
					ForceClientsToNextLevelRPC( m_masterloadLevel, m_masterHardcoreMode );
			} else {
				Debug.LogErrorFormat(this, "MasterSetNextLoadLevel : NetView component missing from {0}", this.name);
			}
		}
	}

	public bool ClientHasKeyRankUp {
		get { return m_clientHasKeyRankUp; }
		set {
			// The local value always changes. Only a joined non-master then reports it to the
			// master.
			m_clientHasKeyRankUp = value;
			if ( NetManager.ConnectionState == NetConnectionState.Connected  &&
           		NetManager.ConnectionDetailed == NetPeerState.Joined ) {
				if ( m_netView != null ) {
					if ( !NetManager.isMasterClient ) {
						m_netView.RPC( "RPC_SendClientHasKeyRankUp", NetTargets.MasterClient, m_clientHasKeyRankUp );
					}
				}
			}
		}
	}

	[PunRPC]
	public void RPC_SendClientHasKeyRankUp( bool clientHasKeyRankUp ) {
		DebugHelpers.LogFormat ( DebugHelpers.LogGroup.RankUpStateChange, "SendClientHasKeyRankUp called {0}", clientHasKeyRankUp );
		// On the master, this single field holds whichever client's report arrived last.
		m_clientHasKeyRankUp = clientHasKeyRankUp;
	}

	public bool ClientSetIsReady {
		get { return m_clientReady; }
		set {
			if ( NetManager.ConnectionState == NetConnectionState.Connected  &&
           		 NetManager.ConnectionDetailed == NetPeerState.Joined ) {
				// Unlike ClientHasKeyRankUp, the local value changes only while joined. Outside a
				// room the set is dropped.
				m_clientReady = value;
		
				if ( m_netView != null ) {
					if ( !NetManager.isMasterClient ) {
						m_netView.RPC( "RPC_SendClientReady", NetTargets.MasterClient, m_clientReady );

					}
				}
			}
		}
	}

	[PunRPC]
	public void RPC_SendClientReady( bool clientReady ) {
		DebugHelpers.LogFormat ( DebugHelpers.LogGroup.RankUpStateChange, "RPC_SendClientReady called {0}", clientReady );
		m_clientReady = clientReady;
    }

	public bool ResultsFlowHasTimedOut {
		get { return m_resultsFlowHasTimedOut; }
		set {
			if ( NetManager.ConnectionState == NetConnectionState.Connected  &&
           		 NetManager.ConnectionDetailed == NetPeerState.Joined ) {
				// Flows the other way from ClientSetIsReady: the master decides the timeout and
				// pushes it to all other peers.
				m_resultsFlowHasTimedOut = value;
				if ( m_netView != null ) {
					if ( NetManager.isMasterClient ) {
						m_netView.RPC( "RPC_SendResultsFlowHasTimedOut", NetTargets.Others, m_resultsFlowHasTimedOut );
					}
				}
			}
		}
	}

	[PunRPC]
	public void RPC_SendResultsFlowHasTimedOut( bool resultsFlowHasTimedOut ) {
		DebugHelpers.LogFormat ( DebugHelpers.LogGroup.RankUpStateChange, "RPC_SendResultsFlowHasTimedOut called {0}", resultsFlowHasTimedOut );
		m_resultsFlowHasTimedOut = resultsFlowHasTimedOut;
	}


    public void DelayedRoomModeSetup()
	{
		// Does nothing on non-masters, or when no mode was queued by LobbyRoomMode while not
		// joined. After one publish the flag is cleared, so repeated calls do not resend.
		if ( NetManager.isMasterClient && m_bufferedLobbyRoomMode ) {

			if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLobbyRoomState ) ) {
				DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetLobbyRoomState, "DelayedRoomModeSetup: m_lobbyRoomMode: >>> {0}", m_lobbyRoomMode.ToString() );
			}

			Instance.SetCustomProperty( CustomProperty.RoomModeType, (int)m_lobbyRoomMode );
			m_bufferedLobbyRoomMode = false;
		}
	}

	public void ForceClientsToNextLevelRPC( string nextLevelToLoad, bool hardcoreMode ) {  // Make sure we let leaderboard manager know to get an update here


		// Only the master sends. Calls on other peers do nothing and log nothing.
		if ( PhotonNetwork.isMasterClient ) {

			if (m_netView != null)
			{
				if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLevelLoadState ) ) {
					DebugHelpers.LogFormat ( DebugHelpers.LogNetGroup.NetLevelLoadState, 
						                 "MC -- ForceClientsToNextLevelRPC -- - LT = {0}", 
											NetTimeManager.Instance.GetServerTimeStamp () );
				}

				// Others excludes the master, so its own load is driven elsewhere. The master's
				// copy of this RPC handler only logs.
				m_netView.RPC ("RPC_ForceClientsToNextLevel", NetTargets.Others, nextLevelToLoad, hardcoreMode );

				// force leaderboard load on MC END of Level Loading when context is not the safe house (and the load has been synchronised).
				if ( !nextLevelToLoad.Equals( Helpers.SafeHouseLevelName ) )  {

					NetGaeLeaderboardManager.Instance.GetLeaderboardTableFromServer( nextLevelToLoad, hardcoreMode, NetGaeLeaderboardManager.LBMode.PlayerPivot );
					NetGaeLeaderboardManager.Instance.GetLeaderboardTableFromServer( nextLevelToLoad, hardcoreMode, NetGaeLeaderboardManager.LBMode.FriendsPivot );
				}

				if (NetConfig.NetPhotonTTY) {
					Debug.Log("ForeceClientsToNextLevelRPC -- MC NextLevelToLoad = " + nextLevelToLoad);
				}
			}
			else
			{
				Debug.LogErrorFormat(this, "ForceClientsToNextLevelRPC : NetView component missing from {0}", this.name);
			}
		}
	}

	[PunRPC]
	public void RPC_ForceClientsToNextLevel( string nextLevelToLoad, bool hardcoreMode ) {

		if (NetConfig.NetPhotonTTY) {
			Debug.Log("RPC_ForceClientsToNextLevel: LEVEL = " + nextLevelToLoad);
		}

		// The master runs this RPC only if some sender targets it, and then it just logs. The load
		// steps below run only on clients.
		if (!PhotonNetwork.isMasterClient) {

			if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLevelLoadState ) ) {
				DebugHelpers.LogFormat ( DebugHelpers.LogNetGroup.NetLevelLoadState, 
					                 "CL -- RPC_ForceClientsToNextLevel - LT = {0}", 
										NetTimeManager.Instance.GetServerTimeStamp () );
			}

            NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "--------");
            NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "--------");
            NetRoomListManager.Instance.LogOnScreen(DebugHelpers.LogGroup.LogLevelLoadUnloadAsync, "CLIENT -- RPC_ForceClientsToNextLevel");

			// force leaderboard load on CL START of Level Loading ( this can be changed to at end if not required... )
			if ( !nextLevelToLoad.Equals( Helpers.SafeHouseLevelName ) ) {

				NetGaeLeaderboardManager.Instance.GetLeaderboardTableFromServer( nextLevelToLoad, hardcoreMode, NetGaeLeaderboardManager.LBMode.PlayerPivot );
				NetGaeLeaderboardManager.Instance.GetLeaderboardTableFromServer( nextLevelToLoad, hardcoreMode, NetGaeLeaderboardManager.LBMode.FriendsPivot );
			}

            // set the flag movement on all message sent when loading the level
            NetManager.StopNetworkMessageWhileLoading(nextLevelToLoad);

            // privilege temporaire pour bypasser l'auto remonter au mc's base
            BeenInOnlineSafeHouse = true;

            // Starts the load timer before the fade, so the timer covers the whole fade-out and
            // level load.
            NetRoomManager.Instance.SetLevelLoadingTimer ();
            // The fader performs the actual scene change to nextLevelToLoad once it has faded out.
            FadeinOut.GetFader().FadeOut (nextLevelToLoad, null, null);	
        }
		else {
			if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLevelLoadState ) ) {
				DebugHelpers.LogFormat ( DebugHelpers.LogNetGroup.NetLevelLoadState, 
					                 "MC -- RPC_ForceClientsToNextLevel -- - LT = {0}", 
									NetTimeManager.Instance.GetServerTimeStamp () );
			}
		}
	}

	public void Marco( NetView nv = null ) {
        // Raise-event logging is switched on just for this send and switched off again afterwards.
        // The other log settings are left alone.
        DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetOpRaiseEvent, true);
        if (m_netView != null) {
            if(nv != null)
            {
                Debug.Log("Marco (Direct)");
                // Sends the ping to the given view. With no view supplied, it goes to
                // AllViaServer, which routes it through the server to every peer including the
                // sender, so each of them logs Polo.
                m_netView.RPC("RPC_Marco", nv);
            }
            else
            {
                Debug.Log("Marco");
                m_netView.RPC("RPC_Marco", NetTargets.AllViaServer);
            }
		}
        DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetOpRaiseEvent, false);
    }

	[PunRPC]
	public void RPC_Marco() {
		if (m_netView != null) {
			Debug.Log ( "Polo" );
		}
	}


	[PunRPC]
	public void RPC_SetMasterLoadLevel(string levelName, bool hardcoreMode) {

		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLevelLoadState ) ) {
			DebugHelpers.LogFormat ( DebugHelpers.LogNetGroup.NetLevelLoadState, 
								 "RPC_SetMasterLoadLevel : levelName= {0}, hardcoreMode= {1} ", 
								  levelName, hardcoreMode );
		}

        if (NetConfig.NetPhotonTTY) {

			// This branch chooses only which log prefix is used, MC for the owning peer and CL for
			// a remote one. Both paths store the values below.
			if( m_netView != null && m_netView.isMine ) {
				// My RPC

				if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLevelLoadState ) ) {
					DebugHelpers.LogFormat ( DebugHelpers.LogNetGroup.NetLevelLoadState, 
						 "MC -- RPC_SetMasterLoadLevel : levelName= {0}, hardcoreMode= {1} ", 
						  levelName, hardcoreMode );
				}
			} else {
				// Remote RPC

				if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLevelLoadState ) ) {
					DebugHelpers.LogFormat ( DebugHelpers.LogNetGroup.NetLevelLoadState, 
						 "CL -- RPC_SetMasterLoadLevel : levelName= {0}, hardcoreMode= {1} ", 
						  levelName, hardcoreMode );
				}
			}
		}

		// Stored on every receiver, so any peer holds the master's chosen level and hardcore flag.
		m_masterloadLevel 	= levelName;
		m_masterHardcoreMode 	= hardcoreMode;
	}

	[PunRPC]
	public void RPC_SetRoomLockedMode(bool locked) {
		// Applied before logging, so a receiving peer always takes the master's lock state.
		m_roomLockMode = locked;

		if (NetConfig.NetPhotonTTY) {
			if( m_netView != null && m_netView.isMine ) {
				Debug.Log ( "RPC_SetRoomLockedMode: LOC:" + m_netView +" m_roomLockedMode = " + locked );
			}
			else {
				Debug.Log ( "RPC_SetRoomLockedMode: REM:" + m_netView +" m_roomLockedMode = " + locked );
			}
		}
	}

	public void TransmitNewMasterClientRPC() {

		if ( PhotonNetwork.isMasterClient ) {

			if ( m_netView != null ) {
				
				PhotonPlayer		mc	   = PhotonNetwork.masterClient;
				// The lead local player supplies the tier that describes the room. If there is
				// none, the tier, mode and level name are not published, but the ID mapping and
				// the master announcement still go out.
				UserManager.Player	local  = m_usermanager.GetLocalLeadPlayer ( true );
		
				// Set the room level value to the player tier of accross all player
				if ( local != null ) {
					int lvl = (int)local.PlayerStats.GetCurrentTier ();
					Instance.SetCustomProperty ( CustomProperty.RoomTierLevel, lvl );
					// Setting LobbyRoomMode while joined already publishes RoomModeType, so the
					// next line publishes the same value a second time.
					Instance.LobbyRoomMode = RoomModeProperty.Public;
					Instance.SetCustomProperty ( CustomProperty.RoomModeType, (int)Instance.LobbyRoomMode );

					// Need to set the level name on the room as
					// we will build the level name from the plan details in appropriate cases
					// Will be updated later in the plan flow
					if ( m_planDetails == null ) {
						m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
					}
				
					if ( m_planDetails != null ) {
						// The level name is the location string joined directly to the mission
						// string. For example, "A" and "1" give "A1". An empty result is not
						// published.
						string level = m_planDetails.m_locationString + m_planDetails.m_missionString;
						if ( !string.IsNullOrEmpty ( level ) ) {
							Instance.SetCustomProperty ( CustomProperty.RoomLevelName, level );
						}
					}
				}

				// The ID mapping is refreshed before the new master ID is announced to the other
				// peers.
				m_usermanager.RefreshNetIDMapping();

				// The master's player ID goes to all other peers, and each of them sets
				// MasterClientHasChanged.
				m_netView.RPC ("RPC_TransmitNewMasterClient", NetTargets.Others, mc.ID);

				if ( NetConfig.NetPhotonTTY ) {
					Debug.Log ( "TransmitNewMasterClientRPC -- MC =" + mc.ToString () + " ID = " + mc.ID.ToString() );
				}
			}
			else
			{
				Debug.LogErrorFormat(this, "TransmitNewMasterClientRPC : NetView component missing from {0}", this.name);
			}
		}
	}

	[PunRPC]
	public void RPC_TransmitNewMasterClient( int newMasterClientID ) {
		m_newMasterClientID            = newMasterClientID;
		m_masterClientHasChanged = true;

	    if ( NetConfig.NetPhotonTTY ) {
			Debug.LogFormat ( "RPC_TransmitNewMasterClient: {0} newMasterClientID = {1}", m_netView,  newMasterClientID ); 
		}
	}

	public void SetCustomProperty ( CustomProperty property, object value ) {
		
		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetCustomProperty ) ) {
			DebugHelpers.LogMethod( DebugHelpers.LogNetGroup.NetCustomProperty, property, value );
		}

		// Each call sends a one-entry table keyed by the enum name, so other room properties are
		// left untouched.
		Hashtable customProperties = new Hashtable ();
		customProperties [property.ToString ()] = value;
		// Passing null as the expected values makes the set unconditional, with no
		// compare-and-swap check against current server values.
		PhotonNetwork.room.SetCustomProperties ( customProperties, null, false );
	}

	public void ClearCustomProperties ()
	{
		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetCustomProperty ) ) {
			DebugHelpers.LogMethod( DebugHelpers.LogNetGroup.NetCustomProperty );
		}

		// Empties only this peer's cache. The room's properties on the server are not changed.
		m_properties.Clear ();

		if ( m_usermanager == null ) {
			m_usermanager = UserManager.Instance;
		}
	}

/// <summary>
/// Photon calls this by name whenever room properties change. Each key that parses as a
/// CustomProperty is cached, and some of them are also dispatched to a handler.
/// </summary>
public void OnPhotonCustomRoomPropertiesChanged ( Hashtable propertiesThatChanged ) {

		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetCustomProperty ) ) {
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetCustomProperty, 
				                    "OnPhotonCustomRoomPropertiesChanged - propertiesThatChanged = {0}", 
									propertiesThatChanged.ToStringFull() );
		}

		foreach (DictionaryEntry dictionaryItem in propertiesThatChanged) {

			// parse the custom property enum from the string
			CustomProperty property = CustomProperty.NetIDMapping;
			// Keys that are not CustomProperty names are skipped completely, so foreign room
			// properties never reach the cache.
			if ( ExtensionMethods.EnumExtensions.TryParse<CustomProperty>( property, dictionaryItem.Key as string, true, out property ) ) {

			
				// pull out value and store it in the property map
				m_properties[property] = dictionaryItem.Value;

				if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetCustomProperty ) ) {
					DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetCustomProperty, 
						                    "OnPhotonCustomRoomPropertiesChanged - propertyThatChanged = {0},{1}", 
											dictionaryItem.Key.ToString(), dictionaryItem.Value.ToString() );
				}

				// and decode it 
				switch( property ) {
					case CustomProperty.PlanDetails:
						OnPlanDetailsPropertyChanged ( dictionaryItem );
						break;
					case CustomProperty.NetPlayerState :
						OnPlayerStatePropertyChanged ( dictionaryItem );
						break;
					case CustomProperty.PlayerStatusModifiers:
						OnPlayerStatusModifiersPropertyChanged ( dictionaryItem );
						break;
					case CustomProperty.SafeHouseCustomisations:
						// The value is cast directly, so the sender must store a string for this
						// key. Without subscribers the value is only cached.
						if ( OnSafeHouseCustomisationsPropertyChanged != null )
						{
							OnSafeHouseCustomisationsPropertyChanged((string)dictionaryItem.Value);
						}
						break;
					case CustomProperty.SafeHouseVanFlags:
						// The sender must store an int for this key, or the cast throws.
						if ( OnSafeHouseVanFlagsPropertyChanged != null )
						{
							OnSafeHouseVanFlagsPropertyChanged((int)dictionaryItem.Value);
						}
						break;
					case CustomProperty.RoomModeType:
						// The master is the source of the room mode, so only other peers apply the
						// received value through the LobbyRoomMode setter.
						if ( !NetManager.isMasterClient ) {
							OnRoomModeTypeChange ( dictionaryItem );
						}
						break;
					default:
						break;
				}
			}
		}
	}


	void OnPlayerStatePropertyChanged( DictionaryEntry propertyThatChanged )
	{
		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLevelLoadState ) ) {
			DebugHelpers.LogFormat ( DebugHelpers.LogNetGroup.NetLevelLoadState,
				                    "NetRoomGameView:OnPlayerStatePropertyChanged - NetPlayerStateMapping = [{0}]", 
									 (string)propertyThatChanged.Value );
		}

		// The raw string is handed to NetRoomManager, which does any parsing of the mapping.
		NetRoomManager.Instance.NetPlayerStateMapping = (string)propertyThatChanged.Value;
	}

	void OnPlayerStatusModifiersPropertyChanged ( DictionaryEntry propertyThatChanged ) {
		if ( m_usermanager == null ) {
			m_usermanager = UserManager.Instance;
		}

		if ( m_usermanager != null ) {
			// The modifiers string is forwarded only if a UserManager instance can be found, and
			// is otherwise dropped.
			m_usermanager.SetPlayerStatusModifiers( (string)propertyThatChanged.Value );
		}
	}


	void OnRoomModeTypeChange( DictionaryEntry propertyThatChanged ) {

		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetLobbyRoomState ) ) {
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetLobbyRoomState, 
				                    "NetRoomGameView:OnRoomModeTypeChange - LobbyRoomMode = [{0}]", 
				                    	(RoomModeProperty)(int)propertyThatChanged.Value );
		}

		// On a joined non-master, this setter stores the mode without republishing it.
		LobbyRoomMode = (RoomModeProperty)(int)propertyThatChanged.Value;
	}

	void OnPlanDetailsPropertyChanged( DictionaryEntry propertyThatChanged ) {
		// Plan details are fetched lazily and shared with TransmitNewMasterClientRPC. Without them
		// the update is ignored.
		if ( m_planDetails == null ) {
			m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
		}

		if ( m_planDetails != null ) {

			// keep hold of the current model and skin in case something changes, so we know we need to update the player model
			PlayerControl.CharacterMeshKing[] currentModels = new PlayerControl.CharacterMeshKing[4];
			// These arrays hold four entries, so each PlayerNumber cast to int must fall between 0
			// and 3.
			int[] currentSkins = new int[4];

			foreach( UserManager.PlayerNumber playerNum in UserManager.PlayerNumbers ) {
				currentModels[ (int)playerNum ] = m_planDetails.GetPlayerModel( playerNum );
				currentSkins [ (int)playerNum ] = m_planDetails.GetPlayerChosenSkinIndex( playerNum );
			}
			// The snapshot is taken before deserializing, because afterwards the old models and
			// skins would be gone.
			m_planDetails.SerializeFromJson( ( string )propertyThatChanged.Value );

			foreach( UserManager.PlayerNumber playerNum in UserManager.PlayerNumbers ) {
				// A character is rebuilt only when its model or skin index differs from the
				// snapshot, so unchanged players are not set up again.
				if ( currentModels [ (int)playerNum ] != m_planDetails.GetPlayerModel( playerNum ) || 
					 currentSkins[ (int)playerNum ] != m_planDetails.GetPlayerChosenSkinIndex( playerNum ) ) {
					UserManager.Player currentPlayer = UserManager.Instance.GetPlayer ( playerNum, true );
					if ( currentPlayer != null && currentPlayer.PlayerControl != null ) {
						currentPlayer.PlayerControl.SetUpCharacter ( m_planDetails.GetPlayerModel( playerNum ), MovingEntity.ModelChangeReason.CharacterAssign, true );
					}
				}
			}
		}
	}

	// Req. by MP and useful anywhere that needs net entities.
	// Encapsulate the network view IDs for network aware (But non-entitiy) gameobjects
	// Current requirement is ArmouryModel ( and its Geopart components )
	internal void SendNetViewIDs(int sceneViewID, int[] viewsIDs) {

        int len = viewsIDs.Length;

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkAI)) {
            DebugHelpers.LogMethod(DebugHelpers.LogNetGroup.NetworkAI, sceneViewID, viewsIDs);
        }

		// Only the master sends, and only a non-empty list. A receiver may therefore never see len
		// equal to 0 from this path.
		if( PhotonNetwork.isMasterClient && len > 0 ) {
			if( m_netView != null ) {
				
				StringBuilder sb = new StringBuilder( 128 );

				// Builds a comma-separated list. For example, [5, 12, 40] becomes "5, 12, 40" with
				// len 3.
				sb.Append(viewsIDs[0]);
				for ( int i = 1; i < len; i++ ) {
					sb.AppendFormat(", {0}", viewsIDs[i]);
				}
				
				if( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetworkAI ) ) {
					DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetworkAI, "sceneViewID = {0}, sb = {1}, len = {2}", sceneViewID, sb.ToString(), len );
				}

				// Buffered sending keeps the RPC on the server, so players who join later also
				// receive these IDs.
				m_netView.RPC ("RPC_SetNetViewIDs", NetTargets.OthersBuffered, sceneViewID, len, sb.ToString() );
			}
		}
	}

	[PunRPC]
	public void RPC_SetNetViewIDs(int sceneViewID, int len, string strViewsIDs) {
		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetworkAI ) ) {
			DebugHelpers.LogMethod( DebugHelpers.LogNetGroup.NetworkAI, sceneViewID, strViewsIDs );
		}

		// every id takes at least one character of the list, so len can never exceed its length
		if ( strViewsIDs == null || len < 0 || len > strViewsIDs.Length ) {
			return;
		}

		// IDs whose scene view cannot be found here are dropped without retry.
		NetView netView = NetView.Find<NetView>( sceneViewID );
		
		if( netView != null && netView.gameObject != null ) {
			
			int[] netViewIDs = new int[ len ];

			int numMatched = 0;

			try {

				// The pattern matches either a quoted run or a run of characters other than commas
				// and line breaks. Between items it also yields empty matches, which fail to parse
				// and are skipped.
				Regex r = new Regex("\"[^\"\\r\\n]*\"|[^,\\r\\n]*", RegexOptions.Multiline);
				
				// Parsing stops once len IDs have parsed, so extra entries beyond len are ignored.
				for (Match m = r.Match(strViewsIDs); m.Success && numMatched < len; m = m.NextMatch( ) ) {

					if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetworkAI ) ) {
						DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetworkAI, "numMatched = {0}, matched text: {1}, match start: {2}, match length: {3}",
					      	                                                       numMatched, m.Value, m.Index, m.Length );
					}

					// int.TryParse accepts the leading space left after each comma. In "5, 12, 40"
					// the matches "5", " 12" and " 40" give 5, 12 and 40, and the empty matches do
					// not count.
					if ( int.TryParse( m.Value, out netViewIDs[ numMatched ] ) ) {
						++numMatched;
					}
				}
			}
			catch (Exception ex) {
				Debug.LogException(ex);
			}

			// The IDs are applied only when exactly len of them parsed. A list such as "5, x, 40"
			// with len 3 reaches only 2, so nothing is applied.
			if ( numMatched == len ) {
				NetHelpers.SetNetViewIDs ( netView.gameObject, netViewIDs );
			}
		}
	}

	/// <summary>
	/// This game has no Dragons Peril rooms.
	/// </summary>
	public bool IsCurrentRoomDragonsPerilMode()
	{
		return false;
	}

	// Enumerations
	public enum RoomModeProperty {
		/// <summary>
		/// Values are sent as ints in RoomModeType: Undefined is -1, then Closed is 0, Public 1,
		/// FriendsInvite 2 and Private 3. Reordering these members changes what peers decode.
		/// </summary>
		Undefined = -1,
		Closed,
		Public,
		FriendsInvite,
		Private,
	};
}
