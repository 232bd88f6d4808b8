/*
 * Base class for throwables that cast a projector decal. Subclasses set m_projectorType and
 * m_projectorTexturePrependName in Awake and supply the reach values. Start then initializes the
 * projection hidden with alpha 0. Each DUOUpdate shows and rescales the projection while
 * GetShowProjector is true. Once GetProjectorFinished is true, it disposes the projection and
 * nulls it, which stops further updates. The trail renderer is off until Use.
 */
using UnityEngine;

public abstract class ThrowableItemWithProjector : ThrowableItem
{
	protected ItemProjector.ProjectorType m_projectorType;
	protected ItemProjector m_projection = new ItemProjector();
	protected string m_projectorTexturePrependName = string.Empty;

	private TrailRenderer m_throwableTrail;

	protected override void Awake()
	{
		base.Awake();

		m_throwableTrail = GetComponent<TrailRenderer>();
		if (m_throwableTrail != null)
		{
			m_throwableTrail.enabled = false;
		}
	}

	protected override void Start()
	{
		base.Start();
		// Runs in Start so the subclass Awake has already chosen the projector type and texture
		// name.
		m_projection.Init(this, m_projectorType, gameObject, GetProjectionUpDistance(), GetProjectionDownDistance(), GetProjectionRadius(), m_projectorTexturePrependName);
		m_projection.SetActive(false);
		m_projection.SetProjectorAlpha(0.0f);
	}

	protected override void OnDestroy()
	{
		if (m_projection != null)
		{
			m_projection.Dispose();
			m_projection = null;
		}
		base.OnDestroy();
	}

	public override void Use()
	{
		base.Use();
		if (m_throwableTrail != null)
		{
			m_throwableTrail.enabled = true;
		}
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		if (m_projection != null)
		{
			m_projection.Update();
			UpdateShowProjector();
		}
	}

	void UpdateShowProjector()
	{
		bool showProjector = GetShowProjector();
		if (showProjector)
		{
			m_projection.SetActive(true);
			m_projection.SetProjectorAlpha(GetProjectorAlphaValue());
			m_projection.SetProjectorRadiusScaler(GetProjectorRadiusScaler());
		}
		else if (GetProjectorFinished())
		{
			m_projection.Dispose();
			m_projection = null;
		}
	}

	protected abstract float GetProjectionUpDistance();
	protected abstract float GetProjectionDownDistance();
	protected abstract float GetProjectionRadius();
	protected virtual float GetProjectorRadiusScaler() { return 1.0f; }
	protected abstract float GetProjectorAlphaValue();
	protected abstract bool GetShowProjector();
	protected abstract bool GetProjectorFinished();
}
