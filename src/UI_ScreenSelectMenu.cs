/*
 * A menu whose options each hold a screen object as context. Pressing an option makes that object
 * the UI_ScreenManager's active screen. When the menu takes input while unselected, just moving
 * onto an option switches screens as well. At Start, the option matching the current screen
 * becomes selected.
 */
using UnityEngine;

public class UI_ScreenSelectMenu : UI_Menu
{   
    private UI_ScreenManager m_screenManager;

    protected override void Awake()
    {
        base.Awake();
        // Found once by scene search, so a UI_ScreenManager must exist before Awake.
        m_screenManager = FindObjectOfType<UI_ScreenManager>();
    }

    protected override void Start()
    {
        base.Start();

        // If no option matches the active screen, the selection keeps its previous index.
        for (int i = 0; i < menuOptions.Length; ++i)
        {
            if (menuOptions[i].m_contextGameObject == m_screenManager.CurrentActiveScreen)
            {
                selectedIndex = i; 
                break;
            }
        }
    }

    protected override void OnButtonPress(UI_CustomEventData eventData, UI_MenuOption selectedOption)
    {
        m_screenManager.CurrentActiveScreen = selectedOption.m_contextGameObject;
        if (m_audioPlayer != null)
        {
            m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);
        }
    }

    /// <summary>
    /// Cancel has no effect on this menu.
    /// </summary>
    protected override void OnCancelPress(UI_CustomEventData eventData, UI_MenuOption selectedOption)
    {
    }

    protected override void OnOptionSelected(UI_MenuOption selectedOption)
    {
        if (ReceiveInputWhenNotSelected)
        {
            m_screenManager.CurrentActiveScreen = selectedOption.m_contextGameObject;
            if (m_audioPlayer != null)
            {
                m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.NavGlobal);
            }
        }        
    }
}
