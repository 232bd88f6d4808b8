/*
 * Holds one clip's settings for AI hearing: its name, distances, threat level, investigation flags
 * and investigator limit. Init stores them and the getters read them back. Subclasses supply
 * volume and per-type distances. CalculateScalerForEnvironment finds how much geometry between a
 * sound and its listener deadens the sound. For occluded in-world locations it raycasts from the
 * sound toward the listener position cached in the AudioLocation and keeps the smallest multiplier
 * among hit objects marked to deaden. Every instance shares one static hit buffer for these casts.
 */
using UnityEngine;

public abstract class AudioClipBase : IAudioClip, IClip
{
    /// <summary>
    /// Size of the shared hit buffer. RaycastNonAlloc reports at most this many hits, so colliders
    /// beyond the first 32 along a ray never lower the scaler.
    /// </summary>
    private const int MaxRaycastHits = 32;
    private string m_name;
    private float m_minDistance;
    private float m_maxDistance;
    private float m_maxDistanceLowThreat;
    private float m_threat;
    private bool m_investigateSource;
    private int m_maxInvestigators;
    private bool m_hearFirstFrameOnly;

    public static bool m_debugDrawOcclusionPlayer = false;
    public static bool m_debugDrawOcclusionAI = false;

    public abstract float GetVolume();
    public abstract float GetMinDistance(AudioDataType type);
    public abstract float GetMaxDistance(AudioDataType type);
    public abstract float GetMaxDistanceLowThreat();

    /// <summary>
    /// Values are stored exactly as given, with no range checks, so the getters return meaningful
    /// data only after this has run.
    /// </summary>
    public void Init( string name, 
        float minDistance, float maxDistance, float maxDistanceLowThreat,
        float threat, bool investigateSource, int maxInvestigators,
        bool hearFirstFrameOnly )
    {
        m_name = name;
        m_minDistance = minDistance;
        m_maxDistance = maxDistance;
        m_maxDistanceLowThreat = maxDistanceLowThreat;
        m_threat = threat;
        m_investigateSource = investigateSource;
        m_maxInvestigators = maxInvestigators;
        m_hearFirstFrameOnly = hearFirstFrameOnly;
    }

    public string GetName()
    {
        return m_name;
    }

    public float GetThreatLevel()
    {
        return m_threat;
    }

    public bool GetShouldInvestigateSource()
    {
        return m_investigateSource;
    }

    public int GetMaxInvestigators()
    {
        return m_maxInvestigators;
    }

    public bool GetShouldHearFirstFrameOnly()
    {
        return m_hearFirstFrameOnly;
    }

    /// <summary>
    /// Returns 1 unless the location is InWorldOccluded for this type. The listener position is
    /// read from the location, so Update or SetListenerPosition must already have set it.
    /// </summary>
    public float CalculateScalerForEnvironment( AudioLocation location,
        AudioDataType type, bool debugDraw )
    {
        float scaler = 1;

        if( location.GetLocationType( type ) == AudioLocation.LocationType.InWorldOccluded )
        {
            Vector3 soundPosition = location.Get( type );
            Vector3 playerPosition = location.GetListenerPosition();

            // Raycast from sound to player to see if we hit anything along the way, with the resulting hit
            // info containing collider, material etc.
            Vector3 direction = playerPosition - soundPosition;
            float soundDistance = direction.magnitude;
            // A sound sitting on the listener gives zero distance. Skipping the cast avoids
            // dividing by zero when the direction is normalized, and the scaler stays at 1.
            if( soundDistance > 0 )
            {
                // EnableRaycasts and DisableRaycasts bracket the cast and must stay paired, so
                // nothing may return between them.
                SoundDeadeningVolume.EnableRaycasts();
                int sizeHit = Physics.RaycastNonAlloc( soundPosition, direction / soundDistance, m_hits, soundDistance );

                // iterate hits
                for( int i = 0; i < sizeHit; ++i )
                {
                    RaycastHit r = m_hits[i];
                    Collider c = r.collider;
                    GameObject go = c.gameObject;
                    if( go )
                    {
                        SoundDeadeningObject dob = SoundDeadeningObject.GetForGameObject( go );
                        if( dob != null && dob.m_deaden )
                        {
                            // Multipliers are not combined; the smallest wins. For example, hits
                            // of 0.5 and 0.8 give 0.5, not 0.4.
                            scaler = Mathf.Min( scaler, dob.m_soundMultiplication );

                            if (debugDraw)
                            {
                                DebugHelpers.DebugDrawCross( r.point, 1.0f, Color.yellow, 0.0f );
                            }
                        }
                    }
                }
                SoundDeadeningVolume.DisableRaycasts();
            }

            if (debugDraw)
            {
                // The line is green when nothing deadened the sound and white when something did.
                Debug.DrawLine(soundPosition, playerPosition, (scaler == 1.0f) ? Color.green : Color.white);
            }
        }

        return scaler;
    }

    public float GetAIMinDistance()
    {
        return m_minDistance;
    }

    public float GetAIMaxDistance()
    {
        return m_maxDistance;
    }

    public float GetAIMaxDistanceLowThreat()
    {
        return m_maxDistanceLowThreat;
    }

    /// <summary>
    /// One buffer is shared by every instance and overwritten by each call, so hits must be read
    /// before the next cast.
    /// </summary>
    private static RaycastHit[] m_hits = new RaycastHit[MaxRaycastHits];
}
