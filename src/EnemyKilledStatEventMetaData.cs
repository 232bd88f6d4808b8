/*
 * Holds the details of an enemy kill (the enemy's class type, the damage dealer and a behaviour
 * name) for matching against stat requirements.
 */
using UnityEngine;

public class EnemyKilledStatEventMetaData : StatEventMetaData
{
    public ClassType.type m_enemyClassType;
    public DamageDealer m_damageDealer;
    public string m_behaviourName;

    public EnemyKilledStatEventMetaData(ClassType.type enemyClassType, DamageDealer damageDealer, string behaviourName)
    {
        m_enemyClassType = enemyClassType;
        m_damageDealer = damageDealer;
        m_behaviourName = behaviourName;
    }
}
