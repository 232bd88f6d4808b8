using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;

// Tests boot the game on this machine: the game server address points at a closed loopback port unless a test
// starts the game server stand-in.
static class TestSettings
{
    public const string NoServer = "http://127.0.0.1:9";

    [ModuleInitializer]
    internal static void PointAtThisMachine()
    {
        Bootstrap.CmdLineOptions.ServerAddress = NoServer;
    }
}

// The boot and reset steps the test classes share: each test is a run of the game of its own.
static class GameBoot
{
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;

    // Single player: this machine owns every character, as in the game's offline mode.
    public static void StartOfflineRun()
    {
        EngineLoop.Reset();
        NetManager.offlineMode = true;
    }

    public static void EndRun()
    {
        EngineLoop.Reset();
        NetManager.offlineMode = false;
        NetConfig.MadeOnlineOrOfflineChoice = false;
        ResetLevelLoadState();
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

    public static void CreateGameLogic(bool withObjectSpawner = false)
    {
        GameObject logic = new GameObject("GameLogic");
        logic.AddComponent<NetView>();
        logic.AddComponent<AIDirector>();
        logic.AddComponent<LastKnownPositionManager>();
        if (withObjectSpawner)
        {
            logic.AddComponent<ObjectSpawner>();
        }
        logic.AddComponent<GameLogic>();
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
    /// Boots offline (the title screen's choice), loads a level that holds a spawn point and the player spawner, and
    /// lets the level create the local player and enter the execution phase (at most 600 frames).
    /// </summary>
    public static void BootOfflineWithPlayerSpawner(Vector3 player2SpawnAt)
    {
        NetConfig.MadeOnlineOrOfflineChoice = true;
        StartBootstrap();
        CreateSpawnPoint().m_player2SpawnLocation.transform.position = player2SpawnAt;
        new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
        CreateGameLogic();
        RunUntil(() => GameLogic.GameplayPhase == GameLogic.Phase.Execution, 600);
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

    public static AINPC CreateAI(Vector3 at)
    {
        GameObject go = new GameObject("AI0");
        go.transform.position = at;
        go.AddComponent<NetView>();
        go.AddComponent<Health>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<CapsuleCollider>().isTrigger = true;
        go.AddComponent<RichAI>();
        go.AddComponent<RVOController>();
        go.AddComponent<AnimatedObject>();
        go.AddComponent<BehaviourStack>();
        go.AddComponent<DecisionNPC>();
        go.AddComponent<AINPCObserved>();
        AINPC ai = go.AddComponent<AINPC>();
        ai.BehaviourStack.AddToStackWithoutPreservation(ScriptableObject.CreateInstance<NullBehaviour>());
        return ai;
    }

    /// <summary>
    /// The parameters the characters' animator controller (an art asset) declares, by the types the code sets them with.
    /// </summary>
    public static void GiveControllerParameters(Animator animator)
    {
        foreach (string name in "AimingGunFloat ArmAngle HoldingRifleMask IKGrabAnimationType LevelTransitionType LocomotionType MeleeAttackType ReloadVariantType ShotReactionType SittingIdleType Speed ThrowType TurnAngle VelX VelZ".Split(' '))
        {
            animator.SetFloat(name, 0f);
        }
        foreach (string name in "AimingGun AimingGunRetracted AimingItem IdlePlaying LeftArmFull LockOutStrafe LowerPistolArms MeleeAttack PickingUpItem PreviousSneakValue Reporting RightStickEngaged Scared ShotFired Throw VentInteractionActive".Split(' '))
        {
            animator.SetBool(name, false);
        }
        foreach (string name in "AbilityInteraction CoverInteraction DoorInteraction ExplosionReaction GeneralInteraction GunAimType HeldWeaponType HumanInteraction HumanReaction IKGrab IdleType InteractStrafe LadderInteraction LevelTransition MeleeInteraction MeleeReaction PickUpHeight PreviousSitting Reload SeatDeathType ShotBehindReact ShotReaction SneakType Stunned TacticalGesture TakeDownInteraction TakeDownReaction ThreatenInteraction ThreatenReaction TurningIndicator VentInteraction".Split(' '))
        {
            animator.SetInteger(name, 0);
        }
    }

    public static AINormal CreateGuard(Vector3 position, DispositionOptions.Disposition disposition = DispositionOptions.Disposition.Still, GameObject patrolPath = null)
    {
        // As a prefab instance: every component is there before any Awake runs.
        GameObject go = new GameObject("Guard");
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<NetView>();
        go.AddComponent<Health>();
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<CapsuleCollider>().isTrigger = true;
        go.AddComponent<RichAI>();
        go.AddComponent<RVOController>();
        GiveControllerParameters(go.AddComponent<Animator>());
        go.AddComponent<AnimatedObject>();
        go.AddComponent<VisionSenseTarget>();
        go.AddComponent<BehaviourStack>();
        go.AddComponent<AIInventory>();
        go.AddComponent<AITraits>();
        go.AddComponent<AIThreatEventCache>();
        go.AddComponent<AIVO>();
        go.AddComponent<ClassType>();
        go.AddComponent<AICombat>();
        go.AddComponent<AINormalObserved>();
        AINormal guard = go.AddComponent<AINormal>();
        go.SetActive(true);
        // As CharacterSpawn.SetupCharacter does.
        DispositionOptions.Disposition dispositionType = disposition;
        DispositionBehaviour dispositionBehaviour = ScriptableObject.CreateInstance<DispositionBehaviour>();
        dispositionBehaviour.Init(new DispositionOptions { m_disposition = dispositionType }, new PatrolOptions { onPatrol = patrolPath != null, pathObj = patrolPath });
        guard.BehaviourStack.AddToStackWithoutPreservation(dispositionBehaviour);
        return guard;
    }
}
