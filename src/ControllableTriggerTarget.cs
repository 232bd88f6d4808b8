/*
 * Base class for trigger targets that a player takes control of. Activate records the activating
 * collider and moves to Active, which pushes the Controllable action map onto that collider's
 * controls and keeps the returned handle. Update runs the subclass's OnActiveUpdate only after a
 * full frame in Active. Moving from Active to Inactive or Consumed clears the controller and pops
 * the stored maps. SpecificShouldTrigger accepts triggers only while Inactive, so a Consumed
 * target never triggers again.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ControllableTriggerTarget : TriggerTarget
{
    protected enum ControllableState
    {
        Inactive,
        Active,
        Consumed
    };

    protected UserManager m_userManager;

    protected TriggerCollider.TriggerColliderState m_controllingCollider;
    protected ControllableState m_controllableState = ControllableState.Inactive;
    private ControllableState m_controllableStatePreviousUpdate = ControllableState.Inactive;

    /// <summary>
    /// Keyed by controls object so each push can be undone with its own handle; Dictionary.Add
    /// throws if the same controls object is pushed twice before a pop.
    /// </summary>
    Dictionary<PlayerControls, long> m_actionMaps = new Dictionary<PlayerControls, long>();

    protected abstract void OnActiveUpdate();

    // used by controllable actiontarget composite to update prompts
    // could be refactored to do so directly, meh.
    protected abstract string GetLeftStickPromptText();

    // not good style but prevents me from redefining it similarly everywhere
    protected abstract string GetCrossButtonPromptText();


    protected override void Start()
    {
        base.Start();

        m_userManager = UserManager.Instance;
    }

    override public void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        m_controllingCollider = activator;
        MoveToState(ControllableState.Active);
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    void Update()
    {
        // Both states must be Active, so the frame Activate ran in is skipped and OnActiveUpdate
        // first runs on the next Update.
        if (m_controllableState == ControllableState.Active && m_controllableStatePreviousUpdate == ControllableState.Active)
        {
            OnActiveUpdate();
        }

        // Recorded after OnActiveUpdate, so a MoveToState made inside it is seen as the previous
        // state next frame.
        m_controllableStatePreviousUpdate = m_controllableState;
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        return (m_controllableState == ControllableState.Inactive);
    }

    /// <summary>
    /// Invalid transitions are only logged; the new state is still assigned at the end, and no
    /// action map is pushed or popped for them.
    /// </summary>
    protected void MoveToState(ControllableState state)
    {
        switch (state)
        {
            case ControllableState.Inactive:
                if (m_controllableState == ControllableState.Active)
                {
                    m_controllingCollider = null;
                    PopActionMaps();
                }
                else
                {
                    Debug.LogError("Unexpected state transition. Controllable asked to move to Inactive state when not in Active state.", this);
                }
                break;
            case ControllableState.Active:
                if (m_controllableState == ControllableState.Inactive)
                {
                    // Relies on Activate having set m_controllingCollider before this call; the
                    // handle returned by the push is what PopActiveMap later needs.
                    m_actionMaps.Add(m_controllingCollider.m_controls, m_controllingCollider.m_controls.PushActiveMap(PlayerControls.ActionMap.Controllable, 25));
                }
                else
                {
                    Debug.LogError("Unexpected state transition. Controllable asked to move to Active state when not in inactive state.", this);
                }
                break;
            case ControllableState.Consumed:
                if (m_controllableState == ControllableState.Active)
                {
                    m_controllingCollider = null;
                    PopActionMaps();
                }
                else
                {
                    Debug.LogError("Unexpected state transition. Controllable asked to move to Consumed state when not in Active state.", this);
                }
                break;

        }

        m_controllableState = state;
    }
    void PopActionMaps()
    {
        foreach (KeyValuePair<PlayerControls, long> entry in m_actionMaps)
        {
            entry.Key.PopActiveMap(entry.Value);
        }
        m_actionMaps.Clear();
    }
}
