using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spread data for an item.
/// </summary>
public class ItemSpreadData
{
    /// <summary>
    /// Min spread angle of an item.
    /// </summary>
    private float? m_minSpreadAngle;

    /// <summary>
    /// Max spread angle of an item.
    /// </summary>
    private float? m_maxSpreadAngle;

    /// <summary>
    /// Spread increase per shot of an item.
    /// </summary>
    private float? m_spreadIncreasePerShot;

    /// <summary>
    /// Spread cool down rate of an item.
    /// </summary>
    private float? m_spreadCoolDownRate;

    /// <summary>
    /// Spread cool down delay of an item.
    /// </summary>
    private float? m_spreadCoolDownDelay;

    /// <summary>
    /// Spread cool down time of an item.
    /// </summary>
    private float? m_spreadCoolDownTime;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="minSpreadAngle">Min spread angle of an item.</param>
    /// <param name="maxSpreadAngle">Max spread angle of an item.</param>
    /// <param name="spreadIncreasePerShot">Spread increase per shot of an item.</param>
    /// <param name="spreadCoolDownTime">Spread cool down time of an item.</param>
    public ItemSpreadData(float? minSpreadAngle, float? maxSpreadAngle, float? spreadIncreasePerShot, float? spreadCoolDownTime, float? spreadCoolDownDelay)
    {
        m_minSpreadAngle = minSpreadAngle;
        m_maxSpreadAngle = maxSpreadAngle;
        m_spreadIncreasePerShot = spreadIncreasePerShot;
        m_spreadCoolDownDelay = spreadCoolDownDelay;
        m_spreadCoolDownTime = spreadCoolDownTime;
        // Note that the parameter order puts the cool down time before the delay.
        CalculateSpreadCoolDownRate();
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="tuneable">Tuneable data to read from.</param>
    /// <param name="key">Prepend slot name to key names.</param>
    public ItemSpreadData(Dictionary<string, object> tuneable, string key)
    {
        float val;

        // Keys that are missing leave their value null; each name is the slot key plus a suffix,
        // e.g. key "Primary" reads "PrimaryMinSpreadAngle".
        if(TunableHelpers.TryGetValue<float>(tuneable, key + "MinSpreadAngle", out val))
        {
            m_minSpreadAngle = val;
        }

        if(TunableHelpers.TryGetValue<float>(tuneable, key + "MaxSpreadAngle", out val))
        {
            m_maxSpreadAngle = val;
        }

        if(TunableHelpers.TryGetValue<float>(tuneable, key + "SpreadIncreasePerShot", out val))
        {
            m_spreadIncreasePerShot = val;
        }

        if(TunableHelpers.TryGetValue<float>(tuneable, key + "SpreadCoolDownTime", out val))
        {
            m_spreadCoolDownTime = val;
        }

        if(TunableHelpers.TryGetValue<float>(tuneable, key + "SpreadCoolDownDelay", out val))
        {
            m_spreadCoolDownDelay = val;
        }

        // The rate is derived after all reads, so it reflects whichever values were found.
        CalculateSpreadCoolDownRate();
    }

    /// <summary>
    /// Min spread angle of an item.
    /// </summary>
    public float? MinSpreadAngle
    {
        get { return m_minSpreadAngle; }
    }

    /// <summary>
    /// Max spread angle of an item.
    /// </summary>
    public float? MaxSpreadAngle
    {
        get { return m_maxSpreadAngle; }
    }

    /// <summary>
    /// Spread increase per shot of an item.
    /// </summary>
    public float? SpreadIncreasePerShot
    {
        get { return m_spreadIncreasePerShot; }
    }

    /// <summary>
    /// Spread cool down rate of an item.
    /// </summary>
    public float? SpreadCoolDownRate
    {
        get { return m_spreadCoolDownRate; }
    }

    /// <summary>
    /// Spread cool down delay of an item.
    /// </summary>
    public float? SpreadCoolDownDelay
    {
        get { return m_spreadCoolDownDelay; }
    }

    /// <summary>
    /// Spread cool down time of an item.
    /// </summary>
    public float? SpreadCoolDownTime
    {
        get { return m_spreadCoolDownTime; }
    }

    /// <summary>
    /// Calculates the spread cool down rate using spread values.
    /// </summary>
    private void CalculateSpreadCoolDownRate()
    {
        // Nullable arithmetic gives null if any of the three values is null. Example: max 10, min
        // 2, time 4 gives a rate of 2 per unit of time. A time of 0 gives infinity, or NaN when
        // max equals min.
        m_spreadCoolDownRate = (m_maxSpreadAngle - m_minSpreadAngle) / m_spreadCoolDownTime;
    }
}
