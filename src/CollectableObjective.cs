/*
 * Tracks an end-of-level objective that is met when each listed proxy's spawned collectable sits
 * in a qualifying player's inventory. Start registers the proxies' GameObjects as locations. The
 * level-load callback outlines the spawned collectables once loading reports Loaded.
 * CheckObjectiveConditions tests every collectable on each update and again at level end.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectableObjective : EndOfLevelObjective, ILevelState {

    public ProxyItem[] m_requiredCollectables = new ProxyItem[0];

    protected override void Start() {
        base.Start();

        GameObject[] locations = new GameObject[m_requiredCollectables.Length];
        for (int i = 0; i < m_requiredCollectables.Length; ++i) {
            locations[i] = m_requiredCollectables[i].gameObject;
        }
        m_objective.SetLocations(locations);
    }

    /// <summary>
    /// Outlines go on each proxy's final spawned collectable, not on the proxy, so they are set
    /// when the level reports Loaded; proxies whose spawned collectable is still null are skipped
    /// and get no outline.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state) {
        if (state == LevelData.LevelLoadState.Loaded) {
            foreach (ProxyItem proxyCollectable in m_requiredCollectables) {
                if (proxyCollectable.m_FinalSpawnedCollectable != null) {
                    switch (m_objective.m_objectiveType) {
                        case PlayerScoreTracking.ObjectiveType.Primary:
                            proxyCollectable.m_FinalSpawnedCollectable.SetOutlineColour(RenderOutline.kColourForType[RenderOutline.Type.HVT]);
                            break;
                        case PlayerScoreTracking.ObjectiveType.Secondary:
                            proxyCollectable.m_FinalSpawnedCollectable.SetOutlineColour(RenderOutline.kColourForType[RenderOutline.Type.MVT]);
                            break;
                    }
                }
            }
        }
    }

    protected override bool CheckObjectiveConditions(bool levelEnded) {
        for (int i = m_requiredCollectables.Length, j = 0; j < i; ++j) {
            // A proxy with no spawned collectable leaves collectableOK false, so the whole
            // objective fails; unlike the carryable check there is no collected or stashed
            // shortcut.
            CollectableItem collectableItem = m_requiredCollectables[j].m_FinalSpawnedCollectable;
            bool collectableOK = false;
            if (collectableItem != null) {
                using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any)) {
                    while (players.MoveNext()) {
                        UserManager.Player player = players.Current;

                        // Downed players don't count on level end
                        if (player.Health.Alive() || (player.Health.Downed && !levelEnded)) {
                            PlayerInventory inventory = player.Inventory;
                            if (inventory != null && inventory.HasCollectable(collectableItem, false)) {
                                collectableOK = true;
                                break;
                            }
                        }
                    }
                }
            }

            // The first missing collectable returns false at once; an empty list skips the loop
            // and yields true.
            if (!collectableOK) {
                return false;
            }
        }

        return true;
    }
}
