/*
 * Counts pauses by token: the game reports paused while any token is outstanding, and time scale
 * returns to 1 only when the last token is released.
 */
using System.Collections.Generic;
using UnityEngine;

public class PauseManager
{
    public class PauseToken
    {
        public PauseToken(int id)
        {
            m_id = id;
        }

        public int m_id { get; private set; }
    }

    static HashSet<PauseToken> m_activePauseTokens = new HashSet<PauseToken>();
    static int m_nextPauseTokenID = 0;

    //-----------------------------------------------------------------------------------------------
    public static bool GamePaused
    {
        get
        {
            return m_activePauseTokens.Count > 0;
        }
    }

    //-----------------------------------------------------------------------------------------------
    public static PauseToken PauseGame(bool pauseInOnline)
    {
        // In online mode time keeps running unless the caller asks otherwise, but the token is
        // still recorded, so GamePaused reports true.
        if (pauseInOnline || !NetManager.NetOnlineMode)
        {
            Time.timeScale = 0.0f;
        }

        PauseToken token = new PauseToken(m_nextPauseTokenID++);
        m_activePauseTokens.Add(token);

        return token;
    }

    //-----------------------------------------------------------------------------------------------
    public static void UnPauseGame(ref PauseToken token)
    {
        if (token != null)
        {
            m_activePauseTokens.Remove(token);

            // Clearing the caller's reference makes a second unpause with the same variable do
            // nothing.
            token = null;

            if (m_activePauseTokens.Count == 0)
            {
                Time.timeScale = 1.0f;
            }
        }
    }
}
