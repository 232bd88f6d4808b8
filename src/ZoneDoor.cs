/*
 * Holds one door of a zone (its zone index, door index and position) plus two arrays of records
 * for other doors, one local and one global. The Set methods fill those arrays from lists of
 * entries that each carry a target door, a distance and a path, keeping the list order as given.
 * The getters and lookups read the arrays back. SetDistanceToLocalDoors and
 * SetDistanceToGlobalDoors must run before the matching getters, because the arrays start null.
 */
using UnityEngine;
using System.Collections.Generic;
using static Helpers;


public class ZoneDoor
{
	public ZoneDoor( int zoneIndex, int zoneDoorIndex, Vector3 zoneDoorPosition )
	{
		m_data.m_zoneIndex = zoneIndex;
		m_data.m_zoneDoorIndex = zoneDoorIndex;
		m_data.m_zoneDoorPosition = zoneDoorPosition;
	}


	public int GetZoneIndex()
	{
		return m_data.m_zoneIndex;
	}

	public int GetZoneDoorIndex()
	{
		return m_data.m_zoneDoorIndex;
	}

	public Vector3 GetZoneDoorPosition()
	{
		return m_data.m_zoneDoorPosition;
	}

	public int GetNumLocalDoors()
	{
		return m_data.m_localDoors.Length;
	}

	/// <summary>
	/// Throws IndexOutOfRangeException when index is outside 0 to GetNumLocalDoors() - 1.
	/// </summary>
	public OtherDoor GetDistanceSortedLocalDoor( int index )
	{
		return m_data.m_localDoors[ index ];
	}
	public IEnumerable<OtherDoor> DistanceSortedLocalDoors()
	{
		foreach( OtherDoor d in m_data.m_localDoors )
			yield return d;
	}

	public int GetNumGlobalDoors()
	{
		return m_data.m_globalDoors.Length;
	}

	public OtherDoor GetDistanceSortedGlobalDoor( int index )
	{
		return m_data.m_globalDoors[ index ];
	}
	public IEnumerable<OtherDoor> DistanceSortedGlobalDoors()
	{
		foreach( OtherDoor d in m_data.m_globalDoors )
			yield return d;
	}

	/// <summary>
	/// Linear scan where the first match wins; on a miss it returns false with an all-default
	/// record.
	/// </summary>
	public bool GetGlobalDoorInfo( int zoneIndex, int doorIndex, out OtherDoor outDoor )
	{
		foreach(var door in m_data.m_globalDoors)
		{
			if ((door.m_zoneIndex == zoneIndex) && (door.m_zoneDoorIndex == doorIndex))
			{
				outDoor = door;
				return true;
			}
		}
		outDoor = new OtherDoor();
		return false;
	}
	public bool GetGlobalDoorInfo( ZoneDoor inDoor, out OtherDoor outDoor )
	{
		return GetGlobalDoorInfo(inDoor.GetZoneIndex(), inDoor.GetZoneDoorIndex(), out outDoor);
	}


	public void SetDistanceToLocalDoors( List<ProcessObject<ZoneDoor>> doors )
	{
		if (doors != null)
		{
			int doorsCount = doors.Count;
			m_data.m_localDoors = new OtherDoor[ doorsCount ];
			for( int i = 0; i < doorsCount; i++ )
			{
				ZoneDoor door = doors[i].m_object;
				// Uses the first path segment when the path has two or more points, for example
				// (0,0,0) to (3,4,0) gives (0.6,0.8,0); otherwise it uses the straight line to the
				// door. Coincident positions give a zero vector.
				Vector3 pathDirection = ( doors[i].m_path.Count > 1 ) ? ( doors[i].m_path[1] - doors[i].m_path[0] ).normalized : ( door.GetZoneDoorPosition() - m_data.m_zoneDoorPosition ).normalized;
				m_data.m_localDoors[ i ] = new OtherDoor {
					m_zoneIndex = door.GetZoneIndex()
					, m_zoneDoorIndex = door.GetZoneDoorIndex()
					, m_distance = doors[i].m_distance
					, m_initialPathDirection = pathDirection
				};
			}
		}
		else
		{
			// A null list yields an empty array so counts report 0 instead of throwing.
			m_data.m_localDoors = new OtherDoor[0];
		}
	}

	public void SetDistanceToGlobalDoors( List<ProcessObject<ZoneDoor>> doors )
	{
		if (doors != null)
		{
			int doorsCount = doors.Count;
			m_data.m_globalDoors = new OtherDoor[doorsCount];
			for (int i = 0; i < doorsCount; i++)
			{
				ZoneDoor door = doors[i].m_object;
				Vector3 pathDirection = (doors[i].m_path.Count > 1) ? (doors[i].m_path[1] - doors[i].m_path[0]).normalized : (door.GetZoneDoorPosition() - m_data.m_zoneDoorPosition).normalized;
				m_data.m_globalDoors[i] = new OtherDoor
				{
					m_zoneIndex = door.GetZoneIndex()
					,
					m_zoneDoorIndex = door.GetZoneDoorIndex()
					,
					m_distance = doors[i].m_distance
					,
					m_initialPathDirection = pathDirection
				};
			}
		}
		else
		{
			m_data.m_globalDoors = new OtherDoor[0];
		}
	}


	public Data data
	{
		get { return m_data; }
		// Data is a struct, but its arrays are references, so copies share them.
		set { m_data = value; }
	}

	public struct OtherDoor
	{
		public int m_zoneIndex;
		public int m_zoneDoorIndex;
		public float m_distance;
		public Vector3 m_initialPathDirection;
	}


	public struct Data
	{
		public int m_zoneIndex;
		public int m_zoneDoorIndex;
		public Vector3 m_zoneDoorPosition;
		public OtherDoor[] m_localDoors;
		public OtherDoor[] m_globalDoors;
	}


	private Data m_data;
}
