/*
 * Lets a conscious, armed AI join a fight it hears. A shared StaticUpdate scans each enabled
 * instance's heard sounds for threat level 1 or more and stores the moving entity behind the
 * sound. The instance's ConditionsSatisfied then turns that into a CombatBehaviour aimed at a
 * player, if the entity is in combat and within kMaxDistToJoinInCombat by zone distance.
 * StaticUpdate must run before ConditionsSatisfied for a sound to count, and ConditionsSatisfied
 * clears the stored entity whatever its result, so each scan feeds one check.
 */
using UnityEngine;

public class HeardCombatJoinIn : DecisionBase
{
    private const float kMaxDistToJoinInCombat = 10.0f;
    
    private ZoneManager m_zoneManager;

    private MovingEntity m_soundOwner;

    /// <summary>
    /// Registry of enabled instances, maintained through Unity's OnEnable and OnDisable callbacks,
    /// so the static pass can reach each one.
    /// </summary>
    private static HeardCombatJoinIn[] m_all = new HeardCombatJoinIn[0];

    private void OnEnable()
    {
        Helpers.AddToArray(ref m_all, this);
    }

    private void OnDisable()
    {
        Helpers.RemoveFromArrayQuick(ref m_all, this);
    }

    public static void StaticUpdate()
    {
        for (int i = m_all.Length; i-- > 0; )
        {
            // Owners whose hearing threshold is zero or below are skipped entirely.
            if (m_all[i].Owner.Senses.GetThresholdForSensor(Sensor.SensorType.Ears) <= 0)
            {
                continue;
            }

            SensedObject[] sensedObjects;

            int numSounds = m_all[i].Owner.Senses.GetSensedObjectsForSensor(Sensor.SensorType.Ears, out sensedObjects);

            for (int k = 0; k < numSounds; k++)
            {
                SensedObject sensedObject = sensedObjects[k];
                if (sensedObject == null)
                {
                    continue;
                }

                object sensedObjMetadata = sensedObject.GetMetadata();
                if (sensedObjMetadata == null || !(sensedObjMetadata is AudioManager.AudioSourceData))
                {
                    continue;
                }

                AudioManager.AudioSourceData source = sensedObjMetadata as AudioManager.AudioSourceData;
                IAudioSource iSource = source.m_source as IAudioSource;
                if (iSource == null || iSource.GetThreatLevel(m_all[i].Owner.gameObject) < 1f)
                {
                   continue;
                }

                GameObject owner = source.m_location.GetTargetGameObject();
                if (owner == null)
                {
                    continue;
                }

                // Overwritten for each qualifying sound, so the last one in the sensed list
                // decides; it becomes null if that sound's location gives no moving entity and no
                // owning item.
                m_all[i].m_soundOwner = source.m_location.GetTargetMovingEntity();
                
                if (m_all[i].m_soundOwner == null)
                {
                    // For a sound made by an item, the item's current or last holder is used as
                    // the source entity.
                    IItemSoundOwner owningItem = Item.IsOwnedAudioGameObject(owner); 
                    if (owningItem != null)
                    {
                        m_all[i].m_soundOwner = owningItem.GetCurrentOrLastOwnerMovingEntity();
                    }
                }
            }
        }
    }

    public override void Start()
    {
        base.Start();
        m_zoneManager = ZoneManager.Instance;
    }

    /// <summary>
    /// Returns false if any argument is null; otherwise compares ZoneManager's approximate
    /// distance, using each entity's last zone, against the limit, so 10.0 passes and 10.01 fails.
    /// </summary>
    public static bool CloseEnoughToJoinInCombat(ZoneManager zoneManager, MovingEntity us, MovingEntity target)
    {
        if (zoneManager != null && us != null && target != null)
        {
            float distance = zoneManager.GetApproximateDistance(target.transform.position, us.transform.position, target.lastZone, us.lastZone);
            return distance <= kMaxDistToJoinInCombat;
        }
        
        return false;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (m_soundOwner != null                        
            && Owner.IsConsciousNotStunned()
            && m_aiDirector.InvolvedInCombat(m_soundOwner, 0.0f))
        {
            Gun gun = Owner.Inventory.GetGun(Owner.Inventory.m_WeaponSelectState, true);
            if (gun != null
                && CloseEnoughToJoinInCombat(m_zoneManager, Owner, m_soundOwner))
			{
				// If the sound came from a player, that player is the target; otherwise the
				// director is asked for the player in the sound owner's combat session.
				PlayerControl player = m_soundOwner as PlayerControl;
                if (player == null)
                {
	                player = m_aiDirector.GetPlayerForCombatSession(m_soundOwner as AI);
				}
				
                if (player != null && player.IsAliveNotDowned())
                {
                    CombatBehaviour combatBehaviour = ScriptableObject.CreateInstance<CombatBehaviour>();
                    combatBehaviour.Init(player.VisionSenseTarget, gun);
                    OutputBehaviour = combatBehaviour;
                    m_soundOwner = null;
                    return true;
                }
            }
        }

        // Also cleared on every failing path, so an entity from an old scan never carries into a
        // later check.
        m_soundOwner = null;
        return false;
    }

    /// <summary>
    /// Keeps this decision from replacing a current chase, combat or alarm behaviour.
    /// </summary>
    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        return behaviourType != AIBehaviour.Type.Chase
            && behaviourType != AIBehaviour.Type.CombatBehaviour
            && behaviourType != AIBehaviour.Type.TriggerAlarm;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }

    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }
}
