/*
 * Synchronises which safe-house artifacts and paintings are shown across a networked room. The
 * master client captures artifact collection and painting progress into CustomPropertyData,
 * publishes it as JSON in a room custom property, and applies it locally. Other clients
 * deserialize that property when it changes and apply it. Capture runs on the master when the
 * level finishes loading and again whenever this client becomes master. Applying the data toggles
 * artifact objects, vault probe lights and decorator counts, and swaps painting prefabs and
 * completion overrides.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// @ingroup Network
internal class SafeHouseCustomisations : MonoBehaviour, ILevelState
{
    /// <summary>
    /// Serialized payload: the keys of collected artifacts, the names of completed paintings, and a
    /// 0 to 1 completion fraction for each unfinished painting.
    /// </summary>
    public class CustomPropertyData
    {
        /// <summary>
        /// The fields are private, so JsonProperty is needed for Newtonsoft to serialize them.
        /// </summary>
        [JsonProperty]
        List<string> m_artifactsCollected = new List<string>();
        [JsonProperty]
        List<string> m_paintingsCompleted = new List<string>();
        [JsonProperty]
        Dictionary<string, float> m_paintingsCompletion = new Dictionary<string, float>(System.StringComparer.Ordinal);

        /// <summary>
        /// Artifact state is read directly from the given profile, but painting state comes from
        /// each painting's own computed values.
        /// </summary>
        public static CustomPropertyData Capture(PlayerProfile profile)
        {
            CustomPropertyData data = new CustomPropertyData();
            {
                foreach (var artifact in SafeHouseArtifact.Artifacts())
                {
                    if (artifact != null && artifact.gameObject != null)
                    {
                        var key = ProfileKeys.BuildArtifactCollectedKey(artifact.gameObject);
                        if (profile.PlayerStats.GetBoolProfileValue(key, false))
                        {
                            data.m_artifactsCollected.Add(key);
                        }
                    }
                }
            }
            {
                foreach (var painting in SafeHousePainting.Paintings())
                {
                    if (painting != null && painting.gameObject != null)
                    {
                        // Painting names must be unique, because a repeated name among unfinished
                        // paintings makes the dictionary Add below throw.
                        string key = painting.gameObject.name;
                        if (painting.Completed)
                        {
                            data.m_paintingsCompleted.Add(key);
                        }
                        else
                        {
                            // Note: We may lack information if we've joined the room before we've imported everything
                            var value = 0.01f * painting.PercentageCompleted;
                            // The stored value is the rounded whole percent scaled back to a
                            // fraction, so 37 becomes 0.37.
                            data.m_paintingsCompletion.Add(key, value);
                        }
                    }
                }
            }
            return data;
        }

        public void Apply()
        {
            // Counts collected artifacts per mission location. Every location gets an entry even
            // when nothing there is collected, so its probe can be switched off.
            var probesToTurnOn = new Dictionary<LocalisationID, int>();
            {
                foreach (var artifact in SafeHouseArtifact.Artifacts())
                {
                    if (artifact != null && artifact.gameObject != null)
                    {
                        var key = ProfileKeys.BuildArtifactCollectedKey(artifact.gameObject);
                        var collected = m_artifactsCollected.Contains(key);
                        // An artifact is visible only when its key appears in the captured list.
                        artifact.gameObject.SetActive(collected);
                        // Probe counts and decorator text are only handled when not in offline
                        // mode.
                        if (!NetManager.offlineMode)
                        {
                            var missionLocationID = GetLocalisationID(artifact.m_missionLocationLocalisationID);
                            var delta = collected ? 1 : 0;
                            if (!probesToTurnOn.ContainsKey(missionLocationID))
                            {
                                probesToTurnOn.Add(missionLocationID, delta);
                            }
                            else
                            {
                                probesToTurnOn[missionLocationID] += delta;
                            }
                            
                            // Each decorator gets the running count so far. With two collected
                            // artifacts at one location, the first shows 1 and the second shows 2.
                            artifact.m_decorator.UpdateDecoratorArtifactsCollectedText(probesToTurnOn[missionLocationID]);
                        }
                    }
                }
            }
            // The following is uninterruptable, because the other users should see the update simultaneously
            foreach(var kvp in probesToTurnOn)
            {
                // A probe lights when its location has at least one collected artifact.
                SafeHouseVaultLights.Instance.TurnOnProbeForMission(kvp.Key, kvp.Value > 0);
            }
            {
                foreach (var painting in SafeHousePainting.Paintings())
                {
                    if (painting != null && painting.gameObject != null)
                    {
                        string key = painting.gameObject.name;
                        float percentageCompleted;
                        var completed = m_paintingsCompleted.Contains(key);
                        // A completed painting uses 1. An unfinished one uses its captured
                        // fraction, or 0 when its name is absent from the payload.
                        if (completed)
                        {
                            percentageCompleted = 1;
                        }
                        else if (!m_paintingsCompletion.TryGetValue(key, out percentageCompleted))
                        {
                            percentageCompleted = 0;
                        }
                        painting.ShowPainting(completed);
                        painting.SetPercentageCompletedOverride(percentageCompleted);
                    }
                }
            }
        }

        /// <summary>
        /// An id that does not parse as a LocalisationID logs an error and falls back to
        /// EMPTY_STRING, so all such artifacts share that one probe entry.
        /// </summary>
        LocalisationID GetLocalisationID(string id)
        {
            LocalisationID localisationID;
            try
            {
                localisationID = (LocalisationID)System.Enum.Parse(typeof(LocalisationID), id);
            }
            catch (System.ArgumentException)
            {
                Debug.LogError("Safehouse artifact has invalid localised location");
                localisationID = LocalisationID.EMPTY_STRING;
            }

            return localisationID;
        }
    }

    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Loaded)
        {
            // Only the master publishes; other clients wait for the property change.
            if (NetManager.isMasterClient)
            {
                UpdateCustomProperties();
            }
        }
    }

    public void OnEnable()
    {
        if (NetRoomGameView.Instance != null)
        {
            // Either subscription is skipped when its singleton is absent at enable time.
            NetRoomGameView.Instance.OnSafeHouseCustomisationsPropertyChanged += OnSafeHouseCustomisationsPropertyChanged;
        }
        if (NetManager.Instance != null)
        {
            NetManager.Instance.OnBecameMasterClient += OnBecameMasterClient;
        }
    }

    public void OnDisable()
    {
        if (NetRoomGameView.Instance != null)
        {
            NetRoomGameView.Instance.OnSafeHouseCustomisationsPropertyChanged -= OnSafeHouseCustomisationsPropertyChanged;
        }
        if (NetManager.Instance != null)
        {
            NetManager.Instance.OnBecameMasterClient -= OnBecameMasterClient;
        }
    }

    void OnSafeHouseCustomisationsPropertyChanged(string value)
    {
        // The master ignores this event, because it applies its data directly in
        // UpdateCustomProperties.
        if (!NetManager.isMasterClient)
        {
            var data = JsonConvert.DeserializeObject<CustomPropertyData>(value);
            data.Apply();
        }
    }

    

    void OnBecameMasterClient()
    {
        UpdateCustomProperties();
    }

    /// <summary>
    /// Needs both the persistence service and a primary profile. Without either, nothing is
    /// published or applied.
    /// </summary>
    void UpdateCustomProperties()
    {
        if (NetManager.isMasterClient)
        {
            var profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
            if (profilePersistence != null)
            {
                var profile = profilePersistence.GetPrimaryUserProfile();
                if (profile != null)
                {
                    var propertyData = CustomPropertyData.Capture(profile);
                    if (propertyData != null)
                    {
                        {
                            var propertyJSON = JsonConvert.SerializeObject(propertyData);
                            if (!string.IsNullOrEmpty(propertyJSON))
                            {
                                NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.SafeHouseCustomisations, propertyJSON);
                            }
                        }
                        // The master applies its data here, because it never acts on the
                        // property-changed event.
                        propertyData.Apply();
                    }
                }
            }
        }
    }
}
