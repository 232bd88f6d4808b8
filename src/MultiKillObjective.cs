/*
 * Completes an objective once every target is dead, targets coming from fixed GameObjects and from
 * character spawners. Start listens to each fixed target's Health and hooks every spawner's
 * delegate. SpawnCallback records which spawner fired and listens to the spawned object's Health.
 * Damage that kills a target then checks that all spawners have fired and every other registered
 * Health is dead. The location set grows as spawns arrive and is handed to the objective in full
 * each time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultiKillObjective : MonoBehaviour, IHealthListener {
    public Objective m_objective;
    [Tests.SceneValidation.TestNullGameObjectReferences]
    public GameObject[] m_targetObjectsWithHealth;
    [Tests.SceneValidation.TestNullGameObjectReferences]
    public CharacterSpawn[] m_targetCharacterSpawners;

    private HashSet<Health> m_registeredHealthComponents = new HashSet<Health>();
    private HashSet<GameObject> m_locations = new HashSet<GameObject>();
    private HashSet<Spawner> m_firedSpawners = new HashSet<Spawner>();

    //----------------------------------------------------------

    void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint) {
        if (!m_objective.completed) {
            if (newHealth < oldHealth) {
                if (health.Dead()) {
                    // The damaged target is known to be dead, so it is skipped and only the others
                    // are checked.
                    // Every target spawner must have fired before the objective can be met.
                    bool objectiveMet = m_targetCharacterSpawners == null || m_firedSpawners.Count >= m_targetCharacterSpawners.Distinct().Count();
                    foreach (Health healthItem in m_registeredHealthComponents) {
                        if (healthItem != health && !healthItem.Dead()) {
                            objectiveMet = false;
                            break;
                        }
                    }
                    if (objectiveMet) {
                        m_objective.CompleteObjective(UserManager.PlayerKind.Any);
                    }
                }
            }
        }
    }

    void Start() {
        m_locations.Clear();
        if (m_targetObjectsWithHealth != null) {
            foreach (GameObject gameObject in m_targetObjectsWithHealth) {
                Health health = gameObject.GetComponent<Health>();
                if (health != null) {
                    health.AddHealthChangeListener(this);
                    m_registeredHealthComponents.Add(health);
                }
                // Every fixed target becomes a location even when it has no Health; such a target
                // is never checked for death.
                m_locations.Add(gameObject);
            }
        }

        if (m_targetCharacterSpawners != null) {
            foreach (CharacterSpawn spawner in m_targetCharacterSpawners) {
                spawner.AddSpawnDelegate(SpawnCallback);
            }
        }

        if (m_targetCharacterSpawners == null || m_targetCharacterSpawners.Length == 0) {
            if (m_targetObjectsWithHealth == null || m_targetObjectsWithHealth.Length == 0) {
                Debug.LogError("MultiKillObjective has no targets set.", this);
            }
        }

        // With no fixed targets the objective's locations stay unset until the first spawn calls
        // SetLocations.
        if (m_locations.Count > 0) {
            m_objective.SetLocations(m_locations.ToArray());
        }

        PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
        if (tracking != null) {
            tracking.RegisterObjective(m_objective);
        }
    }

    void OnDisable() {
        if (m_targetCharacterSpawners != null) {
            foreach (CharacterSpawn characterSpawner in m_targetCharacterSpawners) {
                if (characterSpawner != null) {
                    characterSpawner.RemoveSpawnDelegate(SpawnCallback);
                }
            }
        }

        // Destroyed Health components are skipped; only those still present are unhooked.
        foreach (Health health in m_registeredHealthComponents) {
            if (health != null) {
                health.RemoveHealthChangeListener(this);
            }
        }
    }

    public void SpawnCallback(Spawner spawner, GameObject objectSpawned) {
        // The spawner is recorded before the Health check, so it counts as fired even if its
        // spawned object has no Health.
        m_firedSpawners.Add(spawner);
        Health health = objectSpawned.GetComponent<Health>();
        if (health != null) {
            health.AddHealthChangeListener(this);
            m_registeredHealthComponents.Add(health);

            m_locations.Add(objectSpawned);
            // The array is rebuilt from the whole set, so earlier targets stay as locations, and
            // an object added twice still appears once.
            m_objective.SetLocations(m_locations.ToArray());
        }

        AINPC npc = objectSpawned.GetComponent<AINPC>();
        if (npc == null) {
            // Battle Couriers' require this component on the target they are tracking down so error if there are entries in the killObjective that aren't AINPCs (it's a common typo).
            Debug.LogError("ERROR: Non AINPC character set to be assassinate target. Only AINPC are supported assassinate targets");
        }
    }
}
