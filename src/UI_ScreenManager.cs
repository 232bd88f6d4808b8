/*
 * Keeps exactly one screen from m_screens active by deactivating all the others whenever the
 * active screen is set. At Awake it activates m_initialScreen, unless a static override name was
 * set earlier. A matching override is consumed once found, so it applies to a single manager's
 * Awake. Screen changes are reported to analytics when NetAnalytics exists.
 */
using UnityEngine;

public class UI_ScreenManager : MonoBehaviour
{
    [SerializeField]
    GameObject[]    m_screens;

    [SerializeField]
    GameObject      m_initialScreen;

    /// <summary>
    /// Static, so a name set through one manager survives into the Awake of a manager in a later
    /// scene.
    /// </summary>
    static string   m_overrideInitialScreen;

    GameObject      m_currentActiveScreen;

    public GameObject CurrentActiveScreen
    {
        get { return m_currentActiveScreen; }
        set { SetActiveScreen(value); }
    }

    void Awake()
    {
        if (string.IsNullOrEmpty(m_overrideInitialScreen) == false)
        {
            bool success = false;
            foreach (GameObject screen in m_screens)
            {
                // Matches by GameObject name, so the first screen in the array with that name
                // wins.
                if (screen.name == m_overrideInitialScreen)
                {
                    success = true;
                    SetActiveScreen(screen);
                    m_overrideInitialScreen = null;
                    break;
                }
            }
            // When no screen matches, Awake activates nothing and leaves every screen as it was in
            // the scene. The override also stays set for the next manager's Awake.
            if (!success)
            {
                Debug.LogError("Screen Manager didn't find override active screen in list to set active. Override screen is " + m_overrideInitialScreen, this);
            }
        }
        else
        {
            SetActiveScreen(m_initialScreen);
        }
     }

    /// <summary>
    /// Every listed screen is switched off except the one equal to activeScreen. A null, or a
    /// screen not in m_screens, deactivates them all, logs an error and clears the current screen.
    /// </summary>
    void SetActiveScreen(GameObject activeScreen)
    {
        bool success = false;

        foreach (GameObject screen in m_screens)
        {
            bool isAcitve = screen == activeScreen;
            
            screen.SetActive(isAcitve);

            success |= isAcitve;
        }

        if (success)
        {
            // Analytics are logged only when the screen actually changes, so setting the same
            // screen again is not reported twice.
            if (NetAnalytics.Instance != null && m_currentActiveScreen != activeScreen)
            {
                NetAnalytics.Instance.LogScreen(activeScreen == null ? "null" : activeScreen.name);
            }
            m_currentActiveScreen = activeScreen;
        }
        else
        {
            Debug.LogError("Screen Manager didn't find screen to set active in list of screens. Active screen is " + activeScreen, this);
            m_currentActiveScreen = null;
        }
    }

    /// <summary>
    /// Stores only the object's name, since the object itself may not exist in the scene whose
    /// manager reads the override.
    /// </summary>
    public void SetOverrideInitialScreen(GameObject overrideScreen)
    {
        SetOverrideInitialScreen(overrideScreen.name);
    }

    static void SetOverrideInitialScreen(string overrideScreenName)
    {
        m_overrideInitialScreen = overrideScreenName;
    }
}
