using System.Collections.Generic;
using UnityEngine;
using Tests.SceneValidation;

public class VisionSenseTarget : GenericDeterministicUpdateObject
{
	/// <summary>
	/// Seconds after last being sensed during which a viewer still sees a target that is in shadow.
	/// </summary>
	private const float kTimeStillSeeTargetFor = 1.0f;
	private const int kMaxLookAtPositions = 16;
	/// <summary>
	/// Fixed size of the static registry of enabled targets; targets beyond it are logged and left
	/// out.
	/// </summary>
	private const int kMaxNum = 512;
	public enum VisibleState
	{
		Visible,
		InShadow,
		Invisible,
	}

	public enum Type
	{
		Dynamic,
		AlwaysVisible,
		AlwaysInvisible,
	}

	[TestNullGameObjectReferences]
	public GameObject[] m_lookAtPositions;

	private static VisionSenseTarget[] m_all = new VisionSenseTarget[kMaxNum];
	private static int m_allCount = 0;
	public VisionSenseTarget.Type m_type;

	public bool m_visibleToAI = true;
	public bool m_visibleToPlayers = true;

	public ThreatEventOptions m_threatEventOptions = new ThreatEventOptions();

	Vector3[] m_cachedLookAtPositions = new Vector3[kMaxLookAtPositions];

	Collider[] m_collidersAsArray = null;

	HashSet<Collider> m_colliders = new HashSet<Collider>();

	public bool m_DEBUG_DrawVisibility;

	public bool m_visibleInDark;

	private Vector3 m_cachedPosition;
	private LastKnownPositionManager m_lastKnownPositionManager = null;
	private MovingEntity m_movingEntity = null;
	private Distraction m_distration = null;
	private Item m_item;
	private PlacedRemoteDevice m_placedRemoteDevice = null;
	private static Dictionary<GameObject, VisionSenseTarget> m_gameObjectToVisionSenseTarget = new Dictionary<GameObject, VisionSenseTarget>();

	private int m_roundRobinNumber;
	private static int m_roundRobinCount = 0;

	/// <summary>
	/// The cached visible state is refreshed once every 15 frames per target, with targets
	/// staggered by creation order.
	/// </summary>
	private const int m_roundRobinRate = 15;

	override public bool DoFixedUpdate { get { return false; } }
	override public bool DoLateUpdate { get { return false; } }
	override public bool DoUpdate { get { return true; } }

	/// <summary>
	/// Expects every look-at object to be set and at most 16 of them, the cache size.
	/// </summary>
	public void UpdateCachedPosition()
	{
		int count = m_lookAtPositions.Length;
		for (int i = 0; i < count; ++i)
		{
			m_cachedLookAtPositions[i] = m_lookAtPositions[i].transform.position;
		}
		numCachedLookAtPositions = count;

		if (count > 0)
		{
			// The first look-at position stands in for the target's position; with none, the
			// transform position is used.
			m_cachedPosition = m_cachedLookAtPositions[0]; // Hard-code this to the first look at position now
		}
		else
		{
			m_cachedPosition = transform.position;
		}
	}

	public Collider[] Colliders { get { return m_collidersAsArray; } }

	public HashSet<Collider> colliders { get { return m_colliders; } }

	public int numCachedLookAtPositions
	{
		get;
		private set;
	}

	/// <summary>
	/// Moving entities and items report their own position; any other target gives the position
	/// cached on the main thread.
	/// </summary>
	public Vector3 ThreadSafePosition()
	{
		if (IsMovingEntity())
		{
			// the player or AI:
			return m_movingEntity.ThreadSafePosition();
		}

		if (IsItem())
		{
			return m_item.ThreadSafePosition();
		}

		// not an AI or the player. 
		return m_cachedPosition;
	}

	public Vector3 PossiblyOutOfDatePosition() { return m_cachedPosition; }

	public Vector3 GetCachedLookAtPosition(int index)
	{
		return m_cachedLookAtPositions[index];
	}

	/// <summary>
	/// True only when the target is inside a shadow volume for this viewer and is neither lit by a
	/// gun nor sensed within the last second.
	/// </summary>
	public bool InShadow(MovingEntity relativeTo)
	{
		//Avoid circular recursion when we're calling IsVisible for the player/AI to determine whether they're hidden inside the bodybag
		//We do have to recursivly check for bodybag AI/Players though!

		AI ai = GetAI();
		// A bagged body defers to its bag, so shadow is judged where the bag is.
		if (ai != null && ai.BodyBag != null && ai.BodyBag.AIBagged)
		{
			return ai.BodyBag.InShadow(relativeTo);
		}

		bool isVisible = false;
		bool wasVisible = false;
		//If the moving entity isn't visible, but the gun is lit up, then we should see it
		if (!m_visibleInDark && IsMovingEntity() && TrackingVolume<ShadowVolumeT>.TrackableInAnyVolume(m_movingEntity, true, relativeTo))
		{
			isVisible = true;
		}
		else if (!m_visibleInDark && m_item != null && m_item.m_itemType == ItemKing.Item.BodyBag && TrackingVolume<ShadowVolumeT>.TrackableInAnyVolume(m_item as BodyBag, true, relativeTo))
		{
			isVisible = true;
		}

		if (isVisible && Gun.AnyLightingUp(gameObject))
		{
			wasVisible = true;
		}

		if (isVisible && !wasVisible && relativeTo != null && (relativeTo.TimeSinceSensed(this, Time.timeSinceLevelLoad) < kTimeStillSeeTargetFor))
		{
			wasVisible = true;
		}

		//Add this target to the AI's volume tracking ignore list - they've injured the NPC and may as well see them like this
		if (isVisible && wasVisible && relativeTo != null)
		{
			// Once seen despite the shadow, the viewer ignores this target's shadow volumes from
			// then on.
			TrackingVolume<ShadowVolumeT>.AddIgnoreTrackableForTrackableInVolumes(m_movingEntity, relativeTo);
		}

		return isVisible && !wasVisible;
	}

	public static VisionSenseTarget[] All { get { return m_all; } }
	public static int AllCount { get { return m_allCount; } }

	public bool IsHeldBy(VisionSenseTarget other)
	{
		return m_item != null && other != null && m_item.GetOwnerVisionSenseTarget() == other;
	}

	/// <summary>
	/// The cached form returns the state found in the last refresh, with checks that can upgrade
	/// InShadow to Visible for one viewer.
	/// </summary>
	public VisibleState IsVisible(MovingEntity relativeTo, bool useCachedVisibleState = false)
	{
		if (useCachedVisibleState)
		{
			// The cached state is computed with no viewer, so a shadow result is checked again
			// against this viewer's own volumes.
			if (cachedVisibleState == VisibleState.InShadow && relativeTo != null)
			{
				//Argh.  For some reason, inside a body bag (at least) you want to see them...
				if (relativeTo.TimeSinceSensed(this, Bootstrap.timeSinceLevelLoad) < kTimeStillSeeTargetFor)
				{
					return VisibleState.Visible;
				}

				// Outside every shadow volume for this viewer counts as seen, unless the body is
				// bagged and the bag or its carrier is still in shadow.
				if (m_movingEntity != null && !TrackingVolume<ShadowVolumeT>.TrackableInAnyVolume(m_movingEntity, true, relativeTo))
				{
					AI ai = GetAI();
					if (ai == null || ai.BodyBag == null || !ai.BodyBag.AIBagged)
					{
						return VisibleState.Visible;
					}
					else if (!TrackingVolume<ShadowVolumeT>.TrackableInAnyVolume(ai.BodyBag, true, relativeTo))
					{
						if (ai.BodyBag.m_currentMovingEntity == null || !TrackingVolume<ShadowVolumeT>.TrackableInAnyVolume(ai.BodyBag.m_currentMovingEntity, true, relativeTo))
						{
							return VisibleState.Visible;
						}
					}
				}
			}
			return cachedVisibleState;
		}
		else
		{
			VisionSenseTarget ownerTarget = m_item != null ? m_item.GetOwnerVisionSenseTarget() : null;

			//If we're actually a dead body that's in a bodybag, get the bodybags target instead
			//and allow the bodybag item to deal with being in shadow or not
			if (ownerTarget == null)
			{
				AI ai = GetAI();
				if (ai != null && ai.BodyBag != null && ai.BodyBag.AIBagged)
				{
					ownerTarget = ai.BodyBag.GetOwnerVisionSenseTarget();
				}
			}

			// A held item, or a bagged body, takes its holder's visibility.
			if (ownerTarget != null)
			{
				return ownerTarget.IsVisible(relativeTo, false);
			}

			if (m_type == Type.AlwaysInvisible)
			{
				return VisibleState.Invisible;
			}

			if (relativeTo != null)
			{
				if (!m_visibleToPlayers && relativeTo is PlayerControl)
				{
					return VisibleState.Invisible;
				}

				if (!m_visibleToAI && relativeTo is AI)
				{
					return VisibleState.Invisible;
				}
			}

			// Only Dynamic targets are tested against shadow; AlwaysVisible ones fall through to
			// Visible.
			if ((m_type == Type.Dynamic))
			{
				// item is not being held and not an AlwaysVisible
				bool isInShadow = InShadow(relativeTo);
				return isInShadow ? VisibleState.InShadow : VisibleState.Visible;
			}

			return VisibleState.Visible;
		}
	}

	public bool IsMovingEntity()
	{
		return m_movingEntity != null;
	}

	public bool IsPlayer()
	{
		return m_movingEntity is PlayerControl;
	}

	public bool IsAI()
	{
		return m_movingEntity is AI;
	}

	public bool IsDistraction()
	{
		return m_distration != null;
	}

	public bool IsItem()
	{
		return m_item != null;
	}

	public MovingEntity GetMovingEntity()
	{
		return m_movingEntity;
	}

	public PlayerControl GetPlayer()
	{
		return m_movingEntity as PlayerControl;
	}

	public AI GetAI()
	{
		return m_movingEntity as AI;
	}

	public Distraction GetDistraction()
	{
		return m_distration;
	}

	public Item GetItem()
	{
		return m_item;
	}

	public PlacedRemoteDevice GetPlacedRemoteDevice()
	{
		return m_placedRemoteDevice;
	}

	public VisibleState cachedVisibleState
	{
		get;
		private set;
	}
	
	override protected void Awake()
	{
		base.Awake();
		// Gives each target a slot so the 15-frame refreshes spread over frames.
		m_roundRobinNumber = m_roundRobinCount++;

		m_DEBUG_DrawVisibility = false;

		Distraction[] distractions = GetComponentsInChildren<Distraction>(true);
		if (distractions.Length > 0)
		{
			m_distration = distractions[0];
		}

		m_placedRemoteDevice = GetComponentInChildren<PlacedRemoteDevice>();
		m_item = GetComponent<Item>();

		// A search node forces AlwaysVisible whatever the inspector set.
		if (GetComponent<SearchNode>())
		{
			m_type = Type.AlwaysVisible;
		}
	}

	override protected void Start()
	{
		base.Start();
		UpdateCachedPosition();

		m_lastKnownPositionManager = (LastKnownPositionManager)GameLogic.LastKnownPositionManager;

		m_movingEntity = MovingEntity.GetMovingEntity(gameObject, true);

		DiscoverColliders();
	}

	/// <summary>
	/// Items use only their own colliders; otherwise either the whole subtree or the subtree up to
	/// the next target is scanned.
	/// </summary>
	public void DiscoverColliders(bool addAllColliders = false)
	{
		if (m_item != null && m_item.itemCollider != null)
		{
			m_colliders = new HashSet<Collider>();
			ThrowableItem throwable = m_item as ThrowableItem;
			if (throwable != null)
			{
				if (throwable.sphereCollider != null)
				{
					m_colliders.Add(throwable.sphereCollider);
				}
				if (throwable.capsuleCollider != null)
				{
					m_colliders.Add(throwable.capsuleCollider);
				}
			}
			else
			{
				m_colliders.Add(m_item.itemCollider);
			}
		}
		else if (addAllColliders)
		{
			//We need to scan the ENTIRE subtree of the object to determine whether there are any other child objects contained within
			m_colliders = new HashSet<Collider>(transform.GetComponentsInChildren<Collider>(true));
		}
		else
		{
			//We only care about the subtree up to the first child object that carries a visionsensetarget
			Collider[] colliders = null;
			Helpers.GetComponentsInChildrenUsingStopLayer<Collider>(ref colliders, transform, true);
			m_colliders = new HashSet<Collider>(colliders);
		}

		//Post-processing on the collider set
		if (m_colliders == null || m_colliders.Count == 0)
		{
			m_collidersAsArray = null;
			// Targets visible in the dark may have no collider without an error.
			if (!m_visibleInDark)
			{
				//Allow invisible vision sense targets without a collider (since they'll be hidden anyway and can afford to skip work in some places)
				Debug.LogError("Vision sense targets require a collider to work [click me]", this);
			}
		}
		else
		{
			m_collidersAsArray = new Collider[m_colliders.Count];
			m_colliders.CopyTo(m_collidersAsArray);

			//Verify that all of our colliders are attached to rigidbodies - this is required for all of our sphereCasting,
			//so we need to verify it here so that we early warning on all targets
			for (int i = 0; i < m_collidersAsArray.Length; i++)
			{
				Collider currentCollider = m_collidersAsArray[i];
				// Each collider needs a rigidbody on itself or a parent, since the sphere casts
				// depend on it.
				if (currentCollider.GetComponentsInParent<Rigidbody>(true).Length == 0 && !m_visibleInDark)
				{
					Debug.LogError("Vision sense targets require a rigid body to work [click me]", this);
				}
			}
		}
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();

		// The player refreshes every frame; other targets only on their round-robin frame.
		if (Time.frameCount % m_roundRobinRate == m_roundRobinNumber % m_roundRobinRate || IsPlayer())
		{
			cachedVisibleState = IsVisible(null);
		}
	}

	override protected void OnEnable()
	{
		base.OnEnable();

		if (m_allCount < kMaxNum)
		{
			// The target is registered once per enable and removed again in OnDisable.
			m_all[m_allCount++] = this;
		}
		else
		{
			Debug.LogError("Too many VisionSenseTarget's. You need to reduce or increase kMaxNum");
		}

		// The first target enabled on a game object keeps the mapping; a later one on the same
		// object is not added.
		if (!m_gameObjectToVisionSenseTarget.ContainsKey(gameObject))
		{
			m_gameObjectToVisionSenseTarget.Add(gameObject, this);
		}
	}

	override protected void OnDisable()
	{
		// Removal keeps order and leaves the array size, so the count drops only when the target
		// was found.
		if (Helpers.RemoveFromArrayMaintainOrderDontResize(ref m_all, this, m_allCount))
		{
			--m_allCount;
		}

		m_gameObjectToVisionSenseTarget.Remove(gameObject);

		base.OnDisable();
	}

	public static void Count(ref int num, ref int numVisibleToPlayers, ref int numVisibleToAI)
	{
		for (int i = 0; i < m_allCount; ++i)
		{
			VisionSenseTarget vst = m_all[i];
			if (vst != null)
			{
				++num;
				if (vst.m_visibleToPlayers)
				{
					++numVisibleToPlayers;
				}
				if (vst.m_visibleToAI)
				{
					++numVisibleToAI;
				}
			}
		}
	}

	public static bool Get(GameObject go, out VisionSenseTarget visionSenseTarget)
	{
		if (m_gameObjectToVisionSenseTarget.TryGetValue(go, out visionSenseTarget))
		{
			return true;
		}

		return false;
	}

	override protected void OnDestroy()
	{
		if (m_lastKnownPositionManager != null)
		{
			m_lastKnownPositionManager.Remove(gameObject);
		}

		base.OnDestroy();
	}

	public int GetNumLookAtPositions(VisionSenseTarget ignoreObject, int numAvailable)
	{
		// A living moving entity with no ignored object is checked at just its first look-at
		// point; otherwise all available points are used.
		return ignoreObject == null && IsMovingEntity() && GetMovingEntity().IsAliveNotDowned() && numAvailable > 0 ? 1 : numAvailable;
	}

	void OnDrawGizmos()
	{
		if (isActiveAndEnabled && gameObject != null && gameObject.activeInHierarchy)
		{
			if (m_visibleToAI)
			{
				if (m_visibleToPlayers)
				{
					Gizmos.DrawIcon(transform.position, "eyeiconboth.png");
				}
				else
				{
					Gizmos.DrawIcon(transform.position, "eyeiconai.png");
				}
			}
			else
			{
				if (m_visibleToPlayers)
				{
					Gizmos.DrawIcon(transform.position, "eyeiconplayer.png");
				}
			}
		}
	}
}
