/*
 * Owns a fixed pool of FMOD event instances created from one event's description and keeps
 * game-driven parameters on them up to date. The constructor starts DeferredInit on a coroutine
 * host, which creates the instances, finds which known parameters each instance's event exposes,
 * binds an updater to each, and then moves to Ready. Until Ready, most calls log an error or
 * return defaults. Callers borrow slots round-robin through GetEventInstance(string) and call
 * Update with the slot index so each cached parameter is refreshed from its updater.
 */
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using Debug = UnityEngine.Debug;

public class FMODClip
{
    /// <summary>
    /// NUM only counts the members and has no entry in the lookup table below.
    /// </summary>
    public enum Parameter
    {
        ThreatLevel,
        ThreatLevelInt,
        Occlusion,
        Tier,
        PIP,

        NUM
    }

    /// <summary>
    /// Pairs an FMOD parameter name with the delegate that yields its current value.
    /// </summary>
    public class ParameterData
    {
        public ParameterData(string n, ParameterUpdaterDelegate d)
        {
            name = n;
            updater = d;
        }

        public string name
        {
            get;
            private set;
        }

        public ParameterUpdaterDelegate updater
        {
            get;
            private set;
        }
    };

    private CoroutineHoster m_coroutineHoster;

    private int m_maxConcurrent;
    /// <summary>
    /// Index of the slot the next borrower gets; it wraps at m_maxConcurrent.
    /// </summary>
    private int m_nextEventInstance;
    private EventDescription m_eventDescription;

    public delegate AudioParameterValue ParameterUpdaterDelegate();

    private class EventInstanceData
    {
        public EventInstance m_eventInstance;
        /// <summary>
        /// Ordinal comparison, so parameter names must match the event's names exactly, including
        /// case.
        /// </summary>
        public Dictionary<string, ParameterInstance> m_parameters = new Dictionary<string, ParameterInstance>(System.StringComparer.Ordinal);
        /// <summary>
        /// Holds only the parameters this instance's event actually has, as filled in by
        /// DeferredInit.
        /// </summary>
        public ParameterData[] m_cachedParams;
        public float m_environmentScaler;
        public float m_pip;

        public EventInstanceData()
        {
        }

        /// <summary>
        /// Releases the FMOD instance when this data object is garbage collected.
        /// </summary>
        ~EventInstanceData()
        {
            if (m_eventInstance != null)
            {
                m_eventInstance.release();
                m_eventInstance = null;
            }
        }

        public AudioParameterValue GetOcclusion()
        {
            // Occlusion is the complement of the environment scaler: a scaler of 0.25 sends 0.75,
            // and the reset value 1 sends 0.
            return new AudioParameterValue().SetFloat(1.0f - m_environmentScaler);
        }

        public AudioParameterValue GetPIP()
        {
            return new AudioParameterValue().SetFloat(m_pip);
        }
    };
    private EventInstanceData[] m_eventInstances;

    private enum State
    {
        Init,
        Cache,
        Ready
    }
    /// <summary>
    /// States only advance Init, Cache, Ready; checks such as &gt;= State.Cache rely on that
    /// declaration order.
    /// </summary>
    private State m_state;

    public FMODClip(EventInstance eventInstance, int maxConcurrent)
    {
        m_maxConcurrent = maxConcurrent;
        m_nextEventInstance = 0;

        RESULT result = eventInstance.getDescription(out m_eventDescription);

        m_state = State.Init;
        // If no host is created, DeferredInit never runs from here and the clip stays in Init.
        m_coroutineHoster = CoroutineHoster.Create("FMODClip", true, true);
        if(m_coroutineHoster != null)
        {
            m_coroutineHoster.Run(DeferredInit());
        }
    }

    /// <summary>
    /// Compares enum values directly and hashes by their underlying int; Default lazily creates one
    /// shared instance.
    /// </summary>
    class ParameterEqualityComparer : IEqualityComparer<Parameter>
    {
        private static ParameterEqualityComparer defaultInstance;
        public ParameterEqualityComparer() { }

        public static ParameterEqualityComparer Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new ParameterEqualityComparer();
                }
                return defaultInstance;
            }
        }

        public bool Equals(Parameter x, Parameter y)
        {
            return x == y;
        }

        public int GetHashCode(Parameter obj)
        {
            return (int)obj; 
        }
    }

    /// <summary>
    /// Static table shared by all clips. Occlusion and PIP have no shared updater because their
    /// values live per instance, so DeferredInit binds them to each slot's data instead.
    /// </summary>
    private static Dictionary<Parameter, ParameterData> m_potentialParameters = new Dictionary<Parameter, ParameterData>(ParameterEqualityComparer.Default) 
    {
        { Parameter.ThreatLevel, new ParameterData("Threat level", () => { return new AudioParameterValue().SetFloat(LevelData.musicThreatLevel); }) },
        { Parameter.ThreatLevelInt, new ParameterData("Threat level int", () => { return new AudioParameterValue().SetInt((int)LevelData.musicThreatLevel); }) },
        { Parameter.Occlusion, new ParameterData("Occlusion", null) },
        { Parameter.Tier, new ParameterData("Tier", () => { return new AudioParameterValue().SetInt(LevelData.levelTier); }) },
        { Parameter.PIP, new ParameterData("PIP", null) },
    };

	/// <summary>
	/// The Init and Cache steps are sequential ifs, so both run in the first pass and the state
	/// reaches Ready before the first yield; on resumption the loop ends and the host is stopped.
	/// </summary>
	private System.Collections.IEnumerator DeferredInit()
    {
        while (m_state != State.Ready)
        {
            if (m_state == State.Init)
            {
                m_eventInstances = new EventInstanceData[m_maxConcurrent];
                for(int eventInstanceIndex = 0; eventInstanceIndex < m_maxConcurrent; ++eventInstanceIndex)
                {
                    m_eventInstances[eventInstanceIndex] = new EventInstanceData();
                    // One instance per slot, each created from the same description.
                    RESULT result = m_eventDescription.createInstance(out m_eventInstances[eventInstanceIndex].m_eventInstance);
                }
                m_state = State.Cache;
            }
            // This runs in Cache state because CacheParameter accepts Cache or later, while
            // GetParameterInstance needs Ready.
            if (m_state == State.Cache)
            {
                System.Collections.Generic.Dictionary<Parameter, ParameterData>.Enumerator enumerator = m_potentialParameters.GetEnumerator();
                Dictionary<Parameter, ParameterData> cachedParams = new Dictionary<Parameter, ParameterData>(ParameterEqualityComparer.Default);
                for(int eventInstanceIndex = 0; eventInstanceIndex < m_maxConcurrent; ++eventInstanceIndex)
                {
                    cachedParams.Clear();
                    enumerator = m_potentialParameters.GetEnumerator();
                    while(enumerator.MoveNext())
                    {
                        // A parameter the event does not have returns false and is left out of
                        // this slot's list.
                        if(CacheParameter(eventInstanceIndex, enumerator.Current.Value.name))
                        {
                            ParameterUpdaterDelegate updater = null;
                            switch(enumerator.Current.Key)
                            {
                                case Parameter.Occlusion:
                                {
                                    // Bound to this slot's data, so each instance reports its own
                                    // occlusion and PIP.
                                    updater = m_eventInstances[eventInstanceIndex].GetOcclusion;
                                    break;
                                }
                                case Parameter.PIP:
                                {
                                    updater = m_eventInstances[eventInstanceIndex].GetPIP;
                                    break;
                                }
                                default:
                                {
                                    updater = enumerator.Current.Value.updater;
                                    break;
                                }
                            }

                            // A new ParameterData holds the slot-specific updater, so the shared
                            // table entry stays as it was.
                            cachedParams.Add(enumerator.Current.Key, new ParameterData(enumerator.Current.Value.name, updater));
                        }
                    }
                    m_eventInstances[eventInstanceIndex].m_cachedParams = new ParameterData[cachedParams.Values.Count];
                    cachedParams.Values.CopyTo(m_eventInstances[eventInstanceIndex].m_cachedParams, 0);
                }
                m_state = State.Ready;
            }
            yield return null;
        }
        if(m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
        }
    }

    public void Update(int eventInstanceIndex)
    {
        if(m_state == State.Ready)
        {
            EventInstanceData eventInstanceData = m_eventInstances[eventInstanceIndex];
            if(eventInstanceData != null)
            {
                // Every call re-reads each cached parameter from its updater and writes it to the
                // instance; a slot whose event has none of the known parameters does nothing.
                foreach(ParameterData data in eventInstanceData.m_cachedParams)
                {
                    if(data != null)
                    {
                        SetParameter(eventInstanceIndex, data.name, data.updater());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hands out slots round-robin: with maxConcurrent 3, successive calls return 0, 1, 2, 0. A
    /// slot that is still playing is reused anyway after a one-time error log. The slot's
    /// environment scaler and PIP are reset to 1 and 0, so occlusion starts at 0. The modulo needs
    /// maxConcurrent of at least 1.
    /// </summary>
    public int GetEventInstance(string name)
    {
        int eventInstanceIndex = m_nextEventInstance;

        EventInstance eventInstance = GetEventInstance(eventInstanceIndex);
        PLAYBACK_STATE state = PLAYBACK_STATE.PLAYING;
        // Before Ready the handle is null and the state stays PLAYING, so the null check below
        // skips the reuse warning.
        RESULT result = (eventInstance != null) ? eventInstance.getPlaybackState(out state) : RESULT.ERR_INVALID_HANDLE;
        if(eventInstance != null && state == PLAYBACK_STATE.PLAYING)
        {
            DebugHelpers.LogErrorFormatOnceOnly("Reusing currently playing playing clip '{0}'. Do you need to specify more concurrent instances for this clip type?", name);
        }
        SetEnvironmentScaler(eventInstanceIndex, 1.0f);
        SetPIP(eventInstanceIndex, 0.0f);
        m_nextEventInstance = (m_nextEventInstance + 1) % m_maxConcurrent;
        return eventInstanceIndex;
    }

    public EventInstance GetEventInstance(int eventInstanceIndex)
    {
        if(m_state == State.Ready)
        {
            return m_eventInstances[eventInstanceIndex].m_eventInstance;
        }
        Debug.LogError("Clip is not ready to play yet");
        return null;
    }

    public bool CacheParameter(int eventInstanceIndex, string name)
    {
        // Lookups are memoized per slot in m_parameters; a name already there returns true without
        // asking FMOD again.
        if(m_state >= State.Cache)
        {
            EventInstanceData eventInstanceData = m_eventInstances[eventInstanceIndex];
            if(eventInstanceData.m_parameters.ContainsKey(name))
            {
                return true;
            }
            else
            {
                bool cached = false;
                ParameterInstance findInstance;
                RESULT result = eventInstanceData.m_eventInstance.getParameter(name, out findInstance);
                // Only OK caches the parameter; ERR_EVENT_NOTFOUND means the event lacks it and is
                // not logged, while any other error is.
                if(result == RESULT.OK)
                {
                    eventInstanceData.m_parameters[name] = findInstance;

                    cached = true;
                }
                else if(result != RESULT.ERR_EVENT_NOTFOUND)
                {
                    Debug.LogError("FMOD error: " + result.ToString());
                }
                return cached;
            }
        }
        else
        {
            Debug.LogError("Clip is not ready to play yet");
            return false;
        }
    }

    /// <summary>
    /// Returns 0 both for a name that was never cached and before Ready.
    /// </summary>
    public float GetParameter(int eventInstanceIndex, string name)
    {
        ParameterInstance parameter = GetParameterInstance(eventInstanceIndex, name);
        if(parameter != null)
        {
            float outValue = 0.0f;
            RESULT result = parameter.getValue(out outValue);
            return outValue;
        }
        return 0.0f;
    }

    public void SetParameter(int eventInstanceIndex, string name, AudioParameterValue value)
    {
        ParameterInstance parameter = GetParameterInstance(eventInstanceIndex, name);
        if(parameter != null)
        {
            // Int values go through GetValueAsFloat, so an int 2 is sent as 2.5.
            RESULT result = parameter.setValue(value.GetValueAsFloat());
        }
    }

    public ParameterInstance GetParameterInstance(int eventInstanceIndex, string name)
    {
        // Only names already cached through CacheParameter are found; this never queries FMOD.
        if(m_state == State.Ready)
        {
            ParameterInstance parameter;
            if(m_eventInstances[eventInstanceIndex].m_parameters.TryGetValue(name, out parameter))
            {
                return parameter;
            }
        }
        else
        {
            Debug.LogError("Clip is not ready to play yet");
        }
        return null;
    }

    public float GetVolume()
    {
        return 1.0f;
    }

    public float GetMinDistance()
    {
        float maxDistance = 0.0f;
        RESULT result = m_eventDescription.getMaximumDistance(out maxDistance);
        float minDistance = 0.0f;
        result = m_eventDescription.getMinimumDistance(out minDistance);
        // A non-positive maximum makes both min and max float.MaxValue, and CalculateFalloffScaler
        // then returns 1 at any distance.
        if (maxDistance <= 0.0f)
        {
            return float.MaxValue;
        }
        return minDistance;
    }

    public float GetMaxDistance()
    {
        float maxDistance = 0.0f;
        RESULT result = m_eventDescription.getMaximumDistance(out maxDistance);
        if (maxDistance <= 0.0f)
        {
            return float.MaxValue;
        }
        return maxDistance;
    }

    public void SetEnvironmentScaler(int eventInstanceIndex, float scaler)
    {
        // Before Ready the value is dropped, so a scaler set earlier is lost.
        if(m_state == State.Ready)
        {
            m_eventInstances[eventInstanceIndex].m_environmentScaler = scaler;
        }
    }

    public void SetPIP(int eventInstanceIndex, float pipValue)
    {
        if(m_state == State.Ready)
        {
            m_eventInstances[eventInstanceIndex].m_pip = pipValue;
        }
    }
}
