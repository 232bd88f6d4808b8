using UnityEngine;

public class CharacterSpawn : GameobjectSpawner 
{
    protected int model_To_Load;
    protected string modelPath;
    public CharacterModel characterModel;
    public PatrolOptions patrolOptions;
    public DispositionOptions dispositionOptions;
    [EnumFlag("Traits")]
    public AITraits.Traits m_Traits;

    protected override void Awake()
    {
        base.Awake();
        if (characterModel.characterModelType == CharacterModel.CharacterType.OverrideCharacter && characterModel.m_OverrideCharacter == null)
        {
            Debug.LogError("Spawner set as specific character without a model sepcified: " + this.ToString(), this);
        }

        if (patrolOptions.onPatrol)
        {
            if (patrolOptions.pathObj == null || (patrolOptions.pathObj.GetComponent<NodeManager>() == null && patrolOptions.pathObj.GetComponent<NodeCollection>() == null))
            {
                Debug.LogError("Spawner set to OnPatrol without a valid path for the patrol.", this);
            }
        }

        if (dispositionOptions.m_disposition == DispositionOptions.Disposition.Guard && dispositionOptions.m_guardPoint == null)
        {
            // Peeps we're responsible for might fix this in construction.
            if (dispositionOptions.m_peopleResponsibleFor == null || dispositionOptions.m_peopleResponsibleFor.Length == 0)
            {
                Debug.LogError("Spawner set to Guard disposition without a valid guard point.", this);
            }
        }
    }

    protected virtual void OnValidate()
    {
        if (dispositionOptions != null)
        {
            // Migrate old serialized nodePath values.
            if (dispositionOptions.MigrateLegacyValues(patrolOptions))
            {
#if UNITY_EDITOR
                EditorHelper.SetDirty(this);
#endif
            }
        }
    }

    protected virtual void SetupCharacter(string modelPath, GameObject shellGO, int sceneViewID, int spawnNum)
    {
        Transform spawnT = GetSpawnTransform();
        Vector3 wantedPos = spawnT.position;
        RaycastHit hit = new RaycastHit();
        if ((Physics.Raycast(new Vector3(spawnT.position.x, spawnT.position.y + 0.5f, spawnT.position.z), Vector3.down, out hit, 50, -5, QueryTriggerInteraction.Ignore)))
        {
            wantedPos = new Vector3(wantedPos.x, hit.point.y, wantedPos.z);
        }
                        
        DeterministicUpdateObjectData.SetNextName("AI" + spawnNum);
        GameObject spawnedShell = NetHelpers.Instantiate(sceneViewID, shellGO, wantedPos, spawnT.rotation);
        DeterministicUpdateObjectData.ValidateNameUsed();

        MovingEntity me = MovingEntity.GetMovingEntity(spawnedShell, false);
        
        if (characterModel.characterModelType == CharacterModel.CharacterType.LevelCharacter)
        {
            me.InitialModel = modelPath + model_To_Load;
        }
        else if (characterModel.m_OverrideCharacter != null)
        {
            me.InitialModel = characterModel.m_OverrideCharacter.name;
        }
        else
        {
            me.InitialModel = modelPath + 0;
        }




        ObjectSpawned = spawnedShell;

        BehaviourStack bs = spawnedShell.GetComponent<BehaviourStack>();
        if (bs != null)
        {
            DispositionBehaviour db = ScriptableObject.CreateInstance<DispositionBehaviour>();
            db.Init(dispositionOptions, patrolOptions);
            bs.AddToStackWithoutPreservation(db);
        }

        AITraits traits = spawnedShell.GetComponent<AITraits>();
        if (traits != null)
        {
            traits.AddTrait(m_Traits);
        }

        //Add responsibilities!
        AI ai = me as AI;
        if (ai != null)
        {
            foreach (Item i in dispositionOptions.m_itemsResponsibleFor)
            {
                if (i != null)
                {
                    ai.AddResponsibility(new AIItemResponsibility(ai, i, dispositionOptions.m_responsibilitiesPreventMapSearches));
                }
                else
                {
                    Debug.LogError("CharacterSpawner has null item responsibility.", this);
                }
            }
            foreach (ProxyItem pi in dispositionOptions.m_collectablesResponsibleFor)
            {
                if (pi != null)
                {
                    ai.AddSpawnerResponsibility(pi, dispositionOptions.m_responsibilitiesPreventMapSearches);
                }
                else
                {
                    Debug.LogError("CharacterSpawner has null collectable proxy responsibility.", this);
                }
            }
            foreach (CharacterSpawn cs in dispositionOptions.m_peopleResponsibleFor)
            {
                if (cs != null)
                {
                    ai.AddSpawnerResponsibility(cs, dispositionOptions.m_responsibilitiesPreventMapSearches);
                }
                else
                {
                    Debug.LogError("CharacterSpawner has null character spawn responsibility.", this);
                }
            }
        }

        current_Instance = spawnedShell;
    }

    protected virtual Transform GetSpawnTransform()
    {
        return transform;
    }
}
