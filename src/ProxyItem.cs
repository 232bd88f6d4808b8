/*
 * Stands in a level for an item that is spawned over the network once the level reaches its
 * proxy-spawning load state. Each proxy adds itself to a shared static queue at that state, and
 * ServiceSpawnQueue drains the queue one proxy per call. Spawning is started only on the master
 * client or offline, and goes out as an RPC so each peer instantiates and configures the item
 * under the same scene view ID and name. Afterwards the proxy follows the item's position,
 * rotation and layer, and passes its own enable state on to it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[RequireComponent(typeof(NetView))]
[RequireComponent(typeof(DebugDrawProxyItem))]
[RequireComponent(typeof(GuidComponent))]
public class ProxyItem : GenericDeterministicUpdateObject, ILevelState, IRandContainer
{
    /// <summary>
    /// Cast to Keys.KeyClassType by numeric value, so a member here means the key class with the
    /// same number.
    /// </summary>
    public enum ItemClassType
    {
        none  = 0,
        type1 = 1,
        type2 = 2,
        type3 = 3,
    }

    public delegate void ProxyItemSpawnedDelegate(ProxyItem proxyItem);

    private const int allowedToSpawnPerFrame = 1;
    /// <summary>
    /// Shared by every proxy. It is filled in LevelLoadStateChanged and emptied from its end, so
    /// the last proxy added spawns first.
    /// </summary>
    private static List<ProxyItem> m_spawnQueue = new List<ProxyItem>();
    private ProxyItemSpawnedDelegate m_proxyItemSpawnedCallbacks;
    public GameObject m_PrefabToSpawn;
    public bool m_StartDisabled;
    public Texture m_OnScreenIndicatorTexture;
    public Texture m_OffScreenIndicatorTexture;
    public bool m_indicatorVisibilityOff;
    public ItemClassType m_ItemClassType = ItemClassType.none;
    public CollectableItem.PickupGroups m_pickupGroup;

    /// <summary>
    /// Numbers spawned items in spawn order across all proxies until ResetSpawnCount.
    /// ServiceSpawnQueue declares a local of the same name, which hides this field there.
    /// </summary>
    private static int count;
    private Rand    m_random;

    public ItemRelocator m_relocator = new ItemRelocator();
    public string m_spawnedObjectName = string.Empty;

    /// <summary>
    /// Creates this proxy's Rand once, initialised from this object; later calls keep the existing
    /// one.
    /// </summary>
    void IRandContainer.InitialiseRand()
    {
        if (m_random == null)
        {
            m_random = new Rand();
            m_random.Init(this);
        }
    }

    void IRandContainer.DestroyRand()
    {
        if (m_random != null)
        {
            m_random.Dispose();
            m_random = null;
        }
    }

    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.SpawningProxyItems)
            m_spawnQueue.Add(this);
    }

    /// <summary>
    /// Only DoUpdate returns true, so DUOUpdate runs and the fixed and late updates are skipped.
    /// </summary>
    public override bool DoFixedUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoLateUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }


    public Item m_FinalSpawnedItem  { get; private set; }

    public CollectableItem m_FinalSpawnedCollectable { get; private set; }


    public void AddProxyItemSpawnedDelegate([NotNull] ProxyItemSpawnedDelegate proxyItemSpawnedDelegate)
    {
        m_proxyItemSpawnedCallbacks += proxyItemSpawnedDelegate;
    }

    public void RemoveProxyItemSpawnedDelegate([NotNull] ProxyItemSpawnedDelegate proxyItemSpawnedDelegate)
    {
        m_proxyItemSpawnedCallbacks -= proxyItemSpawnedDelegate;
    }

    protected override void Start()
    {
        base.Start();

        if (GetComponent<DebugDrawProxyItem>() == null)
        {
            Debug.LogWarning("This proxy item does not have the *DebugDrawProxyItem* script", gameObject);
        }
    }

    /// <summary>
    /// Reactivates the spawned item and its collider, undoing OnDisable.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if (m_FinalSpawnedItem != null)
        {
            m_FinalSpawnedItem.gameObject.SetActive(true);
            m_FinalSpawnedItem.SetColliderState(true);
        }
    }

    protected override void OnDisable()
    {
        if (m_FinalSpawnedItem != null)
        {
            m_FinalSpawnedItem.gameObject.SetActive(false);
            m_FinalSpawnedItem.SetColliderState(false);
        }

        base.OnDisable();
    }

    /// <summary>
    /// Follows the spawned item each update, so the proxy's layer and transform show where the item
    /// really is, including after relocation.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();
        if (m_FinalSpawnedItem != null)
        {
            gameObject.layer = m_FinalSpawnedItem.gameObject.layer;
            transform.position = m_FinalSpawnedItem.transform.position;
            transform.rotation = m_FinalSpawnedItem.transform.rotation;
        }
    }

    /// <summary>
    /// Spawns at most allowedToSpawnPerFrame proxies per call. With three queued, the first call
    /// spawns the last one added and reports queueEmpty false, and the third call reports true. An
    /// empty queue reports true at once.
    /// </summary>
    public static void ServiceSpawnQueue(out bool queueEmpty)
    {
        int count = m_spawnQueue.Count;
        if (count > 0)
        {
            for (int allowed = allowedToSpawnPerFrame; allowed > 0 && count > 0; allowed--)
            {
                count--;
                m_spawnQueue[count].Spawn();
                m_spawnQueue.RemoveAt(count);
            }
        }

        queueEmpty = (count == 0);
    }

    /// <summary>
    /// Only the master client or an offline game sends the instantiate RPC. This keeps one shared
    /// scene view ID and counter value for all peers. A missing prefab is logged once per object
    /// and nothing spawns.
    /// </summary>
    private void Spawn()
    {
        if (m_PrefabToSpawn != null)
        {
            if (NetManager.offlineMode || NetManager.isMasterClient)
            {
                NetView netView = GetComponent<NetView>();
                if (netView != null)
                {
                    netView.RPC("RPC_ProxyItemInstantiate", NetTargets.All, (short)NetManager.AllocateSceneViewID(), count++);
                }
                else
                {
                    Debug.LogErrorFormat(this, "NetView component missing from ProxyItem {0}", gameObject.name);
                }
            }
        }
        else
        {
            DebugHelpers.LogErrorFormatOnceOnly(gameObject, "ProxyItem.Spawn - m_PrefabToSpawn is null on \"{0}\"", gameObject.GetPath());
        }
    }

    [PunRPC]
    public void RPC_ProxyItemInstantiate(short sceneViewID, int collectableCount)
    {
        if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.Spawner))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogGroup.Spawner, "ProxyItem.RPC_ProxyItemInstantiate {0}: sceneViewID={1} collectableCount={2}", gameObject.name, sceneViewID, collectableCount);
        }

        // With m_spawnedObjectName empty and collectableCount 3, the object is named Collectable3.
        // The name is set right before the instantiate that takes it and checked right after.
        DeterministicUpdateObjectData.SetNextName(m_spawnedObjectName != string.Empty ? m_spawnedObjectName : ("Collectable" + collectableCount));
        GameObject spawnedObject = NetHelpers.Instantiate(sceneViewID, m_PrefabToSpawn, transform.position, Quaternion.identity);
        DeterministicUpdateObjectData.ValidateNameUsed();

        bool didFloorChange = false;

        spawnedObject.transform.rotation = transform.rotation;

        m_FinalSpawnedItem = spawnedObject.GetComponent<Item>();

        if(m_FinalSpawnedItem != null)
        {
            m_FinalSpawnedCollectable = m_FinalSpawnedItem as CollectableItem;
            if(m_FinalSpawnedCollectable != null)
            {
                m_FinalSpawnedCollectable.PickupGroup = m_pickupGroup;
                Token token = m_FinalSpawnedCollectable as Token;
                if (!token)
                {
                    m_FinalSpawnedCollectable.self_Destruct = false;
                }
            }

            var relocatingItem = m_FinalSpawnedItem as RelocatingItem;
            if (relocatingItem != null)
            {
                relocatingItem.m_relocator.m_alternativeLocations = m_relocator.m_alternativeLocations;
                relocatingItem.m_relocator.alwaysMoveToAlternative = m_relocator.alwaysMoveToAlternative;
                // Make sure any items spawned in the level are pre-set as "Consumable".
                relocatingItem.Consumable = true;

                // Seeds the item's BasicRand from this proxy's Rand before Relocate, so the
                // relocation draws from that seed.
                BasicRand pickupBasicRand = new BasicRand();
                pickupBasicRand.Init(m_random.Range(0, int.MaxValue));

                relocatingItem.SetBasicRand(pickupBasicRand);
                relocatingItem.Relocate();
                // An item that always moves to an alternative location keeps the floor relocation
                // gave it, and the proxy's layer is not applied below.
                didFloorChange = m_relocator.alwaysMoveToAlternative;
            }

            var keys = m_FinalSpawnedItem as Keys;
            if (keys != null)
            {
                keys.m_KeyClassType = (Keys.KeyClassType)m_ItemClassType;
            }

            var missionCollectable = m_FinalSpawnedItem as MissionCollectable;
            if(missionCollectable != null)
            {
                // OnScreenIndicator derives from OffScreenIndicator, so one search finds both
                // kinds. Each indicator takes the matching texture only when one is assigned, and
                // every indicator's visibility follows m_indicatorVisibilityOff.
                OffScreenIndicator[] indicators = m_FinalSpawnedItem.GetComponentsInChildren<OffScreenIndicator>();
                foreach(var item in indicators)
                {
                    if(item as OnScreenIndicator)
                    {
                        if(m_OnScreenIndicatorTexture != null)
                        {
                            item.m_texture = m_OnScreenIndicatorTexture;
                        }                    
                    }
                    else if(m_OffScreenIndicatorTexture != null)
                    {
                        item.m_texture = m_OffScreenIndicatorTexture;
                    }
                    item.ShowIndicator = !m_indicatorVisibilityOff;
                }
            }
        }

        // Otherwise puts the item on the proxy's floor, through its FloorFilter when it has one
        // and by a recursive layer change when it does not.
        if (!didFloorChange)
        {
            var floorFilter = spawnedObject.GetComponentInChildren<FloorFilter>();
            if (floorFilter)
            {
                floorFilter.SetFloor(MultiFloor.LayerToFloorNumber(gameObject.layer), FloorFilter.SetFloorReason.Relocate, true);
            }
            else
            {
                Helpers.ChangeLayersRecursively(spawnedObject.transform, gameObject.layer, spawnedObject.layer, true);
            }
        }

        if (m_StartDisabled)
        {
            spawnedObject.gameObject.SetActive(false);
        }

        // Callbacks run on each peer after the item is fully configured and receive this proxy.
        if (m_proxyItemSpawnedCallbacks != null)
        {
            m_proxyItemSpawnedCallbacks(this);
        }
    }

    public static void ResetSpawnCount()
    {
        count = 0;
    }

    /// <summary>
    /// The Rand has to exist before a spawn RPC arrives, because relocating items draw from it. The
    /// proxy's own renderer, if any, is hidden.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        (this as IRandContainer).InitialiseRand();

        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.enabled = false;
        }
    }

    protected override void OnDestroy()
    {
        (this as IRandContainer).DestroyRand();
        base.OnDestroy();
    }
}
