using System.Collections;
using UnityEngine;

public class RestartManager : MonoBehaviour
{
    private NetView m_netView;
    private PauseManager.PauseToken m_pausedToken;
    private bool m_isRestartingWithDelay = false;
    private float m_countDownFinishTime = 0.0f;
    private float m_onlineRestartDelay = 5.0f;

    public bool RestartingWithDelay { get { return m_isRestartingWithDelay; } }
    public float CountDownFinishTime { get { return m_countDownFinishTime; } }

	private void Awake()
	{
		m_netView = GetComponent<NetView>();
    }

    public void Restart(PauseManager.PauseToken pausedToken)
    {
        float restartDelay = 0.0f;

        m_pausedToken = pausedToken;

        // we want to do some extra configuring if this is an online game; we want to
        // unpause the game and then start a timer for a transparent alpha box to sit on the screen
        // and then whenever it's done restart the game.
        if (NetManager.NetOnlineMode)
        {
            PauseManager.UnPauseGame(ref pausedToken);
            // Online games wait 5 seconds before restarting. Offline the delay is 0, so the
            // restart happens at once.
            restartDelay = m_onlineRestartDelay;
        }

        StartRestart(restartDelay);
    }

    private void StartRestart(float delay)
    {
        // Without a NetView no RPC is sent, and no client restarts, including this one.
        if (m_netView != null)
        {
            // NetTargets.All includes the sender, so every client runs the countdown, this one
            // included.
            m_netView.RPC("StartRestartCoRoutine", NetTargets.All, delay);
        }
    }

    /// <summary>
    /// This is to make sure the RPC method for restarting this level is not affected by the timescale.
    /// The other networked clients may not be paused while were paused. It may need to be a surprise delay for them.
    /// </summary>
    /// <param name="delay"></param>
    [PunRPC]
    void StartRestartCoRoutine(float delay)
    {
        StartCoroutine(Restart(delay));        
    }

    IEnumerator Restart(float delay)
    {
        if (UI_PauseMenuController.PauseMenuActive)
        {
            UI_OptionsMenuController optionsMenu = FindObjectOfType<UI_OptionsMenuController>();
            if (optionsMenu != null)
            {
                Destroy(optionsMenu.gameObject);
            }

            UI_PauseMenuController.Instance.OnResume(false);
        }

        UI_BriefingScreenController briefingScreenController = FindObjectOfType<UI_BriefingScreenController>();
        if (briefingScreenController != null)
        {
            briefingScreenController.Close();
        }

        // The pause menu stays unable to open for the rest of the countdown.
        UI_PauseMenuController.Instance.PauseMenuCanOpen = false;

        // realtimeSinceStartup ignores timeScale, so the countdown still runs while the game is
        // paused.
        m_countDownFinishTime = Time.realtimeSinceStartup + delay;

        // With a zero delay the flag stays false and the wait loop is skipped.
        if (m_countDownFinishTime > Time.realtimeSinceStartup)
        {
            m_isRestartingWithDelay = true;
        }

        while (Time.realtimeSinceStartup < m_countDownFinishTime)
        {
            yield return new WaitForEndOfFrame();
        }

        // Set regardless of the delay, so the flag reads true once the countdown has finished.
        m_isRestartingWithDelay = true;

        // Only the master client resets the loaded flags, picks the same scene and fades out.
        // Other clients wait for the master's load.
        if (NetManager.isMasterClient)
        {
            // let clients know we're about to restart the game
            NetRoomManager.Instance.ResetAllPlayersLevelLoaded();
            NetRoomGameView.Instance.MasterSetNextLoadLevel(Helpers.GetLoadedSceneName(), GameLogic.Instance.HardcoreMode);

            LevelData m_levelData = (LevelData)PersistentScripts.LevelData;

            if (m_levelData != null)
            {
                m_levelData.LoadPreviousDataFile = true;
            }

            FadeinOut.GetFader().FadeOut(Helpers.GetLoadedSceneName(), null, m_pausedToken);
        }
    }
}
