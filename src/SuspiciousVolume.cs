/*
 * Tracks suspicious areas using the shared TrackingVolume occupancy. Each volume is bound at load
 * time to its nearest search zone, and it is marked lights-out if it also carries a ShadowVolume.
 * GetSearchPoint turns a reference position into the closest point of that zone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SuspiciousVolume : TrackingVolume<SuspiciousVolumeT>
{
	private ZoneManager m_zoneManager;
	private int m_searchZone;

	private bool m_isLightsOutVolume;
	public bool IsLightsOutVolume
	{
		get
		{
			return m_isLightsOutVolume;
		}
	}

	public static System.Collections.Generic.IEnumerable<SuspiciousVolume> SuspiciousVolumes()
	{
		int numVolumes = m_all.Length;
		for( int i = 0; i < numVolumes; ++i )
		{
			yield return m_all[i] as SuspiciousVolume;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Decided once in Awake from whether a ShadowVolume sits on the same object.
		m_isLightsOutVolume = gameObject.GetComponent<ShadowVolume>() != null;
		m_zoneManager = ZoneManager.Instance;
		// Stores a zone index that may be out of range. GetSearchPoint checks it before use.
		m_searchZone = m_zoneManager.GetClosestZone(transform.position, 2.0f, 10.0f);
	}

	/// <summary>
	/// Returns the reference position unchanged when the zone index is out of range or the zone has
	/// no valid closest point.
	/// </summary>
	public Vector3 GetSearchPoint( Vector3 referencePosition )
	{
		if (m_searchZone > -1 && m_searchZone < m_zoneManager.GetNumZones())
		{
			Zone zone = m_zoneManager.GetZone(m_searchZone);
			int searchPoint = zone.GetClosestZonePointAsCrowFlies(referencePosition);
			if (searchPoint > -1 && searchPoint < zone.GetNumZonePoints())
			{
				return zone.GetZonePoint(searchPoint).GetZonePointPosition();
			}
		}

		return referencePosition;
	}
}
