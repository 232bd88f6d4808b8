/*
 * Carries the score and mission type of a successful escape with that stat event.
 */
using UnityEngine;

public class EscapedSuccessfullyStatEventMetaData : StatEventMetaData
{
    public int m_score;
    public MissionDB.MissionType m_missionType;

    public EscapedSuccessfullyStatEventMetaData(int score, MissionDB.MissionType missionType)
    {
        m_score = score;
        m_missionType = missionType;
    }
}
