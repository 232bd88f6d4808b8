/*
 * Tracks which traits, items and missions have been seen, as three bool maps stored in a profile
 * table under the three SeenInSafeHouse keys. The constructor reuses a stored map when it already
 * has the right dictionary type; otherwise it parses the stored value's text as JSON, and a map
 * that is absent or fails to parse stays null. Each indexer reads false for unknown entries. On a
 * new or changed value it writes the whole map back to the table, forcing the dirty mark.
 */
using UnityEngine;
using System.Collections.Generic;

using Newtonsoft.Json;

public class SeenInSafeHouse
{
	/// <summary>
	/// Without a table nothing can be stored, and every setter does nothing.
	/// </summary>
	private readonly ProfileTable m_profileTable;
	private Dictionary<PlayerClassStats.Traits, bool> m_seenTraits;
	private Dictionary<ItemKing.Item, bool> m_seenItems;
	private Dictionary<string, bool> m_seenMissions;

	public SeenInSafeHouse(ProfileTable profileTable)
	{
		m_profileTable = profileTable;

		m_seenTraits = null;
		m_seenItems = null;
		m_seenMissions = null;

		if (m_profileTable != null)
		{
			var obj = m_profileTable.GetProfileValue(ProfileKeys.TraitSeenInSafeHouse);
			if (obj != null)
			{
				// A map taken as it is here is the same instance the table holds, so later edits
				// change the table's value directly.
				m_seenTraits = obj as Dictionary<PlayerClassStats.Traits, bool>;
				if (m_seenTraits == null)
				{
					// Any other stored value is turned to text and parsed. A failure leaves the
					// map null, so reads return false until a setter creates a fresh map. A parsed
					// map is a new dictionary with the default comparer and reaches the table only
					// on the next write.
					string json = obj.ToString();
					if (!string.IsNullOrEmpty(json))
					{
						try
						{
							m_seenTraits = JsonConvert.DeserializeObject<Dictionary<PlayerClassStats.Traits, bool>>(json);
						}
						catch (JsonReaderException ex)
						{
							Debug.LogError(string.Format("SeenInSafeHouse JsonReaderException - message = {0}, json = {1}", ex.Message, json));
							m_seenTraits = null;
						}
						catch (System.Exception)
						{
							m_seenTraits = null;
						}
					}
				}
			}

			// Items follow the same steps as traits.
			obj = m_profileTable.GetProfileValue(ProfileKeys.ItemSeenInSafeHouse);
			if (obj != null)
			{
				m_seenItems = obj as Dictionary<ItemKing.Item, bool>;
				if (m_seenItems == null)
				{
					string json = obj.ToString();
					if (!string.IsNullOrEmpty(json))
					{
						try
						{
							m_seenItems = JsonConvert.DeserializeObject<Dictionary<ItemKing.Item, bool>>(json);
						}
						catch (JsonReaderException ex)
						{
							Debug.LogError(string.Format("SeenInSafeHouse JsonReaderException - message = {0}, json = {1}", ex.Message, json));
							m_seenItems = null;
						}
						catch (System.Exception)
						{
							m_seenItems = null;
						}
					}
				}
			}

			// Missions follow the same steps, with string keys.
			obj = m_profileTable.GetProfileValue(ProfileKeys.MissionSeenInSafeHouse);
			if (obj != null)
			{
				m_seenMissions = obj as Dictionary<string, bool>;
				if (m_seenMissions == null)
				{
					string json = obj.ToString();
					if (!string.IsNullOrEmpty(json))
					{
						try
						{
							m_seenMissions = JsonConvert.DeserializeObject<Dictionary<string, bool>>(json);
						}
						catch (JsonReaderException ex)
						{
							Debug.LogError(string.Format("SeenInSafeHouse JsonReaderException - message = {0}, json = {1}", ex.Message, json));
							m_seenMissions = null;
						}
						catch (System.Exception)
						{
							m_seenMissions = null;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns false when the map is null or the trait has no entry.
	/// </summary>
	public bool this[PlayerClassStats.Traits trait]
	{
		get
		{
			bool result = false;
			if (m_seenTraits != null)
			{
				m_seenTraits.TryGetValue(trait, out result);
			}
			return result;
		}

		// Writes only when the entry is new or its value differs. The forced dirty mark is needed
		// because the map passed back is usually the instance already stored, which
		// SetProfileValue would treat as unchanged.
		set
		{
			if (m_profileTable != null)
			{
				if (m_seenTraits == null)
				{
					// A map created here uses the traits comparer, unlike one parsed from JSON.
					m_seenTraits = new Dictionary<PlayerClassStats.Traits, bool>(PlayerClassStats.TraitsEqualityComparer.Default);
				}
				if (m_seenTraits != null)
				{
					bool oldValue;
					if(m_seenTraits.TryGetValue(trait, out oldValue))
					{
						if (oldValue != value)
						{
							m_seenTraits[trait] = value;
							m_profileTable.SetProfileValue(ProfileKeys.TraitSeenInSafeHouse, m_seenTraits, true);				
						}
					}
					else
					{
						m_seenTraits.Add(trait, value);
						m_profileTable.SetProfileValue(ProfileKeys.TraitSeenInSafeHouse, m_seenTraits, true);				
					}
				}
			}
		}
	}

	/// <summary>
	/// Same rules as the trait indexer, keyed by item with the item comparer.
	/// </summary>
	public bool this[ItemKing.Item item]
	{
		get
		{
			bool result = false;
			if (m_seenItems != null)
			{
				m_seenItems.TryGetValue(item, out result);
			}
			return result;
		}
		
		set
		{
			if (m_profileTable != null)
			{
				if (m_seenItems == null)
				{
					m_seenItems = new Dictionary<ItemKing.Item, bool>(ItemKing.ItemEqualityComparer.Default);
				}
				if (m_seenItems != null)
				{
					bool oldValue;
					if(m_seenItems.TryGetValue(item, out oldValue))
					{
						if (oldValue != value)
						{
							m_seenItems[item] = value;
							m_profileTable.SetProfileValue(ProfileKeys.ItemSeenInSafeHouse, m_seenItems, true);	
						}
					}
					else
					{
						m_seenItems.Add(item, value);
						m_profileTable.SetProfileValue(ProfileKeys.ItemSeenInSafeHouse, m_seenItems, true);	
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Same rules as the trait indexer, keyed by mission name compared ordinally.
	/// </summary>
	public bool this[string mission]
	{
		get
		{
			bool result = false;
			if (m_seenMissions != null)
			{
				m_seenMissions.TryGetValue(mission, out result);
			}
			return result;
		}
		
		set
		{
			if (m_profileTable != null)
			{
				if (m_seenMissions == null)
				{
					m_seenMissions = new Dictionary<string, bool>(System.StringComparer.Ordinal);
				}
				if (m_seenMissions != null)
				{
					bool oldValue;
					if(m_seenMissions.TryGetValue(mission, out oldValue))
					{
						if (oldValue != value)
						{
							m_seenMissions[mission] = value;
							m_profileTable.SetProfileValue(ProfileKeys.MissionSeenInSafeHouse, m_seenMissions, true);	
						}
					}
					else
					{
						m_seenMissions.Add(mission, value);
						m_profileTable.SetProfileValue(ProfileKeys.MissionSeenInSafeHouse, m_seenMissions, true);	
					}
				}
			}
		}
	}
}
