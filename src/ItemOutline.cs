/*
 * Adds a configurable outline to an item's renderers. Awake caches the Renderers on this object,
 * or on its children as well when a subclass overrides AllowChildOutline to return true, along
 * with the VisionSenseTarget and the Item. Init stores the callbacks that pick the colour and
 * decide visibility and stand-out, then gathers the renderers' materials and meshes. If it finds
 * any materials, Init adds an ItemOutlineWorker that does the per-camera shader swapping. Init
 * reads the renderers that Awake cached, so it must run after Awake; enabling and disabling this
 * component toggles the worker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class ItemOutline : MonoBehaviour
{
	public delegate Color GetColour();

	/// <summary>
	/// No suppresses the stand-out outline. YesOnSameFloor also needs the camera's culling mask to
	/// include the item's object and floor layers. YesOnAnyFloor skips that floor check.
	/// </summary>
	public enum ShouldStandOutRet
	{
		No = 0,
		YesOnSameFloor = 1,
		YesOnAnyFloor = 2,
	}

	public delegate bool ShouldShow(GameCamera gameCamera);

	public delegate ShouldStandOutRet ShouldStandOut(CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer);

	private Renderer[] m_renderers;

	private Mesh[] m_meshes = new Mesh[0];

	private Material[] m_materials = new Material[0];

	public bool m_overdraw = true;

	private ItemOutlineWorker m_shaderSwapper;

	public bool m_applyOutLineToChildren;

	protected Item m_item;

	public IMultiFloorLayer layerObj { get; private set; }

	public VisionSenseTarget visionSenseTarget { get; private set; }

	public bool currentOverdraw { get; set; }

	public GetColour getColour { get; private set; }

	public ShouldStandOut shouldStandOut { get; private set; }

	public ShouldShow shouldShow { get; private set; }

	public void Init(IMultiFloorLayer layerObjIn, GetColour getColourIn, ShouldStandOut shouldStandOutIn, ShouldShow shouldShowIn)
	{
		layerObj = layerObjIn;
		getColour = getColourIn;
		shouldStandOut = shouldStandOutIn;
		shouldShow = shouldShowIn;
		List<Material> list = new List<Material>();
		if (m_renderers != null && m_renderers.Length > 0)
		{
			Renderer[] renderers = m_renderers;
			foreach (Renderer renderer in renderers)
			{
				// Renderers with no materials add neither a mesh nor materials. Reading
				// Renderer.materials and MeshFilter.mesh hands back instanced copies, which is why
				// OnDestroy destroys these arrays.
				if (renderer.materials.Length > 0)
				{
					MeshFilter component = renderer.GetComponent<MeshFilter>();
					if (component != null)
					{
						Helpers.AddToArray(ref m_meshes, component.mesh);
					}
					list.AddRange(renderer.materials);
				}
			}
		}
		m_materials = list.ToArray();
		if (m_materials.Length > 0)
		{
			// m_materials can only be non-empty when m_renderers has entries, so index 0 exists
			// here. The worker is attached to the first renderer's GameObject.
			m_shaderSwapper = m_renderers[0].gameObject.AddComponent<ItemOutlineWorker>();
			m_shaderSwapper.Init(this, m_meshes, m_materials, true, -1);
		}
		else
		{
			m_shaderSwapper = null;
		}
	}

	/// <summary>
	/// Subclasses can override this to veto the stand-out outline for particular game cameras.
	/// </summary>
	public virtual bool CameraSpecificCheck(GameCamera camera)
	{
		return true;
	}

	protected virtual bool AllowChildOutline()
	{
		return false;
	}

	private void Awake()
	{
		currentOverdraw = m_overdraw;
		// This overwrites any value set in the inspector with the result of AllowChildOutline.
		m_applyOutLineToChildren = AllowChildOutline();
		m_renderers = (m_applyOutLineToChildren ? GetComponentsInChildren<Renderer>() : GetComponents<Renderer>());
		visionSenseTarget = GetComponent<VisionSenseTarget>();
		m_item = GetComponent<Item>();
	}

	private void OnEnable()
	{
		if (m_shaderSwapper != null)
		{
			m_shaderSwapper.enabled = true;
		}
	}

	private void OnDisable()
	{
		if (m_shaderSwapper != null)
		{
			m_shaderSwapper.enabled = false;
		}
	}

	private void OnDestroy()
	{
		// Destroys the instanced meshes and materials gathered in Init. The arrays start empty, so
		// destroying a component whose Init never ran does nothing.
		int i = 0;
		for (int num = m_meshes.Length; i < num; i++)
		{
			UnityEngine.Object.Destroy(m_meshes[i]);
			m_meshes[i] = null;
		}
		int j = 0;
		for (int num2 = m_materials.Length; j < num2; j++)
		{
			UnityEngine.Object.Destroy(m_materials[j]);
			m_materials[j] = null;
		}
	}
}
