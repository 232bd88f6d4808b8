/*
 * Floating icon attached to a MovingEntity, drawn once per local player slot by four
 * MentalStateIconMesh quads. Each quad's material is chosen by comparing the parent entity's
 * cached layers with the layer of that player's camera target, so an icon on another floor is
 * drawn differently or not at all. The camera target layers sit in a static array shared by all
 * icons and are refreshed at most once per frame by whichever icon updates first. AddTo spawns the
 * icon from a Resources prefab, and Awake creates the meshes that Start then initialises on the
 * per-slot parent objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MentalStateIcon : MonoBehaviour
{
	public bool Initialised
	{
		get
		{
			// True only after all four meshes have had a material set, which first happens through
			// UpdateMentalStateIcon.
			for (int i = 0; i < 4; i++)
			{
				if (!this.m_iconMeshes[i].Initialised)
				{
					return false;
				}
			}
			return true;
		}
	}

	public void SetIcon(Sprite icon)
	{
		if (this.m_iconSprite != icon)
		{
			this.m_iconSprite = icon;
			for (int i = 0; i < 4; i++)
			{
				this.m_iconMeshes[i].SetSprite(icon);
			}
			// Setting a sprite also shows or hides the icon: a null sprite deactivates all four
			// meshes and keeps the current frame choice.
			this.SetIsActive(icon != null, this.m_frameEnabled);
		}
	}

	public void SetColour(Color colour)
	{
		if (this.m_colour != colour)
		{
			this.m_colour = colour;
			this.ApplyColours();
		}
	}

	public bool IsActive
	{
		get
		{
			return this.m_iconEnabled;
		}
	}

	public void SetIsActive(bool value, bool showFrame)
	{
		if (this.m_iconEnabled != value || this.m_frameEnabled != showFrame)
		{
			for (int i = 0; i < 4; i++)
			{
				// A slot is shown only when GetPlayer returns a player for that number; for
				// example, with players only in slots 0 and 1, slots 2 and 3 stay hidden.
				this.m_iconMeshes[i].SetActive(value && MentalStateIcon.m_userManager.GetPlayer((UserManager.PlayerNumber)i, true) != null, showFrame);
			}
			this.m_iconEnabled = value;
			this.m_frameEnabled = showFrame;
		}
	}

	public static MentalStateIcon AddTo(GameObject parent)
	{
		MentalStateIcon component = null;
		if (MentalStateIcon.m_prefab == null)
		{
			MentalStateIcon.m_prefab = Resources.Load<GameObject>("Prefabs/AI/MentalStateIcon");
		}
		if (MentalStateIcon.m_prefab != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(MentalStateIcon.m_prefab);
			// The static counter gives each spawned icon a distinct name.
			gameObject.name = "MentalStateIcon" + MentalStateIcon.m_spawnNum++;
			component = gameObject.GetComponent<MentalStateIcon>();
			component.m_parentMovingEntity = parent.GetComponent<MovingEntity>();
			gameObject.transform.SetParent(parent.transform);
			// The world position taken from the prefab on instantiation becomes the offset from
			// the parent.
			gameObject.transform.localPosition = gameObject.transform.position;
		}
		return component;
	}

	private void Awake()
	{
		for (int i = 0; i < 4; i++)
		{
			this.m_iconMeshes[i] = new MentalStateIconMesh();
		}
	}

	private void Start()
	{
		MentalStateIcon.m_userManager = UserManager.Instance;
		for (int i = 0; i < 4; i++)
		{
			this.m_iconMeshes[i].Init(this.m_mentalStateIconParents[i], this.m_frameSprite.texture, this.m_noFrameSprite.texture);
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < 4; i++)
		{
			this.m_iconMeshes[i].Dispose();
		}
	}

	public void UpdateMentalStateIcon()
	{
		// Because the layer array is static, only the first icon updated in a frame refreshes it,
		// and the rest reuse the result.
		if (Time.frameCount != MentalStateIcon.m_lastUpdatedFrameCount)
		{
			this.UpdateCameraTargetLayers();
			MentalStateIcon.m_lastUpdatedFrameCount = Time.frameCount;
		}
		this.UpdateMaterialsToMatchTargetLayers();
	}

	private void UpdateCameraTargetLayers()
	{
		int num = 0;
		using (IEnumerator<UserManager.Player> playerEnumerator = MentalStateIcon.m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
		{
			while (playerEnumerator.MoveNext())
			{
				UserManager.Player player = playerEnumerator.Current;
				Camera camera = player.Camera;
				GameCamera gameCamera = CameraBase.GetCameraBase(camera) as GameCamera;
				if (gameCamera != null && gameCamera.GetTarget() != null)
				{
					// The slot index follows enumeration order, and a player whose game camera has
					// no target keeps the value from an earlier frame.
					MentalStateIcon.m_cameraTargetLayers[num] = gameCamera.GetCachedTargetLayer();
				}
				num++;
			}
		}
	}

	private void UpdateMaterialsToMatchTargetLayers()
	{
		if (this.IsActive)
		{
			int cachedObjectLayer = ((IMultiFloorLayer)this.m_parentMovingEntity).GetCachedObjectLayer();
			int cachedFloorLayer = ((IMultiFloorLayer)this.m_parentMovingEntity).GetCachedFloorLayer();
			bool flag = Helpers.IsInSafeHouse();
			for (int i = 0; i < 4; i++)
			{
				// In the safe house every slot uses the same-floor material; otherwise, with a
				// target layer of 5, a parent object or floor layer of 5 gives same-floor, an
				// object layer of 3 gives different-floor and an object layer of 7 gives no-draw.
				if (flag)
				{
					this.m_iconMeshes[i].SetMaterial(this.m_sameFloorMaterial);
				}
				else if (cachedObjectLayer == MentalStateIcon.m_cameraTargetLayers[i] || cachedFloorLayer == MentalStateIcon.m_cameraTargetLayers[i])
				{
					this.m_iconMeshes[i].SetMaterial(this.m_sameFloorMaterial);
				}
				else if (cachedObjectLayer < MentalStateIcon.m_cameraTargetLayers[i])
				{
					this.m_iconMeshes[i].SetMaterial(this.m_differentFloorMaterial);
				}
				else
				{
					this.m_iconMeshes[i].SetMaterial(this.m_noDrawMaterial);
				}
			}
		}
		else
		{
			for (int j = 0; j < 4; j++)
			{
				this.m_iconMeshes[j].SetMaterial(this.m_noDrawMaterial);
			}
		}
	}

	public void SetAlpha(float alpha)
	{
		// Keeps the current RGB and replaces only alpha.
		this.m_colour = new Color(this.m_colour.r, this.m_colour.g, this.m_colour.b, alpha);
		this.ApplyColours();
	}

	private void ApplyColours()
	{
		for (int i = 0; i < 4; i++)
		{
			this.m_iconMeshes[i].SetColour(this.m_colour);
		}
	}

	private static UserManager m_userManager;

	private MovingEntity m_parentMovingEntity;

	public Material m_sameFloorMaterial;

	public Material m_differentFloorMaterial;

	public Material m_noDrawMaterial;

	public Sprite m_frameSprite;

	public Sprite m_noFrameSprite;

	public GameObject[] m_mentalStateIconParents;

	private bool m_iconEnabled;

	private bool m_frameEnabled;

	private Sprite m_iconSprite;

	private Color m_colour = new Color(0f, 0f, 0f, 0f);

	private MentalStateIconMesh[] m_iconMeshes = new MentalStateIconMesh[4];

	private static int m_spawnNum = 0;

	private static int m_lastUpdatedFrameCount = -1;

	/// <summary>
	/// Camera target layer per player slot, shared by every icon.
	/// </summary>
	private static int[] m_cameraTargetLayers = new int[4];

	private static GameObject m_prefab = null;
}
