using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Objective {
	public PlayerScoreTracking.ObjectiveType m_objectiveType;
	public int m_objectiveIndex;
	public bool m_requiresPrimaryObjectiveCompletion;
	public TriggerCollider m_triggerToFireOnCompleted;

    /// <summary>
    /// Static, so waiting objectives outlive scenes until the primaries complete or the entry is
    /// cleared; CompleteObjective skips an objective already waiting, as adding it twice would throw.
    /// </summary>
    private static Dictionary<Objective, int[]> m_objectivesWaitingOnPrimary = new Dictionary<Objective, int[]>();

    private ObjectiveLocation[] m_objectiveLocations;
    private bool m_criteriaMetCompleteOnMissionEnd;
    private bool m_completed;

    /// <summary>
    /// Also set when completion is held back, so it signals met-but-waiting.
    /// </summary>
    public bool criteriaMet {
        get { return m_criteriaMetCompleteOnMissionEnd; }
        set { m_criteriaMetCompleteOnMissionEnd = value; }
    }

    public bool completed {
        get { return m_completed; }
    }

    // NOTE: Called from PlayerScorTracking, not Objective, so that all
    // Objectives can be iterated over when a primary one completes.
    public static void CheckForObjectivesWaitingOnPrimary(PlayerScoreTracking playerScore) {
        // Nothing is released until every primary objective is complete.
        if (!AllPrimaryObjectivesComplete(playerScore)) {
            return;
        }
        Dictionary<Objective, int[]>.Enumerator enumerator = m_objectivesWaitingOnPrimary.GetEnumerator();
        while (enumerator.MoveNext()) {
            // Waiting objectives completed some other way are skipped, so none are scored twice.
            if (!enumerator.Current.Key.completed) {
                CompleteObjective(playerScore, enumerator.Current.Key, enumerator.Current.Value);
            }
        }
        m_objectivesWaitingOnPrimary.Clear();
    }

    private static void CompleteObjective(PlayerScoreTracking playerScore, Objective objective, int[] playerIndices) {
        playerScore.SetObjectiveComplete(playerIndices, objective.m_objectiveType, objective.m_objectiveIndex);
        objective.m_completed = true;
    }

    /// <summary>
    /// Wraps one target and decides whether it still needs attention; null means the target is done
    /// or can be ignored.
    /// </summary>
    private class ObjectiveLocation {
        public ObjectiveLocation(GameObject location) {
            m_location = location;
            m_item = location.GetComponent<Item>();
            if(m_item == null) {
                m_proxyItem = location.GetComponent<ProxyItem>();
            }
            m_healthComponent = location.GetComponent<Health>();
        }

        public Item Item { get { return m_item; } }
        public ProxyItem ProxyItem { get { return m_proxyItem; } }

        public GameObject GetValidLocation( Objective objective ) {
            // Items 
            if (m_item != null) {
                // If the item is held by a player it is over - despite the Objective being off by default, and then toggled on/off (e.g. switchplate)
                // there is several frames of delay where an item reparented to the player is not deactivated, so this part of the logic always
                // has to come first so as to prevent the objectives resetting themselves
                if (m_item.owner != null && m_item.currentOwnerIsPlayer) {
                    return null;
                }

                Carryable carryable = m_item as Carryable;
                if (carryable != null) {
                    if (carryable.IsCollected || carryable.IsStashed) {
                        return null;
                    }
                }
            }

            // Proxy Items
            if (m_proxyItem != null && m_proxyItem.m_FinalSpawnedItem != null && m_proxyItem.m_FinalSpawnedItem.currentOwnerIsPlayer) {
                return null;
            }
            
            // If the location has been destroyed (e.g. via plot) or is inactive, then the objective can be ignored
            if (m_item == null && m_proxyItem == null) {
                if (m_location == null || !m_location.activeInHierarchy) {
                    return null;
                }
            }

            if (m_healthComponent != null && m_healthComponent.Dead()) {
                return null;
            }
            
            // Test if the item is in an inventory bag and the objective is being suppressed by the bag
            Item itemToCheck = m_item != null ? m_item : (m_proxyItem != null && m_proxyItem.m_FinalSpawnedItem != null) ? m_proxyItem.m_FinalSpawnedItem : null;
            if (itemToCheck != null) {
                int count = InventoryDropsBag.m_all.Length;
                for (int b = 0; b < count; b++) {
                    InventoryDropsBag bag = InventoryDropsBag.m_all[b];
                    if (bag != null && bag.GetItemIsInBag(itemToCheck) && bag.ObjectiveSuppressed(objective)) {
                        return null;
                    }
                }
            }

            return m_location;

        }

        private GameObject m_location;
        private Item m_item;
        private ProxyItem m_proxyItem;
        private Health m_healthComponent;
    }

    public void SetLocations(GameObject[] locations) {
        // Null entries leave null slots, which later loops skip and progress does not count.
        m_objectiveLocations = new ObjectiveLocation[locations.Length];
        for (int i = 0; i < locations.Length; ++i) {
            if (locations[i] != null) {
                m_objectiveLocations[i] = new ObjectiveLocation(locations[i]);
            }
        }
    }

    /// <summary>
    /// Uses player network view IDs, not array positions, as the player indices.
    /// </summary>
    public void CompleteObjective(UserManager.PlayerKind playerKind) {
        if (!m_completed && !m_objectivesWaitingOnPrimary.ContainsKey(this)) {
            using (UserManager.PlayerEnumerable enumerable = UserManager.Instance.GetPlayerEnumerable(playerKind)) {
                UserManager.Player[] playerArray = enumerable.ToArray();

                PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;

                int[] playerIndices = new int[playerArray.Length];
                for (int i = 0; i < playerArray.Length; ++i) {
                    playerIndices[i] = playerArray[i].PlayerNetViewID;
                }

                // The trigger fires even when completion is held for primaries.
                if (m_triggerToFireOnCompleted != null) {
                    // Prevent e.g. level end trigger from manually firing before the celebration has had a chance to run
                    m_triggerToFireOnCompleted.ForceActivate();
                }

                // Held objectives are only released by CheckForObjectivesWaitingOnPrimary, so
                // PlayerScoreTracking must call it.
                if (m_requiresPrimaryObjectiveCompletion && !AllPrimaryObjectivesComplete(tracking)) {
                    m_objectivesWaitingOnPrimary.Add(this, playerIndices);
                    m_criteriaMetCompleteOnMissionEnd = true;
                } else {
                    CompleteObjective(tracking, this, playerIndices);
                }


            }
        }
    }

    /// <summary>
    /// Uses squared distances, which rank the same as real ones without a square root; it returns
    /// null when no target is valid.
    /// </summary>
    public GameObject GetClosestLocation(GameObject referencePoint) {
        GameObject closest = null;
        if (m_objectiveLocations != null) {
            float closestDistSq = float.MaxValue;
            foreach (ObjectiveLocation location in m_objectiveLocations) {
                if (location != null) {
                    GameObject gameObject = location.GetValidLocation( this );
                    if (gameObject != null) {
                        float distSq = (gameObject.transform.position - referencePoint.transform.position).sqrMagnitude;
                        if (distSq < closestDistSq) {
                            closestDistSq = distSq;
                            closest = gameObject;
                        }
                    }
                }
            }
        }
        return closest;
    }

    /// <summary>
    /// For example, three locations with one dead target gives complete 1 and total 3.
    /// </summary>
    public void GetProgressCount(out int complete, out int total) {
        complete = 0;
        total = 0;

        if (m_objectiveLocations != null) {
            foreach (ObjectiveLocation location in m_objectiveLocations) {
                if (location != null) {
                    ++total;
                    GameObject gameObject = location.GetValidLocation( this );
                    if (gameObject == null) {
                        ++complete;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Throws if SetLocations was never called; null slots are skipped.
    /// </summary>
    public bool ItemIsObjectiveTarget(Item item) {
        foreach (ObjectiveLocation objectiveLocation in m_objectiveLocations) {
            if (objectiveLocation == null) {
                continue;
            } else if (objectiveLocation.Item != null && objectiveLocation.Item == item) {
                return true;
            } else if (objectiveLocation.ProxyItem != null && objectiveLocation.ProxyItem.m_FinalSpawnedItem != null && objectiveLocation.ProxyItem.m_FinalSpawnedItem == item) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Zero primary objectives counts as all complete.
    /// </summary>
    public static bool AllPrimaryObjectivesComplete(PlayerScoreTracking playerScore) {
        int numPrimaryObjectives = playerScore.GetNumberOfObjectives(PlayerScoreTracking.ObjectiveType.Primary);
        for (int i = 0; i < numPrimaryObjectives; ++i) {
            if (!playerScore.GetObjectiveComplete(PlayerScoreTracking.ObjectiveType.Primary, i, false, false)) {
                return false;
            }
        }

        return true;
    }
}
