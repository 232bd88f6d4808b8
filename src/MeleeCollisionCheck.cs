/*
 * Gives a melee hand a trigger box that hits AI, static objects and doors while
 * SetColliderActiveState has it enabled. A hit on a live AI applies the owner's melee damage once
 * per activation, recorded in m_DamagedEntities and cleared on deactivation; a stunned AI is
 * killed outright. Impact sounds are broadcast as RPCs only from the owner's instance, and the
 * public Play methods play the matching sounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeleeCollisionCheck : MonoBehaviour
{
    #region Member Fields
    public PlayerControl m_Owner { get; set; }
    public BoxCollider m_MeleeHandCollider { get; set; }

    private Rigidbody m_MeleeHandRigidBody;
    private AudioManager m_AudioManager;
    /// <summary>
    /// Objects already damaged during the current activation, so one swing can't damage the same AI
    /// twice.
    /// </summary>
    private Dictionary<GameObject, MovingEntity> m_DamagedEntities = new Dictionary<GameObject, MovingEntity>();
    #endregion

    #region Unity Delegate Methods
    void Awake()
    {
        m_MeleeHandCollider = gameObject.AddComponent<BoxCollider>();
        m_MeleeHandCollider.isTrigger = true;

        // Try getting close enough so that 
        // the "fake" seems like it's just about to hit a few frames before it really does hit.
        m_MeleeHandCollider.size = new Vector3(0.8f, 0.5f, 0.5f);
        // The box starts disabled; SetColliderActiveState turns it on for a swing.
        m_MeleeHandCollider.enabled = false;

        // The hand's own rigidbody lets trigger events fire even against objects without one; it
        // is kinematic and gravity-free so it just follows the hand.
        m_MeleeHandRigidBody = gameObject.AddComponent<Rigidbody>();
        m_MeleeHandRigidBody.useGravity = false;
        m_MeleeHandRigidBody.isKinematic = true;

        m_MeleeHandRigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        m_AudioManager = (AudioManager)PersistentScripts.AudioManager;

        OnTriggerEnterExitFilter onTriggerEnterExitFilter = gameObject.AddComponent<OnTriggerEnterExitFilter>();
        onTriggerEnterExitFilter.Init("MeleeCollisionCheck", new Collider[] { m_MeleeHandCollider }, FilteredOnTriggerEnter);
    }
    #endregion

    #region Member Function
    /// <summary>
    /// Disabling also clears the hit record, so the next swing can damage the same AI again.
    /// </summary>
    public void SetColliderActiveState(bool active)
    {
        m_MeleeHandCollider.enabled = active;
        if (false == active)
        {
            m_DamagedEntities.Clear();
        }
    }
    #endregion

    #region Callback Functions
    private void FilteredOnTriggerEnter(Collider collider)
    {
        AI ai = MovingEntity.GetAI(collider.gameObject);

        if (ai != null)
        {
            Health aiHealth = ai.GetHealthComponent();
            if (aiHealth.Alive())
            {
                // Only the owner's instance sends the RPC, so one broadcast goes out instead of
                // one from every client that sees the hit.
                if (m_Owner != null && m_Owner.NetView.isMine)
                {
                    m_Owner.NetView.RPC("RPC_PlayAIImpactAudio", NetTargets.All);
                }

                if (!aiHealth.Stunned())
                {
                    // Damage is applied only when the AI isn't already in a shot reaction (value
                    // 0) and hasn't been hit during this activation.
                    if (ai.AnimatorComponent.GetInteger(AnimationID.ShotReaction) == 0 &&
                        !m_DamagedEntities.ContainsKey(collider.gameObject))
                    {
                        ai.AnimatedObjComponent.SetAnimationInt(AnimationID.ShotReaction, ai.GetNewReactionValue());

                        DamageDealer damageDealer = m_Owner.GetDamageDealer();
                        if (damageDealer != null)
                        {
                            damageDealer.SetRagdollValues(transform.position, 2.5f);
                            damageDealer.Set(ItemKing.Item.Empty, DamageDealer.DamageType.melee);

                            aiHealth.ApplyDamage(new Health.DamageParam(m_Owner.m_MeleeDamage, 0), 1.0f, damageDealer);

                            // The hit is recorded only after damage is applied, so a missing
                            // DamageDealer leaves the AI eligible on a later overlap.
                            m_DamagedEntities.Add(collider.gameObject, ai);
                        }
                    }
                }
                else
                {
                    DamageDealer damageDealer = m_Owner.GetDamageDealer();
                    if(damageDealer != null)
                    {
                        damageDealer.SetRagdollValues(transform.position, 2.5f);
                        damageDealer.Set(ItemKing.Item.Empty, DamageDealer.DamageType.melee);

                        // A stunned AI has its health set to zero instead of being damaged; the
                        // reaction check and hit record don't apply here.
                        aiHealth.SetHealth(0.0f, 0.0f, damageDealer, false);
                    }
                }
            }
        }
        else if (collider.gameObject.CompareTag("StaticObject"))
        {
            if(m_Owner != null && m_Owner.NetView.isMine)
            {
                m_Owner.NetView.RPC("RPC_PlayStaticObjectImpactAudio", NetTargets.All);
            }
        }
        else
        {
            // Anything that is neither an AI nor tagged StaticObject is checked for a door. The
            // door's net view id goes out as a short, and PlayDoorImpactAudio finds the door again
            // through NetView.Find.
            Door door = Door.GetDoorFromCollision(collider.gameObject);
            if(door != null)
            {
                if(null != m_Owner && m_Owner.NetView.isMine)
                {
                    m_Owner.NetView.RPC("RPC_PlayDoorImpactAudio", NetTargets.All, (short)door.GetNetView().netViewID);
                }
            }
        }
    }
    #endregion
    
    #region MeleeCollisionCheck Logic
    public void PlayAIImpactAudio()
    {
        // Nothing plays if no AudioManager was found in Awake.
        if (m_AudioManager != null)
        {
            m_AudioManager.Play("Imp_Melee", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, -1, 2.0f, false, gameObject.transform.position, true, false));
        }
    }

    public void PlayStaticObjectImpactAudio()
    {
        if (m_AudioManager != null)
        {
            m_AudioManager.Play("Imp_MeleeStaticObject", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(m_Owner.gameObject, false, -1.0f, 2.0f, false, true, false));
        }
    }

    public void PlayDoorImpactAudio(short doorNetID)
    {
        Door door = NetView.Find<Door>(doorNetID);
        if(null != door)
        {
            door.PlayDamageAudio();
        }
    }
    #endregion

}
