/*
 * Shared sighting memory for AI, split into per-reporter local knowledge and one global pool. Each
 * LastKnownPositionCollection is keyed by an instance ID: a reporter's own ID holds what that
 * reporter alone knows, and this manager's ID holds the global pool. Reporters write locally and
 * can copy their knowledge to another reporter or into the global pool, and queries merge the two
 * sources by picking the fresher sighting. Removing an object deletes it from every pool and drops
 * any pool it owned as a reporter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LastKnownPositionManager : MonoBehaviour
{
    public LastKnownPositionManager()
    {
        this.m_data = new Dictionary<int, LastKnownPositionCollection>();
    }

    public void ReportSighting(UnityEngine.Object reporter, UnityEngine.Object o, Vector3 position, int layer)
    {
        // Public reports always go to the reporter's local pool with a null time, so they are
        // stamped with the current level time.
        this.ReportSighting(reporter.GetInstanceID(), o, position, layer, reporter, null);
    }

    public void TransferLocalKnowledge(UnityEngine.Object reporter, UnityEngine.Object target)
    {
        this.TransferKnowledge(reporter.GetInstanceID(), target.GetInstanceID());
    }

    public void MakeLocalKnowledgeGlobal(UnityEngine.Object reporter)
    {
        this.TransferKnowledge(reporter.GetInstanceID(), base.GetInstanceID());
    }

    public LastKnownPosition GetLastKnownPosition(UnityEngine.Object reporter, UnityEngine.Object o, bool globalKnowledge = true)
    {
        // Passing globalKnowledge false or a null reporter skips that source; if both are missing
        // the result is null.
        LastKnownPosition lastKnownPosition = (!globalKnowledge) ? null : this.GetLastKnownPosition(base.GetInstanceID(), o);
        LastKnownPosition lastKnownPosition2 = (!(reporter != null)) ? null : this.GetLastKnownPosition(reporter.GetInstanceID(), o);
        if (lastKnownPosition != null)
        {
            if (lastKnownPosition2 != null)
            {
                // The smaller time since sighting wins, and a tie returns the reporter's local
                // entry; for example, global seen 3 s ago and local 5 s ago gives 3 >= 5 false, so
                // global is returned.
                return (lastKnownPosition.GetTimeSinceSighting() >= lastKnownPosition2.GetTimeSinceSighting()) ? lastKnownPosition2 : lastKnownPosition;
            }
            return lastKnownPosition;
        }
        else
        {
            return lastKnownPosition2;
        }
    }

    public void Remove(UnityEngine.Object o)
    {
        Dictionary<int, LastKnownPositionCollection>.Enumerator enumerator = this.m_data.GetEnumerator();
        while (enumerator.MoveNext())
        {
            enumerator.Current.Value.Remove(o);
        }
        // Also drops o's own pool, in case o was itself a reporter.
        this.m_data.Remove(o.GetInstanceID());
    }

    public void LastKnownPositionCollections(UnityEngine.Object reporter, bool globalKnowledge, LastKnownPositionManager.CollectionDelegate d)
    {
        // The reporter's pool is visited first with flag false, then the global pool with true;
        // reporter is dereferenced directly here, so it must not be null.
        this.LastKnownPositionCollections(reporter.GetInstanceID(), d, false);
        if (globalKnowledge)
        {
            this.LastKnownPositionCollections(base.GetInstanceID(), d, true);
        }
    }

    public void AllLastKnownPositionCollections(LastKnownPositionManager.CollectionDelegate d)
    {
        Dictionary<int, LastKnownPositionCollection>.Enumerator enumerator = this.m_data.GetEnumerator();
        while (enumerator.MoveNext())
        {
            // The flag tells the callback which collection is the global pool.
            d(enumerator.Current.Value, enumerator.Current.Key == base.GetInstanceID());
        }
    }

    private void ReportSighting(int key, UnityEngine.Object o, Vector3 position, int layer, UnityEngine.Object reporter, float? time)
    {
        LastKnownPositionCollection lastKnownPositionCollection;
        if (!this.m_data.TryGetValue(key, out lastKnownPositionCollection))
        {
            lastKnownPositionCollection = new LastKnownPositionCollection();
            this.m_data.Add(key, lastKnownPositionCollection);
        }
        lastKnownPositionCollection.ReportSighting(o, position, layer, reporter, time);
    }

    /// <summary>
    /// Copies every entry from key's pool into targetKey's with its original time, so a copied
    /// sighting cannot overwrite a newer one already at the target; a missing source pool copies
    /// nothing.
    /// </summary>
    private void TransferKnowledge(int key, int targetKey)
    {
        this.LastKnownPositionCollections(key, delegate(LastKnownPositionCollection collection, bool globalKnowledge)
        {
            collection.LastKnownPositions(delegate(UnityEngine.Object o, LastKnownPosition lastKnownPosition)
            {
                this.ReportSighting(targetKey, o, lastKnownPosition.GetPosition(), lastKnownPosition.GetLayer(), lastKnownPosition.GetReporter(), new float?(lastKnownPosition.GetTimeOfSighting()));
            });
        }, false);
    }

    private LastKnownPosition GetLastKnownPosition(int key, UnityEngine.Object o)
    {
        LastKnownPositionCollection lastKnownPositionCollection;
        if (this.m_data.TryGetValue(key, out lastKnownPositionCollection))
        {
            return lastKnownPositionCollection.GetLastKnownPosition(o);
        }
        return null;
    }

    private void LastKnownPositionCollections(int key, LastKnownPositionManager.CollectionDelegate d, bool globalKnowledge)
    {
        LastKnownPositionCollection lastKnownPositionCollection;
        if (this.m_data.TryGetValue(key, out lastKnownPositionCollection))
        {
            d(lastKnownPositionCollection, globalKnowledge);
        }
    }

    private Dictionary<int, LastKnownPositionCollection> m_data;

    public delegate void CollectionDelegate(LastKnownPositionCollection collection, bool globalKnowledge);
}
