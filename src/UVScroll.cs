/*
 * Scrolls one material's texture offset in LateUpdate at uvAnimationRate units per second. When
 * the object is destroyed, it destroys the renderer's material instances.
 */
using UnityEngine;

public class UVScroll : GenericDeterministicUpdateObject
{
	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return true; } }
	public override bool DoUpdate { get { return false; } }

	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	public int materialIndex = 0;

	Vector2 uvOffset = Vector2.zero;

	Renderer m_renderer;
	Material m_material;

	protected override void Awake()
	{
		base.Awake();
		m_renderer = GetComponent<Renderer>();
		// Reading renderer.materials gives this renderer its own material instances, which is why
		// OnDestroy destroys them.
		m_material = m_renderer.materials[materialIndex];
	}

	public override void DUOLateUpdate()
	{
		base.DUOLateUpdate();
		// The offset keeps accumulating while the renderer is disabled. Example: a rate of (1, 0)
		// over 0.5 seconds adds 0.5 to x.
		uvOffset = uvOffset + (uvAnimationRate * Time.deltaTime);
		if ( m_renderer.enabled )
		{
			m_material.SetTextureOffset( textureName, uvOffset );
		}
	}

	protected override void OnDestroy()
	{
		Material[] materials = m_renderer.materials;
		for ( int i = 0, iMax = materials.Length; i < iMax; i++ )
		{
			Destroy( materials[i] );
		}
		base.OnDestroy();
	}
}
