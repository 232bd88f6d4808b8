/*
 * Holds a set of per-item tuning values, most of them nullable so each one can be left unset, and
 * declares ItemManager as a DeterministicUpdateObjectManager closed over Item.
 */
using UnityEngine;

public class TuneableItemValues
{
    public ItemSpreadData m_itemSpreadData;

    public ItemUIStatsData m_itemUIStatsData;

    public int? m_ammoCount;

    public int? m_ammoCap;

    public int? m_bulletPool;

    public int? m_bulletPoolCap;

    public float? m_maxRange;

    public float? m_range;

    public float? m_falloffRange;

    public float? m_minFalloffDamage;

    public float? m_fireRate;

    public float? m_damageSpreadDegree;

    public float? m_aiDamage;

    public float? m_playerDamage;

    public float? m_aiStunTime;

    public float? m_playerStunTime;

    public float? m_explosiveRadius;

    public int? m_stackMaxLimit;

    public int? m_ammoCrateBullets;

    public int? m_ammoCrateBulletPool;

    public string m_distractionSound;

    public string m_explosiveBulletPrefab;

    public int? m_ammoCrateAmout;
}
/// <summary>
/// ItemManager adds no members of its own, so all of its behaviour comes from the generic base
/// class.
/// </summary>
public class ItemManager : DeterministicUpdateObjectManager<Item>
{
}
