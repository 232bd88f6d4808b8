using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the stats shown in an item's menu; any stat left null has no value set for that item.
/// </summary>
public class ItemUIStatsData
{
    private int? m_damage;
    private int? m_stunTime;
    private int? m_rateOfFire;
    private int? m_range;
    private int? m_accuracy;
    private int? m_magazineSize;
    private int? m_ammo;
    private int? m_radius;

    public ItemUIStatsData(int? damage, int? stunTime, int? rateOfFire, int? range, int? accuracy, int? magazineSize, int? ammo, int? radius)
    {
        m_damage = damage;
        m_stunTime = stunTime;
        m_rateOfFire = rateOfFire;
        m_range = range;
        m_accuracy = accuracy;
        m_magazineSize = magazineSize;
        m_ammo = ammo;
        m_radius = radius;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="tuneable">Tuneable data to read from.</param>
    /// <param name="key">Prepend slot name to key names.</param>
    public ItemUIStatsData(Dictionary<string, object> tuneable, string key)
    {
        int val;

        // Each stat is read as an int under the slot key plus a suffix; a missing key leaves the
        // stat null.
        if(TunableHelpers.TryGetValue<int>(tuneable, key + "Damage", out val))
        {
            m_damage = val;
        }

        if(TunableHelpers.TryGetValue<int>(tuneable, key + "StunTime", out val))
        {
            m_stunTime = val;
        }

        if(TunableHelpers.TryGetValue<int>(tuneable, key + "RateOfFire", out val))
        {
            m_rateOfFire = val;
        }

        if(TunableHelpers.TryGetValue<int>(tuneable, key + "Range", out val))
        {
            m_range = val;
        }

        if(TunableHelpers.TryGetValue<int>(tuneable, key + "Accuracy", out val))
        {
            m_accuracy = val;
        }

        if(TunableHelpers.TryGetValue<int>(tuneable, key + "MagazineSize", out val))
        {
            m_magazineSize = val;
        }

        if(TunableHelpers.TryGetValue<int>(tuneable, key + "Ammo", out val))
        {
            m_ammo = val;
        }

        if(TunableHelpers.TryGetValue<int>(tuneable, key + "Radius", out val))
        {
            m_radius = val;
        }
    }

    /// <summary>
    /// Damage amount.
    /// </summary>
    public int? Damage
    {
        get { return m_damage; }
    }

    /// <summary>
    /// Amount of time to stun.
    /// </summary>
    public int? StunTime
    {
        get { return m_stunTime; }
    }

    /// <summary>
    /// Fire rate of the item.
    /// </summary>
    public int? RateOfFire
    {
        get { return m_rateOfFire; }
    }
    /// <summary>
    /// Range of the item.
    /// </summary>
    public int? Range
    {
        get { return m_range; }
    }

    /// <summary>
    /// Accuracy of the item.
    /// </summary>
    public int? Accuracy
    {
        get { return m_accuracy; }
    }

    /// <summary>
    /// Number of ammo the magazine can hold.
    /// </summary>
    public int? MagazineSize
    {
        get { return m_magazineSize; }
    }

    /// <summary>
    /// Number of ammo total.
    /// </summary>
    public int? Ammo
    {
        get { return m_ammo; }
    }

    /// <summary>
    /// Explosion radius.
    /// </summary>
    public int? Radius
    {
        get { return m_radius; }
    }
}
