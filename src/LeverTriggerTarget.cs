/*
 * Rotates its targets about a local axis between 0 and m_endingRotationDegrees. A button press
 * makes a timed swing of m_PressTravelTime seconds; a held button makes progress that rewinds on
 * release. Activate and the RPC both feed the trigger type into _Activate, so local and remote
 * copies change state the same way. DUOUpdate then turns the targets each frame by the change in
 * the interpolated angle.
 */
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Scene/Lever Trigger Target")]
public class LeverTriggerTarget : GenericPlayerActionTriggerTarget
{
    public enum RotationAxis
    {
        X,
        Y,
        Z
    }
    
    /// <summary>
    /// Read when a hold completes: true resets timing so the lever can be pulled back, false stops
    /// all further updates.
    /// </summary>
    public bool m_pingPongMovement;
    /// <summary>
    /// Total swing in degrees between the rest pose and the fully pulled pose.
    /// </summary>
    public float m_endingRotationDegrees = 90f;
    public RotationAxis rotationAxis = RotationAxis.Y;
    
    /// <summary>
    /// Angle already applied; each frame rotates only by the difference to the new angle, so the
    /// total turn matches the interpolated angle.
    /// </summary>
    private float m_previousRotation;
    private float m_previousHoldTime;
    private bool m_holdBegun = false;
    private float m_conditionHoldTime = 0f;
    private float m_currentHoldTime = 0f;
    private bool m_PressTravelling = false;

    /// <summary>
    /// Set false only when a hold completes without ping-pong; nothing in this class sets it back,
    /// and DUOUpdate then returns early, leaving the lever where it stopped.
    /// </summary>
    private bool m_fallBack = true;
    /// <summary>
    /// Direction of the current or next swing; flips when a press swing ends or a hold completes.
    /// </summary>
    private bool m_rotateTowardsTarget = true;

    private Vector3 rotationVector = Vector3.up;
    /// <summary>
    /// Duration of a press swing in seconds; held buttons use the condition's hold time instead.
    /// </summary>
    public float m_PressTravelTime = 0f;

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Maps the enum to a unit axis once; Transform.Rotate then turns about it in the target's
        // local space.
        if (rotationAxis == RotationAxis.X)
            rotationVector = Vector3.right;
        else if(rotationAxis == RotationAxis.Y)
            rotationVector = Vector3.up;
        else
            rotationVector = Vector3.forward;
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// A press sets up a timed swing, and because it sets m_PressTravelling the block below is
    /// skipped. A completed hold stops the hold and flips direction. With ping-pong, timers reset
    /// to 0 so the lever stays at its end without rewinding: a 90 degree pull ending at 90 swings
    /// back from 90 toward 0 on the next hold.
    /// </summary>
    private void _Activate(TriggerCondition.TriggerType triggerType)
    {
        bool holdactivate = false;
        if (triggerType == TriggerCondition.TriggerType.ButtonPress)
        {
            m_conditionHoldTime = m_PressTravelTime;
            m_PressTravelling = true;
            m_holdBegun = true;
        }
        else if (triggerType == TriggerCondition.TriggerType.ButtonHold)
        {
            holdactivate = true;
        }

        if (!m_PressTravelling)
        {
            if (holdactivate)
            {
                m_holdBegun = false;
                m_rotateTowardsTarget = !m_rotateTowardsTarget;
            }


            if (m_pingPongMovement)
            {
                m_currentHoldTime = 0f;
                m_previousHoldTime = 0f;
            }
            else
            {
                m_fallBack = false;
            }
        }
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLeverTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLeverTriggerTarget,
                                   "Activate {0} - activator = {1} reason = {2}, conditionMet = {3}",
                                   gameObject.name,
                                   activator.m_player.PlayerNetViewID,
                                   reason.ToString(),
                                   conditionMet.m_conditionName);

        }

        // State changes before the base call; other clients get only the trigger type and run the
        // same _Activate.
        _Activate(conditionMet.m_triggerType);

        base.Activate(activator, reason, conditionMet);


        if (m_netView != null && NetManager.NetOnlineMode)
        {
            m_netView.RPC("RPC_LeverTriggerTarget_Activate",
                          NetTargets.Others,
                          NetHelpers.GetNameHash(gameObject.name),
                          (short)activator.CollideeNetViewID,
                          (byte)(int)conditionMet.m_triggerType);

        }
    }

    public override void BeginHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLeverTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLeverTriggerTarget,
                                   "BeginHoldActivate {0} - triggerColliderState = {1} conditionMet = {2}",
                                   gameObject.name,
                                   triggerColliderState.CollideeNetViewID.ToString(),
                                   conditionMet.m_conditionName);

        }

        // A second begin during a hold or press swing is ignored; the hold time comes from the
        // condition and is also written to the player's m_leaverHoldTime.
        if (m_holdBegun)
        {
            Debug.LogError("Lever Trigger Target received multiple BeginHoldActivate calls in a row. Ignoring later calls.", this);
            return;
        }

        m_holdBegun = true;
        m_conditionHoldTime = conditionMet.GetHoldTime(conditionMet.ConditionMetKey);
        triggerColliderState.m_playerControl.m_leaverHoldTime = m_conditionHoldTime;
        base.BeginHoldActivate(triggerColliderState, conditionMet);
    }

    public override void CancelHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLeverTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLeverTriggerTarget,
                                   "CancelHoldActivate {0} - triggerColliderState = {1} conditionMet = {2}",
                                   gameObject.name,
                                   triggerColliderState.CollideeNetViewID.ToString(),
                                   conditionMet.m_conditionName);

        }

        // Ending the hold makes DUOUpdate rewind the lever from the angle it reached.
        m_holdBegun = false;
        base.CancelHoldActivate(triggerColliderState, conditionMet);
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (m_targets == null || m_targets.Length == 0)
            return;

        if (!m_fallBack)
        {
            return;
        }

        // Mathf.Lerp clamps the fraction to 0..1. Example: 90 degrees over 2 s gives 45 at 1 s; if
        // 30 was applied last frame the targets turn a further 15.
        if (m_holdBegun == true)
        {
            m_currentHoldTime += Time.deltaTime;
            float totalRotation = 0f;

            if (m_rotateTowardsTarget)
            {
                totalRotation = Mathf.Lerp(0f, m_endingRotationDegrees, m_currentHoldTime / m_conditionHoldTime);
            }
            else
            {
                totalRotation = Mathf.Lerp(m_endingRotationDegrees, 0f, m_currentHoldTime / m_conditionHoldTime);
            }
            foreach (GameObject go in m_targets)
            {
                go.transform.Rotate(rotationVector, totalRotation - m_previousRotation);
            }

            m_previousRotation = totalRotation;

            m_previousHoldTime = m_currentHoldTime;
        }
        else if (m_previousHoldTime > 0)
        {
            // Rewinds using m_previousHoldTime, which falls at frame rate until it reaches 0; both
            // timers fall together, so a new hold continues from the rewound angle.
            m_currentHoldTime -= Time.deltaTime;

            float totalRotation = 0f;

            if (m_rotateTowardsTarget)
            {
                totalRotation = Mathf.Lerp(0f, m_endingRotationDegrees, m_previousHoldTime / m_conditionHoldTime);
            }
            else
            {
                totalRotation = Mathf.Lerp(m_endingRotationDegrees, 0f, m_previousHoldTime / m_conditionHoldTime);
            }
            foreach (GameObject go in m_targets)
            {
                go.transform.Rotate(rotationVector, -(m_previousRotation - totalRotation));
            }

            m_previousRotation = totalRotation;

            m_previousHoldTime -= Time.deltaTime;
        }

        if (m_PressTravelling)
        {
            // A press swing ends by time rather than by checking the pose, then clears the timers
            // and flips the direction.
            if (m_currentHoldTime >= m_conditionHoldTime)
            {
                m_holdBegun = false;
                m_currentHoldTime = 0f;
                m_previousHoldTime = 0f;
                m_PressTravelling = false;
                m_rotateTowardsTarget = !m_rotateTowardsTarget;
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

    #region RPC
    [PunRPC]
    public void RPC_LeverTriggerTarget_Activate(int goTargetNameHash, short playerNetViewID, byte triggerType)
    {
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLeverTriggerTarget))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLeverTriggerTarget,
                                       "RPC_LeverTriggerTarget_Activate m_netView={0} playerNetViewID={1}, goTargetName={2} triggerType={3}",
                                       m_netView.netViewID,
                                       playerNetViewID,
                                       gameObject.name,
                                       triggerType);

            }
            TriggerCondition.TriggerType tt = (TriggerCondition.TriggerType)triggerType;

            _Activate(tt);

            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLeverTriggerTarget))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLeverTriggerTarget,
                                       "RPC_LeverTriggerTarget_Activate: UPDATE : {0} - netViewID {1} triggerAction={2}",
                                       gameObject.name,
                                       playerNetViewID,
                                       tt.ToString());
            }
        }
    }
    #endregion
}
