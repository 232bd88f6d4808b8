using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Awake registers the first instance as the singleton; a later instance logs an error and leaves
/// m_instance on the first, so Instance keeps returning the first one until it is destroyed.
/// </summary>
public class UserManager : MonoBehaviour, IOnGUIUnderling
{
	#region public interface

	/// <summary>
	/// Loops over m_netIDMapping run to this bound, but PlayerNumbers.Count sizes that array, so
	/// the two must stay equal or the loops index past the end or miss slots.
	/// </summary>
	public const int MaxNumPlayers = 4;
	public const int MaxNumOnlinePlayers = 2;

	public int NumMaxPlayers { get { return MaxNumPlayers; } }
	public int NumMaxOnlinePlayers { get { return MaxNumOnlinePlayers; } }

	public HUDGlobal HUDGlobal { get; private set; }
	/// <summary>
	/// Holds the last value passed to EnableHud; Awake passes false.
	/// </summary>
	public bool HUDEnabled { get; private set; }

	/// <summary>
	/// The non-negative values double as indices into m_netIDMapping (P1 is 0, P4 is 3), so Invalid
	/// (-1) fails every `&gt;= 0` range check in this class.
	/// </summary>
	public enum PlayerNumber
	{
		Invalid = -1,
		P1,
		P2,
		P3,
		P4,
	}
	/// <summary>
	/// Valid numbers in index order. Its Count sizes m_netIDMapping, and it is the line count
	/// PlayerLeaveDuringLoading requires before republishing.
	/// </summary>
	public static List<PlayerNumber> PlayerNumbers = new List<PlayerNumber> { PlayerNumber.P1, PlayerNumber.P2, PlayerNumber.P3, PlayerNumber.P4 };

	/// <summary>
	/// Compares the enum values directly and hashes each to its underlying int, so P1 hashes to 0
	/// and Invalid to -1.
	/// </summary>
	public class PlayerNumberEqualityComparer : System.Collections.Generic.IEqualityComparer<PlayerNumber>
	{
		/// <summary>
		/// Built on first read and reused afterwards; the comparer keeps no state, so any instance
		/// behaves the same.
		/// </summary>
		public static PlayerNumberEqualityComparer Default
		{
			get
			{
				if (defaultInstance == null)
				{
					defaultInstance = new PlayerNumberEqualityComparer();
				}
				return defaultInstance;
			}
		}
		private static PlayerNumberEqualityComparer defaultInstance;

		public bool Equals(PlayerNumber x, PlayerNumber y)
		{
			return x == y;
		}
		public int GetHashCode(PlayerNumber obj)
		{
			return (int)obj;
		}
	}

	/// <summary>
	/// Bundles one spawned player's objects. The constructor looks up every component once, so the
	/// properties are the references found at that moment and are not refreshed if components
	/// change later.
	/// </summary>
	public class Player
	{
		/// <summary>
		/// Each lookup runs only when its object is non-null, so a null player or camera object
		/// leaves the matching properties null rather than throwing.
		/// </summary>
		public Player(PlayerNumber playerNumber, GameObject player, GameObject camera, HUDIndividual hud)
		{
			PlayerNumber = playerNumber;

			PlayerGO = player;
			if (PlayerGO != null)
			{
				PlayerClassStats = PlayerGO.GetComponent<PlayerClassStats>();

				Inventory = PlayerGO.GetComponent<PlayerInventory>();
				PlayerControls = PlayerGO.GetComponent<PlayerControls>();
				PlayerControl = PlayerGO.GetComponent<PlayerControl>();
				PlayerStats = PlayerGO.GetComponent<PlayerStats>();
				Collider = PlayerGO.GetComponent<Collider>();

				var nv = PlayerGO.GetComponent<NetView>(); // don't use netView as it cacheds and NetworkView.Find for reattaching isn't effecient
				NetView = nv;

				Health = PlayerGO.GetComponent<Health>();

				NetPlayerNameDisplay = PlayerGO.GetComponent<NetPlayerNameDisplay>();
			}

			CameraGO = camera;
			if (CameraGO != null)
			{
				// The camera clone is still inactive when this runs (CreatePlayer activates it
				// only after building the Player), so the search must include inactive objects or
				// it would find nothing; the first match is used.
				const bool includeInactive = true;
				var cameras = CameraGO.GetComponentsInChildren<Camera>(includeInactive);
				if (cameras.Length > 0)
					Camera = cameras[0];
				var cbs = CameraGO.GetComponentsInChildren<CameraBehaviour>(includeInactive);
				if (cbs.Length > 0)
					cameraBehaviour = cbs[0];
			}

			Hud = hud;
		}

		public GameObject PlayerGO { get; private set; }
		public PlayerControls PlayerControls { get; private set; }	// Maybe should be LocIC class
		public PlayerInventory Inventory { get; private set; }
		public PlayerControl PlayerControl { get; private set; }	// Maybe should be LocIC class too
		public PlayerStats PlayerStats { get; private set; }
		/// <summary>
		/// The same reference as PlayerControl, seen through its MovingEntity type.
		/// </summary>
		public MovingEntity MovingEntity { get { return PlayerControl; } }
		
		public GameObject CameraGO { get; protected set; }
		public CameraBehaviour cameraBehaviour { get; protected set; }
		public Camera Camera { get; protected set; }
		public HUDIndividual Hud { get; protected set; }
		public NetView NetView { get; protected set; }
		public Collider Collider { get; protected set; }
		public PlayerClassStats PlayerClassStats { get; protected set; }
		public Health Health { get; protected set; }
		public PlayerNumber PlayerNumber { get; protected set; }
		public NetPlayerNameDisplay NetPlayerNameDisplay { get; protected set; }

		/// <summary>
		/// Notifies UI_SafeHouseDecorator first, while the objects still exist, then destroys the
		/// player, camera and HUD objects. It does not remove this Player from m_players;
		/// NetworkDestroyPlayer and DestroyPlayers do that after calling it.
		/// </summary>
		public void Destroy()
		{
			UI_SafeHouseDecorator.PlayerLeft(this);

			// Need to destroy cleanly
			if (PlayerGO != null)
				UnityEngine.Object.Destroy(PlayerGO);
			UnityEngine.Object.Destroy(CameraGO);
			if (Hud != null)
				UnityEngine.Object.Destroy(Hud.gameObject);
		}

		/// <summary>
		/// Falls back to -1 without a NetView, the same value NetIDMapping uses for an empty slot.
		/// </summary>
		public int PlayerNetViewID				{ get { return NetView != null ? NetView.netViewID : -1; } }
		public int PlayerOwnerActorNr			{ get { return NetView != null ? NetView.OwnerActorNr : -1; } }
		/// <summary>
		/// Without a NetView a player never counts as local. With one, a ClientActorNr of -1 makes
		/// every player local; otherwise only players owned by this client's actor number are
		/// local.
		/// </summary>
		public bool IsLocal						{ get { if (NetView) { int clientActorNr = NetManager.ClientActorNr; return clientActorNr == -1 || NetView.OwnerActorNr == clientActorNr; } return false; } }
		/// <summary>
		/// Reads and writes go straight through to the NetView; without one the getter returns an
		/// empty string and the setter drops the value.
		/// </summary>
		public string ownerName					{ get { return NetView ? NetView.ownerName : string.Empty; } set { if (NetView) NetView.ownerName = value; } }
		public bool isOfficiallyVerified		{ get; set; }

		public override string ToString()
		{
			return string.Format("UserManager.Player: {0}", PlayerGO != null ? PlayerGO.name : "NULL");
		}

		/// <summary>
		/// Loads the first post-processing config under the camera (inactive children included),
		/// then, when both objects exist, hands the camera to the first RenderToTexture found under
		/// the player. CreatePlayer calls this after activating both objects.
		/// </summary>
		internal void WarmUpCamera()
		{
			if (CameraGO)
			{
				CameraPostProConfig cameraPostProConfig = CameraGO.GetComponentsInChildren<CameraPostProConfig>(true).FirstOrDefault();
				if (cameraPostProConfig != null)
				{
					cameraPostProConfig.LoadConfig();
				}
			}
			if(PlayerGO && Camera)
			{
				RenderToTexture rtt = PlayerGO.GetComponentInChildren<RenderToTexture>();
				if (rtt != null)
				{
					rtt.WarmUpCamera(Camera);
				}
			}
		}
	}

	/// <summary>
	/// Converts a NetIDMapping to and from one comma-separated line of seven fields: player number,
	/// device type, owner ID, Base64 NpID (empty when null), net view ID, chosen model and 1 or 0
	/// for disconnected. For example, slot P2 with device 3, owner 5, no NpID, view 1002, model 1
	/// and not disconnected becomes "1, 3, 5, , 1002, 1, 0". The GameObject is not part of the
	/// text.
	/// </summary>
	public class NetIDMappingConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof (string))
			{
				return true;
			}
			return base.CanConvertFrom (context, sourceType);
		}
		/// <summary>
		/// Splitting on commas leaves a leading space on each field, which int.Parse's default
		/// style accepts. Fewer than seven fields raise IndexOutOfRangeException and non-numeric
		/// fields raise FormatException; both reach the caller. The enum casts are not
		/// range-checked, and the GameObject always comes back null.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				var code = ((string)value).Split (new [] {','});
				var npid = string.IsNullOrWhiteSpace(code[3]) ? null : Convert.FromBase64String (code[3]);
				return new NetIDMapping ((PlayerNumber)(int.Parse (code [0])),
										(PlayerControls.DeviceType)(int.Parse (code [1])),
										(int.Parse (code [2])),
										npid,
										(int.Parse (code [4])),
										(int.Parse (code [5])),
										(int.Parse (code [6])) == 1, null);
			}
			return base.ConvertFrom (context, culture, value);
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof (string))
			{
				NetIDMapping mapping = value as NetIDMapping;
				return string.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}", (int)mapping.PlayerNumber, (int)mapping.DeviceType, mapping.OwnerID, mapping.NpID == null ? string.Empty : Convert.ToBase64String(mapping.NpID), mapping.NetViewID, mapping.ChosenModel, mapping.Disconnected ? 1 : 0);
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
	/// <summary>
	/// This attribute is what makes TypeDescriptor.GetConverter return NetIDMappingConverter, which
	/// NetIdMapping and PlayerLeaveDuringLoading use to read and write the table text.
	/// </summary>
	[TypeConverter(typeof(NetIDMappingConverter))]
	public class NetIDMapping
	{
		public NetIDMapping(PlayerNumber playerNumber, PlayerControls.DeviceType deviceType, int ownerID, byte[] npID, int viewID, int chosenModel, bool disconnected, GameObject gameObject)
		{
			PlayerNumber = playerNumber;
			DeviceType = deviceType;
			OwnerID = ownerID;
			NpID = npID;
			NetViewID = viewID;
			ChosenModel = chosenModel;
			Disconnected = disconnected;
			GameObject = gameObject;
		}
		/// <summary>
		/// Starts as an empty slot through Clear. ChosenModel is not touched by Clear, so it stays
		/// 0 here but keeps its old value when an existing entry is cleared.
		/// </summary>
		public NetIDMapping()
		{
			Clear ();
		}
		/// <summary>
		/// A value of -1 marks a slot as empty: GetNetIDMapping, GetFirstEmptyPlayerSlot and
		/// GetNumPlayersSelected all test for it.
		/// </summary>
		public int NetViewID { get; set; }
		/// <summary>
		/// Compared with NetManager.ClientActorNr in LocalDeviceType and with the clientID in
		/// OnClientDisconnected; -1 when the slot is empty.
		/// </summary>
		public int OwnerID { get; set; }
		public PlayerControls.DeviceType DeviceType { get; set; }
		public int ChosenModel { get; set; }

		/// <summary>
		/// Exists only locally; entries parsed from the room text have it null, so
		/// EnforceNetworkControllerMappings cannot match them to a player.
		/// </summary>
		public GameObject GameObject { get; set; }
		public PlayerNumber PlayerNumber { get; set; }
		/// <summary>
		/// Set by SetNetIDMappingDisconnected and PlayerLeaveDuringLoading, and reset only by Clear
		/// or by replacing the entry; CullDisconnectedNetIdIDMappings empties slots that carry it.
		/// </summary>
		public bool Disconnected { get; set; }

		public byte[] NpID { get; set; }

		//----------------------------------------------------------------------------------------------------
		public PlayerControls.DeviceType LocalDeviceType
		{
			// Reports the stored device only for slots this client owns, or for any slot when
			// offline, and Unset otherwise. With ClientActorNr 2, a slot owned by 3 reports Unset
			// whatever DeviceType holds, so remote slots never match a local device lookup.
			get
			{
				if (NetManager.offlineMode || NetManager.ClientActorNr == OwnerID)
				{
					return DeviceType;
				}
				return PlayerControls.DeviceType.Unset;
			}
		}
		/// <summary>
		/// Resets the slot in place, so PlayerNumber becomes Invalid and NetViewID -1, which lets
		/// GetFirstEmptyPlayerSlot hand the slot out again.
		/// </summary>
		internal void Clear()
		{
			PlayerNumber = PlayerNumber.Invalid;
			DeviceType = PlayerControls.DeviceType.Unset;
			OwnerID = -1;
			NpID = null;
			NetViewID = -1;
			GameObject = null;
			Disconnected = false;
		}
	}

	// used to construct get a pooled object of type 'PlayerEnumerable'
	// e.g. 
	// int numPlayers = 0;
	// foreach (var player in UserManager.Instance.GetPlayerEnumerable(UserManager.PlayerKind.Local)) 
	// {
	//	 ++numPlayers;
	// }
	public class PlayerEnumerable : PooledObject<PlayerEnumerable>, IEnumerable, IEnumerable<UserManager.Player>
	{
		/// <summary>
		/// A pooled cursor over the array given to Construct, skipping players whose locality does
		/// not match the requested kind; IsLocal is evaluated at each step. It keeps that array
		/// instance, so if m_players is replaced (Array.Resize in DestroyPlayers swaps in a new
		/// array) it goes on walking the old one.
		/// </summary>
		public class PlayerEnumerator : PooledObject<PlayerEnumerator>, IEnumerator, IEnumerator<UserManager.Player>, IDisposable
		{
			private UserManager.PlayerKind	playerKind;
			private UserManager.Player[]	m_players;
			private Player					m_current;
			private int						m_currentIndex = -1;
			/// <summary>
			/// Stays -1 until Construct, and MoveNext returns false while this is 0 or less, so an
			/// unconstructed or empty enumerator yields nothing.
			/// </summary>
			private int						m_length = -1; // store in case it becomes constant

			object IEnumerator.Current { get { return m_current; } }
			UserManager.Player IEnumerator<UserManager.Player>.Current { get { return m_current; } }
			
			/// <summary>
			/// Advances until a player matches. With kind Local and players [remote, local], index
			/// 0 is skipped and index 1 is returned. Once past the end the index stays there, so
			/// further calls return false; after a false result Current still holds the last player
			/// examined, not null.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				bool ret = false;
				if (m_length > 0)
					while (++m_currentIndex < m_length)
					{
						m_current = m_players[m_currentIndex];
						if (playerKind == PlayerKind.Any ||
							(m_current.IsLocal && (playerKind & PlayerKind.Local) == PlayerKind.Local) ||
							(!m_current.IsLocal && (playerKind & PlayerKind.Remote) == PlayerKind.Remote))
						{
							ret = true;
							break;
						}
					}
				return ret;
			}
			
			/// <summary>
			/// Rewinds to before the first element without changing the kind or the array.
			/// </summary>
			void IEnumerator.Reset()
			{
				m_currentIndex = -1;
				m_current = null;
			}


			/// <summary>
			/// Resets every cursor field so an instance reused from the pool starts fresh; a null
			/// array throws at players.Length.
			/// </summary>
			public PlayerEnumerator Construct(PlayerKind playerKind, Player[] players)
			{
				this.playerKind = playerKind;
				m_players = players;
				m_length = players.Length;
				m_currentIndex = -1;
				m_current = null;
				return this;
			}
		}
		
		/// <summary>
		/// Both GetEnumerator methods return this one instance rather than a fresh enumerator, so
		/// each Construct supports a single pass.
		/// </summary>
		private PlayerEnumerator m_playerEnumerator;


		IEnumerator<UserManager.Player>		IEnumerable<UserManager.Player>.GetEnumerator() { return m_playerEnumerator; }
		IEnumerator IEnumerable.GetEnumerator() { return m_playerEnumerator; }

		/// <summary>
		/// Takes a pooled enumerator and primes it with the kind and array.
		/// </summary>
		public PlayerEnumerable Construct(PlayerKind playerKind, Player[] players)
		{
			m_playerEnumerator = PlayerEnumerator.GetInstance().Construct(playerKind, players);
			return this;
		}
	}

	/// <summary>
	/// Any is Local | Remote (3). Callers test Any by equality first and then test each bit, so a
	/// value of 0 matches no player and counts as zero.
	/// </summary>
	[Flags]
	public enum PlayerKind
	{
		Local = 1,
		Remote = 2,
		Any = Local | Remote
	}
	#endregion

	/// <summary>
	/// The order of steps matters. The mapping slots are created before anything reads them. The
	/// prefabs are deactivated so their clones start inactive, and their components do not wake
	/// until CreatePlayer activates them after wiring. EnableHud runs last because it uses
	/// HUDGlobal, which CreateHeirarchyGroups sets; m_players is still empty here, so only the
	/// global HUD is affected.
	/// </summary>
	void Awake ()
	{
		if (m_instance != null)
		{
			Debug.LogError("More than one UserManager instance has been created, it expects to be a singleton.", this);
			// The duplicate returns before touching shared state, so m_instance keeps pointing at
			// the first instance.
			return;
		}

		m_instance = this;

		// Setup net 
		ResetNetIDMapping();

		// Load Player Prefab
		m_playerPrefab = Resources.Load(m_playerPreFabName) as GameObject;
		Debug.Assert(m_playerPrefab != null);

		m_menuPlayerPrefab = Resources.Load(m_menuPlayerPrefabName) as GameObject;
		Debug.Assert(m_menuPlayerPrefab != null);

		// Load Camera Prefab
		m_gameCameraPrefab = Resources.Load("Prefabs/Cameras/GameCamera") as GameObject;
		Debug.Assert(m_gameCameraPrefab != null);

		// Load HUD Prefab
		m_individualHUDPrefab = Resources.Load("Prefabs/UI/HUDIndividual") as GameObject;
		Debug.Assert(m_individualHUDPrefab != null);

		// Ensure disabled
		m_playerPrefab.SetActive(false);
		m_menuPlayerPrefab.SetActive(false);
		m_gameCameraPrefab.SetActive(false);

		// Setup Heirarchy
		CreateHeirarchyGroups();

		// Set HUD to be toggled off
		EnableHud(false);
	}

	/// <summary>
	/// Until Start runs both references are null. CreatePlayer calls SetPlayerModel on
	/// m_planDetails directly, so players must not be created before Start has run and
	/// PersistentScripts has supplied a PlanDetails.
	/// </summary>
	public void Start()
	{
		m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
		m_levelData = (LevelData)PersistentScripts.LevelData;
	}

	/// <summary>
	/// Pairs with the unregister in OnDisable, so this object is registered with OnGUIOverlord only
	/// while enabled.
	/// </summary>
	void OnEnable () 
	{
		OnGUIOverlord.RegisterOnGUIUnderling(this);
	}
	
	void OnDisable () 
	{
		OnGUIOverlord.UnRegisterOnGUIUnderling(this);
	}

	/// <summary>
	/// Clears the static only when it points to this object, so destroying a rejected duplicate
	/// leaves the real instance registered.
	/// </summary>
	public void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	/// <summary>
	/// Each group is created only if it is missing and is marked DontDestroyOnLoad, so it survives
	/// scene loads. Cameras are parented under m_gameCamerasGroup and every HUD under m_HUDGroup.
	/// Each Instantiate here is wrapped by a SetNextName and ValidateNameUsed pair, as all
	/// creations in this class are.
	/// </summary>
	private void CreateHeirarchyGroups()
	{
		if (m_gameCamerasGroup == null)
		{
			m_gameCamerasGroup = new GameObject("GameCameras");
			DontDestroyOnLoad(m_gameCamerasGroup);
		}

		if (m_HUDGroup == null)
		{
			m_HUDGroup = new GameObject("HUD");

			if (m_HUDGroup != null)
			{
				DeterministicUpdateObjectData.SetNextName("HUD_Global");
				GameObject globalHUDGO = Instantiate(Resources.Load("Prefabs/UI/HUDGlobal")) as GameObject; // don't need to store for now apart from disabling/enabling
				DeterministicUpdateObjectData.ValidateNameUsed();
				if (globalHUDGO != null)
				{
					// Passing false keeps the prefab's local position and scale under the new
					// parent instead of preserving its world placement.
					globalHUDGO.transform.SetParent(m_HUDGroup.transform, false);
					HUDGlobal = globalHUDGO.GetComponentInChildren<HUDGlobal>();
				}
		
				DontDestroyOnLoad(m_HUDGroup);
			}
		}

		// reparent as children of us, to put to front of hierarchy:
		if (m_PauseMenuRoot == null)
		{
			m_PauseMenuRoot = new GameObject("PauseMenu");

			// add the pause menu itself
			if( m_PauseMenuRoot != null)
			{
				DeterministicUpdateObjectData.SetNextName("PauseMenuCanvas");
				GameObject pauseMenuGO = Instantiate(Resources.Load("Prefabs/UI/PauseMenu")) as GameObject;
				DeterministicUpdateObjectData.ValidateNameUsed();
				if (pauseMenuGO)
				{
					pauseMenuGO.transform.SetParent(m_PauseMenuRoot.transform, false);
				}
			}
		
			DontDestroyOnLoad(m_PauseMenuRoot);
		}

	}

	/// <summary>
	/// A player's own HUD is shown only when the flag is on, the player is local and it is not
	/// spectating; for example, a remote player's HUD is hidden even when enabled is true. The
	/// global HUD simply follows the flag. Every player reached here must have a PlayerControl,
	/// because its spectator flag is read unconditionally.
	/// </summary>
	public void EnableHud(bool enabled)
	{
		HUDEnabled = enabled;
		var individualHUDEnabled = HUDEnabled && true;

		using (var playerEnumerator = GetPlayerEnumerator(PlayerKind.Any))
		{
			while (playerEnumerator.MoveNext())
			{
				var player = playerEnumerator.Current;
				if (player != null)
				{
					var hud = player.Hud;
					if (hud != null)
					{
						hud.HUDEnabled = individualHUDEnabled && player.IsLocal && !player.PlayerControl.SpectactorModeEnabled; 
					}
				}
			}	
		}

		// NOTE: Could make them HUDIndividual.HUDIndividualState enum
		var HUDGlobal = this.HUDGlobal;
		if (HUDGlobal && HUDGlobal.gameObject)
		{
			HUDGlobal.gameObject.SetActive(individualHUDEnabled);
		}
	}

	/// <summary>
	/// The spawn index is the number of players already in m_players, so with two created the third
	/// spawns at index 2. Van spawning uses the van spawn list; otherwise the main spawn point is
	/// used and, outside the safe house, the van doors are opened. When no spawn transform is found
	/// nothing is created and null is returned.
	/// </summary>
	private GameObject CreatePlayerPlayer(PlayerNumber playerNumber, int ownerID, int netViewID)
	{
		// Find player prefab's spawn point
		GameObject playerGO = null;
		Transform spawnTransform = null;

		SpawnPoint spawnPoint = SpawnPoint.Instance;
		if ((spawnPoint != null) && (spawnPoint.m_VanSpawn))	// Spawn by the van
		{
			spawnTransform = spawnPoint.GetVanSpawn(GetNumPlayers(PlayerKind.Any));
		}
		else	// else use main spawn point
		{
			spawnTransform = SpawnPoint.GetSpawnTransform(GetNumPlayers(PlayerKind.Any)); // number players created so far spawn in order

			// Open the van doors
			if (!Helpers.IsInSafeHouse())
			{
				VanTransitionController vanTransitionController = VanTransitionController.Instance;
				if (vanTransitionController != null)
				{
					vanTransitionController.TransitionDoors(VanTransitionController.DoorTransitionState.Open);
				}
			}
		}

		if (spawnTransform != null)
		{
			playerGO = Instantiate(m_playerPrefab, spawnTransform.position, spawnTransform.rotation);
			if (playerGO != null)
			{
				// Defaults to true, so a player object without a NetView is named Local.
				bool playerIsMine = true;

				var nv = playerGO.GetComponent<NetView>();
				if (nv != null)
				{
					nv.netViewID = netViewID;

					DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, playerGO, "UserManager.CreatePlayerPlayer - Created {0} with nv.netViewID = {1}, isMine = {2}, nv.CreatorActorNr = {3}, nv.OwnerActorNr = {4}", playerNumber.ToString(), nv.netViewID, playerIsMine.ToString(), nv.CreatorActorNr, nv.OwnerActorNr);

					// Transfer ownership
					nv.TransferOwnership(ownerID);
					// Read only after TransferOwnership so that the name and the log reflect the
					// new owner.
					playerIsMine = nv.isMine;

					DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, playerGO, "UserManager.CreatePlayerPlayer - Transfered {0} to nv.netViewID = {1}, isMine = {2}, nv.CreatorActorNr = {3}, nv.OwnerActorNr = {4}", playerNumber.ToString(), nv.netViewID, playerIsMine.ToString(), nv.CreatorActorNr, nv.OwnerActorNr);
				}

				// The suffix is 1-based; for example, P2 owned elsewhere becomes "Player2
				// [Remote]".
				SetupNewPlayer(playerGO, string.Format("Player{0} [{1}]", ((int)playerNumber)+1, playerIsMine ? "Local" : "Remote"));
			}
		}
		else
		{
			// Might cause crash, but will at least make it's obvious
			Debug.LogError("Failed to get spawn point for player, not spawning");
		}

		return playerGO;
	}

	/// <summary>
	/// Names the new object and, when the spawn point uses the van spawn, flags the PlayerControl
	/// for van entry.
	/// </summary>
	private void SetupNewPlayer(GameObject player, string name)
	{
		if (player)
		{
			player.name = name;

			if (SpawnPoint.Instance != null)
			{
				PlayerControl pc = player.GetComponent<PlayerControl>();
				if (SpawnPoint.Instance.m_VanSpawn && pc != null)
				{
					pc.m_VanEntry = true;
				}
			}
		}
	}
	
	/// <summary>
	/// For each player, scans all four slots for the one whose stored GameObject is this player's
	/// object and copies that slot's device type to its PlayerControls. The cost is players × 4
	/// lookups, and players with no matching slot keep their current device.
	/// </summary>
	public void EnforceNetworkControllerMappings()
	{
		using (var playerEnumerator = GetPlayerEnumerator(PlayerKind.Any))
		{
			while (playerEnumerator.MoveNext())
			{
				var player = playerEnumerator.Current;
				if (player != null)
				{
					foreach (var playerNumber in PlayerNumbers)
					{
						PlayerControls.DeviceType deviceType;
						int ownerID;
						byte[] npID;
						int viewID;
						int chosenModel;
						GameObject go;
						bool disconnected;
						if (GetNetIDMapping(playerNumber, out deviceType, out ownerID, out npID, out viewID, out chosenModel, out go, out disconnected))
						{
							// Only slots written by CreatePlayer carry the player object; slots
							// reserved by RequestCreatePlayer or parsed from room text have it
							// null.
							if (player.PlayerGO == go)
							{
								if (!player.IsLocal)
								{
									// Remote players get Unset so that no local input device
									// drives them.
									deviceType = PlayerControls.DeviceType.Unset;
								}
                    
                                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkPlayers))
                                {
                                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkPlayers, "EnforceNetworkControllerMappings: SET : go: {0} PlayerNumber[{1}] deviceType[{2}]", go.ToString(), player.PlayerNumber, deviceType.ToString());
                                }

								if (player.PlayerControls != null)
								{
									player.PlayerControls.deviceType = deviceType;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The count is taken before this player is added, so the first camera is "GameCamera0" and the
	/// second "GameCamera1". The clone starts inactive because the prefab was deactivated in Awake,
	/// and it lives under the persistent cameras group.
	/// </summary>
	private GameObject CreatePlayerCamera(GameObject player)
	{
		// Create game camera + attach
		int numPlayers = GetNumPlayers(PlayerKind.Any);
		GameObject playerCameraGO = Instantiate(m_gameCameraPrefab);
		playerCameraGO.name = "GameCamera" + numPlayers;	// Needed so AICommunicator can find player object without depending on things
		playerCameraGO.transform.parent = m_gameCamerasGroup.transform;

		// Setup LPPV per player:
		var cbs = playerCameraGO.GetComponentsInChildren<CameraBehaviour>(true);
		if (cbs.Length > 0)
		{
			var cb = cbs[0];

			// The light probe proxy object gets the same index suffix as the camera and is handed
			// to its first CameraBehaviour; it is created only when LevelData enables LPPV and the
			// camera has a CameraBehaviour.
			if (LevelData.LPPVEnabled)
			{
				var lppvObj = new GameObject("GameCameraLPPV" + numPlayers);
				var lppv = lppvObj.AddComponent<LightProbeProxyVolume>();
				cb.SetLightProbeProxyVolume(lppv);
			}
		}

		return playerCameraGO;
	}

	/// <summary>
	/// Returns null when the prefab is missing or the clone has no HUDIndividual; Player accepts a
	/// null Hud, and every reader in this class checks for it.
	/// </summary>
	private HUDIndividual CreatePlayerHud(PlayerNumber playerNumber)
	{
		HUDIndividual hudIndividual = null;

		// Create player HUD + attach	every plansubset, so need to use a pre-fab
		if (m_individualHUDPrefab != null)
		{
			DeterministicUpdateObjectData.SetNextName("HUD_Individual_" + playerNumber.ToString());
			GameObject playerHUDGO = Instantiate(m_individualHUDPrefab);
			DeterministicUpdateObjectData.ValidateNameUsed();
			if (playerHUDGO != null)
			{
				playerHUDGO.transform.SetParent(m_HUDGroup.transform, false);
				hudIndividual = playerHUDGO.GetComponent<HUDIndividual>();
			}
		}

		return hudIndividual;
	}

	// CoopNetworkManager 
	internal void OnClientDisconnected(int clientID)
	{
		// Slots are matched by OwnerID, so a client owning two slots has both processed in one
		// call.
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetClientDisconnect))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetClientDisconnect, "OnClientDisconnected: clientID = {0}", clientID);
		}

		// destroy any players' assigned to the client ID, in the safehouse we can remove the player straight away,
		// once we are inside the level we don't want to remove the player straight away as it messes up LocIC
		List<int> playerNetIdsToDestroy = new List<int>(MaxNumPlayers);
		for (int i = 0; i < NumMaxPlayers; ++i)
		{
			if (m_netIDMapping[i].OwnerID == clientID)
			{
				// Fails silently because a slot reserved by RequestCreatePlayer may not have a
				// spawned player yet.
				Player player = GetPlayer(m_netIDMapping[i].PlayerNumber, true);
				
				// In the safe house players are removed outright once the loop ends; elsewhere the
				// object stays, PlayerLeave takes it out of play and the slot is only flagged, to
				// be culled later.
				if (Helpers.IsInSafeHouse())
				{
					playerNetIdsToDestroy.Add(m_netIDMapping[i].NetViewID);
				}
				else
				{
					if (player != null)
					{
						PlayerLeave(player);
					}
					SetNetIDMappingDisconnected(i);
				}

				if (m_planDetails != null && player != null)
				{
					m_planDetails.ResetToVanillaValues(player.PlayerNumber);
				}				
			}
		}

		// if there are any in the list, there were players to destroy
		if (playerNetIdsToDestroy.Count > 0) 
		{
			foreach (var id in playerNetIdsToDestroy)
			{
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkPlayers))
                {
                    DebugHelpers.LogLineFile(DebugHelpers.LogNetGroup.NetworkPlayers);
                }

				// destroys the player, and removes it from the list of players and clears the netIDMapping
				NetworkDestroyPlayer(id);
			}
			// Only the master client republishes the table after the removals.
			if (NetManager.isMasterClient)
			{
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkPlayers))
                {
                    DebugHelpers.LogLineFile(DebugHelpers.LogNetGroup.NetworkPlayers);
                }

				RefreshNetIDMapping();
			}
		}
	}

	/// <summary>
	/// Called by a client who leaves in when we are in the van, or inside a coop level, called locally so it doesn't detect the player
	/// in security systems, and doesn't destroy the player object straight away so it doesn't mess up LocIC
	/// </summary>
	internal void COOPPlayerLeave(Player player)
	{
		// Unlike PlayerLeave, the player is neither killed nor flagged ClientDisconnected and plan
		// values are not reset; only the slot flag and the vision target change.
		if (player != null)
		{
			// Mark them as disconnected + easy to destroy when we get back in a safe living space

			// Important for leaving level in coop things to destroy the player if na back in the van
			MarkPlayerAsDisconnected(player);
			
			// Make them invisible til we back in a safe 
			MakeRemovedPlayerUndetectable(player);
		}
	}

	// Use command to invoke on remote client, to do things locally before the net connection dies
	private void MakeRemovedPlayerUndetectable(Player player)
	{
		// The VisionSenseTarget component is only disabled; nothing in this class enables it
		// again.
		var playerControls = player.PlayerControl;
		if (playerControls != null && playerControls.VisionSenseTarget != null)
		{
			// Make them "invisible" to LOS checks so they lose detection
			playerControls.VisionSenseTarget.enabled = false;
		}
	}

	// Called remotely on server
	internal void PlayerLeave(Player player)
	{
		// Destroy our local representation of 'player' to mimic them disappearing
		if (player != null)
		{
			// Runs in a fixed order: flag the client as disconnected, hide the player from vision
			// checks, kill it through Suicide, flag its slot (which also publishes the table when
			// hosting), and reset its plan values.
			PlayerControl playerControls = player.PlayerControl;
			if (playerControls != null)
			{
				// mark client disconnected
				playerControls.ClientDisconnected = true;
			}

			// Make them invisible to other clients locally temporarily (the PlayerControl still exists on those clients)
			MakeRemovedPlayerUndetectable(player);

			// Kill them quietly to remove other issues clearing quests etc
			Health health = player.Health;
			if (health != null)
			{
				health.Suicide();
			}

			// Need to cull them from the netIDMapping eventually
			MarkPlayerAsDisconnected(player);
			
			if (m_planDetails != null)
			{
				m_planDetails.ResetToVanillaValues(player.PlayerNumber);
			}

		}
	}

	/// <summary>
	/// Matches on each slot's stored PlayerNumber rather than on the index, and the first match
	/// wins; when no slot carries the number, for example after Clear set it to Invalid, nothing
	/// changes.
	/// </summary>
	private void MarkPlayerAsDisconnected(Player player)
	{
		// Find PlayerIndex in m_netIdMapping and set to disconnected.
		for (int i = 0; i < NumMaxPlayers; ++i)
		{
			if (m_netIDMapping[i].PlayerNumber == player.PlayerNumber)
			{
				SetNetIDMappingDisconnected(i);
				break;
			}
		}
	}

	/// <summary>
	/// An out-of-range index is ignored. The flag is always set locally, but it is published only
	/// by an offline or master peer outside scene loading and unloading. The published count is the
	/// length of m_players, which still includes the leaving player.
	/// </summary>
	public void SetNetIDMappingDisconnected(int playerIndex)
	{
		if (playerIndex >= 0 && playerIndex < MaxNumPlayers)
		{
			m_netIDMapping[playerIndex].Disconnected = true;
			// This same gate appears in RefreshNetIDMapping and SetNetIDMapping; a client, or any
			// call made during a load, changes only the local table.
			if (NetManager.offlineMode || (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient))
			{
				if (LevelData.levelLoadState != LevelData.LevelLoadState.LoadingScene && 
				    LevelData.levelLoadState != LevelData.LevelLoadState.LoadingData && 
				    LevelData.levelLoadState != LevelData.LevelLoadState.Unloading)
				{
					NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.NetIDMapping,   NetIdMapping.ToString());
					NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.RoomPlayerCount, GetNumPlayers(PlayerKind.Any));
				}
			}
		}
	}

	// after adding and removing players this might get out of sync, so call this in that scenario
	public void RefreshNetIDMapping()
	{
		// A change skipped by the gate during loading reaches the room only when this or another
		// publishing call runs later.
		if (NetManager.offlineMode || (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient))
		{
			if (LevelData.levelLoadState != LevelData.LevelLoadState.LoadingScene && 
			    LevelData.levelLoadState != LevelData.LevelLoadState.LoadingData && 
			    LevelData.levelLoadState != LevelData.LevelLoadState.Unloading)
			{
				NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.NetIDMapping, NetIdMapping.ToString());
				NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.RoomPlayerCount, GetNumPlayers(PlayerKind.Any));
			}
		}
	}

	/// <summary>
	/// Puts a new object in every slot, which also resets ChosenModel; ClearNetIDMapping below
	/// empties the existing objects in place and also clears the room manager's player list.
	/// </summary>
	public void ResetNetIDMapping()
	{
		for (int i = 0; i < MaxNumPlayers; ++i)
			m_netIDMapping[i] = new NetIDMapping();
	}
	public void ClearNetIDMapping()
	{
		for (int i = 0; i < MaxNumPlayers; ++i)
			m_netIDMapping[i].Clear();
		NetRoomManager.Instance.ClearNetPlayersInRoom();
	}
	/// <summary>
	/// With net mode enabled, returns the lowest slot whose net view is -1; for example, with slots
	/// 0 and 2 taken it returns P2 (index 1). Otherwise it returns the player count, so with two
	/// players it returns P3 without looking at the table. A full table gives Invalid, which
	/// RequestCreatePlayer rejects.
	/// </summary>
	private PlayerNumber GetFirstEmptyPlayerSlot()
	{
		if (NetManager.NetOfflineAndOnlineModeEnabled())
		{
			for (int i = 0; i < MaxNumPlayers; ++i)
			{
				if (m_netIDMapping[i].NetViewID == -1)
				{
					return (PlayerNumber)i;
				}
			}

			Debug.LogError("GetFirstEmptyPlayerSlot: No Free NetID slots");
			return PlayerNumber.Invalid;
		}
		else
		{
			return (PlayerNumber)GetNumPlayers(PlayerKind.Any);
		}
	}
	/// <summary>
	/// The getter writes one converter line per slot in index order, four lines in all.
	/// </summary>
	public string NetIdMapping
	{
		get
		{
			using (var writer = new StringWriter())
			{
				foreach (var mapping in m_netIDMapping)
				{
					writer.WriteLine(TypeDescriptor.GetConverter(mapping).ConvertToString(mapping));
				}
				return writer.ToString();
			}
		}
		set
		{
			// The snapshot copies only the array of references; parsing assigns new entries
			// instead of changing existing ones, so copying the snapshot back restores the exact
			// previous table.
			var current = (NetIDMapping[])m_netIDMapping.Clone();
			try
			{
				using (var reader = new StringReader(value))
				{
					int index = 0;
					var line = reader.ReadLine();
					while (!string.IsNullOrEmpty(line))
					{
						// Lines fill slots from index 0 until an empty line or the end. Two lines
						// replace slots 0 and 1 and leave 2 and 3 as they were; a fifth line
						// overflows the array, and that error is caught below.
						m_netIDMapping[index++] = (NetIDMapping)TypeDescriptor.GetConverter(typeof(NetIDMapping)).ConvertFromString(line);
						line = reader.ReadLine();
					}
				}
			}
			catch (Exception)
			{
				// Any parse or overflow error restores the previous table and rethrows to the
				// caller.
				current.CopyTo(m_netIDMapping, 0);
				throw;
			}
		}
	}
	/// <summary>
	/// Works on the text currently published in the room, not on m_netIDMapping. It marks every
	/// parsed entry whose LocalDeviceType equals deviceType as disconnected and writes the text
	/// back; the local table is not changed. It writes directly, without the load-state check used
	/// by the other publishing methods.
	/// </summary>
	public void PlayerLeaveDuringLoading(PlayerControls.DeviceType deviceType)
	{
		if (NetManager.offlineMode || (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient))
		{
			bool IncrementCounter = false;
			int index = 0;
			var mapping = new NetIDMapping[PlayerNumbers.Count];
			// A missing or empty property skips parsing, leaves the counter false and writes
			// nothing.
			var currentMapping = NetRoomGameView.Instance[NetRoomGameView.CustomProperty.NetIDMapping] as string;
			if (false == string.IsNullOrEmpty(currentMapping))
			{
				try
				{
					using (var reader = new StringReader(currentMapping))
					{
						var line = reader.ReadLine();
						while (!string.IsNullOrEmpty(line))
						{
							mapping[index] = (NetIDMapping)TypeDescriptor.GetConverter(typeof(NetIDMapping)).ConvertFromString(line);
							// Because LocalDeviceType gives Unset for slots owned elsewhere,
							// passing Unset marks those slots as well.
							if (mapping[index].LocalDeviceType == deviceType)
							{
								mapping[index].Disconnected = true;
								IncrementCounter = true;
							}
							index++;
							line = reader.ReadLine();
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException (e);
					IncrementCounter = false;
				}
			}

			// Republishes only when at least one entry matched and exactly PlayerNumbers.Count
			// lines (four) were parsed; a parse error logs, clears the flag and writes nothing.
			if (IncrementCounter == true && index == PlayerNumbers.Count)
			{
				using (var writer = new StringWriter())
				{
					foreach (var entry in mapping)
					{
						writer.WriteLine(TypeDescriptor.GetConverter(entry).ConvertToString(entry));
					}
					NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.NetIDMapping, writer.ToString());
				}
			}
		}
	}

	/// <summary>
	/// -1 is never searched for, since every empty slot carries it; a match returns the slot index
	/// as the player number.
	/// </summary>
	public  PlayerNumber GetPlayerNumberByNetViewID(int netViewID)
	{
		if (netViewID != -1)
		{
			for (int i = 0; i < MaxNumPlayers; ++i)
			{
				if (m_netIDMapping[i].NetViewID == netViewID)
					return (PlayerNumber)i;
			}
		}
		return PlayerNumber.Invalid;
	}
	public bool GetPlayerHasDisconnectedByNetViewID(int netViewID)
	{
		if (netViewID != -1)
		{
			for (int i = 0; i < MaxNumPlayers; ++i)
			{
				if (m_netIDMapping[i].NetViewID == netViewID)
				{
					return m_netIDMapping[i].Disconnected;
				}
			}
		}

		// An unknown or -1 ID logs an error and counts as disconnected.
		Debug.LogErrorFormat("Error: Didn't find player with netViewID {0} in UserManager.GetPlayerHasDisconnectedByNetViewID", netViewID);
		return true;
	}
	/// <summary>
	/// Out-of-range numbers, Invalid included, log an error and change nothing.
	/// </summary>
	private void SetNetIDMapping(PlayerNumber playerNumber, PlayerControls.DeviceType deviceType, int ownerID, byte[] npID, int netViewID, int chosenModel, GameObject go)  //..Sets the owner(client) and the player netID 
	{
		int playerIndex = (int)playerNumber;
		if (playerIndex >= 0 && playerIndex < MaxNumPlayers)
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "SetNetIDMapping: UPDATING - slot={0}, Controller={1}, ownerID={2}, netViewID= {3}:{4} Model={5}", playerIndex, deviceType, ownerID, m_netIDMapping[playerIndex], netViewID, m_netIDMapping[playerIndex].ChosenModel);
			// Replacing the entry also resets Disconnected to false.
			m_netIDMapping[playerIndex] = new NetIDMapping(playerNumber, deviceType, ownerID, npID, netViewID, chosenModel, false, go);

			if (NetManager.offlineMode || (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient))
			{
				if (LevelData.levelLoadState != LevelData.LevelLoadState.LoadingScene && 
				    LevelData.levelLoadState != LevelData.LevelLoadState.LoadingData && 
				    LevelData.levelLoadState != LevelData.LevelLoadState.Unloading)
				{
					NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.NetIDMapping,   NetIdMapping.ToString());
					NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.RoomPlayerCount, GetNumPlayers(PlayerKind.Any));
				}
			}
		}
		else
		{
			Debug.LogError("SetNetIDMapping: Invalid PlayerIndex =" + playerNumber);
		}
	}

	/// <summary>
	/// Every out value is first set to its empty default, so an out-of-range number returns those
	/// defaults and false.
	/// </summary>
	public bool GetNetIDMapping(PlayerNumber playerNumber, out PlayerControls.DeviceType deviceType, out int ownerID, out byte[] npID, out int netViewID, out int chosenModel, out GameObject go, out bool disconnected)
	{//..Returns the owner(client) and the player netID 
		deviceType = PlayerControls.DeviceType.Unset;
		ownerID = -1;
		netViewID = -1;
		chosenModel = 0;
		go = null;
		disconnected = false;
		npID = null;
		int playerIndex = (int)playerNumber;

		if (playerIndex >= 0 && playerIndex < MaxNumPlayers)
		{
			deviceType = m_netIDMapping[playerIndex].DeviceType;
			ownerID = m_netIDMapping[playerIndex].OwnerID;
			netViewID = m_netIDMapping[playerIndex].NetViewID;
			go = m_netIDMapping[playerIndex].GameObject;
			disconnected = m_netIDMapping [playerIndex].Disconnected;
			npID = m_netIDMapping[playerIndex].NpID;
			chosenModel = m_netIDMapping[playerIndex].ChosenModel;
		}

		// True means only that the slot holds a net view ID; a slot flagged Disconnected still
		// returns true.
		return (netViewID != -1);
	}

	/// <summary>
	/// Counts occupied slots by LocalDeviceType rather than by Player.IsLocal. For Local,
	/// wantRemote is true and wantLocal false, so only slots with a local device count; Remote does
	/// the reverse; Any counts both. With two occupied slots on this client and one owned
	/// elsewhere, Local gives 2, Remote 1 and Any 3.
	/// </summary>
	public int GetNumPlayersSelected(PlayerKind playerKind)
	{
		int ret = 0;
		for (int i = 0; i < MaxNumPlayers; ++i)
		{
			if (m_netIDMapping [i].NetViewID != -1)
			{
				// A slot owned by this client but still on device Unset counts as not local.
				bool local = m_netIDMapping[i].LocalDeviceType != PlayerControls.DeviceType.Unset;
				bool wantRemote = playerKind != PlayerKind.Remote;
				bool wantLocal = playerKind != PlayerKind.Local;

				if ((local && wantRemote)  || (!local && wantLocal))
					++ret;
			}
		}
		return ret;
	}

	// Upadtes the chosenModel in our NetIDMapping - always refreshes
	public void UpdateNetIDMappingChosenModel(PlayerNumber playerNumber, int newChosenModel)
	{
		// Find ownerID number from our NetIDMapping
		PlayerControls.DeviceType deviceType;
		int ownerID, viewId, viewId2;
		GameObject go;
		bool disconnected;
		byte[] npID;
		// Rewrites the slot through SetNetIDMapping with only the model changed, which also clears
		// its Disconnected flag; the following Refresh publishes the table again. An empty slot is
		// left alone.
		if (GetNetIDMapping(playerNumber, out deviceType, out ownerID, out npID, out viewId, out viewId2, out go, out disconnected))
		{
			SetNetIDMapping(playerNumber, deviceType, ownerID, npID, viewId, newChosenModel, go);
			RefreshNetIDMapping();
		}
	}
	/// <summary>
	/// Same pattern as the model update: viewId2 receives the current model and passes it back
	/// unchanged, while the device is replaced and Disconnected is cleared.
	/// </summary>
	public void UpdateNetIDMappingDeviceType(PlayerNumber playerNumber, PlayerControls.DeviceType deviceType)
	{
		// Find ownerID number from our NetIDMapping
		PlayerControls.DeviceType deviceType2;
		int ownerID, viewId, viewId2;
		GameObject go;
		bool disconnected;
		byte[] npID;
		if (GetNetIDMapping (playerNumber, out deviceType2, out ownerID, out npID, out viewId, out viewId2, out go, out disconnected))
		{
			SetNetIDMapping (playerNumber, deviceType, ownerID, npID, viewId, viewId2, go);
			RefreshNetIDMapping();
		}
	}
	// used to clear the entry as part of ClientLeave
	public void ReleaseNetIDMapping(int netViewID)
	{
		// The first slot holding the ID is reset through SetNetIDMapping, so the change is
		// published. Its PlayerNumber stays at the slot's own number rather than Invalid as Clear
		// would set. An ID of -1 matches the first empty slot.
		for (int i = 0; i < MaxNumPlayers; ++i)
		{
			if (m_netIDMapping[i].NetViewID == netViewID)
			{			
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkPlayers))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkPlayers, "ReleaseNetIDMapping: Released Player Index = slot = {0} netID = {1}", i, netViewID);
                }
				SetNetIDMapping ((PlayerNumber)i, PlayerControls.DeviceType.Unset, -1, null, -1, 0, null);
				return;
			}
		}
		
		Debug.LogError("ReleaseNetIDMapping: Failed to Find player netID = " + netViewID);
	}

	// the slot whose local device matches, or Invalid
	public PlayerNumber GetPlayerNumber(PlayerControls.DeviceType deviceType)
	{
		// The lowest index wins. Since slots owned elsewhere report Unset, asking for Unset can
		// return a remote or empty slot.
		PlayerNumber playerNumber = PlayerNumber.Invalid;
		for (int i = 0, n = MaxNumPlayers; i < n; ++i)
		{
			if (m_netIDMapping[i].LocalDeviceType == deviceType)
			{
				playerNumber = (PlayerNumber)i;
				break;
			}
		}
		return playerNumber;
	}

	/// <summary>
	/// Reserves a slot before any object exists. The slot is stored with device Unset and no
	/// GameObject but a real net view ID, so it already counts as taken; CreatePlayer later
	/// overwrites it with the device and object. When no slot is free it returns false with
	/// netViewID -1.
	/// </summary>
	public bool RequestCreatePlayer(int ownerID, byte[]npID, out PlayerNumber playerNumber, out int netViewID, int chosenModel)
	{
		bool ret = false;
		netViewID = -1;
		playerNumber = GetFirstEmptyPlayerSlot();
		int playerNumberInt = (int)playerNumber;
		if (playerNumberInt >= 0 && playerNumberInt < MaxNumPlayers)
		{
			// Each slot owns a fixed reserved net view ID, so slot 0 always gets
			// ReservedNetID.PlayerStart, slot 1 gets the next one, and so on.
			netViewID = NetConfig.GetReservedNetID(NetConfig.ReservedNetID.PlayerStart + playerNumberInt);

			SetNetIDMapping(playerNumber, PlayerControls.DeviceType.Unset, ownerID, npID, netViewID, chosenModel, null);

			ret = true;
		}

		return ret;
	}

	/// <summary>
	/// Creates in this order: plan model, HUD, player object, camera, the Player wrapper, then
	/// adding it to m_players and linking PlayerControl to it before anything is activated. Because
	/// the clones start inactive, their components wake only after that link exists. Camera
	/// warm-up, the slot write, device enforcement, camera depth, layers, split-screen layout and
	/// loadout follow, and the last step hides every HUD, earlier players' included.
	/// </summary>
	public Player CreatePlayer(PlayerNumber playerNumber, PlayerControls.DeviceType deviceType, int ownerID, byte[] npID, int netViewID, int chosenModel)
	{
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "CreatePlayer playerNumber = {0}, deviceType = {1}, ownerID = {2}, m_players.Length = {3} Model={4}", playerNumber, deviceType, ownerID, m_players.Length, chosenModel);

		// The cap counts spawned players, not table slots; with four already spawned the call logs
		// and returns null.
		if (GetNumPlayers(PlayerKind.Any) < MaxNumPlayers)
		{
			// Set Model
			m_planDetails.SetPlayerModel(playerNumber, (PlayerControl.CharacterMeshKing)chosenModel);

			// Create HUD
			HUDIndividual hudIndividual = CreatePlayerHud(playerNumber);

			// Create Hero
			GameObject playerGO = CreatePlayerPlayer(playerNumber, ownerID, netViewID);
			
			// Create player camera
			GameObject cameraGO = CreatePlayerCamera(playerGO);
			
			// Create player struct with references 
			Player newPlayer = new Player(playerNumber, playerGO, cameraGO, hudIndividual);
			// m_players keeps creation order, which split-screen assignment, GetLocalLeadPlayer
			// and the spawn index all rely on.
			Helpers.AddToArray(ref m_players, newPlayer);

			PlayerControl playerControl = newPlayer.PlayerControl;
			// The player prefab must carry a PlayerControl, because it is dereferenced here
			// without a check.
			playerControl.player = newPlayer;

			// Show HUD, Render Player, Show Camera
			cameraGO.SetActive(true);
			// The camera is activated before the player object.
			playerGO.SetActive(true);

			newPlayer.WarmUpCamera();
			
			if (NetManager.NetOfflineAndOnlineModeEnabled())
			{
				// Rewrites the slot reserved by RequestCreatePlayer, now with the player object.
				// EnforceNetworkControllerMappings below matches slots on that object, so this
				// must run first. Outside net mode no slot holds the object, and the player's
				// device is left as it is.
				SetNetIDMapping(playerNumber, deviceType, ownerID, npID, netViewID, chosenModel, playerGO);

				// set the owner name and set the player's local value
				if (newPlayer.IsLocal)
				{
					// SendMessage calls any set_IsPlayerLocal method on the player's components
					// with the locality flag; the name assigned here is replaced a few lines
					// later.
					newPlayer.ownerName = playerNumber.ToString() + "_loc";
					playerGO.SendMessage("set_IsPlayerLocal", true);
				}
				else
				{
					newPlayer.ownerName = playerNumber.ToString() + "_rem";
					playerGO.SendMessage("set_IsPlayerLocal", false);
				}

				// This is the owner name that remains: the NpID text, a hyphen and the enum name,
				// such as "<npid>-P2".
				newPlayer.ownerName = NetManager.NetNpIdToString(npID) + "-" + playerNumber.ToString();
				newPlayer.PlayerControl.SetNpID(npID);
			}

			EnforceNetworkControllerMappings();

			// Set Render Level
			Camera newCamera = newPlayer.Camera;
			if (newCamera != null)
			{
				// Lowers each new camera's depth by 0.1 × (count + 1), counting the new player:
				// the first player's camera drops by 0.2 and the second's by 0.3. Higher depth
				// draws on top, so earlier players' cameras cover later ones where they overlap.
				newCamera.depth -= 0.1f * (float)(m_players.Length + 1);
				LayerMaskHelpers.SetCameraCullingMaskToPlayerLayer(newPlayer.Camera, playerNumber);
			}

			// Setup layers for additional objects
			PlayerInventory inventory = newPlayer.Inventory;
			// Moves the inventory's OSD object and all its children onto the layer tied to this
			// player number, the same number used for the camera's culling mask above.
			if (inventory && inventory.OSD_Obj)
			{
				Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(inventory.OSD_Obj.transform, LayerMaskHelpers.GetPlayerLayer(playerNumber), true); // recursive to include all children
			}

			// The safe house forces the one-section layout; elsewhere -1 lets the layout follow
			// the number of local players.
			if (Helpers.IsInSafeHouse())
			{
				ApplySplitScreenLayout(1);
			}
			else
			{
				ApplySplitScreenLayout(-1); //all players
			}

			// set initial state:
			EnableHud(false);

			// Loadout is set up only for players this client owns: it is cleared, then the profile
			// loadout is applied, then defaults if there is no custom inventory. The player needs
			// a NetView here.
			if (m_planDetails != null && playerControl.NetView.isMine)
			{
				// Initial Loadout setup
				m_planDetails.ClearLoadoutForPlayer(playerNumber);

				// Apply profile loadout if have one at start of day
				m_planDetails.ApplyProfileLoadoutForPlayer(playerNumber);

				// Apply Default Loadout items if there are no profile items
				if (m_levelData != null)
				{
					m_planDetails.ApplyDefaultLoadoutIfNotCustomInventory(m_levelData, playerNumber);
				}
			}

			// Uses the SpawnPoint instance's floor settings, so a SpawnPoint must exist whenever
			// the player carries a FloorFilter.
			FloorFilter floorFilter = playerGO.GetComponent<FloorFilter>();
			if (floorFilter != null)
			{
				// Set the correct floor
				floorFilter.SetFloor(SpawnPoint.Instance.m_floorNumber, FloorFilter.SetFloorReason.Relocate, SpawnPoint.Instance.m_visibleFloors, true);
			}

			return newPlayer;
		}
		else
		{
			Debug.LogError("UserManager.CreatePlayer: Cannot create any more players NumPlayers : " + GetNumPlayers(PlayerKind.Any));
		}
		
		return null;
	}

	/// <summary>
	/// The loop bound is read again on every pass because removal shrinks the array. For example,
	/// with players whose view IDs are A, B, C and netId B, index 1 is destroyed and removed,
	/// leaving [A, C], and the loop ends at index 2.
	/// </summary>
	public void NetworkDestroyPlayer(int netId)
	{
		// search for players with the same netId, and destroy the last one we find
		for (int i = 0; i < GetNumPlayers(PlayerKind.Any); ++i)
		{
			// Destroy is run first, then the entry is removed while later players keep their
			// order, then the device mapping is enforced on the remaining players.
			if (m_players[i].PlayerNetViewID == netId)
			{
                if( DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkPlayers))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkPlayers, "NetworkDestroyPlayer: Removing player @ {0} m_players:Length = {1} NetViewID : {2}", i, m_players.Length, netId);
                }

				// Destroy player GO (inclusive of camera & hud)
				m_players[i].Destroy();
				
				// Remove from array
				Helpers.RemoveFromArrayMaintainOrder(ref m_players, i);

				EnforceNetworkControllerMappings();
			}
		}
	}
	
	/// <summary>
	/// Destroys every player's objects, then swaps in an empty array. m_netIDMapping is left alone,
	/// so slots still look occupied until they are cleared or reset.
	/// </summary>
	public void DestroyPlayers()
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PlayerCreate);
		for (int i =0,n = m_players.Length; i < n; ++i)
		{
			m_players[i].Destroy();
		}
		Array.Resize(ref m_players, 0);
	}

	/// <summary>
	/// A linear search where the first match wins; a missing player returns null and logs an error
	/// unless silentFail is set.
	/// </summary>
	public Player GetPlayer(PlayerNumber playerNumber, bool silentFail = false)
	{
		// NOTE: Could make this a lookup if a player array if performance is an issue 
		Player player = null;
		for (int i=0, n =m_players.Length; i < n; ++i)
		{
			if (m_players[i].PlayerNumber == playerNumber)
			{
				player = m_players[i];
				break;
			}
		}

		if (player == null && !silentFail)
		{
			Debug.LogErrorFormat("UserManager.GetPlayer: Could not retreive playerNumber {0}", playerNumber.ToString());
		}

		return player;
	}

	// Maybe fix this later - the local player controller, which is the one aiming the player
	// Used by the host when a new client joins to give them a view of the van
	internal Player GetLocalLeadPlayer(bool silentFail = false)
	{
		// Returns the first local player in creation order.
		for (int i=0, n =m_players.Length; i < n; ++i)
		{
			if (m_players[i].IsLocal)
			{
				return m_players[i];
			}
		}

		if (!silentFail)
		{
			Debug.LogErrorFormat("UserManager.GetLocalLeadPlayer: Fail");
		}

		return null;
	}

	/// <summary>
	/// Climbs from go through its parents until an object tagged "Player" or "coopCam" is found;
	/// the first such tag ends the search. A player tag is matched against PlayerGO and a coopCam
	/// tag against CameraGO, filtered by locality. A collider on a child of a player root climbs to
	/// that root and returns its Player; a tagged object that matches no player gives null even if
	/// a higher ancestor would match.
	/// </summary>
	public Player GetPlayerFromGameObject(PlayerKind playerKind, GameObject go)
	{
		GameObject useGO = go;

		while(useGO)
		{
			if (useGO.CompareTag("Player")) 
			{
				int len = m_players.Length;
				if ( len > 0)
				{
					if (playerKind == PlayerKind.Any)
					{
						for (int i=0; i < len; ++i)
						{
							if (m_players[i].PlayerGO == useGO) 
							{
								return m_players[i];
							}
						}
					}
					else if ((playerKind & PlayerKind.Local) == PlayerKind.Local)
					{
						for (int i=0; i < len; ++i)
						{
							if (m_players[i].IsLocal && m_players[i].PlayerGO == useGO) 
							{
								return m_players[i];
							}
						}
					}
					else if ((playerKind & PlayerKind.Remote) == PlayerKind.Remote)
					{
						for (int i=0; i < len; ++i)
						{
							if (!m_players[i].IsLocal && m_players[i].PlayerGO == useGO) 
							{
								return m_players[i];
							}
						}
					}
				}
				return null;
			}
			if (useGO.CompareTag("coopCam"))	// Special camera case
			{
				int len = m_players.Length;
				if ( len > 0)
				{
					if (playerKind == PlayerKind.Any)
					{
						for (int i=0; i < len; ++i)
						{
							if (m_players[i].CameraGO == useGO) 
							{
								return m_players[i];
							}
						}
					}
					else if ((playerKind & PlayerKind.Local) == PlayerKind.Local)
					{
						for (int i=0; i < len; ++i)
						{
							if (m_players[i].IsLocal && m_players[i].CameraGO == useGO) 
							{
								return m_players[i];
							}
						}
					}
					else if ((playerKind & PlayerKind.Remote) == PlayerKind.Remote)
					{
						for (int i=0; i < len; ++i)
						{
							if (!m_players[i].IsLocal && m_players[i].CameraGO == useGO) 
							{
								return m_players[i];
							}
						}
					}
				}
				return null;
			}

			// The root has no parent, so the walk stops with null there.
			useGO = useGO.transform.parent ? useGO.transform.parent.gameObject : null;
		}
		return null;
	}

	/// <summary>
	/// Returns a pooled enumerator over the current m_players; every caller in this class disposes
	/// it with a using block.
	/// </summary>
	internal System.Collections.Generic.IEnumerator<Player> GetPlayerEnumerator(PlayerKind playerKind)
	{
		return PlayerEnumerable.PlayerEnumerator.GetInstance().Construct(playerKind, m_players);
	}

    // Gives the number of connected players (local or remote)
    public int GetNumPlayers(PlayerKind playerKind)
    {
        // Any returns the array length, which counts every spawned entry whether or not its slot
        // is flagged Disconnected; Local and Remote check IsLocal on each call.
        int numPlayers = 0;
        int count = m_players.Length;
        if (count > 0)
        {
            if (playerKind == PlayerKind.Any)
            {
                numPlayers = count;
            }
            else if ((playerKind & PlayerKind.Local) == PlayerKind.Local)
            {
                for (int i = 0; i < count; ++i)
                {
                    if (m_players[i].IsLocal) ++numPlayers;
                }
            }
            else if ((playerKind & PlayerKind.Remote) == PlayerKind.Remote)
            {
                for (int i = 0; i < count; ++i)
                {
                    if (!m_players[i].IsLocal) ++numPlayers;
                }
            }
        }
        return numPlayers;
    }

    /// <summary>
    /// The foreach-friendly form shown in the PlayerEnumerable example, built over the current
    /// m_players.
    /// </summary>
    internal PlayerEnumerable GetPlayerEnumerable(PlayerKind playerKind)
    {
        return PlayerEnumerable.GetInstance().Construct(playerKind, m_players);
    }

	/// <summary>
	/// Clears flagged slots in place, setting their PlayerNumber to Invalid and NetViewID to -1 so
	/// they can be handed out again; nothing is published here.
	/// </summary>
	internal void CullDisconnectedNetIdIDMappings()
	{
		for (int i = 0; i < MaxNumPlayers; ++i)
		{
			if (m_netIDMapping[i].Disconnected == true)
			{
				m_netIDMapping[i].Clear();
			}
		}
	}

	/// <summary>
	/// Splits the area reported by AspectRatioHelpers into equal sections to build camera viewport
	/// rects. With a width of 1, an X of 0 and two sections, section 1 starts at 0.5 and is 0.5
	/// wide.
	/// </summary>
	public class SplitScreenLayout
	{
		#region public interface
		public static float GetWidth(int numSections)
		{
			return AspectRatioHelpers.GetWidth / numSections;
		}

		public static float GetHeight(int numSections)
		{
			return AspectRatioHelpers.GetHeight / numSections;
		}

		public static float GetStartX(int section, int numSections)
		{
			return AspectRatioHelpers.GetXPosition + GetWidth(numSections) * section;
		}

		public static float GetStartY(int section, int numSections)
		{
			return AspectRatioHelpers.GetYPosition + GetHeight(numSections) * section;
		}
		#endregion

		/// <summary>
		/// Makes one entry per HUDIndividualLayout value, read from "GameCamera/FOV/&lt;layout
		/// name&gt;". A missing key logs and leaves 0, and without LevelData every entry is 0.
		/// Entries are indexed by each value's int, and callers read indices 0 to 2, so the enum's
		/// values must run from 0 and number at least three.
		/// </summary>
		private static float[] ReadCameraFOVTuneables()
		{
			float[] HUDIndividualLayoutTuneables = new float [Enum.GetValues (typeof(HUDIndividual.HUDIndividualLayout)).Length];
			var levelData = (LevelData)PersistentScripts.LevelData;
			if (levelData)
			{
				foreach (HUDIndividual.HUDIndividualLayout layout in Enum.GetValues (typeof(HUDIndividual.HUDIndividualLayout)))
				{
					if (!levelData.TryGetValue<float> ("GameCamera/FOV/" + layout.ToString (), out HUDIndividualLayoutTuneables [(int)layout]))
					{
						Debug.LogError ("Failed to load layout for " + layout.ToString ());
					}
				}
			}
			return HUDIndividualLayoutTuneables;
		}

		/// <summary>
		/// Produces the same full-screen rect and first field of view as layout 1.
		/// </summary>
		public static void InitSpectactorCamera( Camera cam )
		{
			float[] HUDIndividualLayoutTuneables = ReadCameraFOVTuneables();
			
			//camera setup for local spectator:
			cam.rect =  new Rect(GetStartX(0, 1),GetStartY(0, 1), GetWidth(1), GetHeight(1));
			
			// Layout 1:
			cam.fieldOfView = HUDIndividualLayoutTuneables[0];
		}

		/// <summary>
		/// A layout of -1 becomes the number of local players. Only 1 (full screen) and 2 (left and
		/// right) set rects; any other value logs an error for each local player but still
		/// activates them. Players are walked in array order: local ones take positions by how many
		/// were configured before them, and remote ones have their camera and HUD turned off. With
		/// layout 2 and local P1, remote P2, local P3, P1 goes left, P2 is hidden and P3 goes
		/// right.
		/// </summary>
		public static void ApplySplitScreenLayout(UserManager userManager, int _layout = -1)
		{
			// NOTE: Should really know how many local players, this is a cheat
			int layout = _layout != -1 ? _layout : userManager.GetNumPlayers(UserManager.PlayerKind.Local);

			// This layout doesn't depend on connecting or disconnected or not, always fixed for 4 local layouts
			// NOTE: Should load from level tuneables, by local player
			float[] HUDIndividualLayoutTuneables = ReadCameraFOVTuneables();

			// Counts local players handled so far; it chooses the left or right half and the HUD's
			// 1-based position.
			int numConfigured = 0;
			using (var playerEnumerable = userManager.GetPlayerEnumerator(PlayerKind.Any))
			{
				while (playerEnumerable.MoveNext())
				{
					var player = playerEnumerable.Current;
					if (player.IsLocal)
					{
						Camera cam = player.Camera;
						if (cam != null)
						{
							// With layout 2, a third local player falls to the error branch and
							// keeps its current rect.
							switch (layout)
							{
								case 1: // FULL SCREEN
									cam.rect =  new Rect(GetStartX(0, 1),GetStartY(0, 1), GetWidth(1), GetHeight(1));

									// Layout 1:
									cam.fieldOfView = HUDIndividualLayoutTuneables[0];
									break;

								case 2:  
									// LEFT | RIGHT
									if (numConfigured == 0)
									{
										cam.rect = new Rect(GetStartX(0, 2), GetStartY(0, 1), GetWidth(2), GetHeight(1));
										cam.fieldOfView = HUDIndividualLayoutTuneables[1];
									}
									else if (numConfigured == 1)
									{
										cam.rect = new Rect(GetStartX(1, 2), GetStartY(0, 1), GetWidth(2), GetHeight(1));
										cam.fieldOfView = HUDIndividualLayoutTuneables[2];
									}
									else 
									{
										Debug.LogError(string.Format("ApplySplitScreenLayout - i = {0}, layout = {1}, numConfigured = {2}", player.PlayerNumber.ToString(), layout, numConfigured));
									}
									break;

								default:
									Debug.LogError(string.Format("ApplySplitScreenLayout - i = {0}, layout = {1}, numConfigured = {2}", player.PlayerNumber.ToString(), layout, numConfigured));
									break;
								
							}
						}
						else
						{
							Debug.LogError(string.Format("ApplySplitScreenLayout - cam is null, i = {0}, layout = {1}, numConfigured = {2}", player.PlayerNumber.ToString(), layout, numConfigured));
						}

						// Enable this camera/HUD, disable the rest
						if (numConfigured < layout)
						{
							// Only the first layout-many local players are activated; later local
							// players keep whatever active state they had. The global HUD layout
							// is set again for each activated player.
							GameObject cameraGO = player.CameraGO;
							if (cameraGO != null)
							{
								cameraGO.SetActive(true);
							}
							HUDIndividual hud = player.Hud;
							if (hud != null)
							{
								hud.gameObject.SetActive(true);
								hud.ConfigureLayout(player.PlayerNumber, numConfigured + 1, layout);
								// Set alternate camera to do camera clip with:
								Canvas hudCanvas = hud.gameObject.GetComponent<Canvas>();
								if (hudCanvas != null && hudCanvas.worldCamera != null && player.Camera != null)
								{
									// Copies the player camera's viewport to the canvas camera so
									// its clipping matches this player's split.
									hudCanvas.worldCamera.rect = player.Camera.rect;
								}
							}

							HUDGlobal HUDGlobal = userManager.HUDGlobal;
							if (HUDGlobal != null)
							{
								HUDGlobal.ConfigureLayout(layout);
							}
						}
						++numConfigured;
					}
					else
					{
						// Remote players get no camera or HUD on this machine.
						GameObject cameraGO = player.CameraGO;
						if (cameraGO != null)
						{
							cameraGO.SetActive(false);
						}
						HUDIndividual hud = player.Hud;
						if (hud != null)
						{
							hud.gameObject.SetActive(false);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Instance shortcut so callers can pass just the layout; -1 means one section per local
	/// player.
	/// </summary>
	internal void ApplySplitScreenLayout(int _layout = -1)
	{
		SplitScreenLayout.ApplySplitScreenLayout(this, _layout);
	}

	#region members

	// static Instance - set in awake, unset in destroy if it's this Instance
	static UserManager m_instance = null;
	/// <summary>
	/// Null before the first Awake and after that instance is destroyed.
	/// </summary>
	public static UserManager Instance { get { return m_instance; } }

	/// <summary>
	/// Indexed by PlayerNumber. After Awake every entry is a non-null object, and the NetIdMapping
	/// setter replaces entries rather than nulling them.
	/// </summary>
	private NetIDMapping[] m_netIDMapping =  new NetIDMapping[PlayerNumbers.Count];

	// Local cache
	private Player[]			m_players 			= new Player[0];

	// Heirarchy Groups
	private GameObject			m_gameCamerasGroup 	= null;
	/// <summary>
	/// Parent of the global HUD and of every individual HUD, created once in CreateHeirarchyGroups.
	/// </summary>
	private GameObject			m_HUDGroup 			= null;
	private PlanDetails			m_planDetails		= null;
	private LevelData			m_levelData			= null;
    private GameObject			m_PauseMenuRoot		= null;

	// Immediate Access Prefabs
	private const string		m_playerPreFabName	= "Prefabs/Player";
	private const string		m_menuPlayerPrefabName = "Prefabs/MenuPlayer";
	private GameObject			m_playerPrefab		= null;
	private GameObject			m_menuPlayerPrefab  = null;
	private GameObject			m_gameCameraPrefab	= null;
	private GameObject			m_individualHUDPrefab = null;

	/// <summary>
	/// Per-player bits in the PlayerStatusModifiers text: Invincible is 1, Invisible 2, and both
	/// together 3.
	/// </summary>
	[Flags]
	private enum PlayerStatusModifier
	{
		Invincible = 1 << 0,
		Invisible  = 1 << 1,
		Unused     = 1 << 2,
	}

	/// <summary>
	/// The text is two boolean lines followed by one int per player number in PlayerNumbers order,
	/// with 0 for a missing player. P1 invincible and P2 invisible and invincible give the lines
	/// False, False, 1, 3, 0, 0.
	/// </summary>
	private string PlayerStatusModifiers
	{
		get
		{
			// The getter always writes False for both leading lines.
			using (var writer = new StringWriter())
			{
				writer.WriteLine(false);
				writer.WriteLine(false);

				foreach (var playerNumber in PlayerNumbers)
				{
					PlayerStatusModifier statusModifiers = 0;
					var player = GetPlayer (playerNumber, true);
					if (player != null)
					{
						var health = player.Health;
						if (health != null && health.Invincible)
						{
							statusModifiers |= PlayerStatusModifier.Invincible;
						}
						var playerControl = player.PlayerControl;
						if (playerControl != null && playerControl.VisionSenseTarget.m_type == VisionSenseTarget.Type.AlwaysInvisible)
						{
							statusModifiers |= PlayerStatusModifier.Invisible;
						}
					}
					writer.WriteLine((int)statusModifiers);
				}

				return writer.ToString();
			}
		}
		set
		{
			// Any exception is logged and swallowed, so players handled before the failure keep
			// their new values.
			try
			{
				using (var reader = new StringReader(value))
				{
					bool val;
					// A true value only turns the debug option on; false or an unparseable line
					// leaves it unchanged. ReadLine past the end gives null, which fails TryParse.
					if (bool.TryParse(reader.ReadLine(), out val) && val)
					{
						DebugMenu.SetUnlimitedAmmo(true);
					}
					if (bool.TryParse(reader.ReadLine(), out val) && val)
					{
						DebugMenu.SetUnlockAll(true);
					}

					foreach (var playerNumber in PlayerNumbers)
					{
						int valInt;
						// An unparseable line skips that player. Each flag is written only when it
						// differs from the current state, with a warning logged, and clearing
						// Invisible restores the Dynamic vision type.
						if (int.TryParse (reader.ReadLine (), out valInt)) 
						{
							PlayerStatusModifier statusModifiers = (PlayerStatusModifier)valInt;
							var player = GetPlayer (playerNumber, true);
							if (player != null) 
							{
								var health = player.Health;
								if (health != null)
								{
									val = (statusModifiers & PlayerStatusModifier.Invincible) == PlayerStatusModifier.Invincible;
									if (health.Indestructable != val)
									{
										health.Indestructable = val;
										Debug.LogWarning("Invincible being set for " + player.PlayerGO.name + " to " + val.ToString());
									}
								}
								var playerControl = player.PlayerControl;
								if (playerControl != null)
								{
									val = (statusModifiers & PlayerStatusModifier.Invisible) == PlayerStatusModifier.Invisible;
									if ((playerControl.VisionSenseTarget.m_type == VisionSenseTarget.Type.AlwaysInvisible) != val)
									{
										playerControl.VisionSenseTarget.m_type = val ? VisionSenseTarget.Type.AlwaysInvisible : VisionSenseTarget.Type.Dynamic;
										Debug.LogWarning("Invisible being set for " + player.PlayerGO.name + " to " + val.ToString());
									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e, this);
			}
		}
	}

	#endregion

	#region network

	/// <summary>
	/// Publishes the current modifiers text to the room, with no master or load-state check.
	/// </summary>
	internal void OnPlayerStatusModifiersChanged()
	{NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.PlayerStatusModifiers, PlayerStatusModifiers);
	}

	/// <summary>
	/// Applies modifiers text received from the room through the setter above.
	/// </summary>
	internal void SetPlayerStatusModifiers(string playerStatusModifiers)
	{
		PlayerStatusModifiers = playerStatusModifiers;
	}
	#endregion

	#region UI
	/// <summary>
	/// Outside the safe house, draws an off-screen indicator for every player, the viewer included,
	/// on the camera of each local player or of the player it is spectating. Two pooled enumerators
	/// are held at once, one for each loop.
	/// </summary>
	public void DoSomeGUI()
	{
		// don't do on entry - that is done by PlayerControl:Start
		if (!Helpers.IsInSafeHouse())
		{
			using (var localPlayerEnumerator = GetPlayerEnumerator(PlayerKind.Local))
			{
				while (localPlayerEnumerator.MoveNext())
				{
					var localPlayer = localPlayerEnumerator.Current;

					// A spectating player's view comes from the player it spectates; when that is
					// null the entry is skipped by the check below.
					if (localPlayer.PlayerControl.SpectactorModeEnabled)
					{
						localPlayer = localPlayer.PlayerControl.SpectatingPlayer;
					}

					if (localPlayer != null)
					{
						Camera camera = localPlayer.Camera;
						if (camera)
						{
							using (var playerEnumerator = GetPlayerEnumerator(PlayerKind.Any))
							{
								while (playerEnumerator.MoveNext())
								{
									Player player = playerEnumerator.Current;
									Health health = player.MovingEntity.GetHealthComponent();
									if (health != null)
									{
										//..Get the correct looking indicator first
										AIBehaviour.eBehaviourIndicator behaviourIndicator =
											AIBehaviour.eBehaviourIndicator.OtherPlayer;
										// Dead players use the dead-player sprite; downed and
										// stunned then override it.
										if (player.Health.Dead())
										{
											behaviourIndicator = AIBehaviour.eBehaviourIndicator.DeadPlayer;
										}

										//..by default we are regular screen indicators and not off screen arrows
										Sprite alertIndicator = AIManager.OffScreenIndicatorSprite(behaviourIndicator);
										Sprite offScreenIndicator = AIManager.OffScreenIndicatorArrowSprite(behaviourIndicator);
										// Downed is checked before stunned, so a player who is
										// both shows Revive.
										if (health.Downed)
										{
											alertIndicator = AIManager.OffScreenIndicatorSprite(
												AIBehaviour.eBehaviourIndicator.Revive);
											offScreenIndicator =
												AIManager.OffScreenIndicatorArrowSprite(
													AIBehaviour.eBehaviourIndicator.Revive);
										}
										else if (health.Stunned())
										{
											alertIndicator = AIManager.OffScreenIndicatorSprite(
												AIBehaviour.eBehaviourIndicator.Stunned);
											offScreenIndicator =
												AIManager.OffScreenIndicatorArrowSprite(
													AIBehaviour.eBehaviourIndicator.Stunned);
										}
										// The indicator is skipped when either sprite for the
										// chosen state is missing.
										if (alertIndicator != null && offScreenIndicator != null)
										{
											OffScreenIndicator.DrawOffScreenIndicator(camera, player.PlayerGO.transform.position,
												Vector3.zero,
												alertIndicator.texture, Color.white, offScreenIndicator.texture);
										}
									}
								}
							}
						}
					}
				}
			} // for each local player
		} // if not safehouse
	}
	#endregion
}
