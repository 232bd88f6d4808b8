/*
 * Completes an objective when a single target dies, the target being either a fixed GameObject or
 * whatever a character spawner produces. Start wires up exactly one of the two sources,
 * registering as a health listener on the target's Health and pointing the objective's location at
 * it. The listener completes the objective on the first damage that leaves the target dead, and
 * OnDisable unhooks every listener and the spawn delegate.
 */
using System.Collections.Generic;
using UnityEngine;

public class KillObjective : MonoBehaviour, IHealthListener {
    public Objective m_objective;
    public GameObject m_targetObjectWithHealth;
    public CharacterSpawn m_targetCharacterSpawner;

    private HashSet<Health> m_registeredHealthComponents = new HashSet<Health>();

    //----------------------------------------------------------

    void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint) {
        // Only a health drop that leaves the target dead completes the objective; the completed
        // flag stops repeat completions from later health changes.
        if (!m_objective.completed) {
            if (newHealth < oldHealth) {
                if (health.Dead()) {
                    m_objective.CompleteObjective(UserManager.PlayerKind.Any);
                }
            }
        }
    }

    void Start() {
        if (m_targetObjectWithHealth != null) {
            if (m_targetCharacterSpawner != null) {
                Debug.LogError("KillObjective has targetObjectWithHealth and targetCharacterSpawner spawner set. Please only set one or the other.", this);
            }
            else {
                Health health = m_targetObjectWithHealth.GetComponent<Health>();
                if (health != null) {
                    health.AddHealthChangeListener(this);
                    m_registeredHealthComponents.Add(health);
                }
                // The location is set even when the object has no Health, though then nothing can
                // complete the objective through this listener.
                m_objective.SetLocations(new GameObject[] { m_targetObjectWithHealth });
            }
        }
        else if (m_targetCharacterSpawner != null) {
            m_targetCharacterSpawner.AddSpawnDelegate(SpawnCallback);
        }
        else {
            Debug.LogError("KillObjective has no target set.", this);
        }

        PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
        if (tracking != null) {
             tracking.RegisterObjective(m_objective);
        }
    }

    void OnDisable() {
        if (m_targetCharacterSpawner != null) {
            m_targetCharacterSpawner.RemoveSpawnDelegate(SpawnCallback);
        }

        foreach (Health health in m_registeredHealthComponents) {
            // The implicit bool check skips Health components whose objects have been destroyed.
            if (health) {
                health.RemoveHealthChangeListener(this);
            }
        }
    }

    public void SpawnCallback(Spawner spawner, GameObject objectSpawned) {
        Health health = objectSpawned.GetComponent<Health>();
        if (health != null) {
            health.AddHealthChangeListener(this);
            m_registeredHealthComponents.Add(health);
            // Each spawn replaces the location list with just the newest object, while earlier
            // spawned targets stay registered in the set.
            m_objective.SetLocations(new GameObject[] { objectSpawned });
        }

        AINPC npc = objectSpawned.GetComponent<AINPC>();
        if (npc == null) {
            // Battle Couriers' require this component on the target they are tracking down so error if there are entries in the killObjective that aren't AINPCs (it's a common typo).
            Debug.LogError("ERROR: Non AINPC character set to be assassinate target. Only AINPC are supported assassinate targets");
        }
    }
}
