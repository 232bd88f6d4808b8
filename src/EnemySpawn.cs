/*
 * Spawns an enemy from a shared shell prefab and a model name found through the ModelInfo
 * attributes on EnemyModelKing. The class type in enemyOptions is matched with the static
 * EnemyModelTypes setting. After SetupCharacter creates the instance, its class variant, starting
 * gun and grenade, extra pickups and waypoint are set from enemyOptions. Only then does the
 * CharacterSpawn spawn step run.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class EnemySpawn : CharacterSpawn
{
	public EnemyOptions enemyOptions;

	private bool m_initialised;
	/// <summary>
	/// Static, so all enemy spawners share one loaded AIEnemy prefab.
	/// </summary>
	private static GameObject shellGO;

	public class ModelInfo : Attribute
	{
		public ModelInfo(ClassType.type enemyclassType, ModelType enemyModelType, string enemyCharacterName)
		{
			this.classType = enemyclassType;
			this.modelType = enemyModelType;
			this.characterModelName = enemyCharacterName;
		}

		public ClassType.type classType { get; set; }
		public ModelType modelType { get; set; }
		public string characterModelName { get; set; }
	}

	/// <summary>
	/// Each value's ModelInfo holds its class type, Police or Criminal group, and character model
	/// name. Lookups find the first value whose class type and group match.
	/// </summary>
	public enum EnemyModelKing
	{
		[ModelInfo(ClassType.type.type1, ModelType.Police, "SecurityGuard")]
		PoliceType1, //0
		[ModelInfo(ClassType.type.type2, ModelType.Police, "SecurityGuard")]
		PoliceType2, //1
		[ModelInfo(ClassType.type.type3, ModelType.Police, "SecurityGuard")]
		PoliceType3, //2
		[ModelInfo(ClassType.type.type4, ModelType.Police, "Swat")]
		PoliceType4, //3
		[ModelInfo(ClassType.type.type5, ModelType.Police, "HitSquad")]
		PoliceType5, //4

		[ModelInfo(ClassType.type.type1, ModelType.Criminal, "Gangster")]
		CriminalType1, //5
		[ModelInfo(ClassType.type.type2, ModelType.Criminal, "Gangster")]
		CriminalType2, //6,
		[ModelInfo(ClassType.type.type3, ModelType.Criminal, "Gangster")]
		CriminalType3, //7
		[ModelInfo(ClassType.type.type4, ModelType.Criminal, "Mercenary")]
		CriminalType4, //8
		[ModelInfo(ClassType.type.type5, ModelType.Criminal, "HitSquad")]
		CriminalType5, //9
	}
	
	public enum ModelType
	{
		Police,
		Criminal
	}

	public static EnumCacheContiguous<EnemyModelKing> EnemyModelKingCache = new EnumCacheContiguous<EnemyModelKing>();
	public static ModelType EnemyModelTypes = ModelType.Police;

	private static EnemyModelKing[] m_cachedEnemyModelKingEnum = null;

	/// <summary>
	/// Reads the ModelInfo fields of every enum index through EnemyModelKingCache, so each entry is
	/// requested once up front.
	/// </summary>
	public static void PrePopulateEnemyModelKingCache()
	{
		int count = Enum.GetValues(typeof(EnemyModelKing)).Length;
		for (int i = 0; i < count; i++)
		{
			Enum modelkingEnum = EnemyModelKingCache.Get(i);
			ClassType.type type = modelkingEnum.GetAttribute<ModelInfo>().classType;
			ModelType modelType = modelkingEnum.GetAttribute<ModelInfo>().modelType;
			string characterModelName = modelkingEnum.GetAttribute<ModelInfo>().characterModelName;
		}
	}

	private static EnemyModelKing[] cachedEnemyModelKingEnum
	{
		get
		{
			if (m_cachedEnemyModelKingEnum == null)
			{
				// Enum.GetValues allocates a new array on each call, so the result is built once
				// and reused.
				m_cachedEnemyModelKingEnum = ((EnemyModelKing[]) Enum.GetValues(typeof(EnemyModelKing)));
			}
			return m_cachedEnemyModelKingEnum;
		}
	}
	
	/// <summary>
	/// Returns the model name of the first matching entry. For example, type4 with Police gives
	/// "Swat". It returns null if nothing matches and an empty string if the lookup throws.
	/// </summary>
	private string GetModelPath(ClassType.type classtype, ModelType modelType)
	{
		string modelPath = null;
		try
		{
			foreach (EnemyModelKing modelKing in cachedEnemyModelKingEnum)
			{
				Enum modelKingEnum = EnemyModelKingCache.Get((int)modelKing);
				ModelInfo modelInfo = modelKingEnum.GetAttribute<ModelInfo>();
				if (modelInfo.classType == classtype && modelInfo.modelType == modelType)
				{
					modelPath = modelInfo.characterModelName;
					break;
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			modelPath = string.Empty;
		}

		return modelPath;
	}

    /// <summary>
    /// Runs once per spawner. modelPath is fixed by the enemy type at the first spawn, so later
    /// changes to enemyOptions.enemyType or EnemyModelTypes do not affect this spawner.
    /// </summary>
    private void Initialise()
	{
		if (m_initialised == false)
		{
			modelPath = GetModelPath((ClassType.type)enemyOptions.enemyType, EnemyModelTypes);
			
			if (shellGO == null)
			{
				shellGO = Resources.Load<GameObject>("Prefabs/AI/Enemies/AIEnemy");
			}

			m_initialised = true;
		}
	}

    protected override void OnValidate()
    {
        base.OnValidate();
		// Runs in the editor when values change, converting old enemy settings into
		// dispositionOptions.
		dispositionOptions.MigrateLegacyEnemyOrNPCValues(enemyOptions);
    }

    protected override void SpawnObjectWithSceneID(int sceneViewID, int spawnNum)
	{
		Initialise();
		
		this.model_To_Load = 0;

		SetupCharacter(modelPath, shellGO, sceneViewID, spawnNum);
		
		ClassType ct = current_Instance.GetComponent<ClassType>();
		AIInventory aiInventory = current_Instance.GetComponent<AIInventory>();

		if (ct != null)
		{
			EnemyVariants.EnemyVariantsKing variant = EnemyVariants.GetVariant((ClassType.type)enemyOptions.enemyType, (int)enemyOptions.m_VariantType);
			ct.m_VariantType = variant;
			ct.StartingType = EnemyVariants.GetVariantClassType(variant);
			
			// Slot 0 takes the variant's gun and slot 2 its grenade.
			aiInventory.StartingItems[0] = EnemyVariants.GetVariantGun(variant);
			aiInventory.StartingItems[2] = EnemyVariants.GetVariantGrenade(variant);

			aiInventory.ExtraPickupItems.AddRange(enemyOptions.ExtraPickupItems);
			// The list is emptied after copying, so only the first spawn from this spawner
			// receives the extra pickups.
			enemyOptions.ExtraPickupItems.Clear();
			
			// The waypoint is moved to the new enemy and made its child, so it travels with the
			// enemy.
			if (enemyOptions.m_wayPoint != null)
			{
				enemyOptions.m_wayPoint.transform.position = current_Instance.transform.position;
				enemyOptions.m_wayPoint.gameObject.transform.parent = current_Instance.transform;
			}
		}
		// Runs after the instance is configured, so the base spawn step sees the variant and
		// inventory already set.
		base.SpawnObjectWithSceneID(sceneViewID, spawnNum);
	}
}
