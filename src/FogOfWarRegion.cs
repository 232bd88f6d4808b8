/*
 * Defines a polygonal fog-of-war area from child FogOfWarPoint positions and registers those world
 * positions with the parent FogOfWar, which hands back a surface ID used for later updates. In
 * play mode it also triangulates the points into a mesh that is shared by a renderer and a
 * MeshCollider. An orthographic camera looks straight down at the mesh and renders it white on
 * black into a render texture, and a Projector with the same frustum casts that texture back onto
 * the scene. Setup order matters: CreateRenderData fills m_vertices3D, and CreateCameraData reads
 * it. A render happens in Update only when requested.
 */
using UnityEngine;
using System.Collections.Generic;


[ExecuteInEditMode]
public class FogOfWarRegion : MonoBehaviour 
{
    private int m_tempLayer; // temporary layer for rendering the geometry for the camera-projection
    private int m_noCollisionLayer; // layer to use for the collision geometry, so it is ignored by rays
    
    private GameObject m_geometry;
    private GameObject m_collisionGeometry;

    /// <summary>
    /// These originals are loaded once through Resources and shared by all regions. Each region
    /// works on its own instantiated copies, so per-region texture and float settings do not leak
    /// into other regions.
    /// </summary>
    private static Material m_whiteMaterialOrig;
    private static Material m_transparentMaterialOrig;
    private static Material m_projectionMaterialOrig;

    private Material m_whiteMaterial;
    private Material m_transparentMaterial;
    private Material m_projectionMaterial;

    private MeshRenderer m_meshRenderer;

    private MeshFilter      m_meshFilter;
    private Vector3[]       m_vertices3D;
    private int[]           m_indices;

    private MeshCollider    m_meshCollider;
    
    private GameObject m_cameraGO;
    private Camera m_camera;
    private RenderTexture m_renderTexture;

    private Projector m_projector;

    private bool m_cameraRenderRequired; // whether we need to update the camera texture at next Update()

    // visibility

    private int m_surfaceID = -1;   // ID of region: used for updating points from external sources, like trackers

    /// <summary>
    /// List order is the vertex order sent to FogOfWar and used for triangulation.
    /// </summary>
    private List<FogOfWarPoint> m_fogOfWarPoints = new List<FogOfWarPoint>();
    private FogOfWar m_fogOfWar;
    
    // manage components

    public List<FogOfWarPoint> FogOfWarPoints
    {
        get { return m_fogOfWarPoints; }
    }

    /// <summary>
    /// Because of ExecuteInEditMode, Start also runs in the editor. There it only registers the
    /// surface; the mesh, camera and projector are built in play mode only.
    /// </summary>
    void Start()
    {
        m_fogOfWar = GetComponentInParent<FogOfWar>();
        m_fogOfWarPoints.AddRange(GetComponentsInChildren<FogOfWarPoint>());

        UpdateSurface();

        if (Application.isPlaying)
        {
            CreateRenderData();
            CreateCameraData();
            m_cameraRenderRequired = true;

            // A region that is not unreachable has already had its render data built by this
            // point; it is then logged and deactivated.
            if (m_unreachable == false)
            {
                Debug.LogError("Reachable FOW is deprecated. Please remove from scene [click me]", this);
                gameObject.SetActive(false);
            }
        }
    }

    public int GetNumPoints()
    {
        return m_fogOfWarPoints.Count;
    }

    /// <summary>
    /// Resends the full point set to FogOfWar immediately. The mesh, collider and camera are not
    /// rebuilt.
    /// </summary>
    public void AddPoint(FogOfWarPoint point)
    {
        m_fogOfWarPoints.Add(point);
        UpdateSurface();
    }

    public void RemovePoint(FogOfWarPoint point)
    {
        m_fogOfWarPoints.Remove(point);
        UpdateSurface();
    }

    void Update()
    {
        // The projector stays null in edit mode, so nothing renders there; each request triggers
        // exactly one render.
        if (m_projector != null)
        {
            if (m_cameraRenderRequired == true)
            {
                RenderCamera();
                m_cameraRenderRequired = false;
            }
        }
    }

    /// <summary>
    /// Snaps every point to the floor height that FogOfWar reports for this object's layer, keeping
    /// x and z. If no height is reported, the points are left untouched.
    /// </summary>
    void UpdateHeight()
    {

        float floorHeight = 0.0f;
      
        if(m_fogOfWar.TryGetFloorHeightForLayer(gameObject.layer, out floorHeight))
        {
            foreach(FogOfWarPoint fowPoint  in m_fogOfWarPoints)
            {
                Vector3 fowPosition = fowPoint.transform.position;
                fowPoint.transform.position = new Vector3(fowPosition.x, floorHeight, fowPosition.z);
            }
        }
    }

    void UpdateSurface()
    {
        Vector3[] newPoints = new Vector3[m_fogOfWarPoints.Count];
        for (int index=0; index < m_fogOfWarPoints.Count; index++)
            newPoints[index] = m_fogOfWarPoints[index].gameObject.transform.position;

        // -1 marks a region not yet registered: the first call stores the ID from AddSurface, and
        // later calls update that surface in place.
        if (m_surfaceID == -1)
        {
            m_surfaceID = m_fogOfWar.AddSurface(this, newPoints); // vertices in world-space
        }
        else
        {
            m_fogOfWar.UpdateSurfacePoints(m_surfaceID, newPoints); // vertices in world-space
        }
    }

    public bool m_unreachable = false;
    public bool m_debugDraw = false;

    // Visual debugging

    void OnDrawGizmos()
    {
        if (m_debugDraw)
        {
            if (m_debugDrawMesh == null)
            {
                m_debugDrawMesh = new Mesh();
            }

            // Draws nothing until the region has at least three points.
            if (PopulateMeshData(ref m_debugDrawMesh))
            {
                Gizmos.DrawMesh(m_debugDrawMesh);
            }
        }
    }

    Mesh m_debugDrawMesh;


    // build geometry for material and camera

    bool PopulateMeshData(ref Mesh mesh)
    {
        // Besides filling the mesh, this overwrites m_vertices3D and m_indices, which
        // CreateCameraData reads afterwards. With fewer than three points it leaves both fields
        // and the mesh unchanged.
        int count = m_fogOfWarPoints.Count;

        if (count >= 3) // 3 is the minimum needed for triangles
        {
            Vector2[] vertices2D = new Vector2[count];
            m_vertices3D = new Vector3[count];

            for (int index = 0; index < count; index++)
            {
                // since this is defined in the editor we load the points as local coordinates
                m_vertices3D[index] = transform.InverseTransformPoint(m_fogOfWarPoints[index].transform.position);
                // Triangulation works in the XZ plane, so the height of each point is ignored when
                // choosing triangles.
                vertices2D[index] = new Vector2(m_vertices3D[index].x, m_vertices3D[index].z);
            }

            // Use the triangulator to get indices for creating triangles
            Triangulator tr = new Triangulator(vertices2D);
            m_indices = tr.Triangulate();

            // Create the mesh
            mesh.Clear ();
            mesh.vertices = m_vertices3D;
            mesh.triangles = m_indices;
            // Gives the mesh a normal array of the right length before RecalculateNormals fills it
            // in.
            mesh.normals = new Vector3[count];
            mesh.RecalculateNormals ();
            mesh.RecalculateBounds ();

            return true;
        }

        return false;
    }

    void CreateRenderData()
    {
        // Fetch layers
        m_tempLayer = LayerMask.NameToLayer("TempLayer");
        m_noCollisionLayer = LayerMask.NameToLayer("NoCollisionLayer");


        if (m_whiteMaterialOrig == null)
        {
            m_whiteMaterialOrig = Resources.Load("Materials/SolidWhite", typeof(Material)) as Material;
        }
        if (m_transparentMaterialOrig == null)
        {
            m_transparentMaterialOrig = Resources.Load("Materials/SolidTransparent", typeof(Material)) as Material;
        }
        if (m_projectionMaterialOrig == null)
        {
            m_projectionMaterialOrig = Resources.Load("Materials/FogOfWarProjector", typeof(Material)) as Material;
        }

        m_whiteMaterial = Instantiate(m_whiteMaterialOrig); 
        m_transparentMaterial = Instantiate(m_transparentMaterialOrig); 
        m_projectionMaterial = Instantiate(m_projectionMaterialOrig);

        // Create mesh geometry
        m_geometry = new GameObject("FogOfWarGeometry");
        m_geometry.transform.parent = this.transform;
        m_geometry.transform.localPosition = Vector3.zero;
        m_geometry.transform.localRotation = Quaternion.identity;
        m_geometry.transform.localScale = Vector3.one;

        // The mesh starts on the temp layer, the only layer in the camera's culling mask.
        m_geometry.layer = m_tempLayer;

        m_meshRenderer = m_geometry.AddComponent<MeshRenderer>();
        m_meshRenderer.material = m_transparentMaterial;
        m_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        m_meshRenderer.receiveShadows = false;
        
        m_meshFilter = m_geometry.AddComponent<MeshFilter>();

        // The same mesh instance becomes the collider's sharedMesh below, so both use one
        // triangulation.
        Mesh m = m_meshFilter.mesh;
        PopulateMeshData(ref m);

        m_collisionGeometry = new GameObject("FogOfWarCollisionMesh");
        // This layer is used so rays ignore the collision mesh.
        m_collisionGeometry.layer = m_noCollisionLayer;
        m_collisionGeometry.transform.parent = this.transform;
        m_collisionGeometry.transform.localPosition = Vector3.zero;
        m_collisionGeometry.transform.localRotation = Quaternion.identity;

        m_meshCollider = m_collisionGeometry.AddComponent<MeshCollider>();
        m_meshCollider.sharedMesh = m;

        // OnDestroy unregisters this collider again.
        ColliderRegistry<FogOfWarRegion>.RegisterCollider(m_meshCollider, this);
    }

    /// <summary>
    /// Builds the capture camera and projector from the local bounds of m_vertices3D. It relies on
    /// CreateRenderData having run with at least three points.
    /// </summary>
    void CreateCameraData()
    {
        // determine bounds of camera shot in world space
        float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
        float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
        // m_vertices3D holds local coordinates; the bounds centre is converted to world space
        // when the camera is placed.
        Bounds bounds = new Bounds(m_vertices3D[0], Vector3.zero);
        foreach (Vector3 vertex in m_vertices3D)
        {        
            minX = Mathf.Min(minX, vertex.x);
            maxX = Mathf.Max(maxX, vertex.x);

            minY = Mathf.Min(minY, vertex.y);
            maxY = Mathf.Max(maxY, vertex.y);     

            minZ = Mathf.Min(minZ, vertex.z);
            maxZ = Mathf.Max(maxZ, vertex.z);

            bounds.Encapsulate(vertex);
        }
               
        // ------
        // compute distances between camera, texture plane and fog plane
        float floorH = /*floor local-space*/maxY;

        // The bounds centre lies halfway between min and max, so clipTop and clipBottom both equal
        // half the Y extent. Example: y from 0 to 2, x range 10, z range 6 gives centre 1, clipTop
        // 1, clipBottom 1, cameraHeight 1.1, projectorHeight 2.0 and textureScale max(10, 6) + 2 =
        // 12.
        float clipTop = floorH - bounds.center.y;               // Top clip-plane
        float clipBottom = bounds.center.y - minY;              // Bottom clip-plane
        float cameraHeight = clipTop + 0.1f;                    // Camera height
        float projectorHeight = clipBottom + 1.0f;              // Height of projector
        float offsetX = maxX - minX;
        float offsetZ = maxZ - minZ;
        float textureScale = Mathf.Max(offsetX, offsetZ) + 2;   // accommodate moving objects that exceed our bounds

        // create an off-screen memory to re-use
        m_renderTexture = new RenderTexture(1024, 1024, 0);
        m_renderTexture.isPowerOfTwo = true;
        m_renderTexture.filterMode = FilterMode.Bilinear;
        m_renderTexture.generateMips = false;
        m_renderTexture.hideFlags = HideFlags.DontSave;
        m_renderTexture.wrapMode = TextureWrapMode.Clamp;

        m_renderTexture.Create();

        // set test texture on our projection material (Projector component of camera will use this)
        m_projectionMaterial.SetTexture("_ShadowTex", m_renderTexture);
        // Only unreachable regions override these two shader properties.
        if (m_unreachable == true)
        {
            m_projectionMaterial.SetFloat("_ColourMultiplier", 0.0f);
            m_projectionMaterial.SetFloat("_AlphaMultiplier", 1.2f);
        }
        
        m_cameraGO = new GameObject("Fog Of War Camera");
        m_cameraGO.transform.parent = this.transform;
        m_cameraGO.transform.localScale = Vector3.one;

        m_cameraGO.layer = gameObject.layer;

        m_camera = m_cameraGO.AddComponent<Camera>();
 
        // The camera sees only the temp layer, so the rendered texture holds nothing but this
        // region's mesh.
        m_camera.cullingMask = 1 << m_tempLayer;
        m_camera.clearFlags = CameraClearFlags.Color;
        m_camera.backgroundColor = Color.black; 
        m_camera.orthographic = true;
        // Orthographic size is half the view height; in the example, 6 covers a 12-unit square.
        m_camera.orthographicSize = textureScale/2;
        m_camera.aspect = 1.0f;

        m_camera.nearClipPlane = 0.01f;
        m_camera.useOcclusionCulling = true;
        m_camera.hdr = false;
        m_camera.targetTexture = m_renderTexture;
        m_camera.enabled = false; // disable by default, so we only render when FOW changes
        
        // The projector copies the camera's aspect, clip and orthographic settings, so the
        // captured texture lands back on the same area it was taken from.
        m_projector = m_cameraGO.AddComponent<Projector>();
        m_projector.aspectRatio = m_camera.aspect;
        m_projector.nearClipPlane = m_camera.nearClipPlane;
        m_projector.fieldOfView = m_camera.fieldOfView;
        m_projector.material = m_projectionMaterial;
        m_projector.orthographic = m_camera.orthographic;
        m_projector.orthographicSize = m_camera.orthographicSize;
        m_projector.ignoreLayers = 1 << LayerMask.NameToLayer("NoProjector") | 1 << LayerMask.NameToLayer("NoRender");

        m_projector.enabled = m_unreachable; // only projecting for unreachable FOW

        // The camera's forward axis points straight down.
        m_camera.transform.rotation = Quaternion.LookRotation(Vector3.down);
        m_camera.transform.position = transform.TransformPoint(bounds.center); // center camera over patch
        // Because forward is down, negative local Z is world up, so the camera ends up
        // cameraHeight above the bounds centre.
        m_camera.transform.Translate(0, 0, -cameraHeight, Space.Self); // lower camera down the y axis to be slightly above the top bounds of the patch

        // The far plane reaches from the camera past the lowest vertex. In the example, the camera
        // sits 1.1 above the centre and sees 3.1 units down, which ends 1 unit below the lowest
        // vertex at unit scale.
        m_camera.farClipPlane = m_projector.farClipPlane = cameraHeight + projectorHeight;
    }

    /// <summary>
    /// Temporarily switches the mesh to the white material on the temp layer, renders once, then
    /// restores the transparent material and the region's own layer for normal display.
    /// </summary>
    void RenderCamera()
    {
        m_meshRenderer.material = m_whiteMaterial;
        m_geometry.layer = m_tempLayer;

        m_camera.Render();

        m_meshRenderer.material = m_transparentMaterial;
        m_geometry.layer = gameObject.layer;
    }

    //when the application is stopped
    void OnDestroy()
    {
        // Remove collider from registry
        if (m_meshCollider != null)
        {
            // Releases only what this instance created; the static original materials stay loaded
            // for other regions. The null checks cover edit mode, where no render data is built.
            ColliderRegistry<FogOfWarRegion>.UnregisterCollider(m_meshCollider);
        }

        // Delete debug mesh
        if (m_debugDrawMesh != null)
        {
            Destroy(m_debugDrawMesh);
            m_debugDrawMesh = null;
        }

        // Delete mats
        if (m_whiteMaterial != null)
        {
            Destroy(m_whiteMaterial);
            m_whiteMaterial = null;
        }
        if (m_transparentMaterial != null)
        {
            Destroy(m_transparentMaterial);
            m_transparentMaterial = null;
        }
        if (m_projectionMaterial != null)
        {
            Destroy(m_projectionMaterial);
            m_projectionMaterial = null;
        }

        // Delete render texture
        if (m_renderTexture != null)
        {
            Destroy(m_renderTexture);
            m_renderTexture = null;
        }
    }
}
