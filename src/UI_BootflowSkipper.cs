/*
 * Jumps past the boot flow to a set screen and selection when the command line asks for it or the
 * boot flow has already played.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_BootflowSkipper : MonoBehaviour {

    public UI_CustomEventSystem m_customEventSystem;
    public UI_ScreenManager m_screenManager;
    public GameObject m_skipStartScreen;
    public Selectable m_skipFirstSelectedItem;
    /// <summary>
    /// Static, so it persists across scene loads.
    /// </summary>
    public static bool m_bootFlowPlayed = false;

	// Use this for initialization
	void Start () 
    {
		if (Bootstrap.CmdLineOptions.SkipBootFlow || m_bootFlowPlayed)
        {
            m_screenManager.CurrentActiveScreen = m_skipStartScreen;
            m_customEventSystem.SetSelectedGameObject(m_skipFirstSelectedItem.gameObject);
        }
	}

    public void SetBootFlowPlayed (bool played)
    {
        m_bootFlowPlayed = played;
    }
}
