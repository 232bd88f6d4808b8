using System;
using UnityEngine;

/// <summary>
/// "Central" class for the cone of vision; if this ends up with some sophistication, it may need to become its own object.
/// </summary>
public class SecurityCameraVisionCone : IDisposable
{
    private GameObject m_visionGO;

    /// <summary>
    /// Loaded from Resources on the first Init only, then shared by every cone as the template each
    /// cone clones.
    /// </summary>
    private static Material m_visionMaterialORIG = null;

    // Instance copy of m_visionMaterialORIG
    private Material m_visionMaterial;

    private MeshRenderer m_visionMeshRenderer;

    // Mesh instance
    private Mesh m_mesh;

    // The colour of a transparent side of the cone
    private Color32 m_colourSideRGBA;

    // The colour of a 'line' or border of a transparent side of the cone
    private Color32 m_colourLineRGBA;

    /// <summary>
    /// Initialise the vision cone GameObject
    /// </summary>
    /// <param name="fov">Field of view in degrees</param>
    /// <param name="frontDistance">Distance from the centre of the camera to the front of the cone</param>
    /// <param name="backDistance">Distance from the centre of the camera to the back of the cone</param>
    /// <param name="colourSideRGBA">The colour of a transparent side of the cone</param>
    /// <param name="colourLineRGBA">The colour of a 'line' or border of a transparent side of the cone</param>
    /// <param name="parentGO">Parent GameObject of the cone</param>
    public void Init(Vector2 fov, float frontDistance, float backDistance, Color32 colourSideRGBA, Color32 colourLineRGBA, GameObject parentGO)
    {
        // Instance the material, we need material instances to set state for each individual vision cone otherwise we'd end up with all
        // cones being the colour that was set last.

        if (m_visionMaterialORIG == null)
        {
            m_visionMaterialORIG = Resources.Load<Material>("Materials/SecurityCameraVisionCone");
        }

        if (m_visionMaterialORIG != null)
        {
            m_visionMaterial = UnityEngine.Object.Instantiate(m_visionMaterialORIG);
        }

        // Build individual mesh
        m_mesh = new Mesh();

        // Apex plus four corners, fanned into four triangles
        var vertices = new Vector3[5];

        // Vertices 1-2 use +fov.y at frontDistance and 3-4 use -fov.y at backDistance, so the
        // corners run round the rim in order 1, 2, 3, 4 as the triangle fan below expects.
        vertices[0] = new Vector3(0.0f, 0.0f, 0.0f);    // Apex position

        // Up vertices
        vertices[1] = SecurityCameraBehaviour.RotateVertex(Quaternion.identity, -fov.x, fov.y, frontDistance);
        vertices[2] = SecurityCameraBehaviour.RotateVertex(Quaternion.identity, fov.x, fov.y, frontDistance);

        // Down vertices
        vertices[3] = SecurityCameraBehaviour.RotateVertex(Quaternion.identity, fov.x, -fov.y, backDistance);
        vertices[4] = SecurityCameraBehaviour.RotateVertex(Quaternion.identity, -fov.x, -fov.y, backDistance);

        // The apex is at v 0 and every rim corner at v 1, with u 0 on the -fov.x corners and 1 on
        // the +fov.x ones, so v runs from apex to rim along each side.
        Vector2[] uv = new Vector2[5];

        // [0] Apex position
        uv[0] = new Vector2(0.0f, 0.0f);

        // Up vertices
        uv[1] = new Vector2(0.0f, 1.0f);
        uv[2] = new Vector2(1.0f, 1.0f);

        // Down vertices
        uv[3] = new Vector2(0.0f, 1.0f);
        uv[4] = new Vector2(1.0f, 1.0f);

        // Four side faces share the apex, and the rim is left open with no cap face.
        int[] tris =
        {
            0, 1, 2,
            0, 2, 3,
            0, 3, 4,
            0, 4, 1
        };

        m_mesh.vertices = vertices;
        m_mesh.uv = uv;
        m_mesh.triangles = tris;

        m_colourSideRGBA = colourSideRGBA;
        m_colourLineRGBA = colourLineRGBA;

        // Alter the stored side colour so the SetColour call below always applies the colours.
        int r = (m_colourSideRGBA.r > 0) ? 0 : 1;
        // For example, a requested red of 68 is stored as 0 and a red of 0 is stored as 1, so the
        // stored value never equals the requested one.
        m_colourSideRGBA.r = System.Convert.ToByte(r);

        m_mesh.RecalculateNormals();
        m_mesh.RecalculateBounds();
        m_mesh.Optimize();

        // Instance the vision GameObject and set its parent and have it spawn in the right place.
        m_visionGO = new GameObject("Vision");
        
        // Assigning parent keeps the world pose, so the local values are reset below to put the
        // cone on the parent's origin.
        m_visionGO.transform.parent = parentGO.transform;

        // Reset LocalPosition, LocalRotation and LocalScale to the defaults
        m_visionGO.transform.localPosition = Vector3.zero;
        m_visionGO.transform.localRotation = Quaternion.identity;
        m_visionGO.transform.localScale = Vector3.one; // Use the same scale as the parent for its own

        // Takes the parent's layer so layer-based culling treats the cone like its parent.
        m_visionGO.layer = parentGO.layer;

        // Add mesh renderer, assign prepared material
        m_visionMeshRenderer = m_visionGO.AddComponent<MeshRenderer>();
        m_visionMeshRenderer.material = m_visionMaterial;

        // Turn off any support for shadows etc
        m_visionMeshRenderer.receiveShadows = false;
        m_visionMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        // Assign the mesh
        MeshFilter mf = m_visionGO.AddComponent<MeshFilter>();
        mf.sharedMesh = m_mesh;

        // Initialise the vision GO to be setup for multi-floor layering
        MultiFloorIgnoreRaycastNoProjector.NextMesh = m_mesh;
        // NextMesh is assigned before AddComponent so it is already set when the new component
        // initialises.
        m_visionGO.AddComponent<MultiFloorIgnoreRaycastNoProjector>();

        // Passes the caller's colours rather than the altered stored ones, so the comparison in
        // SetColour sees a difference.
        SetColour(colourSideRGBA, colourLineRGBA);
    }

    ~SecurityCameraVisionCone()
    {
        Dispose();
    }

    /// <summary>
    /// Frees only the mesh and the material instance; the Vision GameObject goes with its parent.
    /// Nulling the fields makes a second call, such as from the finalizer, do nothing.
    /// </summary>
    public void Dispose()
    {
        if (m_mesh != null)
        {
            UnityEngine.Object.Destroy(m_mesh);
            m_mesh = null;
        }

        if (m_visionMaterial != null)
        {
            UnityEngine.Object.Destroy(m_visionMaterial);
            m_visionMaterial = null;
        }
    }

    /// <summary>
    /// Does nothing before Init has created the GameObject.
    /// </summary>
    public void SetActive(bool set)
    {
        if (m_visionGO != null)
        {
            m_visionGO.SetActive(set);
        }
    }

    /// <summary>
    /// Only a change in the side colour triggers an update. A new line colour with an unchanged
    /// side colour is neither applied nor stored.
    /// </summary>
    public void SetColour(Color32 colourSideRGBA, Color32 colourLineRGBA)
    {
        if (colourSideRGBA.r != m_colourSideRGBA.r || colourSideRGBA.g != m_colourSideRGBA.g || colourSideRGBA.b != m_colourSideRGBA.b || colourSideRGBA.a != m_colourSideRGBA.a)
        {
            m_colourSideRGBA = colourSideRGBA;
            m_colourLineRGBA = colourLineRGBA;

            m_visionMaterial.SetColor("_SideColor", m_colourSideRGBA);
            m_visionMaterial.SetColor("_LineColor", m_colourLineRGBA);
        }
    }
}
