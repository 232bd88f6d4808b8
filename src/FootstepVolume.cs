/*
 * Lets moving entities choose footstep sounds by m_surfaceType while they stand in this trigger.
 * Entering adds this volume to the entity through AddFootstepVolume, and leaving removes it, so
 * the two calls must stay paired.
 */
using UnityEngine;

public class FootstepVolume : MonoBehaviour
{
	public enum SurfaceType
	{
		Dirt,
		Concrete,
		Ceramic,
		Grass,
		Lino,
		MetalBig,
		MetalGeneric,
		WoodBig,
		WoodGeneric,
		Carpet,
		WetMud,
		Gravel
	}

	public SurfaceType m_surfaceType;

	private void OnTriggerEnter(Collider collider)
	{
		if (collider != null && collider.gameObject != null && ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider))
		{
			MovingEntity movingEntity = MovingEntity.GetMovingEntity(collider.gameObject);
			if (movingEntity != null)
			{
				movingEntity.AddFootstepVolume(this);
			}
		}
	}

	private void OnTriggerExit(Collider collider)
	{
		// Colliders that are not in the MovingEntity registry are ignored here, just as they are
		// on enter.
		if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider))
		{
			MovingEntity movingEntity = MovingEntity.GetMovingEntity(collider.gameObject);
			if (movingEntity != null)
			{
				movingEntity.RemoveFootstepVolume(this);
			}
		}
	}
}
