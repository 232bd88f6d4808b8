/*
 * Stores level edges as closed loops of 3D points, called surfaces, with a padded bounding box and
 * an active flag per surface, and answers geometric queries about them. The static methods do the
 * work on a single EdgePointList or on a WorldData. The instance methods keep one WorldData, built
 * with AddEdgeSurface and UpdateEdgeSurface, and pass it to those static methods. World-level
 * queries use ForAllSurfaces to pick surfaces by bounding box and run a per-surface delegate on
 * each one. The delegate records the nearest hit in a per-thread scratch object that is reused
 * across calls. Tests for crossings and containment work in the XZ plane. Height only filters
 * hits, through a Y band.
 */
using System;
using UnityEngine;

public partial class LevelEdgeData
{
	/// <summary>
	/// A single vertex of an edge loop.
	/// </summary>
	public struct EdgePoint {
		public Vector3 m_position;
	}

	/// <summary>
	/// A closed loop of vertices: the last point connects back to the first, and every neighbour
	/// lookup below wraps around.
	/// </summary>
	public struct EdgePointList {
		public EdgePoint[] m_points;
	}

	public static Vector3 GetPosition(ref EdgePointList list, int index)
	{
		return list.m_points [index].m_position;
    }

	/// <summary>
	/// Index of the previous vertex on the loop. Index 0 wraps to Length-1, so on a 5-point loop
	/// GetLeft(0) is 4.
	/// </summary>
	public static int GetLeft(ref EdgePointList list, int index)
	{
		return (0 < index ? index - 1 : list.m_points.Length - 1);
	}

	/// <summary>
	/// Index of the next vertex on the loop. The modulo wraps Length-1 to 0, so on a 5-point loop
	/// GetRight(4) is 0.
	/// </summary>
	public static int GetRight(ref EdgePointList list, int index)
	{
		return (index + 1) % list.m_points.Length;
	}

	/// <summary>
	/// Returns a horizontal unit vector bisecting the angle at ourPos, measured by yaw from the
	/// direction toward rightPos round to the direction toward leftPos. Heights affect only the yaw
	/// values, never the result's Y, which is always 0.
	/// </summary>
	public static Vector3 GetNormal(Vector3 leftPos, Vector3 ourPos, Vector3 rightPos)
	{
		Vector3 ourToLeft = leftPos - ourPos;
		Vector3 ourToRight = rightPos - ourPos;
		
		// LookRotation with Vector3.up as the up vector gives each direction's yaw in degrees, in
		// the range [0, 360).
		float euler_ourToLeft = Quaternion.LookRotation(ourToLeft, Vector3.up).eulerAngles.y;
		float euler_ourToRight = Quaternion.LookRotation(ourToRight, Vector3.up).eulerAngles.y;
		// Makes the left yaw at least as large as the right one, so the average falls inside the
		// sweep from right to left. With right 350 and left 10, left becomes 370 and the average
		// is 360, which points straight forward.
		if (euler_ourToLeft < euler_ourToRight) {
			euler_ourToLeft += 360.0f;
        }
		// Example: our point at the origin, left at (-1,0,0) with yaw 270, right at (1,0,0) with
		// yaw 90. The average is 180, so the result is (0,0,-1), the same side the two-point
		// GetNormal gives for the segment left to right.
		float euler_toNormal = (euler_ourToRight + euler_ourToLeft) * 0.5f;
		return Quaternion.Euler(0.0f, euler_toNormal, 0.0f) * Vector3.forward;
	}

	/// <summary>
	/// Vertex normal of a loop point, worked out from its two wrapped neighbours.
	/// </summary>
	public static Vector3 GetNormal(ref EdgePointList list, int index)
	{
		return GetNormal (GetPosition(ref list, GetLeft(ref list, index)), GetPosition(ref list, index), GetPosition(ref list, GetRight(ref list, index)));
    }

	/// <summary>
	/// Returns the unit normal of the segment from leftPos to rightPos in the XZ plane. Y is
	/// dropped. When the two points share the same XZ position, normalized yields the zero vector.
	/// </summary>
	public static Vector3 GetNormal(Vector3 leftPos, Vector3 rightPos)
	{
		Vector3 dir = (rightPos - leftPos);
		// Swaps the components and negates one: dir (1,0,0) gives (0,0,-1), the side on the right
		// of the direction of travel. HasHit uses this side to decide which side of an edge counts
		// as inside.
		return (new Vector3(dir.z, 0.0f, -dir.x)).normalized;
	}

	/// <summary>
	/// Normal of the segment between two given loop indices, taken from prevIndex toward nextIndex.
	/// </summary>
	public static Vector3 GetNormal(ref EdgePointList list, int prevIndex, int nextIndex)
	{
		return GetNormal(GetPosition(ref list, prevIndex), GetPosition(ref list, nextIndex));
    }

	/// <summary>
	/// Turning angle at a loop vertex, using its wrapped neighbours.
	/// </summary>
	public static float GetDeviationAngleDegrees(ref EdgePointList list, int index)
	{
		return GetDeviationAngleDegrees(GetPosition(ref list, GetLeft(ref list, index)), GetPosition(ref list, index), GetPosition(ref list, GetRight(ref list, index)));
	}

	/// <summary>
	/// Unsigned angle in degrees between the incoming direction (left to our point) and the
	/// outgoing direction (our point to right): 0 for a straight run, 90 for a right-angle corner,
	/// 180 for a full reversal.
	/// </summary>
	public static float GetDeviationAngleDegrees(Vector3 leftPos, Vector3 ourPos, Vector3 rightPos)
	{
		Vector3 toThis = (ourPos - leftPos).normalized, toRight = (rightPos - ourPos).normalized;
		// The clamp keeps the dot product inside Acos's domain when rounding pushes it just past
		// plus or minus 1, where Acos would return NaN.
		return Mathf.Acos(Mathf.Clamp(Vector3.Dot(toThis, toRight), -1.0f, 1.0f)) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// Perimeter of the closed loop, including the closing segment from the last point back to the
	/// first. An empty list returns 0, and so does a single point.
	/// </summary>
	public static float GetEdgeLength(ref EdgePointList list)
	{
		float length = 0.0f;
		int numPoints = list.m_points.Length;
		// Starting prevIndex at the last point makes the first pass of the loop measure the
		// closing segment.
		int prevIndex = numPoints-1;
		for (int index = 0; index < numPoints; ++index) {
			length += (list.m_points[index].m_position - list.m_points[prevIndex].m_position).magnitude;
			prevIndex = index;
		}
		return length;
    }
	
	/// <summary>
	/// Decides whether a loop is a hole: a short loop that winds counter-clockwise in the XZ plane,
	/// with X rightward and Z upward. It adds up the signed turning angle at each vertex. A simple
	/// closed loop turns by plus or minus 2π in total.
	/// </summary>
	public static bool IsHole(ref EdgePointList list, float maxCircumferenceForHole = LevelEdges.kMaxCircumferenceForHole)
	{
		int numPoints = list.m_points.Length;
		// Fewer than three points cannot enclose an area.
		if (numPoints < 3) {
			return false;
		}

		float amountTurnedInTotal = 0.0f;
		float length = 0.0f;
		int prevIndex = numPoints - 1;

		int thisIndex = 0;
		int nextIndex = 1;
		// Only X and Z are used, so the hole test ignores height. Iteration starts at vertex 0,
		// with the last vertex as its predecessor.
		Vector2 prevPos = new Vector2(list.m_points [prevIndex].m_position.x, list.m_points [prevIndex].m_position.z);
		Vector2 thisPos = new Vector2(list.m_points [thisIndex].m_position.x, list.m_points [thisIndex].m_position.z);
		Vector2 nextPos = new Vector2(list.m_points [nextIndex].m_position.x, list.m_points [nextIndex].m_position.z);

		Vector2 prevDir = (thisPos - prevPos).normalized;
		Vector2 toNext = nextPos - thisPos;
		float toNextLength = toNext.magnitude;
		Vector2 nextDir = toNext / toNextLength;
		// prevNorm is prevDir rotated to its clockwise side: (1,0) gives (0,-1). A turn toward it
		// counts as positive, so clockwise turns add and counter-clockwise turns subtract.
		Vector2 prevNorm = new Vector2(prevDir.y, -prevDir.x);
		for (int index = 0; index < numPoints; ++index) {
			// Unsigned turn at the current vertex. The sign on the next line gives its direction.
			float amountTurned = Mathf.Acos( Mathf.Clamp(Vector2.Dot(prevDir, nextDir), -1.0f, 1.0f) );
			float sign = Mathf.Sign( Vector2.Dot(prevNorm, nextDir) );
			amountTurnedInTotal += amountTurned * sign;
			length += toNextLength;
			// Returns false as soon as the perimeter walked so far passes the limit, so loops
			// longer than maxCircumferenceForHole are never holes. A perimeter exactly equal to
			// the limit still passes.
			if (maxCircumferenceForHole < length) {
				return false;
            }
			
			// Slides the window one vertex forward, reusing the last outgoing direction as the new
			// incoming one. After numPoints steps every vertex has been visited once and every
			// edge length has been added once.
			nextIndex = (nextIndex+1) % numPoints;
			thisPos = nextPos;
			nextPos = new Vector2(list.m_points [nextIndex].m_position.x, list.m_points [nextIndex].m_position.z);
			prevDir = nextDir;
			toNext = nextPos - thisPos;
			toNextLength = toNext.magnitude;
			nextDir = toNext / toNextLength;
			prevNorm = new Vector2(prevDir.y, -prevDir.x);
		}

		// True only when the total turn is within 0.1 radians of -2π. Example: a unit square
		// visited counter-clockwise turns -π/2 at each of its 4 corners, for a total of -2π, so it
		// is a hole if 4 units fits under the limit. The same square visited clockwise totals +2π
		// and is not a hole.
		return (Mathf.Abs(Mathf.Abs(amountTurnedInTotal) - (Mathf.PI*2.0f)) < 0.1f && amountTurnedInTotal < 0.0f);
	}


	/// <summary>
	/// Length walked along the loop from pointIndex1 to pointIndex2 in the increasing-index
	/// direction, wrapping at the end. Example on 5 points, from 3 to 1: segments 3→4, 4→0 and 0→1.
	/// Equal indices return 0.
	/// </summary>
	public static float GetConnectedRightDistance(ref EdgePointList list, int pointIndex1, int pointIndex2)
	{
		if (pointIndex1 != pointIndex2) {
			float dist = 0.0f;
			int numPoints = list.m_points.Length;
			int i1 = pointIndex1;
			// pointIndex2 is expected to be an index of this list: the loop's only exit is
			// reaching it.
			int i2 = (i1 + 1) % numPoints;
			Vector3 p1 = list.m_points [i1].m_position;
			Vector3 p2 = list.m_points [i2].m_position;
			while (true) {
				dist += (p2 - p1).magnitude;
				if (i2 == pointIndex2) {
					return dist;
				}
				i2 = (i2 + 1) % numPoints;
				p1 = p2;
				p2 = list.m_points [i2].m_position;
			}
		}
		return 0.0f;
	}

	/// <summary>
	/// Shorter of the two ways round the loop between the points. On 5 points, from 3 to 1 is
	/// compared with from 1 to 3, which covers segments 1→2 and 2→3.
	/// </summary>
	public static float GetConnectedDistance(ref EdgePointList list, int pointIndex1, int pointIndex2)
	{
		return Mathf.Min(GetConnectedRightDistance (ref list, pointIndex1, pointIndex2), GetConnectedRightDistance (ref list, pointIndex2, pointIndex1));
	}
	
	/// <summary>
	/// Called once for each accepted crossing found by LineIntersects. Returning false stops the
	/// scan early.
	/// </summary>
	public delegate bool IntersectionDelegate(ref LineIntersectionData hit, object userData);
	
	/// <summary>
	/// One crossing of a query line with a loop segment. When nextIndex is -1, the hit lies on the
	/// vertex prevIndex itself, not partway along a segment.
	/// </summary>
	public struct LineIntersectionData
	{
		public Vector2 posXZ;
		public float posY;
		public Vector3 posXYZ { get { return new Vector3(posXZ.x, posY, posXZ.y); } }
		public int prevIndex;
		public int nextIndex;
		/// <summary>
		/// Fraction of the way from prevIndex to nextIndex, from 0 to 1. Set to 0 when the hit
		/// snaps to a vertex.
		/// </summary>
		public float prevToNextLerpVal;
	}
	
	/// <summary>
	/// Tests the 2D line from start to end against every segment of the loop in the XZ plane. Each
	/// crossing whose interpolated height lies in [minY, maxY] is reported to the delegate.
	/// Segments are visited in order, starting with the closing segment from the last point to
	/// point 0.
	/// </summary>
	public static void LineIntersects(Vector2 start, Vector2 end, float minY, float maxY, ref EdgePointList list, IntersectionDelegate d, object userData)
	{
		int numPoints = list.m_points.Length;
		int prevIndex = list.m_points.Length - 1;
		Vector3 prevPos = GetPosition(ref list, prevIndex);
		Vector2 prevPosXZ = new Vector2(prevPos.x, prevPos.z);
		// Classifies a height as -1 below the band, 0 inside it, or 1 above it. The product of two
		// classes is 1 only when both ends are below or both are above, the case culled below.
		int prevPosRelToHeight = prevPos.y < minY ? -1 : (prevPos.y > maxY ? 1 : 0);
		
		for (int index = 0; index < numPoints; ++index) {
			Vector3 thisPos = GetPosition(ref list, index);
			Vector2 thisPosXZ = new Vector2(thisPos.x, thisPos.z);
			int thisPosRelToHeight = thisPos.y < minY ? -1 : (thisPos.y > maxY ? 1 : 0);

			// If they're both on the same side outside the height range, cull!
			if (prevPosRelToHeight * thisPosRelToHeight != 1) {

				Vector2 intersection;
				// Uses the four-argument 2D LineIntersects overload on the query line and this
				// segment's XZ projection.
				if (LineIntersects(start, end, prevPosXZ, thisPosXZ, out intersection)) {
					float distLerpToIntersectionFromPrev = (intersection - prevPosXZ).magnitude;
					float distLerpTotal = (thisPosXZ - prevPosXZ).magnitude;
					// The fraction is measured in XZ distance along the segment and clamped to
					// [0,1], so the Y interpolation below stays between the two endpoint heights.
					float lerpVal = Mathf.Clamp(distLerpToIntersectionFromPrev / distLerpTotal, 0.0f, 1.0f);
					// Example: prev at y 0 and this at y 10 with lerpVal 0.3 gives y 3. That
					// passes a band of [2, 5], while a band of [4, 5] rejects it.
					float intersectionY = prevPos.y + (thisPos.y - prevPos.y) * lerpVal;

					// If this new point is also within bounds of minY and maxY, then it passes the height test...
					if (minY <= intersectionY && intersectionY <= maxY) {
						LineIntersectionData hit = new LineIntersectionData();
						
						hit.posXZ = intersection;
						hit.posY = intersectionY;
						hit.prevIndex = prevIndex;
						hit.nextIndex = index;
						hit.prevToNextLerpVal = lerpVal;
						
						// Hits within 0.0001 of an end snap to that vertex. Near prev, prevIndex
						// stays and nextIndex becomes -1. Near this vertex, prevIndex takes this
						// index and nextIndex becomes -1. HasHit then tests both edges that meet
						// at the vertex.
						if (lerpVal < 0.0001f) {
							hit.nextIndex = -1;
							hit.prevToNextLerpVal = 0.0f;
						} else if (lerpVal > 0.9999f) {
							hit.prevIndex = hit.nextIndex;
							hit.nextIndex = -1;
							hit.prevToNextLerpVal = 0.0f;
						}
						
						// The delegate may end the whole scan. Nothing after the stopping hit is
						// visited.
						if (!d(ref hit, userData)) {
							return;
						}
					}
				}
			}
			
			prevIndex = index;
			prevPos = thisPos;
			prevPosXZ = thisPosXZ;
			prevPosRelToHeight = thisPosRelToHeight;
		}
	}
	
	/// <summary>
	/// Per-query state for the nearest-hit delegates. m_minDist stays float.MaxValue until a hit is
	/// accepted, and the callers use that value to tell whether anything was found.
	/// </summary>
	private class FirstLineIntersectionDelegateUserData
	{
		public Vector2 m_start;
		public Vector2 m_dir;
		public float m_minDist;
		/// <summary>
		/// Copy of the hit whose distance along m_dir is the smallest so far.
		/// </summary>
		public LineIntersectionData m_best; 
		public bool m_useExcludePoint;
		public Vector3 m_excludePoint;

		public void Set(Vector2 start, Vector2 end)
		{
			m_start = start;
			m_dir = (end - start).normalized;
			m_minDist = float.MaxValue;
			m_best = new LineIntersectionData();
			m_useExcludePoint = false;
		}

		/// <summary>
		/// Same as the two-argument Set, and also turns on exclusion of hits lying on the given
		/// point in XZ.
		/// </summary>
		public void Set(Vector2 start, Vector2 end, Vector3 exclude)
		{
			m_start = start;
			m_dir = (end - start).normalized;
			m_minDist = float.MaxValue;
			m_best = new LineIntersectionData();
			m_useExcludePoint = true;
			m_excludePoint = exclude;
		}
	}
	
	/// <summary>
	/// ThreadStatic fields skip their initializer on other threads, so each thread creates its own
	/// delegate and scratch object on first use. Each query has its own pair, which keeps nested
	/// queries from overwriting each other's state.
	/// </summary>
	[ThreadStatic] private static IntersectionDelegate m_firstLineIntersectionDelegate;
	[ThreadStatic] private static FirstLineIntersectionDelegateUserData m_firstLineIntersectionScratch;

	/// <summary>
	/// Keeps the hit with the smallest projection onto the query direction, which is the distance
	/// along the line from start.
	/// </summary>
	private static bool FirstLineIntersectionDelegate(ref LineIntersectionData hit, object userData)
	{
		FirstLineIntersectionDelegateUserData udd = userData as FirstLineIntersectionDelegateUserData;
		float d = Vector2.Dot(udd.m_dir, hit.posXZ - udd.m_start);
		if (d < udd.m_minDist) {
			udd.m_minDist = d;
			udd.m_best = hit;
		}
		// Always continues, so every crossing on the loop is compared.
		return true;
	}

	/// <summary>
	/// Nearest crossing of the 2D line with one loop, within the height band. Returns false, and a
	/// default hit, when there is none.
	/// </summary>
	public static bool FirstLineIntersection(Vector2 start, Vector2 end, float minY, float maxY, ref EdgePointList list, out LineIntersectionData hit)
	{
		// Lazy per-thread setup, because of the ThreadStatic note on the fields above.
		if (m_firstLineIntersectionDelegate == null) {
			m_firstLineIntersectionDelegate = FirstLineIntersectionDelegate;
			m_firstLineIntersectionScratch = new FirstLineIntersectionDelegateUserData();
		}
		m_firstLineIntersectionScratch.Set(start, end);
		LineIntersects (start, end, minY, maxY, ref list, m_firstLineIntersectionDelegate, m_firstLineIntersectionScratch);
		hit = m_firstLineIntersectionScratch.m_best;
		// A recorded distance other than float.MaxValue means at least one hit was accepted.
		return m_firstLineIntersectionScratch.m_minDist != float.MaxValue;
	}
	
	[ThreadStatic] private static IntersectionDelegate m_firstLineIntersectionExcludingPointDelegate;
	[ThreadStatic] private static FirstLineIntersectionDelegateUserData m_firstLineIntersectionExcludingPointScratch;
	
	/// <summary>
	/// Like FirstLineIntersectionDelegate, but ignores hits within 0.01 units in XZ of the exclude
	/// point (squared distance 0.0001). This lets a query cast from a point already on an edge
	/// without hitting that point.
	/// </summary>
	private static bool FirstLineIntersectionExcludingPointDelegate(ref LineIntersectionData hit, object userData)
	{
		FirstLineIntersectionDelegateUserData udd = userData as FirstLineIntersectionDelegateUserData;
		float d = Vector2.Dot(udd.m_dir, hit.posXZ - udd.m_start);
		if (d < udd.m_minDist) {
			if (!udd.m_useExcludePoint || ((hit.posXZ - new Vector2(udd.m_excludePoint.x, udd.m_excludePoint.z)).sqrMagnitude > 0.0001f)) {
				udd.m_minDist = d;
				udd.m_best = hit;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Nearest crossing with one loop, skipping hits on the exclude point. Only the exclude point's
	/// X and Z matter.
	/// </summary>
	public static bool FirstLineIntersectionExcludingPoint(Vector2 start, Vector2 end, float minY, float maxY, Vector3 exclude, ref EdgePointList list, out LineIntersectionData hit)
	{
		if (m_firstLineIntersectionExcludingPointDelegate == null) {
			m_firstLineIntersectionExcludingPointDelegate = FirstLineIntersectionExcludingPointDelegate;
			m_firstLineIntersectionExcludingPointScratch = new FirstLineIntersectionDelegateUserData();
		}
		m_firstLineIntersectionExcludingPointScratch.Set(start, end, exclude);
		LineIntersects (start, end, minY, maxY, ref list, m_firstLineIntersectionExcludingPointDelegate, m_firstLineIntersectionExcludingPointScratch);
		hit = m_firstLineIntersectionExcludingPointScratch.m_best;
		return m_firstLineIntersectionExcludingPointScratch.m_minDist != float.MaxValue;
	}
	
	/// <summary>
	/// All surfaces of a level. m_edgeSurfaces and m_boundingBoxes are parallel arrays, kept the
	/// same length, so index i in one matches index i in the other.
	/// </summary>
	public struct WorldData
	{
		public EdgePointList[] m_edgeSurfaces; // Storage for all the surfaces making up this world
		public BoundingBox[] m_boundingBoxes; // Bounding boxes for edge surfaces
		public Bounds m_worldBounds; // Bounding box for entire world
	}

	/// <summary>
	/// Padded bounds of one surface. m_active false makes every ForAllSurfaces overload skip the
	/// surface, though it stays in the arrays.
	/// </summary>
	public struct BoundingBox
	{
		public bool m_active;
		public Bounds m_bounds;
    }

	/// <summary>
	/// Padding added to each face of a surface box: Bounds.Expand grows the size by its argument,
	/// so expanding by twice this value moves each face out by 1 in X and Z and by 2 in Y.
	/// </summary>
	public static Vector3 kSurfaceBoundingBoxExpand = new Vector3(1.0f, 2.0f, 1.0f);

	/// <summary>
	/// Per-surface callback. xzDistSq is -1 from the unfiltered walk, 0 from the segment walk, and
	/// the squared XZ distance to the box from the point walk.
	/// </summary>
	public delegate void SurfaceDelegate(ref WorldData worldRet, int surfaceIndex, float xzDistSq, object userData);

	/// <summary>
	/// Calls the delegate for every active surface, in index order.
	/// </summary>
	public static void ForAllSurfaces(ref WorldData world, SurfaceDelegate d, object userData)
	{
		int numSurfaces = world.m_edgeSurfaces.Length;
		for (int surfaceIndex = 0; surfaceIndex < numSurfaces; ++surfaceIndex) {
			if (world.m_boundingBoxes[surfaceIndex].m_active) {
				d(ref world, surfaceIndex, -1.0f, userData);
			}
		}
	}
	
	/// <summary>
	/// Calls the delegate for active surfaces whose box lies within maxXZDelta of the point in XZ
	/// and within maxYDelta in Y.
	/// </summary>
	public static void ForAllSurfaces(Vector3 point, float maxXZDelta, float maxYDelta, ref WorldData world, bool shouldErrorOnBadYDelta, SurfaceDelegate d, object userData)
	{
		// The boxes already carry kSurfaceBoundingBoxExpand.y of padding above and below, so that
		// much is taken off the Y allowance. Example: maxYDelta 5 becomes 3 against the padded
		// box, about 5 from the real points. A request of 1 goes negative, is clamped to 0, and is
		// logged only if asked.
		maxYDelta -= kSurfaceBoundingBoxExpand.y;
		if (maxYDelta < 0.0f) {
			if (shouldErrorOnBadYDelta) {
				Debug.LogError("Requested y delta cannot be satisfied as it is less than the amount that we expanded the bounding box");
			}
			maxYDelta = 0.0f;
		}

		float maxXZDeltaSq = maxXZDelta * maxXZDelta;
		float maxYDeltaSq = maxYDelta * maxYDelta;
		
		int numSurfaces = world.m_edgeSurfaces.Length;
		for (int surfaceIndex = 0; surfaceIndex < numSurfaces; ++surfaceIndex) {
			if (world.m_boundingBoxes[surfaceIndex].m_active) {
				// Moving the point to the box's centre height before SqrDistance means only the XZ
				// distance counts. A result of 0 means the point lies inside the box's XZ
				// footprint.
				float xzDistSq = world.m_boundingBoxes[surfaceIndex].m_bounds.SqrDistance( new Vector3(point.x, world.m_boundingBoxes[surfaceIndex].m_bounds.center.y, point.z) );
				if (xzDistSq <= maxXZDeltaSq) {
					// In the same way, placing the point at the box's XZ centre leaves only the
					// vertical distance.
					float yDistSq = world.m_boundingBoxes[surfaceIndex].m_bounds.SqrDistance( new Vector3(world.m_boundingBoxes[surfaceIndex].m_bounds.center.x, point.y, world.m_boundingBoxes[surfaceIndex].m_bounds.center.z) );
					if (yDistSq <= maxYDeltaSq) {
						d(ref world, surfaceIndex, xzDistSq, userData);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Calls the delegate for active surfaces whose box contains start or is hit by the 3D segment
	/// from start to end.
	/// </summary>
	public static void ForAllSurfaces(Vector3 start, Vector3 end, ref WorldData world, SurfaceDelegate d, object userData)
	{
		Vector3 diff = end - start;
		float maxDist = diff.magnitude;
		Vector3 dir = diff / maxDist;
		
		int numSurfaces = world.m_edgeSurfaces.Length;
		for (int surfaceIndex = 0; surfaceIndex < numSurfaces; ++surfaceIndex) {
			if (world.m_boundingBoxes[surfaceIndex].m_active) {
				float dist;
				// Contains covers a start point already inside the box. The ray test checks that
				// the box entry lies no farther than the segment's length.
				if (world.m_boundingBoxes[surfaceIndex].m_bounds.Contains(start) || (world.m_boundingBoxes[surfaceIndex].m_bounds.IntersectRay(new Ray(start, dir), out dist) && dist <= maxDist)) {
					d(ref world, surfaceIndex, 0.0f, userData);
				}
			}
		}
	}

	/// <summary>
	/// Decides whether point lies on the inside (normal) side of the edge that was hit. A segment
	/// hit needs a positive dot with that segment's normal. A vertex hit (nextIndex -1) needs a
	/// positive dot with the normals of both edges meeting at the vertex.
	/// </summary>
	private static bool HasHit(Vector3 point, ref EdgePointList list, ref LineIntersectionData hit)
	{
		Vector3 hitToPoint = point - hit.posXYZ;
		if (hit.nextIndex != -1) {
			Vector3 normal = GetNormal(ref list, hit.prevIndex, hit.nextIndex);
			return Vector3.Dot(normal, hitToPoint) > 0.0f;
		} else {
			// In the vertex case, prevIndex holds the vertex itself, so its left and right
			// neighbours give the two edges that meet there.
			Vector3 normal_left = GetNormal(ref list, GetLeft(ref list, hit.prevIndex), hit.prevIndex);
			Vector3 normal_right = GetNormal(ref list, hit.prevIndex, GetRight(ref list, hit.prevIndex));
			return Vector3.Dot(normal_left, hitToPoint) > 0.0 && Vector3.Dot(normal_right, hitToPoint) > 0.0;
		}
	}

	/// <summary>
	/// A point counts as in the surface only if the inside test passes with the given Y tolerance
	/// and again with ten times that tolerance. The nearest edge at either band must show the point
	/// on its inner side.
	/// </summary>
	public static bool PointInSurface(Vector3 point, float maxYDelta, ref EdgePointList list)
	{
		return PointInSurfaceInternal(point, maxYDelta, ref list) && PointInSurfaceInternal(point, maxYDelta * 10.0f, ref list);
	}

	/// <summary>
	/// Closest point on the loop's edges to pos. Each edge is tried in turn, starting with the
	/// closing edge, and the candidate nearest to pos is kept.
	/// </summary>
	public static Vector3 ClosestPointOnSurfaceEdge(Vector3 pos, ref EdgePointList list)
    {
		Vector3 bestPoint = new Vector3();
		float bestDistSq = float.MaxValue;

		int numPoints = list.m_points.Length;
		Vector3 prevPos = list.m_points[numPoints - 1].m_position;
		for (int i = 0; i < numPoints; ++i)
		{
			Vector3 thisPos = list.m_points[i].m_position;
			Vector3 nPos = GetNormal(prevPos, thisPos);
			Vector3 e = prevPos;
			// Moves pos along the edge's horizontal normal onto the line through the edge. Because
			// the normal has no Y, the candidate keeps pos.y. Example: edge (0,0,0)→(10,0,0) and
			// pos (3,5,4) give normal (0,0,-1) and candidate (3,5,0).
			Vector3 candidate = pos + Vector3.Dot(nPos, e - pos) * nPos;
			if (Vector3.Dot(candidate - prevPos, thisPos - prevPos) < 0.0f) { // Approximately on the prevPos side of its own edge
				candidate = prevPos;
			} else if (Vector3.Dot(candidate - thisPos, prevPos - thisPos) < 0.0f) { // Approximately on the thisPos side of its own edge
				candidate = thisPos;
			}
			// If the projection falls beyond either end, the candidate becomes that endpoint, with
			// the endpoint's own height. Distances are then compared in full 3D.
			float candidateDistSq = (candidate - pos).sqrMagnitude;
			if (candidateDistSq < bestDistSq) {
				bestDistSq = candidateDistSq;
				bestPoint = candidate;
			}
			prevPos = thisPos;
        }
		return bestPoint;
    }

	/// <summary>
	/// Casts a ray from the point toward minus X and minus Z, 1,000,000 units along each axis, and
	/// passes the first edge crossing in the Y band to HasHit.
	/// </summary>
	public static bool PointInSurfaceInternal(Vector3 point, float maxYDelta, ref EdgePointList list)
	{
		Vector2 start = new Vector2(point.x, point.z);
		// The offset is large enough that the ray effectively runs beyond the loop.
		Vector2 end = start - new Vector2 (1000.0f * 1000.0f, 1000.0f * 1000.0f);
		LineIntersectionData hit;
		if (FirstLineIntersection (start, end, point.y - maxYDelta, point.y + maxYDelta, ref list, out hit)) {
			return HasHit(point, ref list, ref hit);
		}
		return false;
	}
	
	[ThreadStatic] private static SurfaceDelegate m_pointInWorldDelegate;
	[ThreadStatic] private static SurfaceQueryDelegateData m_pointInWorldScratch;
	
	/// <summary>
	/// Per-query state for the world-level searches: the line in XZ, the Y band, and the best
	/// surface and hit found so far.
	/// </summary>
	private class SurfaceQueryDelegateData
	{
		public Vector3 m_point;
		public Vector2 m_start2D;
		public Vector2 m_end2D;
		public Vector2 m_dir2D;
		public float m_minY;
		public float m_maxY;
		public float m_minDist;
		public int m_bestSurfaceIndex;
		public LineIntersectionData m_best;
		public Vector3 m_excludePoint;
		
		/// <summary>
		/// Point query set-up. The line runs from the point toward the XZ minimum corner of the
		/// world bounds, and the band is point.y plus or minus maxYDelta.
		/// </summary>
		public void Set(Vector3 point, float maxYDelta, ref WorldData world)
		{
			m_point = point;
			m_start2D = new Vector2(point.x, point.z);
			// The world bounds reach 0.5 beyond every padded surface box, as built in
			// AddEdgeSurface, so this corner lies outside every surface.
			m_end2D = new Vector2(world.m_worldBounds.min.x, world.m_worldBounds.min.z);
			m_dir2D = (m_end2D - m_start2D).normalized;
			m_minY = point.y - maxYDelta;
			m_maxY = point.y + maxYDelta;
			m_minDist = float.MaxValue;
			m_bestSurfaceIndex = -1;
			m_best = new LineIntersectionData();
		}
		
		/// <summary>
		/// Segment query set-up. The band spans both endpoint heights, widened by maxYDelta: start
		/// y 2, end y 6 and delta 1 give [1, 7].
		/// </summary>
		public void Set(Vector3 start, Vector3 end, float maxYDelta)
		{
			m_point = Vector3.zero;
			m_start2D = new Vector2(start.x, start.z);
			m_end2D = new Vector2(end.x, end.z);
			m_dir2D = (m_end2D - m_start2D).normalized;
			float minY = Mathf.Min(start.y, end.y);
			float maxY = Mathf.Max(start.y, end.y);
			m_minY = minY - maxYDelta;
			m_maxY = maxY + maxYDelta;
			m_minDist = float.MaxValue;
			m_bestSurfaceIndex = -1;
			m_best = new LineIntersectionData();
		}
		
		public void Set(Vector3 start, Vector3 end, float maxYDelta, Vector3 exclude)
		{
			m_point = Vector3.zero;
			m_start2D = new Vector2(start.x, start.z);
			m_end2D = new Vector2(end.x, end.z);
			m_dir2D = (m_end2D - m_start2D).normalized;
			float minY = Mathf.Min(start.y, end.y);
			float maxY = Mathf.Max(start.y, end.y);
			m_minY = minY - maxYDelta;
			m_maxY = maxY + maxYDelta;
			m_minDist = float.MaxValue;
			m_bestSurfaceIndex = -1;
			m_best = new LineIntersectionData();
			m_excludePoint = exclude;
		}
	}
	
	/// <summary>
	/// For one candidate surface, finds its nearest crossing along the ray. The surface is kept
	/// only if that crossing is nearer than the best so far and HasHit shows the point on its inner
	/// side.
	/// </summary>
	private static void PointInWorldDelegate(ref WorldData worldRet, int surfaceIndex, float xzDistSq, object userData)
	{
		SurfaceQueryDelegateData d = userData as SurfaceQueryDelegateData;
		LineIntersectionData hit;
		if (FirstLineIntersection (d.m_start2D, d.m_end2D, d.m_minY, d.m_maxY, ref worldRet.m_edgeSurfaces[surfaceIndex], out hit)) {
			float dist = Vector2.Dot(d.m_dir2D, hit.posXZ - d.m_start2D);
			// A closer hit that fails HasHit changes nothing, so a farther surface that passes can
			// still win.
			if (dist < d.m_minDist && HasHit(d.m_point, ref worldRet.m_edgeSurfaces[surfaceIndex], ref hit)) {
				d.m_minDist = dist;
				d.m_bestSurfaceIndex = surfaceIndex;
			}
		}
	}

	/// <summary>
	/// Index of the surface containing the point, or -1. The winner is the passing surface whose
	/// edge is crossed first along the ray toward the world's minimum corner.
	/// </summary>
	public static int PointInWorld(Vector3 point, float maxYDelta, ref WorldData world)
	{
		if (m_pointInWorldDelegate == null) {
			m_pointInWorldDelegate = PointInWorldDelegate;
			m_pointInWorldScratch = new SurfaceQueryDelegateData();
		}
		m_pointInWorldScratch.Set(point, maxYDelta, ref world);
		// maxXZDelta 0 keeps only surfaces whose padded box covers the point in XZ. Passing false
		// keeps a small maxYDelta from being logged as an error.
		ForAllSurfaces (point, 0.0f, maxYDelta, ref world, false, m_pointInWorldDelegate, m_pointInWorldScratch);
		if (m_pointInWorldScratch.m_minDist != float.MaxValue) {
			return m_pointInWorldScratch.m_bestSurfaceIndex;
		}
		return -1;
	}
	
	[ThreadStatic] private static SurfaceDelegate m_firstLineIntersectionSurfaceDelegate;
	[ThreadStatic] private static SurfaceQueryDelegateData m_firstLineIntersectionSurfaceScratch;
	
	/// <summary>
	/// Same name as the single-loop delegate but a different signature. Assigning it to a
	/// SurfaceDelegate field selects this overload.
	/// </summary>
	private static void FirstLineIntersectionDelegate(ref WorldData worldRet, int surfaceIndex, float xzDistSq, object userData)
	{
		SurfaceQueryDelegateData d = userData as SurfaceQueryDelegateData;
		LineIntersectionData hit;
		if (FirstLineIntersection (d.m_start2D, d.m_end2D, d.m_minY, d.m_maxY, ref worldRet.m_edgeSurfaces[surfaceIndex], out hit)) {
			float dist = Vector2.Dot(d.m_dir2D, hit.posXZ - d.m_start2D);
			if (dist < d.m_minDist) {
				d.m_minDist = dist;
				d.m_best = hit;
				d.m_bestSurfaceIndex = surfaceIndex;
			}
		}
	}

	public struct SurfaceLineIntersectionData
	{
		public LineIntersectionData intersection;
		public int surfaceIndex;
	}
	
	/// <summary>
	/// Nearest crossing across all active surfaces whose boxes the 3D segment reaches. Distance is
	/// measured along the XZ direction from start.
	/// </summary>
	public static bool FirstLineIntersection(Vector3 start, Vector3 end, float maxYDelta, ref WorldData world, out SurfaceLineIntersectionData hit)
	{
		if (m_firstLineIntersectionSurfaceDelegate == null) {
			m_firstLineIntersectionSurfaceDelegate = FirstLineIntersectionDelegate;
			m_firstLineIntersectionSurfaceScratch = new SurfaceQueryDelegateData();
		}
		m_firstLineIntersectionSurfaceScratch.Set (start, end, maxYDelta);
		ForAllSurfaces (start, end, ref world, m_firstLineIntersectionSurfaceDelegate, m_firstLineIntersectionSurfaceScratch);
		// On success both fields are filled in from the scratch object. Otherwise a default value
		// is returned with the false result.
		if (m_firstLineIntersectionSurfaceScratch.m_minDist != float.MaxValue) {
			hit.intersection = m_firstLineIntersectionSurfaceScratch.m_best;
			hit.surfaceIndex = m_firstLineIntersectionSurfaceScratch.m_bestSurfaceIndex;
			return true;
		} else {
			hit = new SurfaceLineIntersectionData();
			return false;
		}
	}
	
	[ThreadStatic] private static SurfaceDelegate m_firstLineIntersectionExcludingPointSurfaceDelegate;
	[ThreadStatic] private static SurfaceQueryDelegateData m_firstLineIntersectionExcludingPointSurfaceScratch;
	
	/// <summary>
	/// Per-surface step for the excluding-point query, skipping crossings on the exclude point in
	/// XZ.
	/// </summary>
	private static void FirstLineIntersectionExcludingPointDelegate(ref WorldData worldRet, int surfaceIndex, float xzDistSq, object userData)
	{
		SurfaceQueryDelegateData d = userData as SurfaceQueryDelegateData;
		LineIntersectionData hit;
		if (FirstLineIntersectionExcludingPoint (d.m_start2D, d.m_end2D, d.m_minY, d.m_maxY, d.m_excludePoint, ref worldRet.m_edgeSurfaces[surfaceIndex], out hit)) {
			float dist = Vector2.Dot(d.m_dir2D, hit.posXZ - d.m_start2D);
			if (dist < d.m_minDist) {
				d.m_minDist = dist;
				d.m_best = hit;
				d.m_bestSurfaceIndex = surfaceIndex;
			}
		}
	}
	
	/// <summary>
	/// World version of FirstLineIntersectionExcludingPoint. Picks the surface with the nearest
	/// remaining crossing.
	/// </summary>
	public static bool FirstLineIntersectionExcludingPoint(Vector3 start, Vector3 end, float maxYDelta, Vector3 exclude, ref WorldData world, out SurfaceLineIntersectionData hit)
	{
		if (m_firstLineIntersectionExcludingPointSurfaceDelegate == null) {
			m_firstLineIntersectionExcludingPointSurfaceDelegate = FirstLineIntersectionExcludingPointDelegate;
			m_firstLineIntersectionExcludingPointSurfaceScratch = new SurfaceQueryDelegateData();
		}
		m_firstLineIntersectionExcludingPointSurfaceScratch.Set (start, end, maxYDelta, exclude);
		ForAllSurfaces (start, end, ref world, m_firstLineIntersectionExcludingPointSurfaceDelegate, m_firstLineIntersectionExcludingPointSurfaceScratch);
		if (m_firstLineIntersectionExcludingPointSurfaceScratch.m_minDist != float.MaxValue) {
			hit.intersection = m_firstLineIntersectionExcludingPointSurfaceScratch.m_best;
			hit.surfaceIndex = m_firstLineIntersectionExcludingPointSurfaceScratch.m_bestSurfaceIndex;
			return true;
		} else {
			hit = new SurfaceLineIntersectionData();
			return false;
		}
	}
	
	/// <summary>
	/// Draws one loop as lines from each vertex to the next, plus a short green normal at each
	/// vertex. Holes use holeColourRGB. Inactive loops are drawn at alpha 0.25.
	/// </summary>
	public static void DebugDraw(ref EdgePointList list, bool active, bool depthTest, float maxCircumferenceForHole, Color colourRGB, Color holeColourRGB, bool inScene, float maxYDelta, float referenceY)
	{
		// Loops of fewer than three points draw nothing.
		if (list.m_points.Length >= 3) {
			bool isHole = IsHole(ref list, maxCircumferenceForHole);
			Color colour = isHole ? new Color(holeColourRGB.r,holeColourRGB.g,holeColourRGB.b,active ? 1.0f : 0.25f) : new Color(colourRGB.r,colourRGB.g,colourRGB.b,active ? 1.0f : 0.25f);
			Color normalColour = new Color(0.0f,1.0f,0.0f,active ? 1.0f : 0.25f);
			int numPoints = list.m_points.Length;
			for (int index = 0; index < numPoints; ++index) {
				Vector3 prevPos = GetPosition(ref list, GetLeft(ref list, index));
				Vector3 thisPos = GetPosition(ref list, index);
				Vector3 nextPos = GetPosition(ref list, GetRight(ref list, index));
				Vector3 normal = GetNormal(prevPos, thisPos, nextPos);
				// Vertices whose left neighbour's height differs from referenceY by more than
				// maxYDelta are skipped, along with their outgoing line and normal.
				if (Mathf.Abs(prevPos.y - referenceY) > maxYDelta) {
					continue;
				}
				if (inScene) {
					DebugHelpers.PrimitiveDrawerLine(thisPos, nextPos, colour, 0.0f);
					// inScene draws through DebugHelpers. Otherwise Debug.DrawLine is used, which
					// also honours depthTest.
					DebugHelpers.PrimitiveDrawerLine(thisPos, thisPos + normal*0.25f, normalColour, 0.0f);
				} else {
					Debug.DrawLine(thisPos, nextPos, colour, 0.0f, depthTest);
					Debug.DrawLine(thisPos, thisPos+normal*0.25f, normalColour, 0.0f, depthTest);
				}
			}
		}
	}

	/// <summary>
	/// Draws the 12 edges of a box in red, at alpha 0.25 when not active.
	/// </summary>
	public static void DebugDraw(Bounds bounds, bool active, bool depthTest, bool inScene)
	{
		const float kZeroAlphaValue = 0.25f;
		Vector3 min = bounds.min;
		Vector3 max = bounds.max;
		Color colour = active ? Color.red : new Color(1,0,0,kZeroAlphaValue);
		
		if (inScene) {
			DebugHelpers.PrimitiveDrawerLine( new Vector3(min.x,min.y ,min.z), new Vector3(max.x,min.y,min.z), colour, 0.0f);		
			DebugHelpers.PrimitiveDrawerLine( new Vector3(min.x,min.y ,min.z), new Vector3(min.x,max.y,min.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(min.x,min.y ,min.z), new Vector3(min.x,min.y,max.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(max.x,min.y ,min.z), new Vector3(max.x,max.y,min.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(max.x,min.y ,min.z), new Vector3(max.x,min.y,max.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(min.x,max.y ,min.z), new Vector3(max.x,max.y,min.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(min.x,max.y ,min.z), new Vector3(min.x,max.y,max.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(min.x,min.y ,max.z), new Vector3(max.x,min.y,max.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(min.x,min.y ,max.z), new Vector3(min.x,max.y,max.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(max.x,max.y ,max.z), new Vector3(min.x,max.y,max.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(max.x,max.y ,max.z), new Vector3(max.x,min.y,max.z), colour, 0.0f);
			DebugHelpers.PrimitiveDrawerLine( new Vector3(max.x,max.y ,max.z), new Vector3(max.x,max.y,min.z), colour, 0.0f);
		} else {
			Debug.DrawLine( new Vector3(min.x,min.y ,min.z), new Vector3(max.x,min.y,min.z), colour, 0.0f, depthTest);		
			Debug.DrawLine( new Vector3(min.x,min.y ,min.z), new Vector3(min.x,max.y,min.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(min.x,min.y ,min.z), new Vector3(min.x,min.y,max.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(max.x,min.y ,min.z), new Vector3(max.x,max.y,min.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(max.x,min.y ,min.z), new Vector3(max.x,min.y,max.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(min.x,max.y ,min.z), new Vector3(max.x,max.y,min.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(min.x,max.y ,min.z), new Vector3(min.x,max.y,max.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(min.x,min.y ,max.z), new Vector3(max.x,min.y,max.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(min.x,min.y ,max.z), new Vector3(min.x,max.y,max.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(max.x,max.y ,max.z), new Vector3(min.x,max.y,max.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(max.x,max.y ,max.z), new Vector3(max.x,min.y,max.z), colour, 0.0f, depthTest);
			Debug.DrawLine( new Vector3(max.x,max.y ,max.z), new Vector3(max.x,max.y,min.z), colour, 0.0f, depthTest);
		}

	}

	/// <summary>
	/// Draws surfaces, and optionally their boxes, for the whole world or for a single surface.
	/// </summary>
	public static void DebugDraw(ref WorldData world, bool renderBoundingBoxes, bool depthTest, bool renderInactive, int surfaceNumber, float maxCircumferenceForHole, Color colourRGB, Color holeColourRGB, bool inScene, float maxYDelta, float referenceY)
	{
		int numSurfaces = world.m_edgeSurfaces.Length;
		// A surfaceNumber outside [0, numSurfaces), such as -1, means draw every surface.
		bool hasSurfaceNumber = surfaceNumber >= 0 && surfaceNumber < numSurfaces;
		for (int i = 0; i < numSurfaces; ++i) {
			if (!hasSurfaceNumber || i == surfaceNumber) {
				bool active = world.m_boundingBoxes[i].m_active;
				if (active || renderInactive) {
					DebugDraw (ref world.m_edgeSurfaces [i], active, depthTest, maxCircumferenceForHole, colourRGB, holeColourRGB, inScene, maxYDelta, referenceY);
				}
			}
		}
		if (renderBoundingBoxes) {
			for (int i = 0; i < numSurfaces; ++i) {
				BoundingBox hit = world.m_boundingBoxes[i];
				if (!hasSurfaceNumber || i == surfaceNumber) {
					DebugDraw(hit.m_bounds, hit.m_active, depthTest, inScene);
				}
			}
			// The world bounds are drawn only when every surface is shown.
			if (!hasSurfaceNumber) {
				DebugDraw(world.m_worldBounds, true, depthTest, inScene);
			}
		}
	}

    ////////////////////////////////////////////////////////////////////////
    // WorldData accessor property
    //
    public WorldData data {
        // WorldData is a struct, so the getter hands back a copy and the setter replaces the
        // stored value. The arrays inside are shared by reference with that copy.
        set {
            m_data = value;
        }
        get {
            return m_data;
        }
    }

    ////////////////////////////////////////////////////////////////////////
    // WorldData construction and modification methods
    //

	public int AddEdgeSurface(ref EdgePointList list)
    {
		// An empty list adds nothing and returns -1.
		if (list.m_points.Length > 0) {
			int surfaceIndex;
			// Grows both parallel arrays by one slot, which keeps their lengths equal.
			if (HasEdgeSurfaces()) {
				surfaceIndex = m_data.m_edgeSurfaces.Length;
				System.Array.Resize<EdgePointList>(ref m_data.m_edgeSurfaces, surfaceIndex + 1);
				System.Array.Resize<BoundingBox>(ref m_data.m_boundingBoxes, surfaceIndex + 1);
			} else {
				surfaceIndex = 0;
				m_data.m_edgeSurfaces = new EdgePointList[1];
				m_data.m_boundingBoxes = new BoundingBox[1];
				// The world bounds start as a zero-size box at the first point, so they cover only
				// the surfaces and not the origin.
				m_data.m_worldBounds = new Bounds(list.m_points[0].m_position, Vector3.zero);
			}
			int numPoints = list.m_points.Length;
			m_data.m_edgeSurfaces[surfaceIndex].m_points = new EdgePoint[numPoints];
			// Stores its own copy of the points: replacing the caller's array afterwards leaves
			// the stored surface unchanged.
			System.Array.Copy(list.m_points, m_data.m_edgeSurfaces[surfaceIndex].m_points, numPoints);
			m_data.m_boundingBoxes[surfaceIndex] = new BoundingBox() { m_active = true, m_bounds = new Bounds(list.m_points[0].m_position, Vector3.zero) };
			for (int index = 0; index < numPoints; ++index) {
				m_data.m_boundingBoxes[surfaceIndex].m_bounds.Encapsulate(list.m_points[index].m_position);
			}
			// Every face moves out by kSurfaceBoundingBoxExpand: a point at y 0 gives a box
			// spanning y -2 to 2.
			m_data.m_boundingBoxes[surfaceIndex].m_bounds.Expand(kSurfaceBoundingBoxExpand*2.0f);
			Bounds expandedBounds = m_data.m_boundingBoxes[surfaceIndex].m_bounds;
			// Adds another 0.5 on each side before the surface box is merged into the world
			// bounds. The point query in SurfaceQueryDelegateData relies on this.
			expandedBounds.Expand(Vector3.one);
			m_data.m_worldBounds.Encapsulate(expandedBounds);
			return surfaceIndex;
		}
		return -1;
	}

	/// <summary>
	/// False until the first surface is added, since the arrays stay null until then.
	/// </summary>
	public bool HasEdgeSurfaces()
	{
		return (m_data.m_edgeSurfaces != null);
    }

	/// <summary>
	/// Replaces one surface's points and recomputes its padded box. The list must have at least one
	/// point, because the box starts at point 0. The active flag is left unchanged.
	/// </summary>
	public void UpdateEdgeSurface(int surfaceIndex, ref EdgePointList list)
	{
		// Only the upper bound of the index is checked here.
		if (surfaceIndex >= m_data.m_edgeSurfaces.Length) {
			Debug.LogError("Trying to use out of range surface index " + surfaceIndex);
			return;
		}
		int numPoints = list.m_points.Length;
		m_data.m_edgeSurfaces[surfaceIndex].m_points = new EdgePoint[numPoints];
		System.Array.Copy(list.m_points, m_data.m_edgeSurfaces[surfaceIndex].m_points, numPoints);
		m_data.m_boundingBoxes[surfaceIndex].m_bounds = new Bounds(list.m_points[0].m_position, Vector3.zero);
		for (int index = 0; index < numPoints; ++index) {
			m_data.m_boundingBoxes[surfaceIndex].m_bounds.Encapsulate(list.m_points[index].m_position);
		}
		m_data.m_boundingBoxes[surfaceIndex].m_bounds.Expand(kSurfaceBoundingBoxExpand*2.0f);
		Bounds expandedBounds = m_data.m_boundingBoxes[surfaceIndex].m_bounds;
		expandedBounds.Expand(Vector3.one);
		// The world bounds only ever grow: moving a surface inward does not shrink them.
		m_data.m_worldBounds.Encapsulate(expandedBounds);
    }

	/// <summary>
	/// Hides or restores a surface for every ForAllSurfaces walk. Its data is kept.
	/// </summary>
	public void SetEdgeSurfaceEnabled(int surfaceIndex, bool active)
	{
		m_data.m_boundingBoxes[surfaceIndex].m_active = active;
	}

	/// <summary>
	/// The world built by AddEdgeSurface and UpdateEdgeSurface and read by every instance query.
	/// </summary>
	private WorldData m_data;

    ////////////////////////////////////////////////////////////////////////
    // WorldData helper methods
    //

	public int PointInWorld(Vector3 point, float maxYDelta)
	{
		// Returns -1 when no surfaces exist yet, before the static query can read the null arrays.
		return HasEdgeSurfaces() ? PointInWorld(point, maxYDelta, ref m_data) : -1;
    }

	public bool FirstLineIntersection(Vector3 start, Vector3 end, float maxYDelta, out SurfaceLineIntersectionData hit)
	{
		if (!HasEdgeSurfaces()) {
			hit = new SurfaceLineIntersectionData();
			return false;
		}
		return FirstLineIntersection(start, end, maxYDelta, ref m_data, out hit);
	}

	public bool FirstLineIntersectionExcludingPoint(Vector3 start, Vector3 end, float maxYDelta, Vector3 exclude, out SurfaceLineIntersectionData hit)
	{
		// Forwards to the static world query without first checking that any surfaces exist.
		return FirstLineIntersectionExcludingPoint(start, end, maxYDelta, exclude, ref m_data, out hit);
	}

	public int GetLeft(int surfaceIndex, int pointIndex)
	{
		return GetLeft(ref m_data.m_edgeSurfaces[surfaceIndex], pointIndex);
	}

	public int GetRight(int surfaceIndex, int pointIndex)
	{
		return GetRight(ref m_data.m_edgeSurfaces[surfaceIndex], pointIndex);
    }

	public Vector3 GetPosition(int surfaceIndex, int pointIndex)
	{
		return GetPosition(ref m_data.m_edgeSurfaces[surfaceIndex], pointIndex);
    }

	public Vector3 GetNormal(int surfaceIndex, int pointIndex)
	{
		return GetNormal(ref m_data.m_edgeSurfaces[surfaceIndex], pointIndex);
	}

	public float GetConnectedDistance(int surfaceIndex, int pointIndex1, int pointIndex2)
	{
		// Shorter way round the loop between two points of one surface.
		return GetConnectedDistance(ref m_data.m_edgeSurfaces[surfaceIndex], pointIndex1, pointIndex2);
	}

	public void DebugRender(bool renderBoundingBoxes, bool depthTest, bool renderInactive, int surfaceNumber, float maxCircumferenceForHole, Color colourRGB, Color holeColourRGB, bool inScene, float maxYDelta, float referenceY)
	{
		if (HasEdgeSurfaces()) {
			DebugDraw (ref m_data, renderBoundingBoxes, depthTest, renderInactive, surfaceNumber, maxCircumferenceForHole, colourRGB, holeColourRGB, inScene, maxYDelta, referenceY);
        }
    }

	public void ForAllSurfaces(SurfaceDelegate d, object userData)
	{
		ForAllSurfaces (ref m_data, d, userData);
	}

	public void ForAllSurfaces(Vector3 point, float maxXZDelta, float maxYDelta, SurfaceDelegate d, object userData)
	{
		// This wrapper passes true, so a maxYDelta smaller than the box padding is logged as an
		// error before it is clamped.
		ForAllSurfaces(point, maxXZDelta, maxYDelta, ref m_data, true, d, userData);
	}
}
