using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

// Tests boot the game on this machine: the game server address points at a closed loopback port unless a test
// starts the game server stand-in, and the player's data starts empty.
static class TestSettings
{
    public const string NoServer = "http://127.0.0.1:9";

    [ModuleInitializer]
    internal static void PointAtThisMachine()
    {
        Bootstrap.CmdLineOptions.ServerAddress = NoServer;
        // Each test process plays on a machine of its own: no saves, profile or settings from an earlier run.
        string data = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "PlayerData");
        if (System.IO.Directory.Exists(data))
        {
            System.IO.Directory.Delete(data, true);
        }
    }
}

// The boot and reset steps the test classes share: each test is a run of the game of its own.
static class GameBoot
{
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;

    public static void StartOfflineRun()
    {
        EngineLoop.Reset();
    }

    public static void EndRun()
    {
        EngineLoop.Reset();
        NetManager.offlineMode = false;
        NetConfig.MadeOnlineOrOfflineChoice = false;
        ResetLevelLoadState();
        // A run that ends paused (a level loading, a brief or menu open) leaves its pause behind in PauseManager.
        object pauses = typeof(PauseManager).GetField("m_activePauseTokens", Hidden).GetValue(null);
        pauses.GetType().GetMethod("Clear").Invoke(pauses, null);
        // Bootstrap makes the path seekers' pool once a run; the run's seekers went with it.
        typeof(Helpers).GetField("m_seekerPool", Hidden).SetValue(null, null);
        ResetOncePerRunFlags();
        // As a level's unload does: the loaded character models went with the run.
        MovingEntity.UnloadCharacterModels();
        // ItemKing loads the item prefabs once a program; they went with the run.
        typeof(ItemKing).GetField("m_slotItemPrefabs", Hidden).SetValue(null, null);
    }

    // A destroyed level leaves the static load state at Unloading, in which CoroutineHoster (the audio clips' set-up) refuses to start.
    public static void ResetLevelLoadState()
    {
        typeof(LevelData).GetField("m_levelLoadState", Hidden).SetValue(null, LevelData.LevelLoadState.Unloaded);
    }

    // Steam starts once a run.
    public static void ResetSteamStarted()
    {
        typeof(Bootstrap).Assembly.GetType("SteamManager").GetField("s_EverInitialized", Hidden).SetValue(null, false);
    }

    // Steam starts and the online log-in begins once a run.
    public static void ResetOncePerRunFlags()
    {
        typeof(NetGaeLoginManager).GetField("m_gaeLoginStarted", Hidden).SetValue(null, false);
        ResetSteamStarted();
    }

    public static void StartServerRun()
    {
        EngineLoop.Reset();
        ResetOncePerRunFlags();
    }

    public static void EndServerRun()
    {
        EngineLoop.Reset();
        ResetOncePerRunFlags();
        Bootstrap.CmdLineOptions.ServerAddress = TestSettings.NoServer;
        NetConfig.MadeOnlineOrOfflineChoice = false;
    }

    public static int FreeLoopbackPort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public static void RunFrames(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.RunFrame();
        }
    }

    // A level's ground: floor 1, forty metres square, its top at zero, a static object as the levels tag what placed
    // items may lie on.
    public static GameObject CreateFloor()
    {
        GameObject floor = new GameObject("Floor");
        floor.tag = "StaticObject";
        floor.transform.position = new Vector3(0f, -0.1f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(40f, 0.2f, 40f);
        floor.layer = MultiFloor.FloorNumberToLayer(1);
        return floor;
    }

    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            EngineLoop.RunFrame();
        }
        return done();
    }

    // The game server stand-in answers on threads of its own, so the frames leave it time.
    public static bool RunUntilServed(Func<bool> done, int maxFrames = 2000)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(5);
        }
        return done();
    }

    public static string Enc(string s) { return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(s)); }

    public static void StartBootstrap()
    {
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
    }

    public static SpawnPoint CreateSpawnPoint()
    {
        SpawnPoint spawn = new GameObject("Spawn").AddComponent<SpawnPoint>();
        spawn.m_defaultSpawn = true;
        spawn.m_player1SpawnLocation = new GameObject("P1Spawn");
        spawn.m_player2SpawnLocation = new GameObject("P2Spawn");
        return spawn;
    }

    // The level's game logic object with its subsystems, as a level's scene holds it; <paramref name="level"/> is given
    // it, inactive, before GameLogic is added, and the objects it makes are the scene's.
    public static void CreateGameLogic(Action<GameObject> level = null)
    {
        GameObject logic = new GameObject("GameLogic");
        logic.SetActive(false);
        foreach (Type t in new[] { typeof(NetView), typeof(AIDirector), typeof(AIWaveManager), typeof(GameTime), typeof(JobsSystem), typeof(LastKnownPositionManager), typeof(SearchOverlord), typeof(InvestigateOverlord), typeof(VOManager), typeof(WaypointManager), typeof(ObjectSpawner), typeof(RestartManager) })
        {
            logic.AddComponent(t);
        }
        level?.Invoke(logic);
        logic.AddComponent<GameLogic>();
        logic.SetActive(true);
    }

    /// <summary>
    /// Starts as the host does and lets the level's game logic load the level until it is done (at most 300 frames).
    /// </summary>
    public static void BootLevelUntil(Func<bool> done)
    {
        StartBootstrap();
        CreateGameLogic();
        RunUntil(done, 300);
    }

    /// <summary>
    /// Boots offline (the title screen's choice), loads a level that holds the floor, a spawn point and the player
    /// spawner, and lets the level create the local player and enter the execution phase (at most 600 frames).
    /// </summary>
    public static void BootOfflineWithPlayerSpawner(Vector3 player2SpawnAt)
    {
        NetConfig.MadeOnlineOrOfflineChoice = true;
        StartBootstrap();
        CreateFloor();
        CreateSpawnPoint().m_player2SpawnLocation.transform.position = player2SpawnAt;
        new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
        CreateGameLogic();
        RunUntil(() => GameLogic.GameplayPhase == GameLogic.Phase.Execution, 600);
    }

    // The level a test loads: its data (tests/Game.Tests/Resources) is a flat 40 m navmesh around the origin
    // (NavMesh/TestLevel_AI) and tuneables that take the AI's (TuneableFiles/TestLevel).
    public const string TestLevel = "TestLevel";

    /// <summary>
    /// What the level <paramref name="scene"/> holds for its players, built on each load of it: a spawn point (player 1
    /// at the origin), the player spawner and the game logic object with its subsystems, given <paramref name="level"/>
    /// as <see cref="CreateGameLogic"/> gives it.
    /// </summary>
    public static void SetLevelContent(string scene, Action<GameObject> level = null)
    {
        EngineLoop.SetSceneContent(scene, () =>
        {
            CreateSpawnPoint();
            new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
            CreateGameLogic(level);
        });
        // The game sizes its scene table from the build's scene list once; the level has just joined it.
        typeof(Helpers).GetField("m_sceneData", Hidden).SetValue(null, null);
    }

    /// <summary>
    /// Boots offline (the title screen's choice) with the local player's device (<paramref name="device"/>, an input
    /// line: keyboard and mouse by default, or a pad, "pad 1 NAME"), loads the test level the game's way
    /// (FadeinOut.FadeOut) and plays into it: the execution phase, with the mission brief closed as the player closes
    /// it (at most 600 + 300 frames). The level's scene holds a spawn point (player 1 at the origin), the player
    /// spawner, the game logic object with its subsystems, and what <paramref name="level"/> adds: it is given the
    /// game logic object, inactive, before GameLogic is added, and the objects it makes are the scene's. The game's
    /// NavMeshLoader loads the level's navmesh.
    /// </summary>
    public static void BootLevel(Action<GameObject> level = null, string device = "mouse 0 0")
    {
        NetConfig.MadeOnlineOrOfflineChoice = true;
        // PlayerControls keeps the pad names it last read for 2 s of game time, which starts again each run.
        typeof(PlayerControls).GetField("joystickNamesCache", Hidden).SetValue(null, null);
        EngineLoop.FeedInput(device);
        SetLevelContent(TestLevel, level);
        StartBootstrap();
        FadeinOut.GetFader().FadeOut(TestLevel);
        RunUntil(() => GameLogic.GameplayPhase == GameLogic.Phase.Execution && UnityEngine.Object.FindObjectOfType<UI_BriefingScreenController>() != null, 600);
        // The mission brief opens play: any key closes it, or a pad's accept button (the second in the PC layout for
        // the DualShock, which the game gives pads).
        PlayerControls controls = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerControls;
        EngineLoop.FeedInput(controls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse ? "press Return"
            : "press Joystick" + ((int)controls.deviceType + 1) + (controls.actionMapType == PlayerControls.ActionMapType.Default_PC_DS4 ? "Button1" : "Button0"));
        RunUntil(() => UnityEngine.Object.FindObjectOfType<UI_BriefingScreenController>() == null, 300);
    }

    public static void EnterExecution()
    {
        GameLogic.GameplayPhase = GameLogic.Phase.Execution;
        EngineLoop.RunFrame();
    }

    // The local player plays with keyboard and mouse.
    public static void UseKeyboardAndMouse(PlayerControls controls)
    {
        controls.PushActiveMap(PlayerControls.ActionMap.Game, 20);
        EngineLoop.FeedInput("mouse 0 0");
        controls.deviceType = PlayerControls.DeviceType.KeyboardMouse;
        controls.keyboardMapping = 0;
        controls.CheckActionMap();
    }

    /// <summary>
    /// A guard's or civilian's spawner as a level's scene holds it (EnemySpawn, NPCSpawn, EnemyReinforcementsSpawn):
    /// once the level spawns, the game's own spawning makes its character from the AIEnemy or AINPC prefab at
    /// <paramref name="at"/>, facing along +z, on floor 1, patrolling <paramref name="route"/> (<see cref="Route"/>)
    /// where given. Named after its place, as a spawner's name is its id.
    /// </summary>
    public static T Spawner<T>(Vector3 at, DispositionOptions.Disposition disposition = DispositionOptions.Disposition.Still, GameObject route = null) where T : CharacterSpawn
    {
        GameObject go = new GameObject(typeof(T).Name + " " + at);
        go.SetActive(false);
        go.transform.position = at;
        go.AddComponent<NetView>();
        T spawn = go.AddComponent<T>();
        spawn.dispositionOptions.m_disposition = disposition;
        spawn.patrolOptions.onPatrol = route != null;
        spawn.patrolOptions.pathObj = route;
        spawn.m_spawnFloorNumber = 1;
        go.SetActive(true);
        return spawn;
    }

    /// <summary>
    /// A cover point just ahead of player 1's spawn with a guard's spawner behind it: the guard faces away from the
    /// player, whom he has never seen.
    /// </summary>
    public static EnemySpawn CoverWithAGuardBehind()
    {
        GameObject go = new GameObject("CoverPoint");
        go.transform.position = new Vector3(0f, 0f, 0.3f);
        go.AddComponent<NetView>();
        go.AddComponent<BoxCollider>().enabled = false;
        go.AddComponent<CoverPoint>().m_ShadowVolume = new GameObject("ShadowVolume");
        return Spawner<EnemySpawn>(new Vector3(0f, 0f, 1.2f));
    }

    /// <summary>
    /// The character a spawner has spawned.
    /// </summary>
    public static T Spawned<T>(Spawner spawner) where T : MovingEntity
    {
        return spawner.ObjectsSpawned().Single().GetComponent<T>();
    }

    /// <summary>
    /// A civilian spawned standing at <paramref name="at"/> in the running level, by an NPCSpawn placed there.
    /// </summary>
    public static AINPC SpawnCivilian(Vector3 at)
    {
        NPCSpawn spawn = Spawner<NPCSpawn>(at);
        RunUntil(() => spawn.ObjectsSpawned().Any(), 5);
        return Spawned<AINPC>(spawn);
    }

    /// <summary>
    /// A closed route of patrol nodes under one NodeManager, as a level lays them out.
    /// </summary>
    public static GameObject Route(params Vector3[] points)
    {
        GameObject route = new GameObject("Route");
        route.SetActive(false);
        Node[] nodes = new Node[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            GameObject node = new GameObject("Node" + i);
            node.transform.SetParent(route.transform, false);
            node.transform.position = points[i];
            node.AddComponent<SphereCollider>().isTrigger = true;
            nodes[i] = node.AddComponent<Node>();
        }
        for (int i = 0; i < nodes.Length; i++)
        {
            nodes[i].m_nextNode = nodes[(i + 1) % nodes.Length];
            nodes[i].m_previousNode = nodes[(i + nodes.Length - 1) % nodes.Length];
        }
        route.AddComponent<NodeManager>();
        route.SetActive(true);
        return route;
    }

    /// <summary>
    /// A level's trigger: a 2 m volume at <paramref name="at"/> with one condition, firing <paramref name="targets"/>.
    /// </summary>
    public static TriggerCollider CreateTrigger(Vector3 at, TriggerCondition.TriggerType type, TriggerCondition.TriggerBy by, params TriggerTarget[] targets)
    {
        GameObject go = new GameObject("Trigger");
        go.transform.position = at;
        go.AddComponent<NetView>();
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2f, 2f, 2f);
        TriggerConditionComponent condition = go.AddComponent<TriggerConditionComponent>();
        condition.m_triggerCondition.m_triggerType = type;
        condition.m_triggerCondition.m_triggerBy = by;
        TriggerCollider trigger = go.AddComponent<TriggerCollider>();
        trigger.m_triggerLogic.m_conditions.Add(condition);
        trigger.m_triggerLogic.m_triggerTargets = targets;
        return trigger;
    }
}
