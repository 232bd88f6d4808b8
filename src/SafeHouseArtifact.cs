/*
 * Marks a safe-house artifact whose collected and notified states are stored in the primary user's
 * profile, keyed by its game object. Each instance adds itself to a static set on Awake and
 * removes itself on destroy, so other code can enumerate every live artifact.
 */
using System.Collections.Generic;
using UnityEngine;

public class SafeHouseArtifact : MonoBehaviour
{
    public string m_missionLocationLocalisationID;
    PlayerProfile m_profile;
    public UI_SafeHouseArtefactDecorator m_decorator;

    static HashSet<SafeHouseArtifact> m_all = new HashSet<SafeHouseArtifact>();

    /// <summary>
    /// Yields straight from the live set, so the set must not change while a caller is still
    /// enumerating.
    /// </summary>
    public static IEnumerable<SafeHouseArtifact> Artifacts()
    {
        foreach (var artifact in m_all)
        {
            yield return artifact;
        }
    }

    /// <summary>
    /// Caches the profile after the first non-null lookup. A null result is looked up again on the
    /// next access.
    /// </summary>
    PlayerProfile Profile
    {
        get
        {
            if (m_profile != null)
            {
                return m_profile;
            }
            var profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
            m_profile = profilePersistence.GetPrimaryUserProfile();
            return m_profile;
        }
    }

    public bool Collected
    {
        get
        {
            // With no profile available, the artifact reads as not collected.
            return Profile != null ? Profile.PlayerStats.GetBoolProfileValue(ProfileKeys.BuildArtifactCollectedKey(gameObject), false) : false;
        }
    }

    public bool Notified
    {
        get
        {
            return Profile != null ? Profile.PlayerStats.GetBoolProfileValue(ProfileKeys.BuildArtifactCollectionNotifiedKey(gameObject), false) : false;
        }
        set
        {
            if (Profile != null)
            {
                Profile.PlayerStats.SetProfileValue(ProfileKeys.BuildArtifactCollectionNotifiedKey(gameObject), true, false);
            }
        }
    }

    private void Awake()
    {
        m_all.Add(this);
    }

    private void OnDestroy()
    {
        m_all.Remove(this);
    }
}
