/*
 * Gathers trigger Enter, Exit and Stay events from every filter component into one static queue
 * and dispatches them later in a single Process pass. The first Init creates the shared queue,
 * lookup set, stay set and tracked-collider list, and the destroy that brings the instance count
 * back to zero tears them down, so Init must run before any other member. Process drains the
 * queue, firing callbacks only where the owner and collider still exist and the collider is
 * enabled. It then prunes the stay set and fires Stay for each remaining pair, and finally reports
 * destroyed or newly disabled tracked colliders. Removals requested during that last pass are
 * deferred and applied afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class OnTriggerEnterExitFilterBase : MonoBehaviour
{
    public delegate void TriggerCallback(Collider collider);

    /// <summary>
    /// Private copy of the colliders given to Init; HasEnabledSourceCollider reads it to decide
    /// whether this filter's stay pairs are still valid.
    /// </summary>
    protected Collider[] m_sourceColliders;

    /// <summary>
    /// Cleared in OnDestroy, so events for this owner that are still queued reach no callback.
    /// </summary>
    protected TriggerCallback m_onTriggerEnterCB;
    protected TriggerCallback m_onTriggerExitCB;
    protected TriggerCallback m_onTriggerStayCB;

    /// <summary>
    /// Static on this non-generic base, so one instance is shared by every filter of every
    /// subclass.
    /// </summary>
    static protected SharedData m_sharedData = null;
    /// <summary>
    /// Incremented by each Init and decremented by each OnDestroy: going from 0 to 1 builds the
    /// shared data, and going from 1 to 0 destroys it.
    /// </summary>
    static protected int m_instanceCount = 0;

    protected enum Type
    {
        Enter,
        Exit,
        Stay
    };

    /// <summary>
    /// Identifies one (filter, collider) pair; two keys are equal only when both references are
    /// equal.
    /// </summary>
    protected struct KeyData : System.IEquatable<KeyData>
    {
        private OnTriggerEnterExitFilterBase m_owner;
        private Collider                     m_collider;

        public KeyData(OnTriggerEnterExitFilterBase o, Collider c)
        {
            m_owner = o;
            m_collider = c;
        }

        public OnTriggerEnterExitFilterBase owner { get { return m_owner; } }
        public Collider collider { get { return m_collider; } }

        /// <summary>
        /// XOR of the two hashes, consistent with Equals below, since equal keys give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return m_owner.GetHashCode() ^ m_collider.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is KeyData && Equals((KeyData)obj);
        }

        public bool Equals(KeyData k)
        {
            return m_owner.Equals(k.m_owner) && m_collider.Equals(k.m_collider);
        }
    }

    /// <summary>
    /// Delegates to KeyData's own equality and is handed to both HashSets in Init.
    /// </summary>
    private class KeyDataEqualityComparer : IEqualityComparer<KeyData>
    {
        public bool Equals(KeyData kd1, KeyData kd2)
        {
            return kd1.Equals(kd2);
        }

        public int GetHashCode(KeyData kd)
        {
            return kd.GetHashCode();
        }
    }

    /// <summary>
    /// A queued event: a pair plus its kind. Two entries match only if both the pair and the kind
    /// match, which is how the handlers find a duplicate or cancelling entry in the queue.
    /// </summary>
    protected struct Data : System.IEquatable<Data>
    {
        private KeyData m_ownerAndCollider;
        private Type    m_type;

        public Data(KeyData k, Type t)
        {
            m_ownerAndCollider = k;
            m_type = t;
        }

        public KeyData ownerAndCollider { get { return m_ownerAndCollider; } }
        public Type type { get { return m_type; } }

        public override int GetHashCode()
        {
            // The enum value is folded into the hash (Enter 0, Exit 1, Stay 2), so Enter and Exit
            // for the same pair hash differently.
            return m_ownerAndCollider.GetHashCode() ^ (int)m_type;
        }

        public override bool Equals(object obj)
        {
            return obj is Data && Equals((Data)obj);
        }

        public bool Equals(Data d)
        {
            return m_ownerAndCollider.Equals(d.m_ownerAndCollider) && m_type.Equals(d.m_type);
        }
    }

    protected class SharedData
    {
        public GameObject               m_updater;

        // Pending array and lookup table for Enter/Exit events.
        public Data[] m_pending;
        /// <summary>
        /// Only the first m_pendingCount slots are live; slots past it hold stale entries that
        /// later appends overwrite.
        /// </summary>
        public int m_pendingCount;
        /// <summary>
        /// Pairs with at least one entry queued since the last Process, so a handler scans the
        /// queue only when its pair may already be in it; cleared by Process.
        /// </summary>
        public HashSet<KeyData> m_lookUp;

        // List and callback for tracking a TriggerVolume collider.
        public List<TrackedColliderData> m_trackedColliders;
        /// <summary>
        /// Keys whose tracked entries must be removed once the tracked-collider loop in Process has
        /// finished.
        /// </summary>
        public List<KeyData> m_trackedColliderPendingDeletes;
        /// <summary>
        /// True only while Process walks m_trackedColliders; the Stop methods check it so they do
        /// not modify the list mid-loop.
        /// </summary>
        public bool m_processingTrackedColliders;

        // List of colliders that are currently stayed in.
        public HashSet<KeyData> m_stays;

        /// <summary>
        /// Appends to the queue, doubling capacity when it is full: the 4097th event grows the
        /// 4096-slot array to 8192. Capacity never shrinks.
        /// </summary>
        internal void addPending(Data data)
        {
            if (m_pendingCount >= m_pending.Length)
            {
                int currentLength = m_pending.Length;
                System.Array.Resize(ref m_pending, currentLength * 2);
            }

            m_pending[m_pendingCount++] = data;
        }
    }

    public enum ColliderEvent
    {
        Disabled = 0,
        Destroyed
    }
    public delegate void ColliderCallback(Collider collider, ColliderEvent colliderEvent, object userData);
    protected class TrackedColliderData
    {
        public OnTriggerEnterExitFilterBase m_owner;
        public Collider m_collider;
        public ColliderCallback m_callback;
        public object m_userData;
        public bool m_lastEnabled;
    }

    /// <summary>
    /// Called once per filter; the colliders are copied, so later changes to the caller's array do
    /// not affect this filter.
    /// </summary>
    protected void Init(Collider[] sourceColliders, TriggerCallback onTriggerEnterCB, TriggerCallback onTriggerExitCB, TriggerCallback onTriggerStayCB)
    {
        int colliderCount = sourceColliders.Length;
        m_sourceColliders = new Collider[colliderCount];
        System.Array.Copy(sourceColliders, m_sourceColliders, colliderCount);

        // Post-increment: the shared data is built only when the count was zero before this call.
        if (m_instanceCount++ == 0)
        {
            SharedData sharedData = new SharedData();
            sharedData.m_updater = new GameObject("OnTriggerEnterExitFilterUpdater", typeof(OnTriggerEnterExitFilterUpdater));
            sharedData.m_pending = new Data[4096];
            sharedData.m_lookUp = new HashSet<KeyData>(new KeyDataEqualityComparer());
            sharedData.m_trackedColliders = new List<TrackedColliderData>();
            sharedData.m_trackedColliderPendingDeletes = new List<KeyData>();
            sharedData.m_processingTrackedColliders = false;
            sharedData.m_stays = new HashSet<KeyData>(new KeyDataEqualityComparer());

            m_sharedData = sharedData;
        }

        m_onTriggerEnterCB = onTriggerEnterCB;
        m_onTriggerExitCB = onTriggerExitCB;
        m_onTriggerStayCB = onTriggerStayCB;
    }

    /// <summary>
    /// Registers a destroy/disable watch for this filter and collider. It returns false, leaving
    /// the existing callback and userData unchanged, when this filter already tracks that collider.
    /// </summary>
    public bool TrackCollider(Collider collider, ColliderCallback callback, object userData)
    {
        if (m_sharedData.m_trackedColliders == null)
        {
            m_sharedData.m_trackedColliders = new List<TrackedColliderData>();
        }

        if (m_sharedData.m_trackedColliders.Find((TrackedColliderData d) => d.m_owner == this && d.m_collider == collider) == null)
        {
            m_sharedData.m_trackedColliders.Add(
                new TrackedColliderData() {
                    m_owner = this,
                    m_collider = collider,
                    m_callback = callback,
                    m_userData = userData,
                    m_lastEnabled = collider.enabled
                });
            return true;
        }

        return false;
    }

    /// <summary>
    /// During the tracked-collider pass (for example, from inside a tracking callback) the removal
    /// is queued; otherwise it happens immediately.
    /// </summary>
    public void StopTrackingCollider(Collider collider)
    {
        if (m_sharedData.m_trackedColliders != null)
        {
            if (m_sharedData.m_processingTrackedColliders)
            {
                m_sharedData.m_trackedColliderPendingDeletes.Add(new KeyData(this, collider));
            }
            else
            {
                m_sharedData.m_trackedColliders.RemoveAll((TrackedColliderData d) => d.m_owner == this && d.m_collider == collider);
            }
        }
    }

    /// <summary>
    /// Adds the pair to the stay set; Process fires Stay for it every pass until it is pruned or an
    /// Exit for it is dispatched. A pair already present is not added twice.
    /// </summary>
    public void TrackTriggerStay(Collider collider)
    {
        if (m_sharedData.m_stays != null)
        {
            m_sharedData.m_stays.Add(new KeyData(this, collider));
        }
    }

    /// <summary>
    /// Same deferral rule as StopTrackingCollider, applied to every entry this filter owns.
    /// </summary>
    public void StopTrackingAllColliders()
    {
        if (m_sharedData.m_trackedColliders != null)
        {
            if (m_sharedData.m_processingTrackedColliders)
            {
                for (int i = 0; i < m_sharedData.m_trackedColliders.Count; i++)
                {
                    TrackedColliderData data = m_sharedData.m_trackedColliders[i];
                    if (data.m_owner == this)
                    {
                        m_sharedData.m_trackedColliderPendingDeletes.Add(new KeyData(this, data.m_collider));
                    }
                }
            }
            else
            {
                m_sharedData.m_trackedColliders.RemoveAll((TrackedColliderData d) => d.m_owner == this);
            }
        }
    }

    /// <summary>
    /// Order matters: the callbacks are nulled first so queued events stop reaching this filter,
    /// the deferred deletes are flushed, and then this filter's tracked and stay entries are
    /// dropped before the shared instance count drops.
    /// </summary>
    protected virtual void OnDestroy()
    {
        m_onTriggerEnterCB = null;
        m_onTriggerExitCB = null;
        m_onTriggerStayCB = null;

        // Get rid of any pending tracked collider requests so that data doesn't unecessarily build up.
        ProcessPendingTrackingRequests();
        StopTrackingAllColliders();

        m_sharedData.m_stays.RemoveWhere((KeyData kd) => kd.owner == this);

        // The last filter destroys the updater object and releases all shared containers; a later
        // Init builds them afresh.
        if (--m_instanceCount == 0)
        {
            Object.Destroy(m_sharedData.m_updater);
            m_sharedData.m_updater = null;
            m_sharedData.m_pending = null;
            m_sharedData.m_lookUp = null;
            m_sharedData.m_trackedColliders = null;
            m_sharedData.m_trackedColliderPendingDeletes = null;
            m_sharedData.m_stays = null;

            m_sharedData = null;
        }
    }

    /// <summary>
    /// Runs three phases in order: the queued events, then the stay set, then tracked colliders. It
    /// returns at once when no filter is initialised.
    /// </summary>
    public static void Process()
    {
        if (m_sharedData == null)
        {
            return;
        }

        if (m_sharedData.m_pending != null)
        {
            for (int i = 0; i < m_sharedData.m_pendingCount; i++)
            {
                Data data = m_sharedData.m_pending[i];
                // UnityEngine.Object's overloaded null check, so entries whose filter or collider
                // has been destroyed are skipped.
                if (data.ownerAndCollider.owner != null)
                {
                    if (data.ownerAndCollider.collider != null)
                    {
                        // Events for a collider disabled since it was queued are dropped, not kept
                        // for a later pass.
                        if (data.ownerAndCollider.collider.enabled)
                        {
                            switch (data.type)
                            {
                                case Type.Enter:
                                    if (data.ownerAndCollider.owner.m_onTriggerEnterCB != null)
                                    {
                                        data.ownerAndCollider.owner.m_onTriggerEnterCB(data.ownerAndCollider.collider);
                                    }
                                    break;

                                case Type.Exit:
                                    if (data.ownerAndCollider.owner.m_onTriggerExitCB != null)
                                    {
                                        data.ownerAndCollider.owner.m_onTriggerExitCB(data.ownerAndCollider.collider);
                                    }
                                    // Dispatching Exit also ends the pair's stay. Because the stay
                                    // phase runs afterwards, that pair gets no Stay in this pass.
                                    m_sharedData.m_stays.Remove(data.ownerAndCollider);
                                    break;

                                case Type.Stay:
                                    if (data.ownerAndCollider.owner.m_onTriggerStayCB != null)
                                    {
                                        data.ownerAndCollider.owner.m_onTriggerStayCB(data.ownerAndCollider.collider);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // Resetting the count empties the queue without clearing the array.
            m_sharedData.m_pendingCount = 0;
            m_sharedData.m_lookUp.Clear();
        }

        if (m_sharedData.m_stays != null)
        {
			// Iterate over the "stays" container, removing any invalidated entries and telling any valid collider/owner pairs
			// to fire their Stay callback.

            bool restartIterator = false;
            // Removing from a HashSet invalidates its enumerator, so each removal restarts the
            // scan; k removals cost up to k+1 passes. A pair survives only when its collider
            // exists, is enabled and active, its filter's GameObject is active, and the filter has
            // an enabled source collider.
            do
            {
                restartIterator = false;
                            
                HashSet<KeyData>.Enumerator staysEnumerator = m_sharedData.m_stays.GetEnumerator();
                while (staysEnumerator.MoveNext())
                {
                    if (staysEnumerator.Current.collider != null && staysEnumerator.Current.collider.enabled)
                    {
                        if (staysEnumerator.Current.collider.gameObject.activeInHierarchy)
                        {
                            if (staysEnumerator.Current.owner.gameObject.activeInHierarchy)
                            {
                                if (staysEnumerator.Current.owner.HasEnabledSourceCollider())
                                {
                                    continue;
                                }
                            }
                        }
                    }

                    m_sharedData.m_stays.Remove(staysEnumerator.Current);

                    // Can't continue enumerating after we've changed the thing we're enumerating, so break out and start again.
                    restartIterator = true;
                    break;
                }

            } while (restartIterator);

            // Stay callbacks run while m_stays is enumerated, so they must not add to or remove
            // from it, since that would invalidate the enumerator.
            HashSet<KeyData>.Enumerator iter = m_sharedData.m_stays.GetEnumerator();
            while (iter.MoveNext())
            {
                KeyData k = iter.Current;
                if (k.owner.m_onTriggerStayCB != null)
                {
                    k.owner.m_onTriggerStayCB(k.collider);
                }
            }
        }

        if (m_sharedData.m_trackedColliders != null)
        {
            // Iterate over tracked colliders, calling provided callbacks for null, enabled and disabled event types.

            m_sharedData.m_processingTrackedColliders = true;

            bool removedDestroyed = false;

            for (int i = 0; i < m_sharedData.m_trackedColliders.Count; i++)
            {
                TrackedColliderData data = m_sharedData.m_trackedColliders[i];
                if (data.m_collider == null)
                {
                    // A destroyed collider is reported once with a null collider, because its
                    // entry is removed right after the loop.
                    data.m_callback(null, ColliderEvent.Destroyed, data.m_userData);
                    removedDestroyed = true;
                }
                else
                {
                    // A collider counts as enabled only if the component is enabled and its
                    // GameObject is active in the hierarchy. Only a true-to-false change fires
                    // Disabled; false-to-true just updates the stored state.
                    bool curEnabled = (data.m_collider.enabled && data.m_collider.gameObject.activeInHierarchy);
                    if (curEnabled != data.m_lastEnabled)
                    {
                        if (!curEnabled)
                        {
                            data.m_callback(data.m_collider, ColliderEvent.Disabled, data.m_userData);
                        }
                        data.m_lastEnabled = curEnabled;
                    }
                }
            }

            if (removedDestroyed)
            {
                // Removal happens after the loop so the indices stay valid while iterating.
                m_sharedData.m_trackedColliders.RemoveAll((TrackedColliderData d) => d.m_collider == null);
            }

            m_sharedData.m_processingTrackedColliders = false;

            // Handle any changes made during processing.
            ProcessPendingTrackingRequests();
        }
    }

    /// <summary>
    /// Each deferred key removes every tracked entry matching its filter and collider; the list is
    /// then cleared.
    /// </summary>
    private static void ProcessPendingTrackingRequests()
    {
        if (m_sharedData.m_trackedColliderPendingDeletes != null)
        {
            int count = m_sharedData.m_trackedColliderPendingDeletes.Count;
            for (int i = 0; i < count; i++)
            {
                KeyData kd = m_sharedData.m_trackedColliderPendingDeletes[i];
                m_sharedData.m_trackedColliders.RemoveAll((TrackedColliderData d) => d.m_owner == kd.owner && d.m_collider == kd.collider);
            }

            m_sharedData.m_trackedColliderPendingDeletes.Clear();
        }
    }

    /// <summary>
    /// True if any copied source collider is enabled. An empty array gives false, so such a
    /// filter's stay pairs are pruned on every pass.
    /// </summary>
    protected bool HasEnabledSourceCollider()
    {
        int collidersCount = m_sourceColliders.Length;
        for (int i = 0; i < collidersCount; i++)
        {
            if (m_sourceColliders[i].enabled)
            {
                return true;
            }
        }

        return false;
    }
}
