/*
 * Culls a list of objects from a given camera while a player whose camera it is stands inside this
 * trigger. OnTriggerEnter records a state for each registered MovingEntity, including the player's
 * camera. SwitchLayer moves each listed object onto the NoRender layer through the base class's
 * InternalChangeLayers, storing its previous layer and swapped children per object. RestoreLayer
 * then puts back only the objects that were moved. A player's death, and disabling the volume,
 * both go through OnTriggerExit, so the dictionary of occupants and the health listeners stay
 * paired.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityStandardAssets.Cameras;

[RequireComponent(typeof(Collider))]
public class CullVolume : MultiFloorLayerChanger, IHealthListener
{
    /// <summary>
    /// Scene objects to hide. A null entry is warned about in Start and skipped in SwitchLayer.
    /// </summary>
    [Tests.SceneValidation.TestNullGameObjectReferences]
    public GameObject[] m_objectsToCull;

    private int m_numObjects;
    private int m_noRenderLayer;
    private int m_ignoreRaycastLayer;
    private UserManager m_userManager;
    /// <summary>
    /// One entry per m_objectsToCull slot, created in Start. It is only ever indexed below
    /// m_numObjects, so it may stay null when the list is empty.
    /// </summary>
    private PerObjectData[] m_perObjectData;

    private const int kMaxLayerSwaps = 10;
    /// <summary>
    /// Keyed by GameObject, so an object with several colliders gets only one entry.
    /// </summary>
    private Dictionary<GameObject, CullVolumeTriggerColliderState> m_collidersInTrigger = new Dictionary<GameObject, CullVolumeTriggerColliderState>();    
    
    void IHealthListener.HealthChanged(Health     health,
                                       float      oldHealth,
                                       float      newHealth,
                                       float      stunTime,
                                       DamageDealer     doneBy,
                                       DamageDealer.DamageType damageType,
                                       ItemKing.Item          itemType,
                                       Vector3    damagePoint)
    {
        // A dead player is treated as having left, so its culling stops and the listener is
        // removed.
        if (health.Dead())
        {
            CullVolumeTriggerColliderState state = null;

            if (!m_collidersInTrigger.TryGetValue(health.gameObject, out state))
            {
                Debug.LogError("HealthChanged for a collider we don't have trigger state for." + health.gameObject.name, health.gameObject);
                return;
            }

            if (state != null)
            {
                OnTriggerExit(state.m_collider);
            }
        }     
    }

    protected override void Awake()
    {
        base.Awake();
        Init(kMaxLayerSwaps);
    }

    public void Start()
    {
        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        // Unity calls OnEnable before Start, so m_ignoreRaycastLayer is already resolved when the
        // loop below checks it.
        m_numObjects = m_objectsToCull != null? m_objectsToCull.Length : 0;
        if (m_numObjects > 0)
        {
            m_perObjectData = new PerObjectData[m_numObjects];
            for (int i = 0; i < m_numObjects; i++)
            {
                m_perObjectData[i] = new PerObjectData();
            }

            foreach (GameObject obj in m_objectsToCull)
            {
                if (obj == null)
                {
                    Debug.LogWarning("Missing game object in m_objectsToCull list [click me]", obj);
                    continue;
                }
                if (obj.layer == m_ignoreRaycastLayer)
                {
                    Debug.LogWarning(string.Format("CullVolume.Start - \"{0}\" added to 'Objects To Cull' but it's layer is \"Ignore Raycast\".", obj.name), obj);
                }
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        m_noRenderLayer = LayerMask.NameToLayer("NoRender");
        m_ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // The colliders are copied first because OnTriggerExit removes dictionary entries, and
        // changing a Dictionary while enumerating it throws.
        List<Collider> collidersInTriggerCopy = new List<Collider>();
        foreach (var pair in m_collidersInTrigger)
        {
            collidersInTriggerCopy.Add(pair.Value.m_collider);
        }

        foreach (var collider in collidersInTriggerCopy)
        {
            OnTriggerExit(collider);
        }

        // Clears any entries that OnTriggerExit left in place, such as colliders no longer in the
        // registry.
        m_collidersInTrigger.Clear();
    }
    
    private void OnTriggerEnter(Collider collider)
    {
        if (!ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider)) { return; }

        if (m_collidersInTrigger.ContainsKey(collider.gameObject)) { return; }

        if (m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        CullVolumeTriggerColliderState state = new CullVolumeTriggerColliderState(collider, m_userManager);
        m_collidersInTrigger.Add(state.m_gameObject, state);

        // The listener is added under the same condition OnTriggerExit uses to remove it.
        if (state.m_playerControl != null && state.m_health != null)
        {
            state.m_health.AddHealthChangeListener(this);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (!ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider)) { return; }

        CullVolumeTriggerColliderState state = null;
        if (!m_collidersInTrigger.TryGetValue(collider.gameObject, out state))
        {
            Debug.LogError("OnTriggerExit for a collider we don't have trigger state for." + collider.name, this);
            return;
        }

        m_collidersInTrigger.Remove(collider.gameObject);

        if (state.m_playerControl != null && state.m_health != null)
        {
            state.m_health.RemoveHealthChangeListener(this);
        }
        
    }

    public override void SwitchLayer(Camera camera, CameraBase cameraBase)
    {
        //reset each time
        for (int i = 0; i < m_numObjects; i++)
        { 
            // m_previousLayer of -1 tells RestoreLayer to leave that object alone, so only objects
            // changed in this call are restored.
            m_perObjectData[i].m_previousLayer = -1;
        }

        if (m_numObjects > 0)
        {
            foreach (var pair in m_collidersInTrigger)
            {
                var state = pair.Value;
                if (state != null && state.PlayerCamera == camera)
                {
                    for (int i = 0; i < m_numObjects; i++)
                    {
                        var obj = m_objectsToCull[i];
                        if (obj != null)
                        {
                            var transform = obj.transform;
                            if (transform != null)
                            {
                                int layer = obj.layer;

                                // Objects already on NoRender keep -1, so restoring will not move
                                // them.
                                if (layer != m_noRenderLayer)
                                {
                                    m_perObjectData[i].m_previousLayer = layer;
                                    InternalChangeLayers(transform, m_noRenderLayer, layer, m_perObjectData[i].m_layerSwaps, kMaxLayerSwaps, ref m_perObjectData[i].m_numLayerSwaps, true);
                                }
                            }
                        }
                    }
                    // Stops after the first occupant using this camera, so objects are swapped
                    // only once even when several occupants share it.
                    break;
                }
            }
        }
    }

    public override void RestoreLayer()
    {
        for (int i = 0; i < m_numObjects; i++)
        {
            PerObjectData perObjData = m_perObjectData[i];
            int layer = perObjData.m_previousLayer;
            if (layer != -1)
            {
                InternalChangeLayersBack(layer, perObjData.m_layerSwaps, perObjData.m_numLayerSwaps);
            }
        }
    }

    private class CullVolumeTriggerColliderState : TriggerCollider.TriggerColliderState
    {
        public CullVolumeTriggerColliderState(Collider collider, UserManager userManager)
            : base(collider, userManager, false)
        {
            if (m_playerControl != null)
            {
                UserManager.Player player = userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, collider.gameObject);
                if (player != null)
                {
                    this.PlayerCamera = player.Camera;
                }
            }
        }

        /// <summary>
        /// Left null for colliders without player control or without a player found, so SwitchLayer
        /// never matches them.
        /// </summary>
        public Camera PlayerCamera { get; set; }
    }

    private class PerObjectData
    {
        public int m_previousLayer;
        public int m_numLayerSwaps;
        /// <summary>
        /// Fixed buffer of kMaxLayerSwaps handed to the base class, with m_numLayerSwaps passed by
        /// ref as its fill count.
        /// </summary>
        public GameObject[] m_layerSwaps = new GameObject[kMaxLayerSwaps];
    }
}
