/*
 * Renders a chosen set of layers from the viewpoint of whichever camera is processing it, into a
 * square colour texture. That texture is then blitted through a BlitDepth material into a second,
 * HDR texture. A ScreenOverlay added to the game camera can composite both textures. Every enabled
 * instance sits in the static m_all, and ProcessAll calls Process on each of them for a given
 * camera. CreateObjects lazily builds one hidden, disabled copy camera (plus an optional overlay)
 * per source camera and rebuilds the textures when m_textureSize changes. A static call counter
 * blocks re-entry while a copy camera renders, and OnDestroy frees the textures, copy cameras and
 * overlays.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

public class RenderToTexture : MonoBehaviour
{
	public bool m_enableFlareLayer = true;
	public int m_textureSize = 1024;
	public bool m_clearToTransparent = false;
	/// <summary>
	/// Layers the copy cameras render; Process applies this as their culling mask.
	/// </summary>
	public LayerMask m_layers = 0;
    public UnityEngine.Shader m_overlayShader;              // The overlay shader for this render to texture.
    public ScreenOverlay.OverlayBlendMode m_overlayBlendMode = ScreenOverlay.OverlayBlendMode.Overlay; 
    public float m_overlayIntensity = 1.0f;     

    class CameraData
    {
        public Camera m_camera;
        public ScreenOverlay m_screenOverlay;
    }

    public RenderTexture targetTexture { get; private set; }
    public RenderTexture depthTexture { get; private set; }
	private Dictionary<Camera, CameraData> m_cameras = new Dictionary<Camera, CameraData>();
    private Material m_depthBlitMaterial;
    /// <summary>
    /// Caches the Skybox component per camera for all instances; a camera without one is cached as
    /// null too.
    /// </summary>
    private static Dictionary<Camera, Skybox> m_skyboxCache = new Dictionary<Camera, Skybox>();

    /// <summary>
    /// When set, only cameras whose target is this object are processed; null allows any camera.
    /// </summary>
    private GameObject m_cameraTarget = null;

	private int m_oldTextureSize;

    /// <summary>
    /// Counts Process calls currently inside camera.Render, across all instances.
    /// </summary>
    private static int s_callCount = 0;

    private static RenderToTexture[] m_all = new RenderToTexture[0];

    public static void ProcessAll(Camera cam, CameraBase cameraBase)
    {
        int count = m_all.Length;
        for (int i = 0; i < count; ++i)
        {
            m_all[i].Process(cam, cameraBase);
        }
    }

    public void Process (Camera cam, CameraBase cameraBase)
	{
        // A nonzero count means this call is nested inside another instance's render, so it is
        // skipped.
        if (enabled == false || s_callCount != 0)
        {
            return;
        }

        if (cam == null)
        {
            return;
        }

        if (m_cameraTarget != null)
        {
            if (cameraBase == null || cameraBase.GetTarget() != m_cameraTarget)
            {
                return;
            }
        }

        CameraData cd;
        if (CreateObjects(cam, out cd) == false)
        {
            return;
        }

        s_callCount++;
        Camera camera = cd.m_camera;
        UpdateCameraModes(cam, camera);
        // The copy takes the source's view matrix and pose, so its image lines up with the source
        // view.
        camera.worldToCameraMatrix = cam.worldToCameraMatrix;
        camera.cullingMask = m_layers.value;
        camera.targetTexture = targetTexture;
        camera.transform.position = cam.transform.position;
        camera.transform.rotation = cam.transform.rotation;
        ScreenOverlay screenOverlay = cd.m_screenOverlay;
        if (screenOverlay != null)
        {
            // With a target set, the overlay shows only on the camera following that target;
            // without a target it always shows.
            if (m_cameraTarget != null)
            {
                if (cameraBase != null && cameraBase.GetTarget() == m_cameraTarget)
                {
                    screenOverlay.enabled = true;
                }
                else
                {
                    screenOverlay.enabled = false;
                }
            }
            else
            {
                screenOverlay.enabled = true;
            }

            if (screenOverlay.enabled  == true)
            {
                screenOverlay.texture = targetTexture;
                screenOverlay.depthTexture = depthTexture;
                screenOverlay.blendMode = m_overlayBlendMode;
                screenOverlay.intensity = m_overlayIntensity;
            }
        }

        // Renders into targetTexture, then blits it through the depth material into depthTexture;
        // the counter drops only after both steps.
        camera.Render();
        Graphics.Blit(targetTexture, depthTexture, m_depthBlitMaterial);
        s_callCount--;
    }

    /// <summary>
    /// Sets the target filter that Process checks; null removes the filter.
    /// </summary>
    public void Reset(GameObject cameraTarget)
    {
        m_cameraTarget = cameraTarget;
    }

    /// <summary>
    /// Turning the component off runs OnDisable, which hides the overlays and removes this instance
    /// from m_all.
    /// </summary>
    public void DisableRequest()
    {
        enabled = false;
    }

    private void OnEnable()
    {
        Helpers.AddToArray(ref m_all, this);
    }

    private void OnDisable()
    {
        
        // The overlays live on the game cameras, so they must be switched off to stop compositing
        // while this component is disabled.
        foreach(KeyValuePair<Camera, CameraData> cameraData in m_cameras)
        {
            if (cameraData.Value.m_screenOverlay != null)
            {
                cameraData.Value.m_screenOverlay.enabled = false;
            }
        }
        Helpers.RemoveFromArrayQuick(ref m_all, this);
    }

    private void OnDestroy()
	{
		// Clean up
		if (targetTexture != null)
		{
			Destroy(targetTexture);
			targetTexture = null;
		}
		if (depthTexture != null)
		{
			Destroy(depthTexture);
			depthTexture = null;
		}

		// Go through all the cameras
		foreach (KeyValuePair<Camera, CameraData> cd in m_cameras)
		{
			CameraData cameradata = cd.Value;
			Destroy(cameradata.m_camera.gameObject);

            // Clean up if needed
            if (cameradata.m_screenOverlay != null)
            {
                Destroy(cameradata.m_screenOverlay);
            }
		}
		m_cameras.Clear();
	}

    private Skybox GetSkybox(Camera cam)
    {
        Skybox skybox;
        if (m_skyboxCache.TryGetValue(cam, out skybox) == false)
        {
            skybox = cam.GetComponent<Skybox>();
            m_skyboxCache.Add(cam, skybox);
        }
        return skybox;
    }

    private void UpdateCameraModes(Camera src, Camera dest)
	{
        dest.clearFlags = src.clearFlags;
        dest.backgroundColor = src.backgroundColor;
        // Transparent clearing overrides the source's clear settings. Otherwise a skybox clear
        // copies the source's skybox material, or disables the copy's skybox when the source has
        // no skybox or material.
        if (m_clearToTransparent == true)
        {
            dest.clearFlags = CameraClearFlags.SolidColor;
            dest.backgroundColor = Color.clear;
        }
        else if (dest.clearFlags == CameraClearFlags.Skybox)
		{
            Skybox oldSkybox = GetSkybox(src);
            Skybox destSkybox = GetSkybox(dest);
            
			if (!oldSkybox || !oldSkybox.material)
			{
				destSkybox.enabled = false;
			}
			else
			{
				destSkybox.enabled = true;
				destSkybox.material = oldSkybox.material;
			}
        }

        // Clip planes and projection settings always follow the source camera.
        dest.farClipPlane  = src.farClipPlane;
        dest.nearClipPlane = src.nearClipPlane;
        dest.orthographic  = src.orthographic;
        dest.fieldOfView   = src.fieldOfView;
        dest.aspect        = src.aspect;
        dest.orthographicSize = src.orthographicSize;
	}

    /* Just to cause a spike in main thread when we expect it */
    public void WarmUpCamera(Camera cam)
    {
        CameraData cd;
        // Builds the textures and copy camera now, without rendering anything.
        CreateObjects(cam, out cd, true);
    }

    private bool CreateObjects(Camera currentCamera, out CameraData cd, bool warmingUp = false)
    {
        cd = null;
        // The textures are rebuilt when missing or when m_textureSize has changed; for example,
        // changing 1024 to 512 destroys both and creates 512 by 512 ones.
        if ((targetTexture == null) || m_oldTextureSize != m_textureSize)
        {
            if (targetTexture != null)
            {
                Destroy(targetTexture);
            }

            if (depthTexture != null)
            {
                Destroy(depthTexture);
            }

            // The colour target has a 16-bit depth buffer; the depth texture below has none and
            // uses a linear HDR format.
            targetTexture = new RenderTexture(m_textureSize, m_textureSize, 16);
            targetTexture.name = "__RenderToTexture" + GetInstanceID();
            targetTexture.isPowerOfTwo = true;
            targetTexture.hideFlags = HideFlags.DontSave;

            depthTexture = new RenderTexture(m_textureSize, m_textureSize, 0, RenderTextureFormat.DefaultHDR, RenderTextureReadWrite.Linear);
            depthTexture.name = "__RenderToTextureDepth" + GetInstanceID();
            depthTexture.isPowerOfTwo = true;
            depthTexture.hideFlags = HideFlags.DontSave;

            m_depthBlitMaterial = Resources.Load("Materials/BlitDepth", typeof(Material)) as Material;

			m_oldTextureSize = m_textureSize;
		}

		// Create the camera for this skybox
		m_cameras.TryGetValue(currentCamera, out cd);
		if (cd == null)
		{
			GameObject go = new GameObject("RenderToTexture Camera id" + GetInstanceID() + " for " + currentCamera.GetInstanceID(), typeof(Camera), typeof(Skybox));
			Camera cameraCopy = go.GetComponent<Camera>();
			cameraCopy.CopyFrom(currentCamera);
			// The copy is disabled so that it renders only when Process calls Render.
			cameraCopy.enabled = false;
			cameraCopy.transform.position = transform.position;
			cameraCopy.transform.rotation = transform.rotation;
			if (m_enableFlareLayer)
			{
				cameraCopy.gameObject.AddComponent<FlareLayer>();
			}
            cameraCopy.hdr = currentCamera.hdr;
			cameraCopy.depthTextureMode |= DepthTextureMode.Depth;
			// Hidden from the hierarchy and never saved with the scene.
			go.hideFlags = HideFlags.HideAndDontSave;

            // Pro config the camera
            if (currentCamera.GetComponent<CameraPostProConfig>() != null)
            {
                cameraCopy.gameObject.AddComponent<CameraPostProConfig>().LoadConfig();
            }

            // Add the overlay
            bool overlayPresent = m_overlayShader != null;
            ScreenOverlay screenOverlay = null;
            if (overlayPresent == true)
            {
                CameraBase cameraBase = CameraBase.GetCameraBase(currentCamera);
                // During warm-up the CameraBase lookup may find nothing, so the component on the
                // camera is used instead.
                if (cameraBase == null && warmingUp == true)
                {
                    cameraBase = currentCamera.GetComponent<CameraBase>();
                }
                if (cameraBase != null && cameraBase is GameCamera)
                {
                    // The overlay goes on the game camera itself, not on the copy, so it
                    // composites the rendered textures over that camera's image.
                    screenOverlay = cameraBase.gameObject.AddComponent<ScreenOverlay>();
                    screenOverlay.blendMode = m_overlayBlendMode;
                    screenOverlay.intensity = m_overlayIntensity;
                    screenOverlay.overlayShader = m_overlayShader;
                }
            }

            // Create the camera data
            cd = new CameraData {m_camera = cameraCopy, m_screenOverlay = screenOverlay};
			m_cameras.Add(currentCamera, cd);
		}
        return cd != null;
    }
}
