using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The UI views the code loads by path (src/Resources/Prefabs/UI), as a player meets them in a level: the briefing,
/// the HUD, the pause menu and its options, and the results screens.
/// </summary>
public class UIViewTests : IDisposable
{
    public UIViewTests()
    {
        GameBoot.StartOfflineRun();
    }

    public void Dispose()
    {
        GameBoot.EndRun();
    }

    static UserManager.Player P1 { get { return UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, false); } }

    /// <summary>
    /// Boots into the test level on keyboard and mouse, a floor under the player, and closes its briefing, as a
    /// player does, into play.
    /// </summary>
    static void BootIntoPlay(Action<GameObject> level = null)
    {
        GameBoot.BootLevel(logic =>
        {
            GameBoot.CreateFloor();
            level?.Invoke(logic);
        });
        GameBoot.RunFrames(2);
    }

    // Moves the mouse onto a menu option and clicks it.
    static void Click(GameObject option)
    {
        Vector3 at = option.transform.position;
        EngineLoop.FeedInput("mouse " + at.x + " " + (at.y + 10f));
        GameBoot.RunFrames(1);
        EngineLoop.FeedInput("mouse " + at.x + " " + at.y);
        GameBoot.RunFrames(1);
        EngineLoop.FeedInput("press Mouse0");
        GameBoot.RunFrames(2);
    }

    static GameObject PauseMenu(string path)
    {
        return UI_PauseMenuController.Instance.transform.Find("Menu/" + path).gameObject;
    }

    static void Press(string key)
    {
        EngineLoop.FeedInput("press " + key);
        GameBoot.RunFrames(5);
    }

    [Fact]
    public void TheBriefingOpensOnTheLevelAndAKeyClosesItIntoPlay()
    {
        BootIntoPlay();
        Assert.Contains(Resources.FindObjectsOfTypeAll<UI_BriefingScreenController>(), b => !b.gameObject.activeSelf);
        Assert.False(PauseManager.GamePaused);
        Assert.True(P1.Hud.HUDEnabled);
    }

    [Fact]
    public void EscapeOpensThePauseMenuAndResumeGoesBackToPlay()
    {
        BootIntoPlay();
        Assert.False(PauseMenu("PauseOptions").activeInHierarchy);
        Press("Escape");
        Assert.True(UI_PauseMenuController.PauseMenuActive);
        Assert.True(PauseManager.GamePaused);
        Assert.True(PauseMenu("PauseOptions").activeInHierarchy);

        Click(PauseMenu("PauseOptions/Resume"));
        Assert.False(PauseMenu("PauseOptions").activeInHierarchy);
        Assert.True(PauseManager.GamePaused);
        Assert.True(GameBoot.RunUntil(() => !PauseManager.GamePaused, 100));
        Assert.False(UI_PauseMenuController.PauseMenuActive);
        Assert.True(P1.Hud.HUDEnabled);
    }

    [Fact]
    public void RestartInThePauseMenuLoadsTheLevelAgain()
    {
        BootIntoPlay();
        GameLogic before = GameLogic.Instance;
        Press("Escape");
        Click(PauseMenu("PauseOptions/Restart"));
        Click(PauseMenu("RestartConfirm/Confirm"));
        Assert.True(GameBoot.RunUntil(() => GameLogic.Instance != null && GameLogic.Instance != before && GameLogic.GameplayPhase == GameLogic.Phase.Execution, 600));
        Assert.Equal(GameBoot.TestLevel, Helpers.GetLoadedSceneName());
    }

    // In play, the pause menu's options (the PC options menu).
    static UI_OptionsMenuPC OpenThePCOptions()
    {
        BootIntoPlay();
        Press("Escape");
        Click(PauseMenu("PauseOptions/Options"));
        return UnityEngine.Object.FindObjectOfType<UI_OptionsMenuPC>();
    }

    [Fact]
    public void ThePauseMenusPCOptionsToggleOnlyTheMusicAndKeepItInTheProfile()
    {
        UI_OptionsMenuPC options = OpenThePCOptions();

        Click(options.transform.Find("OptionsList/General").gameObject);
        Assert.True(options.transform.Find("General/Panel").gameObject.activeSelf);
        GameObject music = options.transform.Find("General/Panel/GeneralList/Music").gameObject;
        UI_OnOffController toggle = options.m_generalController.m_toggleMusicController;
        AudioManager audio = (AudioManager)PersistentScripts.AudioManager;
        Click(options.transform.Find("General/Panel/GeneralList/SFX").gameObject);
        Assert.Equal(1f, audio.GetUserVolume(AudioManager.Category.SFX));
        Click(music);
        Assert.True(toggle.ToggleStatus);
        Assert.Equal(1f, audio.GetUserVolume(AudioManager.Category.Music));
        Assert.True(P1.PlayerStats.Profile.GameOptions.GetBoolProfileValue(toggle.m_profileKey));

        // Music off leaves the sound effects and voice, and their saved volumes, as they were.
        Click(music);
        Assert.Equal(0f, audio.GetUserVolume(AudioManager.Category.Music));
        Assert.Equal(1f, audio.GetUserVolume(AudioManager.Category.SFX));
        Assert.Equal(1f, audio.GetUserVolume(AudioManager.Category.VO));
        Assert.Equal(1f, P1.PlayerStats.Profile.GameOptions.GetFloatProfileValue("Audio/SFXVolume"));
        Assert.False(P1.PlayerStats.Profile.GameOptions.GetBoolProfileValue(toggle.m_profileKey));
    }

    [Fact]
    public void TheCreditsInThePCOptionsRollToTheirEndByThemselves()
    {
        UI_OptionsMenuPC options = OpenThePCOptions();

        Click(options.transform.Find("OptionsList/Credits").gameObject);
        Assert.True(options.transform.Find("Credits/Panel").gameObject.activeSelf);
        bool rolledToTheEnd = false;
        options.transform.Find("Credits/Panel/Scroll").GetComponent<UI_CreditsScreenController>().AddCreditsFinishedCallback(() => rolledToTheEnd = true);
        // The game stays paused under the menu.
        Assert.True(GameBoot.RunUntil(() => rolledToTheEnd, 900));
        Assert.True(PauseManager.GamePaused);
    }

    [Fact]
    public void TheHUDShowsAHoldPromptAndHoldingFiresTheTrigger()
    {
        BootIntoPlay();
        GameObject shown = new GameObject("Shown");
        shown.SetActive(false);
        TriggerCollider trigger = GameBoot.CreateTrigger(Vector3.zero, TriggerCondition.TriggerType.ButtonHold, TriggerCondition.TriggerBy.Player);
        VisibilityTriggerTarget target = trigger.gameObject.AddComponent<VisibilityTriggerTarget>();
        target.m_targets = new[] { shown };
        target.m_visibilityAction = VisibilityTriggerTarget.VisibilityAction.On;
        trigger.m_triggerLogic.m_triggerTargets = new TriggerTarget[] { target };
        GameBoot.RunFrames(3);
        ButtonPromptDisplay[] prompts = P1.Hud.HUDPrompt.GetComponentsInChildren<ButtonPromptDisplay>(true);
        Assert.Contains(prompts, p => p.m_inUse && p.m_holdFill.enabled);

        EngineLoop.FeedInput("down E");
        GameBoot.RunFrames(30);
        Assert.Contains(prompts, p => p.m_inUse && p.m_holdFill.fillAmount > 0f);
        Assert.True(GameBoot.RunUntil(() => shown.activeSelf, 400));
    }

    [Fact]
    public void AHUDPromptsButtonIconWithoutASpriteOfItsOwnShowsTheOneForThePlayersControls()
    {
        BootIntoPlay();
        // Each prompt gets a button icon as the game's prompts have one: no sprite of its own, one per control layout.
        Sprite icon = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
        ButtonPromptDisplay[] prompts = P1.Hud.HUDPrompt.GetComponentsInChildren<ButtonPromptDisplay>(true);
        foreach (ButtonPromptDisplay prompt in prompts)
        {
            prompt.m_buttonImage = new GameObject("Icon").AddComponent<UnityEngine.UI.Image>();
            prompt.m_buttonImage.transform.SetParent(prompt.transform, false);
            prompt.m_actionMapTypeSprites = new Sprite[(int)PlayerControls.ActionMapType.Custom];
            System.Array.Fill(prompt.m_actionMapTypeSprites, icon);
        }
        TriggerCollider trigger = GameBoot.CreateTrigger(Vector3.zero, TriggerCondition.TriggerType.ButtonHold, TriggerCondition.TriggerBy.Player);
        trigger.m_triggerLogic.m_triggerTargets = new TriggerTarget[] { trigger.gameObject.AddComponent<VisibilityTriggerTarget>() };
        GameBoot.RunFrames(3);
        Assert.Contains(prompts, p => p.m_inUse && p.m_buttonImage.enabled && p.m_buttonImage.sprite == icon);
    }

    [Fact]
    public void AnObjectiveMarkerThePlayerDidNotPickShowsWithin20MetresWhenTheLevelSetsNoDistances()
    {
        BootIntoPlay(logic => GameBoot.CreateTrigger(new Vector3(0f, 0f, 10f), TriggerCondition.TriggerType.Enter, TriggerCondition.TriggerBy.Player).gameObject.AddComponent<EscapeVehicleTriggerTarget>());
        // A marker the player did not pick, pointing at the exit 10 m away, as the HUD's marker control sets it.
        UI_ObjectiveHUDMarker marker = P1.Hud.CurrentHUDElements.m_objectiveMarkerControl.m_allHUDMarkers[2];
        UI_ObjectiveHUDMarker.ObjectiveMarkerData exit = new UI_ObjectiveHUDMarker.ObjectiveMarkerData();
        exit.Set(null, 0, PlayerScoreTracking.ObjectiveType.Primary, P1, false, null, 2, null);
        marker.SetObjectiveMarker(exit);
        Assert.Equal(1f, marker.m_boxImage.color.a);
    }

    [Fact]
    public void APerkulatorTakingOverItsIndicatorsOnItsFirstDrawLeavesThatDrawingPassWhole()
    {
        BootIntoPlay();
        GameObject perk = new GameObject("Perk");
        perk.SetActive(false);
        Perkulator perkulator = perk.AddComponent<Perkulator>();
        perkulator.m_indicators.Add(perk.AddComponent<OnScreenIndicator>());
        perkulator.m_indicators.Add(perk.AddComponent<OnScreenIndicator>());
        System.IO.TextWriter console = Console.Out;
        System.IO.StringWriter log = new System.IO.StringWriter();
        Console.SetOut(log);
        try
        {
            perk.SetActive(true);
            GameBoot.RunFrames(2);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.False(perkulator.m_indicators[1].enabled);
        Assert.DoesNotMatch(@"(?m)^\w+Exception: ", log.ToString());
    }

    [Fact]
    public void ATakedownCompletesTheLevelsJobAndItsPopupShowsItsDescriptionAndTick()
    {
        EnemySpawn spawn = null;
        GameBoot.BootLevel(logic =>
        {
            GameBoot.CreateFloor();
            spawn = GameBoot.CoverWithAGuardBehind();
        });
        AINormal guard = GameBoot.Spawned<AINormal>(spawn);
        UI_HUD_Job popup = Array.Find(P1.Hud.GetComponentsInChildren<UI_HUD_Job>(true), job => job.AssignedJobs != null);
        Assert.False(popup.Showing);

        // A takedown from cover (sneak, cover, takedown) completes the level's first job, JobTakeDown.
        EngineLoop.FeedInput("down LeftControl");
        foreach (string key in new[] { "E", "Mouse2" })
        {
            EngineLoop.FeedInput("down " + key);
            EngineLoop.RunFrame();
            EngineLoop.FeedInput("up " + key);
            EngineLoop.RunFrame();
        }
        Assert.True(GameBoot.RunUntil(() => guard.GetHealthComponent().Dead(), 300));
        Assert.True(GameBoot.RunUntil(() => popup.Showing, 60));
        Assert.Equal(LocalisationSystem.GetText(LocalisationID.CHALLENGE_1QUIETTAKEDOWN), popup.m_descriptionText.text);
        Assert.True(GameBoot.RunUntil(() => popup.m_checkBox.m_checkedImage.enabled, 120));
    }

    // The results that escaping leads to: a key skips their animation, two more show the leaderboards, the next
    // offers a retry or the hideout; the hideout goes back to the safe house.
    static void LeaveTheResultsForTheHideout(Component results)
    {
        for (int i = 0; i < 4; i++)
        {
            Press("Space");
        }
        Click(results.transform.Find("SelectionConfirm/Hideout").gameObject);
        Assert.True(GameBoot.RunUntil(() => Helpers.IsInSafeHouse(), 600));
    }

    [Fact]
    public void EscapingEndsTheMissionIntoTheResults()
    {
        BootIntoPlay(logic => logic.AddComponent<EndOfLevelBonuses>());
        P1.PlayerControl.playerState = PlayerControl.PlayerState.Escaped;
        Assert.True(GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<UI_MissionSummaryScreenController>() != null, 900));
        Assert.Equal(GameLogic.Phase.Results, GameLogic.GameplayPhase);
        LeaveTheResultsForTheHideout(UnityEngine.Object.FindObjectOfType<UI_MissionSummaryScreenController>());
    }

    [Fact]
    public void APlayerCreatedAfterTheLevelLoadedHasItsJobsInTheCoopResults()
    {
        BootIntoPlay(logic => logic.AddComponent<EndOfLevelBonuses>());
        // A second local player joins during the level (as a partner does online) and collects loot: its own job.
        UserManager.PlayerNumber number;
        int netViewID;
        UserManager.Instance.RequestCreatePlayer(NetManager.ClientActorNr, null, out number, out netViewID, 0);
        PlayerControl p2 = UserManager.Instance.CreatePlayer(number, PlayerControls.DeviceType.Joystick2, NetManager.ClientActorNr, null, netViewID, 0).PlayerControl;
        GameBoot.RunFrames(2);
        StatEventSystem.ReportStat(StatsEvent.LootCreditsCollected, p2, new IntegerStatEventMetaData(1));
        P1.PlayerControl.playerState = PlayerControl.PlayerState.Escaped;
        p2.playerState = PlayerControl.PlayerState.Escaped;
        Assert.True(GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<UI_MissionSummaryCOOPScreenController>() != null, 900));
        UI_MissionSummaryCOOPScreenController results = UnityEngine.Object.FindObjectOfType<UI_MissionSummaryCOOPScreenController>();
        // The test level's two jobs (TakeDown, LootCreditsCollected), each panel both players' copies.
        UI_MissionSummaryJobPanel takeDown = results.transform.Find("Job0").GetComponent<UI_MissionSummaryJobPanel>();
        Assert.True(GameBoot.RunUntil(() => results.transform.Find("Job1").GetComponent<UI_MissionSummaryJobPanel>().Completed, 300));
        Assert.False(takeDown.Completed);
        LeaveTheResultsForTheHideout(results);
    }

    // The test level's two local players, the second joining during the level (as a partner does online), escape
    // together into the coop results; the first plays on <paramref name="device"/>.
    static UI_MissionSummaryCOOPScreenController EscapeTogetherIntoTheCoopResults(string device = "mouse 0 0")
    {
        GameBoot.BootLevel(logic =>
        {
            GameBoot.CreateFloor();
            logic.AddComponent<EndOfLevelBonuses>();
        }, device);
        GameBoot.RunFrames(2);
        UserManager.PlayerNumber number;
        int netViewID;
        UserManager.Instance.RequestCreatePlayer(NetManager.ClientActorNr, null, out number, out netViewID, 0);
        PlayerControl p2 = UserManager.Instance.CreatePlayer(number, PlayerControls.DeviceType.Joystick2, NetManager.ClientActorNr, null, netViewID, 0).PlayerControl;
        GameBoot.RunFrames(2);
        P1.PlayerControl.playerState = PlayerControl.PlayerState.Escaped;
        p2.playerState = PlayerControl.PlayerState.Escaped;
        Assert.True(GameBoot.RunUntil(() => UnityEngine.Object.FindObjectOfType<UI_MissionSummaryCOOPScreenController>() != null, 900));
        return UnityEngine.Object.FindObjectOfType<UI_MissionSummaryCOOPScreenController>();
    }

    [Fact]
    public void TheCoopResultsAnimateUntilAKeySkipsThemAndTheNextKeyOffersARetryOrTheHideout()
    {
        UI_MissionSummaryCOOPScreenController results = EscapeTogetherIntoTheCoopResults();
        GameObject choice = results.transform.Find("SelectionConfirm").gameObject;
        GameBoot.RunFrames(5);
        Assert.Equal(LocalisationSystem.GetText(LocalisationID.PROMPT_SKIP), results.m_crossPromptText.text);

        Press("Space");
        Assert.Equal(LocalisationSystem.GetText(LocalisationID.PROMPT_RETRY), results.m_crossPromptText.text);
        Assert.False(choice.activeSelf);
        Press("Space");
        Assert.True(choice.activeSelf);
    }

    [Fact]
    public void APadsAcceptAfterTheRetryStartedNeitherReopensTheRetryNorRetriesAgain()
    {
        UI_MissionSummaryCOOPScreenController results = EscapeTogetherIntoTheCoopResults("pad 1 Wireless Controller");
        GameObject confirm = results.m_restartConfirmation.gameObject;
        // Accept skips the animation, then offers the retry, then retries.
        Press("Joystick1Button1");
        Press("Joystick1Button1");
        Assert.True(confirm.activeSelf);
        Press("Joystick1Button1");
        Assert.False(confirm.activeSelf);

        Press("Joystick1Button1");
        Assert.False(confirm.activeSelf);
    }
}
