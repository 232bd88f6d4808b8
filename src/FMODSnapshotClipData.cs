/*
 * Holds the instance count for an FMOD snapshot clip; validation logs and replaces any count of
 * zero or below with 1, the smallest count that gives a usable slot.
 */
using UnityEngine;

public class FMODSnapshotClipData : IClipData
{
    private int m_maxConcurrent;

    public FMODSnapshotClipData()
    {

    }
    
    override public Type type
    {
        get
        {
            return Type.FMODSnapshot;
        }
    }

    public int maxConcurrent
    {
        get
        {
            return m_maxConcurrent;
        }
        set
        {
            m_maxConcurrent = value;
        }
    }

    override public void ValidateData()
    {
        base.ValidateData();

        if (m_maxConcurrent <= 0)
        {
            Debug.LogError("Max concurrent of " + clipName + " is " + m_maxConcurrent + ". It needs to be greater than 0");
            m_maxConcurrent = 1;
        }
    }
}
