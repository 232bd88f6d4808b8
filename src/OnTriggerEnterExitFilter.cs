/*
 * Queues trigger enter and exit events in shared pending data instead of acting on them at once,
 * so an opposite pair for the same filter and collider that arrives before the queue is processed
 * cancels out. Each event builds a key from this filter and the collider. If the key is already
 * known, the pending list is compacted in place, dropping duplicates of the new event and
 * detecting a pending opposite event. OnTriggerEnterExitFilterUpdater calls the base class's
 * Process after each physics step.
 */
using UnityEngine;

public class OnTriggerEnterExitFilter : OnTriggerEnterExitFilterBase {

    //----------------------------------------------------------

    //-- Public

    //----------------------------------------------------------

    public void Init(string name, Collider[] sourceColliders, TriggerCallback onTriggerEnterCB, TriggerCallback onTriggerExitCB = null) {
        Init(sourceColliders, onTriggerEnterCB, onTriggerExitCB, null);
    }

    //----------------------------------------------------------

    //-- Collider Callbacks

    //----------------------------------------------------------

    void OnTriggerEnter(Collider collider) {
        // Events are dropped entirely while the shared pending buffer is null.
        if (m_sharedData.m_pending != null) {

            KeyData keyData = new KeyData(this, collider);
            Data data = new Data(keyData, Type.Enter);
            var cancel = false;
            var remove = m_sharedData.m_lookUp.Contains(keyData);

            if (remove) {
                Data cleanupData = new Data(keyData, Type.Exit);
                var count = m_sharedData.m_pendingCount;
                m_sharedData.m_pendingCount = 0;

                // Compaction keeps order: m_pendingCount is the write index and entries are only
                // moved once a gap exists. For pending [A enter, B exit] and a new B enter, A
                // stays at index 0, B exit matches cleanupData and is dropped, leaving a count of
                // 1 with cancel set, so B enter is never queued.
                for (int nn = 0; nn < count; ++nn) {
                    if (m_sharedData.m_pending[nn].Equals(cleanupData)) {
                        cancel = true;
                    }
                    else if (!m_sharedData.m_pending[nn].Equals(data)) {
                        // Re-add
                        if (m_sharedData.m_pendingCount == nn) {
                            ++m_sharedData.m_pendingCount;
                        }
                        else {
                            m_sharedData.m_pending[m_sharedData.m_pendingCount++] = m_sharedData.m_pending[nn];
                        }
                    }
                }
            }

            if (!cancel) {
                m_sharedData.addPending(data);

                // The key is added to the lookup only when it was not already there, so each
                // filter and collider pair is stored once.
                if (!remove) {
                    m_sharedData.m_lookUp.Add(keyData);
                }
            }
        }
    }

    //----------------------------------------------------------

    void OnTriggerExit(Collider collider) {
        if (m_sharedData.m_pending != null) {

            KeyData keyData = new KeyData(this, collider);
            Data data = new Data(keyData, Type.Exit);
            var cancel = false;
            var remove = m_sharedData.m_lookUp.Contains(keyData);

            if (remove) {
                Data cleanupData = new Data(keyData, Type.Enter);
                var count = m_sharedData.m_pendingCount;
                m_sharedData.m_pendingCount = 0;

                for (int nn = 0; nn < count; ++nn) {
                    if (m_sharedData.m_pending[nn].Equals(cleanupData)) {
                        cancel = true;
                    }
                    else if (!m_sharedData.m_pending[nn].Equals(data)) {
                        // Re-add
                        if (m_sharedData.m_pendingCount == nn) {
                            ++m_sharedData.m_pendingCount;
                        }
                        else {
                            m_sharedData.m_pending[m_sharedData.m_pendingCount++] = m_sharedData.m_pending[nn];
                        }
                    }
                }
            }

            if (!cancel) {
                m_sharedData.addPending(data);

                if (!remove) {
                    m_sharedData.m_lookUp.Add(keyData);
                }
            }
        }
    }
}
