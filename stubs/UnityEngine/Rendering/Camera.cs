// Stand-in for the Unity engine: Camera (real projection maths), Light, Projector, Skybox and other scene renderers' settings.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
    public enum LightType { Spot, Directional, Point, Area }

    public class Camera : Behaviour
    {
        // The camera rendering right now: none renders headless.
        public static Camera current { get { return null; } }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public CameraType cameraType { get; set; } = CameraType.Game;
        public RenderTexture targetTexture { get; set; }
        public bool hdr { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        /// <summary>
        /// Render draws nothing here; in Unity it renders the camera's view at once.
        /// </summary>
        public void Render() { }

        Matrix4x4? m_worldToCamera;
        public Matrix4x4 worldToCameraMatrix
        {
            get { return m_worldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
            set { m_worldToCamera = value; }
        }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; rect = other.rect; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            depthTextureMode = other.depthTextureMode; targetTexture = other.targetTexture; hdr = other.hdr;
            useOcclusionCulling = other.useOcclusionCulling; m_aspect = other.m_aspect; m_worldToCamera = other.m_worldToCamera;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        float? m_aspect;
        public float aspect
        {
            get { Rect p = pixelRect; return m_aspect ?? (p.height > 0f ? p.width / p.height : 1f); }
            set { m_aspect = value; }
        }

        // Half sizes of the view at distance 1 (perspective) or in world units (orthographic).
        Vector2 Half()
        {
            float hy = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(hy * aspect, hy);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 h = Half();
            float s = orthographic ? 1f : (Math.Abs(l.z) > 1e-6f ? l.z : 1e-6f);
            return new Vector3((l.x / (s * h.x) + 1f) * 0.5f, (l.y / (s * h.y) + 1f) * 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect p = pixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect p = pixelRect;
            Vector2 h = Half();
            float vx = p.width > 0f ? (position.x - p.x) / p.width : 0f, vy = p.height > 0f ? (position.y - p.y) / p.height : 0f;
            float s = orthographic ? 1f : position.z;
            Vector3 l = new Vector3((vx * 2f - 1f) * h.x * s, (vy * 2f - 1f) * h.y * s, position.z);
            return transform.position + transform.rotation * l;
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public float fieldOfView { get; set; } = 60f;
        public float aspectRatio { get; set; } = 1f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 10f;
        public int ignoreLayers { get; set; }
    }

    public class Skybox : Behaviour
    {
        public Material material { get; set; }
    }

    public class FlareLayer : Behaviour { }

    public class LightProbeProxyVolume : Behaviour
    {
        public enum ResolutionMode { Automatic, Custom }
        public enum ProbePositionMode { CellCorner, CellCenter }
        public enum BoundingBoxMode { AutomaticLocal, AutomaticWorld, Custom }
        public ResolutionMode resolutionMode { get; set; }
        public ProbePositionMode probePositionMode { get; set; }
        public BoundingBoxMode boundingBoxMode { get; set; }
        public Vector3 sizeCustom { get; set; }
        public Vector3 originCustom { get; set; }
        public int gridResolutionX { get; set; } = 1;
        public int gridResolutionY { get; set; } = 1;
        public int gridResolutionZ { get; set; } = 1;
    }
}
