/*
 * Finds the trackable that owns a collider. It tries the moving entity on the collider's game
 * object, then the moving entity the collider belongs to, then a body bag, and returns null if
 * none is found.
 */
using UnityEngine;

internal class TrackableHelpers
{
	public static ITrackable GetTrackableForCollider(Collider collider)
	{
		MovingEntity movingEntity = MovingEntity.GetMovingEntity(collider.gameObject);
		if (movingEntity == null)
		{
			movingEntity = MovingEntity.GetMovingEntityColliderBelongsTo(collider);
		}
		if (movingEntity != null)
		{
			return movingEntity;
		}
		BodyBag bodyBag = BodyBag.GetBodyBag(collider.gameObject);
		if (bodyBag != null)
		{
			return bodyBag;
		}
		return null;
	}
}
