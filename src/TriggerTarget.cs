using UnityEngine;

/// <summary>
/// Base class for all trigger targets
/// </summary>
[RequireComponent(typeof(NetView))]
public abstract class TriggerTarget : GenericDeterministicUpdateObject
{
	/// <summary>
	/// All game objects to send trigger activation to
	/// </summary>
	[Tests.SceneValidation.TestNullGameObjectReferences]
	public GameObject[] m_targets;
	
    protected NetView m_netView;
    /// <summary>
    /// Count of holds begun but not yet activated or cancelled; every BeginHoldActivate must be
    /// matched by exactly one of those.
    /// </summary>
    private int m_numHoldsActive;

    public abstract void OnStayTriggerNonEmpty();

	public abstract  bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState);

	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return false; } }
	public override bool DoUpdate { get { return false; } }

	/// <summary>
	/// NetView is fetched here because derived classes send RPCs through it.
	/// </summary>
	protected override void Start()
	{
        base.Start();

        // We need NetViewIDs, as we pass this game object to actions
        if (m_netView == null)
        {
            m_netView = GetComponent<NetView>();

            if (m_netView != null && m_netView.netViewID != 0 && DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetViewID))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetViewID, "TriggerTarget: {0} - NetView = {1} - ViewID = {2}", gameObject.ToString(), m_netView.ToString(), m_netView.netViewID);
            }
        }
	}

	public bool IsHoldActive()
	{
		return m_numHoldsActive > 0;
	}

    public virtual void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
		// Only a hold-completion activate closes a hold; other activate reasons leave the count
		// unchanged.
		if (reason == TriggerCollider.ActivateReason.Hold)
		{
            if (m_numHoldsActive <= 0)
            {
                Debug.LogError("!!! STOP !!! THE GAME IS BROKEN! Mismatched activates and deactivates [click me]", this);
            }

			m_numHoldsActive--;
		}
    }

	// Called we decided to activate a condition, in order to show hold animation and similar stuff
	public virtual void BeginHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
	{
		m_numHoldsActive++;
        // More than four concurrent holds is treated as a sign of unmatched begin and end calls.
        if (m_numHoldsActive > 4) // Just a guess for sensible upper limit for number of simultaneous interactions with single trigger target
        {
            Debug.LogError("!!! STOP !!! THE GAME IS BROKEN! Mismatched activates and deactivates [click me]", this);
        }
	}

	// Called we decided to halt a condition, maybe we pressed a button whilst holding
	public virtual void CancelHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
	{
        if (m_numHoldsActive <= 0)
        {
            Debug.LogError("!!! STOP !!! THE GAME IS BROKEN! Mismatched activates and deactivates [click me]", this);
        }

		m_numHoldsActive--;
	}
}
