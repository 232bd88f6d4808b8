/*
 * Holds an AI's traits as a bit-flag set that can be added to, removed from, queried, and filled
 * from per-class trait lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class AITraits : MonoBehaviour
{
	/// <summary>
	/// Every instance starts with the Null bit set, and FixesLights goes into the common list that
	/// AddClassTraits applies for any class.
	/// </summary>
	public AITraits()
	{
		AddTrait( Traits.Null );
		m_commonClassTraits.Add(Traits.FixesLights);
	}

	[System.Flags,]
	public enum Traits
	{
		/// <summary>
		/// Each value is a separate bit, so values combine with bitwise OR; Null is bit 0, not
		/// zero.
		/// </summary>
		Null			= (1 << 0),
		FixesLights		= (1 << 1),
		ServerAdmin		= (1 << 2),
        Mechanic        = (1 << 3)
	}

	private static Traits[] m_cachedTraitsEnum = null;
	public static Traits[] cachedTraitsEnum
	{
		get
		{
			if (m_cachedTraitsEnum == null)
			{
				// Cached because Enum.GetValues builds a new array on each call.
				m_cachedTraitsEnum = (Traits[])System.Enum.GetValues(typeof(Traits));
			}
			return m_cachedTraitsEnum;
		}
	}

	[EnumFlag("Traits (DEBUG)")]
	public Traits m_Traits;

	private List<Traits> m_commonClassTraits = new List<Traits>();
	private List<Traits> m_class1Traits = new List<Traits>();
	private List<Traits> m_class2Traits = new List<Traits>();
	private List<Traits> m_class3Traits = new List<Traits>();
	private List<Traits> m_class4Traits = new List<Traits>();

	public void AddTrait( Traits traitToAdd )
	{
		m_Traits |= traitToAdd;
	}

	public void RemoveTrait( Traits traitToRemove )
	{
		m_Traits &= ~traitToRemove;
	}

	public bool HasTrait( Traits trait )
	{
		// Requires every bit of the argument. With FixesLights|Mechanic asked and only FixesLights
		// set, the masked value is FixesLights, so the result is false.
		return ( m_Traits & trait ) == trait;
	}

	/// <summary>
	/// Applies the common traits plus the list for the matching class; an unmatched class adds only
	/// the common ones.
	/// </summary>
	public void AddClassTraits( ClassType.type classType )
	{
		// Populate a list with classtype-specific traits
		List<Traits> traitsList = m_commonClassTraits;
		if (classType == ClassType.type.type1)
		{
			traitsList.AddRange(m_class1Traits);
		}
		else if (classType == ClassType.type.type2)
		{
			traitsList.AddRange(m_class2Traits);
		}
		else if (classType == ClassType.type.type3)
		{
			traitsList.AddRange(m_class3Traits);
		}
		else if (classType == ClassType.type.type4)
		{
			traitsList.AddRange(m_class4Traits);
		}
		// Add them
		foreach (Traits classTrait in traitsList)
		{
			AddTrait(classTrait);
		}
	}
}
