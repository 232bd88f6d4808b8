/*
 * Camera-framing helpers for Unity that build six frustum planes from a camera pose and lens
 * settings, then use those planes to test points or colliders, or to work out how far to move or
 * tilt the camera so a set of points fits in view. Every plane-based method routes through
 * CalculateFrustumPlanes, which overwrites a caller-supplied array of at least six Planes. Callers
 * reuse that array instead of allocating a new one. The translation helpers derive a move distance
 * from each plane's signed distance to the points and the angle between the plane normal and the
 * camera's forward vector.
 */
using System;
using UnityEngine;

public class CameraHelpers : MonoBehaviour
{
    /// <summary>
    /// Half of pi, in radians, so it can be compared directly with the result of Mathf.Acos.
    /// </summary>
    public const float PI_D2 = (Mathf.PI * 0.5f);

	/// <summary>
	/// Fills slots 0 to 5 with the left, right, bottom, top, near and far planes, each normal
	/// pointing into the view volume. Plane is a struct, but calling a method on an array element
	/// changes the element in place.
	/// </summary>
	public static void CalculateFrustumPlanes(Vector3 cameraPos, Vector3 cameraForwards, Vector3 cameraRight, Vector3 cameraUp, bool orthographic, float orthographicSize, float aspect, float fieldOfView, float nearClipPlane, float farClipPlane, Plane[] frustumPlanes)
	{
        if (orthographic)
        {
            // Orthographic side planes are parallel to forward, offset from the camera by half the
            // view height and half the view width.
            float verticalHalfSize = orthographicSize;
			
            float horizontalHalfSize = verticalHalfSize * aspect;
			
            frustumPlanes[0].SetNormalAndPosition(cameraRight, cameraPos - (cameraRight * horizontalHalfSize));
            frustumPlanes[1].SetNormalAndPosition(-cameraRight, cameraPos + (cameraRight * horizontalHalfSize));
            frustumPlanes[2].SetNormalAndPosition(cameraUp, cameraPos - (cameraUp * verticalHalfSize));
            frustumPlanes[3].SetNormalAndPosition(-cameraUp, cameraPos + (cameraUp * verticalHalfSize));
            frustumPlanes[4].SetNormalAndPosition(cameraForwards, cameraPos + (cameraForwards * nearClipPlane));
            frustumPlanes[5].SetNormalAndPosition(-cameraForwards, cameraPos + (cameraForwards * farClipPlane));
        }
        else
        {
            float verticalFOV = fieldOfView;
            float verticalFOVHalf = verticalFOV / 2;
            // Derives the horizontal field of view from the vertical one through their tangents,
            // e.g. 60° at aspect 16/9 gives tan30°·1.778≈1.026, atan≈45.7°, so about 91.5° in
            // total.
            float horizontalFOV = 2 * Mathf.Rad2Deg * (Mathf.Atan(Mathf.Tan(verticalFOVHalf * Mathf.Deg2Rad) * aspect));
            float horizontalFOVHalf = horizontalFOV / 2;

            // Rotating forward by 90° minus the half angle gives the inward normal of a side plane
            // that passes through the camera position, e.g. 44.3° for the example above.
            float rightAngle = 90 - horizontalFOVHalf;
            float topAngle = 90 - verticalFOVHalf;
            frustumPlanes[0].SetNormalAndPosition((Quaternion.AngleAxis(rightAngle, cameraUp) * cameraForwards), cameraPos);
            frustumPlanes[1].SetNormalAndPosition((Quaternion.AngleAxis(-rightAngle, cameraUp) * cameraForwards), cameraPos);
            frustumPlanes[2].SetNormalAndPosition((Quaternion.AngleAxis(-topAngle, cameraRight) * cameraForwards), cameraPos);
            frustumPlanes[3].SetNormalAndPosition((Quaternion.AngleAxis(topAngle, cameraRight) * cameraForwards), cameraPos);
            frustumPlanes[4].SetNormalAndPosition(cameraForwards, cameraPos + (cameraForwards * nearClipPlane));
            frustumPlanes[5].SetNormalAndPosition(-cameraForwards, cameraPos + (cameraForwards * farClipPlane));
        }
	}

	public static void CalculateFrustumPlanes( Camera cam, Plane[] frustumPlanes)
	{
		Transform camTransform = cam.transform;
			
		CalculateFrustumPlanes(camTransform.position, camTransform.forward, camTransform.right, camTransform.up, cam.orthographic, cam.orthographicSize, cam.aspect, cam.fieldOfView, cam.nearClipPlane, cam.farClipPlane, frustumPlanes);

	}

    public static bool TestPlanesPoint(Plane[] planes, Vector3 point)
    {
        // True only when the point is on the inner side of all six planes.
        return (planes[0].GetSide(point) && planes[1].GetSide(point) && planes[2].GetSide(point) && planes[3].GetSide(point) && planes[4].GetSide(point) && planes[5].GetSide(point));
    }

    public static bool PointInFrustum(Vector3 cameraPos, Vector3 cameraForwards, Vector3 cameraRight, Vector3 cameraUp, bool orthographic, float orthographicSize, float aspect, float fieldOfView, float nearClipPlane, float farClipPlane, Vector3 point, Plane[] frustumPlanes)
    {
        CalculateFrustumPlanes(cameraPos, cameraForwards, cameraRight, cameraUp, orthographic, orthographicSize, aspect, fieldOfView, nearClipPlane, farClipPlane, frustumPlanes);
        
        return TestPlanesPoint(frustumPlanes, point);
    }

    /// <summary>
    /// Returns false for a null collider, but only after the planes have already been rewritten.
    /// </summary>
    public static bool ObjectInFrustum(Camera camera, Collider collider, Plane[] frustumPlanes)
    {
        CalculateFrustumPlanes(camera, frustumPlanes);

        return (collider != null) ? GeometryUtility.TestPlanesAABB(frustumPlanes, collider.bounds) : false;
    }

    /// <summary>
    /// Copies the side planes out of the shared array by slot, and always returns true.
    /// </summary>
    public static bool GetCameraPlanes(Camera cam, Transform camTrans, ref Plane top, ref Plane bottom, ref Plane left, ref Plane right, Plane[] frustumPlanes)
	{
        CalculateFrustumPlanes(cam, frustumPlanes);

        top = frustumPlanes[3];
        bottom = frustumPlanes[2];
        left = frustumPlanes[0];
        right = frustumPlanes[1];

		return true;
	}
	
	/// <summary>
	/// Returns how far to slide the camera along its right axis so the points have equal margins to
	/// the left and right planes.
	/// </summary>
	public static float CalculateCameraXTranslationToFramePoints(Camera cam, Transform camTrans, Vector3[] pointsOfInterest, int numPointsOfInterest, Plane[] frustumPlanes)
	{
		Plane topPlane = new Plane();
		Plane bottomPlane = new Plane();
		Plane leftPlane = new Plane();
		Plane rightPlane = new Plane();
		
		if((numPointsOfInterest > 0) && (GetCameraPlanes(cam, camTrans, ref topPlane, ref bottomPlane, ref leftPlane, ref rightPlane, frustumPlanes) == true))
		{
			float leftDistance = float.MaxValue;
			float rightDistance = float.MaxValue;
			
			for(int loop = 0; loop < numPointsOfInterest; loop++)
			{
				Vector3 point = pointsOfInterest[loop];
				
				// Keeps the smallest signed distance, which is the point nearest to, or furthest
				// outside, each side.
				leftDistance = Mathf.Min(leftDistance, leftPlane.GetDistanceToPoint(point));
				rightDistance = Mathf.Min(rightDistance, rightPlane.GetDistanceToPoint(point));
			}
			
			// The result is the horizontal half field of view, and zero for orthographic planes.
			// Moving sideways by t changes the plane distance by t·cos of this angle.
			float leftAngle = PI_D2 - Mathf.Abs(Mathf.Acos(Vector3.Dot(camTrans.forward, leftPlane.normal)));
			float rightAngle = PI_D2 - Mathf.Abs(Mathf.Acos(Vector3.Dot(camTrans.forward, rightPlane.normal)));
			
			float translationForLeft = (leftDistance / Mathf.Cos(leftAngle));
			float translationForRight = (rightDistance / Mathf.Cos(rightAngle));
			
			// If we move along the right direction our distance from the left plane will diminish, and vice versa.
			// To center use half of result from subtracting right distance from left distance
			return ((translationForLeft - translationForRight) * 0.5f);
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// Returns the move along the camera's forward vector, flattened onto the horizontal plane,
	/// that equalises the smallest top and bottom margins.
	/// </summary>
	public static float CalculateCameraZTranslationToFramePoints(Camera cam, Transform camTrans, Vector3[] pointsOfInterest, int numPointsOfInterest, Plane[] frustumPlanes)
	{
		Plane topPlane = new Plane();
		Plane bottomPlane = new Plane();
		Plane leftPlane = new Plane();
		Plane rightPlane = new Plane();
		
		if((numPointsOfInterest > 0) && (GetCameraPlanes(cam, camTrans, ref topPlane, ref bottomPlane, ref leftPlane, ref rightPlane, frustumPlanes) == true))
		{
			float topDistance = float.MaxValue;
			float bottomDistance = float.MaxValue;
			
			for(int loop = 0; loop < numPointsOfInterest; loop++)
			{
				Vector3 point = pointsOfInterest[loop];
				
				topDistance = Mathf.Min(topDistance, topPlane.GetDistanceToPoint(point));
				bottomDistance = Mathf.Min(bottomDistance, bottomPlane.GetDistanceToPoint(point));
			}
			
			Vector3 forwardVector = camTrans.forward;
			
			if(FlattenNormaliseVectorInY(ref forwardVector) == true)
			{
				// Moving the camera by t along the flattened forward vector changes a plane's
				// distance to a point by t times this value, so setting top + t·dotTop equal to
				// bottom + t·dotBottom gives the returned t.
				float dotTop = -Vector3.Dot(topPlane.normal, forwardVector);
				float dotBottom = -Vector3.Dot(bottomPlane.normal, forwardVector);
				
				// translate along forward vector based on distance between dot products of the plane vectors and main direction
				if(Mathf.Approximately(dotTop, dotBottom) == false)
				{
					return ((bottomDistance - topDistance) / (dotTop - dotBottom));
				}
			}
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// Returns a pitch in degrees that aims forward at the bisector of the lowest and highest
	/// points, using only their Y and Z in camera space.
	/// </summary>
	public static float CalculateCameraXRotationToFramePoints(Camera cam, Transform camTrans, Vector3[] pointsOfInterest, int numPointsOfInterest)
	{
        if(numPointsOfInterest > 0)
		{
			float minRotHeight = float.MinValue;
			float maxRotHeight = float.MaxValue;
			
			Vector3 minDir = new Vector3();
			Vector3 maxDir = new Vector3();
			
			for(int loop = 0; loop < numPointsOfInterest; loop++)
			{
				Vector3 point = pointsOfInterest[loop];
				Vector3 localPoint = camTrans.InverseTransformPoint(point);
				
				// A point behind or level with the camera stops the search at once with 90.
				if(localPoint.z > 0.0f)
				{
					if(localPoint.y < maxRotHeight)
					{
						maxRotHeight = localPoint.y;
                        minDir.Set(0.0f, localPoint.y, localPoint.z);
					}
					
					if(localPoint.y > minRotHeight)
					{
						minRotHeight = localPoint.y;
						maxDir.Set(0.0f, localPoint.y, localPoint.z);
					}
				}
				else
				{
                    return 90f;
				}	
			}
			
			minDir.Normalize();
			maxDir.Normalize();
			
			// Example: local points (0,0,1) and (0,1,1) bisect at 22.5° above forward, which
			// returns -22.5 because a direction above forward gets a negative sign.
			Vector3 avgDir = Vector3.Slerp(minDir, maxDir, 0.5f);
			float radians = Mathf.Acos(Vector3.Dot(avgDir, Vector3.forward));
			float sign = -Mathf.Sign(Vector3.Dot(avgDir, Vector3.up));
			float radToDeg = 180.0f / Mathf.PI;
			
			return (radians * sign * radToDeg);
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// Returns how far the camera can move along forward before the point reaches the plane minus
	/// extraWidth, e.g. margin 3, extraWidth 1, half angle 30° gives 2/0.5 = 4.
	/// </summary>
	public static float CalculateCameraZTranslationToFramePoint(Transform camTrans, Plane plane, Vector3 point, float extraWidth)
	{		
		// This gives us our delta angle between camera look vector and plane normal, and ignores "handedness"
		float camToNormalAngle = PI_D2 - Mathf.Abs(Mathf.Acos(Vector3.Dot(camTrans.forward, plane.normal)));
		
		// Calculate the 'distance' to travel horizontally across the plane to cover the shortest distance across the plane to encompass the required distance
		// This distance could then be used in conjunction with the forward vector of the camera to move it.
		// Distance along the Direction vector to move an amount along a normal represented by (distance_d * (1.0f / sin(dotProdDelta)))
		float singleMoveDist = Mathf.Sin(camToNormalAngle);
		float sepVectorDist = plane.GetDistanceToPoint(point) - extraWidth;
		float moveBackDist = sepVectorDist / singleMoveDist;
		return moveBackDist;
	}
	
	/// <summary>
	/// A single point counts only when allowZoomOnSinglePoint is set. The result is the smallest
	/// offset over every point and all four side planes, so the tightest constraint decides.
	/// </summary>
	public static float CalculateCameraLocalZTranslationToFramePoints(Camera cam, Transform camTrans, Vector3[] pointsOfInterest, int numPointsOfInterest, float extraWidth, bool allowZoomOnSinglePoint, Plane[] frustumPlanes)
	{
		if(numPointsOfInterest > ((allowZoomOnSinglePoint == true) ? 0 : 1))
		{
			Plane topPlane = new Plane();
			Plane bottomPlane = new Plane();
			Plane leftPlane = new Plane();
			Plane rightPlane = new Plane();
			
			if(GetCameraPlanes(cam, camTrans, ref topPlane, ref bottomPlane, ref leftPlane, ref rightPlane, frustumPlanes) == true)
			{
				float offset = float.MaxValue;
	
				for(int loop = 0; loop < numPointsOfInterest; loop++)
				{
					Vector3 point = pointsOfInterest[loop];
					
					float offsetLeft = CalculateCameraZTranslationToFramePoint(camTrans, leftPlane, point, extraWidth);
					float offsetRight = CalculateCameraZTranslationToFramePoint(camTrans, rightPlane, point, extraWidth);
					float offsetTop = CalculateCameraZTranslationToFramePoint(camTrans, topPlane, point, extraWidth);
					float offsetBottom = CalculateCameraZTranslationToFramePoint(camTrans, bottomPlane, point, extraWidth);
					
					// This allocates a new four-element array for each point.
					float lowestOffset = Mathf.Min(new float[] { offsetLeft, offsetRight, offsetTop, offsetBottom });
					offset = Mathf.Min(offset, lowestOffset);
				}
				
				return offset;
			}
		}
		
		return 0.0f;
	}

	/// <summary>
	/// Zeroes Y and normalises the rest. A vertical input has zero length, so it returns false and
	/// leaves the vector with its Y zeroed but not normalised.
	/// </summary>
	public static bool FlattenNormaliseVectorInY(ref Vector3 vec)
	{
		vec.y = 0.0f;
        float vecMag = vec.magnitude;

		if(vecMag > 0.0f)
		{
            vec = vec / vecMag;
			return true;
		}

		return false;
	}
}
