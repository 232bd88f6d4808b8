/*
 * Slides every target GameObject between the world position it had at Awake and that position plus
 * m_transformAmount. Activate runs on this peer, and RPC_TransformTriggerTarget_Activate runs on
 * the others. Both go through _Activate, which flips the direction flag and either resets the hold
 * timers (ping-pong) or snaps the targets and stops further animation. DUOUpdate then interpolates
 * each frame from the shared timers. SnapPositionToTargetPosition puts targets at whichever end
 * the current direction points to.
 */
using UnityEngine;

public class AITransformTriggerTarget : TriggerTarget 
{
    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    // Movement variables
    public UnityEngine.Vector3 m_transformAmount;
    /// <summary>
    /// When true, each activation restarts the timed slide. When false, the first activation snaps
    /// the targets to their end and disables the per-frame animation.
    /// </summary>
    public bool m_pingPong;

    /// <summary>
    /// World positions captured in Awake; every later position is computed from these, not from the
    /// current transform.
    /// </summary>
    private UnityEngine.Vector3[] m_startPositions;
    private UnityEngine.Vector3[] m_previousPositions;
    private float m_previousHoldTime;
    private bool m_holdBegun;

    /// <summary>
    /// While true, DUOUpdate animates the targets. A non-ping-pong activation clears it, after
    /// which DUOUpdate returns straight away.
    /// </summary>
    private bool m_fallBack = true;
    /// <summary>
    /// Starts true, so the first activation flips it to false and moves targets from their start
    /// towards start + m_transformAmount.
    /// </summary>
    private bool m_moveTowardsTarget = true;

    private float m_conditionHoldTime;
    private float m_currentHoldTime;
    public float m_PressTravelTime; // Time taken to travel between full extended and closed.

    /// <summary>
    /// Reports the current direction flag. Every lerp and snap branches on this, so an override
    /// changes direction for all of them.
    /// </summary>
    protected virtual bool MoveDirection()
    {
        return m_moveTowardsTarget;
    }

    protected override void Awake()
    {
        base.Awake();

        // Both arrays are indexed in step with m_targets, so targets must not be added after
        // Awake.
        m_startPositions = new UnityEngine.Vector3[m_targets.Length];
        m_previousPositions = new UnityEngine.Vector3[m_targets.Length];

        for (int i = 0; i < m_targets.Length; i++)
        {
            m_startPositions[i] = m_targets[i].transform.position;
        }
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        m_holdBegun = true;
        // The slide always lasts m_PressTravelTime, whatever hold time the condition carries.
        m_conditionHoldTime = m_PressTravelTime;

        // The local state change happens before base.Activate, and the network broadcast comes
        // after both.
        _Activate();

        base.Activate(activator, reason, conditionMet);

        // Other peers get the object's name hash so the receiver can check the call is meant for
        // this object. The trailing false is only used in their debug log.
        if (m_netView != null && NetManager.NetOnlineMode)
        {
            m_netView.RPC("RPC_TransformTriggerTarget_Activate", NetTargets.Others, NetHelpers.GetNameHash(gameObject.name), (short)activator.CollideeNetViewID, false);
        }
    }

    private void _Activate()
    {
        // Toggles direction on every activation, so repeated presses alternate the travel
        // direction.
        m_moveTowardsTarget = !MoveDirection();

        // Only snaps while animation is still enabled. After a non-ping-pong activation has
        // cleared m_fallBack, later activations flip the flag without moving anything.
        if (m_fallBack == true)
        {
            SnapPositionToTargetPosition();
        }

        if (m_pingPong == true)
        {
            // Restarts the lerp from t = 0. For example, with m_PressTravelTime = 2 and 0.5 s
            // frames, t goes 0.25, 0.5, 0.75, 1 over four frames.
            m_currentHoldTime = 0.0f;
            m_previousHoldTime = 0.0f;
        }
        else
        {
            m_fallBack = false;
        }
    }

    public override void DUOUpdate() 
    {
        //Use the State to generate the appropriate actions.
        base.DUOUpdate();

        // Nothing to move, or animation has been turned off by a non-ping-pong activation.
        if (m_targets == null || m_targets.Length == 0 || m_fallBack == false)
        {
            return; 
        }

        if (m_holdBegun)
        {
            // The elapsed time divided by m_conditionHoldTime is the lerp fraction. Vector3.Lerp
            // clamps it to 0–1, so targets rest at the end once time passes the travel time.
            m_currentHoldTime += UnityEngine.Time.deltaTime;

            for (int i = 0; i < m_targets.Length; i++)
            {
                UnityEngine.Vector3 pos = UnityEngine.Vector3.zero;

                // When the flag is true, the move runs from the offset position back to start.
                // Otherwise it runs from start out to the offset position.
                if (MoveDirection())
                {
                    pos = UnityEngine.Vector3.Lerp(m_startPositions[i] + m_transformAmount, m_startPositions[i], m_currentHoldTime / m_conditionHoldTime);
                }
                else
                {
                    pos = UnityEngine.Vector3.Lerp(m_startPositions[i], m_startPositions[i] + m_transformAmount, m_currentHoldTime / m_conditionHoldTime);
                }
                
                m_targets[i].transform.position = pos;
                m_previousPositions[i] = pos;
            }

            // Remembers how far the slide got, so the other branch can replay it in reverse.
            m_previousHoldTime = m_currentHoldTime;
        }
        else if (m_previousHoldTime > 0.0f)
        {
            // Winds the slide back using m_previousHoldTime as the fraction, which is decremented
            // below until it reaches zero.
            m_currentHoldTime -= UnityEngine.Time.deltaTime;

            for (int i = 0; i < m_targets.Length; i++)
            {
                UnityEngine.Vector3 pos = UnityEngine.Vector3.zero;

                if (MoveDirection())
                {
                    pos = UnityEngine.Vector3.Lerp(m_startPositions[i], m_startPositions[i] + m_transformAmount, m_previousHoldTime / m_conditionHoldTime);
                }
                else
                {
                    pos = UnityEngine.Vector3.Lerp(m_startPositions[i] + m_transformAmount, m_startPositions[i], m_previousHoldTime / m_conditionHoldTime);
                }
                
                m_targets[i].transform.position = pos;
                m_previousPositions[i] = pos;
            }

            m_previousHoldTime -= UnityEngine.Time.deltaTime;
        }
        //Snap back position if neither of the above two states were not entered, as this script's job
        //is to move things out of the way while a switch is enabled.
        else
        {
            // With no hold active and no reverse left, targets are placed directly at the end
            // chosen by the current direction.
            SnapPositionToTargetPosition();
        }
    }

    void SnapPositionToTargetPosition()
    {
        for (int i = 0; i < m_targets.Length; i++)
        {
            if (MoveDirection())
            {
                m_targets[i].transform.position = m_startPositions[i];
            }
            else
            {
                m_targets[i].transform.position = m_startPositions[i] + m_transformAmount;
            }
        }
    }


    public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
		return true;
    }

    [PunRPC]
    public void RPC_TransformTriggerTarget_Activate(int goTargetNameHash, short playerNetViewID, bool holdactivate)
    {
        // The RPC reaches every object on the net view, so only the one whose name hashes to the
        // sent value reacts.
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTransformTriggerTarget))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTransformTriggerTarget, "RPC_TransformTriggerTarget_Activate: m_netView = {0} playerNetViewID = {1}, goTargetName = {2}, holdactivate = {3}", m_netView.netViewID, playerNetViewID, gameObject.name, holdactivate);
            }

            // Remote peers only replay the state change. They do not call base.Activate or
            // re-broadcast.
            _Activate();
        }
    }
}
