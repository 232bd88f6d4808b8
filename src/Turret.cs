using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Turrets lock onto a target after a short delay and fire at it. If the vision to the target is blocked for a time then the turret will release its target.
/// Hacked turrets clear all of their seen targets.
/// If the turret is disabled it will show the disabled turret vision sense target and stop firing.
/// If the turret is at max rotation range and cannot follow the target it will deactivate after a period of time.
/// </summary>
public class Turret : Item, IPunObservable
{
    public float m_fireRate = 0.1f; // the time between each shots
    public float m_range = 10f; // the range that the turrets will fire at
    public float m_falloffRange = 20f; // the range that the shot attenuates
    /// <summary>
    /// The muzzle flash stays visible for about 0.05 seconds after each shot.
    /// </summary>
    private float flash_Time_Amount = 0.05f; // the time the muzzle flash light flashes for
    public float m_turretPanSpeed = 10f; // how fast the aim position moves to track the target
    public float m_turretDelayTime = 1f; // How long the sentry waits before firing
    /// <summary>
    /// Seconds the turret tolerates a blocked view or a rotation stuck at its limit before it
    /// deactivates.
    /// </summary>
    public float m_timeToDeactivate = 3f;
    public bool m_returnToStartPosition = true;
    /// <summary>
    /// Total horizontal arc; the turret may turn half this amount to each side of its start
    /// direction.
    /// </summary>
    public float m_maxRotationAmount = 90f;
    public LineRenderer m_laser;
    public GameObject m_turretDisabledVisionSenseTarget; // the vision sense target that is shown when the sentry is disabled
    public GameObject m_turretHackedVisionSenseTarget; // the vision sense target that is shown when the sentry is hacked
    private List<GameObject> m_allSeenTargets = new List<GameObject>();

    bool m_activated = true;

    private Health m_health; // the turret's health component
    private DamageDealer m_damageDealer; // the turret's damageDealer component


    private bool m_isShooting; // true if the sentry is firing
    private float m_lastShotTime;

    private float m_turretRange;
    
    private GameObject m_lockedOnTarget;

    /// <summary>
    /// The aim position that is moved via script towards the target; the turret faces towards this position.
    /// </summary>
    private GameObject m_turretAimPositionObj;
    
    /// <summary>
    /// Distance from the turret to the aim position.
    /// </summary>
    private float m_aimDistance = 0.0f;
    private float m_timeSinceLastSeenTarget;
    private Vector3 m_defaultAimPosition;
    private Vector3 m_startDirection;
    private bool m_axisIsLocked = false;
    private float m_timeSinceAxisLocked = 0f;

    // muzzle flash
    private bool flash_Gun; // true if the muzzle flash is enabled
    private float flash_Time; // a timer for how long the muzzle flash should stay on
    public GameObject muzzle_Flash; // the little light that flashes when turrets fire
    public GameObject muzzle_Flash_Particles; // the muzzle flash particles that should be fired every time the turret fires

    /// <summary>
    /// Aim position from the previous frame, used as the start point of the remote interpolation.
    /// </summary>
    Vector3 m_lastNetworkPosition = Vector3.zero;
    Vector3 m_sentNetworkedPosition = Vector3.zero;
    Health m_lockedOnTargetHealthComponent;
    //synced between players
    Vector3 m_aimTargetFrameDirection;
    private Vector3 m_remoteAimPosition = Vector3.zero;
    Vector3 m_emptyVector = Vector3.zero;
    private double m_lastNetworkDataReceivedTime;
    /// <summary>
    /// The owner's shot counter is sent over the network; remote clients play one shot effect
    /// whenever the received counter changes, so shots lost between packets are merged into one.
    /// </summary>
    int m_shootCount;
    int m_remoteShootCount;
    int m_receivedShootCount;
    /// <summary>
    /// 0 means no target, 1 a non-character target, 2 a character; sent over the network as a byte.
    /// </summary>
    int m_aimTargetType;

    private static Dictionary<GameObject, Turret> m_allTurrets = new Dictionary<GameObject, Turret>();

    public bool m_HackyTurret;

    AudioManager m_audioManager;

    public override bool DoUpdate
    {
        get { return true; }
    }

    protected override void Start()
    {
        base.Start();
        m_damageDealer = GetComponent<DamageDealer>();
        m_damageDealer.Set(ItemKing.Item.Empty, DamageDealer.DamageType.Normal);
        m_health = GetComponent<Health>();
        // The total reach is the full-damage range plus the falloff range, 10 + 20 = 30 by
        // default.
        m_turretRange = m_range + m_falloffRange;
        m_laser.enabled = false;
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;

        //moved this to start because of layer effects on the turret
        FindStartAimPosition();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Add throws if the same object registers twice, so it relies on OnEnable and OnDisable
        // alternating.
        m_allTurrets.Add(gameObject, this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        m_allTurrets.Remove(gameObject);
    }

    private void FindStartAimPosition()
    { 
        //Search for the TurretAimPosition
        bool found = false;
        foreach (Transform t in transform)
        {
            if (t.gameObject.name == "TurretAimPosition")
            {
                m_turretAimPositionObj = t.gameObject;
                found = true; 
            }
        }
        if (!found)
        {
            Debug.LogError("Missing child object TurretAimPosition on Turret object [CLICK ME]", gameObject);
        }

        // The aim marker is unparented so the turret's own LookAt rotation does not drag it along.
        m_turretAimPositionObj.transform.parent = PersistentScripts.nullTransform;

        //Find where the turret is targeting to get a pretty start position for the aim position based on the direction the turret is facing.
        RaycastHit hitInfo = new RaycastHit();

        if (Physics.Raycast(new Ray(m_laser.gameObject.transform.position, transform.forward), out hitInfo, m_turretRange))
        {
            m_turretAimPositionObj.transform.position = hitInfo.point;
        }
        else
        {
            m_turretAimPositionObj.transform.position = transform.position + transform.forward * m_turretRange;
        }

        m_defaultAimPosition = m_turretAimPositionObj.transform.position;
        // The start direction points from the aim position back to the turret, flattened to the
        // horizontal plane; LockRotation measures against the same orientation.
        m_startDirection = transform.position - m_turretAimPositionObj.transform.position;
        m_startDirection.y = 0; 
        m_startDirection.Normalize();

        m_lastNetworkPosition = m_turretAimPositionObj.transform.position;
        m_sentNetworkedPosition = m_lastNetworkPosition;
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // The aim position moves on every client each frame, whether or not the turret is
        // activated.
        MoveAimPosition();

        // update the sentry
        if (IsActivated())
        {
            m_laser.enabled = true;
            if (NetView != null && NetView.isMine)
            {
                CheckCanSeeTarget();
                m_aimTargetType = 0;
                FindAimTarget();
                if (m_lockedOnTarget != null)
                {
                    UpdateLaserSightWithAimTarget(m_lockedOnTarget.transform.position);
                }
                ShootUpdate();

            }
            else
            {
                UpdateLaserSightWithAimTarget(m_remoteAimPosition);
                // Remote clients only replay a shot when the received shot count differs from the
                // last one they handled.
                if (m_aimTargetType != 0 && m_remoteShootCount != m_receivedShootCount)
                {
                    MuzzleFlash();
                    CreateHitParticles(m_aimTargetType, m_remoteAimPosition);
                    m_remoteShootCount = m_receivedShootCount;
                }
            }
        }
        else
        {
            m_laser.enabled = false;
        }

        if (flash_Gun)
        {
            MuzzleFlashReset(Time.deltaTime);
        }
    }

    private void MoveAimPosition()
    {
        Vector3 originalAimPos = m_turretAimPositionObj.transform.position;
        if (NetView != null && NetView.isMine)
        {
            // Only the owner steers the aim; with no target it drifts back to the default aim
            // position, stopping once it is within 0.3 units.
            if (IsActivated() && m_activated && m_turretAimPositionObj != null && m_lockedOnTarget != null)
            {
                m_turretAimPositionObj.transform.position = Vector3.MoveTowards(m_turretAimPositionObj.transform.position, m_lockedOnTarget.transform.position, m_turretPanSpeed * Time.deltaTime);
            m_aimDistance = Vector3.Distance(transform.position, m_turretAimPositionObj.transform.position);

            //Keep the aim position within the turret range
            if (m_aimDistance >= m_turretRange)
            {
                m_aimDistance = m_turretRange;
                    Vector3 moveTowardsResult = Vector3.MoveTowards(m_turretAimPositionObj.transform.position, m_lockedOnTarget.transform.position, m_turretPanSpeed * Time.deltaTime);
                    m_aimTargetFrameDirection = (moveTowardsResult - transform.position);
                    m_aimTargetFrameDirection.Normalize();
                Vector3 targetPos = transform.position + m_aimTargetFrameDirection * m_aimDistance;
                m_turretAimPositionObj.transform.position = targetPos;
            }
        }
        else if (m_returnToStartPosition && Vector3.Distance(m_turretAimPositionObj.transform.position, m_defaultAimPosition) > 0.3f)
        {
            m_turretAimPositionObj.transform.position = Vector3.MoveTowards(m_turretAimPositionObj.transform.position, m_defaultAimPosition, m_turretPanSpeed * Time.deltaTime);
        }
        }
        else
        {
            // Extrapolates from the last received position using the synced direction, for the
            // elapsed time plus ping, then moves a quarter of the way from the current position
            // toward that prediction each frame.
            float elapsedForPrediction = (float)(NetManager.NetworkTime - m_lastNetworkDataReceivedTime);
            float deltaBetweenLastPacketsInclPing = NetManager.PingInSeconds + elapsedForPrediction;
            Vector3 predictedMovement = m_sentNetworkedPosition + m_aimTargetFrameDirection * m_turretPanSpeed * deltaBetweenLastPacketsInclPing;
            m_turretAimPositionObj.transform.position = Vector3.Lerp(m_lastNetworkPosition, predictedMovement, 0.25f);
        }

        // For m_HackyTurret the turret never turns and never locks its axis, so the clamp below
        // does not apply.
        if (!m_HackyTurret)
        {
        	//Look at the aim position
        	transform.LookAt(m_turretAimPositionObj.transform.position);

            //Lock Rotation in place
        	LockRotation();
        }

        //Return aimpos because we lock rotation
        if (m_axisIsLocked)
        {
            m_turretAimPositionObj.transform.position = originalAimPos;
            m_timeSinceAxisLocked += Time.deltaTime;
            if(m_timeSinceAxisLocked> m_timeToDeactivate)
            {
                DeactivateTurret();
            }
        }
    	else
        {
            m_timeSinceAxisLocked = 0f;
        }

        m_lastNetworkPosition = m_turretAimPositionObj.transform.position;
    }

    /// <summary>
    /// This function will lock the turret's rotation to a max angle if the aim position is out of range
    /// </summary>
    private void LockRotation()
    {
        m_axisIsLocked = false;

        Vector3 normalizedCurrentDirection = transform.position - m_turretAimPositionObj.transform.position;
        normalizedCurrentDirection.y = 0; 
        normalizedCurrentDirection.Normalize();

        //radian to Deg conversion
        float angleBetweenDirections = Mathf.Acos(Vector3.Dot(normalizedCurrentDirection, m_startDirection)) * 57.29578f;
        if (angleBetweenDirections > m_maxRotationAmount / 2f)
        {
            m_axisIsLocked = true;
        }
    }

    /// <summary>
    /// Check if there are vision blocking objects between the turret and a target, if there is for a length of time it will deactivate
    /// </summary>
    private void CheckCanSeeTarget()
    {
        if (m_lockedOnTarget != null)
        {
            bool canSeeTarget = false;
            Vector3 normalToTarget = m_lockedOnTarget.transform.position - m_laser.gameObject.transform.position;
            normalToTarget.Normalize();

            // RaycastVision returns true when something blocks the view, so a false result means
            // the target is visible.
            if (!PhysicsHelper.RaycastVision(m_laser.gameObject.transform.position, normalToTarget, m_turretRange, gameObject))
            {

                canSeeTarget = true;
                m_timeSinceLastSeenTarget = 0.0f;
            }

            // Assumes the locked target has a Health component. A dead target is swapped for the
            // oldest queued target; that target is not checked this frame.
            if (m_lockedOnTargetHealthComponent.Dead())
            {
                if (m_allSeenTargets.Count > 0)
                {
                    m_lockedOnTarget = m_allSeenTargets[0];
                    m_allSeenTargets.Remove(m_lockedOnTarget);
                    m_lockedOnTargetHealthComponent = m_lockedOnTarget.GetComponent<Health>();

                }
                else
                {
                    // With no other target left, a dead target counts as unseen, so the turret
                    // deactivates once the timeout runs out.
                    canSeeTarget = false;                
                }
            }

            if (!canSeeTarget)
            {
                m_timeSinceLastSeenTarget += Time.deltaTime;
                if(m_timeSinceLastSeenTarget > m_timeToDeactivate)
                {
                    DeactivateTurret();
                }
            }
        }
    }

    /// <summary>
    /// Sets the aim target type for the locked on target
    /// </summary>
    private void FindAimTarget()
    {
        // hitDist is computed here but is not used.
        float currentAimOffsetDist = Vector3.Distance(transform.position, m_turretAimPositionObj.transform.position);
        float hitDist = currentAimOffsetDist;

        //out of range shots are clamped to the turret range
        if (currentAimOffsetDist > m_turretRange)
        {
            hitDist = m_turretRange;
        }

        if (m_lockedOnTarget != null)
        {
            m_aimTargetType = 1;//1 means a non character target in the network packet
            if(m_lockedOnTarget.CompareTag("Player")||m_lockedOnTarget.CompareTag("AI"))
            {
                m_aimTargetType = 2; //2 means a character target, blood vfx will spawn
            }
        }
    }

    private void UpdateLaserSightWithAimTarget(Vector3 pos)
    {
        //Update the laser sight graphic
        m_laser.SetPosition(0, m_laser.transform.position);
        // SetWidth is the older LineRenderer API for start and end width.
        m_laser.SetWidth(0.02f, 0.02f);
        if (m_aimTargetType != 0)
        {
            m_laser.SetPosition(1, pos);
        }
        else
        {
            // With no target the laser points along the turret's forward axis, using the last
            // distance to the aim point.
            m_laser.SetPosition(1, transform.position + transform.forward * m_aimDistance);
        }
    }

    /// <summary>
    /// Fire a bullet whenever the time since the last shot is greater than the turret fire rate
    /// </summary>
    private void ShootUpdate()
    {
        m_lastShotTime += Time.deltaTime;
        if (m_lastShotTime > m_fireRate)
        {
            Shoot();
            // The remainder carries into the next interval, so at most one shot is fired per frame
            // even after a long frame.
            m_lastShotTime %= m_fireRate;
        }
    }

    /// <summary>
    /// Shoot a bullet and damage the target if there is one.
    /// </summary>
    private void Shoot()
    {
        m_shootCount++;
        MuzzleFlash();
        m_audioManager.Play("Wpn_AITurret", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, false, -1f, 2f, false, true, false));

        if (m_aimTargetType != 0)
        {
            // The hit position uses the target's X and Z at the laser's height, so the effects
            // appear level with the barrel.
            Vector3 snapToObjectHeightNoHitPosition = new Vector3(m_lockedOnTarget.transform.position.x, m_laser.transform.position.y, m_lockedOnTarget.transform.position.z);

            ApplyShootDamage(m_lockedOnTarget, snapToObjectHeightNoHitPosition,calculateDamageMultiplier());
            CreateHitParticles(m_aimTargetType, snapToObjectHeightNoHitPosition);
        }
    }

    /// <summary>
    /// Check if the turret can shoot, for example it is not stunned or disabled.
    /// </summary>
    /// <returns>true if the sentry can shoot</returns>
    private bool IsActivated()
    {
        // Firing needs the activation delay to have finished, no stun, and the turret not
        // permanently disabled.
        return m_isShooting && !m_health.Stunned() && m_activated;
    }

   

    /// <summary>
    /// Wait for a brief period of time before firing.
    /// </summary>
    /// <param name="target">the target to fire at</param>
    /// <returns></returns>
    private IEnumerator WaitToActivateCamera(GameObject target)
    {
        yield return new WaitForSeconds(m_turretDelayTime);
        m_timeSinceLastSeenTarget = 0.0f;
        m_timeSinceAxisLocked = 0f;
        m_isShooting = true;
        // Collapsing the laser to a single point stops a stale end position from showing for a
        // frame.
        m_laser.SetPosition(0, m_laser.transform.position);
        m_laser.SetPosition(1, m_laser.transform.position);
    }

    /// <summary>
    /// Stops the sentry from firing and clears its targets.
    /// </summary>
    public void DeactivateTurret()
    {
        m_isShooting = false;
        m_lockedOnTarget = null;
        m_allSeenTargets.Clear();
    }

    /// <summary>
    /// Called from shooting and sets the muzzle flash active so that it turns off with the update loop
    /// </summary>
    private void MuzzleFlash()
    {
        flash_Gun = true;
        flash_Time = 0;

        if (muzzle_Flash_Particles != null)
        {
            GameObject particles = Instantiate(muzzle_Flash_Particles, muzzle_Flash.transform.position, transform.rotation);
            if (particles != null)
                Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(particles.transform, gameObject.layer, true);
        }
    }

    /// <summary>
    /// Used to turn on the muzzle flash and then turn it off after a time inside the update loop
    /// </summary>
    /// <param name="dt">The delta time passed into the update loop.</param>
    private void MuzzleFlashReset(float dt)
    {
        // if the muzzle flash is enabled
        if (flash_Time < flash_Time_Amount)
        {
            // enable the muzzle flash
            if (muzzle_Flash != null) { muzzle_Flash.SetActive(true); }

            // increment the flash timer
            flash_Time += dt;
        }

        // if the muzzle flash should be disabled
        else
        {
            // disable the muzzle flash
            if (muzzle_Flash != null) { muzzle_Flash.SetActive(false); }

            // reset the variables
            flash_Time = 0;
            flash_Gun = false;
        }
    }

    /// <summary>
    /// Target the given object
    /// </summary>
    public void ActivateTurret(GameObject target)
    {
        // Only the first target starts the activation delay; targets seen while already locked are
        // queued as fallbacks without duplicates.
        if(!m_isShooting && gameObject.GetActive() && m_lockedOnTarget==null)
        { 
            m_lockedOnTarget = target;
            m_lockedOnTargetHealthComponent = m_lockedOnTarget.GetComponent<Health>();
            StartCoroutine(WaitToActivateCamera(target));
        }

        if (m_lockedOnTarget != target && !m_allSeenTargets.Contains(target))
        {
            m_allSeenTargets.Add(target);
        }
    }

    /// <summary>
    /// Disable the turret so that it cannot be turned back on to shoot
    /// </summary>
    public void DisableTurret()
    {
        // m_activated is never set back to true here, so disabling the turret is permanent.
        m_activated = false;

        // show the disabled vision sense target
        if (m_turretDisabledVisionSenseTarget != null)
        {
            m_turretDisabledVisionSenseTarget.SetActive(true);
        }
        else
        {
            Debug.LogError("Turret missing turretDisabledVisionSenseTarget [CLICK ME]", this);
        }
    }

    public void SetTurretHacked()    
    {
        //Clear all seen targets.

        m_allSeenTargets.Clear();

        //show hacked vision sense target.

       
        if (m_turretHackedVisionSenseTarget != null)
        {
            m_turretHackedVisionSenseTarget.SetActive(true);
        }
        else
        {
            Debug.LogError("Turret missing turretHackedVisionSenseTarget [CLICK ME]", this);
        }
    }

    /// <summary>
    /// Applies shooting-related damage to a victim using a parameterized damage multiplier
    /// </summary>
    /// <param name="hit">hit player/AI if any</param>
    /// <param name="hitPoint">hit position</param>
    /// <param name="damageMultiplier">damage multiplier</param>
    private void ApplyShootDamage(GameObject hit, Vector3 hitPoint, float damageMultiplier = 1f)
    {   
        bool hitPlayerCondition = hit.CompareTag("Player");
        bool hitAICondition = hit.CompareTag("AI");
        Health HPComponent = hit.GetComponent<Health>();
      
        if (HPComponent != null)
        {   
            if (hitPlayerCondition)
            {   
                HPComponent.ApplyDamage(new Health.DamageParam(m_playerDamage.m_damageAmount*damageMultiplier, m_playerDamage.m_stunTime), GetDamageMultiplier(hit, hitPoint), m_damageDealer);
            }
            else if(hitAICondition)
            {   
                
                HPComponent.ApplyDamage(new Health.DamageParam(m_aiDamage.m_damageAmount * damageMultiplier, m_aiDamage.m_stunTime), GetDamageMultiplier(hit, hitPoint), m_damageDealer);
            }
            else
            {
                // Objects that are neither players nor AI take a flat 10 damage with no stun or
                // distance falloff.
                HPComponent.ApplyDamage(new Health.DamageParam(10, 0), GetDamageMultiplier(hit, hitPoint), m_damageDealer);
            }
        }
     

        if (hitAICondition)
        {
            AI ai = MovingEntity.GetAI(hit.gameObject);
            if (ai != null)
            {
                //Always play shot reaction
                ai.AnimatedObjComponent.SetAnimationInt(AnimationID.ShotReaction, ai.GetNewReactionValue());
            }
        }
    }

    /// <summary>
    /// Spawns effects on hit contact with targets.
    /// </summary>
    /// <param name="colliderType">The aim target type, 2 for characters.</param>
    /// <param name="pos">Position to spawn the particle effect</param>
    private void CreateHitParticles(int colliderType, Vector3 pos)
    {
        if (colliderType == 2)
        {
            GameObject particles = Instantiate(m_bloodPrefab, pos, Quaternion.identity) as GameObject;
            if (particles != null)
                Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(particles.transform, gameObject.layer, true);
        }
        else
        {
            GameObject particles = Instantiate(m_shotParticlePrefab, pos, Quaternion.identity) as GameObject;
            if (particles != null)
                Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(particles.transform, gameObject.layer, true);
        }
    }

    /// <summary>
    /// Calculates the damage multiplier based on the shooting distance.
    /// </summary>
    /// <returns>The damage multiplier.</returns>
    private float calculateDamageMultiplier()
    {
        float damageMultiplier = 1;

        float hitDist = Vector3.Distance(m_lockedOnTarget.transform.position, gameObject.transform.position);
        if (hitDist > m_range)
        {
            // The multiplier falls linearly past m_range, e.g. 20 units away with range 10 and
            // falloff 20 gives 1 - 10/20 = 0.5. Past the total range it stays at zero.
            damageMultiplier = Mathf.Max(0f, 1 - ((hitDist - m_range) / m_falloffRange));
        }

        return damageMultiplier;
    }

    /// <summary>
    /// Gets the provided gameobjects turret script
    /// </summary>
    public static Turret GetTurretFromGameObject(GameObject obj)
    {
        Turret returnTurret = null;
        m_allTurrets.TryGetValue(obj, out returnTurret);
        return returnTurret;
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
               
            // The write order must match the read order below field for field; the target type
            // goes out as a byte to save bandwidth and is read back as a byte.
            stream.SendNext((m_turretAimPositionObj != null ? m_turretAimPositionObj.transform.position:m_emptyVector));
            stream.SendNext(m_aimTargetFrameDirection);
            stream.SendNext(m_shootCount);
            //send extra info to instantiate the spawn effects
            stream.SendNext((byte)m_aimTargetType);
            Vector3 targetPos = Vector3.zero;
            if (m_lockedOnTarget != null && m_aimTargetType!=0)
            {
                targetPos = m_lockedOnTarget.transform.position;
            }
            stream.SendNext(targetPos);
            stream.SendNext(m_isShooting);

          

        }
        else
        {
            m_sentNetworkedPosition = (Vector3)stream.ReceiveNext();
            m_aimTargetFrameDirection = (Vector3)stream.ReceiveNext();
            m_receivedShootCount = (int)stream.ReceiveNext();
            m_aimTargetType = (byte)stream.ReceiveNext();
            m_remoteAimPosition = (Vector3)stream.ReceiveNext();
            m_isShooting = (bool)stream.ReceiveNext();
           

           

            // The sender's timestamp is the base for the elapsed time used in remote aim
            // prediction.
            m_lastNetworkDataReceivedTime = info.timestamp;


          
        }

       
    }
}
