/*
 * Render hooks on a camera. OnPreCull caches the camera, its CameraBase and any GameCamera on
 * first use, publishes them as static "current" values, then applies render-to-texture, light,
 * projector and per-layer changes. OnPostRender undoes the projector, light and layer changes.
 */
using UnityEngine;

public class MultiFloorCameraFixups : MonoBehaviour
{
	private Camera m_camera;

	private CameraBase m_cameraBase;

	private GameCamera m_gameCamera;

	public static Camera currentCamera { get; private set; }

	public static CameraBase currentCameraBase { get; private set; }

	public static GameCamera currentGameCamera { get; private set; }

	protected void OnPreCull()
	{
		if (m_camera == null)
		{
			m_camera = gameObject.GetComponent<Camera>();
			m_cameraBase = CameraBase.GetCameraBase(m_camera);
			// Null unless the CameraBase is a GameCamera.
			m_gameCamera = ((!(m_cameraBase != null)) ? null : (m_cameraBase as GameCamera));
		}
		// The statics are set even when no Camera was found.
		currentCamera = m_camera;
		currentCameraBase = m_cameraBase;
		currentGameCamera = m_gameCamera;
		if (!(m_camera != null))
		{
			return;
		}
		RenderToTexture.ProcessAll(m_camera, m_cameraBase);
		LightReporter.EnableLights(m_camera, m_cameraBase);
		MultiFloorNoProjector.Apply(m_camera);
		for (int i = 0; i < MultiFloorLayerChanger.m_all.Length; i++)
		{
			MultiFloorLayerChanger.m_all[i].SwitchLayer(m_camera, m_cameraBase);
		}
	}

	protected void OnPostRender()
	{
		if (m_camera != null)
		{
			MultiFloorNoProjector.Restore(m_camera, 0);
		}
		LightReporter.RestoreLights();
		// Restores layers in the reverse of the order they were switched.
		for (int num = MultiFloorLayerChanger.m_all.Length - 1; num >= 0; num--)
		{
			MultiFloorLayerChanger.m_all[num].RestoreLayer();
		}
	}
}
