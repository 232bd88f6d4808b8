/*
 * Abstract sensor base that keeps two parallel arrays, values and objects, sized by
 * maxConcurrentSensed, with the used slots packed at the front. A subclass picks a slot with
 * GetCurrentlySensedObjectDataIndexToUse, fills it with SetSensed, trims weak entries with
 * SubtractAndDrop, hands the arrays out and then calls ClearSensed. updateData carries the
 * position and rotation the sensor works from.
 */
using UnityEngine;

public abstract class Sensor : System.IDisposable
{
    public enum SensorType
    {
        Eyes,
        Ears
    }

    public class SensorUpdateData
    {
        public SensorUpdateData() { }

        public void Set(Vector3 positionIn, Quaternion rotationIn)
        {
            position = positionIn;
            rotation = rotationIn;
        }

        public Vector3 position
        {
            get;
            private set;
        }

        public Quaternion rotation
        {
            get;
            private set;
        }
    }

#region // public fields //
    public SensorType m_type;
    public delegate bool IsSensed(GameObject go);

// protected //
    protected int m_maxConcurrentSensed;

// private //
    private float[]         m_sensedValues;
    private SensedObject[]  m_sensedObjects;

    private int             m_numSensed;
#endregion // public fields //


#region // public methods //

    public abstract void Update(out SensedObject[] sensedObjects, out float[] sensorValues, out int numSensedObjects);

    public abstract bool IsValid(SensedObject so);

    public abstract void FlipBuffers();

    public Sensor(SensorType type, int maxConcurrentSensed)
    {
        updateData                  = new SensorUpdateData();

        m_type                      = type;
        m_maxConcurrentSensed       = maxConcurrentSensed;
        // Going over the cache size is only logged; the arrays are still allocated at the
        // requested size.
        if (m_maxConcurrentSensed > SensorManager.SensedObjectsPerSensorCacheSize)
        {
            Debug.LogErrorFormat("Sensor.Constructor - maxConcurrentSensed ({0}) > SensorManager.SensedObjectsPerSensorCacheSize ({1})",
                maxConcurrentSensed,
                SensorManager.SensedObjectsPerSensorCacheSize
            );
        }

        m_sensedValues              = new float[m_maxConcurrentSensed];
        m_sensedObjects             = new SensedObject[m_maxConcurrentSensed];
    }

    /// <summary>
    /// Created in the constructor; a subclass reads its position as the sensor position.
    /// </summary>
    public SensorUpdateData updateData
    {
        get;
        set;
    }

    ~Sensor()
    {
        Dispose(false);
    }

    /// <summary>
    /// Standard dispose pattern: this path runs Dispose(true) and suppresses the finalizer, while
    /// the finalizer runs Dispose(false).
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);        
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
        }

        m_sensedValues  = null;
        m_sensedObjects = null;
    }

    public Vector3 GetPosition()
    {
        return updateData.position;
    }

    public Quaternion GetRotation()
    {
        return updateData.rotation;
    }


#endregion // public methods //


#region // protected methods //

    protected void ClearSensed()
    {
        m_numSensed = 0;
    }

    protected void SetSensed(int index, float value, SensedObject sensedObject)
    {
        m_sensedValues[index]  = value;
        m_sensedObjects[index] = sensedObject;
    }

    protected int GetNumSensedObjects()
    {
        return m_numSensed;
    }

    protected SensedObject[] GetSensedObjects()
    {
        return m_sensedObjects;
    }

    protected float[] GetSensorValues()
    {
        return m_sensedValues;
    }

    /// <summary>
    /// Removes entries by swapping the last one in, so order is not kept. Example: values [0.5,
    /// 0.1, 0.3] with amount 0.2. Slot 0 becomes 0.3. Slot 1 drops to -0.1, so the untouched 0.3
    /// moves into it and the count becomes 2. --n rechecks slot 1, which becomes 0.1 and stays. The
    /// result is [0.3, 0.1].
    /// </summary>
    protected void SubtractAndDrop(float amount)
    {
        for (int n = 0; n < m_numSensed; ++n)
        {
            m_sensedValues[n] -= amount;

            if (m_sensedValues[n] <= 0.0f)
            {
                --m_numSensed;

                m_sensedValues[n]  = m_sensedValues[m_numSensed];
                m_sensedObjects[n] = m_sensedObjects[m_numSensed];
                --n;
            }
        }
    }

    /// <summary>
    /// With a free slot, the count is incremented at once, which claims the slot before SetSensed
    /// fills it. When all slots are full, the weakest entry is replaced if the new value is larger,
    /// or if it is equal and the new object is closer than the farthest tied entry. Otherwise the
    /// result is -1. Example: values [0.4, 0.2, 0.2], tied entries at distances 5 and 2, new value
    /// 0.2 at distance 3. Slot 1 is chosen because 9 &lt; 25.
    /// </summary>
    protected int GetCurrentlySensedObjectDataIndexToUse(float newSensorValue, Vector3 newPosition, Vector3 sensorPosition)
    {
        int index = -1;

        if (m_numSensed < m_maxConcurrentSensed)
        {
            index = m_numSensed++;
        }
        else
        {
            // Find the lowest sensor value, and if all sensor values are the same, find the farthest sesnsed object
            float lowestSensorValue = float.MaxValue;
            float furthestDistanceSqr = -1.0f;
            int lowestSensorIndex = -1;
            for (int n = 0; n < m_maxConcurrentSensed; ++n)
            {
                if (m_sensedValues[n] < lowestSensorValue)
                {
                    lowestSensorValue = m_sensedValues[n];
                    furthestDistanceSqr = (m_sensedObjects[n].GetCachedPosition() - sensorPosition).sqrMagnitude;
                    lowestSensorIndex = n;
                }
                else if (m_sensedValues[n] == lowestSensorValue)
                {
                    float distSqr = (m_sensedObjects[n].GetCachedPosition() - sensorPosition).sqrMagnitude;
                    if (distSqr > furthestDistanceSqr)
                    {
                        furthestDistanceSqr = distSqr;
                        lowestSensorIndex = n;
                    }
                }
            }

            if (newSensorValue > lowestSensorValue
             || (   newSensorValue == lowestSensorValue
                 && (newPosition - sensorPosition).sqrMagnitude < furthestDistanceSqr))
            {
                index = lowestSensorIndex;
            }
        }

        return index;
    }
#endregion // protected methods //
}
