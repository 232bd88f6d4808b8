using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UIFlowMenuRecorder : UI_MenuAction
{
    public string m_pressed;
    public string m_cancelled;
    public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData) { m_pressed = value; }
    public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData) { m_cancelled = value; }
    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx) { }
}

public class UIFlowTests : IDisposable
{
    public UIFlowTests()
    {
        EngineLoop.Reset();
        ClearPauseTokens();
    }

    static void ClearPauseTokens()
    {
        ((System.Collections.Generic.HashSet<PauseManager.PauseToken>)typeof(PauseManager).GetField("m_activePauseTokens", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        ClearPauseTokens();
        Bootstrap.CmdLineOptions.SkipBootFlow = false;
        UI_BootflowSkipper.m_bootFlowPlayed = false;
        NetManager.offlineMode = false;
        typeof(LevelData).GetField("m_levelLoadState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, LevelData.LevelLoadState.Unloaded);
    }

    static void Boot()
    {
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
    }

    static void WaitForTheProfile()
    {
        ProfilePersistence profiles = (ProfilePersistence)PersistentScripts.ProfilePersistence;
        for (int i = 0; i < 100 && profiles.GetPrimaryUserProfile() == null; i++)
        {
            EngineLoop.RunFrame();
        }
    }

    // A local player on keyboard and mouse (or the device given), as the safe house's game logic creates it at its spawn
    // point, with the UI action map a menu screen pushes.
    static UserManager.Player LocalPlayer(string device = "mouse 0 0", PlayerControls.DeviceType deviceType = PlayerControls.DeviceType.KeyboardMouse)
    {
        NetManager.offlineMode = true;
        PhotonNetwork.CreateRoom(Helpers.SafeHouseLevelName, new RoomOptions(), null);
        EngineLoop.RunFrame();
        WaitForTheProfile();
        SpawnPoint spawn = new GameObject("SpawnPoint").AddComponent<SpawnPoint>();
        spawn.m_player1SpawnLocation = new GameObject("Player1Spawn");
        UserManager userManager = UserManager.Instance;
        UserManager.PlayerNumber number;
        int netViewID;
        userManager.RequestCreatePlayer(NetManager.ClientActorNr, null, out number, out netViewID, 0);
        EngineLoop.FeedInput(device);
        UserManager.Player player = userManager.CreatePlayer(number, deviceType, NetManager.ClientActorNr, null, netViewID, 0);
        player.PlayerControls.PushActiveMap(PlayerControls.ActionMap.UI, 30);
        EngineLoop.RunFrame();
        return player;
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static UI_ScreenManager Screens(GameObject root, params GameObject[] screens)
    {
        root.SetActive(false);
        UI_ScreenManager manager = root.AddComponent<UI_ScreenManager>();
        Set(manager, "m_screens", screens);
        Set(manager, "m_initialScreen", screens[0]);
        root.SetActive(true);
        return manager;
    }

    static UI_MenuOption Option(GameObject menu, string value, GameObject context, float y)
    {
        GameObject go = Child(value, menu);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(200f, 40f);
        go.transform.localPosition = new Vector3(0f, y, 0f);
        UI_MenuOption option = go.AddComponent<UI_MenuOption>();
        option.m_value = value;
        option.m_contextGameObject = context;
        option.m_selectionIndicators = new UI_SelectionIndicator[0];
        return option;
    }

    static T Menu<T>(GameObject holder, params UI_MenuOption[] options) where T : UI_Menu
    {
        return Menu<T>(holder, null, options);
    }

    // setup sets what the scene gives the menu before it is enabled.
    static T Menu<T>(GameObject holder, Action<T> setup, params UI_MenuOption[] options) where T : UI_Menu
    {
        holder.SetActive(false);
        T menu = holder.AddComponent<T>();
        menu.menuOptions = options;
        setup?.Invoke(menu);
        // Unity gives a serialized array that the scene leaves empty as an empty array.
        foreach (string field in new[] { "m_selectionIndicators", "m_increaseSelectionIndicators", "m_decreaseSelectionIndicators" })
        {
            typeof(UI_Menu).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, new UI_SelectionIndicator[0]);
        }
        holder.SetActive(true);
        return menu;
    }

    static UI_CustomEventSystem EventSystemFor(GameObject screen, Selectable first)
    {
        screen.SetActive(false);
        UI_CustomEventSystem events = screen.AddComponent<UI_CustomEventSystem>();
        Set(events, "m_firstSelectedItem", first);
        screen.SetActive(true);
        ((UI_IPlayerNumberDependent)events).SetPlayerNumber(UserManager.PlayerNumber.P1);
        return events;
    }

    [Fact]
    public void SwitchBetweenSiblingScreens()
    {
        GameObject root = new GameObject("BootFlow");
        GameObject video = Child("IntroVideo", root);
        GameObject title = Child("Title", root);
        UI_ScreenManager manager = Screens(root, video, title);
        Assert.True(video.activeSelf);
        Assert.False(title.activeSelf);

        manager.CurrentActiveScreen = title;
        Assert.False(video.activeSelf);
        Assert.True(title.activeSelf);
        Assert.Same(title, manager.CurrentActiveScreen);
    }

    [Fact]
    public void SkipTheBootFlow()
    {
        Bootstrap.CmdLineOptions.SkipBootFlow = true;
        GameObject root = new GameObject("BootFlow");
        GameObject video = Child("IntroVideo", root);
        GameObject title = Child("Title", root);
        Button start = Child("Start", title).AddComponent<Button>();
        UI_ScreenManager manager = Screens(root, video, title);
        UI_BootflowSkipper skipper = root.AddComponent<UI_BootflowSkipper>();
        skipper.m_screenManager = manager;
        skipper.m_skipStartScreen = title;
        skipper.m_skipFirstSelectedItem = start;
        skipper.m_customEventSystem = root.AddComponent<UI_CustomEventSystem>();
        EngineLoop.RunFrame();

        Assert.True(title.activeSelf);
        Assert.False(video.activeSelf);
        Assert.Same(start.gameObject, skipper.m_customEventSystem.GetSelectedGameObject());
    }

    [Fact]
    public void TitleScreenAnyKeyStartsOfflinePlayInTheSafeHouse()
    {
        Boot();
        GameObject title = new GameObject("Title");
        title.SetActive(false);
        UI_TitleScreenWaitUntilMainProfileLoaded waiter = title.AddComponent<UI_TitleScreenWaitUntilMainProfileLoaded>();
        waiter.m_hideUntilReady = new GameObject[0];
        waiter.m_PS4Continue = Child("PS4Continue", title);
        waiter.m_PCContinue = Child("PCContinue", title);
        waiter.m_Skipper = title.AddComponent<UI_BootflowSkipper>();
        waiter.m_titleController = title.AddComponent<UI_TitleScreenController>();
        title.SetActive(true);
        EngineLoop.RunFrame();

        EngineLoop.FeedInput("press Space");
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != Helpers.SafeHouseLevelName; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(UI_BootflowSkipper.m_bootFlowPlayed);
        Assert.Equal(Helpers.SafeHouseLevelName, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void NavigateAMenuBackOutWithTheKeyboard()
    {
        Boot();
        LocalPlayer();
        GameObject screen = new GameObject("StashScreen");
        UIFlowMenuRecorder action = screen.AddComponent<UIFlowMenuRecorder>();
        GameObject holder = Child("Options", screen);
        UI_ActionMenu menu = Menu<UI_ActionMenu>(holder, Option(holder, "Close", screen, 0f));
        EventSystemFor(screen, menu);
        EngineLoop.RunFrame();

        EngineLoop.FeedInput("press Escape");
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        Assert.Equal("Close", action.m_cancelled);
        Assert.Null(action.m_pressed);
    }

    [Fact]
    public void HoverAndClickAMenuOptionWithTheMouse()
    {
        Boot();
        LocalPlayer();
        GameObject screen = new GameObject("ArmouryScreen");
        UIFlowMenuRecorder action = screen.AddComponent<UIFlowMenuRecorder>();
        GameObject holder = Child("Options", screen);
        UI_ActionMenu menu = Menu<UI_ActionMenu>(holder, Option(holder, "Equip", screen, 100f), Option(holder, "Buy", screen, 300f));
        EventSystemFor(screen, menu);
        EngineLoop.RunFrame();

        EngineLoop.FeedInput("press Mouse0");
        EngineLoop.RunFrame();
        Assert.Null(action.m_pressed);
        EngineLoop.FeedInput("mouse 10 300");
        EngineLoop.RunFrame();
        EngineLoop.FeedInput("press Mouse0");
        EngineLoop.RunFrame();
        Assert.Equal(1, menu.selectedIndex);
        Assert.Equal("Buy", action.m_pressed);
    }

    [Fact]
    public void AnArmouryScreenNotYetGivenItsPlayerStillSlidesItsItemPanelIn()
    {
        Boot();
        LocalPlayer();
        GameObject screen = new GameObject("ArmouryScreen");
        screen.SetActive(false);
        UI_ArmouryScreenController armoury = screen.AddComponent<UI_ArmouryScreenController>();
        armoury.m_ArrowButtons = Menu<UI_ActionMenu>(Child("Arrows", screen));
        armoury.m_loadoutPanel = Child("Loadout", screen).AddComponent<UI_LoadoutPanel>();
        armoury.m_itemSelectPanel = Child("Items", screen).AddComponent<UI_ItemSelectPanel>();
        armoury.m_itemSelectPanel.m_menu = Menu<UI_GridActionMenu>(Child("Grid", screen));
        armoury.m_itemDetailsPanel = Child("Details", screen).AddComponent<UI_ItemDetailsPanel>();
        armoury.m_itemSelectMovingPanel = Child("Strip", screen).AddComponent<RectTransform>();
        screen.SetActive(true);
        EngineLoop.RunFrame();
        Assert.True(armoury.m_itemSelectMovingPanel.anchoredPosition.x > 0f);
    }

    [Fact]
    public void TheClassScreenShowsThePlayersCash()
    {
        Boot();
        LocalPlayer();
        ((ProfilePersistence)PersistentScripts.ProfilePersistence).GetPrimaryUserProfile().PlayerStats.SetProfileValue("TotalMoney", 1500);
        GameObject screen = new GameObject("ClassScreen");
        UI_ClassScreenController classScreen = screen.AddComponent<UI_ClassScreenController>();
        classScreen.m_playerNameText = Child("Name", screen).AddComponent<Text>();
        classScreen.m_cashText = Child("Cash", screen).AddComponent<Text>();
        ((UI_IPlayerNumberDependent)classScreen).SetPlayerNumber(UserManager.PlayerNumber.P1);
        EngineLoop.RunFrame();
        Assert.Equal("£1500", classScreen.m_cashText.text);
    }

    [Fact]
    public void PushingDownOnTheBottomRowScrollsAGridMenuToItsLastItem()
    {
        // The game polls the pads' names every 2 s of game time; an earlier test's clock leaves its list behind.
        typeof(PlayerControls).GetField("joystickNamesCache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Boot();
        LocalPlayer("pad 1 Wireless Controller", PlayerControls.DeviceType.Joystick1);
        EngineLoop.FrameTime = 0.25f;
        GameObject screen = new GameObject("ArmouryScreen");
        GameObject holder = Child("Items", screen);
        UI_GridActionMenu grid = Menu<UI_GridActionMenu>(holder, g =>
        {
            g.m_gridXSize = 1;
            g.m_gridYSize = 2;
            // Four items in two cells, as the item select panel fills its grid.
            g.SetPopulateDelegate((menu, options, selected) => menu.OptionCount = 4);
        }, Option(holder, "Cell0", screen, 0f), Option(holder, "Cell1", screen, -40f));
        EventSystemFor(screen, grid);
        EngineLoop.RunFrame();

        EngineLoop.FeedInput("axis Axis2_1 1");
        for (int i = 0; i < 12; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.Equal(1, grid.selectedIndex);
        Assert.Equal(3, grid.OptionToIndexMapping[grid.selectedIndex]);
    }

    // Boots, shows a blocking notice and then two timed no-interrupt notices; gives the no-interrupt view.
    static UI_Notification BlockingNoticeAndTwoTimedNoInterruptNotices(out PromptHandle blocking)
    {
        Boot();
        EngineLoop.FrameTime = 0.25f;
        UI_Notification quiet = NotificationView("m_noInterruptNotification");
        blocking = null;
        PromptHandle first = null;
        PromptHandle second = null;
        UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.NetworkInfo, "Connection lost", true, ref blocking);
        UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.NoInterrupt, "Player 2 joined", 1f, ref first);
        UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.NoInterrupt, "Player 3 joined", 1f, ref second);
        return quiet;
    }

    // The view the boot scene's notification system shows its blocking or its no-interrupt notices on.
    static UI_Notification NotificationView(string view)
    {
        UI_NotificationSystem system = UnityEngine.Object.FindObjectOfType<UI_NotificationSystem>();
        return (UI_Notification)typeof(UI_NotificationSystem).GetField(view, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
    }

    [Fact]
    public void NotificationWaitsForAKeyThenShowsTheNextInLine()
    {
        Boot();
        EngineLoop.FrameTime = 0.5f;
        UI_Notification view = NotificationView("m_notification");
        string answered = null;
        PromptHandle saved = null;
        PromptHandle pad = null;

        UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.GameInfo, "Saved", true, ref saved, h => answered = "Saved");
        UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.PadInfo, "Reconnect the pad", true, ref pad, h => answered = "Pad");
        Assert.Equal("Reconnect the pad", view.m_messageText.text);
        EngineLoop.FeedInput("press Space");
        EngineLoop.RunFrame();
        Assert.Null(answered);

        for (int i = 0; i < 100 && !view.m_CanUseInput; i++)
        {
            EngineLoop.RunFrame();
        }
        EngineLoop.FeedInput("press Space");
        EngineLoop.RunFrame();
        Assert.Equal("Pad", answered);
        Assert.Equal("Saved", view.m_messageText.text);
        Assert.True(UI_NotificationSystem.IsNotificationShowing());

        UI_NotificationSystem.HideNotification(ref saved);
        Assert.False(UI_NotificationSystem.IsNotificationShowing());
        Assert.Equal("Pad", answered);
    }

    [Fact]
    public void IntroVideoPlaysToItsEndThenTheTitleShows()
    {
        Boot();
        WaitForTheProfile();
        GameObject root = new GameObject("BootFlow");
        GameObject video = Child("IntroVideo", root);
        GameObject title = Child("Title", root);
        video.SetActive(false);
        video.AddComponent<RenderHeads.Media.AVProVideo.MediaPlayer>().m_VideoPath = "Video/Intro.mp4";
        video.AddComponent<RenderHeads.Media.AVProVideo.DisplayUGUI>();
        UI_VideoController player = video.AddComponent<UI_VideoController>();
        player.m_screenManager = Screens(root, video, title);
        player.m_advanceScreen = title;
        player.m_videoWatchedKey = "IntroVideoWatched";
        Assert.True(video.activeSelf);

        for (int i = 0; i < 5 && !player.Finished; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(player.Finished);
        Assert.True(title.activeSelf);
        Assert.False(video.activeSelf);
        Assert.True(new VideoPlayerCommon().GetVideoWatchedFromProfile("IntroVideoWatched"));
    }

    [Fact]
    public void AttractVideoStartsAfterThirtyIdleSeconds()
    {
        EngineLoop.FrameTime = 0.25f;
        GameObject root = new GameObject("BootFlow");
        GameObject title = Child("Title", root);
        GameObject attract = Child("AttractVideo", root);
        UI_AttractVideoTimeout timeout = title.AddComponent<UI_AttractVideoTimeout>();
        timeout.m_screenManager = Screens(root, title, attract);
        timeout.m_attractVideoScreen = attract;
        EngineLoop.FeedInput("mouse 0 0");
        for (int i = 0; i < 100; i++)
        {
            EngineLoop.RunFrame();
        }
        EngineLoop.FeedInput("press Mouse0");
        for (int i = 0; i < 100; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(title.activeSelf);

        for (int i = 0; i < 21; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(attract.activeSelf);
        Assert.False(title.activeSelf);
    }

    [Fact]
    public void TimedNoInterruptNoticesCloseThemselvesInTurnBesideABlockingOne()
    {
        PromptHandle blocking;
        UI_Notification quiet = BlockingNoticeAndTwoTimedNoInterruptNotices(out blocking);
        Assert.Equal("Player 2 joined", quiet.m_messageText.text);

        for (int i = 0; i < 4; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.Equal("Player 3 joined", quiet.m_messageText.text);
        for (int i = 0; i < 4; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.False(UI_NotificationSystem.IsNoInterruptNotificationShowing());
        Assert.True(UI_NotificationSystem.IsNotificationShowing());
        UI_NotificationSystem.HideNotification(ref blocking);
    }

    [Fact]
    public void AQueuedNoInterruptNoticeStillShowsAfterTheBlockingOneIsHidden()
    {
        PromptHandle blocking;
        UI_Notification quiet = BlockingNoticeAndTwoTimedNoInterruptNotices(out blocking);
        UI_NotificationSystem.HideNotification(ref blocking);

        for (int i = 0; i < 4; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(UI_NotificationSystem.IsNoInterruptNotificationShowing());
        Assert.Equal("Player 3 joined", quiet.m_messageText.text);
    }

    [Fact]
    public void TitleMenuShowsOnceTheProfileIsLoadedUnlessForcedHidden()
    {
        Boot();
        GameObject title = new GameObject("Title");
        title.SetActive(false);
        UI_TitleScreenWaitUntilMainProfileLoaded waiter = title.AddComponent<UI_TitleScreenWaitUntilMainProfileLoaded>();
        GameObject menu = Child("Menu", title);
        waiter.m_hideUntilReady = new[] { menu };
        waiter.m_PS4Continue = Child("PS4Continue", title);
        waiter.m_PCContinue = Child("PCContinue", title);
        title.SetActive(true);
        WaitForTheProfile();
        EngineLoop.RunFrame();
        Assert.True(menu.activeSelf);

        waiter.ForceHidden = true;
        EngineLoop.RunFrame();
        Assert.False(menu.activeSelf);
        EngineLoop.FrameTime = 0.1f;
        waiter.ForceHidden = false;
        EngineLoop.RunFrame();
        Assert.False(menu.activeSelf);
        for (int i = 0; i < 100 && !menu.activeSelf; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(menu.activeSelf);
    }
}
