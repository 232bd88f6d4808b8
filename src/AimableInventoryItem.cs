/*
 * Aims a held item each frame: it works out where the item points, which object it targets, the
 * arm angle for animation, and, for player owners, a laser sight. Player owners first test live
 * Health colliders along the aim line; failing that, one ray is cast that can bend along stair and
 * cover helper colliders, gathering possible targets into a dictionary, and the nearest one with a
 * clear line back to the item is chosen. Other owners use one straight raycast. SetAiming must be
 * called every frame to keep aiming on, because DUOUpdate turns it off after a missed frame. Aim
 * runs in update, LaserSight in late update reads the result, and only the aiming flag is sent
 * over the network.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Each AimableInventoryItem can aim in a different way (based on target).
/// </summary>
public abstract class AimableInventoryItem : InventoryItem
{
    // Raycast functions used in the Aiming Correction.
	private const int CheckAimRaycastCollisionRecursionLimit = 8;
	/// <summary>
	/// Shared by every instance as the hit buffer for both subray casts in
	/// CreateSubrayAndContinueCast; RaycastNonAlloc keeps no more hits than the array holds.
	/// </summary>
	private const int MaxCreateSubrayAndContinueCastHits = 32;
	private static RaycastHit[] CreateSubrayAndContinueCastHits = new RaycastHit[MaxCreateSubrayAndContinueCastHits];

    /// <summary>
    /// Hit buffer for the short cover probe in CreateCoverRayCast, also shared by all instances.
    /// </summary>
    private const int MaxCreateCoverRayCastHits = 32;
	private static RaycastHit[] createCoverRayCastHits = new RaycastHit[MaxCreateCoverRayCastHits];

	protected Ray ray;
	protected RaycastHit hit;
	/// <summary>
	/// Running sum of segment lengths along the bent aim path; Aim resets it,
	/// CheckAimRaycastCollision adds to it, and each subray may only travel m_maxRange minus this
	/// sum.
	/// </summary>
	protected float m_hitAimDistance;

    /// <summary>
    /// m_maxRange is the length of every aim ray and the laser; m_range only feeds
    /// rangeIncludingFalloff here.
    /// </summary>
    public float m_maxRange = 30.0f;
    public float m_range = 30.0f;

	/// <summary>
	/// How far ahead of a hit point the ground is sampled before the ray is bent.
	/// </summary>
	private float m_gapBetweenAimRaycasts = 0.15f;
	/// <summary>
	/// Height above the sampled ground at which bent rays are cast; cover probes use half of it.
	/// </summary>
	private float m_aimHeightFromGround = 1.5f;

    public LineRenderer laser_Sight;
    protected bool suppress_laser = false;

    protected Ray laser_ray;
    protected RaycastHit laser_Hit;
    protected Color laser_startColor;

    /// <summary>
    /// Red tint used by LaserHitColourSwapCheck when the target is a character or turret.
    /// </summary>
    protected Color laser_startColorAimOnTarget;
    private Color laser_endColor;
    public float m_falloffRange;

    private bool m_debugAiming = false;
    public static bool m_debugMenuAiming = false;

    private LineRenderer m_debugLineRenderer;
    private List<Vector3> m_debugDrawPositions;

    /// <summary>
    /// Frame of the last SetAiming(true); DUOUpdate compares it to the current frame.
    /// </summary>
    private int m_lastAimingFrame = -1;

    /// <summary>
    /// Hides the base field; the public aiming getter reads m_NetworkAiming, so remote copies
    /// follow the serialized value.
    /// </summary>
    private bool m_NetworkAiming = false;
    new private bool m_aiming = false;

    private float m_armAngle = 0.0f;
    private bool m_updateArmAngle = false;
    private Vector3 m_startingAimDirection;
    private Vector3 m_finalAimPoint;
    private Vector3 m_finalAimDirection;

	/// <summary>
	/// Possible targets found during one Aim call, keyed by object; AddPotentialTarget keeps the
	/// first hit for each object.
	/// </summary>
	private Dictionary<GameObject, RaycastHit> m_potentialHitTargets = new Dictionary<GameObject, RaycastHit>();
    /// <summary>
    /// Fixed scratch arrays of 64 used by CheckHitObjectIsSeeable; entries past 64 are not stored
    /// and an error is logged.
    /// </summary>
    private GameObject[] m_lineOfSightTargets = new GameObject[64];
    private GameObject[] m_healthComponentsTargets = new GameObject[64];

    protected bool m_nextShotMisses = false;

    public override bool DoUpdate   {   get { return true;  }   }
    
    public float HitAimDistance { get { return m_hitAimDistance; } }

    public float rangeIncludingFalloff
    {
        get
        {
            return m_range + m_falloffRange;
        }
    }

    /// <summary>
    /// Reads the networked value; the setter copies into it only when there is no NetView or this
    /// copy owns it, so on other clients the flag comes from SerializeState.
    /// </summary>
    public bool aiming
    {
        get
        {
            return ( m_NetworkAiming);
        }
        private set
        {
            m_aiming = value;
            if ((NetView == null) || NetView.isMine)
            {
                m_NetworkAiming = m_aiming;
            }
		}
    }

    public float ArmAngle       { get 
        { 
            return m_armAngle;
        }
    }

    public bool UpdateArmAngle  { get { return m_updateArmAngle; } }

    private void SetAimPoint(Vector3 pos)
    {
        SetAimPoint(pos, pos);
    }

    /// <summary>
    /// Stores the aim point and direction; the arm angle is measured from posForArmAngle, so the AI
    /// path can aim at a hit while the arm follows the visual direction. Example: flat forward
    /// (0,0,1) and direction (0,-0.6,0.8) give acos(0.8) = 36.87 degrees, positive because the
    /// direction points down. A point behind the owner falls back to aimDirection with angle 0.
    /// </summary>
    private void SetAimPoint(Vector3 pos, Vector3 posForArmAngle)
    {
        m_finalAimPoint = pos;
        m_finalAimDirection = (pos - origin).normalized;

        Vector3 finalAimDirFlat = (posForArmAngle - origin).normalized;
        bool isAimValidAngle = (Vector3.Dot(finalAimDirFlat, owner.transform.forward) > 0.0f);
        if (isAimValidAngle)
        {
            m_armAngle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(m_startingAimDirection, finalAimDirFlat), -1.0f, 1.0f)) * Mathf.Rad2Deg * Mathf.Sign(Vector3.Dot(Vector3.down, finalAimDirFlat));
        }
        else
        {
            m_finalAimDirection = aimDirection;
            m_armAngle = 0.0f;
        }
            
            
        m_updateArmAngle = true;
    }

    public Vector3 finalAimPoint { get{ return m_finalAimPoint; } }
    public Vector3 finalAimDirection { get{ return m_finalAimDirection; } }

    /// <summary>
    /// Must be called every frame while aiming; nextShotMisses is only updated when aiming is
    /// turned on.
    /// </summary>
    public void SetAiming(bool aimingIn, bool nextShotMisses)
    {
        aiming = aimingIn;
        if (aiming)
        {
            m_lastAimingFrame = Time.frameCount;
            m_nextShotMisses = nextShotMisses;
        }
    }

    private Vector3 m_direction;
    public Vector3 aimDirection { get { return m_direction; } }
    private Vector3 m_visualDir;
    public Vector3 visualAimDirection { get { return m_visualDir; } }
    /// <summary>
    /// dir drives every aim raycast; visualDir sets the AI arm angle and the no-hit aim point.
    /// </summary>
    public void SetAimDirection(Vector3 dir, Vector3 visualDir)
    {
        m_direction = dir;
        m_visualDir = visualDir;
    }

    public Vector3 origin{  get { return transform.position; } }

    protected GameObject m_aimTarget;
    public GameObject AimTarget  { get { return m_aimTarget; } }

    private bool is_Visible;
    public bool isVisible
    {
        get { return is_Visible; }
        set { is_Visible = value; }
    }

    /// <summary>
    /// Animation id subclasses override; SetAimingAnimationValues uses it to choose which animator
    /// bool to drive.
    /// </summary>
    protected virtual int aimMessage {
        get
        {
            Debug.LogError("Not Implemented, shouldn't be able to have an instance of AimableInventoryItem", this);
            return 0;
        }
    }
    //direction the weapon/object is pointing, does not take into account smoothing for the AI
    public virtual Vector3 forwardDirection
    {
        get
        {
            Debug.LogError("Not Implemented, shouldn't be able to have an instance of AimableInventoryItem", this);
            return Vector3.zero;
        }
    }

    /// <summary>
    /// A gap of more than one frame means SetAiming was not called last frame, e.g. last aiming
    /// frame 100 and current 102 gives 2, so aiming is switched off; Aim still runs so animation
    /// values and the laser are reset.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();
        int frameDelta = Time.frameCount - m_lastAimingFrame;
        if (frameDelta > 1)
        {
            SetAiming(false, false);
        }
        if (owner != null)
        {
            Aim();
        }
    }

    // When in First Person, the crosshairs are positioned before the avatar has animated.
    // Therefore it is necessary to do some updating after he has arrived in his new position. 
    // This gives us the correct laser sight position.
    public override void DUOLateUpdate()
    {
        base.DUOLateUpdate();

        if (owner != null)
        {
            LaserSight();
        }
    }

    /// <summary>
    /// Reset hides the laser; for weapon items the laser tint is read from its material with nearly
    /// zero alpha, so laser_Sight must be assigned on weapons.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        AddDebugLineRendererIfMissing();
        
        Reset();

        if (ItemKing.GetItemCategory(m_itemType) == ItemKing.ItemCategory.Weapon)
        {
            float laserAlpha = 0.01f;
            laser_startColor = laser_Sight.sharedMaterial.GetColor("_TintColor");
            laser_startColor.a = laserAlpha;
            laser_startColorAimOnTarget = new Color(200.0f / 255.0f, 0, 0, 0.45f);
            
            laser_endColor = new Color();
        }
    }

    /// <summary>
    /// Only creates the debug renderer when the static debug menu flag is on.
    /// </summary>
    private void AddDebugLineRendererIfMissing()
    {
		if ((m_debugLineRenderer == null) && m_debugMenuAiming)
        {
			m_debugLineRenderer = this.gameObject.AddComponent<LineRenderer>();
            m_debugDrawPositions = new List<Vector3>();
        }
    }

    protected virtual void Reset()
    {
        if(laser_Sight != null)
            laser_Sight.enabled = false;
		if (m_debugMenuAiming && (m_debugLineRenderer != null))
        {
            m_debugLineRenderer.SetVertexCount(0);
            m_debugDrawPositions.Clear();
        }
    }

    /// <summary>
    /// Uses the red tint when the target belongs to an AI, a player or a turret, else the base
    /// tint.
    /// </summary>
    protected virtual Color LaserHitColourSwapCheck()
    {
        if (AimTarget != null)
        {
            if ((MovingEntity.GetAI(AimTarget, true) != null) 
                || (MovingEntity.GetPlayer(AimTarget, true) != null) 
                || (Turret.GetTurretFromGameObject(AimTarget) != null))
            {
                return laser_startColorAimOnTarget;
            }
        }
        return laser_startColor;
    }

    public virtual bool CanShowAimDot()
    {
        return false;
    }

    /// <summary>
    /// Draws the laser only for player owners who are aiming. The length is clipped to the camera
    /// aim distance minus 1, at least 0.01, unless an aim dot is shown; e.g. distanceAimFromPlayer
    /// 6 gives 5. The end colour copies the start RGB with alpha 0 so the beam fades, and the end
    /// point is kept for AimHitPosition.
    /// </summary>
    protected virtual void LaserSight()
    {
        PlayerControl playerTarget = MovingEntity.GetPlayer(owner, true);

        if (playerTarget != null && aiming && !suppress_laser)
        {
            laser_Sight.SetPosition(0, laser_Sight.transform.position);
            laser_Sight.SetWidth(0.02f, 0.02f);

            Color col = LaserHitColourSwapCheck();
            laser_endColor.r = col.r;
            laser_endColor.g = col.g;
            laser_endColor.b = col.b;
            laser_endColor.a = 0f;
            laser_Sight.SetColors(col, laser_endColor);
            laser_Sight.enabled = true;

            laser_ray = new Ray(origin, finalAimDirection);

            float rayDist = m_maxRange;
            float weaponToCameraDist = Mathf.Max(0.01f, playerTarget.distanceAimFromPlayer - 1.0f);
            if (weaponToCameraDist < rayDist && !CanShowAimDot())
            {
                rayDist = weaponToCameraDist; // so that the laser doesn't behind the aim cursor
            }

            Vector3 laserEndPosition;
            if (Physics.Raycast(laser_ray, out laser_Hit, rayDist))
            {
                laserEndPosition = laser_Hit.point;
            } else
            {
                laserEndPosition = laser_Sight.transform.position + (laser_ray.direction * rayDist);
            }
            laser_Sight.SetPosition(1, laserEndPosition);

            m_aimLaserHitPosition = laserEndPosition;
        }
        else
        {
            laser_Sight.enabled = false;
        }
    }

    private bool m_cachedAiming = false;
    /// <summary>
    /// m_cachedAiming makes the shared numAimedItems counter change once per on/off change, so
    /// several items on one inventory are counted correctly; for AI owners RightStickEngaged
    /// follows whether any item is aimed.
    /// </summary>
    private void SetAimingAnimationValues(bool aiming)
    {
        if (aiming != m_cachedAiming)
        {
            m_cachedAiming = aiming;

            if(aiming)
            {
                m_currentOrLastOwnerMovingEntity.Inventory.numAimedItems++;
            } else
            {
                m_currentOrLastOwnerMovingEntity.Inventory.numAimedItems--;
            }
        }

        // Animator bools are only written when the value differs from the current one.
        if (aimMessage == AnimationID.AimingGun) // special handling required 
            m_currentOrLastOwnerMovingEntity.Inventory.AimingAnimationSet(aiming);
        else if (aiming != m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.CurrentBool(aimMessage))
        {
            m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.SetAnimationBool(aimMessage, aiming, false);
        }

        if (m_currentOrLastOwnerMovingEntity is AI)
        {
            bool doingRightStickAction = m_currentOrLastOwnerMovingEntity.Inventory.numAimedItems > 0;
            if (doingRightStickAction != m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.CurrentBool(AnimationID.RightStickEngaged))
            {
                m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.SetAnimationBool(AnimationID.RightStickEngaged, doingRightStickAction, false);
            }
        }
    }

    /// <summary>
    /// Lazily walks every registered Health collider, skipping non-trigger colliders that belong to
    /// an AI and yielding the rest that are not the owner and whose Health is alive.
    /// </summary>
    protected IEnumerable<KeyValuePair<Collider, Health>> HealthlyColliders()
    {
        foreach (var entry in ColliderRegistry<Health>.GetEntries())
        {
            Collider collider = entry.Key;
            Health health = entry.Value;
            if (collider != null)
            {
                if (ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider)
                    && (ColliderRegistry<MovingEntity>.GetRegisteredObjectForCollider(collider) is AI) && !collider.isTrigger)
                {
                    // NOTE: fix for: sometimes the owner won't register its own colliders, until we figure out how best to solve this, i think ignoring any AIs is inappropriate,
                    // since you should highlight other AIs
                    continue;
                }
                else if (collider != null && collider.gameObject != null && collider.gameObject != owner && health != null && health.Alive())
                {
                    yield return entry;
                }
            }
        }
    }

    /// <summary>
    /// Resets all per-frame aim results before recalculating, so a frame with no hit leaves no
    /// stale target.
    /// </summary>
    protected virtual void Aim()
    {
        if (aiming)
        {
            hit = new RaycastHit();
            m_hitAimDistance = 0.0f;
            m_aimTarget = null;
            m_armAngle = 0.0f;
            m_updateArmAngle = false;
            m_potentialHitTargets.Clear();

            SetAimingAnimationValues(true);

            isVisible = true;

            // The flattened forward direction becomes the zero reference for the arm angle in
            // SetAimPoint.
            Vector3 forwardPlever = forwardDirection;

            CameraHelpers.FlattenNormaliseVectorInY(ref forwardPlever);
            m_startingAimDirection = forwardPlever;

			// Player path: first, any healthy collider that the aim line passes through while the
			// origin lies outside it wins at once. The ray starts at the origin and reaches
			// m_maxRange ahead.
			if (m_ownerIsPlayer)
			{
				foreach (var entry in HealthlyColliders())
				{
					var collider = entry.Key;
					Vector3 closestPointOnCollider;
					// Outside means the item origin is not inside this collider, so a collider the
					// item sits in cannot be picked.
					var closeness = LanranixMath.ClosestPointOnCollider(collider, origin, out closestPointOnCollider);
                    if ((closeness == LanranixMath.ClosestPointReturn.Outside) &&
                        collider.Raycast(new Ray(origin, aimDirection), out hit, m_maxRange))
                    {
						SetAimPoint(hit.point);
						m_aimTarget = hit.collider.gameObject;
                        return;
					}
				}

                // Helper colliders sit on the ignore-raycast layer and are moved to the default
                // layer only for this cast, then put back so other raycasts, such as the laser,
                // pass through them.
                SetAllAimBendRaycastCollidersToDefaultLayer();
                
                Vector3 rayDirection = aimDirection;
                // A short probe from the owner at aim height, half the owner-to-item distance
                // long; if it meets a stair helper, the starting direction is bent to follow the
                // ground.
                float sampleHalfDistance = Vector3.Distance(owner.transform.position, origin) / 2.0f;
                Vector3 ownerPosition = owner.transform.position;
                ownerPosition.y += m_aimHeightFromGround;
                Ray sampleRay = new Ray(ownerPosition, rayDirection);
                RaycastHit sampleHit;
                if (Physics.Raycast(sampleRay, out sampleHit, sampleHalfDistance))
                {
                    GameObject hitObject = sampleHit.collider.gameObject;

                    if (hitObject.CompareTag("StairAimCollider"))
                    {
                        bool shouldChangeRayDirection = CalculateRayDirectionFromSampledGroundNormal(origin, rayDirection, out rayDirection);
                        if (!shouldChangeRayDirection)
                        {
                            rayDirection = aimDirection;
                        }
                    }
                }

                if (m_debugAiming)
                {
                    Vector3 sampleRayDrawCorrection = rayDirection * sampleHalfDistance;
                    Vector3 endPoint = ownerPosition + sampleRayDrawCorrection;
                    Debug.DrawLine(ownerPosition, endPoint, Color.yellow);
                }

                Ray ray = new Ray(origin, rayDirection);
                
                if (m_debugMenuAiming)
                {
                    AddDebugLineRendererIfMissing();
                    m_debugDrawPositions.Add(ray.origin);
                }

                RaycastHit firstObstacleHit;
                bool hitSomething = false;
                // The first obstacle starts the recursive walk that gathers possible targets and
                // follows helper colliders.
                bool didHitSomething = Physics.Raycast(ray, out firstObstacleHit, m_maxRange);
                if (didHitSomething)
                {
                    if (m_debugMenuAiming)
                    {
                        m_debugDrawPositions.Add(firstObstacleHit.point);
                    }

                    CheckAimRaycastCollision(firstObstacleHit, 0);

                    hitSomething = true;
                }
                if (m_debugAiming || m_debugMenuAiming)
                {
                    Vector3 currentDirectionLength = rayDirection * m_maxRange;
                    currentDirectionLength = rayDirection * firstObstacleHit.distance;
                    if (!hitSomething && m_debugMenuAiming)
                    {
                        m_debugDrawPositions.Add(finalAimPoint);
                    }

                    Vector3 endPoint = origin + currentDirectionLength;
                    Debug.DrawLine(origin, endPoint, Color.green);
                }

                SetAllAimBendRaycastCollidersToIgnoreRaycastLayer();

                if (m_debugMenuAiming)
                {
                    AddDebugLineRendererIfMissing();
                    m_debugLineRenderer.SetVertexCount(0);
                    m_debugLineRenderer.SetWidth(0.05f, 0.05f);
                    m_debugLineRenderer.SetVertexCount(m_debugDrawPositions.Count);
                    for (int i = 0; i < m_debugDrawPositions.Count; ++i)
                    {
                        m_debugLineRenderer.SetPosition(i, m_debugDrawPositions[i]);
                    }
                    m_debugDrawPositions.Clear();
                }

                // Only sets the aim point when an AI-tagged target is chosen; otherwise the aim
                // point is the first obstacle or the full-range point.
                bool isSeeableObject = CheckHitObjectIsSeeable();

                if (!isSeeableObject)
                {
                    if (hitSomething)
                    {
                        SetAimPoint(firstObstacleHit.point);
                    }
                    else
                    {
                        SetAimPoint(ray.GetPoint(m_maxRange));
                    }
                }
            } 
            else
            {
                // Non-player owners: one straight raycast, with the arm angle taken from the
                // visual direction.
                if (Physics.Raycast(new Ray(origin, aimDirection), out hit, m_maxRange))
                {
                    SetAimPoint(hit.point, origin + visualAimDirection * m_maxRange);
                    m_aimTarget = hit.collider.gameObject;
                }
                else
                {
                    SetAimPoint(origin + visualAimDirection * m_maxRange);
                }
            }
        }
        else
        {
            // When not aiming, releases the animation counter and hides the laser and debug line.
            SetAimingAnimationValues(false);
            Reset();
        }
    }

    /// <summary>
    /// Moves all helper colliders to one layer; cover helpers are left alone for the stun gun.
    /// </summary>
    private void SetAllAimBendRaycastCollidersToLayer(int layer)
    {
        int count = AimBendRaycastCollider.m_allAimBendRaycastColliders.Count;
        for (int i = 0; i < count; ++i)
        {
            AimBendRaycastCollider.m_allAimBendRaycastColliders[i].layer = layer;
        }

        if (m_itemType != ItemKing.Item.StunGun) // we need to be able to hit the side of cover with this item
        {
            count = CoverBendRaycastCollider.m_allCoverBendRaycastColliders.Count;
            for (int i = 0; i < count; ++i)
            {
                CoverBendRaycastCollider.m_allCoverBendRaycastColliders[i].layer = layer;
            }
        }
    }

    private void SetAllAimBendRaycastCollidersToDefaultLayer()
    {
        SetAllAimBendRaycastCollidersToLayer(MultiFloor.defaultLayer);
    }

    private void SetAllAimBendRaycastCollidersToIgnoreRaycastLayer()
    {
        SetAllAimBendRaycastCollidersToLayer(MultiFloor.ignoreRaycastLayer);
    }

    /// <summary>
    /// Adds this segment's length to the path total, records real objects as possible targets, and
    /// for a helper collider starts the next segment at depth plus one; a cover helper also fires a
    /// short probe toward the object it guards.
    /// </summary>
    private void CheckAimRaycastCollision(RaycastHit rayHit, int recursionCount)
    {
        m_hitAimDistance += rayHit.distance;
        GameObject hitObject = rayHit.collider.gameObject;

        if (!hitObject.CompareTag("StairAimCollider") && !hitObject.CompareTag("CoverAimCollider"))
        {
            AddPotentialTarget(hitObject, rayHit);
        }

        if (recursionCount < CheckAimRaycastCollisionRecursionLimit)
        {
            if (hitObject.CompareTag("StairAimCollider") && (rayHit.collider != null))
            {
                CreateSubrayAndContinueCast(rayHit.point, aimDirection, m_hitAimDistance, rayHit.collider, (recursionCount + 1));
            }

            if (hitObject.CompareTag("CoverAimCollider") && (rayHit.collider != null))
            {
                CreateCoverRayCast(rayHit.point, aimDirection, rayHit.collider);
                CreateSubrayAndContinueCast(rayHit.point, aimDirection, m_hitAimDistance, rayHit.collider, (recursionCount + 1));
            }
        }
    }

    /// <summary>
    /// Keeps possible targets that have a clear line back to the item, prefers those with Health,
    /// then picks the one nearest the origin. Returns true only when the chosen hit is tagged AI,
    /// which also sets the aim point and, for player owners, flags its AimTarget components; with
    /// no candidates the hit and target are cleared.
    /// </summary>
    private bool CheckHitObjectIsSeeable()
    {
        bool hasLineOfSight = false;
        if (m_potentialHitTargets.Count > 0)
        {
            int count = 0;
            foreach (var k in m_potentialHitTargets.Keys)
            {
                var target = k;
                if (TargetIsLineOfSightAligned(target))
                {
                    if (count < 64)
                    {
                        m_lineOfSightTargets[count++] = target;
                    }
                    else
                    {
                        Debug.LogError("Should not happen");
                    }
                }
            }

            int healthTargetCount = 0;
            for (int i = 0; i < count; ++i)
            {
                if (Health.GetHealth(m_lineOfSightTargets[i], true) != null)
                {
                    if (healthTargetCount < 64)
                    {
                        m_healthComponentsTargets[healthTargetCount++] = m_lineOfSightTargets[i];
                    }
                    else
                    {
                        Debug.LogError("Should not happen");
                    }
                }
            }

            if ((count > 0) || (healthTargetCount > 0))
            {
                if (healthTargetCount > 0)
                {
                    m_aimTarget = FindClosesValidTarget(m_healthComponentsTargets, healthTargetCount);
                }
                else
                {
                    m_aimTarget = FindClosesValidTarget(m_lineOfSightTargets, count);
                }
                // m_aimTarget always comes from the dictionary keys, so this lookup finds an
                // entry.
                hit = m_potentialHitTargets[m_aimTarget];

                if (hit.collider.CompareTag("AI"))
                {
                    SetAimPoint(hit.point);
                    hasLineOfSight = true;

                    if (MovingEntity.GetPlayer(owner, true) != null)
                    {
                        var comps = hit.collider.gameObject.GetComponents<AimTarget>();
                        if (comps != null)
                        {
                            for (int i = 0, iLen = comps.Length; i < iLen; ++i)
                            {
                                comps[i].AimedOn = true;
                            }
                        }
                    }
                }
            }
            else
            {
                ClearHit();
            }
        }
        else
        {
            ClearHit();
        }
        return hasLineOfSight;
    }

    private void ClearHit()
    {
        hit = new RaycastHit();
        m_aimTarget = null;
    }

    /// <summary>
    /// Linear scan of the first numPotentialHits entries; equal distances keep the earlier one, and
    /// at least one entry is needed.
    /// </summary>
    private GameObject FindClosesValidTarget(GameObject[] potentialHits, int numPotentialHits)
    {
        float minDist = Vector3.Distance(origin, potentialHits[0].transform.position);
        GameObject minGO = potentialHits[0];
        for (int i = 0; i < numPotentialHits; ++i)
        {
            float dist = Vector3.Distance(origin, potentialHits[i].transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                minGO = potentialHits[i];
            }
        }
        return minGO;
    }

    /// <summary>
    /// Casts from the target's hit point back toward the origin; the target counts as visible when
    /// nothing is in the way or the first thing hit is the owner or this item, e.g. a wall in
    /// between gives false.
    /// </summary>
    private bool TargetIsLineOfSightAligned(GameObject target)
    {
        Vector3 rayOrigin = m_potentialHitTargets[target].point;
        Vector3 rayDir = (origin - rayOrigin);
        float maxDist = rayDir.magnitude;
        rayDir = rayDir /= maxDist;
        Ray aimIfSameArmAngle = new Ray(rayOrigin, rayDir);
        RaycastHit lineOfSightHit;
        if (Physics.Raycast(aimIfSameArmAngle, out lineOfSightHit, maxDist))
        {
            if (m_debugAiming)
            {
                Vector3 distanceAxis = rayDir * lineOfSightHit.distance;
                Vector3 endPoint = aimIfSameArmAngle.origin + distanceAxis;
                Debug.DrawLine(aimIfSameArmAngle.origin, endPoint, Color.magenta);
            }
            if ((lineOfSightHit.collider.gameObject == owner) || (lineOfSightHit.collider.gameObject == gameObject))
            {
                return true;
            }
        }
        else
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Written by LaserSight each frame the laser is drawn.
    /// </summary>
    private Vector3 m_aimLaserHitPosition;
    public Vector3 AimHitPosition
    {
        get{ return m_aimLaserHitPosition; }
    }

    /// <summary>
    /// Samples the ground ahead of a helper hit and, if a bent direction comes back, casts from the
    /// ground height plus aim height for the range left, e.g. 30 max with 12 travelled gives 18.
    /// The nearest hit that is not the helper itself goes back into CheckAimRaycastCollision. A
    /// second flattened ray from the unraised point then adds the first real object with Health as
    /// a target.
    /// </summary>
    private void CreateSubrayAndContinueCast(Vector3 rayOrigin, Vector3 lastRayDirection, 
        float distanceTravelledSoFar, Collider lastHitRayBenderCollider,
        int recursionCount)
    {
        Vector3 rayDirection = lastRayDirection;
        Vector3 sampleHitPosition = rayOrigin + rayDirection * m_gapBetweenAimRaycasts;
        RaycastHit sampleHit;
        bool shouldChangeRayDirection = CalculateRayDirectionFromSampledGroundNormal(sampleHitPosition, lastRayDirection, out sampleHit, out rayDirection);
        
        if (shouldChangeRayDirection)
        {
            Vector3 originStoredHack = rayOrigin;

            rayOrigin.y = sampleHit.point.y + m_aimHeightFromGround;

            Ray subRay = new Ray(
                rayOrigin + (lastRayDirection * m_gapBetweenAimRaycasts), 
                rayDirection);

            int numCollisions = 
                Physics.RaycastNonAlloc(subRay, CreateSubrayAndContinueCastHits, m_maxRange - distanceTravelledSoFar);

            if (m_debugMenuAiming)
            {
                m_debugDrawPositions.Add(subRay.origin);
            }
            RaycastHit firstObstacleHit = new RaycastHit();
            float minDist = float.PositiveInfinity;
            for (int i = 0; i < numCollisions; ++i)
            {
                RaycastHit hit = CreateSubrayAndContinueCastHits[i];
                // The helper collider must be non-null and is skipped, so the ray does not stop on
                // the collider it started from.
                if ((hit.distance < minDist) && (lastHitRayBenderCollider != null) && (hit.collider != lastHitRayBenderCollider))
                {
                    minDist = hit.distance;
                    firstObstacleHit = hit;
                }
            }
            if (firstObstacleHit.collider != null)
            {
                if (m_debugMenuAiming)
                {
                    m_debugDrawPositions.Add(firstObstacleHit.point);
                }
                CheckAimRaycastCollision(firstObstacleHit, recursionCount);

                if (m_debugAiming)
                {
                    Vector3 currentDirectionLength = rayDirection * (m_maxRange - firstObstacleHit.distance);
                    currentDirectionLength = rayDirection * firstObstacleHit.distance;
                    Vector3 endPoint = subRay.origin + currentDirectionLength;
                    Debug.DrawLine(subRay.origin, endPoint, Color.red);
                }
            }
            else
            {
                if (m_debugMenuAiming)
                {
                    m_debugDrawPositions.Add(finalAimPoint);
                }
            }

            // The flattened second ray reuses the shared hit buffer, so the first cast's hits are
            // no longer needed at this point.
            CameraHelpers.FlattenNormaliseVectorInY(ref rayDirection);
            Ray aimRayHeightCorrection 
                = new Ray(originStoredHack, rayDirection);
            int numHitsAimDebug = 
                PhysicsHelper.RaycastAllInOrder(aimRayHeightCorrection, m_maxRange - distanceTravelledSoFar, CreateSubrayAndContinueCastHits, false);

            Vector3 currentDirectionLengthAimDebug = rayDirection * (m_maxRange - distanceTravelledSoFar);
            currentDirectionLengthAimDebug = rayDirection * (m_maxRange - distanceTravelledSoFar);
            Vector3 endPointAimDebug = aimRayHeightCorrection.origin + currentDirectionLengthAimDebug;
            Debug.DrawLine(aimRayHeightCorrection.origin, endPointAimDebug, Color.red);

            for (int i = 0; i < numHitsAimDebug; ++i)
            {
                RaycastHit hit = CreateSubrayAndContinueCastHits[i];
                GameObject hitObject = hit.collider.gameObject;

                if (!hitObject.CompareTag("StairAimCollider") && !hitObject.CompareTag("CoverAimCollider"))
                {
                    if (Health.GetHealth(hit.collider.gameObject, true) != null)
                    {
                        AddPotentialTarget(hitObject, hit);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Aims from the cover hit toward the collider the cover helper points to, at half gap and half
    /// aim height, and probes only 0.6 units. The first AI-tagged hit becomes a target, and the
    /// probe stops at any other cover helper so it does not reach through nested cover.
    /// </summary>
    private void CreateCoverRayCast(Vector3 rayOrigin, Vector3 lastRayDirection, Collider lastHitRayBenderCollider)
    {
        CoverBendRaycastCollider coverCollider = ColliderRegistry<CoverBendRaycastCollider>.GetRegisteredObjectForCollider(lastHitRayBenderCollider);
        Vector3 rayDirection = (coverCollider.m_targetCollider.gameObject.transform.position - rayOrigin).normalized;
        Vector3 sampleHitPosition = rayOrigin + rayDirection * m_gapBetweenAimRaycasts / 2;
        RaycastHit sampleHit;
        bool shouldChangeRayDirection = CalculateRayDirectionFromSampledGroundNormal(sampleHitPosition, rayDirection, out sampleHit, out rayDirection);

        if (shouldChangeRayDirection)
        {
            float distance = 0.6f;
            rayOrigin.y = sampleHit.point.y + m_aimHeightFromGround / 2;

            Ray subRay = new Ray(
                rayOrigin + (rayDirection * m_gapBetweenAimRaycasts / 2), 
                rayDirection);

            int numHits = 
                PhysicsHelper.RaycastAllInOrder(subRay, distance, createCoverRayCastHits, false);

            for (int i = 0; i < numHits; ++i)
            {
                RaycastHit hit = createCoverRayCastHits[i];
                if (hit.collider.gameObject.CompareTag("AI"))
                {
                    AddPotentialTarget(hit.collider.gameObject, hit);
                    break;
                }
                else if (hit.collider.gameObject.CompareTag("CoverAimCollider") && (hit.collider != lastHitRayBenderCollider)) // stop at 1st inner cover collider
                {
                    break;
                }
            }

            if (m_debugAiming)
            {
                Debug.DrawRay(subRay.origin, subRay.direction * distance, Color.blue);
            }
        }
    }

    /// <summary>
    /// First hit wins; later hits on the same object are ignored.
    /// </summary>
    private void AddPotentialTarget(GameObject gameObj, RaycastHit hit)
    {
        if (!m_potentialHitTargets.ContainsKey(gameObj))
        {
            m_potentialHitTargets.Add(gameObj, hit);
        }
    }

	private bool CalculateRayDirectionFromSampledGroundNormal(Vector3 rayOrigin, Vector3 rayDirection, out Vector3 direction)
	{
		RaycastHit sampleHitPosition;
		return CalculateRayDirectionFromSampledGroundNormal(rayOrigin, rayDirection, out sampleHitPosition, out direction);
	}

    /// <summary>
    /// Probes the ground below a point one gap ahead and turns the ray about its horizontal side
    /// axis by 90 minus the angle between ray and ground normal, so it runs along the slope.
    /// Example: ray (0,0,1) over a slope with normal (0,0.866,-0.5) gives an angle of 120, a turn
    /// of -30, and a ray tilted 30 degrees upward. Returns false with a zero direction when no
    /// ground is found or the ray is vertical.
    /// </summary>
    private bool CalculateRayDirectionFromSampledGroundNormal(Vector3 rayOrigin, Vector3 rayDirection, out RaycastHit sampleHitPosition, out Vector3 direction)
    {
        bool shouldChangeRayDirection = false;
        Vector3 sampleHitPositionForGetGround = rayOrigin + rayDirection * m_gapBetweenAimRaycasts;
        RaycastHit sampleHit;
        MovingEntity.GroundDetection(sampleHitPositionForGetGround, Vector3.down, out sampleHit);

        direction = Vector3.zero;
        sampleHitPosition = sampleHit;

        if (sampleHit.collider != null)
        {
            if (m_debugAiming)
            {
                Vector3 movementCorrection = Vector3.down*3;
                Vector3 endPoint = sampleHitPositionForGetGround + movementCorrection;
                Debug.DrawLine(sampleHitPositionForGetGround, endPoint, Color.yellow);
            }

            Vector3 groundNormal = sampleHit.normal;

            if (!Mathf.Approximately(Mathf.Abs(Vector3.Dot(rayDirection, Vector3.up)), 1.0f))
            {
                Vector3 axis = Vector3.Cross(Vector3.up, rayDirection).normalized;
                float angle = Mathf.Acos(Vector3.Dot(rayDirection, groundNormal)) * Mathf.Rad2Deg;
                direction = Quaternion.AngleAxis(90.0f - angle, axis) * rayDirection;
                shouldChangeRayDirection = true;
            }
        }
        return shouldChangeRayDirection;
    }

    /// <summary>
    /// Clears the laser, aiming and the shared aim counter before the base drop runs.
    /// </summary>
    public override void Drop(bool destroyOnDrop)
    {
        Reset();
        SetAiming(false, false);
        SetAimingAnimationValues(false);
        base.Drop(destroyOnDrop);
    }

    public override void Use()
    {
        SetAimingAnimationValues(false);
        base.Use();
    }

    /// <summary>
    /// Maps the damaged target to a score event: no Health means a miss, Health with no moving
    /// entity is an object hit, and entity types or NPC kinds not listed stay a miss. Scores are
    /// only added for player owners with a tracker.
    /// </summary>
    protected override void OnApplyDamage(Health targetHealthComponent)
    {
        PlayerScoreTracking.ScoreEvent scoreEvent = PlayerScoreTracking.ScoreEvent.WeaponMiss;
		if (targetHealthComponent != null)
		{
			var entity = MovingEntity.GetMovingEntity(targetHealthComponent.gameObject, true);
			if (entity != null) 
			{
				if (entity is AINormal) 
				{
                    scoreEvent = PlayerScoreTracking.ScoreEvent.HitEnemy;
                }
				else if (entity is PlayerControl) 
				{
                    scoreEvent = PlayerScoreTracking.ScoreEvent.HitFriendly;
                }
                else if (entity as AINPC != null)
                {
                    AINPC npc = entity as AINPC;
                    
                    switch (npc.npcType)
                    {
                        case AINPC.NPCType.Normal:
                            scoreEvent = PlayerScoreTracking.ScoreEvent.HitNPC;
                            break;
                        case AINPC.NPCType.Assassinate:
                            scoreEvent = PlayerScoreTracking.ScoreEvent.HitEnemy;
                            break;
                    }
                }
			}
			else
			{
				scoreEvent = PlayerScoreTracking.ScoreEvent.HitObject;
			}
		}

		if (m_playerScoreTracking != null && m_ownerIsPlayer)
        {
            m_playerScoreTracking.AddScore(scoreEvent, m_playerViewID);
        }
	}

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        SerializeState(stream, info);
    }

    /// <summary>
    /// Only the aiming flag is synced; Photon's Serialize writes it when sending and overwrites it
    /// when receiving.
    /// </summary>
    private void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        stream.Serialize(ref m_NetworkAiming);
    }
}
