/*
 * Holds one player's saved progress as ProfileTable key-value stores: global stats, per-mission
 * and per-item tables keyed by name, safehouse flags, options, tokens and jobs. The mission and
 * item dictionaries use ordinal comparison, so names must match exactly, including case. Callers
 * reach those tables through GetStatsForMission and GetStatsForItem. Both create and store an
 * empty table the first time a name is asked for, so even reading a stat for a new name adds an
 * entry that stays in the profile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerProfile
{
    [SerializeField]
    private ProfileTable m_playerStats = new ProfileTable();

    [SerializeField]
    private Dictionary<string, ProfileTable> m_missionStats = new Dictionary<string, ProfileTable>(StringComparer.Ordinal);

    [SerializeField]
    private Dictionary<string, ProfileTable> m_itemStats = new Dictionary<string, ProfileTable>(StringComparer.Ordinal);

    [SerializeField]
    private ProfileTable m_safeHouseStats = new ProfileTable();

    // This is an extra set of stats about whether particular
    // things have shown up in safehouse to the player.  Used
    // to trigger VO and the "New" tag
    [SerializeField]
    private ProfileTable m_safeHouseNotifiedStats = new ProfileTable();

    [SerializeField]
    private ProfileTable m_gameOptions = new ProfileTable();

    [SerializeField]
    private ProfileTable m_tokens = new ProfileTable();

    [SerializeField]
    private ProfileTable m_jobs = new ProfileTable();

    public ProfileTable PlayerStats { get { return m_playerStats; } set { m_playerStats = value; } }
    public Dictionary<string, ProfileTable> MissionStats { get { return m_missionStats; } set { m_missionStats = value; } }
    public Dictionary<string, ProfileTable> ItemStats { get { return m_itemStats; } set { m_itemStats = value; } }
    public ProfileTable SafeHouseStats { get { return m_safeHouseStats; } set { m_safeHouseStats = value; } }
    public ProfileTable SafeHouseNotifiedStats { get { return m_safeHouseNotifiedStats; } set { m_safeHouseNotifiedStats = value; } }
    public ProfileTable GameOptions { get { return m_gameOptions; } set { m_gameOptions = value; } }
    public ProfileTable Tokens { get { return m_tokens; } set { m_tokens = value; } }
    public ProfileTable Jobs { get { return m_jobs; } set { m_jobs = value; } }

	/// <summary>
	/// Returns null for an empty name. Otherwise it never returns null, because a missing entry is
	/// created, stored and returned, and later calls with the same name get that same table.
	/// </summary>
	public ProfileTable GetStatsForMission(string levelName)
	{
		if (levelName == string.Empty)
			return null;

		if (m_missionStats.ContainsKey(levelName))
		{
			return m_missionStats[levelName];
		}
		else
		{
			ProfileTable missionStats = new ProfileTable();
			m_missionStats[levelName] = missionStats;
			return missionStats;
		}
	}

	/// <summary>
	/// Uses the same lookup-or-create rule for items. PlayerStats.Start relies on the empty-name
	/// null when no MostUsedItem has been stored yet.
	/// </summary>
	public ProfileTable GetStatsForItem(string itemName)
	{
		if (itemName == string.Empty)
			return null;

		if (m_itemStats.ContainsKey(itemName))
		{
			return m_itemStats[itemName];
		}
		else
		{
			ProfileTable itemStats = new ProfileTable();
			m_itemStats[itemName] = itemStats;
			return itemStats;
		}
	}
}
