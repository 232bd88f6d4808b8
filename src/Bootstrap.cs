using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The first scene's object and the start of the game: it parses the command line, creates the
/// update-object managers and the persistent scripts (kept across scene loads), makes the start-up
/// calls nothing else makes, drives every update-object manager each frame and loads the main menu.
/// </summary>
[DisallowMultipleComponent]
public class Bootstrap : MonoBehaviour
{
	/// <summary>
	/// Options from the command line ("-name value" or "-flag"); unknown arguments are ignored.
	/// </summary>
	public class CommandLine
	{
		public PhotonLogLevel NetLogLevel = PhotonLogLevel.ErrorsOnly;
		public List<string> AnalyticsTrackers = new List<string>();
		public List<string> AnalyticsEvents = new List<string>();
		public List<string> ActiveLogNetGroups = new List<string>();
		public List<string> ActiveLogGroups = new List<string>();
		public bool UsingPatchables = false;
		public bool SkipBootFlow = false;
		public string ServerAddress = null;

		public static CommandLine Parse(string[] args)
		{
			CommandLine options = new CommandLine();
			for (int i = 0; i < args.Length; i++)
			{
				string next = (i + 1 < args.Length) ? args[i + 1] : null;
				switch (args[i].ToLowerInvariant())
				{
					case "-skipbootflow":
						options.SkipBootFlow = true;
						break;
					case "-usingpatchables":
						options.UsingPatchables = true;
						break;
					case "-netloglevel":
						PhotonLogLevel level;
						if (next != null && Enum.TryParse(next, true, out level))
						{
							options.NetLogLevel = level;
							i++;
						}
						break;
					case "-serveraddress":
						if (next != null)
						{
							options.ServerAddress = next;
							i++;
						}
						break;
					case "-analyticstrackers":
						i += AddList(options.AnalyticsTrackers, next);
						break;
					case "-analyticsevents":
						i += AddList(options.AnalyticsEvents, next);
						break;
					case "-lognetgroups":
						i += AddList(options.ActiveLogNetGroups, next);
						break;
					case "-loggroups":
						i += AddList(options.ActiveLogGroups, next);
						break;
				}
			}
			return options;
		}

		/// <summary>
		/// Adds the comma-separated names of the next argument; returns how many arguments it used.
		/// </summary>
		private static int AddList(List<string> list, string value)
		{
			if (value == null || value.StartsWith("-"))
			{
				return 0;
			}
			foreach (string name in value.Split(','))
			{
				if (name.Trim().Length > 0)
				{
					list.Add(name.Trim());
				}
			}
			return 1;
		}
	}

	public static CommandLine CmdLineOptions = CommandLine.Parse(Environment.GetCommandLineArgs());

	public static bool ApplicationHasFocus = true;
	public static bool NeoMode = false;

	/// <summary>
	/// Time.timeSinceLevelLoad, copied on the main thread each frame for code on worker threads.
	/// </summary>
	public static float timeSinceLevelLoad;

	private static Bootstrap m_instance;

	public static Bootstrap Instance
	{
		get { return m_instance; }
	}

	public MissionDB missionDB { get; private set; }

	private GameObject m_fallbackCamera;
	private GenericDeterministicUpdateObjectManager m_genericManager;
	private MovingEntityManager m_movingEntityManager;
	private ItemManager m_itemManager;
	private SpawnerManager m_spawnerManager;
	private EarlyOrderedUpdateObjectManager m_earlyManager;
	private LateOrderedUpdateObjectManager m_lateManager;

	private void Awake()
	{
		if (m_instance != null)
		{
			Debug.LogError("More than one Bootstrap instance has been created, it expects to be a singleton.", this);
			Destroy(gameObject);
			return;
		}
		m_instance = this;
		DontDestroyOnLoad(gameObject);
		PersistentScripts.IsApplicationQuitting = false;

		ApplyCommandLine();

		// The video camera (off until a video plays) and the camera shown while no game camera is.
		gameObject.AddComponent<Camera>().enabled = false;
		m_fallbackCamera = new GameObject("FallbackCamera");
		m_fallbackCamera.transform.parent = transform;
		m_fallbackCamera.AddComponent<Camera>();

		// A manager must exist for each kind of update object before any of them wakes.
		m_earlyManager = gameObject.AddComponent<EarlyOrderedUpdateObjectManager>();
		m_genericManager = gameObject.AddComponent<GenericDeterministicUpdateObjectManager>();
		m_movingEntityManager = gameObject.AddComponent<MovingEntityManager>();
		m_itemManager = gameObject.AddComponent<ItemManager>();
		m_spawnerManager = gameObject.AddComponent<SpawnerManager>();
		m_lateManager = gameObject.AddComponent<LateOrderedUpdateObjectManager>();

		Helpers.CreateSeekerPool();
		Gun.CreateBulletTrailPool();
		ExplosiveBulletDeathVolume.CreateExplosiveBulletPool();
		Item.PreLoadPrefabs();
		CameraShow.PreLoadPrefabs();
		LayerMaskHelpers.CreatePlayerLayerMappings();
		ConfigurationControl.PrePopulateAnalyticTrackerFlagsCache();
		ConfigurationControl.PrePopulateAnalyticEventFlags();
		ConfigurationControl.PrePopulateLogNetGroupFlagsCache();
		ConfigurationControl.PrePopulateLogGroupFlagsCache();
		PlayerClassStats.PrePopulateTraitsCache();
		DebugOverlays.PrePopulateDebugOverlayFlagsCache();
		InteractingWithAI.PrePopulateInteractTypeCache();
		Keys.PrePopulateKeyClassTypeCache();
		VOManager.PrePopulateVOCache();
		PlayerControls.PrePopulateActionMapEntryCache();
		EnemySpawn.PrePopulateEnemyModelKingCache();
		PlayerScoreTracking.PrePopulateScoreEventCache();
		PlayerScoreTracking.PrePopulateTierCache();
		TrophySystem.PrePopulateTrophyCache();
		ItemKing.PrePopulateItemCache();
		ItemKing.PrePopulateItemSpriteTypeCache();
		ItemKing.PrePopulateUpgradeCategoryCache();
		ItemKing.PreLoadPrefabs();
		FadeinOut.PrePopulateLevelLoadAsyncStageCache();
		UI_AudioPlayer.PrePopulateUISoundCache();
		AIBehaviour.PrePopulateBehaviourIndicatorCache();
		EnemyVariants.PrePopulateEnemyVariantsKingCache();
		EnemyVariants.PrePopulateEnemyCombatRangeCache();
		TriggerActionAnimation.PrePopulateAnimationTypeCache();
		UI_Decorator.PrePopulateDecorator2DCache();
		// The game is laid out for 16:9; the split-screen rectangles and the UI's boxing read this.
		AspectRatioHelpers.InitAspectRatio(AspectRatioHelpers.SupportedAspectRatioTypes.Type1);

		missionDB = new MissionDB();
		CreateBootScene();
		PersistentScripts.Create(Persistent("PersistentScripts"));
		Debug.Log("Bootstrap: persistent managers started");
	}

	/// <summary>
	/// The rest of what the first scene holds: the user manager, the network managers on the
	/// global room view, the online services and the platform systems.
	/// </summary>
	private static void CreateBootScene()
	{
		// The menus' shared parts (mouse hover over menu options, the UI sounds, the OnGUI drawing of the HUD
		// markers, the network prompts of a disconnect or failed join), there before the user manager builds the
		// pause menu.
		GameObject ui = Persistent("UI");
		ui.AddComponent<SelectableUIElementManager>();
		ui.AddComponent<UI_AudioPlayer>();
		ui.AddComponent<OnGUIOverlord>();
		ui.AddComponent<NetDisconnectUI>();

		Persistent("UserManager").AddComponent<UserManager>();

		GameObject room = Persistent("GlobalRoomView");
		room.AddComponent<PhotonView>();
		room.AddComponent<NetShowInfoOfPlayer>();
		room.AddComponent<NetView>().netViewID = NetConfig.GetReservedNetID(NetConfig.ReservedNetID.GlobalRoomView);
		room.AddComponent<NetRoomManager>();
		room.AddComponent<NetTokenManager>();

		GameObject net = Persistent("NetManager");
		net.AddComponent<NetManager>();
		net.AddComponent<NetRoomListManager>();
		net.AddComponent<NetLobbyManager>();
		net.AddComponent<NetConnectAndJoinRoom>();

		GameObject services = Persistent("OnlineServices");
		services.AddComponent<NetGaeConfigManager>();
		services.AddComponent<NetGaeAssetsManager>();
		services.AddComponent<NetGaeLoginManager>();
		services.AddComponent<NetGaeSocialManager>();
		services.AddComponent<NetGaeFriendsManager>();
		services.AddComponent<NetGaeLeaderboardManager>();
		services.AddComponent<NetGaePlayerLevelManager>();

		GameObject platform = Persistent("Platform");
		platform.AddComponent<ThreadingSystem>();
		platform.AddComponent<SteamManager>();
		platform.AddComponent<SteamMain>();
		platform.AddComponent<LocalisationSystem>();
		platform.AddComponent<ConfigurationControl>();
		platform.AddComponent<AchievementSystem>();
		platform.AddComponent<SteamAchievementSystem>();
		platform.AddComponent<TrophySystem>();
		platform.AddComponent<ItemKing>();

		GameObject notices = Persistent("NotificationSystem");
		notices.SetActive(false);
		UI_NotificationSystem notificationSystem = notices.AddComponent<UI_NotificationSystem>();
		notificationSystem.m_notificationPrefab = Resources.Load<GameObject>("Prefabs/UI/Notification");
		notificationSystem.m_noInterruptNotificationPrefab = notificationSystem.m_notificationPrefab;
		notices.SetActive(true);
	}

	private static GameObject Persistent(string name)
	{
		GameObject go = new GameObject(name);
		DontDestroyOnLoad(go);
		return go;
	}

	private void Start()
	{
		SceneManager.sceneLoaded += OnSceneLoaded;
		Debug.Log("Bootstrap: loading " + NetConfig.DefaultMainMenu);
		SceneManager.LoadScene(NetConfig.DefaultMainMenu);
	}

	// What the title screen (scene content, not built here) does as it starts: play starts offline.
	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name == NetConfig.DefaultMainMenu)
		{
			// The room view wakes as the title screen starts, before the offline room it writes to is joined; its
			// Start then meets that room's master client.
			if (NetRoomGameView.Instance == null)
			{
				NetRoomManager.Instance.gameObject.AddComponent<NetRoomGameView>();
			}
			UI_TitleScreenController.ResetOnlineStates();
		}
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	/// <summary>
	/// Log groups and analytics named on the command line are switched on here; ConfigurationControl
	/// then leaves them as they are instead of reading them from the tuneables.
	/// </summary>
	private static void ApplyCommandLine()
	{
		foreach (string name in CmdLineOptions.ActiveLogGroups)
		{
			DebugHelpers.LogGroup group;
			if (Enum.TryParse(name, true, out group))
			{
				DebugHelpers.LogGroupActive(group, true);
			}
		}
		foreach (string name in CmdLineOptions.ActiveLogNetGroups)
		{
			DebugHelpers.LogNetGroup group;
			if (Enum.TryParse(name, true, out group))
			{
				DebugHelpers.LogNetGroupActive(group, true);
			}
		}
		foreach (string name in CmdLineOptions.AnalyticsTrackers)
		{
			NetAnalytics.Tracker tracker;
			if (Enum.TryParse(name, true, out tracker))
			{
				NetAnalytics.TrackerActive(tracker, true);
			}
		}
		foreach (string name in CmdLineOptions.AnalyticsEvents)
		{
			NetAnalytics.EventCategory category;
			if (Enum.TryParse(name, true, out category))
			{
				NetAnalytics.CategoryActive(category, true);
			}
		}
	}

	private void FixedUpdate()
	{
		m_earlyManager.DUOFixedUpdate();
		m_genericManager.DUOFixedUpdate();
		m_movingEntityManager.DUOFixedUpdate();
		m_itemManager.DUOFixedUpdate();
		m_spawnerManager.DUOFixedUpdate();
		m_lateManager.DUOFixedUpdate();
	}

	private void Update()
	{
		timeSinceLevelLoad = Time.timeSinceLevelLoad;
		TriggerCollider.UpdateHoldTimeUpdating();
		m_earlyManager.DUOUpdate();
		m_genericManager.DUOUpdate();
		m_movingEntityManager.DUOUpdate();
		m_itemManager.DUOUpdate();
		m_spawnerManager.DUOUpdate();
		m_lateManager.DUOUpdate();
	}

	private void LateUpdate()
	{
		m_earlyManager.DUOLateUpdate();
		m_genericManager.DUOLateUpdate();
		m_movingEntityManager.DUOLateUpdate();
		m_itemManager.DUOLateUpdate();
		m_spawnerManager.DUOLateUpdate();
		m_lateManager.DUOLateUpdate();
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		ApplicationHasFocus = hasFocus;
	}

	private void OnApplicationQuit()
	{
		PersistentScripts.IsApplicationQuitting = true;
	}

	/// <summary>
	/// The fallback camera shows while no game camera is enabled.
	/// </summary>
	public static void EnsureFallbackActiveState(bool active)
	{
		if (m_instance != null && m_instance.m_fallbackCamera != null)
		{
			m_instance.m_fallbackCamera.SetActive(active);
		}
	}
}
