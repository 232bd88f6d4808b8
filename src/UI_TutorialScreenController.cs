/*
 * Drives a tutorial picker: a horizontal strip of entries, four visible at a time. The selected
 * entry fills in the title, subtitle, description and image and, after a one second delay, plays
 * its video. UI_TutorialOption holds one entry's data, and m_tutorialOptions is read at the same
 * index as m_tutorialMenu.menuOptions. SelectedOption and the arrow handling in MenuAction feed
 * selection changes to UpdatePanelSelectedSelectedIndex, which turns them into a window of visible
 * indices and a target X that DUOUpdate moves the panel toward each frame. Init, run from
 * SetPlayerNumber, looks up the player on which arrow highlights and option disabling depend.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TutorialOption : MonoBehaviour
{
    public string m_titleID;
    public string m_subTitleID;
    public string m_descriptionID;
    public Sprite m_tutorialImage;
    public string m_videoPath;

    public string VideoPath
    {
        get
        {
            // Builds the video path from the stored name; for example, "Basics" gives
            // "Movies/ps4/Basics.mp4".
            return "Movies/ps4/" + m_videoPath + ".mp4";
        }
    }
}

public class UI_TutorialScreenController : UI_MenuAction, UI_IPlayerNumberDependent
{
   
    public UI_NPBarAnimation m_NPBarAnimation;
    public UI_Menu m_tutorialMenu;
    public UI_Menu m_ArrowMenu;

    public RectTransform m_tutorialMovingPanel;

    /// <summary>
    /// Scroll speed in anchored-position units per second; a one-entry step of 305 units takes
    /// about half a second.
    /// </summary>
    const float PanelMoveRate = 600f;
    const float OffsetPerTutorial = 305f;
    /// <summary>
    /// Panel X that shows entries 0 to 3. A window whose rightmost index is r sits at 542 - 305 *
    /// (r - 3).
    /// </summary>
    const float TutorialSelectPanelInitialXPos = 542f;
    const int NumVisibleTutorials = 4;
    /// <summary>
    /// Inclusive window of entry indices on screen, starting at 0 to 3; after each scroll the right
    /// edge is the left edge plus 3.
    /// </summary>
    int m_currentOffsetRightVisibleTutorialIndex = NumVisibleTutorials - 1;
    int m_currentOffsetLeftVisibleTutorialIndex;
    /// <summary>
    /// X the panel moves toward. Only UpdateTutorialSelectPanelScrolling changes the panel's actual
    /// position.
    /// </summary>
    float m_tutorialPanelTargetX = TutorialSelectPanelInitialXPos;
    /// <summary>
    /// Selection last handled by UpdatePanelSelectedSelectedIndex; the window is recomputed only
    /// when the selection differs from it.
    /// </summary>
    int m_previousSelectedTutorialIndex;

    public UnityEngine.UI.Text m_tutorialTitleText;
    public UnityEngine.UI.Text m_tutorialSubTitleText;
    public UnityEngine.UI.Text m_tutorialDescriptionText;
    public UnityEngine.UI.Image m_largeTutorialImage;

    public UI_TutorialOption[] m_tutorialOptions;

    public UnityEngine.UI.Image m_leftArrow;
    public UnityEngine.UI.Image m_leftArrowOn;
    public UnityEngine.UI.Image m_rightArrow;
    public UnityEngine.UI.Image m_rightArrowOn;

    public GameObject m_ArrowButtons;

    private bool m_leftArrowDisabled = false;
    private bool m_rightArrowDisabled = false;
    private float m_leftArrowOnTimeStep;
    private float m_rightArrowOnTimeStep;

    UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;
    private UserManager m_userManager;
    private bool m_playerNumberSet;
    private bool m_foundPlayerStats;
    private UserManager.Player m_player;

    // Playback properties
    private UI_CustomEventSystem m_EventSystem;
    private UI_SizeGrowLerp m_sizeGrowLerp;

    public UI_VideoController m_videoController;
    public RenderHeads.Media.AVProVideo.DisplayUGUI m_DisplayGUIComponent;
    public UI_RawImageVideoPlayer m_videoPlayer;
    public GameObject m_HackEffect;

    /// <summary>
    /// Realtime of the last selection change; the video starts one second after it.
    /// </summary>
    private float m_indexChangedTimeStep;
    private bool m_hasChangedIndex;
    /// <summary>
    /// Starts at -1 so the first selection always counts as a change.
    /// </summary>
    private int m_oldIndex = -1;
    private bool m_hasPlayedIndexVideo = true;
    private bool m_ScrollTransitionActive;
    private bool m_DisableArrowHighlightInitComplete;

    /// <summary>
    /// Set by arrow clicks so the SelectedOption call they trigger keeps focus on the arrow buttons
    /// instead of moving it to the tutorial menu; that call resets it.
    /// </summary>
    bool m_IgnoreSelectionSwapOnClick = false;

    const float timeBeforeVideoPlays = 1.0f;

    #region Interface

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
    {
        // A second call logs an error but still replaces the player number and runs Init again.
        if (m_playerNumberSet)
        {
            Debug.LogError("UI_LevelSelectScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
        }
        m_playerNumber = playerNumber;
        m_playerNumberSet = true;

        Init();
    }


    #endregion

    #region Properties
    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Looks the player up through UserManager on each read until one with stats is found, then
    /// reuses it. The lookup also fills m_player, which UpdateSelectableOptions and
    /// UpdateArrowHighlights read.
    /// </summary>
    PlayerStats PlayerStats
    {
        get
        {
            if (m_foundPlayerStats == false)
            {
                if (m_userManager == null)
                {
                    m_userManager = UserManager.Instance;
                }
                if (m_userManager != null)
                {
                    if (m_playerNumberSet == false)
                    {
                        Debug.LogError("UI_LevelSelectScreenController.PopulateGridMenu - using m_playerIndex before it has been set. Not currently supported.");
                    }
                    m_player = m_userManager.GetPlayer(m_playerNumber);
                    if (m_player != null && m_player.PlayerStats != null)
                    {
                        m_foundPlayerStats = true;
                    }
                }
            }

            return m_player.PlayerStats;
        }
    }

    #endregion
    #region Private

    protected override void Awake()
    {
        base.Awake();
        m_userManager = UserManager.Instance;

        // A new UI_SizeGrowLerp is added to this object; SelectedOption uses it to grow the chosen
        // entry.
        m_sizeGrowLerp = gameObject.AddComponent<UI_SizeGrowLerp>();
        m_EventSystem = GetComponent<UI_CustomEventSystem>();

        // OnDestroy clears this overlay flag. Because the window starts at index 0,
        // UpdateArrowVisibility hides the left arrow from the start.
        UI_Helpers.ExclusiveOverlayEnabled = true;
        UpdateArrowVisibility();

        m_videoPlayer.gameObject.SetActive(false);
        m_videoController.gameObject.SetActive(true);

        m_HackEffect.SetActive(false);
        m_hasChangedIndex = true;
        m_hasPlayedIndexVideo = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Re-enabling recomputes the window for the menu's current selection.
        UpdatePanelSelectedSelectedIndex();
    }

    void Init()
    {
        // Reading PlayerStats here fills m_player before UpdateSelectableOptions runs at the end
        // of Init. The XP bar starts and ends at the current XP, so no gain is animated.
        m_NPBarAnimation.StartBarAnimation(0.001f, PlayerStats.GetCurrentXP(), PlayerStats.GetCurrentXP(), null);
        ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
        
        if (profilePersistence != null)
        {
            PlayerProfile localUserInfo = profilePersistence.GetProfile(m_playerNumber);
            if (localUserInfo != null)
            {
                // Writes FirstTimeTutorial as false to this player's profile, when one exists.
                localUserInfo.SafeHouseStats.SetProfileValue("FirstTimeTutorial", false, false);
            }
        }

        SafeHouseGameLogic sgl = SafeHouseGameLogic.Instance;
        sgl.RefreshNewIndicators();

        UpdateSelectableOptions();

       
    }

    protected override void OnDestroy()
    {
        UI_Helpers.ExclusiveOverlayEnabled = false;
        LevelData ld = (LevelData)PersistentScripts.LevelData;
        ld.MusicSetMenuParameter(false); ;

        base.OnDestroy();
    }

    #endregion
    #region Menu Operation Callbacks

    public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        if(string.Compare(value,"RightArrow",true) == 0)
        {
            // The right arrow moves one entry right unless the last entry is already selected. The
            // target is enabled first, since it may be disabled as outside the window, and the
            // current leftmost visible entry is disabled because the scroll takes it off screen.
            int targetIndex = m_tutorialMenu.selectedIndex + 1;

            if (targetIndex < m_tutorialMenu.menuOptions.Length)
            {
                m_IgnoreSelectionSwapOnClick = true;
                m_tutorialMenu.menuOptions[targetIndex].m_disabled = false;
                m_tutorialMenu.menuOptions[m_currentOffsetLeftVisibleTutorialIndex].m_disabled = true;

                m_tutorialMenu.SetSelectedIndexDirectly(targetIndex);
                UpdatePanelSelectedSelectedIndex();
                m_tutorialMenu.menuOptions[targetIndex].m_disabled = true;
            }
        }
        else if(string.Compare(value,"LeftArrow",true) == 0)
        {
            // The left arrow mirrors this, disabling the rightmost visible entry instead.
            int targetIndex = m_tutorialMenu.selectedIndex - 1;

            if (targetIndex >= 0)
            {
                m_IgnoreSelectionSwapOnClick = true;
                m_tutorialMenu.menuOptions[targetIndex].m_disabled = false;
                m_tutorialMenu.menuOptions[m_currentOffsetRightVisibleTutorialIndex].m_disabled = true;

                m_tutorialMenu.SetSelectedIndexDirectly(targetIndex);
                UpdatePanelSelectedSelectedIndex();
                m_tutorialMenu.menuOptions[targetIndex].m_disabled = true;
            }
        }
    }

    public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        // Cancel backs out through the safe house logic with the Back sound; nothing happens
        // without a SafeHouseGameLogic instance.
        SafeHouseGameLogic sgl = SafeHouseGameLogic.Instance;
        if (sgl != null)
        {
            sgl.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);
        }
    }

    // onOption selected
    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
    {
        if(string.Compare(value,"RightArrow",true) == 0 || string.Compare(value,"LeftArrow",true) == 0)
        {
            // Selecting either arrow keeps focus on the arrow button group.
            m_EventSystem.SetSelectedGameObject(m_ArrowButtons);
        }
        else if (string.Compare(value, "ScrollObject", true) == 0)
        {
            if (!m_IgnoreSelectionSwapOnClick)
            {
                m_EventSystem.SetSelectedGameObject(m_tutorialMenu.gameObject);
            }
            else
            {
                m_IgnoreSelectionSwapOnClick = false;
            }

            // A disabled entry, one outside the window for keyboard and mouse, changes nothing
            // shown, though m_oldIndex is still updated below.
            if (!m_tutorialMenu.menuOptions[optionIdx].m_disabled)
            {

                // For a new index, this restarts the video delay, resets every entry's scale to 1
                // and starts the grow animation on the chosen entry only.
                if (optionIdx != m_oldIndex)
                {

                    m_hasPlayedIndexVideo = false;
                    m_indexChangedTimeStep = Time.realtimeSinceStartup;

                    for (int i = 0; i < actioningMenu.menuOptions.Length; i++)
                    {
                        Vector3 scaleVector = new Vector3(1, 1, 1);
                        actioningMenu.menuOptions[i].gameObject.transform.localScale = scaleVector;
                        if (i == optionIdx)
                        {
                            m_sizeGrowLerp.BeginSizeGrow(actioningMenu.menuOptions[i].gameObject, 1.15f, 1.1f, 1.0f, 0.1f, 0.08f);
                        }
                    }

                    if (optionIdx != 0)
                    {
                        m_hasChangedIndex = true;
                    }
                }

                // Text and image come from m_tutorialOptions at the menu's index, so that array
                // needs the same order as, and at least as many entries as, the menu.
                m_tutorialTitleText.text = GetText(m_tutorialOptions[optionIdx].m_titleID);
                m_tutorialSubTitleText.text = GetText(m_tutorialOptions[optionIdx].m_subTitleID);
                m_tutorialDescriptionText.text = GetText(m_tutorialOptions[optionIdx].m_descriptionID);
                m_largeTutorialImage.sprite = m_tutorialOptions[optionIdx].m_tutorialImage;

                UpdatePanelSelectedSelectedIndex();
            }
            m_oldIndex = optionIdx;
        }
    }

    private void UpdateArrowVisibility()
    {
        TurnOnAllArrows();
        // The left arrow hides at the first window. The right arrow hides when the left index
        // exceeds length - 5, which is when the last entry is visible; with 6 entries, it hides
        // once the left index is 2.
        if (m_currentOffsetLeftVisibleTutorialIndex == 0)
        {
            m_leftArrow.enabled = false;
            m_leftArrowOn.enabled = false;
        }
        if (m_currentOffsetLeftVisibleTutorialIndex > m_tutorialOptions.Length - 1 - NumVisibleTutorials)
        {
            m_rightArrow.enabled = false;
            m_rightArrowOn.enabled = false;
        }
    }

    private void TurnOnAllArrows()
    {
        m_leftArrow.enabled = true;
        m_leftArrowOn.enabled = true;
        m_rightArrow.enabled = true;
        m_rightArrowOn.enabled = true;
    }

    private void UpdateArrowHighlights()
    {
        // Keyboard and mouse only: an arrow's On image lights while left or right input is seen (a
        // d-pad press or the stick past ±0.5). It stays lit until 0.2 s after the last such frame.
        if (m_player != null && m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            PlayerControls pc = UI_Controls_Helper.GetControlsForPlayer(m_playerNumber);
			if ((pc.GetValue(PlayerControls.ActionMapEntry.GUIDPadX, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) < 0.0f || pc.GetValue(PlayerControls.ActionMapEntry.GUILeftStickX, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) < -0.5f) && m_leftArrowDisabled == false)
			{
                m_leftArrowOn.enabled = true;
                m_leftArrowOnTimeStep = Time.realtimeSinceStartup;
            }
            else if (Time.realtimeSinceStartup - m_leftArrowOnTimeStep > 0.2f)
            {
                 m_leftArrowOn.enabled = false;
            }

			if ((pc.GetValue(PlayerControls.ActionMapEntry.GUIDPadX, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0.0f || pc.GetValue(PlayerControls.ActionMapEntry.GUILeftStickX, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) > 0.5f) && m_rightArrowDisabled == false)
			{
                m_rightArrowOn.enabled = true;
                m_rightArrowOnTimeStep = Time.realtimeSinceStartup;
            }
            else if (Time.realtimeSinceStartup - m_rightArrowOnTimeStep > 0.2f)
            {
                m_rightArrowOn.enabled = false;
            }
        }
    }
    #endregion


    /// <summary>
    /// Parses the ID name into LocalisationID with case-sensitive Enum.Parse. Empty names fall back
    /// to EMPTY_STRING, and unknown names do too after logging an error.
    /// </summary>
    private string GetText(string localiastionID)
    {
        LocalisationID localisationID;
        if (string.IsNullOrEmpty(localiastionID))
        {
            localisationID = LocalisationID.EMPTY_STRING;
        }
        else
        {
            try
            {
                localisationID = (LocalisationID)System.Enum.Parse(typeof(LocalisationID), localiastionID);
            }
            catch (System.ArgumentException)
            {
                Debug.LogError("Rankup screen has a description localisation ID set to invalid ID", this);
                localisationID = LocalisationID.EMPTY_STRING;
            }
        }
        return LocalisationSystem.GetText(localisationID);

    }
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Each frame, the panel is scrolled first, then the video delay is checked, then arrow
        // highlights are updated.
        UpdateTutorialSelectPanelScrolling(false);
        UpdateVideoPlay();
        UpdateArrowHighlights();

        // On the first update only, any selected arrow option is deselected so neither arrow
        // starts highlighted.
        if(m_DisableArrowHighlightInitComplete == false)
        {
            m_ArrowMenu.DeselectCurrentOption();
            m_DisableArrowHighlightInitComplete = true;
        }
    }

    private void UpdateVideoPlay()
    {
        if (m_hasPlayedIndexVideo == false)
        {
            // Real time is used, so the delay runs even when time is scaled. A change at 12.0
            // plays the video on the first frame after 13.0; until then the hack effect shows and
            // the video display is hidden.
            if (Time.realtimeSinceStartup - m_indexChangedTimeStep > timeBeforeVideoPlays && m_hasChangedIndex)
            {
                m_hasPlayedIndexVideo = true;
                m_HackEffect.SetActive(false);
                m_DisplayGUIComponent.enabled = true;
                // m_oldIndex is the tutorial entry last passed to SelectedOption, which may be a
                // disabled entry.
                m_videoController.PlayVideo(m_tutorialOptions[m_oldIndex].VideoPath);
            }
            else
            {
                m_HackEffect.SetActive(true);
                m_DisplayGUIComponent.enabled = false;
            }
        }
    }
    private void UpdateSelectableOptions()
    {
        // For keyboard and mouse only, entries inside the window are enabled and the rest
        // disabled; with window 1 to 4 of 6 entries, entries 0 and 5 are disabled. Other devices
        // keep their flags.
        if (m_player != null && m_player.PlayerControls.deviceCategory == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            for(int i = 0;i < m_tutorialMenu.menuOptions.Length; i++)
            {
                bool setAndStop = false;
                if (i > m_currentOffsetRightVisibleTutorialIndex)
                {
                    m_tutorialMenu.menuOptions[i].m_disabled = true;
                    setAndStop = true;
                    continue;
                }
                else
                {
                    m_tutorialMenu.menuOptions[i].m_disabled = false;
                }
                if (!setAndStop)
                {
                    if (i < m_currentOffsetLeftVisibleTutorialIndex)
                    {
                        m_tutorialMenu.menuOptions[i].m_disabled = true;
                    }
                    else
                    {
                        m_tutorialMenu.menuOptions[i].m_disabled = false;
                    }
                }
            }
        }
    }

    void UpdatePanelSelectedSelectedIndex()
    {
        if (m_tutorialMovingPanel != null)
        {
            // scrolling the selected image
            int selected = m_tutorialMenu.selectedIndex;
            // minValue is the panel X of the last window; with 6 entries it is 542 - 305 * 2 =
            // -68.
            if (selected != m_previousSelectedTutorialIndex)
            {
                // set min value
                float minValue = TutorialSelectPanelInitialXPos - (OffsetPerTutorial * (m_tutorialMenu.menuOptions.Length - NumVisibleTutorials));
                if (selected > m_previousSelectedTutorialIndex)
                {

                    // Moving past the right edge makes the selection the new right edge. From
                    // window 0 to 3, selecting 4 gives target 237 and window 1 to 4. Selecting 5
                    // next gives -68, which is not above minValue, so it clamps to minValue with
                    // window 2 to 5.
                    if (selected > m_currentOffsetRightVisibleTutorialIndex)
                    {
                        float rightTarget = TutorialSelectPanelInitialXPos - (OffsetPerTutorial * (selected - NumVisibleTutorials + 1));
                        if (rightTarget > minValue)
                        {
                            m_tutorialPanelTargetX = rightTarget;
                            m_currentOffsetRightVisibleTutorialIndex = selected;
                        }
                        else
                        {
                            m_tutorialPanelTargetX = minValue;
                            m_currentOffsetRightVisibleTutorialIndex = m_tutorialMenu.menuOptions.Length - 1;
                        }

                        m_currentOffsetLeftVisibleTutorialIndex = m_currentOffsetRightVisibleTutorialIndex - (NumVisibleTutorials - 1);

                    }
                }
                else
                {
                    // Moving past the left edge makes the selection the new left edge, with the
                    // right edge at selection + 3 capped at the last index. From window 2 to 5,
                    // selecting 1 gives right edge 4, target 237 and window 1 to 4.
                    if (selected < m_currentOffsetLeftVisibleTutorialIndex)
                    {
                        int targetRightVisibleIndex = Mathf.Min(selected + 3, m_tutorialMenu.menuOptions.Length - 1);
                        float leftTarget = TutorialSelectPanelInitialXPos - (OffsetPerTutorial * (targetRightVisibleIndex - NumVisibleTutorials + 1));
                        if (leftTarget > minValue)
                        {
                            m_tutorialPanelTargetX = leftTarget;
                            m_currentOffsetRightVisibleTutorialIndex = targetRightVisibleIndex;
                        }
                        else
                        {
                            m_tutorialPanelTargetX = minValue;
                            m_currentOffsetRightVisibleTutorialIndex = m_tutorialMenu.menuOptions.Length - 1;
                        }

                        m_currentOffsetLeftVisibleTutorialIndex = m_currentOffsetRightVisibleTutorialIndex - (NumVisibleTutorials - 1);
                    }

                }
                m_previousSelectedTutorialIndex = selected;

                // Arrow visibility is refreshed only when the selection changed.
                UpdateArrowVisibility();
            }


        }
    }

    void UpdateTutorialSelectPanelScrolling(bool immediate)
    {
        if (m_tutorialMovingPanel != null)
        {
            // scrolling the selected image
            float currentPanelXPos = m_tutorialMovingPanel.anchoredPosition.x;
            // Each frame, the panel steps at most PanelMoveRate * deltaTime toward the target; at
            // deltaTime 0.02 that is 12 units. The Max and Min clamps land exactly on the target,
            // so this equality check ends the scroll.
            if (currentPanelXPos != m_tutorialPanelTargetX)
            {
                if (immediate)
                {
                    m_tutorialMovingPanel.anchoredPosition = new Vector2(m_tutorialPanelTargetX, m_tutorialMovingPanel.anchoredPosition.y);
                }
                else if (currentPanelXPos > m_tutorialPanelTargetX)
                {
                    float newXpos = Mathf.Max(currentPanelXPos - (PanelMoveRate * Time.deltaTime), m_tutorialPanelTargetX);
                    m_tutorialMovingPanel.anchoredPosition = new Vector2(newXpos, m_tutorialMovingPanel.anchoredPosition.y);
                }
                else if (currentPanelXPos < m_tutorialPanelTargetX)
                {
                    float newXpos = Mathf.Min(currentPanelXPos + (PanelMoveRate * Time.deltaTime), m_tutorialPanelTargetX);
                    m_tutorialMovingPanel.anchoredPosition = new Vector2(newXpos, m_tutorialMovingPanel.anchoredPosition.y);
                }
                m_ScrollTransitionActive = true;
            }
            else if (m_ScrollTransitionActive)
            {
                UpdateSelectableOptions();
                m_ScrollTransitionActive = false;
            }
        }
    }
}
