/*
 * Keeps one LastKnownPosition per observed object, keyed by the object itself. A report for a
 * known object updates its entry under that entry's time rule, and an unknown object gets a new
 * entry. Lookups return null for objects never reported, and LastKnownPositions hands every pair
 * to a callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LastKnownPositionCollection
{
    public LastKnownPositionCollection()
    {
        this.m_lastKnownPositions = new Dictionary<UnityEngine.Object, LastKnownPosition>();
    }

    public void ReportSighting(UnityEngine.Object o, Vector3 position, int layer, UnityEngine.Object reporter, float? time)
    {
        LastKnownPosition lastKnownPosition;
        // An existing entry is updated in place, so anyone already holding it sees the newer data.
        if (this.m_lastKnownPositions.TryGetValue(o, out lastKnownPosition))
        {
            lastKnownPosition.ReportSighting(position, layer, reporter, time);
        }
        else
        {
            lastKnownPosition = new LastKnownPosition(position, layer, reporter, time);
            this.m_lastKnownPositions.Add(o, lastKnownPosition);
        }
    }

    public LastKnownPosition GetLastKnownPosition(UnityEngine.Object o)
    {
        LastKnownPosition result;
        if (this.m_lastKnownPositions.TryGetValue(o, out result))
        {
            return result;
        }
        return null;
    }

    public void Remove(UnityEngine.Object o)
    {
        this.m_lastKnownPositions.Remove(o);
    }

    /// <summary>
    /// The callback must not add or remove entries in this same collection, because changing a
    /// Dictionary during enumeration throws.
    /// </summary>
    public void LastKnownPositions(LastKnownPositionCollection.LastKnownPositionDelegate d)
    {
        Dictionary<UnityEngine.Object, LastKnownPosition>.Enumerator enumerator = this.m_lastKnownPositions.GetEnumerator();
        while (enumerator.MoveNext())
        {
            d(enumerator.Current.Key, enumerator.Current.Value);
        }
    }

    /// <summary>
    /// Keyed by the observed object, with values changed in place by later reports.
    /// </summary>
    private Dictionary<UnityEngine.Object, LastKnownPosition> m_lastKnownPositions;

    public delegate void LastKnownPositionDelegate(UnityEngine.Object o, LastKnownPosition lastKnownPosition);
}
