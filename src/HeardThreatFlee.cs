/*
 * Makes an AI flee when it hears a sound rated exactly 1.0 for it. The shared StaticUpdate sets a
 * per-instance flag from each enabled instance's heard sounds. ConditionsSatisfied consumes that
 * flag in one check and creates a Flee behaviour unless the owner is chasing or already fleeing.
 */
using UnityEngine;

public class HeardThreatFlee : DecisionBase
{
    private static HeardThreatFlee[] m_all = new HeardThreatFlee[0];

    /// <summary>
    /// Set by StaticUpdate and cleared by ConditionsSatisfied whatever its result, so it carries
    /// one scan's hearing into exactly one check.
    /// </summary>
    private bool m_heardThreat;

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
                // This is an exact comparison, so a level of 0.99 or 1.5 does not set the flag,
                // unlike HeardCombatJoinIn, which accepts anything at or above 1. Nothing in this
                // loop clears the flag, so one matching sound is enough.
                if (iSource != null && iSource.GetThreatLevel(m_all[i].Owner.gameObject) == 1.0f)
                {
					m_all[i].m_heardThreat = true;
                }
            }
        }
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        // A chase anywhere in the stack blocks fleeing, while a flee blocks it only when it is the
        // current behaviour.
        if (m_heardThreat                        
            && !Owner.BehaviourStack.BehaviourTypeInStack<Chase>()
            && !Owner.BehaviourStack.CurrentBehaviourIsType<Flee>())
        {
            Flee flee = ScriptableObject.CreateInstance<Flee>();
            OutputBehaviour = flee;

            m_heardThreat = false;
            return true;
        }

        m_heardThreat = false;
        return false;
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
