/*
 * A pooled record of one sensed thing: the position when it was sensed, the metadata (audio data
 * for hearing), the producing sensor, the value and an optional vision target. Construct fills it
 * and returns itself so it can follow GetInstance in one expression. CopyFrom overwrites every
 * field from another record.
 */
using UnityEngine;

public class SensedObject : PooledObject<SensedObject>
{
#region // private fields //
    private Vector3             m_position;
    private object              m_metadata;
    private Sensor              m_sensedBy;
    private float               m_sensorValue;
    private VisionSenseTarget   m_visionSenseTarget;
#endregion // private fields //


#region // public methods //
    public SensedObject() { }

    public SensedObject Construct(Vector3 position, object metadata, Sensor sensedBy, float sensorValue, VisionSenseTarget visionSenseTarget)
    {
        m_position          = position;
        m_metadata          = metadata;
        m_sensedBy          = sensedBy;
        m_sensorValue       = sensorValue;
        m_visionSenseTarget = visionSenseTarget;

        return this;
    }

    public void CopyFrom(SensedObject s)
    {
        m_position          = s.GetCachedPosition();
        m_metadata          = s.GetMetadata();
        m_sensedBy          = s.GetSensedBy();
        m_sensorValue       = s.GetSensorValue();
        m_visionSenseTarget = s.visionSenseTarget;
    }
    
    /// <summary>
    /// Null whenever there is no vision target.
    /// </summary>
    public GameObject GetGameObject()
    {
        return m_visionSenseTarget != null ? m_visionSenseTarget.gameObject : null;
    }

    public Vector3 GetCachedPosition()
    {
        return m_position;
    }
    /// <summary>
    /// Gives the live transform position when a vision target exists, and otherwise the position
    /// stored by Construct or CopyFrom.
    /// </summary>
    public Vector3 GetCurrentPosition()
    {
        GameObject go = GetGameObject();
        if (go != null)
            return go.transform.position;
        return GetCachedPosition();
    }

    public object GetMetadata()
    {
        return m_metadata;
    }

    public Sensor GetSensedBy()
    {
        return m_sensedBy;
    }

    public float GetSensorValue()
    {
        return m_sensorValue;
    }

    public VisionSenseTarget visionSenseTarget
    {
        get { return m_visionSenseTarget; }
    }

    /// <summary>
    /// False without a sensor; otherwise the sensor decides.
    /// </summary>
    public bool IsValid()
    {
        return ((m_sensedBy != null) && m_sensedBy.IsValid(this));
    }
#endregion // public methods //
}
