/*
 * Stores one navigation point: its zone and point indices, its position, and a list of other
 * points, each with the path distance to it and the direction the path first heads. All of this
 * lives in one Data struct, which the data property copies in or out. SetDistanceToLocalPoints
 * builds the list from path results, and the other accessors read it in the caller's order. Until
 * that method or a data assignment runs, the list is null, so counting or enumerating it throws.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZonePoint
{
    /// <summary>
    /// Data is a struct, so the data property copies it by value, but the m_localPoints array
    /// inside it is still shared by reference.
    /// </summary>
    private Data m_data;

    public struct Data
    {
        public int m_zoneIndex;
        public int m_zonePointIndex;
        public Vector3 m_zonePointPosition;

        public OtherPoint[] m_localPoints;
    }

    public struct OtherPoint
    {
        public int m_zoneIndex;
        public int m_zonePointIndex;
        public float m_distance;
        public Vector3 m_initialPathDirection;
    }

    public ZonePoint(int zoneIndex, int zonePointIndex, Vector3 zonePointPosition)
    {
        m_data.m_zoneIndex = zoneIndex;
        m_data.m_zonePointIndex = zonePointIndex;
        m_data.m_zonePointPosition = zonePointPosition;
    }

    public int GetZoneIndex()
    {
        return m_data.m_zoneIndex;
    }

    public int GetZonePointIndex()
    {
        return m_data.m_zonePointIndex;
    }

    public Vector3 GetZonePointPosition()
    {
        return m_data.m_zonePointPosition;
    }

    public int GetNumLocalPoints()
    {
        return m_data.m_localPoints.Length;
    }

    public OtherPoint GetDistanceSortedLocalPoint(int index)
    {
        // Indices follow the list given to SetDistanceToLocalPoints; nothing here sorts it.
        return m_data.m_localPoints[index];
    }

    public IEnumerable<OtherPoint> DistanceSortedLocalPoints()
    {
        foreach (OtherPoint point in m_data.m_localPoints)
            yield return point;
    }

    public void SetDistanceToLocalPoints(List<Helpers.ProcessObject<ZonePoint>> points)
    {
        if (points != null)
        {
            int count = points.Count;
            m_data.m_localPoints = new OtherPoint[count];

            for (int i = 0; i < count; ++i)
            {
                ZonePoint pt = points[i].m_object;

                // Uses the first path segment when the path has at least two nodes, otherwise the
                // straight line to the target; for example, nodes (0,0,0) and (3,0,4) give
                // (0.6,0,0.8).
                Vector3 initialPathDirection = points[i].m_path.Count > 1 ? (points[i].m_path[1] - points[i].m_path[0]).normalized : (pt.GetZonePointPosition() - m_data.m_zonePointPosition).normalized;

                m_data.m_localPoints[i] = new OtherPoint() {
                    m_zoneIndex = pt.GetZoneIndex(),
                    m_zonePointIndex = pt.GetZonePointIndex(),
                    m_distance = points[i].m_distance,
                    m_initialPathDirection = initialPathDirection
                };
            }
        }
        else
        {
            // A null list gives an empty array, so GetNumLocalPoints returns 0 instead of
            // throwing.
            m_data.m_localPoints = new OtherPoint[0];
        }
    }

    public Data data    { get { return m_data; } set { m_data = value; } }
}
