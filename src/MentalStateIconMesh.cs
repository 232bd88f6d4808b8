/*
 * Builds and owns the quad mesh and renderer that draw one player's copy of a state icon. Init
 * creates a 0.6-unit quad, adds a MeshRenderer and MeshFilter to the given object and leaves it
 * hidden. Sprite, colour and frame state are kept in fields and pushed to the renderer's material
 * only once SetMaterial has run, and each SetMaterial call applies them again to the new material.
 * Shader property IDs are looked up once into a static shared by all instances, and Dispose
 * destroys the mesh and the material instance.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class MentalStateIconMesh : IDisposable
{
	public bool Initialised
	{
		get
		{
			return this.m_materialHasBeenSet;
		}
	}

	public void Init(GameObject iconGO, Texture frameTexture, Texture noFrameTexture)
	{
		this.m_mesh = new Mesh();
		// Corners at plus or minus 0.3 give the 0.6 size in kIconSize, centred on the object's
		// origin.
		this.m_mesh.vertices = new Vector3[]
		{
			new Vector3(-0.3f, -0.3f, 0f),
			new Vector3(-0.3f, 0.3f, 0f),
			new Vector3(0.3f, 0.3f, 0f),
			new Vector3(0.3f, -0.3f, 0f)
		};
		this.m_mesh.uv = new Vector2[]
		{
			new Vector2(0f, 0f),
			new Vector2(0f, 1f),
			new Vector2(1f, 1f),
			new Vector2(1f, 0f)
		};
		// Two triangles, 0-1-2 and 0-2-3, cover the quad, and the UVs above put texture coordinate
		// (0,0) at the bottom-left corner.
		this.m_mesh.triangles = new int[]
		{
			0,
			1,
			2,
			0,
			2,
			3
		};
		this.m_mesh.RecalculateNormals();
		this.m_mesh.RecalculateBounds();
		this.m_mesh.Optimize();
		this.m_mentalStateIconGO = iconGO;
		this.m_frameTexture = frameTexture;
		this.m_noFrameTexture = noFrameTexture;
		this.m_mentalStateMeshRenderer = this.m_mentalStateIconGO.AddComponent<MeshRenderer>();
		this.m_mentalStateMeshRenderer.receiveShadows = false;
		this.m_mentalStateMeshRenderer.shadowCastingMode = ShadowCastingMode.Off;
		MeshFilter meshFilter = this.m_mentalStateIconGO.AddComponent<MeshFilter>();
		meshFilter.sharedMesh = this.m_mesh;
		if (!MentalStateIconMesh.m_materialParamIDs.Initialised)
		{
			MentalStateIconMesh.m_materialParamIDs.Init();
		}
		// Starts hidden; the renderer stays disabled until a sprite exists and SetActive is called
		// with true.
		this.SetActive(false, false);
	}

	~MentalStateIconMesh()
	{
		this.Dispose();
	}

	public void Dispose()
	{
		if (this.m_mesh != null)
		{
			UnityEngine.Object.Destroy(this.m_mesh);
			this.m_mesh = null;
		}
		if (this.m_materialHasBeenSet)
		{
			// Reading renderer.material returns this renderer's own material instance, which Unity
			// does not free along with the mesh.
			UnityEngine.Object.Destroy(this.m_mentalStateMeshRenderer.material);
			this.m_currentMaterial = null;
			this.m_materialHasBeenSet = false;
		}
		GC.SuppressFinalize(this);
	}

	public void SetMaterial(Material material)
	{
		if (this.m_currentMaterial != material)
		{
			// The previous instance is destroyed before switching; since the check compares
			// against the asset passed in, passing the same material again does nothing.
			if (this.m_materialHasBeenSet)
			{
				UnityEngine.Object.Destroy(this.m_mentalStateMeshRenderer.material);
			}
			this.m_currentMaterial = material;
			this.m_mentalStateMeshRenderer.material = material;
			// The new instance has none of the earlier per-icon state, so the textures, only when
			// a sprite exists, and the colour are set again here.
			if (this.m_currentSprite != null)
			{
				this.m_mentalStateMeshRenderer.material.SetTexture(MentalStateIconMesh.m_materialParamIDs.m_iconTextureID, this.m_currentSprite.texture);
				this.m_mentalStateMeshRenderer.material.SetTexture(MentalStateIconMesh.m_materialParamIDs.m_frameTextureID, (!this.m_frameActive) ? this.m_noFrameTexture : this.m_frameTexture);
			}
			this.m_mentalStateMeshRenderer.material.SetColor(MentalStateIconMesh.m_materialParamIDs.m_colourID, this.m_colour);
			this.m_materialHasBeenSet = true;
		}
	}

	public void SetSprite(Sprite icon)
	{
		if (this.m_currentSprite != icon)
		{
			this.m_currentSprite = icon;
			// Before any material is set the sprite is only stored, and SetMaterial applies it
			// later.
			if (this.m_materialHasBeenSet)
			{
				if (icon != null)
				{
					this.m_mentalStateMeshRenderer.material.SetTexture(MentalStateIconMesh.m_materialParamIDs.m_iconTextureID, icon.texture);
				}
				else
				{
					this.m_mentalStateMeshRenderer.material.SetTexture(MentalStateIconMesh.m_materialParamIDs.m_iconTextureID, null);
				}
			}
		}
	}

	public void SetColour(Color colour)
	{
		if (this.m_colour != colour)
		{
			this.m_colour = colour;
			if (this.m_materialHasBeenSet)
			{
				this.m_mentalStateMeshRenderer.material.SetColor(MentalStateIconMesh.m_materialParamIDs.m_colourID, this.m_colour);
			}
		}
	}

	public void SetActive(bool iconActive, bool frameActive)
	{
		if (this.m_mentalStateMeshRenderer != null)
		{
			this.m_mentalStateMeshRenderer.enabled = (iconActive && this.m_currentSprite != null);
			if (this.m_materialHasBeenSet)
			{
				// The frame choice is applied at once when a material exists, and stored for the
				// next SetMaterial in either case.
				this.m_mentalStateMeshRenderer.material.SetTexture(MentalStateIconMesh.m_materialParamIDs.m_frameTextureID, (!frameActive) ? this.m_noFrameTexture : this.m_frameTexture);
			}
		}
		this.m_frameActive = frameActive;
	}

	private const float kIconSize = 0.6f;

	private GameObject m_mentalStateIconGO;

	private MeshRenderer m_mentalStateMeshRenderer;

	private Material m_currentMaterial;

	private Mesh m_mesh;

	private Sprite m_currentSprite;

	private bool m_materialHasBeenSet;

	private Texture m_frameTexture;

	private Texture m_noFrameTexture;

	private bool m_frameActive;

	private Color32 m_colour = new Color32(0, 0, 0, 0);

	private static MentalStateIconMesh.MaterialParamIDs m_materialParamIDs = new MentalStateIconMesh.MaterialParamIDs();

	/// <summary>
	/// Cached shader property IDs for the icon texture, frame texture and colour; Init fills them
	/// and marks them ready.
	/// </summary>
	public class MaterialParamIDs
	{
		public bool Initialised { get; private set; }

		public int m_iconTextureID { get; private set; }

		public int m_frameTextureID { get; private set; }

		public int m_colourID { get; private set; }

		public void Init()
		{
			this.Initialised = true;
			this.m_iconTextureID = Shader.PropertyToID("_MainTex");
			this.m_frameTextureID = Shader.PropertyToID("_FrameTex");
			this.m_colourID = Shader.PropertyToID("_Color");
		}
	}
}
