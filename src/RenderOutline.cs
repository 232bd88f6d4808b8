/*
 * Draws a coloured outline around an object, with the colour chosen by its Type. Awake gathers
 * meshes and materials as set by MaterialChoice. Start adds a RenderOutlineWorker to the first
 * renderer in the hierarchy and hands it those arrays. A static map links each VisionSenseTarget
 * to its enabled outline, so callers can find it through Get and record per-player sensing times;
 * the worker reads those times to decide whether a player should see the outline. OnEnable and
 * OnDisable register and unregister the target and request the worker on or off, OnDestroy frees
 * per-object mesh and material instances, and movable outlines refresh their cached layers every
 * late update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RenderOutline : GenericDeterministicUpdateObject, IMultiFloorLayer
{
    /// <summary>
    /// Outline widths in shader units; kOutlineWidth is the value the worker writes into the
    /// _Outline shader float.
    /// </summary>
    public static float kOutlineWidth = 0.0015f;
    public static float kOutlineWidthMovingEntity = 0.001f;
    public static float kOutlineWidthItem = 0.0015f;
    /// <summary>
    /// Each of the thirteen Type values has an entry here; the worker looks up m_type in this table
    /// whenever it writes _OutlineColor.
    /// </summary>
    public static Dictionary<Type, Color> kColourForType = new Dictionary<Type, Color>(TypeEqualityComparer.Default)
    {
        { Type.Interactable,    ColourHelpers.ConvertColourFromHex(0x01A4F9FF) },
        { Type.Item,            ColourHelpers.ConvertColourFromHex(0x3BB4C6FF) },
        { Type.Weapon,          ColourHelpers.ConvertColourFromHex(0x3BB4C6FF) },
        { Type.InDark,          ColourHelpers.ConvertColourFromHex(0x15C277FF) },
        { Type.Armed,           ColourHelpers.ConvertColourFromHex(0xD90F0FFF) },
        { Type.DoorGreen,       new Color32(0, 255, 0, 255) },
        { Type.DoorYellow,      new Color32(255, 242, 6, 255) },
        { Type.DoorRed,         new Color32(255, 0, 6, 255) },
        { Type.Artifact,        ColourHelpers.ConvertColourFromHex(0x8555D4FF) },
        { Type.LVT,             ColourHelpers.ConvertColourFromHex(0xFACA0BFF) },
        { Type.MVT,             ColourHelpers.ConvertColourFromHex(0x56EE70FF) },
        { Type.HVT,             ColourHelpers.ConvertColourFromHex(0xEEC14BFF) },
        { Type.Interrogate,     ColourHelpers.ConvertColourFromHex(0xF46D0AFF) },
    };
    /// <summary>
    /// Selects which meshes and materials Awake gathers for the worker.
    /// </summary>
    public enum MaterialChoice
    {
        AllIncludingChildren,
        AllCurrentGameObject,
        Specified
    }
    public enum Type
    {
        Interactable,
        Item,
        Weapon,
        InDark,
        Armed,
        DoorGreen,
        DoorYellow,
        DoorRed,
        Artifact,
        LVT,
        MVT,
        HVT,
        Interrogate
    };

    public bool m_canMove = false; // If it can move then we have to update its layer
    /// <summary>
    /// Comparer for the colour table: two Types are equal when their enum values match, and the
    /// hash is the enum's underlying int, so every Type hashes differently.
    /// </summary>
    private class TypeEqualityComparer : IEqualityComparer<Type>
    {
        private static TypeEqualityComparer defaultInstance;

        /// <summary>
        /// Creates one shared instance on first access and returns it on every later call.
        /// </summary>
        public static TypeEqualityComparer Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new TypeEqualityComparer();
                }
                return defaultInstance;
            }
        }

        public bool Equals(Type x, Type y)
        {
            return x == y;
        }

        public int GetHashCode(Type obj)
        {
            return (int)obj;
        }
    }

    public VisionSenseTarget m_visionSenseTarget = null;
    private bool m_hasRegisteredVisionSenseTarget = false;

    public int m_renderQueueDelta = 0;
    public Type m_type;
    public bool m_overdraw = false;

    public MaterialChoice m_materialChoice = MaterialChoice.AllIncludingChildren;

    public Mesh[] m_specifiedMeshes;
    public Material[] m_specifiedMaterials;

    private int m_cachedLayer = 0;
    private int m_cachedFloorLayer = 0;

    private Mesh[] m_meshes;
    private Material[] m_materials;
    private RenderOutlineWorker m_shaderSwapper = null;

    public bool m_renderOnlyWhenInSightOfPlayer = true;
    /// <summary>
    /// Holds each player's Time.timeSinceLevelLoad at the last sensing, indexed by player number;
    /// every shown read and write takes m_lastSensedByPlayerLockObj.
    /// </summary>
    private float[] m_lastSensedByPlayer = new float[UserManager.PlayerNumbers.Count];
    private object m_lastSensedByPlayerLockObj = new object();
    /// <summary>
    /// Holds the working value of m_renderOnlyWhenInSightOfPlayer after Awake, which Awake forces
    /// to false when no VisionSenseTarget can be found.
    /// </summary>
    public bool runtimeRenderOnlyWhenInSightOfPlayer { get; private set; }

    public bool m_smoothNormals = true;

    int IMultiFloorLayer.GetObjectLayer() { return gameObject.layer; }
    /// <summary>
    /// The floor layer is the object's own layer here, so both cached layers hold the same value.
    /// </summary>
    int IMultiFloorLayer.GetFloorLayer() { return ((IMultiFloorLayer)this).GetObjectLayer(); }
    int IMultiFloorLayer.GetCachedObjectLayer() { return m_cachedLayer; }
    int IMultiFloorLayer.GetCachedFloorLayer() { return m_cachedFloorLayer; }

    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    /// <summary>
    /// Only movable outlines receive DUOLateUpdate, which keeps the cached layers current as they
    /// move.
    /// </summary>
    public override bool DoLateUpdate
    {
        get { return m_canMove; }
    }

    public override bool DoUpdate
    {
        get { return false; }
    }

    /// <summary>
    /// Extra per-camera gate the worker checks before showing the outline; it returns true here,
    /// and subclasses can override it to narrow the cameras.
    /// </summary>
    public virtual bool CameraSpecificCheck(GameCamera camera)
    {
        return true;
    }

    /// <summary>
    /// Returns the outline registered for vst, which holds only while that outline is enabled, or
    /// null when there is none.
    /// </summary>
    public static RenderOutline Get(VisionSenseTarget vst)
    {
        RenderOutline ol = null;
        if (m_visionSenseTargetToRenderOutline.TryGetValue(vst, out ol))
            return ol;
        return null;
    }

    /// <summary>
    /// Stores when the given player last sensed this object; an invalid player number is logged and
    /// nothing is stored.
    /// </summary>
    public void SetSensedByPlayer(UserManager.PlayerNumber playerNumber, float timeSinceLevelLoad)
    {
        if (playerNumber.IsValid() == true)
        {
            lock (m_lastSensedByPlayerLockObj)
            {
                m_lastSensedByPlayer[(int)playerNumber] = timeSinceLevelLoad;
            }
        }
        else
        {
            Debug.LogError("Invalid playerNumber: " + playerNumber);
        }
    }

    /// <summary>
    /// Returns seconds since the last sensing; for example, sensed at 10.0 with the clock now at
    /// 11.5 gives 1.5, which is inside the worker's 2-second window. Before any sensing, the -1000
    /// seed from Awake makes the result at least 1000. An invalid player gets float.MaxValue, which
    /// never passes that window.
    /// </summary>
    public float TimeSinceSensedByPlayer(UserManager.PlayerNumber playerNumber)
    {
        if (playerNumber.IsValid() == true)
        {
            lock (m_lastSensedByPlayerLockObj)
            {
                return Time.timeSinceLevelLoad - m_lastSensedByPlayer[(int)playerNumber];
            }
        }
        return float.MaxValue;
    }

    
    // for designer use
    public void SetOutlineTypeToRed()
    {
        m_type = Type.DoorRed;
    }

    public void SetOutlineTypeToGreen()
    {
        m_type = Type.DoorGreen;
    }

    protected override void Awake()
    {
        base.Awake();

        // Define
        runtimeRenderOnlyWhenInSightOfPlayer = m_renderOnlyWhenInSightOfPlayer;

        // Try to automatically assign
        if (m_visionSenseTarget == null)
        {
            m_visionSenseTarget = gameObject.GetComponent<VisionSenseTarget>();
        }

        // Check things are sane
        if (m_visionSenseTarget == null && runtimeRenderOnlyWhenInSightOfPlayer == true)
        {
            Debug.LogWarning("We are set to only render when in sight of the player yet we can't find a VisionSenseTarget to use. Defaulting to rendering always [click me]", this);
            runtimeRenderOnlyWhenInSightOfPlayer = false;
        }

        // The arrays are filled here because Start passes them straight to the worker.
        switch (m_materialChoice)
        {
            case MaterialChoice.AllIncludingChildren:
                GetMaterials(GetComponentsInChildren<Renderer>());
            break;

            case MaterialChoice.AllCurrentGameObject:
                GetMaterials(GetComponents<Renderer>());
            break;

            case MaterialChoice.Specified:
                {   // Mesh
                    // For Specified, the inspector arrays are copied with null entries packed out;
                    // for example, meshes {A, null, B} become {A, B} once the array is resized to
                    // the counted length.
                    m_meshes = new Mesh[m_specifiedMeshes.Length];
                    int meshCount = 0;
                    foreach (Mesh mesh in m_specifiedMeshes)
                    {
                        if (mesh != null)
                            m_meshes[meshCount++] = mesh;
                    }
                    System.Array.Resize(ref m_meshes, meshCount);

                    // Materials
                    m_materials = new Material[m_specifiedMaterials.Length];
                    // The same counter is reset and reused to pack the material array the same
                    // way.
                    meshCount = 0;
                    foreach (Material mat in m_specifiedMaterials)
                    {
                        if (mat != null) 
                            m_materials[meshCount++] = mat;
                    }

                    System.Array.Resize(ref m_materials, meshCount);
                }
            break;
        }
            
        // Seeds every player's last-sensed time far in the past, so nothing counts as recently
        // sensed at start.
        lock (m_lastSensedByPlayerLockObj)
        {
            foreach(UserManager.PlayerNumber playerNumber in UserManager.PlayerNumbers)
            {
                m_lastSensedByPlayer[(int)playerNumber] = -1000.0f;
            }
        }
    }

    /// <summary>
    /// Collects a mesh from each renderer's MeshFilter and all of its materials, skipping renderers
    /// with no materials. A renderer without a MeshFilter still adds its materials, so the two
    /// arrays can differ in length. Renderer.materials and MeshFilter.mesh return per-object
    /// instances, which is why OnDestroy destroys these.
    /// </summary>
    void GetMaterials(Renderer[] renderers)
    {
        // Mesh
        m_meshes = new Mesh[0];

        // Materials
        List<Material> allMaterials = new List<Material>();
        if (renderers != null && renderers.Length > 0)
        {
            foreach (Renderer renderer in renderers)
            {
                if (renderer.materials.Length > 0)
                {
                    // Mesh
                    MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
                    if (meshFilter != null)
                    {
                        Helpers.AddToArray(ref m_meshes, meshFilter.mesh);
                    }

                    // Materials
                    allMaterials.AddRange(renderer.materials);
                }
            }
        }
        m_materials = allMaterials.ToArray();
    }

    /// <summary>
    /// Maps each vision target to its enabled outline; it is filled in OnEnable, emptied in
    /// OnDisable, and shared by every outline because it is static.
    /// </summary>
    static Dictionary<VisionSenseTarget, RenderOutline> m_visionSenseTargetToRenderOutline = new Dictionary<VisionSenseTarget, RenderOutline>(128);

    protected override void Start()
    {
        base.Start();

        // Static objects cache their layers once here; movable ones refresh them in DUOLateUpdate.
        m_cachedLayer = ((IMultiFloorLayer)this).GetObjectLayer();
        m_cachedFloorLayer = ((IMultiFloorLayer)this).GetFloorLayer();

        // Create the shader swapper!
        m_shaderSwapper = GetComponentInChildren<Renderer>().gameObject.AddComponent<RenderOutlineWorker>();
        m_shaderSwapper.Init(this, m_meshes, m_materials, m_smoothNormals, m_renderQueueDelta);
    }

    // Active in the hiearachy
    protected override void OnEnable()
    {
        // Keep track of this
        base.OnEnable();
        if (m_visionSenseTarget != null)
        {
            // A second outline with the same target is logged and not added, so Get keeps
            // returning the first one.
            if (m_visionSenseTargetToRenderOutline.ContainsKey(m_visionSenseTarget) == true)
            {
                Debug.LogError("We already know about this vision sense target. Does this object have more than one RenderOutline script on it? Please fix. [click me]", this);
            }
            else
            {
                m_visionSenseTargetToRenderOutline.Add(m_visionSenseTarget, this);
                // Remembering the registration lets OnDisable notice a target that disappeared
                // while registered.
                m_hasRegisteredVisionSenseTarget = true;
            }
        }

        if (m_shaderSwapper != null)
        {
            if (m_shaderSwapper.enabled == true)
            {
                // If we're already enabled then we've had a disable request because we're now active
                m_shaderSwapper.SetDisableRequest(false);
            }
            else
            {
                // The worker had fully turned itself off after a finished fade-out, so it is
                // switched back on directly.
                m_shaderSwapper.enabled = true;
            }
        }
    }

    protected override void OnDisable()
    {
        if (m_visionSenseTarget != null)
        {
            m_visionSenseTargetToRenderOutline.Remove(m_visionSenseTarget);
            m_hasRegisteredVisionSenseTarget = false;
        }
        else if (m_hasRegisteredVisionSenseTarget == true)
        {
            Debug.LogError("Disabling RenderOutline that registered a vision sense target, but now doesn't have one to unregister: " + name, this);
        }

        if (m_shaderSwapper != null)
        {
            // Disabling is only requested: the worker fades the outline out and turns itself off
            // once the fade reaches zero.
            m_shaderSwapper.SetDisableRequest(true);
        }
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        // Only arrays gathered from renderers hold per-object instances, so only those are
        // destroyed; specified meshes and materials are left untouched.
        switch (m_materialChoice)
        {
            case MaterialChoice.AllIncludingChildren:
            case MaterialChoice.AllCurrentGameObject:
                int maxCount = m_meshes.Length;
                for (int count = 0; count < maxCount; ++count)
                {
                    Destroy(m_meshes[count]);
                    m_meshes[count] = null;
                }

                maxCount = m_materials.Length;
                for (int count = 0; count < maxCount; ++count)
                {
                    Destroy(m_materials[count]);
                    m_materials[count] = null;
                }
            break;

            case MaterialChoice.Specified:
            break;
        }

        base.OnDestroy();
    }

    public override void DUOLateUpdate()
    {
        base.DUOLateUpdate();

        // Our movement function is here!
        m_cachedLayer = ((IMultiFloorLayer)this).GetObjectLayer();
        m_cachedFloorLayer = ((IMultiFloorLayer)this).GetFloorLayer();
    }
}
