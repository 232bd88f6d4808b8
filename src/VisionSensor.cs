/*
 * An eye sensor. On each Update it scans every entry in VisionSenseTarget.All and records the
 * look-at positions that fall inside a main view frustum, an optional outer frustum, or a
 * horizontal circle around the sensor; the shouldSense delegate scores each one. Update tests
 * geometry only, and IsValid later raycasts to each sensed object's cached position to check
 * occlusion. RayIntersectsFrustum tests a segment against the frustums using the same point test
 * plus a raycast. Frustums store half angles, so full field-of-view values are halved when they
 * are set.
 */
using UnityEngine;

public class VisionSensor : Sensor
{
	/// <summary>
	/// Sensor origin and local axes, derived once from the rotation and shared by the point tests
	/// of one call.
	/// </summary>
	private struct SensorPosition
	{
		public Vector3 m_position;

		public Vector3 m_forwards;

		public Vector3 m_right;

		public Vector3 m_up;

		public SensorPosition(Vector3 position, Quaternion rotation)
		{
			m_position = position;
			m_forwards = rotation * Vector3.forward;
			m_right = rotation * Vector3.right;
			m_up = rotation * Vector3.up;
		}
	}

	public struct Frustum
	{
		public float m_maxDistance;

		public float m_halfHorizontalFOVDegrees;

		public float m_halfVerticalFOVDegrees;

		public Frustum(float maxDistance, float halfHorizontalFOVDegrees, float halfVerticalFOVDegrees)
		{
			m_maxDistance = maxDistance;
			m_halfHorizontalFOVDegrees = halfHorizontalFOVDegrees;
			m_halfVerticalFOVDegrees = halfVerticalFOVDegrees;
		}
	}

	public delegate bool CanSeeInTheDark();

	public delegate float CircleVisionDistanceDelegate(VisionSenseTarget target);

	public delegate float ShouldSenseDelegate(VisionSenseTarget target, VisionSenseTarget.VisibleState targetVisibleState, FrustumType frustumType);

	public enum FrustumType
	{
		None = -1,
		Main = 0,
		Outer = 1
	}

	/// <summary>
	/// Ordered so values can be compared: anything from NoInDistance up means the point lies within
	/// max distance, and each higher value has passed one more test.
	/// </summary>
	private enum PointInFrustumRet
	{
		No = 0,
		NoInDistance = 1,
		NoInDistanceAndForwards = 2,
		NoFailedRayCast = 3,
		YesInFrustum = 4,
		YesInFrustumPassRayCast = 5
	}

	private ShouldSenseDelegate m_shouldSense;

	private CanSeeInTheDark m_canSeeInTheDark;

	private CircleVisionDistanceDelegate m_circleVisionDistanceDelegate;

	private Frustum m_mainFrustum;

	private Frustum m_outerFrustum;

	private bool m_hasOuterFrustum;

	private VisionSenseTarget m_ignoreObject;

	public VisionSenseTarget IgnoreObject
	{
		get
		{
			return m_ignoreObject;
		}
	}

	public VisionSensor(int maxConcurrentSensed, float maxDistance, float horizontalFOVDegrees, float verticalFOVDegrees, ShouldSenseDelegate shouldSense, CanSeeInTheDark canSeeInTheDark, CircleVisionDistanceDelegate circleVisionDistanceDelegate, VisionSenseTarget ignoreObject)
		: base(SensorType.Eyes, maxConcurrentSensed)
	{
		m_shouldSense = shouldSense;
		m_canSeeInTheDark = canSeeInTheDark;
		m_circleVisionDistanceDelegate = circleVisionDistanceDelegate;
		m_ignoreObject = ignoreObject;
		SetFrustum(FrustumType.Main, maxDistance, horizontalFOVDegrees, verticalFOVDegrees);
	}

	/// <summary>
	/// Checks distance in (0, maxDistance], then that the point is ahead, then horizontal and
	/// vertical angles separately. The direction is projected onto the forward-right and forward-up
	/// planes, and each projection's angle from forwards must not exceed its half angle. Example:
	/// for a sensor facing +z, a point at (10, 0, 10) is 45 degrees off horizontally, so it just
	/// passes a 45 degree half angle. A null ignore object skips the raycast.
	/// </summary>
	private static PointInFrustumRet PointInFrustum(Vector3 position, SensorPosition sensorPosition, Frustum frustum, GameObject ignoreObjectGameObject)
	{
		Vector3 toPosition = position - sensorPosition.m_position;
		float distance = toPosition.magnitude;
		if (distance > 0f && distance <= frustum.m_maxDistance)
		{
			if (Vector3.Dot(toPosition, sensorPosition.m_forwards) > 0f)
			{
				toPosition /= distance;
				Vector3 verticalPlaneDirection = (toPosition - sensorPosition.m_right * Vector3.Dot(toPosition, sensorPosition.m_right)).normalized;
				Vector3 horizontalPlaneDirection = (toPosition - sensorPosition.m_up * Vector3.Dot(toPosition, sensorPosition.m_up)).normalized;
				float horizontalAngle = Mathf.Acos(Vector3.Dot(horizontalPlaneDirection, sensorPosition.m_forwards)) * Mathf.Rad2Deg;
				float verticalAngle = Mathf.Acos(Vector3.Dot(verticalPlaneDirection, sensorPosition.m_forwards)) * Mathf.Rad2Deg;
				if (horizontalAngle <= frustum.m_halfHorizontalFOVDegrees && verticalAngle <= frustum.m_halfVerticalFOVDegrees)
				{
					if (ignoreObjectGameObject == null)
					{
						return PointInFrustumRet.YesInFrustum;
					}
					float rayLength = Mathf.Max(0f, distance - 0.05f);
					if (PhysicsHelper.RaycastVision(sensorPosition.m_position, toPosition, rayLength, ignoreObjectGameObject, null, true))
					{
						return PointInFrustumRet.YesInFrustumPassRayCast;
					}
					return PointInFrustumRet.NoFailedRayCast;
				}
				return PointInFrustumRet.NoInDistanceAndForwards;
			}
			return PointInFrustumRet.NoInDistance;
		}
		return PointInFrustumRet.No;
	}

	/// <summary>
	/// Finds where the segment crosses a plane through the sensor, then tests that point with both
	/// half angles widened by 0.01 degrees, so a point lying on the boundary plane is not lost to
	/// rounding in the angle test.
	/// </summary>
	private static bool RayIntersectsFrustumSidePlane(Vector3 rayStart, Vector3 rayEnd, SensorPosition sensorPosition, Frustum frustum, Vector3 planeNormal, GameObject ignoreObjectGameObject)
	{
		Vector3 intersection = Vector3.zero;
		float distance = 0f;
		if (LanranixMath.RayIntersectsPlane(rayStart, rayEnd, sensorPosition.m_position, planeNormal, ref intersection, ref distance))
		{
			Frustum widenedFrustum = new Frustum(frustum.m_maxDistance, frustum.m_halfHorizontalFOVDegrees + 0.01f, frustum.m_halfVerticalFOVDegrees + 0.01f);
			return PointInFrustum(intersection, sensorPosition, widenedFrustum, ignoreObjectGameObject) == PointInFrustumRet.YesInFrustumPassRayCast;
		}
		return false;
	}

	/// <summary>
	/// The main frustum is tested first, so a segment that reaches both reports Main. The outer
	/// frustum is tried only when asked for and once SetFrustum has created it.
	/// </summary>
	public FrustumType RayIntersectsFrustum(Vector3 rayStart, Vector3 rayEnd, bool testOuter)
	{
		if (RayIntersectsFrustum(rayStart, rayEnd, updateData.position, updateData.rotation, m_mainFrustum, m_ignoreObject))
		{
			return FrustumType.Main;
		}
		if (testOuter && m_hasOuterFrustum && RayIntersectsFrustum(rayStart, rayEnd, updateData.position, updateData.rotation, m_outerFrustum, m_ignoreObject))
		{
			return FrustumType.Outer;
		}
		return FrustumType.None;
	}

	/// <summary>
	/// The segment must first start inside, or cross, the sphere of radius maxDistance around the
	/// sensor. After that it passes if either endpoint, or its crossing with any of the four side
	/// planes, is in view. Only YesInFrustumPassRayCast counts, and PointInFrustum returns that
	/// only when an ignore object is given.
	/// </summary>
	private static bool RayIntersectsFrustum(Vector3 rayStart, Vector3 rayEnd, Vector3 position, Quaternion rotation, Frustum frustum, VisionSenseTarget ignoreObject)
	{
		float maxDistance = frustum.m_maxDistance;
		Matrix4x4 sphereTransform = Matrix4x4.TRS(position, rotation, Vector3.one);
		Vector3 sphereRadii = new Vector3(maxDistance, maxDistance, maxDistance);
		if (LanranixMath.PointInSphere(rayStart, sphereTransform, sphereRadii) || LanranixMath.RayIntersectsSphere(rayStart, rayEnd, sphereTransform, sphereRadii))
		{
			SensorPosition sensorPosition = new SensorPosition(position, rotation);
			GameObject ignoreObjectGameObject = (ignoreObject != null) ? ignoreObject.gameObject : null;
			if (PointInFrustum(rayStart, sensorPosition, frustum, ignoreObjectGameObject) == PointInFrustumRet.YesInFrustumPassRayCast)
			{
				return true;
			}
			if (PointInFrustum(rayEnd, sensorPosition, frustum, ignoreObjectGameObject) == PointInFrustumRet.YesInFrustumPassRayCast)
			{
				return true;
			}
			// Rotating forwards by 90 degrees minus the half angle about up gives a side plane's
			// normal; for example, a 30 degree half angle rotates it by 60 degrees. The last two
			// planes use the right axis for top and bottom.
			if (RayIntersectsFrustumSidePlane(rayStart, rayEnd, sensorPosition, frustum, Quaternion.AngleAxis(90f - frustum.m_halfHorizontalFOVDegrees, sensorPosition.m_up) * sensorPosition.m_forwards, ignoreObjectGameObject))
			{
				return true;
			}
			if (RayIntersectsFrustumSidePlane(rayStart, rayEnd, sensorPosition, frustum, Quaternion.AngleAxis(-(90f - frustum.m_halfHorizontalFOVDegrees), sensorPosition.m_up) * sensorPosition.m_forwards, ignoreObjectGameObject))
			{
				return true;
			}
			if (RayIntersectsFrustumSidePlane(rayStart, rayEnd, sensorPosition, frustum, Quaternion.AngleAxis(90f - frustum.m_halfVerticalFOVDegrees, sensorPosition.m_right) * sensorPosition.m_forwards, ignoreObjectGameObject))
			{
				return true;
			}
			if (RayIntersectsFrustumSidePlane(rayStart, rayEnd, sensorPosition, frustum, Quaternion.AngleAxis(-(90f - frustum.m_halfVerticalFOVDegrees), sensorPosition.m_right) * sensorPosition.m_forwards, ignoreObjectGameObject))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A 90 degree horizontal FOV is stored as 45. Setting the outer frustum also switches it on,
	/// and nothing in this class switches it off.
	/// </summary>
	public void SetFrustum(FrustumType frustumType, float maxDistance, float horizontalFOVDegrees, float verticalFOVDegrees)
	{
		if (frustumType == FrustumType.Main)
		{
			m_mainFrustum = new Frustum(maxDistance, horizontalFOVDegrees / 2f, verticalFOVDegrees / 2f);
		}
		else if (frustumType == FrustumType.Outer)
		{
			m_outerFrustum = new Frustum(maxDistance, horizontalFOVDegrees / 2f, verticalFOVDegrees / 2f);
			m_hasOuterFrustum = true;
		}
	}

	public Frustum GetMainFrustum()
	{
		return m_mainFrustum;
	}

	public bool HasOuterFrustum()
	{
		return m_hasOuterFrustum;
	}

	public Frustum GetOuterFrustum()
	{
		return m_outerFrustum;
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
	}

	/// <summary>
	/// For each target, Update skips the viewer itself and anything it holds, culls by range and
	/// works out circle vision. It then drops invisible targets, and drops targets that are not
	/// fully visible unless the sensor sees in the dark or the target is in circle vision. Each
	/// look-at position that passes with a positive sense value goes to
	/// GetCurrentlySensedObjectDataIndexToUse; an index of -1 means it is not stored.
	/// </summary>
	public override void Update(out SensedObject[] sensedObjects, out float[] sensorValues, out int numSensedObjects)
	{
		SensorPosition sensorPosition = new SensorPosition(updateData.position, updateData.rotation);
		// Example: a main range of 20 and an outer range of 30 give a cull range of 45, compared
		// as 2025 so no square root is needed.
		float maxDistance = (m_hasOuterFrustum ? Mathf.Max(m_mainFrustum.m_maxDistance, m_outerFrustum.m_maxDistance) : m_mainFrustum.m_maxDistance) * 1.5f;
		float maxDistanceSq = maxDistance * maxDistance;
		for (int i = 0; i < VisionSenseTarget.AllCount; i++)
		{
			VisionSenseTarget target = VisionSenseTarget.All[i];
			if (target == null || target == m_ignoreObject || target.IsHeldBy(m_ignoreObject))
			{
				continue;
			}
			Vector3 toTarget = target.ThreadSafePosition() - updateData.position;
			if (!(toTarget.sqrMagnitude < maxDistanceSq))
			{
				continue;
			}
			float circleVisionDistance = m_circleVisionDistanceDelegate(target);
			float horizontalDistanceSq = toTarget.x * toTarget.x + toTarget.z * toTarget.z;
			// Circle vision ignores height and is off when the delegate returns 0 or less.
			// Example: with radius 3 and an offset of (2, 10, 2), 8 <= 9, so the target is in
			// circle vision.
			bool inCircleVision = circleVisionDistance > 0f && horizontalDistanceSq <= circleVisionDistance * circleVisionDistance;
			MovingEntity viewer = (m_ignoreObject != null) ? m_ignoreObject.GetMovingEntity() : null;
			VisionSenseTarget.VisibleState visibleState = target.IsVisible(viewer, true);
			if (visibleState == VisionSenseTarget.VisibleState.Invisible)
			{
				continue;
			}
			if (visibleState != VisionSenseTarget.VisibleState.Visible && !m_canSeeInTheDark() && !inCircleVision)
			{
				continue;
			}
			int numLookAtPositions = target.GetNumLookAtPositions(m_ignoreObject, target.numCachedLookAtPositions);
			for (int j = 0; j < numLookAtPositions; j++)
			{
				Vector3 lookAtPosition = target.GetCachedLookAtPosition(j);
				// No ignore object is passed here, so these tests never raycast; occlusion is left
				// to IsValid.
				PointInFrustumRet outerRet = m_hasOuterFrustum ? PointInFrustum(lookAtPosition, sensorPosition, m_outerFrustum, null) : PointInFrustumRet.No;
				// When an outer frustum exists, the main test runs only for points within outer
				// range.
				if (!m_hasOuterFrustum || outerRet >= PointInFrustumRet.NoInDistance)
				{
					PointInFrustumRet mainRet = PointInFrustum(lookAtPosition, sensorPosition, m_mainFrustum, null);
					if (mainRet >= PointInFrustumRet.NoInDistance || outerRet >= PointInFrustumRet.NoInDistance)
					{
						if (inCircleVision || mainRet == PointInFrustumRet.YesInFrustum || outerRet == PointInFrustumRet.YesInFrustum)
						{
							// Main wins over circle vision, and circle vision wins over Outer;
							// circle vision is reported as None.
							FrustumType frustumType = (mainRet == PointInFrustumRet.YesInFrustum) ? FrustumType.Main : (inCircleVision ? FrustumType.None : FrustumType.Outer);
							float senseValue = m_shouldSense(target, visibleState, frustumType);
							if (senseValue > 0f)
							{
								int dataIndex = GetCurrentlySensedObjectDataIndexToUse(senseValue, lookAtPosition, updateData.position);
								if (dataIndex != -1)
								{
									SetSensed(dataIndex, senseValue, PooledObject<SensedObject>.GetInstance().Construct(lookAtPosition, PooledObject<VisionSensorMetadata>.GetInstance().Construct(frustumType), this, senseValue, target));
								}
							}
							else
							{
								// A sense value of 0 or less stops checking this target's
								// remaining look-at positions.
								break;
							}
						}
					}
					else if ((lookAtPosition - updateData.position).sqrMagnitude >= maxDistanceSq)
					{
						// A position outside both frustum ranges ends this target's scan only when
						// it also lies beyond the 1.5 times cull range.
						break;
					}
				}
				else if ((lookAtPosition - updateData.position).sqrMagnitude >= maxDistanceSq)
				{
					break;
				}
			}
		}
		sensedObjects = GetSensedObjects();
		numSensedObjects = GetNumSensedObjects();
		sensorValues = GetSensorValues();
		ClearSensed();
	}

	public override void FlipBuffers()
	{
	}

	/// <summary>
	/// Rechecks line of sight from the current sensor position to the cached position. A missing
	/// target or a zero distance counts as invalid.
	/// </summary>
	public override bool IsValid(SensedObject so)
	{
		VisionSenseTarget target = so.visionSenseTarget;
		if (target != null)
		{
			Vector3 cachedPosition = so.GetCachedPosition();
			Vector3 lookAtDir = cachedPosition - updateData.position;
			float lookAtDist = lookAtDir.magnitude;
			if (lookAtDist > 0f)
			{
				lookAtDir /= lookAtDist;
				return RaycastCheck(so, updateData.position, lookAtDir, lookAtDist, target, m_ignoreObject);
			}
		}
		return false;
	}

	/// <summary>
	/// Stops the ray 0.05 short of the target, passes the target's colliders, and sets the last
	/// flag to false only for objects sensed through circle vision (frustum type None).
	/// </summary>
	private static bool RaycastCheck(SensedObject so, Vector3 ourPosition, Vector3 lookAtDir, float lookAtDist, VisionSenseTarget target, VisionSenseTarget ignoreObject)
	{
		float rayLength = Mathf.Max(0f, lookAtDist - 0.05f);
		GameObject ignoreObjectGameObject = (ignoreObject != null) ? ignoreObject.gameObject : null;
		VisionSensorMetadata metadata = so.GetMetadata() as VisionSensorMetadata;
		return PhysicsHelper.RaycastVision(ourPosition, lookAtDir, rayLength, ignoreObjectGameObject, target.colliders, metadata.frustumType != FrustumType.None);
	}
}
