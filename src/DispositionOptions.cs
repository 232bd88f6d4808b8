/*
 * Holds an AI spawn's serialized behaviour mode and the items, collectables and people it is
 * responsible for, and upgrades older saved data. Each Migrate method compares its own version
 * field with currentVersion and rewrites m_disposition at most once per version. It returns true
 * only on the call that did the work, so callers can run it repeatedly. When both run, calling
 * MigrateLegacyValues first lets its Patrol result survive, because the second method leaves
 * Patrol alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DispositionOptions
{
	/// <summary>
	/// Compares dispositions by value and hashes each as its integer, e.g. Guard hashes to 6.
	/// </summary>
	public class DispositionEqualityComparer : IEqualityComparer<DispositionOptions.Disposition>
	{
		private static DispositionOptions.DispositionEqualityComparer defaultInstance;

		public DispositionEqualityComparer()
		{
		}

		public static DispositionOptions.DispositionEqualityComparer Default
		{
			get
			{
				// Created on first access and reused afterwards.
				if (defaultInstance == null)
				{
					defaultInstance = new DispositionOptions.DispositionEqualityComparer();
				}
				return defaultInstance;
			}
		}

		public bool Equals(DispositionOptions.Disposition x, DispositionOptions.Disposition y)
		{
			return x == y;
		}

		public int GetHashCode(DispositionOptions.Disposition obj)
		{
			return (int)obj;
		}
	}

	private const int currentVersion = 1;

	public enum Disposition
	{
		None,
		Still,
		Wander,
		Patrol,
		SearchLocalFirst,
		SearchMap,
		Guard,
		SearchMapSummonBackup,
		Mannequin,
		SearchAndDestroy,
		SearchMapThenGuard,
		ReinforcementGuard
	}

	public DispositionOptions.Disposition m_disposition;

	public Item[] m_itemsResponsibleFor = new Item[0];

	public ProxyItem[] m_collectablesResponsibleFor = new ProxyItem[0];

	public CharacterSpawn[] m_peopleResponsibleFor = new CharacterSpawn[0];

	public bool m_StartRunning;

	public GuardPoint m_guardPoint;

	public bool m_responsibilitiesPreventMapSearches;

	[HideInInspector]
	public int m_legacyVersion;

	[HideInInspector]
	public int m_legacyEnemyOrNPCVersion;

	public bool DoneMoveToBackupLocation { get; set; }

	internal bool MigrateLegacyValues(PatrolOptions patrolOptions)
	{
		bool migrated = false;
		if (m_legacyVersion != currentVersion)
		{
			migrated = true;
			m_legacyVersion = currentVersion;
			if (patrolOptions.onPatrol)
			{
				m_disposition = DispositionOptions.Disposition.Patrol;
			}
			else
			{
				m_disposition = DispositionOptions.Disposition.Still;
			}
		}
		return migrated;
	}

	internal bool MigrateLegacyEnemyOrNPCValues(EnemyOptions enemyOptions, NPCOptions npcOptions = null)
	{
		bool migrated = false;
		if (m_legacyEnemyOrNPCVersion != currentVersion)
		{
			migrated = true;
			m_legacyEnemyOrNPCVersion = currentVersion;
			// An existing Patrol is kept. Otherwise enemy options take precedence over NPC
			// options, and an enemy whose class is not type4 keeps its current disposition.
			if (m_disposition != DispositionOptions.Disposition.Patrol)
			{
				if (enemyOptions != null)
				{
					// Converted through int, so enemyType maps by position: Class1 is 0 and
					// becomes the ClassType.type value numbered 0.
					ClassType.type classType = (ClassType.type)(int)enemyOptions.enemyType;
					if (classType == ClassType.type.type4)
					{
						m_disposition = DispositionOptions.Disposition.SearchMap;
					}
				}
				else if (npcOptions != null)
				{
					m_disposition = DispositionOptions.Disposition.Wander;
				}
			}
		}
		return migrated;
	}
}
