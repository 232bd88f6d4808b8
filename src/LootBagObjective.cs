/*
 * Counts loot bags stashed through OnLootBagStashed and completes the objective when the count
 * reaches m_lootBagsTarget; Start points the objective at every LootBag in the scene.
 */
using UnityEngine;

public class LootBagObjective : MonoBehaviour {
    public Objective m_objective;
    public int m_lootBagsTarget;

    private int m_lootBagsStashed;

    void Start() {
        PlayerScoreTracking tracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
        if (tracking != null) {
            tracking.RegisterObjective(m_objective);
        }

        LootBag[] bags = Object.FindObjectsOfType<LootBag>();
        GameObject[] bagLocations = new GameObject[bags.Length];
        for (int i = 0; i < bags.Length; ++i) {
            bagLocations[i] = bags[i].gameObject;
        }
        m_objective.SetLocations(bagLocations);
    }

    public void OnLootBagStashed(UserManager.Player player) {
        if (!m_objective.completed) {
            ++m_lootBagsStashed;
            // Stashes after completion are ignored, so the count stops at the target; a target of
            // 3 completes on the third call.
            if (m_lootBagsStashed == m_lootBagsTarget) {
                m_objective.CompleteObjective(UserManager.PlayerKind.Any);
            }
        }
    }
}
