/*
 * Pooled description of where a sound is for each AudioDataType. Update evaluates it against the
 * listener lists to choose the closest listener and classify the sound as audible, occluded, out
 * of range, silent or to be deleted. A Construct overload must run after the object is taken from
 * the pool. The single-value overloads fill static scratch arrays and forward to the array
 * overload. The position is either fixed or tracked from a GameObject, using its MovingEntity head
 * when it has one. The chosen listener's position and distance are cached here, where
 * CalculateScalerForEnvironment reads them.
 */
using UnityEngine;

public class AudioLocation : PooledObject<AudioLocation>
{
    public enum LocationType
    {
        InWorldNotOccluded,
        InWorldOccluded,
        NotInWorld,
    }

    public enum State
    {
        OK_NotOccluded,
        OK_Occluded,
        Mute_OutOfRange,
        Mute_NoSound,
        Delete
    }

    public AudioLocation() : base()
    {

    }

    /// <summary>
    /// Form with no game object. Every type is NotInWorld and the Y-delta range is left fully open,
    /// so Get returns zero and Update skips the listener search.
    /// </summary>
    public AudioLocation Construct(bool autoDispose)
    {
        m_disposed = false;

        m_autoDispose = autoDispose;

        for (int i = 0; i < (int)AudioDataType._Count; i++)
        {
            m_locationType[i] = LocationType.NotInWorld;
            m_minYDelta[i] = float.MinValue;
            m_maxYDelta[i] = float.MaxValue;
        }
        m_gameObject = null;
        m_targetMovingEntity = null;
        m_trackGameObjectPosition = false;

        m_position = Vector3.zero;

        m_listenerPosition = Vector3.zero;
        m_listenerDistance = 0.0f;

        m_preferGameCamera = false;

        return this;
    }

    /// <summary>
    /// Fixed-position form. Tracking is forced off, and Set then replaces the position captured
    /// from the game object.
    /// </summary>
    public AudioLocation Construct(GameObject gameObject, float minYDelta, float maxYDelta, bool occluded, Vector3 position, bool autoDispose = true, bool preferGameCamera = false)
    {
        Construct(gameObject, false, minYDelta, maxYDelta, occluded, autoDispose, preferGameCamera);

        Set(position);

        return this;
    }

    /// <summary>
    /// The scratch arrays are static and shared by all instances. The forwarded call copies from
    /// them element by element, so reusing them afterwards is harmless.
    /// </summary>
    public AudioLocation Construct(GameObject gameObject, bool trackGameObjectPosition, float minYDelta, float maxYDelta, bool occluded, bool autoDispose = true, bool preferGameCamera = false)
    {
        for (int i = 0; i < (int)AudioDataType._Count; i++)
        {
            m_minYDeltaScratch[i] = minYDelta;
            m_maxYDeltaScratch[i] = maxYDelta;

            m_occludedScratch[i] = occluded;
        }

        return Construct(gameObject, trackGameObjectPosition, m_minYDeltaScratch, m_maxYDeltaScratch, m_occludedScratch, autoDispose, preferGameCamera);
    }

    public AudioLocation Construct(GameObject gameObject, float[] minYDelta, float[] maxYDelta, bool[] occluded, Vector3 position, bool autoDispose, bool preferGameCamera = false)
    {
        Construct(gameObject, false, minYDelta, maxYDelta, occluded, autoDispose, preferGameCamera);

        Set(position);

        return this;
    }

    /// <summary>
    /// Each array must hold at least AudioDataType._Count entries. The starting position comes from
    /// the game object when one is given, otherwise zero.
    /// </summary>
    public AudioLocation Construct(GameObject gameObject, bool trackGameObjectPosition, float[] minYDelta, float[] maxYDelta, bool[] occluded, bool autoDispose, bool preferGameCamera = false)
    {
        m_disposed = false;

        m_autoDispose = autoDispose;

        for (int i = 0; i < (int)AudioDataType._Count; i++)
        {
            m_locationType[i] = occluded[i] ? LocationType.InWorldOccluded : LocationType.InWorldNotOccluded;
            m_minYDelta[i] = minYDelta[i];
            m_maxYDelta[i] = maxYDelta[i];
        }
        m_gameObject = gameObject;
        m_targetMovingEntity = (m_gameObject != null) ? MovingEntity.GetMovingEntity( m_gameObject, true ) : null;
        m_trackGameObjectPosition = trackGameObjectPosition;
        m_position = (m_gameObject != null) ? GetGameObjectPosition() : Vector3.zero;

        m_listenerPosition = Vector3.zero;
        m_listenerDistance = 0.0f;
        m_preferGameCamera = preferGameCamera;

        return this;
    }

    /// <summary>
    /// References are dropped and the disposed flag is set before the base class handles the return
    /// to the pool.
    /// </summary>
    public override void Dispose()
    {
        m_gameObject = null;
        m_targetMovingEntity = null;
        m_trackGameObjectPosition = false;

        m_disposed = true;

        base.Dispose();
    }

    public bool ShouldAutoDispose()
    {
        return m_autoDispose;
    }

    public void Set(Vector3 position)
    {
        m_trackGameObjectPosition = false;
        m_position = position;
    }

    /// <summary>
    /// Only tracked locations are ever deleted; a fixed-position location survives its game object.
    /// </summary>
    public bool ShouldDelete()
    {
        return m_trackGameObjectPosition && (m_gameObject == null || !m_gameObject.activeSelf);
    }

    /// <summary>
    /// Steps run in order. Tracking first refreshes the position, or, when the object is gone or
    /// inactive, marks every type NotInWorld and sets Delete. A zero volume then returns
    /// Mute_NoSound even when Delete was set; otherwise Delete survives through the NotInWorld
    /// branch.
    /// </summary>
    public State Update(AudioManager.AudioListenerData[] audioListenersOccluded, AudioManager.AudioListenerData[] audioListenersNotOccluded, IClip clip, float volumeMultiplier, out AudioManager.AudioListenerData chosenInWorldListener)
    {
        State ret = State.OK_NotOccluded;

        if (m_trackGameObjectPosition)
        {
            if (m_gameObject != null && m_gameObject.activeSelf)
            {
                m_position = GetGameObjectPosition();
            }
            else
            {
                for (int i = 0; i < (int)AudioDataType._Count; i++)
                {
                    m_locationType[i] = LocationType.NotInWorld;
                }
                ret = State.Delete;
            }
        }

        if (volumeMultiplier <= 0)
        {
            chosenInWorldListener = null;
            return State.Mute_NoSound;
        }

        if (m_locationType[(int)AudioDataType.Real] == LocationType.NotInWorld)
        {
            chosenInWorldListener = null;

            // Out-of-world sounds have no listener, so the cached position becomes zero (Get
            // returns zero for NotInWorld) and the distance becomes 0.
            m_listenerPosition = Get(AudioDataType.Real);
            m_listenerDistance = 0.0f;
        }
        else
        {
            bool occluded = false;
            chosenInWorldListener = DistanceToClosestLocalPlayer(Get(AudioDataType.Real), m_minYDelta[(int)AudioDataType.Real], m_maxYDelta[(int)AudioDataType.Real], ref m_listenerPosition, ref m_listenerDistance, ref occluded, audioListenersOccluded, audioListenersNotOccluded, m_preferGameCamera);
            // The comparison includes equality: with a max distance of 20, a listener exactly 20
            // away mutes the sound. A null listener means none passed the Y-delta test.
            if (chosenInWorldListener == null || m_listenerDistance >= clip.GetMaxDistance(AudioDataType.Real))
            {
                ret = State.Mute_OutOfRange;
            }
            else if (occluded)
            {
                ret = (m_locationType[(int)AudioDataType.Real] == LocationType.InWorldOccluded) ? State.OK_Occluded : State.OK_NotOccluded;
            }
        }

        return ret;
    }

    /// <summary>
    /// NotInWorld types return true and leave the cached values untouched. Otherwise the position
    /// and distance are updated, and the result is the Y-delta test.
    /// </summary>
    public bool SetListenerPosition(Vector3 position, AudioDataType type)
    {
        if (m_locationType[(int)type] == LocationType.NotInWorld)
        {
            return true;
        }

        m_listenerPosition = position;

        Vector3 soundPosition = Get(type);
        m_listenerDistance = Vector3.Distance(m_listenerPosition, soundPosition);

        return YDeltaOK(m_listenerPosition, soundPosition, m_minYDelta[(int)type], m_maxYDelta[(int)type]);
    }

    /// <summary>
    /// All in-world types share one position; only the NotInWorld ones read as zero.
    /// </summary>
    public Vector3 Get(AudioDataType type)
    {
        return (m_locationType[(int)type] == LocationType.NotInWorld) ? Vector3.zero : m_position;
    }

    public LocationType GetLocationType(AudioDataType type)
    {
        return m_locationType[(int)type];
    }

    public float GetMinYDelta(AudioDataType type)
    {
        return m_minYDelta[(int)type];
    }

    public float GetMaxYDelta(AudioDataType type)
    {
        return m_maxYDelta[(int)type];
    }

    /// <summary>
    /// Returns the internal array itself, so any writes change this location.
    /// </summary>
    public float[] GetMinYDeltaAll()
    {
        return m_minYDelta;
    }

    public float[] GetMaxYDeltaAll()
    {
        return m_maxYDelta;
    }

    public GameObject GetTargetGameObject()
    {
        return m_gameObject;
    }

    public MovingEntity GetTargetMovingEntity()
    {
        return m_targetMovingEntity;
    }

    /// <summary>
    /// When there is no moving entity, m_gameObject must be non-null.
    /// </summary>
    public Vector3 GetGameObjectPosition()
    {
        return (m_targetMovingEntity != null) ? m_targetMovingEntity.GetHead().GetHeadPosition() : m_gameObject.transform.position;
    }

    public Vector3 GetListenerPosition()
    {
        return m_listenerPosition;
    }

    public float GetListenerDistance()
    {
        return m_listenerDistance;
    }

    /// <summary>
    /// One closestSq is shared across both loops, so an unoccluded listener replaces an occluded
    /// one only if strictly closer. For example, occluded at distance 5 (sq 25) and unoccluded at 4
    /// (sq 16) picks the unoccluded one and clears the flag. With preferGameCamera set, the
    /// unoccluded list is searched only if no occluded listener qualified.
    /// </summary>
    private static AudioManager.AudioListenerData DistanceToClosestLocalPlayer(Vector3 soundPosition, float minYDelta, float maxYDelta, ref Vector3 listenerPosition, ref float listenerDistance, ref bool occluded, AudioManager.AudioListenerData[] audioListenersOccluded, AudioManager.AudioListenerData[] audioListenersNotOccluded, bool preferGameCamera)
    {
        AudioManager.AudioListenerData ret = null;

        float closestSq = float.MaxValue;

        // Prefer an occluded listener instead... pick the closest.
        for (int i = 0; i < audioListenersOccluded.Length; i++)
        {
            if (ProcessListener(audioListenersOccluded[i].m_getLocationTestPos, soundPosition, minYDelta, maxYDelta, ref listenerPosition, ref closestSq))
            {
                ret = audioListenersOccluded[i];
                occluded = true;
            }
        }

        if (!preferGameCamera || ret == null)
        {
            // See if there is a clear line of sight infront of any of the game cameras.
            for (int i = 0; i < audioListenersNotOccluded.Length; i++)
            {
                if (ProcessListener(audioListenersNotOccluded[i].m_getLocationTestPos, soundPosition, minYDelta, maxYDelta, ref listenerPosition, ref closestSq))
                {
                    ret = audioListenersNotOccluded[i];
                    occluded = false;
                }
            }
        }

        if (ret != null)
        {
            // The distance is written only when a listener was chosen; otherwise the caller's
            // previous value stays.
            listenerDistance = (closestSq > 0.0f) ? Mathf.Sqrt(closestSq) : 0.0f;
        }

        return ret;
    }

    /// <summary>
    /// The delegate supplies the test position and may reject the sound outright. True means
    /// strictly closer than the best so far, and then the ref values are updated, so ties keep the
    /// earlier listener.
    /// </summary>
    private static bool ProcessListener(AudioManager.AudioListenerLocationTestPos audioListener, Vector3 soundPosition, float minYDelta, float maxYDelta, ref Vector3 listenerPosition, ref float closestSq)
    {
        Vector3 testPos;
        if (audioListener(soundPosition, out testPos) && YDeltaOK(testPos, soundPosition, minYDelta, maxYDelta))
        {
            float distSq = (testPos - soundPosition).sqrMagnitude;
            if (distSq < closestSq)
            {
                closestSq = distSq;
                listenerPosition = testPos;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The delta is listener y minus sound y. With the defaults of -1 and 2 and a sound at y=10, a
    /// listener at 11.5 passes (delta 1.5) and one at 12.5 fails (delta 2.5).
    /// </summary>
    private static bool YDeltaOK(Vector3 listenerPosition, Vector3 soundPosition, float minYDelta, float maxYDelta)
    {
        float yDelta = listenerPosition.y - soundPosition.y;

        return yDelta >= minYDelta && yDelta <= maxYDelta;
    }

    public const float kDefaultMinYDelta = -1.0f;
    public const float kDefaultMaxYDelta = 2.0f;

    private GameObject m_gameObject;
    private MovingEntity m_targetMovingEntity;
    private bool m_trackGameObjectPosition;
    private Vector3 m_position;
    /// <summary>
    /// These arrays are indexed by (int)AudioDataType and sized to _Count, which every loop over
    /// types relies on.
    /// </summary>
    private LocationType[] m_locationType = new LocationType[(int)AudioDataType._Count];
    private float[] m_minYDelta = new float[(int)AudioDataType._Count];
    private float[] m_maxYDelta = new float[(int)AudioDataType._Count];
    private Vector3 m_listenerPosition;
    private float m_listenerDistance;
    private bool m_autoDispose;
    private bool m_preferGameCamera;

    private static float[] m_minYDeltaScratch = new float[(int)AudioDataType._Count];
    private static float[] m_maxYDeltaScratch = new float[(int)AudioDataType._Count];
    private static bool[] m_occludedScratch = new bool[(int)AudioDataType._Count];

    /// <summary>
    /// Starts true, so a newly allocated object counts as disposed until a Construct overload
    /// clears it.
    /// </summary>
    bool m_disposed = true;
}
