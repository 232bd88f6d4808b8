/*
 * An inventory item that the holder aims and then throws as a physics body. While a player aims,
 * the velocity comes from the throw type and the holder's facing. The arc is stepped in fixed time
 * steps and sphere-cast for the first hit, and the holder's line renderer draws it up to that hit,
 * tinted toward orange when the hit is on an AI. Use calls Fire, which frees the item and applies
 * an impulse. The first collision after a throw deals damage, and each damaging hit costs
 * durability until the item breaks.
 */
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;

public class ThrowableItem : AimableInventoryItem
{
    public enum ThrowType
    {
        Short = 0,
        Long
    }

    /// <summary>
    /// Filled by CheckTraject. endHit is the count of arc points to draw, and returnDirection
    /// points back along the segment that hit.
    /// </summary>
    public struct TrajectHitInfo
    {
        public int endHit;
        public GameObject endHitObject;
        public Vector3 endHitPoint;
        public Vector3 returnDirection;
    };

    /// <summary>
    /// Durability given to the item when an AI-tagged owner drops it.
    /// </summary>
    private const int m_aiDroppedRemainingDurability = 2;

    [SerializeField]
    public bool m_applyThrownDamage = true;

    [SerializeField]
    public int m_initialDurability = 5;

    [SerializeField]
    protected float m_ThrowYvalue = 0.5f;

    /// <summary>
    /// Multiplied by m_TorqueAmount for the spin impulse; the defaults give (0, -5, 0).
    /// </summary>
    [SerializeField,UsedImplicitly]
    protected Vector3 m_ThrowTorque = Vector3.down;

    [SerializeField]
    protected float m_TorqueAmount = 5.0f;

    [SerializeField,UsedImplicitly]
    private bool m_debugDraw = true;

    /// <summary>
    /// Arc length used once a checked segment misses. It must stay below the 60-point buffer
    /// length, because CheckTraject reads Positions at this index.
    /// </summary>
    [SerializeField]
    protected int m_TrajectNoHitLimit = 20;

    public string m_collisionSound;
    [UsedImplicitly]
    private Vector3[] m_trajectPositions = new Vector3[positionLimit];

    public GameObject m_distractionObject;  // This is actually the child of this game object

    protected Distraction m_distraction;

    [SerializeField]
    private ThrowType m_ThrowType = ThrowType.Long;

    private bool m_distractionActive;
    protected bool m_thrown;

    private const float m_LineBlendSpeed = 0.45f;
    private static Color32 m_NormalLineColour = new Color32(255,255,255,255);
    private static Color32 m_AIDetectedLineColour = new Color32(231,65,3,255);

    public GameObject m_destroyedParticles;

    private int m_remainingDurability;

    protected float m_LongthrowSpeed;
    protected float m_ShortThrowSpeed;
    private const int positionLimit = 60;

    private Vector3 m_CurrentThrowVel;

    private LineRenderer line;

    /// <summary>
    /// Set once BlendLineColour touches line.material, which gives the renderer its own material
    /// instance for OnDestroy to destroy.
    /// </summary>
    private bool m_destroyLineRendererMaterial = false;

    public Vector3 CurrentThrowVel
    {
        get { return m_CurrentThrowVel; }
        set { m_CurrentThrowVel = value; }
    }

    public float castRadius { get; set;}
    protected SphereCollider m_SphereCollider;
    protected CapsuleCollider m_CapsuleCollider;

    public SphereCollider   sphereCollider
    {
        get { return m_SphereCollider; }
    }

    public CapsuleCollider  capsuleCollider
    {
        get { return m_CapsuleCollider; }
    }

    public bool thrown
    {
        get { return m_thrown; }
    }

    public int remainingDurability
    {
        get { return m_remainingDurability; }
    }

    protected override int aimMessage
    {
        get { return AnimationID.AimingItem; }
    }

    public override Vector3 forwardDirection
    {
        get
        {
            return m_currentOrLastOwnerMovingEntity != null
                       ? m_currentOrLastOwnerMovingEntity.LowerSpine.forward
                       : owner.transform.forward;
        }
    }

    protected TrailRenderer m_ThrowTrail;
    public int m_ammoCrateAmount = 0;

    /// <summary>
    /// castRadius comes from the sphere collider when there is one; otherwise it stays zero unless
    /// set elsewhere.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        suppress_laser = true;
        m_SphereCollider = GetComponent<SphereCollider>();
        if (m_SphereCollider != null)
        {
            castRadius = m_SphereCollider.radius;
        }
        m_CapsuleCollider = GetComponent<CapsuleCollider>();        // may be null, it's optional
        m_ThrowTrail = GetComponent<TrailRenderer>();
    }

    protected override void Start()
    {
        base.Start();

        if (m_distractionObject != null)
        {
            m_distraction = m_distractionObject.GetComponent<Distraction>();
        }
        
        m_remainingDurability = m_initialDurability;
        m_thrown = false;

        m_LongthrowSpeed = 6.0f;
    }

    protected override void OnDestroy()
    {
        if (m_destroyLineRendererMaterial && line != null)
        {
            // Remove the material so we don't keep the actual shader alive (Artifact of it being instanced) causing leaking.
            Destroy(line.material);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Fills every slot with the arc from startPos, one Time.fixedDeltaTime apart. A ray from the
    /// current entity's head to the arc's first step is checked first. If it hits a collider tagged
    /// StaticObject, every slot becomes startPos and the drawn line collapses to a point.
    /// </summary>
    public void CalculateTraject(Vector3 startPos, Vector3 startVelocity, Vector3[] calculatedPositions)
    {
        Vector3 currentPos = startPos;
        Vector3 currentVelocity = startVelocity;
        Vector3 gravity = Physics.gravity;

        RaycastHit rayInfo = new RaycastHit();

        //do a simple ray to see if we are going to fire at a wall
        Vector3 headpos = m_currentMovingEntity.GetHead().GetHeadPosition();
        //calculate where we would be in the next loop using the time it uses to draw the LineRenderer
        Vector3 newVelocity = currentVelocity + gravity * Time.fixedDeltaTime;
        Vector3 pos = currentPos + newVelocity * Time.fixedDeltaTime;
        //create a ray from the head to the fired positon
        Debug.DrawRay(pos, headpos - pos, Color.red);
        if (Physics.Raycast(headpos, pos - headpos, out rayInfo, Vector3.Distance(headpos, pos)))
        {
            //if the ray hits a wall don't draw it
            if (rayInfo.collider.tag == "StaticObject")
            {
                for (int i = 0; i < calculatedPositions.Length; i++)
                {
                    calculatedPositions[i] = startPos;
                }
                return;
            }
        }
        //if no ray hit we draw it as normal
        for (int i = 0; i < calculatedPositions.Length; i++)
        {
            // Each slot is recorded before stepping, so slot 0 is startPos. With a 0.02 step and
            // gravity of -9.81, vertical speed falls by about 0.196 per slot.
            calculatedPositions[i] = new Vector3(currentPos.x, currentPos.y, currentPos.z);
            currentVelocity += gravity * Time.fixedDeltaTime;
            currentPos += currentVelocity * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Checks the arc in segments and stops at the first hit. With Lod 1, every second point closes
    /// a segment: point 1 is checked from point 0, point 3 from point 1, point 5 from point 3. A
    /// hit on point 5 gives endHit 5, so five points are drawn.
    /// </summary>
    public TrajectHitInfo CheckTraject(Vector3[] Positions, int Lod, float castRadius)
    {
        TrajectHitInfo hitInfo = new TrajectHitInfo();
        hitInfo.endHit = Positions.Length;
        hitInfo.endHitPoint = Positions[0];
        hitInfo.endHitObject = null;

        int skipCount = 0;
        Vector3 lastPosition = Positions[0];
        for (int i = 0; i < Positions.Length; i++)
        {
            if (skipCount == Lod)
            {
                Vector3 direction = Positions[i] - lastPosition;
                float length = Vector3.Distance(Positions[i], lastPosition);
                        
                RaycastHit hitResult = new RaycastHit();

                if(Physics.SphereCast(lastPosition, castRadius, direction, out hitResult, length))    // perform spherecast instead of raycast
                {
                    if(m_debugDraw)
                    {
                        //Debug Output the ray
                        Debug.DrawLine(lastPosition, hitResult.point, Color.green); // show draw line
                    }                        

                    hitInfo.endHit = i;
                    hitInfo.endHitPoint = hitResult.point;
                    hitInfo.returnDirection = -direction;
                    hitInfo.endHitObject = hitResult.collider.gameObject;

                    return hitInfo;
                }
                else if (m_debugDraw)
                {                    
                    Debug.DrawRay(lastPosition, direction, Color.red);
                }
                        
                // After a miss, the result falls back to the no-hit limit, so an arc with no hit
                // is cut to m_TrajectNoHitLimit points.
                hitInfo.endHit = m_TrajectNoHitLimit;
                hitInfo.endHitPoint = Positions[m_TrajectNoHitLimit];
                lastPosition = Positions[i];
                skipCount = 0;
            }
            else
            {
                skipCount++;
            }
        }
        return hitInfo;
    }

    /// <summary>
    /// Called while aiming. It sizes the line to the hit point and blends the tint toward the AI
    /// colour when the hit object resolves to an AI, and toward white otherwise. Nothing is drawn
    /// without a line taken at pickup.
    /// </summary>
    public void DrawTraject(Vector3 startPos, Vector3 startVelocity, float castRadius)
    {
        CalculateTraject(startPos, startVelocity, m_trajectPositions);
        TrajectHitInfo hitInfo = CheckTraject(m_trajectPositions, 1, castRadius);

        if (line != null)
        {
            //check if we have to blend back to normal

            bool blendToNormal = false;

            line.SetVertexCount(hitInfo.endHit);
            for (int i = 0; i < hitInfo.endHit; i++)
            {
                line.SetPosition(i, m_trajectPositions[i]);
            }

            if (hitInfo.endHitObject != null)
            {

                AI ai = MovingEntity.GetAI(hitInfo.endHitObject); 

                if(ai != null)
                {
                    BlendLineColour(line, m_AIDetectedLineColour, m_LineBlendSpeed);
                }
                else
                {
                    blendToNormal = true;
                }
            }
            else
            {
                blendToNormal = true;
            }

            if(blendToNormal)
            {
                BlendLineColour(line, m_NormalLineColour, m_LineBlendSpeed);
            }

        }
    }

    /// <summary>
    /// Closes 45% of each channel's gap per call, so the colour eases over several frames. For
    /// example, white's green channel heading for 65 lands near 170 after one call.
    /// </summary>
    private void BlendLineColour(LineRenderer line, Color32 targetColour, float speed)
    {
        Color32 currentColour = (Color32)line.material.GetColor("_TintColor");

        currentColour = Color32.Lerp(currentColour, targetColour, speed);
        
        line.material.SetColor("_TintColor", currentColour);

        m_destroyLineRendererMaterial = true;
    }

    public virtual void CancelThrow()
    {
    }

    /// <summary>
    /// Only a player owner gets an arc, starting from the standing or sneaking arc position. When
    /// aiming stops, the item is hidden and the arc cleared.
    /// </summary>
    protected override void Aim()
    {
        base.Aim();

        if (aiming)
        {
            m_Renderer.enabled = true;

            if(ownerIsPlayer)
            {
                var player = m_currentOrLastOwnerMovingEntity as PlayerControl;

                m_CurrentThrowVel = CalculateVelocity();

                Vector3 pos = player.m_ThrowingArcStandingPos.transform.position;
                if (player.SneakingEnabled)
                {
                    pos = player.m_ThrowingArcSneakingPos.transform.position;
                }

                DrawTraject(pos, CurrentThrowVel, castRadius);
            }
        }
        else
        {
            m_Renderer.enabled = false;
            
            if (line != null)
            {
                line.SetVertexCount(0);
            }
        }
    }

    public ThrowType CurrentThrowType
    {
        get { return m_ThrowType; }
        set { m_ThrowType = value; }
    }

    /// <summary>
    /// Collisions with the holder's collider and every door ragdoll collider are switched off
    /// before the item is unparented and made dynamic. The holder's collider is restored on the
    /// first collision. owner is cleared, while m_currentOrLastOwnerMovingEntity still gives the
    /// last holder for the animation flag.
    /// </summary>
    private void Fire(Vector3 fireVel)
    {
        gameObject.SetActive(true);
        SetColliderState(true);

        //bit of a cheat 
        Helpers.IgnoreCollision(itemCollider, m_currentOrLastOwnerMovingEntity.GetCollider(MovingEntity.ColliderType.Collision), true);
        foreach (KeyValuePair<GameObject, Door> item in Door.m_AllDoors)
        {
			for (int i = 0; i < item.Value.m_doorRagdollColliders.Length; i++)
			{
				Helpers.IgnoreCollision(item.Value.m_doorRagdollColliders[i], itemCollider, true);
			}
        }        

        transform.parent = PersistentScripts.nullTransform;
        rigidBody.isKinematic = false;
        rigidBody.useGravity = true;
        rigidBody.detectCollisions = true;

        m_thrown = true;
        
        owner = null;

        laser_Sight.enabled = false;

		Throw(fireVel);

        m_currentOrLastOwnerMovingEntity.AnimatedObjComponent.SetAnimationBool(AnimationID.AimingItem, false);
    }

    /// <summary>
    /// Both are impulses, so the resulting speed and spin depend on the rigidbody's mass.
    /// </summary>
    private void Throw(Vector3 throwVel)
    {
        //throw a sphere   
        rigidBody.AddForce(throwVel, ForceMode.Impulse);
        rigidBody.AddTorque(m_ThrowTorque * m_TorqueAmount, ForceMode.Impulse);        
    }

    /// <summary>
    /// Forward (0, 0, 1) tilted by 0.5 gives (0, 0.5, 1), which normalizes to about (0, 0.447,
    /// 0.894). At speed 6 that is about (0, 2.68, 5.37).
    /// </summary>
    private Vector3 CalculateVelocity()
    {
        float throwmagnitude = 0.0f;
        Vector3 trajectVel = new Vector3();
        if (CurrentThrowType == ThrowType.Long)
        {
            throwmagnitude = m_LongthrowSpeed;
        }
        else if (CurrentThrowType == ThrowType.Short)
        {
            throwmagnitude = m_ShortThrowSpeed;   
        }

        trajectVel = m_currentOrLastOwnerMovingEntity.transform.forward;
        //add the up amount and make sthe normalised
        trajectVel.y += m_ThrowYvalue;
        trajectVel.Normalize();

        //get velocity
        trajectVel *= throwmagnitude;

        return trajectVel;
    }

    public override void Pickup()
    {
        base.Pickup();

        rigidBody.isKinematic = true;
        rigidBody.detectCollisions = false;
        m_thrown = false;
        SetDistractionActive(false);

        laser_Sight.enabled = true;
       
        // Borrows the holder's line renderer; Drop gives it back.
        line = m_currentOrLastOwnerMovingEntity.GetLineRenderer();
    }

    public override bool CanUse()
    {
        return true;
    }

    public override void Use()
    {
        // A non-player owner throws with whatever CurrentThrowVel was last set to.
        if(ownerIsPlayer)
        {
            m_CurrentThrowVel = CalculateVelocity();                
        }

        Fire(CurrentThrowVel);
        
        if (m_playerStats != null)
        {
            m_playerStats.ItemUsed(m_itemType);
        }

        m_Renderer.enabled = true; //reset make the renderer available again

        if (line != null)
        { 
            line.SetVertexCount(0);
        }

        base.Use();
    }

    public override void Drop(bool destroyOnDrop)
    {
        // The owner tag is read before base.Drop runs.
        if(owner != null && owner.CompareTag("AI"))
        {
            //if dropped by an ai class them reduce its remaining durability
            m_remainingDurability = m_aiDroppedRemainingDurability;            
        }

        base.Drop(destroyOnDrop);

        if (line != null)
        {
            line.SetVertexCount(0);
            line = null;
        }
    }

    /// <summary>
    /// Maps impact speed onto 0 to 1 between 1 and 20, so 10.5 gives 0.5. The value is only
    /// compared with zero, so any speed above 1 with a contact plays the door sound.
    /// </summary>
    protected void DoorCollisionAudio(Collision collision)
    {
        float threshold = 1.0f;
        float maximum   = 20.0f;

        // Check the magnitude once, for relative velocity over all contact points
        float velocity = collision.relativeVelocity.magnitude;

        // Normalise the velocity value based on threshold and maximum
        float normalised = Mathf.Clamp((velocity - threshold) / (maximum - threshold), 0.0f, 1.0f);

        // Velocity below threshold?
        if (normalised > 0.0f)
        {
            // Any contact points?
            if (collision.contacts.Length > 0)
            {
                Door door = Door.GetDoorFromCollision(collision.gameObject);

                if (door != null)
                {
                    door.PlayDamageAudio();
                }
            }
        }
    }

    /// <summary>
    /// Collisions with the current or last holder's own object are ignored. The first other
    /// collision after a throw deals damage at the first contact along the travel direction, then
    /// clears m_thrown, so a throw damages only once.
    /// </summary>
    protected virtual void OnCollisionEnter(Collision collision)
    {
        bool notHittingPlayersSelf = true;
        if (collision.collider != null && m_currentOrLastOwnerMovingEntity != null)
        {
            if (collision.collider.gameObject == m_currentOrLastOwnerMovingEntity.gameObject)
            {
                notHittingPlayersSelf = false;
            }
        }

        if (notHittingPlayersSelf)
        {
            if(m_thrown)
            {
                Helpers.IgnoreCollision(itemCollider, m_currentOrLastOwnerMovingEntity.GetCollider(MovingEntity.ColliderType.Collision), false);

                rigidBody.isKinematic = false;
                rigidBody.detectCollisions = true;

                if(m_applyThrownDamage)
                {
                    Vector3 direction = rigidBody.velocity.normalized;

                    ApplyDamage(collision.collider.gameObject, collision.contacts[0].point, direction);
                }
                m_thrown = false;
            }

            DoorCollisionAudio(collision);

            float threshold = 1.0f;
            float maximum   = 20.0f;

            // Check the magnitude once, for relative velocity over all contact points
            float velocity = collision.relativeVelocity.magnitude;

            // Normalise the velocity value based on threshold and maximum
            float normalised = Mathf.Clamp((velocity - threshold) / (maximum - threshold), 0.0f, 1.0f);

            // Velocity below threshold?
            if (normalised > 0.0f &&
                collision.contacts.Length > 0 &&
                m_collisionSound.Length > 0)
            {
                // Plays only when a sound name is set. The audio location uses m_distraction, so
                // that has to be present.
                audioManager.Play(m_collisionSound, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(m_distraction.gameObject, -1f, 2f, false, collision.contacts[0].point, true, false), false, null, m_distraction, 1f, 1f, null, 0);
            }

            CarAlarm alarm = collision.collider.GetComponent<CarAlarm>();
            if ( alarm != null )
            {
                alarm.TriggerCarAlarm(collision.contacts[0].point);
            }
        }
    }

    protected override void OnApplyDamage(Health targetHealthComponent)
    {
        base.OnApplyDamage(targetHealthComponent);

        DecreaseDurability();
    }

    private void SetDistractionActive(bool active)
    {
        if (m_distraction != null)
        {
            m_distraction.gameObject.SetActive(active);
            m_distractionActive = active;
        }
    }

    /// <summary>
    /// Only the step onto exactly zero breaks the item, so with the default 5 the fifth damaging
    /// hit breaks it. An active distraction is reparented under the particles so it outlives this
    /// object. A held item is dropped and destroyed, while a thrown one is only deactivated.
    /// </summary>
    public void DecreaseDurability()
    {
        m_remainingDurability--;

        if (m_remainingDurability == 0)
        {
            if (m_destroyedParticles != null)
            {
                GameObject particleObject = Instantiate(m_destroyedParticles, transform.position, transform.rotation);
                if(particleObject!=null)
                {
                    Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(particleObject.transform, gameObject.layer, true);

                    if (m_distractionActive)
                    {
                        m_distractionObject.transform.parent = particleObject.transform;
                    }
                }
            }

            if (m_thrown == false)
            {
                DropAndDestroy();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
    {
        base.ApplyTuneableItemValues(tuneableItemsValues);

        // The value is nullable, and only a set value overrides m_ammoCrateAmount.
        if (tuneableItemsValues.m_ammoCrateAmout != null)
        {
            m_ammoCrateAmount = (int)tuneableItemsValues.m_ammoCrateAmout;           
        }
    }

    protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
    {
        base.GetUntunedTunableValues(tuneableItemsValues);

        if (tuneableItemsValues != null)
        {
            // Fills in the item's own value only where the tuning data has none.
            if (tuneableItemsValues.m_ammoCrateAmout == null)
            {
                tuneableItemsValues.m_ammoCrateAmout = m_ammoCrateAmount;
            }
        }
    }

    protected override int ItemSerializeRate
    {
        get
        {
            return 1;
        }
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        SerializeState(stream, info);
    }

    private void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        // Serialize writes the flag when sending and reads it when receiving, so peers agree on
        // whether the item is in flight.
        stream.Serialize(ref m_thrown);
    }
}
