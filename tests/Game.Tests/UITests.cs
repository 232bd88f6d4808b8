using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A template part with three slots by default, so the test can tell the configured template (2)
/// from the untouched prefab (3).
/// </summary>
public class UIGridTemplateParts : MonoBehaviour, UI_IPrefabInterface
{
    public int m_slotCount = 3;
}

/// <summary>
/// Cuts the template to two slots and keeps both the template and the clone it receives.
/// </summary>
public class UIGridSlotTrimmer : MonoBehaviour, UI_IPrefabInterfaceConfigured
{
    public UIGridTemplateParts m_configured;
    public UIGridTemplateParts m_instantiated;

    void UI_IPrefabInterfaceConfigured.ConfigureInterface(UI_IPrefabInterface prefabInterface)
    {
        m_configured = (UIGridTemplateParts)prefabInterface;
        m_configured.m_slotCount = 2;
    }

    void UI_IPrefabInterfaceConfigured.ConfigureFromInstantiatedInterface(UI_IPrefabInterface prefabInterface)
    {
        m_instantiated = (UIGridTemplateParts)prefabInterface;
    }
}

public class UIPlayerNumberRecorder : MonoBehaviour, UI_IPlayerNumberDependent
{
    /// <summary>
    /// Invalid until the screen hands it a player number.
    /// </summary>
    public UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
    {
        m_playerNumber = playerNumber;
    }
}

public class UITests : IDisposable
{
    public UITests() { EngineLoop.Reset(); }

    public void Dispose() { EngineLoop.Reset(); }

    static GameObject Child(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    [Fact]
    public void PrefabInstantiatorConfiguresTheTemplateThenPutsItsCloneUnderTheScreen()
    {
        GameObject prefab = new GameObject("GridMenuPrefab");
        // The prefab's parts start inactive.
        GameObject parts = Child("Parts", prefab, false);
        UIGridTemplateParts prefabParts = parts.AddComponent<UIGridTemplateParts>();
        GameObject screen = new GameObject("PerkScreen");
        UIGridSlotTrimmer activeConfigurer = Child("ChosenPerks", screen).AddComponent<UIGridSlotTrimmer>();
        GameObject hidden = Child("Hidden", screen);
        UIGridSlotTrimmer hiddenConfigurer = hidden.AddComponent<UIGridSlotTrimmer>();
        // Deactivated after the component is added; the asserts below show that inactive
        // configurers receive neither call.
        hidden.SetActive(false);

        // Kept inactive until the prefab and the parent screen are set, so the instantiator starts
        // with both in place.
        GameObject holder = Child("Instantiator", screen, false);
        UI_PrefabInstantiator instantiator = holder.AddComponent<UI_PrefabInstantiator>();
        instantiator.m_prefab = prefab;
        instantiator.m_parentScreen = screen;
        holder.SetActive(true);
        EngineLoop.RunFrame();

        UIGridTemplateParts template = activeConfigurer.m_configured;
        UIGridTemplateParts clone = activeConfigurer.m_instantiated;
        Assert.NotNull(template);
        Assert.NotNull(clone);
        Assert.NotSame(template, clone);
        // The template is a copy and the prefab is left at 3 slots. The clone has 2, so it was
        // made from the template after it was configured.
        Assert.NotSame(prefabParts, template);
        Assert.Equal(3, prefabParts.m_slotCount);
        Assert.Equal(2, clone.m_slotCount);
        // The clone's part sits one level below an object placed directly under the screen.
        Assert.Same(screen.transform, clone.transform.parent.parent);
        Assert.Null(hiddenConfigurer.m_configured);
        Assert.Null(hiddenConfigurer.m_instantiated);

        // Unity destroys objects at the end of the frame. Destroyed objects then compare equal to
        // null, so the checks use == rather than Assert.Null.
        UnityEngine.Object.Destroy(holder);
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        Assert.True(template == null);
        Assert.True(clone == null);
    }

    static Text TypeWriterTitle(out UI_TypeWriterText typeWriter)
    {
        GameObject title = new GameObject("Title");
        Text text = title.AddComponent<Text>();
        typeWriter = title.AddComponent<UI_TypeWriterText>();
        return text;
    }

    [Fact]
    public void TypeWriterTypesThePlayerNumberWhileTheGameIsPaused()
    {
        EngineLoop.FrameTime = 0.1f;
        // With time scale 0 the text still advances: 3 characters per 0.1 s frame, so "Player2"
        // takes 3 frames, plus one more for the last character.
        Time.timeScale = 0.0f;
        UI_TypeWriterText typeWriter;
        Text text = TypeWriterTitle(out typeWriter);
        text.text = "Player1";

        typeWriter.gameObject.SetActive(false);
        typeWriter.gameObject.SetActive(true);
        typeWriter.StartTypeWriterText("Player2");
        // Starting clears the old text at once.
        Assert.Equal("", text.text);
        EngineLoop.RunFrame();
        Assert.Equal("Pla", text.text);
        EngineLoop.RunFrame();
        Assert.Equal("Player", text.text);
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        Assert.Equal("Player2", text.text);
    }

    [Fact]
    public void ChangedTargetKeepsTheTypedCountOrShowsWholeOnceFinished()
    {
        EngineLoop.FrameTime = 0.1f;
        UI_TypeWriterText typeWriter;
        Text text = TypeWriterTitle(out typeWriter);

        // Outside typing, a new target is shown whole.
        typeWriter.ChangeTargetText("Armoury");
        Assert.Equal("Armoury", text.text);

        typeWriter.StartTypeWriterText("Location select");
        EngineLoop.RunFrame();
        // During typing a new target keeps the typed count, 3 characters, so "Lie" shows.
        typeWriter.ChangeTargetText("Lieu de mission");
        Assert.Equal("Lie", text.text);
        EngineLoop.RunFrame();
        Assert.Equal("Lieu d", text.text);

        // Five more frames add 15 characters, enough for the 15 of "Lieu de mission". Once typing
        // has finished, later targets, even a shorter one, show whole.
        for (int i = 0; i < 5; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.Equal("Lieu de mission", text.text);
        typeWriter.ChangeTargetText("Mission select");
        Assert.Equal("Mission select", text.text);
        typeWriter.ChangeTargetText("Go");
        Assert.Equal("Go", text.text);
    }

    [Fact]
    public void LocalisedTitleKeepsTypingThroughALanguageChange()
    {
        EngineLoop.FrameTime = 0.1f;
        new GameObject("Localisation").AddComponent<LocalisationSystem>();
        GameObject title = new GameObject("Title");
        title.SetActive(false);
        Text text = title.AddComponent<Text>();
        title.AddComponent<UI_LocalisedText>().LocalisationID = "SCREENTITLE_MULTIPLAYER";
        UI_TypeWriterText typeWriter = title.AddComponent<UI_TypeWriterText>();
        title.SetActive(true);

        typeWriter.StartTypeWriterText("Multiplayer");
        EngineLoop.RunFrame();
        Assert.Equal("Mul", text.text);
        LocalisationSystem.SetCurrentLanguage(Language.EnglishUK);
        string translated = LocalisationSystem.GetText(LocalisationID.SCREENTITLE_MULTIPLAYER);
        // A language change mid-typing keeps the count of 3 and types the translated text.
        Assert.Equal(translated.Substring(0, 3), text.text);
        // Runs a frame for every 3 characters, enough to finish the translated text.
        for (int i = 0; i * 3 < translated.Length; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.Equal(translated, text.text);
    }

    [Fact]
    public void LocationPanelRoundsCompletionDownAndHidesSlotsWithoutMissions()
    {
        new GameObject("Localisation").AddComponent<LocalisationSystem>();
        UI_LocationDetailsPanel panel = new GameObject("LocationPanel").AddComponent<UI_LocationDetailsPanel>();
        panel.m_missionCompletionTexts = new Text[3];
        panel.m_artifactIcons = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            panel.m_missionCompletionTexts[i] = new GameObject("Completion" + i).AddComponent<Text>();
            panel.m_artifactIcons[i] = new GameObject("Artifact" + i).AddComponent<Image>();
        }
        MissionCompletion.MissionCompletionData[] missions =
        {
            new MissionCompletion.MissionCompletionData { completedValue = 299, totalValue = 300, collectedArtifacts = 1 },
            new MissionCompletion.MissionCompletionData { completedValue = 0, totalValue = 0 },
        };

        panel.DisplayLocationDetails(LocalisationID.LOCATION_BANK, LocalisationID.LOCATION_BANK, missions, "12/05", "23:40");

        // 299 of 300 is 99.67 %, rounded down to 99 %. 0 of 0 shows 0 % rather than failing.
        Assert.Equal("99%", panel.m_missionCompletionTexts[0].text);
        Assert.Equal("0%", panel.m_missionCompletionTexts[1].text);
        // There are three slots but only two missions, so the third slot is hidden. An artifact
        // icon shows only when at least one artifact was collected.
        Assert.False(panel.m_missionCompletionTexts[2].gameObject.activeSelf);
        Assert.True(panel.m_artifactIcons[0].enabled);
        Assert.False(panel.m_artifactIcons[1].enabled);
        Assert.False(panel.m_artifactIcons[2].enabled);
    }

    [Fact]
    public void SafeHouseScreenTellsEachOfItsPartsWhichPlayerOpenedIt()
    {
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
        GameObject screen = new GameObject("ArmouryScreen");
        Child("Header", screen).AddComponent<UIPlayerNumberRecorder>();
        Child("Totals", Child("Body", screen)).AddComponent<UIPlayerNumberRecorder>();
        UI_SafeHouseDecorator decorator = new GameObject("Armoury").AddComponent<UI_SafeHouseDecorator>();
        decorator.m_decoratorLabelLocalisationID = "SAFEHOUSE_ARMOURY_LABEL";
        decorator.m_decoratorDescriptionLocalisationID = "SAFEHOUSE_ARMOURY_DESCRIPTION";
        decorator.m_UIPrefab = screen;

        decorator.Activate(new UserManager.Player(UserManager.PlayerNumber.P2, null, null, null));
        EngineLoop.RunFrame();

        UIPlayerNumberRecorder[] parts = UnityEngine.Object.FindObjectsOfType<UIPlayerNumberRecorder>();
        // Two recorders are in the prefab and two in its instance. Only the instance's recorders
        // are told P2; the prefab's stay Invalid.
        Assert.Equal(4, parts.Length);
        foreach (UIPlayerNumberRecorder part in parts)
        {
            bool inPrefab = part.transform.root == screen.transform;
            Assert.Equal(inPrefab ? UserManager.PlayerNumber.Invalid : UserManager.PlayerNumber.P2, part.m_playerNumber);
        }
        decorator.Deactivate(UI_AudioPlayer.UISound.Back);
        EngineLoop.RunFrame();
        // Deactivating removes the instance, leaving only the prefab's two recorders.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<UIPlayerNumberRecorder>().Length);
    }
}
