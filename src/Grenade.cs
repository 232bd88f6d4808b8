/*
 * Runs a grenade's fuse, its detonation and its network sync. Once the timer starts,
 * GrenadeTimerUpdate advances it each DUOUpdate, but holds it at a share of the fuse while the
 * grenade is still in hand. When the fuse runs out after a throw, the grenade detaches and enables
 * the affect volume and effect object, uses up its durability and deactivates itself. After
 * landing, EvadeChecker asks nearby AI with a clear line to the grenade to evade it. The owner
 * sends the timer state and a cook-sound counter under serialize flag bit 8, and other clients
 * replay the cook sound when that counter changes.
 */
using System.Collections.Generic;
using UnityEngine;
using uTools;

public class Grenade : ThrowableItemWithProjector
{
	private const string kCookAudioParameter = "Cook";

	public AffectFromPointVolume m_affectVolume;

	public GameObject m_fxObject;

	private float m_mattsMagicProjectorAlphaVal;
	private SphereCollider m_affectSphereCollider;
	private CapsuleCollider m_affectCapsuleCollider;
	/// <summary>
	/// Set on the first collision after a throw; EvadeChecker does nothing until it is true.
	/// </summary>
	private bool m_ThrownAndLanded;

	/// <summary>
	/// Full fuse length in seconds; the timer counts up from 0 toward this value.
	/// </summary>
	private float m_GrenadeTimeAmount = 3f;
	public float m_GrenadeTimer { get; set; }

	// Share of the timer, in tenths, after which the cook timer holds
	// until the grenade is thrown.  Range: [0, 10]
	private float m_TimerPercentageCookStop = 6f;

	/// <summary>
	/// Handle to the playing cook sound, reused by every later parameter update and stop call.
	/// </summary>
	private AudioClipInstance m_CookAudio = new AudioClipInstance();
	/// <summary>
	/// Static and shared by all grenades: the initial parameter set passed when the cook sound
	/// starts, with the cook value at 0.
	/// </summary>
	private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[]
	{
		new KeyValuePair<string, AudioParameterValue>(kCookAudioParameter, new AudioParameterValue().SetFloat(0f))
	};

	// Net var to play cook SFX on non-owning client
	private short m_cookSFXPlayCount = 0;
	private short m_networkCookSFXPlayCount = 0;

	public float GrenadeTimeAmount
	{
		get { return m_GrenadeTimeAmount; }
		set { m_GrenadeTimeAmount = value; }
	}

	public float AffectRadius
	{
		// Prefers the sphere collider over the capsule collider. If the affect volume has neither,
		// it logs an error and returns 0.
		get
		{
			if (m_affectSphereCollider != null)
			{
				return m_affectSphereCollider.radius;
			}
			if (m_affectCapsuleCollider != null)
			{
				return m_affectCapsuleCollider.radius;
			}
			Debug.LogError("Grenade doesn't have an affect sphere or collider, can't get affect radius.");
			return 0f;
		}
	}

	public float AffectRadiusSq
	{
		get
		{
			float affectRadius = AffectRadius;
			return affectRadius * affectRadius;
		}
	}

	public float EvadeRadius
	{
		// AI are checked 0.5 units beyond the damage radius, so those just outside it also react.
		get { return AffectRadius + 0.5f; }
	}

	public bool m_BeginTimer { get; set; }
	public bool m_TimerStarted { get; private set; }
	public float m_ColliderRadius { get; set; }

	protected override void Awake()
	{
		base.Awake();
		if (m_affectVolume != null)
		{
			m_affectVolume.gameObject.SetActive(false);
		}
		if (m_fxObject != null)
		{
			m_fxObject.SetActive(false);
		}
		// The affect volume's collider is cast both ways, so at most one of the two fields is
		// non-null and AffectRadius picks whichever is set.
		Collider colliderWithUnknownType = m_affectVolume.GetComponent<Collider>();
		m_affectSphereCollider = colliderWithUnknownType as SphereCollider;
		m_affectCapsuleCollider = colliderWithUnknownType as CapsuleCollider;
	}

	protected override void Start()
	{
		base.Start();
		// These values replace whatever the base class set for the throw speeds.
		m_LongthrowSpeed = 4.5f;
		m_ShortThrowSpeed = 1f;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Helpers.AddToArray(ref m_AllItemColliders, m_SphereCollider);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Helpers.RemoveFromArrayQuick(ref m_AllItemColliders, m_SphereCollider);
	}

	protected override void OnDestroy()
	{
		audioManager.Stop(m_CookAudio);
		base.OnDestroy();
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		// Collisions before a throw are ignored. Once thrown, the grenade trades its sphere
		// collider for the capsule collider.
		if (m_thrown)
		{
			m_ThrownAndLanded = true;
			DoorCollisionAudio(collision);
			m_SphereCollider.enabled = false;
			m_CapsuleCollider.enabled = true;
		}
	}

	public override void Pickup()
	{
		base.Pickup();
		if (m_CapsuleCollider != null)
		{
			m_CapsuleCollider.enabled = false;
		}
	}

	public override void Use()
	{
		base.Use();
		pickup_Trigger.enabled = false;
	}

	public override void Drop(bool destroyOnDrop)
	{
		base.Drop(destroyOnDrop);
		// A grenade dropped while its timer is running is treated as thrown, so its fuse keeps
		// counting and it still detonates.
		if (m_TimerStarted)
		{
			m_thrown = true;
		}
		m_SphereCollider.enabled = false;
		m_CapsuleCollider.enabled = true;
		// When the owner is dead, the grenade stops colliding with the owner's colliders.
		if (m_currentOrLastOwnerMovingEntity.GetHealthComponent().Dead())
		{
			Collider[] colliders = m_currentOrLastOwnerMovingEntity.colliders;
			for (int i = 0; i < colliders.Length; i++)
			{
				Helpers.IgnoreCollision(colliders[i], m_CapsuleCollider, true);
			}
		}
	}

	public override void CancelThrow()
	{
		base.CancelThrow();
		// Clears all timer state, so a later throw starts the fuse from 0.
		m_TimerStarted = false;
		m_GrenadeTimer = 0f;
		m_BeginTimer = false;
		audioManager.Stop(m_CookAudio);
	}

	public override void DUOUpdate()
	{
		// The timer advances before m_TimerStarted is set below, so the fuse starts counting on
		// the frame after cooking begins.
		GrenadeTimerUpdate();
		base.DUOUpdate();
		// Play cook SFX, either local owner or visiting client
		bool playCookSFX = false;
		if (NetView != null && NetView.isMine)
		{
			// On owning client, play it only if timer just started this frame
			if (m_BeginTimer && !m_TimerStarted)
			{
				playCookSFX = true;
				// m_BeginTimer && !m_TimerStarted is true for only one frame, because
				// m_TimerStarted is set when the sound plays. The counter therefore rises once per
				// cook, and that change is what gets sent to other clients.
				m_cookSFXPlayCount++;
			}
		}
		else
		{
			// On non-owning client, play sound when sync'd play count changes
			if (m_networkCookSFXPlayCount != m_cookSFXPlayCount)
			{
				playCookSFX = true;
				m_networkCookSFXPlayCount = m_cookSFXPlayCount;
			}
		}
		if (playCookSFX)
		{
			audioManager.Play("Wpn_CookGrenade", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(this.gameObject, true, -1, 2, false, true, false), false, m_CookAudio, null, 1, 1, m_audioParams);
			m_TimerStarted = true;
		}
		else if (!m_BeginTimer && !m_TimerStarted && m_CookAudio != null && m_CookAudio.Valid)
		{
			audioManager.Stop(m_CookAudio);
		}
		EvadeChecker();
	}

	private const int MaxHitColliders = 196;
	/// <summary>
	/// Both buffers are static and shared by all grenades. Hits beyond 196 colliders or 32 raycast
	/// hits are dropped.
	/// </summary>
	private static Collider[] hitColliders = new Collider[MaxHitColliders];
	private const int MaxRaycastHits = 32;
	private static RaycastHit[] hits = new RaycastHit[MaxRaycastHits];

	private void EvadeChecker()
	{
		if (!m_ThrownAndLanded || !m_affectVolume.m_affectAI)
		{
			return;
		}
		int count = Physics.OverlapSphereNonAlloc(transform.position, EvadeRadius, hitColliders);
		for (int i = 0; i < count; i++)
		{
			Collider hitCollider = hitColliders[i];
			AI ai = MovingEntity.GetAI(hitCollider.gameObject);
			// Skips anything that is not AI, AI already evading, and AI whose evade request is
			// pending or still in its delay.
			if (!(ai != null) || ai.BehaviourStack.BehaviourTypeInStack<EvadeGrenade>())
			{
				continue;
			}
			EvadeGrenadeRequested evadeGrenadeRequested = ai.DecisionManager.GetDecisionOfType<EvadeGrenadeRequested>();
			if (evadeGrenadeRequested == null || evadeGrenadeRequested.ActionRequested || evadeGrenadeRequested.RequestDelayInProgress)
			{
				continue;
			}
			Vector3 targetDirection = hitCollider.bounds.center - transform.position;
			ray = new Ray(transform.position, targetDirection.normalized);
			bool hasBlockingGeo = false;
			// The hits are walked in order from the grenade. Reaching the target ends the check,
			// while any earlier hit that is not tagged Player or AI and is not part of the target
			// counts as blocking geometry.
			int numHits = PhysicsHelper.RaycastAllInOrder(ray, targetDirection.magnitude, hits);
			for (int j = 0; j < numHits; j++)
			{
				if (hits[j].collider.gameObject == hitCollider.gameObject)
				{
					break;
				}
				if (!hits[j].collider.CompareTag("Player") && !hits[j].collider.CompareTag("AI") && !hits[j].collider.transform.IsChildOf(hitCollider.transform))
				{
					hasBlockingGeo = true;
					break;
				}
			}
			if (hasBlockingGeo)
			{
				continue;
			}
			bool requestEvade = false;
			// AI in combat always evade; other AI evade only if their senses currently hold this
			// grenade.
			if (ai.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>())
			{
				requestEvade = true;
			}
			else
			{
				SensedObject[] objectsSensed;
				int numSensed = ai.Senses.GetSensedObjects(out objectsSensed);
				for (int sensedIndex = 0; sensedIndex < numSensed; sensedIndex++)
				{
					var sensedObject = objectsSensed[sensedIndex];
					if (sensedObject == null)
					{
						continue;
					}
					var obj = sensedObject.GetGameObject();
					if (obj == gameObject)
					{
						requestEvade = true;
						break;
					}
				}
			}
			if (requestEvade)
			{
				bool sensedOwner = false;
				if (m_currentOrLastOwnerMovingEntity != null)
				{
					// Reports whether the thrower was sensed within the last second.
					sensedOwner = ai.TimeSinceSensed(m_currentOrLastOwnerMovingEntity.VisionSenseTarget, Time.timeSinceLevelLoad) <= 1f;
				}
				evadeGrenadeRequested.RequestEvadeAfterDelay(this, sensedOwner);
			}
		}
	}

	private void GrenadeTimerUpdate()
	{
		float mattsMagicProjectorAlphaVal;
		if (m_TimerStarted)
		{
			if (m_GrenadeTimer < m_GrenadeTimeAmount)
			{
				mattsMagicProjectorAlphaVal = 0f;
				// While the grenade is held, the timer stops at the cook-stop share. With a 3 s
				// fuse and a share of 6, GrenadePercentageCalc gives 3/10*6 = 1.8 s, and after the
				// throw it runs on to 3 s.
				if (m_GrenadeTimer < GrenadePercentageCalc(m_GrenadeTimeAmount, m_TimerPercentageCookStop) || m_thrown)
				{
					m_GrenadeTimer += Time.deltaTime;
					// Reuses the percentage formula as the sound's cook value. At 1.5 s of a 3 s
					// fuse, 3/10*1.5 = 0.45.
					mattsMagicProjectorAlphaVal = GrenadePercentageCalc(m_GrenadeTimeAmount, m_GrenadeTimer);
					audioManager.SetAudioParameter(m_CookAudio, kCookAudioParameter, new AudioParameterValue().SetFloat(mattsMagicProjectorAlphaVal));
				}
				if (m_thrown)
				{
					// The projector alpha eases toward 1, and it eases faster as the cook value
					// rises.
					m_mattsMagicProjectorAlphaVal = Mathf.Lerp(m_mattsMagicProjectorAlphaVal, 1f, mattsMagicProjectorAlphaVal * Time.deltaTime);
				}
			}
			else if (m_thrown)
			{
				bool changedRenderVisibleState = false;
				if (m_affectVolume != null)
				{
					// The volume and the effect are detached from the grenade before it is
					// deactivated, so they stay active after it disappears.
					m_affectVolume.transform.parent = PersistentScripts.nullTransform;
					m_affectVolume.gameObject.SetActive(true);
					m_affectVolume.damageDealer.AssignDamageFromGameObject(m_currentOrLastOwnerMovingEntity.gameObject);
					m_affectVolume.damageDealer.Set(m_itemType, ItemKing.GetDamageType(m_itemType));
					changedRenderVisibleState = true;
				}
				if (m_fxObject != null)
				{
					m_fxObject.transform.parent = PersistentScripts.nullTransform;
					m_fxObject.transform.rotation = Quaternion.identity;
					m_fxObject.SetActive(true);
					changedRenderVisibleState = true;
				}
				if (changedRenderVisibleState)
				{
					RenderersChanged();
				}
				// Durability is drained to zero.
				while (remainingDurability > 0)
				{
					DecreaseDurability();
				}
				gameObject.SetActive(false);
				audioManager.Stop(m_CookAudio);
			}
		}
	}

	private float GrenadePercentageCalc(float val1, float val2)
	{
		// Returns val2 tenths of val1, for example 3/10*6 = 1.8.
		return val1 / 10f * val2;
	}

	protected override float GetProjectionUpDistance()
	{
		return 1f;
	}

	protected override float GetProjectionDownDistance()
	{
		return 6f;
	}

	protected override float GetProjectionRadius()
	{
		return AffectRadius;
	}

	protected override float GetProjectorAlphaValue()
	{
		return m_mattsMagicProjectorAlphaVal;
	}

	protected override bool GetShowProjector()
	{
		// The projector shows only after a throw, while the fuse is still running.
		return m_TimerStarted && m_GrenadeTimer < m_GrenadeTimeAmount && m_thrown;
	}

	protected override bool GetProjectorFinished()
	{
		return m_TimerStarted && m_GrenadeTimer >= m_GrenadeTimeAmount && m_thrown;
	}

	protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
	{
		base.ApplyTuneableItemValues(tuneableItemsValues);
		m_affectVolume.ApplyTuneableItemValues(tuneableItemsValues);
	}

	protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
	{
		base.GetUntunedTunableValues(tuneableItemsValues);
		if (tuneableItemsValues != null)
		{
			m_affectVolume.GetUntunedTunableValues(tuneableItemsValues);
		}
	}

	private bool m_lastNetworkTimerStarted;
	private float m_lastNetworkGrenadeTimer;
	private short m_lastNetworkCookSFXPlayCount;

	protected override byte computeSerializeFlags()
	{
		byte serializeFlags = base.computeSerializeFlags();
		if (GrenadeNetworkStateChanged())
		{
			// Bit 8 marks the grenade's own state, and SerializeState reads and writes only when
			// it is set.
			serializeFlags |= 8;
		}
		return serializeFlags;
	}

	private bool GrenadeNetworkStateChanged()
	{
		// Compared against the last values sent, so state is sent only when it changes.
		return m_TimerStarted != m_lastNetworkTimerStarted
			|| m_GrenadeTimer != m_lastNetworkGrenadeTimer
			|| m_cookSFXPlayCount != m_lastNetworkCookSFXPlayCount;
	}

	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
		SerializeState(stream, info);
	}

	private void SerializeState(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			if ((m_serializeFlags & 8) == 8)
			{
				stream.SendNext(m_TimerStarted);
				stream.SendNext(m_GrenadeTimer);
				stream.SendNext(m_cookSFXPlayCount);
				// The last-sent values are updated only when data is written, which keeps
				// GrenadeNetworkStateChanged accurate.
				m_lastNetworkTimerStarted = m_TimerStarted;
				m_lastNetworkGrenadeTimer = m_GrenadeTimer;
				m_lastNetworkCookSFXPlayCount = m_cookSFXPlayCount;
			}
		}
		else if ((m_serializeFlags & 8) == 8)
		{
			m_TimerStarted = m_lastNetworkTimerStarted = (bool)stream.ReceiveNext();
			// Adds NetManager.PingInSeconds plus NetManager.NetworkTime minus the message
			// timestamp to the received timer.
			m_GrenadeTimer = m_lastNetworkGrenadeTimer = ((float)stream.ReceiveNext() + (float)(NetManager.PingInSeconds + NetManager.NetworkTime - info.timestamp));
			m_cookSFXPlayCount = m_lastNetworkCookSFXPlayCount = (short)stream.ReceiveNext();
		}
	}
}
