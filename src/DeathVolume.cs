/*
 * Kills health-bearing colliders that enter the trigger and match the player, AI or any-health
 * flags, optionally destroying them. It counts the AI it kills. At the end of its life, it reports
 * that count as a stat when the damage dealer is a player.
 */
using UnityEngine;

public class DeathVolume : AffectFromPointVolume
{
    public bool m_destroy = false;
    public bool m_deathFromPoint = false;
    public   int    m_numberEnemyKilled { get; private set; }


    protected override void Start()
    {
        base.Start();

        // Subscribed after base.Start, so the stat report runs at the end of the volume's life.
        m_onEndOfLifeCallback += OnAffectEnd;
    }

    private void OnTriggerEnter(Collider collider)
    {
        // With death from a point, trigger entry is ignored here.
        if (m_deathFromPoint == true)
        {
            return;
        }

        if ((m_affectPlayer == true && collider.CompareTag("Player") == true) ||
            (m_affectAI == true && collider.CompareTag("AI") == true) ||
            (m_affectObjectsWithHealth == true && collider.gameObject.GetComponent<Health>() != null))
        {
            ApplyAffect(collider);
        }
    }
    
    protected override bool ApplyAffect(Collider collider)
    {
        Health health = collider.gameObject.GetComponent<Health>();

        // Downed targets are skipped and reported as not affected.
        if(health != null && health.Downed == false)
        {
            var ai = MovingEntity.GetAI(collider.gameObject, true);
            if(ai != null)
            {
                if ( ai.ClassType != null &&
                     ai.ClassType.StartingType == ClassType.type.type5 &&
                     AIManager.m_class5CanBeKilledByDeathVolumes == false )
                {
                    // Protected AI counts as handled but keeps its health and is not counted.
                    return true;
                }

                m_numberEnemyKilled++;
            }

            health.SetHealth(0f, 0f, damageDealer);

            if(m_destroy == true)
            {
                Destroy(collider.gameObject);
            }
            else if (m_deathFromPoint == true)
            {
                // Force death update so ragdoll physics is updated before NetView's position gets reset to position where ragdoll was killed
                damageDealer.SetRagdollValues(m_LastPosition, m_affectForce);
            }

            return true;
        }

        return false;
    }

    private void OnAffectEnd() {
        // Reported only for a player dealer with at least one kill.
        if ( damageDealer.IsPlayer && m_numberEnemyKilled > 0 ) {
            StatEventSystem.ReportStat(StatsEvent.EnemyKilledByExplosive, damageDealer.Player.PlayerControl,
                new IntegerAndItemMetaData(m_numberEnemyKilled, damageDealer.ItemType));
        }
    }
};
