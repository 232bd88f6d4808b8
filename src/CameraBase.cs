/*
 * Base for components that place a Unity Camera each late update from a pose supplied by a
 * subclass. They also choose the camera's culling mask from the target's FloorFilter or layer.
 * Enabled instances are kept in static arrays and a Camera-to-instance map, and these are rebuilt
 * on enable, disable and SetCamera. Fallback cameras are switched off whenever any instance is
 * enabled and back on when the last one is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class CameraBase : GenericDeterministicUpdateObject
{
	private FloorFilter m_floorFilter;
	/// <summary>
	/// Lets the FloorFilter and layer lookup run only when GetTarget returns a different object.
	/// </summary>
	private GameObject m_prevTarget;

	// Data to be filled in by implementation
	protected Camera m_camera;
	/// <summary>
	/// -1 means no target layer is known yet, so GetCullingMask shows all floors.
	/// </summary>
	protected int m_targetLayer = -1;

	// Abstract methods to be implemented
	public abstract Vector3 GetPosition();
	public abstract Quaternion GetRotation();
	public abstract GameObject GetTarget();
	public abstract bool GetTargetPosition(out Vector3 pos);

	/// <summary>
	/// m_allCameras is rebuilt so index i holds m_allCameraBase[i]'s camera, which may be null
	/// before SetCamera is called.
	/// </summary>
	public static CameraBase[] m_allCameraBase = new CameraBase[0];
	public static Camera[] m_allCameras = new Camera[0];
	static Dictionary<Camera, CameraBase> m_cameraToCameraBase = new Dictionary<Camera, CameraBase>();
	Plane[] m_frustumPlanes = new Plane[6];

	public override bool DoFixedUpdate
	{
		get { return false; }
	}

	/// <summary>
	/// Only the late update is used, so the camera moves after objects have updated in the frame.
	/// </summary>
	public override bool DoLateUpdate
	{
		get { return true; }
	}

	public override bool DoUpdate
	{
		get { return false; }
	}

	public static CameraBase GetCameraBase(Camera cam)
	{
		CameraBase cameraBase;
		if(cam != null && m_cameraToCameraBase.TryGetValue(cam, out cameraBase))
		{
			return cameraBase;
		}

		return null;
	}

	public void AddAudioListenerToCamera(AudioManager.AudioListenerType type, bool occluded)
	{
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			audioManager.AddAudioListener(type, GetCameraPosition, GetCameraPositionInView, occluded);
		}
	}

	public void RemoveAudioListenerFromCamera()
	{
		AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
		if (audioManager != null)
		{
			audioManager.RemoveAudioListener(GetCameraPositionInView);
		}
	}

	/// <summary>
	/// Old map entries for this instance are removed before the new camera is added, so each
	/// instance maps from one camera; another instance already mapped from the same camera is
	/// replaced.
	/// </summary>
	public void SetCamera(Camera camera)
	{
		m_camera = camera;
		RemoveReferencesToUs();
		CacheCameras(); // Update the cached array of cameras
		m_cameraToCameraBase[m_camera] = this;
	}

	void CacheCameras()
	{
		int cameraCount = m_allCameraBase.Length;

		m_allCameras = new Camera[cameraCount];
		for(int i = 0; i < cameraCount; i++)
		{
			m_allCameras[i] = m_allCameraBase[i].m_camera;
		}
	}

	protected override void Start()
	{
		base.Start();

		gameObject.AddComponent<MultiFloorCameraFixups>();

		UpdatePosition();
	}

	public override void DUOLateUpdate()
	{
		base.DUOLateUpdate();

		UpdatePosition();

		UpdateCullingMask();
	}

	void UpdatePosition()
	{
		if (m_camera != null)
		{
			m_camera.transform.position = GetPosition();
			m_camera.transform.rotation = GetRotation();
		}
	}

	/// <summary>
	/// FloorFilter takes priority over the target layer; with neither, every floor is visible.
	/// Example: target layer 9 with no filter hides every floor layer and adds bit 1 &lt;&lt; 9.
	/// </summary>
	public static int GetCullingMask(Camera camera, int cameraTargetLayer, FloorFilter floorFilter)
	{
		if (floorFilter != null)
		{
			return MultiFloor.GetCullingMask(camera.cullingMask, floorFilter.GetVisibleFloors());
		}
		else if (cameraTargetLayer != -1)
		{
			return MultiFloor.GetNoFloorsVisibleCullingMask(camera.cullingMask) | (1 << cameraTargetLayer);
		}
		else
		{
			return MultiFloor.GetAllFloorsVisibleCullingMask(camera.cullingMask);
		}
	}

	void UpdateCullingMask()
	{
		GameObject target = GetTarget();
		// A null target keeps the filter and layer from the last non-null target.
		if(target != null && m_prevTarget != target)
		{
			m_floorFilter = target.GetComponent<FloorFilter>();
			m_targetLayer = target.layer;

			m_prevTarget = target;
		}

		if(m_camera != null)
		{
			m_camera.cullingMask = GetCullingMask(m_camera, m_targetLayer, m_floorFilter);
		}
	}

	/// <summary>
	/// Used as an audio listener callback: reports a position only while the camera is enabled and
	/// active in the hierarchy, otherwise zero and false.
	/// </summary>
	public bool GetCameraPosition(out Vector3 pos)
	{
		if (m_camera.enabled && m_camera.gameObject.activeInHierarchy)
		{
			pos = m_camera.transform.position;
			return true;
		}

		pos = Vector3.zero;
		return false;
	}

	/// <summary>
	/// Also requires testPos to lie inside the view frustum; m_frustumPlanes is a reused buffer for
	/// that test.
	/// </summary>
	public bool GetCameraPositionInView(Vector3 testPos, out Vector3 pos)
	{
		if (m_camera.enabled && m_camera.gameObject.activeInHierarchy &&
			CameraHelpers.PointInFrustum(m_camera.transform.position, m_camera.transform.forward, m_camera.transform.right, m_camera.transform.up, m_camera.orthographic,
			                             m_camera.orthographicSize, m_camera.aspect, m_camera.fieldOfView, m_camera.nearClipPlane, m_camera.farClipPlane, testPos, m_frustumPlanes))
		{
			pos = m_camera.transform.position;
			return true;
		}

		pos = Vector3.zero;
		return false;
	}

	public Camera GetCamera()
	{
		return m_camera;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		Bootstrap.EnsureFallbackActiveState(false);

		Helpers.AddToArray(ref m_allCameraBase, this);

		CacheCameras(); // Update the cache
		if(m_camera != null)
		{
			m_cameraToCameraBase[m_camera] = this;
		}
	}

	/// <summary>
	/// The map and arrays are cleaned before the fallback check, so the count reflects only other
	/// enabled instances.
	/// </summary>
	protected override void OnDisable()
	{
		RemoveReferencesToUs();

		Helpers.RemoveFromArrayQuick(ref m_allCameraBase, this);

		CacheCameras(); // Update the cache

		// Enable fallback cameras if we have no cameras at all in the scene
		if(m_allCameraBase.Length == 0)
		{
			Bootstrap.EnsureFallbackActiveState(true);
		}

		base.OnDisable();
	}

	/// <summary>
	/// Keys are collected first because a Dictionary cannot be modified while it is enumerated.
	/// </summary>
	void RemoveReferencesToUs()
	{
		int removeCount = 0;

		List<Camera> camerasToRemove = new List<Camera>();

		foreach(KeyValuePair<Camera, CameraBase> camera in m_cameraToCameraBase)
		{
			if(camera.Value == this)
			{
				camerasToRemove.Add(camera.Key);
				removeCount++;
			}
		}

		for(int i = 0; i < removeCount; i++)
		{
			m_cameraToCameraBase.Remove(camerasToRemove[i]);
		}
	}

	/// <summary>
	/// The listener is removed through the same GetCameraPositionInView delegate that
	/// AddAudioListenerToCamera registered.
	/// </summary>
	protected override void OnDestroy()
	{
		RemoveAudioListenerFromCamera();

		base.OnDestroy();
	}
}
