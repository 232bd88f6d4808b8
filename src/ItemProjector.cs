using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An item location projector.
/// </summary>
public class ItemProjector : System.IDisposable
{
    // Constants.
    private const int m_cookieTextureSize = 1024;

    // Shader material to use as the source for all projector materials.
    private static Material m_sourceProjectionMaterial = null;

    // Global data
    private static Dictionary<string, DataBase> m_globalData = new Dictionary<string, DataBase>(System.StringComparer.Ordinal);

    // Preload resources
    private static Dictionary<string, Object> m_preloadedResources = new Dictionary<string, Object>(System.StringComparer.Ordinal);
    private static Dictionary<string, int> m_computeShaderKernels = new Dictionary<string, int>(System.StringComparer.Ordinal);
    private static bool m_preloadResourcesDone = false;
    private static int[] m_outputTextureDimensions = new int[2];

    /// <summary>
    /// Gameobject to attach the projector component to.
    /// </summary>
    private GameObject m_projectorGO = null;

    /// <summary>
    /// Projector component.
    /// </summary>
    private Projector m_projector = null;

    /// <summary>
    /// Projector material.
    /// </summary>
    private Material m_projectionMaterial = null;

    /// <summary>
    /// Parent item.
    /// </summary>
    private GameObject m_parentGO = null;

    /// <summary>
    /// Distance from item to projector.
    /// </summary>
    private float m_distanceUp = 0f;

    /// <summary>
    /// Type of projector.
    /// </summary>
    private ProjectorType m_type;

    /// <summary>
    /// Cookie render texture.
    /// </summary>
    private RenderTexture m_cookieTexture = null;

    /// <summary>
    /// Whether computes require updating.
    /// </summary>
    private bool m_requiresCompute = false;

    /// <summary>
    /// How long the projector has been active.
    /// </summary>
    private float m_timeActive = 0f;

    /// <summary>
    /// Projector texture set.
    /// </summary>
    private DataBase m_localData = null;

    /// <summary>
    /// The layer that the projector is attached to. Which will define the floors that should not be affected by the projector.
    /// </summary>
    private IMultiFloorLayer m_layerObj = null;

    /// <summary>
    /// The multiplier for the cookie texture radius.
    /// </summary>
    private float m_radiusScaler = 1.0f;

    /// <summary>
    /// Time within m_timeActive at which this mine's outer circle starts moving; float.MaxValue means it has not started.
    /// </summary>
    private float m_mineMoveOutTime = float.MaxValue;

    /// <summary>
    /// Sets the overall alpha of the projector material.
    /// </summary>
    /// <param name="alpha">Alpha value to use.</param>
    public void SetProjectorAlpha(float alpha)
    {
        // Body hider has its own animation behaviour through update.
        if(m_type != ProjectorType.BodyHider)
        {
            InternalSetProjectorAlpha(alpha);
        }
    }

    /// <summary>
    /// Sets the size multiplier for the projected cookie texture.
    /// </summary>
    /// <param name="radiusScaler">Cookie texture multiplier.</param>
    public void SetProjectorRadiusScaler(float radiusScaler)
    {
        m_radiusScaler = radiusScaler;
    }

    private void InternalSetProjectorAlpha(float alpha)
    {
        if(m_projector != null)
        {
            m_projector.material.color = new Color(m_projector.material.color.r, m_projector.material.color.g, m_projector.material.color.b, alpha);
        }
    }

    /// <summary>
    /// Obtains the identifier used to index the data for a given type of projector and texture prepend name.
    /// </summary>
    /// <param name="type">Projector type to use.</param>
    /// <param name="texturePrependName">The texture prepend name to use.</param>
    /// <returns></returns>
    public static string GetIdentifier(ProjectorType type, string texturePrependName)
    {
        // The prefix comes first, e.g. "Sticky" with Grenade gives "StickyGrenade".
        return texturePrependName + type.ToString();
    }

    /// <summary>
    /// Gets the data for a given projector type.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="texturePrependName"></param>
    /// <returns></returns>
    private static DataBase GetData(ProjectorType type, string texturePrependName)
    {
        DataBase data = null;

        string identifier = GetIdentifier(type, texturePrependName);

        // Data is built once per identifier and reused; an unknown type such as NUM leaves data
        // null, and that null is cached too.
        if(!m_globalData.TryGetValue(identifier, out data))
        {
            switch(type)
            {
                case ProjectorType.Grenade:
                {
                    data = new GrenadeData
                    {
                        m_computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/GrenadeCompute"),
                        m_computeShaderKernel = GetShaderKernel("GrenadeCookieCompute"),
                        m_projectionTexture = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "GrenadeProjection")
                    };
                }
                break;
                case ProjectorType.Distraction:
                {
                    data = new DistractionData
                    {
                        m_computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/DistractionCompute"),
                        m_computeShaderKernel = GetShaderKernel("DistractionCookieCompute"),
                        m_centerTexture1 = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "DistractionCenterProjection1"),
                        m_centerTexture2 = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "DistractionCenterProjection2"),
                        m_outerTexture = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "DistractionOuterProjection"),
                    };
                }
                break;
                case ProjectorType.Mine:
                {
                    data = new MineData
                    {
                        m_computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/MineCompute"),
                        m_computeShaderKernel = GetShaderKernel("MineCookieCompute"),
                        m_centerTexture1 = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "MineCenterProjection1"),
                        m_centerTexture2 = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "MineCenterProjection2"),
                        m_outerTexture = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "MineOuterProjection"),
                        m_moveOutTime = float.MaxValue,
                    };
                }
                break;
                case ProjectorType.BodyHider:
                {
                    data = new BodyHiderData
                    {
                        m_computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/BodyHiderCompute"),
                        m_computeShaderKernel = GetShaderKernel("BodyHiderCookieCompute"),
                        m_outerTexture = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "BodyHiderOuterProjection"),
                    };
                }
                break;
                case ProjectorType.Audio:
                {
                    data = new AudioData
                    {
                        m_computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/AudioCompute"),
                        m_computeShaderKernel = GetShaderKernel("AudioCookieCompute"),
                        m_outerTexture = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "AudioOuterProjection")
                    };
                }
                break;
                case ProjectorType.DistractionGrenade:
                {
                    data = new DistractionGrenadeData
                    {
                        m_computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/DistractionGrenadeCompute"),
                        m_computeShaderKernel = GetShaderKernel("DistractionGrenadeCookieCompute"),
                        m_centerTexture1 = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "DistractionCenterProjection1"),
                        m_centerTexture2 = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "DistractionCenterProjection2"),
                        m_outerTexture = GetPreLoadedResource<Texture>("Materials/Textures/" + texturePrependName + "DistractionOuterProjection"),
                        m_projectionTexture = GetPreLoadedResource<Texture>("Materials/Textures/GrenadeProjection"),
                    };
                }
                break;
            }

            m_globalData.Add(identifier, data);
        }

        return data;
    }

    /// <summary>
    /// Initializes and creates a new projector.
    /// </summary>
    /// <param name="type">Type of projector.</param>
    /// <param name="parentGO">Parent game object to copy the footprint from.</param>
    /// <param name="distanceUp">Height above the player.</param>
    /// <param name="projectorSize">Size of projector.</param>
    /// <param name="texturePrependName">Player id string to prepend to all textures used by the projector.</param>
    public void Init(IMultiFloorLayer layerObj, ProjectorType type, GameObject parentGO, float distanceUp, float distanceDown, float projectorSize, string texturePrependName)
    {
        m_layerObj = layerObj; // Required for doing the compute as we need to know the layer
        m_type = type;

        PreloadResources();

        // Each projector gets its own copy of the material so alpha and cookie changes stay per
        // instance; the source material is shared and never changed here.
        m_projectionMaterial = GameObject.Instantiate(m_sourceProjectionMaterial);
        // The returned data is shared by every projector with the same type and prepend name, so
        // state stored on it is seen by all of them.
        m_localData = GetData(m_type, texturePrependName);

        // Cookie texture
        m_cookieTexture = new RenderTexture(m_cookieTextureSize, m_cookieTextureSize, 0);
        m_cookieTexture.isPowerOfTwo = true;
        m_cookieTexture.filterMode = FilterMode.Bilinear;
        m_cookieTexture.generateMips = false;
        // Random write must be set before Create() so the compute shader can write into the cookie
        // as its output texture.
        m_cookieTexture.enableRandomWrite = true;
        m_cookieTexture.anisoLevel = 16;
        m_cookieTexture.hideFlags = HideFlags.DontSave;
        m_cookieTexture.wrapMode = TextureWrapMode.Clamp;
        m_cookieTexture.Create();

        // The cookie is bound once here; later compute dispatches redraw into the same texture, so
        // the material needs no rebinding.
        m_projectionMaterial.SetTexture("_ShadowTex", m_cookieTexture);

        m_projectorGO = new GameObject("Projector");
        m_parentGO = parentGO;
        m_distanceUp = distanceUp;
        SetPositionFromParent();
        // Rotating 90 degrees about X points the projector straight down onto the floor below the
        // item.
        m_projectorGO.transform.rotation = Quaternion.Euler(90, 0, 0);
        m_projectorGO.transform.localScale = Vector3.one;
        m_projector = m_projectorGO.AddComponent<Projector>();
        m_projector.aspectRatio = 1f;
        m_projector.nearClipPlane = 0f;
        // The clip range starts at the projector, distanceUp above the item, and ends distanceDown
        // below the item.
        m_projector.farClipPlane = distanceUp + distanceDown;
        m_projector.material = m_projectionMaterial;
        m_projector.orthographic = true;
        // The 0.7 added to projectorSize widens the projected area beyond the requested size.
        m_projector.orthographicSize = projectorSize + 0.7f;//HARCODED
        // -1 sets every bit, so all layers are ignored until Update clears the bits for the wanted
        // floors.
        m_projector.ignoreLayers = -1;
        m_requiresCompute = true;
        m_timeActive = 0f;
    }

    /// <summary>
    /// Obtains pre-loaded resource data.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="path"></param>
    /// <returns></returns>
    public static T GetPreLoadedResource<T>(string path) where T : Object
    {
        Object obj = null;

        if(!m_preloadedResources.TryGetValue(path, out obj))
        {
            if(m_preloadResourcesDone)
            {
                // Loading after the preload step still works, but it is logged because it loads
                // from Resources during play.
                Debug.LogWarningFormat("ItemProjector.GetPreLoadedResource called for '{0}' after PreloadResources", path);
            }
                
            // A failed load stores null under the path, so a missing resource is not looked up
            // again and later calls return null.
            obj = Resources.Load(path);
            m_preloadedResources.Add(path, obj);
        }

        // Returns null if the resource is missing or is not of type T.
        return obj as T;
    }

    /// <summary>
    /// Gets the kernel id from a loaded compute shader.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private static int GetShaderKernel(string path)
    {
        int kernelId;

        if(!m_computeShaderKernels.TryGetValue(path, out kernelId))
        {
            // -1 marks a kernel that was never registered, either because PreloadResources has not
            // run or because its compute shader failed to load.
            kernelId = -1;
        }

        return kernelId;
    }

    /// <summary>
    /// Preloads resources that will be required.
    /// </summary>
    private void PreloadResources()
    {
        // Runs once per process; the static caches persist for every later projector.
        if(!m_preloadResourcesDone)
        {
            // Load source materials
            m_sourceProjectionMaterial = GetPreLoadedResource<Material>("Materials/PlayerIDProjector");

            // Load compute shaders
            ComputeShader computeShader = null;

            computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/GrenadeCompute"); 
            m_computeShaderKernels.Add("GrenadeCookieCompute", computeShader == null ? -1 : computeShader.FindKernel("GrenadeCookieCompute"));

            computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/DistractionCompute");
            m_computeShaderKernels.Add("DistractionCookieCompute", computeShader == null ? -1 : computeShader.FindKernel("DistractionCookieCompute"));

            computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/MineCompute");
            m_computeShaderKernels.Add("MineCookieCompute", computeShader == null ? -1 : computeShader.FindKernel("MineCookieCompute"));

            computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/BodyHiderCompute");
            m_computeShaderKernels.Add("BodyHiderCookieCompute", computeShader == null ? -1 : computeShader.FindKernel("BodyHiderCookieCompute"));

            computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/AudioCompute");
            m_computeShaderKernels.Add("AudioCookieCompute", computeShader == null ? -1 : computeShader.FindKernel("AudioCookieCompute"));

            computeShader = GetPreLoadedResource<ComputeShader>("ComputeShaders/DistractionGrenadeCompute");
            m_computeShaderKernels.Add("DistractionGrenadeCookieCompute", computeShader == null ? -1 : computeShader.FindKernel("DistractionGrenadeCookieCompute"));

            // Load textures
            string[] prependNamesToTry =
            {
                string.Empty, // For backwards compatibility for when textures didn't differentiate between variations.
                "Sticky",
                "Proximity",
                "Stun"
            };

            foreach(string prependName in prependNamesToTry)
            {
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "GrenadeProjection");
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "DistractionCenterProjection1");
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "DistractionCenterProjection2");
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "DistractionOuterProjection");
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "MineCenterProjection1");
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "MineCenterProjection2");
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "MineOuterProjection");
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "BodyHiderOuterProjection");
                GetPreLoadedResource<Texture>("Materials/Textures/" + prependName + "AudioOuterProjection");
            }

            m_preloadResourcesDone = true;
        }
    }

    ~ItemProjector()
    {
        Dispose(false);
    }

    /// <summary>
    /// IDisposable.Dispose implementation for cleaning up objects if allocated or holding references, etc.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose pattern implementation for base classes to use.
    /// </summary>
    /// <param name="disposing">If callee is actually going to dispose, or if we're using a finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
        // If deriving from a base class that also derives from IDisposable
        // remember to call base.Dispose(disposing); to make sure
        // their Dispose(...) is called if it exists.

        if(disposing)
        {
            // We can clean up other C# objects.
        }

        // Clean up unmanaged objects
        if(m_projectorGO != null)
        {
            // Only objects this instance created are destroyed; the shared source material and
            // preloaded resources stay alive.
            GameObject.Destroy(m_projectorGO);
            m_projectorGO = null;
        }

        if(m_cookieTexture != null)
        {
            GameObject.Destroy(m_cookieTexture);
            m_cookieTexture = null;
        }

        if(m_projectionMaterial != null)
        {
            GameObject.Destroy(m_projectionMaterial);
            m_projectionMaterial = null;
        }
    }

    /// <summary>
    /// Notifies the projector that it is now active.
    /// </summary>
    public void Activated()
    {
        switch(m_type)
        {
            case ProjectorType.Grenade:
            {
            }
            break;
            case ProjectorType.Distraction:
            {
            }
            break;
            case ProjectorType.Mine:
            {
                MineData mineData = (m_localData as MineData);
                // Starts the outer circle anim from now: (m_timeActive - m_moveOutTime) / 0.3
                // reaches 1 after 0.3 s.
                m_mineMoveOutTime = m_timeActive;
            }
            break;
            case ProjectorType.BodyHider:
            {
            }
            break;
            case ProjectorType.Audio:
            {
            }
            break;
            case ProjectorType.DistractionGrenade:
            {
            }
            break;
        }

    }

    /// <summary>
    /// Unity's Update implementation for performing an action per frame.
    /// </summary>
    public void Update()
    {
        // While the projector is disabled, time stays reset to 0, so animations restart from the
        // beginning when it is re-enabled.
        if(m_projectorGO != null && m_projector.enabled)
        {
            // Ignore all layers by default.
            m_projector.ignoreLayers = -1;

            // Add the layers that we actually want to be still affected by this projector. Which is the item layer that this projector is attached to and all layers below to properly handle the multiple floor stuff.
            if(m_layerObj != null)
            {
                // Clears the bits for the item's own layer and the floors at and below it, so only
                // those layers receive the projection.
                m_projector.ignoreLayers &= ~IMultiFloorLayerHelpers.GetObjectAndFloorThisAndUnderLayerMask(m_layerObj);
            }

            if(m_requiresCompute)
            {
                // Update shader
                switch(m_type)
                {
                    case ProjectorType.Grenade:
                    {
                        GrenadeData data = (m_localData as GrenadeData);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "ProjectionTexture", data.m_projectionTexture);
                        // The grenade cookie is static, so it is computed once; the spin comes
                        // from transform rotation.
                        m_requiresCompute = false;
                    }
                    break;
                    case ProjectorType.Distraction:
                    {
                        DistractionData data = (m_localData as DistractionData);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "centerTexture1", data.m_centerTexture1);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "centerTexture2", data.m_centerTexture2);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "outerTexture", data.m_outerTexture);
                        const float duration = 0.3f;

                        // Outer circle anim
                        float percent = Mathf.Clamp01((m_timeActive - 1.2f) / 0.3f);
                        m_localData.m_computeShader.SetFloat("outerCircleLerpVal", percent);
                        m_localData.m_computeShader.SetFloat("outerCircleSizeScaler", m_radiusScaler);

                        // Center anim
                        float lerpValue = 0f;

                        // Ping-pong over 'duration': even periods ramp up and odd periods ramp
                        // down. With 0.3, t = 0.1 gives 0.33 and t = 0.45 gives 1 - 0.15/0.3 =
                        // 0.5.
                        if((int)(m_timeActive / duration) % 2 == 0)
                        {
                            lerpValue = (m_timeActive % duration) / duration;
                        }
                        else
                        {
                            lerpValue = 1f - (m_timeActive % duration) / duration;
                        }
                        m_localData.m_computeShader.SetFloat("centerFlashLerpVal", lerpValue);
                    }
                    break;
                    case ProjectorType.Mine:
                    {
                        MineData data = (m_localData as MineData);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "centerTexture1", data.m_centerTexture1);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "centerTexture2", data.m_centerTexture2);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "outerTexture", data.m_outerTexture);
                        const float duration = 0.1f;

                        // Center anim
                        float lerpValue = 0f;

                        // Same ping-pong at 0.1 s, so the mine center flashes faster than the
                        // distraction one.
                        if((int)(m_timeActive / duration) % 2 == 0)
                        {
                            lerpValue = (m_timeActive % duration) / duration;
                        }
                        else
                        {
                            lerpValue = 1f - (m_timeActive % duration) / duration;
                        }
                        m_localData.m_computeShader.SetFloat("centerFlashLerpVal", lerpValue);

                        // Outer circle anim
                        float percent = Mathf.Clamp01((m_timeActive - m_mineMoveOutTime) / 0.3f);
                        m_localData.m_computeShader.SetFloat("outerCircleLerpVal", percent);
                        m_localData.m_computeShader.SetFloat("outerCircleSizeScaler", m_radiusScaler);

                        // The compute keeps running every frame until the outer circle is fully
                        // out, after which the cookie stays frozen.
                        if(percent == 1f)
                        {
                            m_requiresCompute = false;
                        }
                    }
                    break;
                    case ProjectorType.BodyHider:
                    {
                        BodyHiderData data = (m_localData as BodyHiderData);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "outerTexture", data.m_outerTexture);
                        // The body hider circle is drawn full size once; its pulsing comes from
                        // material alpha instead.
                        m_localData.m_computeShader.SetFloat("outerCircleLerpVal", 1f);
                        m_localData.m_computeShader.SetFloat("outerCircleSizeScaler", m_radiusScaler);

                        m_requiresCompute = false;
                    }
                    break;
                    case ProjectorType.Audio:
                    {
                        AudioData data = (m_localData as AudioData);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "outerTexture", data.m_outerTexture);

                        // Outer circle anim
                        float percent = Mathf.Clamp01(m_timeActive / 0.6f);
                        InternalSetProjectorAlpha(1f - percent);
                        m_localData.m_computeShader.SetFloat("outerCircleLerpVal", percent);
                        m_localData.m_computeShader.SetFloat("outerCircleSizeScaler", m_radiusScaler);

                        if(percent == 1f)
                        {
                            m_requiresCompute = false;

                            // HARDCODED (HACK): Disable the projector as we have no idea how long the sound lasts for.
                            SetActive(false);
                        }
                    }
                    break;
                    case ProjectorType.DistractionGrenade:
                    {
                        DistractionGrenadeData data = (m_localData as DistractionGrenadeData);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "centerTexture1", data.m_centerTexture1);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "centerTexture2", data.m_centerTexture2);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "outerTexture", data.m_outerTexture);
                        m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "ProjectionTexture", data.m_projectionTexture);
                        const float duration = 0.3f;

                        // Outer circle anim
                        float percent = Mathf.Clamp01((m_timeActive - 1.2f) / 0.3f);
                        m_localData.m_computeShader.SetFloat("outerCircleLerpVal", percent);
                        m_localData.m_computeShader.SetFloat("outerCircleSizeScaler", m_radiusScaler);

                        // Center anim
                        float lerpValue = 0f;

                        if((int)(m_timeActive / duration) % 2 == 0)
                        {
                            lerpValue = (m_timeActive % duration) / duration;
                        }
                        else
                        {
                            lerpValue = 1f - (m_timeActive % duration) / duration;
                        }
                        m_localData.m_computeShader.SetFloat("centerFlashLerpVal", lerpValue);
                    }
                    break;
                }

                // Common between all calc's
                {
                    // The dimensions go in a static shared array; it is only valid during this
                    // call.
                    m_outputTextureDimensions[0] = m_cookieTexture.width;
                    m_outputTextureDimensions[1] = m_cookieTexture.height;

                    m_localData.m_computeShader.SetTexture(m_localData.m_computeShaderKernel, "outputTexture", m_cookieTexture);
                    m_localData.m_computeShader.SetInts("outputTextureDimensions", m_outputTextureDimensions);
                    // 128 groups per axis over the 1024 texture cookie means each group covers 8
                    // by 8 texels, if the kernel uses 8 by 8 threads.
                    m_localData.m_computeShader.Dispatch(m_localData.m_computeShaderKernel, 128, 128, 1);
                }
            }

            // Update alpha (varies between types)
            switch(m_type)
            {
                case ProjectorType.Grenade:
                {
                }
                break;
                case ProjectorType.Distraction:
                {
                }
                break;
                case ProjectorType.Mine:
                {
                }
                break;
                case ProjectorType.BodyHider:
                {
                    const float duration = 0.25f;

                    // Projector alpha anim
                    float lerpValue = 0f;

                    // Ping-pong alpha with a 0.25 s half-period, so the body hider fades in and
                    // out once every 0.5 s.
                    if((int)(m_timeActive / duration) % 2 == 0)
                    {
                        lerpValue = (m_timeActive % duration) / duration;
                    }
                    else
                    {
                        lerpValue = 1f - (m_timeActive % duration) / duration;
                    }
                    InternalSetProjectorAlpha(lerpValue);
                }
                break;
                case ProjectorType.Audio:
                {
                }
                break;
                case ProjectorType.DistractionGrenade:
                {
                }
                break;
            }

            // Time advances after the shaders have read it, so the first active frame animates
            // from t = 0.
            m_timeActive += Time.deltaTime;

            // animate rotation
            if(m_type == ProjectorType.Grenade || m_type == ProjectorType.DistractionGrenade)
            {
                // 60 degrees per second gives one full turn every 6 seconds; forward is the
                // projection axis after the 90 degree X tilt.
                m_projectorGO.transform.Rotate(Vector3.forward, 60f * Time.deltaTime);
            }

            // Repositioned every frame so the projector follows its item.
            SetPositionFromParent();
        }
        else
        {
            m_timeActive = 0f;
        }
    }

    /// <summary>
    /// Sets the position above the item from the parent GO attached when instantiated/initialized.
    /// </summary>
    private void SetPositionFromParent()
    {
        if(m_projectorGO != null)
        {
            m_projectorGO.transform.position = m_parentGO.transform.position + Vector3.up * m_distanceUp;
        }
    }

    /// <summary>
    /// Enables/disables the projector.
    /// </summary>
    /// <param name="set">True for on, false for off.</param>
    public void SetActive(bool set)
    {
        if(m_projector != null)
        {
            m_projector.enabled = set;
        }

        if(!set)
        {
            // Disabling marks the cookie for recompute and restarts the timer, so the next
            // activation replays the animation.
            m_requiresCompute = true;
            m_timeActive = 0f;
            m_mineMoveOutTime = float.MaxValue;
        }
    }

    /// <summary>
    /// Checks if the projector is active or not
    /// </summary>
    /// <returns>True if the projector is active in the scene, otherwise false</returns>
    public bool IsActive()
    {
        return m_projector != null && m_projector.enabled;
    }

    // Types of projector
    public enum ProjectorType
    {
        Grenade = 0, // sticky grenade
        Distraction, // noise maker (alarm)
        Mine, // proximity grenade
        BodyHider, // body hider
        Audio,
        DistractionGrenade, // stun grenade
        /// <summary>
        /// NUM is a count marker, not a real type; GetData builds no data for it.
        /// </summary>
        NUM
    }

    /// <summary>
    /// Specific data to each projector.
    /// </summary>
    public class DataBase
    {
        public ComputeShader m_computeShader;
        public int m_computeShaderKernel;
    }

    private class GrenadeData : DataBase
    {
        public Texture m_projectionTexture;
    }

    private class DistractionData : DataBase
    {
        public Texture m_centerTexture1;
        public Texture m_centerTexture2;
        public Texture m_outerTexture;
    }

    private class DistractionGrenadeData : DataBase
    {
        public Texture m_centerTexture1;
        public Texture m_centerTexture2;
        public Texture m_outerTexture;
        public Texture m_projectionTexture;
    }

    private class MineData : DataBase
    {
        public Texture m_centerTexture1;
        public Texture m_centerTexture2;
        public Texture m_outerTexture;
        /// <summary>
        /// Time within m_timeActive at which the outer circle starts moving; float.MaxValue means
        /// it has not started.
        /// </summary>
        public float m_moveOutTime;
    }

    private class BodyHiderData : DataBase
    {
        public Texture m_outerTexture;
    }

    private class AudioData : DataBase
    {
        public Texture m_outerTexture;
    }
}
