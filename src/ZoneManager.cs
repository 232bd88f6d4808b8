/*
 * Splits the walkable level outline into zones, each a closed polygon registered as an edge
 * surface, with doors where the outline was cut and search points at corners and marked spots. It
 * then answers position and distance queries over those zones. CreateZones builds them: it
 * collects cut links between nearby outline points, then walks each outline, turning onto a link
 * when that turn is wider and unobstructed. Each closed walk becomes a zone, and small or
 * overlapping zones are pruned. Asynchronous path-length requests then fill in door and point
 * distances, tracked by an in-flight counter. Awake registers the single instance and clears its
 * data; AddZone needs that initialised data, because the lists are null before ClearData runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;

public class ZoneManager : GenericDeterministicUpdateObject
{
	/// <summary>
	/// Stored into Data by ClearData; nothing in this class compares against it.
	/// </summary>
	public const int kVersionNumber = 14;

	// Debug
	public bool m_debugDraw = false;
	/// <summary>
	/// -1 means every active zone is drawn; any other value draws only the zone with that index.
	/// </summary>
	public int m_debugDrawZoneIndex = -1;
	/// <summary>
	/// Passed to the edge renderer as its bounds flag when debug drawing.
	/// </summary>
	public bool m_debugDrawBounds = false;

	/// <summary>
	/// Incremented before each path-length request in CreateZones and decremented in that request's
	/// callback, so zero means every queued distance has been stored.
	/// </summary>
	private int m_numInFlightAsyncOperations = 0;
	/// <summary>
	/// Counts the failures CreateZones logs: alcoves with no edge ahead, unplaced interesting
	/// points, and failed local distance requests. It is never reset, not even by ClearData.
	/// </summary>
	private int m_numErrors = 0;

	// The data
	private Data m_data;
	/// <summary>
	/// Holds all zone state in one value: the edge surfaces used for point-in-zone tests, and the
	/// zones that own them. A zone's index is its position in m_zones, and it stays fixed because
	/// RemoveZone never takes a zone out of the list.
	/// </summary>
	public struct Data
	{
		public int m_versionNumber;
		public LevelEdgeData m_zoneEdges;
		public List<Zone> m_zones;
	};

#region Basic
	// Singleton
	private static ZoneManager m_instance = null;
	/// <summary>
	/// Only the per-frame update is used, and only for optional debug drawing.
	/// </summary>
	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return false; } }
	public override bool DoUpdate { get { return true; } }
	public static ZoneManager Instance { get { return m_instance; } }

	/// <summary>
	/// Only the registered instance clears the static, so destroying a rejected duplicate leaves
	/// the real singleton in place.
	/// </summary>
	protected override void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Registers the boundary as a new edge surface and wraps it in a zone whose index is the
	/// current zone count, storing the boundary's edge length. The surface index and zone index
	/// come from separate counters; GetZoneForPosition takes a shortcut when they match.
	/// </summary>
	public int AddZone(ref LevelEdgeData.EdgePointList edges)
	{
		// Add the surface for checking intersections
		int surface = m_data.m_zoneEdges.AddEdgeSurface(ref edges);

		// Add the zone
		int zoneIndex = m_data.m_zones.Count;

		Zone newZone = new Zone(zoneIndex, surface, LevelEdgeData.GetEdgeLength(ref edges));
		m_data.m_zones.Add(newZone);

		return zoneIndex;
	}

	/// <summary>
	/// Disables the zone's surface so point lookups no longer find it, then calls Remove on the
	/// zone. The zone keeps its slot in the list, so other zone indices and stored door references
	/// stay valid.
	/// </summary>
	public void RemoveZone(int zoneIndex)
	{
		Zone zone = GetZone(zoneIndex);
		m_data.m_zoneEdges.SetEdgeSurfaceEnabled(zone.GetSurfaceIndex(), false);
		zone.Remove();
	}

	public int AddZoneDoor(int zoneIndex, Vector3 doorPosition)
	{
		return GetZone(zoneIndex).AddZoneDoor(doorPosition);
	}

	public int AddZonePoint(int zoneIndex, Vector3 zonePointPosition)
	{
		return GetZone(zoneIndex).AddZonePoint(zonePointPosition);
	}

	public int GetNumZones()
	{
		return m_data.m_zones.Count;
	}

	public Zone GetZone(int index)
	{
		return m_data.m_zones[index];
	}

	public int GetNumActiveZones()
	{
		return Zones(false).Count();
	}

	/// <summary>
	/// Walks the enumeration from the start on every call, so index counts only active zones and is
	/// not a zone index. Looping over every index this way costs quadratic time.
	/// </summary>
	public Zone GetActiveZone(int index)
	{
		return Zones(false).ElementAt(index);
	}

	/// <summary>
	/// Lazy: the list is read as the caller iterates, so adding zones during enumeration makes List
	/// throw.
	/// </summary>
	public IEnumerable<Zone> Zones(bool includeInactive = false)
	{
		foreach (var zone in m_data.m_zones)
		{
			if (zone.active || includeInactive)
			{
				yield return zone;
			}
		}
	}

	public LevelEdgeData GetZoneEdges()
	{
		return m_data.m_zoneEdges;
	}

	public ZonePoint GetZonePoint(ZonePoint.OtherPoint d)
	{
		return GetZone(d.m_zoneIndex).GetZonePoint(d.m_zonePointIndex);
	}

	/// <summary>
	/// Counts over active zones only, so the result can be less than the sum over all zones.
	/// </summary>
	public int GetNumZonePoints()
	{
		int num = 0;
		foreach (var zone in Zones())
		{
			num += zone.GetNumZonePoints();
		}
		return num;
	}

	public IEnumerable<ZonePoint> ZonePoints()
	{
		foreach (var zone in Zones())
		{
			foreach (var door in zone.ZonePoints())
			{
				yield return door;
			}
		}
	}

	public ZoneDoor GetZoneDoor(ZoneDoor.OtherDoor d)
	{
		return GetZone(d.m_zoneIndex).GetZoneDoor(d.m_zoneDoorIndex);
	}

	/// <summary>
	/// Counts over active zones only, matching what ZoneDoors yields.
	/// </summary>
	public int GetNumZoneDoors()
	{
		int num = 0;
		foreach (var zone in Zones())
		{
			num += zone.GetNumZoneDoors();
		}
		return num;
	}

	public IEnumerable<ZoneDoor> ZoneDoors()
	{
		foreach (var zone in Zones())
		{
			foreach (var door in zone.ZoneDoors())
			{
				yield return door;
			}
		}
	}

	/// <summary>
	/// Asks the edge data which surface contains pos, with a height tolerance of 2, and maps that
	/// surface to a zone. When zone N owns surface N, the direct check answers without a scan;
	/// otherwise it scans the active zones. Returns -1 when no surface contains the point, or when
	/// no active zone owns that surface after the direct check fails.
	/// </summary>
	public int GetZoneForPosition(Vector3 pos)
	{
		// Which surface is this point
		int surface = m_data.m_zoneEdges.PointInWorld(pos, 2.0f);
		if (surface != -1)
		{
			// Is it the first one (optimization)
			if (surface < GetNumZones() && GetZone(surface).GetSurfaceIndex() == surface)
			{
				return surface;
			}

			// Which zone does this correspond to
			foreach (var zone in Zones())
			{
				if (zone.GetSurfaceIndex() == surface)
				{
					return zone.GetZoneIndex();
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Picks a surface index for a point that may lie off every surface. Surfaces within maxXZDelta
	/// are gathered first. If none is near, the single nearest surface within fallbackXZDelta is
	/// used. Returns -1 only when nothing lies within fallbackXZDelta.
	/// </summary>
	public int GetClosestZone(Vector3 pos, float maxXZDelta = 2.0f, float fallbackXZDelta = 10.0f)
	{
		// Get the closest zone
		int zoneIndex = -1;

		// Look for all zones that have this surface
		int[] possibleSurfaces = new int[m_data.m_zoneEdges.data.m_edgeSurfaces.Length];
		int numPossibleSurfaces = 0;

		bool beenInSurface = false;
		m_data.m_zoneEdges.ForAllSurfaces(pos, maxXZDelta, 2.0f,
		(ref LevelEdgeData.WorldData worldRet, int surfaceIndex, float xzDistSq, object userData) =>
		{
			// Inside means zero horizontal distance plus a passing containment test with a height
			// tolerance of 2.
			bool inSurface = xzDistSq == 0.0f && LevelEdgeData.PointInSurface(pos, 2.0f, ref m_data.m_zoneEdges.data.m_edgeSurfaces[surfaceIndex]);
			// The first containing surface discards the near misses gathered before it. Example:
			// near A, near B, inside C, inside D leaves only C and D.
			if (inSurface && !beenInSurface)
			{
				beenInSurface = true;
				numPossibleSurfaces = 0;
			}
			if (inSurface || !beenInSurface)
			{
				possibleSurfaces[numPossibleSurfaces++] = surfaceIndex;
			}
		}, null);

		// Example: surfaces at squared horizontal distances 16 and 9, both within 10 units, leave
		// only the second.
		if (numPossibleSurfaces == 0)
		{
			float bestDistSq = float.MaxValue;
			m_data.m_zoneEdges.ForAllSurfaces(pos, fallbackXZDelta, 2.0f,
			(ref LevelEdgeData.WorldData worldRet, int surfaceIndex, float xzDistSq, object userData) =>
			{
				if (xzDistSq < bestDistSq)
				{
					bestDistSq = xzDistSq;
					possibleSurfaces[0] = surfaceIndex;
					numPossibleSurfaces = 1;
				}
			}, null);
		}

		// Inside several surfaces, the first containing one wins without ranking; several outside
		// candidates are ranked by distance to their closest edge point.
		if (numPossibleSurfaces == 1 || beenInSurface)
		{
			zoneIndex = possibleSurfaces[0];
		}
		else if (numPossibleSurfaces > 1)
		{
			float shortestDistSq = float.MaxValue;
			for (int i = 0; i < numPossibleSurfaces; ++i)
			{
				Vector3 closest = LevelEdgeData.ClosestPointOnSurfaceEdge(pos, ref m_data.m_zoneEdges.data.m_edgeSurfaces[possibleSurfaces[i]]);
				float distSq = (closest - pos).sqrMagnitude;
				if (distSq < shortestDistSq)
				{
					shortestDistSq = distSq;
					zoneIndex = possibleSurfaces[i];
				}
			}
		}

		return zoneIndex;
	}

	/// <summary>
	/// Compares active doors by squared distance, with the height difference weighted tenfold.
	/// Example: a door 5 away at the same height scores 25, while one 1 away but 1 unit up scores 1
	/// + 100 = 101, so the first wins. Returns null when there are no active doors.
	/// </summary>
	public ZoneDoor GetClosestZoneDoor(Vector3 pos)
	{
		ZoneDoor closestZonedoor = null;

		Vector2 xz = new Vector2(pos.x, pos.z);

		float closestSqDist = float.MaxValue;
		foreach (var zoneDoor in ZoneDoors())
		{
			Vector3 doorPos = zoneDoor.GetZoneDoorPosition();
			Vector2 doorXZ = new Vector2(doorPos.x, doorPos.z);
			float xzDistSq = (doorXZ - xz).sqrMagnitude;

			float yDelta = (doorPos.y - pos.y) * 10.0f;
			float yDeltaSq = yDelta * yDelta;

			// Height is MORE important
			float distSq = xzDistSq + yDeltaSq;
			if (distSq < closestSqDist)
			{
				closestZonedoor = zoneDoor;
				closestSqDist = distSq;
			}
		}

		return closestZonedoor;
	}
	/// <summary>
	/// Estimates travel distance through zone doors; missing hints are resolved with
	/// GetZoneForPosition, then GetClosestZone. In the same zone it is the straight line. Otherwise
	/// each door pair with stored global info scores from-to-door plus door-to-door plus
	/// door-to-target, e.g. 3 + 20 + 4 = 27, and the minimum wins. Returns float.MaxValue when a
	/// zone is unknown, either zone has no doors, or no pair has info.
	/// </summary>
	public float GetApproximateDistance(Vector3 from, Vector3 to, int fromZoneHint = -1, int toZoneHint = -1)
	{
		// Get the zone for these positions
		if (fromZoneHint == -1)
		{
			// Use a guess if we couldn't get it directly
			fromZoneHint = GetZoneForPosition(from);
			if (fromZoneHint == -1)
			{
				fromZoneHint = GetClosestZone(from);
			}
		}
		if (toZoneHint == -1)
		{
			// Use a guess if we couldn't get it directly
			toZoneHint = GetZoneForPosition(to);
			if (toZoneHint == -1)
			{
				toZoneHint = GetClosestZone(to);
			}
		}

		// From A to B
		if (fromZoneHint != -1 && toZoneHint != -1)
		{
			if (fromZoneHint == toZoneHint)
			{
				return Vector3.Distance(from, to);
			}
			else
			{
				Zone fromZone = GetZone(fromZoneHint);
				Zone toZone = GetZone(toZoneHint);

				int fromNumDoors = fromZone.GetNumZoneDoors();
				int toNumDoors = toZone.GetNumZoneDoors();

				if (fromNumDoors > 0 && toNumDoors > 0)
				{
					// Doors need to be converted to zone,doorindex
					float shortestDist = float.MaxValue;

					// Straight distances are computed once per door and indexed by door index,
					// which requires GetZoneDoorIndex to match the index GetZoneDoor takes.
					float[] fromToDoorDist = new float[fromNumDoors];
					float[] toToDoorDist = new float[toNumDoors];

					for (int fromDoor = 0; fromDoor < fromNumDoors; ++fromDoor)
					{
						fromToDoorDist[fromDoor] = Vector3.Distance(from, fromZone.GetZoneDoor(fromDoor).GetZoneDoorPosition());
					}
					for (int toDoor = 0; toDoor < toNumDoors; ++toDoor)
					{
						toToDoorDist[toDoor] = Vector3.Distance(to, toZone.GetZoneDoor(toDoor).GetZoneDoorPosition());
					}

					foreach (var fromZoneDoor in fromZone.ZoneDoors())
					{
						foreach (var toZoneDoor in toZone.ZoneDoors())
						{
							ZoneDoor.OtherDoor ourDoor;

							// A false result skips the pair, so it never contributes to the
							// minimum.
							if (fromZoneDoor.GetGlobalDoorInfo(toZoneDoor, out ourDoor))
							{
								float dist = fromToDoorDist[fromZoneDoor.GetZoneDoorIndex()] + toToDoorDist[toZoneDoor.GetZoneDoorIndex()] + ourDoor.m_distance;
								if (dist < shortestDist)
								{
									shortestDist = dist;
								}
							}
						}
					}

					return shortestDist;
				}
			}
		}

		return float.MaxValue;
	}

	/// <summary>
	/// Replaces the lists with fresh empty ones; the error and in-flight counters are left
	/// untouched.
	/// </summary>
	public void ClearData()
	{
		m_data.m_versionNumber = kVersionNumber;
		m_data.m_zoneEdges = new LevelEdgeData();
		m_data.m_zones = new List<Zone>();
	}

	public int numInFlightAsyncOperations
	{
		get { return m_numInFlightAsyncOperations; }
	}
	public int numErrors
	{
		get { return m_numErrors; }
	}
	/// <summary>
	/// Builds zones from the level's edge surfaces in stages, and does nothing when there are none.
	/// Zones are appended to any already present. Distance results may arrive after this returns;
	/// numInFlightAsyncOperations reaching zero marks them all stored.
	/// </summary>
	public void CreateZones(LevelEdges levelEdges)
	{
		if (levelEdges.levelEdgeData.HasEdgeSurfaces())
		{
			// These are the walls
			// Add directly behind a door (a corner of the wall)
			var shadowVolumes = ShadowVolume.Alcoves();

			List<Vector3> interestingPoints = new List<Vector3>();
			List<int> interestingPointsAdded = new List<int>();
			{
				// Each alcove probes 2 units forward from its floor within a height band of 1. The
				// hit is nudged 0.01 along the struck edge's normal so it lands just off the wall.
				// That normal is the segment's when the hit lies between two points, and the
				// point's otherwise.
				foreach (var shadowVolume in shadowVolumes)
				{
					var pos = shadowVolume.FloorPosition;

					LevelEdgeData.SurfaceLineIntersectionData data;
					if (levelEdges.levelEdgeData.FirstLineIntersection(pos, pos + shadowVolume.Forward * 2.0f, 1.0f, out data))
					{
						Vector3 norm = data.intersection.nextIndex != -1 ? LevelEdgeData.GetNormal(ref levelEdges.levelEdgeData.data.m_edgeSurfaces[data.surfaceIndex], data.intersection.prevIndex, data.intersection.nextIndex) : LevelEdgeData.GetNormal(ref levelEdges.levelEdgeData.data.m_edgeSurfaces[data.surfaceIndex], data.intersection.prevIndex);
						interestingPoints.Add(data.intersection.posXYZ + norm * 0.01f);
					}
					else
					{
						Debug.LogError("No nav mesh in front of shadow volume [click me]", shadowVolume);
						m_numErrors += 1;
					}
				}
			}

			// Walk along all nodes in the level edge data
			HashSet<LevelEdgeNode> allNodes = new HashSet<LevelEdgeNode>(new LevelEdgeNodeEqualityComparer());

			List<KeyValuePair<LevelEdges.GetClosestPointReturn, LevelEdges.GetClosestPointReturn>> cuts = new List<KeyValuePair<LevelEdges.GetClosestPointReturn, LevelEdges.GetClosestPointReturn>>();

			// Every point of each surface that is not a hole becomes a node. Each point is also
			// paired with the point GetClosestPoint reports, when there is one, as a candidate
			// cut.
			levelEdges.levelEdgeData.ForAllSurfaces((ref LevelEdgeData.WorldData worldRet, int surfaceIndex, float xzDistSq, object userData) =>
				{
					if (!LevelEdgeData.IsHole(ref worldRet.m_edgeSurfaces[surfaceIndex], 30.0f))
					{
						int num = worldRet.m_edgeSurfaces[surfaceIndex].m_points.Length;
						for (int point = 0; point < num; ++point)
						{
							Vector3 pos = worldRet.m_edgeSurfaces[surfaceIndex].m_points[point].m_position;

							allNodes.Add(new LevelEdgeNode() { m_surfaceIndex = surfaceIndex, m_pointIndex = point, m_position = pos });

							// See if there's another placed horizontal which we are close to
							var link = levelEdges.GetClosestPoint(surfaceIndex, point, 2.5f, 10.0f, 1.0f, false, true);
							if (link != null)
							{
								cuts.Add(new KeyValuePair<LevelEdges.GetClosestPointReturn, LevelEdges.GetClosestPointReturn>(new LevelEdges.GetClosestPointReturn
								{
									m_surfaceIndex = surfaceIndex,
									m_pointIndex = point,
									m_position = pos,
									m_distanceSq = 0.0f,
									m_connectedDistance = 0.0f,
								}, link.Value));
							}
						}
					}

					return;
				}, null);

			// Each node keeps at most one partner. For both ends of a cut, the reference is the
			// edge arriving from the node's left neighbour. A new partner replaces the stored one
			// only when its direction has the larger ClockwiseAngle, so the widest turn wins and
			// ties keep the earlier partner.
			Dictionary<LevelEdgeNode, LevelEdgeNode> fromTo = new Dictionary<LevelEdgeNode, LevelEdgeNode>(new LevelEdgeNodeEqualityComparer());

			foreach (var cut in cuts)
			{
				// 'from' has to be to the right of 'to'
				var from = new LevelEdgeNode()
				{
					m_surfaceIndex = cut.Key.m_surfaceIndex,
					m_pointIndex = cut.Key.m_pointIndex,
					m_position = cut.Key.m_position,
				};

				var to = new LevelEdgeNode()
				{
					m_surfaceIndex = cut.Value.m_surfaceIndex,
					m_pointIndex = cut.Value.m_pointIndex,
					m_position = cut.Value.m_position
				};

				Vector3 behindFrom = levelEdges.levelEdgeData.GetPosition(from.m_surfaceIndex, levelEdges.levelEdgeData.GetLeft(from.m_surfaceIndex, from.m_pointIndex));
				Vector3 behindTo = levelEdges.levelEdgeData.GetPosition(to.m_surfaceIndex, levelEdges.levelEdgeData.GetLeft(to.m_surfaceIndex, to.m_pointIndex));

				LevelEdgeNode link;
				if (!fromTo.TryGetValue(from, out link) ||
					ClockwiseAngleDifference((from.m_position - behindFrom).normalized, (to.m_position - from.m_position).normalized, (link.m_position - from.m_position).normalized) > 0.0f)
				{
					fromTo[from] = to;
				}

				if (!fromTo.TryGetValue(to, out link) ||
					ClockwiseAngleDifference((to.m_position - behindTo).normalized, (from.m_position - to.m_position).normalized, (link.m_position - to.m_position).normalized) > 0.0f)
				{
					fromTo[to] = from;
				}
			}

			// Now we try to find a closed loop with the points
			HashSet<LevelEdgeNode> allNodesCopy = new HashSet<LevelEdgeNode>(allNodes, new LevelEdgeNodeEqualityComparer());

			// Which zone each edge (pair of consecutive nodes) has been given to
			var zonePointsAdded = new Dictionary<LevelEdgeNode, Dictionary<LevelEdgeNode, int>>(new LevelEdgeNodeEqualityComparer());

			int numInterestingPoints = interestingPoints.Count;

			while (allNodesCopy.Count > 0)
			{
				LevelEdgeData.EdgePointList list = new LevelEdgeData.EdgePointList();
				
				HashSet<LevelEdgeNode> unlinkedNodes = new HashSet<LevelEdgeNode>(new LevelEdgeNodeEqualityComparer());

				List<LevelEdgeNode> unlinkedPoints = new List<LevelEdgeNode>();
				{
					LevelEdgeData.EdgePoint epInit = new LevelEdgeData.EdgePoint();
					list.m_points = new[] { epInit };
				}
				
				// Each pass walks rightward from an arbitrary remaining node, building list
				// (positions) and unlinkedPoints (nodes) in step, so index i in one matches index
				// i in the other.
				LevelEdgeNode first = allNodesCopy.First();
				LevelEdgeNode cur = first;

				unlinkedNodes.Add(cur);
				unlinkedPoints.Add(cur);
				list.m_points[0].m_position = cur.m_position;

				List<Vector3> cutPoints = new List<Vector3>();

				while (true)
				{
					// Find the next point for this boundary
					int curRightPoint = levelEdges.levelEdgeData.GetRight(cur.m_surfaceIndex, cur.m_pointIndex);
					Vector3 curRightPos = levelEdges.levelEdgeData.GetPosition(cur.m_surfaceIndex, curRightPoint);

					LevelEdgeNode nextNode = new LevelEdgeNode() {m_surfaceIndex = cur.m_surfaceIndex, m_pointIndex = curRightPoint, m_position = curRightPos};

					// If this node is linked by another one, we may be able to go to that
					LevelEdgeNode link;
					if (fromTo.TryGetValue(cur, out link))
					{
						// We need to find out if we can do this line without any collision with the geometry

						if (list.m_points.Length == 1)
						{
							// We're moving from this to link (we will not go right) so we can never return to 'first'
							allNodesCopy.Remove(first);
							// No zone comes from this pass; the next pass starts from another
							// remaining node.
							break;
						}
						Vector3 a = list.m_points[list.m_points.Length - 2].m_position;
						Vector3 b = cur.m_position;
						Vector3 c = link.m_position;
						Vector3 e = nextNode.m_position;

						// The link is taken only when it turns further from the incoming edge a->b
						// than the ordinary next edge b->e. The step cur->link must also not cross
						// the boundary built so far, tested in XZ within 1 unit of cur's height
						// with cur itself excluded.
						if (ClockwiseAngleDifference((b - a).normalized, (c - b).normalized, (e - b).normalized) > 0.0f)
						{
							LevelEdgeData.LineIntersectionData intersectData;
							if (!LevelEdgeData.FirstLineIntersectionExcludingPoint(	new Vector2(cur.m_position.x, cur.m_position.z), new Vector2(link.m_position.x, link.m_position.z),
																					cur.m_position.y - 1.0f, cur.m_position.y + 1.0f,
																					cur.m_position, ref list, out intersectData))
							{
								nextNode = link;

								// This is a cut point - we need to place doors at the half way point
								// so we know where to think we can go
								cutPoints.Add((nextNode.m_position + cur.m_position) / 2.0f);
							}
						}
					}

					// Keep going until we insert this point in twice (ignore the first so we will eventually get back to it)
					if (unlinkedNodes.Contains(nextNode))
					{
						// Ignore the very small polygons
						int num = list.m_points.Length;
						// The walk stops at the first repeated node, which need not be the start.
						// Fewer than 3 points, or a hole winding, produces no zone.
						if (num >= 3)
						{
							if (!LevelEdgeData.IsHole(ref list))
							{
								// The zone is registered before the keep test so doors can be
								// attached and counted; a rejected zone is then removed but keeps
								// its index.
								int zoneIndex = AddZone(ref list);

								// Doors go at the cut points
								foreach (var cutPoint in cutPoints)
								{
									// Doors and search points snap to the nearest A* graph
									// position when a node is found, else they use the raw
									// position.
									var nearest = AstarPath.active.GetNearest(cutPoint);
									if (nearest.node != null)
									{
										AddZoneDoor(zoneIndex, nearest.clampedPosition);
									}
									else
									{
										AddZoneDoor(zoneIndex, cutPoint);
									}
								}

								// Search points at the corners of this zone
								List<Vector3> searchPoints = new List<Vector3>();
								// Boundary corners need at least 45 degrees of deviation. Hole
								// corners below use 20 degrees and must lie inside this zone's
								// outline within a height of 1.
								for (int cornerIndex = 0; cornerIndex < num; ++cornerIndex)
								{
									ValidateAddSearchPoint(levelEdges.levelEdgeData, ref list, cornerIndex, 45.0f, 3.0f, 1.0f, ref searchPoints);
								}

								// And at the corners of any holes inside it
								levelEdges.levelEdgeData.ForAllSurfaces((ref LevelEdgeData.WorldData worldRet, int surfaceIndex, float xzDistSq, object userData) =>
									{
										if (LevelEdgeData.IsHole(ref worldRet.m_edgeSurfaces[surfaceIndex], 30.0f))
										{
											int numHolePoints = worldRet.m_edgeSurfaces[surfaceIndex].m_points.Length;
											for (int holePoint = 0; holePoint < numHolePoints; ++holePoint)
											{
												Vector3 holePos = worldRet.m_edgeSurfaces[surfaceIndex].m_points[holePoint].m_position;
												if (LevelEdgeData.PointInSurface(holePos, 1.0f, ref list))
												{
													ValidateAddSearchPoint(levelEdges.levelEdgeData, ref worldRet.m_edgeSurfaces[surfaceIndex], holePoint, 20.0f, 3.0f, 1.0f, ref searchPoints);
												}
											}
										}
									}, null);

								// And at the interesting points inside it
								for (int i = 0; i < numInterestingPoints; ++i)
								{
									if (LevelEdgeData.PointInSurface(interestingPoints[i], 1.0f, ref list))
									{
										searchPoints.Add(interestingPoints[i]);
										// Marks the point as housed even if this zone is removed
										// later.
										interestingPointsAdded.Add(i);
									}
								}

								// Merge search points which are close and can see each other
								bool merged = false;
								// Each pass merges one pair within 3 units (squared 9) that has an
								// unobstructed line, placing the result at their midpoint, then
								// restarts. The count drops every pass, so the loop ends. Example:
								// points at x=0, 2 and 4 merge 0 and 2 into 1, then 1 and 4 into
								// 2.5.
								do
								{
									merged = false;
									int numSearchPoints = searchPoints.Count;
									for (int pointA = 0; pointA < numSearchPoints && !merged; ++pointA)
									{
										for (int pointB = 0; pointB < numSearchPoints && !merged; ++pointB)
										{
											if (pointA != pointB && (searchPoints[pointB] - searchPoints[pointA]).sqrMagnitude <= 9.0f)
											{
												LevelEdgeData.SurfaceLineIntersectionData mergeIntersect;
												if (!levelEdges.levelEdgeData.FirstLineIntersection(searchPoints[pointA], searchPoints[pointB], 1.0f, out mergeIntersect))
												{
													searchPoints[pointA] = (searchPoints[pointA] + searchPoints[pointB]) / 2.0f;
													searchPoints.RemoveAt(pointB);
													merged = true;
												}
											}
										}
									}
								} while (merged);

								foreach (var searchPoint in searchPoints)
								{
									var nearest = AstarPath.active.GetNearest(searchPoint);
									if (nearest.node != null)
									{
										AddZonePoint(zoneIndex, nearest.clampedPosition);
									}
									else
									{
										AddZonePoint(zoneIndex, searchPoint);
									}
								}

								// Only keep zones which are big enough, dead ends or hold an interesting point
								float edgeLength = LevelEdgeData.GetEdgeLength(ref list);
								// Example: a 6-unit outline with two doors and no interesting
								// point is removed, while the same outline with exactly one door
								// is kept.
								bool keepZone = edgeLength >= 10.0f;
								if (!keepZone && GetZone(zoneIndex).GetNumZoneDoors() == 1)
								{
									keepZone = true;
								}
								if (!keepZone)
								{
									for (int i = 0; i < numInterestingPoints; ++i)
									{
										if (LevelEdgeData.PointInSurface(interestingPoints[i], 1.0f, ref list))
										{
											keepZone = true;
											break;
										}
									}
								}

								if (keepZone)
								{
									// Find the zones which already share an edge with this one
									HashSet<int> overlappingZones = new HashSet<int>();
									// Records ownership of each directed boundary edge, from point
									// i to i+1 with wrap-around. An edge an earlier zone already
									// owns marks that zone as overlapping; unclaimed edges are
									// assigned to this zone.
									for (int edge = 0; edge < num; ++edge)
									{
										int nextEdge = (edge + 1) % num;
										Dictionary<LevelEdgeNode, int> edgeZones;
										if (zonePointsAdded.TryGetValue(unlinkedPoints[edge], out edgeZones))
										{
											int otherZone;
											if (edgeZones.TryGetValue(unlinkedPoints[nextEdge], out otherZone))
											{
												overlappingZones.Add(otherZone);
											}
											else
											{
												edgeZones.Add(unlinkedPoints[nextEdge], zoneIndex);
											}
										}
										else
										{
											edgeZones = new Dictionary<LevelEdgeNode, int>(new LevelEdgeNodeEqualityComparer());
											zonePointsAdded.Add(unlinkedPoints[edge], edgeZones);
											edgeZones.Add(unlinkedPoints[nextEdge], zoneIndex);
										}
									}

									// The longest outline survives. On a tie the new zone wins,
									// since only a strictly longer other zone replaces it. Losing
									// zones are removed but keep their edge records.
									if (overlappingZones.Count > 0)
									{
										// Keep only the largest of the overlapping zones
										int largestZone = zoneIndex;
										float largestLength = edgeLength;
										foreach (int other in overlappingZones)
										{
											float otherLength = GetZone(other).GetEdgeLength();
											if (otherLength > largestLength)
											{
												largestZone = other;
												largestLength = otherLength;
											}
										}

										if (largestZone == zoneIndex)
										{
											foreach (int other in overlappingZones)
											{
												RemoveZone(other);
											}
										}
										else
										{
											RemoveZone(zoneIndex);
										}
									}
								}
								else
								{
									RemoveZone(zoneIndex);
								}
							}
						}

						// Remove all the unlinked nodes
						foreach (var ul in unlinkedNodes)
						{
							// Visited nodes stop being start candidates, though later walks may
							// still pass through them.
							allNodesCopy.Remove(ul);
						}
						break;
					}
					else
					{
						cur = nextNode;
						unlinkedNodes.Add(cur);
						unlinkedPoints.Add(cur);

						{
							// Add a new point in the array
							int sz = list.m_points.Length;
							Array.Resize(ref list.m_points, sz + 1);
							list.m_points[sz].m_position = cur.m_position;
						}
					}
				}
			}

			// Error if we didn't add each point to a zone
			for (int i = 0; i < numInterestingPoints; i++)
			{
				// An index can appear several times in the list; only its absence counts as a
				// failure.
				if (!interestingPointsAdded.Contains(i))
				{
					Debug.LogError("Failed to find a home for interesting point at " + interestingPoints[i]);
					m_numErrors += 1;
				}
			}

			// Now we have all the zones we calc the distances between the doors within each zone
			foreach (var zone in Zones())
			{
				// Each callback captures these per-iteration locals rather than the loop
				// variables.
				Zone localZone = zone;
				int numZoneDoors = zone.GetNumZoneDoors();
				if (numZoneDoors > 1)
				{
					foreach (var zoneDoor in zone.ZoneDoors())
					{
						ZoneDoor localZoneDoor = zoneDoor;
						// Each request increments the counter, and its callback decrements it on
						// both the success path and the fallback path.
						m_numInFlightAsyncOperations += 1;
						Helpers.ProcessClosestObjectsByPathLength<ZoneDoor>(localZoneDoor.GetZoneDoorPosition(),
							localZone.ZoneDoors().Where(d => d != localZoneDoor).ToArray(),
							d => d.GetZoneDoorPosition(),
							false,
							d => true,
							(List<Helpers.ProcessObject<ZoneDoor>> doors) =>
							{
								// Anything other than exactly one result per other door counts as
								// failure. Every other door then gets float.MaxValue with an empty
								// path.
								if (doors != null && doors.Count == numZoneDoors - 1)
								{
									localZoneDoor.SetDistanceToLocalDoors(doors);
								}
								else
								{
									// Fall back to unknown distances
									var unknownDoors = new List<Helpers.ProcessObject<ZoneDoor>>(numZoneDoors - 1);
									foreach (var otherDoor in localZone.ZoneDoors().Where(d => d != localZoneDoor))
									{
										unknownDoors.Add(new Helpers.ProcessObject<ZoneDoor>(otherDoor, float.MaxValue, new List<Vector3>()));
									}
									localZoneDoor.SetDistanceToLocalDoors(unknownDoors);
									Debug.LogError("Failed to get distance between local zone doors in zone " + localZone.GetZoneIndex());
									m_numErrors += 1;
								}
								m_numInFlightAsyncOperations -= 1;
							});
					}
				}
				else if (numZoneDoors == 1)
				{
					// A lone door has no local partners, so it is given null.
					zone.GetZoneDoor(0).SetDistanceToLocalDoors(null);
				}
			}

			// Once we've done all the local ones we can do the global ones
			int totalZoneDoors = GetNumZoneDoors();
			if (totalZoneDoors > 0)
			{
				foreach (var zone in Zones())
				{
					foreach (var zoneDoor in zone.ZoneDoors())
					{
						ZoneDoor localZoneDoor = zoneDoor;
						m_numInFlightAsyncOperations += 1;
						// Each active door requests path lengths to every active door in other
						// zones. The result is stored as given, with no count check.
						Helpers.ProcessClosestObjectsByPathLength<ZoneDoor>(localZoneDoor.GetZoneDoorPosition(),
							ZoneDoors().Where(d => d.GetZoneIndex() != localZoneDoor.GetZoneIndex()).ToArray(),
							d => d.GetZoneDoorPosition(),
							true,
							d => true,
							(List<Helpers.ProcessObject<ZoneDoor>> doors) =>
							{
								localZoneDoor.SetDistanceToGlobalDoors(doors);
								m_numInFlightAsyncOperations -= 1;
							});
					}
				}
			}

			// And the distances between the points within each zone
			foreach (var zone in Zones())
			{
				Zone localZone = zone;
				int numZonePoints = zone.GetNumZonePoints();
				// Same scheme as the local door distances, applied to search points.
				if (numZonePoints > 1)
				{
					foreach (var zonePoint in zone.ZonePoints())
					{
						ZonePoint localZonePoint = zonePoint;
						m_numInFlightAsyncOperations += 1;
						Helpers.ProcessClosestObjectsByPathLength<ZonePoint>(localZonePoint.GetZonePointPosition(),
							localZone.ZonePoints().Where(d => d != localZonePoint).ToArray(),
							d => d.GetZonePointPosition(),
							false,
							d => true,
							(List<Helpers.ProcessObject<ZonePoint>> points) =>
							{
								if (points != null && points.Count == numZonePoints - 1)
								{
									localZonePoint.SetDistanceToLocalPoints(points);
								}
								else
								{
									// Fall back to unknown distances
									var unknownPoints = new List<Helpers.ProcessObject<ZonePoint>>(numZonePoints - 1);
									foreach (var otherPoint in localZone.ZonePoints().Where(d => d != localZonePoint))
									{
										unknownPoints.Add(new Helpers.ProcessObject<ZonePoint>(otherPoint, float.MaxValue, new List<Vector3>()));
									}
									localZonePoint.SetDistanceToLocalPoints(unknownPoints);
									Debug.LogError("Failed to get distance between local zone points in zone " + localZone.GetZoneIndex());
									m_numErrors += 1;
								}
								m_numInFlightAsyncOperations -= 1;
							});
					}
				}
				else if (numZonePoints == 1)
				{
					// A lone search point has no partners, so it is given null.
					zone.GetZonePoint(0).SetDistanceToLocalPoints(null);
				}
			}
		}
	}

	/// <summary>
	/// Adds a search point for a corner whose deviation angle is at least minAngle. The point sits
	/// moveInDistance along the corner normal. If another edge lies within twice that distance
	/// (height band yDelta, corner excluded), it sits midway to that edge instead. Example:
	/// moveInDistance 3 probes 6 units, and a hit at 4 gives a point 2 units in.
	/// </summary>
	private static void ValidateAddSearchPoint(LevelEdgeData globalLevelEdgeData, ref LevelEdgeData.EdgePointList list, int nodeIndex, float minAngle, float moveInDistance, float yDelta, ref List<Vector3> outList)
	{
		if (LevelEdgeData.GetDeviationAngleDegrees(ref list, nodeIndex) >= minAngle)
		{
			// This is a corner
			Vector3 pos = LevelEdgeData.GetPosition(ref list, nodeIndex);
			Vector3 norm = LevelEdgeData.GetNormal(ref list, nodeIndex);

			Vector3 cameraPos = pos + norm * moveInDistance;
			Vector3 endPos = pos + norm * (moveInDistance * 2.0f);
			
			// Check against other edges in the world
			LevelEdgeData.SurfaceLineIntersectionData intersectData;
			if (globalLevelEdgeData.FirstLineIntersectionExcludingPoint(pos, endPos, yDelta, pos, out intersectData))
			{
				// There's another edge close to this one, we want to look between the two
				outList.Add((pos + intersectData.intersection.posXYZ) / 2.0f);
			}
			else
			{
				outList.Add(cameraPos);
			}
		}
	}

	/// <summary>
	/// Returns the angle, in radians from 0 up to 2*PI, that testDir makes in XZ measured from the
	/// reversed reference direction; the back-side test picks the half. With reference +X: -X gives
	/// 0, +Z gives PI/2, +X gives PI, -Z gives 3*PI/2. testDir should be unit length for Acos.
	/// </summary>
	private float ClockwiseAngle(Vector3 referenceDir, Vector3 testDir)
	{
		Vector2 normal = new Vector2(-referenceDir.x, -referenceDir.z).normalized;
		Vector2 backNormal = (new Vector2(referenceDir.z, -referenceDir.x)).normalized;

		Vector2 usedDir = (new Vector2(testDir.x, testDir.z));

		float dotVal = Vector2.Dot(normal,usedDir);
		float backDotVal = Vector2.Dot(backNormal, usedDir);

		if (backDotVal <= 0.0f)
		{
			// We're on the front 180
			return Mathf.Acos(dotVal);
		}
		else
		{
			// We're the back side
			return Mathf.PI + (Mathf.PI - Mathf.Acos(dotVal));
		}
	}
	/// <summary>
	/// Positive when a lies at a larger angle than b from the reversed reference, meaning a is the
	/// wider turn.
	/// </summary>
	private float ClockwiseAngleDifference(Vector3 referenceDir, Vector3 a, Vector3 b)
	{
		return ClockwiseAngle(referenceDir, a) - ClockwiseAngle(referenceDir, b);
	}

	/// <summary>
	/// A duplicate logs and returns before registering or clearing, so its own data stays unset.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		if (m_instance != null)
		{
			Debug.LogError("More than one ZoneManager instance has been created, it expects to be a singleton.", this);
			return;
		}
		m_instance = this;

		m_debugDraw = false;
		m_debugDrawBounds = false;
		m_debugDrawZoneIndex = -1;
		ClearData();
	}

	private Color InitialColour()
	{
		return new Color(0.2f, 0.0f, 0.0f);
	}

	/// <summary>
	/// Steps the colour like an odometer: blue rises by 0.1 until it reaches 1, then resets while
	/// green steps, and then red. Red wraps back to 0.2.
	/// </summary>
	private void NextColour(ref Color colour)
	{
		if (colour.b < 1.0f)
		{
			colour.b += 0.1f;
		}
		else
		{
			colour.b = InitialColour().b;
			if (colour.g < 1.0f)
			{
				colour.g += 0.1f;
			}
			else
			{
				colour.g = InitialColour().g;
				if (colour.r < 1.0f)
				{
					colour.r += 0.1f;
				}
				else
				{
					colour.r = InitialColour().r;
				}
			}
		}
	}

	/// <summary>
	/// Draws every frame, without height filtering, while m_debugDraw is set.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();

		if (m_debugDraw)
		{
			DebugDraw(m_debugDrawZoneIndex, false, float.MaxValue, 0.0f);
		}
	}
	
	/// <summary>
	/// Draws every active zone, or only the one matching zoneIndex unless that is -1, with each
	/// outline in the next colour. Search points are drawn as cyan crosses and doors as yellow
	/// ones.
	/// </summary>
	public void DebugDraw(int zoneIndex, bool inScene, float maxYDelta, float referenceY)
	{
		Color colour = InitialColour();
		foreach (var zone in Zones())
		{
			if (zoneIndex != -1 && zone.GetZoneIndex() != zoneIndex)
			{
				continue;
			}

			// Zone edges
			m_data.m_zoneEdges.DebugRender(m_debugDrawBounds, true, false, zone.GetZoneIndex(), float.MaxValue, colour, Color.red, inScene, maxYDelta, referenceY);
			NextColour(ref colour);

			foreach (var door in zone.ZonePoints())
			{
				DebugHelpers.DebugDrawCross(door.GetZonePointPosition(), Color.cyan, 0.5f, inScene, maxYDelta, referenceY);
			}

			foreach (var door in zone.ZoneDoors())
			{
				DebugHelpers.DebugDrawCross(door.GetZoneDoorPosition(), Color.yellow, 0.5f, inScene, maxYDelta, referenceY);
			}
		}
	}

	/// <summary>
	/// Nodes are equal when their surface and point indices match, with position ignored. The hash,
	/// the product of the two indices, is consistent with that.
	/// </summary>
	class LevelEdgeNodeEqualityComparer : IEqualityComparer<LevelEdgeNode>
	{
		public LevelEdgeNodeEqualityComparer() {}
		public bool Equals(LevelEdgeNode a, LevelEdgeNode b)
		{
			return a.m_surfaceIndex == b.m_surfaceIndex && a.m_pointIndex == b.m_pointIndex;
		}

		public int GetHashCode(LevelEdgeNode a)
		{ 
			return a.m_surfaceIndex * a.m_pointIndex;
		}
	}
	/// <summary>
	/// A point on an edge surface, identified by its surface and point index, with its position
	/// carried along for geometry.
	/// </summary>
	private struct LevelEdgeNode
	{
		public int m_surfaceIndex;
		public int m_pointIndex;
		public Vector3 m_position;
	}

	/// <summary>
	/// Gets or sets the whole Data value at once; the version number is not checked here.
	/// </summary>
	public Data data { get { return m_data; } set { m_data = value; } }
#endregion
}
