/*
 * A stun zone that calls IncrementHealth with no health change and a stun duration, the duration
 * depending on whether the target is a player. Trigger entries are filtered by tag, collider
 * registry and vertical offset. Each success is recorded in m_affectedGameObjects. Rotation is
 * held at identity, and stun times can be read from or overridden by tuneable values.
 */
using UnityEngine;

//Stun zone
public class EMPStun : AffectFromPointVolume
{
    public float m_stunTime = 5.0f;
    public float m_playerStunTime = 5.0f;

    protected override bool ApplyAffect(Collider collider)
    {
        Health healthComponent = collider.gameObject.GetComponent<Health>();
        if (healthComponent != null)
        {
            MovingEntity movingEntity = healthComponent.MovingEntity;
            if (movingEntity != null)
            {
                // Players get m_playerStunTime. AI and health objects with no moving entity get
                // m_stunTime.
                if (movingEntity is PlayerControl)
                {
                    healthComponent.IncrementHealth(0.0f, m_playerStunTime, damageDealer);
                }
                else
                {
                    healthComponent.IncrementHealth(0.0f, m_stunTime, damageDealer);
                }
            }
            else
            {
                healthComponent.IncrementHealth(0.0f, m_stunTime, damageDealer);
            }

            return true;
        }

        return false;
    }

    // Stop any rotation
    protected override void OnEnable() 
    {
        // Rotation is cleared on enable and every update, so the zone stays axis-aligned even on a
        // rotating parent.
        transform.rotation = Quaternion.identity;
    }

    protected override void Update()
    {
        base.Update();

        // Stop any rotation
        transform.rotation = Quaternion.identity;
    }

    protected override void FilteredOnTriggerEnter(Collider collider)
    {
        base.FilteredOnTriggerEnter(collider);

        bool isPlayer = collider.CompareTag("Player");
        bool isAI = collider.CompareTag("AI");
        
        if ((m_affectPlayer == true && isPlayer == true && ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider) == true) ||
            (m_affectAI == true && isAI == true && ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider) == true) ||
            (m_affectObjectsWithHealth == true && ColliderRegistry<Health>.ColliderIsRegistered(collider) == true && (isPlayer == false && isAI == false)))
        {
            // Ignore angle-wise collisions if not directly below otherwise can stun if behind user
            CapsuleCollider sphereCollider = m_Collider as CapsuleCollider;
            // Only a capsule collider gets the vertical check. With height 4 and radius 1, the
            // limit is (4 − 2) × 0.5 = 1, so targets more than 1 unit above or below the centre
            // are ignored.
            if (sphereCollider != null)
            {
                float yDistance = Mathf.Abs(transform.position.y - collider.transform.position.y);
                if (yDistance > (sphereCollider.height - sphereCollider.radius * 2.0f) * 0.5f)
                {
                    return;
                }
            }

            // Only targets that were actually stunned are recorded.
            if (ApplyAffect(collider) == true)
            {
                m_affectedGameObjects.Add(collider.gameObject);
            }
        }
    }
    
    public override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
    {
        base.ApplyTuneableItemValues(tuneableItemsValues);

        // Only tuneable values that are set replace the current stun times.
        if (tuneableItemsValues.m_aiStunTime != null)
        {
            m_stunTime = tuneableItemsValues.m_aiStunTime.Value;
        }

        if (tuneableItemsValues.m_playerStunTime != null)
        {
            m_playerStunTime = tuneableItemsValues.m_playerStunTime.Value;
        }
    }

    public override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
    {
        base.GetUntunedTunableValues(tuneableItemsValues);

        // Fills in only missing entries, with the current untuned values.
        if (tuneableItemsValues.m_aiStunTime == null)
        {
            tuneableItemsValues.m_aiStunTime = m_stunTime;
        }

        if (tuneableItemsValues.m_playerStunTime == null)
        {
            tuneableItemsValues.m_playerStunTime = m_playerStunTime;
        }
    }
}
