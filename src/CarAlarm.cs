using UnityEngine;
using System.Collections;

public class CarAlarm : MonoBehaviour 
{
    public GameObject m_distraction;
    public float m_alarmDurationTime = 5f;   

    private int m_triggeredCount;

    public void TriggerCarAlarm(Vector3 collisionPos)
    {
        m_triggeredCount++;
        if (m_distraction != null)
        {
            m_distraction.SetActive(true);
        }
        StartCoroutine(DelayTurnOffAlarm());        
    }

    /// <summary>
    /// Turns the distraction off so it does not stay active after the car is gone.
    /// </summary>
    public void OnDestroy()
    {      
        TurnOffAlarm();
    }

    /// <summary>
    /// Each trigger starts another copy of this loop. Every copy decrements the shared count, and
    /// whichever copy sees zero turns the alarm off.
    /// </summary>
    private IEnumerator DelayTurnOffAlarm()
    {
        while(m_triggeredCount > 0)
        {
            yield return new WaitForSeconds(m_alarmDurationTime);
            m_triggeredCount--;
        }

        TurnOffAlarm();
    }

    private void TurnOffAlarm()
    {
        if (m_distraction != null)
        {
            m_distraction.SetActive(false);
        }
    }

}
