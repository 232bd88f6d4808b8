/*
 * A throwable that sticks to whatever it hits, other than its thrower. On landing it freezes its
 * physics and starts a child Distraction. After the distraction time it shuts itself down across
 * the network. The owning client alone (NetView.isMine) sends the RPCs SetLandedState,
 * LandedOnMovingEntity, SetFinishedState and EndDistraction, and every client applies them. The
 * projector inherited from ThrowableItemWithProjector shows once m_landed is set and is disposed
 * once m_finished is set. With m_explodeWhenDistractionFinished, the end of the distraction moves
 * an affect volume and an FX object to the item and enables them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StickyDistraction : ThrowableItemWithProjector
{
	/// <summary>
	/// Added to the distraction's down reach and subtracted from its up reach, to size the
	/// projector.
	/// </summary>
	private const float kApproxHeightFromGroundToEars = 1.6f;

	public bool m_explodeWhenDistractionFinished = false;

	public AffectFromPointVolume m_affectVolume;

	public GameObject m_fxObject;

	public bool m_finished { get; private set; }

	private bool m_wasThrown = false;
	private bool m_landed = false;
	private bool m_LandedOnMovingEntity = false;
	private Collider m_collider;
	private CoroutineHoster m_coroutineHoster = null;

	private bool m_distractionCallbackAdded = false;

	protected override void Awake()
	{
		base.Awake();

		// The grenade item type gets the plain Grenade projector; every other item type gets
		// DistractionGrenade.
		m_projectorType = m_itemType == ItemKing.Item.StickyDistractionGrenade ? ItemProjector.ProjectorType.Grenade : ItemProjector.ProjectorType.DistractionGrenade;
		m_projectorTexturePrependName = "Sticky";

		// Inactive children are included, because the distraction stays disabled until
		// SetLandedState turns it on.
		Distraction[] distractions = gameObject.GetComponentsInChildren<Distraction>(true);
		if (distractions != null &&
			distractions.Length > 0)
		{
			m_distraction = distractions[0];
			m_distraction.gameObject.SetActive(false);

			if (m_distraction.m_distractionTargetObject == null)
			{
                m_distraction.m_distractionTargetObject = m_distraction.gameObject;
				m_distraction.UseDistractionObjectRotate = false;
            }

			if (m_explodeWhenDistractionFinished)
			{
				// The flag records the registration so OnDestroy removes exactly what was added.
				m_distraction.AddDistractionEndCallBack(distractionEnd);
				m_distractionCallbackAdded = true;
			}
		}

		m_collider = gameObject.GetComponent<Collider>();
	}

    protected override void OnDestroy()
    {
		if (m_distractionCallbackAdded && m_distraction != null)
		{
			m_distraction.RemoveDistractionEndCallBack(distractionEnd);
			m_distractionCallbackAdded = false;
		}
		base.OnDestroy();
    }

    private void distractionEnd()
	{
		// Runs through the distraction's end callback. It places the damage volume and FX at
		// wherever the item ended up, possibly stuck to a character.
		if (m_affectVolume != null)
		{
			m_affectVolume.gameObject.transform.position = transform.position;
			m_affectVolume.gameObject.SetActive(true);

			if (m_affectVolume.damageDealer != null)
			{
				if (m_currentOrLastOwnerMovingEntity != null)
				{
					// Damage is credited to the current or last owner when one is known.
					m_affectVolume.damageDealer.AssignDamageFromGameObject(m_currentOrLastOwnerMovingEntity.gameObject);
				}

				m_affectVolume.damageDealer.Set(m_itemType, ItemKing.GetDamageType(m_itemType));
			}
		}

		if (m_fxObject != null)
		{
			m_fxObject.transform.position = transform.position;
			m_fxObject.SetActive(true);
		}
	}

	public override void Use()
	{
		base.Use();

		pickup_Trigger.enabled = false;

		bool refreshRendererList = false;
		if (m_affectVolume != null)
		{
			// Detached from the item so they stop following it when it is later parented to a door
			// or a character.
			m_affectVolume.gameObject.transform.parent = PersistentScripts.nullTransform;
			refreshRendererList = true;
		}

		if (m_fxObject != null)
		{
			m_fxObject.transform.parent = PersistentScripts.nullTransform;
			refreshRendererList = true;
		}

		// RenderersChanged runs only when something was detached from the item.
		if (refreshRendererList)
			RenderersChanged();
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		// True unless the collider belongs to the current or last owner, so the thrower's own body
		// is ignored.
		bool collidedWithOwner = true;
		if (collision.collider != null &&
			m_currentOrLastOwnerMovingEntity != null &&
			collision.collider.gameObject == m_currentOrLastOwnerMovingEntity.gameObject)
		{
			collidedWithOwner = false;
		}

		if (collidedWithOwner)
		{
			// Captured before the base handler runs, so the landing logic sees the thrown state as
			// it was at impact.
			m_wasThrown = m_thrown;
			base.OnCollisionEnter(collision);

			if (m_wasThrown)
			{
				MovingEntity movingEntity = MovingEntity.GetMovingEntity(collision.gameObject, true);
				// Landing state is sent by the owner alone, to every client, so the distraction
				// activates on each of them.
				if (NetView != null && NetView.isMine)
				{
					bool hitMovingEntity = (movingEntity != null);
					NetView.RPC("SetLandedState", NetTargets.All, new object[] { true, hitMovingEntity });
				}

				if (movingEntity != null)
				{
					if (NetView != null && NetView.isMine)
					{
						NetView.RPC("LandedOnMovingEntity", NetTargets.All, new object[] { (short)movingEntity.NetView.netViewID });
					}

					AI ai = movingEntity as AI;
					if (ai != null)
					{
						StuckWithStickyDeviceReactionRequested stuckDecision = ai.DecisionManager.GetDecisionOfType<StuckWithStickyDeviceReactionRequested>();
						if (stuckDecision != null)
						{
							StuckWithStickyDeviceReactionBehaviour stuckBehaviour = ScriptableObject.CreateInstance<StuckWithStickyDeviceReactionBehaviour>();
							stuckDecision.SetBehaviour(stuckBehaviour);
						}
					}
				}
				else
				{
					CorrespondingDoors.DoorInformation doorInformation;
					// Door colliders register the item with their door and become its parent.
					if (CorrespondingDoors.AllCorrespondingDoors.TryGetValue(collision.collider.gameObject, out doorInformation))
					{
						doorInformation.m_DoorComponent.AddStuckItem(collision.collider.gameObject, this);
						transform.parent = collision.collider.transform;
					}
				}

				Transform transformToBecomeChildOf = collision.gameObject.transform;
				// A negative scale such as (-1,1,1) passes because of Abs. A scale of (2,1,1) logs
				// the error and skips this parenting step.
				Vector3 absLocalScale = new Vector3(Mathf.Abs(collision.gameObject.transform.localScale.x), Mathf.Abs(collision.gameObject.transform.localScale.y), Mathf.Abs(collision.gameObject.transform.localScale.z));
				if(absLocalScale != new Vector3(1f, 1f, 1f))
				{
					Debug.LogError("THIS IS SUPER BAD FOR STICKY ITEMS! The object " + collision.gameObject.name + " is not of scale 1,1,1. Cannot parent under this object", collision.gameObject);
					transformToBecomeChildOf = null;
				}
				if (transformToBecomeChildOf != null)
				{
					transform.parent = transformToBecomeChildOf;
				}

				// The item is frozen in place: kinematic, no collision detection, collider off.
				rigidBody.isKinematic = true;
				rigidBody.detectCollisions = false;
				itemCollider.enabled = false;

				if (m_distraction != null)
				{
					bool doDestroy = false;
					// Both branches set doDestroy true, so the item always ends itself once the
					// wait is over.
					if (movingEntity != null)
					{
						// Overrides the earlier parenting, so an item that hits a character
						// follows its lower spine.
						transform.parent = movingEntity.CharacterDetails.lowerSpine.transform;
						if (m_collider != null)
						{
							m_collider.enabled = false;
						}
						doDestroy = true;
					}
					else
					{
						doDestroy = true;
					}

					// The wait runs on a separately created hoster rather than on this component.
					m_coroutineHoster = CoroutineHoster.Create("WaitToDestroyDistraction", true, false);
					if (m_coroutineHoster != null)
					{
						m_coroutineHoster.Run(waitToDestroyDistraction(m_distraction.m_distractionTime, m_distraction, doDestroy, movingEntity));
					}
				}
			}
		}
	}

	[PunRPC]
	private void SetLandedState(bool active, bool hitMovingEntity)
	{
		m_landed = active;
		if (active && m_distraction != null)
		{
			// Stands the distraction upright whatever surface orientation the item landed on.
			m_distraction.transform.up = Vector3.up;
			m_distraction.gameObject.SetActive(true);

			if (hitMovingEntity)
			{
				m_distraction.UseMoreForgivingReachedTargetDistance = true;
			}
		}
	}

	[PunRPC]
	private void SetFinishedState(bool finished)
	{
		m_finished = finished;
	}

	[PunRPC]
	private void LandedOnMovingEntity(short NetID)
	{
		// Resolves the entity by its network id, so every client sticks the item to the same
		// character's head.
		MovingEntity movingEntity = NetView.Find<MovingEntity>(NetID);
		if (movingEntity != null)
		{
			transform.position = movingEntity.CharacterDetails.head.position;
			transform.parent = movingEntity.CharacterDetails.head.transform;

			m_LandedOnMovingEntity = true;
		}

		// The item is hidden and its collider turned off whether or not the entity was found.
		m_Renderer.enabled = false;
		if (m_ThrowTrail != null)
		{
			m_ThrowTrail.enabled = false;
		}
		m_collider.enabled = false;
	}

	[PunRPC]
	private void EndDistraction()
	{
		if (m_projection != null)
		{
			m_projection.Dispose();
			// Nulled so the base DUOUpdate and OnDestroy skip the disposed projector.
			m_projection = null;
		}

		gameObject.SetActive(false);
	}

	protected override void NetworkTransformUpdate()
	{
		// Once stuck to a character, network transform sync stops and the item follows the head
		// through its parent.
		if (!m_LandedOnMovingEntity)
		{
			base.NetworkTransformUpdate();
		}
	}

	private IEnumerator waitToDestroyDistraction(float waitTime, Distraction distraction, bool doDestroy, MovingEntity movingEntity)
	{
		yield return new WaitForSeconds(waitTime);

		if (distraction != null)
		{
			distraction.enabled = false;
		}

		if (NetView != null && NetView.isMine)
		{
			// Finished state makes GetShowProjector false and GetProjectorFinished true, which
			// leads the base class to dispose the projector.
			NetView.RPC("SetFinishedState", NetTargets.All, new object[] { true });
		}

		if (doDestroy)
		{
			if (m_coroutineHoster != null)
			{
				m_coroutineHoster.Stop();
			}

			if (NetView != null && NetView.isMine)
			{
				NetView.RPC("EndDistraction", NetTargets.All, new object[] { });
			}
		}
	}

	protected override float GetProjectionUpDistance()
	{
		if (m_distraction != null)
		{
			// An up reach of 5 gives 3.4. An up reach of 1 would give -0.6 and is clamped to 0.1.
			return Mathf.Max(0.1f, m_distraction.m_maxDistanceUp - kApproxHeightFromGroundToEars);
		}
		return 1.0f;
	}

	protected override float GetProjectionDownDistance()
	{
		if (m_distraction != null)
		{
			// A down reach of 2 gives 3.6.
			return m_distraction.m_maxDistanceDown + kApproxHeightFromGroundToEars;
		}
		return 6.0f;
	}

	protected override float GetProjectionRadius()
	{
		if (m_distraction != null && audioManager != null)
		{
			IClip distractionClip = audioManager.GetClip(m_distraction.m_clipName);
			if (distractionClip != null)
			{
				// The projector radius matches how far the AI can hear the distraction clip; it is
				// 0 when no clip is found.
				return distractionClip.GetMaxDistance(AudioDataType.AI);
			}
		}

		return 0.0f;
	}

	protected override float GetProjectorRadiusScaler()
	{
		if (m_affectVolume != null)
		{
			return m_affectVolume.RadiusScale;
		}

		return base.GetProjectorRadiusScaler();
	}

	protected override float GetProjectorAlphaValue()
	{
		return 1.0f;
	}

	protected override bool GetShowProjector()
	{
		return (m_landed && !m_finished);
	}

	protected override bool GetProjectorFinished()
	{
		return m_finished;
	}

	protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
	{
		base.ApplyTuneableItemValues(tuneableItemsValues);

		// The tuned sound replaces the clip name only when both the tuned value and the
		// distraction exist.
		if (tuneableItemsValues.m_distractionSound != null && m_distraction != null)
		{
			m_distraction.m_clipName = tuneableItemsValues.m_distractionSound;
		}

		if (m_affectVolume != null)
		{
			m_affectVolume.ApplyTuneableItemValues(tuneableItemsValues);
		}
	}

	protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
	{
		base.GetUntunedTunableValues(tuneableItemsValues);
		if (tuneableItemsValues != null)
		{
			if (tuneableItemsValues.m_distractionSound == null && m_distraction != null)
			{
				tuneableItemsValues.m_distractionSound = m_distraction.m_clipName;
			}

			if (m_affectVolume != null)
			{
				m_affectVolume.GetUntunedTunableValues(tuneableItemsValues);
			}
		}
	}
}
