/*
 * Runs the gameplay phase state machine for a level as a singleton driven by the deterministic
 * update loop. Level load callbacks and other code request a phase through the static
 * GameplayPhase setter. The request is held until the next DUOUpdate, which exits the old phase
 * object, builds and enters the new one, then notifies every IPhaseState implementor. Player
 * creation is a two-step RPC: the master or offline client has UserManager allocate a player
 * number and net view ID, then broadcasts RPC_CreatePlayer so each client spawns the player
 * through PlayerSpawner. Awake binds the static subsystem lookups to sibling components, and Start
 * caches the managers and level tuneables.
 */
using UnityEngine;
using SerializationHelpers;
using System;

/// <summary>
/// Contains the logic used for the gameplay of this project.
/// </summary>
public class GameLogic : Photon.PhotonGenericDeterministicUpdateObject, ILevelState
{
	public override bool DoFixedUpdate { get {return false;} }
	public override bool DoLateUpdate { get {return false;} }
	public override bool DoUpdate { get {return true;} }

	#region fields
	private NetView m_netView;
	private UserManager m_userManager; // reference from UserManager singleton
	private AIManager m_aiManager; // reference from AIManager singleton
	private PlayerScoreTracking m_playerScore;

	[HideInInspector]
	public Bootstrap m_bootStrap;
	[HideInInspector]
	public LevelData m_levelData;
	/// <summary>
	/// Both limits stay 0 unless ReadTuneables finds the matching level keys.
	/// </summary>
	private int m_maxPlayersAllowed;
	private int m_minPlayersAllowed;
	/// <summary>
	/// Copied once from PlanDetails in Start.
	/// </summary>
	private bool m_hardcoreMode;
	[HideInInspector]
	public ActiveChallengeTracker m_activeChallenge;
	/// <summary>
	/// Created in Awake only by the live instance; CleanUp releases it.
	/// </summary>
	private UndamagedKillStreakTracker m_undamagedKillStreakTracker;
	#endregion

	#region Subsystems
	/// <summary>
	/// Holds the component of type T found on the GameLogic object. Awake binds it and OnDestroy
	/// clears it. Because the instances are static, any code can reach a subsystem without a
	/// GameLogic reference.
	/// </summary>
	public class GameLogicComponent<T> where T : MonoBehaviour
	{
		T m_value;

		public GameLogicComponent()
		{
		}

		public void Awake(Component parent)
		{
			m_value=parent.GetComponent<T>();
		}
		public void OnDestroy()
		{
			m_value=null;
		}
	
		/// <summary>
		/// When unbound, this logs an error unless silentFail is set or the application is
		/// quitting, and it returns null in every case. Callers must still check the result.
		/// </summary>
		public T value(bool silentFail=false) 
		{
			if (m_value==null && !silentFail && !PersistentScripts.IsApplicationQuitting)
			{
				Debug.LogErrorFormat("GameLogic.{0} - value is null",typeof(T).Name);
			}
			return m_value;
		}

		/// <summary>
		/// An explicit cast such as (AIDirector)GameLogic.AIDirector behaves like value(false), so
		/// it logs when the subsystem is unbound.
		/// </summary>
		public static explicit operator T(GameLogicComponent<T> glc) 
		{
			return glc.value(false);
		}
	}

	/// <summary>
	/// These static lookups are shared by every GameLogic; only the singleton's Awake binds them.
	/// </summary>
	public static GameLogicComponent<AIDirector> AIDirector = new GameLogicComponent<AIDirector>();
	public static GameLogicComponent<AIWaveManager> AIWaveManager = new GameLogicComponent<AIWaveManager>();
	public static GameLogicComponent<GameTime> GameTime = new GameLogicComponent<GameTime>();
	public static GameLogicComponent<JobsSystem> JobsSystem = new GameLogicComponent<JobsSystem>();
	public static GameLogicComponent<LastKnownPositionManager> LastKnownPositionManager = new GameLogicComponent<LastKnownPositionManager>();
	public static GameLogicComponent<SearchOverlord> SearchOverlord = new GameLogicComponent<SearchOverlord>();
	public static GameLogicComponent<VOManager> VOManager = new GameLogicComponent<VOManager>();
	public static GameLogicComponent<WaypointManager> WaypointManager = new GameLogicComponent<WaypointManager>();
	public static GameLogicComponent<ObjectSpawner> ObjectSpawner = new GameLogicComponent<ObjectSpawner>();
	public static GameLogicComponent<RestartManager> RestartManager = new GameLogicComponent<RestartManager>();
	#endregion




	/// <summary>
	/// The CreatePlayers and Spawning load states both map to the CreatePlayers phase, and Loaded
	/// maps to Execution. Other states leave the phase alone. The change goes through the setter,
	/// so it takes effect on the next DUOUpdate.
	/// </summary>
	void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
	{
		if (state==LevelData.LevelLoadState.CreatePlayers || state==LevelData.LevelLoadState.Spawning)
		{
			GameplayPhase = Phase.CreatePlayers;
		}
		else if (state==LevelData.LevelLoadState.Loaded)
		{
			GameplayPhase = Phase.Execution;
		}
	}

	#region Instance Setup
	static public GameLogic Instance
	{
		get
		{
			return m_instance;
		}
	}

	override protected void Awake()
	{
		base.Awake();

		// A second instance logs and stops here, so the lookups stay bound to the first instance's
		// components and its own kill-streak tracker stays null.
		if (m_instance!=null)
		{
			Debug.LogError("More than one Bootstrap instance has been created, it expects to be a singleton.",this);
			return;
		}
		
		m_instance = this;
		
		AIDirector.Awake(this);
		AIWaveManager.Awake(this);
		GameTime.Awake(this);
		JobsSystem.Awake(this);
		LastKnownPositionManager.Awake(this);
		SearchOverlord.Awake(this);
		VOManager.Awake(this);
		WaypointManager.Awake(this);
		ObjectSpawner.Awake(this);
		RestartManager.Awake(this);
		m_undamagedKillStreakTracker = new UndamagedKillStreakTracker();
	}
	#endregion
	
	#region GameLogicPhase
	static public GameLogicPhase gameLogicPhase => m_gameLogicPhase;
	#endregion

	#region GameplayPhase
	public enum Phase
	{
		Invalid,
		CreatePlayers,
		Execution,
		Results
	}

	static public Phase GameplayPhase
	{
		get { return m_gameplayPhase; }
		// A value equal to the current phase is ignored; any other value overwrites a pending
		// request. Example: in Execution, setting Results and then Execution leaves Results
		// pending, because the second set matches the current phase.
		set { if (m_gameplayPhase!=value) m_deferredGameplayPhase=value; }
	}
	
	/// <summary>
	/// The order is: exit the old phase object, store the new value, build and enter the new
	/// object, then notify. Invalid builds no phase object, but listeners are still told of the
	/// change.
	/// </summary>
	private void ChangeGameplayPhase(Phase value)
	{
		if (m_gameLogicPhase!=null) 
		{
			m_gameLogicPhase.ExitPhase();
			m_gameLogicPhase=null;
		}

		var oldPhase = m_gameplayPhase;
		m_gameplayPhase = value;

		switch (m_gameplayPhase)
		{
			case Phase.CreatePlayers:
				m_gameLogicPhase = new GameLogicCreatePlayersPhase(this);
				break;
			case Phase.Execution:
				m_gameLogicPhase = new GameLogicExecutionPhase(this);
				break;
			case Phase.Results:
				m_gameLogicPhase = new GameLogicResultsPhase(this);
				break;
			default:
				break;
		}
		if (m_gameLogicPhase!=null) 
		{
			m_gameLogicPhase.EnterPhase();
		}
		PhaseChangedNotify(oldPhase,m_gameplayPhase);
	}
	#endregion

	private void PhaseChangedNotify(Phase oldPhase, Phase newPhase)
	{
		// The HashSet gives each implementor one call even if the helper lists it twice. Every
		// PhaseChanged call finishes before any PostPhaseChanged call starts.
		var implementors = new System.Collections.Generic.HashSet<IPhaseState>();
		foreach (var i in Helpers.ImplementorsOf<IPhaseState>(true))
		{
			implementors.Add(i);
		}
		foreach (var implementor in implementors)
		{
			implementor.PhaseChanged(oldPhase, newPhase);
		}
		foreach (var implementor in implementors)
		{
			implementor.PostPhaseChanged(oldPhase, newPhase);
		}
	}

	#region Properties
	
	public NetView NetView
	{
		get
		{
			return m_netView;
		}
	}
	
	public UserManager UserManager
	{
		get
		{
			return m_userManager;
		}
	}

	public AIManager AiManager
	{
		get
		{
			return m_aiManager;
		}
	}

	public PlayerScoreTracking PlayerScore
	{
		get
		{
			return m_playerScore;
		}
	}

	public int MaxPlayersAllowed
	{
		get { return m_maxPlayersAllowed; }
	}

	public int MinPlayersAllowed
	{
		get { return m_minPlayersAllowed; }
	}

	public bool HardcoreMode
	{
		get { return m_hardcoreMode; }
	}
	#endregion
	
	#region Startup Methods

	override protected void Start()
	{
		base.Start();

		m_netView = GetComponent<NetView>();

		// A missing NetView is logged but Start carries on; RPC_RequestCreatePlayer then logs
		// instead of broadcasting.
		if (m_netView == null)
		{
			Debug.LogError("GameLogic.Start - NetView not found",gameObject);
		}
		
		m_userManager = UserManager.Instance;
		m_aiManager = (AIManager)PersistentScripts.AIManager;
		m_playerScore = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;

		m_bootStrap = Bootstrap.Instance;
		m_levelData = (LevelData)PersistentScripts.LevelData;

		var planDetails = (PlanDetails)PersistentScripts.PlanDetails;
		m_hardcoreMode = planDetails.m_hardcoreMode;

		// This reads values that are available now; the OnTuneablesLoaded subscription made in
		// OnEnable picks up later loads.
		if (m_levelData) 
		{
			ReadTuneables(m_levelData);
		}

		m_activeChallenge=FindObjectOfType<ActiveChallengeTracker>();

		#region Initialise HUD
		// The prefabs are static and loaded from Resources only while null, so they are shared
		// across instances; CleanUp does not clear them.
		if (m_ResultsScreenPrefab == null) m_ResultsScreenPrefab = Resources.Load("Prefabs/UI/MissionComplete") as GameObject;
		if (m_ResultsScreenCOOPPrefab == null) m_ResultsScreenCOOPPrefab = Resources.Load("Prefabs/UI/MissionCompleteCOOP") as GameObject;
	
		if (m_briefingScreenPrefab == null) m_briefingScreenPrefab = Resources.Load("Prefabs/UI/MissionBrief") as GameObject;
		#endregion
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		LevelData.OnTuneablesLoaded += this.ReadTuneables;
	}

	protected override void OnDisable()
	{
		// Unsubscribing keeps a disabled object out of the static event's callbacks.
		LevelData.OnTuneablesLoaded -= this.ReadTuneables;
		base.OnDisable();
	}

	/// <summary>
	/// A missing key keeps the previous value rather than resetting it.
	/// </summary>
	private void ReadTuneables(LevelData levelData)
	{
		if (levelData)
		{
			int tuneableValue;
			if (levelData.TryGetValue("level/MinPlayers", out tuneableValue))
			{
				m_minPlayersAllowed = tuneableValue;
			}
		
			if (levelData.TryGetValue("level/MaxPlayers", out tuneableValue))
			{
				m_maxPlayersAllowed = tuneableValue;
			}
		}
	}
	#endregion

	#region Player creation
	/// <summary>
	/// Only the master client or an offline game acts on this. If UserManager refuses the request,
	/// nothing is broadcast. NetTargets.All includes the sender. netViewID is sent as a short, so
	/// it must lie between -32768 and 32767 to arrive intact.
	/// </summary>
	[PunRPC]
	public void RPC_RequestCreatePlayer(byte deviceTypeByte, int ownerID, byte[] npID, byte chosenModel)
	{
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			UserManager.PlayerNumber playerNumber;
			int netViewID; 
			if (m_userManager!=null && m_userManager.RequestCreatePlayer(ownerID, npID, out playerNumber, out netViewID, chosenModel))
			{
				if (m_netView!=null)
				{
					DebugHelpers.LogFormat( DebugHelpers.LogGroup.PlayerCreate, "RPC_RequestCreatePlayer m_netView.netViewID = {0}, m_netView.isMine = {1}, playerNumber = {2}, deviceType = {3}, ownerID = {4}, netViewID = {5}", m_netView.netViewID, m_netView.isMine.ToString(), playerNumber, deviceTypeByte, ownerID, netViewID);
					m_netView.RPC( "RPC_CreatePlayer", NetTargets.All, (byte)playerNumber, deviceTypeByte, ownerID, npID, (short)netViewID, chosenModel);
				}
				else
				{
					Debug.LogErrorFormat( this, "RPC_RequestCreatePlayer : NetView component missing from {0}", gameObject.name);
				}
			}
		}
	}

	/// <summary>
	/// Runs on every client. The callback reports the new player only while the CreatePlayers phase
	/// object is current; players spawned in other phases are not reported.
	/// </summary>
	[PunRPC]
	public void RPC_CreatePlayer(byte playerNumberAsByte, byte deviceTypeByte, int ownerID, byte[] npID, short netViewID, byte chosenModel)
	{
		UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber) playerNumberAsByte;
		DebugHelpers.LogFormat( DebugHelpers.LogGroup.PlayerCreate, "RPC_CreatePlayer m_netView.netViewID = {0}, m_netView.isMine = {1}, playerIndex = {2}, deviceType = {3}, ownerID = {4}, netViewID = {5} Model={6}", 
		                       m_netView.netViewID, m_netView.isMine.ToString(), playerNumber, deviceTypeByte, ownerID, netViewID,chosenModel);

		CreatePlayer((UserManager.Player player) =>
		             {
			var gameLogicCreatePlayersPhase = m_gameLogicPhase as GameLogicCreatePlayersPhase;
			if (gameLogicCreatePlayersPhase != null)
			{
				gameLogicCreatePlayersPhase.PlayerCreated(player);
			}
		} 
			, playerNumber, PlayerControls.SafeDeviceTypeFromInt(deviceTypeByte), ownerID, npID, netViewID, chosenModel);
	}

	/// <summary>
	/// Uses the first PlayerSpawner found in the scene and hands it the callback to run once the
	/// player exists.
	/// </summary>
	public void CreatePlayer(PlayerSpawner.CreatePlayerDelegate createPlayerDelegate, UserManager.PlayerNumber playerNumber, PlayerControls.DeviceType deviceType, int ownerID, byte[] npID, int netViewID, int chosenModel)
	{
		PlayerSpawner playerSpawner = FindObjectOfType<PlayerSpawner>();
		playerSpawner.CreatePlayer(createPlayerDelegate, playerNumber, deviceType, ownerID, npID, netViewID, chosenModel);
	}

	#endregion

	protected override void OnDestroy()
	{
		// Only the live instance cleans up; a duplicate leaves its players, phase and lookups alone.
		if (m_instance==this)
		{
			m_instance=null;
			CleanUp();
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Destroys players through UserManager. It drops the phase object without calling ExitPhase
	/// and resets the phase to Invalid without notifying IPhaseState listeners. It then clears the
	/// kill-streak tracker and the subsystem lookups.
	/// </summary>
	public void CleanUp()
	{
		if (m_userManager!=null)
		{
			m_userManager.DestroyPlayers();
			m_userManager = null;
		}

		if (m_gameLogicPhase!=null)
		{
			m_gameLogicPhase=null;
		}
		m_gameplayPhase=Phase.Invalid;

		if (m_undamagedKillStreakTracker!=null)
		{
			m_undamagedKillStreakTracker.CleanUp();
			m_undamagedKillStreakTracker=null;
		}

		AIDirector.OnDestroy();
		AIWaveManager.OnDestroy();
		GameTime.OnDestroy();
		JobsSystem.OnDestroy();
		LastKnownPositionManager.OnDestroy();
		SearchOverlord.OnDestroy();
		VOManager.OnDestroy();
		WaypointManager.OnDestroy();
		ObjectSpawner.OnDestroy();
	}

	#region Actual Gameplay Functions

	/// <summary>
	/// A pending phase is applied before the phase update, so a newly entered phase gets its first
	/// Update in the same tick.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();

		if (m_deferredGameplayPhase.HasValue)
		{
			ChangeGameplayPhase(m_deferredGameplayPhase.Value);
			m_deferredGameplayPhase=null;
		}

		if (m_gameLogicPhase != null) 
		{
			m_gameLogicPhase.Update();
		}
	}
	#endregion


	#region Delegate methods
	/// <summary>
	/// Called when a Commander exits the Planning Scene
	/// </summary>
	internal void OnPlanningQuit()
	{

	}

	internal void OnPlanningExecute()
	{
	}

	/// <summary>
	/// Does nothing outside the Execution phase.
	/// </summary>
	internal void CancelExitSafehouseCountdown()
	{
		GameLogicExecutionPhase executionPhase=m_gameLogicPhase as GameLogicExecutionPhase;
		if (executionPhase!=null)
		{
			executionPhase.CancelExitSafehouseCountdown();
		}
	}

	#endregion

	#region Statics
	/// <summary>
	/// The phase state is static, so GameplayPhase can be read and set without an instance; it
	/// persists until CleanUp resets it.
	/// </summary>
	static private GameLogic m_instance = null; 
	static private GameLogicPhase m_gameLogicPhase = null;
	static private Phase m_gameplayPhase = Phase.Invalid;

	/// <summary>
	/// Null means no change is pending; DUOUpdate applies a pending change and then clears it.
	/// </summary>
	static private Phase? m_deferredGameplayPhase = null;

	[HideInInspector]
	static public GameObject m_ResultsScreenPrefab = null;
	[HideInInspector]
	static public GameObject m_ResultsScreenCOOPPrefab = null;

	[HideInInspector]
	static public GameObject m_briefingScreenPrefab = null;

	#endregion
}
