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
        if (m_triggeredCount == 1)
        {
            StartCoroutine(DelayTurnOffAlarm());
        }
    }

    /// <summary>
    /// Turns the distraction off so it does not stay active after the car is gone.
    /// </summary>
    public void OnDestroy()
    {      
        TurnOffAlarm();
    }

    /// <summary>
    /// Only the first trigger starts this loop; later triggers add to the shared count, and
    /// the loop turns the alarm off once the count reaches zero.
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
