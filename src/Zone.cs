/*
 * A zone holds indexed points and doors on one surface. It finds the nearest point or door by
 * straight-line distance. It builds a visiting order over its points by loading each point's local
 * neighbours into a NearestNeighbour or MinimiseTurning search. All state sits in the Data struct,
 * whose lists are shared by reference, so a copy taken through the data property sees later
 * additions. A zone is active while its edge length is positive, and Remove makes it inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class Zone
{
	public struct Data
	{
		public int m_zoneIndex;

		public int m_surfaceIndex;

		public float m_edgeLength;

		public List<ZonePoint> m_zonePoints;

		public List<ZoneDoor> m_zoneDoors;
	}

	private Data m_data;

	public bool active
	{
		get
		{
			return m_data.m_edgeLength > 0f;
		}
	}

	public Data data
	{
		get
		{
			return m_data;
		}
		set
		{
			m_data = value;
		}
	}

	public Zone(int zoneIndex, int surfaceIndex, float edgeLength)
	{
		m_data.m_zoneIndex = zoneIndex;
		m_data.m_surfaceIndex = surfaceIndex;
		m_data.m_edgeLength = edgeLength;
		m_data.m_zonePoints = new List<ZonePoint>();
		m_data.m_zoneDoors = new List<ZoneDoor>();
	}

	public void Remove()
	{
		m_data.m_edgeLength = 0f;
		m_data.m_zonePoints.Clear();
		m_data.m_zoneDoors.Clear();
	}

	/// <summary>
	/// The returned index equals the count before the add and is also stored in the point, so
	/// indices match list positions until Remove clears the list.
	/// </summary>
	public int AddZonePoint(Vector3 zonePointPosition)
	{
		int count = m_data.m_zonePoints.Count;
		ZonePoint item = new ZonePoint(m_data.m_zoneIndex, count, zonePointPosition);
		m_data.m_zonePoints.Add(item);
		return count;
	}

	public int AddZoneDoor(Vector3 doorPosition)
	{
		int count = m_data.m_zoneDoors.Count;
		ZoneDoor item = new ZoneDoor(m_data.m_zoneIndex, count, doorPosition);
		m_data.m_zoneDoors.Add(item);
		return count;
	}

	public int GetZoneIndex()
	{
		return m_data.m_zoneIndex;
	}

	public int GetSurfaceIndex()
	{
		return m_data.m_surfaceIndex;
	}

	public float GetEdgeLength()
	{
		return m_data.m_edgeLength;
	}

	public int GetNumZonePoints()
	{
		return m_data.m_zonePoints.Count;
	}

	public int GetNumZoneDoors()
	{
		return m_data.m_zoneDoors.Count;
	}

	public ZonePoint GetZonePoint(int index)
	{
		return m_data.m_zonePoints[index];
	}

	public ZoneDoor GetZoneDoor(int index)
	{
		return m_data.m_zoneDoors[index];
	}

	public IEnumerable<ZonePoint> ZonePoints()
	{
		foreach (ZonePoint zonePoint in m_data.m_zonePoints)
		{
			yield return zonePoint;
		}
	}

	public IEnumerable<ZoneDoor> ZoneDoors()
	{
		foreach (ZoneDoor zoneDoor in m_data.m_zoneDoors)
		{
			yield return zoneDoor;
		}
	}

	public int GetClosestZonePointAsCrowFlies(Vector3 position)
	{
		float? closestDistSq = null;
		return GetClosestZonePointAsCrowFlies(position, ref closestDistSq);
	}

	/// <summary>
	/// closestDistSq acts only as a flag: when the caller passes a value, it is overwritten with
	/// the winning squared distance (float.MaxValue if the zone has no points). An empty zone
	/// returns -1. The one-argument overload passes null, so nothing is written back.
	/// </summary>
	public int GetClosestZonePointAsCrowFlies(Vector3 position, ref float? closestDistSq)
	{
		int result = -1;
		float num = float.MaxValue;
		foreach (ZonePoint zonePoint in ZonePoints())
		{
			Vector3 zonePointPosition = zonePoint.GetZonePointPosition();
			float sqrMagnitude = (zonePointPosition - position).sqrMagnitude;
			if (sqrMagnitude < num)
			{
				result = zonePoint.GetZonePointIndex();
				num = sqrMagnitude;
			}
		}
		if (closestDistSq.HasValue)
		{
			closestDistSq = num;
		}
		return result;
	}

	public int GetClosestZoneDoorAsCrowFlies(Vector3 position)
	{
		float? closestDistSq = null;
		return GetClosestZoneDoorAsCrowFlies(position, ref closestDistSq);
	}

	/// <summary>
	/// Same search as for zone points, run over doors.
	/// </summary>
	public int GetClosestZoneDoorAsCrowFlies(Vector3 position, ref float? closestDistSq)
	{
		int result = -1;
		float num = float.MaxValue;
		foreach (ZoneDoor zoneDoor in ZoneDoors())
		{
			Vector3 zoneDoorPosition = zoneDoor.GetZoneDoorPosition();
			float sqrMagnitude = (zoneDoorPosition - position).sqrMagnitude;
			if (sqrMagnitude < num)
			{
				result = zoneDoor.GetZoneDoorIndex();
				num = sqrMagnitude;
			}
		}
		if (closestDistSq.HasValue)
		{
			closestDistSq = num;
		}
		return result;
	}

	/// <summary>
	/// Each point's local neighbours become weighted edges between point indices. The search allows
	/// numZonePoints - 1 connections per node, so a point may list at most that many neighbours.
	/// Without a start, the route begins at the point nearest referencePosition. One point gives
	/// the route [0]; no points give an empty route.
	/// </summary>
	public int[] GetRouteThroughZonePoints_NearestNeighbour(Vector3 referencePosition, Vector3 referenceForwards, int start = -1, int end = -1)
	{
		int numZonePoints = GetNumZonePoints();
		if (numZonePoints >= 2)
		{
			if (start == -1)
			{
				start = GetClosestZonePointAsCrowFlies(referencePosition);
			}
			IGraphSearch graphSearch = new NearestNeighbour(numZonePoints, numZonePoints - 1);
			for (int i = 0; i < numZonePoints; i++)
			{
				ZonePoint zonePoint = GetZonePoint(i);
				int numLocalPoints = zonePoint.GetNumLocalPoints();
				for (int j = 0; j < numLocalPoints; j++)
				{
					ZonePoint.OtherPoint distanceSortedLocalPoint = zonePoint.GetDistanceSortedLocalPoint(j);
					graphSearch.AddConnection(i, new GraphConnection
					{
						m_destination = distanceSortedLocalPoint.m_zonePointIndex,
						m_weight = distanceSortedLocalPoint.m_distance
					});
				}
			}
			return graphSearch.Execute(start, end);
		}
		if (numZonePoints == 1)
		{
			return new int[1];
		}
		return new int[0];
	}

	public int[] GetRouteThroughZonePoints_MinimiseTurning(Vector3 referencePosition, Vector3 referenceForwards, int start = -1, int end = -1)
	{
		int numZonePoints = GetNumZonePoints();
		if (numZonePoints >= 2)
		{
			MinimiseTurning minimiseTurning = new MinimiseTurning(numZonePoints, numZonePoints - 1, referencePosition, referenceForwards);
			for (int i = 0; i < numZonePoints; i++)
			{
				ZonePoint zonePoint = GetZonePoint(i);
				minimiseTurning.SetPosition(i, zonePoint.GetZonePointPosition());
				int numLocalPoints = zonePoint.GetNumLocalPoints();
				for (int j = 0; j < numLocalPoints; j++)
				{
					ZonePoint.OtherPoint distanceSortedLocalPoint = zonePoint.GetDistanceSortedLocalPoint(j);
					minimiseTurning.AddConnection(i, new GraphConnection
					{
						m_destination = distanceSortedLocalPoint.m_zonePointIndex,
						m_weight = distanceSortedLocalPoint.m_distance
					});
					// Must follow its matching AddConnection, since only this call advances the
					// connection count.
					minimiseTurning.AddConnectionExtra(i, distanceSortedLocalPoint.m_initialPathDirection);
				}
			}
			// The start is chosen only after every position is set, because CalculateStart reads
			// them.
			if (start == -1)
			{
				start = minimiseTurning.CalculateStart();
			}
			return minimiseTurning.Execute(start, end);
		}
		if (numZonePoints == 1)
		{
			return new int[1];
		}
		return new int[0];
	}
}
