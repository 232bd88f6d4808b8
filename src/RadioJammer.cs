/*
 * Tracks how many radio jams are in progress in a static count shared by every jammer. Use raises
 * the count and runs a hosted coroutine that records the jam window, plays an on sound, plays an
 * off sound one second before the end, and then lowers the count. When the count returns to zero,
 * every AI's noticed-jam flag is cleared. CanUse refuses while any jam is active.
 */
using UnityEngine;
using System.Collections;

public class RadioJammer : InventoryItem
{
    public float m_jamTime = 10.0f;

    private CoroutineHoster m_coroutineHoster;

    /// <summary>
    /// These times are shared and overwritten by each jam. For example, a 10-second jam used at 30
    /// gives an end of 40, a remaining time of 7 at 33, and a total of 10.
    /// </summary>
    private static float m_jamStartTime = 0;
    private static float m_jamEndTime;
    private static int m_activeCount;

    public static bool RadiosJammed { get { return m_activeCount > 0; } }

    public static float JamTimeRemaining { get { return (m_jamEndTime - Time.timeSinceLevelLoad); } }
    public static float JamTotalTime { get { return (m_jamEndTime - m_jamStartTime); } }

    private static void SetActiveCount(int value)
    {
        // AI flags are cleared only on a transition to zero, not on every repeated zero.
        if (value != m_activeCount)
        {
            m_activeCount = value;

            if (m_activeCount == 0)
            {
                AI[] all_ai = AIManager.all_AI;
                for (int i = 0, count = all_ai.Length; i < count; i++)
                {
                    AIThreatEventCache aiThreatEventCache = all_ai[i].AIThreatEventCache;
                    if (aiThreatEventCache != null)
                    {
                        aiThreatEventCache.NoticedRadiosJammed = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Forces the count to zero without stopping running coroutines, whose later decrements stop
    /// at zero.
    /// </summary>
    public static void Reset()
    {
        SetActiveCount(0);
    }

    public override bool CanUse()
    {
        return !RadiosJammed;
    }

    public override bool UseBreaksInvisibility()
    {
        return false;
    }

    public override void Use()
    {
        SetActiveCount(m_activeCount + 1);

        m_coroutineHoster = CoroutineHoster.Create("RadioJammer", true, true);

        if (m_coroutineHoster != null)
            m_coroutineHoster.Run(UnjamRadiosAfterDelay(m_coroutineHoster));

        base.Use();
    }

    private IEnumerator UnjamRadiosAfterDelay(CoroutineHoster coroutineHoster)
    {
        audioManager.Play("Act_RadioJammerOn", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));

        m_jamStartTime = Time.timeSinceLevelLoad;
        m_jamEndTime = m_jamStartTime + m_jamTime;

        // The two waits add up to m_jamTime, with the off sound landing one second before the jam
        // ends.
        yield return new WaitForSeconds(m_jamTime - 1.0f);

        audioManager.Play("Act_RadioJammerOff", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));

        yield return new WaitForSeconds(1.0f);

        // Clamping at zero lets this decrement follow a Reset without making the count negative.
        SetActiveCount(Mathf.Max(0, m_activeCount - 1));
        coroutineHoster.Stop();
    }



    public override bool CanUseInVent()
    {

        return true;
    }

}
