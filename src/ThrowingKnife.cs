/*
 * Turns a thrown knife into something that sweeps its own flight path, damages a moving entity it
 * strikes and sticks where it lands. Use() starts the flight. Each DUOUpdate then sphere-casts
 * from the last recorded position to the current one before recording the new position and
 * velocity. The sweep, OnCollisionEnter and OnTriggerEnter all feed ProcessCollision, which
 * freezes the knife through HitBehaviour. If the knife sticks anywhere other than a ragdoll,
 * FadeCheck swaps in the fade material after two seconds and FadeOut lowers alpha until the object
 * is deactivated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Throwing knives can be thrown and stick into objects; if stuck into dead bodies the knife will stick with them.
/// Knives that miss a ragdoll fade out after a short time.
/// They use their own speed values for throwing, ignoring the rest of the items.
/// </summary>
public class ThrowingKnife : ThrowableItem
{
    /// <summary>
    /// Set by HitEnemy once an entity is struck; it stops the per-update sweep and makes
    /// ProcessCollision ignore later hits.
    /// </summary>
    bool m_KilledEnemy = false;
    AudioManager m_audioManager;

    /// <summary>
    /// Velocity from the last in-flight update; HitBehaviour orients the stuck knife along it.
    /// </summary>
    public Vector3 m_LastVel { get; private set; }

    /// <summary>
    /// Origin of the next swept segment, and the origin HitEnemy and OnTriggerEnter use for their
    /// hit calculations.
    /// </summary>
    public Vector3 m_LastPos { get; private set; }

    public Material m_fadeMat;
    /// <summary>
    /// Set by FadeOut once it has written to m_Renderer.material, so OnDestroy and FadeCheck know
    /// to destroy that material.
    /// </summary>
    bool m_destroyRendererMaterial = false;

    /// <summary>
    /// Set when the knife sticks without reaching a ragdoll; FadeCheck then starts counting toward
    /// the fade.
    /// </summary>
    bool m_StuckFadeinit = false;
    public float m_RagdollForce = 50f;

    float m_FadeStartTime = 2f;
    float m_FadeStartTimer = 0f;

    protected override void Awake()
    {
        base.Awake();

        if (m_ThrowTrail != null)
        {
            m_ThrowTrail.enabled = false;
        }

        // The sweep sphere is slightly thinner than the capsule, e.g. a 0.05 radius gives a 0.03
        // cast.
        castRadius = (m_CapsuleCollider.radius - 0.02f);

        m_TrajectNoHitLimit = 10;
    }

    protected override void Start()
    {
        base.Start();
        // Assigned after base.Start, so these throw values take effect over anything it set; equal
        // speeds mean throw type does not change speed.
        m_LongthrowSpeed = 25.0f;
        m_ShortThrowSpeed = 25.0f;
        m_ThrowYvalue = -0.1f;
        m_TorqueAmount = 15.0f;
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // Recording position after the sweep makes each cast cover exactly the distance moved
        // since the previous update.
        if (!m_KilledEnemy && m_thrown)
        {
            CheckPotentionMissedCollision();
            m_LastVel = rigidBody.velocity;
            m_LastPos = transform.position;
        }

        // Runs whether or not the knife is in flight, so a stuck knife keeps fading.
        FadeCheck();

    }

    protected override void OnDestroy()
    {
        if (m_destroyRendererMaterial && m_Renderer!=null)
        {
            Destroy(m_Renderer.material);
        }
        base.OnDestroy();
    }

    private void CheckPotentionMissedCollision()
    {
        Ray ray = new Ray(m_LastPos, transform.position - m_LastPos);

        RaycastHit hitInfo = new RaycastHit();

        // The last position is reset when the knife is thrown, so the first swept segment starts
        // at the throw point.
        if (Physics.SphereCast(ray, castRadius, out hitInfo, Vector3.Distance(transform.position, m_LastPos)))
        {
            // Only entity hits are handled here; other surfaces are left to the physics collision
            // callbacks.
            MovingEntity movingEntity = MovingEntity.GetMovingEntity(hitInfo.collider.gameObject);

            if (movingEntity != null)
            {
                ProcessCollision(hitInfo.point, movingEntity, movingEntity.transform);
            }
        }
    }

    protected override void OnCollisionEnter(Collision collision)
    {
        MovingEntity movingEntity = MovingEntity.GetMovingEntity(collision.gameObject);
        // A null movingEntity is passed through, and ProcessCollision treats it as a surface hit.
        ProcessCollision(collision.contacts[0].point, movingEntity, collision.transform);
        DoorCollisionAudio(collision);
    }

    protected void OnTriggerEnter(Collider collider)
    {
        AI ai = MovingEntity.GetAI(collider.gameObject);

        if (ai != null)
        {
            // Triggers supply no contact point, so the last recorded position is passed as the hit
            // point.
            ProcessCollision(m_LastPos, ai, collider.transform);
        }
    }

    private void ProcessCollision(Vector3 point, MovingEntity movingEntity, Transform hitObj)
    {
        if (m_thrown && !m_KilledEnemy)
        {
            // Check for enemy collision
            float audioParamVal = 1.1f;
            Vector3 hitCalculatedPos = point;
            Transform processedParent = hitObj;
            if (movingEntity != null)
            {
                audioParamVal = 0f;

                RaycastHit hitInfo = new RaycastHit();

                // On a ragdoll hit, the knife sticks at the ragdoll collider's point, parented to
                // that collider, so it moves with the body.
                if (HitEnemy(movingEntity, point, ref hitInfo))
                {
                    hitCalculatedPos = hitInfo.point;
                    processedParent = hitInfo.transform;
                }
                else
                {
                    // if we missed ragdolls, then fade the knife anyway
                    m_StuckFadeinit = true;
                }
            }
            else
            {   
               m_StuckFadeinit = true;
            }

            HitBehaviour(hitObj, hitCalculatedPos, processedParent, audioParamVal);
            
        }
    }

    private bool HitEnemy(MovingEntity movingEntity, Vector3 collisionPoint, ref RaycastHit hitOut)
    {
        // The ray is aimed from the last position toward the ragdoll rigidbody nearest the knife.
        Vector3 closestVec = GetClosestVec(movingEntity.ragdollRigidbodies);

        Vector3 direction = (closestVec - m_LastPos).normalized;

        // Damage is applied before the ray, so the entity is damaged and m_KilledEnemy is set
        // whether or not a ragdoll collider is found.
        ApplyDamage(movingEntity.gameObject, collisionPoint, direction);

        m_KilledEnemy = true;

        RaycastHit[] hits = new RaycastHit[32];

        PhysicsHelper.RaycastAllInOrder(new Vector3(m_LastPos.x, m_LastPos.y, m_LastPos.z), direction, 10f, hits, false);

        // The first array entry whose collider is a registered ragdoll collider is taken as the
        // hit.
        foreach (RaycastHit raghit in hits)
        {
            if (MovingEntity.AllRagdollColliders.Contains(raghit.collider))
            {
                hitOut = raghit;
                return true;
            }
        }             

        // return false if the ray didn't hit a ragdoll
        return false;

    }

    private void HitBehaviour(Transform hitObj, Vector3 stickPoint, Transform newParent, float audioParamValue)
    {
        CorrespondingDoors.DoorInformation doorInfo;
        // On a door, the knife registers with the door and is parented to the door object instead.
        if (CorrespondingDoors.AllCorrespondingDoors.TryGetValue(hitObj.gameObject, out doorInfo))
        {
            doorInfo.m_DoorComponent.AddStuckItem(hitObj.gameObject, this);
            newParent = hitObj.transform;
        }

        bool scaleOne = true;

        //Do not parent under scaled objects.
        if (( new Vector3(Mathf.Abs(hitObj.gameObject.transform.localScale.x),
                        Mathf.Abs(hitObj.gameObject.transform.localScale.y),
                        Mathf.Abs(hitObj.gameObject.transform.localScale.z)
                        )) != new Vector3(1f, 1f, 1f))
        {
            Debug.LogError("THIS IS SUPER BAD FOR KNIVES! The object " + hitObj.gameObject.name + " is not of scale 1,1,1. Cannot parent under this object", hitObj.gameObject);
            scaleOne = false;
        }

        // Freezing physics and disabling both colliders keeps the knife where it is placed and
        // stops further collision callbacks.
        rigidBody.velocity = new Vector3(0f, 0f, 0f);
        rigidBody.isKinematic = true;
        rigidBody.detectCollisions = false;
        itemCollider.enabled = false;
        pickup_Trigger.enabled = false;

        transform.position = stickPoint;

        if (scaleOne) { transform.parent = newParent; }
        // Points along the last flight velocity, then tilts 90 degrees about X to match the knife
        // model.
        transform.rotation = Quaternion.LookRotation(m_LastVel);
        transform.rotation *= Quaternion.Euler(90,0,0);

        // The trail is left on for one second after sticking.
        StartCoroutine(DisableThrowTrailDelay());
        m_audioManager.Play("Imp_ThrowingKnife", AudioManager.Category.SFX, true, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, -1f, 2f, false, gameObject.transform.position, true, false), false, null, null, 1f, 1f, new[] { new KeyValuePair<string, AudioParameterValue>("Surface", default(AudioParameterValue).SetFloat(audioParamValue)) });
    
    }

    public override void Use()
    {
        // Angular velocity is capped, and facing and spin axis are taken from the owner before
        // base.Use runs the throw.
        rigidBody.maxAngularVelocity = m_TorqueAmount;

        transform.forward = m_currentOrLastOwnerMovingEntity.transform.forward;
        m_ThrowTorque = transform.right;

        base.Use();

        m_LastPos = transform.position;

        if (m_ThrowTrail != null)
        {
            m_ThrowTrail.enabled = true;
        }

        pickup_Trigger.enabled = false;

        m_audioManager.Play("Wpn_ThrowingKnife", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, true, -1f, 2f, false, true, false));
    }

    IEnumerator DisableThrowTrailDelay()
    {
        yield return new WaitForSeconds(1.0f);

        m_ThrowTrail.enabled = false;
    }

    public override bool CanUse()
    {
        // Only long throws are allowed.
        return CurrentThrowType == ThrowType.Long;
    }

    private bool m_FadingOut { get; set; }

    public void FadeCheck()
    {
       

        // At 60 frames per second, the 2 second delay is about 120 updates before the material
        // swap.
        if (m_StuckFadeinit && !m_FadingOut)
        {
            if (m_FadeStartTimer < m_FadeStartTime)
            {
                m_FadeStartTimer += Time.deltaTime;
            }
            else
            {
                m_FadingOut = true;

                // Destroys any material FadeOut already wrote to before the fade material replaces
                // it.
                if (m_destroyRendererMaterial)
                {
                    Destroy(m_Renderer.material);
                    m_destroyRendererMaterial = false;
                }

                m_Renderer.material = m_fadeMat;

            }
        }

        if (m_FadingOut)
        {  
            FadeOut();
        }
       
    }

    private void FadeOut()
    {
        Color currColor = m_Renderer.material.color;

        // From here on, the renderer's material must be destroyed on teardown.
        m_destroyRendererMaterial = true;

        if (currColor.a > 0f)
        {
            // Alpha falls 0.5 per second, so a fully opaque fade material takes two seconds to
            // reach zero.
            currColor.a -= 0.5f * Time.deltaTime;

            currColor.a = Mathf.Clamp(currColor.a,0f,1f);

            m_Renderer.material.color = currColor;
            
        }
        else
        {
             // The knife is deactivated rather than destroyed.
             gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Strict less-than means the first of equally distant rigidbodies wins.
    /// </summary>
    private Vector3 GetClosestVec(Rigidbody[] rigidbodies)
    {
        Rigidbody closestBody = null;
        float closestDist = Mathf.Infinity;
        Vector3 currPos = transform.position;
        foreach(Rigidbody rig in rigidbodies)
        {
            float dist = Vector3.Distance(rig.position, currPos);

            if(dist<closestDist)
            {
                closestBody = rig;
                closestDist = dist;
            }
        }
        return closestBody.transform.position;
    }
}
