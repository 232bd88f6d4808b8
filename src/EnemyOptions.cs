/*
 * Serialized per-enemy spawn settings. ExtraPickupItems returns the list itself, so items callers
 * add stay in these options.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnemyOptions
{
	public EnemyOptions.EnemyType enemyType;

	public EnemyOptions.Variant m_VariantType;

	public Waypoint m_wayPoint;

	private List<Item> m_extraPickupItems = new List<Item>();

	public List<Item> ExtraPickupItems
	{
		get
		{
			return m_extraPickupItems;
		}
	}

	public enum EnemyType
	{
		Class1,
		Class2,
		Class3,
		Class4,
		Class5
	}

	public enum Variant
	{
		Variant1,
		Variant2
	}
}
