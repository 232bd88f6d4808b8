using UnityEngine;

//Teleport the character when they enter the trigger
public class TeleportVolume : MonoBehaviour
{
	public bool m_player = false;
	public bool m_ai = false;
	
	public GameObject m_destination = null;

	private TeleportDestinationVolume m_destinationVolume = null;

	void Awake()
	{
		Collider[] colliders = GetComponents<Collider>();
		// Only enter events are filtered for; leaving a teleport volume does nothing.
		gameObject.AddComponent<OnTriggerEnterExitFilter>().Init("TeleportVolume", colliders, FilteredOnTriggerEnter);
	}

	void Start()
	{
		if (m_destination != null)
		{
			m_destinationVolume = m_destination.GetComponent<TeleportDestinationVolume>();
			if (m_destinationVolume == null)
				Debug.LogError("Teleport volume destination is not a TeleportDestinationVolume", this);
		}
		else
		{
			Debug.LogError("Teleport volume without a destination", this);
		}
	}

	void FilteredOnTriggerEnter(Collider collider)
	{
		if (m_destinationVolume != null)
		{
			if (m_player && collider.CompareTag("Player"))
			{
				Teleport(collider.gameObject);
			}
	
			// An object tagged for both, with both flags set, could be teleported twice; the
			// second teleport lands on the same spot.
			if (m_ai && collider.CompareTag("AI"))
			{
				Teleport(collider.gameObject);
			}
		}
	}
	
	void Teleport(GameObject obj)
	{
		Teleport(obj, m_destinationVolume);
	}

	public static bool Teleport(GameObject obj, TeleportDestinationVolume destinationVolume)
	{
		Vector3 position;
		Quaternion rotation;
		bool gotSpawnPosition = destinationVolume.GetSpawnPosition(out position, out rotation);
		if (gotSpawnPosition)
		{
			Teleport(obj, position, rotation);
		}
		else
		{
			Debug.LogWarning("No valid destination to teleport to", destinationVolume);
		}
		
		return gotSpawnPosition;
	}

	public static void Teleport(GameObject obj, Vector3 position, Quaternion rotation)
	{
		if (obj != null)
		{
			NetView netView = obj.GetComponent<NetView>();

			// Only the owning side, or objects without a NetView, move the object, so a remote
			// copy is never displaced locally.
			if (netView == null || netView.isMine)
			{
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkPlayerPos))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkPlayerPos, "TeleportVolume.Teleport - collider.gameObject = {0}, dest = {1}", obj, position);
				}
				// Update this player as well as on the network
				obj.transform.position = position;
				obj.transform.rotation = rotation;

				//Make sure the rigidbody gets put in the new position as well, as it will fight back.
				Rigidbody rigid_body = obj.GetComponent<Rigidbody>();
				if (rigid_body != null)
				{
					rigid_body.position = position;
					rigid_body.rotation = rotation;
					rigid_body.velocity = Vector3.zero;
					rigid_body.angularVelocity = Vector3.zero;
				}

				CharacterObserved characterObserved = obj.GetComponent<CharacterObserved>();
				if (characterObserved != null)
				{
					characterObserved.SetTeleportedByCode();
				}
				
				MovingEntity movingEntity = MovingEntity.GetMovingEntity(obj);
				if (movingEntity != null && movingEntity.Inventory != null)
				{
					// stops the weapon holdposition following you
					movingEntity.Inventory.HoldAnimationPosition = position;
				}

				//Make sure the mouselook isn't recoiling the player out. Update it to look at their new position
				using (var enumerator = ((System.Collections.Generic.IEnumerable<CameraBase>)CameraBase.m_allCameraBase).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						CameraBase camBase = enumerator.Current;
						GameCamera cam = camBase as GameCamera;
						if (cam != null && camBase.GetTarget() == obj)
						{
							cam.SetTarget(obj, null, true);
							cam.SnapPosition();
						}
					}
				}
				
				VisionSenseTarget target;
				if (VisionSenseTarget.Get(obj, out target))
				{
					// prevent enemies registering half distance to your position asif you were still where you were before (also the player may be able to get a shot off before we record this movement otherwise)
					target.UpdateCachedPosition();
				}
				// Layers are re-cached after the move, since the new spot may be on a different
				// floor layer.
				VolumeProjector volumeProjector = obj.GetComponent<VolumeProjector>();
				if(volumeProjector!= null)
				{
				    volumeProjector.CacheLayers();
				}
			}
		}
	}
}
