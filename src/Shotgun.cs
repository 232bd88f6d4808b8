/*
 * Picks what a shotgun blast hits. It checks every collider from HealthlyColliders that is in
 * range, either against the aim ray or against a flat cone around the gun's forward direction, and
 * never returns door hits. If nothing qualifies, it falls back to a single raycast along
 * finalAimDirection. Aim runs the same query to flag AI targets under the crosshair. When m_debug
 * is on, DUOUpdate draws the cone edges and colour-coded crosshairs that show how far each
 * collider got through those checks. The spread angle can be overridden from TuneableItemValues.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shotgun : SemiAutomaticGun
{
	public bool m_debug = false;

	/// <summary>
	/// Full cone width; the checks use half of it on each side of forward.
	/// </summary>
	[Tooltip("\"Field of View\" of the shotgun in degrees")]
	public float m_damageSpreadDeg = 20.0f;

	/// <summary>
	/// Last line-of-sight ray tested in the debug pass, drawn after that pass's loop.
	/// </summary>
	private Vector3 m_lastRayPos;
	private Vector3 m_lastRayDir;

	private Shotgun()
	{

	}

	protected override void Start()
	{
		base.Start();
	}

	protected override void Aim()
	{
		base.Aim();

		// Checked after base.Aim, so it reflects any aiming state the base just updated.
		if (aiming)
		{
			PlayerControl player = MovingEntity.GetPlayer(owner, true);
			if (player)
			{
				// Every AI-tagged hit that has an AimTarget is flagged, not just the nearest one.
				foreach (RaycastHit hit in GetHitColliders())
				{
					if (hit.collider.CompareTag("AI"))
					{
						AimTarget aimTarget = hit.collider.GetComponent<AimTarget>();
						if (aimTarget != null)
						{
							aimTarget.AimedOn = true;
						}
					}
				}
            }
        }
    }

    /// <summary>
    /// Lazy iterator: hits come out one by one as the caller enumerates, and the fallback raycast
    /// runs only once the loop has yielded nothing.
    /// </summary>
    protected override IEnumerable<RaycastHit> GetHitColliders()
	{
		// Spread uses the gun's flattened forward, but distances are measured from origin.
		Vector3 forwardNoY = new Vector3(this.transform.forward.x, 0.0f, this.transform.forward.z);
		float damageMaxDist = m_maxRange;

		bool hitObject = false;

		IEnumerator<KeyValuePair<Collider, Health>> enumerator = HealthlyColliders().GetEnumerator();

		while (enumerator.MoveNext())
		{
			Collider collider = enumerator.Current.Key; ;

			Vector3 directionToPotentialTarget = collider.transform.position - origin;
			Vector3 aimDirectionNoY = new Vector3(directionToPotentialTarget.x, 0.0f, directionToPotentialTarget.z);
			float sqrDistToAimTarget = directionToPotentialTarget.sqrMagnitude;
			bool hitDoor = false;

			// Compared squared: a range of 10 accepts a squared distance below 100.
			if (sqrDistToAimTarget < damageMaxDist * damageMaxDist && CheckValidPlayerCollider(collider))
			{
				Vector3 closestPoint;
				RaycastHit colliderHit;
				// The ray starts m_maxRange behind origin along aimDirection. A collider lying
				// right at origin can therefore still be struck along the aim line.
				if (LanranixMath.ClosestPointOnCollider(collider, origin, out closestPoint, false) == 0 &&
					collider.Raycast(new Ray(origin - (aimDirection * m_maxRange), aimDirection), out colliderHit, m_maxRange))
				{
					hitDoor = colliderHit.collider.gameObject.CompareTag("Door");
					if (!hitDoor)
					{
						hitObject = true;
						yield return colliderHit;
					}
				}
				else
				{
					// Colliders that fail the aim-line test get the cone test instead. It returns
					// a default hit whose collider is null when the target is outside the cone or
					// blocked.
					RaycastHit cursoryTargetInShotgunSpreadHit = CheckTargetInSpread(0.5f * m_damageSpreadDeg, collider, forwardNoY, damageMaxDist, directionToPotentialTarget, aimDirectionNoY);
					if (cursoryTargetInShotgunSpreadHit.collider != null)
					{
						hitDoor = cursoryTargetInShotgunSpreadHit.collider.gameObject.CompareTag("Door");
						if (!hitDoor)
						{
							hitObject = true;
							yield return cursoryTargetInShotgunSpreadHit;
						}
					}
				}
			}
		}

		//Don't hit nothing
		if (!hitObject)
		{
			Ray aimRay = new Ray(origin, finalAimDirection);
			RaycastHit Hit = new RaycastHit();
			if (Physics.Raycast(aimRay, out Hit, m_maxRange))
				yield return Hit;
		}
	}

	/// <summary>
	/// Returns false only for a player collider that is not in
	/// ColliderRegistry&lt;MovingEntity&gt;. Every non-player collider passes.
	/// </summary>
	private bool CheckValidPlayerCollider(Collider collider)
	{
		PlayerControl player = MovingEntity.GetPlayer(collider.gameObject, true);
		if (player != null &&
			!ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider))
		{
			return false;
		}

		return true;
	}

	private RaycastHit CheckTargetInSpread(float spreadAmount, Collider collider, Vector3 forwardVect, float damageMaxDist, Vector3 directionToPotentialTarget, Vector3 aimDirectionNoY)
	{
		// Yaw-only check. With a spread of 20 the half angle is 10, so a target 15 degrees off
		// forward is rejected.
		bool isInSpread = Vector3.Angle(forwardVect, aimDirectionNoY) < spreadAmount;
		if (isInSpread)
		{
			Vector3 directionToCheckTarget = directionToPotentialTarget;
			MovingEntity movingEntity = MovingEntity.GetMovingEntity(collider.gameObject, true);
			if (movingEntity != null)
			{
				// Moving entities are tested at the head rather than at their transform position.
				directionToCheckTarget = movingEntity.CharacterDetails.head.transform.position - origin;
			}

			RaycastHit colliderHit;
			bool hit = Physics.Raycast(new Ray(origin, directionToCheckTarget.normalized), out colliderHit, damageMaxDist);
			// The target counts only if it is the first thing the ray hits; anything in between
			// blocks it.
			if (hit &&
				colliderHit.collider != null &&
				colliderHit.collider.gameObject == collider.gameObject)
			{
				return colliderHit;
			}
		}

		return new RaycastHit();
	}

	protected override Vector3 GetHitPositionWithRecoil()
	{
		// No recoil offset is applied; the shot lands exactly on finalAimPoint.
		return finalAimPoint;
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();

		if (m_debug)
		{
            // Debug drawing uses rangeIncludingFalloff, while hit detection uses m_maxRange.
            float shotgunRange = rangeIncludingFalloff;
			Vector3 forwardNoY = new Vector3(transform.forward.x, 0.0f, transform.forward.z);

			// Only the y component is used, as the rotation angle. A spread of 20 gives -10
			// degrees here and +10 degrees for the right edge.
			Vector3 leftEdgeDir = 0.5f * m_damageSpreadDeg * -1.0f * Vector3.up;
			leftEdgeDir = Quaternion.AngleAxis(leftEdgeDir.y, Vector3.up) * finalAimDirection;
			Vector3 leftEdge = leftEdgeDir * shotgunRange;

			Vector3 rightEdgeDir = 0.5f * m_damageSpreadDeg * 1.0f * Vector3.up;
			rightEdgeDir = Quaternion.AngleAxis(rightEdgeDir.y, Vector3.up) * finalAimDirection;
			Vector3 rightEdge = rightEdgeDir * shotgunRange;

			Debug.DrawRay(origin, leftEdge);
			Debug.DrawRay(origin, rightEdge);

			IEnumerator<KeyValuePair<Collider, Health>> enumerator = HealthlyColliders().GetEnumerator();

			while (enumerator.MoveNext())
			{
				Collider collider = enumerator.Current.Key;

				// Crosshair colours mark progress: red is every candidate, yellow is in range,
				// cyan is in the cone, green is visible along the ray.
				DebugHelpers.DebugDrawCrosshair(collider.transform.position, 1.0f, Color.red);

				Vector3 directionToAimTarget = collider.transform.position - origin;
				Vector3 aimDirectionNoY = new Vector3(directionToAimTarget.x, 0.0f, directionToAimTarget.z);
				float sqrDistToAimTarget = directionToAimTarget.sqrMagnitude;

				if (sqrDistToAimTarget < shotgunRange * shotgunRange)
				{
					DebugHelpers.DebugDrawCrosshair(collider.transform.position, 2.0f, Color.yellow);

					bool isInSpread = Vector3.Angle(forwardNoY, aimDirectionNoY) < 0.5f * m_damageSpreadDeg;
					if (isInSpread)
					{
						DebugHelpers.DebugDrawCrosshair(collider.transform.position, 2.5f, Color.cyan);

						Vector3 directionToColliderHit = directionToAimTarget;
						MovingEntity movingEntity = MovingEntity.GetMovingEntity(collider.gameObject, true);
						if (movingEntity != null)
						{
							directionToColliderHit = movingEntity.CharacterDetails.head.transform.position - origin;
						}

						m_lastRayPos = origin;
						m_lastRayDir = directionToColliderHit.normalized;
						RaycastHit colliderHit;
						bool hit = Physics.Raycast(new Ray(origin, directionToColliderHit.normalized), out colliderHit, shotgunRange);
						if (hit)
						{
							Collider targetHitCollider = collider.GetComponent<Collider>();
							if (targetHitCollider != null && colliderHit.collider.gameObject == targetHitCollider.gameObject)
							{
								DebugHelpers.DebugDrawCrosshair(collider.transform.position, 3.0f, Color.green);
							}

						}
					}
				}
			}

			Debug.DrawRay(m_lastRayPos, m_lastRayDir, Color.red);
		}
	}

	protected override void LaserSight()
	{
		base.LaserSight();
	}

	protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
	{
		base.ApplyTuneableItemValues(tuneableItemsValues);
		// The tuned value is nullable; null leaves the inspector value in place.
		if (tuneableItemsValues.m_damageSpreadDegree != null)
		{
			m_damageSpreadDeg = tuneableItemsValues.m_damageSpreadDegree.Value;
		}
	}

	protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
	{
		base.GetUntunedTunableValues(tuneableItemsValues);
		if (tuneableItemsValues != null)
		{
			// Fills in the current spread only where no tuned value exists yet.
			if (tuneableItemsValues.m_damageSpreadDegree == null)
			{
				tuneableItemsValues.m_damageSpreadDegree = m_damageSpreadDeg;
			}
		}
	}
}
