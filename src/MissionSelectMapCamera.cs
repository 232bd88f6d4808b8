/*
 * Glides the camera between the map location objects. Start snaps it to the first location,
 * MoveToNewPosition sets a new target, and Update interpolates over m_lerpTime seconds before
 * holding at the target.
 */
using UnityEngine;

public class MissionSelectMapCamera : MonoBehaviour
{
    public GameObject[] m_mapLocations;
    public GameObject m_blip;

    Vector3 m_targetPos;

    Vector3 m_startPosition;
    float m_currentTime;
    float m_lerpTime = 0.5f;

    void Start()
    {
        transform.position = m_mapLocations[0].transform.position;
        m_targetPos = transform.position;

        m_startPosition = m_targetPos;
        // Starting the timer at its end makes Update hold the start position instead of animating.
        m_currentTime = m_lerpTime;
    }

    void Update()
    { 
        if (m_currentTime < m_lerpTime)
        {
            m_currentTime += Time.deltaTime;
            transform.position = Vector3.Lerp(m_startPosition, m_targetPos, m_currentTime / m_lerpTime);
        }
        else
        {
            transform.position = m_targetPos;
        }

        BounceMissionPointer();
    }

    public void MoveToNewPosition(int index)
    {
        m_currentTime = 0.0f;
        m_startPosition = transform.position;
        m_targetPos = m_mapLocations[index].transform.position;
        // Keeps the current height, so only the horizontal position changes.
        m_targetPos.y = transform.position.y;
    }

    private void BounceMissionPointer()
    {
    }

    private void PulseMissionPointer()
    {
    }
}
