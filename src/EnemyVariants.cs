/*
 * Defines a fixed enemy variant table as attributes on an enum and answers lookups against it.
 * Each EnemyVariantsKing value carries a VariantInfo with class, material and variant numbers,
 * weapons, health, cover use, combat range and stun multiplier. Each EnemyCombatRange value
 * carries a CombatRangeInfo with a preferred attack distance band. Getters fetch the boxed enum
 * from a contiguous cache by its integer and read the attribute through EnumHelpers; on any
 * exception they log it and return a fallback. The two PrePopulate methods walk every enum value
 * once, so those lookups are done before gameplay asks for them.
 */
using System;
using UnityEngine;

public class EnemyVariants : MonoBehaviour
{
	/// <summary>
	/// Values are indexed by their integer in EnemyVariantsKingCache. GetVariant returns the first
	/// entry matching a class and VariantNum, so a duplicate pair would hide the later entry.
	/// </summary>
	public enum EnemyVariantsKing
	{
		/// <summary>
		/// Arguments follow the constructor: class, MaterialNum, VariantNum, gun, grenade, health,
		/// cover, range, stun multiplier.
		/// </summary>
		[EnemyVariants.VariantInfo(ClassType.type.type1, 1, 1, ItemKing.Item.LoudPistol, ItemKing.Item.Empty, 100f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Medium, 1f)]
		Class1Variant1,
		[EnemyVariants.VariantInfo(ClassType.type.type1, 2, 2, ItemKing.Item.MachinePistol, ItemKing.Item.Empty, 100f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Short, 1f)]
		Class1Variant2,
		[EnemyVariants.VariantInfo(ClassType.type.type2, 3, 1, ItemKing.Item.MachinePistol, ItemKing.Item.Empty, 130f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Short, 1f)]
		Class2Variant1,
		[EnemyVariants.VariantInfo(ClassType.type.type2, 4, 2, ItemKing.Item.SawnoffShotgun, ItemKing.Item.Empty, 130f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Close, 1f)]
		Class2Variant2,
		[EnemyVariants.VariantInfo(ClassType.type.type3, 5, 1, ItemKing.Item.MP5, ItemKing.Item.HEGrenade, 150f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Medium, 1f)]
		Class3Variant1,
		[EnemyVariants.VariantInfo(ClassType.type.type3, 5, 2, ItemKing.Item.Revolver, ItemKing.Item.Empty, 150f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Medium, 1f)]
		Class3Variant2,
		[EnemyVariants.VariantInfo(ClassType.type.type4, 1, 1, ItemKing.Item.AssaultRifle, ItemKing.Item.HEGrenade, 220f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Long, 0.8f)]
		Class4Variant1,
		[EnemyVariants.VariantInfo(ClassType.type.type4, 2, 2, ItemKing.Item.Bossburg120Shotgun, ItemKing.Item.Empty, 220f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Close, 0.8f)]
		Class4Variant2,
		[EnemyVariants.VariantInfo(ClassType.type.type5, 3, 1, ItemKing.Item.AssaultRifle, ItemKing.Item.HEGrenade, 400f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Long, 0.65f)]
		Class5Variant1,
		[EnemyVariants.VariantInfo(ClassType.type.type5, 3, 2, ItemKing.Item.CombatRifle, ItemKing.Item.HEGrenade, 400f, true, EnemyVariants.VariantInfo.EnemyCombatRange.Long, 0.65f)]
		Class5Variant2
	}

	/// <summary>
	/// Attribute read back by the getters below; it only stores what the enum entries pass in.
	/// </summary>
	public class VariantInfo : Attribute
	{
		public ClassType.type classType { get; set; }

		public int VariantNum { get; set; }

		public int MaterialNum { get; set; }

		public ItemKing.Item Gun { get; set; }

		public ItemKing.Item Grenade { get; set; }

		public float Health { get; set; }

		public bool UseCover { get; set; }

		public EnemyVariants.VariantInfo.EnemyCombatRange enemyCombatRange { get; set; }

		public float StunTimeMultiplier { get; set; }

		public VariantInfo(ClassType.type enemyclassType, int materialNum, int variantNum, ItemKing.Item gun, ItemKing.Item grenade, float health, bool useCover, EnemyVariants.VariantInfo.EnemyCombatRange enemyCombatRange, float stunMultiplier)
		{
			classType = enemyclassType;
			VariantNum = variantNum;
			MaterialNum = materialNum;
			Gun = gun;
			Grenade = grenade;
			Health = health;
			UseCover = useCover;
			this.enemyCombatRange = enemyCombatRange;
			StunTimeMultiplier = stunMultiplier;
		}

		/// <summary>
		/// True when classType is any of the five listed ClassType values, false for any other
		/// value of that enum.
		/// </summary>
		public bool GetClasses()
		{
			return classType == ClassType.type.type1 || classType == ClassType.type.type2 || classType == ClassType.type.type3 || classType == ClassType.type.type4 || classType == ClassType.type.type5;
		}

		/// <summary>
		/// Each range's distance band is attached as a CombatRangeInfo, e.g. Medium prefers 4 to
		/// 9.5.
		/// </summary>
		public enum EnemyCombatRange
		{
			[EnemyVariants.CombatRangeInfo(1.5f, 5f)]
			Close,
			[EnemyVariants.CombatRangeInfo(3f, 7f)]
			Short,
			[EnemyVariants.CombatRangeInfo(4f, 9.5f)]
			Medium,
			[EnemyVariants.CombatRangeInfo(8f, 11.5f)]
			Long
		}
	}

	/// <summary>
	/// Attribute holding a preferred attack distance band, minimum first.
	/// </summary>
	public class CombatRangeInfo : Attribute
	{
		public float m_preferredAttackRangeMin { get; set; }

		public float m_preferredAttackRangeMax { get; set; }

		public CombatRangeInfo(float preferredAttackRangeMin, float preferredAttackRangeMax)
		{
			m_preferredAttackRangeMin = preferredAttackRangeMin;
			m_preferredAttackRangeMax = preferredAttackRangeMax;
		}

		/// <summary>
		/// Looks the range up in EnemyCombatRangeCache by its integer and returns the band's
		/// minimum, e.g. Long gives 8. Any failure is logged and gives 0.
		/// </summary>
		public static float GetPreferredAttackRangeMin(EnemyVariants.VariantInfo.EnemyCombatRange range)
		{
			float result;
			try
			{
				Enum value = EnemyVariants.EnemyCombatRangeCache.Get((int)range);
				result = EnumHelpers.GetAttribute<EnemyVariants.CombatRangeInfo>(ref value).m_preferredAttackRangeMin;
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				result = 0f;
			}
			return result;
		}

		/// <summary>
		/// Same path as the minimum but returns the upper bound, e.g. Close gives 5. Failures log
		/// and give 0.
		/// </summary>
		public static float GetPreferredAttackRangeMax(EnemyVariants.VariantInfo.EnemyCombatRange range)
		{
			float result;
			try
			{
				Enum value = EnemyVariants.EnemyCombatRangeCache.Get((int)range);
				result = EnumHelpers.GetAttribute<EnemyVariants.CombatRangeInfo>(ref value).m_preferredAttackRangeMax;
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				result = 0f;
			}
			return result;
		}
	}

	/// <summary>
	/// Boxed enum values indexed by integer, shared by every variant lookup in this class. Get(i)
	/// is passed the enum's own value.
	/// </summary>
	public static EnumCacheContiguous<EnemyVariants.EnemyVariantsKing> EnemyVariantsKingCache = new EnumCacheContiguous<EnemyVariants.EnemyVariantsKing>();

	public static EnumCacheContiguous<EnemyVariants.VariantInfo.EnemyCombatRange> EnemyCombatRangeCache = new EnumCacheContiguous<EnemyVariants.VariantInfo.EnemyCombatRange>();

	/// <summary>
	/// Reads every VariantInfo property once for each variant index from 0 to count - 1. The locals
	/// are overwritten and nothing is returned; the effect is the cache and attribute lookups the
	/// loop performs.
	/// </summary>
	public static void PrePopulateEnemyVariantsKingCache()
	{
		// Counting values this way matches the cache's indexing only while the enum stays
		// contiguous from 0.
		int count = Enum.GetValues(typeof(EnemyVariants.EnemyVariantsKing)).Length;
		for (int i = 0; i < count; i++)
		{
			Enum variant = EnemyVariantsKingCache.Get(i);
			ClassType.type classType = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).classType;
			int number = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).VariantNum;
			number = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).MaterialNum;
			ItemKing.Item item = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).Gun;
			item = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).Grenade;
			float value = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).Health;
			bool useCover = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).UseCover;
			EnemyVariants.VariantInfo.EnemyCombatRange range = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).enemyCombatRange;
			value = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref variant).StunTimeMultiplier;
		}
	}

	/// <summary>
	/// Does the same walk for the four combat ranges, reading both bounds of each.
	/// </summary>
	public static void PrePopulateEnemyCombatRangeCache()
	{
		int count = Enum.GetValues(typeof(EnemyVariants.VariantInfo.EnemyCombatRange)).Length;
		for (int i = 0; i < count; i++)
		{
			Enum range = EnemyCombatRangeCache.Get(i);
			float value = EnumHelpers.GetAttribute<EnemyVariants.CombatRangeInfo>(ref range).m_preferredAttackRangeMin;
			value = EnumHelpers.GetAttribute<EnemyVariants.CombatRangeInfo>(ref range).m_preferredAttackRangeMax;
		}
	}

	/// <summary>
	/// Filled on first use of cachedEnemyVariantsKingEnum and then reused, so GetVariant does not
	/// call Enum.GetValues each time.
	/// </summary>
	private static EnemyVariants.EnemyVariantsKing[] m_cachedEnemyVariantsKingEnum = null;

	private static EnemyVariants.EnemyVariantsKing[] cachedEnemyVariantsKingEnum
	{
		get
		{
			if (m_cachedEnemyVariantsKingEnum == null)
			{
				m_cachedEnemyVariantsKingEnum = (EnemyVariants.EnemyVariantsKing[])Enum.GetValues(typeof(EnemyVariants.EnemyVariantsKing));
			}
			return m_cachedEnemyVariantsKingEnum;
		}
	}

	/// <summary>
	/// variantNum is zero-based while VariantInfo.VariantNum starts at 1, hence the + 1:
	/// GetVariant(type3, 1) matches VariantNum 2 and returns Class3Variant2. Entries are tried in
	/// declaration order and the first match wins. With no match it logs an error and falls back to
	/// Class1Variant1.
	/// </summary>
	public static EnemyVariants.EnemyVariantsKing GetVariant(ClassType.type classtype, int variantNum)
	{
		foreach (EnemyVariants.EnemyVariantsKing variant in cachedEnemyVariantsKingEnum)
		{
			Enum value = EnemyVariantsKingCache.Get((int)variant);
			EnemyVariants.VariantInfo info = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value);
			if (info.classType == classtype && info.VariantNum == variantNum + 1)
			{
				return variant;
			}
		}
		Debug.LogError("Spawner doesnt have a variant of this type, spawning a default guard class 1");
		return EnemyVariants.EnemyVariantsKing.Class1Variant1;
	}

	/// <summary>
	/// Reads the variant's class; a failed lookup is logged and reported as type1.
	/// </summary>
	public static ClassType.type GetVariantClassType(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		ClassType.type result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).classType;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = ClassType.type.type1;
		}
		return result;
	}

	/// <summary>
	/// Returns VariantNum as declared, starting at 1, so it is one more than the index GetVariant
	/// takes. Failures give 0.
	/// </summary>
	public static int GetVariantNumber(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		int result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).VariantNum;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Converts the MaterialNum that starts at 1 to a zero-based number: Class3Variant1 declares 5
	/// and this returns 4. A failed lookup leaves result at 0, so the caller gets -1.
	/// </summary>
	public static int GetMaterialNumber(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		int result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).MaterialNum;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = 0;
		}
		return result - 1;
	}

	/// <summary>
	/// Returns the primary weapon. Failures give ItemKing.Item.Empty, the same value entries use
	/// for no item.
	/// </summary>
	public static ItemKing.Item GetVariantGun(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		ItemKing.Item result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).Gun;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = ItemKing.Item.Empty;
		}
		return result;
	}

	/// <summary>
	/// Empty stands for no grenade, both for entries that declare it and for a failed lookup.
	/// </summary>
	public static ItemKing.Item GetVariantGrenade(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		ItemKing.Item result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).Grenade;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = ItemKing.Item.Empty;
		}
		return result;
	}

	/// <summary>
	/// Returns the declared health, e.g. 400 for both Class5 entries. Failures give 0.
	/// </summary>
	public static float GetVariantHealth(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		float result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).Health;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = 0f;
		}
		return result;
	}

	/// <summary>
	/// Every entry declares true; false appears only when the lookup throws.
	/// </summary>
	public static bool GetVariantUseCover(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		bool result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).UseCover;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Shared first step of GetAttackRangeMin and GetAttackRangeMax. A failed lookup falls back to
	/// Close.
	/// </summary>
	private static EnemyVariants.VariantInfo.EnemyCombatRange GetAttackRange(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		EnemyVariants.VariantInfo.EnemyCombatRange result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).enemyCombatRange;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = EnemyVariants.VariantInfo.EnemyCombatRange.Close;
		}
		return result;
	}

	/// <summary>
	/// Chains two lookups, variant to range and then range to band. Class4Variant1 is Long and
	/// gives 8; if the first lookup fails, the Close fallback gives 1.5.
	/// </summary>
	public static float GetAttackRangeMin(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		return EnemyVariants.CombatRangeInfo.GetPreferredAttackRangeMin(GetAttackRange(enemyVariant));
	}

	/// <summary>
	/// Upper bound of the same band, e.g. Class2Variant2 is Close and gives 5.
	/// </summary>
	public static float GetAttackRangeMax(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		return EnemyVariants.CombatRangeInfo.GetPreferredAttackRangeMax(GetAttackRange(enemyVariant));
	}

	/// <summary>
	/// Returns the declared stun multiplier: 1 for Class1 to Class3 entries, 0.8 for Class4 and
	/// 0.65 for Class5. Failures give 0.
	/// </summary>
	public static float GetVariantStunTimeMultiplier(EnemyVariants.EnemyVariantsKing enemyVariant)
	{
		float result;
		try
		{
			Enum value = EnemyVariantsKingCache.Get((int)enemyVariant);
			result = EnumHelpers.GetAttribute<EnemyVariants.VariantInfo>(ref value).StunTimeMultiplier;
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			result = 0f;
		}
		return result;
	}
}
