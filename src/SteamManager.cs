using System;
using System.Text;

using UnityEngine;
using UnityEngine.SceneManagement;

using System.Collections.Generic;

using Steamworks;

// wrapper for Steamworks library

[DisallowMultipleComponent]
class SteamManager : GenericDeterministicUpdateObject
{
    /// <summary>
    /// Steam callbacks are pumped from DUOUpdate, so only the per-frame update is enabled; fixed
    /// and late updates have nothing to run.
    /// </summary>
    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }
    public override bool DoUpdate { get { return true; } }

    /// <summary>
    /// Static so it survives the instance being destroyed; set only after SteamAPI.Init succeeds,
    /// and a later Awake that sees it set throws instead of initializing again.
    /// </summary>
    private static bool s_EverInitialized = false;

    private static SteamManager s_instance = null;

    /// <summary>
    /// Stays false if restart, DLL loading or Init fails, which makes update, shutdown and the
    /// warning hook skip every Steam call.
    /// </summary>
    private bool m_bInitialized = false;

    /// <summary>
    /// Held in a field so the delegate handed to native code is not collected while Steam can still
    /// call it.
    /// </summary>
    private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

    private UserManager m_userManager;

    public static bool Initialized
    {
        // True only while a live instance exists and its own Init succeeded.
        get { return s_instance != null && s_instance.m_bInitialized; }
    }

    static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }


    //a steam overlay activated flag
    private static bool m_steamOverlayActivated = false;
    public static bool SteamOverlayActivate { get { return m_steamOverlayActivated; } }

    // callback for when the steam overlay activates/deactivates
    Callback<GameOverlayActivated_t> m_gameOverlayActivate;

    // save the null action maps for when we need to turn them off
    protected Dictionary<PlayerControls, long> m_overlayNullActionMaps = new Dictionary<PlayerControls, long>();

    protected override void Awake()
    {
        base.Awake();

        // Taken before the duplicate check, so even an instance that destroys itself has read it.
        m_userManager = UserManager.Instance;
    
        // Only one instance of SteamManager at a time!
        if (s_instance != null)
        {
            // Destroys only this component, not its GameObject; OnDestroy then skips shutdown
            // because s_instance points at the first instance.
            Destroy(this);
            return;
        }
        s_instance = this;

        if (s_EverInitialized)
        {
            // This is almost always an error.
            // The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
            // and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
            // You should never call Steamworks functions in OnDestroy, always prefer OnDisable if you can.
            throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
        }

        // Failures here are logged but startup continues, so Init below may still run against
        // mismatched binaries.
        if (!Packsize.Test())
        {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
        }

        try
        {
            // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
            // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
            // Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
            // remove steam_appid.txt from the game depot. eg: "(AppId_t)480" or "new AppId_t(480)".
            // See the Valve documentation for more information: https://partner.steamgames.com/doc/api/steam_api#SteamAPI_RestartAppIfNecessary
            if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid))
            {
                // Steam relaunches the game itself, so this process must exit without
                // initializing.
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        { // We catch this exception here, as it will be the first occurrence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

            // The native library could not be loaded, so no Steamworks call can work in this
            // session.
            Application.Quit();
            return;
        }


        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline language="none"]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline language="none"]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
		// https://partner.steamgames.com/doc/api/steam_api#SteamAPI_Init
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
            // Leaves s_EverInitialized false and registers no overlay callback, so the game runs
            // without Steam.
            return;
        }

        s_EverInitialized = true;

        if (Initialized)
        {
            // Registered only after a successful Init, because callbacks are delivered through
            // RunCallbacks, which is skipped otherwise.
            m_gameOverlayActivate = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Reclaims the singleton slot if it was cleared while this component still exists.
        if (s_instance == null)
        {
            s_instance = this;
        }

        if (!m_bInitialized)
        {
            return;
        }

        // Installed once per instance; repeated enable/disable cycles do not stack hooks.
        if (m_SteamAPIWarningMessageHook == null)
        {
            // Set up our callback to recieve warning messages from Steam.
            // You must launch with "-debug_steamapi" in the launch args to recieve warnings.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }
    }

    // This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
    protected override void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;

            if (m_bInitialized)
            {
                // Only the instance that owns the singleton shuts down, so a destroyed duplicate
                // cannot end the session of the first.
                SteamAPI.Shutdown();
            }
        }

        base.OnDestroy();
    }

    // DeterministicUpdate - placed in core to make sure this is updated before any GUI is updated
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (m_bInitialized)
        {
            // Dispatches pending Steam callbacks, including the overlay one, on this update
            // thread.
            SteamAPI.RunCallbacks();
        }
    }

    // this is the callback handler for the gameoverlay. it gets called when the overlay gets toggled by pressing shift+tab for
    // example. the boolean parameter tells you whether the overlay has been entered or left. on entering, the game is paused
    // and local player input is blocked; on leaving, input is restored. additionally set a bool to save the state of the overlay
    // for code independent of the gameoverlay. see PauseWhenSteamOverlayEnabled()
    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        if (pCallback.m_bActive > 0)
        {
            PauseWhenSteamOverlayEnabled();
        }
        else
        {
            // Pops exactly the map tokens saved when the overlay opened; players without a saved
            // token are left alone.
            foreach (UserManager.Player player in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                if (m_overlayNullActionMaps.ContainsKey(player.PlayerControls))
                {
                    player.PlayerControls.PopActiveMap(m_overlayNullActionMaps[player.PlayerControls]);
                }
            }

            m_steamOverlayActivated = false;
            // Cleared so the next overlay opening can Add the same PlayerControls keys without a
            // duplicate-key exception.
            m_overlayNullActionMaps.Clear();
        }
    }

    // this is called by OnGameOverlayActivated to pause the game if the boolean parameter is true
    private void PauseWhenSteamOverlayEnabled()
    {
        var pauseMenuController = FindObjectOfType<UI_PauseMenuController>();
        // Without a pause menu nothing is paused, no input is blocked, and the overlay flag stays
        // false.
        if (pauseMenuController != null && m_userManager != null)
        {
            // ask the pause menu to get the local lead player if available to pause the game
            if (UI_PauseMenuController.PauseMenuEnabled && NetManager.NetOfflineMode && !PauseManager.GamePaused)
            {
                UserManager.Player leadPlayer = m_userManager.GetLocalLeadPlayer(true);
                if (leadPlayer != null)
                {
                    pauseMenuController.OnPause(leadPlayer);
                }
            }

            // for each player map each player's action map to the null map (nothing may happen)
            foreach (UserManager.Player player in m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                // Keeps the token returned by PushActiveMap so the pop on close removes this push
                // and not some other map.
                m_overlayNullActionMaps.Add(player.PlayerControls, player.PlayerControls.PushActiveMap(PlayerControls.ActionMap.Null, 35)); // 35 = GenericUpdatePriorities.kPausedGame
            }

            m_steamOverlayActivated = true;
        }
    }
}
