/*
 * Static geometry helpers for boxes, ellipsoids and capsules placed by position and rotation
 * without scale: point containment, segment hits and closest surface points, plus the 0–1 easing
 * curves that Blender uses. Most shape queries accept either a Transform, reduced by
 * MatrixNoScale, or a prebuilt matrix. They invert it to bring their inputs into the shape's
 * frame, and for ellipsoids they also divide by halfExtents so the shape becomes a unit sphere.
 * Results are mapped back through the matrix into world space. Segment hits arrive through the
 * NewIntersection callback or as a bool, and ClosestPointOnCollider sends a Collider to the
 * matching closest-point routine.
 */
using UnityEngine;

/// <summary>
/// Static methods for generic math functions.
/// </summary>
public class LanranixMath {
	
	/// <summary>
	/// Inside or Outside tells whether the test point lay within the collider; Error marks a
	/// collider type with no handler.
	/// </summary>
	public enum ClosestPointReturn {
		Inside,
		Outside,
		Error
	};

	public enum IntersectionType {
		Enter,
		Exit
	};

	/// <summary>
	/// The callback forms of RayIntersectsSphere and RayIntersectsCuboid call this at most twice
	/// per query, passing the Enter hit before the Exit hit.
	/// </summary>
	public delegate void NewIntersection(Intersection intersection);

	/// <summary>
	/// m_position is in world space, and m_alpha is the world distance from rayStart along the
	/// segment, not a 0–1 fraction as in RayIntersectsPlane.
	/// </summary>
	public struct Intersection {
		public Vector3 m_position;
		public float m_alpha;
		public IntersectionType m_type;
	}

	// Returns absolute value of each element of v
	public static Vector3 AbsPerElem (Vector3 v) {
		return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
	}
	
	public static Vector4 AbsPerElem(Vector4 v) {
		return new Vector4(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z), Mathf.Abs(v.w));
	}
	
	// Perform an element-by-element divide between two vectors
	public static Vector3 DivPerElem(Vector3 numerator, Vector3 denominator) {
		// A zero denominator component gives an infinite or NaN result, and the shape queries
		// divide by halfExtents, so its components must be nonzero.
		return new Vector3(numerator.x / denominator.x, numerator.y / denominator.y, numerator.z / denominator.z);
	}
	
	public static Vector4 DivPerElem(Vector4 numerator, Vector4 denominator) {
		return new Vector4(numerator.x / denominator.x, numerator.y / denominator.y, numerator.z / denominator.z, numerator.w / denominator.w);
	}
	
	// Perform an element-by-element multiply between two vectors
	public static Vector3 MulPerElem(Vector3 l, Vector3 r) {
		return new Vector3(l.x * r.x, l.y * r.y, l.z * r.z);
	}
	
	public static Vector4 MulPerElem(Vector4 l, Vector4 r) {
		return new Vector4(l.x * r.x, l.y * r.y, l.z * r.z, l.w * r.w);
	}
	
	// Clamp each element of a vector between min and max
	public static Vector3 ClampPerElem(Vector3 v, Vector3 min, Vector3 max) {
		return new Vector3(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y), Mathf.Clamp(v.z, min.z, max.z));
	}
	
	// Select the smallest of each pair of elements in two vectors
	public static Vector3 SelectMinPerElem(Vector3 a, Vector3 b) {
		return new Vector3(a.x < b.x ? a.x : b.x, a.y < b.y ? a.y : b.y, a.z < b.z ? a.z : b.z);
	}
	
	// return index of smallest element of v
	public static int MinElemIndex (Vector3 v) {
		// The comparisons are strict, so ties go to the later axis: (1,1,2) gives 1 and (2,2,2)
		// gives 2.
		if (v.x < v.y) {
			return v.x < v.z? 0: 2;
		}
		return v.y < v.z? 1: 2;
	}
	
	// Gets the smallest element of the vector
	public static float MinElem (Vector3 v) {
		return v[LanranixMath.MinElemIndex(v)];
	}
	
	// return index of largest element of v
	public static int MaxElemIndex (Vector3 v) {
		if (v.x > v.y) {
			return v.x > v.z? 0: 2;
		}
		return v.y > v.z? 1: 2;
	}
	
	// Gets the largest element of the vector
	public static float MaxElem (Vector3 v) {
		return v[LanranixMath.MaxElemIndex(v)];
	}

	// Create a matrix from a transform ignoring local scale
	public static Matrix4x4 MatrixNoScale(Transform transform) {
		// The matrix uses world position and rotation with unit scale, so any halfExtents used
		// with it are in world units and ignore the transform's scale.
		return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
	}
	
	// Determines whether a point is inside a box
	public static bool PointInCuboid(Vector3 point, Transform transform, Vector3 halfExtents) {
		return PointInCuboid (point, MatrixNoScale (transform), halfExtents);
	}

	public static bool PointInCuboid(Vector3 point, Matrix4x4 matNoScale, Vector3 halfExtents) {
		Matrix4x4 worldToLocalNoScale = matNoScale.inverse;

		Vector3 localPoint = worldToLocalNoScale.MultiplyPoint3x4(point);
		// The box is centred on the matrix origin and the test is inclusive, so a point lying
		// exactly on a face counts as inside.
		return !(Mathf.Abs(localPoint.x) > halfExtents.x || Mathf.Abs(localPoint.y) > halfExtents.y || Mathf.Abs(localPoint.z) > halfExtents.z);
	}
	
	// Determines whether a point is inside a sphere, also known as a point-in-ellipsoid test when halfExtents aren't balanced
	public static bool PointInSphere(Vector3 point, Transform transform, Vector3 halfExtents) {
		return PointInSphere (point, MatrixNoScale (transform), halfExtents);
	}

	public static bool PointInSphere(Vector3 point, Matrix4x4 matNoScale, Vector3 halfExtents) {
		Matrix4x4 worldToLocalNoScale = matNoScale.inverse;
		
		// With halfExtents (2,1,1), a local point (1.5,0,0) becomes (0.75,0,0) with squared length
		// 0.5625, so it is inside; a point on the boundary also counts as inside.
		Vector3 localPoint = DivPerElem(worldToLocalNoScale.MultiplyPoint3x4(point), halfExtents);
		return localPoint.sqrMagnitude <= 1f;
	}

	// Finds if a ray hits a unit size box ranging from -1 to 1 on all axii
	public static bool RayIntersectsUnitBox(Vector3 rayStart, Vector3 rayEnd) {			
		Vector3 boxHalfExtents = Vector3.one;
		Vector3 boxSizeVec = -Vector3.one;

		// Separating-axis test of a segment against the box spanning -1..1: center comes out as
		// zero and ext as one, e is the half segment vector and d is the segment midpoint.
		Vector3 center = (boxHalfExtents+boxSizeVec)*0.5f;
		Vector3 e = (rayEnd-rayStart)*0.5f;
		Vector3 d = e+rayStart-center;
		Vector3 ext = boxHalfExtents-center;
		Vector3 ad = AbsPerElem(e);
		Vector3 da = AbsPerElem(d);
		
		if(da.x > ad.x+ext.x) return false;
		if(da.y > ad.y+ext.y) return false;
		if(da.z > ad.z+ext.z) return false;
		
		// After the three box axes, the cross products of the segment direction with each axis are
		// tried; the comparisons are strict, so a segment that only touches a face returns true.
		if(Mathf.Abs(d.y*e.z-d.z*e.y) > ext.y*ad.z+ext.z*ad.y) return false;
		if(Mathf.Abs(d.x*e.z-d.z*e.x) > ext.x*ad.z+ext.z*ad.x) return false;
		if(Mathf.Abs(d.x*e.y-d.y*e.x) > ext.x*ad.y+ext.y*ad.x) return false;
		
		return true;
	}
	
	// Determines if a ray intersects a plane
	public static bool RayIntersectsPlane(Vector3 rayStart, Vector3 rayEnd, Vector3 planePosition, Vector3 planeNormal, ref Vector3 intersectionPosition, ref float intersectionAlpha) {
		// dir is not normalised, so intersectionAlpha is a fraction of the segment: start (0,0,0),
		// end (0,10,0) and a plane at (0,4,0) with normal up give d 10, p 4 and alpha 0.4.
		Vector3 dir = rayEnd-rayStart;
		float d = Vector3.Dot(dir, planeNormal);
		
		if(d != 0f) {
			float a = Vector3.Dot(rayStart, planeNormal);
			float p = Vector3.Dot(planePosition, planeNormal);
			// Both outputs are written whenever the segment is not parallel, even if the method
			// then returns false; a parallel segment leaves them untouched.
			intersectionAlpha = (p - a) / d;
			intersectionPosition = rayStart + dir * intersectionAlpha;
			
			return intersectionAlpha >= 0f && intersectionAlpha <= 1f;
		}
		
		return false;
	}
	
	// Generates enter and exit intersections from ray and sphere, also known as a point-in-ellipsoid test when halfExtents aren't balanced
	public static void RayIntersectsSphere(Vector3 rayStart, Vector3 rayEnd, Transform transform, Vector3 halfExtents, NewIntersection newIntersectionCallback) {
		RayIntersectsSphere (rayStart, rayEnd, MatrixNoScale(transform), halfExtents, newIntersectionCallback);
	}

	public static void RayIntersectsSphere(Vector3 rayStart, Vector3 rayEnd, Matrix4x4 matNoScale, Vector3 halfExtents, NewIntersection newIntersectionCallback) {
		// ray keeps the world direction and rayLengthSqr the squared world length, while the local
		// copies live in a frame where the ellipsoid is the unit sphere at the origin.
		Matrix4x4 worldToLocalNoScale = matNoScale.inverse;

		Vector3 ray = rayEnd - rayStart;
		float rayLengthSqr = ray.sqrMagnitude;
		ray.Normalize();
		Vector3 rayStartLocal = DivPerElem(worldToLocalNoScale.MultiplyPoint3x4(rayStart), halfExtents);
		Vector3 rayEndLocal = DivPerElem(worldToLocalNoScale.MultiplyPoint3x4(rayEnd), halfExtents);
		Vector3 rayLocal = rayEndLocal-rayStartLocal;
		
		if (rayLocal.sqrMagnitude > 0f) {
			rayLocal.Normalize();
			float aa = Vector3.Dot(rayLocal, rayLocal);
			float bb = 2f * Vector3.Dot(rayLocal, rayStartLocal);
			float cc = Vector3.Dot(rayStartLocal, rayStartLocal) - 1f;
			// Because rayLocal is normalised, aa is 1; a negative discriminant means the line
			// misses and nothing is reported, and zero means a tangent touch.
			float discriminant = bb * bb - 4f * aa * cc;
			
			// Intersection
			if (discriminant >= 0f) {
				float discriminantSqrt = Mathf.Sqrt(discriminant);
				aa = 1f / (2f * aa); 
				// alpha2 is the smaller root, where the line enters, and alpha1 is where it
				// leaves.
				float alpha1 = (-bb + discriminantSqrt) * aa;
				float alpha2 = (-bb - discriminantSqrt) * aa;
				Vector3 p1 = MulPerElem(rayStartLocal + rayLocal * alpha1, halfExtents);
				Vector3 p2 = MulPerElem(rayStartLocal + rayLocal * alpha2, halfExtents);
				p1 = matNoScale.MultiplyPoint3x4(p1);
				p2 = matNoScale.MultiplyPoint3x4(p2);
				// The scaling distorts local distances, so hits are mapped back to world space and
				// measured along the world direction; comparing squares with rayLengthSqr keeps
				// only those between 0 and the segment length.
				float a1 = Vector3.Dot(p1 - rayStart, ray);
				float a2 = Vector3.Dot(p2 - rayStart, ray);

				// Each end is checked on its own, so a segment that starts inside reports only
				// Exit and one that ends inside reports only Enter.
				if (a2 >= 0f && a2 * a2 <= rayLengthSqr) {
					Intersection i = new Intersection();
					i.m_position = p2;
					i.m_alpha = a2;
					i.m_type = IntersectionType.Enter;
					newIntersectionCallback(i);
				}
				if (a1 >= 0f && a1 * a1 <= rayLengthSqr) {
					Intersection i = new Intersection();
					i.m_position = p1;
					i.m_alpha = a1;
					i.m_type = IntersectionType.Exit;
					newIntersectionCallback(i);
				}
			}
		}
	}

	// Determines if a line intersects a sphere, also known as a point-in-ellipsoid test when halfExtents aren't balanced
	public static bool RayIntersectsSphere(Vector3 rayStart, Vector3 rayEnd, Transform transform, Vector3 halfExtents) {
		return RayIntersectsSphere (rayStart, rayEnd, MatrixNoScale(transform), halfExtents);
	}

	public static bool RayIntersectsSphere(Vector3 rayStart, Vector3 rayEnd, Matrix4x4 matNoScale, Vector3 halfExtents) {
		// Follows the same steps as the callback form but only asks whether an entry or exit lies
		// on the segment, so a segment wholly inside the ellipsoid returns false.
		Matrix4x4 worldToLocalNoScale = matNoScale.inverse;
		
		Vector3 ray = rayEnd - rayStart;
		float rayLengthSqr = ray.sqrMagnitude;
		ray.Normalize();
		Vector3 rayStartLocal = DivPerElem(worldToLocalNoScale.MultiplyPoint3x4(rayStart), halfExtents);
		Vector3 rayEndLocal = DivPerElem(worldToLocalNoScale.MultiplyPoint3x4(rayEnd), halfExtents);
		Vector3 rayLocal = rayEndLocal-rayStartLocal;
		
		if (rayLocal.sqrMagnitude > 0f) {
			rayLocal.Normalize();
			float aa = Vector3.Dot(rayLocal, rayLocal);
			float bb = 2f * Vector3.Dot(rayLocal, rayStartLocal);
			float cc = Vector3.Dot(rayStartLocal, rayStartLocal) - 1f;
			float discriminant = bb * bb - 4f * aa * cc; 
			
			// Intersection
			if (discriminant >= 0f) {
				float discriminantSqrt = Mathf.Sqrt(discriminant);
				aa = 1f / (2f * aa); 
				float alpha1 = (-bb + discriminantSqrt) * aa;
				float alpha2 = (-bb - discriminantSqrt) * aa;
				Vector3 p1 = MulPerElem(rayStartLocal + rayLocal * alpha1, halfExtents);
				Vector3 p2 = MulPerElem(rayStartLocal + rayLocal * alpha2, halfExtents);
				p1 = matNoScale.MultiplyPoint3x4(p1);
				p2 = matNoScale.MultiplyPoint3x4(p2);
				float a1 = Vector3.Dot(p1 - rayStart, ray);
				float a2 = Vector3.Dot(p2 - rayStart, ray);

				// Return true if intersection either start or end lies inside the line segment
				if (a2 >= 0f && a2 * a2 <= rayLengthSqr || a1 >= 0f && a1 * a1 <= rayLengthSqr) {
					return true;
				}
			}
		}
		
		return false;
	}

	// Generates enter and exit intersections from ray and cuboid
	public static void RayIntersectsCuboid(Vector3 rayStart, Vector3 rayEnd, Transform transform, Vector3 halfExtents, NewIntersection newIntersectionCallback) {
		RayIntersectsCuboid(rayStart, rayEnd, MatrixNoScale (transform), halfExtents, newIntersectionCallback);
	}

	public static void RayIntersectsCuboid(Vector3 rayStart, Vector3 rayEnd, Matrix4x4 matNoScale, Vector3 halfExtents, NewIntersection newIntersectionCallback) {
		// The box is centred on the matrix origin; dividing by halfExtents maps it onto the -1..1
		// box, so RayIntersectsUnitBox can reject misses before the clipping below.
		Matrix4x4 worldToLocalNoScale = matNoScale.inverse;
		
		Vector3 ray = rayEnd - rayStart;
		float rayLengthSqr = ray.sqrMagnitude;
		ray.Normalize();
		Vector3 rayStartLocal = DivPerElem(worldToLocalNoScale.MultiplyPoint3x4(rayStart), halfExtents);
		Vector3 rayEndLocal = DivPerElem(worldToLocalNoScale.MultiplyPoint3x4(rayEnd), halfExtents);
		Vector3 rayLocal = rayEndLocal-rayStartLocal;
		
		if (rayLocal.sqrMagnitude > 0f) {
			rayLocal.Normalize();
			
			if (RayIntersectsUnitBox(rayStartLocal, rayEndLocal)) {
				float t1, t2, t3, t4, t5, t6;
				// Slab method: index puts the near face first (-1 for a positive component, +1 for
				// a negative one), giving an entry and then an exit per axis; a local start
				// (-3,0,0) with direction (1,0,0) gives t1 2 and t2 4.
				float[] signs = new float[2]{-1f, 1f};
				int index;
				
				if (rayLocal.x != 0f) {
					index = rayLocal.x < 0f? 1: 0;
					t1 = (signs[index]-rayStartLocal.x) / rayLocal.x;
					t2 = (signs[1-index]-rayStartLocal.x) / rayLocal.x;
				} else {
					// A zero component means the segment is parallel to that slab, so that axis is
					// left unbounded and only the other axes limit the interval.
					t1 = float.MinValue;
					t2 = float.MaxValue;
				}
				
				if (rayLocal.y != 0f) {
					index = rayLocal.y < 0f? 1: 0;
					t3 = (signs[index]-rayStartLocal.y) / rayLocal.y;
					t4 = (signs[1-index]-rayStartLocal.y) / rayLocal.y;
				} else {
					t3 = float.MinValue;
					t4 = float.MaxValue;
				}
				
				if (rayLocal.z != 0f) {
					index = rayLocal.z < 0f? 1: 0;
					t5 = (signs[index]-rayStartLocal.z) / rayLocal.z;
					t6 = (signs[1-index]-rayStartLocal.z) / rayLocal.z;
				} else {
					t5 = float.MinValue;
					t6 = float.MaxValue;
				}
				
				// The latest entry and the earliest exit over all axes bound the part of the line
				// inside the box; t1 becomes Enter and t2 becomes Exit.
				if (t1 < t3) t1 = t3;
				if (t1 < t5) t1 = t5;
				if (t2 > t4) t2 = t4;
				if (t2 > t6) t2 = t6;
				
				Vector3 p1 = MulPerElem(rayLocal*t1 + rayStartLocal, halfExtents);
				Vector3 p2 = MulPerElem(rayLocal*t2 + rayStartLocal, halfExtents);
				p1 = matNoScale.MultiplyPoint3x4(p1);
				p2 = matNoScale.MultiplyPoint3x4(p2);
				float a1 = Vector3.Dot(p1 - rayStart, ray);
				
				if (a1 >= 0f && a1 * a1 <= rayLengthSqr) {
					Intersection i = new Intersection();
					i.m_position = p1;
					i.m_alpha = a1;
					i.m_type = IntersectionType.Enter;
					newIntersectionCallback(i);
				}
				
				a1 = Vector3.Dot(p2 - rayStart, ray);
				if (a1 >= 0f && a1 * a1 <= rayLengthSqr) {
					Intersection i = new Intersection();
					i.m_position = p2;
					i.m_alpha = a1;
					i.m_type = IntersectionType.Exit;
					newIntersectionCallback(i);
				}
			}
		}
	}

	#region Blending functions

	// Quadratic blending
	public static float SquareBlend(float t) {
		return t * t;
	}

	// Blends a float from 0-1 applying cos curve. 0 maps to 0, 0.5 maps to 0.5, 1 maps to 1
	public static float CosBlend(float t) {
		// Eases in and out with the input clamped: t 0.25 gives cos(0.75π) ≈ -0.707, so the result
		// is (-0.707+1)/2 ≈ 0.146.
		return (Mathf.Cos(Mathf.Clamp01(1f - t) * Mathf.PI) + 1f) / 2f;
	}

	#endregion Blending functions

	#region Closest Point
	
	public static bool ClosestPointOnCuboid(Vector3 pointWS, Transform transform, Vector3 centerLS, Vector3 halfExtents, out Vector3 outPos) {
		return ClosestPointOnCuboid(pointWS, MatrixNoScale(transform), centerLS, halfExtents, out outPos);
	}
	
	/// <summary>
	/// centerLS offsets the box within the unscaled frame; returns true when the point was inside
	/// or on the surface, and outPos is then moved to the nearest face.
	/// </summary>
	public static bool ClosestPointOnCuboid(Vector3 pointWS, Matrix4x4 matNoScale, Vector3 centerLS, Vector3 halfExtents, out Vector3 outPos) {
		bool wasInside = false;
		
		Matrix4x4 worldToLocalNoScale = matNoScale.inverse;
		
		Vector3 pointInCuboidSpace = worldToLocalNoScale.MultiplyPoint3x4(pointWS);
		
		Vector3 cuboidMin = centerLS-halfExtents;
		Vector3 cuboidMax = centerLS+halfExtents;
		
		Vector3 closestPointInCuboidSpace = ClampPerElem(pointInCuboidSpace, cuboidMin, cuboidMax);
		
		// Clamping leaves the point unchanged only when it lies inside or on the box; otherwise
		// the clamped point is already the nearest surface point.
		if (closestPointInCuboidSpace == pointInCuboidSpace) {	// Inside
			wasInside = true;
			
			// Find closest exit point
			Vector3 positionClampedMin = cuboidMin - pointInCuboidSpace;
			Vector3 positionClampedMax = cuboidMax - pointInCuboidSpace;
			Vector3 positionClampedAbsMin = AbsPerElem(positionClampedMin);
			Vector3 positionClampedAbsMax = AbsPerElem(positionClampedMax);
			
			// For a point inside, the nearest face has the smallest gap: halfExtents (1,2,3),
			// centre zero and point (0.8,0,0) give gaps (1.8,2,3) to the min side and (0.2,2,3) to
			// the max side, so x snaps to 1; equal gaps pick the max face.
			Vector3 positionClampedAbsMinMax = SelectMinPerElem(positionClampedAbsMin,positionClampedAbsMax);
			
			int xyz = MinElemIndex(positionClampedAbsMinMax);
			
			closestPointInCuboidSpace[xyz] = positionClampedAbsMin[xyz] < positionClampedAbsMax[xyz] ? cuboidMin[xyz] : cuboidMax[xyz];
		}
		
		outPos = matNoScale.MultiplyPoint3x4(closestPointInCuboidSpace);
		
		return wasInside;
	}
	
	public static bool ClosestPointOnSphere(Vector3 pointWS, Transform transform, Vector3 centerLS, Vector3 halfExtents, out Vector3 outPos) {
		return ClosestPointOnSphere(pointWS, MatrixNoScale(transform), centerLS, halfExtents, out outPos);
	}
	
	public static bool ClosestPointOnSphere(Vector3 pointWS, Matrix4x4 matNoScale, Vector3 centerLS, Vector3 halfExtents, out Vector3 outPos) {
		Matrix4x4 worldToLocalNoScale = matNoScale.inverse;
		
		// Centred on centerLS and divided by halfExtents, the shape becomes a unit sphere;
		// normalising projects the point onto it, and a point exactly at the centre uses +Z.
		Vector3 pointInSphereSpace = DivPerElem(worldToLocalNoScale.MultiplyPoint3x4(pointWS)-centerLS,halfExtents);
		bool wasInside = pointInSphereSpace.sqrMagnitude <= 1.0f;
		
		Vector3 closestPointInSphereSpace = pointInSphereSpace.sqrMagnitude != 0.0f? pointInSphereSpace.normalized: Vector3.forward;
		
		outPos = matNoScale.MultiplyPoint3x4(MulPerElem(closestPointInSphereSpace,halfExtents)+centerLS);
		
		return wasInside;
	}
	
	public static bool ClosestPointOnCapsule(Vector3 pointWS, Transform transform, Vector3 centerLS, Vector3 halfExtents, float height, int directionAxisLSIndex, out Vector3 outPos) {
		return ClosestPointOnCapsule(pointWS, MatrixNoScale(transform), centerLS, halfExtents, height, directionAxisLSIndex, out outPos);
	}
	
	public static bool ClosestPointOnCapsule(Vector3 pointWS, Matrix4x4 matNoScale, Vector3 centerLS, Vector3 halfExtents, float height, int directionAxisLSIndex, out Vector3 outPos) {
		Matrix4x4 worldToLocalNoScale = matNoScale.inverse;
		
		Vector3 pointInCapsuleSpace = worldToLocalNoScale.MultiplyPoint3x4(pointWS)-centerLS;
		
		// halfExtents on the capsule axis acts as the cap radius, so tipsHeight is the straight
		// spine length: height 4 and radius 1 give 2, a spine from -1 to 1; a height below the
		// diameter clamps to 0.
		float tipsHeight = Mathf.Max(0f, height - halfExtents[directionAxisLSIndex]*2f);
		float halfTipsHeight = tipsHeight*0.5f;
		
		Vector3 direction = Vector3.zero;
		direction[directionAxisLSIndex] = 1f;
		
		// Beyond the spine end the point is matched against the cap, treated as an ellipsoid
		// centred at that end, so y 1.5 uses the cap at y 1; Mathf.Sign returns 1 for zero, so
		// with no spine a point on the centre plane uses the upper cap.
		if (Mathf.Abs(pointInCapsuleSpace[directionAxisLSIndex]) >= halfTipsHeight) {
			Vector3 capsuleInternalTipPoint = direction*halfTipsHeight*Mathf.Sign(pointInCapsuleSpace[directionAxisLSIndex]);
			
			pointInCapsuleSpace -= capsuleInternalTipPoint;
			
			Vector3 pointInSphereSpace = DivPerElem(pointInCapsuleSpace,halfExtents);
			bool wasInsideCap = pointInSphereSpace.sqrMagnitude <= 1.0f;
			
			Vector3 closestPointInCapSpace = pointInSphereSpace.sqrMagnitude != 0.0f ? pointInSphereSpace.normalized : Vector3.forward;
			
			outPos = matNoScale.MultiplyPoint3x4(MulPerElem(closestPointInCapSpace,halfExtents)+centerLS+capsuleInternalTipPoint);
			
			return wasInsideCap;
		}
		
		Vector3 capsuleSpineProjectedPoint = direction*pointInCapsuleSpace[directionAxisLSIndex];
		// Alongside the spine the axis component is dropped and the radial part is projected onto
		// the wall, then capsuleSpineProjectedPoint restores the height.
		Vector3 capsuleInternalPoint = pointInCapsuleSpace - direction*Vector3.Dot(pointInCapsuleSpace, direction);
		
		Vector3 pointWorldSpace = DivPerElem(capsuleInternalPoint,halfExtents);
		
		bool wasInside = pointWorldSpace.sqrMagnitude <= 1.0f;
		
		Vector3 radialDirection = Vector3.zero;
		// A point exactly on the spine has no radial direction, so the next axis is used instead,
		// which is +Z for a Y capsule.
		radialDirection[(directionAxisLSIndex + 1) % 3] = 1.0f;
		Vector3 closestPointInSphereSpace = pointWorldSpace.sqrMagnitude != 0.0f? pointWorldSpace.normalized: radialDirection;
		
		outPos = matNoScale.MultiplyPoint3x4(MulPerElem(closestPointInSphereSpace,halfExtents)+centerLS+capsuleSpineProjectedPoint);
		
		return wasInside;
	}
	
	/// <summary>
	/// Each shape gets an unscaled matrix built from the collider's transform, so the transform's
	/// scale is ignored; box size is halved into half extents and the radius fills all three
	/// components.
	/// </summary>
	public static ClosestPointReturn ClosestPointOnCollider(Collider c, Vector3 testPos, out Vector3 outPos, bool errorOnUnsupported = true) {
		BoxCollider colliderAsBox = c as BoxCollider;
		if (colliderAsBox != null) {
			return LanranixMath.ClosestPointOnCuboid(testPos, Matrix4x4.TRS(c.transform.position,c.transform.rotation,Vector3.one), colliderAsBox.center, colliderAsBox.size*0.5f, out outPos) ? ClosestPointReturn.Inside : ClosestPointReturn.Outside;
		}
		SphereCollider colliderAsSphere = c as SphereCollider;
		if (colliderAsSphere != null) {
			return LanranixMath.ClosestPointOnSphere(testPos, Matrix4x4.TRS(c.transform.position,c.transform.rotation,Vector3.one), colliderAsSphere.center, new Vector3(colliderAsSphere.radius, colliderAsSphere.radius, colliderAsSphere.radius), out outPos) ? ClosestPointReturn.Inside : ClosestPointReturn.Outside;
		}
		CapsuleCollider colliderAsCapsule = c as CapsuleCollider;
		if (colliderAsCapsule != null) {
			return LanranixMath.ClosestPointOnCapsule(testPos, Matrix4x4.TRS(c.transform.position,c.transform.rotation,Vector3.one), colliderAsCapsule.center, new Vector3(colliderAsCapsule.radius, colliderAsCapsule.radius, colliderAsCapsule.radius), colliderAsCapsule.height, colliderAsCapsule.direction, out outPos) ? ClosestPointReturn.Inside : ClosestPointReturn.Outside;
		}
		
		// Any other collider type returns Error with outPos set to testPos; passing
		// errorOnUnsupported as false skips the log entry.
		if (errorOnUnsupported) Debug.LogError("Collider type not supported [click me]", c);
		outPos = testPos;
		return ClosestPointReturn.Error;
	}
	
	#endregion Closest Point
}
