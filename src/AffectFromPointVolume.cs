/*
 * Detects colliders entering a trigger volume and checks line of sight from the volume's center to
 * each one. It passes each clear target to the subclass's ApplyAffect and records it in
 * m_affectedGameObjects, so a target is affected at most once per enable. A separate one-shot pass
 * makes nearby conscious AI play directional reaction behaviours, and another calls DoEarRing on
 * local players just outside an explosive volume. Per-enable flags set the order: the AI pass
 * waits for the trigger pass, and the auto-disable coroutine waits for both before it fires
 * m_onEndOfLifeCallback and deactivates the object, so the instance can be re-enabled and reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(DamageDealer))]
public abstract class AffectFromPointVolume : MonoBehaviour
{
	public delegate void OnEndOfLifeCallback();

	const int MaxRaycastHits = 32;
	/// <summary>
	/// One raycast result buffer shared by every instance; each query's hits are read straight
	/// after the call in the same method.
	/// </summary>
	static RaycastHit[] hits = new RaycastHit[MaxRaycastHits];

	public bool m_affectPlayer;
	public bool m_affectAI;
	public bool m_affectObjectsWithHealth;
	public bool m_autoDestroyVolume;
	public float m_autoDestroyDelay = 0.5f;
	public float m_affectForce = 20f;
	public OnEndOfLifeCallback m_onEndOfLifeCallback;
	public bool StopReactionAnimations;

	protected Collider m_Collider;
	protected Vector3 m_LastPosition;
	protected HashSet<GameObject> m_affectedGameObjects = new HashSet<GameObject>();

	DamageDealer m_damageDealer;
	GameObject m_placedByGameObject;
	/// <summary>
	/// Set once the trigger pass counts as done, either by FilteredOnTriggerStay or by Update once
	/// a FixedUpdate and a later LateUpdate have run, so an empty volume still finishes.
	/// </summary>
	bool OnTriggerStayHasRan;
	bool AINearAffectHasRan;
	bool m_playerNearAffectHasRan;
	bool m_fixedUpdateHasRun;
	bool m_lateUpdateHasRun;
	bool m_hasStarted;
	OnTriggerEnterExitStayFilterSELECTIVE m_onTriggerFilter;
	UserManager m_userManager;
	float m_radiusScale = 1f;
	/// <summary>
	/// An AI whose facing is within this many degrees of the volume-to-AI direction counts as
	/// facing away; at or beyond m_BehindMaxAngle it counts as facing the volume; in between, as
	/// side-on.
	/// </summary>
	float m_FrontMaxAngle = 55f;
	float m_BehindMaxAngle = 125f;
	/// <summary>
	/// Squared distance limit, so 2 units between an AI and the closest point on the volume.
	/// </summary>
	float m_MaxAIAffectDistanceSq = 4f;

	protected abstract bool ApplyAffect(Collider collider);

	public float RadiusScale
	{
		get
		{
			return m_radiusScale;
		}
	}

	public DamageDealer damageDealer
	{
		get
		{
			return m_damageDealer;
		}
	}

	public GameObject PlacedByGameObject
	{
		set
		{
			m_placedByGameObject = value;
		}
	}

	protected virtual void Awake()
	{
		m_Collider = GetComponent<Collider>();
		m_onTriggerFilter = gameObject.AddComponent<OnTriggerEnterExitStayFilterSELECTIVE>();
		// Only enter and stay callbacks are routed; the exit slot is null.
		m_onTriggerFilter.Init("AffectFromPointVolume", new Collider[] { m_Collider }, FilteredOnTriggerEnter, null, FilteredOnTriggerStay);

		m_damageDealer = gameObject.GetComponent<DamageDealer>();
		// Falls back to adding a DamageDealer and logs an error, so m_damageDealer is never null
		// after Awake.
		if (m_damageDealer == null)
		{
			Debug.LogErrorFormat(this, "AffectFromPointVolume.Awake - missing DamageDealer component on {0}.", gameObject.name);
			m_damageDealer = gameObject.AddComponent<DamageDealer>();
		}

		m_userManager = UserManager.Instance;
	}

	protected virtual void OnEnable()
	{
		// Resets all per-life state, so a volume re-enabled after KillAtEndOfLife can affect the
		// same objects again and runs both passes afresh.
		m_affectedGameObjects.Clear();
		OnTriggerStayHasRan = false;
		AINearAffectHasRan = false;
		m_playerNearAffectHasRan = false;
		m_fixedUpdateHasRun = false;
		m_lateUpdateHasRun = false;
		// On the first activation OnEnable runs before Start, so m_hasStarted leaves that launch
		// to Start; later re-enables start the coroutine here.
		if (m_hasStarted && m_autoDestroyVolume)
		{
			StartCoroutine(KillAtEndOfLife());
		}
	}

	protected virtual void Start()
	{
		m_hasStarted = true;
		if (m_autoDestroyVolume)
		{
			StartCoroutine(KillAtEndOfLife());
		}
	}

	/// <summary>
	/// The delay is only a minimum lifetime: the volume stays active past it until both the trigger
	/// pass and the AI pass have finished.
	/// </summary>
	protected IEnumerator KillAtEndOfLife()
	{
		yield return new WaitForSeconds(m_autoDestroyDelay);

		while (!OnTriggerStayHasRan || !AINearAffectHasRan)
		{
			yield return null;
		}

		if (m_onEndOfLifeCallback != null)
		{
			m_onEndOfLifeCallback();
		}
		gameObject.SetActive(false);
	}

	protected virtual void Update()
	{
		// Each pass repeats every frame until its flag is set; AINearAffect returns without
		// setting its flag while the trigger pass is pending.
		if (!AINearAffectHasRan)
		{
			AINearAffect();
		}
		if (!m_playerNearAffectHasRan)
		{
			PlayersNearAffect();
		}
		// Requiring a FixedUpdate and then a LateUpdate ensures at least one physics step, where
		// trigger callbacks arrive, has been processed before the trigger pass is declared done.
		if (m_fixedUpdateHasRun && m_lateUpdateHasRun)
		{
			OnTriggerStayHasRan = true;
		}
		m_LastPosition = transform.position;
	}

	void FixedUpdate()
	{
		m_fixedUpdateHasRun = true;
	}

	void LateUpdate()
	{
		if (m_fixedUpdateHasRun)
		{
			m_lateUpdateHasRun = true;
		}
	}

	void AINearAffect()
	{
		if (!m_affectAI || StopReactionAnimations)
		{
			AINearAffectHasRan = true;
			return;
		}

		// Waiting for the trigger pass means m_affectedGameObjects already holds every AI hit by
		// ApplyAffect, so those are skipped below.
		if (!OnTriggerStayHasRan)
		{
			return;
		}

		for (int count = AIManager.all_AI.Length, i = 0; i < count; i++)
		{
			AI ai = AIManager.all_AI[i];

			bool alreadyAffected = m_affectedGameObjects.Contains(ai.gameObject);
			// An AI whose ClassType starts as type5 still reacts even if the volume has already
			// affected it.
			bool alwaysReacts = ai.ClassType != null && ai.ClassType.StartingType == ClassType.type.type5;
			if ((alreadyAffected && !alwaysReacts) || !ai.IsConsciousNotStunned())
			{
				continue;
			}

			Vector3 aiPosition = ai.transform.position;
			Vector3 closestPoint;
			// When the closest-point query returns nonzero, the AI must be within
			// m_MaxAIAffectDistanceSq of that point; on a zero result the distance test is
			// skipped.
			if (LanranixMath.ClosestPointOnCollider(m_Collider, aiPosition, out closestPoint, true) != 0)
			{
				if (!((closestPoint - aiPosition).sqrMagnitude < m_MaxAIAffectDistanceSq))
				{
					continue;
				}
			}

			// Aims one unit above the AI's pivot, and the raycast is capped at that distance.
			Vector3 toAI = new Vector3(aiPosition.x, aiPosition.y + 1f, aiPosition.z) - transform.position;
			Ray ray = new Ray(transform.position, toAI.normalized);
			int hitCount = PhysicsHelper.RaycastAllInOrder(ray, toAI.magnitude, hits, false, Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);

			bool blocked = false;
			// Hits are walked in the order returned. Reaching the volume's own object ends the
			// scan, and only a hit that is none of the listed pass-through kinds blocks the
			// reaction.
			for (int h = 0; h < hitCount; h++)
			{
				Collider hitCollider = hits[h].collider;
				Collider ownCollider = GetComponent<Collider>();
				if (hitCollider.gameObject == ownCollider.gameObject)
				{
					break;
				}
				if (!hitCollider.CompareTag("Player")
					&& !hitCollider.CompareTag("AI")
					&& !hitCollider.transform.IsChildOf(ownCollider.transform)
					&& !ExplosionDontBlock.IsExplosionDontBlocker(hitCollider.gameObject)
					&& !Item.m_allItemGameObjects.Contains(hitCollider.gameObject)
					&& !MovingEntity.AllRagdollColliders.Contains(hitCollider))
				{
					blocked = true;
					break;
				}
			}

			if (blocked)
			{
				continue;
			}

			// Compares the volume-to-AI direction with the AI's facing. An AI looking straight
			// back at the volume gives 180 and direction 1; one looking straight away gives 0 and
			// direction 2; at 90 with the volume at a negative local x it gets direction 4. A
			// side-on AI with the volume at exactly local x 0 gets no reaction.
			float angle = Vector3.Angle(toAI, ai.transform.forward);
			// Recorded for every unblocked AI, including side-on ones that end up not reacting.
			ai.LastReactedItemType = m_damageDealer.ItemType;

			bool react = false;
			int reactionDirection = 0;
			if (angle > m_FrontMaxAngle && angle < m_BehindMaxAngle)
			{
				Vector3 localPosition = ai.transform.InverseTransformPoint(transform.position);
				if (localPosition.x < 0f)
				{
					reactionDirection = 4;
					react = true;
				}
				else if (localPosition.x > 0f)
				{
					reactionDirection = 3;
					react = true;
				}
			}
			else if (angle <= m_FrontMaxAngle)
			{
				reactionDirection = 2;
				react = true;
			}
			else if (angle >= m_BehindMaxAngle)
			{
				reactionDirection = 1;
				react = true;
			}

			if (react)
			{
				// The reaction is installed only when the AI has a GrenadeReactionRequested
				// decision. The AI's combat target, if any, and whether it is showing Agro are
				// passed to it.
				GrenadeReactionRequested reactionDecision = ai.DecisionManager.GetDecisionOfType<GrenadeReactionRequested>();
				if (reactionDecision != null)
				{
					ExplosionReactionAnimationBehaviour reaction = ScriptableObject.CreateInstance<ExplosionReactionAnimationBehaviour>();
					VisionSenseTarget target = null;
					CombatBehaviour combat = ai.BehaviourStack.GetBehaviourOfType<CombatBehaviour>();
					if (combat != null)
					{
						target = combat.Target;
					}
					reaction.Init(reactionDirection, transform.position, ai.behaviourIndicator == AIBehaviour.eBehaviourIndicator.Agro, target);
					reactionDecision.SetBehaviour(reaction);
					ai.SetBehaviourStackNeedsUpdate();
				}
			}
		}

		AINearAffectHasRan = true;
	}

	void PlayersNearAffect()
	{
		// Only explosive volumes affect players, and only local ones. The band is measured in
		// squared units: with radius 5, sqrRadius is 25 and the band runs to 89 (about 9.4 units).
		// At sqrDist 57 the strength is 1 - 32/64 = 0.5, fading to 0 at the outer edge, and
		// players inside the radius get nothing here.
		if (damageDealer.CurrentDamageType == DamageDealer.DamageType.Explosive)
		{
			using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
			{
				while (players.MoveNext())
				{
					UserManager.Player player = players.Current;
					SphereCollider sphere = m_Collider as SphereCollider;
					float sqrDist = (player.PlayerGO.transform.position - transform.position).sqrMagnitude;
					float sqrRadius = sphere.radius * sphere.radius;
					float earRingRange = 64f;
					if (sqrDist > sqrRadius && sqrDist < sqrRadius + earRingRange)
					{
						float strength = 1f - (sqrDist - sqrRadius) / earRingRange;
						player.PlayerControl.DoEarRing(strength);
					}
				}
			}
		}
		// The flag is set even when the volume is not explosive, so this pass runs once per
		// enable.
		m_playerNearAffectHasRan = true;
	}

	protected virtual void FilteredOnTriggerEnter(Collider collider)
	{
		bool isPlayer = collider.CompareTag("Player");
		bool isAI = collider.CompareTag("AI");
		ExplosionDetectionObject detectionObject = collider.GetComponent<ExplosionDetectionObject>();

		bool affectsPlayer = m_affectPlayer && isPlayer && ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider);
		bool affectsAI = m_affectAI && isAI && ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider);
		bool affectsObject = m_affectObjectsWithHealth && ColliderRegistry<Health>.ColliderIsRegistered(collider) && !isPlayer && !isAI;
		bool affectsDetection = detectionObject != null && detectionObject.m_DetectionObject != null;

		if (affectsPlayer || affectsAI || affectsObject || affectsDetection)
		{
			if (isAI)
			{
				MovingEntity entity = ColliderRegistry<MovingEntity>.GetRegisteredObjectForCollider(collider);
				AI ai = entity as AI;
				if (ai != null && ai.BodyBag != null && ai.BodyBag.AIBagged)
				{
					return;
				}
			}
			m_onTriggerFilter.TrackTriggerStay(collider);
		}
	}

	protected virtual void FilteredOnTriggerStay(Collider collider)
	{
		// The object that placed the volume is never affected by it.
		if (m_placedByGameObject != null && m_placedByGameObject == collider.gameObject)
		{
			return;
		}
		if (m_affectedGameObjects.Contains(collider.gameObject))
		{
			return;
		}

		// Line of sight is tested to the bounds center. Reaching the target's own object ends the
		// scan, and colliders in the same hierarchy as the target also pass through.
		Vector3 toCollider = collider.bounds.center - transform.position;
		Ray ray = new Ray(transform.position, toCollider.normalized);
		int hitCount = PhysicsHelper.RaycastAllInOrder(ray, toCollider.magnitude, hits, false, Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);

		bool blocked = false;
		for (int i = 0; i < hitCount; i++)
		{
			Collider hitCollider = hits[i].collider;
			if (hitCollider.gameObject == collider.gameObject)
			{
				break;
			}
			if (!hitCollider.CompareTag("Player")
				&& !hitCollider.CompareTag("AI")
				&& !hitCollider.transform.IsChildOf(collider.transform)
				&& !collider.transform.IsChildOf(hitCollider.transform)
				&& !ExplosionDontBlock.IsExplosionDontBlocker(hitCollider.gameObject)
				&& !Item.m_allItemGameObjects.Contains(hitCollider.gameObject)
				&& !MovingEntity.AllRagdollColliders.Contains(hitCollider))
			{
				blocked = true;
				break;
			}
		}

		// Only a true return from ApplyAffect records the object, so after a false result later
		// stay callbacks can try it again. The trigger pass counts as done after any call, blocked
		// or not.
		if (!blocked && ApplyAffect(collider))
		{
			m_affectedGameObjects.Add(collider.gameObject);
		}
		OnTriggerStayHasRan = true;
	}

	public virtual void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
	{
		// Only sphere and capsule volumes are retuned, and m_radiusScale becomes the new radius
		// over the old one, e.g. 2 to 3 gives 1.5. Other collider types, or no radius value, leave
		// everything unchanged.
		if (tuneableItemsValues.m_explosiveRadius.HasValue)
		{
			Collider volumeCollider = gameObject.GetComponent<Collider>();
			SphereCollider sphere = volumeCollider as SphereCollider;
			CapsuleCollider capsule = volumeCollider as CapsuleCollider;
			if (sphere != null)
			{
				float oldRadius = sphere.radius;
				sphere.radius = tuneableItemsValues.m_explosiveRadius.Value;
				m_radiusScale = sphere.radius / oldRadius;
			}
			else if (capsule != null)
			{
				float oldRadius = capsule.radius;
				float newRadius = tuneableItemsValues.m_explosiveRadius.Value;
				// Capsule height grows by twice the change in radius, e.g. 1 to 2 adds 2.
				float heightExtension = newRadius - oldRadius;
				capsule.radius = newRadius;
				capsule.height += heightExtension * 2f;
				m_radiusScale = newRadius / oldRadius;
			}
		}
	}

	public virtual void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
	{
		// Reports the current radius only when none is set yet, so an existing value is not
		// overwritten.
		if (!tuneableItemsValues.m_explosiveRadius.HasValue)
		{
			Collider volumeCollider = gameObject.GetComponent<Collider>();
			SphereCollider sphere = volumeCollider as SphereCollider;
			CapsuleCollider capsule = volumeCollider as CapsuleCollider;
			if (sphere != null)
			{
				tuneableItemsValues.m_explosiveRadius = sphere.radius;
			}
			else if (capsule != null)
			{
				tuneableItemsValues.m_explosiveRadius = capsule.radius;
			}
		}
	}
}
