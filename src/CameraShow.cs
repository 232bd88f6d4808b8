/*
 * Shows a picture-in-picture camera on a floor target, but only when no local player can already
 * see it, and ranks all shows by one shared priority. Create checks that priority and the target's
 * visibility, spawns the CameraShow prefab and calls Init. Init spawns a separate PIP camera and
 * hands it to the AutoCamera found in Awake. Create and Init instantiate prefabs that only
 * PreLoadPrefabs loads, so it must run first. Disabling a show destroys it, and OnDestroy then
 * removes its PIP camera and may release the shared priority.
 */
using System.Collections.Generic;

using UnityEngine;

public class CameraShow : MonoBehaviour
{
    public const float kDefaultCameraPullTime = 2f;

    public enum CameraShowPriority { None, Normal, AlarmTrigger, Interrogate, Remote };

    public enum CameraPullType { Allow, OnlyIfSingleLocalPlayer, Disallow }

    private AutoCamera m_autoCamera;

    private GameObject m_camera;

    private CameraShowPriority m_priority;

    /// <summary>
    /// Running counters that give each spawned object a distinct name, such as CameraShow0, then
    /// CameraShow1.
    /// </summary>
    static private int m_cameraShowSpawnNum = 0;

    static private int m_pipGameCameraSpawnNum = 0;
    
    /// <summary>
    /// Priority of the newest accepted show, shared by all instances. Create compares new requests
    /// against it.
    /// </summary>
    static private CameraShowPriority m_currentCameraShowPriority = CameraShowPriority.None;
    static private Object m_cameraShowPrefab;
    static private Object m_pipGameCameraPrefab;
    /// <summary>
    /// One six-plane buffer reused for every frustum test, so the tests allocate no new array.
    /// </summary>
    static private Plane[] m_frustumPlanes = new Plane[6];

    public void Init(GameObject target, float[] moveInTimes, float pipHoldTime, float cameraPullHoldTime, bool allowCameraPull, CameraShowPriority priority, LocalisationID reason)
    {
        m_priority = priority;
        
        // The next name is set before Instantiate and checked right after it, so the PIP camera
        // takes the counter-based name, for example PIPGameCamera0.
        DeterministicUpdateObjectData.SetNextName("PIPGameCamera" + (m_pipGameCameraSpawnNum++));
        m_camera = Instantiate(m_pipGameCameraPrefab) as GameObject;
        DeterministicUpdateObjectData.ValidateNameUsed();

        GameCamera gameCamera = m_camera.GetComponent<GameCamera>();
        Camera camera = m_camera.GetComponent<Camera>();
        
        GameCamera.CameraZoomParams zoomParams = new GameCamera.CameraZoomParams();
        zoomParams.Init();

        GameCamera.CameraFramingParams framingParams = new GameCamera.CameraFramingParams();
        framingParams.Init();
        framingParams.m_allowZoomOnSinglePoint = true;
        framingParams.m_maxZoom = 8.0f;
        framingParams.m_extraZoomWidth = 0.0f;

        gameCamera.Init(camera, m_camera.transform, UserManager.PlayerNumber.Invalid, zoomParams, framingParams, false);
        camera.enabled = false;
        gameCamera.SetTarget(target, false, false);
        gameCamera.AddAudioListenerToCamera( AudioManager.AudioListenerType.PIP, false );

        // A target off the floor layers is only logged. Setup still goes on with it.
        if (!MultiFloor.IsLayerFloor(target.layer))
        {
            Debug.LogError("Camera asked to target GameObject whose layer is not a floor. Camera: " + gameCamera + " Target: " + target, target);
        }

        // The auto camera is given exactly this one PIP camera.
        m_autoCamera.m_cameras = new CameraBase[] { gameCamera };

        m_autoCamera.m_perCameraDelay = moveInTimes;
        m_autoCamera.m_time = -1.0f;
        m_autoCamera.m_pipHoldTime = pipHoldTime;
        m_autoCamera.m_cameraPullHoldTime = cameraPullHoldTime;
        // Camera pull is allowed only when the caller allowed it. Otherwise it is disallowed.
        m_autoCamera.m_cameraType = allowCameraPull ? AutoCamera.Type.Auto : AutoCamera.Type.Disallow;
        m_autoCamera.m_pipType = AutoCamera.Type.Auto;
        m_autoCamera.m_pipReason = reason;
    }

    private void Awake()
    {
        m_autoCamera = GetComponent<AutoCamera>();
    }

    private void OnDisable()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (m_camera != null)
        {
            Destroy(m_camera);
            m_camera = null;
        }

        // Resets only when the shared value still equals this show's priority. If a Normal show
        // ends after an AlarmTrigger show has started, AlarmTrigger stays in place.
        if (m_currentCameraShowPriority == m_priority)
        {
            m_currentCameraShowPriority = CameraShowPriority.None;
        }
    }

    public static GameObject Create(GameObject target, Collider[] targetColliders, float[] moveInTimes, float pipHoldTime, float cameraPullHoldTime, CameraPullType cameraPullType, LocalisationID reason, CameraShowPriority priority = CameraShowPriority.Normal)
    {
        // The enum order None, Normal, AlarmTrigger, Interrogate, Remote sets the ranking. A
        // request must rank strictly higher than the current show, except that Remote may replace
        // Remote. With Normal current, a second Normal request returns null.
        if (priority > m_currentCameraShowPriority || (m_currentCameraShowPriority == CameraShowPriority.Remote && priority == CameraShowPriority.Remote))
        {
            //if any player can already see the object then early out
            if (!PIPTargetCollidersAllOffScreen(target, targetColliders))
            {
                return null;
            }

            bool allowCameraPull = (cameraPullType == CameraPullType.Allow);

            // With no UserManager, or exactly one player of any kind, pull is allowed. Otherwise
            // it is disallowed.
            if(cameraPullType == CameraPullType.OnlyIfSingleLocalPlayer)
            {
                UserManager userMgr = UserManager.Instance;

                allowCameraPull = ((userMgr == null) || (userMgr.GetNumPlayers( UserManager.PlayerKind.Any ) == 1));
            }

            GameObject h = Instantiate(m_cameraShowPrefab) as GameObject;
            h.name = "CameraShow" + (m_cameraShowSpawnNum++);
            CameraShow component = h.GetComponent<CameraShow>();
            component.Init(target, moveInTimes, pipHoldTime, cameraPullHoldTime, allowCameraPull, priority, reason);
            // Stored only after Init succeeds, so an exception in Init leaves the old priority in
            // place.
            m_currentCameraShowPriority = priority;

            return h;
        }

        return null;
    }


    /// <summary>
    /// Returns false as soon as any non-null collider is inside the frustum of a local player's
    /// camera whose target layer matches the target's. Players on other floors are ignored. With no
    /// colliders, or no UserManager, it returns true.
    /// </summary>
    private static bool PIPTargetCollidersAllOffScreen(GameObject target, Collider[] targetColliders)
    {
        if(targetColliders != null && targetColliders.Length > 0)
        {
            UserManager userMgr = UserManager.Instance;

            if (userMgr == null)
            {
                return true;
            }

            using (IEnumerator<UserManager.Player> players = userMgr.GetPlayerEnumerator(UserManager.PlayerKind.Local))
            {
                while (players.MoveNext())
                {
                    UserManager.Player player = players.Current;

                    if (player.Camera != null)
                    {
                        bool  isSameFloor = (player.cameraBehaviour.m_gameCamera.GetCachedTargetLayer() == target.layer);

                        if(isSameFloor)
                        {
                            for(int i=0; i<targetColliders.Length; i++)
                            {
                                Collider collider = targetColliders[i];

                                if (collider != null)
                                {
                                    if (CameraHelpers.ObjectInFrustum(player.Camera, collider, m_frustumPlanes))
                                    {
                                        //if the object is visible on one player's floor then bail
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return true;
    }


    internal static void PreLoadPrefabs()
    {
        // Only the first prefab is checked, because both prefabs are loaded together.
        if (m_cameraShowPrefab == null)
        {
            m_cameraShowPrefab = Resources.Load("Prefabs/Cameras/CameraShow");
            m_pipGameCameraPrefab = Resources.Load("Prefabs/Cameras/PIPGameCamera");
        }
    }
}
