/*
 * Tracks an end-of-level objective that is met only when every listed Carryable is accounted for.
 * Start registers each carryable's GameObject as an objective location and tints its outline by
 * objective type. CheckObjectiveConditions tests each carryable in turn, with levelEnded false on
 * each base-class update and true at level end.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarryableObjective : EndOfLevelObjective {

    public Carryable[] m_requiredCarryables = new Carryable[0];

    protected override void Start() {
        base.Start();

        GameObject[] locations = new GameObject[m_requiredCarryables.Length];
        for (int i = 0; i < m_requiredCarryables.Length; ++i) {
            locations[i] = m_requiredCarryables[i].gameObject;

            //Set Colour On HUD
            switch (m_objective.m_objectiveType) {
                case PlayerScoreTracking.ObjectiveType.Primary:
                    m_requiredCarryables[i].SetOutlineColour(RenderOutline.kColourForType[RenderOutline.Type.HVT]);
                    break;
                case PlayerScoreTracking.ObjectiveType.Secondary:
                    m_requiredCarryables[i].SetOutlineColour(RenderOutline.kColourForType[RenderOutline.Type.MVT]);
                    break;
            }
        }

        m_objective.SetLocations(locations);
    }

    protected override bool CheckObjectiveConditions(bool levelEnded) {
        for (int i = m_requiredCarryables.Length, j = 0; j < i; ++j) {
            Carryable carryable = m_requiredCarryables[j];
            bool carryableOK = false;

            // A stashed carryable counts only while the level is still running; at level end it
            // must be collected or held by a player.
            if (carryable.IsCollected || (!levelEnded && carryable.IsStashed)) {
                carryableOK = true;
            }
            else {
                using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any)) {
                    while (players.MoveNext()) {
                        UserManager.Player player = players.Current;

                        // Downed players don't count on level end
                        if (player.Health.Alive() || (player.Health.Downed && !levelEnded)) {
                            PlayerInventory inventory = player.Inventory;
                            if (inventory != null && inventory.IsCarryingCarryable(carryable)) {
                                carryableOK = true;
                                break;
                            }
                        }
                    }
                }
            }

            // One unaccounted carryable fails the whole check; with an empty array the loop never
            // runs and the result is true.
            if (!carryableOK) {
                return false;
            }
        }

        return true;
    }
}
