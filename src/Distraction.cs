using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Distraction : AudioPoint, IMultiFloorLayer
{
    public GameObject m_distractionTargetObject;

    public bool m_distractOnEnable = true;

    // Distraction
    public float m_distractionTime = 3.0f;

    private bool m_useMoreForgivingReachedTargetDistance = false;

    private bool m_useDistractionObjectRotate = true;
    public bool UseDistractionObjectRotate         // This property is used to turn off rotations from the AI for situations such as a roomba, where the AI object is underneath the model.
    {
        get { return m_useDistractionObjectRotate; }
        set { m_useDistractionObjectRotate = value; }
    }

    public bool UseMoreForgivingReachedTargetDistance         // This property is used to force to use a higher distance between the AI and the distraction to consider it has finished of investigation.
    {
        get { return m_useMoreForgivingReachedTargetDistance; }
        set { m_useMoreForgivingReachedTargetDistance = value; }
    }

    private List<AI> m_currentlyDistractedAI = new List<AI>();
    private int m_distractedAISinceActivatedCount = 0;

    public int m_aiResponderCount = 1;

    /// <summary>
    /// Both limits are checked: the live list caps guards investigating at once, and the
    /// since-activated count caps the total for one activation, so a guard leaving does not free a
    /// slot until the distraction is reset.
    /// </summary>
    public bool CanDistractMoreAI()
    {
        if (m_currentlyDistractedAI.Count >= AIToDistractCount)
            return false;
        if (m_distractedAISinceActivatedCount >= AIToDistractCount)
            return false;
        return true;
    }

    /// <summary>
    /// Registering the same guard twice is ignored, so it neither duplicates in the list nor counts
    /// twice.
    /// </summary>
    public void RegisterDistractedAI(AI ai)
    {
        if (!m_currentlyDistractedAI.Contains(ai))
        {
            m_currentlyDistractedAI.Add(ai);

            // Only registrations while the distraction is active count towards the per-activation
            // total; a guard added while inactive is tracked in the live list only.
            if (distractionActive)
                ++m_distractedAISinceActivatedCount;
        }
    }

    public void UnRegisterDistractedAI(AI ai)
    {
        m_currentlyDistractedAI.Remove(ai);
    }

    public void ClearDistractedSinceActivatedCount()        // Hack to stop a distraction from triggering more AI in one frame (caused by the cashier timescale issue)
    {
        m_distractedAISinceActivatedCount = 0;
    }

    public Vector3 DistractionPosition
    {
        get
        {
            if(m_distractionTargetObject != null)
                return m_distractionTargetObject.transform.position;

            return transform.position;
        }
    }
    
    /// <summary>
    /// A clip data that is an IAudioClip overrides the inspector responder count with its own
    /// maximum investigators.
    /// </summary>
    public int AIToDistractCount
    {
        get
        {
            if (audioClipData != null)
            {
                IAudioClip newAudioClip = audioClipData as IAudioClip;
                if (newAudioClip != null)
                    return newAudioClip.GetMaxInvestigators();
            }
            return m_aiResponderCount;
        }
    }

    // Set this flag to "false" if you want to optimize an AudioPoint to skip it as a possible distraction target (footstep emitter is a good example of that).
    // If you're changing this in a prefab, check the children of this component - something might be disabling it to optimize.
    private bool m_distractionActive = false;
    public bool distractionActive
    {
        get { return m_distractionActive; }
        set
        {
            // Activation is refused on a disabled or inactive component, so the flag can never be
            // true while the object cannot run.
            if (value)
            {
                if (!enabled || !gameObject.activeInHierarchy)
                {
                    Debug.LogWarning("Trying to enable a distraction that is not enabled or active in the hierarchy. Doing nothing. [click me]", this);
                    return;
                }
            }
            // Setting the same value again does nothing, so reset and projector toggling happen
            // only on a real change.
            if (value != m_distractionActive)
            {
                m_distractionActive = value;
                if (!m_distractionActive)
                    ResetDistraction();
                if (m_projection != null)
                    m_projection.SetActive(m_distractionActive);
            }
        }
    }

    int IMultiFloorLayer.GetObjectLayer()
    {
        return gameObject.layer;
    }

    /// <summary>
    /// The floor layer is the object's own layer here, so both cached values end up equal.
    /// </summary>
    int IMultiFloorLayer.GetFloorLayer()
    {
        return ((IMultiFloorLayer)this).GetObjectLayer();
    }

    int IMultiFloorLayer.GetCachedObjectLayer()
    {
        return m_cachedLayer;
    }

    int IMultiFloorLayer.GetCachedFloorLayer()
    {
        return m_cachedFloorLayer;
    }
    
    public bool m_useProjector = false;
    private ItemProjector m_projection;
    private int m_cachedLayer = -1;
    private int m_cachedFloorLayer = -1;
    
    #region Animation Reaction
    
    public enum ReactionAnimation
    {
        wideRotationAnimation,
        smallRotationAnimation
    }

    public ReactionAnimation m_ReactionAnimation;

    #endregion

    protected override void Awake()
    {
        base.Awake();

        // Cached values stay -1 until Awake runs.
        m_cachedLayer = ((IMultiFloorLayer)this).GetObjectLayer();
        m_cachedFloorLayer = ((IMultiFloorLayer)this).GetFloorLayer();

        if (m_useProjector)
        {
            m_projection = new ItemProjector();
            m_projection.Init(this, ItemProjector.ProjectorType.Audio, this.gameObject, 1.0f, 2.0f, GetProjectionRadius(), string.Empty);
            m_projection.SetActive(false);
        }
    }

    private float GetProjectionRadius()
    {
        return 3.0f;
    }

    private VisionSenseTarget m_parentVisionSenseTarget;
    protected override void Start()
    {
        base.Start();
        // Use "non-optional version" because we need to be sure the VisionSenseTarget is on a parent object.
        m_parentVisionSenseTarget = gameObject.GetComponentInParent<VisionSenseTarget>();
        if (m_parentVisionSenseTarget == null)
            Debug.LogError("Destraction component doesn't have a VisionSenseTarget on a parent object.", this);

        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Sets the backing field directly, bypassing the property, so enabling neither resets the
        // distraction nor runs the active-in-hierarchy check.
        m_distractionActive = m_distractOnEnable;
        if (m_distractionActive && m_projection != null)
            m_projection.SetActive(true);
    }

    protected override void OnDisable()
    {
        // Going through the property resets the distraction and hides the projector before the end
        // callbacks run, so listeners see it already inactive.
        distractionActive = false;

        if (m_distractionEndCallBack != null)
            m_distractionEndCallBack();

        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        if (m_projection != null)
        {
            m_projection.Dispose();
            m_projection = null;
        }
        // Stops the clip only if Start has fetched the audio manager.
        if (m_audioManager != null && m_audioClip != null)
            m_audioManager.Stop(m_audioClip, false);
        base.OnDestroy();
    }
    public override void DUOUpdate()
    {
        base.DUOUpdate();
        if (m_projection != null)
            m_projection.Update();
    }

    private bool m_BeingReported = false;

    public bool BeingReported
    {
        get { return m_BeingReported; }
        set { m_BeingReported = value; }
    }

    /// <summary>
    /// Clears the report flag and the per-activation count, allowing the full number of guards to
    /// respond again.
    /// </summary>
    public void ResetDistraction()
    {
        BeingReported = false;
        ClearDistractedSinceActivatedCount();
        // If a distraction finishes before the camera has finished reporting it then it will leave memory behind.
        if (m_parentVisionSenseTarget != null)
        {
            // Runs only when a parent VisionSenseTarget was found in Start; before Start or
            // without one, cameras keep their memory.
            foreach (SecurityCameraBehaviour securityCamera in SecurityCameraBehaviour.GetSecurityCameraBehaviours())
            {
                securityCamera.ForgetReportedObject(m_parentVisionSenseTarget.gameObject);
            }
        }
    }

    private DistractionEndCallBack m_distractionEndCallBack;
    public void AddDistractionEndCallBack(DistractionEndCallBack cb) 
    {
        m_distractionEndCallBack += cb;
    }

    public void RemoveDistractionEndCallBack(DistractionEndCallBack cb) 
    {
        m_distractionEndCallBack -= cb;
    }
}
