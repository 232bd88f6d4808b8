/*
 * Fades a full-screen texture over the GUI and, once the screen is fully covered, either switches
 * the gameplay phase or loads a scene, showing a loading-screen UI with a progress bar while an
 * asynchronous load runs. FadeOut resets alpha to 0 and stores a pending name; each DUOUpdate
 * advances alpha through CalculateFade and acts on that name when alpha reaches 1. The
 * asynchronous path runs loadLevelAsync through stages whose progress ranges come from attributes
 * on LevelLoadAsyncStage. LevelLoadStateChanged then raises progress further and calls FadeIn once
 * the level reports Loaded. The game stays paused from the start of a scene load until FadeIn
 * releases the pause token.
 */
using System;
using System.Collections;
using UnityEngine;
using ExtensionMethods;

public class FadeinOut : GenericDeterministicUpdateObject, ILevelState, IFinalOverlayGUIUnderling
{
    public Texture2D fadeTexture;
    public GameObject m_UIPrefab;
    private GameObject m_uiInstance;
    private UI_LoadingScreenController m_loadingScreenController;

    // Pausing.
    private PauseManager.PauseToken m_pauseToken;

    // Fade state info.
    private float alpha;
    /// <summary>
    /// +1 while covering the screen and -1 while uncovering it; it scales fadeSpeed, so with 0.2 a
    /// full fade takes about five seconds of real time.
    /// </summary>
    private float fadeDir;
    public float fadeSpeed = 0.2f;
    /// <summary>
    /// Real time, not game time, so the fade keeps its speed whatever the game's time scale is.
    /// </summary>
    private float lastUpdateTime;

    private UserManager m_userManager;

    // Target level.
    private string m_levelToLoad;
    /// <summary>
    /// Keeps the scene name after m_levelToLoad is cleared so the delegate can still receive it on
    /// the following update.
    /// </summary>
    private string m_synchronousLevelToLoad;
    private LevelLoading m_levelLoadingDelegate;
    /// <summary>
    /// Mirrors the last SetActive call on the UI instance so UIInstanceActive can skip redundant
    /// calls.
    /// </summary>
    private bool m_uiInstanceActive;
    /// <summary>
    /// One-shot HUD flags: FadeIn clears the enable flag and FadeOut clears the disable flag, so
    /// each fade toggles the HUD at most once.
    /// </summary>
    private bool m_doneHUDEnable;
    private bool m_doneHUDDisable;
    /// <summary>
    /// Set by loadLevelAsync and cleared when the level reports Loaded; while set, the overlay
    /// shows the loading UI instead of the fade texture.
    /// </summary>
    private bool m_LoadingBegun;

    public Texture2D progressBarTexture;
    public int progressBarHeight = 20;
    /// <summary>
    /// Fraction from 0 to 1: the async stages fill 0 to 0.8 and level load states fill 0.825 to
    /// 0.975.
    /// </summary>
    private float m_levelLoadAsyncProgress;
    private LevelData m_levelData;

    public static EnumCacheContiguous<LevelLoadAsyncStage> LevelLoadAsyncStageCache = new EnumCacheContiguous<LevelLoadAsyncStage>();

    /// <summary>
    /// Unity draws lower GUI.depth values on top, so -1000 keeps the fade above other GUI.
    /// </summary>
    private int drawDepth = -1000;

    /// <summary>
    /// Counts started instances; Start increments it, OnDestroy decrements it, and a second
    /// instance is reported as an error.
    /// </summary>
    private static int FadeCount = 0;

    #region ILevelState

    /// <summary>
    /// On Loaded, unless the level forces an exit to the main menu, progress is reset to 0 and the
    /// screen fades in. In the menu scene with alpha already 0 there is nothing to uncover, so the
    /// fade is skipped.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Loaded)
        {
            if (m_levelData == null)
            {
                m_levelData = (LevelData)PersistentScripts.LevelData;
            }
            if (m_levelData != null && !m_levelData.ForceExitToMainMenu)
            {
                // Always fade in when loaded...except when we're on the master scene with fade being 0.
                if (!(Helpers.IsInMenuScene() && alpha == 0f))
                {
                    // We're done!
                    m_levelLoadAsyncProgress = 0f;
                    FadeIn();
                    m_LoadingBegun = false;
                }
            }
        }

        // Runs only while an async load has put progress above zero. Loaded has just reset it to
        // 0, so that state never lands here and the bar is not pushed forward again.
        if (m_levelLoadAsyncProgress > 0f)
        {
            switch (state)
            {
                case LevelData.LevelLoadState.LoadingData:
                    m_levelLoadAsyncProgress = 0.825f;
                    break;

                case LevelData.LevelLoadState.DataLoaded:
                    m_levelLoadAsyncProgress = 0.85f;
                    break;

                case LevelData.LevelLoadState.SpawningProxyItems:
                    m_levelLoadAsyncProgress = 0.875f;
                    break;

                case LevelData.LevelLoadState.CreatePlayers:
                    m_levelLoadAsyncProgress = 0.9f;
                    break;

                case LevelData.LevelLoadState.Spawning:
                    m_levelLoadAsyncProgress = 0.925f;
                    break;

                case LevelData.LevelLoadState.SpawningDelay:
                    m_levelLoadAsyncProgress = 0.95f;
                    break;

                case LevelData.LevelLoadState.LevelReady:
                    m_levelLoadAsyncProgress = 0.975f;
                    break;
            }
        }
    }

    #endregion ILevelState

    #region DGUO

    /// <summary>
    /// Only DUOUpdate is requested from the deterministic update system.
    /// </summary>
    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return true; }
    }

    #endregion DGUO

    #region ILevelState

    /// <summary>
    /// Set right after a synchronous LoadScene; the next DUOUpdate invokes the delegate and clears
    /// it.
    /// </summary>
    public bool SynchronousLoadNeedsToRunDelegate { get; set; }

    /// <summary>
    /// Holds the start and end fractions of the progress bar for one stage; loadLevelAsync
    /// interpolates the stage's operation progress within that range.
    /// </summary>
    private class LevelLoadAsyncStageAttribute : Attribute
    {
        public LevelLoadAsyncStageAttribute(float startPercentage, float endPercentage)
        {
            StartPercentage = startPercentage;
            EndPercentage = endPercentage;
        }

        public float StartPercentage { get; private set; }

        public float EndPercentage { get; private set; }
    }

    /// <summary>
    /// The ranges follow one another from 0 to 0.8 in load order; LoadFinished has no range of its
    /// own.
    /// </summary>
    public enum LevelLoadAsyncStage
    {
        [LevelLoadAsyncStageAttribute(0f, 0f)]
        LoadFinished,

        [LevelLoadAsyncStageAttribute(0f, 0.05f)]
        LoadEmptyScene,

        [LevelLoadAsyncStageAttribute(0.05f, 0.1f)]
        UnloadUnusedAssets,

        [LevelLoadAsyncStageAttribute(0.1f, 0.25f)]
        GCCollect,

        [LevelLoadAsyncStageAttribute(0.25f, 0.65f)]
        LoadActualScene,

        [LevelLoadAsyncStageAttribute(0.65f, 0.8f)]
        LoadComplete,
    }

    /// <summary>
    /// Walks every stage index through the same cache and attribute lookups that
    /// GetLevelLoadAsyncStagePercentages makes later; the values it reads are not kept. The loop
    /// assumes the enum values run from 0 without gaps.
    /// </summary>
    public static void PrePopulateLevelLoadAsyncStageCache()
    {
        for (Int32 loop = 0, n = Enum.GetValues(typeof(LevelLoadAsyncStage)).Length; loop < n; ++loop)
        {
            Enum key = LevelLoadAsyncStageCache.Get(loop);
            var startPercentage = EnumHelpers.GetAttribute<FadeinOut.LevelLoadAsyncStageAttribute>(ref key).StartPercentage;
            var endPercentage = EnumHelpers.GetAttribute<FadeinOut.LevelLoadAsyncStageAttribute>(ref key).EndPercentage;
        }
    }

    /// <summary>
    /// If the lookup throws, the exception is logged and both outputs stay 0. Callers ignore the
    /// result, so Lerp(0, 0, x) gives 0 and the Max in loadLevelAsync keeps the bar where it was.
    /// </summary>
    private static bool GetLevelLoadAsyncStagePercentages(LevelLoadAsyncStage stage, out float start, out float end)
    {
        bool successFlag = true;
        start = end = 0f;
        try
        {
            Enum enumKey = LevelLoadAsyncStageCache.Get((Int32)stage);
            start = EnumHelpers.GetAttribute<FadeinOut.LevelLoadAsyncStageAttribute>(ref enumKey).StartPercentage;
            end = EnumHelpers.GetAttribute<FadeinOut.LevelLoadAsyncStageAttribute>(ref enumKey).EndPercentage;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            successFlag = false;
        }
        return successFlag;
    }

    #endregion ILevelState

    private bool UIInstanceActive
    {
        get { return m_uiInstanceActive; }

        set
        {
            // No use in calling SetActive if it's the same bool
            if (m_uiInstanceActive != value)
            {
                ForceUIInstanceActive(value);
            }
        }
    }

    /// <summary>
    /// Calls SetActive unconditionally, as Start needs because the cached flag starts false
    /// whatever state the prefab instance is in.
    /// </summary>
    private void ForceUIInstanceActive(bool value)
    {
        m_uiInstance.SetActive(value);
        m_uiInstanceActive = value;
    }

    #region Standard Methods

    /// <summary>
    /// The loading UI is created once and marked DontDestroyOnLoad so it survives the scene changes
    /// it covers; it starts hidden.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // Save when we started.
        lastUpdateTime = Time.realtimeSinceStartup;
        m_uiInstance = Instantiate(m_UIPrefab);
        m_loadingScreenController = m_uiInstance.GetComponent<UI_LoadingScreenController>();
        DontDestroyOnLoad(m_uiInstance);
        ForceUIInstanceActive(false);
        m_userManager = UserManager.Instance;
        ++FadeCount;
        if (FadeCount > 1)
        {
            Debug.LogError("Start called on FadeInOut when we already have one.", this);
        }
    }

    /// <summary>
    /// Registered only while enabled, so DoSomeOverlayGUI is driven by OnGUIOverlord.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        OnGUIOverlord.RegisterOnGUIOverlayUnderling(this);
    }

    protected override void OnDisable()
    {
        OnGUIOverlord.UnRegisterOnGUIOverlayUnderling(this);
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        --FadeCount;
        base.OnDestroy();
    }

    /// <summary>
    /// Delta is capped at 0.1 s. For example, after a one-second stall alpha moves only 0.1 × 0.2 =
    /// 0.02 instead of 0.2, while at 60 fps it moves about 0.0033 per update.
    /// </summary>
    private void CalculateFade()
    {
        // Get how much to fade. This assumes we're not pausing game. :)
        // Make sure to limit frame rate lowering to cause too much stuttering.
        float deltaTime = Mathf.Min(Time.realtimeSinceStartup - lastUpdateTime, 0.1f);
        alpha += fadeDir * fadeSpeed * deltaTime;

        // Force it into limts, just to be safe.
        alpha = Mathf.Clamp01(alpha);

        // Save the time.
        lastUpdateTime = Time.realtimeSinceStartup;
    }

    #endregion Standard Methods

    /// <summary>
    /// Either shows the loading UI and feeds it progress, or hides it and draws the fade texture at
    /// the current alpha and handles HUD toggling.
    /// </summary>
    public void DoSomeOverlayGUI()
    {
        if (m_LoadingBegun)
        {
            UIInstanceActive = true;
            m_loadingScreenController.LoadProgress = m_levelLoadAsyncProgress;
            UI_NotificationSystem.LoadProgress = m_levelLoadAsyncProgress;
        }
        else
        {
            UIInstanceActive = false;
            // Calculate the GUI alpha.
            if (alpha > 0)
            {
                // Gotta love those color types.
                Color guiColor = GUI.color;
                guiColor.a = alpha;
                GUI.color = guiColor;
                GUI.depth = drawDepth;
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeTexture);
            }

            // During the Execution phase outside the safe house, the HUD is hidden once the screen
            // is more than three quarters covered.
            if (!m_doneHUDDisable
                && GameLogic.GameplayPhase == GameLogic.Phase.Execution
                && alpha > 0.75f
                && !Helpers.IsInSafeHouse())
            {
                StartCoroutine(EnableHUD(false));
                m_doneHUDDisable = true;
            }
            // Shows the HUD again once alpha drops below 0.75 after a FadeIn, including the first
            // frames after start, when the flag is still false, and lets the pause menu open.
            if (!m_doneHUDEnable
                && GameLogic.GameplayPhase == GameLogic.Phase.Execution
                && alpha < 0.75f
                && !Helpers.IsInSafeHouse())
            {
                StartCoroutine(EnableHUD(true));
                m_doneHUDEnable = true;
                UI_PauseMenuController.Instance.PauseMenuCanOpen = true;
            }
        }
    }

    /// <summary>
    /// Waits for the end of the frame so the HUD change is not made in the middle of the current
    /// GUI pass.
    /// </summary>
    private IEnumerator EnableHUD(bool enable)
    {
        yield return new WaitForEndOfFrame();
        m_userManager.EnableHud(enable);
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Acts only when fully covered with a non-empty pending name; a null or empty name makes
        // FadeOut a plain fade.
        if (alpha >= 1 && m_levelToLoad != null && m_levelToLoad.Length > 0)
        {
            GameLogic.Phase phase = GameLogic.Phase.Invalid;
            // A name that parses as a GameLogic.Phase only switches the phase and fades straight
            // back in, with no scene load or pause.
            if (EnumExtensions.TryParse(phase, m_levelToLoad, out phase))
            {
                GameLogic.GameplayPhase = phase;
                FadeIn();
            }
            else
            {
                if (m_levelData == null)
                {
                    m_levelData = (LevelData)PersistentScripts.LevelData;
                }
                // Level data and game logic are told to unload and clean up before any scene
                // change starts.
                if (m_levelData != null)
                {
                    m_levelData.SetLevelUnloading();
                }

                GameLogic gameLogicInstance = GameLogic.Instance;
                if (gameLogicInstance != null)
                {
                    gameLogicInstance.CleanUp();
                }

                // Pause during level loading
                if (m_pauseToken == null)
                {
                    // Pauses only if FadeOut was not given a token that is already held.
                    m_pauseToken = PauseManager.PauseGame(true);
                }

                if (NetConfig.NetLevelLoadMethod == NetConfig.LevelLoadingMode.Asynchronous)
                {
                    StartCoroutine(loadLevelAsync(m_levelToLoad));
                }
                else
                {
                    if (m_levelData != null)
                    {
                        m_levelData.SetSceneLoading();
                    }
                    // The delegate is not run here; the flag set below defers it to the next
                    // update.
                    Helpers.LoadScene(m_levelToLoad);
                    m_synchronousLevelToLoad = m_levelToLoad;
                    SynchronousLoadNeedsToRunDelegate = true;
                }
            }

            // Cleared on both paths so the load runs once. The synchronous branch below invokes
            // the delegate on the next update with the name saved before this clear.
            m_levelToLoad = String.Empty;
        }
        else if (SynchronousLoadNeedsToRunDelegate == true)
        {
            if (m_levelLoadingDelegate != null)
            {
                m_levelLoadingDelegate(m_synchronousLevelToLoad);
            }
            SynchronousLoadNeedsToRunDelegate = false;
        }

        // Runs after the load decision; alpha stays clamped at 1 with fadeDir +1 until FadeIn.
        CalculateFade();
    }

    /// <summary>
    /// Coroutine that loads the empty scene, unloads unused assets, runs a GC and then loads the
    /// target scene, advancing m_levelLoadAsyncProgress through each stage's range.
    /// </summary>
    IEnumerator loadLevelAsync(string levelToLoad)
    {
        m_levelLoadAsyncProgress = 0f;
        AsyncOperation asyncOperation = null;
        var log = DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress);
        m_LoadingBegun = true;
        UIInstanceActive = true;
        // Yields one frame so the loading UI can appear before the heavy work starts.
        yield return null;

        // Stage - Load the empty scene for cleanup
        LevelLoadAsyncStage m_levelLoadAsyncStage = LevelLoadAsyncStage.LoadEmptyScene;
        if (log) { DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress, "(Stage 1) m_levelLoadAsyncStage = {0}", m_levelLoadAsyncStage); }
        float startPercent, endPercent;
        GetLevelLoadAsyncStagePercentages(m_levelLoadAsyncStage, out startPercent, out endPercent);
        asyncOperation = Helpers.LoadSceneAsync(Helpers.EmptySceneLevelName);
        asyncOperation.priority = int.MaxValue;
        while (!asyncOperation.isDone)
        {
            // Max keeps the bar from moving backwards. For example, operation progress 0.5 in
            // LoadEmptyScene gives Lerp(0, 0.05, 0.5) = 0.025.
            m_levelLoadAsyncProgress = Mathf.Max(m_levelLoadAsyncProgress, Mathf.Lerp(startPercent, endPercent, asyncOperation.progress));
            yield return null;
        }
        asyncOperation = null;

        // Stage - UnloadUnusedAssets
        m_levelLoadAsyncStage = LevelLoadAsyncStage.UnloadUnusedAssets;
        if (log) { DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress, "(Stage 2) m_levelLoadAsyncStage = {0}", m_levelLoadAsyncStage); }
        GetLevelLoadAsyncStagePercentages(m_levelLoadAsyncStage, out startPercent, out endPercent);
        asyncOperation = Resources.UnloadUnusedAssets();
        asyncOperation.priority = int.MaxValue;
        while (!asyncOperation.isDone)
        {
            m_levelLoadAsyncProgress = Mathf.Max(m_levelLoadAsyncProgress, Mathf.Lerp(startPercent, endPercent, asyncOperation.progress));
            yield return null;
        }
        asyncOperation = null;

        // Stage - GC Collect
        m_levelLoadAsyncStage = LevelLoadAsyncStage.GCCollect;
        if (log) { DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress, "(Stage 3) m_levelLoadAsyncStage = {0}", m_levelLoadAsyncStage); }
        GetLevelLoadAsyncStagePercentages(m_levelLoadAsyncStage, out startPercent, out endPercent);
        GC.Collect();
        // GC.Collect blocks, so the bar jumps straight to the stage end, 0.25.
        m_levelLoadAsyncProgress = endPercent;
        yield return null;

        // Stage - Actual level loading
        m_levelLoadAsyncStage = LevelLoadAsyncStage.LoadActualScene;
        if (log) { DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress, "(Stage 4) m_levelLoadAsyncStage = {0}", m_levelLoadAsyncStage); }
        GetLevelLoadAsyncStagePercentages(m_levelLoadAsyncStage, out startPercent, out endPercent);
        if (m_levelData != null)
        {
            m_levelData.SetSceneLoading();
        }
        asyncOperation = Helpers.LoadSceneAsync(levelToLoad);
        asyncOperation.priority = int.MaxValue;
        // Don't allow scene activation until the scene is fully loaded.
        asyncOperation.allowSceneActivation = false;
        Single currProgress = 0f;
        // With scene activation disabled, Unity holds progress at 0.9 until activation is allowed,
        // so this loop ends at about Lerp(0.25, 0.65, 0.9) = 0.61.
        while (asyncOperation.progress < 0.9f)
        {
            m_levelLoadAsyncProgress = Mathf.Max(m_levelLoadAsyncProgress, Mathf.Lerp(startPercent, endPercent, asyncOperation.progress));
            if (asyncOperation.progress > currProgress)
            {
                if (log) { DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress, "(Stage 4) m_levelLoadAsyncStage = {0} = m_levelLoadAsyncProgress={1}", m_levelLoadAsyncStage, m_levelLoadAsyncProgress); }
                currProgress = asyncOperation.progress;
            }
            yield return null;
        }

        // Activation lets progress reach 1, which takes the bar to 0.65.
        asyncOperation.allowSceneActivation = true;
        while (!asyncOperation.isDone)
        {
            m_levelLoadAsyncProgress = Mathf.Max(m_levelLoadAsyncProgress, Mathf.Lerp(startPercent, endPercent, asyncOperation.progress));
            if (log) { DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress, "(Stage 4) LoadActualScene m_asyncOperation.progress = {0}", asyncOperation.progress); }
            yield return null;
        }
        asyncOperation = null;

        // Stage - LoadComplete
        m_levelLoadAsyncStage = LevelLoadAsyncStage.LoadComplete;
        if (log) { DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress, "(Stage 5) m_levelLoadAsyncStage = {0}", m_levelLoadAsyncStage); }
        GetLevelLoadAsyncStagePercentages(m_levelLoadAsyncStage, out startPercent, out endPercent);
        // Let level finish loading...by activating level scene.
        if (m_levelLoadingDelegate != null)
        {
            // The delegate runs only after the new scene is active.
            m_levelLoadingDelegate(levelToLoad);
        }
        // Sets 0.8; LevelLoadStateChanged then sets 0.825 to 0.975 as level data reports its
        // states.
        m_levelLoadAsyncProgress = endPercent;

        // Stage - LoadFinished
        m_levelLoadAsyncStage = LevelLoadAsyncStage.LoadFinished;
        if (log) { DebugHelpers.LogFormat(DebugHelpers.LogGroup.LevelLoadUnloadAsyncProgress, "(Stage 6) m_levelLoadAsyncStage = {0}", m_levelLoadAsyncStage); }
    }

    /// <summary>
    /// Starts fully covered and uncovers the screen, releasing whatever pause token FadeOut or
    /// DUOUpdate stored.
    /// </summary>
    public void FadeIn()
    {
        alpha = 1;
        fadeDir = -1;

        PauseManager.UnPauseGame(ref m_pauseToken);

        m_doneHUDEnable = false;
    }

    /// <summary>
    /// Always restarts from alpha 0. The prePausedToken replaces the stored token; if it is null,
    /// DUOUpdate pauses when the scene load begins.
    /// </summary>
    public void FadeOut(string levelToLoad, LevelLoading levelLoadingDelegate = null, PauseManager.PauseToken prePausedToken = null)
    {
        alpha = 0;
        fadeDir = 1;
        m_levelToLoad = levelToLoad;
        m_levelLoadingDelegate = levelLoadingDelegate;

        m_doneHUDDisable = false;

        m_pauseToken = prePausedToken;
    }

    /// <summary>
    /// Receives the scene name after activation on the async path or one update after LoadScene on
    /// the synchronous path; phase names never invoke it.
    /// </summary>
    public delegate void LevelLoading(string name);

    /// <summary>
    /// Logs a warning but still returns the missing reference, so callers must check the result.
    /// </summary>
    public static FadeinOut GetFader()
    {
        var fader = (FadeinOut)PersistentScripts.FadeinOut;
        if (!fader)
        {
            Debug.LogWarning("Couldn't find FadeinOut from PersistentScripts");
        }
        return fader;
    }
}
