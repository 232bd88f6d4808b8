/*
 * Turns the sounds one AI listener hears into a ranked set of sensed objects, using two caches so
 * that writing and reading happen in different buffers. AudioSourceDelegate skips sources inside
 * the ignored object's hierarchy, sources whose zone reports Kill or later, and sounds whose
 * distance or environment scaler is not positive. It appends what it hears to the write cache.
 * FlipBuffers swaps which cache is written, and Update drains the other one into the base class
 * slots, subtracts a background level and hands out the result. If FlipBuffers is never called,
 * Update keeps reading a cache that nothing writes to, so nothing is ever sensed.
 */
using UnityEngine;

public class HearingSensor : Sensor
{
#region // private fields //

    /// <summary>
    /// Holds one heard sound between the write and the read. Release clears only the audio
    /// reference; the numeric fields stay until the next Set overwrites them.
    /// </summary>
    private class CachedDataItem
    {
        public AudioManager.AudioSourceData m_audioSourceData;
        public float                        m_volumeHeard;
        public Vector3                      m_audioSourcePosition;
        public Vector3                      m_sensorPosition;

        
        public CachedDataItem()
        {
        }

        public void Set(AudioManager.AudioSourceData audioSourceData, float volumeHeard, Vector3 audioSourcePosition, Vector3 sensorPosition)
        {
            m_audioSourceData       = audioSourceData;
            m_volumeHeard           = volumeHeard;
            m_audioSourcePosition   = audioSourcePosition;
            m_sensorPosition        = sensorPosition;
        }

        public void Release()
        {
            m_audioSourceData = null;
        }
    }

    /// <summary>
    /// Growable list of reusable items. Process resets m_numCached to 0 without clearing any slot,
    /// so items created in earlier frames are reused by Add instead of being allocated again.
    /// </summary>
    private class CachedData
    {
        public CachedDataItem[] m_cachedDataItems;
        public int              m_numCached;

        
        public CachedData()
        {
            m_cachedDataItems   = new CachedDataItem[128];
            m_numCached         = 0;
        }

        ~CachedData()
        {
            for (int n = 0; n < m_numCached; ++n)
            {
                m_cachedDataItems[n].Release();
                m_cachedDataItems[n] = null;
            }
            m_cachedDataItems = null;
            m_numCached       = 0;
        }

        public void Add(AudioManager.AudioSourceData audioSourceData, float volumeHeard, Vector3 audioSourcePosition, Vector3 sensorPosition)
        {
            // Grows by 128 once full, for example from 128 to 256 slots. Array.Resize keeps the
            // existing items.
            if (m_numCached == m_cachedDataItems.Length)
                System.Array.Resize(ref m_cachedDataItems, m_numCached + 128);

            // Only slots beyond the highest count reached so far are still null.
            if (m_cachedDataItems[m_numCached] == null)
                m_cachedDataItems[m_numCached] = new CachedDataItem();

            m_cachedDataItems[m_numCached++].Set(audioSourceData, volumeHeard, audioSourcePosition, sensorPosition);
        }
    }


    private float           m_minHeard;
    private GameObject      m_ignoreObject;
    /// <summary>
    /// Amount subtracted from every sensed value in Update. It is reset to m_minHeard after each
    /// Update and nothing shown here raises it, so in effect m_minHeard is subtracted.
    /// </summary>
    private float           m_maxBackgroundSoundVolumeThisFrame;

    private CachedData[]    m_cache; // double buffered - one for processing, one for writing
    /// <summary>
    /// Either 0 or 1. AudioSourceDelegate writes to this cache and Update reads the other one.
    /// </summary>
    private int             m_cacheWriteIndex;

#endregion // private fields //


#region // public methods //

    public HearingSensor(int maxConcurrentSensed, float minHeard, GameObject ignoreObject)
        : base(Sensor.SensorType.Ears, maxConcurrentSensed)
    {
        m_minHeard                          = minHeard;
        m_ignoreObject                      = ignoreObject;
        m_maxBackgroundSoundVolumeThisFrame = m_minHeard;
        m_cache                             = new CachedData[2];
        for (int n = 0; n < m_cache.Length; ++n)
            m_cache[n] = new CachedData();

        // Registers with SensorManager. Only Dispose(true) unregisters; the finalizer path does
        // not.
        SensorManager.AddHearingSensor(this);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            SensorManager.RemoveHearingSensor(this);
        }
        m_cache = null;
        base.Dispose(disposing);
    }

    /// <summary>
    /// Each call rebuilds the sensed set from that frame's cache alone, because ClearSensed empties
    /// it at the end. The returned arrays are the base class's own buffers and are overwritten by
    /// the next Update.
    /// </summary>
    public override void Update(out SensedObject[] sensedObjects, out float[] sensorValues, out int numSensedObjects)
    {
        // read from the cache that isn't being written to
        int readIndex   = (m_cacheWriteIndex + 1) % 2;

        Process(readIndex);

        // A sound heard at 0.3 with m_minHeard 0.1 stays at 0.2, while one heard at exactly 0.1
        // drops to 0 and is removed.
        SubtractAndDrop(m_maxBackgroundSoundVolumeThisFrame);

        m_maxBackgroundSoundVolumeThisFrame = m_minHeard;

        sensedObjects   = GetSensedObjects();
        sensorValues    = GetSensorValues();
        numSensedObjects = GetNumSensedObjects();

        ClearSensed();
    }

    internal void AudioSourceDelegate(AudioManager.AudioSourceData audioSourceData, IAudioSource audioSource, IAudioClip audioClip, AudioLocation listenerLocation)
    {
        bool doHearingCalculations = true;

        // Walks from the source's target up through its parents. If any of them is m_ignoreObject,
        // the sound is not heard, so the ignored object and all its children are silent to this
        // sensor.
        if (m_ignoreObject != null
         && audioSourceData.m_location.GetTargetGameObject() != null)
        {
            GameObject parent = audioSourceData.m_location.GetTargetGameObject();
            do
            {
                if (parent == m_ignoreObject)
                {
                    doHearingCalculations = false;
                    break;
                }
                parent = parent.transform.parent ? parent.transform.parent.gameObject : null;
            } while (parent);
        }

        if (doHearingCalculations)
        {
            // Position comes from updateData, which the base class creates but which is filled
            // elsewhere.
            Vector3 listenerPosition      = updateData.position;
            Vector3 localSoundSourcePosition = audioSourceData.m_location.Get(AudioDataType.AI);

            AudioZoneBase zone = audioSourceData.m_metadata as AudioZoneBase;
            if (zone != null)
            {
                // A zone may replace the source position with a point relative to the listener.
                // States from Kill onward count as inaudible.
                if (zone.GetAudioSourceLocation(listenerPosition, out localSoundSourcePosition) >= AudioZoneBase.AudioSourceState.Kill)
                    doHearingCalculations = false;
            }

            if (doHearingCalculations)
            {
                listenerLocation.Set(localSoundSourcePosition);
                // Hearing continues only when SetListenerPosition returns true.
                if (listenerLocation.SetListenerPosition(listenerPosition, AudioDataType.AI))
                {
                    // Check if we can hear the sound
                    float listenerDistance = listenerLocation.GetListenerDistance();
                    float distanceScaler   = audioSource.CalculateScalerAtDistance(listenerDistance, AudioDataType.AI);
                    // A source with threat level 1 or more that is out of normal range gets a
                    // second try with the low-threat scaler. If that try hears it, the source's
                    // threat level is set to 0.5.
                    if (audioSource.GetThreatLevel(null) >= 1.0f
                     && distanceScaler <= 0.0f)
                    {
                        distanceScaler = audioSource.CalculateScalerAtDistanceAILowThreat(listenerDistance);
                        if (distanceScaler > 0.0f)
                        {
                            audioSource.SetThreatLevel(m_ignoreObject, 0.5f);
                        }
                    }

                    if (distanceScaler > 0.0f)
                    {
                        float environmentScaler = audioClip.CalculateScalerForEnvironment(listenerLocation, AudioDataType.AI, AudioClipBase.m_debugDrawOcclusionAI);
                        if (environmentScaler > 0.0f)
                        {
                            // Volume heard is the product of the two scalers, for example
                            // environment 0.5 × distance 0.8 = 0.4.
                            float scaler = environmentScaler * distanceScaler;
                            if (scaler > 0.0f)
                            {
                                m_cache[m_cacheWriteIndex].Add(audioSourceData, scaler, localSoundSourcePosition, listenerPosition);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Feeds every cached item into the slots, then resets the count so the cache is empty when it
    /// next becomes the write buffer.
    /// </summary>
    private void Process(int cacheIndex)
    {
        CachedData cacheData = m_cache[cacheIndex];
        int length = cacheData.m_numCached;
        for (int n = 0; n < length; ++n)
        {
            ProcessCachedData(cacheData.m_cachedDataItems[n]);
        }
        cacheData.m_numCached = 0;
    }

    /// <summary>
    /// The base class returns -1 when all slots are full and this sound does not beat the weakest
    /// one. The pooled SensedObject keeps the audio data as its metadata and has no vision target.
    /// </summary>
    private void ProcessCachedData(CachedDataItem cachedData)
    {
        // Try and add to the list of sensed sounds
        int toRemoveIndex = GetCurrentlySensedObjectDataIndexToUse(cachedData.m_volumeHeard, cachedData.m_audioSourcePosition, cachedData.m_sensorPosition);
        if (toRemoveIndex != -1)
        {
            SetSensed(
                toRemoveIndex,
                cachedData.m_volumeHeard,
                PooledObject<SensedObject>.GetInstance().Construct(cachedData.m_audioSourcePosition, cachedData.m_audioSourceData, this, cachedData.m_volumeHeard, null)
            );
        }
        // Runs whether or not a slot was taken.
        cachedData.Release();
    }

    public override void FlipBuffers()
    {
        m_cacheWriteIndex = (m_cacheWriteIndex + 1) % 2;
    }

    /// <summary>
    /// Every heard object counts as valid.
    /// </summary>
    public override bool IsValid(SensedObject so)
    {
        return true;
    }

#endregion // public methods //
}
