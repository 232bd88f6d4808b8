/*
 * When enabled, starts the GameTime timer with m_timerDuration, or logs an error and does nothing
 * if GameLogic.GameTime is null.
 */
using UnityEngine;

public class ActivateTimer : MonoBehaviour
{
    public float m_timerDuration;

    void OnEnable()
    {
        GameTime gameTime = (GameTime)GameLogic.GameTime;
        if (gameTime == null)
        {
            Debug.LogError("No GameTime object found, so unable to activate HUD timer.", this);
            return;
        }

        gameTime.StartTimer(m_timerDuration);
    }
}
