/*
 * Shows a ground projection marking the reach of an object's sphere volume or distraction sound,
 * and reports its object and floor layers for multi-floor handling. Awake and Start both cache
 * layers from a downward ground probe. Start builds the projector hidden and fully transparent,
 * and only when there is a sphere volume or a distraction. DUOUpdate polls the trigger until it
 * first reports activation, advances the projector, then shows, hides or disposes it. The
 * projection is disposed on destroy.
 */
using UnityEngine;

public class VolumeProjector : GenericDeterministicUpdateObject, IMultiFloorLayer
{
    public Collider m_volume;
    public Distraction m_distraction;
    public PlacedItem m_trigger;

    public ItemProjector.ProjectorType m_projectorType = ItemProjector.ProjectorType.Mine;
    public string m_projectorTexturePrependName = string.Empty;

    /// <summary>
    /// Holds float.MaxValue until the projector is first shown, so the BodyHider elapsed time is
    /// hugely negative and passes the duration check until UpdateShowProjector stamps the real
    /// time.
    /// </summary>
    private float m_timeActivated = float.MaxValue;
    private ItemProjector m_projection;

    private bool m_activated;

    private Renderer[] m_allRenderersIncludingInactive;
    private MultiFloorNoProjector m_multiFloorNoProjector;

    protected RaycastHit m_groundInfo = new RaycastHit();

    private int m_cachedLayer;
    private int m_cachedFloorLayer;

    int IMultiFloorLayer.GetObjectLayer()
    {
        return gameObject.layer;
    }

    int IMultiFloorLayer.GetFloorLayer()
    {
        // Falls back to the object's own layer when the ground probe hit nothing.
        return m_groundInfo.collider != null ? m_groundInfo.collider.gameObject.layer
            : (this as IMultiFloorLayer).GetObjectLayer();
    }

    int IMultiFloorLayer.GetCachedObjectLayer()
    {
        return m_cachedLayer;
    }

    int IMultiFloorLayer.GetCachedFloorLayer()
    { 
        return m_cachedFloorLayer;
    }

    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return true; }
    }

    public RaycastHit groundInfo { get { return m_groundInfo; } }
    protected virtual void DoGroundDetection()
    {
        // The probe starts one unit above the position, so ground level with the object is still
        // below the ray's origin.
        MovingEntity.GroundDetection(
            transform.position + Vector3.up,
            Vector3.down, out m_groundInfo, null);
    }

    public void CacheLayers()
    {
        DoGroundDetection();

        m_cachedLayer = (this as IMultiFloorLayer).GetObjectLayer();
        m_cachedFloorLayer = (this as IMultiFloorLayer).GetFloorLayer();
    }

    protected override void Awake()
    {
        base.Awake();
        CacheLayers();

        Helpers.GetComponentsInChildrenUsingStopLayer(
            ref m_allRenderersIncludingInactive,
            transform, true);

        m_multiFloorNoProjector = MultiFloorNoProjector.Create(this, m_allRenderersIncludingInactive, transform, null);
    }

	protected override void Start()
	{
        base.Start();

        // Repeats the Awake caching, so the cached layers match the position held when Start runs.
        CacheLayers();

		// With neither a sphere volume nor a distraction, m_projection stays null and DUOUpdate
		// does nothing beyond the base update.
		if( (m_volume != null && m_volume is SphereCollider) || m_distraction !=null)
		{
			m_projection = new ItemProjector();
			m_projection.Init(this, m_projectorType, gameObject, 1.0f, 2.0f, GetProjectionRadius(), m_projectorTexturePrependName);
			m_projection.SetActive(false);
			m_projection.SetProjectorAlpha(0.0f);
		}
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

    public void RenderersChanged()
    {
        Helpers.GetComponentsInChildrenUsingStopLayer(
            ref m_allRenderersIncludingInactive,
            transform, true);

        if (m_multiFloorNoProjector != null)
        {
            m_multiFloorNoProjector.SetRenderers(m_allRenderersIncludingInactive);
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

		if( m_projection != null )
		{
			// Once the trigger reports activation it is no longer polled, so the projection's
			// Activated call happens a single time.
			if( !m_activated && m_trigger != null )
			{
				m_activated = m_trigger.Activated();
				if(m_activated)
				{
					m_projection.Activated();
				}
			}

			m_projection.Update();

			UpdateShowProjector();
		}
    }

    private void UpdateShowProjector()
    {
        if (GetShowProjector())
        {
            // The timestamp is taken only on the change from hidden to shown, not on every frame
            // it stays visible.
            if (!m_projection.IsActive())
            {
                m_timeActivated = Time.timeSinceLevelLoad;
            }
            m_projection.SetActive(true);
            m_projection.SetProjectorAlpha(GetProjectorAlphaValue());
        }
        else if (GetProjectorFinished())
        {
			m_projection.Dispose();
            m_projection = null;
        }
        else
        {
            m_projection.SetActive(false);
        }
    }

    private float GetProjectionRadius()
    {
		// A sphere volume wins over a distraction; with neither, or with no clip found, the radius
		// is 0.
		if(m_volume is SphereCollider)
		{
			return (m_volume as SphereCollider).radius;
		}
		else if (m_distraction != null && m_distraction.audioManager != null)
		{
			IClip clip = m_distraction.audioManager.GetClip(m_distraction.m_clipName);
			if (clip != null)
			{
				// For a distraction, the radius is the clip's maximum distance for AI hearing.
				return clip.GetMaxDistance(AudioDataType.AI);
			}
		}
        return 0.0f;
	}

    private float GetProjectorAlphaValue()
    {
        return 1.0f;
    }

    private bool GetShowProjector()
    {
        switch (m_projectorType)
        {
            case ItemProjector.ProjectorType.BodyHider:
                {
                    float duration = 2.0f;
                    // Example: shown first at 10.0 s, it is still shown at 11.5 s (1.5 < 2) and
                    // hidden from 12.0 s on.
                    return (Time.timeSinceLevelLoad - m_timeActivated) < duration;
                }
        }
        return true;
    }

    private bool GetProjectorFinished()
    {
        return false;
    }
}
