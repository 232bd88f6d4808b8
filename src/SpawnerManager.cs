/// <summary>
/// Sums GetNumInProgressSpawns over the first m_numObjects sorted entries, skipping disabled ones;
/// returns 0 when none are enabled.
/// </summary>
public class SpawnerManager : DeterministicUpdateObjectManager<Spawner> {
    public int GetNumInProgressSpawns() {
        int count = 0;

        for (int i = 0; i < m_numObjects; ++i) {
            ObjectData data = m_sortedObjects[i];
            if (data.m_enabled) {
                count += data.m_object.DUOGetObject().GetNumInProgressSpawns();
            }
        }

        return count;
    }
}
