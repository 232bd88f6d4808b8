/*
 * Turns a sensor's raw per-frame results into objects that count as sensed only after being seen
 * long enough, with separate notice and sense delays. StoreResults copies the sensor's output, and
 * SetSensed then works only from that copy, so StoreResults must come first each frame. SetSensed
 * matches stored results to tracked entries by vision target and removes or decays entries that
 * are gone. It updates or adds entries using delays from the delegate. It then rebuilds the output
 * list, the output value (the largest sensed value, capped) and the threshold band index.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A named lower bound for a band of sensor values.
/// </summary>
public class SensorThreshold
{
    public string m_name;
    public float  m_threshold;

    public SensorThreshold(string name, float threshold)
    {
        m_name      = name;
        m_threshold = threshold;
    }
}

public class SensorData
{
    /// <summary>
    /// Tracks one object's exposure timer against its notice delay and its further sense delay.
    /// </summary>
    public class RealSensorData : PooledObject<RealSensorData>
    {
        public RealSensorData() { }

        public RealSensorData Construct(float sensorValue, float timeUntilNoticed, float timeUntilSensed)
        {
            m_timeUntilNoticed  = timeUntilNoticed;
            m_timeUntilSensed   = timeUntilSensed;
            m_sensorValue       = sensorValue;
            m_timeSensing       = 0.0f;

            return this;
        }

        public void Update(float sensorValue, float timeUntilNoticed, float timeUntilSensed, float dt)
        {
            // I decided that the value should update immediately
            m_sensorValue       = sensorValue;
            
            // And time until noticed/sensed should take the smallest value
            m_timeUntilNoticed  = Mathf.Min(m_timeUntilNoticed, timeUntilNoticed);
            m_timeUntilSensed   = Mathf.Min(m_timeUntilSensed, timeUntilSensed);
            // The timer grows only on frames where the object is still being sensed.
            m_timeSensing      += dt;
        }

        /// <summary>
        /// Pulls the timer back to the notice point, so an object that had reached sensed loses
        /// that state once it stops being seen.
        /// </summary>
        public void SetNoticedTime()
        {
            m_timeSensing = timeUntilNoticed;
        }

        /// <summary>
        /// Time is lost twice as fast as it is gained. For example, a timer of 1.0 with dt 0.1
        /// becomes 0.8. Returns false once the timer is at or below zero.
        /// </summary>
        public bool DecrementNoticedTime(float dt)
        {
            const float timeLossScaler = 2.0f;
            m_timeSensing -= dt * timeLossScaler;

            return m_timeSensing > 0.0f;
        }

        public bool noticed
        {
            get { return m_timeSensing >= m_timeUntilNoticed; }
        }
        /// <summary>
        /// With a notice delay of 1 and a sense delay of 2, the object is noticed at 1 s and sensed
        /// at 3 s.
        /// </summary>
        public bool sensed
        {
            get { return m_timeSensing >= totalTimeUntilSensed; }
        }

        public float timeUntilNoticed
        {
            get { return m_timeUntilNoticed; }
        }

        public float totalTimeUntilSensed
        {
            get { return m_timeUntilNoticed + m_timeUntilSensed; }
        }

        /// <summary>
        /// Progress toward being noticed. It is 1 when the notice delay is zero or less.
        /// </summary>
        public float noticedLerpVal
        {
            get { return m_timeUntilNoticed > 0.0f ? Mathf.Clamp01(m_timeSensing / m_timeUntilNoticed) : 1.0f; }
        }

        /// <summary>
        /// 0 until noticed. With the delays above and a timer of 2, it gives (2 − 1) / 2 = 0.5.
        /// </summary>
        public float sensedLerpVal
        {
            get
            {
                if (noticed)
                    return m_timeUntilSensed > 0.0f ? Mathf.Clamp01((m_timeSensing - m_timeUntilNoticed) / m_timeUntilSensed) : 1.0f;
                return 0.0f;
            }
        }

        public float sensorValue
        {
            get { return m_sensorValue; }
        }

        private float m_timeUntilNoticed;
        private float m_timeUntilSensed;
        private float m_sensorValue;
        private float m_timeSensing;
    }

    public delegate void TimeUntilSensedDelegate(SensedObject sensedObject, out float timeUntilNoticed, out float timeUntilSensed);

/// <summary>
/// Output list capacity is the cache size. SetSensed stops adding at that limit.
/// </summary>
private class OutputData
    {
        public OutputData() { }

        ~OutputData()
        {
            m_sensedObjects  = null;
            m_realSensorData = null;
        }

        public float                                    m_sensorValue;
        public int                                      m_currentThreshold;
        public int                                      m_numSensedObjects;
        public SensedObject[]                           m_sensedObjects     = new SensedObject[SensorManager.SensedObjectsPerSensorCacheSize];
        public Dictionary<SensedObject, RealSensorData> m_realSensorData    = new Dictionary<SensedObject, RealSensorData>();
    }

    private class StoredResults
    {
        public StoredResults()
        {
            m_sensedObjects  = new SensedObject[SensorManager.SensedObjectsPerSensorCacheSize];
            m_sensorValues   = new float       [SensorManager.SensedObjectsPerSensorCacheSize];
        }

        ~StoredResults()
        {
            m_sensedObjects = null;
        }

        /// <summary>
        /// An inactive sensor stores a count of 0. Only references are copied, so the SensedObject
        /// instances stay shared with the sensor.
        /// </summary>
        public void Set(bool sensorActive, SensedObject[] sensedObjects, float[] sensorValues, int numSensedObjects)
        {
            if (!sensorActive)
                numSensedObjects = 0;

            m_sensorActive      = sensorActive;
            System.Array.Copy(sensedObjects, m_sensedObjects, numSensedObjects);
            System.Array.Copy(sensorValues,  m_sensorValues,  numSensedObjects);
            m_numSensedObjects  = numSensedObjects;
        }

        public bool           m_sensorActive;
        public SensedObject[] m_sensedObjects;
        public float[]        m_sensorValues;
        public int            m_numSensedObjects;
    }

    /// <summary>
    /// A default threshold of 0 is inserted first, so the given thresholds sit at index 1 and
    /// beyond.
    /// </summary>
    public SensorData(float maxSensorValue, SensorThreshold[] thresholds, TimeUntilSensedDelegate timeUntilSensedDelegate)
    {
        m_maxSensorValue             = maxSensorValue;

        m_thresholds.Add(new SensorThreshold("Default", 0.0f));
        m_thresholds.AddRange(thresholds);

        m_timeUntilSensedDelegate = timeUntilSensedDelegate;
    }

    ~SensorData()
    {
        m_storedResults      = null;
        m_thresholds         = null;
        m_timeUntilSensedDelegate = null;
        m_outputData         = null;
    }

    /// <summary>
    /// Returns the band below the first threshold the value has not reached. With Default 0, A 0.3,
    /// B 0.7: a value of 0.5 gives 1, 0.9 gives 2 and 0.1 gives 0. This works as a band lookup only
    /// when the thresholds are passed in ascending order.
    /// </summary>
    public int GetThresholdDataIndex()
    {
        for (int n = 1; n < m_thresholds.Count; ++n)
        {
            if (m_outputData.m_sensorValue < m_thresholds[n].m_threshold)
            {
                return n - 1;
            }
        }
        return m_thresholds.Count - 1;
    }

    public int GetThreshold()
    {
        return m_outputData.m_currentThreshold;
    }

    public void StoreResults(bool sensorActive, SensedObject[] sensedObjects, float[] sensorValues, int numSensedObjects)
    {
        m_storedResults.Set(sensorActive, sensedObjects, sensorValues, numSensedObjects);
    }

    public void SetSensed(UpdateTime updateTime)
    {
        int numToDelete = 0;
        for (int n = 0; n < m_storedResults.m_numSensedObjects; ++n)
        {
            // Validity is checked once for each stored entry and reused by both passes below.
            m_validScratchPad[n] = m_storedResults.m_sensedObjects[n].IsValid();
        }

        // Remove elements that are no long sensed
        foreach (var pair in m_outputData.m_realSensorData)
        {
            var key = pair.Key;
            // Doubles the array before any write, so there is always a free slot. Keys are removed
            // after the loop because a Dictionary cannot be changed while it is being enumerated.
            if (numToDelete >= toDelete.Length)
                System.Array.Resize(ref toDelete, toDelete.Length * 2);
            // An inactive sensor or a tracked key without a vision target is removed at once.
            if (!m_storedResults.m_sensorActive
             || key.visionSenseTarget == null)
            {
                toDelete[numToDelete++] = key;
            }
            else
            {
                // Matches by vision target, not by SensedObject instance.
                bool stillSensed = false;
                for (int n = 0; n < m_storedResults.m_numSensedObjects; ++n)
                {
                    if (m_validScratchPad[n]
                     && m_storedResults.m_sensedObjects[n].visionSenseTarget == key.visionSenseTarget)
                    {
                        stillSensed = true;
                        break;
                    }
                }
                
                if (!stillSensed)
                {
                    RealSensorData value = pair.Value;
                    // Entries with a positive notice delay decay; those with zero or less are
                    // removed at once.
                    if (value.timeUntilNoticed > 0.0f)
                    {
                        if (value.noticed)
                        {
                            value.SetNoticedTime();
                        }

                        if (!value.DecrementNoticedTime(updateTime.deltaTime))
                        {
                            toDelete[numToDelete++] = key;
                        }
                    }
                    else
                    {
                        toDelete[numToDelete++] = key;
                    }
                }
            }
        }

        for (int n = 0; n < numToDelete; ++n)
        {
            m_outputData.m_realSensorData.Remove(toDelete[n]);
            toDelete[n] = null;
        }

        // Update values of currently sensed objects and add anything that's new
        for (int dataIndex = 0; dataIndex < m_storedResults.m_numSensedObjects; ++dataIndex)
        {
            // Invalid stored results are ignored.
            if (m_validScratchPad[dataIndex])
            {
                RealSensorData data = null;
                // Linear search by vision target. A match has its key refreshed with the new data
                // through CopyFrom, so the tracked key carries the latest position and value.
                foreach (var pair in m_outputData.m_realSensorData)
                {
                    if (pair.Key.visionSenseTarget != null
                     && pair.Key.visionSenseTarget == m_storedResults.m_sensedObjects[dataIndex].visionSenseTarget)
                    {
                        pair.Key.CopyFrom(m_storedResults.m_sensedObjects[dataIndex]);
                        data = pair.Value;
                        break;
                    }
                }

                if (data != null)
                {
                    float timeUntilNoticed, timeUntilSensed;
                    m_timeUntilSensedDelegate(m_storedResults.m_sensedObjects[dataIndex], out timeUntilNoticed, out timeUntilSensed);
                    data.Update(m_storedResults.m_sensorValues[dataIndex], timeUntilNoticed, timeUntilSensed, updateTime.deltaTime);
                }
                else
                {
                    // A new entry uses the stored SensedObject instance itself as its key.
                    float timeUntilNoticed, timeUntilSensed;
                    m_timeUntilSensedDelegate(m_storedResults.m_sensedObjects[dataIndex], out timeUntilNoticed, out timeUntilSensed);
                    data = PooledObject<RealSensorData>.GetInstance().Construct(m_storedResults.m_sensorValues[dataIndex], timeUntilNoticed, timeUntilSensed);
                    m_outputData.m_realSensorData.Add(m_storedResults.m_sensedObjects[dataIndex], data);
                }
            }
        }

        // Copy into output
        m_outputData.m_numSensedObjects = 0;
        m_outputData.m_sensorValue      = 0.0f;
        foreach (var pair in m_outputData.m_realSensorData)
        {
            if (pair.Value.sensed)
            {
                if (m_outputData.m_numSensedObjects >= SensorManager.SensedObjectsPerSensorCacheSize)
                {
                    Debug.LogError("Ran out of space");
                    break;
                }
                m_outputData.m_sensedObjects[m_outputData.m_numSensedObjects++] = pair.Key;
                m_outputData.m_sensorValue = Mathf.Max(m_outputData.m_sensorValue, pair.Value.sensorValue);
            }
        }
        m_outputData.m_sensorValue = Mathf.Min(m_outputData.m_sensorValue, m_maxSensorValue);

        // Update Threshold
        m_outputData.m_currentThreshold = GetThresholdDataIndex();
    }

    public float GetSensorValue()
    {
        return m_outputData.m_sensorValue;
    }
    public int GetNumSensedObjects()
    {
        return m_outputData.m_numSensedObjects;
    }
    /// <summary>
    /// Returns the internal array itself; entries at or beyond the count are left over from earlier
    /// frames.
    /// </summary>
    public int GetSensedObjects(out SensedObject[] arr)
    {
        arr = m_outputData.m_sensedObjects;
        return m_outputData.m_numSensedObjects;
    }
    /// <summary>
    /// The caller's array needs room for the count after startIndex.
    /// </summary>
    public int CopySensedObjects(SensedObject[] arr, int startIndex)
    {
        System.Array.Copy(m_outputData.m_sensedObjects, 0, arr, startIndex, m_outputData.m_numSensedObjects);
        return m_outputData.m_numSensedObjects;
    }
    public Dictionary<SensedObject, RealSensorData> GetRealSensorData()
    {
        return m_outputData.m_realSensorData;
    }

    /// <summary>
    /// Starts at twice the cache size and grows when more tracked entries are deleted in one frame.
    /// </summary>
    private SensedObject[]          toDelete        = new SensedObject[SensorManager.SensedObjectsPerSensorCacheSize * 2];
    private StoredResults           m_storedResults = new StoredResults();
    /// <summary>
    /// Indexed by stored result, whose count never exceeds the cache size because StoredResults
    /// arrays have that size.
    /// </summary>
    private bool[]                  m_validScratchPad = new bool[SensorManager.SensedObjectsPerSensorCacheSize];
    private List<SensorThreshold>   m_thresholds    = new List<SensorThreshold>();
    private OutputData              m_outputData    = new OutputData();

    private float                   m_maxSensorValue;

    private TimeUntilSensedDelegate m_timeUntilSensedDelegate;
}
