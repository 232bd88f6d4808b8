/*
 * Moves selected renderers onto a NoProjector or NoRender layer around a single camera's render,
 * then puts their layers back. Each instance lives on a child object with its own renderer, so
 * Unity calls OnWillRenderObject for each camera about to draw it, and game cameras then enrol it
 * in that camera's buffer for the next frame. The static Apply takes a camera, undoes any stale
 * buffer and switches the enrolled renderers; Restore undoes them and empties the buffer. A static
 * instance count creates the shared per-camera dictionary on the first enable and drops it when
 * the last instance disables.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

// n.b. intended for use as a child object within a multi-floor object's hierarchy e.g. the very fist child
//Renamed from MultiFloorMashPro to MultiFloorNoProjector 

[DisallowMultipleComponent]
public class MultiFloorNoProjector : MonoBehaviour
{
    private GameObject              m_rootObject = null;
    private IMultiFloorLayer        m_layerObj = null;
    private Renderer[]              m_renderers = null;
    private int                     m_validLayerMask = 0;
    private int                     m_validLayerMaskFrameCalc = -1; //<< not initialised in the cache and will trigger a calculation when Apply called for the first with a new frameCount
    private int[]                   m_previousLayers = null;

    /// <summary>
    /// Resolved by the first Init and shared; -1 means not yet looked up.
    /// </summary>
    private static int              m_noProjectionLayer = -1;
    private static int              m_noRenderLayer = -1;

    /// <summary>
    /// Two buffers per camera, picked by frame parity: OnWillRenderObject fills one for the next
    /// frame while Apply and Restore work on the other.
    /// </summary>
    private static Dictionary< Camera, StaticPerCameraData[] >  m_staticPerCameraData = null;
    /// <summary>
    /// Counts enabled instances; Apply and Restore check it because the dictionary is null whenever
    /// it is 0.
    /// </summary>
    private static int                                          m_numInstances = 0;

    private class StaticPerCameraData
    {
        /// <summary>
        /// Only the first m_pvsCount slots are live; Restore resets the count without clearing
        /// slots.
        /// </summary>
        public int                      m_pvsCount = 0;
        public MultiFloorNoProjector[]  m_pvs = new MultiFloorNoProjector[ 256 ];

        public void AddPotentiallyVisible( MultiFloorNoProjector potentiallyVisible )
        {
            // Grows by 256 when full, so the 257th entry resizes the array to 512.
            if ( m_pvsCount == m_pvs.Length )
            {
                System.Array.Resize( ref m_pvs, m_pvsCount + 256 );
            }

            m_pvs[ m_pvsCount++ ] = potentiallyVisible; 
        }
    };

    public static MultiFloorNoProjector Create(IMultiFloorLayer layerObj, Renderer[] renderers, Transform parent, Mesh mesh = null)
    {
        // The holder sits at the parent's origin on MultiFloor.stopChangeLayerRecursion, with the
        // real object as its child.
        GameObject dontChangeGameObject = new GameObject("MultiFloorNoProjectorDontRecurse");

        dontChangeGameObject.transform.parent           = parent;
        dontChangeGameObject.transform.localPosition    = Vector3.zero;
        dontChangeGameObject.transform.localRotation    = Quaternion.identity;
        dontChangeGameObject.layer                      = MultiFloor.stopChangeLayerRecursion;

        GameObject mashProObject                        = new GameObject("MultiFloorNoProjector");

        mashProObject.transform.parent                  = dontChangeGameObject.transform;
        mashProObject.transform.localPosition           = Vector3.zero;
        mashProObject.transform.localRotation           = Quaternion.identity;

        // A renderer is required so OnWillRenderObject is called. A mesh gives a MeshRenderer with
        // no materials, shadows, motion vectors or light probes; otherwise a SpriteRenderer is
        // used.
        if (mesh != null)
        {
            MeshRenderer mr                 = mashProObject.AddComponent<MeshRenderer>();
            mr.sharedMaterials              = new Material[0]; //<< reduce our chances of doing measurable damage
            mr.shadowCastingMode            = ShadowCastingMode.Off;
            mr.receiveShadows               = false;
            mr.motionVectors                = false;
            mr.lightProbeUsage              = LightProbeUsage.Off;

            MeshFilter mf                   = mashProObject.AddComponent<MeshFilter>();
            mf.sharedMesh                   = mesh;
        }
        else
        {
            mashProObject.AddComponent<SpriteRenderer>();
        }

        MultiFloorNoProjector instance      = mashProObject.AddComponent<MultiFloorNoProjector>();
        // The parent becomes the root whose layer marks which renderers Apply switches.
        instance.Init(parent.gameObject, layerObj, renderers); 

        return instance;
    }

    public void Init( GameObject rootObject, IMultiFloorLayer layerObj, Renderer[] renderers )
    {
        // Without a renderer Unity never calls OnWillRenderObject, so one is added.
        if( gameObject.GetComponent< Renderer >() == null )
        {
            Debug.LogWarning( "MultiFloorNoProjector on an object that does not have a renderer so creating a dummy one so that the code will work [click me]", this );
            gameObject.AddComponent< SpriteRenderer >();
        }
        
        if( m_noProjectionLayer == -1 )
        {
            m_noProjectionLayer = LayerMask.NameToLayer( "NoProjector" );
            m_noRenderLayer     = LayerMask.NameToLayer( "NoRender" );
        }

        m_rootObject = rootObject;
        m_layerObj = layerObj;
        SetRenderers( renderers );

        gameObject.layer = m_noProjectionLayer;

        int numRenderers = m_renderers.Length;
        // Twice the renderer count; Apply grows it if SetRenderers later supplies more.
        m_previousLayers = new int[ numRenderers * 2 ];
    }

    /// <summary>
    /// The array must be non-null, since Apply and Restore read its Length. Its order must line up
    /// with m_previousLayers, so replacing it between Apply and Restore would restore the wrong
    /// objects.
    /// </summary>
    public void SetRenderers( Renderer[] renderers )
    {
        m_renderers = renderers;
    }

    public static void Apply( Camera camera )
    {
        if ( m_numInstances > 0 )
        {
            int frameCount = Time.frameCount;

            StaticPerCameraData[] staticPerCameraDataArray;

            if (m_staticPerCameraData.TryGetValue(camera, out staticPerCameraDataArray))
            {
                //Clean up 
                StaticPerCameraData prevSceneData = staticPerCameraDataArray[(frameCount + 1) % 2];
                if (prevSceneData.m_pvsCount > 0)
                {                    
                    Restore(camera, 1);
                }

                // Enrolment during frame N goes to (N+1)%2, so Apply on frame N+1 reads it: an
                // instance enrolled on frame 10 goes into buffer 1 and is applied on frame 11 as
                // 11%2 = 1.
                StaticPerCameraData sceneData = staticPerCameraDataArray[+frameCount % 2];

                for (int j = 0; j < sceneData.m_pvsCount; ++j)
                {
                    MultiFloorNoProjector mashPro = sceneData.m_pvs[ j ];

                    if( mashPro != null)
                    { 
                        int numRenderers = mashPro.m_renderers.Length;
                        if (mashPro.m_previousLayers.Length < numRenderers)
                        {
                            System.Array.Resize(ref mashPro.m_previousLayers, numRenderers);
                        }

                        // Computed at most once per frame per instance, so several cameras in one
                        // frame share it.
                        if (frameCount != mashPro.m_validLayerMaskFrameCalc)
                        {
                            //We need to find the valid combined layer mask for layer objects
                            //We need to find the valid combined layer mask for floor layers
                            //combining the results ie. objectMask & floorMask
                            //we then test the combine result against our camera
                            mashPro.m_validLayerMask = IMultiFloorLayerHelpers.GetCachedObjectAndFloorLayerMask( mashPro.m_layerObj );
                            mashPro.m_validLayerMaskFrameCalc = frameCount;
                        }

                        // Culling mask 0b0110 with valid mask 0b0100 gives 0b0100, so NoProjector;
                        // with valid mask 0b1000 the result is 0, so NoRender.
                        bool visibleToCamera = ( ( camera.cullingMask & mashPro.m_validLayerMask ) != 0 );

                        // Only renderers on the root's current layer are switched; the others
                        // store -1 so Restore skips them. A root on layer 12 with renderers on 12,
                        // 12 and 5 stores 12, 12, -1.
                        int stopChangeLayerRecursion = mashPro.m_rootObject.layer;

                        for (int j2 = 0; j2 < numRenderers; ++j2)
                        {
                            int layer = mashPro.m_renderers[ j2 ].gameObject.layer;

                            if (layer == stopChangeLayerRecursion)
                            {
                                mashPro.m_previousLayers[ j2 ] = layer;
                                mashPro.m_renderers[ j2 ].gameObject.layer =  visibleToCamera ? m_noProjectionLayer : m_noRenderLayer;
                            }
                            else
                            {
                                mashPro.m_previousLayers[ j2 ] = -1;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// frameDelta 0 picks the buffer Apply used this frame and 1 the other one; the count is zeroed
    /// afterwards so the buffer can be refilled.
    /// </summary>
    public static void Restore( Camera camera, int frameDelta = 0 )
    {
        if ( m_numInstances > 0 )
        {
            int frameCount = Time.frameCount;
            StaticPerCameraData[] staticPerCameraDataArray;

            if (m_staticPerCameraData.TryGetValue(camera, out staticPerCameraDataArray))
            {
                StaticPerCameraData sceneData = staticPerCameraDataArray[ ( frameCount + frameDelta ) % 2 ];

                for (int j = 0; j < sceneData.m_pvsCount; ++j)
                {
                    MultiFloorNoProjector mashPro = sceneData.m_pvs[ j ];

                    if( mashPro != null )
                    {
                        int numRenderers = mashPro.m_renderers.Length;
                        for (int j2 = 0; j2 < numRenderers; ++j2)
                        {
                            int layer = mashPro.m_previousLayers[ j2 ];

                            if (layer != -1)
                            {
                                mashPro.m_renderers[ j2 ].gameObject.layer = layer;
                            }
                        }
                    }
                }

                sceneData.m_pvsCount = 0;
            }
        }
    }

    void OnEnable()
    {
        // The first enabled instance creates the dictionary all instances share.
        if (m_numInstances++ == 0)
        {
            //instance per camera
            m_staticPerCameraData = new Dictionary<Camera, StaticPerCameraData[]>();
        }
    }

    void OnDisable()
    {
        CleanUpReferences();

        // The last instance to disable drops every buffer and the dictionary, so the next enable
        // starts empty.
        if ( --m_numInstances == 0 && m_staticPerCameraData != null)
        {
            foreach ( KeyValuePair<Camera,StaticPerCameraData[]> entry in m_staticPerCameraData )
            {
                for (int i = 0; i < entry.Value.Length; ++i)
                {
                    entry.Value[ i ].m_pvs = null;
                    entry.Value[ i ] = null;
                }
            }

            m_staticPerCameraData = null;
        }
    }

    //NOTE: Be very careful when doing this the Unity Object is overridden and you will get lots of "MissingReferenceExceptions" for obvious reasons, you should not access a field of destroyed object
    //It is recommended that you just access the renderers fields
    void CleanUpReferences()
    {
        if (m_staticPerCameraData != null)
        {
            foreach ( KeyValuePair<Camera,StaticPerCameraData[]> entry in m_staticPerCameraData )
            {
                for (int i = 0; i < entry.Value.Length; ++i)
                {
                    StaticPerCameraData sceneData = entry.Value[ i ];
                    for (int j = 0; j < sceneData.m_pvs.Length; ++j)
                    {
                        if (sceneData.m_pvs[ j ] == this)
                        {
                            sceneData.m_pvs[ j ] = null;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Unity runs OnDisable before this when an enabled object is destroyed, so buffer slots
    /// pointing here are already cleared.
    /// </summary>
    void OnDestroy() //completely overkill but paranoia sets in from time to time
    {
        m_layerObj      = null;
        m_renderers     = null;
        m_previousLayers = null;
    }

    void OnWillRenderObject()
    {
        Camera current = Camera.current;

        // Only enabled, initialised instances enrol, and only for game cameras; other camera types
        // are ignored.
        if (enabled && m_layerObj != null && (current.cameraType == CameraType.Game))
        {
            int frameCount = Time.frameCount;

            StaticPerCameraData[]   perScene;

            // A camera seen for the first time gets its pair of buffers here.
            if (!m_staticPerCameraData.TryGetValue(current, out perScene))
            {
                //not seen by this camera before
                perScene                    = new StaticPerCameraData[2] { new StaticPerCameraData(), new StaticPerCameraData() };
                m_staticPerCameraData.Add(current, perScene);
            }

            // Writes to the next frame's buffer, so the one Apply uses this frame is not changed
            // while its layers are in effect.
            perScene[ (frameCount + 1) % 2 ].AddPotentiallyVisible( this );
        }
    }
}
