/*
 * Groups waypoints by number and tracks the current number. That number is the lowest registered
 * one until waypoints are passed, and then it moves to the next higher registered number. When a
 * NetView is attached, changes go through an RPC, so they apply locally and are sent to other
 * clients in online mode. It also collects escape exit locations at Start for closest-exit
 * queries.
 */
using UnityEngine;
using System.Collections.Generic;
using static GameLogic;

public class WaypointManager : MonoBehaviour
{
	/// <summary>
	/// int.MaxValue means no current waypoint, so the first AddWaypoint always lowers the current
	/// number to its own.
	/// </summary>
	public static int InvalidWaypointNumber = int.MaxValue;

	Dictionary<int, List<Waypoint>> m_waypoints = new Dictionary<int, List<Waypoint>>();
	HashSet<int> m_validWaypointNumbers = new HashSet<int>();

	int m_currentWaypointNumber = InvalidWaypointNumber;
	public int CurrentWaypointNumber
	{
		get
		{
			return m_currentWaypointNumber;
		}
		set
		{
			if (m_netView == null)
			{
				m_currentWaypointNumber = value;
			}
			else
			{
				SetCurrentWayPointRPC(value);
			}
		}
	}

	GameObject[] m_exitLocations;
	NetView m_netView;

	void Start()
	{
		var triggers = FindObjectsOfType<EscapeVehicleTriggerTarget>();
		m_exitLocations = new GameObject[triggers.Length];
		for (int i = 0; i < triggers.Length; i++)
		{
			// A trigger with no exit location uses its own object.
			m_exitLocations[i] = (triggers[i].m_exitLocation != null) ? triggers[i].m_exitLocation : triggers[i].gameObject;
		}

		if(m_netView == null)
		{
			m_netView = GetComponent<NetView>();

			if (m_netView != null && m_netView.netViewID != 0
				&& DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetViewID))
			{
				Debug.LogFormat("WaypointManager: {0} - NetView = {1} - ViewID = {2}", gameObject.ToString(), m_netView.ToString(), m_netView.netViewID);
			}
		}
	}

	public void AddWaypoint(Waypoint waypoint)
	{
		if (!m_waypoints.ContainsKey(waypoint.m_waypointNumber))
		{
			m_waypoints.Add(waypoint.m_waypointNumber, new List<Waypoint>());
		}
		m_waypoints[waypoint.m_waypointNumber].Add(waypoint);
		// Adding a waypoint below the current number moves the current number back to it, even
		// after higher ones were passed.
		if (waypoint.m_waypointNumber < CurrentWaypointNumber)
		{
			CurrentWaypointNumber = waypoint.m_waypointNumber;
		}
		m_validWaypointNumbers.Add(waypoint.m_waypointNumber);
	}

	public void RemoveWaypoint(Waypoint waypoint)
	{
		List<Waypoint> wps;
		if (m_waypoints.TryGetValue(waypoint.m_waypointNumber, out wps))
		{
			wps.Remove(waypoint);
			// When the last waypoint of the current number is removed, the manager advances as if
			// that waypoint were passed.
			if (wps.Count == 0)
			{
				m_waypoints.Remove(waypoint.m_waypointNumber);
				m_validWaypointNumbers.Remove(waypoint.m_waypointNumber);
				if (CurrentWaypointNumber == waypoint.m_waypointNumber)
				{
					PassedWaypoint(waypoint);
				}
			}
		}
	}

	public void PassedWaypoint(Waypoint waypoint)
	{
		waypoint.Passed = true;
		if (waypoint.m_waypointNumber < CurrentWaypointNumber)
		{
			// should not be possible, but just to make sure...
			return;
		}

		// for multi point waypoints all multi point waypoints have to pass
		List<Waypoint> wps;
		// A multi-point waypoint holds the current number until every multi-point waypoint in that
		// group is passed; single-point ones in the group are ignored by this check.
		if(waypoint.m_multiPointWaypoint
			&& waypoint.m_waypointNumber == CurrentWaypointNumber
			&& m_waypoints.TryGetValue(CurrentWaypointNumber, out wps))
		{
			foreach(var w in wps)
			{
				if (w.m_multiPointWaypoint && !w.Passed)
				{
					return;
				}
			}
		}

		// Picks the smallest registered number above the passed one: with {1, 3, 7}, passing 3
		// gives 7. Passing the highest number leaves the current number unchanged.
		int closestWP = int.MaxValue;
		bool foundCloseWP = false;
		foreach (int wpn in m_validWaypointNumbers)
		{
			if (wpn > waypoint.m_waypointNumber && wpn < closestWP)
			{
				closestWP = wpn;
				foundCloseWP = true;
			}
		}
		if (foundCloseWP)
		{
			CurrentWaypointNumber = closestWP;
		}
	}

	public GameObject GetClosestExitPoint(GameObject referencePoint)
	{
		GameObject closestLocation = null;
		// Compares squared distances; with no exit locations it returns null.
		float shortestDist = float.MaxValue;

		foreach (GameObject exit in m_exitLocations)
		{
			float sqrDist = (exit.transform.position - referencePoint.transform.position).sqrMagnitude;
			if (sqrDist < shortestDist)
			{
				shortestDist = sqrDist;
				closestLocation = exit;
			}
		}

		return closestLocation;
	}

	void SetCurrentWayPointRPC(int currentWayPoint)
	{
		if (m_netView == null)
		{
			m_currentWaypointNumber = currentWayPoint;
		}
		else
		{
			// Applied locally first, then sent to others only in online mode.
			RPC_SetCurrentWayPoint(currentWayPoint);
			if (NetManager.NetOnlineMode)
			{
				m_netView.RPC("RPC_SetCurrentWayPoint", NetTargets.Others, currentWayPoint);
			}
		}
	}

	[PunRPC]
	public void RPC_SetCurrentWayPoint(int currentWayPoint)
	{
		// Writes only on change and bypasses the setter, so a client receiving the RPC does not
		// send it on again.
		if (CurrentWaypointNumber != currentWayPoint)
		{
			m_currentWaypointNumber = currentWayPoint;
			if (NetConfig.NetPhotonTTY) Debug.LogFormat("RPC_SetCurrentWayPoint: UPDATE : {0}  =  WayPoint = {1}", gameObject.ToString(), currentWayPoint);
		}
	}
}
