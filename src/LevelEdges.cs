using Pathfinding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds closed boundary outlines from the walkable triangles of the active A* graphs, then
/// answers spatial queries against them. GenerateLevelEdgeData must run before any query, because
/// the queries read levelEdgeData.
/// </summary>
public class LevelEdges : GenericDeterministicUpdateObject
{
	public bool m_debugRenderDepthTest;
	public bool m_debugRenderLevelEdges;
	public bool m_debugRenderLevelEdgeIndices;
	public bool m_debugRenderLevelEdgeBoundingBoxes;
	public bool m_debugRenderLevelTriangles;
	public bool m_debugRenderGoodEdges;
	public bool m_debugRenderBadEdgesSharingVertices;
	public bool m_debugRenderBadEdgesAtTileEdges;
	public bool m_debugRenderOvershootEdges;
	public int m_debugRenderSurfaceNumber;
	public float m_maxCircumferenceForHole;

	public const float kMaxCircumferenceForHole = 30.0f;

	private bool m_debugRenderLevelEdgeIndicesPrev;

	private string m_description;
	private float m_characterRadius;
	private LevelEdgeData m_levelEdgeData;
	private Tri[] m_triangles;
	private Edge[] m_goodEdges;
	private Edge[] m_badEdgesSharingVertices;
	private Edge[] m_badEdgesAtTileEdges;
	private IntEdge[] m_overshootEdges;

	//	Data members for GetPoints
	public const int	GrowDelta = 10;

	public struct GetPointsRet
	{
		public Vector3	m_position;
		public Vector3	m_normal;
	}

	public class GetPointsRetArrayContainer
	{
		public int							arrayCount;						//	Index into pointsArray
		public GetPointsRet[]				pointsArray;					//	Array of points

		public GetPointsRetArrayContainer()
		{
			arrayCount = (0);
			pointsArray = (new GetPointsRet[GrowDelta]);
		}
	}

	private class ValidateAddPointParams
	{
		public GetPointsRetArrayContainer	ret;
		public float						minPointAngleRadians;
		public float						moveInDistance;
		public PointRequirement				pointRequirement;
		public Vector3						referencePosition;
		public Vector2						referenceForwardsNoY2D;
		public float						maxAngleFromForwardsRadians;
		public float						maxXZDistance;
		public float						maxYDelta;

		public void Set(ref GetPointsRetArrayContainer	ret,
						PointRequirement				pointRequirement,
						Vector3							referencePosition,
						Vector2							referenceForwardsNoY2D,
						float							maxXZDistance,
						float							maxYDelta,
						float							maxAngleFromForwardsDegrees,
						float							moveInDistance,
						float							minPointAngleDegrees)
		{
			this.ret = ret;
			this.pointRequirement = pointRequirement;
			this.referencePosition = referencePosition;
			this.referenceForwardsNoY2D = referenceForwardsNoY2D;
			this.maxXZDistance = maxXZDistance;
			this.maxYDelta = maxYDelta;
			maxAngleFromForwardsRadians = maxAngleFromForwardsDegrees * Mathf.Deg2Rad;
			this.moveInDistance = moveInDistance;
			minPointAngleRadians = minPointAngleDegrees * Mathf.Deg2Rad;
			this.ret.arrayCount = 0;
		}
	}

	[System.ThreadStatic] private static LevelEdgeData.SurfaceDelegate		m_getPointsSurfaceDelegate;
	[System.ThreadStatic] private static ValidateAddPointParams			m_validateAddPointParams;

	public enum PointRequirement
	{
		Any,
		Visible,
		NotVisible
	}

	public override bool DoFixedUpdate { get { return (false); } }
	public override bool DoLateUpdate { get { return (false); } }
	public override bool DoUpdate { get { return (true); } }

	public LevelEdgeData levelEdgeData { get { return (m_levelEdgeData); } }
	public string description { get { return (m_description); } }
	public float characterRadius { get { return (m_characterRadius); } }

	/// <summary>
	/// Every debug toggle is reset on Awake, whatever was set in the inspector. A surface number of
	/// -1 is passed unchanged to DebugRender.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_debugRenderDepthTest = (false);
		m_debugRenderLevelEdges = (false);
		m_debugRenderLevelEdgeIndices = (false);
		m_debugRenderLevelEdgeBoundingBoxes = (false);
		m_debugRenderLevelTriangles = (false);
		m_debugRenderGoodEdges = (false);
		m_debugRenderBadEdgesSharingVertices = (false);
		m_debugRenderBadEdgesAtTileEdges = (false);
		m_debugRenderOvershootEdges = (false);
		m_debugRenderSurfaceNumber = (-1);
		m_maxCircumferenceForHole = (kMaxCircumferenceForHole);
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		if(m_debugRenderLevelTriangles)
			DebugRenderLevelTriangles();
		if(m_debugRenderLevelEdges)
			m_levelEdgeData.DebugRender(m_debugRenderLevelEdgeBoundingBoxes, m_debugRenderDepthTest, true, m_debugRenderSurfaceNumber, m_maxCircumferenceForHole, Color.blue, Color.red, false, float.MaxValue, 0.0f); 
		if(m_debugRenderGoodEdges)
			DebugRenderGoodEdges();
		if(m_debugRenderBadEdgesSharingVertices)
			DebugRenderBadEdgesSharingVertices();
		if(m_debugRenderBadEdgesAtTileEdges)
			DebugRenderBadEdgesAtTileEdges();
		if(m_debugRenderOvershootEdges)
			DebugRenderOvershootEdges();
		// Only the previous value is tracked here. A change is recorded and nothing else happens.
		if(m_debugRenderLevelEdgeIndices != m_debugRenderLevelEdgeIndicesPrev)
		{
			m_debugRenderLevelEdgeIndicesPrev = m_debugRenderLevelEdgeIndices;
		}
	}

	//	Validate that the given point is a valid result for GetPoints
	private bool ValidatePoint(Vector3 position, ValidateAddPointParams vapp)
	{
		Vector3	directionWorld = position - vapp.referencePosition;

		if(Mathf.Abs(directionWorld.y) <= vapp.maxYDelta)
		{
			Vector2	directionWorld2D = new Vector2(directionWorld.x, directionWorld.z);
			float	directionWorld2DMagnitude = directionWorld2D.magnitude;

			if(directionWorld2DMagnitude <= vapp.maxXZDistance)
			{
				// A zero XZ offset skips the angle test, because it has no direction to measure.
				// referenceForwardsNoY2D must have unit length for Acos to give the angle.
				if(directionWorld2DMagnitude == 0.0f || Mathf.Acos(Vector2.Dot(directionWorld2D / directionWorld2DMagnitude, vapp.referenceForwardsNoY2D)) <= vapp.maxAngleFromForwardsRadians)
				{
					switch(vapp.pointRequirement)
					{
						case PointRequirement.Any:
						{
							return (true);
						}
						case PointRequirement.Visible:
						{
							LevelEdgeData.SurfaceLineIntersectionData	firstLineIntersectionData;
							// The candidate point itself is excluded from the intersection test,
							// so the edge it lies on does not count as blocking it.
							return (!levelEdgeData.FirstLineIntersectionExcludingPoint(vapp.referencePosition, position, vapp.maxYDelta, position, out firstLineIntersectionData));
						}
						case PointRequirement.NotVisible:
						{
							LevelEdgeData.SurfaceLineIntersectionData	firstLineIntersectionData;
							return (levelEdgeData.FirstLineIntersectionExcludingPoint(vapp.referencePosition, position, vapp.maxYDelta, position, out firstLineIntersectionData));
						}
					}
				}
			}
		}
		return (false);
	}

	//	Validate that the given point is a valid result for GetPoints and add it to the result
	private void ValidateAddPoint(Vector3 position, Vector3 normal, ValidateAddPointParams vapp)
	{
		if(ValidatePoint(position, vapp))
		{
			//	Make sure we have enough space in our return array
			if(vapp.ret.arrayCount == vapp.ret.pointsArray.Length)
			{
				// The array grows by GrowDelta (10) each time it fills and is never shrunk, so a
				// container reused across calls keeps its largest size.
				System.Array.Resize(ref vapp.ret.pointsArray, vapp.ret.arrayCount + GrowDelta);
			}
			vapp.ret.pointsArray[vapp.ret.arrayCount].m_position = position;
			vapp.ret.pointsArray[vapp.ret.arrayCount].m_normal = normal;
			vapp.ret.arrayCount++;
		}
	}

	public void GetPointsSurfaceDelegate(ref LevelEdgeData.WorldData	worldRet,
										 int							surfaceIndex,
										 float							xzDistSq,
										 System.Object					userData)
	{
		ValidateAddPointParams	vapp = userData as ValidateAddPointParams;
		int	numPoints = worldRet.m_edgeSurfaces[surfaceIndex].m_points.Length;

		// Each step visits corner p1, with p0 before it and p2 after it on the closed outline. It
		// starts with p0 as the last point so that corner 0 is included.
		Vector3	p0 = worldRet.m_edgeSurfaces[surfaceIndex].m_points[numPoints - 1].m_position;
		Vector3	p1 = worldRet.m_edgeSurfaces[surfaceIndex].m_points[0].m_position;

		//	Go over all the surface edges
		for(int i = 0; i < numPoints; i++)
		{
			Vector3	p2 = worldRet.m_edgeSurfaces[surfaceIndex].m_points[(i + 1) % numPoints].m_position;

			Vector3	toP0 = p0 - p1;
			Vector3	toP2 = p2 - p1;

			float	toP0Magnitude = toP0.magnitude;
			float	toP2Magnitude = toP2.magnitude;

			Vector3	toP0Normalised = toP0 / toP0Magnitude;
			Vector3	toP2Normalised = toP2 / toP2Magnitude;

			// toP0 is negated so both vectors follow the walking direction. A straight
			// continuation then gives an angle of 0, and minPointAngleRadians rejects corners that
			// are too shallow.
			Vector2	toP0Normalised2D = -new Vector2(toP0Normalised.x, toP0Normalised.z).normalized;
			Vector2	toP2Normalised2D = new Vector2(toP2Normalised.x, toP2Normalised.z).normalized;

			//	Only try to get a point on the edge if the angle isn't too shallow
			if(Mathf.Acos(Mathf.Clamp(Vector2.Dot(toP0Normalised2D, toP2Normalised2D), -1.0f, 1.0f)) >= vapp.minPointAngleRadians)
			{
				if(vapp.moveInDistance <= 0.0f)
				{
					ValidateAddPoint(p1, LevelEdgeData.GetNormal(ref worldRet.m_edgeSurfaces[surfaceIndex], i), vapp);
				}
				else
				{
					// A moved-in point is added only when the edge is longer than the move
					// distance. This can give one point on each side of the corner.
					if(vapp.moveInDistance < toP0Magnitude)
					{
						Vector3	foundPoint = p1 + toP0Normalised * vapp.moveInDistance;
						ValidateAddPoint(foundPoint, LevelEdgeData.GetNormal(p0, p1), vapp);
					}
					if(vapp.moveInDistance < toP2Magnitude)
					{
						Vector3	foundPoint = p1 + toP2Normalised * vapp.moveInDistance;
						ValidateAddPoint(foundPoint, LevelEdgeData.GetNormal(p1, p2), vapp);
					}
				}
			}

			p0 = p1;
			p1 = p2;
		}
	}

	//	Get the points around a given position that conform to the requirements into ret
	//	ret is left empty if nothing could be found
	//	moveInDistance is how far towards the middle of the edge we want to move each point - which may result in two points on each edge
	public void GetPoints(GetPointsRetArrayContainer ret,
						  PointRequirement pointRequirement,
						  Vector3 referencePosition,
						  Vector3 referenceForwards,
						  float maxXZDistance,
						  float maxYDelta,
						  float maxAngleFromForwardsDegrees,
						  float moveInDistance,
						  float minPointAngleDegrees)
	{
		// The delegate and parameter object are created lazily per thread, since the fields are
		// ThreadStatic, and again when another instance calls. They are reused on each call, so
		// calls on the same thread must not overlap.
		if(m_getPointsSurfaceDelegate==null || m_getPointsSurfaceDelegate.Target != this)
		{
			m_getPointsSurfaceDelegate = GetPointsSurfaceDelegate;
			m_validateAddPointParams = new ValidateAddPointParams();
		}	
		Vector3	referenceForwardNoY = referenceForwards;
		ret.arrayCount = 0;
		// This finds no points when the reference is outside every surface or when forwards cannot be
		// flattened in Y, for example when it points straight up.
		if(levelEdgeData.PointInWorld(referencePosition, maxYDelta) != -1 && CameraHelpers.FlattenNormaliseVectorInY(ref referenceForwardNoY))
		{
			// Set resets ret.arrayCount to 0 before the surfaces are walked.
			m_validateAddPointParams.Set(ref ret, pointRequirement, referencePosition, new Vector2(referenceForwardNoY.x, referenceForwardNoY.z), maxXZDistance, maxYDelta, maxAngleFromForwardsDegrees, moveInDistance, minPointAngleDegrees);
			levelEdgeData.ForAllSurfaces(referencePosition, maxXZDistance, maxYDelta, m_getPointsSurfaceDelegate, m_validateAddPointParams);
		}
	}

	//	Check whether the given point is visible from the reference position
	//	Edges are taken as blockers if closer than maxYDelta
	public bool IsPointVisible(Vector3 position, Vector3 referencePosition, float maxYDelta)
	{
		LevelEdgeData.SurfaceLineIntersectionData	firstLineIntersectionData;
		return (	(levelEdgeData.PointInWorld(referencePosition, maxYDelta) != -1)
						&&
						(!levelEdgeData.FirstLineIntersectionExcludingPoint(referencePosition, position, maxYDelta, position, out firstLineIntersectionData)));
	}

	//	Get up to numSegments * 2 + 1 target positions
	//	Note pullInFromEdgeDistance only effects results that meet the target
	public Vector3[] GetBranchingTargets(Vector3 referencePosition,
										 Vector3 referenceForwards,
										 float targetDistance,
										 float maxYDelta,
										 float maxAngleFromForwardsDegrees,
										 int numSegments,
										 float minDist,
										 float pullInFromEdgeDistance)
	{
		if(levelEdgeData.PointInWorld(referencePosition, maxYDelta) != -1)
		{
			// For example, numSegments 3 gives 7 rays at i × (maxAngle / 3), spanning from minus
			// maxAngle to plus maxAngle. A numSegments of zero would divide by zero here.
			int			numPoints = numSegments * 2 + 1;
			Vector3[]	ret = new Vector3[numPoints];
			float[]		retDistSq = new float[numPoints];

			//	The angle we change by each iteration
			float	iterAngle = maxAngleFromForwardsDegrees / numSegments;

			int	retIndex = 0;
			for(int i = -numSegments;i <= numSegments;i++, retIndex++)
			{
				//	The angle from forwards of the target to trace to
				float	iterRotation = i * iterAngle;

				//	The target to trace to
				Vector3	iterDirection = Quaternion.Euler(0.0f, iterRotation, 0.0f) * referenceForwards;
				Vector3	iterTarget = referencePosition + iterDirection * targetDistance;

				LevelEdgeData.SurfaceLineIntersectionData	intersectionData;
				bool	meetsTarget = levelEdgeData.FirstLineIntersection(referencePosition, iterTarget, maxYDelta, out intersectionData);

				// A ray that hits an edge stops short of the hit by pullInFromEdgeDistance. A ray
				// that misses uses the full target and gets float.MaxValue as its distance, so it
				// counts as the farthest ray.
				ret[retIndex] = meetsTarget ? intersectionData.intersection.posXYZ - iterDirection * pullInFromEdgeDistance : iterTarget;
				retDistSq[retIndex] = meetsTarget ? (ret[retIndex] - referencePosition).sqrMagnitude : float.MaxValue;
			}

			//	Filter the results
			List<Vector3>	filteredRet = new List<Vector3>(numPoints);
			bool			wasIncreasing = false;
			for(int i = 1; i < numPoints; i++)
			{
				float	thisToPrev = retDistSq[i] - retDistSq[i - 1];

				//	If we were increasing, and are now decreasing, we take the point before to be a result
				if(wasIncreasing && thisToPrev < 0 && retDistSq[i - 1] >= minDist)
				{
					filteredRet.Add(ret[i - 1]);
				}

				wasIncreasing = thisToPrev > 0;
			}

			//	We always take the central result if it was a valid result but nothing else was
			if(filteredRet.Count == 0 && retDistSq[numSegments] >= minDist)
			{
				filteredRet.Add(ret[numSegments]);
			}

			return (filteredRet.ToArray());
		}
		else
		{
			return (new Vector3[0]);
		}
	}

	public struct GetClosestPointReturn
	{
		public int		m_surfaceIndex;
		public int		m_pointIndex;
		public Vector3	m_position;
		public float	m_distanceSq;
		public float	m_connectedDistance;
	}
	public GetClosestPointReturn? GetClosestPoint(int querySurfaceIndex, int queryPointIndex, float distanceContraint, float connectedDistanceContraint, float maxYDelta, bool includeHoles, bool mustBeVisible)
	{
		GetClosestPointReturn?	ret = null;
		// The constraint is squared once so it can be compared with sqrMagnitude without a square
		// root.
		float					distanceContraintSq = distanceContraint * distanceContraint;

		Vector3	queryPointPos = levelEdgeData.GetPosition(querySurfaceIndex, queryPointIndex);
		Vector3	queryPointNormal = levelEdgeData.GetNormal(querySurfaceIndex, queryPointIndex);
		// The query point is pushed 0.001 along its normal so the visibility ray starts just
		// inside the surface rather than on the boundary point.
		Vector3	surfaceInternalQueryPointPos = queryPointPos + queryPointNormal * 0.001f;

		levelEdgeData.ForAllSurfaces(delegate(ref LevelEdgeData.WorldData worldRet, int surfaceIndex, float xzDistSq, object userData)
		{
			//	Only care about legit maps
			if(includeHoles || !LevelEdgeData.IsHole(ref worldRet.m_edgeSurfaces[surfaceIndex], kMaxCircumferenceForHole))
			{
				//	Go over all the points
				int	numPoints = worldRet.m_edgeSurfaces[surfaceIndex].m_points.Length;
				for(int i = 0; i < numPoints; i++)
				{
					//	Ignore ourself
					if(surfaceIndex != querySurfaceIndex || i != queryPointIndex)
					{
						Vector3	point = worldRet.m_edgeSurfaces[surfaceIndex].m_points[i].m_position;
						Vector3	delta = point - queryPointPos;
						float	distSq = delta.sqrMagnitude;

						//	See if it is valid in general
						if(distSq <= distanceContraintSq && Mathf.Abs(delta.y) <= maxYDelta)
						{
							//	See if it is better than any points already found
							if(!ret.HasValue || distSq < ret.Value.m_distanceSq)
							{
								//	See if the edge has enough connectiveness
								float	connectedDistance = (surfaceIndex == querySurfaceIndex) ? levelEdgeData.GetConnectedDistance(surfaceIndex, queryPointIndex, i) : float.MaxValue;
								if(connectedDistance >= connectedDistanceContraint)
								{
									LevelEdgeData.SurfaceLineIntersectionData	firstLineIntersectionData;

									//	If we must be visible do the check, otherwise don't
									if(!mustBeVisible || !levelEdgeData.FirstLineIntersectionExcludingPoint(surfaceInternalQueryPointPos, point, maxYDelta, point, out firstLineIntersectionData))
									{
										ret = new GetClosestPointReturn()
										{
											m_surfaceIndex = surfaceIndex,
											m_pointIndex = i,
											m_position = point,
											m_distanceSq = distSq,
											m_connectedDistance = connectedDistance
										};
									}
								}
							}
						}
					}
				}
			}
		}, null);

		return (ret);
	}

	public void GenerateLevelEdgeData(string description)
	{
		m_description = description;
		m_levelEdgeData = new LevelEdgeData();

		List<Tri>			triangles = new List<Tri>();
		List<Edge>			goodEdges = new List<Edge>();
		List<Edge>			badEdgesSharingVertices = new List<Edge>();
		List<Edge>			badEdgesAtTileEdges = new List<Edge>();
		List<IntEdge>		overshootEdgesFull = new List<IntEdge>();
		List<IntEdge>		overshootEdges = new List<IntEdge>();

		AstarPath			astarPath = AstarPath.active;
		// The radius falls back to 0 when there is no active AstarPath. In that case every output
		// array below is left empty.
		m_characterRadius = astarPath != null ? astarPath.astarData.recastGraph.characterRadius : 0.0f;
		if(astarPath != null)
		{
			Dictionary<Int3, Int3> vertexLinks = new Dictionary<Int3, Int3>();

			for(int i = 0; i < astarPath.graphs.Length; i++)
			{
				NavGraph	navGraph = astarPath.graphs[i];
				if(navGraph != null)
				{
					navGraph.GetNodes((node) =>
						{
							TriangleMeshNode	triNode = node as TriangleMeshNode;
							if(triNode != null && triNode.Walkable)
							{
								//	Add the triangle to the triangles list
								triangles.Add(new Tri() { m_v1 = triNode.GetVertex(0), m_v2 = triNode.GetVertex(1), m_v3 = triNode.GetVertex(2) });

								//	The three edges connect to a neighbour - see which ones
								bool[]	edgeConnection = new bool[3];

								foreach(GraphNode connectedNode in triNode.connections)
								{
									TriangleMeshNode	connectedTriNode = connectedNode as TriangleMeshNode;
									if(connectedTriNode != null && connectedTriNode.Walkable)
									{
										for(int j = 0; j < 3; j++)
										{
											for(int k = 0; k < 3; k++)
											{
												Int3	v = triNode.GetVertex(j);
												Int3	nv = triNode.GetVertex((j + 1) % 3);
												Int3	tv = connectedTriNode.GetVertex(k);
												Int3	tnv = connectedTriNode.GetVertex((k + 1) % 3);

												LineTest(v, nv, tv, tnv, delegate(bool normal, IntEdge? overshoot)
													{
														//	Tile split edges will hit here, but we don't worry because we can spot them another way
														edgeConnection[j] = true;

														if(!normal)
														{
															badEdgesAtTileEdges.Add(new Edge() { m_v1 = (Vector3)triNode.position, m_v2 = (Vector3)connectedTriNode.position });
															if(overshoot.HasValue)
															{
																overshootEdgesFull.Add(overshoot.Value);
															}
														}
													});
											}
										}
									}
								}

								//	Go over the free edges
								for(int j = 0; j < 3; j++)
								{
									if(!edgeConnection[j])
									{
										// Same rule as for overshoot edges: one outgoing boundary
										// edge per start vertex. A second free edge from that
										// vertex is logged and drawn as bad.
										if(!vertexLinks.ContainsKey(triNode.GetVertex(j)))
										{
											vertexLinks.Add(triNode.GetVertex(j), triNode.GetVertex((j + 1) % 3));
											goodEdges.Add(new Edge() { m_v1 = (Vector3)triNode.GetVertex(j), m_v2 = (Vector3)triNode.GetVertex((j + 1) % 3) });
										}
										else
										{
											GameObject	obj = new GameObject(description + ": Sharing vertices ERROR OBJECT");
											obj.transform.position = (Vector3)triNode.GetVertex(j);
											Debug.LogError(description + ": Edges sharing vertices, this will not work [click me]", obj);
											badEdgesSharingVertices.Add(new Edge() { m_v1 = (Vector3)triNode.GetVertex(j), m_v2 = (Vector3)triNode.GetVertex((j + 1) % 3) });
										}
									}
								}
							}

							return (true);
						});
				}
			}

			//	Do the overshoot edges
			foreach(IntEdge overshootEdge in overshootEdgesFull)
			{
				//	See how many times this overshoot edge matches an edge - it could be intersected by 0 or 1 times
				int	count = 0;
				foreach(Tri tri in triangles)
				{
					LineTest(overshootEdge.m_v1, overshootEdge.m_v2, tri.m_v1, tri.m_v2, delegate(bool normal, IntEdge? overshoot) { count++; });
					LineTest(overshootEdge.m_v1, overshootEdge.m_v2, tri.m_v2, tri.m_v3, delegate(bool normal, IntEdge? overshoot) { count++; });
					LineTest(overshootEdge.m_v1, overshootEdge.m_v2, tri.m_v3, tri.m_v1, delegate(bool normal, IntEdge? overshoot) { count++; });

					//	Early out
					if(count >= 2)
					{
						break;
					}
				}
				if(count <= 1)
				{
					overshootEdges.Add(overshootEdge);
				}
			}
			
			//	Add the valid overshoot edges to the level edge data
			foreach(IntEdge overshootEdge in overshootEdges)
			{
				// Each vertex may start only one boundary edge, because the outline walk follows
				// exactly one link out of each vertex. A second edge from the same vertex cannot
				// be linked and is reported instead.
				if(!vertexLinks.ContainsKey(overshootEdge.m_v1))
				{
					vertexLinks.Add(overshootEdge.m_v1, overshootEdge.m_v2);
					goodEdges.Add(new Edge() { m_v1 = (Vector3)overshootEdge.m_v1, m_v2 = (Vector3)overshootEdge.m_v2 });
				}
				else
				{
					GameObject	obj = new GameObject(description + ": Bad overshoot edge ERROR OBJECT");
					obj.transform.position = (Vector3)overshootEdge.m_v1;
					Debug.LogError(description + ": Bad overshoot edge ignored [click me]", obj);
				}
			}

			// Each pass walks links from an arbitrary start vertex, removing links as it goes,
			// until it reaches a vertex that has no link left. Every pass removes at least its
			// first link, so the loop always ends.
			while(vertexLinks.Count > 0)
			{
				List<Int3>	points = new List<Int3>();
				Int3		startPoint = vertexLinks.First().Key;
				Int3		point = startPoint;
				bool		loopClosed = false;

				for(;;)
				{
					Int3	nextPoint;
					if(!vertexLinks.ContainsKey(point))
					{
						break;
					}
					if(!vertexLinks.TryGetValue(point, out nextPoint))
					{
						break;
					}

					// When the walk returns to the start, the start's link has already been
					// removed, so the next pass through the loop breaks out. The list starts at
					// the second vertex and ends with the start vertex, which still keeps the
					// cyclic order.
					if(nextPoint == startPoint)
					{
						loopClosed = true;
					}

					points.Add(nextPoint);
					vertexLinks.Remove(point);
					point = nextPoint;
				}

				if(loopClosed)
				{
					int	numPoints = points.Count;

					// Fewer than three points cannot enclose an area, so such a loop is logged and
					// dropped.
					if(numPoints >= 3)
					{
						LevelEdgeData.EdgePointList	edgePointList;
						edgePointList.m_points = new LevelEdgeData.EdgePoint[numPoints];
						for(int i = 0; i < numPoints; i++)
						{
							edgePointList.m_points[i].m_position = (Vector3)points[i];
						}
						m_levelEdgeData.AddEdgeSurface(ref edgePointList);
					}
					else
					{
						Debug.LogError(description + ": Can't have a surface of less than 3 points");
					}
				}
				else
				{
					if(points.Count > 1)
					{
						GameObject	obj = new GameObject(description + ": Non-closed surface ERROR OBJECT");
						obj.transform.position = (Vector3)point;
						Debug.LogError(description + ": Non-closed surface [click me]", obj);

						vertexLinks.Remove(point);
					}
					else
					{
						Debug.LogWarning("Non-closed surface, but looks non critical (requires bug fix in pathfinding library)");
					}
				}
			}
		}
		else
		{
			Debug.LogWarning(description + ": No active AstarPath");
		}

		m_triangles = triangles.ToArray();
		m_goodEdges = goodEdges.ToArray();
		m_badEdgesSharingVertices = badEdgesSharingVertices.ToArray();
		m_badEdgesAtTileEdges = badEdgesAtTileEdges.ToArray();
		m_overshootEdges = overshootEdges.ToArray();
	}

	private struct Tri
	{
		public Int3	m_v1;
		public Int3	m_v2;
		public Int3	m_v3;
	}

	private struct Edge
	{
		public Vector3	m_v1;
		public Vector3	m_v2;
	}

	private struct IntEdge
	{
		public Int3	m_v1;
		public Int3	m_v2;
	}

	private delegate void SharedEdgeDelegate(bool normal, IntEdge? overshoot);

	//	In the case that the edge share a vertex, there should be no triangle edge momentum, and we can assume that any 
	//	surrounding triangles hitting separate vertices is a mistake (or at least do not care about matching triangle edge
	//	momentum).
	//	Also for some reason different meshes got different triangle edge momentum, we win by ignoring edge momentum, but 
	//	do a generous tolerance on checking the actual lay
	//		Unless we're doing an overshoot edge in which case we HAVE to to triangle edge momentum, we return the momentum
	//		version and set overshoot to be true if it was a shared overshoot (should be used with the other type to check 
	//		there's already a previous match of course).
	private void LineTest(Int3 v1, Int3 nv1, Int3 v2, Int3 nv2, SharedEdgeDelegate d)
	{
		// The two edges are the same segment with opposite winding, which is how two neighbouring
		// triangles share an edge. This is the normal, exact match.
		if((v1 == nv2) && (nv1 == v2))
		{
			d(true, null);
		}
		else
		{
			// Int3 stores coordinates scaled by 1000, so multiplying by 0.001 gives world units. Y
			// is set to zero so the direction and perpendicular tests work in the XZ plane only.
			Vector3	vf1 = new Vector3(v1.x * 0.001f, 0.0f, v1.z * 0.001f);
			Vector3	vf2 = new Vector3(nv1.x * 0.001f, 0.0f, nv1.z * 0.001f);
			Vector3	ovf1 = new Vector3(v2.x * 0.001f, 0.0f, v2.z * 0.001f);
			Vector3	ovf2 = new Vector3(nv2.x * 0.001f, 0.0f, nv2.z * 0.001f);

			Vector3	dir = vf2 - vf1;
			// The other edge is taken from its end back to its start. A neighbour wound the
			// opposite way then points in the same direction as this edge.
			Vector3	odir = ovf1 - ovf2;
			Vector3	vfrom = vf1;
			Vector3	ovfrom = ovf2;

			Vector3	currentDir = dir.normalized;
			Vector3	ocurrentDir = odir.normalized;

			// A dot product above 0.999 accepts edges within about 2.6 degrees of parallel. This
			// allows for triangles from different meshes whose edges do not line up exactly.
			bool	pointsInSameDirection = Vector3.Dot(currentDir, ocurrentDir) > 0.999f;

			if(pointsInSameDirection)
			{
				//	We have parallel edges!
				float	lengthDir = dir.magnitude;
				float	lengthODir = odir.magnitude;

				Vector3	vfrom_ovf1 = ovf1 - vfrom;
				Vector3	vfrom_ovfrom = ovfrom - vfrom;
				Vector3	ovfrom_vfrom = vfrom - ovfrom;
				Vector3	ovfrom_vf2 = vf2 - ovfrom;

				float	ndotvfrom_ovf1 = Vector3.Dot(currentDir, vfrom_ovf1);
				float	nodotovfrom_vf2 = Vector3.Dot(ocurrentDir, ovfrom_vf2);

				float	y1 = Mathf.Min(v1.y, nv1.y);
				float	y2 = Mathf.Max(v1.y, nv1.y);
				float	oy1 = Mathf.Min(v2.y, nv2.y);
				float	oy2 = Mathf.Max(v2.y, nv2.y);

				//	If the overshoot points are inside the vertex points and within our Y boundaries then they're the same straight line
				bool	overshootStartIn = ndotvfrom_ovf1 >= 0.0f && ndotvfrom_ovf1 <= lengthDir && v2.y >= y1 && v2.y <= y2;
				bool	overshootEndIn = nodotovfrom_vf2 >= 0.0f && nodotovfrom_vf2 <= lengthODir && nv1.y >= oy1 && nv1.y <= oy2;

				if(overshootStartIn || overshootEndIn)
				{
					Vector3	perpendicular = new Vector3(currentDir.z, 0.0f, -currentDir.x);
					Vector3	operpendicular = new Vector3(ocurrentDir.z, 0.0f, -ocurrentDir.x);

					float	perpDV1OV1 = Mathf.Abs(Vector3.Dot(perpendicular, vfrom_ovf1));
					float	perpDV1OV2 = Mathf.Abs(Vector3.Dot(perpendicular, vfrom_ovfrom));
					float	operpDOV2V1 = Mathf.Abs(Vector3.Dot(operpendicular, ovfrom_vfrom));
					float	operpDOV2V2 = Mathf.Abs(Vector3.Dot(operpendicular, ovfrom_vf2));

					// Every endpoint must lie within 0.001 world units of the other line, measured
					// sideways, before the edges count as the same straight line.
					float	eith = 0.001f;
					if(perpDV1OV1 < eith && perpDV1OV2 < eith && operpDOV2V1 < eith && operpDOV2V2 < eith)
					{
						// If the other edge runs past the end of this one, the part beyond is
						// reported as an overshoot edge, from v2 to nv1. Otherwise this is a plain
						// collinear match with no exact shared vertices.
						if(ndotvfrom_ovf1 > lengthDir || nodotovfrom_vf2 > lengthODir)
						{
							d(false, new IntEdge() { m_v1 = v2, m_v2 = nv1 });
						}
						else
						{
							d(false, null);
						}
					}
				}
			}
		}
	}

	private void DebugRenderLevelTriangles()
	{
		foreach(Tri tri in m_triangles)
		{
			Debug.DrawLine((Vector3)tri.m_v1, (Vector3)tri.m_v2, Color.white, 0.0f, m_debugRenderDepthTest);
			Debug.DrawLine((Vector3)tri.m_v2, (Vector3)tri.m_v3, Color.white, 0.0f, m_debugRenderDepthTest);
			Debug.DrawLine((Vector3)tri.m_v3, (Vector3)tri.m_v1, Color.white, 0.0f, m_debugRenderDepthTest);
		}
	}

	private void DebugRenderGoodEdges()
	{
		foreach(Edge edge in m_goodEdges)
		{
			Debug.DrawLine(edge.m_v1, edge.m_v2, Color.green, 0.0f, m_debugRenderDepthTest);
			Debug.DrawLine(edge.m_v1, edge.m_v1 + Vector3.up * 0.25f, Color.green, 0.0f, m_debugRenderDepthTest);
		}
	}

	private void DebugRenderBadEdgesSharingVertices()
	{
		foreach(Edge edge in m_badEdgesSharingVertices)
		{
			Debug.DrawLine(edge.m_v1, edge.m_v2, Color.red, 0.0f, m_debugRenderDepthTest);
			Debug.DrawLine(edge.m_v1, edge.m_v1 + Vector3.up * 0.25f, Color.red, 0.0f, m_debugRenderDepthTest);
		}
	}

	private void DebugRenderBadEdgesAtTileEdges()
	{
		foreach(Edge edge in m_badEdgesAtTileEdges)
		{
			Debug.DrawLine(edge.m_v1, edge.m_v2, Color.cyan, 0.0f, m_debugRenderDepthTest);
			Debug.DrawLine(edge.m_v1, edge.m_v1 + Vector3.up * 0.25f, Color.cyan, 0.0f, m_debugRenderDepthTest);
		}
	}

	private void DebugRenderOvershootEdges()
	{
		foreach(IntEdge edge in m_overshootEdges)
		{
			Debug.DrawLine((Vector3)edge.m_v1, (Vector3)edge.m_v2, Color.red, 0.0f, m_debugRenderDepthTest);
			Debug.DrawLine((Vector3)edge.m_v1, (Vector3)edge.m_v1 + Vector3.up * 0.25f, Color.red, 0.0f, m_debugRenderDepthTest);
		}
	}
}
