/*
 * Swaps an item's shaders each time a camera is about to render it, choosing between two
 * OutlineShaderSwapper components. The "in dark" swapper applies when the vision target is not
 * invisible and the camera sees the item's floor. The "stand out" swapper follows
 * ItemOutline.shouldStandOut. For each camera it keeps a blend time that is fed, through CosBlend,
 * into the _LerpVal shader value. When neither check passes, the swapper last used keeps drawing
 * while the blend time runs back down to zero, and then the materials are restored. Init must be
 * called before rendering, because the other methods use the swappers and the dictionary it
 * creates.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemOutlineWorker : MonoBehaviour
{
	/// <summary>
	/// Per-camera blend state. The time stays within 0 to 0.5 seconds, so GetTimeLerpVal stays
	/// within 0 to 1. For example, ten frames of 0.016 s give 0.16 s, which yields a lerp value of
	/// 0.32.
	/// </summary>
	private class PerCameraData
	{
		private float m_timeSwapped;

		public OutlineShaderSwapper previousShaderSwapper { get; set; }

		public PerCameraData()
		{
			Reset();
		}

		public void Reset()
		{
			m_timeSwapped = 0f;
			previousShaderSwapper = null;
		}

		public void IncrementTime()
		{
			m_timeSwapped = Mathf.Clamp(m_timeSwapped + Time.deltaTime, 0f, 0.5f);
		}

		public void DecrementTime()
		{
			m_timeSwapped = Mathf.Clamp(m_timeSwapped - Time.deltaTime, 0f, 0.5f);
		}

		public float GetTimeLerpVal()
		{
			return m_timeSwapped / 0.5f;
		}
	}

	private ItemOutline m_itemOutline;

	private OutlineShaderSwapper m_inDarkShaderSwapper;

	private OutlineShaderSwapper m_standOutShaderSwapper;

	private Dictionary<CameraBase, PerCameraData> m_perCameraData;

	private PerCameraData m_currentPerCameraData;

	/// <summary>
	/// Set only during the blend-out pass of OnWillRenderObject. While it is set, both swap checks
	/// return true, so the fading outline keeps drawing.
	/// </summary>
	private bool m_blendingOut;

	private const float kLerpTime = 0.5f;

	public void Init(ItemOutline itemOutline, Mesh[] meshes, Material[] materials, bool smoothNormals, int renderQueueDelta)
	{
		m_itemOutline = itemOutline;
		m_inDarkShaderSwapper = base.gameObject.AddComponent<OutlineShaderSwapper>();
		m_standOutShaderSwapper = base.gameObject.AddComponent<OutlineShaderSwapper>();
		m_perCameraData = new Dictionary<CameraBase, PerCameraData>();
		m_inDarkShaderSwapper.Init(meshes, materials, delegate(CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer)
		{
			// The in-dark check passes while blending out. Otherwise it needs a vision target that
			// is not Invisible and a camera culling mask that overlaps the item's object and floor
			// layers.
			if (m_blendingOut || (!(m_itemOutline.visionSenseTarget == null) && m_itemOutline.visionSenseTarget.IsVisible(null, false) != VisionSenseTarget.VisibleState.Invisible && (camera.GetCamera().cullingMask & IMultiFloorLayerHelpers.GetCachedObjectAndFloorLayerMask(m_itemOutline.layerObj)) != 0))
			{
				// Overdraw is used only when the item's layer equals the camera target's cached
				// layer; on any other layer it is forced off.
				m_inDarkShaderSwapper.overdraw = ((m_itemOutline.layerObj.GetCachedObjectLayer() == cachedCameraTargetLayer) ? m_itemOutline.currentOverdraw : false);
				return true;
			}
			return false;
		}, delegate(Material m, int materialIndex)
		{
			m.renderQueue = m_inDarkShaderSwapper.GetInitialRenderQueue(materialIndex) + renderQueueDelta;
			// These setters read m_currentPerCameraData, which OnWillRenderObject assigns for the
			// camera being drawn before it calls Swap.
			m.SetFloat("_LerpVal", LanranixMath.CosBlend(m_currentPerCameraData.GetTimeLerpVal()));
			m.SetFloat("_Outline", m_inDarkShaderSwapper.IsOutlineOnly(materialIndex) ? 0f : RenderOutline.kOutlineWidthItem);
			m.SetColor("_OutlineColor", m_itemOutline.getColour());
		}, smoothNormals, this);
		m_standOutShaderSwapper.Init(meshes, materials, delegate(CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer)
		{
			if (m_blendingOut)
			{
				return true;
			}
			ItemOutline.ShouldStandOutRet standOut = m_itemOutline.shouldStandOut(camera, cameraTarget, cachedCameraTargetLayer);
			GameCamera gameCamera = camera as GameCamera;
			// Stand-out applies only to a GameCamera that passes CameraSpecificCheck and gets a
			// result other than No. YesOnSameFloor additionally needs the culling mask test.
			if (gameCamera != null && m_itemOutline.CameraSpecificCheck(gameCamera) && standOut != 0 && (standOut == ItemOutline.ShouldStandOutRet.YesOnAnyFloor || (camera.GetCamera().cullingMask & IMultiFloorLayerHelpers.GetCachedObjectAndFloorLayerMask(m_itemOutline.layerObj)) != 0))
			{
				m_standOutShaderSwapper.overdraw = ((m_itemOutline.layerObj.GetCachedObjectLayer() == cachedCameraTargetLayer) ? m_itemOutline.currentOverdraw : false);
				return true;
			}
			return false;
		}, delegate(Material m, int materialIndex)
		{
			m.renderQueue = m_standOutShaderSwapper.GetInitialRenderQueue(materialIndex) + renderQueueDelta;
			m.SetFloat("_LerpVal", LanranixMath.CosBlend(m_currentPerCameraData.GetTimeLerpVal()));
			m.SetFloat("_Outline", m_standOutShaderSwapper.IsOutlineOnly(materialIndex) ? 0f : RenderOutline.kOutlineWidthItem);
			m.SetColor("_OutlineColor", m_itemOutline.getColour());
		}, smoothNormals, this);
	}

	private bool StandardPreShaderSwapCheck(GameCamera gameCamera)
	{
		if (Helpers.IsInGameplayScene())
		{
			return m_itemOutline.shouldShow(gameCamera);
		}
		return false;
	}

	private void OnWillRenderObject()
	{
		bool flag = false;
		// Cleared on each call so that state from the previous camera is not carried over.
		m_currentPerCameraData = null;
		m_blendingOut = false;
		if (base.enabled)
		{
			GameCamera currentGameCamera = MultiFloorCameraFixups.currentGameCamera;
			if (currentGameCamera != null && Camera.current == MultiFloorCameraFixups.currentCamera)
			{
				if (!currentGameCamera.GetPlayerNumber().IsValid())
				{
					return;
				}
				// Per-camera data is created the first time each camera renders this object.
				if (!m_perCameraData.TryGetValue(currentGameCamera, out m_currentPerCameraData))
				{
					m_currentPerCameraData = new PerCameraData();
					m_perCameraData.Add(currentGameCamera, m_currentPerCameraData);
				}
				if (m_perCameraData != null)
				{
					GameObject target = currentGameCamera.GetTarget();
					if (target != null && StandardPreShaderSwapCheck(currentGameCamera))
					{
						// In-dark takes priority; the stand-out swapper is tried only when the
						// in-dark check refuses.
						if (m_inDarkShaderSwapper.Swap(currentGameCamera, target, currentGameCamera.GetCachedTargetLayer()))
						{
							m_currentPerCameraData.previousShaderSwapper = m_inDarkShaderSwapper;
							m_currentPerCameraData.IncrementTime();
							flag = true;
						}
						else if (m_standOutShaderSwapper.Swap(currentGameCamera, target, currentGameCamera.GetCachedTargetLayer()))
						{
							m_currentPerCameraData.previousShaderSwapper = m_standOutShaderSwapper;
							m_currentPerCameraData.IncrementTime();
							flag = true;
						}
					}
					// Nothing swapped this frame, but a previous swapper still has blend time
					// left. It keeps drawing with m_blendingOut forcing its check to pass, and its
					// time counts down each frame until the lerp value reaches 0.
					if (!flag && m_currentPerCameraData.previousShaderSwapper != null && m_currentPerCameraData.GetTimeLerpVal() > 0f)
					{
						m_blendingOut = true;
						if (m_currentPerCameraData.previousShaderSwapper.Swap(currentGameCamera, target, currentGameCamera.GetCachedTargetLayer()))
						{
							m_currentPerCameraData.DecrementTime();
							flag = true;
						}
					}
				}
			}
		}
		if (!flag)
		{
			// m_currentPerCameraData can be null here, for example when the component is disabled
			// or the camera is not the current game camera.
			Restore(m_currentPerCameraData);
		}
	}

	private void OnDisable()
	{
		Restore();
		// Dropping all per-camera data means a later enable starts every camera's blend from zero.
		m_perCameraData.Clear();
	}

	/// <summary>
	/// When perCameraData is given, its blend time is reset to 0 and its previous swapper is
	/// cleared, so the next swap ramps up from the start.
	/// </summary>
	private void Restore(PerCameraData perCameraData = null)
	{
		m_standOutShaderSwapper.Restore();
		if (perCameraData != null)
		{
			perCameraData.Reset();
		}
	}
}
