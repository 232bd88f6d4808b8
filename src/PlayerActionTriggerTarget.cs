using UnityEngine;

// This typically performs some player action when it's evaluated.
public abstract class PlayerActionTriggerTarget : TriggerTarget, IPlayerActionRequester
{
    /// <summary>
    /// Base class for targets that ask a player's control state machine to run an action.
    /// m_actionRequested and m_ActionInProgress track that request from the moment it is asked for
    /// until it is declined, finished or cancelled.
    /// </summary>
    protected PlayerActionTriggerTarget()
    { }

    //-IPlayerActionRequester - receive feedback from the player control state machine to find out what's going on with the transaction.
    void IPlayerActionRequester.RequestDeclined()
    {
        if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPlayerActionTriggerTarget))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPlayerActionTriggerTarget, "RequestDeclined - {0}", gameObject.name);
		m_actionRequested = false;
    }

    void IPlayerActionRequester.ActionBeginning()
    {
		m_ActionInProgress = true;
        if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPlayerActionTriggerTarget))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPlayerActionTriggerTarget, "ActionBeginning - {0}", gameObject.name);
    }

    void IPlayerActionRequester.ActionComplete(TriggerParams.TriggerRequirement conditionMet)
    {
        if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPlayerActionTriggerTarget))
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPlayerActionTriggerTarget, "ActionComplete - {0}", gameObject.name);
		m_actionRequested = false;
		m_ActionInProgress = false;
    }
    
    void IPlayerActionRequester.ActionCompleteCond(TriggerCondition conditionMet)
    {
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPlayerActionTriggerTarget))
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPlayerActionTriggerTarget, "ActionCompleteCond - {0} conditionMet={1}", gameObject.name, conditionMet.m_conditionName);
		m_actionRequested = false;
		m_ActionInProgress = false;

		// Uses the activator and reason stored when the request was made, not those of whoever
		// reports completion.
		OnActionComplete(m_requestingTriggerColliderState, m_requestingActivateReason, conditionMet);
    }

    // Returns the interaction point closest to the requesting entity
    virtual public GameObject  GetInteractionPosition(PlayerControl.PlayerAction playerAction)
    {
        GameObject closestInteractionPoint = null;

        if ( m_requestingTriggerColliderState!=null )
        {
            // Generic interaction animations supply a list of interaction points
            GenericInteractionAnimations genericAnimations = m_InteractionAnimPositions as GenericInteractionAnimations;
            if ( genericAnimations != null )
            {
                // The interaction point is found only for generic interaction animations. Other
                // InteractionAnimations types return null.
                closestInteractionPoint = FindClosestInteractPoint(genericAnimations.m_interactionPoints, m_requestingTriggerColliderState.m_gameObject);
            }

            // No interaction animations component was found
            if ( m_InteractionAnimPositions == null )
            {
                Debug.Log("Error: PlayerActionTriggerTarget with no InteractionAnimations defined when using fall back [CLICK ME]", gameObject);
            }

        }

        return closestInteractionPoint;
    }

    protected GameObject FindClosestInteractPoint(GameObject[] interactPoints, GameObject collidedEntity)
    {
        // With exactly one point, distance is not checked. An empty array returns null.
        if(interactPoints.Length == 1)
        {
            return interactPoints[0];
        }
        
        // Resolve the closest interactPoint
        float closestDist = float.PositiveInfinity;
        GameObject closestInteractPoint = null;
        
        foreach(GameObject interactPoint in interactPoints)
        {
            
            Vector3 interactPointPos = interactPoint.transform.position;
            float thisDist = (interactPointPos - collidedEntity.transform.position).sqrMagnitude;
            
            // Uses <=, so on equal distances the later point in the array wins.
            if(thisDist <= closestDist)
            {
                closestInteractPoint = interactPoint;
                closestDist = thisDist;
            }
        }

        return closestInteractPoint;
    }
		
    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
		base.Activate(activator, reason, conditionMet);

		// A finished hold ends the pending request and completes the action.
        if(reason == TriggerCollider.ActivateReason.Hold)
    	{
			// Cancel runs first so the player's pending request and animations are cleared before
			// OnActionComplete runs.
			Cancel(activator, conditionMet);

			// Calling ActionCompleteCond on ourselves, so the stored request state reaches OnActionComplete
			IPlayerActionRequester me = this;
			me.ActionCompleteCond(conditionMet);

			return;
		}

		// Added to prevent NRE when running triggertest scene
		if(null == activator.m_playerControl)
		{
			Debug.LogError("PlayerActionTriggerAction has been activated by something other than a player. We don't suppoort this.", this);
			return;
		}

        // If the player is performing an action that isn't this one, suspend an additional request untill we've completed the transaction
		m_actionRequested = true;
        m_requestingTriggerColliderState = activator;
		m_requestingActivateReason = reason;
		// The stored activator and reason must be set before RequestAction, because the requester
		// callbacks may fire during the call.
		activator.m_playerControl.RequestAction(GetAction(conditionMet, activator), (IPlayerActionRequester)this);
        // Clears any interaction animation position left on the player.
        activator.m_playerControl.InteractionAnimPosition = null;
   	}

	protected abstract PlayerControl.PlayerAction GetAction(TriggerCondition conditionMet, TriggerCollider.TriggerColliderState activator);
	
	protected abstract void OnActionComplete(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet);

	public override void BeginHoldActivate(TriggerCollider.TriggerColliderState activator, TriggerCondition conditionMet)
	{
		base.BeginHoldActivate(activator, conditionMet);

		// Added to prevent NRE when running triggertest scene
		if(null == activator.m_playerControl)
		{
			Debug.LogError("PlayerActionTriggerAction has been activated by something other than a player. We don't suppoort this.", this);
			return;
		}
		
		// If the player is performing an action that isn't this one, suspend an additional request untill we've completed the transaction
		m_actionRequested = true;
        m_requestingTriggerColliderState = activator;
        // The reason is stored as Hold so a later completion reports a hold to OnActionComplete.
        m_requestingActivateReason = TriggerCollider.ActivateReason.Hold;
		activator.m_playerControl.RequestAction(GetAction(conditionMet, activator), (IPlayerActionRequester)this);
	}

	public override void CancelHoldActivate(TriggerCollider.TriggerColliderState activator, TriggerCondition conditionMet)
	{
		base.CancelHoldActivate(activator, conditionMet);
		Cancel(activator, conditionMet);
	}

	private void Cancel(TriggerCollider.TriggerColliderState activator, TriggerCondition conditionMet)
	{
		// Added to prevent NRE when running triggertest scene
		if(null == activator.m_playerControl)
		{
			Debug.LogError("PlayerActionTriggerAction has been activated by something other than a player. We don't suppoort this.", this);
			return;
		}

        m_actionRequested = false;
        m_ActionInProgress = false;
		IPlayerActionRequester me = this;
        // The player's request is only cancelled when it belongs to this target or to none, so
        // another target's action on the same player is left running.
        if(activator.m_playerControl.CurrentActionRequester == me || activator.m_playerControl.CurrentActionRequester == null)
        {
            activator.m_playerControl.CancelRequestAction(GetAction(conditionMet, activator), (IPlayerActionRequester)this);

			activator.m_playerControl.InteractionAnimPosition = null;
            activator.m_playerControl.ResetAnimations();
        }
	}

	public override void OnStayTriggerNonEmpty()
	{
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
        // The player shouldn't be able to pick anything up while using items
		if(triggerColliderState.m_player.Inventory != null && triggerColliderState.m_player.Inventory.IsUsingItem)
			return false;

        // Keep triggering while our action is in progress, but not while it's only requested
		if(m_ActionInProgress)
			return true;
        else if(m_actionRequested)
			return false;

        if(triggerColliderState.m_playerControl != null)
            return !triggerColliderState.m_playerControl.PerformingAction;

        return false;
	}

    private bool m_actionRequested = false;
    private bool m_ActionInProgress = false;
	protected TriggerCollider.TriggerColliderState m_requestingTriggerColliderState;
	private TriggerCollider.ActivateReason m_requestingActivateReason;

	protected InteractionAnimations m_InteractionAnimPositions;

    protected override void Start()
    {
        base.Start();
        
        m_InteractionAnimPositions = GetComponent<InteractionAnimations>();
    }
}
